/*
 * Maps item and skill levels to inspector-assigned colors and holds three arrow colors. It is
 * reached through the component on the same object as MainResourcesCollection, which is looked up
 * again on every access.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ResourceCollection {
    public class ColorCollection : MonoBehaviour {
		
        public static ColorCollection inst {
            get {
                return MainResourcesCollection.inst.GetComponent<ColorCollection>();
            }
        }

        public List<Color> colorsItemsLevel = new List<Color>();
        public List<Color> colorsItemsLevelRarityText = new List<Color>();
        public List<Color> colorsSkillsLevel = new List<Color>();

		public Color colorArrowGray;
		public Color colorArrowGreen;
		public Color colorArrowRed;
	

        /// <summary>
        /// Levels are 1-based and clamped to the list: with three colors, level 5 gives the last
        /// color and level 0 gives the first.
        /// </summary>
        public Color GetItemLevelColor(int lvl) {
            return GetValueFromList(colorsItemsLevel, lvl - 1);
        }

        public Color GetItemLevelRarityTextColor(int lvl) {
            return GetValueFromList(colorsItemsLevelRarityText, lvl - 1);
        }

        public Color GetSkillLevelColor(int lvl) {
            return GetValueFromList(colorsSkillsLevel, lvl - 1);
        }

        /// <summary>
        /// The list must hold at least one color, because both clamping branches index into it.
        /// </summary>
        private Color GetValueFromList(List<Color> colorList, int num) {
            if (num < 0) {
                return colorList[0];
            }
            if (num >= colorList.Count) {
                return colorList[colorList.Count - 1];
            }
            return colorList[num];
        }
		
	}
}
