/*
 * Checks the rules of a simulated match: hits, cages, freeing and healing, chests and drops, timed
 * effects, fear, footprints, items, skills, visibility and the AI config. Each match test builds a
 * Match in a using block so it is disposed, and lets Game.Run advance six simulated seconds before
 * acting. It then moves actors with MoveTo, triggers abilities with Use and reads the actors' live
 * value cells. Game.Run(seconds, condition) stops early once the condition holds, so a 30 s wait
 * ends as soon as the awaited state arrives.
 */
using System.Linq;
using System.Text.Json;
using GameCore.Common.Game;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Common.Game.Items;
using GameCore.Data;
using GameCore.Data.MapObjects;
using Xunit;

namespace Game.Tests
{
    public class RulesTests
    {
        /// <summary>Dice that always roll the top of the range: no chance ever comes up.</summary>
        private class NoLuck : System.Random
        {
            /// <summary>
            /// 0.9999 rather than 1 keeps Sample inside [0, 1), so a ranged roll gives its highest
            /// value and never the excluded upper bound.
            /// </summary>
            protected override double Sample() => 0.9999;
        }

        [Fact]
        public void HitWoundsThenStunsIntoACageAfterRecovery()
        {
            // Without luck a hit is neither dodged nor critical.
            using (var match = new Match(dice: new NoLuck()))
            {
                Game.Run(6);
                var survivor = match.Survivor(0);
                var maniac = match.Maniac;
                // One tile to the side, so the survivor is within reach of the hit.
                match.MoveTo(maniac, survivor.position.value + new Point(1, 0));

                // A first hit on a survivor in the normal state wounds him, and three seconds let
                // it take effect.
                match.Use<Hit>(maniac, survivor);
                Game.Run(3);
                Assert.Equal(PlayerState.Wounded, survivor.state.value);

                // On the very spot where the survivor stands, he lies the way the maniac faces.
                match.MoveTo(maniac, survivor.position.value);
                match.Use<Hit>(maniac, survivor);
                Game.Run(3);
                Assert.Equal(PlayerState.Stunned, survivor.state.value);
                // Single also asserts that exactly one cage is locked, the one he was put in.
                var cage = match.Level.cages.Single(c => c.locked.value);
                Assert.Equal(cage.GetPosition(), survivor.position.value);
            }
        }

        [Fact]
        public void TeleportLocksAStunnedSurvivorAndATeammateFreesHim()
        {
            using (var match = new Match())
            {
                Game.Run(6);
                var survivor = match.Survivor(0);
                var caught = survivor.position.value;
                // Stunned as a hit on a wounded survivor leaves him, which puts him in a cage.
                survivor.PlayerEffects.StartEffect<WoundedEffect>(0f);
                survivor.PlayerEffects.StartEffect<StunnedEffect>(0f);
                var cage = match.Level.cages.Single(c => c.locked.value);
                // His client, not yet told, still sends the place where he was caught.
                var stale = new MoveInput.Types.MoveDelta {Id = 1};
                caught.Serialize(stale);
                // Sent as his actor's move input. The Locked state checked below shows that it did
                // not take him out of the cage.
                match.Simulation.GameMoveInput(survivor.playerData.actorNr, new MoveInput {Buffer = {stale}});

                match.MoveTo(match.Maniac, survivor.position.value + new Point(1, 0));
                match.Use<Teleport>(match.Maniac, survivor);
                Game.Run(6);
                Assert.Equal(PlayerState.Locked, survivor.state.value);

                var teammate = match.Survivor(1);
                match.MoveTo(teammate, survivor.position.value + new Point(0, 1));
                match.Use<Free>(teammate, survivor);
                // Waits up to 30 s and stops as soon as he leaves Locked. Freeing returns him to
                // Wounded, not Normal.
                Game.Run(30, () => survivor.state.value != PlayerState.Locked);
                Assert.Equal(PlayerState.Wounded, survivor.state.value);
                Assert.False(cage.locked.value);
                // Freed, he stays where the cage was until his client moves him.
                Game.Run(3);
                Assert.Equal(cage.GetPosition(), survivor.position.value);
            }
        }

        [Fact]
        public void HealBringsAWoundedTeammateBackToNormal()
        {
            using (var match = new Match())
            {
                Game.Run(6);
                var survivor = match.Survivor(0);
                survivor.PlayerEffects.StartEffect<WoundedEffect>(0f);
                var teammate = match.Survivor(1);
                match.MoveTo(teammate, survivor.position.value + new Point(0, 1));

                match.Use<Heal>(teammate, survivor);
                // Stops as soon as he is Normal; the assertion below fails if 30 s pass first.
                Game.Run(30, () => survivor.state.value == PlayerState.Normal);

                Assert.Equal(PlayerState.Normal, survivor.state.value);
            }
        }

        [Fact]
        public void UnlockOpensAChestWhoseDropGetsAnItemThatTheSurvivorPicksUp()
        {
            using (var match = new Match())
            {
                Game.Run(6);
                var survivor = match.Survivor(0);
                // The survivor chest nearest to him; MoveTo then puts him one tile beside it.
                var chest = match.Level.survivorChests.OrderBy(c => c.Distance(survivor)).First();
                match.MoveTo(survivor, chest.GetPosition() + new Point(1, 0));

                match.Use<Unlock>(survivor, chest);
                Game.Run(30, () => chest.opened.value);
                // Two more seconds after opening let the drop get its item and the survivor pick
                // it up.
                Game.Run(2);

                // chest.drop holds an id, which GetTarget resolves to the drop object.
                var drop = (DropObject) match.Level.GetTarget(chest.drop.value);
                Assert.True(chest.opened.value);
                Assert.NotNull(drop.Item);
                Assert.True(drop.collected.value);
                // Same, not Equal: the slot must hold the very item object the drop got.
                Assert.Same(drop.Item, survivor.PlayerItems.slots[0].value);
            }
        }

        [Fact]
        public void AnEffectChangesSpeedUntilItsDurationPasses()
        {
            using (var match = new Match())
            {
                Game.Run(6);
                var survivor = match.Survivor(0);
                var speed = survivor.speed.value;

                // A speed modifier of -0.5 halves speed for the 2 s duration; a speed of 4 would
                // become 2.
                survivor.PlayerEffects.StartEffect<SlowEffect>(effect => effect.speed.value = -0.5f, 2f);
                // Checked at once, with no frame run, so starting the effect applies its modifier
                // straight away. The 3 is the number of decimal places compared.
                Assert.Equal(speed * 0.5f, survivor.speed.value, 3);
                Game.Run(1.9f);
                Assert.Equal(speed * 0.5f, survivor.speed.value, 3);
                // 1.9 + 0.2 = 2.1 s, just past the 2 s duration; speed must then be back exactly.
                Game.Run(0.2f);

                Assert.False(survivor.PlayerEffects.SlowEffect.active.value);
                Assert.Equal(speed, survivor.speed.value);
            }
        }

        [Fact]
        public void FearOfTheNearManiacSlowsASurvivorsActions()
        {
            using (var match = new Match())
            {
                Game.Run(6);
                var survivor = match.Survivor(0);
                // repair is a live cell. Its value is read now as the afraid value and again after
                // the move.
                var repair = survivor.GetProperty(CharacterPropertyEnum.Survivor_repair);
                var afraid = repair.value;

                // The generator farthest from the maniac, so standing beside it puts the most
                // distance between them.
                var far = match.Level.generators.OrderByDescending(g => g.GetPosition().Distance(match.Maniac.position.value)).First();
                match.MoveTo(survivor, far.GetPosition() + new Point(1, 0));

                Assert.True(afraid < repair.value);
            }
        }

        [Fact]
        public void TheManiacOnASurvivorsFreshFootprintsSpeedsUp()
        {
            using (var match = new Match())
            {
                Game.Run(6);
                var survivor = match.Survivor(0);
                var maniac = match.Maniac;
                var speed = maniac.speed.value;
                var steps = new System.Collections.Generic.List<Point>();
                // Every step the survivor spawns is recorded, so steps.Last() is his freshest
                // footprint.
                survivor.SpawnStepStream.Listen((point, time) => steps.Add(point));

                match.MoveTo(maniac, survivor.position.value + new Point(1, 0));
                match.MoveTo(survivor, survivor.position.value + new Point(0, 4));
                match.MoveTo(maniac, steps.Last());
                Game.Run(0.5f);

                Assert.True(maniac.speed.value > speed);
            }
        }

        [Fact]
        public void AHealItemUsedFromItsSlotRaisesHealingAndIsUsedUpAndCoolsDown()
        {
            const int firstAid = 2;
            // Only the player with character id 1 gets one first aid kit (item id 2). Survivor(0)
            // is expected to be that player, since his slot 0 is read.
            using (var match = new Match(setup: p => { if (p.characterId == 1) p.items.Add(new ItemSlot {item = firstAid, count = 1}); }))
            {
                Game.Run(6);
                var survivor = match.Survivor(0);
                var item = survivor.PlayerItems.slots[0].value;
                var heal = survivor.GetProperty(CharacterPropertyEnum.Survivor_heal).value;

                // The survivor is both the user and the target, and the item's drop object is
                // passed as the extra argument.
                match.Use<UseHealItemAbility>(survivor, survivor, item.DropObject);
                Game.Run(0.5f);

                Assert.True(survivor.PlayerEffects.HealItemEffect.active.value);
                // The bonus is slowed by fear as the rest of his healing is.
                var fear = survivor.PlayerEffects.FearEffect.GetPropertyModifier(CharacterPropertyEnum.Survivor_heal).value;
                // The expected heal is the base plus the bonus scaled by 1 + fear. For example, a
                // bonus of 1 with a fear modifier of -0.25 raises the heal by 0.75. The comparison
                // is to 4 decimal places.
                Assert.Equal(heal + ((HealItem) item).healBonus * (1 + fear), survivor.GetProperty(CharacterPropertyEnum.Survivor_heal).value, 4);
                // Using the last kit leaves count 0, empties the slot and starts the heal-item
                // group's cooldown.
                Assert.Equal(0, item.count.value);
                Assert.Null(survivor.PlayerItems.slots[0].value);
                Assert.True(survivor.PlayerItems.GroupCooldowns.GetGroupCooldownCell(ItemGroupTypes.Survivor_HealItem).value > 0);
            }
        }

        [Fact]
        public void ASkillUnlockedByTheSkillLevelGivesItsPropertyModifier()
        {
            // The Runner's third skill, "Quick feet", makes survivors run 5% faster.
            float RunnerSpeed(int skillLevel)
            {
                // Level 9, with the same skill level given to every player. Speed is read right
                // after the match is built, with no Run, and the match is disposed on return.
                using (var match = new Match(level: 9, setup: p => p.skillLevel = skillLevel))
                    return match.Survivor(0).speed.value;
            }

            // Skill level 3 unlocks the third skill, so speed is 5% above its value at skill level
            // 2; 4 would become 4.2.
            Assert.Equal(RunnerSpeed(2) * 1.05f, RunnerSpeed(3), 3);
        }

        [Fact]
        public void VisibilityIsOutOfRangeWhenFarClearWhenNearAndFlaggedWhileInvisible()
        {
            using (var match = new Match())
            {
                Game.Run(6);
                var survivor = match.Survivor(0);
                var maniac = match.Maniac;
                // A live cell for what the maniac sees of the survivor; it is read again after
                // each change, with no Run in between.
                var visibility = match.Level.LevelVisibility.GetVisibilityCell(maniac, survivor);
                // Guards the premise: at the start they are farther apart than the maniac's vision
                // distance.
                Assert.True(maniac.Distance(survivor) > maniac.data.visionDistance);
                Assert.Equal(VisibilityBlock.OutOfRange, visibility.value);

                match.MoveTo(maniac, survivor.position.value + new Point(2, 0));
                Assert.Equal(VisibilityBlock.None, visibility.value);

                // Invisibility outranks being in range: two tiles away, the cell reads
                // Invisibility.
                survivor.PlayerEffects.StartEffect<InvisibilityEffect>(5f);
                Assert.Equal(VisibilityBlock.Invisibility, visibility.value);
            }
        }

        [Fact]
        public void TheAiConfigGivesEveryActionAndEachRolesLevels()
        {
            var json = Game.Resource("config/ai.json");
            // The storage parsed from the file is compared field by field with the same JSON read
            // again through System.Text.Json.
            GameDataStorage.Init(json);
            var config = JsonDocument.Parse(json).RootElement;

            foreach (var action in config.GetProperty("Actions").EnumerateArray())
            {
                var parsed = GameDataStorage.GetAIAction(action.GetProperty("Action").GetString());
                Assert.Equal(action.GetProperty("Class").GetString(), parsed.Class);
                Assert.Equal(action.GetProperty("Target").GetString(), parsed.Target);
                Assert.Equal(action.GetProperty("State").GetString(), parsed.State);
            }

            // Survivors have 3 AI levels and the maniac 9. Each level's key is the role name plus
            // the level, for example "Maniac4".
            foreach (var (role, levels) in new[] {(Role.Survivor, 3), (Role.Maniac, 9)})
            {
                for (var level = 1; level <= levels; level++)
                {
                    var expected = config.GetProperty(role.ToString() + level).EnumerateArray().ToList();
                    var parsed = GameDataStorage.GetAILevel(role, level);
                    // Equal counts, plus a lookup of each expected action, show that the level
                    // holds the configured actions and no extra ones.
                    Assert.Equal(expected.Count, parsed.actions.Count);
                    foreach (var action in expected)
                    {
                        var priority = parsed.actions[action.GetProperty("Action").GetString()];
                        Assert.Equal(action.GetProperty("Modificator").GetInt32(), priority.Modificator);
                        Assert.Equal(action.GetProperty("Breakability").GetInt32(), priority.Breakability);
                        // Only the "Default" role's priority is compared.
                        Assert.Equal(action.GetProperty("Default").GetInt32(), priority.roles["Default"]);
                    }
                }
            }
        }
    }
}
