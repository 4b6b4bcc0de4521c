/*
 * Loads AI configuration from a JSON string once and keeps it in static lookup tables. One table
 * holds action definitions keyed by action name. The other holds per-level action priorities keyed
 * by role name plus level number. Init guards against repeat calls and passes the parsed root to
 * ParseAIConfig, which fills the action table first and then builds a fixed set of levels.
 * GetAIAction and GetAILevel only read those tables, so they need Init to have run.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Tools;
using SimpleJSON;
using System;

namespace GameCore.Data
{
public class GameDataStorage
{   
    /// <summary>
    /// Set before parsing starts, so any later Init call returns at once and the config is read at
    /// most once.
    /// </summary>
    public static bool isInited = false;

    /// <summary>
    /// Keyed by each entry's Action string; a repeated action name makes Dictionary.Add throw.
    /// </summary>
    static private Dictionary<string, AIAction> aiActions = new Dictionary<string, AIAction>();
    static private Dictionary<string, AILevel> aiLevels = new Dictionary<string, AILevel>();


    public static void Init(string aiConfigJson)
    {
        if (isInited)
            return;

        isInited = true;

        ParseAIConfig(JSON.Parse(aiConfigJson));

    }

    static void ParseAIConfig(JSONNode node)
    {
        ParseAIActions(node);

        // Builds Survivor levels 1 to 3 and Maniac levels 1 to 9, twelve in all, each read from
        // the root field named by its level ID.
        for (int i = 1; i <= 3; i++)
        {
            ParseAILevel(node, Role.Survivor, i);
        }
        for (int i = 1; i <= 9; i++)
        {
            ParseAILevel(node, Role.Maniac, i); 
        }
       
    }

    static void ParseAIActions(JSONNode node)
    {
        List<JSONNode> actions = new List<JSONNode>(node["Actions"].Children);
        actions.ForEach(act =>
        {
            AIAction action = new AIAction();
            action.Action = act["Action"];
            action.Class = act["Class"];
            action.Target = act["Target"];
            action.State = act["State"];
            aiActions.Add(action.Action, action);
        });   
        
    }
    static void ParseAILevel(JSONNode node, Role role, int level)
    {
       // ToString("G") gives the enum member name, so Role.Survivor with level 2 yields
       // "Survivor2"; GetAILevel rebuilds the key the same way.
       string levelID = role.ToString("G") + level;
        
       AILevel aiLevel = new AILevel();
       aiLevel.name = levelID;
       aiLevel.role = role;
       aiLevel.level = level;
       aiLevels.Add(levelID, aiLevel);

        List<JSONNode> actions = new List<JSONNode>(node[levelID].Children);
        actions.ForEach(action =>
        {
            AIActionPriority act = new AIActionPriority();
            act.Action = action["Action"];
            act.Modificator = action["Modificator"].AsInt;
            act.Breakability = action["Breakability"].AsInt;

            // Keyed by action name, so the same action listed twice in one level makes Add throw.
            aiLevel.actions.Add(act.Action, act);
            // Each AIRole name is checked against the action entry, and a field with that name is
            // stored as an int in the priority's roles table; roles without a field are skipped.
            List<AIRole> aiRoles = new List<AIRole>(EnumUtil.GetValues<AIRole>());
            aiRoles.ForEach(aiRole =>
            {
                string k = aiRole.ToString("G");
                if (action[k] != null)
                {
                    act.AddRole(k, action);
                }
            });

        });  
    }

    public static AIAction GetAIAction(string name)
    {
        // Throws KeyNotFoundException for an unknown name or when Init has not filled the table.
        return aiActions[name];
    }

    public static AILevel GetAILevel(Role role, int level)
    {
        string levelID = role.ToString("G") + level;
        return aiLevels[levelID];
    }

    [Serializable]
    public class AIAction
    {
        public string Action;
        public string Class;
        public string Target;
        public string State;
    }

    [Serializable]
    public class AILevel : IDisposable
    {
        public string name;
        public Role role;
        public int level;
        public Dictionary<string,AIActionPriority> actions = new Dictionary<string, AIActionPriority>();

        private bool _disposed;
        public bool Disposed { get { return _disposed; } private set { _disposed = value; } }

        /// <summary>
        /// Disposes every priority, then clears and drops the table; the Disposed flag makes repeat
        /// calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (Disposed)
                return;
            Disposed = true;

            name = null;

            foreach (AIActionPriority p in this.actions.Values)
                p.Dispose();

            actions.Clear();
            actions = null;
        }
    }

    [Serializable]
    public class AIActionPriority :IDisposable
    {
        public string Action;
        public int Modificator;
        public int Breakability;
        public Dictionary<string, int> roles = new Dictionary<string, int>();

        public void AddRole(string role, JSONNode node)
        {
            roles.Add(role, node[role].AsInt);
        }

        private bool _disposed;
        public bool Disposed { get { return _disposed; } private set { _disposed = value; } }

        public void Dispose()
        {
            if (Disposed)
                return;
            Disposed = true;

            Action = null;
            roles.Clear();
            roles = null;
        }
    }
}
}
