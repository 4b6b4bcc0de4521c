/*
 * Checks a requested 2D movement against physics by really moving the character's
 * CharacterController, measuring how far it went, then putting the controller back at its starting
 * local position. The measured displacement reflects collisions rather than the request, is
 * returned in 2D and, when applied, is added to the parent transform. The parent therefore carries
 * the position while the controller keeps its offset.
 */
using GameCore.Common.Game.Movement;
using GameCore.Data;
using GameCore.Data.MapObjects;
using UnityEngine;
using GameCore.Tools;

namespace GameCore.Common.Game.Controller
{
    public class CharacterControllerMovementValidator : IMovementValidator
    {
        public GameCore.Data.Point ValidateMovement(GameCore.Data.PlayerObject player, GameCore.Data.Point movement, float deltaTime, bool apply)
        {
            var cc = (CharacterController)Level.PhysicsControllers[player.instanceId];

            var startpos = cc.transform.localPosition;
            var startworldpos = cc.transform.position;

            // Adds a per-frame vertical offset of (stepOffset up + gravity) * deltaTime; for
            // example stepOffset 0.3, gravity -9.81 and deltaTime 0.02 give (0.3 - 9.81) * 0.02 ≈
            // -0.19.
            var vec = GeomUtils.Convert2DToTopDown(movement) + (Vector3.up * cc.stepOffset + Physics.gravity) * deltaTime;
            cc.Move(vec);

            var vector = cc.transform.position - startworldpos;
            cc.transform.localPosition = startpos;
            if (apply)
                cc.transform.parent.position += vector;
            return GeomUtils.ConvertTopDownTo2D(vector);
        }
        public GameCore.Data.Point ValidateMovement(GameCore.Data.PlayerObject player, GameCore.Data.Point movement, float deltaTime, bool apply, ref object controllerRef)
        {
            CharacterController cc;
            // The controller is looked up once and cached in controllerRef, so later calls passing
            // the same ref skip the lookup.
            if (controllerRef == null)
            {
                var moveController = global::LevelController.GetMoveController(player.instanceId);
                cc = moveController.ViewsController.CurrentView.CharacterController;
                controllerRef = cc;
            }
            else
                cc = (CharacterController)controllerRef;

            var startpos = cc.transform.localPosition;
            var startworldpos = cc.transform.position;

            var vec = GeomUtils.Convert2DToTopDown(movement) + (Vector3.up * cc.stepOffset + Physics.gravity) * deltaTime;
            cc.Move(vec);

            var vector = cc.transform.position - startworldpos;
            cc.transform.localPosition = startpos;
            // In offline simulation the move is applied even when apply is false.
            if (apply || Config.IsOfflineSimulation)
                cc.transform.parent.position += vector;
            return GeomUtils.ConvertTopDownTo2D(vector);
        }
    }


}
