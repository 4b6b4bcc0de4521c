using UnityEngine;

namespace GameCore.UI.Map
{
    /// <summary>
    /// Top line of the match screen, beside UIMap: an info line for short news ("found 15 gold")
    /// and a status line for what is going on now ("you are watching ..."). Each text stays for the
    /// seconds it was given; the status line is refreshed every frame by a caller that wants it
    /// kept.
    /// </summary>
    public class UIMapTopLine : MonoBehaviour
    {
        public UILabel labelInfo;
        public UILabel labelStatus;

        float infoTimeLeft;
        float statusTimeLeft;

        public static UIMapTopLine inst
        {
            get { return UIMap.inst.GetComponent<UIMapTopLine>(); }
        }

        /// <summary>
        /// Clears both lines for a new match.
        /// </summary>
        public void Init()
        {
            infoTimeLeft = 0f;
            statusTimeLeft = 0f;
            Show(labelInfo, null);
            Show(labelStatus, null);
        }

        /// <summary>
        /// Text may carry NGUI colour codes.
        /// </summary>
        public void SetInfo(string text, float duration)
        {
            infoTimeLeft = duration;
            Show(labelInfo, text);
        }

        public void SetStatus(string text, float duration)
        {
            statusTimeLeft = duration;
            Show(labelStatus, text);
        }

        void Update()
        {
            if (infoTimeLeft > 0f)
            {
                infoTimeLeft -= Time.deltaTime;
                if (infoTimeLeft <= 0f)
                    Show(labelInfo, null);
            }
            if (statusTimeLeft > 0f)
            {
                statusTimeLeft -= Time.deltaTime;
                if (statusTimeLeft <= 0f)
                    Show(labelStatus, null);
            }
        }

        /// <summary>
        /// A null text hides the line.
        /// </summary>
        static void Show(UILabel label, string text)
        {
            label.text = text ?? string.Empty;
            label.gameObject.SetActive(text != null);
        }
    }
}
