/*
 * Lets a survivor free another survivor who is Locked, with a progress bar. The targets are the
 * other survivors on the level. Each gets a FreeTargetStatus whose reactive cells, built in its
 * UpdateGraph, decide whether the survivor can be freed, report freeProgress, and mark the status
 * done once the survivor turns Wounded. A survivor already being freed by FreeSelf or by a key is
 * not a valid target, so two freeing actions don't run on one survivor.
 */
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.Abilities
{
    public class Free : BaseProgressAbility
    {
        public class FreeTargetStatus : BaseAbilityTargetStatus
        {
            public FreeTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null)
                    : base(ability, target, parentGraph) { }

            protected override ICell<bool> Check_IsTargetValid()
            {
                var survivor = (PlayerObject) Target;
                // Valid only while the survivor is Locked and is not the target of FreeSelf. The
                // second merge then folds in the UseKeyAbility check, so key use also rules the
                // survivor out.
                return survivor.state.MergeInGraph(UpdateGraph, Ability.level.LevelAbilities.IsTargetOfAbility<FreeSelf>(survivor), (state, freeSelf) => !freeSelf && state == PlayerState.Locked)
                               .MergeInGraph(UpdateGraph, Ability.level.LevelAbilities.IsTargetOfAbility<UseKeyAbility>(survivor), (prev, freeByKey) => prev && !freeByKey);
            }

            protected override ICell<bool> Check_IsDone()
            {
                var survivor = (PlayerObject) Target;
                // Completion is read from the state change to Wounded, not from freeProgress
                // reaching any value.
                return survivor.state.MapInGraph(UpdateGraph, state => state == PlayerState.Wounded);
            }

            protected override ICell<float> Check_Progress()
            {
                var survivor = (PlayerObject) Target;
                return survivor.freeProgress;
            }

            /// <summary>
            /// The cell is built lazily and cached. The carrier always counts as visible to itself.
            /// Any other target is visible while its visibility flags lack the VisionBlock bit.
            /// </summary>
            public override ICell<bool> IsTargetVisiblilityValid => _isTargetVisiblilityValid ?? (_isTargetVisiblilityValid = 
                                                                    Target == Ability.carrier
                                                                    ? StaticCell<bool>.Intern(true)
                                                                    : Ability.carrier.level.LevelVisibility.GetVisibilityCell(Ability.carrier, Target).Map(visibility => (visibility & VisibilityBlock.VisionBlock) == 0));
        }

        public override bool repeatable => true;
        public override bool useTweenFillProgress => true;
        public override bool needsStatusObject => true;
        public override bool needsSelfStatusObject => true;
        public override float range => 1.5f;

        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new FreeTargetStatus(this, target, parentGraph);
        }
        
        protected override ICell<bool> Check_IsActive() => StaticCell<bool>.Intern(true);
        protected override CharacterPropertyEnum Property => CharacterPropertyEnum.Survivor_free;
        public override bool remoteWalking => true;
        public override PlayerActivity activity => PlayerActivity.Free;
        
        public Free(AbilityData data) : base(data) { }
        
        protected override List<GameInstance> CollectTargets()
        {
            // Copies the survivor list and then drops the carrier, so this ability never targets
            // its own user. Remove does nothing if the carrier is not in the list.
            var res = level.survivors.ConvertAll(val => (GameInstance) val);
            res.Remove(carrier);
            return res;
        }
    }
}
