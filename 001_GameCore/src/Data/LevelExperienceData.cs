/*
 * Serializable record tying a level id to its experience and price.
 */
using System;

namespace GameCore.Data {
    [Serializable]
    public class LevelExperienceData {
        public int id;
        public int experience;
        public int price;
    }
}
