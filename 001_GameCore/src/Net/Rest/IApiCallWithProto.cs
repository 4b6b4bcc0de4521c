/*
 * REST call that takes a protobuf message and either sends it at once or prepares it for callback
 * setup.
 */
using Google.Protobuf;
using GameCore.Net.Rest;

namespace GameCore.Net.Rest
{
	public interface IApiCallWithProto
	{
		IApiCallProcess Send<TMessage>(TMessage msg)
			where TMessage : IMessage;
		
		IApiCallProcessSettings Prepare<TMessage>(TMessage msg)
			where TMessage : IMessage;
	}
}
