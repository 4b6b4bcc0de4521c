using System;
using UnityEngine;

namespace Galvaro.Tools
{
    /// <summary>
    /// A glow with sparks played over an element: Play shows it and runs the NGUI tweens under it
    /// from the start; bangDelay seconds later comes the bang, the moment the element's new value
    /// should appear, and actionOnBang is called. The action is read at the bang, so it may be set
    /// right after Play.
    /// </summary>
    public class GalvaroAnimationGlowSparks : MonoBehaviour
    {
        public float bangDelay = 0.5f;
        public Action actionOnBang;

        public void Play()
        {
            gameObject.SetActive(true);
            GalvaroTweensAnimator.PlayFormStart(GetComponentsInChildren<UITweener>());
            // A Play during a running animation starts it over, with one bang.
            CancelInvoke("Bang");
            Invoke("Bang", bangDelay);
        }

        void Bang()
        {
            if (actionOnBang != null)
                actionOnBang();
        }
    }
}
