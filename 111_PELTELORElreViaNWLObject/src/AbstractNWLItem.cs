using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.NWLObject
{
    abstract class AbstractNWLItem : GenericObject2, INWLItem, IModification
	{
        /// <summary>
        /// Unique ID used for referencing in PointOfViewObject. 
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Id")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        protected long _id = -1;

        #region INWLItem Members

        /// <summary>
        /// Unique ID used for referencing in PointOfViewObject. 
        /// </summary>
        public long Id
		{
			get { return _id; }
			set { _id = value; }
		}

        #endregion

		#region IModification Members

        /// <summary>
        /// Only _id carries serialization attributes here, so these flags are per edit session and
        /// are lost when the item is stored.
        /// </summary>
        private bool _bAdded;
		/// <summary>
		/// Is true here after the object was added. Set externally by the editor during the current edit session.
		/// </summary>
		public bool Added 
		{ 
			get{ return _bAdded; }  
			set{ _bAdded = value; }
		}

        private bool _bDeleted;
		/// <summary>
		/// Is true here after the object was deleted. The engine has to react to this and set the property
		/// _obDeletedAfter accordingly. Then the deletion flag has to be reset.
		/// </summary>
		public bool Deleted
		{
			get{ return _bDeleted; } 
			set{ _bDeleted = value; }  
		}

        private bool _bChanged;
		/// <summary>
		/// Is the object changed or not ? This means independent from any renabling or undo steps etc. It is a pure
		/// flag for the client (GUI), which means "element has changed". Intended to affect the way how the element
		/// is drawn (color e.g.) or any rules (whatsoever) dependent on the fact that the user has changed the element.
		/// E.g. a rule like: a changed element of this kind is not allowed to be located next to too many other changed
		/// elements.
		/// </summary>
		public bool Changed
		{
			get{ return _bChanged;  } 
			set{ _bChanged = value; }  
		}

        /// <summary>
        /// The Accepted comment below allows setting it only for items that were Added and never
        /// resetting it once true. The setter does not check either rule.
        /// </summary>
        private bool _bAccepted;
		/// <summary>
		/// Accepted means: "current state of element has been accespted by the editor".
		/// The editor is intended to set this flag via the methods "Accept" and "AcceptAll"
		/// This flag should lead to resetting _bAdded, _bDeleted and _bChanged flags (pure GUI-flags) in the area of
		/// thesaurus elements which are intended to be deleted in "most present" implementations of user interface.
		/// Additionally this flag is intended to lead to the removal of "Until Change" labels when an editor does a
		/// "Refresh All".
		/// For internal use:
		/// This flag may be set to true only by an editor, with the restriction that it is allowed only for newly "Added"
		/// elements. Setting it once to true mustn't be resetted! It is evaluated only by certain editors and is not
		/// serializable.
		/// </summary>
		public bool Accepted
		{
			get{ return _bAccepted; }
			set{ _bAccepted = value; }
		}

        /// <summary>
        /// Per the comment below, the engine sets this after reacting to Deleted, and the Deleted
        /// flag is then reset.
        /// </summary>
        private bool _bDeletedAfter;
		/// <summary>
		/// Can be true only right after deletion. In the real thesaurus structure is the deleted element no longer 
		/// available. So it is marked as deleted by engine. "Next time" 
		/// e.g. via hash element map transformation new GUI-structure elements are created but this present node is
		/// never added as node to the result tree. Therefore GUI never knows that it is deleted. 
		/// Only the user interface can do this, because deleted elements have to be visible in "UseCase"s. Here I
		/// chose the way of propagation: element must be transferred in its "Deleted" state to client.
		/// By propagation lower level element appears marked as deleted in "current version2 view, because e.g. a member of a structure can be deleted
		/// while the structure is not deleted. In such a case editing client allows deleted variable in "Use Case"
		/// retain visible for some time. In this cases client has to take care that the values "obDeletedAfter" and
		/// "obDeletedBefore" are handled correctly
		/// </summary>
		public bool DeletedAfter
		{
			get{ return _bDeletedAfter; }
			set{ _bDeletedAfter = value; }
		}

        private bool _bDeletedBefore;
		/// <summary>
		/// Analog DeletedAfter
		/// </summary>
		public bool DeletedBefore
		{
			get{ return _bDeletedBefore; } 
			set{ _bDeletedBefore = value; }  
		}

		#endregion
	}
}
