/*
 * Once UpdateShader is called, the Camera on this object draws every object with shader, because
 * the tag is empty.
 */
using UnityEngine;

namespace GameCore.Tools.LightRendering
{
    public class CameraLightRenderer : MonoBehaviour {
        public Shader shader;
        Camera camera;

        public void UpdateShader()
        {
            camera = GetComponent<Camera>();
            camera.SetReplacementShader(shader, string.Empty);
        }
    }
}
