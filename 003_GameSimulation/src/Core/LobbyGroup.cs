/*
 * Holds a set of lobby players with running survivor and maniac counts, and lets one group absorb
 * another until it reaches the four-survivor, one-maniac shape. Join and Leave keep each player's
 * Group field and the counts in step. Lobby drives the merging, the StepsBeforeLaunch countdown
 * and Start.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore.Data;

namespace GameSimulation.Core
{
    public class LobbyGroup
    {
        public readonly List<LobbyPlayer> Players;
        public int Survivors;
        public int Maniacs;
        public bool IsReady { get; private set; }
        public bool IsFilled
        {
            get { return Survivors == 4 && Maniacs == 1; }
        }
        public bool HasBusyManiac
        {
            get { return Maniacs > 0 && Survivors > 0; }
        }
        public int StepsBeforeLaunch;

        public bool HasSlot(Role role)
        {
            return role == Role.Survivor ? Survivors < 4 : Maniacs < 1;
        }

        public LobbyGroup()
        {
            Players = new List<LobbyPlayer>();
        }

        public void Join(LobbyPlayer player)
        {
            Players.Add(player);
            player.Group = this;
            // Any role other than Survivor is counted as a maniac.
            if (player.Player.role == Role.Survivor)
            {
                Survivors++;
            }
            else
            {
                Maniacs++;
            }
        }

        public void Leave(LobbyPlayer player)
        {
            Players.Remove(player);
            player.Group = null;
            if (player.Player.role == Role.Survivor)
            {
                Survivors--;
            }
            else
            {
                Maniacs--;
            }
        }

        public void Absorb(LobbyGroup group)
        {
            if (IsFilled || this == group || group.IsFilled)
            {
                return;
            }
            // Players who find no slot stay behind. Absorbing one maniac and three survivors into
            // a group of one maniac and two survivors moves two survivors, fills this group and
            // leaves the other with one of each.
            for (var i = 0; i < group.Players.Count; i++)
            {
                var player = group.Players[i];
                if (!HasSlot(player.Player.role))
                {
                    continue;
                }
                player.Leave();
                Join(player);
                i--; //the player has been removed from the group, adjust foreach iterator
            }
        }

        public void Start()
        {
            IsReady = true;
        }
    }
}
