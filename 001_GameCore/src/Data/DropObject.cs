using System;
using GameCore.Common.Game.Items;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Data
{
    /// <summary>
    /// Something lying on the map, or held in a player's slot, that a player can pick up (entity).
    /// The server drops it at a position, after appearTime seconds it can be picked up, and
    /// collected marks it taken.
    /// </summary>
    [Serializable]
    public class DropObject : GameInstance
    {
        /// <summary>
        /// A player within this distance of an uncollected drop picks it up.
        /// </summary>
        public const float PickDistance = 1.5f;

        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<Point> position = new GameInstanceState<Point>(GameInstanceStatePhase.Pre);

        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<bool> collected = new GameInstanceState<bool>(GameInstanceStatePhase.Normal);

        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.MediumFrequency)]
        public GameInstanceState<int> count = new GameInstanceState<int>(GameInstanceStatePhase.Normal);

        /// <summary>
        /// Seconds until a fresh drop can be picked up; counts down on the server.
        /// </summary>
        [NonSerialized]
        public Cell<float> appearTime = new Cell<float>();

        /// <summary>
        /// The item lying here. It travels as the item's config id: clients build the item when
        /// they create the drop (GameInstanceFactory, from the instance subtype) or when the id
        /// changes, as when a chest fills its drop. It is sent with collected, so the item is
        /// there by the time a client shows the drop.
        /// </summary>
        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceStateCustom<BaseItem, int> entity;

        public BaseItem Item => entity.value;

        public RoleFlags CanBePickedBy => entity.value != null ? entity.value.CanBePickedBy : RoleFlags.None;

        public override ICell<Point> Position => position;

        public override GameInstanceState<Point> PositionState => position;

        public override Point GetPosition() => position.value;

        protected override void PreInit()
        {
            entity = new GameInstanceStateCustom<BaseItem, int>(ItemToId, IdToItem, GameInstanceStatePhase.Pre);
        }

        int ItemToId(BaseItem item)
        {
            return item != null ? item.item.id : 0;
        }

        /// <summary>
        /// Keeps the item already here when the id is the same, so the one built from the create
        /// info (with its free uses) stays.
        /// </summary>
        BaseItem IdToItem(int id)
        {
            if (id == 0) return null;
            if (entity.value != null && entity.value.item.id == id) return entity.value;

            var item = ItemFactory.CreateItem(Config.Inst.Items[id]);
            item.DropObject = this;
            return item;
        }

        public override GameInstanceType GetInstanceType() => GameInstanceType.Drop;

        /// <summary>
        /// The item's config id, 0 for anything else; with GetInstanceCount (the item's free uses)
        /// it is what ItemFactory needs to rebuild the item on a client.
        /// </summary>
        public override int GetInstanceSubType() => Item != null ? Item.item.id : 0;

        public override int GetInstanceCount() => Item != null ? Item.free : 0;

        /// <summary>
        /// 1 once collected, so the AI treats a collected drop as complete.
        /// </summary>
        public override float GetState() => collected.value ? 1 : 0;

        public override void Update(float delta)
        {
            if (Disposed) return;
            if (level.Disposing) return;

            base.Update(delta);

            if (!isServer) return;
            if (appearTime.value > 0)
                appearTime.value = Math.Max(0, appearTime.value - delta);
        }

        public override void Dispose()
        {
            if (Disposed) return;

            appearTime.DisposeSafe(ref appearTime);

            base.Dispose();
        }

        /// <summary>
        /// Whether a player can pick up an item drop now: it lies uncollected, has appeared, and
        /// the player stands within PickDistance of it. The cells update in the given graph.
        /// </summary>
        public class ItemDropStatus : IDropStatus
        {
            private ICell<bool> _available;
            private ICell<bool> _inRange;
            private ICell<bool> _canBePicked;

            public DropObject Drop { get; private set; }

            public ICell<bool> CanBePicked => _canBePicked;

            public ItemDropStatus(PlayerObject player, DropObject drop, CellsGraph graph)
            {
                Drop = drop;
                _available = drop.collected.MergeInGraph(graph, drop.appearTime,
                    (collected, appearTime) => !collected && appearTime <= 0);
                _inRange = player.Position.MergeInGraph(graph, drop.position,
                    (playerPosition, dropPosition) => playerPosition.Distance(dropPosition) <= PickDistance);
                _canBePicked = _available.MergeInGraph(graph, _inRange, (available, inRange) => available && inRange);
            }

            public bool Disposed { get; private set; }

            public void Dispose()
            {
                if (Disposed) return;
                Disposed = true;

                _canBePicked.DisposeSafe(ref _canBePicked);
                _inRange.DisposeSafe(ref _inRange);
                _available.DisposeSafe(ref _available);
                Drop = null;
            }
        }
    }
}
