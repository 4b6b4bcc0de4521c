/*
 * Each LateUpdate copies the target's position and sets this object's yaw to the player's local
 * rotation plus 90 degrees, keeping the other angles. It does nothing while any link is missing.
 */
using UnityEngine;
using GameCore.Common.Game.Controller;

namespace GameCore.Common.Game
{
    public class FollowPlayerController : MonoBehaviour
    {
        public MoveController target;

        void LateUpdate()
        {
            if(target == null || target.playerObject == null || target.playerObject.PlayerMovement == null)
            {
                return;
            }
            transform.position = target.transform.position;
            var angles = transform.localEulerAngles;
            angles.y = target.playerObject.PlayerMovement.localRotation.value + 90;
            transform.localEulerAngles = angles;
        }
    }
}
