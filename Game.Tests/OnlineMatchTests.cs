using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Common;
using GameCore.Data;
using GameCore.Multiplayer;
using GameCore.UI;
using GameCore.UI.Lobby;
using GameCore.UI.Map;
using GameCore.UI.Rewards;
using GameSimulation.Utils;
using Google.Protobuf;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The online match from the client: the start program's client (a developer build, whose lobby shows the
    /// start button that fills the queue with bots) through the PUN stand-in, on the Photon server stand-in with
    /// the game's two plugins, in the same process. The client plays the maniac, whom the bots' survivors (four
    /// in five bots) fill up quickly. The server runs in a load context of its own, on its own clock (real time),
    /// so these tests let little of it pass and look only at what follows the frames stepped here.
    /// </summary>
    public class OnlineMatchTests : IDisposable
    {
        private readonly ClientWorld _client;
        private readonly List<UpdateStateMessage> _updates = new List<UpdateStateMessage>();

        public OnlineMatchTests()
        {
            _ = Game.Now;
            System.Environment.SetEnvironmentVariable("RELEASE_VERSION", "0");
            _client = new ClientWorld();
            Assert.True(_client.Run(ClientWorld.MainMenuShown));
        }

        /// <summary>
        /// The server outlives the client: a minute of its time passes with only the connection's handler
        /// running, so that the rooms the client left (the lobby with the bots still queued, the game room)
        /// close, and the next test finds an empty server.
        /// </summary>
        public void Dispose()
        {
            _client.Dispose();
            _ = PhotonHandler.SP;
            UnityEngine.EngineLoop.Step(61f);
            UnityEngine.EngineLoop.Reset();
            System.Environment.SetEnvironmentVariable("RELEASE_VERSION", null);
        }

        /// <summary>
        /// The maniac picked and the lobby screen opened, as character selection's start button does; then the
        /// lobby's start button, until the match has started on the client. The game room's updates are kept.
        /// </summary>
        private void PlayOnlineAsManiac()
        {
            var characters = Profile.Inst.value.Characters;
            characters.SelectCharacter(characters.SelectedManiac.value);
            UILobby.instance.InitScreen();
            Assert.True(_client.Run(() => PhotonNetwork.room != null && UILobby.instance.BtnStart.gameObject.activeInHierarchy));
            Assert.Equal("Lobby", PhotonNetwork.room.Name);
            var receive = PhotonNetwork.OnEventCall;
            PhotonNetwork.OnEventCall = (code, content, sender) =>
            {
                if (code == (byte) InternalEventCode.Update && PhotonNetwork.room != null && PhotonNetwork.room.Name != "Lobby")
                    _updates.Add(UpdateStateMessage.Parser.ParseFrom((byte[]) content));
                receive(code, content, sender);
            };

            Assert.True(Player.Program.Press("/UI Root/UILobby/BtnStart"));
            Assert.True(_client.Run(() => MultiplayerCarrier.instance.total == 5, 20));
            Assert.True(_client.Run(() => LevelController.instance.inited, 10));
        }

        [Fact]
        public void TheManiacIsMatchedWithBotsAndTheClientsLevelFollowsTheMatchsUpdates()
        {
            PlayOnlineAsManiac();

            Assert.Equal(StateMachine.GameState.Game, StateMachine.State);
            var level = LevelController.level;
            Assert.Equal(4, level.survivors.Count);
            Assert.Same(LevelController.me, level.maniacs.Single());
            Assert.True(LevelController.me.isLocal);
            Assert.Equal(Profile.Inst.value.UserId.value, LevelController.me.playerData.userId);

            // The bots' survivors set off once their start timer (3 s of ticks) has run: their places on the
            // client's level move as the updates come.
            var spawns = level.survivors.Select(p => p.position.value).ToList();
            Assert.True(_client.Run(() => level.survivors.Where((p, i) => p.position.value.Distance(spawns[i]) > 0.05f).Any(), 10));
            Assert.NotEmpty(_updates);
            Assert.Equal(_updates.Select(u => u.Id).OrderBy(id => id), _updates.Select(u => u.Id));

            // The maniac's own walk (the stick held down, once its start timer has run) goes to the server as
            // move inputs, on each send tick, and comes back as its place in the updates.
            var me = LevelController.me;
            var from = me.position.value;
            var stick = UnityEngine.Object.FindObjectsOfType<UIJoyStick>().First(j => j.enabled).gameObject;
            stick.SendMessage("OnPress", true);
            stick.SendMessage("OnDrag", new UnityEngine.Vector2(0, -1) * stick.GetComponent<UIJoyStick>().radius);
            Assert.True(_client.Run(() => me.position.value.Distance(from) > 1f, 10));
            stick.SendMessage("OnPress", false);
        }

        [Fact]
        public void AfterADroppedConnectionTheClientRejoinsItsRoomAndAsksForAFullUpdate()
        {
            PlayOnlineAsManiac();
            var room = PhotonNetwork.room.Name;
            // Once the match's first updates have told the client every object, a tick brings only what changed.
            _client.Run(() => false, 2);
            var known = Objects(_updates);
            Assert.True(Objects(_updates.Skip(_updates.Count - 8)).Count < known.Count);

            PhotonNetwork.DropConnection();
            Assert.True(_client.Run(() => MultiplayerCarrier.instance.badConnection.value, 1));
            Assert.True(UIMap.inst.blockerUI.activeSelf);
            _updates.Clear();

            // RejoinCoro connects again and the client rejoins its game room, where its place was kept for it;
            // it asks for a full update (107), so the next ticks bring every object again.
            Assert.True(_client.Run(() => !MultiplayerCarrier.instance.badConnection.value, 5));
            Assert.Equal(room, PhotonNetwork.room.Name);
            _client.Run(() => false, 0.4f);
            Assert.Equal(known, Objects(_updates));
            Assert.False(UIMap.inst.blockerUI.activeSelf);
            Assert.Equal(StateMachine.GameState.Game, StateMachine.State);
        }

        [Fact]
        public void TheManiacWhoGivesUpIsShownTheRewardsOnceTheUserInfoIsIn()
        {
            PlayOnlineAsManiac();
            var ended = false;
            var afterEnd = new List<byte>();
            var receive = PhotonNetwork.OnEventCall;
            PhotonNetwork.OnEventCall = (code, content, sender) =>
            {
                if (ended) afterEnd.Add(code);
                ended |= code == (byte) InternalEventCode.EndGameMessage;
                receive(code, content, sender);
            };

            // The map's exit and the dialog's "yes": the server ends the match for the player (105), reports the
            // result to the backend and then sends the end (3), the last that its game room sends him; the client
            // fetches /user/info, and then shows the rewards and leaves.
            Assert.True(Player.Program.Press("/UI Root/UIMap/btnExit"));
            Assert.True(Player.Program.Press("/UI Root/Dialogs/popupWindow/btnSecond"));
            Assert.True(_client.Run(() => UIRewards.instance.gameObject.activeInHierarchy, 5));
            Assert.Equal("Вы вышли", UIRewards.instance.labelTitle.text);
            Assert.False(LevelController.gameResult.Win);
            Assert.Equal((int) GameSimulation.Core.EndGameReason.PlayerLeft, LevelController.gameResult.Reason);
            Assert.Equal(string.Empty, PhotonMultiplayer.roomId);
            Assert.True(_client.Run(() => !PhotonNetwork.connected, 1));
            Assert.Equal(StateMachine.GameState.Reward, StateMachine.State);
            Assert.Empty(afterEnd);
        }

        [Fact]
        public void ASurvivorWhoStandsStillIsCaughtByTheBotManiac()
        {
            // The game room's plugin on the server alone, on the tests' game clock: four survivors and a bot maniac.
            using var world = new ServerWorld();
            GameCore.Tools.GameTimer.clock = () => Game.Now;
            var room = new GameSimulation.Core.Room(Map.Village);
            var users = Enumerable.Range(1, 4).Select(character =>
            {
                var user = ServerWorld.NewUser();
                room.AddPlayer(new PlayerData {userId = user.Id, characterId = character, username = user.Name, level = 1, rank = 1, isFilled = true});
                return user;
            }).ToList();
            room.AddPlayer(new PlayerData {userId = -1, characterId = 101, username = "Bot", level = 1, rank = 1, isFilled = true, isBot = true, ready = true});
            var survivors = users.Select((user, i) =>
            {
                var client = world.Connect(user.Id);
                client.Join(room.RoomId, "GameCorePlugin", new System.Collections.Hashtable {{"token", room.GetGameToken(room.players[i])}});
                client.Peer.RaiseEvent(101, null);
                return client;
            }).ToList();
            world.Run(4, survivors);
            // Which of the match's objects the first survivor is, as his client's level knows it from the start.
            var level = new GameCore.Common.Game.Level();
            level.Deserialize(survivors[0].Events((byte) InternalEventCode.Init, StartGameMessage.Parser).Single());
            var me = level.players.Single(player => player.playerData.userId == users[0].Id).instanceId;

            // He walks to the map's west edge, beside a generator, where the maniac comes at him from the middle and
            // may walk onto the very spot where he stands; the others walk to the east edge.
            for (var i = 0; i < survivors.Count; i++)
            {
                var move = new MoveInput.Types.MoveDelta {Id = 1};
                new Point(i == 0 ? -44 : 44, i == 0 ? -16 : 12 + i * 2).Serialize(move);
                survivors[i].Peer.RaiseEvent((byte) NetEventCodes.Move, new MoveInput {Buffer = {move}}.ToByteArray());
            }

            // Then their clients keep sending empty moves, as idle players' do. Caught: stunned, and so put in a
            // cage (the Teleport event).
            var caught = false;
            for (var second = 0; second < 600 && !caught; second++)
            {
                survivors.ForEach(client => client.Peer.RaiseEvent((byte) NetEventCodes.Move, new MoveInput().ToByteArray()));
                world.Run(1, survivors);
                caught = survivors.SelectMany(client => client.Events((byte) InternalEventCode.Update, UpdateStateMessage.Parser))
                    .SelectMany(update => update.Events).Any(e => e.EventType == GameEventType.Teleport && e.InstanceId == me);
                survivors.ForEach(client => client.Inbox.Clear());
            }

            Assert.True(caught);
        }

        [Fact]
        public void AManiacWhoComesWhenTheLobbyHasFiveIsToldToComeBackLater()
        {
            // A survivor fills the queue with bots, a fifth of them maniacs, of whom the lobby keeps five.
            UILobby.instance.InitScreen();
            Assert.True(_client.Run(() => PhotonNetwork.room != null && UILobby.instance.BtnStart.gameObject.activeInHierarchy));
            Assert.True(Player.Program.Press("/UI Root/UILobby/BtnStart"));
            Assert.True(_client.Run(() => MultiplayerCarrier.instance.total > 1, 2));
            Assert.True(Player.Program.Press("/UI Root/UILobby/BtnBack"));
            Assert.True(_client.Run(() => !PhotonNetwork.connected, 2));

            // Back as a maniac, the sixth: the lobby's notice (150) tells the client to quit.
            var characters = Profile.Inst.value.Characters;
            characters.SelectCharacter(characters.SelectedManiac.value);
            UILobby.instance.InitScreen();
            Assert.True(_client.Run(() => UIBlocker.Inst.labelTitle.text == "МНОГО МАНЬЯКОВ", 3));
            Assert.Equal("Зайди позже или поиграй выжившим", UIBlocker.Inst.labelText.text);
            Assert.True(UIBlocker.Inst.gameObject.activeInHierarchy);
            Assert.False(PhotonNetwork.connected);
        }

        /// <summary>The objects that the updates carried, by id.</summary>
        private static List<int> Objects(IEnumerable<UpdateStateMessage> updates)
        {
            return updates.SelectMany(u => u.UpdatedObjects).Select(o => o.InstanceId).Distinct().OrderBy(id => id).ToList();
        }
    }
}
