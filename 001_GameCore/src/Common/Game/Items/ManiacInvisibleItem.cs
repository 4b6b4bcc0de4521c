/*
 * Cloak items use an abstract base that fixes the Maniac_Invisiblity cooldown group, the
 * invisible-cloak ability and a shared target check. Two concrete cloaks each start their own
 * effect for the item's duration. Because both cloaks share one check, a target under either
 * effect is rejected by both items. Because they also share one cooldown group, triggering one
 * cloak puts the other on cooldown for the same carrier.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.Items
{
    /// <summary>
    /// Базовый класс для предметов-плащей
    /// </summary>
    public abstract class ManiacInvisibleItem : BaseItem
    {
        public override bool OverridesTargetValidation => true;

        public override ItemGroupTypes CooldownGroup
        {
            get { return ItemGroupTypes.Maniac_Invisiblity; }
        }

        public ManiacInvisibleItem(ItemData data) : base(data)
        {
        }

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseInvisibleCloakAbility>();
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            var player = (PlayerObject) target;
            // Combines the two effects' active flags. Only invisible=false and cloaked=false gives
            // true; for example, invisible=false and cloaked=true gives false.
            return player.PlayerEffects.GetEffect<InvisibilityEffect>().active
                .Merge(
                    player.PlayerEffects.GetEffect<DrakulaCloakEffect>().active,
                    (invisible, cloaked) => !invisible && !cloaked);
        }
    }
    /// <summary>
    /// Плащ-невидимка
    /// </summary>
    public class InvisibleCloak : ManiacInvisibleItem
    {
        public InvisibleCloak(ItemData data) : base(data)
        {
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            target.PlayerEffects.StartEffect<InvisibilityEffect>(duration);
        }
    }
    /// <summary>
    /// Плащ Дракулы
    /// </summary>
    public class DrakulaCloak : ManiacInvisibleItem
    {
        public DrakulaCloak(ItemData data) : base(data)
        {
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            target.PlayerEffects.StartEffect<DrakulaCloakEffect>(duration);
        }
    }
}
