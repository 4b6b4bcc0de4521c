namespace GameCore.Data
{
    /// <summary>
    /// The behaviour of a bot. Each name is a key of the AI config: an action of an AI level
    /// carries one integer priority per role name (see GameDataStorage).
    /// </summary>
    public enum AIRole
    {
        Default,
    }
}
