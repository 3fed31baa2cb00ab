/*
 * Tracks one entry of a batch addition of objects into a structured view. It holds what is to be
 * added (expected guid, name, type, and factories for the object and its properties) and where it
 * goes: either under another entry of the same batch or under an existing SVNode. It also records
 * the outcome, meaning the added or merged guid and any exceptions. The adding code asks it for
 * parent info, object and properties, then reports progress through WasAdded or WasMerged,
 * ChildrenAdded, Loaded, EventsCalled and DoneForSingleObject. Each report goes to the optional
 * upstream handler along with the parent guid and the new guid. A parent entry must be reported
 * added or merged before its children look up their parent node, because they use its NewGuid.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal class SVMultipleAdditionData<TCallerContext> : IMultipleAdditionData
	{
		private readonly SVMultipleAdditionData<TCallerContext> _parent;
		private readonly int _iLevel;
		private readonly Guid _expectedGuid;
		private readonly string _name;
		private readonly Type _objectType;
		private readonly Func<IObject> _getObject;
		private readonly Func<IObjectProperty[]> _getProperties;
		private readonly IPastedObject _pastedObject;
		private readonly int _iIndex;
		private readonly StructuredView _structuredView;
		private readonly TCallerContext _callerContext;
		private readonly ObjectAdditionProgressHandler<TCallerContext> _upstreamHandler;

		private SVNode _parentNode;
		private Guid _newGuid;
		private bool _merged;
		private bool _added;
		private Exception _additionException;
		private LList<Exception> _eventExceptions;
		private IObject _cachedObject;

		public SVMultipleAdditionData(
			SVMultipleAdditionData<TCallerContext> parent,
			Guid expectedGuid,
			String stName,
			Type objectType,
			Func<IObject> getObject,
			Func<IObjectProperty[]> getProperties,
			IPastedObject pastedObject,
			SVNode parentNode,
			int iIndex,
			StructuredView structuredView,
			TCallerContext callerContext,
			ObjectAdditionProgressHandler<TCallerContext> upstreamHandler
			)
		{
			// At construction an entry has either a parent entry from the batch or an existing
			// node, not both.
			System.Diagnostics.Debug.Assert(parent == null || parentNode == null);
			_parent = parent;
			// For example, a parent node at level 2 gives level 3, and an entry with neither
			// parent gives 0.
			_iLevel =
				parent != null
					? parent.Level + 1
					: parentNode != null
						? parentNode.Level + 1
						: 0;
			_parentNode = parentNode;
			_iIndex = iIndex;
			_expectedGuid = expectedGuid;
			_name = stName;
			_objectType = objectType;
			_getObject = getObject;
			_getProperties = getProperties;
			_pastedObject = pastedObject;
			_structuredView = structuredView;
			_callerContext = callerContext;
			_upstreamHandler = upstreamHandler;
		}

		internal int Level
		{
			get { return _iLevel; }
		}

		internal TCallerContext CallerContext
		{
			get { return _callerContext; }
		}

		internal StructuredView StructuredView
		{
			get { return _structuredView; }
		}

		/// <summary>
		/// When only a parent entry was given, finds the node by that entry's NewGuid and caches
		/// it. This requires the parent to have been added or merged first.
		/// </summary>
		internal ISVNode GetSVParentNode()
		{
			if (_parentNode == null && _parent != null) {
				System.Diagnostics.Debug.Assert(_parent.NewGuid != Guid.Empty);
				_parentNode = (SVNode) StructuredView.GetNode(_parent.NewGuid);
				System.Diagnostics.Debug.Assert(_parentNode != null);
			}
			return _parentNode;
		}

		/// <summary>
		/// Finds the nearest non-folder ancestor guid. Folder objects get Guid.Empty. Otherwise the
		/// code walks up the folder entries of the batch, then up the folder nodes of the tree. If
		/// nothing is found, it uses Guid.Empty. It throws if the parent entry's addition failed.
		/// </summary>
		public ParentInfo GetParentInfo()
		{
			ParentInfo parentInfo = null;
			try {
				if (_parent != null && _parent.AdditionException != null) {
					throw new InvalidOperationException(string.Format(
					                                    	SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CannotAddObjectBecauseParentFailed"),
					                                    	_parent.AdditionException.Message),
					                                    _parent.AdditionException);
				}

				// If the current element is a folder itself, then make it toplevel
				if (typeof (IFolderObject).IsAssignableFrom(_objectType)) {
					parentInfo = new ParentInfo(Guid.Empty);
					return parentInfo;
				}

				// Find first non-folder parent
				SVMultipleAdditionData<TCallerContext> firstNonFolderParent = _parent;
				ISVNode parentNode = _parentNode;
				// For example, an entry under folder entry F, which sits under non-folder entry P,
				// resolves to P's NewGuid.
				while (firstNonFolderParent != null && typeof (IFolderObject).IsAssignableFrom(firstNonFolderParent.ObjectType)) {
					parentNode = firstNonFolderParent._parentNode;
					firstNonFolderParent = firstNonFolderParent._parent;
				}
				if (firstNonFolderParent != null) {
					System.Diagnostics.Debug.Assert(!typeof(IFolderObject).IsAssignableFrom(firstNonFolderParent.ObjectType));
					parentInfo = new ParentInfo(firstNonFolderParent.NewGuid);
					return parentInfo;
				}

				while (parentNode != null && parentNode.IsFolder)
					parentNode = parentNode.Parent;
				if (parentNode != null) {
					parentInfo = new ParentInfo(parentNode.ObjectGuid);
					return parentInfo;
				}

				// If nothing was found above, then this object is in a folder tree
				parentInfo = new ParentInfo(Guid.Empty);
				return parentInfo;
			}
			finally {
				// When the direct parent entry is a folder, its new guid is also recorded as the
				// folder for this structured view. This includes the case where the result is
				// Guid.Empty. Nothing is recorded when an exception leaves parentInfo null.
				if (parentInfo != null && _parent != null && typeof (IFolderObject).IsAssignableFrom(_parent.ObjectType))
					parentInfo.SetFolderObjectGuid(_structuredView.StructuredViewGuid, _parent.NewGuid);
			}
		}

		public Guid ExpectedGuid
		{
			get { return _expectedGuid; }
		}

		public string Name
		{
			get { return _name; }
		}

		public Type ObjectType
		{
			get { return _objectType; }
		}

		public IObject GetObject()
		{
			// The first factory result is cached. Folder objects are stamped with this structured
			// view's guid. A null result is not cached, so the factory runs again next time.
			if (_cachedObject == null) {
				_cachedObject = _getObject();
				if (_cachedObject is IFolderObject) {
					((IFolderObject) _cachedObject).StructuredViewGuid = StructuredView.StructuredViewGuid;
				}
			}
			return _cachedObject;
		}

		public IObjectProperty[] GetProperties()
		{
			// Not cached: each call runs the factory.
			return _getProperties();
		}

		public IPastedObject PastedObject
		{
			get { return _pastedObject; }
		}

		internal Guid NewGuid
		{
			get { return _newGuid; }
			private set { _newGuid = value; }
		}

		internal bool Merged
		{
			get { return _merged; }
			private set { _merged = value; }
		}

		internal bool Added
		{
			get { return _added; }
			private set { _added = value; }
		}

		/// <summary>
		/// Uses the same parent guid precedence as ParentGuid. An exception from the handler is
		/// collected through ExceptionDuringEvent rather than thrown.
		/// </summary>
		private void CallUpstreamHandler(ObjectAdditionProgressType type)
		{
			if (_upstreamHandler != null) {
				try {
					Guid parentGuid;
					if (_parent != null)
						parentGuid = _parent.NewGuid;
					else if (_parentNode != null)
						parentGuid = _parentNode.ObjectGuid;
					else
						parentGuid = Guid.Empty;
					_upstreamHandler(CallerContext, parentGuid, NewGuid, type);
				}
				catch (Exception ex) {
					ExceptionDuringEvent(ex);
				}
			}
		}

		/// <summary>
		/// The guid of the parent as the upstream handler is told it.
		/// </summary>
		internal Guid ParentGuid
		{
			get { return _parent != null ? _parent.NewGuid : _parentNode != null ? _parentNode.ObjectGuid : Guid.Empty; }
		}

		internal void DoneForSingleObject()
		{
			CallUpstreamHandler(ObjectAdditionProgressType.DoneForSingleObject);
		}

		public void WasAdded(Guid actualGuid)
		{
			System.Diagnostics.Debug.Assert(actualGuid != Guid.Empty);
			// The state is set before the handler is notified, so the handler and child entries
			// already see NewGuid.
			Added = true;
			Merged = false;
			NewGuid = actualGuid;

			CallUpstreamHandler(ObjectAdditionProgressType.Added);
		}

		public void WasMerged(Guid mergeTarget)
		{
			System.Diagnostics.Debug.Assert(mergeTarget != Guid.Empty);
			Added = false;
			Merged = true;
			NewGuid = mergeTarget;

			CallUpstreamHandler(ObjectAdditionProgressType.Merged);
		}

		public void ChildrenAdded()
		{
			CallUpstreamHandler(ObjectAdditionProgressType.ChildrenAdded);
		}

		public void Loaded()
		{
			CallUpstreamHandler(ObjectAdditionProgressType.Loaded);
		}

		public void ExceptionDuringAddition(Exception ex)
		{
			// Each entry is expected to record at most one addition failure. Child entries check
			// it in GetParentInfo.
			System.Diagnostics.Debug.Assert(_additionException == null);
			_additionException = ex;
		}

		public void ExceptionDuringEvent(Exception ex)
		{
			if (_eventExceptions == null) _eventExceptions = new LList<Exception>();
			_eventExceptions.Add(ex);
		}

		internal Exception AdditionException
		{
			get { return _additionException; }
		}

		internal ICollection<Exception> EventExceptions
		{
			// When there are none, returns a shared empty array instead of allocating a new list.
			get { return _eventExceptions ?? NO_EXCEPTIONS; }
		}

		public int Index
		{
			get { return _iIndex; }
		}

		public void EventsCalled()
		{
			// The structured view handles the entry first, and only then is the upstream handler
			// told.
			StructuredView.HandleMultipleObjectAddition(this);
			CallUpstreamHandler(ObjectAdditionProgressType.EventsCalled);
		}

		private static readonly IList<Exception> NO_EXCEPTIONS = new Exception[0];

		internal bool HasSameParentAs(SVMultipleAdditionData<TCallerContext> y)
		{
			// Reference comparison of both the parent entry and the parent node.
			return _parent == y._parent && _parentNode == y._parentNode;
		}
	}
}
