using System.Collections.Generic;
using UnityEngine;

namespace Galvaro.Tools
{
    /// <summary>
    /// Hands out copies of prefab made under this object. A copy is free again once it has been
    /// switched off (the users switch it off when its animation ends), and is then handed out again
    /// before any new copy is made.
    /// </summary>
    public class SimpleObjectPool : MonoBehaviour
    {
        public GameObject prefab;

        readonly List<GameObject> objects = new List<GameObject>();

        /// <summary>
        /// A free copy, switched on.
        /// </summary>
        public GameObject GetObject()
        {
            // Copies destroyed from outside are forgotten.
            objects.RemoveAll(obj => obj == null);
            foreach (var obj in objects)
            {
                if (!obj.activeSelf)
                {
                    obj.SetActive(true);
                    return obj;
                }
            }
            var newObj = NGUITools.AddChild(gameObject, prefab);
            newObj.SetActive(true);
            objects.Add(newObj);
            return newObj;
        }
    }
}
