/*
 * Adds a red overlay material to the local Survivor's skinned mesh and fades it with fear. Start
 * waits one second and then calls SetParams. SetParams appends a per-instance copy of redMaterial
 * to the renderer's materials only when the mesh belongs to the local Survivor, and it sets
 * isActive. FixedUpdate then writes the copy's _Alpha from the fear of the watched player.
 */
using GameCore.Data;
using UnityEngine;

namespace GameCore.Common.Game
{
    public class ColorAnimation : MonoBehaviour
    {
        public bool isActive;
        public Material redMaterial;
        private Renderer render;
        private GameCore.Common.Game.Controller.MoveController controller;
        
        private void Start() {
            Invoke("SetParams", 1f);
        }
        
        private void SetParams() {
            render = GetComponent<Renderer>();
            controller = LevelController.instance.characterController;
            // The overlay is set up only when the great-grandparent transform carries the local
            // character's name and that character is a Survivor.
            if (this.transform.parent.parent.parent.name == controller.transform.name && controller.playerData.role == Role.Survivor) {
                isActive = true;
                var materials = GetComponent<SkinnedMeshRenderer>().materials;
                // The new array is one slot longer than the existing materials, and the overlay
                // fills the last slot.
                Material[] materialsArray = new Material[materials.Length + 1];
                int counter = 0;
                foreach (var v in materials) {
                    materialsArray[counter++] = v;
                }
                // Copying the material keeps the shared asset unchanged when this instance's alpha
                // is set.
                redMaterial = new Material(redMaterial);
                redMaterial.name = controller.name;
                materialsArray[materialsArray.Length - 1] = redMaterial;
                render.materials = materialsArray;
            }
        }
        
        private void FixedUpdate() {
            controller = LevelController.instance.cameraController.currentPlayer;
            if (controller != null && isActive && controller.playerData.role == Role.Survivor) {
                // Fear is halved and rounded to two decimals. For example, fear 0.62 gives
                // round(31) = 31, so the alpha is 0.31.
                float alpha = (Mathf.Round(controller.playerObject.fear.value * 0.5f * 100));
                redMaterial.SetFloat("_Alpha", alpha / 100);
            }
        }
    }
}
