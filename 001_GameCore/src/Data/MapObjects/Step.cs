using System;
using GameCore.Tools;

namespace GameCore.Data.MapObjects
{
    /// <summary>
    /// A footprint left by a player. It is a GameInstance so that the AI can check whether it is
    /// seen; it is never added to the level. time is how long it is still shown.
    /// </summary>
    public class Step : GameInstance
    {
        public PlayerObject player;
        public PlayerState state;
        public short rotation;
        public bool flip;
        public float time;

        private Cell<Point> _position = new Cell<Point>();

        public Point position
        {
            get { return _position.value; }
            set { _position.value = value; }
        }

        public override ICell<Point> Position => _position;

        public override Point GetPosition() => _position.value;

        public override void Dispose()
        {
            if (Disposed) return;

            player = null;
            _position.DisposeSafe(ref _position);

            base.Dispose();
        }
    }
}
