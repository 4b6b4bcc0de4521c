/*
 * Builds a hanging chain of linkPrefab copies under this object, replacing any children it had.
 * The first link is kinematic and anchors the chain, and each later link is tied to the one before
 * it with a FixedJoint.
 */
using UnityEngine;

namespace GameCore.Tools
{
    public class ChainGenerator : MonoBehaviour
    {
        public Rigidbody linkPrefab;
        public int length = 10;
        public float scale = 1;

        void Awake()
        {
            Generate();
        }

        public void Generate()
        {
            var objects = new System.Collections.Generic.List<GameObject>();
            // Children are collected first so the transform's child list does not change while it
            // is being walked.
            foreach (Transform child in transform)
                objects.Add(child.gameObject);
            objects.ForEach(o => DestroyImmediate(o));

            const float shift = 0.45f;
            Rigidbody prev = null;
            for (var i = 0; i < length; i++)
            {
                var link = Instantiate(linkPrefab, this.transform);
                // Links step down 0.45 per index times scale, so index 3 at scale 2 sits 2.7 below
                // the parent. Odd indices yaw 90 degrees, so neighbouring links alternate.
                link.transform.localPosition = Vector3.down * shift * i * scale;
                link.transform.rotation = Quaternion.Euler(0, i % 2 != 0 ? 90 : 0, 0);
                link.transform.localScale *= scale;

                if (prev != null)
                {
                    var joint = link.gameObject.AddComponent<FixedJoint>();
                    joint.connectedBody = prev;
                }
                else
                {
                    link.isKinematic = true;
                }
                prev = link;
            }
        }
    }
}
