using System;
using GameCore.Tools;

namespace GameCore.Data
{
    /// <summary>
    /// Turns a growing quantity (seconds of fear, heal progress) into chance events. Each time
    /// value has grown by step, the chance is rolled once; on success the subscriber is called
    /// with the player and value drops to resetValue, so a negative resetValue keeps the next
    /// event away for a while. Without a subscriber nothing is rolled.
    /// </summary>
    public class ProgressTracker
    {
        private readonly PlayerObject _player;
        private readonly GameRandom _random;
        private readonly ICell<float> _chance;
        private readonly float _step;
        private readonly float _resetValue;
        private Action<PlayerObject> _subscriber;
        private float _value;

        public ProgressTracker(PlayerObject player, GameRandom random, ICell<float> chance, float step,
            float resetValue = 0f)
        {
            _player = player;
            _random = random;
            _chance = chance;
            _step = step;
            _resetValue = resetValue;
        }

        public float value
        {
            get { return _value; }
            set
            {
                _value = value;
                while (_value >= _step)
                {
                    _value -= _step;
                    if (_subscriber == null) continue;
                    if (_random.GetRandomFromRange(0f, 1f) < _chance.value)
                    {
                        _value = _resetValue;
                        _subscriber(_player);
                    }
                }
            }
        }

        public void Subscribe(Action<PlayerObject> subscriber)
        {
            _subscriber = subscriber;
        }

        public void Unsubscribe()
        {
            _subscriber = null;
        }
    }
}
