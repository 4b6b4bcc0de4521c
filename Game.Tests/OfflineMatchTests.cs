using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.Game.Objects;
using GameCore.Common.Game.Stats;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI.Map;
using GameCore.UI.Map.Abilities;
using GameCore.UI.Rewards;
using GameSimulation.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>An offline match against bots, played from the client as the start program runs it.</summary>
    public class OfflineMatchTests
    {
        private static void Press(string path)
        {
            Assert.True(Player.Program.Press(path), "nothing to press at " + path);
        }

        /// <summary>The paths of the pressable objects on screen that show the picture ("[press path] pictures at (x, y)").</summary>
        private static IEnumerable<string> Showing(string picture)
        {
            return Player.Program.Screen().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("[press "))
                .Where(l => l.Substring(l.LastIndexOf(']') + 1).Split(" at (")[0].Split(' ').Contains(picture))
                .Select(l => l.Substring(7, l.LastIndexOf(']') - 7));
        }

        [Fact]
        public void ThePlayerTurnsOfflineOnPlaysAgainstBotsAndQuitsToTheRewardsOfTheMatch()
        {
            using (var client = new ClientWorld())
            {
                Assert.True(client.Run(ClientWorld.MainMenuShown));
                Press("/UI Root/UIMainMenu/settingsButton");
                Press("/UI Root/UISettings/btnOffline");
                Press("/UI Root/UISettings/closeButton");
                Assert.True(SettingsController.instance.isOffline);
                Press("/UI Root/UIMainMenu/playSurvivorButton");
                Press("/UI Root/UICharacterSelection/btnStartGame");

                // The lobby fills with bots and the match starts on the client: the level's views, the HUD.
                Assert.True(client.Run(() => LevelController.instance.inited));
                var level = LevelController.level;
                var me = LevelController.me;
                Assert.Equal(Profile.Inst.value.UserId.value, me.playerData.userId);
                Assert.Equal(4, level.players.Count(p => p.IsBot));
                // The scene's views of the level's objects are bound to them (a chest or generator shows once bound).
                Assert.All(level.chests, c => Assert.True(ChestController.chests[c.uniqueId].gameObject.activeSelf));
                Assert.All(level.generators, g => Assert.True(GeneratorController.generators[g.uniqueId].gameObject.activeSelf));
                Assert.All(level.doors, d => Assert.True(DoorController.doors.ContainsKey(d.uniqueId)));
                Assert.True(UIMap.inst.gameObject.activeInHierarchy);

                // Moves, once the start's countdown is over: the stick held toward a chest, until the player stands at it.
                Assert.True(client.Run(() => me.startTimer.value <= 0));
                var chest = level.chests.Where(c => c.role == Role.Survivor && c.GetPosition().Distance(me.position.value) > 2)
                    .OrderBy(c => c.GetPosition().Distance(me.position.value)).First();
                var start = me.position.value;
                Assert.True(client.Run(() =>
                {
                    var way = chest.GetPosition() - me.position.value;
                    Assert.True(Player.Program.Move(way.x / way.Length(), -way.y / way.Length()));
                    return way.Length() < 1.2f;
                }));
                Player.Program.Move(0, 0);
                Assert.True(me.position.value.Distance(start) > 0);
                client.Run(() => false, 0.5f);

                // The ability: its button over the chest, pressed, unlocks the chest on the simulation.
                var unlock = Showing("Unlock").SingleOrDefault(path => Player.Program.Find(path).GetComponentInParent<UIAbilityButton>().target == chest);
                Assert.NotNull(unlock);
                Press(unlock);
                Assert.True(client.Run(() => chest.unlockProgress.value > 0, 3));
                var stats = me.PlayerStats.Cast<KeyValuePair<PlayerStat, Stat>>().Sum(s => (int) Math.Floor(s.Value.exp));

                // The player quits; the match ends for him on the rewards screen, with the match's numbers.
                Press("/UI Root/UIMap/btnExit");
                Press("/UI Root/Dialogs/popupWindow/btnSecond");
                var seconds = (int) (level.timer.stopwatchTimeFromStart * 0.001f);
                Assert.True(client.Run(() => UIRewards.instance != null && UIRewards.instance.gameObject.activeInHierarchy));
                var result = LevelController.gameResult;
                Assert.False(result.Win);
                Assert.Equal((int) EndGameReason.PlayerLeft, result.Reason);
                Assert.Equal(seconds, result.Time);
                var rewards = UIRewards.instance;
                Assert.Equal("Вы вышли", rewards.labelTitle.text);
                Assert.Equal(string.Format("{0}:{1:D2}", seconds / 60, seconds % 60), rewards.labelTime.text);
                Assert.Equal(stats, result.Stats.Sum(s => s.Value.Exp));
                Assert.Equal(stats, rewards.rewardTV.to);
                Assert.Equal(result.Stats.Sum(s => s.Value.Gold), rewards.rewardGoldTV.to);

                // The match and its screen are gone and the next press goes back to the character selection.
                Assert.True(client.Run(() => !LevelController.instance.inited));
                Assert.False(UIMap.inst.gameObject.activeInHierarchy);
                Press("/UI Root/UIRewards/btnClose");
                Assert.True(GameCore.UI.CharacterSelection.UICharacterSelection.instance.gameObject.activeInHierarchy);
            }
        }
    }
}
