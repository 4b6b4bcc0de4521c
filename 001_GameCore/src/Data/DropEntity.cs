/*
 * Abstract base for drop payloads. Subclasses give their type, build a per-player drop status and
 * may override who can pick them up, which is no roles by default. isServer is false without a
 * DropObject, and Dispose only sets Disposed once.
 */
using System;

namespace GameCore.Data
{
    public abstract class DropEntity : IDisposable
    {

        public DropObject DropObject;
        public abstract DropEntityTypes Type { get; }

        public bool isServer
        {
            get { return DropObject != null && DropObject.isServer; }
        }

        public abstract IDropStatus CreateDropStatus(PlayerObject player);

        public virtual RoleFlags CanBePickedBy { get { return RoleFlags.None; } }

        public bool Disposed { get; private set; }

        public virtual void Dispose()
        {
            if (Disposed) return;
            Disposed = true;
        }
    }
}
