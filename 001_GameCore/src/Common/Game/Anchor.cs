/*
 * Becomes active once the player has stayed within a given distance of a reference point for a
 * given time. Moving farther than that distance moves the reference point to the new position,
 * restarts the countdown and deactivates the anchor. Each game tick counts down while it is
 * inactive. Refresh restarts the countdown without moving the reference point.
 */
using System;
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game
{
	public class Anchor : IDisposable
	{
		ConnectionCollector _connections;

		private Point _position;
		private float _timer;
		private float _time;
		private Cell<bool> _active;

		public ICell<bool> Active
		{
			get { return _active; }
		}

		public Anchor(PlayerObject player, float time, float distance)
		{
			_connections = new ConnectionCollector();
			_active = new Cell<bool>();
			_timer = time;
			_position = player.position.value;
			_time = time;

			// Distance is measured from the last reference point, not from the previous position,
			// so slow drift still triggers once it adds up past the distance.
			player.position.ListenUpdates(pos => 
			{
				if (pos.Distance(_position) > distance)
				{
					_position = pos;
					_timer = time;
					_active.value = false;
				}
			}, Priority.High)
			.AddTo(_connections);

			lock (GameTimer.sync)
			{
				GameTimer.tickStream.Listen(Tick, Priority.High)
					.AddTo(_connections);
			}
		}

		void Tick(float delta)
		{
			if(Disposed)
				return;
			// Once active, it stays active until the player moves away or Refresh is called; e.g.
			// with a time of 1 and ticks of 0.4, it activates on the third tick.
			if (!_active.value)
			{
				_timer -= delta;
				if (_timer <= 0)
				{
					_active.value = true;
				}
			}
		}

		public void Refresh()
		{
			_timer = _time;
			_active.value = false;
		}

		#region IDisposable implementation
		public bool Disposed { get; private set; }
		public void Dispose()
		{
			if (Disposed) return;
			Disposed = true;
			
			_active.Dispose();
			_active = null;
			
			_connections.Dispose();
			_connections = null;
		}
		#endregion
	}
}
