using System;

namespace GameCore.Tools
{
    /// <summary>
    /// The level's source of randomness: the rolls of the match rules that go through level.random.
    /// </summary>
    public class GameRandom : IDisposable
    {
        private Random _random;

        public GameRandom() : this(new Random())
        {
        }

        /// <summary>
        /// Rolls from the given source, so the rolls of a match can be fixed (a seeded source, or
        /// dice that never come up in a test).
        /// </summary>
        public GameRandom(Random random)
        {
            _random = random;
        }

        /// <summary>
        /// A float from min to max.
        /// </summary>
        public float GetRandomFromRange(float min, float max)
        {
            return min + (max - min) * (float) _random.NextDouble();
        }

        /// <summary>
        /// An int from min up to, but not including, max, like Random.Range.
        /// </summary>
        public int GetRandomFromRange(int min, int max)
        {
            return _random.Next(min, max);
        }

        /// <summary>
        /// value spread by up to dispersion either way, each whole step equally likely.
        /// </summary>
        public int GetRandom(int value, int dispersion)
        {
            return value + _random.Next(-dispersion, dispersion + 1);
        }

        /// <summary>
        /// value spread by up to dispersion either way, but never below min.
        /// </summary>
        public float GetRandom(float value, float dispersion, float min)
        {
            return Math.Max(min, value + GetRandomFromRange(-dispersion, dispersion));
        }

        /// <summary>
        /// A whole angle in degrees, 0 to 359.
        /// </summary>
        public short GetRandomAngle()
        {
            return (short) _random.Next(0, 360);
        }

        public BalancedChanceChecker CreateChanceChecker(float balance)
        {
            return new BalancedChanceChecker(this, balance);
        }

        public void Dispose()
        {
            _random = null;
        }
    }

    /// <summary>
    /// Rolls a chance that keeps long streaks short. It counts the successes expected from the
    /// chances rolled so far against the successes that came; each missing success multiplies the
    /// next chance by balance and each extra one divides it by balance. Over many rolls the
    /// success rate stays at the chance asked for.
    /// </summary>
    public class BalancedChanceChecker
    {
        private readonly GameRandom _random;
        private readonly float _balance;
        private float _expected;
        private float _succeeded;

        public BalancedChanceChecker(GameRandom random, float balance)
        {
            _random = random;
            _balance = balance;
        }

        public bool Roll(float chance)
        {
            if (chance <= 0) return false;
            if (chance >= 1) return true;

            var adjusted = chance * (float) Math.Pow(_balance, _expected - _succeeded);
            var success = _random.GetRandomFromRange(0f, 1f) < adjusted;
            _expected += chance;
            if (success) _succeeded += 1;
            return success;
        }
    }
}
