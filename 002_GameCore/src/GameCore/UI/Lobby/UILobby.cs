/*
 * Matchmaking lobby screen. InitScreen resets the five player slots and the counter, reads the
 * player's id, name and selected character stats from Profile, subscribes to the multiplayer
 * connection stream and then calls Connect. Once connected, it joins the lobby and binds every
 * slot, so each slot change redraws that slot's animator and the queue counter. All subscriptions
 * are collected in _tails and disposed when the screen is disabled or destroyed. Back leaves the
 * lobby and Start asks the carrier to start the game.
 */
using GameCore.Common.AudioSystem;
using GameCore.Common;
using GameCore.Data;
using GameCore.Multiplayer;
using GameCore.UI.Common;
using GameCore.Tools;
using UnityEngine;

namespace GameCore.UI.Lobby
{
    public class UILobby : MonoBehaviour, IUIRootNode
    {
        public static UILobby instance
        {
            get { return StateMachine.PanelPool.Get<UILobby>(); }
        }

        public UILabel labelCounter;
        public UIButton BtnBack;
        public UIButton BtnStart;

        public UILobby_CharAnimator playerManiakAnimator;
        /// <summary>
        /// Slots 0–3 map to these survivor animators; slot 4 uses playerManiakAnimator.
        /// </summary>
        public UILobby_CharAnimator[] playerSurvivals = new UILobby_CharAnimator[4];

        /// <summary>
        /// Lets InitScreen call Awake itself without adding the button handlers twice.
        /// </summary>
        private bool isAwaked = false;

        private void Awake()
        {
            if (isAwaked)
            {
                return;
            }

            isAwaked = true;

            BtnBack.onClick.Add(new EventDelegate(delegate
                                                  {
                                                      AudioManager.Play("menu_click");
                                                      // The button is hidden so Back cannot be pressed
                                                      // again while leaving; InitScreen shows it again.
                                                      BtnBack.SetActiveSafe(false);
                                                      MultiplayerCarrier.instance.LeaveLobby();
                                                  }));
            BtnStart.onClick.Add(new EventDelegate(delegate
                                                   {
                                                       MultiplayerCarrier.instance.StartGame();
                                                       AudioManager.Play("menu_click");
                                                   }));
        }

        public void InitScreen()
        {
            Awake();
            BtnBack.SetActiveSafe(true);
            // Start stays hidden until a slot update arrives in a non-release build.
            BtnStart.SetActiveSafe(false);
            SetNull();
            UpdateCounter(0);
            var multiplayer = MultiplayerCarrier.instance;
            // Profile values are read once here and captured by the join call below.
            var userId = Profile.Inst.value.UserId.value;
            var username = Profile.Inst.value.UserName.value;
            var selectedCharacter = Profile.Inst.value.Characters.SelectedCharacter.value;
            var rank = Profile.Inst.value.Characters.Get(selectedCharacter.Id).Rank.value;
            var level = selectedCharacter.Level.value;
            var skillLevel = selectedCharacter.SkillLevel.value;
            // Subscribing before Connect means the handler is registered before the connection
            // attempt is made.
            multiplayer.connectedStream.Listen(() =>
                                               {
                                                   multiplayer.JoinLobby(userId, username, selectedCharacter.Id, rank, level, skillLevel);
                                                   multiplayer.slots.ForEach(slot =>
                                                                             {
                                                                                 // The callback receives the slot's player, or null
                                                                                 // when the slot empties, and redraws that slot.
                                                                                 slot.Bind(player =>
                                                                                           {
                                                                                               InitCharacter(player, slot.id);
                                                                                               UpdateCounter(multiplayer.total);
                                                                                               // Release builds never show the Start button.
                                                                                               if (ActionManager.Instance.isReleaseVersion)
                                                                                               {
                                                                                                   return;
                                                                                               }
                                                                                               BtnStart.SetActiveSafe(true);
                                                                                           }).AddTo(_tails);
                                                                             });
                                               }).AddTo(_tails);
            multiplayer.Connect(userId);

            // Marks the global state as Lobby once the connection work is set up.
            StateMachine.State = StateMachine.GameState.Lobby;
        }

        private void InitCharacter(PlayerData player, int slot)
        {
            // Slot 4 is the maniac; any other id indexes playerSurvivals, so ids must be 0–4.
            var animator = (slot == 4 ? playerManiakAnimator : playerSurvivals[slot]);
            // For an empty slot, the animator is reset to its hidden start state and no sound
            // plays.
            if (player == null)
            {
                animator.SetNull();
                return;
            }

            animator.InitParams(player);
            AudioManager.Play("menu_event");
            animator.PlayFormStart();
        }

        private void SetNull()
        {
            for (var i = 0; i < playerSurvivals.Length; i++)
            {
                playerSurvivals[i].SetNull();
            }

            playerManiakAnimator.SetNull();
        }

        private void UpdateCounter(int totalPlayers)
        {
            // Capacity is fixed at 5 here: four survivors and one maniac. The Russian text reads
            // as players in queue, n of 5.
            labelCounter.text = string.Format("Игроков в очереди: {0} из {1}", totalPlayers, 5);
        }

        private void OnDisable()
        {
            // Drops the connection and slot subscriptions so a hidden lobby stops reacting;
            // InitScreen registers new ones.
            _tails.Dispose();
        }

        private void OnDestroy()
        {
            _tails.Dispose();
        }

        private ConnectionCollector _tails = new ConnectionCollector();
    }
}
