/*
 * Bit flags for filtering logs, one bit per member from 1<<0 to 1<<26, with None as 0. The bits
 * fall into verbosity levels, local, remote or server origin, subsystem categories, and text and
 * frame-processing kinds, so any mix of them can be ORed together.
 */
using System;

namespace GameSimulation.Utils
{
	[Flags]
	public enum LogSettings
	{
		None	= 0,
		
		Default	= 1 << 0,
		
		Min		= 1 << 1,
		Low		= 1 << 2,
		Normal	= 1 << 3,
		High	= 1 << 4,
		Max		= 1 << 5,
		
		Local	= 1 << 6,
		Remote	= 1 << 7,
		Server	= 1 << 8,
		
		Abilities   = 1 << 9,
		Skills      = 1 << 10,
		Items       = 1 << 11,
		Movement    = 1 << 12,
		Effects     = 1 << 13,
		Events      = 1 << 14,
		Inputs      = 1 << 15,
		Methods     = 1 << 16,
		Level      	= 1 << 17,
		AI          = 1 << 18,

		Bot         = 1 << 19,

		Name        = 1 << 20,
		Text        = 1 << 21,
		EasyText    = 1 << 22,
		HardText    = 1 << 23,
		FrameProcessingError   = 1 << 24,
		FrameProcessingTime    = 1 << 25,
		FrameStartedProcessing = 1 << 26,
	}
}
