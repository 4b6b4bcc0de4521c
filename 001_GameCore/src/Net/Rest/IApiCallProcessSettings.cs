/*
 * Prepared call that registers success and failure callbacks fluently, then returns a process from
 * Send.
 */
using System;

namespace GameCore.Net.Rest
{
	public interface IApiCallProcessSettings
	{
		IApiCallProcess Send();
		
		IApiCallProcessSettings OnSuccessed(Action onSuccessed);

		IApiCallProcessSettings OnFailed(Action onFailed);
	}
}
