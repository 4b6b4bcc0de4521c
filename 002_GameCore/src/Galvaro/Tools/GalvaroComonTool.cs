using UnityEngine;

namespace Galvaro.Tools
{
    /// <summary>
    /// Small helpers shared by the screens.
    /// </summary>
    public static class GalvaroComonTool
    {
        public static int screenWidth
        {
            get { return Screen.width; }
        }

        public static int screenHeight
        {
            get { return Screen.height; }
        }

        /// <summary>
        /// Where item is, in the local space of relativeTo, so widgets under different parents can
        /// be compared.
        /// </summary>
        public static Vector3 GetRelativeLocalPosition(Transform item, Transform relativeTo)
        {
            return relativeTo.InverseTransformPoint(item.position);
        }

        /// <summary>
        /// Switches the object on or off at once, and only when its own state differs.
        /// </summary>
        public static void SetActiveFast(this GameObject obj, bool isActive)
        {
            if (obj.activeSelf != isActive)
                obj.SetActive(isActive);
        }
    }
}
