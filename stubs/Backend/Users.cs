// Stand-in for the game's REST server: the users it keeps, in memory, found by token (the client calls)
// or by id (the match server's calls). A user's state is kept in the client protocol's StateUser form:
// gold, the two role inventories and the characters with their slots, keyed by slot number from 1.
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf.Collections;
using GameCore.Net.Rest;

namespace Backend
{
    internal sealed class Account
    {
        public string Token;
        public string DeviceId;
        public string GoogleId;
        public string AppleId;
        public StateUser State;
        /// <summary>Banned until then (UTC): the user's client calls are refused.</summary>
        public DateTime BannedTill;
        /// <summary>The day (UTC) that State.DailyGold counts for.</summary>
        public DateTime DailyGoldDay;
    }

    internal sealed class Users
    {
        /// <summary>The gold a new user starts with.</summary>
        public const int StartGold = 500;
        /// <summary>Slots of a character (the client's default for a character).</summary>
        public const int CharacterSlots = 3;
        /// <summary>Slots of each role inventory (the inventory screen's grid of 4 × 5).</summary>
        public const int InventorySlots = 20;
        /// <summary>The character ids of MoveItem that stand for the two role inventories.</summary>
        public const int SurvivorInventory = 0;
        public const int ManiacInventory = 100;

        private readonly GameData _data;
        private readonly Dictionary<string, Account> _byToken = new Dictionary<string, Account>();
        private readonly Dictionary<long, Account> _byId = new Dictionary<long, Account>();
        private long _nextId = 1;

        public Users(GameData data)
        {
            _data = data;
        }

        /// <summary>
        /// A new user's plain starting state: StartGold gold, every character of the config (the
        /// config marks none as the starting ones) at level 1 and rank 1 with no exp, no skill and
        /// CharacterSlots empty slots, and empty role inventories.
        /// </summary>
        public Account Create(string deviceId)
        {
            var id = _nextId++;
            var user = new Account
            {
                Token = Guid.NewGuid().ToString("N"),
                DeviceId = deviceId ?? "",
                State = new StateUser { Id = id, Gold = StartGold, Name = "Player" + id },
                DailyGoldDay = DateTime.UtcNow.Date
            };
            foreach (var character in _data.ClientConfig.Characters.Keys)
                Unlock(user, character);
            _byToken[user.Token] = user;
            _byId[id] = user;
            return user;
        }

        public void Unlock(Account user, int characterId)
        {
            if (!user.State.Characters.ContainsKey(characterId))
                user.State.Characters[characterId] = new StateCharacter { Id = characterId, Level = 1, Rank = 1, Slots = CharacterSlots };
        }

        public Account ByToken(string token)
        {
            Account user;
            return !string.IsNullOrEmpty(token) && _byToken.TryGetValue(token, out user) ? user : null;
        }

        public Account ById(long id)
        {
            Account user;
            return _byId.TryGetValue(id, out user) ? user : null;
        }

        public Account ByDevice(string deviceId)
        {
            return string.IsNullOrEmpty(deviceId) ? null : _byId.Values.FirstOrDefault(u => u.DeviceId == deviceId);
        }

        public Account ByAccount(string googleId, string appleId)
        {
            return _byId.Values.FirstOrDefault(u => (!string.IsNullOrEmpty(googleId) && u.GoogleId == googleId)
                                                    || (!string.IsNullOrEmpty(appleId) && u.AppleId == appleId));
        }

        public bool NameTaken(string name, Account by)
        {
            return _byId.Values.Any(u => u != by && string.Equals(u.State.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The slots that MoveItem's character id names (a role inventory, or a character the user
        /// has), with the role of the items they may hold and their number; null if there is none.
        /// </summary>
        public MapField<int, StateItem> Slots(Account user, int characterId, out GameConfig.Types.CharacterRole role, out int count)
        {
            role = characterId == ManiacInventory ? GameConfig.Types.CharacterRole.Maniac : GameConfig.Types.CharacterRole.Survivor;
            count = InventorySlots;
            if (characterId == SurvivorInventory)
                return user.State.ItemsSurvivor;
            if (characterId == ManiacInventory)
                return user.State.ItemsManiac;
            StateCharacter character;
            GameConfig.Types.Character config;
            if (!user.State.Characters.TryGetValue(characterId, out character) || !_data.ClientConfig.Characters.TryGetValue(characterId, out config))
                return null;
            role = config.Role;
            count = character.Slots;
            return character.Items;
        }

        /// <summary>Adds the items onto a stack of the same item, else into the first empty slot; false when there is no room.</summary>
        public static bool AddItem(MapField<int, StateItem> slots, int slotCount, int itemId, int count)
        {
            var stack = slots.Values.FirstOrDefault(s => s.Id == itemId);
            if (stack != null)
            {
                stack.Count += count;
                return true;
            }
            for (int slot = 1; slot <= slotCount; slot++)
            {
                if (slots.ContainsKey(slot))
                    continue;
                slots[slot] = new StateItem { Id = itemId, Count = count };
                return true;
            }
            return false;
        }

        /// <summary>Adds items to the role inventory of the item's role.</summary>
        public bool AddToInventory(Account user, int itemId, int count)
        {
            var role = _data.ItemRole(itemId);
            if (role == null)
                return false;
            var slots = role == GameConfig.Types.CharacterRole.Maniac ? user.State.ItemsManiac : user.State.ItemsSurvivor;
            return AddItem(slots, InventorySlots, itemId, count);
        }

        /// <summary>Gold earned in matches today; it starts again from 0 each day.</summary>
        public static void AddDailyGold(Account user, int gold)
        {
            if (user.DailyGoldDay != DateTime.UtcNow.Date)
            {
                user.DailyGoldDay = DateTime.UtcNow.Date;
                user.State.DailyGold = 0;
            }
            user.State.DailyGold += gold;
        }
    }
}
