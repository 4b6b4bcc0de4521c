/*
 * Batches a player's experience gains into chunks for display. Each change of the synced
 * experience value adds the difference to a buffer. Ticks send the buffer on the player's exp
 * stream once it is large enough and a minimum period has passed, or in any case after a longer
 * wait. Each send empties the buffer and restarts the timer.
 */
using System;
using GameCore.Data;
using GameCore.Tools;
using ZergRush.ReactiveCore;

namespace GameCore.Common.Game.Stats
{
    public class ExpVisualizer : IDisposable
    {
        public int ExpBuffer;
        public Stream<int> ExpVisualStream;
        
        public int MinExpToSend = 5;
        public int MaxExpToSend = 20;
        public float MinPeriodToSend = 1.0f;
        public float ExtraPeriodToSend = 2.0f;
        private float _timer;

        public void Init(PlayerObject player)
        {
            ExpVisualStream = player.expStream;
            lock (GameTimer.sync)
            {
                GameTimer.tickStream.Listen(Tick).AddTo(player.tails);
            }
            
            player.PlayerStats.expSync.BindHistoric((expOld, expNew) => {
                if (Disposed) return;
                if(ExpVisualStream == null) return;
                ExpBuffer += expNew - expOld;
            }).AddTo(player.tails);
            
            _timer = MinPeriodToSend;
        }

        void Tick(float deltaTime)
        {
            if (Disposed) return;         
            if (ExpVisualStream == null) return;
            if (ExpBuffer <= 0) return;
            
            _timer -= deltaTime;

            // With defaults, 5 or more buffered exp is sent once 1 s has passed, while a smaller
            // positive buffer waits until the timer reaches -2, i.e. 3 s; the timer only runs
            // while the buffer is positive.
            if (ExpBuffer >= MinExpToSend && _timer <= 0 || _timer <= -ExtraPeriodToSend)
                SendExp();
        }

        public void SendExp()
        {
            if (Disposed) return;
            if (ExpBuffer <= 0) return;
            if (ExpVisualStream == null) return;
            
            ExpVisualStream.Send(ExpBuffer);
            ExpBuffer = 0;
            _timer = MinPeriodToSend;
        }

        public bool Disposed { get; private set; }
        public void Dispose()
        {
            if (Disposed) return;
            Disposed = true;
            
            ExpVisualStream = null;
        }
    }
}
