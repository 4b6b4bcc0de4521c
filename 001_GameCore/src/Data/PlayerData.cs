using System;
using System.Collections.Generic;
using Google.Protobuf;

namespace GameCore.Data
{
    /// <summary>
    /// Who plays a slot of a match and with what: the account, the chosen character with its
    /// levels and the items taken along. The match state carries it to every client in the
    /// PlayerDataInfo form, which holds the account, character and items only.
    /// </summary>
    [Serializable]
    public class PlayerData
    {
        /// <summary>
        /// Gold a player can earn per day; the rewards screen shows the day's gold against it.
        /// </summary>
        private const int DailyGoldLimit = 500;

        public int actorNr;
        public long userId;
        public string username;
        public int characterId;
        public int rank;
        public int level;
        public int skillLevel;
        public List<ItemSlot> items = new List<ItemSlot>();

        /// <summary>
        /// Gold already earned today.
        /// </summary>
        public int dailyGold;

        /// <summary>
        /// Bots only. AI levels are numbered from 1 (see GameDataStorage).
        /// </summary>
        public bool isBot;
        public int aiLevel = 1;
        public AIRole aiRole;

        /// <summary>
        /// Lobby and room bookkeeping, never sent to clients.
        /// </summary>
        public bool isFilled;
        public bool ready;

        /// <summary>
        /// The character's role from the config.
        /// </summary>
        public Role role => Config.Inst.Characters[characterId].role;

        /// <summary>
        /// Gold the player may still earn today.
        /// </summary>
        public int goldLimit => DailyGoldLimit - dailyGold;

        /// <summary>
        /// Items go as an (item, count) pair per slot, empty slots included, so slots keep their
        /// places.
        /// </summary>
        public byte[] Serialize()
        {
            var info = new PlayerDataInfo
            {
                Actor = actorNr,
                UserId = userId,
                Username = username ?? "",
                CharacterId = characterId,
                Rank = rank,
                Level = level,
                SkillLevel = skillLevel,
                Slots = items.Count
            };
            foreach (var slot in items)
            {
                info.Items.Add(slot.item);
                info.Items.Add(slot.count);
            }
            return info.ToByteArray();
        }

        public void Deserialize(byte[] data)
        {
            var info = PlayerDataInfo.Parser.ParseFrom(data);
            actorNr = info.Actor;
            userId = info.UserId;
            username = info.Username;
            characterId = info.CharacterId;
            rank = info.Rank;
            level = info.Level;
            skillLevel = info.SkillLevel;
            items = new List<ItemSlot>(info.Slots);
            for (int i = 0; i + 1 < info.Items.Count; i += 2)
            {
                items.Add(new ItemSlot {item = info.Items[i], count = info.Items[i + 1]});
            }
        }
    }
}
