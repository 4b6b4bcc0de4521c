/*
 * Registers response callbacks keyed by int code, taking a protobuf message, no argument or a
 * string. Each registration returns the same binder, and the binder inherits the generic-response
 * step of the chain.
 */
using System;
using Google.Protobuf;

namespace GameCore.Net.Rest.Binders
{
	public interface IApiCallResponseHandlerBinder:
		IApiCallGenericResponseHandlerBinder
	{
		IApiCallResponseHandlerBinder OnResponse<TResponseMsg>(int code, Action<TResponseMsg> callback)
			where TResponseMsg : IMessage;

		IApiCallResponseHandlerBinder OnResponse(int code, Action callback);

		IApiCallResponseHandlerBinder OnResponse(int code, Action<string> callback);
	}
}
