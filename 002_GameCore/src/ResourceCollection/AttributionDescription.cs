/*
 * Holds inspector-filled lists of name and description pairs, one for maniacs and one for
 * survivors. A static accessor finds the object named "ResourceCollection" on first use and caches
 * its component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ResourceCollection {
    public class AttributionDescription : MonoBehaviour {
        public List<Description> maniacAttribution = new List<Description>();
        public List<Description> survivorAttribution = new List<Description>();

        private static AttributionDescription instace;



        public static AttributionDescription Instace {
            get {
                if (instace == null) {
                    instace = GameObject.Find("ResourceCollection").GetComponent<AttributionDescription>();
                }
                return instace;
            }
        }

        [System.Serializable]
        public class Description {
            public string name;
            public string description;

            /// <summary>
            /// Lets entries be built in code as well as in the inspector.
            /// </summary>
            public Description(string _name, string _description) {
                name = _name;
                description = _description;
            }
        }
    }
}
