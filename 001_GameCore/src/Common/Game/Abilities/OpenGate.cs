/*
 * Lets a survivor open any gate on the level once power is on. Each gate gets an
 * OpenGateTargetStatus whose progress is the gate's openProgress. A gate is done at 1 or more and
 * stays a valid target only until then. Starting on a gate notifies it through its
 * openStartStream.
 */
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.Abilities
{
    public class OpenGate : BaseProgressAbility
    {
        public class OpenGateTargetStatus : BaseAbilityTargetStatus
        {
            public OpenGateTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null) : base(ability, target, parentGraph) { }

            protected override ICell<bool> Check_IsTargetValid()
            {
                // Validity is derived from IsDone, so a fully opened gate stops being a valid
                // target. For example, openProgress 0.6 is valid, while 1.0 is done and invalid.
                return IsDone.MapInGraph(UpdateGraph, done => !done);
            }

            protected override ICell<bool> Check_IsDone()
            {
                var gate = (Gate)Target;
                return gate.openProgress.MapInGraph(UpdateGraph, progress => progress >= 1);
            }

            protected override ICell<float> Check_Progress()
            {
                var gate = (Gate) Target;
                return gate.openProgress;
            }
        }

        public override bool remoteWalking => true;
        public override bool canBeCanceledFromJoystick => true;

        public override bool repeatable => true;

        public override bool useTweenFillProgress => true;

        public override float range => 1.5f;
        
        
        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new OpenGateTargetStatus(this, target, parentGraph);
        }

        /// <summary>
        /// Tied directly to level.powerOn, the reverse of the condition Repair uses on the same
        /// cell.
        /// </summary>
        protected override ICell<bool> Check_IsActive() => level.powerOn;
        public override bool showWhenDisabled => true;
        public override bool needsStatusObject => true;
        public override string disabledText => "Нет электричества. Почините генераторы";
        protected override CharacterPropertyEnum Property => CharacterPropertyEnum.Survivor_open_gate;
        public override PlayerActivity activity => PlayerActivity.Open;
        
        public OpenGate(AbilityData data) : base(data) { }
        
        protected override void StartInner()
        {
            // The pattern match skips the send when the current target is not a Gate.
            if (CurrentTargetStatus.value.Target is Gate gate)
                gate.openStartStream.Send();
        }

        protected override List<GameInstance> CollectTargets()
        {
            // Every gate on the level is a candidate, upcast to GameInstance.
            return level.gates.ConvertAll(val => (GameInstance) val);
        }
        
    }
}
