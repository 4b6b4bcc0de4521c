/*
 * Serializable pair that maps an int key to an int value.
 */
using System;
using UnityEngine;

namespace GameCore.Data
{
	[Serializable]
	struct IntEntry
	{
		public int Key;
		public int Value;
	}
}
