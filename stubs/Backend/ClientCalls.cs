// Stand-in for the game's REST server: the calls of the game client (RestClient). Each is a POST whose body
// is a client RequestContainer (token, version, build, requestId, data = the request message below); the
// answer is HTTP 200 with a StateMain that carries lastRequestId (the request's id), time and what the call
// changed. A refused call answers StateMain.error (a code, not 0) with descript, which the client reads as an
// inner error. Codes: 400 unknown token or bad request, 402 the token's user is banned (every call, while
// the ban lasts: BackendServer.Ban), 403 not allowed, 404 no such character/item/offer, 406 not enough gold,
// 407 device already registered, 412 name taken.
//
//   /auth/start                  Auth.Start      a new user for an unknown device → token, user; a known device → 407
//   /auth/login                  Auth.Login      the user of the container's token, else of googleId/appleId,
//                                                else of deviceId → token, user; none → 400
//   /auth/save                   Auth.Save       keeps the googleId/appleId for later logins → user
//   /main                        Main            user, config (the client GameConfig of game.json), goldPrices (the
//                                                gold packs of gold.json)
//   /user/info                   (none)          user
//   /user/saveName               User.SaveName   → user; empty → 400; another user's name → 412
//   /user/moveItem               User.MoveItem   moves the stack of a slot (charId 0 / 100 = the survivor / maniac
//                                                inventory, else a character) onto an empty slot (move), a stack of
//                                                the same item (join) or another item (swap) → user; 403 when the
//                                                source is empty, a slot is out of range or an item would go to the
//                                                other role's slots (count is not read: the whole stack moves)
//   /user/character/levelUp      ...LevelUp      needs the level's exp, spends its price in gold (config levels)
//                                                → user (exp minus the level's exp, level + 1)
//   /user/character/upgradeSkill ...UpgradeSkill the next skill (skillLevel + 1) needs its charLevel, spends its
//                                                price in gold → user
//   /shop/buyItem                Shop.BuyItem    spends the offer's price, gives its Item / Gold / SkillPoint (6)
//                                                rewards (items to the inventory of their role; a skill point is
//                                                the character's next skill: skillLevel + 1) → user; 406 without
//                                                the gold, 403 without room or without a skill left (force is not read)
//   /payment                     Payment         the payment stand-in takes no money: payResult unpaid → user
//   /admin/levelUp|resetLevel|rankUp|rankDown|upgradeSkill|resetSkill   Admin.* {charId} → user
//   /admin/clearInventory        empties both inventories and every character's slots → user
//   /admin/addGold               Admin.AddGold   → user
//   /admin/unlockAll             (none)          every config character → user
//   /admin/completeQuest         Admin.CompleteQuest  there are no quests in the config or the state: → user as is
//   /api/pay/google              the legacy form purchase (GoldBuyRequest): JSON {"payResult": unpaid}
using System;
using System.Linq;
using System.Text;
using Google.Protobuf;
using GameCore.Net.Rest;

namespace Backend
{
    internal sealed partial class BackendService
    {
        private const int BadRequest = 400;
        private const int Banned = 402;
        private const int NotAllowed = 403;
        private const int NotFound = 404;
        private const int NotEnoughGold = 406;
        private const int AlreadyRegistered = 407;
        private const int NameTaken = 412;
        /// <summary>The reward type of a skill point (the client's RewardType.SkillPoint), which the protocol's enum does not name.</summary>
        private const GameConfig.Types.Reward.Types.RewardType SkillPoint = (GameConfig.Types.Reward.Types.RewardType)6;

        private void AddClientCalls()
        {
            Client("/auth/start", false, AuthStart);
            Client("/auth/login", false, AuthLogin);
            Client("/auth/save", true, (request, user) =>
            {
                var save = Auth.Types.Save.Parser.ParseFrom(request.Data);
                if (!string.IsNullOrEmpty(save.GoogleId))
                    user.GoogleId = save.GoogleId;
                if (!string.IsNullOrEmpty(save.AppleId))
                    user.AppleId = save.AppleId;
                return UserState(user);
            });
            Client("/main", true, (request, user) => new StateMain { User = user.State, Config = _data.ClientConfig, GoldPrices = { _data.GoldPrices } });
            Client("/user/info", true, (request, user) => UserState(user));
            Client("/user/saveName", true, SaveName);
            Client("/user/moveItem", true, (request, user) => MoveItem(user, User.Types.MoveItem.Parser.ParseFrom(request.Data)));
            Client("/user/character/levelUp", true, (request, user) => LevelUp(user, User.Types.Character.Types.LevelUp.Parser.ParseFrom(request.Data).CharId));
            Client("/user/character/upgradeSkill", true, (request, user) => UpgradeSkill(user, User.Types.Character.Types.UpgradeSkill.Parser.ParseFrom(request.Data).CharId));
            Client("/shop/buyItem", true, (request, user) => BuyItem(user, Shop.Types.BuyItem.Parser.ParseFrom(request.Data)));
            Client("/payment", true, (request, user) =>
            {
                var payment = Payment.Parser.ParseFrom(request.Data);
                var state = UserState(user);
                state.PayResult = new PayResult { ProductId = payment.ProductId, Processed = true, Success = false, Error = "the payment stand-in takes no payments" };
                return state;
            });
            AddAdminCalls();
            _paths["/api/pay/google"] = body => new Reply
            {
                ContentType = "application/json",
                Body = Encoding.UTF8.GetBytes("{\"payResult\":{\"success\":false,\"error\":{\"code\":402,\"message\":\"the payment stand-in takes no payments\"}}}")
            };
        }

        private void AddAdminCalls()
        {
            AdminCall("/admin/levelUp", data => Admin.Types.LevelUp.Parser.ParseFrom(data).CharId, c => c.Level = Math.Min(c.Level + 1, MaxLevel));
            AdminCall("/admin/resetLevel", data => Admin.Types.ResetLevel.Parser.ParseFrom(data).CharId, c => { c.Level = 1; c.Exp = 0; });
            AdminCall("/admin/rankUp", data => Admin.Types.RankUp.Parser.ParseFrom(data).CharId, c => c.Rank++);
            AdminCall("/admin/rankDown", data => Admin.Types.RankDown.Parser.ParseFrom(data).CharId, c => c.Rank = Math.Max(c.Rank - 1, 1));
            AdminCall("/admin/upgradeSkill", data => Admin.Types.UpgradeSkill.Parser.ParseFrom(data).CharId,
                c => c.SkillLevel = Math.Min(c.SkillLevel + 1, _data.ClientConfig.Characters[c.Id].Skills.Count));
            AdminCall("/admin/resetSkill", data => Admin.Types.ResetSkill.Parser.ParseFrom(data).CharId, c => c.SkillLevel = 0);
            Client("/admin/clearInventory", true, (request, user) =>
            {
                user.State.ItemsSurvivor.Clear();
                user.State.ItemsManiac.Clear();
                foreach (var character in user.State.Characters.Values)
                    character.Items.Clear();
                return UserState(user);
            });
            Client("/admin/addGold", true, (request, user) =>
            {
                user.State.Gold += Admin.Types.AddGold.Parser.ParseFrom(request.Data).Gold;
                return UserState(user);
            });
            Client("/admin/unlockAll", true, (request, user) =>
            {
                foreach (var character in _data.ClientConfig.Characters.Keys)
                    _users.Unlock(user, character);
                return UserState(user);
            });
            Client("/admin/completeQuest", true, (request, user) => UserState(user));
        }

        /// <summary>The top level: the one after the last row of the config's levels.</summary>
        private int MaxLevel { get { return _data.ClientConfig.Levels.Keys.Max() + 1; } }

        /// <summary>
        /// A client path: the body is a RequestContainer; the user is the one of its token (a call
        /// that needs one answers 400 without); the answer's StateMain gets the request's id and the time.
        /// </summary>
        private void Client(string path, bool needsUser, Func<RequestContainer, Account, StateMain> answer)
        {
            _paths[path] = body =>
            {
                RequestContainer request = null;
                StateMain state;
                try
                {
                    request = RequestContainer.Parser.ParseFrom(body);
                    var user = _users.ByToken(request.Token);
                    if (needsUser && user == null)
                        state = Error(BadRequest, "unknown token");
                    else if (user != null && user.BannedTill > DateTime.UtcNow)
                        state = Error(Banned, "banned till " + user.BannedTill.ToString("u"));
                    else
                        state = answer(request, user);
                }
                catch (InvalidProtocolBufferException e)
                {
                    state = Error(BadRequest, e.Message);
                }
                state.LastRequestId = request != null ? (int)request.RequestId : 0;
                state.Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                return new Reply { Body = state.ToByteArray() };
            };
        }

        /// <summary>An admin path on one of the user's characters.</summary>
        private void AdminCall(string path, Func<ByteString, int> characterOf, Action<StateCharacter> change)
        {
            Client(path, true, (request, user) =>
            {
                StateCharacter character;
                if (!user.State.Characters.TryGetValue(characterOf(request.Data), out character))
                    return Error(NotFound, "no such character");
                change(character);
                return UserState(user);
            });
        }

        private static StateMain Error(int code, string descript)
        {
            return new StateMain { Error = code, Descript = descript };
        }

        private static StateMain UserState(Account user)
        {
            return new StateMain { User = user.State };
        }

        private StateMain AuthStart(RequestContainer request, Account byToken)
        {
            var start = Auth.Types.Start.Parser.ParseFrom(request.Data);
            if (_users.ByDevice(start.DeviceId) != null)
                return Error(AlreadyRegistered, "the device is already registered");
            var user = _users.Create(start.DeviceId);
            return new StateMain { Token = user.Token, User = user.State };
        }

        private StateMain AuthLogin(RequestContainer request, Account byToken)
        {
            var login = Auth.Types.Login.Parser.ParseFrom(request.Data);
            var user = byToken ?? _users.ByAccount(login.GoogleId, login.AppleId) ?? _users.ByDevice(login.DeviceId);
            if (user == null)
                return Error(BadRequest, "no such user");
            return new StateMain { Token = user.Token, User = user.State };
        }

        private StateMain SaveName(RequestContainer request, Account user)
        {
            var name = (User.Types.SaveName.Parser.ParseFrom(request.Data).Name ?? "").Trim();
            if (name.Length == 0)
                return Error(BadRequest, "empty name");
            if (_users.NameTaken(name, user))
                return Error(NameTaken, "the name is taken");
            user.State.Name = name;
            return UserState(user);
        }

        private StateMain MoveItem(Account user, User.Types.MoveItem move)
        {
            GameConfig.Types.CharacterRole fromRole, toRole;
            int fromCount, toCount;
            var from = _users.Slots(user, move.CharBegin, out fromRole, out fromCount);
            var to = _users.Slots(user, move.CharEnd, out toRole, out toCount);
            if (from == null || to == null)
                return Error(NotFound, "no such character");
            if (move.SlotBegin < 1 || move.SlotBegin > fromCount || move.SlotEnd < 1 || move.SlotEnd > toCount)
                return Error(NotAllowed, "no such slot");
            StateItem item, target;
            if (!from.TryGetValue(move.SlotBegin, out item))
                return Error(NotAllowed, "the slot is empty");
            if (from == to && move.SlotBegin == move.SlotEnd)
                return UserState(user);
            to.TryGetValue(move.SlotEnd, out target);
            if (_data.ItemRole(item.Id) != toRole || (target != null && target.Id != item.Id && _data.ItemRole(target.Id) != fromRole))
                return Error(NotAllowed, "the item belongs to the other role");
            if (target != null && target.Id == item.Id)
            {
                target.Count += item.Count;
                from.Remove(move.SlotBegin);
            }
            else
            {
                to[move.SlotEnd] = item;
                if (target != null)
                    from[move.SlotBegin] = target;
                else
                    from.Remove(move.SlotBegin);
            }
            return UserState(user);
        }

        private StateMain LevelUp(Account user, int characterId)
        {
            StateCharacter character;
            if (!user.State.Characters.TryGetValue(characterId, out character))
                return Error(NotFound, "no such character");
            var row = _data.LevelRow(character.Level);
            if (row == null)
                return Error(NotAllowed, "the character is at the top level");
            if (character.Exp < row.Exp)
                return Error(NotAllowed, "not enough exp");
            if (user.State.Gold < row.Price)
                return Error(NotEnoughGold, "not enough gold");
            user.State.Gold -= row.Price;
            character.Exp -= row.Exp;
            character.Level++;
            return UserState(user);
        }

        private StateMain UpgradeSkill(Account user, int characterId)
        {
            StateCharacter character;
            if (!user.State.Characters.TryGetValue(characterId, out character))
                return Error(NotFound, "no such character");
            GameConfig.Types.Character.Types.CharacterSkill skill;
            if (!_data.ClientConfig.Characters[characterId].Skills.TryGetValue(character.SkillLevel + 1, out skill))
                return Error(NotAllowed, "no skill left to learn");
            if (character.Level < skill.CharLevel)
                return Error(NotAllowed, "the skill needs level " + skill.CharLevel);
            if (user.State.Gold < skill.Price)
                return Error(NotEnoughGold, "not enough gold");
            user.State.Gold -= skill.Price;
            character.SkillLevel++;
            return UserState(user);
        }

        private StateMain BuyItem(Account user, Shop.Types.BuyItem buy)
        {
            GameConfig.Types.ShopItem offer;
            if (!_data.ClientConfig.ShopItems.TryGetValue(buy.Id, out offer))
                return Error(NotFound, "no such offer");
            if (user.State.Gold < offer.Price)
                return Error(NotEnoughGold, "not enough gold");
            // The rewards go onto a copy, which becomes the state only if all of them fit.
            var bought = new Account { State = user.State.Clone() };
            bought.State.Gold -= offer.Price;
            foreach (var reward in offer.Rewards)
            {
                if (reward.Type == GameConfig.Types.Reward.Types.RewardType.Gold)
                    bought.State.Gold += reward.Amount;
                else if (reward.Type == SkillPoint)
                {
                    StateCharacter character;
                    if (!bought.State.Characters.TryGetValue(reward.CustomId, out character))
                        return Error(NotFound, "no such character");
                    if (character.SkillLevel + reward.Amount > _data.ClientConfig.Characters[reward.CustomId].Skills.Count)
                        return Error(NotAllowed, "no skill left to learn");
                    character.SkillLevel += reward.Amount;
                }
                else if (reward.Type != GameConfig.Types.Reward.Types.RewardType.Item)
                    return Error(NotAllowed, "the stand-in gives no " + reward.Type + " rewards");
                else if (!_users.AddToInventory(bought, reward.CustomId, reward.Amount))
                    return Error(NotAllowed, "no room in the inventory");
            }
            user.State = bought.State;
            return UserState(user);
        }
    }
}
