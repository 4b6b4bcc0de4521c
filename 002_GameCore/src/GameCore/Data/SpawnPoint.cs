/*
 * On Start, turns a scene object into SpawnData: its top-down position converted to 2D, an id from
 * SerializationUtil.GetGameObjectPathMD5 and its spawn type.
 */
using GameCore.Tools;
using UnityEngine;


namespace GameCore.Data {
	public class SpawnPoint : MonoBehaviour {
		public SpawnData spawnData;
		public SpawnType type;

		public void Start() {
			// spawnData stays null until Start has run.
			spawnData = new SpawnData();
			spawnData.position = GeomUtils.ConvertTopDownTo2D(transform.position);
			spawnData.instanceId = SerializationUtil.GetGameObjectPathMD5(gameObject);
			spawnData.type = type;
		}
	}
}
