namespace GameCore.Common.Game
{
    /// <summary>
    /// The groups of scene colliders a raycaster tests. Each is paired by name with the
    /// VisibilityBlock it reports (see LevelVisibility); the client maps each to its layer mask.
    /// </summary>
    public enum PhysicsLayers
    {
        AbilityBlock,
        AbilityBlockWithoutDoors,
        ThrowAbilityBlock,
        VisionBlock,
    }
}
