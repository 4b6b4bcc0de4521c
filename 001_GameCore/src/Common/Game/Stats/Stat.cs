/*
 * Per-stat accumulator of earned experience and awarded gold.
 */
namespace GameCore.Common.Game.Stats
{
    public class Stat
    {
        public float exp;
        public int gold;

        public Stat()
        {
        }
    }
}
