/*
 * Exposes this transform's world position as a 2D Point, dropping the height.
 */
using UnityEngine;

namespace GameCore.Tools.Physic
{
    public class AnchorPoint : MonoBehaviour
    {
        public Data.Point position { get { return GeomUtils.ConvertTopDownTo2D(transform.position); } }
    }
}
