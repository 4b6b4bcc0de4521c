using System.Collections;
using System.Collections.Generic;
using GameCore.Net.Rest;
using GameCore.Tools;
using UnityEngine;
using Environment = GameCore.Net.Rest.Environment;

/// <summary>
/// The base of the game's REST client. It says where calls go (apiUrl), keeps the stored token
/// under tokenKey, and runs the calls built with ApiCall on the client's RoutineScheduler:
/// sequenced calls one at a time in the order they were sent, parallel calls at once. A plain
/// serializable class, kept as a field of a component (RestClientCarrier), so its settings come
/// from that component.
/// </summary>
[System.Serializable]
public abstract partial class RestBase
{
	/// <summary>
	/// Why a sequenced call is starting: the first time, again after a resend period, or again
	/// after OnSeqProcError's restart.
	/// </summary>
	public enum StartProcTypes
	{
		Start,
		Resend,
		Restart,
	}

	/// <summary>Setting (environment variable) with the whole API address; it wins over the environment.</summary>
	public const string ApiUrlSetting = "GAME_API_URL";
	/// <summary>Setting (environment variable) with the port of the local server (Environment.Local).</summary>
	public const string BackendPortSetting = "BACKEND_PORT";
	/// <summary>The port of the local server when BACKEND_PORT is not set: the Backend stand-in's default port (Backend.BackendServer.DefaultPort).</summary>
	public const int DefaultBackendPort = 8380;

	protected abstract IApiCallProcessFactory _factory { get; }
	protected abstract Environment environment { get; }
	protected abstract int protocolVersion { get; }
	protected abstract string _token { get; set; }

	[System.NonSerialized] protected RoutineScheduler _scheduler;
	[System.NonSerialized] private string _apiUrl;
	[System.NonSerialized] private readonly Queue<ApiCall.BaseApiCallProcess> _sequence = new Queue<ApiCall.BaseApiCallProcess>();
	[System.NonSerialized] private bool _sequenceRunning;

	/// <summary>The address that the call paths are appended to, without a trailing slash; null when the environment has none.</summary>
	public string apiUrl { get { return _apiUrl; } }

	/// <summary>The token is kept per environment, so a token of one server is never sent to another.</summary>
	protected string tokenKey { get { return "token_" + environment; } }

	protected static T FindObjectOfType<T>() where T : Object
	{
		return Object.FindObjectOfType<T>();
	}

	protected void Init()
	{
		_apiUrl = ApiUrlOf(environment);
	}

	/// <summary>
	/// GAME_API_URL when it is set; otherwise the environment's address. Only Local has one:
	/// 127.0.0.1 on the port of the setting BACKEND_PORT (default DefaultBackendPort). Develop,
	/// Test and Production have no address in the tree, so they work only through GAME_API_URL.
	/// </summary>
	private static string ApiUrlOf(Environment environment)
	{
		var url = System.Environment.GetEnvironmentVariable(ApiUrlSetting);
		if (!string.IsNullOrEmpty(url))
			return url.TrimEnd('/');
		if (environment == Environment.Local)
		{
			var port = System.Environment.GetEnvironmentVariable(BackendPortSetting);
			return "http://127.0.0.1:" + (string.IsNullOrEmpty(port) ? DefaultBackendPort.ToString() : port.Trim());
		}
		Debug.LogError("RestBase: environment " + environment + " has no API address; set " + ApiUrlSetting);
		return null;
	}

	#region Overridables
	protected virtual void BeforeSendApiCall(ApiCall.BaseApiCallProcess process)
	{
	}

	protected virtual void OnSeqProcStart(IApiCallProcess proc, StartProcTypes startProcType)
	{
	}

	protected virtual void OnSeqProcDone(IApiCallProcess proc)
	{
	}

	/// <summary>
	/// A sequenced call could not reach the server and has no resend left. The queue waits until
	/// one of the two actions is called: restart sends the call again, abort fails it and lets the
	/// next call go.
	/// </summary>
	protected virtual void OnSeqProcError(IApiCallProcess proc, System.Action restart, System.Action abort)
	{
		abort();
	}
	#endregion

	#region Running the calls
	private IApiCallProcess Run(ApiCall.BaseApiCallProcess process)
	{
		if (!process.Call.Sequenced)
		{
			_scheduler.StartCoroutine(RunParallel(process));
			return process;
		}
		_sequence.Enqueue(process);
		if (!_sequenceRunning)
		{
			_sequenceRunning = true;
			_scheduler.StartCoroutine(RunSequence());
		}
		return process;
	}

	private IEnumerator RunParallel(ApiCall.BaseApiCallProcess process)
	{
		while (!process.IsDone)
		{
			BeforeSendApiCall(process);
			var attempt = process.Process();
			while (attempt.MoveNext())
				yield return attempt.Current;
			if (process.IsDone)
				yield break;
			float wait;
			if (!process.ShouldResend(out wait))
			{
				process.Abort();
				yield break;
			}
			yield return WaitForSecondsCoro.Wait(wait);
			process.Reset();
		}
	}

	private IEnumerator RunSequence()
	{
		while (_sequence.Count > 0)
		{
			var process = _sequence.Peek();
			var startType = StartProcTypes.Start;
			while (!process.IsDone)
			{
				OnSeqProcStart(process, startType);
				BeforeSendApiCall(process);
				var attempt = process.Process();
				while (attempt.MoveNext())
					yield return attempt.Current;
				if (process.IsDone)
					break;
				float wait;
				if (process.ShouldResend(out wait))
				{
					yield return WaitForSecondsCoro.Wait(wait);
					process.Reset();
					startType = StartProcTypes.Resend;
					continue;
				}
				int decision = 0;
				OnSeqProcError(process, () => decision = 1, () => decision = -1);
				while (decision == 0 && !process.IsDone)
					yield return null;
				if (decision < 0)
				{
					process.Abort();
					break;
				}
				process.Reset();
				startType = StartProcTypes.Restart;
			}
			OnSeqProcDone(process);
			_sequence.Dequeue();
		}
		_sequenceRunning = false;
	}
	#endregion
}
