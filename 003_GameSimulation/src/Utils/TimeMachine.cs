/*
 * Runs an action with each non-null object rewound to a time stamp, then returns those objects to
 * the present.
 */
using System;
using System.Collections.Generic;
using GameCore.Data.MapObjects;


namespace GameSimulation.Utils
{
    public static class TimeMachine
    {
        public static void DoActionInThePast(uint time, Action action, IEnumerable<GameInstance> objects)
        {
            foreach (var o in objects) o?.FallBackToTimeStamp(time);
            action();
            // Enumerates objects a second time, so the sequence must yield the same items as the
            // first pass.
            foreach (var o in objects) o?.ReturnToPresent();
        }
    }
}
