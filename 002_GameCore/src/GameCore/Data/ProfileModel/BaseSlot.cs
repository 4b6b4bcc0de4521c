/*
 * Slot holding at most one element in an observable cell, with the element also kept in a
 * serialized field for JSON. Loading and saving move the element between the two, and an element
 * whose id is 0 is treated the same as no element.
 */
using System;
using UnityEngine;

namespace GameCore.Data.ProfileModel
{
    [Serializable]
    public abstract class BaseSlot<TSlot, TElement, TOuterElement> : BaseElement<TSlot>, ISlot<TOuterElement>
        where TSlot : BaseSlot<TSlot, TElement, TOuterElement>, new()
        where TElement : class, IElement, TOuterElement
        where TOuterElement : class, IElement
    {
        public BaseSlot()
        {

        }
        public BaseSlot(int id) : base(id)
        {

        }

        public bool IsEmpty { get { return Object.value == null || Object.value.Id == 0; } }

        [SerializeField] private TElement s_element;
        [NonSerialized] public readonly Cell<TElement> Object = new Cell<TElement>();

        ICell<TOuterElement> _slotCell;
        /// <summary>
        /// The interface view is a mapped cell created on first use, so its listeners see the same
        /// value cast to the outer type.
        /// </summary>
        ICell<TOuterElement> ISlot<TOuterElement>.Object { get { return _slotCell ?? (_slotCell = Object.Map((TElement val) => (TOuterElement)val)); } }
        
        public override void PrepareAfterLoading()
        {
            base.PrepareAfterLoading();
            Object.value = s_element != null && s_element.Id != 0 ? s_element : null;
            if (Object.value != null)
            {
                Object.value.PrepareAfterLoading();
            }
        }
        public override void PrepareBeforeSaving()
        {
            s_element = !IsEmpty ? Object.value : null;
            if (s_element != null)
            {
                s_element.PrepareBeforeSaving();
            }
            base.PrepareBeforeSaving();
        }
        /// <summary>
        /// Subclasses resolve their own links in OnPrepareLinksAfterLoading, which runs after the
        /// base hook.
        /// </summary>
        public override void PrepareLinksAfterLoading(Profile profile)
        {
            base.PrepareLinksAfterLoading(profile);
            OnPrepareLinksAfterLoading(profile);
        }
        protected abstract void OnPrepareLinksAfterLoading(Profile profile);
    }
}
