using System;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI
{
    /// <summary>
    /// Covers the screen while the game waits for the server (Show, Hide), and tells the player
    /// when something failed (ShowError): the title and text go into its labels and a button runs
    /// the given action. The blocker does not close itself on that button; the action decides.
    /// While an error is shown, Failed is true, until the next Show or Hide.
    /// </summary>
    public class UIBlocker : MonoBehaviour
    {
        /// <summary>
        /// Shown while waiting.
        /// </summary>
        public GameObject objWait;
        public UILabel labelTitle;
        public UILabel labelText;
        public GalvaroSimpleButton btnError;
        public UILabel labelButton;

        static UIBlocker _inst;

        /// <summary>
        /// The blocker of the scene, or, if the scene has none, a new one under /UI Root, hidden.
        /// </summary>
        public static UIBlocker Inst
        {
            get
            {
                if (_inst == null)
                {
                    var obj = new GameObject("UIBlocker");
                    var root = GameObject.Find("/UI Root");
                    if (root != null)
                        obj.transform.SetParent(root.transform, false);
                    _inst = obj.AddComponent<UIBlocker>();
                    obj.SetActive(false);
                }
                return _inst;
            }
        }

        public bool Failed { get; private set; }

        void Awake()
        {
            _inst = this;
        }

        public void Show()
        {
            Failed = false;
            SetError(false);
            objWait.SetActive(true);
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            Failed = false;
            gameObject.SetActive(false);
        }

        public void ShowError(string title, string text, string button, Action action)
        {
            Failed = true;
            labelTitle.text = title;
            labelText.text = text;
            labelButton.text = button;
            btnError.onClick.Clear();
            EventDelegate.Add(btnError.onClick, () => action());
            objWait.SetActive(false);
            SetError(true);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// An error that only lets the player leave the game.
        /// </summary>
        public void ShowErrorQuit(string title, string text)
        {
            ShowError(title, text, "Выйти", Application.Quit);
        }

        void SetError(bool isShown)
        {
            labelTitle.gameObject.SetActive(isShown);
            labelText.gameObject.SetActive(isShown);
            btnError.gameObject.SetActive(isShown);
            labelButton.gameObject.SetActive(isShown);
        }
    }
}
