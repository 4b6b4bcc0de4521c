/*
 * Serializable record describing one item: its id, name, level, display title and description, a
 * raw parameter string, cooldown, duration and the Role it belongs to.
 */
using System;
using GameCore.Data;

namespace GameCore.Common.Game.Items
{
    [Serializable]
    public class ItemData
    {
        public int id;
        public string name;
        public int level;
        public string title;
        public string description;
        public string parameters;
        public int cooldown;
        public float duration;
        public Role role;
    }
}
