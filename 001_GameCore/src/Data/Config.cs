/*
 * Holds the game's static tables as int-keyed dictionaries behind one shared instance that is
 * created on first use. The tables cover levels, items, abilities, characters, maps, shop items,
 * stat rewards, and character attributes and properties. They are filled either from a server
 * response through one of the two OnSync overloads, or from Unity-serialized lists.
 * PrepareBeforeSaving copies each dictionary into its private list before serializing, and
 * PrepareAfterLoading rebuilds the dictionaries from those lists after deserializing.
 * PrepareLinksAfterLoading then sorts character ids by role, while the lookup helpers scan tables
 * by name or draw random characters and items from role caches built on first use.
 */
using System;
using System.Collections.Generic;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Items;
using GameCore.Net.Rest;
using GameCore.Tools;
using UnityEngine;

namespace GameCore.Data
{
    /// <summary>
    /// Marked serializable for Unity, whose serializer skips dictionaries, so the table contents
    /// travel through the s_ lists declared further down while the dictionaries serve lookups at
    /// run time.
    /// </summary>
    [Serializable]
    public class Config
    {
        /// <summary>
        /// Each table maps a record's id to the record; both OnSync overloads use the server key as
        /// the dictionary key and as the record id, so the two agree after a sync.
        /// </summary>
        public readonly Dictionary<int, LevelExperienceData> LevelExperience = new Dictionary<int, LevelExperienceData>();
        public readonly Dictionary<int, ItemData> Items = new Dictionary<int, ItemData>();
        public readonly Dictionary<int, CharacterData> Characters = new Dictionary<int, CharacterData>();
        public readonly Dictionary<int, AbilityData> Abilities = new Dictionary<int, AbilityData>();
        public readonly Dictionary<int, MapData> Maps = new Dictionary<int, MapData>();
        public readonly Dictionary<int, ShopItem> ShopItems = new Dictionary<int, ShopItem>();
        public readonly Dictionary<int, StatExp> StatsExp = new Dictionary<int, StatExp>();
        public readonly Dictionary<int, CharacterAttribute> CharacterAttributes = new Dictionary<int, CharacterAttribute>();
        public readonly Dictionary<int, CharacterProperty> CharacterProperties = new Dictionary<int, CharacterProperty>();

        /// <summary>
        /// Filled only by PrepareLinksAfterLoading; every character whose role is not Maniac lands
        /// in CharactersSurvivals.
        /// </summary>
        public readonly List<int> CharactersManiacs = new List<int>();
        public readonly List<int> CharactersSurvivals = new List<int>();
        
        public static bool IsOfflineSimulation;
        public static long OfflineUserId;
        
        /// <summary>
        /// Creates the single instance on first access, and the lock keeps two threads from each
        /// creating one, so every caller gets the same object.
        /// </summary>
        public static Config Inst
        {
            get
            {
                lock (sync)
                {
                    if(_inst==null) _inst = new Config();
                    return _inst;
                }
            }
        }

        /// <summary>
        /// Set to true by either OnSync overload when it gets a non-null config; nothing here sets
        /// it back, and rebuilding from the serialized lists does not set it.
        /// </summary>
        public bool loaded { get; private set; }

        /// <summary>
        /// Rebuilds each dictionary from its serialized list. A table whose list is null keeps its
        /// current contents, except LevelExperience, which is emptied first in every case.
        /// </summary>
        public void PrepareAfterLoading()
        {
            // Runs before the guarded rebuild, so with a null s_levelExperience this table ends up
            // empty rather than untouched.
            LevelExperience.Clear();
            
            PrepareAfterLoading(s_levelExperience, LevelExperience, a => a.id);
            PrepareAfterLoading(s_items, Items, a => a.id);
            PrepareAfterLoading(s_abilities, Abilities, a => a.id);
            PrepareAfterLoading(s_characters, Characters, a => a.id);
            PrepareAfterLoading(s_maps, Maps, a => a.id);
            PrepareAfterLoading(s_shopItems, ShopItems, a => a.id);
            PrepareAfterLoading(s_statsExp, StatsExp, a => a.id);
            PrepareAfterLoading(s_characterAttribute, CharacterAttributes, a => a.id);
            PrepareAfterLoading(s_characterProperties, CharacterProperties, a => a.id);
        }
        
        /// <summary>
        /// Copies every dictionary's values into its serialized list so Unity can store them; call
        /// it right before serializing, because the lists do not follow later dictionary changes.
        /// </summary>
        public void PrepareBeforeSaving()
        {
            PrepareBeforeSaving(ref s_levelExperience, LevelExperience);
            PrepareBeforeSaving(ref s_items, Items);
            PrepareBeforeSaving(ref s_abilities, Abilities);
            PrepareBeforeSaving(ref s_characters, Characters);
            PrepareBeforeSaving(ref s_maps, Maps);
            PrepareBeforeSaving(ref s_shopItems, ShopItems);
            PrepareBeforeSaving(ref s_statsExp, StatsExp);
            PrepareBeforeSaving(ref s_characterAttribute, CharacterAttributes);
            PrepareBeforeSaving(ref s_characterProperties, CharacterProperties);
        }

        /// <summary>
        /// Appends to the role lists without clearing them, so running it twice over the same
        /// Characters lists each id twice; it reads Characters, so it has to come after
        /// PrepareAfterLoading or OnSync.
        /// </summary>
        public void PrepareLinksAfterLoading()
        {
            foreach (var character in Characters.Values)
            {
                if (character.role == Role.Maniac)
                    CharactersManiacs.Add(character.id);
                else
                    CharactersSurvivals.Add(character.id);
            }
        }

        #region load from server

        /// <summary>
        /// Copies a server GameConfig into the tables with Dictionary.Add, which throws
        /// ArgumentException when a key is already present, so the tables must not yet hold any of
        /// the incoming keys. A null config changes nothing and leaves loaded as it was.
        /// </summary>
        public void OnSync(GameConfig config)
        {
            if (config != null)
            {
                foreach (var level in config.Levels)
                {
                    // The level key becomes both key and id; Exp and Price map to experience and
                    // price.
                    LevelExperience.Add(level.Key, new LevelExperienceData
                    {
                        id = level.Key, experience = level.Value.Exp, price = level.Value.Price
                    });
                }
                foreach (var item in config.Items)
                {
                    // The numeric role is cast straight to Role, so a number outside the enum is
                    // kept as that number rather than rejected.
                    Items.Add(item.Key, new ItemData
                    {
                        id = item.Key,
                        name = item.Value.Name,
                        title = item.Value.Title,
                        description = item.Value.Description,
                        level = item.Value.Level,
                        parameters = item.Value.Parameters,
                        cooldown = item.Value.Cooldown,
                        duration = item.Value.Duration,
                        role = (Role)item.Value.Role
                    });
                }
                foreach (var ability in config.Abilities)
                {
                    // The id is narrowed to short while the dictionary key stays int, so id and
                    // key match only for keys within short's range, up to 32767.
                    Abilities.Add(ability.Key, new AbilityData
                    {
                        id = (short)ability.Key,
                        role = (Role)ability.Value.Role,
                        name = ability.Value.Name,
                        title = ability.Value.Title,
                        parameters = ability.Value.Parameters
                    });
                }
                foreach (var character in config.Characters)
                {
                    // Each character is built in full, with basic properties, per-level attributes
                    // and skills, before it is added, so a duplicate key in any nested dictionary
                    // throws before the character reaches Characters.
                    var characterData = new CharacterData
                    {
                        id = character.Key, name = character.Value.Name, prefabTag = character.Value.Prefab, role = (Role)character.Value.Role
                    };
                    foreach (var basicProperty in character.Value.BasicProperties)
                    {
                        characterData.basicProperties.Add(basicProperty.Key, basicProperty.Value);
                    }
                    foreach (var characterLevel in character.Value.Levels)
                    {
                        // A fresh CharacterLevel per level key holds only that level's attribute
                        // values.
                        var level = new CharacterLevel();
                        foreach (var attribute in characterLevel.Value.Attributes)
                        {
                            level.attributes.Add(attribute.Key, attribute.Value);
                        }
                        characterData.levels.Add(characterLevel.Key, level);
                    }
                    foreach (var characterSkill in character.Value.Skills)
                    {
                        // The required character level comes from CharLevel in this response type,
                        // while the other overload reads Level.
                        characterData.skills.Add(characterSkill.Key,
                            new CharacterSkillData
                            {
                                id = characterSkill.Key,
                                level = characterSkill.Value.CharLevel,
                                price = characterSkill.Value.Price,
                                group = characterSkill.Value.Group,
                                type = (SkillType)characterSkill.Value.Type,
                                subType = characterSkill.Value.SubType,
                                value = characterSkill.Value.Value,
                                title = characterSkill.Value.Title,
                                description = characterSkill.Value.Description
                            });
                    }

                    Characters.Add(character.Key, characterData);
                }
                foreach (var map in config.Maps)
                {
                    Maps.Add(map.Key, new MapData
                    {
                        id = map.Key,
                        name = map.Value.Name,
                        title = map.Value.Title,
                        shortTitle = map.Value.ShortTitle
                    });
                }
                foreach(var item in config.ShopItems)
                {
                    // Rewards go into a new list, with each numeric reward type cast to
                    // RewardType.
                    var shopItem = new ShopItem
                    {
                        id = item.Key,
                        price = item.Value.Price,
                        rewards = new List<Reward>()
                    };
                    foreach (var reward in item.Value.Rewards)
                    {
                        shopItem.rewards.Add(new Reward
                        {
                            type = (RewardType)reward.Type,
                            amount = reward.Amount,
                            customId = reward.CustomId
                        });
                    }
                    ShopItems.Add(item.Key, shopItem);
                }
                foreach(var statExp in config.StatsExp)
                {
                    StatsExp.Add(statExp.Key, new StatExp
                    {
                        id = statExp.Key,
                        experience = statExp.Value.Exp,
                        gold = statExp.Value.Gold,
                        limit = statExp.Value.Limit
                    });
                }
                foreach (var characterAttribute in config.CharacterAttributes)
                {
                    // Only a role code equal to the Survivor value gives Survivor, and every other
                    // number, including unknown ones, gives Maniac.
                    CharacterAttributes.Add(characterAttribute.Key,
                        new CharacterAttribute
                        {
                            id = characterAttribute.Key,
                            role = characterAttribute.Value.Role == (int)Role.Survivor ? Role.Survivor : Role.Maniac,
                            name = characterAttribute.Value.Name,
                            title = characterAttribute.Value.Title
                        });
                }
                foreach (var characterProperty in config.CharacterProperties)
                {
                    CharacterProperties.Add(characterProperty.Key,
                        new CharacterProperty
                        {
                            id = characterProperty.Key,
                            role = characterProperty.Value.Role == (int)Role.Survivor ? Role.Survivor : Role.Maniac,
                            name = characterProperty.Value.Name,
                            attribute = (CharacterAttributeEnum)characterProperty.Value.Attribute,
                            attributeMultiplier = characterProperty.Value.AttributeMultiplier,
                            total = characterProperty.Value.Total,
                            min = characterProperty.Value.Min,
                            max = characterProperty.Value.Max
                        });
                }
                // Reached only when every Add succeeded; a duplicate key throws earlier, which
                // leaves loaded as it was and the tables partly filled.
                loaded = true;
            }
        }
        
        /// <summary>
        /// Same flow for the other GameConfig type with fewer fields. Items and abilities get no
        /// title or description, and characters get no name or prefab tag. Skills get no price,
        /// title or description, and LevelExperience, Maps and ShopItems are not touched.
        /// </summary>
        public void OnSync(GameCore.Net.Rest.Server.GameConfig config)
        {
            if(config!=null)
            {
                foreach (var item in config.Items)
                {
                    Items.Add(item.Key, new ItemData
                    {
                        id = item.Key,
                        name = item.Value.Name,
                        parameters = item.Value.Parameters,
                        cooldown = item.Value.Cooldown,
                        duration = item.Value.Duration,
                        level = item.Value.Level,
                        role = (Role)item.Value.Role
                    });
                }
                foreach (var ability in config.Abilities)
                {
                    Abilities.Add(ability.Key, new AbilityData
                    {
                        id = (short)ability.Key,
                        role = (Role)ability.Value.Role,
                        name = ability.Value.Name,
                        parameters = ability.Value.Parameters
                    });
                }
                foreach (var character in config.Characters)
                {
                    var characterData = new CharacterData { id = character.Key, role = (Role)character.Value.Role };
                    foreach (var basicProperty in character.Value.BasicProperties)
                    {
                        characterData.basicProperties.Add(basicProperty.Key, basicProperty.Value);
                    }
                    foreach (var characterLevel in character.Value.Levels)
                    {
                        var level = new CharacterLevel();
                        foreach (var attribute in characterLevel.Value.Attributes)
                        {
                            level.attributes.Add(attribute.Key, attribute.Value);
                        }
                        characterData.levels.Add(characterLevel.Key, level);
                    }
                    foreach (var characterSkill in character.Value.Skills)
                    {
                        // The skill level is read from Level in this response type.
                        characterData.skills.Add(characterSkill.Key,
                            new CharacterSkillData
                            {
                                id = characterSkill.Key,
                                level = characterSkill.Value.Level,
                                group = characterSkill.Value.Group,
                                type = (SkillType)characterSkill.Value.Type,
                                subType = characterSkill.Value.SubType,
                                value = characterSkill.Value.Value
                            });
                    }

                    Characters.Add(character.Key, characterData);
                }
                foreach(var statExp in config.StatsExp)
                {
                    StatsExp.Add(statExp.Key, new StatExp
                    {
                        id = statExp.Key,
                        experience = statExp.Value.Exp,
                        gold = statExp.Value.Gold,
                        limit = statExp.Value.Limit
                    });
                }
                foreach(var characterAttribute in config.CharacterAttributes)
                {
                    // Role mapping matches the other overload: only the Survivor code yields
                    // Survivor.
                    CharacterAttributes.Add(characterAttribute.Key,
                        new CharacterAttribute
                        {
                            id = characterAttribute.Key,
                            role = (characterAttribute.Value.Role == (int)Role.Survivor ? Role.Survivor : Role.Maniac),
                            name = characterAttribute.Value.Name
                        });
                }
                foreach (var characterProperty in config.CharacterProperties)
                {
                    CharacterProperties.Add(characterProperty.Key,
                        new CharacterProperty
                        {
                            id = characterProperty.Key,
                            role = (characterProperty.Value.Role == (int)Role.Survivor ? Role.Survivor : Role.Maniac),
                            name = characterProperty.Value.Name,
                            attribute = (CharacterAttributeEnum)characterProperty.Value.Attribute,
                            attributeMultiplier = characterProperty.Value.AttributeMultiplier,
                            total = characterProperty.Value.Total,
                            min = characterProperty.Value.Min,
                            max = characterProperty.Value.Max
                        });
                }
                // Set only after every table was copied without a duplicate key.
                loaded = true;
            }
        }

        /// <summary>
        /// Uses idGetter's result as the key; two saved records with the same id make Add throw
        /// after the Clear, leaving that table partly rebuilt.
        /// </summary>
        private void PrepareAfterLoading<TItem>(List<TItem> s_list, Dictionary<int, TItem> dic, Func<TItem, int> idGetter)
        {
            // The guard tests this table's own saved list, so each table is rebuilt or left alone
            // on its own, depending only on whether its saved list exists.
            if (s_list == null)
                return;

            dic.Clear();
            foreach (var item in s_list)
            {
                dic.Add(idGetter(item), item);
            }
        }

        /// <summary>
        /// Reuses an existing list and clears it before copying, so records from an earlier save do
        /// not linger; the list order follows dictionary enumeration, which is not a sorted order.
        /// </summary>
        private void PrepareBeforeSaving<TItem>(ref List<TItem> s_list, Dictionary<int, TItem> dic)
        {
            if(s_list == null)
            {
                s_list = new List<TItem>();
            }
            s_list.Clear();
            foreach (var item in dic)
            {
                s_list.Add(item.Value);
            }
        }
        #endregion

        /// <summary>
        /// These private lists are what Unity serializes; they mirror the dictionaries only at the
        /// moments PrepareBeforeSaving and PrepareAfterLoading run.
        /// </summary>
        [SerializeField]
        private List<LevelExperienceData> s_levelExperience;
        [SerializeField]
        private List<ItemData> s_items;
        [SerializeField]
        private List<AbilityData> s_abilities;
        [SerializeField]
        private List<CharacterData> s_characters;
        [SerializeField]
        private List<MapData> s_maps;
        [SerializeField]
        private List<ShopItem> s_shopItems;
        [SerializeField]
        private List<StatExp> s_statsExp;
        [SerializeField] 
        private List<CharacterAttribute> s_characterAttribute;
        [SerializeField]
        private List<CharacterProperty> s_characterProperties;

        /// <summary>
        /// Builds the role cache on the first call and then reuses it, so characters added to
        /// Characters later never appear in draws. Only ids 1, 2 and 101 enter the cache, each
        /// under its own role. One of those with a role that is neither Survivor nor Maniac makes
        /// the indexer throw mid-build, leaving a partial cache that is never rebuilt.
        /// </summary>
        public CharacterData GetRandomCaracter(Role role)
        {
            if (_characterByRole == null)
            {
                _characterByRole = new Dictionary<Role, List<CharacterData>>();
                _characterByRole.Add(Role.Survivor, new List<CharacterData>());
                _characterByRole.Add(Role.Maniac, new List<CharacterData>());
                foreach (var item in Characters)
                {
                    if (item.Value.id == 1 || item.Value.id == 2 || item.Value.id==101)
                    {
                        _characterByRole[item.Value.role].Add(item.Value);
                    }
                }
            }
            // A role argument other than Survivor or Maniac has no list here and throws
            // KeyNotFoundException.
            return _characterByRole[role].Random();
        }

        /// <summary>
        /// Splits items once into rare and common lists per role; the split is rebuilt only while
        /// either cache dictionary is still null. Example: an item of level 3 with the Maniac role
        /// goes only into the Maniac rare list, and a level 2 Maniac item goes into the Maniac
        /// common list.
        /// </summary>
        public ItemData GetRandomItem(Role role, bool rare)
        {
            if (_itemsByRole == null || _rareItemsByRole == null)
            {
                _itemsByRole = new Dictionary<int, List<ItemData>>();
                _rareItemsByRole = new Dictionary<int, List<ItemData>>();

                _itemsByRole.Add((int)Role.Survivor, new List<ItemData>());
                _itemsByRole.Add((int)Role.Maniac, new List<ItemData>());

                _rareItemsByRole.Add((int)Role.Survivor, new List<ItemData>());
                _rareItemsByRole.Add((int)Role.Maniac, new List<ItemData>());

                // Keys are role numbers, so an item whose role is neither Survivor nor Maniac
                // makes the indexer throw, leaving both caches non-null and half built for all
                // later calls.
                foreach (var item in Items)
                {
                    if (item.Value.level == 3)
                        _rareItemsByRole[(int)item.Value.role].Add(item.Value);
                    else
                        _itemsByRole[(int)item.Value.role].Add(item.Value);
                }
            }
            var result = rare ? _rareItemsByRole[(int)role].Random() : _itemsByRole[(int)role].Random();
            // A null pick is turned into an exception whose message names the role, the rare flag
            // and both list sizes for that role.
            if (result == null)
            {
                throw new Exception("Config.GetRandomItem(" + role + ", " + (rare ? "rare" : "not rare") + ")" + System.Environment.NewLine +
                    "_rareItemsByRole.Count = " + _rareItemsByRole[(int)role].Count + ", _itemsByRole.Count = " + _itemsByRole[(int)role].Count);
            }
            return result;
        }

        /// <summary>
        /// Linear scan with exact, case-sensitive comparison; returns the first match in dictionary
        /// enumeration order, or null when nothing matches.
        /// </summary>
        public ItemData GetItemByName(string name)
        {
            foreach (var item in Items.Values)
            {
                if (item.name == name)
                    return item;
            }
            return null;
        }
        
        /// <summary>
        /// A null or empty name means AllAttributes. Otherwise the first attribute with the same
        /// role and exactly the same name wins, and its id is returned read as a
        /// CharacterAttributeEnum; no match gives NoAttribute.
        /// </summary>
        public CharacterAttributeEnum GetAttributeByName(string name, Role role)
        {
            if (string.IsNullOrEmpty(name))
            {
                return CharacterAttributeEnum.AllAttributes;
            }

            foreach (var item in CharacterAttributes)
            {
                var characterAttribute = item.Value;
                if(characterAttribute.role == role && characterAttribute.name == name)
                {
                    return (CharacterAttributeEnum)item.Key;
                }
            }

            return CharacterAttributeEnum.NoAttribute;
        }
        /// <summary>
        /// Same lookup for properties but with no empty-name shortcut, so an empty or null name
        /// matches only a property with that exact name, and no match gives NoProperty.
        /// </summary>
        public CharacterPropertyEnum GetPropertyByName(string name, Role role)
        {
            foreach (var item in CharacterProperties)
            {
                var characterProperty = item.Value;
                if (characterProperty.role == role && characterProperty.name == name)
                {
                    return (CharacterPropertyEnum)item.Key;
                }
            }
            return CharacterPropertyEnum.NoProperty;
        }

        /// <summary>
        /// Lock object for Inst, which stores the instance it creates in _inst.
        /// </summary>
        static object sync = new object();
        static Config _inst;

        /// <summary>
        /// Lazy caches for the random pickers, where null means not built yet.
        /// </summary>
        Dictionary<Role, List<CharacterData>> _characterByRole;
        Dictionary<int, List<ItemData>> _itemsByRole;
        Dictionary<int, List<ItemData>> _rareItemsByRole;
    }
}
