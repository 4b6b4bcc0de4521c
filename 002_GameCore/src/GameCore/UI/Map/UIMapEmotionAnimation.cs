/*
 * Shows an emotion bubble over a target. The instance is found lazily on the UIMap object.
 * InitEmotion takes an object from the pool, activates it, and passes colour, text, target and a
 * value of 1.5 to its EmotionBubble.
 */
using System;
using UnityEngine;
using GameCore;
using Random = UnityEngine.Random;
using Galvaro.Tools;
using Object = UnityEngine.Object;

namespace GameCore.UI.Map {
    public class UIMapEmotionAnimation : MonoBehaviour {
        private static UIMapEmotionAnimation ist;

        public static UIMapEmotionAnimation Instance {
            get {
                if (ist == null) {
                    ist = UIMap.inst.GetComponent<UIMapEmotionAnimation>();
                }
                return ist;
            }
        }

        public SimpleObjectPool pool;

        public void InitEmotion(Color color, string text, Transform target) {
            var obj = pool.GetObject();
            obj.SetActiveSafe(true);

            var tt = obj.GetComponent<EmotionBubble>();
            tt.InitBubble(color, text, 1.5f, target);
        }
    }
}
