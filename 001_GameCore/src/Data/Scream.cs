/*
 * Pooled record of a scream event: the player, the scream type and a position. A shared pool
 * guarded by a lock supplies instances in Create and takes them back in Return. The notification
 * property turns the event into a minimap notification.
 */
using System.Collections.Generic;

namespace GameCore.Data
{
    public class Scream
    {
        private static object sync = new object();
        private static Stack<Scream> _pool = new Stack<Scream>();

        /// <summary>
        /// Reuses a pooled instance when there is one and overwrites all three fields, so no old
        /// data carries over.
        /// </summary>
        public static Scream Create(PlayerObject player, ScreamType type, Point position)
        {
            lock (sync)
            {
                if (_pool.Count == 0)
                    return new Scream(player, type, position);
                
                var scream = _pool.Pop();
                scream.player = player;
                scream.type = type;
                scream.position = position;
                return scream;
            }
        }
        
        public PlayerObject player;
        public Point position;
        public ScreamType type;

        private Scream(PlayerObject player, ScreamType type, Point position)
        {
            this.player = player;
            this.type = type;
            this.position = position;
        }

        /// <summary>
        /// Clears only the player reference; the instance must not be used after it goes back to
        /// the pool.
        /// </summary>
        public void Return()
        {
            lock (sync)
            {
                player = null;
                _pool.Push(this);
            }
        }
        
        /// <summary>
        /// Builds a new notification on each read. Fear maps to ScreamFear; every other type maps
        /// to ScreamPain.
        /// </summary>
        public MinimapNotification notification
        {
            get {
                // Target is the current player field, which is null once the scream has been
                // returned. The text uses the same Fear check as the event type.
                return new MinimapNotification {
                        minimapEvent = type == ScreamType.Fear ? MinimapEvent.ScreamFear : MinimapEvent.ScreamPain,
                        target = player,
                        position =  position,
                        text = string.Format("Кто-то {0}", type == ScreamType.Fear ? "кричит от страха" : "вопит от боли")
                    };
            }
        }
    }
}
