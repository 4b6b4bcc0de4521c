/*
 * Shows footprint markers from pooled objects and removes them once their step data expires.
 * CreateStep places each marker on the ground under the step and picks its sprite from the player
 * state. Update hides markers whose step time has fallen to zero or below, and Clear drops them
 * all at once.
 */
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Data.Pools;
using GameCore.Tools;
using UnityEngine;

namespace GameCore.Prefabs
{
    public class Steps : MonoBehaviour
    {
        public GameObject prefab;
        public Sprite step_green;
        public Sprite step_red;
        public Transform parent;

        private readonly List<StepPoolObject> _clearList = new List<StepPoolObject>();

        private readonly List<StepPoolObject> steps = new List<StepPoolObject>();

        public void CreateStep(GameCore.Data.MapObjects.Step stepObj)
        {
            // Steps that have already expired get no marker.
            if (stepObj.time <= 0) return;
            var isReady = stepObj.state == PlayerState.Normal;
            var step = PoolObject<StepPoolObject>.FromPool();
            // Placed at the ground height found under the step position, lifted 0.03 units.
            step.gameObject.transform.position = GeomUtils.HeightRaycast(stepObj.position, default(Point)) + Vector3.up * 0.03f;
            step.gameObject.transform.rotation = Quaternion.AngleAxis(stepObj.rotation, Vector3.up);
            step.step = stepObj;
            // Green is used for any state other than Normal.
            step.sprite.sprite = !isReady ? step_green : step_red;
            step.sprite.flipX = stepObj.flip;
            steps.Add(step);
            // Lock here pairs with Unlock in Clear. Expiry in Update uses Hide instead.
            step.Lock();
            step.SetAlpha(1);
        }

        public void CheckVisibility()
        {
            for (var i = 0; i < steps.Count; i++)
                steps[i].CheckVisibility();
        }

        public void Clear()
        {
            foreach(var step in steps)
            {
                step.gameObject.SetActive(false);
                step.Unlock();
            }
            steps.Clear();
        }

        private void Update()
        {
            // Expired markers are gathered first and removed in a second pass, so steps is not
            // changed while it is being walked. _clearList is reused each frame.
            _clearList.Clear();
            for (var i = 0; i < steps.Count; i++)
            {
                var step = steps[i];
                if (step.step.time > 0) continue;
                _clearList.Add(step);
            }
            for (var i = 0; i < _clearList.Count; i++)
            {
                var step = _clearList[i];
                step.Hide();
                steps.Remove(step);
            }
        }
    }
}
