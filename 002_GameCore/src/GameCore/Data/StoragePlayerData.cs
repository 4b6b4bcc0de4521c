/*
 * Lazily created singleton that carries a helper for refreshing animated resource counters.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using GameCore.Data;
using GameCore.Tools;
using Galvaro.Tools;
using UnityEngine;


namespace GameCore.Data
{
    [Serializable]
	public class StoragePlayerData
	{
		static StoragePlayerData _inst;
		public static StoragePlayerData inst => _inst ?? (_inst = new StoragePlayerData());

		/// <summary>
		/// Every tween gets target currentValue and a 0.5 s duration. Active objects animate from
		/// the number they currently show; inactive ones get from equal to to, and no animation is
		/// played for them.
		/// </summary>
		public static void UpdateResourceList(List<TweenValue> lst, int currentValue)
		{
			foreach (var value in lst)
			{
				value.to = currentValue;
				value.duration = 0.5f;
				if (value.gameObject.activeInHierarchy)
				{
					value.from = value.TryParseValue();
					GalvaroTweensAnimator.PlayFormStart(value);
				}
				else
				{
					value.from = value.to;
					GalvaroTweensAnimator.SetNull(value);
				}
			}
		}

	}
}
