/*
 * Tracks a stunned player's recovery toward ending the stun. State changes are watched on every
 * side: becoming stunned zeroes progress and turns Recovering on, and leaving that state turns it
 * off. On the server only, each tick adds progress at the recover speed divided by the recover
 * cost. Reaching 1 cancels the stunned effect and resets progress. Start needs the level to hold
 * at least one maniac, and after Dispose ticks no longer act.
 */
using System;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Tools;
using ZergRush.ReactiveCore;

namespace GameCore.Common.Game
{
    public class PlayerRecover : IDisposable
    {
        public bool IsServer => Player.isServer;
        public bool IsLocal => Player.isLocal;
        public bool IsRemote => Player.isRemote;
        public GameInstanceState<float> RecoverProgress => Player.recoverProgress;
        public Cell<bool> Recovering = new Cell<bool>();

        public const float DistanceToManiacToRecover = 5.0f;
        PlayerObject _maniac;
        public PlayerObject Player;
        private ICell<float> _recoverSpeed;
        private float _recoverCost;

        public PlayerRecover(PlayerObject player)
        {
            Player = player;
        }

        public void Start()
        {
            // Only the first maniac in the level is used for the proximity check.
            _maniac = Player.level.maniacs[0];
            _recoverSpeed = Player.PlayerProperties.GetProperty(CharacterPropertyEnum.Survivor_recover);
            // If the config has no entry for it the cost is 0, and the progress step below divides
            // by zero.
            _recoverCost = Config.Inst.CharacterProperties.ContainsKey((int) CharacterPropertyEnum.Survivor_recover) ? Config.Inst.CharacterProperties[(int) CharacterPropertyEnum.Survivor_recover].total : 0f;
            Player.state.BindHistoric(OnStateChanged).AddTo(Player.tails);
            if (IsServer)
            {
                lock (GameTimer.sync)
                {
                    GameTimer.tickStream.Listen(OnTick).AddTo(Player.tails);
                }
            }
        }
        void OnStateChanged(PlayerState prevState, PlayerState state)
        {
            if (prevState == state) return;

            if (prevState == PlayerState.Stunned)
            {
                Recovering.value = false;
            }
            if (state == PlayerState.Stunned)
            {
                // Each new stun starts from zero, so partial progress from an earlier stun never
                // carries over.
                RecoverProgress.value = 0;
                Recovering.value = true;
            }
        }

        void OnTick(float delta)
        {
            if (Disposed) return;
            if (Recovering.value == false) return;
            if (Player == null || Player.position == null || _maniac == null) return;
            // Progress freezes, without resetting, while the maniac is this close.
            if (Player.position.value.Distance(_maniac.position.value) < DistanceToManiacToRecover) return;
            // Example: speed 2, cost 10 and a 0.1 s tick add 0.02 per tick, so the stun clears
            // after about 5 s with the maniac away.
            var val = RecoverProgress.value + delta * _recoverSpeed.value / _recoverCost;
            if (val >= 1)
            {
                Player.PlayerEffects.CancelEffect<StunnedEffect>();
                RecoverProgress.value = 0;
            }
            else
                RecoverProgress.value = val;
        }

        public bool Disposed { get; private set; }
        public void Dispose()
        {
            if (Disposed) return;
            Disposed = true;
            _maniac = null;
            Player = null;
        }
    }
}
