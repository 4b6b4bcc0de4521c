/*
 * Awake creates one UIItemButton prefab child under each slot object, once. Init waits one second
 * through Invoke, then binds each button to the local player's matching item slot. It shows only
 * the first slot-count buttons. ClearItem blanks every button.
 */
using GameCore.Data;
using GameCore.UI.Prefab;
using UnityEngine;

namespace GameCore.UI.Map.Abilities
{
	public class UIItems : MonoBehaviour
	{
		public GameObject[] slots;
		private UIItemButton[] _slots; 
		private bool isAwaked;

		void Awake()
		{
			if (isAwaked)
				return;
			isAwaked = true;
			_slots = new UIItemButton[slots.Length];
			int i = 0;
			foreach (var item in slots)
			{
				_slots[i++] = item.AddChild(PrefabCollection.GetPrefab<UIItemButton>()).GetComponent<UIItemButton>();
			}
		}

		public void Init()
		{
			Awake();
			Invoke("InitInternal", 1f);
		}

		void InitInternal()
		{
			PlayerObject me = LevelController.me;
			if (me == null) return;
			// Nothing is bound if there is no local player yet. PlayerItems.slots must have at
			// least as many entries as the slots array.
			float slotCount = me.PlayerProperties.slots.value;
			for (int i = 0; i < _slots.Length; i++)
			{
				_slots[i].Init(me.PlayerItems.slots[i]);
				_slots[i].SetActiveSafe(i < slotCount);
			}
		}

		public void ClearItem()
		{
			for (int i = 0; i < _slots.Length; i++)
			{
				_slots[i].ClearPos();
			}
		}
	}
}
