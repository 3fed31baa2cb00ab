using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Class provides a list of IVisualElemMember objects to store input information for visualization elements.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{17E26CD1-BB9B-47fe-A3D5-18FCD63B9C96}")]
    public class VisualElemMemberList : GenericObject2, IVisualElemMemberList, IEnumerable
    {
        /// <summary>
        /// Only this collection is serialized and duplicated. The id hashtable and the owner are
        /// not, so after loading the hashtable starts empty.
        /// </summary>
        [DefaultSerialization("VisualElemMemberList")]
        [DefaultDuplication(DuplicationMethod.Structural)]
        [StorageVersion("3.3.0.0")]
        private VisualElemMemberCollection _vecElemMemberList;

        /// <summary>
        /// Owning visualization element.
        /// </summary>
        private GenericVisualElem _owner;

        /// <summary>
        /// Hashtable storing the IElementMember values (with Id) 
        /// </summary>
        private System.Collections.Hashtable m_htIdToElementMember = new System.Collections.Hashtable();

        /// <summary>
        /// Constructor
        /// </summary>
        public VisualElemMemberList()
        {
            _vecElemMemberList = new VisualElemMemberCollection();
        }

        /// <summary>
        /// Number of element in the list.
        /// </summary>
        public int Count
        {
            get { return _vecElemMemberList.Count; }
        }

        /// <summary>
        /// Adds an IVisualElemMember element in the end of the list. 
        /// </summary>
        /// <param name="visualElemMember">Elem which will be added.</param>
        /// <returns>Returns the added position, -1 if not found.</returns>
        public int Add(IVisualElemMember visualElemMember)
        {
            // Hashtable.Add throws ArgumentException for an Id that is already present, before the
            // list is touched. The member must be a VisualElemMember instance, because the cast in
            // the next line requires it.
            m_htIdToElementMember.Add(visualElemMember.Id, visualElemMember);
            ((VisualElemMember)visualElemMember).SetOwner(_owner);
            int nAddedIndex = _vecElemMemberList.Add(visualElemMember);

            // Each change to the list triggers a rebuild of the owner's description tree. This
            // does nothing while no owner is set.
            InvalidateOwner();
            return nAddedIndex;
        }

        /// <summary>
        /// Inserts a visualization element at a specified position.
        /// </summary>
        /// <param name="nIndex">The position.</param>
        /// <param name="visualElemMember">The visualization element.</param>
        public void Insert(int nIndex, IVisualElemMember visualElemMember)
        {
            m_htIdToElementMember.Add(visualElemMember.Id, visualElemMember);
            ((VisualElemMember)visualElemMember).SetOwner(_owner);
            _vecElemMemberList.Insert(nIndex, visualElemMember);

            InvalidateOwner();
        }

        /// <summary>
        /// Removes an IVisualElemMember element from the list. 
        /// </summary>
        /// <param name="visualElemMember">Elem which is removed.</param>
        public void Remove(IVisualElemMember visualElemMember)
        {
            m_htIdToElementMember.Remove(visualElemMember.Id);
            // CollectionBase throws ArgumentException when the member is not in the list. By that
            // point the Id entry has already been removed from the hashtable.
            _vecElemMemberList.Remove(visualElemMember);

            InvalidateOwner();
        }

        /// <summary>
        /// Removes all IVisualElemMember that has the given id 
        /// </summary>
        /// <param name="id">Node id of elem which is removed.</param>
        public void RemoveByTypeNodeId(long id)
        {
            // The loop runs backwards so that RemoveAt does not shift entries that have not been
            // visited yet. Every entry with the id is removed, not only the first.
            for (int i = _vecElemMemberList.Count - 1; i >= 0; i--)
            {
                if (_vecElemMemberList[i].Id == id)
                {
                    _vecElemMemberList.RemoveAt(i);
                }
            }
            // Removing a key that is not present does nothing.
            m_htIdToElementMember.Remove(id);

            InvalidateOwner();
        }

        /// <summary>
        /// Returns the list element with the specified index.
        /// </summary>
        /// <param name="nIndex">Identifies the position of elem in the list.</param>
        /// <returns>Returns the element with the specified index.</returns>
        public IVisualElemMember GetVisualElemMember(int nIndex)
        {
            return _vecElemMemberList[nIndex];
        }

        /// <summary>
        /// Returns the list element with the specified id.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <returns>Returns the element with the specified id. Returns <c>null</c> if element does not exist.</returns>
        public IVisualElemMember GetVisualElemMemberByTypeNodeId(long id)
        {
            // The hashtable is the fast path. The linear scan below covers members that are in the
            // list without a hashtable entry, such as those loaded from storage.
            if (m_htIdToElementMember.ContainsKey(id))
                return (IVisualElemMember)m_htIdToElementMember[id];

            foreach (IVisualElemMember visualElemMember in _vecElemMemberList)
            {
                if (visualElemMember.Id == id)
                    return visualElemMember;
            }
            // Returns null when no member has the id.
            return null;
        }

        /// <summary>
        /// Indexer of the list.
        /// </summary>
        public IVisualElemMember this[int nIndex]
        {
            get
            {
                return _vecElemMemberList[nIndex];
            }
            set
            {
                m_htIdToElementMember.Remove(_vecElemMemberList[nIndex].Id);
                m_htIdToElementMember[value.Id] = value;
                ((VisualElemMember)value).SetOwner(_owner);
                _vecElemMemberList[nIndex] = value;

                InvalidateOwner();
            }
        }

        /// <summary>
        /// Determines the index of a specific item in the list.
        /// </summary>
        /// <param name="visualElemMember">Identifies the position of added elem in the list.</param>
        /// <returns>Return the index of a specific item in the list.</returns>
        private int IndexOf(Object visualElemMember)
        {
            // The match is by reference, not by Equals. Returns -1 when the object is not in the
            // list.
            for (int i = 0; i < _vecElemMemberList.Count; i++)
            {
                if (Object.ReferenceEquals(visualElemMember, _vecElemMemberList[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Enumerator for IVisualElemMember entries.
        /// </summary>
        /// <returns>Returns the instance of IVisualElemMember entries, true if it was a success, otherwise false.</returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            // Changing the list while enumerating makes the enumerator throw
            // InvalidOperationException on the next step.
            return _vecElemMemberList.GetEnumerator();
        }

        /// <summary>
        /// Sets the owner for the element member
        /// </summary>
        internal void SetOwner(GenericVisualElem genericVisualElem)
        {
            // The owner must not be null. This is checked only in debug builds.
            System.Diagnostics.Debug.Assert(genericVisualElem != null, "genericVisualElem != null");

            _owner = genericVisualElem;

            // Set also all attached member owners to be able to point back to the parent elements;
            for (int i = 0; i < _vecElemMemberList.Count; i++)
            {
                ((VisualElemMember)_vecElemMemberList[i]).SetOwner(genericVisualElem);
            }

            // No InvalidateOwner: Object is being created/filled.
        }

        /// <summary>
        /// Nothing is invalidated until SetOwner has been called. Changes made while the object is
        /// being filled therefore cause no rebuild.
        /// </summary>
        private void InvalidateOwner()
        {
            if (_owner != null)
            {
                _owner.InvalidateDescriptionTree();
            }
        }
    }

    /// <summary>
    /// Class provides a collection of IVisualElemMember objects to store input information for visualization elements.
    /// </summary>
    [TypeGuid("{A4B83BEA-3742-489c-9FE8-D96D68DBA7AB}")]
    [StorageVersion("3.3.0.0")]
    public class VisualElemMemberCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VisualElemMemberCollection()
        {
        }

        /// <summary>
        /// Adds an IVisualElemMember element in the end of the VisualElemMemberCollection. 
        /// </summary>
        /// <param name="visualElemMember">Elem which will be added.</param>
        /// <returns>Returns the added position, -1 if not found.</returns>
        public int Add(IVisualElemMember visualElemMember)
        {
            // Returns the zero-based index at which the member was appended.
            return this.List.Add(visualElemMember);
        }

        /// <summary>
        /// Inserts an IVisualElemMember element in the list at the specified index. 
        /// </summary>
        /// <param name="visualElemMember">Elem which will be inserted.</param>
        /// <param name="nIndex">Elem will be added to VisualElemMemberCollection at this index</param>
        public void Insert(int nIndex, IVisualElemMember visualElemMember)
        {
            this.List.Insert(nIndex, visualElemMember);
        }

        /// <summary>
        /// Removes an IVisualElemMember element from the VisualElemMemberCollection. 
        /// </summary>
        /// <param name="visualElemMember">Elem which is removed.</param>
        public void Remove(IVisualElemMember visualElemMember)
        {
            this.List.Remove(visualElemMember);
        }


        /// <summary>
        /// Returns the list element with the specified index.
        /// </summary>
        /// <param name="nIndex">Identifies the position of elem in the list.</param>
        /// <returns>Returns the element with the specified index.</returns>
        public IVisualElemMember GetVisualElemMember(int nIndex)
        {
            return (IVisualElemMember)this.List[nIndex];
        }

        /// <summary>
        /// Indexer of VisualElemMemberCollection.
        /// </summary>
        public IVisualElemMember this[int nIndex]
        {
            get
            {
                return (IVisualElemMember)this.List[nIndex];
            }
            set
            {
                this.List[nIndex] = value;
            }
        }

    }
}
