using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GameCore.Net.Rest;
using GameCore.Net.Rest.Binders;
using Google.Protobuf;
using UnityEngine;

public abstract partial class RestBase
{
	/// <summary>
	/// One REST call: its address and how its answers are handled, set once through the binder
	/// chain (Create(rest, url).SequencedCall().ParseBinary(...).OnResponse(...)...). Each Send or
	/// Prepare makes a new process of the call through the client's factory.
	/// </summary>
	public class ApiCall :
		IApiCallQueueTypeBinder,
		IApiCallParserBinder,
		IApiCallResponseHandlerBinder,
		IApiCallInnerErrorHandlerBinder,
		IApiCallWithProto
	{
		public const string ProtoContentType = "application/x-protobuf";
		/// <summary>Request header that carries the client's protocolVersion.</summary>
		public const string ProtocolVersionHeader = "X-Protocol-Version";

		private readonly RestBase _rest;
		private readonly Dictionary<int, Action<object, byte[]>> _responseHandlers = new Dictionary<int, Action<object, byte[]>>();
		private readonly Dictionary<int, Action<int, string>> _innerErrorHandlers = new Dictionary<int, Action<int, string>>();
		private Func<byte[], object> _parser;
		private Action<int> _onGenericResponse;
		private Action<string> _onError;
		private Action<int, string> _onGenericInnerError;
		private float[] _resends = new float[0];
		private int _innerSuccessCode;
		private Func<object, int?> _innerCodeGetter;
		private Func<object, string> _innerMessageGetter;

		private ApiCall(RestBase rest, string url)
		{
			_rest = rest;
			Url = url;
		}

		public static IApiCallQueueTypeBinder Create(RestBase rest, string url)
		{
			return new ApiCall(rest, url);
		}

		public RestBase Rest { get { return _rest; } }
		public string Url { get; private set; }
		public bool Sequenced { get; private set; }
		/// <summary>Seconds before a request is given up; 0 waits for ever.</summary>
		public float Timeout { get; private set; }

		#region Binders
		public IApiCallParserBinder SequencedCall()
		{
			Sequenced = true;
			return this;
		}

		public IApiCallParserBinder ParallelCall()
		{
			Sequenced = false;
			return this;
		}

		public IApiCallResponseHandlerBinder ParseBinary(Func<byte[], object> binaryParser)
		{
			_parser = binaryParser;
			return this;
		}

		public IApiCallResponseHandlerBinder DontParse()
		{
			_parser = null;
			return this;
		}

		/// <summary>The handler gets the parsed answer; an answer of another type counts as unparsable.</summary>
		public IApiCallResponseHandlerBinder OnResponse<TResponseMsg>(int code, Action<TResponseMsg> callback)
			where TResponseMsg : IMessage
		{
			_responseHandlers[code] = (parsed, body) =>
			{
				if (!(parsed is TResponseMsg))
					throw new InvalidCastException("answer of " + Url + " is not a " + typeof(TResponseMsg).Name);
				callback((TResponseMsg)parsed);
			};
			return this;
		}

		public IApiCallResponseHandlerBinder OnResponse(int code, Action callback)
		{
			_responseHandlers[code] = (parsed, body) => callback();
			return this;
		}

		/// <summary>The handler gets the answer's body as UTF-8 text.</summary>
		public IApiCallResponseHandlerBinder OnResponse(int code, Action<string> callback)
		{
			_responseHandlers[code] = (parsed, body) => callback(body != null ? Encoding.UTF8.GetString(body) : string.Empty);
			return this;
		}

		public IApiCallErrorHandlerBinder OnGenericResponse(Action<int> callback)
		{
			_onGenericResponse = callback;
			return this;
		}

		public IApiCallResendBinder OnError(Action<string> callback)
		{
			_onError = callback;
			return this;
		}

		public IApiCallTimeoutBinder ResendingPeriods(params float[] resends)
		{
			_resends = resends ?? new float[0];
			return this;
		}

		public IApiCallInnerErrorGetterBinder SetTimeout(float timeout)
		{
			Timeout = timeout;
			return this;
		}

		public IApiCallInnerErrorHandlerBinder SetInnerErrorGetter<TMessage>(int successCode, Func<TMessage, int> codeGetter, Func<TMessage, string> msgGetter)
			where TMessage : IMessage
		{
			_innerSuccessCode = successCode;
			_innerCodeGetter = parsed => parsed is TMessage ? codeGetter((TMessage)parsed) : null;
			_innerMessageGetter = parsed => msgGetter((TMessage)parsed);
			return this;
		}

		public IApiCallInnerErrorHandlerBinder OnInnerError(int inErrorCode, Action<int, string> onInnerError)
		{
			_innerErrorHandlers[inErrorCode] = onInnerError;
			return this;
		}

		public object OnGenericInnerError(Action<int, string> onGenericInnerError)
		{
			_onGenericInnerError = onGenericInnerError;
			return this;
		}
		#endregion

		#region Sending
		/// <summary>Sends the message (the request container) as the body, at once.</summary>
		public IApiCallProcess Send<TMessage>(TMessage msg)
			where TMessage : IMessage
		{
			return Prepare(msg).Send();
		}

		/// <summary>Makes the process without sending it, so that callbacks can be bound first.</summary>
		public IApiCallProcessSettings Prepare<TMessage>(TMessage msg)
			where TMessage : IMessage
		{
			return _rest._factory.Create(this, msg.ToByteArray(), ProtoContentType);
		}
		#endregion

		/// <summary>
		/// One sending of a call and its outcome. Process() is one attempt: it ends either done
		/// (the server answered and the handlers ran) or with a connection failure, after which the
		/// client resends it (ShouldResend), restarts it (Reset) or aborts it. OnSuccessed
		/// callbacks run when the answer reached its handler; OnFailed ones when it did not (an
		/// HTTP code without handler, an inner error, an unparsable answer, an abort).
		/// </summary>
		public abstract class BaseApiCallProcess : IApiCallProcess, IApiCallProcessSettings
		{
			private readonly Cell<bool> _disposed = new Cell<bool>();
			private readonly List<Action> _onSuccessed = new List<Action>();
			private readonly List<Action> _onFailed = new List<Action>();
			private bool _sent;
			private bool _connectionFailed;
			private int _resendIndex;

			protected BaseApiCallProcess(ApiCall call)
			{
				Call = call;
			}

			public ApiCall Call { get; private set; }
			public string Url { get { return Call.Url; } }
			/// <summary>The value of the protocol version header.</summary>
			protected string ProtocolVersion { get { return Call._rest.protocolVersion.ToString(); } }

			public ICell<bool> Disposed { get { return _disposed; } }
			public bool IsDone { get; private set; }
			/// <summary>The error of the last attempt that could not reach the server, if any.</summary>
			public string ConnectionError { get; private set; }

			public IApiCallProcess Send()
			{
				if (_sent)
					return this;
				_sent = true;
				return Call._rest.Run(this);
			}

			public IApiCallProcessSettings OnSuccessed(Action onSuccessed)
			{
				_onSuccessed.Add(onSuccessed);
				return this;
			}

			public IApiCallProcessSettings OnFailed(Action onFailed)
			{
				_onFailed.Add(onFailed);
				return this;
			}

			/// <summary>One attempt: the request, then the handling of its answer.</summary>
			public IEnumerator Process()
			{
				Uri uri;
				if (Url == null || !Uri.TryCreate(Url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
					return Failed("no valid API address: " + Url);
				return Request();
			}

			private IEnumerator Failed(string error)
			{
				ConnectionFailed(error);
				yield break;
			}

			/// <summary>Sends the request; ends with HandleResponse or ConnectionFailed, or at once when the process is disposed.</summary>
			protected abstract IEnumerator Request();

			public bool ShouldResend(out float waitSeconds)
			{
				waitSeconds = 0f;
				if (IsDone || !_connectionFailed || _resendIndex >= Call._resends.Length)
					return false;
				waitSeconds = Call._resends[_resendIndex++];
				return true;
			}

			public void Reset()
			{
				_connectionFailed = false;
				ConnectionError = null;
			}

			/// <summary>Gives the call up: it fails.</summary>
			public void Abort()
			{
				if (IsDone)
					return;
				Finish(false);
				Dispose();
			}

			public void Dispose()
			{
				if (_disposed.value)
					return;
				IsDone = true;
				_disposed.value = true;
			}

			/// <summary>The server could not be reached (or did not answer in time).</summary>
			protected void ConnectionFailed(string error)
			{
				_connectionFailed = true;
				ConnectionError = error;
				ReportError(error);
			}

			/// <summary>
			/// The server answered: the generic response handler sees every code; a code with a
			/// handler has its body parsed, checked for an inner error and handed over; a 2xx code
			/// without handler just succeeds, any other fails.
			/// </summary>
			protected void HandleResponse(int code, byte[] body)
			{
				if (IsDone)
					return;
				try
				{
					if (Call._onGenericResponse != null)
						Call._onGenericResponse(code);
					Action<object, byte[]> handler;
					if (!Call._responseHandlers.TryGetValue(code, out handler))
					{
						if (code < 200 || code >= 300)
							ReportError("HTTP " + code + " from " + Url);
						Finish(code >= 200 && code < 300);
						return;
					}
					object parsed = body;
					if (Call._parser != null)
					{
						parsed = Call._parser(body ?? new byte[0]);
						if (parsed == null)
						{
							ReportError("the answer of " + Url + " could not be parsed");
							Finish(false);
							return;
						}
					}
					var innerCode = Call._innerCodeGetter != null ? Call._innerCodeGetter(parsed) : null;
					if (innerCode.HasValue && innerCode.Value != Call._innerSuccessCode)
					{
						var message = Call._innerMessageGetter(parsed);
						Action<int, string> innerHandler;
						if (Call._innerErrorHandlers.TryGetValue(innerCode.Value, out innerHandler))
							innerHandler(innerCode.Value, message);
						else if (Call._onGenericInnerError != null)
							Call._onGenericInnerError(innerCode.Value, message);
						Finish(false);
						return;
					}
					handler(parsed, body);
					Finish(true);
				}
				catch (Exception e)
				{
					// A handler that throws ends this call (as an exception ends a coroutine in
					// Unity), not the queue of the calls after it.
					Debug.LogException(e);
					Finish(false);
				}
			}

			private void ReportError(string error)
			{
				if (Call._onError != null)
					Call._onError(error);
			}

			private void Finish(bool success)
			{
				if (IsDone)
					return;
				IsDone = true;
				foreach (var callback in (success ? _onSuccessed : _onFailed).ToArray())
					callback();
			}
		}
	}
}
