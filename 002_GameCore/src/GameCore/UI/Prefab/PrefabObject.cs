using UnityEngine;

namespace GameCore.UI.Prefab
{
    /// <summary>
    /// Names a prefab of PrefabCollection by its id, so a component can point at a prefab to be
    /// made later; the static methods make copies of a prefab by id.
    /// </summary>
    public class PrefabObject : MonoBehaviour
    {
        public string id;

        /// <summary>
        /// A copy of the prefab under parent (at the top of the scene for null), keeping the
        /// prefab's own local position, rotation and scale.
        /// </summary>
        public static GameObject InstantiatePrefab(string id, Transform parent = null)
        {
            return Instantiate(PrefabCollection.GetPrefab(id), parent);
        }

        /// <summary>
        /// A copy of the prefab placed exactly on parent: local position and rotation zero, scale
        /// one.
        /// </summary>
        public static GameObject InstantiatePrefabTransfromPrepare(string id, Transform parent)
        {
            var obj = InstantiatePrefab(id, parent);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localEulerAngles = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            return obj;
        }
    }
}
