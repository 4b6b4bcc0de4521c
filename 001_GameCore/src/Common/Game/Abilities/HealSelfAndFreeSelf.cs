/*
 * Self-targeted variants of healing and freeing: HealSelf and HealSelfLocked build on Heal, and
 * FreeSelf builds on Free. Each lists only its carrier as target and narrows which carrier states
 * allow use. Each also depends on a permission property on the carrier. Each refuses to run while
 * another player is targeting the carrier with the general ability. Done and progress logic come
 * from the inherited target statuses.
 */
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.Abilities
{
    public class HealSelf : Heal
    {
        public class HealSelfTargetStatus : HealTargetStatus
        {
            public HealSelfTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null)
                    : base(ability, target, parentGraph) { }

            /// <summary>
            /// Only target validity is overridden, requiring the Wounded state. Completion and
            /// progress come from HealTargetStatus.
            /// </summary>
            protected override ICell<bool> Check_IsTargetValid()
            {
                var survivor = (PlayerObject) Target;
                return survivor.state.MapInGraph(UpdateGraph, state => state == PlayerState.Wounded);
            }
        }
        
        /// <summary>
        /// Active according to the carrier's IAllowProperty&lt;IHealSelfAction&gt; properties and
        /// their Allow values, as combined by GetPropertyAny.
        /// </summary>
        protected override ICell<bool> Check_IsActive() => carrier.GetPropertyAny<IAllowProperty<IHealSelfAction>>(prop => prop.Allow.value);

        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new HealSelfTargetStatus(this, target, parentGraph);
        }
        
        /// <summary>
        /// Adds to the base carrier check that nobody is targeting this carrier with Heal, so a
        /// self-heal and a teammate's heal can't run together.
        /// </summary>
        protected override ICell<bool> Check_IsCarrierInValidState() => base.Check_IsCarrierInValidState()
                                                                                    .MergeInGraph(UpdateGraph, carrier.level.LevelAbilities.IsTargetOfAbility<Heal>(carrier), (stateValid, healByOther) => stateValid && !healByOther);

        public override bool needsStatusObject => true;
        public override bool needsSelfStatusObject => false;
        public override bool canBeCanceledFromJoystick => true;
        public override float range => 0.5f;
        protected override CharacterPropertyEnum Property => CharacterPropertyEnum.Survivor_heal_self;

        public HealSelf(AbilityData data) : base(data) { }
        
        /// <summary>
        /// Wounded is the carrier state this ability is usable from. It matches the target check,
        /// because the carrier and the target are the same object.
        /// </summary>
        protected override void SetAllowedStates()
        {
            carrierAllowedStates.Add(PlayerState.Wounded);
        }

        
        protected override List<GameInstance> CollectTargets()
        {
            return new List<GameInstance> {carrier};
        }
    }
    
    /// <summary>
    /// Self-heal for a carrier who is Locked and still has the wounded effect active. It keeps
    /// HealSelf's shape but swaps the permission property, the target status and the allowed state.
    /// </summary>
    public class HealSelfLocked : HealSelf
    {
        /// <summary>
        /// Derives from HealTargetStatus directly, so HealSelf's Wounded-only check is not
        /// inherited.
        /// </summary>
        public class HealSelfLockedTargetStatus : HealTargetStatus
        {
            public HealSelfLockedTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null)
                    : base(ability, target, parentGraph) { }

            protected override ICell<bool> Check_IsTargetValid()
            {
                var survivor = (PlayerObject) Target;
                // Requires both the Locked state and an active WoundedEffect, combining two cells
                // in the update graph.
                return survivor.state.MergeInGraph(UpdateGraph, survivor.PlayerEffects.WoundedEffect.active, (state, wounded) => state == PlayerState.Locked && wounded);
            }
        }
        
        protected override ICell<bool> Check_IsActive() => carrier.GetPropertyAny<IAllowProperty<IHealSelfLockedAction>>(prop => prop.Allow.value);

        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new HealSelfLockedTargetStatus(this, target, parentGraph);
        }
        
        protected override ICell<bool> Check_IsCarrierInValidState() => base.Check_IsCarrierInValidState()
                                                                             .MergeInGraph(UpdateGraph, carrier.level.LevelAbilities.IsTargetOfAbility<Heal>(carrier), (stateValid, healByOther) => stateValid && !healByOther);

        public override bool needsStatusObject => true;
        public override bool needsSelfStatusObject => false;
        public override bool canBeCanceledFromJoystick => true;
        public override float range => 0.5f;
        protected override CharacterPropertyEnum Property => CharacterPropertyEnum.Survivor_heal_self;

        public HealSelfLocked(AbilityData data) : base(data) { }
        
        /// <summary>
        /// Overrides HealSelf's version without calling it, so this override adds only Locked and
        /// not Wounded.
        /// </summary>
        protected override void SetAllowedStates()
        {
            carrierAllowedStates.Add(PlayerState.Locked);
        }

        
        protected override List<GameInstance> CollectTargets()
        {
            return new List<GameInstance> {carrier};
        }
    }

    public class FreeSelf : Free
    {
        public class FreeSelfTargetStatus : FreeTargetStatus
        {
            public FreeSelfTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null)
                    : base(ability, target, parentGraph) { }

            /// <summary>
            /// Only target validity changes here: the carrier must be Locked. Completion on turning
            /// Wounded, freeProgress and self-visibility are all inherited from FreeTargetStatus.
            /// </summary>
            protected override ICell<bool> Check_IsTargetValid()
            {
                var survivor = (PlayerObject) Target;
                return survivor.state.MapInGraph(UpdateGraph, state => state == PlayerState.Locked);
            }
        }
        
        public override float range => 0.5f;
        
        protected override ICell<bool> Check_IsActive() => carrier.GetPropertyAny<IAllowProperty<IFreeSelfAction>>(prop => prop.Allow.value);

        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new FreeSelfTargetStatus(this, target, parentGraph);
        }
        
        /// <summary>
        /// Blocks self-freeing while someone targets the carrier with Free. Free in turn rejects
        /// targets that FreeSelf is working on, so the two exclude each other.
        /// </summary>
        protected override ICell<bool> Check_IsCarrierInValidState() => base.Check_IsCarrierInValidState()
                                                                             .MergeInGraph(UpdateGraph, carrier.level.LevelAbilities.IsTargetOfAbility<Free>(carrier), (stateValid, freeByOther) => stateValid && !freeByOther);

        public override bool needsStatusObject => true;
        public override bool needsSelfStatusObject => false;

        public FreeSelf(AbilityData data) : base(data) { }

        protected override void SetAllowedStates()
        {
            carrierAllowedStates.Add(PlayerState.Locked);
        }

        protected override List<GameInstance> CollectTargets()
        {
            return new List<GameInstance> {carrier};
        }
    }
}
