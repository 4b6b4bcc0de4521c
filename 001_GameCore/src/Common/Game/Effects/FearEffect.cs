/*
 * Turns the carrier's fear level into two outputs: a scream-chance bonus, and an action-speed
 * modifier for unlocking, freeing, opening gates, repairing and healing. InitEffect builds scream
 * cells and slowdown cells, each combining a property of the first maniac with the matching
 * carrier property, and then binds to carrier.fear. Each fear change inverts the value, picks a
 * band (close, mid, far or out of range), and rewires the two result cells to that band's inputs.
 * Consumers keep the same result cells while the bands switch underneath.
 */
using GameCore.Data;
using GameCore.Tools;
using UnityEngine;

namespace GameCore.Common.Game.Effects
{
    public class FearEffect : BaseEffect, IPropertyModifierProperty, IPropertyBonusProperty
    {
        /// <summary>
        /// These are band edges applied to 1 - fear: up to 0.3 is close, up to 0.5 is mid, up to
        /// 0.9 is far, and anything above 0.9 is out of range.
        /// </summary>
        private const float closeFear = .3f;
        private const float midFear = .5f;
        private const float farFear = .9f;

        private ConnectionCollector _connections = new ConnectionCollector();
        private Cell<bool> _isShown = new Cell<bool>();

        private ICell<float> _actionSlowFarFunc;
        private ICell<float> _actionSlowMidFunc;
        private ICell<float> _actionSlowCloseFunc;
        /// <summary>
        /// This is the result cell handed to consumers. The Apply methods swap its input instead of
        /// replacing the cell.
        /// </summary>
        private Cell<float> _actionSlowResult = new Cell<float>();

        private ICell<float> _screamOutFunc;
        private ICell<float> _screamFarFunc;
        private ICell<float> _screamMidFunc;
        private ICell<float> _screamCloseFunc;
        private Cell<float> _screamChanceFinalResult = new Cell<float>();

        public override EffectType effectType { get { return EffectType.Fear; } }

        public override ICell<bool> IsShown { get { return _isShown; } }

        private float _farFear { get { return farFear; } }
        private float _midFear { get { return midFear; } }
        private float _closeFear { get { return closeFear; } }

        /// <summary>
        /// All six survivor action properties share one modifier cell, so they always slow by the
        /// same band value.
        /// </summary>
        public ICell<float> GetPropertyModifier(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_unlock:
                case CharacterPropertyEnum.Survivor_free:
                case CharacterPropertyEnum.Survivor_open_gate:
                case CharacterPropertyEnum.Survivor_repair:
                case CharacterPropertyEnum.Survivor_heal:
                case CharacterPropertyEnum.Survivor_heal_self:
                    return _actionSlowResult;
            }
            return null;
        }

        public ICell<float> GetPropertyBonus(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_fear_scream_chance:
                    return _screamChanceFinalResult;
            }
            return null;
        }

        protected override void OnLocalStart()
        {
            base.OnLocalStart();
            if (Config.IsOfflineSimulation)
                return; // fear can sometimes initialized after survivor
            // Neither result cell carries a StateTarget attribute, so the local side builds its
            // own cells here instead of receiving them.
            InitEffect();
        }

        protected override void OnServerStart()
        {
            base.OnServerStart();
            InitEffect();
        }

        private void InitEffect()
        {
            var maniac = carrier.level.maniacs[0];

            // Scream chance per band is 1 - survivor / maniac. For example, maniac 0.5 and
            // survivor 0.2 give 1 - 0.4 = 0.6, and equal values give 0.
            _screamOutFunc = CellReactiveApi.Merge(maniac.GetProperty(CharacterPropertyEnum.Maniac_fear_scream_out),
                                                   carrier.GetProperty(CharacterPropertyEnum.Survivor_fear_scream_out),
                                                   (man, sur) => 1f - (sur / man));
            _screamFarFunc = CellReactiveApi.Merge(maniac.GetProperty(CharacterPropertyEnum.Maniac_fear_scream_far),
                                                    carrier.GetProperty(CharacterPropertyEnum.Survivor_fear_scream_far),
                                                    (man, sur) => 1f - (sur / man));
            _screamMidFunc = CellReactiveApi.Merge(maniac.GetProperty(CharacterPropertyEnum.Maniac_fear_scream_mid),
                                                   carrier.GetProperty(CharacterPropertyEnum.Survivor_fear_scream_mid),
                                                   (man, sur) => 1f - (sur / man));
            _screamCloseFunc = CellReactiveApi.Merge(maniac.GetProperty(CharacterPropertyEnum.Maniac_fear_scream_close),
                                                   carrier.GetProperty(CharacterPropertyEnum.Survivor_fear_scream_close),
                                                   (man, sur) => 1f - (sur / man));


            // Action slowdown is survivor minus maniac, clamped between -0.25 and 0. For example,
            // survivor 0.1 and maniac 0.4 give -0.3, which is clamped to -0.25; a survivor value
            // above the maniac's gives 0.
            _actionSlowFarFunc = CellReactiveApi.Map(
                CellReactiveApi.Merge(maniac.GetProperty(CharacterPropertyEnum.Maniac_fear_action_speed_far),
                    carrier.GetProperty(CharacterPropertyEnum.Survivor_fear_action_speed_far), (man, sur) => sur - man),
                (val) => Mathf.Clamp(val, -.25f, 0));

            // The mid band allows down to -0.5 and the close band down to -0.8, so the slowdown
            // limit grows as the band gets closer.
            _actionSlowMidFunc = CellReactiveApi.Map(
                CellReactiveApi.Merge(maniac.GetProperty(CharacterPropertyEnum.Maniac_fear_action_speed_mid),
                    carrier.GetProperty(CharacterPropertyEnum.Survivor_fear_action_speed_mid), (man, sur) => sur - man),
                (val) => Mathf.Clamp(val, -.5f, 0));

            _actionSlowCloseFunc = CellReactiveApi.Map(
                CellReactiveApi.Merge(maniac.GetProperty(CharacterPropertyEnum.Maniac_fear_action_speed_close),
                    carrier.GetProperty(CharacterPropertyEnum.Survivor_fear_action_speed_close), (man, sur) => sur - man),
                (val) => Mathf.Clamp(val, -.8f, 0));

            // This binding is registered last, after every band cell exists, because OnFearChanged
            // wires the result cells to them. It is kept in _connections for Dispose.
            carrier.fear.Bind(OnFearChanged).AddTo(_connections);
        }

        private void OnFearChanged(float fear)
        {
            // After inversion, a low value means close. For example, fear 0.8 becomes 0.2, which
            // is at or below 0.3 and takes the close band; fear 0.05 becomes 0.95 and is out of
            // range.
            fear = 1f - fear;
            if (fear <= _closeFear)
            {
                ApplyCloseDistance();
            }
            else if (fear <= _midFear)
            {
                ApplyMidDistance();
            }
            else if (fear <= _farFear)
            {
                ApplyFarDistance();
            }
            else
            {
                ApplyOutOfRange();
            }
        }
        private void ApplyOutOfRange()
        {
            _isShown.value = false;
            _screamChanceFinalResult.SetInputCell(_screamOutFunc);
            // Only this band hides the effect. It writes a constant 0 as the modifier instead of
            // binding an input, while scream chance still follows the out-of-range cell.
            _actionSlowResult.value = 0;
        }

        private void ApplyFarDistance()
        {
            _isShown.value = true;
            _screamChanceFinalResult.SetInputCell(_screamFarFunc);
            _actionSlowResult.SetInputCell(_actionSlowFarFunc);
        }

        private void ApplyMidDistance()
        {
            _isShown.value = true;
            _screamChanceFinalResult.SetInputCell(_screamMidFunc);
            _actionSlowResult.SetInputCell(_actionSlowMidFunc);
        }

        private void ApplyCloseDistance()
        {
            _isShown.value = true;
            _screamChanceFinalResult.SetInputCell(_screamCloseFunc);
            _actionSlowResult.SetInputCell(_actionSlowCloseFunc);
        }

        public override void Dispose()
        {
            if (Disposed) return;
            // Connections are released first, so the fear binding stops calling OnFearChanged
            // before the cells it writes to are released.
            _connections.Dispose();
            _connections = null;
            _isShown.DisposeSafe(ref _isShown);
            _actionSlowFarFunc.DisposeSafe(ref _actionSlowFarFunc);
            _actionSlowMidFunc.DisposeSafe(ref _actionSlowMidFunc);
            _actionSlowCloseFunc.DisposeSafe(ref _actionSlowCloseFunc);
            _actionSlowMidFunc.DisposeSafe(ref _actionSlowMidFunc);
            _screamFarFunc.DisposeSafe(ref _screamFarFunc);
            _screamMidFunc.DisposeSafe(ref _screamMidFunc);
            _screamCloseFunc.DisposeSafe(ref _screamCloseFunc);
            _actionSlowResult.DisposeSafe(ref _actionSlowResult);
            _screamChanceFinalResult.DisposeSafe(ref _screamChanceFinalResult);
            base.Dispose();
        }
    }
}
