/*
 * Settings popup that copies audio volumes, control and debug flags and the player nickname into
 * UI controls, and writes changes back to AudioManager, SettingsController and the server. Awake
 * wires every button, slider and input handler once. Init fills the controls from current values
 * and sets isInit; after that, nickname edits start the WaitUnselectedField coroutine. The
 * coroutine filters each change while the field is focused. On blur, Validation runs the full
 * checks and, if the name changed, WaitForSaveUsername sends it to the server. The static toggle
 * properties change SettingsController and refresh their check labels through instance.
 */
using System.Collections;
using System.Text.RegularExpressions;
using GameCore.Common;
using GameCore.Common.AudioSystem;
using GameCore.Data;
using GameCore.Enums;
using GameCore.Net.Rest;
using GameCore.UI.MainMenu;
using GameCore.UI.Prefab;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.Common
{
    public class UISettings : MonoBehaviour, IUIRootNode
    {
        /// <summary>
        /// Resolved through StateMachine.PanelPool on each access; the static properties below use
        /// it to reach this panel's buttons.
        /// </summary>
        public static UISettings instance => StateMachine.PanelPool.Get<UISettings>();
        public GalvaroPopupAnimator popupWindow;
        public GalvaroSimpleButton closeButton;
        public GalvaroSimpleButton btnOtherGames;
        public GalvaroSimpleButton btnLogin;
        public GalvaroSimpleButton btnShare;

        public UIInput inputNickName;
        public UISlider sliderMusicBackground;
        public UISlider sliderMusicEffects;

        [Header(" == АДМИНСКИЕ КНОПКИ == ", order = 1)]
        public GalvaroSimpleButton btnLogsDisplay;
        public GalvaroSimpleButton btnLogs;
        public GalvaroSimpleButton btnControlJoyStick;
        public GalvaroSimpleButton btnOffline;
        public GalvaroSimpleButton btnShowAstralBody;
        public GalvaroSimpleButton btnUnlockAll;
        public GalvaroSimpleButton btnAddGold;
        public GalvaroSimpleButton btnEnableFlashlight;
        #region Customization
        /// <summary>
        /// Full name pattern, which is the only one that limits length: 2 to 15 characters,
        /// alphanumeric first and last, with letters, digits and spaces between. For example, "ab"
        /// matches, while "a" and "a b " do not.
        /// </summary>
        public Regex allowableСhar = new Regex(@"^[a-zA-Z0-9][a-zA-Z0-9 ]{0,13}[a-zA-Z0-9]$");
        /// <summary>
        /// Requires a non-whitespace first character followed only by letters, digits and spaces.
        /// </summary>
        public Regex FirstAndLastChar = new Regex(@"^(\S[a-zA-Z0-9]*)[a-zA-Z0-9 ]{0,13}([a-zA-Z0-9]*)$");
        /// <summary>
        /// Single-character patterns used per change: FirstChar for position 0, OtherChar for every
        /// later position.
        /// </summary>
        public Regex FirstChar = new Regex(@"[a-zA-Z0-9]");
        public Regex OtherChar = new Regex(@"[a-zA-Z0-9 ]");
        /// <summary>
        /// Largest separator count that CheckSpaceToUserName accepts.
        /// </summary>
        public int maxSpace = 1;
        #endregion


        /// <summary>
        /// Captured in Init and kept in step with the sliders; BackButtonAction writes them back to
        /// AudioManager on close.
        /// </summary>
        private float tempBackgroundVolume;
        private float tempEffectsVolume;
        /// <summary>
        /// Backing field for EnableFlashLight, held only in this static field rather than in
        /// SettingsController.
        /// </summary>
        private static bool enableFlashLight;

        /// <summary>
        /// Reads from SettingsController. Writing also sets the check label to "X" or a space, so
        /// setting it needs the pooled instance.
        /// </summary>
        public static bool isControlJoystick
        {
            get => SettingsController.instance.controlType == ControlType.Joystick;
            set
            {
                SettingsController.instance.controlType = value ? ControlType.Joystick : ControlType.WASD;
                instance.btnControlJoyStick.transform.GetChild(0).GetComponent<UILabel>().text = value ? "X" : " ";
            }
        }

        /// <summary>
        /// Same pattern as isControlJoystick, backed by SettingsController.isOffline.
        /// </summary>
        public static bool isOffline
        {
            get => SettingsController.instance.isOffline;
            set
            {
                SettingsController.instance.isOffline = value;
                instance.btnOffline.transform.GetChild(0).GetComponent<UILabel>().text = value ? "X" : " ";
            }
        }

        /// <summary>
        /// Same pattern as isControlJoystick, backed by SettingsController.showAstralBody.
        /// </summary>
        public static bool showAstralBody
        {
            get => SettingsController.instance.showAstralBody;
            set
            {
                SettingsController.instance.showAstralBody = value;
                instance.btnShowAstralBody.transform.GetChild(0).GetComponent<UILabel>().text = value ? "X" : " ";
            }
        }


        /// <summary>
        /// isActive stops a second WaitUnselectedField from starting while one runs. isInit stays
        /// false until the first Init has filled the field, so that fill starts no validation.
        /// </summary>
        private bool isActive;
        private bool isInit;

        /// <summary>
        /// Закрытие окна настроек с восстановлением громкости
        /// </summary>
        public static void BackButtonAction()
        {
            // Hides the popup and reapplies the stored volumes. The slider handlers update those
            // same fields, so the last slider values are kept.
            instance.popupWindow.Hide();
            AudioManager.BackgroundVolume = instance.tempBackgroundVolume;
            AudioManager.SoundsVolume = instance.tempEffectsVolume;
        }

        /// <summary>
        /// Обработка действий при превышении допустимой длины имени (2-15 символов)
        /// </summary>
        private void ShowTooltipWrongLength()
        {
            TooltipManager.instance.SetSpeachText(inputNickName.gameObject, "Допустимая длина имени 2-15 символов",
                2, TooltipManager.BubbleDir.Up_HorizontalAuto, Vector3.up * 50, false);
        }

        /// <summary>
        /// Обработка действия при превышении допустимого количества пробелов
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool CheckSpaceToUserName(string name)
        {
            // The separator count is the number of split pieces minus one, with tabs counted too.
            // For example, "a b" gives 1 and passes with maxSpace 1, while "a  b" gives pieces
            // "a", "", "b", that is 2, and fails.
            char[] delimiterChars = { ' ', '\t' };
            var nameExpanded = name.Split(delimiterChars);
            var cntSpaces = -1;
            foreach (var item in nameExpanded)
            {
                cntSpaces++;
            }
            if (cntSpaces <= maxSpace)
                return true;
            else
                return false;
        }

        /// <summary>
        /// При пропадании фокуса на нижнем поле имени, проверяем его на соответствие допустимым символам.
        /// Меняем ник если имя валидное, иначе, если невалидное, делаем замен невалидных символов
        /// </summary>
        private IEnumerator WaitUnselectedField()
        {
            // Marks the coroutine as running so onChange starts no other one while the field is
            // focused.
            isActive = true;
            // Last accepted text; any invalid change reverts the field to it.
            string lastName = Profile.Inst.value.UserName.value;
            while (inputNickName.isSelected)
            {
                if (inputNickName.value != lastName)
                {
                    bool isInValid = false;
                    // A lone space is cleared. The loop then sees an empty string, nothing is
                    // flagged, and "" becomes the accepted value.
                    if (inputNickName.value == " ")
                    {
                        SendMessageErorrValidation("Имя не может начинаться с пробела");
                        inputNickName.value = string.Empty;
                    }
                    // Position 0 must be a letter or digit; later positions may also be spaces.
                    // For example, "a_" flags the underscore and reverts to lastName.
                    for (int i = 0; i < inputNickName.value.Length; i++)
                    {
                        char ch = inputNickName.value[i];
                        if (i == 0) //< первый элемент строки не должен содержать пробел
                        {
                            if (!(FirstChar.IsMatch(ch.ToString())))
                            {
                                SendMessageErorrValidation("Недопустимый символ");
                                isInValid = true;
                            }
                            continue;
                        }
                        // остальные элементы строки могут содержать пробелы
                        if (!(OtherChar.IsMatch(ch.ToString())))
                        {
                            SendMessageErorrValidation("Допускаются только буквы английского алфавита и цифры");
                            isInValid = true;
                            continue;
                        }
                    }
                    if (!(CheckSpaceToUserName(inputNickName.value)))
                    {
                        SendMessageErorrValidation("Имя может содержать только один пробел");
                        isInValid = true;
                    }
                    if (isInValid)
                    {
                        inputNickName.value = lastName;
                    }
                    else
                    {
                        lastName = inputNickName.value;
                    }
                }
                // Checks once per frame until the field loses focus.
                yield return null;
            }
            // The flag is cleared before the final check so the next edit can start a new
            // coroutine.
            isActive = false;
            Validation(inputNickName.value);
        }

        /// <summary>
        /// Валидация ника
        /// </summary>
        /// <param name="username"></param>
        public void Validation(string username)
        {
            // Checks run in this order and stop at the first failure: length under 2, trailing
            // space, first/last pattern, space count, then the full pattern. For example, "a"
            // fails the first check and "ab" passes them all.
            if (username.Length < 2)
            {
                AudioManager.Play("login_error");
                ShowTooltipWrongLength();
                return;
            }
            if (username[username.Length - 1].ToString() == " ")
            {
                SendMessageErorrValidation("Не допускается пробел в конце имени.");
                AudioManager.Play("login_error");
                return;
            }
            if (!(FirstAndLastChar.IsMatch(username)))
            {
                SendMessageErorrValidation("Пробел не должен находиться в начале и в конце имени.\nДопускаются только буквы английского алфавита и цифры.");
                AudioManager.Play("login_error");
                return;
            }
            if (!(CheckSpaceToUserName(username)))
            {
                SendMessageErorrValidation(@"Имя может содержать только один пробел.");
                AudioManager.Play("login_error");
                return;
            }
            // This is the only check on the 15-character limit, so a 16-character alphanumeric
            // name is rejected here with the character message rather than the length tooltip.
            if (!(allowableСhar.IsMatch(username)))
            {
                SendMessageErorrValidation("Имя содержит неподходящие символы.\nДопускаются лишь буквы английского алфавита и цифры.");
                AudioManager.Play("login_error");
                return;
            }
            // An unchanged name is accepted silently, with no server call.
            if (username != Profile.Inst.value.UserName.value)
            {
                AudioManager.Play("menu_click");
                StartCoroutine(WaitForSaveUsername(username));
            }
        }

        /// <summary>
        /// Сохранение имени
        /// </summary>
        /// <param name="username"></param>
        private IEnumerator WaitForSaveUsername(string username)
        {
            // Polls the call once per frame. The success tooltip appears only if the profile name
            // now equals the sent name, so a failed save shows nothing here.
            IApiCallProcess process = RestClient.Inst.CallSaveName(username);
            while (!process.IsDone)
            {
                yield return null;
            }
            if (username == Profile.Inst.value.UserName.value)
            {
                TooltipManager.instance.SetSpeachText(inputNickName.gameObject, "Имя сохранено",
                    2, TooltipManager.BubbleDir.Up_HorizontalAuto, Vector3.up * 50, false);
            }
        }

        /// <summary>
        /// Инициализация окна настроек
        /// </summary>
        public void Init()
        {
            // Activates the panel and copies current values into the controls. The toggle
            // properties are assigned their own current values only to refresh their check labels.
            gameObject.SetActive(true);
            tempBackgroundVolume = sliderMusicBackground.value = AudioManager.BackgroundVolume;
            tempEffectsVolume = sliderMusicEffects.value = AudioManager.SoundsVolume;
            isControlJoystick = SettingsController.instance.controlType == ControlType.Joystick;
            showAstralBody = SettingsController.instance.showAstralBody;
            isOffline = SettingsController.instance.isOffline;
            // Done before isInit is set, so the first fill does not start validation.
            inputNickName.value = Profile.Inst.value.UserName.value;
            isInit = true;
        }

        private void Awake()
        {
            // Handlers are added only here, once per component, so Init can run repeatedly without
            // duplicating them.
            EventDelegate.Add(closeButton.onClick, () =>
            {
                AudioManager.Play("menu_click");
                BackButtonAction();
            });

            EventDelegate.Add(btnLogsDisplay.onClick, () =>
            {
                AudioManager.Play("menu_click");
                NGUIDebug.Clear();
                UILogList.isShowLogsOnDisplay = !UILogList.isShowLogsOnDisplay;
                btnLogsDisplay.transform.GetChild(0).GetComponent<UILabel>().text = UILogList.isShowLogsOnDisplay ? "X" : string.Empty;
            });
            // Sets the label at wake to match the current static flag.
            btnLogsDisplay.transform.GetChild(0).GetComponent<UILabel>().text = UILogList.isShowLogsOnDisplay ? "X" : string.Empty;

            EventDelegate.Add(btnLogs.onClick, () =>
            {
                AudioManager.Play("menu_click");
                UILogList.instance.Init(UILogList.Tag.All);
            });

            EventDelegate.Add(btnUnlockAll.onClick, () =>
            {
                AudioManager.Play("menu_click");
                RestClient.Inst.CallAdminUnlockAll();
            });

            EventDelegate.Add(btnAddGold.onClick, () =>
            {
                AudioManager.Play("menu_click");
                // Each press requests a fixed 1000.
                RestClient.Inst.CallAdminAddGold(1000);
            });

            EventDelegate.Add(btnControlJoyStick.onClick, () =>
            {
                AudioManager.Play("menu_click");
                isControlJoystick = !isControlJoystick;
            });

            EventDelegate.Add(btnOffline.onClick, () =>
            {
                AudioManager.Play("menu_click");
                isOffline = !isOffline;
            });

            EventDelegate.Add(btnShowAstralBody.onClick, () =>
            {
                AudioManager.Play("menu_click");
                showAstralBody = !showAstralBody;
            });
            
            // A volume change applies immediately and is also stored, so closing keeps it.
            EventDelegate.Add(sliderMusicBackground.onChange, () =>
            {
                AudioManager.BackgroundVolume = sliderMusicBackground.value;
                instance.tempBackgroundVolume = sliderMusicBackground.value;
            });

            EventDelegate.Add(sliderMusicEffects.onChange, () =>
            {
                AudioManager.SoundsVolume = sliderMusicEffects.value;
                instance.tempEffectsVolume = sliderMusicEffects.value;
            });

            EventDelegate.Add(btnEnableFlashlight.onClick, () =>
            {
                // Only the static flag changes; nothing here persists it.
                EnableFlashLight = !enableFlashLight;
                btnEnableFlashlight.transform.GetChild(0).GetComponent<UILabel>().text = UISettings.EnableFlashLight ? "X" : string.Empty;
            });

            EventDelegate.Add(inputNickName.onChange, () =>
            {
                // Starts filtering on the first change after Init; later changes are handled by
                // the running coroutine until focus is lost.
                if (isInit && !isActive)
                {
                    StartCoroutine(WaitUnselectedField());
                }
            });

            //Эти кнопки должны быть в следующих версиях
            SetButtonEnableStatus(btnOtherGames, @"Функционал будет доступен в следующих версиях");
            // All three buttons get the same deny tooltip and grey look.
            SetButtonEnableStatus(btnLogin, @"Функционал будет доступен в следующих версиях");
            SetButtonEnableStatus(btnShare, @"Функционал будет доступен в следующих версиях");
        }
        public static bool EnableFlashLight { get => enableFlashLight;
            set {
                enableFlashLight = value;
            }
        }

        private void SetButtonEnableStatus(GalvaroSimpleButton btn, string denyMessage)
        {
            // Replaces every existing click handler with a tooltip showing denyMessage, then greys
            // the button, its icon and its label. Requires children named "Ico" and "Label".
            btn.onClick.Clear();
            EventDelegate.Add(btn.onClick, () =>
            {
                TooltipManager.instance.SetSpeachText(btn.gameObject, denyMessage, 2, TooltipManager.BubbleDir.Up_HorizontalAuto, Vector3.up * 50, false);
            });
            btn.GetComponent<UI2DSprite>().shader = ResourceCollection.ShadersCollection.inst.shaderGray;
            btn.transform.Find("Ico").GetComponent<UI2DSprite>().shader = ResourceCollection.ShadersCollection.inst.shaderGray;
            btn.transform.Find("Label").GetComponent<UILabel>().color = Color.gray;
        }
        public void ErrorAnalysis(int code, string message)
        {
            // Code 412 shows "name taken" and any other code shows a generic save failure; the
            // code and message are logged in both cases.
            switch (code)
            {
                case 412:
                    SendMessageErorrValidation("Имя занято");
                    break;
                default:
                    SendMessageErorrValidation("Ошибка при сохранении имени");
                    break;
            }
            Debug.LogWarning(" error: " + code + " - " + message);
        }

        private void SendMessageErorrValidation(string message)
        {
            // Every validation message uses the same tooltip above the nickname field, 50 units
            // up.
            TooltipManager.instance.SetSpeachText(inputNickName.gameObject, message,
            2, TooltipManager.BubbleDir.Up_HorizontalAuto, Vector3.up * 50, false);
        }
    }
}
