/*
 * Replays the animator's Idle state at random intervals of 5 to 20 seconds, rescheduling after
 * each play.
 */
using System;
using GameCore.Common.Game;
using GameCore.Data;
using GameCore.Prefabs;
using UnityEngine;

namespace GameCore.Tools.Animations
{
    public class RandomIdleAnimation : MonoBehaviour
    {
        private Animator animator;

        void Awake()
        {
            animator = GetComponent<Animator>();
            Postpone();
        }

        #region PRIVATE_METHODS

        private void Postpone()
        {
            // Invoked by method name. Animate calls back here, so the chain continues until the
            // animator is null.
            Invoke("Animate", UnityEngine.Random.Range(5f, 20f));

        }

        private void Animate()
        {
            if (animator == null)
                return;
            
            animator.Play("Idle");
            Postpone();
        }

        #endregion

        private void OnDestroy()
        {
            animator = null;
        }
    }
}
