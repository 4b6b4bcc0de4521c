/*
 * Keeps values that each stay valid until an expiry timestamp and exposes the largest still-valid
 * one as Max, ordered by the supplied comparer. SetValue adds or refreshes an entry and recomputes
 * at once. A handler on the timer's time drops expired entries once the clock reaches the earliest
 * expiry. Both paths end in Update, which alone derives Max and the next cleanup time.
 */
using System;
using System.Collections.Generic;
using GameCore.Tools;
using UniRx;

namespace GameCore.Data
{
	public class ValueValidationData<T> : IDisposable
	{
		private ConnectionCollector _connections;

		private GameTimer _timer;

		private Func<T, T, int> _comparer;

		private List<Tuple<uint, T>> _data;

		private List<Tuple<uint, T>> _temp;

		/// <summary>
		/// Earliest expiry among stored entries, or uint.MaxValue when empty so the time handler
		/// skips cleanup.
		/// </summary>
		private uint _nextCleanTimeStamp;

		public T Max { get; private set; }

		public ValueValidationData(GameTimer timer, Func<T, T, int> comparer)
		{
			this._timer = timer;
			this._comparer = comparer;
			this._connections = new ConnectionCollector();
			this._data = new List<Tuple<uint, T>>();
			this._temp = new List<Tuple<uint, T>>();
			this._timer.time.OnChanged(delegate
			{
				uint timeInMiliseconds = timer.timeInMiliseconds;
				if (timeInMiliseconds >= this._nextCleanTimeStamp)
				{
					this._temp.Clear();
					foreach (Tuple<uint, T> datum in this._data)
					{
						// Entries expiring exactly now are dropped: at time 500, an entry expiring
						// at 500 goes.
						if (datum.Item1 > timeInMiliseconds)
						{
							this._temp.Add(datum);
						}
					}
					this._data.Clear();
					this._data.AddRange(this._temp);
					this.Update();
				}
			}, Priority.Post).AddTo(this._connections);
		}

		private void Update()
		{
			if (this._data.Count == 0)
			{
				this.Max = default(T);
				this._nextCleanTimeStamp = uint.MaxValue;
				return;
			}
			Tuple<uint, T> tuple = this._data[0];
			uint earliestExpiry = tuple.Item1;
			T max = tuple.Item2;
			foreach (Tuple<uint, T> datum in this._data)
			{
				if (datum.Item1 < earliestExpiry)
				{
					earliestExpiry = datum.Item1;
				}
				// Example: 5 expiring at 1000 and 8 at 500 give Max 8 and next cleanup 500; at
				// time 500, Max becomes 5.
				if (this._comparer(datum.Item2, max) > 0)
				{
					max = datum.Item2;
				}
			}
			this._nextCleanTimeStamp = earliestExpiry;
			this.Max = max;
		}

		public void SetValue(T value, uint expireTimeStamp)
		{
			if (this._data.Count > 0)
			{
				int index = 0;
				int matchIndex = -1;
				foreach (Tuple<uint, T> datum in this._data)
				{
					if (datum.Item2.Equals(value))
					{
						matchIndex = index;
						break;
					}
					index++;
				}
				// Removing the equal value first makes a repeated SetValue replace its expiry
				// instead of adding a second entry.
				if (matchIndex >= 0)
				{
					this._data.RemoveAt(matchIndex);
				}
			}
			this._data.Add(new Tuple<uint, T>(expireTimeStamp, value));
			this.Update();
		}

		public bool Disposed
        {
			get;
			private set;
        }

		public void Dispose()
        {
			// Repeated calls return early.
			if (Disposed)
				return;
			Disposed = true;
			_connections.Dispose();
			_connections = null;
			_timer = null;
			_comparer = null;
			_data.Clear();
			_data = null;
			_temp.Clear();
			_temp = null;
		}
	}
}
