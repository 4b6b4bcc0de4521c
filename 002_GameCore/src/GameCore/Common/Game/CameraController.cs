/*
 * Keeps one dynamic camera following the watched player and switches its settings between three
 * template cameras. Awake sets the templates' fields of view from the screen aspect. It then binds
 * cameraState so that each change reparents the dynamic camera under the chosen template's parent
 * and copies that template's settings. Once currentPlayer is set, Update recomputes that state and
 * the light toggles every frame. ShowPlayer points the follow targets and the status bar at a
 * player.
 */
using System;
using System.Collections.Generic;
using GameCore.Common.Game.Controller;
using GameCore.Tools.CameraFollow;
using GameCore.UI.Common;
using GameCore.UI.Map;
using UnityEngine;
using GameCore.Data;

namespace GameCore.Common.Game
{
    public class CameraController : MonoBehaviour
    {
        public List<MoveController> players;
        public  MoveController currentPlayer;
        public  SmoothFollow oldContainer;
        public  SmoothFollow newContainer;
        public  Light flashlight;
        public  Light pointlight;
        public  Camera dynamicCamera;
        public  Camera thirdPersonCamera;
        public  Camera firstPersonCamera;
        public  Camera oldCamera;
        private FollowPlayerController _followPlayer;
        [NonSerialized] 
        private Cell<int> cameraState = new Cell<int>();
        
        private void Awake() {
            var aspect = (float)Screen.width / Screen.height;
            // The field of view shrinks as the screen widens. At 1920x1080 the aspect is about
            // 1.778, which gives 10.8 degrees here and 64.8 degrees for first person.
            thirdPersonCamera.fieldOfView = (1920f / aspect) / 100;
            firstPersonCamera.fieldOfView = (1920f / aspect) / 100 * 6f;
            oldCamera.fieldOfView = (1920f / aspect) / 100;
            _followPlayer = LevelController.instance.levelData.FollowPlayer.GetComponent<FollowPlayerController>();
            cameraState.Bind(val =>
            {
                // A value of 0 selects the old camera, 1 selects third person, and any other value
                // selects first person.
                var source = val == 0 ? oldCamera : (val == 1 ? thirdPersonCamera : firstPersonCamera);
                dynamicCamera.transform.parent = source.transform.parent;
                dynamicCamera.CopyFrom(source);
            });
        }
        
        private void Update() {
            if (currentPlayer != null) {
                // A locked player switches to first person unless the old camera mode is forced.
                cameraState.value = UIMap.oldCamera ? 0 : (currentPlayer.playerObject.state.value == PlayerState.Locked ? 2 : 1);
                // The flashlight shows only when the setting is on and the local role is Survivor;
                // the point light shows only for the Maniac.
                flashlight.SetActiveSafe(UISettings.EnableFlashLight && LevelController.me.data.role == Role.Survivor);
                pointlight.SetActiveSafe(UISettings.EnableFlashLight && LevelController.me.data.role == Role.Maniac);
            }
        }
        
        public void AddPlayer(MoveController player) {
            players.Add(player);
        }
        
        public void ShowPlayer(MoveController player) {
            currentPlayer = player;
            _followPlayer.target = currentPlayer;
            oldContainer.target = currentPlayer;
            newContainer.target = currentPlayer;
            PlayerStatusbarManager.inst.SetCurrentPlayer(player.playerObject);
            var position = dynamicCamera.transform.localPosition;
            position.y = 45;
            // Tweens the dynamic camera to a local height of 45 over half a second, keeping its x
            // and z.
            TweenPosition.Begin(dynamicCamera.gameObject, 0.5f, position);
            // Removing and then adding the player moves it to the end of the list, or appends it
            // if it was absent.
            players.Remove(player);
            players.Add(player);
       }
       
       public void Reset() {
            players.Clear();
       }
    }
}
