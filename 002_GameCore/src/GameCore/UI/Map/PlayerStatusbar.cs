/*
 * Shows a player's username, coloured by role; the follow component is fetched on first use and
 * then cached.
 */
namespace GameCore.UI.Map
{
    using GameCore.Data;
    using GameCore.UI.Common.Gizmos;
    using UnityEngine;

    public class PlayerStatusbar : MonoBehaviour
    {
        public UILabel username;

        private PlayerObject player;
        private UIFollowTarget followValue;

        private UIFollowTarget follow
        {
            get
            {
                if (followValue == null)
                    followValue = gameObject.GetComponent<UIFollowTarget>();

                return followValue;
            }
        }

        public void Init(PlayerObject pl)
        {
            player = pl;
            enabled = true;
            username.text = player.playerData.username;
            // Survivors get one fixed colour, and every other role gets the other.
            username.color = player.playerData.role != Role.Survivor ? new Color(0.71f, 0.15f, 0.19f, 1f) : new Color(0.11f, 0.71f, 0.24f, 1f);
        }
    }
}
