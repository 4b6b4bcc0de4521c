using System;

namespace GameCore.Data.MapObjects
{
    /// <summary>
    /// A stunned survivor is put into a free cage (Lock). The cage stays locked while its
    /// prisoner is stunned or locked, and frees itself when the prisoner leaves those states
    /// (freed, dead or gone).
    /// </summary>
    [Serializable]
    public class Cage : MapObject
    {
        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<bool> locked = new GameInstanceState<bool>(GameInstanceStatePhase.Normal);

        [NonSerialized]
        private IDisposable _prisonerState;

        public override GameInstanceType GetInstanceType() => GameInstanceType.Cage;

        /// <summary>
        /// Locks the cage and moves the player into it. Used on the server; clients follow through
        /// the locked state and the TeleportEvent.
        /// </summary>
        public void Lock(PlayerObject player)
        {
            Release();

            var position = Position.value;
            player.PlayerMovement.Teleport(position);
            player.position.value = position;

            // Bound to the state the prisoner is in now: a fourth stun kills the survivor before
            // the cage is chosen, and a prisoner who is already dead leaves the cage free.
            _prisonerState = player.state.Bind(state =>
            {
                locked.value = state == PlayerState.Stunned || state == PlayerState.Locked;
                if (locked.value) return;
                // The points his client sent while he was held lead back to where he was caught.
                player.PlayerRelay.PositionBuffer.Clear();
                Release();
            });
            if (!locked.value) Release();
        }

        private void Release()
        {
            if (_prisonerState == null) return;
            _prisonerState.Dispose();
            _prisonerState = null;
        }

        public override void Dispose()
        {
            if (Disposed) return;

            Release();

            base.Dispose();
        }
    }
}
