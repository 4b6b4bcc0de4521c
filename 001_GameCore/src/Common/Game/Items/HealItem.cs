/*
 * Defines healing items that start a timed heal effect on the target, passing the configured heal
 * bonus truncated to an integer. Base heal items are valid on any target. Bandage instead starts a
 * smaller effect and is valid only while that effect is not running. FirstAid and MedKit reuse the
 * base behaviour with their own data.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using ZergRush.ReactiveCore;

namespace GameCore.Common.Game.Items
{
	public class HealItem : BaseItem
	{
        /// <summary>
        /// Kept as a float but cast to int when handed to the effect, so 12.9 arrives as 12.
        /// </summary>
        public float healBonus;
        public float healSelf;
        public override bool OverridesTargetValidation { get { return true; } }
        public override ItemGroupTypes CooldownGroup => ItemGroupTypes.Survivor_HealItem;

        public HealItem(ItemData data) : base(data)
			
		{
		}

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseHealItemAbility>();
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            target.PlayerEffects.StartEffect<HealItemEffect>(ef => ef.healBonus.value = (int) healBonus, duration);
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            // A constant true cell, so validity never changes for FirstAid, MedKit or the base
            // item.
            return StaticCell<bool>.Intern(true);
        }
    }

    public class Bandage : HealItem
    {
        public Bandage(ItemData data) : base(data)
        {
        }
        
        protected override void ApplyInternal(PlayerObject target)
        {
            target.PlayerEffects.StartEffect<HealItemSmallEffect>(ef => ef.healBonus.value = (int) healBonus, duration);
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            return ((PlayerObject) target).PlayerEffects.GetEffect<HealItemSmallEffect>().active.Map(act => !act);
        }
    }

    public class FirstAid : HealItem
    {
        public FirstAid(ItemData data) : base(data)
        {
        }
    }

    public class MedKit : HealItem
    {
        public MedKit(ItemData data) : base(data)
        {
        }
    }
}
