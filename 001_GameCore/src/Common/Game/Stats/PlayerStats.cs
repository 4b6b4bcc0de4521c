/*
 * Holds per-player statistics that turn counted events into experience and, at game end, gold.
 * Init creates one entry per configured stat, plus a visualizer for the local player. On the
 * server, AddStat converts counts into capped experience per stat and adds non-silent gains to a
 * running total. Update copies that total into the synced integer once per second. EndGame awards
 * escape or kill stats with gold limited by the player's allowance, and GetGoldReward sums it up
 * to 500.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Tools;
using UnityEngine;
using ZergRush.ReactiveCore;


namespace GameCore.Common.Game.Stats
{
    public class PlayerStats : GameInstanceStateComplex, IEnumerable
    {
        const float TIME_BETWEEN_UPDATES = 1f;

        public PlayerObject Player;
        public ExpVisualizer ExpVisualizer;
        
        /// <summary>
        /// Filled only by CreateStat from the config, so AddStat logs and ignores any stat not
        /// listed there.
        /// </summary>
        Dictionary<PlayerStat, Stat> _stats;
        float _time;
        /// <summary>
        /// Extra multiplier per stat, added to the player's general exp property; SurvivorFree gets
        /// a live property, every other stat a constant zero.
        /// </summary>
        Dictionary<PlayerStat, ICell<float>> _expCustomMult = new Dictionary<PlayerStat, ICell<float>>();

        public float exp;
        public GameInstanceState<int> expSync = new GameInstanceState<int>();

        /// <summary>
        /// Their experience is kept in their own entry but never added to the total exp.
        /// </summary>
        private static readonly List<PlayerStat> SilentStats = new List<PlayerStat>
        {
            PlayerStat.ManiacKill,
            PlayerStat.ManiacWin,
            PlayerStat.SurvivorEscape,
            PlayerStat.SurvivorEscapeOther,
        };

        public bool IsServer => Player.isServer;
        public bool IsLocal => Player.isLocal;
        public bool IsRemote => Player.isRemote;

        public PlayerStats(PlayerObject player)
        {
            _stats = new Dictionary<PlayerStat, Stat>(12, Comparers.Get<PlayerStat>());
            Player = player;
        }

        public void Init()
        {
            foreach (var statExp in Config.Inst.StatsExp)
            {
                CreateStat((PlayerStat)statExp.Value.id);
            }

            if (IsLocal)
            {
                ExpVisualizer = new ExpVisualizer();
                ExpVisualizer.Init(Player);
            }
        }

        public void Update(float delta)
        {
            _time += delta;
            if (_time < TIME_BETWEEN_UPDATES) return;
            // Subtracting keeps leftover time, so 0.7 s ticks sync at 1.4, 2.1 and 3.5 s.
            _time -= TIME_BETWEEN_UPDATES;
            // Truncated, so 12.9 exp syncs as 12.
            expSync.value = (int)exp;
        }

        public void AddStat(PlayerStat stat, float count)
        {
            if (!IsServer) return;
            if (stat == PlayerStat.None) return;
            if (!_stats.ContainsKey(stat))
            {
                Player.Log($"[WARNING] no stat with key {stat}");
                return;
            }

            var exp = Config.Inst.StatsExp[(int)stat].experience;
            var customMult = Player.PlayerProperties.exp.value + _expCustomMult[stat].value;
            var value = count * exp * customMult;
            // Example: experience 10, multiplier 1 + 0.5 = 1.5 and limit 4 give a cap of 60; with
            // 50 already earned, a count of 2 worth 30 is clamped to 10.
            var cap = Config.Inst.StatsExp[(int)stat].limit * exp * customMult;

            // A cap of zero or less leaves the value unclamped.
            if (cap > 0)
                value = Mathf.Clamp(value, 0f, cap - _stats[stat].exp);
            
            _stats[stat].exp += value;
            if (SilentStats.Contains(stat)) return;
            this.exp += value;
        }

        public void EndGame(bool win)
        {
            
            if (Player.data.role == Role.Survivor)
            {
                int gold;
                int goldLimit;
                var count = 0;
                // Each escaped survivor adds one stat to this player, its own escape or one other
                // escape; count tallies the others for gold.
                Player.level.survivors.ForEach(surv =>
                {
                    if (surv.isEscaped.value)
                    {
                        AddStat(surv == Player ? PlayerStat.SurvivorEscape : PlayerStat.SurvivorEscapeOther, 1f);
                        if (surv != Player)
                            count++;
                    }
                });
                if (Player.isEscaped.value)
                {
                    goldLimit = Player.playerData.goldLimit;

                    gold = Config.Inst.StatsExp[(int)PlayerStat.SurvivorEscape].gold;
                    // Both awards draw on one goldLimit: with limit 30, escape gold 20 and others'
                    // gold 15, this gets 20 and the next award 10.
                    _stats[PlayerStat.SurvivorEscape].gold = LimitGold(gold, ref goldLimit);
                    gold = count * Config.Inst.StatsExp[(int)PlayerStat.SurvivorEscapeOther].gold;
                    _stats[PlayerStat.SurvivorEscapeOther].gold = LimitGold(gold, ref goldLimit);                    
                }
            }
            else
            {
                var deadSurvivors = Player.level.deadSurvivors.value;
                AddStat(PlayerStat.ManiacKill, deadSurvivors);
                if (win)
                {
                    AddStat(PlayerStat.ManiacWin, 1f);
                }
                var gold = 0;

                // Gold by number of dead survivors; any count outside 0 to 4 leaves 0.
                switch (deadSurvivors)
                {
                    case 0:
                        gold = 0;
                        break;
                    case 1:
                        gold = 10;
                        break;
                    case 2:
                        gold = 20;
                        break;
                    case 3:
                        gold = 35;
                        break;
                    case 4:
                        gold = 50;
                        break;
                }

                var goldLimit = Player.playerData.goldLimit;

                _stats[PlayerStat.ManiacKill].gold = LimitGold(gold, ref goldLimit);
                
            }
        }

        /// <summary>
        /// Returns count capped at limit and deducts it, so limit carries the remainder: count 50
        /// with limit 35 returns 35 and leaves 0.
        /// </summary>
        private int LimitGold(int count, ref int limit)
        {
            if (count > limit)
            {
                count = limit;
            }
            limit -= count; 
            
            return count;
        }

        public int GetGoldReward()
        {
            var gold = 0;
            foreach (var stat in _stats)
            {
                gold += stat.Value.gold;
            }

            // The summed gold of all stats is capped at 500.
            var maxGold = 500;
            if (gold > maxGold)
            {
                gold = maxGold;
            }
            return gold;
        }

        void CreateStat(PlayerStat stat)
        {
            _stats.Add(stat, new Stat());
            var mult =
                stat == PlayerStat.SurvivorFree
                    ? Player.GetProperty(CharacterPropertyEnum.Survivor_exp_bonus_free)
                    : StaticCell<float>.Intern(0f);
            _expCustomMult.Add(stat, mult);
        }

        public IEnumerator GetEnumerator()
        {
            return _stats.GetEnumerator();
        }

        public override void Dispose()
        {
            if (Disposed) return;
            _stats.Clear();
            _stats = null;
            Player = null;
            base.Dispose();
        }
    }
}
