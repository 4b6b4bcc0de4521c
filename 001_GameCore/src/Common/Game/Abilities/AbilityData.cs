/*
 * Serializable description of one ability: id, role, type name, display title and parameter
 * string. Dispose runs once: the first call sets Disposed and clears the three strings, and later
 * calls return at once.
 */
using System;
using GameCore.Data;
using ZergRush;

namespace GameCore.Common.Game.Abilities
{
    [Serializable]
    public class AbilityData : IDisposable
    {
        public short id;
        public Role role;

        // тип класса
        public string name;

        public string title;

        public string parameters;


        #region Disposable

        public bool Disposed { get; private set; }

        public void Dispose()
        {
            if (Disposed)
                return;
            Disposed = true;
            name = null;
            title = null;
            parameters = null;
        }

        #endregion
    }
}
