namespace GameCore.Common.Game.Effects
{
    /// <summary>
    /// The kind of an effect, one per effect class (Camper also covers StuckedEffect, Fear also
    /// FacesOfDeathEffect); the effects bar picks icon, colour and caption by it.
    /// </summary>
    public enum EffectType
    {
        Adrenaline,
        Assistance,
        AuraOfWisdom,
        BloodRage,
        BloodThirst,
        Camper,
        Dead,
        EnergyDrink,
        Escaped,
        Fear,
        Flashlight,
        Fury,
        HealItem,
        HealItemSmall,
        Heart,
        HolyWater,
        Invisibility,
        Locked,
        Loneliness,
        Madness,
        ManiacSlowdown,
        Mask,
        RepeairItem,
        ShowManiac,
        ShowSurvivor,
        Slow,
        Stunned,
        UnlockItem,
        Wounded,
    }
}
