/*
 * Lists the maniac's item abilities and defines them. Each item is a thin subclass of a throw or
 * plain item base that sets its item group and a few override flags. The enumerator builds a new
 * instance of each item, with ids 1100 to 1107 in order, every time it is enumerated. Throwing
 * items target all survivors. On the server, the knife and the spear set the hit player's
 * expectingBeStunned flag.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore.Common.Game.Items;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using UnityEngine;

namespace GameCore.Common.Game.Abilities {
    public class ManiacItemAbilities : IEnumerable<BaseItemAbility> {
        /// <summary>
        /// Each enumeration yields new objects, so two passes produce distinct instances with the
        /// same ids.
        /// </summary>
        public IEnumerator<BaseItemAbility> GetEnumerator() {
            yield return new UseStoneAbility(1100);
            yield return new UseThrowingKnifeAbility(1101);
            yield return new UseSpearAbility(1102);
            yield return new UseManiacCompassAbility(1103);
            yield return new UseManiacStimulatorAbility(1104);
            yield return new UseAncientMaskAbility(1105);
            yield return new UseInvisibleCloakAbility(1106);
            yield return new UseBrokenHeartAbility(1107);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    public abstract class BaseManiacItemAbility : BaseItemAbility {
        public BaseManiacItemAbility(short id) : base(id) {
        }

        public override bool ItemOverridesTargetValidation => true;

        /// <summary>
        /// Fetched from the carrier on first access and cached in _isSilent, so later calls return
        /// the same cell.
        /// </summary>
        public override ICell<bool> IsSilent => _isSilent ?? (_isSilent = carrier.GetPropertyAny<ISilenceProperty>());
    }

    public abstract class BaseManiacThrowItemAbility : BaseThrowItemAbility {
        public BaseManiacThrowItemAbility(short id) : base(id) {
        }

        public override bool ItemOverridesAvailableDistanceValidation => true;
        public override bool ItemOverridesTargetValidation => true;

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Maniac_ThrowingWeapon;

        /// <summary>
        /// Uses the same lazy caching of the carrier's silence property as BaseManiacItemAbility,
        /// since this class derives from a different base.
        /// </summary>
        public override ICell<bool> IsSilent => _isSilent ?? (_isSilent = carrier.GetPropertyAny<ISilenceProperty>());

        protected override List<GameInstance> CollectTargets() {
            // Every survivor is a candidate target, with no range or state filtering at this step.
            return level.survivors.ConvertAll(val => (GameInstance) val);
        }
    }

    public class UseStoneAbility : BaseManiacThrowItemAbility {
        public UseStoneAbility(short id)
            : base(id) {
        }
    }

    public class UseThrowingKnifeAbility : BaseManiacThrowItemAbility {
        public UseThrowingKnifeAbility(short id)
            : base(id) {
        }

        protected override void OnTriggered(GameInstance target) {
            base.OnTriggered(target);

            // Only the server changes the target's stun expectation. Clients only run the base
            // trigger.
            if (!isServer)
                return;

            var player = (PlayerObject) target;
            // The knife marks a stun only for a target that is already Wounded. A target in any
            // other state is left as is.
            if (player.state.value == PlayerState.Wounded)
                player.expectingBeStunned.value = true;
        }
    }

    public class UseSpearAbility : BaseManiacThrowItemAbility {
        public UseSpearAbility(short id)
            : base(id) {
        }

        protected override void OnTriggered(GameInstance target) {
            base.OnTriggered(target);

            if (!isServer)
                return;

            var player = (PlayerObject) target;
            // Unlike the knife, the spear marks the stun whatever state the target is in.
            player.expectingBeStunned.value = true;
        }
    }

    public class UseManiacCompassAbility : BaseManiacItemAbility {
        /// <summary>
        /// The compass, the stimulator and the broken heart leave the carrier's invisibility and
        /// ancient mask on. The mask and the cloak keep the base class values for these flags.
        /// </summary>
        public override bool willTurnOffInvisibility => false;
        public override bool willTurnOffAncientMask => false;

        public UseManiacCompassAbility(short id)
            : base(id) {
        }

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Maniac_Compass;
    }

    public class UseManiacStimulatorAbility : BaseManiacItemAbility {
        public override bool willTurnOffInvisibility => false;
        public override bool willTurnOffAncientMask => false;

        public UseManiacStimulatorAbility(short id)
            : base(id) {
        }

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Maniac_Stimulator;
    }

    public class UseAncientMaskAbility : BaseManiacItemAbility {
        public UseAncientMaskAbility(short id)
            : base(id) {
        }

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Maniac_Mask;
    }

    public class UseInvisibleCloakAbility : BaseManiacItemAbility {
        public UseInvisibleCloakAbility(short id)
            : base(id) {
        }

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Maniac_Invisiblity;
    }

    public class UseBrokenHeartAbility : BaseManiacItemAbility {
        public override bool willTurnOffInvisibility => false;
        public override bool willTurnOffAncientMask => false;
        /// <summary>
        /// Repeats the value BaseManiacItemAbility already returns for this property.
        /// </summary>
        public override bool ItemOverridesTargetValidation => true;

        public UseBrokenHeartAbility(short id)
            : base(id) {
        }

        public override ItemGroupTypes ItemGroup => ItemGroupTypes.Maniac_Heart;
    }
}
