/*
 * Checks that StatsCache.Export divides each figure by the sample count. The expected 7/2→4,
 * 3/2→2, 1/2→0 and 4/2→2 show that halves round to the even number.
 */
using GameSimulation;
using Xunit;

namespace Game.Tests
{
    public class StatsTests
    {
        [Fact]
        public void ExportAveragesEachFigureOverTheSamples()
        {
            var stats = new StatsCache { currentPlayers = 7, currentRooms = 3, maniacsInLobby = 1, survivorsInLobby = 4 };

            var export = stats.Export(2);

            Assert.Equal(4, export[1]);
            Assert.Equal(2, export[2]);
            Assert.Equal(0, export[3]);
            Assert.Equal(2, export[4]);
        }
    }
}
