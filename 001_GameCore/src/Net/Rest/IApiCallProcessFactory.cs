/*
 * Creates call processes for an ApiCall from a string, a Unity WWWForm or raw bytes, each together
 * with a header string.
 */
using GameCore.Net.Rest;
using static RestBase;
using Google.Protobuf;
using UnityEngine;

namespace GameCore.Net.Rest
{
	public interface IApiCallProcessFactory
	{
		ApiCall.BaseApiCallProcess Create(ApiCall call, string msg, string header);
		ApiCall.BaseApiCallProcess Create(ApiCall call, WWWForm form, string header);
		ApiCall.BaseApiCallProcess Create(ApiCall call, byte[] data, string header);
	}
}
