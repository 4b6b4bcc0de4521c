using System.Collections;
using System.Text;
using GameCore.Net.Rest;
using UnityEngine;
using UnityEngine.Networking;

public abstract partial class RestBase
{
	/// <summary>
	/// The process that does a call over HTTP with UnityWebRequest: a POST of the body to the
	/// call's address, polled each frame until the engine completes it.
	/// </summary>
	public class ApiCallUWRProcess : ApiCall.BaseApiCallProcess
	{
		/// <summary>Makes the processes; the header given with each body is its content type.</summary>
		public class Factory : IApiCallProcessFactory
		{
			public ApiCall.BaseApiCallProcess Create(ApiCall call, string msg, string header)
			{
				return new ApiCallUWRProcess(call, Encoding.UTF8.GetBytes(msg ?? string.Empty), header ?? "text/plain; charset=utf-8");
			}

			public ApiCall.BaseApiCallProcess Create(ApiCall call, WWWForm form, string header)
			{
				return new ApiCallUWRProcess(call, form.data, header ?? form.headers["Content-Type"]);
			}

			public ApiCall.BaseApiCallProcess Create(ApiCall call, byte[] data, string header)
			{
				return new ApiCallUWRProcess(call, data, header ?? "application/octet-stream");
			}
		}

		private readonly byte[] _body;
		private readonly string _contentType;

		private ApiCallUWRProcess(ApiCall call, byte[] body, string contentType) : base(call)
		{
			_body = body;
			_contentType = contentType;
		}

		protected override IEnumerator Request()
		{
			using (var request = new UnityWebRequest(Url, UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(_body)))
			{
				request.uploadHandler.contentType = _contentType;
				request.SetRequestHeader(ApiCall.ProtocolVersionHeader, ProtocolVersion);
				request.timeout = Call.Timeout > 0f ? (int)System.Math.Ceiling(Call.Timeout) : 0;
				request.SendWebRequest();
				while (!request.isDone)
				{
					if (Disposed.value)
					{
						request.Abort();
						yield break;
					}
					yield return null;
				}
				if (request.isNetworkError)
					ConnectionFailed(request.error);
				else
					HandleResponse((int)request.responseCode, request.downloadHandler.data);
			}
		}
	}
}
