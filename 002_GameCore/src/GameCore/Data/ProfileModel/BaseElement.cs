/*
 * Base of every profile model element: holds a serialized integer id and three virtual hooks,
 * empty here, that subclasses override to copy data between serialized fields and live cells and
 * to resolve links.
 */
using System;
using UnityEngine;

namespace GameCore.Data.ProfileModel
{
    [Serializable]
    public class BaseElement<TConcrete> : IElement, ISerializable
        where TConcrete : BaseElement<TConcrete>, new()
    {
        public BaseElement()
        {
        }
        public BaseElement(int id)
        {
            _id = id;
        }
        [SerializeField]
        private int _id;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public virtual void PrepareAfterLoading() { }
        public virtual void PrepareBeforeSaving() { }
        public virtual void PrepareLinksAfterLoading(Profile profile) { }

    }

}
