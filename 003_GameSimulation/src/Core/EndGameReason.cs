/*
 * Lists the reasons a game can end, from a player leaving to no survivors.
 */
namespace GameSimulation.Core
{
    public enum EndGameReason
    {
        PlayerLeft,
        Escaped,
        Dead,
        ManiacLeft,
        NoAliveSurvivors,
    }
}
