/*
 * Holds one character's configuration: basic float properties, per-level integer attributes and
 * per-level skills, each keyed by int in a dictionary. Unity cannot serialize dictionaries, so
 * every dictionary has a private list twin that the serialization callbacks fill and read back.
 * OnBeforeSerialize flattens each dictionary into its list, and OnAfterDeserialize rebuilds the
 * dictionary from that list. Lookup helpers return 0 or null for a missing key instead of
 * throwing, except the attribute lookup inside a level that exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.Data {
    [Serializable]
    public class CharacterData:ISerializationCallbackReceiver {
        public int id;
        public Role role;
        public string name;
        public Dictionary<int,float> basicProperties = new Dictionary<int, float>();
        /// <summary>
        /// Serialized mirror of basicProperties; it only holds current data right after
        /// OnBeforeSerialize has run.
        /// </summary>
        [SerializeField]List<FloatEntry> _basicProperties = new List<FloatEntry>();
        public Dictionary<int, CharacterLevel> levels = new Dictionary<int, CharacterLevel>();
        [SerializeField]
        List<CharacterLevel> _levels = new List<CharacterLevel>();
        public Dictionary<int, CharacterSkillData> skills = new Dictionary<int, CharacterSkillData>();
        [SerializeField]
        List<CharacterSkillData> _skills = new List<CharacterSkillData>();
        public string prefabTag;
        /// <summary>
        /// The enum is cast to its int value to form the key, so a property with no entry reads as
        /// 0 rather than failing.
        /// </summary>
        public float GetBasicProperty(CharacterPropertyEnum property)
        {
            if (!basicProperties.ContainsKey((int)property))
                return 0;
            return basicProperties[(int) property];
        }

        public CharacterLevel GetCharacterLevel(int level) {
            return levels.ContainsKey(level)?levels[level]:null;
        }
        
        /// <summary>
        /// Yields 0 both for NoAttribute and for a level with no entry, but a level that exists and
        /// lacks the attribute key makes CharacterLevel.GetAttribute throw KeyNotFoundException.
        /// </summary>
        public int GetAttribute(int level, CharacterAttributeEnum attribute) {
            if (attribute == CharacterAttributeEnum.NoAttribute)
                return 0;
            var characterLevel = GetCharacterLevel(level);
            return characterLevel != null ? characterLevel.GetAttribute(attribute) : 0;
        }

        public CharacterSkillData GetSkill(int level) {
            return skills.ContainsKey(level) ? skills[level] : null;
        }

        public bool isWoman 
        {
            // True only for ids 2 and 4.
            get { return id == 2 || id == 4; }
        }
        
        public float visionDistance {
            // Constant for every character; the character's data is not consulted.
            get { return 8f; }
        }
        
        /// <summary>
        /// Writes each dictionary key into the stored object's id before listing it, so
        /// OnAfterDeserialize can use id as the key again. This changes the level and skill objects
        /// themselves.
        /// </summary>
        public void OnBeforeSerialize() {
            _basicProperties.Clear();
            foreach (var property in basicProperties) {
                _basicProperties.Add(new FloatEntry{ Key = property.Key, Value  = property.Value});
            }
            _levels.Clear();
            foreach (var pair in levels) {
                pair.Value.id = pair.Key;
                _levels.Add(pair.Value);
            }
            _skills.Clear();
            foreach (var pair in skills) {
                pair.Value.id = pair.Key;
                _skills.Add(pair.Value);
            }
        }

        /// <summary>
        /// Add throws ArgumentException if two list entries share a key or id, so the lists must
        /// not hold duplicate ids.
        /// </summary>
        public void OnAfterDeserialize() {
            basicProperties.Clear();
            foreach (var entry in _basicProperties) {
                basicProperties.Add(entry.Key,entry.Value);
            }
            levels.Clear();
            foreach (var characterLevel in _levels) {
                levels.Add(characterLevel.id, characterLevel);
            }
            skills.Clear();
            foreach (var skillData in _skills) {
                skills.Add(skillData.id,skillData);
            }
        }
    }

    [Serializable]
    public class CharacterLevel:ISerializationCallbackReceiver {
        public int id;
        public Dictionary<int,int> attributes = new Dictionary<int, int>();
        [SerializeField]List<IntEntry> _attributes = new List<IntEntry>();

        public int GetAttribute(CharacterAttributeEnum attribute)
        {
            // Unlike the CharacterData helpers, this indexer throws KeyNotFoundException for an
            // attribute the level does not hold.
            return attributes[(int) attribute];
        }
        
        /// <summary>
        /// Flattens the attribute dictionary into IntEntry pairs for Unity to store.
        /// </summary>
        public void OnBeforeSerialize() {
            _attributes.Clear();
            foreach (var attribute in attributes) {
                _attributes.Add(new IntEntry{ Key = attribute.Key, Value = attribute.Value});
            }
        }

        /// <summary>
        /// Rebuilds from the pairs; a duplicate key in the list throws on Add.
        /// </summary>
        public void OnAfterDeserialize() {
            attributes.Clear();
            foreach (var entry in _attributes) {
                attributes.Add(entry.Key,entry.Value);
            }
        }
    }

    [Serializable]
    public class CharacterSkillData {
        public int id;
        public int level;
        public int price;
        public int group;
        public SkillType type;
        public string subType;
        public float value;
        public string title;
        public string description;
    }
}
