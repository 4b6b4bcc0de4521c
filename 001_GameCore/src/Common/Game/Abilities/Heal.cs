/*
 * Defines healing of one survivor by another as a progress ability. Targets are every survivor
 * except the carrier. The ability is always active, and its range is 1.5. Each target gets a
 * HealTargetStatus whose cells come from the target player. It is valid while the target is
 * Wounded and busy with no ability. It is done once the target is back to Normal. Progress reads
 * the target's own healProgress.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.Abilities {
    public class Heal : BaseProgressAbility {
        public override bool remoteWalking => true;
        public override bool repeatable => true;
        public override bool useTweenFillProgress => true;
        public override bool needsSelfStatusObject => true;
        public override bool needsStatusObject => true;

        public override float range => 1.5f;

        protected override ICell<bool> Check_IsActive() {
            return StaticCell<bool>.Intern(true);
        }

        protected override CharacterPropertyEnum Property
            => CharacterPropertyEnum.Survivor_heal;

        public override PlayerActivity activity => PlayerActivity.Heal;

        public Heal(AbilityData data)
            : base(data) {
        }

        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null) {
            return new HealTargetStatus(this, target, parentGraph);
        }

        /// <summary>
        /// Removes only the first match of the carrier. If the carrier is not in the survivors
        /// list, every survivor is returned.
        /// </summary>
        protected override List<GameInstance> CollectTargets() {
            var list = level.survivors.ToList();
            list.Remove(carrier);
            return list.ConvertAll(val => (GameInstance) val);
        }

        public class HealTargetStatus : BaseAbilityTargetStatus {
            public HealTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null)
                : base(ability, target, parentGraph) { }

            protected override ICell<bool> Check_IsTargetValid() {
                // Casts Target to PlayerObject, so a target that is not a PlayerObject throws
                // InvalidCastException here and in the checks below.
                var playerTarget = (PlayerObject) Target;
                
                // Builds a graph cell that is true only while the target's CurrentAbility is null
                // and its state is Wounded. A wounded survivor who is busy with an ability cannot
                // be healed until that ability clears.
                return playerTarget.PlayerAbilities.CurrentAbility
                                   .MapInGraph(UpdateGraph, val => val == null)
                                   .MergeInGraph(UpdateGraph, playerTarget.state,
                                                 (prev, state) => prev && state == PlayerState.Wounded);
            }

            protected override ICell<bool> Check_IsDone() {
                var playerTarget = (PlayerObject) Target;

                // The heal counts as done exactly when the target's state becomes
                // PlayerState.Normal.
                return playerTarget.state.MapInGraph(UpdateGraph, state => state == PlayerState.Normal);
            }

            protected override ICell<float> Check_Progress() {
                // Returns the target's own healProgress cell, so progress lives on the healed
                // player rather than on the ability.
                return ((PlayerObject) Target).healProgress;
            }
        }
        
    }
}
