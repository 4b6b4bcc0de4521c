/*
 * Lazily creates one flying and one hit animation instance under this object from two
 * inspector-assigned prefab references, and caches them. Each Init call instantiates its prefab on
 * first use and returns that same object afterwards.
 */
using GameCore.UI.Prefab;
using UnityEngine;

namespace GameCore.Common.Game.Objects {
	public class ItemAnimateController : MonoBehaviour {
		[SerializeField] private PrefabObject flyingAnimation;
		[SerializeField] private PrefabObject hitAnimation;

		/// <summary>
		/// The Init methods read the prefab's id, so callers can check these flags before asking
		/// for an animation.
		/// </summary>
		public bool FlyingAnimationIsNull {
			get { return flyingAnimation == null; }
		}

		public bool HitAnimationIsNull {
			get { return hitAnimation == null; }
		}

		private GameObject flyAnim;
		private GameObject hitAnim;

		public GameObject InitFlyingAnimation() {
			if (flyAnim != null) {
				return flyAnim;
			}
			flyAnim = InitAnim(flyingAnimation.id);
			return flyAnim;

		}

		public GameObject InitHitAnimation() {
			if (hitAnim != null) {
				return hitAnim;
			}
			hitAnim = InitAnim(hitAnimation.id);
			hitAnim.SetActiveSafe(true);
			return hitAnim;

		}

		private GameObject InitAnim(string id) {
			var anim = PrefabObject.InstantiatePrefab(id, null);
			// Reparenting keeps the world position, so the local position is then reset to put the
			// animation on this object's origin.
			anim.transform.parent = transform;
			anim.SetActiveSafe(true);
			anim.transform.localPosition = Vector3.zero;
			return anim;
		}
	}
}
