/*
 * Maps a value linearly from one range onto another and clamps to the ends outside the input
 * range.
 */
using UnityEngine;

namespace GameCore.Tools
{
    public class MathUtils : MonoBehaviour
    {
        public static float FloatLerp(float val, float min, float max)
        {
            return FloatLerp(val, min, max, 0.0f, 1.0f);
        }

        public static float FloatLerp(float val, float min, float max, float minResult, float maxResult)
        {
            float result = 0.0f;

            if (val > max)
            {
                result = maxResult;
            }
            else if (val < min)
            {
                result = minResult;
            }
            else
            {
                // Example: val 5 in 0..10 mapped onto 0..100 gives 0 + 0.5 * 100 = 50. The shorter
                // overload maps onto 0..1.
                result = minResult + (((val - min) / (max - min)) * (maxResult - minResult));
            }

            return result;
        }
    }
}
