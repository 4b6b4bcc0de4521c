/*
 * Shows the highest-priority minimap notifications in a fixed set of slots, each with a label and
 * an edge arrow pointing toward the notification. Init subscribes to the player's notification
 * stream and starts one ShowNotification coroutine per notification. That coroutine adds the
 * notification to the shared list after its delay and removes it after its time. Update reads the
 * list every frame and fills slot i with entry i.
 */
namespace GameCore.UI.Map.Minimap
{
    using System.Collections;
    using System.Collections.Generic;
    using static GameCore.Common.StateMachine;
    using GameCore.Data;
    using UnityEngine;

    public class UIMinimap : MonoBehaviour
    {
        public List<Color> colors = new List<Color>();
        public List<Sprite> icons = new List<Sprite>();
        public ArrowAngleDistancer[] actions;
        public UILabel[] texts;

        /// <summary>
        /// Looked up through the panel pool on every access.
        /// </summary>
        public static UIMinimap instance
        {
            get
            {
                return PanelPool.Get<UIMap>().GetComponent<UIMinimap>();
            }
        }

        private List<MinimapNotification> notifications = new List<MinimapNotification>();
        private PlayerObject _player;
        private ConnectionCollector tails = new ConnectionCollector();

        public static void ClearNotifications()
        {
            instance.notifications.Clear();
        }

        public void Init(PlayerObject player)
        {
            player.notifications.addStream.Listen((notification) =>
            {
                StartCoroutine(ShowNotification(notification));
            }).AddTo(tails);
        }

        public void Reset()
        {
            _player = null;
            tails.Dispose();
        }

        /// <summary>
        /// Caches the local player first, because Update needs _player once the notification is in
        /// the list. The loops below only wait, so delay and time must be lowered elsewhere.
        /// </summary>
        IEnumerator ShowNotification(MinimapNotification notification)
        {
            if (_player == null)
            {
                _player = LevelController.instance.characterController.playerObject;
            }

            while (notification.delay > 0)
            {
                yield return null;
            }

            notifications.Add(notification);
            // Sorted by Priority, highest first: priorities 1 and 5 end up as 5 then 1, so slot 0
            // holds the highest.
            notifications.Sort((MinimapNotification p1, MinimapNotification p2) => p2.Priority - p1.Priority);

            while (notification.time > 0)
            {
                yield return null;
            }

            // ClearNotifications may have emptied the list in the meantime, so the entry is
            // removed only if it is still there.
            if (!notifications.Contains(notification)) yield break;

            notifications.Remove(notification);
        }

        void Update()
        {
            for (int i = 0; i < actions.Length; i++)
            {
                // Slots past the end of the list get null. With two notifications and three slots,
                // slot 2 is black, with no icon, a hidden label and a hidden arrow. texts needs at
                // least as many entries as actions, and each label needs an Ico child.
                MinimapNotification notification = notifications.Count <= i ? null : notifications[i];
                Color color = notification == null ? Color.black : colors[(int)notification.minimapEvent];
                Sprite icon = notification == null ? null : icons[(int)notification.minimapEvent];

                var arrowAngleDistancer = actions[i];

                // The small arrow is hidden first, so the big one is always the one shown.
                if (notification != null)
                {
                    arrowAngleDistancer.sprArrowSmall.color = color;
                    arrowAngleDistancer.sprArrowSmall.gameObject.SetActiveSafe(false);

                    arrowAngleDistancer.sprArrowBig.color = color;
                    arrowAngleDistancer.sprArrowBig.gameObject.SetActiveSafe(!arrowAngleDistancer.sprArrowSmall.gameObject.activeSelf);
                }

                UILabel text = texts[i];
                text.text = notification == null ? string.Empty : notification.text;
                text.color = color;
                text.transform.Find("Ico").GetComponent<UI2DSprite>().sprite2D = icon;
                text.gameObject.SetActiveSafe(notification != null);

                if (notification != null)
                {
                    // The arrow shows only when the notification is more than 5 units from the
                    // player; SetAngle gets 135 minus the direction of that offset.
                    var realPoint = notification.position - _player.GetPosition();
                    bool isFar = realPoint.Length() > 5;
                    float angle = 135f - realPoint.Direction();
                    arrowAngleDistancer.SetAngle(angle);
                    arrowAngleDistancer.SetActiveSafe(isFar);
                }
                else
                {
                    arrowAngleDistancer.SetActiveSafe(false);
                }
            }
        }
    }
}
