using System;
using System.IO;
using System.Net.Http;
using GameCore.Data;
using GameCore.Net.Rest.Server;
using Google.Protobuf;
using static GameCore.Net.Rest.Server.Game.Types;

namespace GameSimulation.Plugins
{
    /// <summary>
    /// What the match server shares across its rooms: the game config and the AI config, loaded
    /// once, and the calls to the game's backend (POST /server/{call}, a RequestContainer in, a
    /// ResponseContainer out). The backend's address is a setting: GAME_API_URL, else 127.0.0.1 on
    /// BACKEND_PORT.
    /// </summary>
    public static class GameServer
    {
        private static readonly HttpClient _http = new HttpClient();
        private static string _aiConfig;

        public static string ApiUrl
        {
            get
            {
                var url = System.Environment.GetEnvironmentVariable(RestBase.ApiUrlSetting);
                if (!string.IsNullOrEmpty(url)) return url.TrimEnd('/') + "/";
                return "http://127.0.0.1:" + (System.Environment.GetEnvironmentVariable(RestBase.BackendPortSetting) ?? RestBase.DefaultBackendPort.ToString()) + "/";
            }
        }

        /// <summary>
        /// The AI config, read once; the first call also syncs the game config from the backend,
        /// unless the process has it already.
        /// </summary>
        public static string Init()
        {
            if (_aiConfig != null) return _aiConfig;
            Config.IsOfflineSimulation = false;
            if (!Config.Inst.loaded)
                Config.Inst.OnSync(Call("getConfig", new Game.Types.GetConfig(), GameConfig.Parser));
            _aiConfig = ReadResource("config/ai.json");
            return _aiConfig;
        }

        public static string ReadResource(string path)
        {
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", path));
        }

        public static StateUser GetUserInfo(long userId)
        {
            return Call("getUserInfo", new GetUserInfo {UserId = userId}, StateUser.Parser);
        }

        /// <summary>
        /// Throws when the backend answers an error, so that the caller's request fails.
        /// </summary>
        public static T Call<T>(string call, IMessage request, MessageParser<T> parser) where T : IMessage<T>
        {
            var body = new RequestContainer {Data = request.ToByteString()}.ToByteArray();
            var answer = _http.PostAsync(ApiUrl + "server/" + call, new ByteArrayContent(body)).Result;
            answer.EnsureSuccessStatusCode();
            var response = ResponseContainer.Parser.ParseFrom(answer.Content.ReadAsByteArrayAsync().Result);
            if (response.ErrorCode != 0)
                throw new InvalidOperationException(call + ": " + response.ErrorCode + " " + response.ErrorData);
            return parser == null ? default(T) : parser.ParseFrom(response.Data);
        }
    }
}
