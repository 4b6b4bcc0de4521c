/*
 * Lists the survivor's item abilities and defines them, with ids 1000 to 1009, created new on each
 * enumeration. Most items only set their item group and mark target validation as overridden. The
 * grenade, the holy water and the flashlight target all maniacs. On the server, a grenade marks
 * the hit maniac to be stunned unless a grenade stun is already active. The grenade itself cannot
 * be used while its carrier expects a stun. The key adds Locked to its allowed carrier states. The
 * invisibility potion raises the carrier's expectingInvisibility flag when it starts and lowers it
 * when it is cancelled.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore.Common.Game.Items;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.Abilities {
    public class SurvivorItemAbilities : IEnumerable<BaseItemAbility> {
        /// <summary>
        /// Yields in ascending id order, from 1000 to 1009, with a fresh object each time.
        /// </summary>
        public IEnumerator<BaseItemAbility> GetEnumerator() {
            yield return new UseHolyWaterAbility(1000);
            yield return new UseGrenadeAbility(1001);
            yield return new UseFlashlightAbility(1002);
            yield return new UseKeyAbility(1003);
            yield return new UseSurvivorCompassAbility(1004);
            yield return new UseEnergyDrinkAbility(1005);
            yield return new UseInvisiblePotionAbility(1006);
            yield return new UseHealItemAbility(1007);
            yield return new UseRepairItemAbility(1008);
            yield return new UseUnlockItemAbility(1009);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    public class UseKeyAbility : BaseItemAbility {
        public UseKeyAbility(short id)
            : base(id) {
        }

        public override bool ItemOverridesTargetValidation => true;

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.NoCooldown;

        protected override void SetAllowedStates() {
            // Adds Locked to the allowed carrier states, so the key can be used while the carrier
            // is in the Locked state.
            carrierAllowedStates.Add(PlayerState.Locked);
        }
    }

    public class UseGrenadeAbility : BaseThrowItemAbility {
        public UseGrenadeAbility(short id)
            : base(id) {
        }

        public override bool ItemOverridesTargetValidation => true;

        public override bool ItemOverridesAvailableDistanceValidation => true;

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Survivor_Grenade;

        public override bool Explosion => true;

        public override float MissileSpeed => 24;

        /// <summary>
        /// Zero prepare time, so the throw has no wind-up.
        /// </summary>
        public override float PrepareTime => 0;

        protected override List<GameInstance> CollectTargets() {
            return level.maniacs.ConvertAll(val => (GameInstance) val);
        }

        protected override void OnTriggered(GameInstance target) {
            base.OnTriggered(target);

            if (!isServer)
                return;

            var player = (PlayerObject) target;
            // Skips the stun mark while the target's GrenadeStunEffect is active, so a second
            // grenade does not queue another stun during the first.
            if (!player.PlayerEffects.GrenadeStunEffect.active.value)
                player.expectingBeStunned.value = true;
        }

        protected override ICell<bool> Check_IsCarrierInValidState() {
            // Joins the base state check with the carrier's expectingBeStunned cell. A carrier
            // about to be stunned cannot throw, even if its state is otherwise allowed.
            return base.Check_IsCarrierInValidState().MergeInGraph(
                UpdateGraph,
                carrier.expectingBeStunned,
                (valid, willBeStunned) => valid && !willBeStunned
                );
        }
    }

    public class UseHolyWaterAbility : BaseThrowItemAbility {
        public UseHolyWaterAbility(short id)
            : base(id) {
        }

        public override bool ItemOverridesTargetValidation => true;

        public override bool ItemOverridesAvailableDistanceValidation => true;

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Survivor_HolyWater;

        public override float MissileSpeed => 24;

        /// <summary>
        /// Zero prepare time, as for the grenade.
        /// </summary>
        public override float PrepareTime => 0;

        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null) {
            return new UseHolyWaterAbilityTargetStatus(this, target, parentGraph);
        }

        protected override List<GameInstance> CollectTargets() {
            return level.maniacs.ConvertAll(val => (GameInstance) val);
        }

        public class UseHolyWaterAbilityTargetStatus : BaseItemAbilityTargetStatus {
            public UseHolyWaterAbilityTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph)
                : base(ability, target, parentGraph) { }

            protected override ICell<bool> Check_IsTargetValid() {
                // A constant false cell, so this status never reports its maniac target as valid.
                return StaticCell<bool>.Intern(false);
            }
        }
    }

    public class UseEnergyDrinkAbility : BaseItemAbility {
        /// <summary>
        /// Drinking it does not end the carrier's invisibility.
        /// </summary>
        public override bool willTurnOffInvisibility => false;

        public UseEnergyDrinkAbility(short id)
            : base(id) {
        }

        public override bool ItemOverridesTargetValidation => true;

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Survivor_Stimulator;
    }

    public class UseInvisiblePotionAbility : BaseItemAbility {
        public UseInvisiblePotionAbility(short id)
            : base(id) {
        }

        public override bool ItemOverridesTargetValidation => true;

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Survivor_Invisibility;

        /// <summary>
        /// ProcessInner is not an iterator here, so the flag is set when the method is called,
        /// before the base enumerator is even started.
        /// </summary>
        protected override IEnumerator ProcessInner() {
            carrier.PlayerProperties.expectingInvisibility = true;
            return base.ProcessInner();
        }

        protected override void CancelInner() {
            // Clears the flag after the base cancel logic, so it stays set for the whole of
            // base.CancelInner.
            base.CancelInner();
            carrier.PlayerProperties.expectingInvisibility = false;
        }
    }

    public class UseSurvivorCompassAbility : BaseItemAbility {
        public override bool willTurnOffInvisibility => false;

        public UseSurvivorCompassAbility(short id)
            : base(id) {
        }

        public override bool ItemOverridesTargetValidation => true;

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Survivor_Compass;
    }

    public class UseHealItemAbility : BaseItemAbility {
        public override bool willTurnOffInvisibility => false;

        public UseHealItemAbility(short id)
            : base(id) {
        }

        public override bool ItemOverridesTargetValidation => true;

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Survivor_HealItem;
    }

    public class UseUnlockItemAbility : BaseItemAbility {
        public override bool willTurnOffInvisibility => false;

        public UseUnlockItemAbility(short id)
            : base(id) {
        }

        public override bool ItemOverridesTargetValidation => true;

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Survivor_UnlockItem;
    }

    public class UseRepairItemAbility : BaseItemAbility {
        public override bool willTurnOffInvisibility => false;

        public UseRepairItemAbility(short id)
            : base(id) {
        }

        public override bool ItemOverridesTargetValidation => true;

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Survivor_RepairItem;
    }

    public class UseFlashlightAbility : BaseContiniousItemAbility {
        public UseFlashlightAbility(short id)
            : base(id) {
        }

        public override bool ItemOverridesAvailableDistanceValidation => true;

        public override bool ItemOverridesTargetValidation => true;

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Survivor_Flashlight;

        /// <summary>
        /// A quarter-second prepare time that goes with the Prepare step below.
        /// </summary>
        public override float PrepareTime => .25f;

        protected override IEnumerator Prepare() {
            // Sends the "Throw" action on the carrier's special action stream, then ends the
            // prepare coroutine at once.
            carrier.specialActionStream.Send("Throw");
            yield break;
        }

        protected override List<GameInstance> CollectTargets() {
            // Candidate targets are every maniac on the level.
            return level.maniacs.ConvertAll(val => (GameInstance) val);
        }
    }
}
