using System;

namespace GameCore.Data.MapObjects
{
    /// <summary>
    /// Base of the objects placed on the map from the level data (generators, chests, doors,
    /// cages, gates and exits). They stand still at their spawn point and take part in the level's
    /// distance and visibility cells.
    /// </summary>
    [Serializable]
    public abstract class MapObject : GameInstance
    {
        [NonSerialized]
        private ICell<Point> _position;

        /// <summary>
        /// Built on first read from the spawn point, so the spawn point must be set by then.
        /// </summary>
        public override ICell<Point> Position => _position ?? (_position = StaticCell<Point>.Intern(GetPosition()));

        public override bool IsMapObject => true;

        /// <summary>
        /// Progress the actors make in delta seconds, each delta * power / cost * actor power,
        /// where power is the actor's value of the property and cost its configured total. For
        /// example power 2, cost 40, actor power 1 and delta 0.5 give 0.025. Each share is also
        /// passed to onShare with its actor. Without a configured cost nothing progresses.
        /// </summary>
        protected float ActorsProgress(AbilityActors actors, float delta, Action<PlayerObject, float> onShare = null)
        {
            var properties = Config.Inst.CharacterProperties;
            if (!properties.ContainsKey((int) actors.Property)) return 0;
            float cost = properties[(int) actors.Property].total;
            if (cost <= 0) return 0;

            float progress = 0;
            for (int i = 0, cnt = actors.Count; i < cnt; i++)
            {
                var actor = actors[i];
                if (actor == null || actor.PropertyPower == null) continue;
                var share = delta * actor.PropertyPower.value / cost * actor.Power;
                progress += share;
                if (onShare != null) onShare(actor.Player, share);
            }

            return progress;
        }
    }
}
