/*
 * Models the profile's collections: a generic id-keyed dictionary with a serialized list copy,
 * item stacks, item slots, inventories that rebuild themselves from server maps, and characters
 * with observable stats. Each type keeps live values in cells or a dictionary, copies them into
 * serialized fields before saving and back after loading, and a later link pass resolves configs
 * by id from the current profile. Server syncs replace slot contents and character stats directly.
 */
using System;
using System.Collections.Generic;
using GameCore.Common.Game.Items;
using GameCore.Net.Rest;
using UnityEngine;

namespace GameCore.Data.ProfileModel
{
    #region DictionaryBase

    [Serializable]
    public class DictionaryBase<TSelf, TItem, TOuterItem> : BaseElement<TSelf>, IDictionary<TOuterItem>, IEnumerable<TItem>
        where TSelf : BaseElement<TSelf>, IElement, new()
        where TItem : BaseElement<TItem>, IElement, new()
        where TOuterItem : class, IElement
    {
        public DictionaryBase()
        {            
        }

        public DictionaryBase(int id) : base(id) { }

        /// <summary>
        /// Live lookup by id; s_elements is only the serialized form and is rebuilt from this
        /// dictionary on each save.
        /// </summary>
        [NonSerialized] public readonly Dictionary<int, TItem> Elements = new Dictionary<int, TItem>();
        [SerializeField] List<TItem> s_elements;
        /// <summary>
        /// Fills the dictionary from the loaded list; a duplicate id in the list makes
        /// Dictionary.Add throw.
        /// </summary>
        public override void PrepareAfterLoading()
        {
            base.PrepareAfterLoading();
            if (s_elements != null && s_elements.Count > 0)
            {
                foreach (var item in s_elements)
                {
                    Elements.Add(item.Id, item);
                    item.PrepareAfterLoading();
                }
            }
        }
        /// <summary>
        /// Rebuilds the list from the dictionary each time, so removed elements disappear from the
        /// saved file. Each element prepares its own fields before it is added.
        /// </summary>
        public override void PrepareBeforeSaving()
        {
            if (s_elements == null)
            {
                s_elements = new List<TItem>();
            }
            else
            {
                s_elements.Clear();
            }

            foreach (var item in Elements.Values)
            {               
                item.PrepareBeforeSaving();
                s_elements.Add(item);
            }
            base.PrepareBeforeSaving();
        }
        public override void PrepareLinksAfterLoading(Profile profile)
        {
            base.PrepareLinksAfterLoading(profile);
            foreach (var item in Elements.Values)
            {
                item.PrepareLinksAfterLoading(profile);
            }
        }
        protected virtual void OnNewItemFromGet(TItem item)
        {

        }
        #region IDictionary
        /// <summary>
        /// Creates a missing element on demand: it gets the requested id, subclasses can initialize
        /// it through OnNewItemFromGet, and it is stored before being returned.
        /// </summary>
        public TOuterItem Get(int id)
        {
            if (!Contains(id))//New item
            {
                var newItem = new TItem();
                newItem.Id = id;
                OnNewItemFromGet(newItem);
                Elements.Add(id, newItem);
            }

            return Elements[id] as TOuterItem;
        }
        public bool Contains(int id)
        {
            return Elements.ContainsKey(id);
        }
        /// <summary>
        /// Yields the stored elements as the concrete type, in dictionary order.
        /// </summary>
        public IEnumerator<TItem> GetEnumerator()
        {
            foreach (var element in Elements.Values)
            {
                yield return element;
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public TOuterItem GetFirstMatch(Func<TOuterItem, bool> predicate)
        {
            foreach (var item in Elements.Values)
            {
                if (predicate(item as TOuterItem))
                {
                    return item as TOuterItem;
                }
            }
            return null;
        }
        public ICollection<TOuterItem> GetAll()
        {
            var result = new List<TOuterItem>();
            foreach (var item in Elements.Values)
            {
                result.Add(item as TOuterItem);
            }
            return result;
        }
        /// <summary>
        /// Filters, then sorts by ascending id: ids 5, 2 and 9 come back as 2, 5, 9.
        /// </summary>
        public List<TOuterItem> GetAllSortedById(Func<TOuterItem, bool> predicate)
        {
            var result = new List<TOuterItem>();
            foreach (var item in Elements.Values)
            {
                var outerItem = item as TOuterItem;
                if (predicate(outerItem))
                {
                    result.Add(outerItem);
                }
            }
            result.Sort((first, second) => first.Id - second.Id);
            return result;
        }
        #endregion
    }
    #endregion


    #region Item
    [Serializable]
    public class Item : BaseElement<Item>, IItem
    {
        public Item()
        {

        }
        public Item(int id, int count) : base(id)
        {
            _count.value = count;
        }
        public Item(int id, StateItem state) : base(id)
        {

        }
        
        private ItemData _config;
        Cell<int> _count = new Cell<int>(); 
        public Cell<int> Count { get { return _count; } }

        ICell<int> IItem.Count { get { return Count; } }
        /// <summary>
        /// Looked up by id in the current profile's config on first use and cached; needs
        /// Profile.Inst to be set.
        /// </summary>
        public ItemData Config { get { return _config ?? (_config = Profile.Inst.value.Config.Items[Id]); } }
        ItemData IItem.Config { get { return Config; } }
    }
    #endregion


    #region ItemSlot
    [Serializable]
    public class ItemSlot : BaseSlot<ItemSlot, Item, IItem>, IItemSlot
    {
        public ItemSlot()
        {
            
        }
        public ItemSlot(int id) : base(id)
        {

        }
        private bool _ownerLookupDone = false;
        private Character _character;
        /// <summary>
        /// Finds the owning character on first use by searching every character's inventory for
        /// this exact slot object. A hit is cached; a miss sets _ownerLookupDone so the search is
        /// not repeated, and null then means the slot belongs to a role inventory.
        /// </summary>
        public Character Character
        {
            get
            {
                if (_character == null && !_ownerLookupDone)
                {
                    _character = Profile.Inst.value.Characters.GetFirstMatch((ICharacter c) => c.Inventory.GetFirstMatch((IItemSlot s) => s == this) != null) as Character;
                    if (_character == null)
                        _ownerLookupDone = true;
                }
                return _character;
            }
        }
        ICharacter IItemSlot.Character { get { return Character; } }

        protected override void OnPrepareLinksAfterLoading(Profile profile)
        {
            if (Object.value == null)
            {
                return;
            }
            Object.value.PrepareLinksAfterLoading(profile);
        } 
    }
    #endregion


    #region Inventory
    [Serializable]
    public class Inventory : DictionaryBase<Inventory, ItemSlot, IItemSlot>, IInventory
    {
        public Inventory() { }          

        /// <summary>
        /// Only a null object counts as empty here. Returns the first such slot in dictionary
        /// order, or null when every slot is filled.
        /// </summary>
        public IItemSlot GetFirstEmptySlot()
        {
            foreach (var elem in Elements.Values)
            {
                if (elem.Object.value != null)
                {
                    continue;
                }
                return elem;
            }
            return null;
        }
        
        /// <summary>
        /// Empties every slot first, so slots missing from the server map end up empty but remain
        /// in the dictionary. Each map key is a slot id, and its item goes into the existing slot,
        /// into a new slot added for an unknown key, or into a new slot that replaces one whose id
        /// differs from its key.
        /// </summary>
        public void OnSync(Google.Protobuf.Collections.MapField<int, StateItem> items)
        {
            foreach (var e in Elements.Values)
            {
                e.Object.value = null;
            }
            foreach (var item in items)
            {
                var profItem = new Item(item.Value.Id, item.Value.Count);

                if (Elements.ContainsKey(item.Key))
                {
                    if (Elements[item.Key].Id == item.Key)
                    {
                        Elements[item.Key].Object.value = profItem;
                    }
                    else
                    {
                        Elements[item.Key] = new ItemSlot(item.Key);
                        Elements[item.Key].Object.value = profItem;
                    }
                       
                }
                else
                {
                    var slot = new ItemSlot(item.Key);
                    slot.Object.value = profItem;
                    Elements.Add(item.Key, slot);
                }
            }
        }
    }
    #endregion


    #region Character

    [Serializable]
    public class Character : BaseElement<Character>, ICharacter
    {
        /// <summary>
        /// New characters start at rank 1, level 1, skill level 0, three slots and locked, with an
        /// empty inventory.
        /// </summary>
        public Character()
        {
            _inventory = new Inventory();
            Rank.value = 1;
            Level.value = 1;
            SkillLevel.value = 0;
            Slots.value = 3;
            Unlocked.value = false;
        }
        public Character(int id) : base(id)
        {
            _inventory = new Inventory();
            Rank.value = 1;
            Level.value = 1;
            SkillLevel.value = 0;
            Slots.value = 3;
            Unlocked.value = false;
        }

        /// <summary>
        /// Applies the server state right after the defaults, which also unlocks the character.
        /// </summary>
        public Character(int id, StateCharacter state) : this(id)
        {
            OnSync(state);
        }
        #region Fields       

        [SerializeField] private int s_exp;
        [NonSerialized] public readonly Cell<int> Exp = new Cell<int>();

        [SerializeField] private int s_level;
        [NonSerialized] public readonly Cell<int> Rank = new Cell<int>(1);
        [NonSerialized] public readonly Cell<int> Level = new Cell<int>(1);

        [SerializeField] private int s_rank;
        [SerializeField] private int s_skillLevel;
        [NonSerialized] public readonly Cell<int> SkillLevel = new Cell<int>(0);

        [SerializeField] private int s_slots;
        [NonSerialized] public readonly Cell<int> Slots = new Cell<int>(0);

        [SerializeField] private bool s_unlocked;
        [NonSerialized] public readonly Cell<bool> Unlocked = new Cell<bool>();

        [SerializeField] private Inventory _inventory;
        #endregion

        #region Elements       
        #region IEquipmentElement       
        public Inventory Inventory { get { return _inventory; } }
        IInventory ICharacter.Inventory { get { return Inventory; } }
        #endregion

        ICell<bool> ICharacter.Unlocked { get { return Unlocked; } }
        ICell<int> ICharacter.Level { get { return Level; } }
        ICell<int> ICharacter.Exp { get { return Exp; } }
        ICell<int> ICharacter.Rank { get { return Rank; } }
        ICell<int> ICharacter.SkillLevel { get { return SkillLevel; } }
        ICell<int> ICharacter.Slots { get { return Slots; } }

        public CharacterData Config { get; set; }

        CharacterData ICharacter.Config { get { return Config; } }
        /// <summary>
        /// Read from Config, so it has a value only after PrepareLinksAfterLoading has set Config.
        /// </summary>
        public Role Role
        {
            get
            {
                return this.Config.role;
            }
        }

        #endregion

        #region Prepare before/after save/load
        /// <summary>
        /// Copies the serialized stats into the cells, then loads the inventory.
        /// </summary>
        public override void PrepareAfterLoading()
        {
            base.PrepareAfterLoading();
            Exp.value = s_exp;
            Level.value = s_level;
            Rank.value = s_rank;
            SkillLevel.value = s_skillLevel;
            Slots.value = s_slots;
            Unlocked.value = s_unlocked;
            _inventory.PrepareAfterLoading();
        }
        public override void PrepareBeforeSaving()
        {
            s_exp = Exp.value;
            s_level = Level.value;
            s_rank = Rank.value;
            s_skillLevel = SkillLevel.value;
            s_slots = Slots.value;
            s_unlocked = Unlocked.value;
            _inventory.PrepareBeforeSaving();
            base.PrepareBeforeSaving();
        }
        /// <summary>
        /// Looks up the config by this character's id in the profile config, then lets the
        /// inventory link its items.
        /// </summary>
        public override void PrepareLinksAfterLoading(Profile profile)
        {
            base.PrepareLinksAfterLoading(profile);
            Config = profile.Config.Characters[Id];
            _inventory.PrepareLinksAfterLoading(profile);
        }

        /// <summary>
        /// Replaces the inventory contents and stats with the server values; any character present
        /// in the server state is marked unlocked.
        /// </summary>
        public void OnSync(StateCharacter state)
        {
            _inventory.OnSync(state.Items);
            Rank.value = state.Rank;
            Exp.value = state.Exp;
            Level.value = state.Level;
            SkillLevel.value = state.SkillLevel;
            Slots.value = state.Slots;
            Unlocked.value = true;
        }
        #endregion
    }
    #endregion
}
