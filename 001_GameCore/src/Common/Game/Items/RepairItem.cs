/*
 * Defines repair items that start a repair effect on the target for the item's duration, passing
 * the configured repair bonus truncated to an integer. They are valid only while that effect is
 * not already active. Nippers and ToolBox reuse this unchanged and differ only in their item data.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using ZergRush.ReactiveCore;

namespace GameCore.Common.Game.Items
{
	public class RepairItem : BaseItem
	{
        
        public float repairBonus;
        public override bool OverridesTargetValidation { get { return true; } }
        public override ItemGroupTypes CooldownGroup => ItemGroupTypes.Survivor_RepairItem;

        public RepairItem(ItemData data) : base(data)
			
		{
		}
        
        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseRepairItemAbility>();
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            // A repairBonus of 7.8 reaches the effect as 7.
            target.PlayerEffects.StartEffect<RepairItemEffect>(ef => ef.repairBonus.value = (int) repairBonus, duration);
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            return ((PlayerObject) target).PlayerEffects.GetEffect<RepairItemEffect>().active.Map(act => !act);
        }
    }

    public class Nippers : RepairItem
    {
        public Nippers(ItemData data) : base(data)
        {
        }
    }

    public class ToolBox : RepairItem
    {
        public ToolBox(ItemData data) : base(data)
        {
        }
    }
}
