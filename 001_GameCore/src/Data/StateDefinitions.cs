/*
 * Delivery targets, update-frequency flags and range flags built as frequency masks. SmallRange
 * includes all three frequencies (7), MediumRange includes high and medium (3), and BigRange
 * includes only high (1).
 */
using System;
using ZergRush;
using ZergRush.ReactiveCore;
using Random = UnityEngine.Random;

namespace GameCore.Data
{
	public enum StateTargetTypes
	{
		All,
		OnlyLocal,
		AllInRange,
	}

	[Flags]
	public enum StateUpdateFrequency
	{
		HighFrequency		= 1,
		MediumFrequency 	= 2,
		MinFrequency 		= 4,
	}

	[Flags]
	public enum StateDeliveryDistances
	{
		SmallRange = (int)(StateUpdateFrequency.HighFrequency | StateUpdateFrequency.MediumFrequency | StateUpdateFrequency.MinFrequency),
		MediumRange = (int)(StateUpdateFrequency.HighFrequency | StateUpdateFrequency.MediumFrequency),
		BigRange = (int)StateUpdateFrequency.HighFrequency,
	}
}
