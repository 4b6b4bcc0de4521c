// The ad service is not rebuilt here: this is a plain stand-in for the ads panel that shows nothing.
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI
{
    /// <summary>
    /// The ads panel; the panel pool never switches it off with the other panels.
    /// </summary>
    public class AdsController : MonoBehaviour, IUIRootNode
    {
        /// <summary>
        /// There is no ad to show: nothing happens.
        /// </summary>
        public static void Show()
        {
            Debug.Log("AdsController.Show: no ad service, nothing is shown");
        }
    }
}
