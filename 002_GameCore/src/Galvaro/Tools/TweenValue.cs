using System.Globalization;
using UnityEngine;

namespace Galvaro.Tools
{
    /// <summary>
    /// An NGUI tween of a number: it counts from 'from' to 'to' and writes the rounded value into
    /// the UILabel on its object (without a label it only counts).
    /// </summary>
    public class TweenValue : UITweener
    {
        public float from;
        public float to;

        UILabel mLabel;
        bool mLabelSearched;

        UILabel label
        {
            get
            {
                if (!mLabelSearched)
                {
                    mLabel = GetComponent<UILabel>();
                    mLabelSearched = true;
                }
                return mLabel;
            }
        }

        protected override void OnUpdate(float factor, bool isFinished)
        {
            if (label != null)
                label.text = Mathf.RoundToInt(Mathf.Lerp(from, to, factor)).ToString();
        }

        /// <summary>
        /// The number the label shows now, or 0 if it shows none.
        /// </summary>
        public float TryParseValue()
        {
            float value;
            if (label != null && float.TryParse(label.text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return 0f;
        }
    }
}
