using System.Collections.Generic;

namespace Galvaro.Tools
{
    /// <summary>
    /// Plays NGUI tweens from a known end instead of from wherever they stopped last time: from the
    /// start forward, from the end backward, or puts them at the start or the end and stops them.
    /// Each takes one tween (also as an extension), several, or a list.
    /// </summary>
    public static class GalvaroTweensAnimator
    {
        /// <summary>
        /// Rewinds to the start and plays forward; the tween's delay counts again.
        /// </summary>
        public static void PlayFormStart(this UITweener tween)
        {
            tween.ResetToBeginning();
            Put(tween, 0f, false);
            tween.PlayForward();
        }

        public static void PlayFormStart(params UITweener[] tweens)
        {
            PlayFormStart((IEnumerable<UITweener>)tweens);
        }

        public static void PlayFormStart(IEnumerable<UITweener> tweens)
        {
            foreach (var tween in tweens)
                PlayFormStart(tween);
        }

        /// <summary>
        /// Jumps to the end and plays back to the start.
        /// </summary>
        public static void PlayFormEnd(this UITweener tween)
        {
            tween.ResetToBeginning();
            Put(tween, 1f, false);
            tween.PlayReverse();
        }

        /// <summary>
        /// Shows the tween's start state and stops it there.
        /// </summary>
        public static void SetNull(this UITweener tween)
        {
            Put(tween, 0f, false);
            tween.enabled = false;
        }

        public static void SetNull(params UITweener[] tweens)
        {
            SetNull((IEnumerable<UITweener>)tweens);
        }

        public static void SetNull(IEnumerable<UITweener> tweens)
        {
            foreach (var tween in tweens)
                SetNull(tween);
        }

        /// <summary>
        /// Shows the tween's end state and stops it there.
        /// </summary>
        public static void SetFinish(this UITweener tween)
        {
            Put(tween, 1f, true);
            tween.enabled = false;
        }

        public static void SetFinish(IEnumerable<UITweener> tweens)
        {
            foreach (var tween in tweens)
                SetFinish(tween);
        }

        static void Put(UITweener tween, float factor, bool isFinished)
        {
            tween.tweenFactor = factor;
            tween.Sample(factor, isFinished);
        }
    }
}
