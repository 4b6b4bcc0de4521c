/*
 * Disposable call process that exposes reactive disposal, completion, resend waits, an
 * enumerator-based Process and Reset.
 */
using System;
using System.Collections;
using ZergRush.ReactiveCore;

namespace GameCore.Net.Rest
{

	public interface IApiCallProcess : IDisposable
	{
		ICell<bool> Disposed { get; }
		bool IsDone { get; }
		bool ShouldResend(out float waitSeconds);
		IEnumerator Process();
		void Reset();
	}
}
