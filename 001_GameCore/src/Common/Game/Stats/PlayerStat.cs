namespace GameCore.Common.Game.Stats
{
    /// <summary>
    /// What a player earns experience and gold for. The values are the ids of the config's
    /// StatsExp rows and the keys of the end-of-match stats, which the rewards screen reads:
    /// 1-6 for survivors, 101-106 for maniacs. Survivor ids 3 (generators repaired) and 4 (gates
    /// opened) are shown there but never counted by the rules.
    /// </summary>
    public enum PlayerStat
    {
        None = 0,

        SurvivorHeal = 1,
        SurvivorFree = 2,
        SurvivorEscape = 5,
        SurvivorEscapeOther = 6,

        ManiacHit = 101,
        ManiacCatch = 102,
        ManiacKill = 103,
        ManiacDoor = 104,
        ManiacGenerator = 105,
        ManiacWin = 106,
    }
}
