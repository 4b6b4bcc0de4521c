using System;
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.Items
{
    /// <summary>
    /// Базовый класс для предметов в игре.
    /// Любой внутриигровой предмет обязан наследоваться от этого класса.
    /// </summary>
    public abstract class BaseItem : DropEntity
    {
        /// <summary>
        /// One lock guards all three static override caches, so clearing and lookup never
        /// interleave across items.
        /// </summary>
        private static object sync = new object();
        /// <summary>
        /// Shared by every item instance and keyed by item type and target, so one validation cell
        /// is built per pair and reused.
        /// </summary>
        private static ItemCellOneTargetOverrides _targetValidationOverride = new ItemCellOneTargetOverrides();
        private static ItemCellOneTargetOverrides _carrierValidationOverride = new ItemCellOneTargetOverrides();
        /// <summary>
        /// Keyed by item type plus both carrier and target, because a distance check depends on the
        /// pair.
        /// </summary>
        private static ItemCellTwoTargetsOverrides _availableDistanceValidationOverride = new ItemCellTwoTargetsOverrides();

        /// <summary>
        /// Очистить кэш переопределений валидаций всех предметов
        /// </summary>
        public static void ClearOverridesCache()
        {
            // Clearing under the same lock as the lookups keeps a half-filled map from being read
            // while another thread adds to it.
            lock (sync)
            {
                _targetValidationOverride.Clear();
                _carrierValidationOverride.Clear();
                _availableDistanceValidationOverride.Clear();
            }
        }

        /// <summary>
        /// Роль, для которой предмет актуален
        /// </summary>
        public Role role;

        /// <summary>
        /// Игрок, у которого находится предмет
        /// </summary>
        public Cell<PlayerObject> carrier = new Cell<PlayerObject>();

        /// <summary>
        /// Фильтр для подбора предметов игроками
        /// </summary>
        public override RoleFlags CanBePickedBy
        {
            // Only players whose role matches this item's role may pick it up.
            get { return role.ToFlag(); }
        }

        /// <summary>
        /// Тип объекта на карте
        /// </summary>
        public override DropEntityTypes Type
        {
            get { return DropEntityTypes.Item; }
        }

        /// <summary>
        /// Количество подобранных объектов
        /// </summary>
        public Cell<int> count
        {
            // Reads through DropObject, so this getter needs DropObject to be set.
            get { return DropObject.count; }
        }
        /// <summary>
        /// Id of instance of item
        /// DropEntity.DropObject.instanceId = DropEntity.instanceId
        /// </summary>
        public short instanceId
        {
            get
            {
                // With no DropObject the id reads as 0 and writes are dropped silently.
                if (DropObject == null)
                    return 0;
                return DropObject.instanceId;
            }
            set
            {
                if (DropObject == null)
                    return;
                DropObject.instanceId = value;
            }
        }

        /// <summary>
        /// Способность, необходимая для работы данного предмета.
        /// </summary>
        public BaseItemAbility Ability
        {
            // Cached per carrier; with no carrier it stays null and is looked up again on the next
            // read, since a null result is not stored.
            get { return _abilityCached ?? (_abilityCached = carrier.value == null ? null : GetAbility(carrier.value)); }
        }

        /// <summary>
        /// Тип предмета
        /// </summary>
        public Type ItemType
        {
            // GetType is cached, so the override caches key on the runtime subclass, not on
            // BaseItem.
            get { return _itemType ?? (_itemType = GetType()); }
        }

        /// <summary>
        /// Предмет выбран для автоматического использования
        /// </summary>
        public Cell<bool> SelectedAsAutoCastItem = new Cell<bool>();

        public virtual bool AutoCast { get { return false; } }

        /// <summary>
        /// Предмет в данный момент можно использовать
        /// </summary>
        public virtual bool Usable { get { return true; } }

        /// <summary>
        /// Follows the whole group cooldown of the carrier; the public cell follows the group's
        /// part value instead.
        /// </summary>
        private Cell<float> _cooldownInternal = new Cell<float>();
        private Cell<float> _cooldownCell = new Cell<float>();

        /// <summary>
        /// Группа кулдауна
        /// </summary>
        public virtual ItemGroupTypes CooldownGroup { get { return ItemGroupTypes.NoCooldown; }}

        /// <summary>
        /// Индикатор того, что предмет переопределит валидации
        /// </summary>
        public virtual bool OverridesTargetValidation { get { return false; } }
        /// <summary>
        /// Индикатор того, что предмет переопределит валидации
        /// </summary>
        public virtual bool OverridesCarrierValidation { get { return false; } }
        /// <summary>
        /// Индикатор того, что предмет переопределит валидации
        /// </summary>
        public virtual bool OverridesAvailableDistance { get { return false; } }
        /// <summary>
        /// Геттер кулдауна для осевшей на предмете группы
        /// </summary>
        public ICell<float> GetCooldown { get { return _cooldownCell; } }

        /// <summary>
        /// Полученные при последующем переприсваивании предмета данные
        /// </summary>
        public ItemData item;
        /// <summary>
        /// Пол бесплатного использования предмета
        /// </summary>
        public int free;
        /// <summary>
        /// Кулдаун на использование предмета
        /// </summary>
        public float cooldown;
        /// <summary>
        /// Длительность действия предмета
        /// </summary>
        public float duration;

        #region Validations

        protected abstract BaseItemAbility GetAbility(PlayerObject carrier);
        private Type _itemType;
        private BaseItemAbility _abilityCached;
        protected ConnectionCollector tails = new ConnectionCollector();
        protected ConnectionCollector carrierTails = new ConnectionCollector();
        #endregion

        #region ItemLogic
        public BaseItem(ItemData data)
        {
            item = data;
            // High priority makes the cooldown cells and the ability cache follow a new carrier
            // before lower-priority listeners react to the change.
            carrier.Bind(OnCarrierChanged, Priority.High).AddTo(tails);
        }

        private void OnCarrierChanged(PlayerObject player)
        {
            // Drops subscriptions made for the previous carrier before any are made for the new
            // one.
            carrierTails.Dispose();
            // The ability belongs to the carrier, so it has to be looked up again after a
            // handover.
            _abilityCached = null;
            if (player == null)
            {
                // Without a carrier the item shows no cooldown at all.
                _cooldownInternal.value = 0;
                _cooldownCell.value = 0;
            }
            else
            {
                // Items in the same cooldown group on one player share these cells, so using one
                // item starts the cooldown of all of them.
                _cooldownInternal.SetInputCell(player.PlayerItems.GroupCooldowns.GetGroupCooldownCell(CooldownGroup));
                _cooldownCell.SetInputCell(player.PlayerItems.GroupCooldowns.GetGroupCooldownPartCell(CooldownGroup));
            }
            // Subclasses run after the cooldown cells are rebound, so they see the new carrier's
            // values.
            OnCarrierChangedInternal(player);
        }

        protected virtual void OnCarrierChangedInternal(PlayerObject player)
        {
        }

        /// <summary>
        /// Метод, вызываемый для активации предмета
        /// Вызывается владельцем
        /// </summary>
        public void Trigger()
        {
            // Only the server sets cooldowns and uses items; on clients this call does nothing.
            if (!isServer)
                return;
            // The cooldown is set before UseItem so that the group is already cooling down while
            // the use runs.
            carrier.value.PlayerItems.GroupCooldowns.SetCooldown(CooldownGroup, cooldown);
            carrier.value.PlayerItems.UseItem(this);
        }
        /// <summary>
        /// Метод, вызывающий применение эффекта на цель.
        /// Вызывается владельцем
        /// </summary>
        public void Apply(PlayerObject target)
        {
            // Effects are applied only on the server.
            if (!isServer)
                return;
            ApplyInternal(target);
        }

        public void ApplyClient()
        {
            // Runs on any side for the current carrier, which may be null.
            ApplyClientInternal(carrier.value);
        }
        protected virtual void ApplyClientInternal(PlayerObject carrier) { }

        /// <summary>
        /// Фактическое применение эффекта к цели
        /// </summary>
        protected virtual void ApplyInternal(PlayerObject target)
        {
            
        }
        #endregion

        #region ItemValidations

        /// <summary>
        /// Переопределение поведения валидации цели
        /// </summary>
        public void OverrideTargetValidation(GameInstance target, Cell<bool> validationCell)
        {
            // Items that keep the default leave validationCell untouched.
            if(!OverridesTargetValidation)
                return;
            ItemCellOneTargetOverrides.CellMap map;
            lock (sync)
            {
                map = _targetValidationOverride.GetCellMap(ItemType, target);
                // The cell is built only on the first request for this type and target; later
                // items of the same type reuse it until ClearOverridesCache.
                if (map.ValidationCell == null)
                {
                    map.ValidationCell = CreateTargetValidation(target);
                }

                // Binds the caller's cell to the shared one, so it follows the current value
                // instead of keeping a copy.
                validationCell.SetInputCell(map.ValidationCell);
            }

        }
        /// <summary>
        /// Переопределение поведения валидации носителя
        /// </summary>
        public void OverrideCarrierValidation(GameInstance carrier, Cell<bool> validationCell)
        {
            if (!OverridesCarrierValidation)
                return;
            ItemCellOneTargetOverrides.CellMap map;
            lock (sync)
            {
                map = _carrierValidationOverride.GetCellMap(ItemType, carrier);
                if (map.ValidationCell == null)
                {
                    map.ValidationCell = CreateCarrierValidationInternal(carrier);
                }

                validationCell.SetInputCell(map.ValidationCell);
            }
        }
        /// <summary>
        /// Переопределение поведения валидации взаимодействия
        /// </summary>
        public void OverrideAvailableDistanceValidation(GameInstance carrier, GameInstance target, Cell<bool> validationCell)
        {
            if(!OverridesAvailableDistance)
                return;
            ItemCellTwoTargetsOverrides.CellMap map;
            lock (sync)
            {
                map = _availableDistanceValidationOverride.GetCellMap(ItemType, carrier, target);
                if (map.ValidationCell == null)
                {
                    map.ValidationCell = CreateAvailableDistanceValidationInternal(carrier, target);
                }

                validationCell.SetInputCell(map.ValidationCell);
            }
        }
        /// <summary>
        /// Метод, задающий внутреннюю валидацию цели для данного предмета
        /// </summary>
        protected virtual ICell<bool> CreateTargetValidation(GameInstance target)
        {
            // By default every override validation is false.
            return StaticCell<bool>.Intern(false);
        }
        /// <summary>
        /// Метод, задающий внутреннюю валидацию носителя для данного предмета
        /// </summary>
        protected virtual ICell<bool> CreateCarrierValidationInternal(GameInstance carrier)
        {
            return StaticCell<bool>.Intern(false);
        }
        /// <summary>
        /// Метод, задающий внутреннюю валидацию взаимодействи для данного предмета
        /// </summary>
        protected virtual ICell<bool> CreateAvailableDistanceValidationInternal(GameInstance carrier, GameInstance target)
        {
            return StaticCell<bool>.Intern(false);
        }
        #endregion

        /// <summary>
        /// Создать статус подбора предмета для игрока
        /// </summary>
        public override IDropStatus CreateDropStatus(PlayerObject player)
        {
            // The status is rebuilt through the player's item update graph.
            return new DropObject.ItemDropStatus(player, DropObject, player.PlayerItems.UpdateGraph);
        }

        /// <summary>
        /// Очистить все данные предмета для возможности его саморазрушения
        /// </summary>
        public override void Dispose()
        {
            // A repeated Dispose returns at once.
            if (Disposed)
                return;
            
            SelectedAsAutoCastItem.DisposeSafe(ref SelectedAsAutoCastItem);
            _cooldownCell.DisposeSafe(ref _cooldownCell);
            _cooldownInternal.DisposeSafe(ref _cooldownInternal);
            carrier.DisposeSafe(ref carrier);
            item = null;
            _itemType = null;
            _abilityCached = null;
            // Removes the instance from the static cell registry so it is not kept alive there
            // after disposal.
            StaticCell<BaseItem>.Remove(this);
            base.Dispose();
        }
    }
}
