/*
 * Serializable quest configuration. A chapter keeps its quests in a dictionary that is mirrored to
 * a list for Unity serialization. Quests build their display text from a format template and their
 * value, and rewards are plain records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.Data {
    [Serializable]
    public class ChapterData:ISerializationCallbackReceiver {
        public int id;
        public string title;
        public int openStars;
        public int goldLimit;
        public int chestLimit;

        public Dictionary<int, QuestData> quests = new Dictionary<int, QuestData>();
        [SerializeField]List<QuestData> _questsList = new List<QuestData>();
        
        /// <summary>
        /// Unlike CharacterData, this does not write the key into each quest's id. Restoring
        /// therefore depends on each quest's own id, and two quests with the same id make Add
        /// throw.
        /// </summary>
        public void OnBeforeSerialize() {
            _questsList.Clear();
            foreach (var pair in quests) {
                _questsList.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize() {
            quests.Clear();
            foreach (var questData in _questsList) {
                quests.Add(questData.id,questData);
            }
        }
    }
    
    [Serializable]
    public class QuestsTypesData {
        public int id;
        public int iconId;
        public QuestEventType eventType;
    }
    
    [Serializable]
    public class QuestData {
        public int id;
        public int chapter;
        public QuestEventType type;
        public int value;
        public int character;
        public Dictionary<int,int> parameters;
        public List<int> paramsList;
        public List<Reward> rewards;
        public int stars;
        public string description;

        /// <summary>
        /// For every type except upgrade_skill, the description is a format template whose {0}
        /// receives value. For upgrade_skill, the raw text is returned.
        /// </summary>
        public string GetDescription() {
            var str = description;
            if (type != QuestEventType.upgrade_skill)
                str = string.Format(str, value);
            return str;
        }
        
        /// <summary>
        /// Uses exactly the same logic as GetDescription.
        /// </summary>
        public string GetDescriptionFull() {
            var str = description;
            if (type != QuestEventType.upgrade_skill)
                str = string.Format(str, value);
            return str;
        }
    }
    
    [Serializable]
    public class Reward {
        public RewardType type;
        public int amount;
        public int customId;
    }
}
