/*
 * Holds server-wide counters and renders them either as a log line or as a keyed export.
 */
using System;
using System.Collections.Generic;

namespace GameSimulation
{
    public class StatsCache
    {
        public int currentPlayers;
        public int currentRooms;
        public int maniacsInLobby;
        public int survivorsInLobby;

        public string Log()
        {
            // Capacity assumes five seats per room, so 3 rooms give 15.
            var capacity = currentRooms * 5;
            var inLobby = maniacsInLobby + survivorsInLobby;
            return "Active game rooms: " + currentRooms +
                ". Active players in rooms: " + currentPlayers + "/" + capacity +
                "\nLobby players: " + inLobby +
                ". Maniacs: " + maniacsInLobby + ". Survivors: " + survivorsInLobby + ".";
        }

        public Dictionary<int, int> Export(int count)
        {
            return new Dictionary<int, int>
            {
                { 1, Round(currentPlayers, count) },
                { 2, Round(currentRooms, count) },
                { 3, Round(maniacsInLobby, count) },
                { 4, Round(survivorsInLobby, count) }
            };
        }

        private int Round(int value, int count)
        {
            // Each counter is divided by count and rounded to the nearest integer with ties to
            // even: 5 over 2 gives 2.5 and rounds to 2, while 7 over 2 gives 3.5 and rounds to 4.
            return (int)Math.Round(value / (float)count);
        }
    }
}
