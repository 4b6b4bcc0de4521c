/*
 * Root panel of the in-match map UI. Set prepares the panel, its top and bottom lines, the
 * joystick and a bad-connection indicator for a match. Update refreshes the ping label, and the
 * static quit dialog sends the quit action. Other map components reach this panel through inst,
 * which asks the panel pool on each access.
 */
namespace GameCore.UI.Map
{
    using GameCore.Common;
    using GameCore.Common.AudioSystem;
    using GameCore.Data;
    using GameCore.Multiplayer;
    using GameCore.UI.Common;
    using Galvaro.Tools;
    using UnityEngine;

    public class UIMap : MonoBehaviour, IUIRootNode
    {
        public GameObject panelMain;
        public Transform trAudioPointer;
        public UIButton btnExit;
        public UIJoyStick joystick;
        public UI2DSprite flashbang;
        public TweenAlpha fadeout;
        public UILabel ping;
        public GameObject bigPing;
        public TweenAlpha blackOut;

        public GameObject blockerUI;

        public static UIMap inst
        {
            get
            {
                return StateMachine.PanelPool.Get<UIMap>();
            }
        }

        public static bool oldCamera = true;

        public void Set(Role plRole)
        {
            bigPing.SetActiveSafe(false);
            fadeout.SetNull();
            blackOut.SetNull();
            blockerUI.SetActiveSafe(false);

            // blackOut is reset before it plays forward, so it starts from the beginning; the main
            // panel likewise restarts its alpha tween from 0.02.
            blackOut.PlayForward();

            panelMain.SetActive(true);
            panelMain.GetComponent<TweenAlpha>().PlayFormStart();
            panelMain.GetComponent<UIPanel>().alpha = 0.02f;

            UIMapTopLine.inst.Init();
            UIMapBottomLine.inst.Init(plRole == Role.Survivor);

            joystick.Reset();

            // The indicator shows when either the relay reports a high ping or the carrier reports
            // a disconnect; LevelController.me.tails ends the subscription.
            LevelController.me.PlayerRelay.badConnection.Merge(MultiplayerCarrier.instance.badConnection, (highPing, disconnected) => highPing || disconnected).ListenUpdates((val) =>
            {
                bigPing.SetActiveSafe(val);
            }).AddTo(LevelController.me.tails);
        }

        private void Awake()
        {
            btnExit.onClick.Add(new EventDelegate(() =>
            {
                AudioManager.Play("menu_click");
                ShowQuitDialog();
            }));
        }

        private void Update()
        {
            // While LevelController.me is null, the ping label keeps its last text.
            if (LevelController.me == null)
                return;

            ping.text = string.Format("Ping: {0}", LevelController.me.PlayerRelay.RTT.value);
        }

        public static void ShowQuitDialog()
        {
            // Quit is the callback for the dialog's last button; the other button has no callback.
            UIDialogs_Standart.inst.InitDialog("СДАТЬСЯ", "Вы действительно хотите покинуть матч и потерять прогресс?", "Нет", null, "Да", Quit);
        }

        private static void Quit()
        {
            LevelController.instance.Output(ActionManager.GameAction.Quit);
            inst.blockerUI.SetActiveSafe(true);
        }

        public void TweenLight(float duration)
        {
            fadeout.duration = duration;
            fadeout.PlayFormStart();
        }

        public void TweenReloadAnimation()
        {
            blackOut.SetNull();
        }
    }
}
