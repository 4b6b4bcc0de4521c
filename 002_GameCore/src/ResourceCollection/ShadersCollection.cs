/*
 * Exposes an inspector-assigned colored shader and gray shader from the component next to
 * MainResourcesCollection, looked up on each access.
 */
using UnityEngine;

namespace ResourceCollection {
    public class ShadersCollection : MonoBehaviour {
        public Shader shaderColored;
        public Shader shaderGray;

		public static ShadersCollection inst {
            get {
                return MainResourcesCollection.inst.GetComponent<ShadersCollection>();
            }
		}
	}
}
