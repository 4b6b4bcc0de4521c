/*
 * Drives a flash overlay. Create spawns a marker 3 units above the ground at a point and sets its
 * power from the local player's distance to that point. The component then ramps the UI flash
 * sprite's alpha up to that power and back down, and destroys its object once alpha falls below
 * zero.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Common.Game;
using GameCore.UI.Map;
using GameCore.UI.Prefab;

namespace GameCore.Tools.Physic {
    public class Flashlight : MonoBehaviour
    {
        public float power;
        public bool isStunned;
    
        UI2DSprite flashbang;

        float deltaIntensity;
        float targetIntensity;
        float decreaseModifier;

        public static void Create(Data.Point at)
        {
            var newObject = PrefabObject.InstantiatePrefab("Flashbang");
            var flashlight = newObject.AddComponent<Flashlight>();
            // Full strength at distance 0, falling to zero at 15 or more; 6 units gives 0.6.
            flashlight.power = Mathf.Clamp((1f - LevelController.me.Distance(at) / 15f), 0, 1);
            flashlight.isStunned = LevelController.me.stunned.value;

            newObject.transform.localScale = Vector3.one * 0.3f;
            newObject.transform.position = GeomUtils.HeightRaycast(at) + Vector3.up * 3.0f;
        }

        void Start()
        {
            flashbang = UIMap.inst.flashbang;
            flashbang.alpha = 0;
            deltaIntensity = 20;
            targetIntensity = 1 * power;
            decreaseModifier = isStunned ? -0.01f : -0.2f;
        }

        void FixedUpdate()
        {
            if (flashbang.alpha < 0)
            {
                Destroy(gameObject);
                return;
            }

            if (flashbang.alpha > targetIntensity)
            {
                // Multiplying by the negative modifier turns the rise into a fall. The rate of 20
                // becomes -4 per second normally, or -0.2 when stunned, so a fade from 0.5 takes
                // 0.125 or 2.5 seconds.
                deltaIntensity *= decreaseModifier;
                flashbang.alpha = targetIntensity;
            }
            flashbang.alpha += deltaIntensity * Time.deltaTime;
        }
    }
}
