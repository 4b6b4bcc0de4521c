namespace GameCore.Common.Game.Movement
{
    /// <summary>
    /// Why PlayerMovement.StopMovement is called. UsedJoystick keeps the targets and only cancels
    /// an ability approach; the others clear the targets. ToPoint is the joystick let go, the
    /// player then being sent to where it stands.
    /// </summary>
    public enum StopReason
    {
        ArrivedAtPathEndPoint,
        UsedJoystick,
        AIAgentDestroyedAction,
        ToPoint,
    }
}
