/*
 * REST call that sends a protobuf message together with string form fields, returning its process.
 */
using System.Collections.Generic;
using Google.Protobuf;
using GameCore.Net.Rest;

namespace GameCore.Net.Rest
{
	public interface IApiCallWithProtoAndForm
	{
		IApiCallProcess Send<TMessage>(TMessage msg, Dictionary<string, string> form)
			where TMessage : IMessage;
	}
}
