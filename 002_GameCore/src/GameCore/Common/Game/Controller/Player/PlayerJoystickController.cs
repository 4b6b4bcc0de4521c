/*
 * Drives the local player from the on-screen joystick. AfterInit shows the joystick and tracks
 * whether the player's speed is positive. Each Update turns the stick direction, rotated by the
 * camera's yaw, into a short target just ahead of the player and a matching rotation, or halts the
 * player when the stick is released. It then lets MoveController.Update run.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Data.MapObjects;
using UnityEngine;
using GameCore.Common.Game.Movement;
using GameCore.UI.Map;

namespace GameCore.Common.Game.Controller.Player
{
    public class PlayerJoystickController : MoveController
    {
        private UIJoyStick joystick;
        private bool _active = false;
        /// <summary>
        /// Blend factor multiplied by Time.deltaTime; at 60 fps it gives 12 * 0.0167 ≈ 0.2 per
        /// frame.
        /// </summary>
        private float lerp = 12;
        protected override void AfterInit()
        {
            joystick = GameCore.UI.Map.UIMap.inst.joystick;
            joystick.SetActiveSafe(true);
            GoToButton.controller = this;

            // Joystick steering acts only while speed is above zero, so a speed of 0 disables it.
            playerObject.speed.Bind(val=>
            {
                _active = val > 0;
            }, Priority.Low);
        }
        protected override void Update()
        {
            // Without a current view the whole frame is skipped, including base.Update.
            if (ViewsController == null || ViewsController.CurrentView == null)
                return;

            Vector2 joystickDirection = joystick.GetTouchPosition;
            if (joystickDirection.sqrMagnitude > 0f)
            {
                global::LevelController.me.PlayerAbilities.TryCancelCurrentAbilityFromJoystick();
                global::LevelController.me.PlayerMovement.MovingInput = true;
            }
            else
            {
                global::LevelController.me.PlayerMovement.MovingInput = false;
            }

            if (!playerObject.isRecovering && _active)
            {
                Point playerPosition = playerObject.PlayerMovement.localPosition.value;
                if (joystickDirection.sqrMagnitude > 0f)
                {
                    float camY;
                    camY = global::LevelController.instance.cameraController.dynamicCamera.transform.eulerAngles.y;
                    Point charDir = Point.FromAngle(playerObject.PlayerMovement.localRotation.value);
                    Point nextDir;
                    // The stick's y is negated and the result rotated by the camera's yaw, then
                    // blended from the current facing with factor lerp * deltaTime.
                    Point newDir = new Point(joystickDirection.x, joystickDirection.y*-1);
                    nextDir = Data.Point.Lerp(charDir, newDir.Rotate(camY), lerp * Time.deltaTime);

                    // Stopping first clears the previous movement, before the new target one step
                    // of nextDir ahead is set.
                    playerObject.PlayerMovement.StopMovement(StopReason.UsedJoystick);

                    playerObject.PlayerMovement.SetFinalTarget(playerPosition + nextDir);
                    playerObject.PlayerMovement.SetRotation((short)nextDir.Direction());
                }
                else
                {
                    // With the stick released the character halts in place, unless an ability is
                    // in use.
                    if (playerObject.PlayerAbilities.CurrentAbilityState.value != Abilities.PlayerAbilities.AbilityStates.Using)
                    {


                        playerObject.PlayerMovement.StopMovement(StopReason.ToPoint);
                        playerObject.PlayerMovement.SetFinalTarget(playerPosition);

                        // After halting, the player turns toward the current ability target when
                        // there is one other than the player itself.
                        var target = playerObject.PlayerAbilities.CurrentAbilityTarget.value;
                        if (target != null && target != playerObject)
                        {
                            var direction = playerPosition.Direction(target.GetPosition());
                            playerObject.PlayerMovement.SetRotation((short)direction);
                        }
                    }
                }
            }

            base.Update();
        }

        protected override void OnDestroy()
        {
            joystick.SetActiveSafe(false);
            joystick = null;
            base.OnDestroy();
        }
    }


}
