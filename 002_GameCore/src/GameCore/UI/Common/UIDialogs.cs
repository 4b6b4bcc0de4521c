/// <summary>
/// Header: system-dynamic_dialogs
/// Содержит в себе основную логику создания динамичных диалоговых окон
/// </summary>

using System.Collections.Generic;
using GameCore.UI.Prefab;
using UnityEngine;
using Galvaro.Tools;

namespace GameCore.UI.Common
{
    /// <summary>
    /// Shows one global message at a time from a FIFO queue and keeps popups alive until their
    /// alpha tween finishes. The lists are static, so they are shared by every instance.
    /// </summary>
    public class UIDialogs : MonoBehaviour
    {
        public const string defaultTextColor = "[8F8F8FFF]";
        #region Параметры
        /// <summary>
        /// One message's timeline: fade in over 0.25, hold until 3.25, fade out until 3.5, then
        /// deactivate.
        /// </summary>
        private const float fadeTime = 0.25f;
        private const float minShowTime = 1f;
        private const float showTime = 3f;
        
        private static List<GameObject> listOfPopups = new List<GameObject>();
        private static float timeOfClear = 0f;
        private static UIDialogs instValue;
        public static List<string> listOfMessages = new List<string>(); //< список сообщений, которые было принято положить на экран (путём вызова статичных методов)
        public UILabel labelGlobalMessage;
        #endregion
        #region Константы
        public static UIDialogs inst
        {
            get
            {
                if (instValue == null)
                {
                    instValue = GameObject.Find("/UI Root/Dialogs").GetComponent<UIDialogs>();
                }
                return instValue;
            }
        }
        #endregion
        
        /// <summary>
        /// Создача UI диалогового окна на основе префаба PrefabCollection/Popup
        /// потенциально имеется удаление окна по завершению
        /// во всплывающих окнах меняется объекта TextLable, и его дочерний TweenAlpha
        /// </summary>
        /// <param name="txt">Надпись, которая будет отображаться во всплывающем диалоге</param>
        public static void InitPopup(string txt)
        {
            // For 3 seconds after ForcedFinish, new popups are dropped silently.
            if ((Time.realtimeSinceStartup - timeOfClear) < showTime) return;// создание полноценного диалога во время текущей обработки сообщения не предусмотрена, иначе возможны коллизии с данными
            var newPopup = NGUITools.AddChild(inst.gameObject, PrefabCollection.GetPrefab("Popup"));
            listOfPopups.Add(newPopup);
            newPopup.transform.GetChild(0).GetComponent<UILabel>().text = txt;
            var tweenObj = newPopup.GetComponent<TweenAlpha>();
            tweenObj.onFinished.Clear();
            tweenObj.enabled = true;
            // The popup removes itself from the list when its tween ends. ForcedFinish may already
            // have destroyed it, and Contains guards against a double remove.
            EventDelegate.Add(tweenObj.onFinished, () =>
            {
                if (listOfPopups.Contains(newPopup))
                    listOfPopups.Remove(newPopup);
                Destroy(newPopup);
            });
        }
        /// <summary>
        /// Добавки новых элементов
        /// </summary>
        /// <param name="newMessage"></param>
        public static void AddMessageToList(string newMessage)
        {
            // A message equal to the last queued one is skipped. When the queue is empty, it is
            // compared with the text on screen instead.
            if (listOfMessages.Count > 0)
            {
                if (string.Compare(listOfMessages[listOfMessages.Count - 1], newMessage) == 0)
                    return;
            }
            else if (inst.labelGlobalMessage.gameObject.activeSelf)
            {
                if (string.Compare(inst.labelGlobalMessage.text, newMessage) == 0)
                {//если добавлятся новое сообщение, соответствующее текущему сообщению
                    // If the duplicate arrives before the fade-out begins, the timer goes back to
                    // the end of the fade-in, which extends the hold time. Once the fade-out has
                    // started, the duplicate is dropped.
                    if (inst.currentTimer < (showTime - fadeTime))  //остановить затухание, и потом ожидать до появления конечного времени
                        inst.currentTimer = fadeTime;
                    return;
                }
            }
            listOfMessages.Add(newMessage);
        }
        private void Awake()
        {
            DeactivateLabel();
        }

        private float currentTimer = 0;//< показательное время затухания лэйбла

        private void Update()
        {
            if (!labelGlobalMessage.gameObject.activeSelf && listOfMessages.Count > 0)
            {
                labelGlobalMessage.text = listOfMessages[0];
                listOfMessages.RemoveAt(0);
                labelGlobalMessage.gameObject.SetActive(true);
                currentTimer = 0;
            }
            else if (labelGlobalMessage.gameObject.activeSelf)
            {
                // Order matters here: deactivate after 3.5, fade in below 0.25, fade out above
                // 3.25, otherwise full alpha.
                if (currentTimer > (showTime + fadeTime * 2f)) // окончательное время дизактивации
                    labelGlobalMessage.gameObject.SetActive(false);
                else if (currentTimer < fadeTime) // время дизактивации лэйбла(показательное)
                    labelGlobalMessage.alpha = currentTimer / fadeTime;
                else if (currentTimer > (showTime + fadeTime))
                    labelGlobalMessage.alpha = 1 - ((currentTimer - fadeTime - showTime) / fadeTime);
                else
                    labelGlobalMessage.alpha = 1;
                currentTimer += Time.deltaTime;
                // When messages are waiting, the timer jumps ahead to 2.25, so the current message
                // lasts about 1.25 more seconds and the queue drains faster.
                if (listOfMessages.Count > 0 && currentTimer < 2.25f)
                {
                    currentTimer = 2.25f;// окончательное время ожидания
                }
            }
        }
        /// <summary>
        /// Дезактивация лэйбла на экране
        /// </summary>
        public void DeactivateLabel()
        {
            GalvaroTweensAnimator.SetNull(labelGlobalMessage.GetComponent<TweenAlpha>());
            labelGlobalMessage.gameObject.SetActive(false);
        }
        /// <summary>
        /// Форсированная зачистка лэйбла
        /// </summary>
        public void ForcedFinish()
        {
            // Marks the start of the popup cooldown that InitPopup checks.
            timeOfClear = Time.realtimeSinceStartup;
            foreach (var obj in listOfPopups)
            {
                if (obj != null)
                    Destroy(obj);
            }
            listOfPopups.Clear();
            DeactivateLabel();
            listOfMessages.Clear();
        }
    } 
}
