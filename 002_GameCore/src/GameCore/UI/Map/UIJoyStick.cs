using UnityEngine;

namespace GameCore.UI.Map
{
    /// <summary>
    /// On-screen stick. NGUI sends it OnPress when a touch goes down or up on it and OnDrag while
    /// the touch moves; the thumb follows the touch up to radius from the centre. GetTouchPosition
    /// is the thumb's offset as a fraction of radius (length 0 to 1), zero when released.
    /// </summary>
    public class UIJoyStick : MonoBehaviour
    {
        public Transform thumb;
        public float radius = 100f;

        Vector2 offset;

        public Vector2 GetTouchPosition
        {
            get { return offset / radius; }
        }

        /// <summary>
        /// Lets the stick go: the thumb returns to the centre.
        /// </summary>
        public void Reset()
        {
            SetOffset(Vector2.zero);
        }

        void OnPress(bool isPressed)
        {
            if (!isPressed)
                Reset();
        }

        void OnDrag(Vector2 delta)
        {
            var value = offset + delta;
            if (value.magnitude > radius)
                value = value.normalized * radius;
            SetOffset(value);
        }

        void OnDisable()
        {
            Reset();
        }

        void SetOffset(Vector2 value)
        {
            offset = value;
            thumb.localPosition = value;
        }
    }
}
