namespace GameCore.Enums
{
    /// <summary>
    /// How the local character is steered: the on-screen stick, tapping where to go, or keys.
    /// </summary>
    public enum ControlType
    {
        Joystick,
        Touch,
        WASD
    }
}
