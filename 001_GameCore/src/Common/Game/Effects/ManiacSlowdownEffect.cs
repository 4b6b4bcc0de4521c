/*
 * Supplies a modifier for Maniac_speed that reads slowdownValue while the effect is active and 0
 * when it is not. Every other character property gets null.
 */
using UniRx;
using GameCore.Data;
using GameCore.Tools;
using UnityEngine;

namespace GameCore.Common.Game.Effects {
  /// <summary>
  /// ManiacSlowdown Effect.
  /// Modifies the maniac speed
  /// </summary>
  public class ManiacSlowdownEffect : BaseEffect, IPropertyModifierProperty
{
    public override EffectType effectType => EffectType.ManiacSlowdown;

        ICell<float> _slowdown;

        private ICell<float> slowdown
    {
            // The cell is created lazily once and reused. For example, a slowdownValue of 0.3
            // yields 0.3 only while active.
            get { return _slowdown ?? (_slowdown = CellReactiveApi.Merge(active, slowdownValue, (act, slow) => act ? slow : 0.0f)); }
      }

    public ICell<float> GetPropertyModifier(CharacterPropertyEnum property) {
      switch (property) {
        case CharacterPropertyEnum.Maniac_speed:
          return slowdown;
      }
      return null;
    }

    [StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
    public GameInstanceState<float> slowdownValue = new GameInstanceState<float>(GameInstanceStatePhase.Normal);
  }

}
