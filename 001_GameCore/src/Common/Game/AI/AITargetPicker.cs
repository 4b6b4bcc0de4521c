/*
 * Picks one object at random from a supplied collection, among those that pass a condition, with
 * weights that favour objects closer to the player. The collection getter is called afresh on
 * every HasTarget or GetRandom call, so results follow the collection's current contents.
 * GetRandom reuses the same scratch lists and totals on each call. An empty result yields the
 * type's default.
 */
using System;
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.AI
{
	public class AITargetPicker<T> : IDisposable where T : GameInstance
	{
		private PlayerObject _player;

		private Func<IEnumerable<T>> _collectionGetter;
		private Func<T, bool> _condition;
		private Func<float, float, float> _randomFunc;

		private List<T> _objects = new List<T>();
		private List<float> _distances = new List<float>();
		private List<float> _weights = new List<float>();

		private int _index;
		private float _totalDistance;
		private float _totalWeight;
		private float _temp;

		public AITargetPicker(PlayerObject player, Func<IEnumerable<T>> collectionGetter, Func<T, bool> condition, Func<float, float, float> randomFunc)
		{
			_player = player;
			_collectionGetter = collectionGetter;
			_condition = condition;
			_randomFunc = randomFunc;
		}

		public bool HasTarget()
		{
			foreach (var obj in  _collectionGetter())
			{
				if (_condition(obj)) return true;
			}
			return false;
		}

		public T GetRandom()
		{
			_objects.Clear();
			_distances.Clear();
			_weights.Clear();

			_temp = _totalWeight = _totalDistance = _index = 0;

			foreach (var obj in  _collectionGetter())
			{
				if (!_condition(obj)) continue;
				_objects.Add(obj);
				_temp = obj.Position.value.Distance(_player.position.value);
				_totalDistance += _temp;
				_distances.Add(_temp);
			}

			if (_objects.Count == 0) return default(T); 

			foreach (var dist in _distances)
			{
				// The weight is the total distance divided by the object's own distance, so
				// weights are inversely proportional to distance: distances 2 and 6 give a total
				// of 8 and weights 4 and 1.33.
				_temp = _totalDistance / dist;
				_totalWeight += _temp;
				_weights.Add(_temp);
			}

			_temp = _randomFunc(0, _totalWeight);

			// Subtracts each weight from the roll until it reaches zero or below; e.g. roll 4.5
			// against weights 4 and 1.33 leaves 0.5 after the first and stops at index 1.
			foreach (var weight in _weights)
			{
				_temp -= weight;
				if (_temp <= 0) break;
				_index += 1;
			}

			// If rounding lets the roll outlast every weight, the loop never breaks and the index
			// is clamped to the last object.
			_index = _index < _objects.Count ? _index : _objects.Count - 1; 

			return _objects[_index];
		}

		#region IDisposable implementation
		public bool Disposed { get; private set; }
		public void Dispose()
		{
			if (Disposed) return;
			Disposed = true;
			
			_player = null;
			_collectionGetter = null;
			_condition = null;
			_randomFunc = null;

			_objects.ClearSafe(ref _objects);
			_distances.ClearSafe(ref _distances);
			_weights.ClearSafe(ref _weights);
		}
		#endregion
	}
}
