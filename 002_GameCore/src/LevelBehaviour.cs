using GameCore.Common.Game;
using GameCore.Prefabs;
using GameCore.UI.Map;
using UnityEngine;

/// <summary>
/// What the level scene gives the match: the footprints, the view made for each drop, how long a
/// door takes to open, and the camera's follow point.
/// </summary>
public class LevelBehaviour : MonoBehaviour
{
    public Steps steps;
    /// <summary>
    /// Copied for each drop on the ground.
    /// </summary>
    public DropView drop;
    /// <summary>
    /// Seconds.
    /// </summary>
    public float doorOpenTime = 1f;
    public FollowPlayerController FollowPlayer;
}
