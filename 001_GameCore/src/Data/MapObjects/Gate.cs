using System;
using GameCore.Tools;

namespace GameCore.Data.MapObjects
{
    /// <summary>
    /// Survivors open it once the power is on (OpenGate, Survivor_open_gate); the maniac knocks
    /// the progress back (BreakGate). When openProgress reaches 1 the gate opens for good, and the
    /// level activates the exit nearest to it.
    /// </summary>
    [Serializable]
    public class Gate : MapObject
    {
        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<bool> opened = new GameInstanceState<bool>(GameInstanceStatePhase.Normal);

        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.MediumFrequency)]
        public GameInstanceStateProgress openProgress = new GameInstanceStateProgress(GameInstanceStatePhase.Normal);

        /// <summary>
        /// Sent by OpenGate when a survivor starts opening the gate.
        /// </summary>
        [NonSerialized]
        public EmptyStream openStartStream = new EmptyStream();

        [NonSerialized]
        private AbilityActors _openActors;

        private AbilityActors openActors =>
            _openActors ?? (_openActors = GetAbilityActors(CharacterPropertyEnum.Survivor_open_gate));

        public override GameInstanceType GetInstanceType() => GameInstanceType.Gate;

        /// <summary>
        /// The maniac's hit takes power off the open progress.
        /// </summary>
        public void Hit(float power, PlayerObject carrier)
        {
            openProgress.value -= power;
        }

        public override void Update(float delta)
        {
            if (Disposed) return;
            if (level.Disposing) return;

            base.Update(delta);

            if (!isServer) return;
            if (opened.value) return;

            openProgress.value += ActorsProgress(openActors, delta);
            if (openProgress.value >= 1)
                opened.value = true;
        }

        public override void Dispose()
        {
            if (Disposed) return;

            _openActors = null;
            openStartStream.DisposeSafe(ref openStartStream);

            base.Dispose();
        }
    }
}
