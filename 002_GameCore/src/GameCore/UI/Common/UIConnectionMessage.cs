/// <summary>
/// Класс для вывода сообщения об подключении к серверу
/// </summary>

using static GameCore.Common.StateMachine;
using GameCore.Data;
using GameCore.Net.Rest;
using UnityEngine;

namespace GameCore.UI.Common
{
    /// <summary>
    /// One connection-status panel whose label shows either text passed to Set or a built-in
    /// default while server calls are in progress.
    /// </summary>
    public class UIConnectionMessage : MonoBehaviour, IUIRootNode
    {
        /// <summary>
        /// Each access goes through PanelPool.Get, so this class keeps no cached reference of its
        /// own.
        /// </summary>
        public static UIConnectionMessage inst => PanelPool.Get<UIConnectionMessage>();


        public UILabel mainLabel;
        private const string defaultMessage = "Идёт взаимодействие с сервером. Пожалуйста, подождите...";

        /// <summary>
        /// Null means the default message is shown, so Set(null) restores it.
        /// </summary>
        private string currentMessage;

        private void OnEnable()
        {
            // Reapplies the stored text each time the panel is enabled, so the label always
            // matches currentMessage when it appears.
            UpdateText();
        }

        /// <summary>
        /// Передача произвольного текста на экран
        /// </summary>
        /// <param name="txt"></param>
        public void Set(string txt)
        {
            currentMessage = txt;
            UpdateText();
        }

        private void UpdateText()
        {
            // Only null falls back to defaultMessage; an empty string is shown as a blank label.
            if (currentMessage != null)
                mainLabel.text = currentMessage;
            else
                mainLabel.text = defaultMessage;
        }
    } 
}
