/*
 * Fluent binder chain for setting up an API call. Each interface inherits the next one and each
 * method returns that next one. Steps therefore run in a fixed order: generic response, error,
 * resend periods, timeout, inner-error getter. Any step can be skipped, but none can be revisited.
 * Inner-error handlers chain on themselves, and OnGenericInnerError ends the chain by returning
 * object.
 */
using System;
using Google.Protobuf;

namespace GameCore.Net.Rest.Binders
{
	public interface IApiCallGenericResponseHandlerBinder :
		IApiCallErrorHandlerBinder
	{
		IApiCallErrorHandlerBinder OnGenericResponse(Action<int> callback);
	}
	public interface IApiCallErrorHandlerBinder :
		IApiCallResendBinder
	{
		IApiCallResendBinder OnError(Action<string> callback);
	}
	public interface IApiCallResendBinder :
		IApiCallTimeoutBinder
	{
		IApiCallTimeoutBinder ResendingPeriods(params float[] resends);
	}

	public interface IApiCallTimeoutBinder : IApiCallInnerErrorGetterBinder
	{
		IApiCallInnerErrorGetterBinder SetTimeout(float timeout);
	}

	public interface IApiCallInnerErrorGetterBinder
	{
		IApiCallInnerErrorHandlerBinder SetInnerErrorGetter<TMessage>(int successCode, Func<TMessage, int> codeGetter, Func<TMessage, string> msgGetter)
			where TMessage : IMessage;
	}
	public interface IApiCallInnerErrorHandlerBinder
	{
		IApiCallInnerErrorHandlerBinder OnInnerError(int inErrorCode, Action<int, string> onInnerError);
		object OnGenericInnerError(Action<int, string> onGenericInnerError);
	}
}
