/*
 * REST call sent with a string message, returning its call process.
 */
using Google.Protobuf;
using GameCore.Net.Rest;

namespace GameCore.Net.Rest
{
	public interface IAPICall
	{
		IApiCallProcess Send(string msg);
	}
}
