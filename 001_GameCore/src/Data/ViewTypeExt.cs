
/*
 * Converts character view types to and from a byte form and prefab tag strings. The byte
 * conversions are plain casts that undo each other. The tag conversions are two switch tables
 * mapping the same eight pairs in both directions, some under different names, such as Rogue with
 * char_Thief.
 */
namespace GameCore.Data
{
    public static class ViewTypeExt
    {
        public static CharacterViewTypes ToViewType(this byte type)
        {
            // The cast keeps the numeric value unchanged, so ToByte gives back the same byte.
            return (CharacterViewTypes) type;
        }

        public static byte ToByte(this CharacterViewTypes type)
        {
            return (byte) type;
        }

        /// <summary>
        /// Unrecognised or null tags fall back to Runner, so the result is always one of the eight
        /// listed types.
        /// </summary>
        public static CharacterViewTypes ToCharacterViewType(this string prefabTag)
        {
            switch (prefabTag)
            {
                case "char_Jeck":
                    return CharacterViewTypes.Runner;
                case "char_Mery":
                    return CharacterViewTypes.Medic;
                case "char_Hunter":
                    return CharacterViewTypes.Hunter;
                case "char_Thief":
                    return CharacterViewTypes.Rogue;
                case "char_Soldier":
                    return CharacterViewTypes.Soldier;
                case "char_Scientist":
                    return CharacterViewTypes.Scientist;
                case "char_Butcher":
                    return CharacterViewTypes.Butcher;
                case "char_Cultist":
                    return CharacterViewTypes.Cultist;
                default:
                    return CharacterViewTypes.Runner;
            }
        }
        
        /// <summary>
        /// A type with no case here, such as one cast from an unlisted byte, gets Runner's tag, so
        /// a type-to-tag-to-type round trip holds only for the eight listed types.
        /// </summary>
        public static string ToPrefabTag(this CharacterViewTypes type)
        {
            switch (type)
            {
                case CharacterViewTypes.Runner:
                    return "char_Jeck";
                case CharacterViewTypes.Medic:
                    return "char_Mery";
                case CharacterViewTypes.Hunter:
                    return "char_Hunter";
                case CharacterViewTypes.Rogue:
                    return "char_Thief";
                case CharacterViewTypes.Soldier:
                    return "char_Soldier";
                case CharacterViewTypes.Scientist:
                    return "char_Scientist";
                case CharacterViewTypes.Butcher:
                    return "char_Butcher";
                case CharacterViewTypes.Cultist:
                    return "char_Cultist";
                default:
                    return "char_Jeck";
            }
        }
    }
}
