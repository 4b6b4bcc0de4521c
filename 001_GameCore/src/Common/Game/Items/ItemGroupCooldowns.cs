/*
 * Holds one ItemGroupCooldownState per item group and sends group-keyed requests to the matching
 * state. The constructor copies the base class's _states into Cooldowns, and all later lookups
 * scan that list by Key. InitServer or InitClient is forwarded to every state to set up the
 * side-specific binding. Update advances every countdown. NoCooldown is handled specially: both
 * getters return a constant zero cell and SetCooldown ignores it.
 */
using System;
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Items
{
    public class ItemGroupCooldowns : GameInstanceStateComplex
    {
        public List<ItemGroupCooldownState> Cooldowns = new List<ItemGroupCooldownState>();

        /// <summary>
        /// Keys should be distinct, because every lookup returns the first state whose Key matches.
        /// </summary>
        public ItemGroupCooldownState SurvivorGrenade = new ItemGroupCooldownState(ItemGroupTypes.Survivor_Grenade);
        public ItemGroupCooldownState SurvivorCompas = new ItemGroupCooldownState(ItemGroupTypes.Survivor_Compass);

        public ItemGroupCooldownState SurvivorStimulator =
            new ItemGroupCooldownState(ItemGroupTypes.Survivor_Stimulator);

        public ItemGroupCooldownState SurvivorInvisibility =
            new ItemGroupCooldownState(ItemGroupTypes.Survivor_Invisibility);

        public ItemGroupCooldownState SurvivorHolyWater =
            new ItemGroupCooldownState(ItemGroupTypes.Survivor_HolyWater);

        public ItemGroupCooldownState SurvivorFlashLight =
            new ItemGroupCooldownState(ItemGroupTypes.Survivor_Flashlight);

        public ItemGroupCooldownState SurvivorHealItem =
            new ItemGroupCooldownState(ItemGroupTypes.Survivor_HealItem);

        public ItemGroupCooldownState SurvivorRepairItem = new ItemGroupCooldownState(ItemGroupTypes.Survivor_RepairItem);
        public ItemGroupCooldownState SurvivorUnlockItem = new ItemGroupCooldownState(ItemGroupTypes.Survivor_UnlockItem);

        public ItemGroupCooldownState ManiacThrowingWeapon =
            new ItemGroupCooldownState(ItemGroupTypes.Maniac_ThrowingWeapon);

        public ItemGroupCooldownState ManiacCompas = new ItemGroupCooldownState(ItemGroupTypes.Maniac_Compass);
        public ItemGroupCooldownState ManiacStimulator = new ItemGroupCooldownState(ItemGroupTypes.Maniac_Stimulator);
        public ItemGroupCooldownState ManiacMask = new ItemGroupCooldownState(ItemGroupTypes.Maniac_Mask);
        public ItemGroupCooldownState ManiacInvisibility = new ItemGroupCooldownState(ItemGroupTypes.Maniac_Invisiblity);
        public ItemGroupCooldownState ManiacHeart = new ItemGroupCooldownState(ItemGroupTypes.Maniac_Heart);

        public ItemGroupCooldowns() : base(GameInstanceStatePhase.Normal)
        {
            // Each entry of _states is cast to ItemGroupCooldownState, so any entry of another
            // type would make the constructor throw InvalidCastException.
            foreach (var state in _states)
            {
                Cooldowns.Add((ItemGroupCooldownState) state);
            }
        }

        /// <summary>
        /// Call this on the side that owns the countdown; each state then writes its start and
        /// finish values into CooldownSync.
        /// </summary>
        public void InitServer()
        {
            for (int i = 0, count = Cooldowns.Count; i < count; i++)
            {
                Cooldowns[i].InitServer();
            }
        }

        /// <summary>
        /// Call this on the receiving side; each state then follows its CooldownSync value.
        /// </summary>
        public void InitClient()
        {
            for (int i = 0, count = Cooldowns.Count; i < count; i++)
            {
                Cooldowns[i].InitClient();
            }
        }

        /// <summary>
        /// Returns the state's live Cooldown cell, so subscribers see every tick and not just the
        /// synced start and end values.
        /// </summary>
        public ICell<float> GetGroupCooldownCell(ItemGroupTypes group)
        {
            // An interned constant is returned rather than a new cell, so repeated requests for
            // NoCooldown share one instance.
            if (group == ItemGroupTypes.NoCooldown)
                return StaticCell<float>.Intern(0);

            for (int i = 0, count = Cooldowns.Count; i < count; i++)
            {
                var cooldown = Cooldowns[i];

                if (cooldown.Key == group)
                    return cooldown.Cooldown;
            }

            // Reaching here means no state in Cooldowns carries this key; the group is reported in
            // the exception message.
            throw new Exception($"You should implement {nameof(ItemGroupCooldownState)} in {nameof(ItemGroupCooldowns)} with group key: {group}");
        }

        /// <summary>
        /// The part cell is created lazily by the state on its first request, and the same instance
        /// is returned afterwards.
        /// </summary>
        public ICell<float> GetGroupCooldownPartCell(ItemGroupTypes group)
        {
            if (group == ItemGroupTypes.NoCooldown)
                return StaticCell<float>.Intern(0);

            for (int i = 0, count = Cooldowns.Count; i < count; i++)
            {
                var cooldown = Cooldowns[i];

                if (cooldown.Key == group)
                    return cooldown.CooldownPart;
            }

            throw new Exception($"You should implement {nameof(ItemGroupCooldownState)} in {nameof(ItemGroupCooldowns)} with group key: {group}");
        }

        /// <summary>
        /// Unlike the two getters, this silently does nothing when no state matches, as well as for
        /// NoCooldown.
        /// </summary>
        public void SetCooldown(ItemGroupTypes group, float cd)
        {
            if (group == ItemGroupTypes.NoCooldown)
                return;

            for (int i = 0, count = Cooldowns.Count; i < count; i++)
            {
                var cooldown = Cooldowns[i];

                if (cooldown.Key == group)
                {
                    cooldown.StartCooldown(cd);
                    return;
                }
            }
        }

        /// <summary>
        /// The delta is the time elapsed since the previous call; each state clamps its own value
        /// at zero.
        /// </summary>
        public void Update(float delta)
        {
            if (Disposed)
                return;

            for (int i = 0, count = Cooldowns.Count; i < count; i++)
            {
                Cooldowns[i].Update(delta);
            }
        }

        public override void Dispose()
        {
            if (Disposed)
                return;

            // The states are disposed through the list. The named fields below only drop their
            // references.
            Cooldowns.ClearAndDisposeSafe(ref Cooldowns);

            SurvivorGrenade = null;
            SurvivorCompas = null;
            SurvivorStimulator = null;
            SurvivorInvisibility = null;
            SurvivorHolyWater = null;
            SurvivorFlashLight = null;

            ManiacThrowingWeapon = null;
            ManiacCompas = null;
            ManiacStimulator = null;
            ManiacMask = null;
            ManiacInvisibility = null;
            ManiacHeart = null;

            base.Dispose();
        }
    }
}
