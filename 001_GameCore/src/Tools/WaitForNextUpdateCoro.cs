namespace GameCore.Tools
{
    /// <summary>
    /// A wait that is over at once: a routine that yields it resumes on the next update of its
    /// RoutineScheduler. It holds no state, so Wait hands out one shared instance.
    /// </summary>
    public class WaitForNextUpdateCoro : Coro
    {
        private static readonly WaitForNextUpdateCoro _instance = new WaitForNextUpdateCoro();

        public static WaitForNextUpdateCoro Wait()
        {
            return _instance;
        }

        public override bool finished => true;
    }
}
