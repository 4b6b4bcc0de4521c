/*
 * Lists materials that NGUIParticle gathers from its hierarchy and re-queues.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.Animations
{
    public class NGUIParticleMaterial : MonoBehaviour
    {
        public List<Material> listOfMaterials = new List<Material>();
    }
}
