/*
 * Disposable pairing of a DropObject with a reactive flag that says whether it can be picked.
 */
using System;
using ZergRush;
using ZergRush.ReactiveCore;
using GameCore.Data;

namespace GameCore.Data
{
	public interface IDropStatus : IDisposable
	{
		DropObject Drop { get; }
		ICell<bool> CanBePicked { get; }
	}
}
