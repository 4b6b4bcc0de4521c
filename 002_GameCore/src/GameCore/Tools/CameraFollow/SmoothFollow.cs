/*
 * Moves this object toward a MoveController's position after each frame's movement. When rotate is
 * set, it also eases the yaw toward the player's facing.
 */
using GameCore.Common.Game.Controller;
using UnityEngine;

namespace GameCore.Tools.CameraFollow
{
    [AddComponentMenu("Camera Control/Smooth Follow")]
    public class SmoothFollow : MonoBehaviour
    {
        public MoveController target;
        public bool rotate = false;
        public float moveDamping = 10f;
        public float rotationDamping = 0.2f;

        private void LateUpdate()
        {
            if (target == null || target.playerObject == null || target.playerObject.PlayerMovement == null)
                return;

            var currentPosition = transform.position;
            var targetPosition = target.transform.position;

            // The fraction is moveDamping × deltaTime: 10 × 1/60 ≈ 0.17 of the remaining gap per
            // frame at 60 fps. Vector3.Lerp clamps it to 1 on long frames.
            transform.position = Vector3.Lerp(currentPosition, targetPosition, moveDamping * Time.deltaTime);

                if (!rotate) return;
                var wantedRotation = transform.localEulerAngles;
                // Facing plus 90 degrees. LerpAngle takes the short way round across 0/360.
                var wantedDir = target.playerObject.PlayerMovement.localRotation.value + 90f;

                wantedRotation.y = Mathf.LerpAngle(wantedRotation.y, wantedDir, rotationDamping * Time.deltaTime);

                transform.localEulerAngles = wantedRotation;
        } 
    }
}
