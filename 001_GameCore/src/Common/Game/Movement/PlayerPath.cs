/*
 * Keeps a player's remaining waypoints as a singly linked queue: Add appends at the tail,
 * GetPointAndStep removes from the head, and GetLast reads the tail without removing it. Nodes
 * come from and return to one static pool shared by every path, so a cleared path's nodes are
 * reused by later paths.
 */
using System.Collections.Generic;
using GameCore.Data;

namespace GameCore.Common.Game.Movement
{
    public class PlayerPath
    {
        protected class Node
        {
            public Point point;
            public Node next;

            public static class NodePool
            {
                /// <summary>
                /// Access is locked because the pool is static and shared; a new node is created
                /// only when the pool is empty.
                /// </summary>
                public static Node Get()
                {
                    lock (sync)
                    {
                        if (_pool.Count > 0)
                        {
                            return _pool.Pop();
                        }
                        return new Node();
                    }
                }

                public static void Return(Node node)
                {
                    lock (sync)
                    {
                        node.next = null;
                        _pool.Push(node);
                    }
                }

                private static readonly object sync = new object();
                private static readonly Stack<Node> _pool = new Stack<Node>();
            }
        }

        private Node _current;
        private Node _last;

        public bool IsEmpty
        {
            get { return _current == null; }
        }

        /// <summary>
        /// Returns Empty when nothing is left; taking the final point also drops _last, so GetLast
        /// then returns Empty.
        /// </summary>
        public Point GetPointAndStep()
        {
            if (IsEmpty) return Point.Empty;
            var point = _current.point;
            _current = _current.next;
            if (IsEmpty) _last = null;
            return point;
        }

        public Point GetLast()
        {
            return _last != null ? _last.point : Point.Empty;
        }
		
		public void Add(Point point)
		{
			var node = Node.NodePool.Get();
			node.point = point;

			if (IsEmpty)
			{
				_current = node;
				_last = node;
			}
			else
			{
				_last.next = node;
				_last = node;
			}
		}

        /// <summary>
        /// Each node goes back to the pool with its link cut, so pooled nodes never point into a
        /// live path.
        /// </summary>
        public void Clear()
        {
            while (_current != null)
            {
                var next = _current.next;
                Node.NodePool.Return(_current);
                _current = next;
            }
            _last = null;
        }
    }
}
