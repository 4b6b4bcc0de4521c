// Stand-in for the game's REST server: the calls of the match server (the Photon server plugins), in the
// server protocol (proto/serverProtocol.proto, GameCore.Net.Rest.Server). Each is a POST whose body is a
// server RequestContainer (token, version, build, requestId, data = the request message below; the token is
// not checked); the answer is HTTP 200 with a ResponseContainer: data = the answer message (or empty),
// errorCode (0 = done; 400 bad request, 403 no room for an item, 404 no such user/character/item) and
// errorData (the reason).
//
//   /server/getConfig    Game.GetConfig    → GameConfig (the server form of game.json)
//   /server/getUserInfo  Game.GetUserInfo  → StateUser (gold, daily gold, name, bannedTill in Unix ms while
//                                          banned, every character with its slots as items in slot order,
//                                          empty ones as id 0, and all maps)
//   /server/startMatch   Game.StartMatch   → StateMatch with a new match id (the map and the characters kept)
//   /server/result       Game.Result       each MatchResult: gold (also counted as the day's gold) to the user,
//                                          the sum of its stats (the exp of each stat) to the character's exp
//   /server/addItem      Game.AddItem      itemId 0: count gold to the user; else the items onto the character's
//                                          slots (a stack of the same item, else an empty slot), or its role's
//                                          inventory when they are full
//   /server/useItem      Game.UseItem      one of the character's stack of the item is used up
//   /server/openChest    Game.OpenChest    the config holds no chest rewards: nothing to give (empty answer)
//   /server/stats        Game.Stats        the latest lobby stats are kept (empty answer)
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using GameCore.Net.Rest.Server;
using Client = GameCore.Net.Rest;

namespace Backend
{
    internal sealed partial class BackendService
    {
        private long _nextMatchId = 1;
        private readonly Dictionary<long, Game.Types.StartMatch> _matches = new Dictionary<long, Game.Types.StartMatch>();
        private readonly Dictionary<int, int> _stats = new Dictionary<int, int>();

        private void AddServerCalls()
        {
            ServerCall("/server/getConfig", data => _data.ServerConfig);
            ServerCall("/server/getUserInfo", data => ServerUser(UserOf(Game.Types.GetUserInfo.Parser.ParseFrom(data).UserId)));
            ServerCall("/server/startMatch", data =>
            {
                var match = new StateMatch { MatchId = _nextMatchId++ };
                _matches[match.MatchId] = Game.Types.StartMatch.Parser.ParseFrom(data);
                return match;
            });
            ServerCall("/server/result", data =>
            {
                foreach (var result in Game.Types.Result.Parser.ParseFrom(data).Results)
                {
                    var user = UserOf(result.UserId);
                    user.State.Gold += result.Gold;
                    Users.AddDailyGold(user, result.Gold);
                    CharacterOf(user, result.CharId).Exp += result.Stats.Values.Sum();
                }
                return null;
            });
            ServerCall("/server/addItem", data =>
            {
                var add = Game.Types.AddItem.Parser.ParseFrom(data);
                var user = UserOf(add.UserId);
                if (add.ItemId == 0)
                {
                    user.State.Gold += add.Count;
                    return null;
                }
                var character = CharacterOf(user, add.CharId);
                if (!Users.AddItem(character.Items, character.Slots, add.ItemId, add.Count) && !_users.AddToInventory(user, add.ItemId, add.Count))
                    throw new Refused(NotAllowed, "no room for the item");
                return null;
            });
            ServerCall("/server/useItem", data =>
            {
                var use = Game.Types.UseItem.Parser.ParseFrom(data);
                var items = CharacterOf(UserOf(use.UserId), use.CharId).Items;
                var slot = items.FirstOrDefault(s => s.Value.Id == use.ItemId);
                if (slot.Value == null)
                    throw new Refused(NotFound, "the character has no item " + use.ItemId);
                if (--slot.Value.Count <= 0)
                    items.Remove(slot.Key);
                return null;
            });
            ServerCall("/server/openChest", data =>
            {
                UserOf(Game.Types.OpenChest.Parser.ParseFrom(data).UserId);
                return null;
            });
            ServerCall("/server/stats", data =>
            {
                foreach (var stat in Game.Types.Stats.Parser.ParseFrom(data).Stats_)
                    _stats[stat.Key] = stat.Value;
                return null;
            });
        }

        /// <summary>A refused server call: its error code and reason.</summary>
        private sealed class Refused : Exception
        {
            public readonly int Code;

            public Refused(int code, string reason) : base(reason)
            {
                Code = code;
            }
        }

        /// <summary>A server path: the body is a server RequestContainer; the answer a ResponseContainer.</summary>
        private void ServerCall(string path, Func<ByteString, IMessage> answer)
        {
            _paths[path] = body =>
            {
                var response = new ResponseContainer();
                try
                {
                    var message = answer(RequestContainer.Parser.ParseFrom(body).Data);
                    if (message != null)
                        response.Data = message.ToByteString();
                }
                catch (InvalidProtocolBufferException e)
                {
                    response.ErrorCode = BadRequest;
                    response.ErrorData = e.Message;
                }
                catch (Refused e)
                {
                    response.ErrorCode = e.Code;
                    response.ErrorData = e.Message;
                }
                return new Reply { Body = response.ToByteArray() };
            };
        }

        private Account UserOf(long userId)
        {
            var user = _users.ById(userId);
            if (user == null)
                throw new Refused(NotFound, "no user " + userId);
            return user;
        }

        private static Client.StateCharacter CharacterOf(Account user, int characterId)
        {
            Client.StateCharacter character;
            if (!user.State.Characters.TryGetValue(characterId, out character))
                throw new Refused(NotFound, "user " + user.State.Id + " has no character " + characterId);
            return character;
        }

        /// <summary>The server form of a user's state.</summary>
        private StateUser ServerUser(Account user)
        {
            var state = new StateUser { Id = user.State.Id, Gold = user.State.Gold, DailyGold = user.State.DailyGold, Name = user.State.Name };
            if (user.BannedTill > DateTime.UtcNow)
                state.BannedTill = new DateTimeOffset(user.BannedTill, TimeSpan.Zero).ToUnixTimeMilliseconds();
            state.Maps.AddRange(_data.ClientConfig.Maps.Keys);
            foreach (var character in user.State.Characters.Values)
            {
                var serverCharacter = new StateCharacter
                {
                    Id = character.Id, Exp = character.Exp, Level = character.Level, Rank = character.Rank,
                    SkillLevel = character.SkillLevel, Slots = character.Slots
                };
                for (int slot = 1; slot <= character.Slots; slot++)
                {
                    Client.StateItem item;
                    character.Items.TryGetValue(slot, out item);
                    serverCharacter.Items.Add(item != null ? new StateItem { Id = item.Id, Count = item.Count } : new StateItem());
                }
                state.Characters[character.Id] = serverCharacter;
            }
            return state;
        }
    }
}
