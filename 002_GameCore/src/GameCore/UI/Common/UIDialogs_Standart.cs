/// <summary>
/// Header: system-dynamic_dialogs
/// Содержит в себе основную логику создания динамичных диалоговых(стандартного формата) окон
/// </summary>

using System;
using GameCore.Common.AudioSystem;
using UnityEngine;

namespace GameCore.UI.Common
{
    /// <summary>
    /// One standard dialog (title, text, up to two buttons and an input field) that each InitDialog
    /// call reconfigures in place, sharing its visibility state through static fields.
    /// </summary>
    public class UIDialogs_Standart : MonoBehaviour
    {
        #region Параметры
        [Header(" == СТАНДАРТНЫЙ ДИАЛОГ == ", order = 1)]
        public Transform anchor;
        public UILabel title;
        public UILabel text;
        public Galvaro.Tools.GalvaroSimpleButton btnMain, btnSecond;
        public Galvaro.Tools.GalvaroSimpleButton btnBackGround;
        public UIWidget wgtBackground;
        public Galvaro.Tools.GalvaroPopupAnimator popupWindow;
        [Header(" == ПОЛЕ ВВОДА == ", order = 1)]
        public UIInput inputField;

        private static UIDialogs_Standart instValue;
        #endregion
        #region Атрибуты
        public static UIDialogs_Standart inst
        {
            get
            {
                if (instValue == null)
                {
                    // Found on the same GameObject as UIDialogs.inst, so both components must sit
                    // on that object.
                    instValue = UIDialogs.inst.GetComponent<UIDialogs_Standart>();
                }
                return instValue;
            }
        }

        /// <summary>
        /// Set by InitDialog and cleared only by Hide. Closing through a button calls
        /// popupWindow.Hide directly and leaves it true, which is why isActiveted also checks
        /// objDeactivateOnHide.
        /// </summary>
        private static bool isFormShown = false; //< отображается ли стандартный диалог в данный момент

        public static bool isActiveted
        {
            get{ return isFormShown && inst.popupWindow.objDeactivateOnHide.activeSelf;}
            set
            {
                // Assigning false to an active dialog either quits the application (when
                // isDeactivateOnPress is false) or hides the dialog. Assigning true, or false
                // while inactive, does nothing.
                if (isActiveted && !value)
                {
                    if (!isDeactivateOnPress)
                    {
                        Application.Quit(); //< выход из игры
                    }
                    else
                    {
                        inst.Hide();
                    }
                }
            }
        }

        /// <summary>
        /// InitDialog resets this to true. Setting it to false afterwards keeps the dialog open on
        /// button presses and makes isActiveted = false quit the application.
        /// </summary>
        public static bool isDeactivateOnPress = true; //< имеет ли возможность диалог деактивироваться при последующих инициализациях (при окнах с глобальном плане полноценной инициализации не подразумевается)
        #endregion
        #region Методы
        /// <summary>
        /// Инициализация стандартного диалога
        /// </summary>
        /// <param name="strTitle">Заголовок диалога</param>
        /// <param name="strText">Текст диалога</param>
        /// <param name="btnMainText">Надпись главной кнопки</param>
        /// <param name="actionMain">Действие главной кнопки</param>
        /// <param name="btnSecondText">Надпись второстепенной кнопки</param>
        /// <param name="actionSecond">Действие второстепенной кнопки</param>
        public void InitDialog(string strTitle, string strText, 
            string btnMainText = null, Action actionMain = null, 
            string btnSecondText = null, Action actionSecond = null)
        {
            isFormShown = true;
            // Reset on every init, so a false value from an earlier dialog does not carry over.
            isDeactivateOnPress = true;
            title.text = strTitle;
            text.text = strText;
            text.UpdateNGUIText();
            // With a main-button label, the background button is disabled and only the buttons
            // close the dialog. Without one, both buttons are hidden and the background button is
            // enabled instead.
            if (!string.IsNullOrEmpty(btnMainText))
            {
                btnBackGround.isEnabled = false;
                btnMain.gameObject.SetActiveSafe(true);
                // The same button objects are reused, so old handlers are cleared before the new
                // one is added.
                btnMain.onClick.Clear();
                btnMain.transform.GetChild(0).GetComponent<UILabel>().text = btnMainText;
                EventDelegate.Add(btnMain.onClick, () =>
                {
                    AudioManager.Play("menu_click");
                    actionMain?.Invoke();
                    // Checked at click time, so actionMain itself may set isDeactivateOnPress to
                    // false to keep the dialog open.
                    if (isDeactivateOnPress)
                        popupWindow.Hide();
                });
                // The second button appears only together with a main button; a second label given
                // without a main label is ignored.
                if (!string.IsNullOrEmpty(btnSecondText))
                {
                    btnSecond.gameObject.SetActiveSafe(true);
                    btnSecond.onClick.Clear();
                    btnSecond.transform.GetChild(0).GetComponent<UILabel>().text = btnSecondText;
                    EventDelegate.Add(btnSecond.onClick, () =>
                    {
                        AudioManager.Play("menu_click");
                        actionSecond?.Invoke();
                        if (isDeactivateOnPress)
                            popupWindow.Hide();
                    });
                }
                else
                {
                    btnSecond.gameObject.SetActiveSafe(false);
                }
            }
            else
            {
                btnMain.gameObject.SetActiveSafe(false);
                btnSecond.gameObject.SetActiveSafe(false);
                btnBackGround.isEnabled = true;
            }
            // The input is hidden on every init; SwitchToInput must be called after InitDialog to
            // show it.
            inputField.gameObject.SetActiveSafe(false);
            popupWindow.objDeactivateOnHide.SetActiveSafe(true);
            // Calling Update directly places the anchor in this frame rather than on the next
            // Update.
            Update();
        }
        /// <summary>
        /// Смена формы на инпут
        /// </summary>
        public void SwitchToInput()
        {
            // Clears any earlier entry before the field is shown.
            inputField.value = null;
            inputField.gameObject.SetActiveSafe(true);
        }
        /// <summary>
        /// Скрытие диалога
        /// </summary>
        public void Hide()
        {
            // Unlike a button close, this also clears isFormShown, so isActiveted becomes false.
            isFormShown = false;
            popupWindow.Hide();
        }

        private void Update()
        {
            // The anchor sits at half the background height, plus 65 when buttons are shown
            // (integer division). For example, height 300 gives y 215 with buttons and 150
            // without.
            if (btnMain.gameObject.activeSelf)
                anchor.localPosition = Vector3.up * ((wgtBackground.height + 130) / 2);
            else
                anchor.localPosition = Vector3.up * (wgtBackground.height / 2);
        }
        /// <summary>
        /// Проверяет соответствует ли информация из инпута заданному тексту
        /// </summary>
        /// <param name="text">Проверочная строка</param>
        /// <returns>соответствие</returns>
        public bool CheckInput(string text)
        {
            // Case-insensitive comparison; a null input value matches only a null text.
            return string.Compare(inputField.value, text, true) == 0;
        } 
        #endregion
    }
}
