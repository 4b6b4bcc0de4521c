/*
 * Exposes inspector-assigned animation curves for jump, wave, semi-wave and line tweens from the
 * component next to MainResourcesCollection, fetched on each access.
 */
using UnityEngine;

namespace ResourceCollection {
    public class TweensCollection : MonoBehaviour {
        public AnimationCurve curveJump;
        public AnimationCurve wave;
        public AnimationCurve semiWave;
        public AnimationCurve line;

        public static TweensCollection inst {
            get {
                return MainResourcesCollection.inst.GetComponent<TweensCollection>();
            }
        }
    }
}
