using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace GameCore.Net
{
	/// <summary>
	/// A form POST in flight, keyed so that one key is sent only once at a time. The caller polls
	/// processing, then reads error (empty on success) and text.
	/// </summary>
	public class QueueWWW
	{
		private static readonly Dictionary<string, QueueWWW> _inFlight = new Dictionary<string, QueueWWW>();

		public bool processing { get; private set; }
		public string error { get; private set; }
		public string text { get; private set; }

		/// <summary>
		/// Starts the request, or returns null while one with the same key is still in flight.
		/// </summary>
		public static QueueWWW GetInstance(string key, string url, WWWForm form)
		{
			if (_inFlight.ContainsKey(key))
			{
				return null;
			}
			var www = new QueueWWW { processing = true };
			_inFlight.Add(key, www);
			global::Net.NetSystem.inst.StartCoroutine(www.Send(key, url, form));
			return www;
		}

		private IEnumerator Send(string key, string url, WWWForm form)
		{
			using (var request = UnityWebRequest.Post(url, form))
			{
				yield return request.SendWebRequest();
				error = request.error;
				text = request.downloadHandler.text;
			}
			_inFlight.Remove(key);
			processing = false;
		}
	}
}
