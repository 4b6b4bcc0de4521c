/*
 * Runs matches to their end and checks the outcomes. Three tests use the in-process Match, whose
 * RecordingHost keeps each end-game message together with its receivers. One test uses a
 * ServerWorld, where a backend user joins a GameCorePlugin room as the maniac against four bots
 * and reads its end-game event from its own inbox. Game time is moved by hand, and the waits stop
 * early once the awaited state appears, up to a time cap.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Common.Game.Stats;
using GameCore.Data;
using GameSimulation.Core;
using GameSimulation.Utils;
using Google.Protobuf;
using Xunit;

namespace Game.Tests
{
    /// <summary>How a match runs to its end on the server.</summary>
    public class MatchTests
    {
        /// <summary>The end-game messages the host sent, by the one actor each went to.</summary>
        private static Dictionary<int, EndGameMessage> EndGames(Match match)
        {
            // Single and ToDictionary throw unless each end-game message went to exactly one actor
            // and no actor got two, so this also checks delivery.
            return match.Host.Sent.Where(s => s.code == (byte) InternalEventCode.EndGameMessage)
                .ToDictionary(s => s.actors.Single(), s => (EndGameMessage) s.message);
        }

        [Fact]
        public void BotSurvivorsPlayTheMatchOutAgainstAManiacWhoStandsStill()
        {
            using var world = new ServerWorld();
            var user = ServerWorld.NewUser();
            var room = new Room(Map.Bunker);
            // The backend user plays the maniac (character 101) and is added first, so players[0]
            // below is that user.
            room.AddPlayer(new PlayerData {userId = user.Id, characterId = 101, username = user.Name, level = 1, rank = 1, isFilled = true});
            // The bots get user ids -1 to -4 and are already marked ready.
            for (var i = 1; i <= 4; i++)
                room.AddPlayer(new PlayerData {userId = -i, characterId = i, username = "Bot" + i, level = 1, rank = 1, isFilled = true, isBot = true, ready = true});
            var maniac = world.Connect(user.Id);
            maniac.Join(room.RoomId, "GameCorePlugin", new Hashtable {{"token", room.GetGameToken(room.players[0])}});
            maniac.Peer.RaiseEvent(101, null);

            // The maniac's client keeps sending its (empty) moves, as an idle player's does.
            for (var second = 0; second < 900 && maniac.Events((byte) InternalEventCode.EndGameMessage, EndGameMessage.Parser).Count == 0; second++)
            {
                // Each pass sends one empty move and lets one second pass, so the loop ends at the
                // first end-game event or after 900 s.
                maniac.Peer.RaiseEvent((byte) NetEventCodes.Move, new MoveInput().ToByteArray());
                world.Run(1, new[] {maniac});
            }

            var end = maniac.Events((byte) InternalEventCode.EndGameMessage, EndGameMessage.Parser).Single();
            Assert.False(end.Win);
            Assert.Equal((int) EndGameReason.NoAliveSurvivors, end.Reason);
            // The maniac never acts, so its hit experience must be 0.
            Assert.Equal(0, end.Stats[(int) PlayerStat.ManiacHit].Exp);
            // The reported match time must be at least 60 s and within the loop's 900 s cap.
            Assert.InRange(end.Time, 60, 900);
        }

        [Fact]
        public void RepairedGeneratorsPowerTheGateWhoseOpeningActivatesTheNearestExitWhereASurvivorEscapes()
        {
            using (var match = new Match())
            {
                Game.Run(6);
                var survivor = match.Survivor(0);
                var level = match.Level;
                // The nearest generator is left for the survivor, and the next generatorsNeeded -
                // 1 by distance are set to fully repaired.
                var generators = level.generators.OrderBy(g => g.Distance(survivor)).ToList();
                // All but one of the generators needed are repaired already.
                generators.Skip(1).Take(GameCore.Common.Game.Level.generatorsNeeded - 1).ToList()
                    .ForEach(g => g.repairProgress.value = 1);
                var gate = level.gates.OrderBy(g => g.Distance(survivor)).First();
                match.MoveTo(survivor, gate.GetPosition() + new Point(1, 0));
                match.Use<OpenGate>(survivor, gate);
                // Before the power is on, using the gate must leave its opening at 0.
                match.Run(1);
                Assert.Equal(0, gate.openProgress.value);

                match.MoveTo(survivor, generators[0].GetPosition() + new Point(1, 0));
                match.Use<Repair>(survivor, generators[0]);
                // Runs until the power comes on, for at most 100 s; the assertion then tells
                // success apart from reaching the cap.
                match.Run(100, () => level.powerOn.value);
                Assert.True(level.powerOn.value);

                match.MoveTo(survivor, gate.GetPosition() + new Point(1, 0));
                match.Use<OpenGate>(survivor, gate);
                match.Run(30, () => gate.opened.value);
                var exit = level.exits.OrderBy(e => e.Distance(gate)).First();
                Assert.True(gate.opened.value);
                // Only the exit nearest the opened gate may become active.
                Assert.Equal(new[] {exit}, level.exits.Where(e => e.active));

                match.MoveTo(survivor, exit.GetPosition());
                match.Run(1);
                Assert.Equal(PlayerState.Escaped, survivor.state.value);
                // Only the escaped survivor has finished so far, so exactly one end-game message
                // is expected.
                var end = EndGames(match).Single();
                Assert.Equal(survivor.playerData.actorNr, end.Key);
                Assert.True(end.Value.Win);
                Assert.Equal((int) EndGameReason.Escaped, end.Value.Reason);
                Assert.True(end.Value.Stats[(int) PlayerStat.SurvivorEscape].Exp > 0);
            }
        }

        [Fact]
        public void WhenEverySurvivorIsLockedTheyDieAndTheMatchEndsForAllWithTheirReasons()
        {
            using (var match = new Match())
            {
                Game.Run(6);
                // Locked as each would be after the maniac carried him off.
                foreach (var survivor in match.Level.survivors) survivor.PlayerEffects.StartEffect<LockedEffect>(0f);
                // One second must be enough for every locked survivor to die and for the match to
                // end for all five players.
                Game.Run(1);

                var ends = EndGames(match);
                foreach (var survivor in match.Level.survivors)
                {
                    Assert.Equal(PlayerState.Dead, survivor.state.value);
                    // The indexer throws if a survivor received no end-game message.
                    var end = ends[survivor.playerData.actorNr];
                    Assert.False(end.Win);
                    Assert.Equal((int) EndGameReason.Dead, end.Reason);
                }
                var maniacEnd = ends[match.Maniac.playerData.actorNr];
                Assert.True(maniacEnd.Win);
                Assert.Equal((int) EndGameReason.NoAliveSurvivors, maniacEnd.Reason);
                Assert.True(maniacEnd.Stats[(int) PlayerStat.ManiacKill].Exp > 0);
            }
        }

        [Fact]
        public void AMoveInputNotNewerThanTheLastHandledOneMovesNothing()
        {
            using (var match = new Match())
            {
                Game.Run(6);
                var survivor = match.Survivor(0);
                var position = survivor.position.value + new Point(1, 0);
                match.MoveTo(survivor, position);

                // Reusing the last handled id makes this input no newer, and it aims three units
                // beyond the position already reached.
                var repeated = new MoveInput.Types.MoveDelta {Id = (int) survivor.lastHandledInput.value};
                (position + new Point(3, 0)).Serialize(repeated);
                match.Simulation.GameMoveInput(survivor.playerData.actorNr, new MoveInput {Buffer = {repeated}});
                Game.Run(2);

                // The survivor must stay where the first move left it.
                Assert.Equal(position, survivor.position.value);
            }
        }
    }
}
