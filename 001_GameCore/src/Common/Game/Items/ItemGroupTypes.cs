namespace GameCore.Common.Game.Items
{
    /// <summary>
    /// Items of one group share a cooldown (see ItemGroupCooldowns); NoCooldown items have none.
    /// </summary>
    public enum ItemGroupTypes
    {
        NoCooldown,

        Survivor_Compass,
        Survivor_Flashlight,
        Survivor_Grenade,
        Survivor_HealItem,
        Survivor_HolyWater,
        Survivor_Invisibility,
        Survivor_RepairItem,
        Survivor_Stimulator,
        Survivor_UnlockItem,

        Maniac_Compass,
        Maniac_Heart,
        Maniac_Invisiblity,
        Maniac_Mask,
        Maniac_Stimulator,
        Maniac_ThrowingWeapon,
    }
}
