/*
 * Maps each prefab id to one instance per controller and toggles particle emission on the
 * instance's direct children. An instance is created only on an activating call, so deactivating a
 * controller that has none only adds an empty prefab entry. The instance is instantiated under the
 * controller's transform.
 */
using GameCore;
using GameCore.Common.Game.Controller;
using GameCore.UI.Prefab;
using System.Collections.Generic;
using UnityEngine;

public class VisualEffectSetter : MonoBehaviour
{
    public static Dictionary<string, EffectSetter> dictOfEffects = new Dictionary<string, EffectSetter>();
    public class EffectSetter
    {
        public Dictionary<MoveController, Transform> dictOfEffectsMain = new Dictionary<MoveController, Transform>();      
    }

    public static void SetEffectState(string prefabId, MoveController chControl, bool isActive)
    {
        if (chControl == null)
        {
            Debug.LogError("chControl == null");
            return;
        }

        if (!dictOfEffects.ContainsKey(prefabId))
        {            
            dictOfEffects.Add(prefabId, new EffectSetter());
        }

        if (!dictOfEffects[prefabId].dictOfEffectsMain.ContainsKey(chControl))
        {
            if (isActive)
            {
                // Created only when activating; when isActive is false the next call finds no
                // entry and changes nothing.
                var go = PrefabObject.InstantiatePrefabTransfromPrepare(prefabId, chControl.transform);
                dictOfEffects[prefabId].dictOfEffectsMain.Add(chControl, go.transform);
            }
        }         
        SetParticlesState(dictOfEffects[prefabId].dictOfEffectsMain, chControl, isActive);
    }    
    
    private static void SetParticlesState(Dictionary<MoveController, Transform> dict, MoveController ch, bool isActive)
    {
        if (dict.ContainsKey(ch))
        {
            // Keeps the root active even when turning emission off, so particles already emitted
            // can finish.
            dict[ch].gameObject.SetActiveSafe(true);
            // Iterates only direct children; a ParticleSystem on the root or on deeper descendants
            // is not touched.
            foreach(Transform tr in dict[ch])
            {
                var ps = tr.GetComponent<ParticleSystem>();
                if (ps != null)
                {
                    ps.enableEmission = isActive;
                }
            }
        }    
    }    
}
