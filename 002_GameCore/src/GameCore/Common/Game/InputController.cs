/*
 * Turns taps or left-button clicks into movement orders for the attached MoveController's player.
 * Each FixedUpdate reads the first touch or the held mouse button. A press that hits UI, or whose
 * target PlayerMovement.Input accepts, is ignored until release. Otherwise the screen point is
 * raycast onto the Floor and Objects layers, and the hit point is sent again every step.
 */
using System.Linq;
using GameCore.Common.Game.Controller;
using GameCore.Data;
using GameCore.Tools;
using UnityEngine;

namespace GameCore.Common.Game
{
    public class InputController : MonoBehaviour
    {
        private MoveController controller;

        /// <summary>
        /// Set when a press hit UI or was accepted, and cleared only when no touch or mouse button
        /// is down, so one press gives at most one accepted order.
        /// </summary>
        private bool ignoreInputs = false;
        private bool continuous = false;


        void Awake () {
            controller = GetComponent<MoveController>();
        }

        void FixedUpdate()
        {
            if (Input.touchSupported)
                TouchInput();
            else
                MouseInput();
        }

        private void TouchInput()
        {
            if (!Input.touches.Any())
            {
                ignoreInputs = false;
                continuous = false;
                return;
            }

            if (ignoreInputs)
                return;

            var touch = Input.touches.First();
            Check(touch.position);
        }

        private void MouseInput()
        {
            if (!Input.GetMouseButton(0))
            {
                ignoreInputs = false;
                continuous = false;
                return;
            }

            if (ignoreInputs)
                return;

            Check(Input.mousePosition);
        }

        private void Check(Vector3 input)
        {
            if (UICamera.Raycast(input))
            {
                ignoreInputs = true;
                return;
            }

            Ray ray = Camera.main.ScreenPointToRay(input);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("Floor", "Objects")))
            {
                Point target = hit.point.ConvertTopDownTo2D();
                var result = controller.playerObject.PlayerMovement.Input(target);
                continuous = true;
                if (result) 
                    ignoreInputs = true;
            }
        }
    }
}
