using System.Collections.Generic;
using GameCore.Net.Rest;
using UnityEngine;

namespace Net
{
    /// <summary>
    /// One request of the legacy form API: a path on the game server, its POST fields, and the
    /// callbacks NetSystem runs once the answer is in (NetSystem.json then holds it).
    /// </summary>
    public class RequestClass
    {
        public readonly string path;
        public readonly WWWForm form = new WWWForm();
        public readonly List<EventDelegate> onFinish = new List<EventDelegate>();

        public RequestClass(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Sends the REST client's stored token, so the server knows the player.
        /// </summary>
        public void AddToken()
        {
            AddParamsPost("token", RestClient.Inst.token);
        }

        public void AddParamsPost(string name, string value)
        {
            form.AddField(name, value);
        }
    }
}
