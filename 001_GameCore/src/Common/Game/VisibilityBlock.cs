using System;

namespace GameCore.Common.Game
{
    /// <summary>
    /// What keeps a seer from a target: distance, the physics layers of PhysicsLayers with the same
    /// names, or the target's invisibility. Several can block at once. Callers test a layer's
    /// member as a mask; OutOfRange holds every layer's bit, so a target beyond range is blocked
    /// for every use.
    /// </summary>
    [Flags]
    public enum VisibilityBlock
    {
        None = 0,
        AbilityBlock = 1 << 1,
        AbilityBlockWithoutDoors = 1 << 2,
        ThrowAbilityBlock = 1 << 3,
        VisionBlock = 1 << 4,
        OutOfRange = 1 << 0 | AbilityBlock | AbilityBlockWithoutDoors | ThrowAbilityBlock | VisionBlock,
        Invisibility = 1 << 5,
    }
}
