using UnityEngine;

namespace Particles
{
    /// <summary>
    /// The smoke and sparks of a broken generator: the particle systems under it. Play starts the
    /// ones not yet playing, so it can be called every step while the generator is broken.
    /// </summary>
    public class GeneratorEffectsController : MonoBehaviour
    {
        public void Play()
        {
            foreach (var particles in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (!particles.isPlaying)
                    particles.Play();
            }
        }

        public void Stop()
        {
            foreach (var particles in GetComponentsInChildren<ParticleSystem>(true))
                particles.Stop();
        }
    }
}
