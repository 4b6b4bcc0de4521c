/*
 * Keeps one shared player profile: OnSync fills it from a server StateMain, links character
 * configs, publishes it through Inst, writes it as JSON to a file in Unity's persistent data
 * folder and then signals OnSyncStream. Before each write, PrepareBeforeSaving copies live cell
 * values into the serialized fields, and PrepareAfterLoading copies them back. Startup hooks the
 * state machine so that a pause saves the file and quit disposes the instance, which saves once
 * more. Item moves change the slots at once, then run as numbered transactions that are rolled
 * back on a server failure, together with every transaction started later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameCore.Common;
using GameCore.Data.ProfileModel;
using GameCore.Net.Rest;
using static GameCore.Net.Rest.User.Types;
using Google.Protobuf.Collections;
using UnityEngine;

namespace GameCore.Data
{
    [Serializable]
    public class Profile : IDisposable, ISerializable, IProfile
    {
        private const string _fileName = "profile.json";
        /// <summary>
        /// Built on first use by joining Application.persistentDataPath with the file name, then
        /// cached in __path; every save and delete uses this one file.
        /// </summary>
        private static string _path { get { return __path ?? (__path = Path.Combine(Application.persistentDataPath, _fileName)); } }
        private static string __path;
        private const int _currentVersion = 1;
        [SerializeField] private int _version;

        /// <summary>
        /// Guards Startup so the state machine handlers are subscribed only on the first call;
        /// later calls return at once.
        /// </summary>
        private static bool _startup = true;

        /// <summary>
        /// Indexes sent to the server and read back by GetInventory when a slot has no character: 0
        /// stands for the survivor inventory and 100 for the maniac inventory, and any other index
        /// is taken as a character id.
        /// </summary>
        private const int SurvivorInventoryIndex = 0;
        private const int ManiacInventoryIndex = 100;

        private bool _writeToDisk = false;
        private ConnectionCollector _connections = new ConnectionCollector();
        [NonSerialized] public EmptyStream _onSyncStream = new EmptyStream();
        /// <summary>
        /// Private, so instances come only from OnSync. The inventories, characters and gold offers
        /// start empty, while _config stays unset until OnSync assigns it.
        /// </summary>
        Profile()
        {
            _inventorySurvivor = new Inventory();
            _inventoryManiac = new Inventory();
            _characters = new Characters();
            _goldProducts = new GoldProducts();
        }
        /// <summary>
        /// True while any started transaction has not yet succeeded, failed or been discarded.
        /// </summary>
        public bool HasUnfinishedTransactions { get { return _transactions.Count > 0; } }
        public IEmptyStream OnSyncStream { get { return _onSyncStream; } }

        #region Startup,Path,Create,Load
        public static void Startup()
        {
            if (!_startup)
            {
                return;
            }
            _startup = false;
            StateMachine.Instance.onQuit += OnQuit;
            StateMachine.Instance.onPause += OnPause;
        }

        /// <summary>
        /// Unsubscribes itself first, then disposes the current instance, which writes the file one
        /// last time and clears Inst.
        /// </summary>
        private static void OnQuit()
        {
            StateMachine.Instance.onQuit -= OnQuit;
            if (_inst.value != null)
            {
                ((Profile)_inst.value).Dispose();
            }           
        }

        /// <summary>
        /// Saves without disposing, so the instance stays live when the game resumes.
        /// </summary>
        private static void OnPause()
        {
            if (Inst.value != null)
            {
                SaveProfile((Profile)Inst.value);
            }
        }

       
        #endregion

        /// <summary>
        /// Stamps the format version and moves live cell values into the serialized fields before
        /// writing; without PrepareBeforeSaving the JSON would hold the values from the last load
        /// or save. The whole file is overwritten each time.
        /// </summary>
        private static void SaveProfile(Profile profile)
        {
            profile._version = _currentVersion;
            profile.PrepareBeforeSaving();
            File.WriteAllText(_path, JsonUtility.ToJson(profile));
        }

        /// <summary>
        /// Does nothing when no file exists; the in-memory instance is left as it is either way.
        /// </summary>
        public static void DeleteProfile()
        {
            if (!File.Exists(_path))
            {
                return;
            }
            File.Delete(_path);
        }

        public bool Disposed { get; private set; }

        /// <summary>
        /// Saves once, then clears Inst so listeners see no profile. The Disposed flag makes a
        /// second call do nothing, so the file is not written twice.
        /// </summary>
        public void Dispose()
        {
            if (Disposed)
            {
                return;
            }
            SaveProfile(this);
            _inst.value = null;
            Disposed = true;
        }
        #region Data fields
        /// <summary>
        /// Each s_ field is the JSON copy of a live cell: PrepareBeforeSaving copies the cell into
        /// it and PrepareAfterLoading copies it back, so other code works with the cells and not
        /// with these fields.
        /// </summary>
        [SerializeField] private long s_userId;
        [NonSerialized] readonly Cell<long> _userIdSync = new Cell<long>();
        
        private ICell<long> _userId;
        /// <summary>
        /// Created on first use and cached, so every call returns the same cell object as the sync
        /// cell.
        /// </summary>
        public ICell<long> UserId
        {
            get
            {
                return _userId ?? (_userId = _userIdSync);
            }
        }


        [SerializeField] private string s_userName;
        [NonSerialized] readonly Cell<string> _userNameSync = new Cell<string>();
        
        ICell<string> _userName;
        public ICell<string> UserName
        {
            get
            {
                return _userName ?? (_userName = _userNameSync);                
            }
        }


        [SerializeField] private int s_gold;
        [NonSerialized] readonly Cell<int> _goldDiff = new Cell<int>();
        [NonSerialized] readonly Cell<int> _goldSync = new Cell<int>();

        ICell<int> _gold;
        /// <summary>
        /// Merges the server value with a local difference cell, so the shown gold is their sum:
        /// with 100 from the server and a difference of -20 it reads 80. Built once and cached in
        /// _gold.
        /// </summary>
        public ICell<int> Gold
        {
            get
            {
                return _gold ?? (_gold = _goldSync.Merge(_goldDiff, (sync, difs) => sync + difs));                
            }
        }

        private int _dailyGold;
        public int DailyGold { get { return _dailyGold; } }
        #endregion

        [SerializeField] private ProfileModel.Inventory _inventorySurvivor;
        [SerializeField] private ProfileModel.Inventory _inventoryManiac;
        [SerializeField] private ProfileModel.Characters _characters;
        [SerializeField] private Config _config;
        [SerializeField] private GoldProducts _goldProducts;
        public ProfileModel.Inventory InventorySurvivor { get { return _inventorySurvivor; } }
        public ProfileModel.Inventory InventoryManiac { get { return _inventoryManiac; } }
        public ProfileModel.Characters Characters { get { return _characters; } }
        public Config Config { get { return _config; } }
        public ProfileModel.GoldProducts GoldProducts { get { return _goldProducts; } }


        IInventory IProfile.InventorySurvivor { get { return InventorySurvivor; } }
        IInventory IProfile.InventoryManiac { get { return InventoryManiac; } }
        ICharacters IProfile.Characters { get { return Characters; } }
        IGoldProducts IProfile.GoldProducts { get { return GoldProducts; } }

        #region Elements

        public static class Constants
        {
            public const int MinRank = 1;
            public const int MaxLevel = 30;
        }
              
        #region Prepare before/after save/load
        /// <summary>
        /// Copies the serialized fields back into the live cells, then lets config, both
        /// inventories and the characters do the same. Links between objects are not resolved here;
        /// PrepareLinksAfterLoading must follow once all objects exist.
        /// </summary>
        public void PrepareAfterLoading()
        {
            _userIdSync.value = s_userId;
            _userNameSync.value = s_userName;
            _goldSync.value = s_gold;

            _config.PrepareAfterLoading();

            _inventorySurvivor.PrepareAfterLoading();
            _inventoryManiac.PrepareAfterLoading();
            _characters.PrepareAfterLoading();
        }

        /// <summary>
        /// Second pass after loading or syncing. Characters look up their config by id in the
        /// profile config, so _config must be assigned before this runs.
        /// </summary>
        public void PrepareLinksAfterLoading(Profile profile)
        {
            _config.PrepareLinksAfterLoading();

            _inventorySurvivor.PrepareLinksAfterLoading(profile);
            _inventoryManiac.PrepareLinksAfterLoading(profile);
            _characters.PrepareLinksAfterLoading(profile);
        }

        /// <summary>
        /// Mirror of PrepareAfterLoading: live values go into the serialized fields of the profile
        /// and of each child model.
        /// </summary>
        public void PrepareBeforeSaving()
        {
           
            s_userId = _userIdSync.value;
            s_userName = _userNameSync.value;
            s_gold = _goldSync.value;

            _inventorySurvivor.PrepareBeforeSaving();
            _inventoryManiac.PrepareBeforeSaving();
            _characters.PrepareBeforeSaving();
            _config.PrepareBeforeSaving();
        }
        #endregion

        #endregion


        /// <summary>
        /// Holds the current profile; null before the first OnSync and after Dispose.
        /// </summary>
        private static readonly Cell<IProfile> _inst = new Cell<IProfile>();
        public static ICell<IProfile> Inst { get { return _inst; } }

        /// <summary>
        /// Reuses the current instance, or builds a new one when there is none or it is not a
        /// Profile. The config is taken from Data.Config.Inst on every sync, but it is filled from
        /// the server state only while it is not yet loaded.
        /// </summary>
        public static void OnSync(StateMain state)
        {
            var profile = _inst.value as Profile ?? new Profile();
            profile._config = Data.Config.Inst;
            if (state.Config != null && !profile.Config.loaded)
            {
                profile.Config.OnSync(state.Config);
            }

            // User data is applied only when the state carries a user; otherwise the id, gold and
            // inventories keep their previous values.
            if (state.User != null)
            {
                profile._userIdSync.value = (int)state.User.Id;
                profile._userNameSync.value = state.User.Name;
                profile._goldSync.value = state.User.Gold;
                profile._dailyGold = state.User.DailyGold;

                profile.InventorySurvivor.OnSync(state.User.ItemsSurvivor);
                profile.InventoryManiac.OnSync(state.User.ItemsManiac);

                profile.Characters.OnSync(state.User.Characters);
            }

            // Gold offers are replaced only when the server sends some. An empty list keeps the
            // old offers instead of clearing them, and only offers priced in Rub are kept.
            if (state.GoldPrices.Count > 0)
            {
                profile.GoldProducts.Products.Clear();
                foreach (var stateGold in state.GoldPrices)
                {
                    if (stateGold.Currency == Currency.Rub)
                    {
                        profile.GoldProducts.Products.Add(new GoldProduct(stateGold.Id, stateGold.Gold, stateGold.Bonus, stateGold.Price, stateGold.Currency));
                    }
                }
                PurchaseDataCollector.CollectDataStatic(profile);
            }

            // Runs after the user data, so characters added by this sync get their configs
            // resolved too.
            profile.PrepareLinksAfterLoading(profile);

            // Set only when empty; later syncs update the object that Inst already holds.
            if (_inst.value == null)
            {
                _inst.value = profile;
            }

            // Saves after every sync, so OnSyncStream listeners are notified only after the file
            // is written.
            SaveProfile(profile);

            profile._onSyncStream.Send();
        }
        #region Disable/Block UI, Transaction
        /// <summary>
        /// Counts running transactions that block the UI. UIBlocked is true while the count is
        /// above zero, so two overlapping moves keep the UI blocked until both have ended.
        /// </summary>
        readonly Cell<int> _blocksCounts = new Cell<int>();
        ICell<bool> _uiBlocked;
        public ICell<bool> UIBlocked { get { return _uiBlocked ?? (_uiBlocked = _blocksCounts.Map((count) => count > 0)); } }
        /// <summary>
        /// Next transaction id, starting at 1 and increased by each Start, so ids rise in start
        /// order; Failed relies on this to find later transactions.
        /// </summary>
        uint _transactionCounter = 1;
        /// <summary>
        /// Scratch stack for Failed. Later transactions are gathered first and discarded
        /// afterwards, because Discard removes from _transactions, which cannot change while it is
        /// being enumerated.
        /// </summary>
        readonly Stack<ITransaction> _discardStack = new Stack<ITransaction>();
        readonly List<ITransaction> _transactions = new List<ITransaction>();
        /// <summary>
        /// Called with the id of a finished server call. An unknown id, such as one already
        /// discarded by an earlier failure, is ignored.
        /// </summary>
        public void OnSuccessedTransaction(uint id)
        {
            var transaction = _transactions.Find((trans) => trans.Id == id);
            if (transaction == null)
            {
                //Error
                return;
            }
            transaction.Success();
        }
        public void OnFailedTransaction(uint id)
        {
            var transaction = _transactions.Find((trans) => trans.Id == id);
            if (transaction == null)
            {
                //Error
                return;
            }
            transaction.Failed();
        }
        /// <summary>
        /// Describes one kind of transaction: the API call to make, the success and failure
        /// callbacks, and whether it blocks the UI. One instance serves every transaction of that
        /// kind.
        /// </summary>
        class TransactionConfig<TParams>
        {
            Profile _profile;
            Func<uint, TParams, IApiCallProcess> _apiCallInvoke;
            Action<TParams> _onSuccess;
            Action<TParams> _onFailed;
            public bool BlocksUI { get; private set; }
            public TransactionConfig(Profile profile, bool blocksUI, Func<uint, TParams, IApiCallProcess> apiCallInvoke, Action<TParams> onSuccess, Action<TParams> onFailed)
            {
                _profile = profile;
                BlocksUI = blocksUI;
                _apiCallInvoke = apiCallInvoke;
                _onSuccess = onSuccess;
                _onFailed = onFailed;
            }
            /// <summary>
            /// Takes the next id, starts the API call with it, counts a UI block if needed and
            /// registers the transaction as unfinished; it stays in _transactions until Success or
            /// Failed ends it.
            /// </summary>
            public IDisposable Start(TParams paramerters)
            {
                var id = _profile._transactionCounter++;
                var apiCallProcess = _apiCallInvoke(id, paramerters);
                var transaction = new Transaction(config: this, paramerters: paramerters, apiCallProcess: apiCallProcess, id: id);
                if (BlocksUI)
                {
                    _profile._blocksCounts.value += 1;
                }
                _profile._transactions.Add(transaction);
                return transaction;
            }            
            public class Transaction : ITransaction, IDisposable
            {
                TransactionConfig<TParams> _config;
                IApiCallProcess _apiCallProcess;
                TParams _params;
                IDisposable _apiCallDisposedListener;
                public Transaction(TransactionConfig<TParams> config, TParams paramerters, IApiCallProcess apiCallProcess, uint id)
                {
                    Id = id;
                    _config = config;
                    _params = paramerters;
                    _apiCallProcess = apiCallProcess;
                    // A disposed API call process is treated as a failure of this transaction.
                    _apiCallDisposedListener = _apiCallProcess.Disposed.Bind((bool disposed) =>
                    {
                        if (disposed)
                            Failed();
                    }, Priority.P0);
                }
                public bool Disposed { get; private set; }
                public uint Id { get; private set; }
                /// <summary>
                /// The Disposed flag releases the UI block only once. The listener is detached
                /// before the call process is disposed, so disposing the process does not report a
                /// failure back into this transaction.
                /// </summary>
                public void Dispose()
                {
                    if (Disposed)
                    {
                        return;
                    }
                    Disposed = true;
                    if (_config.BlocksUI)
                    {
                        _config._profile._blocksCounts.value -= 1;
                    }
                    if (_apiCallDisposedListener != null)
                    {
                        _apiCallDisposedListener.Dispose();
                        _apiCallDisposedListener = null;
                    }
                    _apiCallProcess.Dispose();
                    _apiCallProcess = null;
                    _config = null;
                }
                /// <summary>
                /// Runs the failure callback so local changes are undone, then drops the
                /// transaction from the unfinished list and disposes it.
                /// </summary>
                public void Discard()
                {
                    _config._onFailed(_params);
                    _config._profile._transactions.Remove(this);
                    Dispose();
                }
                /// <summary>
                /// A failure also discards every transaction started after this one. They are
                /// pushed in list order, so with 3, 4 and 5 pending and 3 failing, 5 is popped and
                /// undone before 4, and 3 goes last; undoing swaps from newest to oldest restores
                /// the slots step by step.
                /// </summary>
                public void Failed()
                {
                    foreach (var t in _config._profile._transactions)
                    {
                        if (t.Id > Id)
                        {
                            _config._profile._discardStack.Push(t);
                        }
                    }
                    while (_config._profile._discardStack.Count > 0)
                    {
                        var t = _config._profile._discardStack.Pop();
                        t.Discard();
                    }
                    Discard();
                }
                /// <summary>
                /// Runs the success callback, then removes and disposes the transaction without
                /// undoing anything.
                /// </summary>
                public void Success()
                {
                    _config._onSuccess(_params);
                    _config._profile._transactions.Remove(this);
                    Dispose();
                }
            }
        }
        TransactionConfig<MoveItem> __moveItem;
        /// <summary>
        /// Created on first use; move requests block the UI and go through
        /// RestClient.Inst.CallMoveItem.
        /// </summary>
        TransactionConfig<MoveItem> _moveItem { get { return __moveItem ?? (__moveItem = new TransactionConfig<MoveItem>(profile: this, blocksUI: true, 
            apiCallInvoke: RestClient.Inst.CallMoveItem, onSuccess: MoveItemOnSuccess, onFailed: MoveItemOnFailed)); } }

        /// <summary>
        /// Changes the slots locally at once, then asks the server. Returns false without any
        /// change when a slot or its source cell is missing. Items with the same id are merged into
        /// the target; anything else is swapped.
        /// </summary>
        public bool RequestMoveItem(Role role, IItemSlot from, IItemSlot to, Action onDiscard = null)
        {
            if (from == null || to == null)
            {
                return false;
            }
            if (from.Object == null)
            {
                return false;
            }
            var fromModel = (ProfileModel.ItemSlot)from;
            var toModel = (ProfileModel.ItemSlot)to;

            // Join: for example 3 of item 12 dropped onto 2 of item 12 leaves 5 in the target and
            // empties the source.
            if (fromModel.Object.value != null && toModel.Object.value != null && fromModel.Object.value.Id == toModel.Object.value.Id)//Join items
            {
                toModel.Object.value.Count.value += fromModel.Object.value.Count.value;
                fromModel.Object.value.Count.value = 0;
                fromModel.Object.value = null;
            }
            else//Exange items
            {
                var change = toModel.Object.value;
                toModel.Object.value = fromModel.Object.value;
                fromModel.Object.value = change;
            }

            // Slots without a character are sent with the role's inventory index: a survivor
            // moving from the survivor inventory to a slot of character 7 sends CharBegin 0 and
            // CharEnd 7.
            var charOut = role != Role.Survivor ? ManiacInventoryIndex : SurvivorInventoryIndex;
            _moveItem.Start(new MoveItem()
            {
                SlotBegin = from.Id,
                SlotEnd = to.Id,
                CharBegin = from.Character != null ? from.Character.Id : charOut,
                CharEnd = to.Character != null ? to.Character.Id : charOut,
            });
            return true;
        }

        private void MoveItemOnSuccess(MoveItem msg)
        {
            Debug.Log("Move Item Success");

            _writeToDisk = true;
        }

        /// <summary>
        /// Rolls back by finding both slots again from the indexes and slot ids in the message and
        /// swapping their contents.
        /// </summary>
        private void MoveItemOnFailed(MoveItem msg)
        {
            Debug.Log("Move Item Failed");

            var beginInventory = GetInventory(msg.CharBegin);
            var endInventory = GetInventory(msg.CharEnd);

            var beginModel = beginInventory.Elements[msg.SlotBegin];
            var endModel = endInventory.Elements[msg.SlotEnd];
            var temp = beginModel.Object.value;
            beginModel.Object.value = endModel.Object.value;
            endModel.Object.value = temp;
        }

        /// <summary>
        /// Maps a message index back to an inventory. Any index other than the two role indexes
        /// must be the id of a character present in Characters.
        /// </summary>
        private ProfileModel.Inventory GetInventory(int index)
        {
            switch (index)
            {
                case SurvivorInventoryIndex:
                    return InventorySurvivor;
                case ManiacInventoryIndex:
                    return InventoryManiac;
                default:
                    return Characters.Elements[index].Inventory;
            }
        }
        #endregion

        #region Gold

        /// <summary>
        /// Overwrites the server part of Gold; the local difference stays, so Gold shows the new
        /// value plus that difference.
        /// </summary>
        public void ChangeGold(int current)
        {
            _goldSync.value = current;
        }
        #endregion
        #region Characters

        /// <summary>
        /// Select active character
        /// </summary>
        public void SelectManiac(ICharacter character)
        {
            Characters.SelectManiac(character);
        }
        public void SelectSurvivor(ICharacter character)
        {
            Characters.SelectSurvivor(character);
        }
        
        #endregion
    }
}
