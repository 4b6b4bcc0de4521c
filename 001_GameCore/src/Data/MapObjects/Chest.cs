using System;
using GameCore.Common.Game.Items;

namespace GameCore.Data.MapObjects
{
    /// <summary>
    /// Survivor chests are unlocked by survivors (Unlock, Survivor_unlock), the maniac's chest is
    /// kicked open by the maniac (BreakChest). Either way unlockProgress climbs to 1 on the server
    /// and the chest opens: it first fills its drop with a random common item for its role, then
    /// the level drops the drop at the chest's position.
    /// </summary>
    [Serializable]
    public class Chest : MapObject
    {
        /// <summary>
        /// Whose chest it is, from the level data.
        /// </summary>
        public Role role;

        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<bool> opened = new GameInstanceState<bool>(GameInstanceStatePhase.Normal);

        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.MediumFrequency)]
        public GameInstanceStateProgress unlockProgress = new GameInstanceStateProgress(GameInstanceStatePhase.Normal);

        /// <summary>
        /// Instance id of the chest's drop.
        /// </summary>
        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.MinFrequency)]
        public GameInstanceState<int> drop = new GameInstanceState<int>(GameInstanceStatePhase.Normal);

        [NonSerialized]
        private AbilityActors _unlockActors;

        private AbilityActors unlockActors =>
            _unlockActors ?? (_unlockActors = GetAbilityActors(CharacterPropertyEnum.Survivor_unlock));

        public override GameInstanceType GetInstanceType() => GameInstanceType.Chest;

        /// <summary>
        /// The maniac's hit adds power to the unlock progress.
        /// </summary>
        public void Hit(float power, PlayerObject carrier)
        {
            unlockProgress.value += power;
            CheckOpened();
        }

        public override void Update(float delta)
        {
            if (Disposed) return;
            if (level.Disposing) return;

            base.Update(delta);

            if (!isServer) return;
            if (opened.value) return;

            unlockProgress.value += ActorsProgress(unlockActors, delta);
            CheckOpened();
        }

        private void CheckOpened()
        {
            if (opened.value || unlockProgress.value < 1) return;

            FillDrop();
            opened.value = true;
        }

        /// <summary>
        /// One item from Config.GetRandomItem(role, not rare); a drop that already holds an item
        /// keeps it.
        /// </summary>
        private void FillDrop()
        {
            var dropObject = level.GetTarget(drop.value) as DropObject;
            if (dropObject == null || dropObject.Item != null) return;

            var item = ItemFactory.CreateItem(Config.Inst.GetRandomItem(role, false));
            item.DropObject = dropObject;
            dropObject.count.value = 1;
            dropObject.entity.value = item;
        }

        public override void Dispose()
        {
            if (Disposed) return;

            _unlockActors = null;

            base.Dispose();
        }
    }
}
