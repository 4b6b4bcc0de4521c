/*
 * Holds inspector-filled character entries, each with a name, numeric id and description. A static
 * accessor caches the component of the object named "ResourceCollection".
 */
using System.Collections.Generic;
using UnityEngine;

namespace ResourceCollection {
    public class CharcaterDescription : MonoBehaviour {
        public List<DescriptionChar> chars = new List<DescriptionChar>();

        private static CharcaterDescription instace;

        public static CharcaterDescription Instance {
            get {
                if (instace == null) {
                    instace = GameObject.Find("ResourceCollection").GetComponent<CharcaterDescription>();
                }
                return instace;
            }
        }

        /// <summary>
        /// Returns the first entry whose id matches, or null when none does.
        /// </summary>
        public DescriptionChar GetCharInfoToId(int id) {
            return chars.Find(character => character.id == id);
        }

        [System.Serializable]
        public class DescriptionChar {
            public string name;
            public int id;
            public string description;
        }
    }
}
