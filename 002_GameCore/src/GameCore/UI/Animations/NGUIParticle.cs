/*
 * Gives particle materials the render queue of an NGUI widget's material, so particles sort with
 * the UI. Start hooks the widget's render callback. It then either copies the
 * ParticleSystemRenderer's material or, when parseMaterials is set, gathers materials listed by
 * NGUIParticleMaterial components in this hierarchy. OnRenderCall copies the queue onto the copy
 * or the gathered list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.Animations
{
    public class NGUIParticle : MonoBehaviour
    {
        private UIWidget widget;
        private Material material;

        public bool parseMaterials;
        public List<Material> materialsInParticle = new List<Material>();

        private void Start()
        {
            widget = gameObject.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.onChange = OnChangeCall;
                widget.onRender = OnRenderCall;
            }

            var psr = GetComponent<ParticleSystemRenderer>();
            if (psr != null && psr.material != null)
            {
                // This copy is what receives the widget's renderQueue.
                material = new Material(psr.material);
                psr.material = material;
            }
            else
            {
                if (parseMaterials)
                    ParseMaterials(transform);
            }
        }

        /// <summary>
        /// Recurses through this transform and all its descendants, appending each listed material.
        /// </summary>
        private void ParseMaterials(Transform tr)
        {
            var pMaterial = tr.GetComponent<NGUIParticleMaterial>();
            if (pMaterial != null)
            {
                foreach (var mat in pMaterial.listOfMaterials)
                    materialsInParticle.Add(mat);
            }

            foreach (Transform child in tr)
                ParseMaterials(child);
        }

        private void OnChangeCall()
        {
        }

        private void OnRenderCall(Material mat)
        {
            // The copied material takes priority, and the gathered list is used only when there is
            // no copy.
            if (mat != null && material != null)
                material.renderQueue = mat.renderQueue;
            else if (mat != null && materialsInParticle.Count > 0)
                for (var i = 0; i < materialsInParticle.Count; i++)
                    materialsInParticle[i].renderQueue = mat.renderQueue;
        }
    }
}
