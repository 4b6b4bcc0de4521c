/*
 * Tests the matchmaking path. A lobby plugin groups players by rank and sends each one a join
 * ticket with a room id and token. The game plugin then admits ticket holders and starts the
 * match. Some tests run a whole ServerWorld with connected clients over stepped time, while others
 * drive a Lobby directly and read what a RecordingHost captured.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCore.Data;
using GameSimulation.Utils;
using Xunit;

namespace Game.Tests
{
    public class MatchmakingTests
    {
        public MatchmakingTests()
        {
            _ = Game.Now;
        }

        [Fact]
        public void FivePlayersOfCloseRankAreMatchedAndTheirMatchStarts()
        {
            using var world = new ServerWorld();
            var characters = new[] {1, 2, 3, 4, 101};
            var clients = characters.Select(character =>
            {
                var client = world.Connect(ServerWorld.NewUser().Id);
                client.Join("Lobby", "MatchmakingPlugin", new Hashtable {{"character", character}});
                return client;
            }).ToList();

            // Eight units of the world's time, enough for the lobby to fill the room and send
            // every ticket.
            world.Run(8, clients);

            Assert.All(clients, client => Assert.Equal(5, client.Events(Event.EventUpdateRoom, UpdateRoom.Parser).Last().Players.Count));
            // Single() requires exactly one ticket per client, and all tickets must name the same
            // room.
            var tickets = clients.Select(client => client.Events(Event.EventJoinRoom, JoinRoom.Parser).Single()).ToList();
            Assert.Single(tickets.Select(ticket => ticket.RoomId).Distinct());

            for (var i = 0; i < clients.Count; i++)
            {
                clients[i].Peer.LeaveRoom(false);
                // Clearing the inbox drops the lobby's events, so the Events reads below see only
                // what the game room sends.
                clients[i].Inbox.Clear();
                clients[i].Join(tickets[i].RoomId, "GameCorePlugin", new Hashtable {{"token", tickets[i].Token}});
                // Event 101 is raised only after the token join, and the Init message checked
                // below follows it.
                clients[i].Peer.RaiseEvent(101, null);
            }
            world.Run(1, clients);

            Assert.All(clients, client =>
            {
                var start = client.Events((byte) InternalEventCode.Init, StartGameMessage.Parser).Single();
                Assert.Equal(5, start.CreatedObjects.Count(o => o.InstanceType == GameInstanceType.Player));
                Assert.NotEmpty(client.Events((byte) InternalEventCode.Update, UpdateStateMessage.Parser));
            });
        }

        private static PlayerData Player(long userId, int characterId, int rank)
        {
            // actorNr is set to the user id, so actor numbers in the sent messages (6, 7) are the
            // player ids passed here.
            return new PlayerData {userId = userId, actorNr = (int) userId, username = "P" + userId, characterId = characterId, rank = rank, isFilled = true};
        }

        [Fact]
        public void RankRangesWidenUntilDistantPlayersMeet()
        {
            var host = new RecordingHost();
            var lobby = new GameSimulation.Core.Lobby(host, new List<Map> {Map.Bunker});
            lobby.AddPlayer(Player(1, 1, 1));
            lobby.AddPlayer(Player(2, 101, 12));

            // At ranks 1 and 12, the first check leaves each player alone in a roster of one.
            lobby.CheckRooms();
            Assert.NotEmpty(host.Messages<UpdateRoom>(Event.EventUpdateRoom));
            Assert.All(host.Messages<UpdateRoom>(Event.EventUpdateRoom), roster => Assert.Single(roster.Players));

            // Five more checks widen the ranges until both players share a roster of two.
            for (var tick = 0; tick < 5; tick++) lobby.CheckRooms();
            Assert.Equal(2, host.Messages<UpdateRoom>(Event.EventUpdateRoom).Last().Players.Count);
        }

        [Fact]
        public void ASixthManiacIsToldToQuitAndALeaverBeforeTheStartIsLetGo()
        {
            var host = new RecordingHost();
            var lobby = new GameSimulation.Core.Lobby(host, new List<Map> {Map.Bunker});
            for (var i = 1; i <= 6; i++) lobby.AddPlayer(Player(i, 101, 1));
            lobby.AddPlayer(Player(7, 1, 1));

            // Of six players with character 101, only the sixth (actor 6) gets the force-quit
            // message.
            lobby.CheckLimits();
            var quit = host.Sent.Single(s => s.code == Event.EventCustomMessage);
            Assert.Equal(new[] {6}, quit.actors);
            Assert.True(((ServerCustomMessage) quit.message).ForceQuit);

            // Player 7 leaves before any start, so only he is sent LobbyLeave, and ten later
            // checks send no join ticket at all.
            lobby.TryLeave(7);
            Assert.Equal(new[] {7}, host.Sent.Single(s => s.code == Event.EventLobbyLeave).actors);
            for (var tick = 0; tick < 10; tick++) lobby.CheckRooms();
            Assert.DoesNotContain(host.Sent, s => s.code == Event.EventJoinRoom);
        }

        [Fact]
        public void TheGameRoomRefusesABadTokenAndAnUnknownRoom()
        {
            using var world = new ServerWorld();
            var user = ServerWorld.NewUser();
            var room = new GameSimulation.Core.Room(Map.Bunker);
            room.AddPlayer(Player(user.Id, 1, 1));
            var token = room.GetGameToken(room.players[0]);
            var intruder = world.Connect(user.Id);
            var unknown = world.Connect(user.Id);

            // One join uses the real token with a character appended, and the other uses a valid
            // token for a room id the server does not know; both must get a single "joinFailed"
            // reply.
            intruder.Join(room.RoomId, "GameCorePlugin", new Hashtable {{"token", token + "x"}});
            unknown.Join("no such room", "GameCorePlugin", new Hashtable {{"token", token}});
            world.Run(0.1f, new[] {intruder, unknown});

            Assert.Equal("joinFailed", intruder.Inbox.Single()[0]);
            Assert.Equal("joinFailed", unknown.Inbox.Single()[0]);
        }
    }
}
