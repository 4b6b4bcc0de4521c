/*
 * Holds a player's four networked item slots and the reactive state built on them: whether any
 * slot is empty, which item is selected for auto-cast, and which nearby drop the player may pick.
 * Each slot cell serializes its item as an instance id and resolves ids back through the level's
 * drop objects. On the server, AddItem and UseItem change the slots and may report the change to
 * the game host. Start binds the drop-pick cell so that a pickable drop is sent to the level's
 * collect stream, and it runs coroutines for the cell graph and for group cooldowns. Dispose tears
 * the cells down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using static GameCore.Net.Rest.Server.Game.Types;
using GameCore.Tools;
using UnityEngine;
namespace GameCore.Common.Game.Items
{
	public class PlayerItems : GameInstanceStateComplex, IEnumerable<BaseItem>
	{
		private Cell<IDropStatus> availableDropResult = new Cell<IDropStatus>();
		/// <summary>
		/// Seconds between UpdateGraph refreshes, used only on the server.
		/// </summary>
		private const float GraphUpdatePeriod = 0.3f;
		public ItemGroupCooldowns GroupCooldowns = new ItemGroupCooldowns();
		/// <summary>
		/// Cache of the per-interface carrier cell lists built by GetPropertyCarriers, keyed by
		/// interface type.
		/// </summary>
		private Dictionary<Type, object> _propertyCarriers = new Dictionary<Type, object>();
		public CellsGraph UpdateGraph = new CellsGraph();
		public Stream<BaseItem, GameInstance> UseItemStream = new Stream<BaseItem, GameInstance>();
		/// <summary>
		/// Package item classes.
		/// </summary>
		static List<Type> _types = new List<Type>();
		private ICell<bool> _carrierCanPickDrop;
		private ICell<IDropStatus> _availableDropFunc;
		private ICell<IDropStatus> _availableDrop;
		private BaseItemAbility _autoCastAbility;
		private BaseItem _autoCastItem;

		#region slots

		public GameInstanceStateCustom<BaseItem, int> _slot1Item,
			_slot2Item,
			_slot3Item,
			_slot4Item;

		private List<Cell<BaseItem>> __slots;
		private List<ICell<BaseItem>> __iSlots;
		private ICell<bool> _hasEmptySlot;

		#endregion

		public static IEnumerable<Type> AllItemTypes
		{
			get { return _types; }
		}

		/// <summary>
		/// Scans BaseItem's assembly once and keeps each concrete class whose BaseType chain
		/// reaches BaseItem. The loop climbs until it hits BaseItem or null, and null means the
		/// type is unrelated.
		/// </summary>
		static PlayerItems()
		{
			foreach (var t in typeof (BaseItem).Assembly.GetTypes())
			{
				if (!t.IsClass)
					continue;
				if (t.IsAbstract) continue;
				if (t.IsInterface) continue;
				var parentType = t;
				while (parentType != null && parentType != typeof (BaseItem))
				{
					parentType = parentType.BaseType;
				}
				if (parentType != null)
					_types.Add(t);
			}
		}

		ICell<bool> carrierCanPickDrop
		{
			get
			{
				// Built lazily. The cell is false while the player is Dead, Locked, Stunned or
				// Escaped, and true in any other state.
				return _carrierCanPickDrop ??
				       (_carrierCanPickDrop = Player.state.Map((PlayerState state) =>
				       {
					       if (Player.state.value == PlayerState.Dead ||
					           Player.state.value == PlayerState.Locked ||
					           Player.state.value == PlayerState.Stunned ||
					           Player.state.value == PlayerState.Escaped)
						       return false;
					       return true;
				       }));
			}
		}

		protected ICell<IDropStatus> availableDrop
		{
			get
			{
				// Passes the current drop status through only while the carrier can pick.
				// Otherwise it yields null, which OnDropCanBePicked ignores.
				return _availableDrop ??
				       (_availableDrop =
					       availableDropResult
						       .Merge(carrierCanPickDrop,
						              (IDropStatus status, bool can) =>
						              {
							              if (!can) return null;
							              return status;
						              }));
			}
		}

		/// <summary>
		/// Both slot lists are cached on first read, so each captures whatever the four slot fields
		/// hold at that moment, in slot order.
		/// </summary>
		public List<Cell<BaseItem>> slots
		{
			get
			{
				return __slots ?? (__slots = new List<Cell<BaseItem>>
				{
					_slot1Item,
					_slot2Item,
					_slot3Item,
					_slot4Item,
				});
			}
		}

		private List<ICell<BaseItem>> _iSlots
		{
			get
			{
				return __iSlots ?? (__iSlots = new List<ICell<BaseItem>>
				{
					_slot1Item,
					_slot2Item,
					_slot3Item,
					_slot4Item,
				});
			}
		}

		public PlayerObject Player { get; private set; }

		public bool IsServer
		{
			get { return Player.isServer; }
		}

		public bool IsLocal
		{
			get { return Player.isLocal; }
		}

		public bool IsRemote
		{
			get { return Player.isRemote; }
		}

		public ICell<bool> HasEmptySlotCell
		{
			get
			{
				// True while any of the four slots is empty. Unlike GetEmptySlot, this cell does
				// not limit the check by PlayerProperties.slots.
				return _hasEmptySlot ?? (_hasEmptySlot = CellReactiveApi.Merge<BaseItem, bool>(
				                                               slots =>
				                                               {
					                                               foreach (var iSlot in slots)
					                                               {
						                                               if (iSlot.value == null)
							                                               return true;
					                                               }
					                                               return false;
				                                               }, _iSlots));
			}
		}

		/// <summary>
		/// Records the item and its ability as the auto-cast pair and points the ability's
		/// ItemSource at the item. UnselectItemAsAutoCast reverses each of these steps.
		/// </summary>
		void SelectItemAsAutocast(BaseItem item)
		{
			_autoCastAbility = item.Ability;
			_autoCastItem = item;
			_autoCastAbility.ItemSource.value = _autoCastItem;
			item.SelectedAsAutoCastItem.value = true;
		}

		/// <summary>
		/// Requires an item to be selected, so callers check _autoCastItem first.
		/// </summary>
		void UnselectItemAsAutoCast()
		{
			_autoCastItem.SelectedAsAutoCastItem.value = false;
			_autoCastItem = null;
			_autoCastAbility.ItemSource.value = null;
			_autoCastAbility = null;
		}

		/// <summary>
		/// Triggers generic item - finds ability and start.
		/// </summary>
		/// <param name="item">Item.</param>
		public void TriggerItem(BaseItem item, bool unselectIfSame = true)
		{
			if ((item == null) || !item.Usable)
				return;
			// Auto-cast items toggle. Triggering the item that is already selected unselects it,
			// and triggering any other auto-cast item replaces the selection.
			if (item.AutoCast)
			{
				if (item == _autoCastItem)
				{
					if (_autoCastItem != null) UnselectItemAsAutoCast();
				}
				else
				{
					if (_autoCastItem != null) UnselectItemAsAutoCast();
					if (item != null) SelectItemAsAutocast(item);
				}
			}
			else
			{
				// A non-auto-cast item is applied on the client, and ItemSource is set so the
				// ability can compute AvailableTargetStatus for this item. If there is no valid
				// target, the source is cleared again and nothing starts.
				item.ApplyClient();
				var ability = item.Ability;
				ability.ItemSource.value = item;
				var targetStatus = item.Ability.AvailableTargetStatus.value;
				if (targetStatus == null)
				{
					ability.ItemSource.value = null;
					return;
				}
		
				
				Player.PlayerAbilities.StartAbilityImmediately(ability, targetStatus.Target, item.DropObject);
			}
		}

		protected override void PreInit()
		{
			// Each slot syncs its item as an instance id, with 0 meaning empty, and resolves ids
			// back to items through the level.
			_slot1Item = new GameInstanceStateCustom<BaseItem, int>(ConvertItemRefToInstanceId, ConvertInstaceIdToItemRef);
			_slot2Item = new GameInstanceStateCustom<BaseItem, int>(ConvertItemRefToInstanceId, ConvertInstaceIdToItemRef);
			_slot3Item = new GameInstanceStateCustom<BaseItem, int>(ConvertItemRefToInstanceId, ConvertInstaceIdToItemRef);
			_slot4Item = new GameInstanceStateCustom<BaseItem, int>(ConvertItemRefToInstanceId, ConvertInstaceIdToItemRef);
			_iSlots.ForEach(slot =>
			 {
				 // When a slot loses the auto-cast item, the auto-cast pair is dropped so the
				 // ability no longer points at an item that has left the slot.
				 slot.BindHistoric((prevItem, item) =>
				 {
					 if (prevItem != item)
					 {
						 if (prevItem != null)
						 {
							 if (_autoCastItem == prevItem)
							 {
								 _autoCastItem = null;
								 _autoCastAbility.ItemSource.value = null;
								 _autoCastAbility = null;
							 }
						 }
					 }
				 }, Priority.ASAP);

			 });
		}

		public PlayerItems(PlayerObject player) : base(GameInstanceStatePhase.Normal)
		{
			Player = player;
			foreach (var slot in this.slots)
			{
				// Only the local player updates carrier: the removed item loses its carrier and
				// the new item gets this player. The early return skips the empty-to-empty case.
				slot.BindHistoric((lastItem, newItem) =>
				{
					if (!IsLocal) return;
					if ((lastItem == newItem) && (newItem == null)) return;

					if (lastItem != null)
						lastItem.carrier.value = null;
					if (newItem != null)
					{
						newItem.carrier.value = Player;
					}
				}, Priority.ASAP).AddTo(Player.tails);
			}

		}

		public void Start()
		{
			// On the server, this binds drop picking and refreshes UpdateGraph every 0.3 s. Both
			// server and client then tick group cooldowns on each update.
			if (IsServer)
			{
				availableDrop.Bind(OnDropCanBePicked, Priority.ASAP).AddTo(Player.tails);
				Player.level.scheduler.StartCoroutine(UpdateGraphCoro(GraphUpdatePeriod));
				GroupCooldowns.InitServer();
			}
			else
			{
				GroupCooldowns.InitClient();
			}
			Player.level.scheduler.StartCoroutine(UpdateGroupCooldowns());
		}

		public bool HasItem(BaseItem queryItem)
		{
			foreach (var item in this)
			{
				if (item == queryItem)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Builds, once per interface type, one cell per slot that exposes the slot's item as
		/// TPropertyInterface (null when the item does not implement it) and tracks that
		/// interface's cell properties. Later calls return the cached list.
		/// </summary>
		public IEnumerable<ICell<TPropertyInterface>> GetPropertyCarriers<TPropertyInterface>() where TPropertyInterface : class, IPropertyCarrier
		{
			if (!_propertyCarriers.ContainsKey(typeof (TPropertyInterface)))
			{
				var carriers = new List<ICell<TPropertyInterface>>();
				foreach (var slot in _iSlots)
				{
					carriers.Add(slot.MapWithDeepCells(item => item as TPropertyInterface, PropertyUtils.GetInterfacesCellProperties<TPropertyInterface>(Player.level)));
				}
				_propertyCarriers.Add(typeof (TPropertyInterface), carriers);
			}
			return _propertyCarriers[typeof (TPropertyInterface)] as IEnumerable<ICell<TPropertyInterface>>;
		}

		public bool AddItem(BaseItem item)
		{
			// Runs on the server only. An item of the exact same type stacks onto the held one, so
			// 2 added to 3 gives 5. Otherwise the item takes the first empty slot allowed by
			// PlayerProperties.slots, and the method returns false when there is none.
			if (!Player.isServer)
				return false;

			var foundItem = GetItemOfType(item.GetType());
			
			
			if (foundItem != null)
			{
				SendAddItem(item.item.id, item.count.value);
				foundItem.count.value += item.count.value;
				return true;
			}

			var slot = GetEmptySlot();
			if (slot == null)
				return false;
			item.carrier.value = Player;
			SendAddItem(item.item.id, item.count.value);
			slot.value = item;
			return true;
		}

		public BaseItem GetItemOfType(Type type)
		{
			for (var i = 0; i < slots.Count; i++)
			{
				var item = slots[i].value;
				// Matches the exact runtime type only, so subclasses do not match.
				if ((item == null) || (item.GetType() != type)) continue;
				return item;
			}
			return null;
		}

		public BaseItem GetItemOfType<T>()
		{
			return GetItemOfType(typeof (T));
		}

		public bool HasEmptySlot()
		{
			foreach (var cell in slots)
			{
				if (cell.value == null)
					return true;
			}

			return false;
		}

		Cell<BaseItem> GetEmptySlot()
		{
			// Only the first slotsCount slots can be used. With slotsCount 2, slots 3 and 4 are
			// never returned even when they are empty.
			var slotsCount = Player.PlayerProperties.slots.value;
			foreach (var cell in slots)
			{
				if (slotsCount-- <= 0)
					return null;
				if (cell.value == null)
					return cell;
			}
			return null;
		}

		public void UseItem(BaseItem removeItem)
		{
			// Runs on the server or for bots. A positive free counter is spent instead of
			// reporting the use to the host, and count drops by one either way. For example, free
			// 1 and count 1 become 0 and 0, the slot is cleared, and nothing is sent.
			if (!Player.isServer && !Player.IsBot)
				return;
			if (removeItem.free > 0)
			{
				removeItem.free--;
			}
			else
			{
				SendUseItem(removeItem.item.id);
			}
			removeItem.count.value -= 1;
			foreach (var cell in slots)
			{
				var item = cell.value;
				if (item != removeItem) continue;
				if (removeItem.count.value > 0)
					continue;
				cell.value.carrier.value = null;
				cell.value = null;
			}
		}
		public void SendAddItem(int item, int count)
		{
			Player.level.GameHost.SendAddItem(new AddItem
			{
				UserId = Player.playerData.userId,
				CharId = Player.playerData.characterId,
				ItemId = item,
				Count = count
			});
		}
		private void SendUseItem(int item)
		{
			Player.level.GameHost.SendUseItem(new UseItem()
			{
				UserId = Player.playerData.userId,
				CharId = Player.playerData.characterId,
				ItemId = item,
			});

		}


		public void OnDropSpawned(DropObject drop)
		{
			// Ignored unless the drop allows this player's role. Each accepted drop is chained
			// into _availableDropFunc, which yields the earliest-added drop that can currently be
			// picked, or null. The chain then feeds availableDropResult.
			if (!drop.CanBePickedBy.Contains(Player.data.role.ToFlag()))
				return;
			var status = drop.entity.value.CreateDropStatus(Player);
			if (_availableDropFunc == null)
			{
				_availableDropFunc = status.CanBePicked.Map(can =>
				{
					if (!can)
						return null;
					return status;
				});
			}
			else
			{
				_availableDropFunc = _availableDropFunc
					.Merge(status.CanBePicked,
					       (prev, newCan) =>
					       {
						       if (prev != null) return prev;
						       if (!newCan) return null;
						       return status;
					       });
			}
			availableDropResult.SetInputCell(_availableDropFunc);
		}

		public void AddItem(BaseItem addItem, int slotNumber)
		{
			// Runs on the server only. slotNumber is zero-based, and a number outside 0–3 changes
			// nothing.
			if (!IsServer)
				return;
			var i = 0;
			foreach (var cell in slots)
			{
				if (i++ != slotNumber)
					continue;
				cell.value = addItem;
				addItem.carrier.value = Player;
			}
		}

		int ConvertItemRefToInstanceId(BaseItem item)
		{
			if (item == null) return 0;
			return item.instanceId;
		}

		BaseItem ConvertInstaceIdToItemRef(int instanceId)
		{
			// Resolves the id as a DropObject, takes its item, links the item back to the drop and
			// makes this player its carrier.
			if (instanceId == 0) return null;
			var drop = (DropObject)Player.level.GetTarget(instanceId);
			var item = drop.Item;
			item.DropObject = drop;
			if (item.carrier.value != Player)
			{
				item.carrier.value = Player;
			}
			return item;
		}

		public IEnumerator<BaseItem> GetEnumerator()
		{
			// Yields nothing while the level is disposing. Otherwise it yields all four slot
			// values with nulls included, so HasItem(null) is true whenever a slot is empty.
			if (Player.level.Disposing) yield break;
			yield return _slot1Item.value;
			yield return _slot2Item.value;
			yield return _slot3Item.value;
			yield return _slot4Item.value;
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		protected void OnDropCanBePicked(IDropStatus status)
		{
			// A null status comes from a drop that cannot be picked or from a carrier that cannot
			// pick. A non-null status sends its drop to the level's collect stream.
			if (status == null) return;
            Player.level.dropCollectStream.Send(Player, status.Drop);
        }

		IEnumerator UpdateGraphCoro(float period)
		{
			while (true)
			{
				// Both coroutines stop once either this object or the level is disposed.
				if (Disposed)
					yield break;
				if (Player.level.Disposing) yield break;
				UpdateGraph.Update();
				yield return period.Wait();
			}
		}

		IEnumerator UpdateGroupCooldowns()
		{
			while (true)
			{
				if (Disposed)
					yield break;
				if (Player.level.Disposing) yield break;
				GroupCooldowns.Update(Player.level.timer.deltaTime);
				yield return new WaitForNextUpdateCoro();
			}
		}

		public override void Dispose()
		{
			// A second call returns at once. Cells and caches are released before base.Dispose
			// runs.
			if (Disposed)
				return;
			UpdateGraph.DisposeSafe(ref UpdateGraph);
			_availableDrop.DisposeSafe(ref _availableDrop);
			_availableDropFunc.DisposeSafe(ref _availableDropFunc);
			availableDropResult.DisposeSafe(ref availableDropResult);
			_propertyCarriers.ClearSafe(ref _propertyCarriers);
			_autoCastItem = null;
			_autoCastAbility = null;
			_slot1Item = _slot2Item = _slot3Item = _slot4Item = null;
			__slots.ClearAndDisposeSafe(ref __slots);
			__iSlots.ClearAndDisposeSafe(ref __iSlots);
			_hasEmptySlot.DisposeSafe(ref _hasEmptySlot);
			GroupCooldowns.DisposeSafe(ref GroupCooldowns);
			Player = null;
			base.Dispose();
		}
	}
}
