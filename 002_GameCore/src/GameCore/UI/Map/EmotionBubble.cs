/*
 * Shows a coloured speech bubble with a message that follows the given transform. A coroutine
 * hides it after the given number of seconds. SetTarget fetches the UIFollowTarget lazily, so it
 * works before Init.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore.UI.Common.Gizmos;
using UnityEngine;

namespace GameCore.UI.Map
{
	public class EmotionBubble : MonoBehaviour
	{
		public UI2DSprite bubble;
		public UI2DSprite tail;
		public UILabel label;
		[HideInInspector]
		public UIFollowTarget followTarget;

		public void InitBubble(Color color, string mes, float timeToclouse, Transform target)
		{
			bubble.color = color;
			tail.color = color;
			label.text = mes;
			gameObject.SetActiveSafe(true);
			SetTarget(target);
			// Each call starts its own hide timer, measured from this call.
			StartCoroutine(ClouseBubble(timeToclouse));
		}

		public void SetTarget(Transform targetPosition)
		{
			if (followTarget == null)
				followTarget = GetComponent<UIFollowTarget>();
			followTarget.target = targetPosition;
		}

		public IEnumerator ClouseBubble(float time)
		{
			yield return new WaitForSeconds(time);
			gameObject.SetActiveSafe(false);
		}
	}
}
