using System.Collections.Generic;
using Photon.Hive.Plugin;

namespace GameSimulation.Plugins
{
    /// <summary>
    /// The match server's start: the Photon server asks it for each room's plugin by the name the
    /// client gives in RoomOptions.Plugins.
    /// </summary>
    public class PluginFactory : IPluginFactory
    {
        public IGamePlugin Create(IPluginHost gameHost, string pluginName, Dictionary<string, string> config, out string errorMsg)
        {
            errorMsg = null;
            switch (pluginName)
            {
                case "MatchmakingPlugin":
                    return new MatchmakingPlugin();
                case "GameCorePlugin":
                    return new GameCorePlugin();
            }
            errorMsg = "Unknown plugin " + pluginName;
            return null;
        }
    }
}
