/*
 * Turns AbilityData into a live ability by reflection. For example, a name of "Repair" resolves to
 * GameCore.Common.Game.Abilities.Repair, and the data and its parameters are passed along. A
 * shared lock serializes the calls.
 */
using GameCore.Tools;

namespace GameCore.Common.Game.Abilities
{
    public static class AbilityFactory
    {
        public static BaseAbility CreateAbility(AbilityData data)
        {
            lock (sync)
            {
                return ReflectionUtil.Instantiate<BaseAbility>("GameCore.Common.Game.Abilities." + data.name, data, data.parameters);
            }
        }
        
        static object sync = new object();
    }
}
