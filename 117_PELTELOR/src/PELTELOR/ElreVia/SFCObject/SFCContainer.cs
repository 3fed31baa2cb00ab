/*
 * Abstract base for SFC elements that hold an ordered list of child elements. The container
 * subscribes to its list's add and remove events so that each child's IdParent tracks the
 * container's Id. The Id is set on add and cleared to IDVOID on remove, and every child is
 * rewritten when the container's Id changes. The subscription is made again in AfterClone and
 * AfterDeserialize, so the handlers sit on the list the container holds after those steps.
 * Subclasses add children only through the protected Insert and Append.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SFCObject
{
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{CDD02D54-BE65-422d-9C4D-1389345678DD}")]
	[PELTELOR.ElreVia.Core.Objects.StorageVersion("3.3.0.0")]
	public abstract class SFCContainer : SFCElement, ISFCContainer
	{
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.AlwaysUseDefault)]
        [PELTELOR.ElreVia.Core.Objects.StorageVersion("3.3.0.0")]
        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("ElementList")]
		protected SFCElementList _elementList = new SFCElementList();

        public SFCContainer()
		{
            AttachEvents();
		}

        private void AttachEvents()
        {
            _elementList.ElementAdded   += new SFCElementEventHandler(HandleElementAdded);
            _elementList.ElementRemoved += new SFCElementEventHandler(HandleElementRemoved);
        }

        public override void AfterClone()
        {
            base.AfterClone();
            AttachEvents();
        }

        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
            AttachEvents();
        }

		#region ISFCItem interface

		public override long Id
		{
            get
            {
                return base.Id;
            }
			set
			{
				// Children receive the new value before base.Id is set, so they match the new Id
				// even while the base setter runs.
				foreach(SFCItem item in _elementList)
				{
					item.IdParent = value;
				}
                base.Id = value;
            }
		}

		#endregion
		
		public int Count
		{
			get
			{
				return _elementList.Count;
			}
		}

		public void Remove(ISFCElement sfcelem)
		{
			_elementList.Remove(sfcelem);
		}

        public int Find(ISFCElement sfcelem)
		{
			return _elementList.IndexOf(sfcelem);
		}
		
		/// <summary>
		/// Handlers attached here run alongside the container's own IdParent handlers on the same
		/// list events.
		/// </summary>
		public void AttachToElementAdded(SFCElementEventHandler eh)
		{
			_elementList.ElementAdded += eh;
		}

		public void AttachToElementRemoved(SFCElementEventHandler eh)
		{
			_elementList.ElementRemoved += eh;
		}

		public void DetachFromElementAdded(SFCElementEventHandler eh)
		{
			_elementList.ElementAdded -= eh;
		}

		public void DetachFromElementRemoved(SFCElementEventHandler eh)
		{
			_elementList.ElementRemoved -= eh;
		}

		public ISFCElement Get(int idx)
		{
			return _elementList[idx];
		}

		public void Remove(int idx)
		{
			_elementList.RemoveAt(idx);
		}

		protected void Insert(int idx, ISFCElement elem)
		{
			_elementList.Insert(idx, elem);
		}

		protected void Append(ISFCElement elem)
		{
			_elementList.Add(elem);
		}

        // Make sure the IdParent property is set correctly if an element
        // is added or removed later on
        private void HandleElementAdded(object sender, SFCElementEventArgs e)
        {
            // Throws if an added element is not an SFCItem, so every child put in the list must
            // derive from SFCItem.
            SFCItem item = e.Element as SFCItem;
            if (item == null)
                throw new ArgumentException("e.Element is not an SFCItem", "e");
            item.IdParent = Id;
        }

        private void HandleElementRemoved(object sender, SFCElementEventArgs e)
        {
            SFCItem item = e.Element as SFCItem;
            if (item == null)
                throw new ArgumentException("e.Element is not an SFCItem", "e");
            // Setting IdParent to IDVOID also resets the removed item's own Id to IDVOID, as the
            // SFCItem.IdParent setter does.
            item.IdParent = item.IDVOID;
        }

    }
}
