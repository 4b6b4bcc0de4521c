/*
 * Lets a survivor unlock chests. The targets are the level's survivorChests. Each
 * UnlockTargetStatus exposes the chest's unlockProgress, counts as done at 1 or more, and stays
 * valid only while not done. Unlike OpenGate, this ability's active check is a constant.
 */
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.Abilities
{
    public class Unlock : BaseProgressAbility
    {
        public class UnlockTargetStatus : BaseAbilityTargetStatus
        {
            public UnlockTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null) : base(ability, target, parentGraph) { }

            protected override ICell<bool> Check_IsTargetValid()
            {
                // Validity mirrors IsDone. For example, a chest with unlockProgress 0.5 can be
                // targeted, and one at 1 cannot.
                return IsDone.MapInGraph(UpdateGraph, done => !done);
            }

            protected override ICell<bool> Check_IsDone()
            {
                var chest = (Chest) Target;
                return chest.unlockProgress.MapInGraph(UpdateGraph, progress => progress >= 1);
            }

            protected override ICell<float> Check_Progress()
            {
                var chest = (Chest) Target;
                return chest.unlockProgress;
            }
        }

        public override bool remoteWalking => true;
        public override bool needsStatusObject => true;
        public override bool canBeCanceledFromJoystick => true;
        public override bool useTweenFillProgress => true;
        public override bool repeatable => true;
        public override float range => 1.5f;
        protected override CharacterPropertyEnum Property => CharacterPropertyEnum.Survivor_unlock;
        public override PlayerActivity activity => PlayerActivity.Open;
        
        
        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new UnlockTargetStatus(this, target, parentGraph);
        }
        
        /// <summary>
        /// A shared interned constant-true cell, so this check never switches the ability off.
        /// </summary>
        protected override ICell<bool> Check_IsActive() => StaticCell<bool>.Intern(true);
        public override bool showWhenDisabled => true;
        public override string disabledText => "У вас закончились ключи. Попробуйте завтра";
        public Unlock(AbilityData data) : base(data) { }

        protected override List<GameInstance> CollectTargets()
        {
            // Only chests in survivorChests are candidates, upcast to GameInstance.
            return level.survivorChests.ConvertAll(val => (GameInstance) val);
        }
    }
}
