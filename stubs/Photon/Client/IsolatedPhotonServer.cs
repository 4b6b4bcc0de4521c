// Replacement for Photon PUN 1 ("classic"): the in-process Photon server that the PUN stand-in talks to,
// loaded apart from the client.
//
// Why apart: the game's client and its server plugins share many statics (config, timers, registries,
// the engine stand-in), so a server living beside the client in the same assemblies would mix their
// state. The server therefore gets its own AssemblyLoadContext, which loads every assembly found in
// AppContext.BaseDirectory (Game, Stubs, Google.Protobuf, JetBrains.Annotations, ...) once more and
// takes the framework (BCL) from the default context. Client and server then share only BCL types,
// so everything crossing over goes through reflection and delegates over BCL types: strings, ints,
// System.Collections.Hashtable, byte[] contents, and messages as object[] through an Action<object[]>.
//
// The plugin factory is named by the setting PHOTON_PLUGIN_FACTORY (environment variable): a type
// name, optionally followed by ", AssemblyName"; default "GameSimulation.Plugins.PluginFactory" in
// the assembly "Game".
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Photon.Client
{
    internal class IsolatedPhotonServer
    {
        public const string FactorySetting = "PHOTON_PLUGIN_FACTORY";
        public const string DefaultFactory = "GameSimulation.Plugins.PluginFactory, Game";

        readonly object _server;
        readonly Action<float> _advance;

        IsolatedPhotonServer(object server)
        {
            _server = server;
            _advance = (Action<float>)Delegate.CreateDelegate(typeof(Action<float>), server, "Advance");
        }

        /// <summary>Loads Stubs and the plugin factory's assembly into a context of their own and makes the server there.</summary>
        public static IsolatedPhotonServer Create()
        {
            var setting = Environment.GetEnvironmentVariable(FactorySetting);
            if (string.IsNullOrWhiteSpace(setting))
                setting = DefaultFactory;
            var comma = setting.IndexOf(',');
            var factoryType = (comma < 0 ? setting : setting.Substring(0, comma)).Trim();
            var assemblyName = comma < 0 ? "Game" : setting.Substring(comma + 1).Trim();

            var context = new ServerLoadContext();
            using (context.EnterContextualReflection())
            {
                var stubs = context.LoadFromAssemblyName(new AssemblyName("Stubs"));
                var load = stubs.GetType("Photon.Hive.PhotonServer", true).GetMethod("Load", new[] { typeof(string), typeof(string) });
                try
                {
                    return new IsolatedPhotonServer(load.Invoke(null, new object[] { assemblyName, factoryType }));
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException ?? e;
                }
            }
        }

        public void Advance(float seconds)
        {
            _advance(seconds);
        }

        /// <summary>A new connection; the server's messages reach receive when the peer is serviced.</summary>
        public Peer Connect(Action<object[]> receive)
        {
            var connect = _server.GetType().GetMethod("Connect", new[] { typeof(Action<object[]>) });
            return new Peer(connect.Invoke(_server, new object[] { receive }));
        }

        /// <summary>The server's ServerPeer, seen through delegates over BCL types.</summary>
        internal class Peer
        {
            public readonly Action Service;
            public readonly Action<string, string, int, int, string, Hashtable> JoinOrCreateRoom;
            public readonly Action<string, string, Hashtable> ReJoinRoom;
            public readonly Action<byte, object> RaiseEvent;
            public readonly Action<bool> LeaveRoom;
            public readonly Action Disconnect;

            public Peer(object peer)
            {
                Service = Bind<Action>(peer, "Service");
                JoinOrCreateRoom = Bind<Action<string, string, int, int, string, Hashtable>>(peer, "JoinOrCreateRoom");
                ReJoinRoom = Bind<Action<string, string, Hashtable>>(peer, "ReJoinRoom");
                RaiseEvent = Bind<Action<byte, object>>(peer, "RaiseEvent");
                LeaveRoom = Bind<Action<bool>>(peer, "LeaveRoom");
                Disconnect = Bind<Action>(peer, "Disconnect");
            }

            static T Bind<T>(object target, string method) where T : Delegate
            {
                return (T)Delegate.CreateDelegate(typeof(T), target, method);
            }
        }

        /// <summary>Loads again what lies beside the program; the framework comes from the default context.</summary>
        class ServerLoadContext : AssemblyLoadContext
        {
            public ServerLoadContext() : base("PhotonServer")
            {
            }

            protected override Assembly Load(AssemblyName assemblyName)
            {
                var path = Path.Combine(AppContext.BaseDirectory, assemblyName.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
