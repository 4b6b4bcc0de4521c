/*
 * Carries a Photon match connection from the lobby through to game end. Connect reaches the master
 * server, and OnConnectedToMaster then picks a path from the room id and token stored in
 * PlayerPrefs. If either is missing, it fires the carrier's connected stream for the lobby path;
 * otherwise it joins or rejoins that game room. Incoming events go to the lobby handler or the
 * game handler by the same credential test, so once a lobby join message saves credentials, every
 * later event takes the game path. Flags shared between Photon callbacks, coroutines and
 * Disconnect record what the next callback should do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCore.Common;
using GameCore.Common.Game;
using GameCore.Data;
using GameCore.Net;
using GameCore.Net.Rest;
using GameCore.Tools;
using GameCore.UI;
using GameCore.UI.LevelUp;
using GameCore.UI.Map;
using GameCore.UI.Rewards;
using GameSimulation;
using Google.Protobuf;
using Net;
using Photon;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;


namespace GameCore.Multiplayer
{
    public class PhotonMultiplayer : PunBehaviour, IMultiplayer
    {
        private long _userId;
        
        private IDisposable _bind;
        
        /// <summary>
        /// User ids currently shown in lobby slots. Each room update is compared against this list
        /// to free the slots of players who left and fill slots for new ones.
        /// </summary>
        private readonly List<long> _playersIds = new List<long>();
        
        /// <summary>
        /// Set when the game Init event arrives and read by the start watchdog. Only Disconnect
        /// clears it.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Makes EndGame raise its event at most once until Disconnect resets it.
        /// </summary>
        private bool _endGameSent;
        /// <summary>
        /// Set by Connect. It decides whether Disconnect moves to Connecting or to Reward, and
        /// whether a missing room on join also disconnects.
        /// </summary>
        private bool _reconnectMode;
        /// <summary>
        /// True while a join of the stored room is expected. OnConnectedToMaster uses it to pick
        /// JoinRoom over ReJoinRoom, and OnJoinedRoom ignores joins while it is false.
        /// </summary>
        private bool _waitingForJoin;
        /// <summary>
        /// Set after a connection failure, so the first game Update afterwards resets the player
        /// relay and hides the map blocker.
        /// </summary>
        private bool _waitingForUpdate;

        /// <summary>
        /// True while the connection is lost after a timeout. It drives RejoinCoro's loop and is
        /// exposed read-only as badConnection.
        /// </summary>
        private readonly Cell<bool> _gameNotConnected = new Cell<bool>();

        private int _reconnectsRemaining;

        /// <summary>
        /// Kept in PlayerPrefs, so it persists between runs. An empty value means there is no game
        /// room, which routes events to the lobby handler.
        /// </summary>
        public static string roomId
        {
            get { return PlayerPrefs.GetString("roomId", string.Empty); }
            set { PlayerPrefs.SetString("roomId", value); }
        }

        private string _token
        {
            get { return PlayerPrefs.GetString("roomToken", string.Empty); }
            set { PlayerPrefs.SetString("roomToken", value); }
        }

        private int _map
        {
            get { return PlayerPrefs.GetInt("roomMap", 0); }
            set { PlayerPrefs.SetInt("roomMap", value); }
        }

        public ICell<bool> badConnection
        {
            get { return _gameNotConnected; }
        }

        private void Awake()
        {
            NetworkingPeer.ConnectingError += OnConnectionError;
            // Assigning the handler replaces any other OnEventCall handler. OnDestroy sets it back
            // to null.
            PhotonNetwork.OnEventCall = OnCommonEventCall;
            // Starts at 10 sends per second. Each game event later retunes both rates from the
            // ping.
            PhotonNetwork.sendRate = 10;
            PhotonNetwork.sendRateOnSerialize = PhotonNetwork.sendRate;
        }

        private void OnDestroy()
        {
            NetworkingPeer.ConnectingError -= OnConnectionError;
            PhotonNetwork.OnEventCall = null;
        }

        private void OnCommonEventCall(byte eventCode, object content, int senderId)
        {
            // Events sent by player actors are ignored. Only sender 0 or below, which Photon uses
            // for the server side, is handled.
            if (senderId > 0) return;
            if (string.IsNullOrEmpty(roomId) || string.IsNullOrEmpty(_token))
                OnLobbyCall(eventCode, content);
            else
                OnEventCall(eventCode, content);
        }

        /// <summary>
        /// Stores the id and reconnect flag that later callbacks and the join methods read, so it
        /// must run before JoinLobby. If Photon is already connected, the master callback is
        /// invoked directly.
        /// </summary>
        public void Connect(long userId, bool reconnect)
        {
            _userId = userId;
            _reconnectMode = reconnect;

            if (PhotonNetwork.connected)
                OnConnectedToMaster();
            else
                PhotonNetwork.ConnectUsingSettings(string.Empty);
        }

        public void JoinLobby(long userId, string username, int characterId, int rank, int level, int skillLevel)
        {
            // These custom properties (user id from Connect, character, client build) are what the
            // lobby join carries.
            PhotonNetwork.player.NickName = string.Empty + _userId;
            PhotonNetwork.player.CustomProperties["userId"] = _userId;
            PhotonNetwork.player.CustomProperties["character"] = characterId;
            PhotonNetwork.player.CustomProperties["build"] = RestClient.Inst.build;

            var roomName = "Lobby";
            // PlayerTtl 0 drops a disconnected player from the lobby at once, while an empty lobby
            // room lingers for 30 seconds.
            var roomOptions = new RoomOptions
            {
                Plugins = new[] {"MatchmakingPlugin"},
                PlayerTtl = 0,
                EmptyRoomTtl = 30000
            };
            PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, TypedLobby.Default);
        }

        private void JoinRoom()
        {
            // Starts a 30-second watchdog that disconnects unless the game Init event has arrived
            // by then.
            StartCoroutine(WaitForStartCoro());
            PhotonNetwork.player.NickName = string.Empty + _userId;
            PhotonNetwork.player.CustomProperties["userId"] = _userId;

            var roomName = roomId;
            // TTLs are in milliseconds. Keeping a disconnected player's slot for 60 seconds is
            // what lets ReJoinRoom succeed after a drop.
            var roomOptions = new RoomOptions
            {
                Plugins = new[] {"GameCorePlugin"},
                PlayerTtl = 60000,
                EmptyRoomTtl = 60000
            };
            PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, TypedLobby.Default);
        }

        private void ReJoinRoom()
        {
            // Marked so that OnJoinedRoom treats the rejoin as an awaited join.
            _waitingForJoin = true;
            PhotonNetwork.player.NickName = string.Empty + _userId;
            PhotonNetwork.player.CustomProperties["userId"] = _userId;
            PhotonNetwork.ReJoinRoom(roomId);
        }

        public void LeaveRoom()
        {
            // Passing false leaves the room for good rather than as an inactive player.
            PhotonNetwork.LeaveRoom(false);
        }

        public void Disconnect()
        {
            // Resets the per-match flags before disconnecting. Reconnect mode is consumed here by
            // the state choice and then cleared.
            _playersIds.Clear();
            _started = false;
            _endGameSent = false;

            _waitingForJoin = false;
            _waitingForUpdate = false;

            PhotonNetwork.Disconnect();
            LevelController.instance.Reset();

            StateMachine.State = _reconnectMode ? StateMachine.GameState.Connecting : StateMachine.GameState.Reward;
            _reconnectMode = false;
        }

        public void LeaveLobby()
        {
            // Inside the lobby room the leave is sent as a reliable event. Anywhere else the
            // carrier disconnects directly.
            if (PhotonNetwork.room != null && PhotonNetwork.room.Name == "Lobby")
                RaiseEvent(1, reliable: true);
            else
                MultiplayerCarrier.instance.Disconnect();
        }

        public void Dispose()
        {

        }

        public void PlayerReady()
        {
            // Resumes Photon's message queue, which OnJoinedRoom paused during scene
            // initialisation, so held game events are dispatched from here on.
            RaiseEvent(101, reliable: true);
            PhotonNetwork.isMessageQueueRunning = true;
        }

        public void ForceUpdate()
        {
            RaiseEvent(107);
        }

        public void StartGame()
        {
            RaiseEvent(2, reliable: true);
        }

        public void EndGame()
        {
            if (_endGameSent) return;
            RaiseEvent(105, reliable: true);
            _endGameSent = true;
        }

        private void RaiseEvent(byte eventCode, Google.Protobuf.IMessage message = null, int actorNr = 0, bool reliable = false)
        {
            // Protobuf messages travel as raw byte arrays, and a null message sends a null
            // payload.
            PhotonNetwork.RaiseEvent(eventCode, message == null ? null : message.ToByteArray(), reliable, null);
        }

        #region OVERRIDES

        public override void OnConnectedToMaster()
        {
            // A missing credential means there is no game to return to, so both are wiped before
            // the lobby path is signalled.
            if (string.IsNullOrEmpty(roomId) || string.IsNullOrEmpty(_token))
            {
                roomId = string.Empty;
                _token = string.Empty;
                MultiplayerCarrier.instance.connectedStream.Send();
            }
            else
            {
                // The stored token is attached as a player property before entering the game room.
                PhotonNetwork.player.CustomProperties["token"] = _token;
                // A match assigned from the lobby has the flag set and joins or creates the room.
                // After a timeout or with credentials left from an earlier run, the flag is false,
                // so the player rejoins instead.
                if (_waitingForJoin)
                    JoinRoom();
                else
                    ReJoinRoom();
            }
        }

        public override void OnJoinedRoom()
        {
            Debug.Log("OnJoinedRoom");
            // Lobby joins arrive with the flag false and stop here.
            if (!_waitingForJoin)
                return;
            _waitingForJoin = false;
            // After a recovered connection, the bad-connection state is cleared and a full update
            // is requested.
            if (_gameNotConnected.value)
            {
                _gameNotConnected.value = false;
                ForceUpdate();
            }
            // If the game scene is already up, as on a mid-match rejoin, nothing more is needed.
            // Otherwise events are held until PlayerReady and the game is initialised on the
            // stored map.
            if (GameSceneInitializator.Ready)
                return;

            PhotonNetwork.isMessageQueueRunning = false;
            StateMachine.currentMap = _map;
            StateMachine.Instance.InitGame();
        }

        public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
            var returnCode = (short)codeAndMsg[0];
            var msg = (string)codeAndMsg[1];

            // An active joiner only clears the flag and keeps the credentials. A missing rejoiner
            // or game clears them and disconnects only in reconnect mode. Any other error always
            // disconnects and clears them.
            switch (returnCode)
            {
                case ErrorCode.JoinFailedFoundActiveJoiner:
                    _waitingForJoin = false;
                    break;
                case ErrorCode.JoinFailedWithRejoinerNotFound:
                case ErrorCode.GameDoesNotExist:
                    if(_reconnectMode)
                        MultiplayerCarrier.instance.Disconnect();
                    roomId = string.Empty;
                    _token = string.Empty;
                    _waitingForJoin = false;
                    break;
                default:
                    MultiplayerCarrier.instance.Disconnect();
                    roomId = string.Empty;
                    _token = string.Empty;
                    _waitingForJoin = false;
                    break;
            }
        }

        public override void OnConnectionFail(DisconnectCause cause)
        {
            Debug.Log("OnConnectionFail: " + cause.ToString("G"));
            // Only a client timeout or a receive exception starts recovery, and other causes are
            // only logged. Clearing _waitingForJoin makes the next master connection call
            // ReJoinRoom.
            if (cause == DisconnectCause.DisconnectByClientTimeout || cause == DisconnectCause.InternalReceiveException)
            {
                _waitingForJoin = false;
                _gameNotConnected.value = true;
                _waitingForUpdate = true;
                UIMap.inst.blockerUI.SetActiveSafe(true);
                StartCoroutine(RejoinCoro());
            }
        }

        /// <summary>
        /// Polls once a second while the connection is flagged bad, reconnecting whenever Photon is
        /// neither connected nor connecting. time counts loop passes, so the loop ends after 30
        /// passes. From the fifth pass it shows an error whose button disconnects and ends the
        /// loop.
        /// </summary>
        private IEnumerator RejoinCoro()
        {
            float time = 0;
            var msgShown = false;
            var quit = false;
            while (!quit && _gameNotConnected.value && time < 30f)
            {
                if (!msgShown && time >= 5)
                {
                    msgShown = true;
                    ShowMessage("ОШИБКА", "Соединение с сервером разорвано", "Выйти", false, () =>
                    {
                        MultiplayerCarrier.instance.Disconnect();
                        UIBlocker.Inst.gameObject.SetActive(false);
                        quit = true;
                    });
                }
                if (!quit && !PhotonNetwork.connected && !PhotonNetwork.connecting)
                    PhotonNetwork.ConnectUsingSettings(string.Empty);
                yield return new WaitForSeconds(1);
                time++;
            }
            // Hides the blocker shown at the five-second mark once the connection has come back.
            if (msgShown && !quit && !_gameNotConnected.value)
                UIBlocker.Inst.gameObject.SetActive(false);
            // If the 30 passes ran out without the user quitting, a force-quit error disconnects.
            if (!quit && time >= 30f)
                ShowMessage("ОШИБКА", "Соединение с сервером разорвано", "Закрыть", true);
        }

        #endregion

        #region LOBBY EVENTS

        private void OnLobbyCall(byte eventCode, object content)
        {
            switch (eventCode)
            {
                case 100:
                    var serverUpdateSoonEvent = ServerUpdateSoon.Parser.ParseFrom((byte[])content);
                    OnServerReboot(serverUpdateSoonEvent.TimeRemaining);
                    break;
                case 101:
                    var serverApplicationUpdateRequiredEvent = ServerApplicationUpdateRequired.Parser.ParseFrom((byte[])content);
                    OnServerApplicationUpdateRequired();
                    break;
                case GameSimulation.Utils.Event.EventCustomMessage:
                    var serverCustomMessageEvent = ServerCustomMessage.Parser.ParseFrom((byte[])content);
                    OnServerCustomMessage(serverCustomMessageEvent.Title, serverCustomMessageEvent.Description,
                        serverCustomMessageEvent.ForceQuit);
                    break;
                case GameSimulation.Utils.Event.EventUpdateRoom:
                    var updateRoomEvent = UpdateRoom.Parser.ParseFrom((byte[])content);

                    // Rebuilt from each update. Dictionary.Add throws if the update lists one user
                    // id twice.
                    var serverPlayers = new Dictionary<long, PlayerData>();
                    foreach (var p in updateRoomEvent.Players)
                        serverPlayers.Add(p.UserId, new PlayerData
                        {
                            userId = p.UserId,
                            characterId = p.CharacterId,
                            rank = p.Rank,
                            level = p.Level,
                            username = p.Name
                        });
                    // ToList copies the ids, so removing from _playersIds inside the loop does not
                    // disturb iteration.
                    foreach (var id in _playersIds.ToList())
                        if (!serverPlayers.ContainsKey(id))
                        {
                            MultiplayerCarrier.instance.FreeSlot(id);
                            _playersIds.Remove(id);
                        }
                    foreach (var playerPair in serverPlayers)
                    {
                        if (_playersIds.Contains(playerPair.Key))
                            continue;
                        MultiplayerCarrier.instance.FillSlot(playerPair.Value);
                        _playersIds.Add(playerPair.Key);
                    }
                    break;
                case GameSimulation.Utils.Event.EventJoinRoom:
                    var joinRoomEvent = global::JoinRoom.Parser.ParseFrom((byte[])content);
                    // Saves the assigned room, token and map, then leaves the lobby. PUN returns
                    // to the master server, and OnConnectedToMaster, seeing _waitingForJoin set,
                    // joins that room.
                    roomId = joinRoomEvent.RoomId;
                    _token = joinRoomEvent.Token;
                    _map = joinRoomEvent.Map;
                    _waitingForJoin = true;
                    LeaveRoom();
                    break;
                case GameSimulation.Utils.Event.EventLobbyLeave:
                    MultiplayerCarrier.instance.Disconnect();
                    break;
            }
        }

        private void OnEventCall(byte eventCode, object content)
        {
            // Each game event retunes the send rate to 1500 / ping clamped to 10..30. For example,
            // 100 ms gives 15, 300 ms gives 5 raised to 10, and 40 ms gives 37.5 cut to 30.
            var ping = PhotonNetwork.GetPing();
            if(LevelController.me != null)
                LevelController.me.PlayerRelay.RTT.value = (uint)ping;
            PhotonNetwork.sendRate = (int) Mathf.Clamp(1500f / ping, 10f, 30f);
            PhotonNetwork.sendRateOnSerialize = PhotonNetwork.sendRate;
            switch (eventCode)
            {
                case (byte) GameSimulation.Utils.InternalEventCode.Init:
                    // Marks the match started for the watchdog. From then on, each Photon send
                    // tick makes the carrier send local input, and the subscription lives in the
                    // carrier's tails.
                    _started = true;
                    var startEvent = StartGameMessage.Parser.ParseFrom((byte[])content);
                    LevelController.instance.Output(ActionManager.GameAction.Start, startEvent);

                    PhotonHandler.SP.BeforeSendStream.Listen(() =>
                    {
                        MultiplayerCarrier.instance.SendInput(RaiseEvent);
                    }).AddTo(MultiplayerCarrier.instance.tails);
                    break;
                case (byte) GameSimulation.Utils.InternalEventCode.Update:
                    // Updates are dropped until the local player exists.
                    if (LevelController.me == null)
                        return;
                    if (_waitingForUpdate)
                    {
                        LevelController.me.PlayerRelay.Reset();
                        UIMap.inst.blockerUI.SetActiveSafe(false);
                    }
                    _waitingForUpdate = false;
                    var updateEvent = UpdateStateMessage.Parser.ParseFrom((byte[])content);
                    LevelController.me.PlayerRelay.ApplyUpdate(updateEvent);
                    LevelController.instance.Output(ActionManager.GameAction.Update);
                    break;
                case (byte) GameSimulation.Utils.InternalEventCode.EndGameMessage:
                    // Credentials are cleared first, so later events and connections take the
                    // lobby path.
                    roomId = string.Empty;
                    _token = string.Empty;
                    var endEvent = EndGameMessage.Parser.ParseFrom((byte[])content);
                    StartCoroutine(EndGameCoro(endEvent));
                    break;
            }
        }

        private IEnumerator WaitForStartCoro()
        {
            yield return new WaitForSeconds(30f);
            if (_started)
                yield break;
            MultiplayerCarrier.instance.Disconnect();
        }

        private IEnumerator RefreshUserInfoCoro()
        {
            // Waits half a second, then polls the user-info REST call every 0.1 seconds until it
            // is done. Its result is not read here.
            yield return new WaitForSeconds(0.5f);
            var apiCall = RestClient.Inst.CallUserInfo();
            while (!apiCall.IsDone)
                yield return new WaitForSeconds(0.1f);
        }

        private IEnumerator EndGameCoro(EndGameMessage endGameEvent)
        {
            // Locks the level-up UI and prepares rewards for the local character. It then waits
            // for the user-info refresh before passing the end message to the level controller.
            UILevelUp.locked = true;

            UIRewards.instance.Prepare(LevelController.me.playerData.characterId);
            yield return RefreshUserInfoCoro();
            LevelController.instance.Output(ActionManager.GameAction.End, endGameEvent);
        }

        #endregion

        #region SERVER ERRORS CALLBACKS

        private void OnConnectionError()
        {
            Debug.Log("OnConnectionError");
        }

        private void OnServerReboot(int rebootTimeRemaining)
        {
            // Seconds are rounded up to whole minutes, so 90 gives 2 and 60 gives 1.
            var t = Math.Ceiling(rebootTimeRemaining / 60f);
            ShowMessage(
                "ВНИМАНИЕ",
                "Перезагрузка сервера через " + t + " минут.",
                "Закрыть",
                forceQuit: true);
        }

        private void OnServerApplicationUpdateRequired()
        {
            var title = "Версия игры устарела";
            var message = "Пожалуйста, перейдите в GooglePlay для обновления";
            var actionButtonName = "Обновить";

            // Forces a disconnect, and the button opens the store through NetSystem.GoToMarket.
            ShowMessage(title, message, actionButtonName, true, action: NetSystem.GoToMarket);
        }

        private void OnServerCustomMessage(string title, string description, bool forceQuit)
        {
            ShowMessage(title, description, "Закрыть", forceQuit);
        }

        private void ShowMessage(string title, string description, string buttonText, bool forceQuit, Action action = null)
        {
            // With forceQuit the disconnect happens before the dialog appears. Without an action,
            // the button just hides the blocker.
            if (forceQuit)
                MultiplayerCarrier.instance.Disconnect();
            
            var blocker = UIBlocker.Inst;
            if (action == null)
                action = () => blocker.gameObject.SetActive(false);

            blocker.Show();
            blocker.ShowError(title, description, buttonText, action);
        } 

        #endregion
    }
}
