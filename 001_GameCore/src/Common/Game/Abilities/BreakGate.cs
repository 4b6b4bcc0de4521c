/*
 * Lets the carrier hit gates from level.gates to push their openProgress back down toward 0. The
 * target status treats a gate as valid while it is not opened and openProgress is above 0. It
 * counts the gate as done at 0 or below and reports the raw openProgress. GetProgressCell inverts
 * that value for display, and revertUIProgress is true. On a SuccessNormal hit, only the server or
 * a bot calls Gate.Hit with PropertyPower / PropertyCost and then clamps openProgress at 0.
 */
using System.Collections.Generic;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using ZergRush.ReactiveCore;
using GameCore.Data;
using GameCore.Multiplayer;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Stats;

namespace GameCore.Common.Game.Abilities
{
    public class BreakGate : BaseHit
    {
        public override bool needReturnAfterTriggerAnotherAbility => true;
        public override bool mayReturnAfterTriggerThisAbility => false;
        public override bool revertUIProgress => true;
        public override bool remoteWalking => true;

        public override float GetRecover()
        {
            return 1;
        }

        protected override CharacterPropertyEnum Property => CharacterPropertyEnum.Maniac_break_gate;

        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new BreakGateTargetStatus(this, target, parentGraph);
        }

        public class BreakGateTargetStatus : BaseAbilityTargetStatus
        {
            public BreakGateTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null) : base(ability, target, parentGraph)
            {
            }

            protected override ICell<bool> Check_IsTargetValid()
            {
                var gate = (Gate)Target;
                // Both conditions are needed, so a closed gate whose openProgress is already 0 is
                // not a target.
                return gate.opened.MergeInGraph(UpdateGraph, gate.openProgress, (opened, openProgress) => !opened && openProgress > 0);
            }

            protected override ICell<bool> Check_IsDone()
            {
                var gate = (Gate) Target;
                return gate.openProgress.MapInGraph(UpdateGraph, openProgress => openProgress <= 0);
            }

            protected override ICell<float> Check_Progress()
            {
                var gate = (Gate) Target;
                // Returns the raw openProgress, unlike GetProgressCell, which inverts it.
                return gate.openProgress;
            }
        }

        public override bool repeatable => true;
        public override bool needsStatusObject => true;
        public override bool canBeCanceledFromJoystick => true;
        public override float range => 3f;
        public override float cooldown => 1;
        public override float prepare => 0.5f;
        public override ICell<bool> IsSilent => _isSilent ??= carrier.GetPropertyAny<ISilenceProperty>();
        protected override ICell<float> GetProgressCell(GameInstance target)
        {
            // Inverted for display, so an openProgress of 0.7 shows as 0.3.
            return ((Gate) target).openProgress.Select(val => 1 - val);
        }

        protected override ICell<bool> Check_IsActive()
        {
            return StaticCell<bool>.Intern(true);
        }

        public BreakGate(AbilityData data) : base(data)
        {
            preRecover = 1;
        }

        protected override void HitResult()
        {
            // base.HitResult runs on every call; any result other than SuccessNormal stops here.
            base.HitResult();
            if (_hit.value != HitResultTypes.SuccessNormal) return;
            var gate = CurrentTargetStatus.value.Target as Gate;

            if (isServer || isBot)
            {
                // Unlike the door ability, no player stat is recorded here.
                gate.Hit(PropertyPower / PropertyCost, carrier);
                // Если открывание ворот закончилось
                if (gate.openProgress.value <= 0)
                {
                    // Clamps any undershoot, so -0.1 is stored as 0.
                    gate.openProgress.value = 0;
                }
            }
        }

        protected override List<GameInstance> CollectTargets()
        {
            // A new list of every gate in the level is built on each call.
            return level.gates.ConvertAll(val => (GameInstance) val);
        }
    }
}
