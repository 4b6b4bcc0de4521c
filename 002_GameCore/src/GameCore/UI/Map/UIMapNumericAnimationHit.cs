/*
 * Floats a damage or healing text above the player's character. Init stops when LevelController
 * has no characterController or the text equals string.Empty. Otherwise it takes a pooled label,
 * sets the text and picks colorGood or colorBad, then places it from
 * UIFollowTarget.GetActualPosition for the character's transform. A position tween lifts it
 * straight up and an alpha tween plays. Unlike UIMapNumericAnimation, no "+" prefix or font size
 * is applied.
 */
using System;
using UnityEngine;
using GameCore;
using Random = UnityEngine.Random;
using Galvaro.Tools;
using Object = UnityEngine.Object;

namespace GameCore.UI.Map {
/// <summary>
/// Класс создает всплывающий с течением времени элемент получения урона или лечения, рассчитанный персонажем.
/// </summary>
public class UIMapNumericAnimationHit : MonoBehaviour {
        private static UIMapNumericAnimationHit instValue;

        public static UIMapNumericAnimationHit inst {
            get {
                if (instValue == null) {
                    instValue = UIMap.inst.GetComponent<UIMapNumericAnimationHit>();
                }
                return instValue;
            }
        }

        public SimpleObjectPool pool;
        public Color colorGood,colorBad;

        float upValue = 210;

        public void Init(string text, bool isGood = false) {
            if (LevelController.instance.characterController == null) {
                return;
            }
            // Only the empty string is rejected here, so a null text passes this check.
            if (text == string.Empty) {
                return;
            }

            var obj = pool.GetObject();

            var tt = obj.GetComponent<UILabel>();
            tt.text = text;
            if (isGood) {
                tt.color = colorGood;
            } else {
                tt.color = colorBad;
            }

            tt.UpdateNGUIText();
            obj.transform.localPosition = GameCore.UI.Common.Gizmos.UIFollowTarget.GetActualPosition(LevelController.instance.characterController.transform, obj.transform);

            var tp = obj.GetComponent<TweenPosition>();
            if (tp != null) {
                // There is no horizontal shift: for a computed position of (0, 0), the label moves
                // from (0, 210) to (0, 460).
                tp.from = obj.transform.localPosition + 
                          Vector3.up * upValue;
                tp.to = tp.from + Vector3.up * 250;
                
                // The handler is added only when the list is empty, so each pooled label gets a
                // single deactivation handler however often it is reused.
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
