/*
 * Lets the carrier hit chests listed in level.maniacChests until their unlockProgress reaches 1.
 * The nested target status derives everything from that one cell: the chest is done at 1 or more,
 * valid while not done, and its progress is the cell itself. On a SuccessNormal hit, only the
 * server or a bot changes the chest, passing PropertyPower / PropertyCost to Chest.Hit and then
 * capping the progress at 1.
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
    public class BreakChest : BaseHit
    {
        public override bool needReturnAfterTriggerAnotherAbility => true;
        public override bool mayReturnAfterTriggerThisAbility => false;
        public override bool revertUIProgress => false;
        public override bool remoteWalking => true;

        public override float GetRecover()
        {
            return 1;
        }

        protected override CharacterPropertyEnum Property => CharacterPropertyEnum.Maniac_break_chest;

        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new BreakChestTargetStatus(this, target, parentGraph);
        }

        public class BreakChestTargetStatus : BaseAbilityTargetStatus
        {
            public BreakChestTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null) : base(ability, target, parentGraph)
            {
            }

            protected override ICell<bool> Check_IsTargetValid()
            {
                // Validity is just the negation of IsDone, so a chest drops out as a target as
                // soon as its unlock progress reaches 1.
                return IsDone.MapInGraph(UpdateGraph, done => !done);
            }

            protected override ICell<bool> Check_IsDone()
            {
                var chest = (Chest)Target;
                // The threshold uses >=, so an overshoot such as 0.98 plus 0.05 = 1.03 already
                // counts as done.
                return chest.unlockProgress.MapInGraph(UpdateGraph, progress => progress >= 1);
            }

            protected override ICell<float> Check_Progress()
            {
                var chest = (Chest) Target;
                return chest.unlockProgress;
            }
        }

        public override bool repeatable => true;
        public override bool needsStatusObject => true;
        public override bool canBeCanceledFromJoystick => true;
        public override float range => 3f;
        public override float cooldown => 1;
        public override float prepare => 0.5f;
        /// <summary>
        /// Built once and cached in _isSilent, so later reads share the same cell.
        /// </summary>
        public override ICell<bool> IsSilent => _isSilent ??= carrier.GetPropertyAny<ISilenceProperty>();
        protected override ICell<float> GetProgressCell(GameInstance target)
        {
            return ((Chest) target).unlockProgress;
        }

        public override bool showWhenDisabled => true;
        public override string disabledText => "У вас закончились ключи. Попробуйте завтра";

        protected override ICell<bool> Check_IsActive()
        {
            // A constant true cell, so this class adds no activity condition of its own.
            return StaticCell<bool>.Intern(true);
        }

        public BreakChest(AbilityData data) : base(data)
        {
            // Set together with GetRecover, which also returns 1.
            preRecover = 1;
        }

        protected override void HitResult()
        {
            base.HitResult();
            // base.HitResult runs on every call; any result other than SuccessNormal stops here.
            if (_hit.value != HitResultTypes.SuccessNormal) return;
            var chest = CurrentTargetStatus.value.Target as Chest;

            // Only the server or a bot changes the chest; other instances skip this block.
            if (isServer || isBot)
            {
                // The amount passed is PropertyPower / PropertyCost, for example a power of 0.5
                // and a cost of 2 give 0.25.
                chest.Hit(PropertyPower / PropertyCost, carrier);
                if (chest.unlockProgress.value >= 1)
                {
                    // Caps any overshoot, so 1.03 is stored as 1.
                    chest.unlockProgress.value = 1;
                }
            }
        }

        protected override List<GameInstance> CollectTargets()
        {
            // A new list of every chest, upcast to GameInstance, is built on each call.
            return level.maniacChests.ConvertAll(val => (GameInstance) val);
        }
    }
}
