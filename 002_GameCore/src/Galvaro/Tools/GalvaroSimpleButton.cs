using System.Collections.Generic;
using UnityEngine;

namespace Galvaro.Tools
{
    /// <summary>
    /// A plain button: NGUI sends the pressed object's behaviours OnPress(true) when the touch goes
    /// down and OnClick when it is released over it; each runs its list of handlers. A button that
    /// is not enabled ignores both.
    /// </summary>
    public class GalvaroSimpleButton : MonoBehaviour
    {
        public List<EventDelegate> onClick = new List<EventDelegate>();
        /// <summary>
        /// Runs when the press starts, before the click; the release itself runs nothing here.
        /// </summary>
        public List<EventDelegate> onPress = new List<EventDelegate>();
        public bool isEnabled = true;

        void OnPress(bool isPressed)
        {
            if (isPressed && isEnabled && enabled)
                EventDelegate.Execute(onPress);
        }

        void OnClick()
        {
            if (isEnabled && enabled)
                EventDelegate.Execute(onClick);
        }
    }
}
