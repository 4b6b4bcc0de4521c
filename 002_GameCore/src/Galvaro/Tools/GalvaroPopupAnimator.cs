using UnityEngine;

namespace Galvaro.Tools
{
    /// <summary>
    /// Closes a popup window. The window is shown by switching objDeactivateOnHide on, and is
    /// closed by Hide, which switches that object off again; whether the popup is open is read from
    /// that object's activeSelf.
    /// </summary>
    public class GalvaroPopupAnimator : MonoBehaviour
    {
        public GameObject objDeactivateOnHide;

        public void Hide()
        {
            objDeactivateOnHide.SetActive(false);
        }
    }
}
