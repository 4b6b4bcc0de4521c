/*
 * Init activates the drop visual and enables the component; destroyed records that Unity has
 * destroyed it.
 */
using UnityEngine;

namespace GameCore.UI.Map
{
	public class DropView : MonoBehaviour
	{
		public SpriteRenderer glow;
		public Transform item;
		private bool inited = false;
		public bool destroyed = false;
		
		public void Init()
		{
			gameObject.SetActiveSafe(true);
			enabled = true;
		}

		private void OnDestroy()
		{
			destroyed = true;
		}
	}
}
