// Stand-in for the Photon server (the host that loads the game's server plugins): the plugin side of
// it, what a plugin implements and what the host offers it. In-process, and nothing more.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Photon.Hive.Plugin
{
    /// <summary>The server asks the factory for each room's plugin by the name the client gives.</summary>
    public interface IPluginFactory
    {
        IGamePlugin Create(IPluginHost gameHost, string pluginName, Dictionary<string, string> config, out string errorMsg);
    }

    public interface IGamePlugin
    {
        string Name { get; }
        bool SetupInstance(IPluginHost host, Dictionary<string, string> config, out string errorMsg);
        void OnCreateGame(ICreateGameCallInfo info);
        void OnJoin(IJoinGameCallInfo info);
        void OnRaiseEvent(IRaiseEventCallInfo info);
        void OnLeave(ILeaveGameCallInfo info);
        void OnCloseGame(ICloseGameCallInfo info);
    }

    /// <summary>Base of a plugin: every call goes on as the host would do it without a plugin.</summary>
    public abstract class PluginBase : IGamePlugin
    {
        public IPluginHost PluginHost { get; private set; }
        public abstract string Name { get; }

        public virtual bool SetupInstance(IPluginHost host, Dictionary<string, string> config, out string errorMsg)
        {
            PluginHost = host;
            errorMsg = null;
            return true;
        }

        public virtual void OnCreateGame(ICreateGameCallInfo info) { info.Continue(); }
        public virtual void OnJoin(IJoinGameCallInfo info) { info.Continue(); }
        public virtual void OnRaiseEvent(IRaiseEventCallInfo info) { info.Continue(); }
        public virtual void OnLeave(ILeaveGameCallInfo info) { info.Continue(); }
        public virtual void OnCloseGame(ICloseGameCallInfo info) { info.Continue(); }
    }

    public interface IPluginHost
    {
        string GameId { get; }
        IList<IActor> GameActors { get; }
        IList<IActor> GameActorsActive { get; }

        /// <summary>Sends an event to the listed actors (all active ones when the list is null).</summary>
        void BroadcastEvent(IList<int> recieverActors, int senderActor, byte evCode, Dictionary<byte, object> data, byte cacheOp);

        /// <summary>Calls back after dueTimeMs, then every intervalMs (once when it is 0).</summary>
        object CreateTimer(Action callback, int dueTimeMs, int intervalMs);
        void StopTimer(object timer);
    }

    public interface IActor
    {
        int ActorNr { get; }
        string UserId { get; }
        string Nickname { get; }
        Hashtable Properties { get; }
        bool IsActive { get; }
    }

    public interface ICallInfo
    {
        int ActorNr { get; }
        void Continue();
        void Fail(string msg = null);
        void Cancel();
    }

    public interface ICreateGameCallInfo : ICallInfo
    {
        Hashtable ActorProperties { get; }
    }

    public interface IJoinGameCallInfo : ICallInfo
    {
        Hashtable ActorProperties { get; }
        bool IsRejoin { get; }
    }

    public interface IRaiseEventCallInfo : ICallInfo
    {
        byte EvCode { get; }
        object Data { get; }
    }

    public interface ILeaveGameCallInfo : ICallInfo
    {
        bool IsInactive { get; }
    }

    public interface ICloseGameCallInfo : ICallInfo
    {
    }

    /// <summary>Key of an event's content in the data a plugin broadcasts, where the client looks for it.</summary>
    public static class ParameterCode
    {
        public const byte CustomEventContent = 245;
    }

    /// <summary>Codes an operation fails with, as the client sees them.</summary>
    public static class ErrorCodes
    {
        public const short PluginReportedError = 32752;
        public const short GameDoesNotExist = 32758;
        public const short JoinFailedFoundActiveJoiner = 32746;
        public const short JoinFailedWithRejoinerNotFound = 32748;
    }
}
