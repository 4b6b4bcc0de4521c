/*
 * Floats an experience gain above the player's character. Init stops when LevelController has no
 * characterController or the value is zero or less. Otherwise it takes a pooled label, writes
 * "+value" and places the label from UIFollowTarget.GetActualPosition for the character's
 * transform. A position tween then lifts the label and an alpha tween plays. The label's colour is
 * never set, so it keeps whatever colour the pooled object has.
 */
using System;
using UnityEngine;
using System.Linq;
using GameCore.Common.Game;
using GameCore.UI.Common.Gizmos;
using GameCore;
using Random = UnityEngine.Random;
using Galvaro.Tools;
using Object = UnityEngine.Object;

namespace GameCore.UI.Map {
/// <summary>
/// Класс создает всплывающий с течением времени элемент получения опыта. По сравнению с <see cref="UIMapNumericAnimation"/> имеет легкую корректировку потиционирования и не меняет визуальных эффектов.
/// </summary>
public class UIMapNumericAnimationExp : MonoBehaviour {
        private static UIMapNumericAnimationExp instValue;

        public static UIMapNumericAnimationExp inst {
            get {
                if (instValue == null) {
                    instValue = UIMap.inst.GetComponent<UIMapNumericAnimationExp>();
                }
                return instValue;
            }
        }

        public SimpleObjectPool pool;

        /// <summary>
        /// This is a fixed offset from the character's position: 210 up and 40 to the left.
        /// </summary>
        float upValue = 210;
        float rightValue = -40;

        public void Init(int value) { 
            if (LevelController.instance.characterController == null) {
                return;
            }
            if (value <= 0) {
                return;
            }

            var obj = pool.GetObject();

            var tt = obj.GetComponent<UILabel>();
            
            tt.text = "+" + value.ToString();
            // NGUI text is refreshed right after the new text is set, before positioning and
            // before the tweens start.
            tt.UpdateNGUIText();
            
            obj.transform.localPosition = UIFollowTarget.GetActualPosition(LevelController.instance.characterController.transform, obj.transform);

            var tp = obj.GetComponent<TweenPosition>();
            if (tp != null) {
                // For a computed position of (0, 0), the label moves from (-40, 210) to (-40,
                // 460).
                tp.from = obj.transform.localPosition + 
                          Vector3.up * upValue + 
                          Vector3.right * rightValue;
                tp.to = tp.from + Vector3.up * 250;
                
                // The deactivation handler is added only once per pooled object, so reuse does not
                // stack handlers.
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
