/*
 * Wraps a waiting player with its match range and group; each new player starts alone in a fresh
 * group.
 */
using System;
using System.Linq;
using GameCore.Data;

namespace GameSimulation.Core
{
    public class LobbyPlayer
    {
        public readonly PlayerData Player;
        private int _steps;
        public LobbyGroup Group;
        public int Range { get; private set; }
        public bool Ignore
        {
            get { return !Player.isFilled; }
        }
        public bool IsReady
        {
            get { return Group.IsReady; }
        }

        public LobbyPlayer(PlayerData player, int defaultRange = 0)
        {
            Player = player;
            Range = defaultRange;
            Group = new LobbyGroup();
            Group.Join(this);
        }

        /// <summary>
        /// Range stays put for the first two calls and grows by one from the third on, so a default
        /// of 3 reads 3, 3, 4, 5 after each of four calls.
        /// </summary>
        public void Upgrade()
        {
            _steps++;
            if (_steps < 3)
            {
                return;
            }
            Range += 1;
        }

        /// <summary>
        /// Group is null afterwards until another group calls Join.
        /// </summary>
        public void Leave()
        {
            Group.Leave(this);
        }
    }
}
