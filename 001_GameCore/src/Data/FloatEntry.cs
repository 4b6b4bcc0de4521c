/*
 * Serializable pair that maps an int key to a float value.
 */
using System;
using UnityEngine;

namespace GameCore.Data
{
	[Serializable]
	struct FloatEntry
	{
		public int  Key;
		public float Value;
	}
}
