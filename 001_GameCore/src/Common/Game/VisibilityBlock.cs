using System;

namespace GameCore.Common.Game
{
    /// <summary>
    /// What keeps a seer from a target: distance, the physics layers of PhysicsLayers with the same
    /// names, or the target's invisibility. Several can block at once.
    /// </summary>
    [Flags]
    public enum VisibilityBlock
    {
        None = 0,
        OutOfRange = 1 << 0,
        AbilityBlock = 1 << 1,
        AbilityBlockWithoutDoors = 1 << 2,
        ThrowAbilityBlock = 1 << 3,
        VisionBlock = 1 << 4,
        Invisibility = 1 << 5,
    }
}
