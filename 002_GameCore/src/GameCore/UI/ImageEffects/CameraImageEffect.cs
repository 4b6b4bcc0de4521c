/*
 * Runs the camera's rendered frame through mat as a full-screen pass, using Graphics.Blit in
 * OnRenderImage.
 */
using UnityEngine;

namespace GameCore.UI.ImageEffects
{
    public class CameraImageEffect : MonoBehaviour
    {
        public Material mat;
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination, mat);
        }
    }
}
