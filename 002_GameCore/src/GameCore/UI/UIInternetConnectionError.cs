/*
 * Connection error popup taken from the shared popup pool. Show activates it. The retry button
 * closes it, plays a click and sets timerForm to timerHideForm (2 s).
 */
using GameCore.Common.AudioSystem;
using GameCore.Common;
using GameCore.Net.Rest;
using GameCore.UI.Common;
using Net;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI
{
    public class UIInternetConnectionError : MonoBehaviour, IUIPopUpWindow
    {
        public static UIInternetConnectionError instance { get { return StateMachine.PanelPool.GetPopup<UIInternetConnectionError>(); } }

        private const float timerHideForm = 2f;
        private int errorCounter;

        public GameObject objBackground;

        public GameObject objForm;

        public GalvaroSimpleButton btnRetry;

        /// <summary>
        /// Starts at 5 s; pressing retry lowers it to 2 s.
        /// </summary>
        private float timerForm = 5f;
        private int lastVersion = -1;

        public void Show()
        {
            gameObject.SetActiveSafe(true);
        }

        private void Awake()
        {
            btnRetry.onClick.Add(new EventDelegate(delegate
            {
                gameObject.SetActiveSafe(false);
                timerForm = timerHideForm;
                AudioManager.Play("menu_click");
            }));
        }

        private void CheckVersion(int minVersion)
        {
            lastVersion = minVersion;
            if (StateMachine.State == StateMachine.GameState.CharacterSelection || StateMachine.State == StateMachine.GameState.CharacterPreview || StateMachine.State == StateMachine.GameState.Settings)
            {
                if (minVersion > RestClient.Inst.version)
                {
                    UIDialogs_Standart.inst.InitDialog("Вышла новая версия игры", "Пожалуйста, перейдите в GooglePlay для обновления", "Обновить", NetSystem.GoToMarket, null, null);
                    UIDialogs_Standart.isDeactivateOnPress = false;
                    return;
                }
            }
        }
    }
}
