/*
 * Spawns a floating text label, taken from a pool, at a target's local position. Good values get a
 * "+" prefix and colorGood, others get colorBad. If present, a rising position tween and an alpha
 * tween then play, and the end of the position tween deactivates the object.
 */
using System;
using UnityEngine;
using System.Linq;
using GameCore;
using Random = UnityEngine.Random;
using Galvaro.Tools;
using Object = UnityEngine.Object;

namespace GameCore.UI.Map {
/// <summary>
/// Создание всплывающих визуальных эффектов, при смерти/воскрешении, лечении/получении урона. 
/// </summary>
public class UIMapNumericAnimation : MonoBehaviour {
        private static UIMapNumericAnimation instValue;

        public static UIMapNumericAnimation inst {
            get {
                if (instValue == null) {
                    instValue = UIMap.inst.GetComponent<UIMapNumericAnimation>();
                }
                return instValue;
            }
        }

        public SimpleObjectPool pool;
        public Color colorGood,colorBad;

        public void Init(string text, int size, Transform target, bool isGood) {
            var obj = pool.GetObject();

            var tt = obj.GetComponent<UILabel>();
            if (isGood) {
                tt.text = "+" + text;
                tt.color = colorGood;
            } else {
                tt.text = text;
                tt.color = colorBad;
            }
            tt.fontSize = size;
            obj.transform.localPosition = target.localPosition;

            var tp = obj.GetComponent<TweenPosition>();
            if (tp != null) {
                // The start point is 100 units up, plus a random vertical shift of ±25 and a
                // random horizontal shift of ±50, and the end point is 250 above the start. With
                // both random values at 0.5, the label rises from 100 to 350 above the target.
                tp.from = obj.transform.localPosition + 
                          Vector3.up * (0.5f - Random.value) * 50 +
                          Vector3.right * (0.5f - Random.value)*100 +
                          Vector3.up * 100;
                tp.to = tp.from + Vector3.up * 250;

                // The handler is added only when the list is empty, so a pooled label that is
                // reused does not gain another deactivation handler on each call.
                if (tp.onFinished.Count == 0)
                    EventDelegate.Add(tp.onFinished, delegate { obj.SetActiveSafe(false); });
                tp.PlayFormStart();
            }

            var ta = obj.GetComponent<TweenAlpha>();
            if (ta != null) {
                ta.PlayFormStart();
            }
        }
    }
}
