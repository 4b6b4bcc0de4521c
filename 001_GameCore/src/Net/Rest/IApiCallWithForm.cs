/*
 * REST call sent with string key-value form fields, returning its process.
 */
using System.Collections.Generic;
using Google.Protobuf;
using GameCore.Net.Rest;

namespace GameCore.Net.Rest
{
	public interface IApiCallWithForm
	{
		IApiCallProcess Send(Dictionary<string, string> form);
	}
}
