using GameCore.Data.MapObjects;
using GameCore.Data.Pools;
using UnityEngine;

namespace GameCore.Prefabs
{
    /// <summary>
    /// One footprint on the ground, reused from the pool: a sprite that shows the step it is given
    /// while the step's time lasts, fading out over its last second. Hide gives it back to the
    /// pool.
    /// </summary>
    public class StepPoolObject : PoolObject<StepPoolObject>
    {
        public GameObject gameObject;
        public SpriteRenderer sprite;
        public Step step;

        protected override void Init()
        {
            gameObject = new GameObject("Step");
            sprite = gameObject.AddComponent<SpriteRenderer>();
        }

        /// <summary>
        /// Alpha 0 switches the footprint off, anything above shows it.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            var color = sprite.color;
            color.a = alpha;
            sprite.color = color;
            gameObject.SetActive(alpha > 0f);
        }

        public void CheckVisibility()
        {
            SetAlpha(Mathf.Clamp01(step.time));
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            step = null;
            Unlock();
        }
    }
}
