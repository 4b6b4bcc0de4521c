/*
 * Help popup. Awake loads the help text asset from Resources and turns its [b], [/b] and [tab]
 * markers into NGUI color tags and bullets. Init opens the popup and decides whether the scroll
 * view returns to the top. Update refreshes the scroll view while the opening scale tween runs.
 */
using GameCore.Common.AudioSystem;
using GameCore.Common;
using GameCore.UI.Common;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI
{
    public class UIHelp : MonoBehaviour, IUIPopUpWindow
    {
        public static UIHelp instance
        {
            get { return StateMachine.PanelPool.GetPopup<UIHelp>(); }
        }

        private const string path = "help";

        private const string mainColorTag = "[8E8E8EFF]";

        [SerializeField] private UILabel labelDescription;
        [SerializeField] private UIScrollView scroll;
        [SerializeField] private TweenScale tweenScaler;

        private float lastView = 0;
        private bool isNeedUpdate = true;
        private bool isNeedUpdatePosition = true;

        private void Awake()
        {
            string rawString = mainColorTag + Resources.Load<TextAsset>(path).text;
            // The text starts in the gray main color. [-] pops that color, so bold sections use
            // the label's own color, and [/b] switches back to gray.
            rawString = rawString.Replace("[b]", "[-]   ");
            rawString = rawString.Replace("[/b]", mainColorTag);
            rawString = rawString.Replace("[tab]", " • ");
            
            Debug.LogWarning(rawString);
            
            labelDescription.text = rawString;
        }

        void OnDisable()
        {
            // Records when the popup closed; Init uses this to decide whether to keep the scroll
            // position.
            lastView = Time.realtimeSinceStartup;
        }

        public void Init()
        {
            StateMachine.Instance.ActivatePopup(typeof(UIHelp));
            // The scroll returns to the top on the first open or after more than 30 s closed;
            // otherwise the previous position is kept.
            isNeedUpdatePosition = lastView <= 0 || Time.realtimeSinceStartup - lastView > 30;
            isNeedUpdate = true;
        }

        private void Update()
        {
            if (isNeedUpdate)
            {
                UpdateScroll();
            }

            // Because this check comes after UpdateScroll, the scroll view is refreshed at least
            // once after Init, and refreshing stops once the scale tween is done.
            if (!tweenScaler.enabled)
            {
                isNeedUpdate = false;
            }
        }

        private void UpdateScroll()
        {
            if (isNeedUpdatePosition)
            {
                scroll.ResetPosition();
            }
            scroll.UpdatePosition();
            scroll.UpdateScrollbars();
            scroll.verticalScrollBar.ForceUpdate();
        }
    }
}
