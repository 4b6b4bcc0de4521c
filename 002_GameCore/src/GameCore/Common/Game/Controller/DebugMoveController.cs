/*
 * Shows a debug marker for a player. Init adds a sphere 1.2 units above the object with its
 * collider disabled, then binds the player's position so the object follows it at the ground
 * height from GeomUtils.HeightRaycast. The subscription stays in tails until OnDestroy disposes of
 * it.
 */
using System;
using GameCore.Data;
using UnityEngine;
using GameCore.Tools;

namespace GameCore.Common.Game.Controller {
	public class DebugMoveController: MonoBehaviour {
		[NonSerialized] 
		public ConnectionCollector tails = new ConnectionCollector();

		public void Init(PlayerObject playerObject) {
			var shadow = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			shadow.transform.SetParent(transform);
			shadow.transform.localPosition = Vector3.up * 1.2f;
			shadow.transform.localScale = Vector3.one * 0.6f;
			shadow.GetComponent<Collider>().enabled = false;
			
			playerObject.position.Bind(position => {
				transform.position = GeomUtils.HeightRaycast(position, default(Point));
			}).AddTo(tails);
		}

		private void OnDestroy() {
			if (tails != null) {
				tails.Dispose();
				tails = null;
			}
		}
	}
}
