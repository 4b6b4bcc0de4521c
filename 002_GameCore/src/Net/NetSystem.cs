using System.Collections;
using System.Collections.Generic;
using GameCore.Net;
using GameCore.Net.Rest;
using MiniJSON;
using UnityEngine;

namespace Net
{
    /// <summary>
    /// The legacy form API: sends RequestClass requests to the game server (the REST client's
    /// apiUrl), one at a time in the order added, and runs each one's onFinish with the parsed
    /// answer in json.
    /// </summary>
    public class NetSystem : MonoBehaviour
    {
        private static NetSystem _inst;
        public static NetSystem inst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = FindObjectOfType<NetSystem>();
                    if (_inst == null)
                    {
                        var obj = new GameObject("NetSystem");
                        DontDestroyOnLoad(obj);
                        _inst = obj.AddComponent<NetSystem>();
                    }
                }
                return _inst;
            }
        }

        /// <summary>
        /// The answer of the request whose onFinish is running.
        /// </summary>
        public static JSONObject json { get; private set; }

        private readonly Queue<RequestClass> _requests = new Queue<RequestClass>();
        private bool _sending;

        public void AddRequest(RequestClass request)
        {
            _requests.Enqueue(request);
            if (!_sending)
            {
                _sending = true;
                StartCoroutine(SendAll());
            }
        }

        /// <summary>
        /// A request that fails or gets no JSON object back is logged and its onFinish is not run.
        /// </summary>
        private IEnumerator SendAll()
        {
            while (_requests.Count > 0)
            {
                var request = _requests.Dequeue();
                // One request at a time, so the key (its path) is never still in flight here.
                var www = QueueWWW.GetInstance(request.path, RestClient.Inst.apiUrl + "/" + request.path, request.form);
                while (www.processing)
                {
                    yield return null;
                }
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError(request.path + " error: " + www.error);
                    continue;
                }
                var answer = JSONObject.Parse(www.text);
                if (answer == null)
                {
                    Debug.LogError(request.path + " answer is not a JSON object: " + www.text);
                    continue;
                }
                json = answer;
                EventDelegate.Execute(request.onFinish);
            }
            _sending = false;
        }

        /// <summary>
        /// Opens the game's page in the store, where the player can update it.
        /// </summary>
        public static void GoToMarket()
        {
            Application.OpenURL("market://details?id=" + Application.identifier);
        }
    }
}
