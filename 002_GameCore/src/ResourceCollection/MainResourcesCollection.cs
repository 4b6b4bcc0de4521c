/*
 * Static helpers that build Resources paths from ids, names, roles and levels, then load the
 * matching sprites. Most either assign the sprite to a UI2DSprite or return it. The instance,
 * found on the root "/ResourceCollection" object and cached, supplies the default avatar lists,
 * while the skill icon sprites are loaded once into a static array. Item names from the profile
 * config serve both as icon file names and, through their last character, as a rarity level.
 */
using System.Collections.Generic;
using UnityEngine;
using GameCore.Common.Game.Items;
using GameCore.Data;
using ResourceCollection;

namespace ResourceCollection {
    public class MainResourcesCollection : MonoBehaviour {
        private static MainResourcesCollection instValue;

        private static string charactersPath = "Textures/Characters/";
        private static string characterSkillIconsPath = "Textures/SkillsIcon/SkillMap_2";
        private static bool isAvatarsArrayLoaded = false;
        private static string itemsPath = "Textures/Items/";
        /// <summary>
        /// Rarity labels indexed by level minus one, for levels 1 to 3.
        /// </summary>
        public static string[] rarityText_m = new string[] { "обычный", "необычный", "редкий" };
        private static string rewardsPath = "Textures/RewardIcons/";
        private static Sprite[] skillIconAtlas;
        private static string questsIconsPath = "Textures/QuestIcons/QuestIcon_";
        private static string questsRewardsPath = "Textures/QuestRewards/";
        private static string chapterBackgroundsPath = "Textures/ChapterBackgrounds/chapter_";
		private static string mapsIconsPath = "Textures/Maps/";
		


        public List<Sprite> defaultSurvivalsAvatars = new List<Sprite>();
        public List<Sprite> defaultManiaksAvatars = new List<Sprite>();

		public static MainResourcesCollection inst {
            get {
                if (instValue == null) {
                    instValue = GameObject.Find("/ResourceCollection")
                        .GetComponent<MainResourcesCollection>();
                }

                return instValue;
            }
		}

        public static void GetCharacterAvatar(int id, UI2DSprite spr) {
            GetCharacterSprite(id, "avatar", spr);
        }

        public static void GetCharacterImageHd(int id, UI2DSprite spr) {
            GetCharacterSprite(id, "imageHD", spr);
        }

        public static void GetCharacterPhotoCard(int id, UI2DSprite spr) {
            GetCharacterSprite(id, "photoCard", spr);
        }

        /// <summary>
        /// For id 7 and "avatar", the path is "Textures/Characters/7/avatar"; a missing file leaves
        /// the sprite null.
        /// </summary>
        public static void GetCharacterSprite(int id, string imageName, UI2DSprite spr) {
            spr.sprite2D =
                Resources.Load<Sprite>(charactersPath + id + "/" + imageName);
        }

        /// <summary>
        /// Loads every sprite in the skill icon asset on first access and reuses that array
        /// afterwards.
        /// </summary>
        private static Sprite[] GetSkillIconAtlas {
            get {
                if (skillIconAtlas == null) {
                    skillIconAtlas = Resources.LoadAll<Sprite>(characterSkillIconsPath);
                }

                return skillIconAtlas;
            }
        }

        /// <summary>
        /// Searches the atlas for a sprite named by type, an underscore and subType, so type 3 with
        /// subType "x" looks for "3_x". If none matches, the sprite is cleared.
        /// </summary>
        public static void GetCharacterSkillIcon(int type, string subType, UI2DSprite spr) {
            var atlas = GetSkillIconAtlas;
            string iconName = type + "_" + subType;
            for (int i=0, cnt = atlas.Length; i<cnt; ++i) {
                if (string.Compare(atlas[i].name, iconName) != 0)
                    continue;
                spr.sprite2D = atlas[i];
                return;
            }
            spr.sprite2D = null;
        }

        /// <summary>
        /// The index is clamped to the chosen list, so a negative number gives the first avatar and
        /// a too-large one the last; the list must not be empty.
        /// </summary>
        public static Sprite GetDefaultAvatar(int num, bool isManiak) {
            if (isManiak) {
				if (num < 0) {
					return inst.defaultManiaksAvatars[0];
                } else if (num >= inst.defaultManiaksAvatars.Count) {
					return inst.defaultManiaksAvatars[inst.defaultManiaksAvatars.Count - 1];
				} else {
					return inst.defaultManiaksAvatars[num];
				}
			} else {
                if (num < 0) {
                    return inst.defaultSurvivalsAvatars[0];
                } else if (num >= inst.defaultSurvivalsAvatars.Count) {
                    return inst.defaultSurvivalsAvatars[inst.defaultSurvivalsAvatars.Count - 1];
				} else {
					return inst.defaultSurvivalsAvatars[num];
				}
			}
			
		}

		public static Sprite GetItem_Icon(string tag, Role role, bool hq = false) {
			// The path is the items folder, then the role's enum name, then the tag, with "_HQ"
			// appended for the high-quality variant.
			tag = itemsPath + role.ToString("G") + "/" + tag + (!hq ? string.Empty : "_HQ");
			return Resources.Load<Sprite>(tag);
		}

		public static Sprite GetItem_Icon(int itemId, Role role, bool hq = false) {
			// Looks the item up in the profile config by id and uses its name as the icon tag.
			string tag = Profile.Inst.value.Config.Items[itemId].name;
			return GetItem_Icon(tag, role, hq);
		}

		public static Sprite GetItem_Icon(ItemData item, bool hq = false) {
			return GetItem_Icon(item.id, item.role, hq);
		}

		/// <summary>
		/// Background sprites are named by quality level, "Quality_" for items and "QualityShop_"
		/// for the shop variant, under the role's folder.
		/// </summary>
		public static Sprite GetItem_BackGround(int level, Role role) {
			string tag = itemsPath + role.ToString("G") + "/Quality_" + level;
			return Resources.Load<Sprite>(tag);
		}

		public static Sprite GetShopItem_BackGround(int level, Role role) {
			string tag = itemsPath + role.ToString("G") + "/QualityShop_" + level;
			return Resources.Load<Sprite>(tag);
		}

		public static string GetItem_RarityText(int itemId) {
			string result = Profile.Inst.value.Config.Items[itemId].name;
			// The last character of the item name is read as its level, so a name ending in "2"
			// gives the second label. A non-digit leaves the level at 0, which returns an empty
			// string, and so does any level above the label count.
			result = result.Substring(result.Length - 1);
			int lvl = 0;
			int.TryParse(result, out lvl);
			if ((lvl < 1)||(lvl>rarityText_m.Length))
				return string.Empty;
			return rarityText_m[lvl - 1];
		}


        public static Color GetItem_RarityTextColor(int itemId) {
            string result = Profile.Inst.value.Config.Items[itemId].name;
            result = result.Substring(result.Length - 1);
            int lvl = 0;
            int.TryParse(result, out lvl);
            // Passes on the same last-character level; a non-digit gives 0, which the color lookup
            // clamps to the first color.
            return ColorCollection.inst.GetItemLevelRarityTextColor(lvl);
        }

        public static Sprite GetReward_Icon(int num) {
            string tag = rewardsPath + num.ToString();
            return Resources.Load<Sprite>(tag);
        }

        public static Sprite GetQuest_Icon(int num) {
            string tag = questsIconsPath + num;
            return Resources.Load<Sprite>(tag);
        }

        public static Sprite GetQuestReward_Icon(string name) {
            string tag = questsRewardsPath + name;
            return Resources.Load<Sprite>(tag);
        }

        public static Sprite GetChapterBackground_Icon(int num) {
            // Each background file holds two sprites: chapter 5 loads the file "chapter_2" and
            // takes its sprite at index 1.
            string tag = chapterBackgroundsPath + (num / 2); //через каждые 2 главы картинка меняется
            var spr = Resources.LoadAll<Sprite>(tag);
            return spr[num % 2];
		}

		public static Sprite GetMap_Icon(string name) {
			string tag = mapsIconsPath + name;
			return Resources.Load<Sprite>(tag);
		}

	}
}
