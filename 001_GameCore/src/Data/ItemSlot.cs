using System;

namespace GameCore.Data
{
    /// <summary>
    /// One equipment slot of a player in a match: the item id, how many, and how many of those
    /// are free (granted by a skill). An empty slot has item 0.
    /// </summary>
    [Serializable]
    public class ItemSlot
    {
        public int item;
        public int count;
        public int free;
    }
}
