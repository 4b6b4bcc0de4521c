/*
 * Names the room states, from waiting for joins to started.
 */
namespace GameSimulation.Core
{
    public enum RoomState
    {
        WaitingForJoin,
        WaitingForReady,
        Ready,
        Started,
    }
}
