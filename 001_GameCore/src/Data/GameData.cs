/*
 * Plain serializable records for maps, shop items, stat rewards and character attribute and
 * property definitions, plus two comparers that plug the attribute and property enums into the
 * shared EnumComp base by turning each value into its int.
 */
using System;
using System.Collections.Generic;

namespace GameCore.Data {
    [Serializable]
    public class MapData {
        public int id;
        public string name;
        public string title;
        public string shortTitle;
    }

    [Serializable]
    public class ShopItem {
        public int id;
        public List<Reward> rewards;
        public int price;
    }

    [Serializable]
    public class StatExp {
        public int id;
        public int experience;
        public int gold;
        public int limit;
    }

    [Serializable]
    public class CharacterAttribute {
        public int id;
        public string name;
        public Role role;
        public string title;
    }

    [Serializable]
    public class CharacterProperty {
        public int id;
        public string name;
        public Role role;
        public CharacterAttributeEnum attribute;
        /// <summary>
        /// Together with attribute, this appears to scale the linked attribute into the property
        /// value; min and max bound it. No shown code reads these fields.
        /// </summary>
        public float attributeMultiplier;
        public int total;
        public float min;
        public float max;
    }

    [Comparer(typeof(CharacterAttributeEnum))]
    public class CharacterAttributeEnumComparer : Comparers.EnumComp<CharacterAttributeEnum> {
        /// <summary>
        /// Supplies the plain enum-to-int cast that the EnumComp base works with, which avoids
        /// boxing the enum.
        /// </summary>
        protected override int ToInt(CharacterAttributeEnum obj) {
            return (int) obj;
        }
    }

    [Comparer(typeof(CharacterPropertyEnum))]
    public class CharacterPropertyEnumComparer : Comparers.EnumComp<CharacterPropertyEnum> {
        protected override int ToInt(CharacterPropertyEnum obj) {
            return (int) obj;
        }
    }
}
