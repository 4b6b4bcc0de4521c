using GameCore.Common.Game.Controller;

/// <summary>
/// The holy-water fire on a maniac: shown while the effect is on that character.
/// </summary>
public static class HolyWaterFireEffect
{
    const string prefabId = "effect_HolyWaterFire";

    public static void SetEffectState(MoveController chControl, bool isActive)
    {
        VisualEffectSetter.SetEffectState(prefabId, chControl, isActive);
    }
}
