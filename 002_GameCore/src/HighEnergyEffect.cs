using GameCore.Common.Game.Controller;

/// <summary>
/// The energy-drink glow on a survivor: shown while the effect is on that character.
/// </summary>
public static class HighEnergyEffect
{
    const string prefabId = "effect_HighEnergy";

    public static void SetEffectState(MoveController chControl, bool isActive)
    {
        VisualEffectSetter.SetEffectState(prefabId, chControl, isActive);
    }
}
