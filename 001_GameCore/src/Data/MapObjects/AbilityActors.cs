using System;
using System.Collections.Generic;

namespace GameCore.Data.MapObjects
{
    /// <summary>
    /// The players currently acting on an object through one property, for example everyone
    /// repairing a generator under Survivor_repair. The object reads each actor's property power
    /// to turn them into progress.
    /// </summary>
    public class AbilityActors : IDisposable
    {
        public class Actor
        {
            public PlayerObject Player;
            /// <summary>
            /// The player's value of the property; it belongs to the player's properties and is
            /// not disposed here.
            /// </summary>
            public ICell<float> PropertyPower;
            /// <summary>
            /// Share of the property power this actor contributes; every actor counts in full.
            /// </summary>
            public float Power = 1;
        }

        private List<Actor> _actors = new List<Actor>();

        public CharacterPropertyEnum Property { get; private set; }

        public AbilityActors(CharacterPropertyEnum property)
        {
            Property = property;
        }

        public int Count => _actors.Count;

        public Actor this[int index] => _actors[index];

        /// <summary>
        /// A player already acting is not added twice, so a repeated trigger does not double its
        /// share.
        /// </summary>
        public void AddActor(PlayerObject player)
        {
            for (int i = 0, cnt = _actors.Count; i < cnt; i++)
            {
                if (_actors[i].Player == player) return;
            }

            _actors.Add(new Actor {Player = player, PropertyPower = player.GetProperty(Property)});
        }

        public void RemoveActor(PlayerObject player)
        {
            _actors.RemoveAll(actor => actor.Player == player);
        }

        public void ClearActors()
        {
            _actors.Clear();
        }

        public bool Disposed { get; private set; }

        public void Dispose()
        {
            if (Disposed) return;
            Disposed = true;

            _actors.Clear();
            _actors = null;
        }
    }
}
