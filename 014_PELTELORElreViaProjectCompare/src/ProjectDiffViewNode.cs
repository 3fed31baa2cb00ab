/*
 * Represents one row of a side-by-side project diff tree. Each node pairs a left and a right
 * object guid with a diff state, an accept state and any recorded exceptions, and hangs under a
 * parent in a ProjectDiffViewModel. GetValue turns that state into cell data: column 0 describes
 * the left side, column 1 holds four status icons, and column 2 describes the right side. Accept
 * changes and failures reach a node by depth-first search on the guid pair and are reported
 * through the model's RaiseChanged with the parent and index. The index fields must stay in step
 * with _childNodes, which AddChildNode and SwapChildren maintain.
 */
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Drawing;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.ProjectCompare
{
	class ProjectDiffViewNode : ITreeTableNode2
	{
		#region Constructors
		/// <summary>
		/// A null parent is handled by the change notifications, which then take the index from the
		/// model's Sentinel. Any failures passed in are copied into the node's own set.
		/// </summary>
		internal ProjectDiffViewNode(
			ProjectDiffViewModel model,
			ProjectDiffViewNode parent,
			Guid leftObjectGuid,
			Guid rightObjectGuid,
			DiffState diffState,
			int nIndexInParent,
			IEnumerable<Exception> failures
			)
		{
			if (null == model)
				throw new ArgumentNullException("model");
				
			_model = model;
			_parent = parent;
			_leftObjectGuid = leftObjectGuid;
			_rightObjectGuid = rightObjectGuid;
			_diffState = diffState;
			_nIndexInParent = nIndexInParent;
			if (null != failures)
			{
				_failures.UnionWith(failures);
			}
		}
		#endregion
		
		
		#region Attributes
		internal bool MarkedAsFailure
		{
			get
			{
				return _failures.Count > 0;
			}
		}
		
		/// <summary>
		/// Prefers the right guid, then the left one, and returns Guid.Empty only when both are
		/// empty.
		/// </summary>
		internal Guid Id
		{
			get
			{
				if (_rightObjectGuid != Guid.Empty)
				{
					return _rightObjectGuid;
				}
				else if (_leftObjectGuid != Guid.Empty)
				{
					return _leftObjectGuid;
				}
				else
				{
					return Guid.Empty;
				}
			}
		}
		#endregion
		
		

		#region Operations
		internal void AddChildNode(ProjectDiffViewNode childNode)
		{
			if (null == childNode)
				throw new ArgumentNullException("childNode");
				
			_childNodes.Add(childNode);
			// The stored index is the new position, so it matches GetChild(index) until the list
			// is reordered.
			childNode._nIndexInParent = _childNodes.Count - 1;
		}
		
		
		internal int IndexInParent
		{
			get
			{
				return _nIndexInParent;
			}
			set
			{
				_nIndexInParent = value;
			}
		}
		
		
		internal DiffState DiffState
		{
			get
			{
				return _diffState;
			}
		}
		
		
		
		internal AcceptState AcceptState
		{
			get
			{
				return _acceptState;
			}
			set
			{
				// Only a real change raises a notification, so assigning the same state again is
				// silent.
				if (_acceptState != value)
				{
					_acceptState = value;
					_model.RaiseChanged(new TreeTableModelEventArgs(_parent, _nIndexInParent, this));
				}
			}
		}
		
		
		internal Guid LeftObjectGuid
		{
			get
			{
				return _leftObjectGuid;
			}
			set
			{
				_leftObjectGuid = value;
			}
		}
		
		
		internal Guid RightObjectGuid
		{
			get
			{
				return _rightObjectGuid;
			}
		}
		
		

		#region ITreeTableNode implementation

		public int ChildCount
		{
			get
			{
				return _childNodes.Count;
			}
		}
		
		
		public ITreeTableNode GetChild(int nIndex)
		{
			return _childNodes[nIndex];
		}
		
		
		public int GetIndex(ITreeTableNode node)
		{
			if (node is ProjectDiffViewNode)
			{
				return ((ProjectDiffViewNode)node)._nIndexInParent;
			}
			else
			{
				return -1;
			}
		}
		
		
		/// <summary>
		/// Types with a localized display name need the object itself loaded for reading; all other
		/// types use the stub's name.
		/// </summary>
		private static string GetObjectName(IMetaObjectStub mos)
		{
			if (typeof(IHasLocalizedDisplayName).IsAssignableFrom(mos.ObjectType))
			{
				return ((IHasLocalizedDisplayName)SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object).LocalizedDisplayName;
			}
			else
			{
				return mos.Name;
			}
		}
		
		
		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
			case 0:
				// A failed node still tries to show a name: it reads the left stub first, the
				// right one if the left guid is invalid, and shows an empty name if that lookup
				// also throws (the outer catch).
				if (MarkedAsFailure)
				{
					try
					{
						IMetaObjectStub mos;
						try
						{
							mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.LeftProject.ProjectHandle, _leftObjectGuid);
						}
						catch (InvalidObjectGuidException)
						{
							mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.RightProject.ProjectHandle, RightObjectGuid);
						}
						Debug.Assert(null != mos);
						return new ProjectDiffViewNodeObjectData(
							Common.MarkedAsFailure,
							GetObjectName(mos),
							Color.Black,
							Color.Yellow,
							FontStyle.Bold);
					}
					catch (InvalidObjectGuidException)
					{
						return new ProjectDiffViewNodeObjectData(
							Common.MarkedAsFailure,
							string.Empty,
							Color.Black,
							Color.Yellow,
							FontStyle.Bold);
					}
				}
				else if (Common.IsEqual(_diffState))
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.LeftProject.ProjectHandle, _leftObjectGuid);
					Debug.Assert(null != mos);
					return new ProjectDiffViewNodeObjectData(
						GetImage(mos),
						GetObjectName(mos),
						Color.Black,
						Color.White,
						FontStyle.Regular);
				}
				else if (Common.IsAdded(_diffState))
				{
					// Added objects are read from the left project only, and column 2 leaves their
					// cell blank. When accepted, single-column display shows the object in gold,
					// while two-column display blanks this cell.
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.LeftProject.ProjectHandle, _leftObjectGuid);
					Debug.Assert(null != mos);
					if (_model.SingleColumnDisplay && Common.IsContentAccepted(_acceptState))
					{
						return new ProjectDiffViewNodeObjectData(
							GetImage(mos),
							GetObjectName(mos),
							Color.Green,
							Color.Gold,
							FontStyle.Bold);
					}
					else if (Common.IsContentAccepted(_acceptState))
					{
						return new ProjectDiffViewNodeObjectData(
							Common.Empty,
							string.Empty,
							Color.Green,
							Color.Gold,
							FontStyle.Bold);
					}
					else
					{	
						return new ProjectDiffViewNodeObjectData(
							GetImage(mos),
							GetObjectName(mos),
							Color.Green,
							Color.LightGray,
							FontStyle.Bold);
					}
				}
				else if (Common.IsDeleted(_diffState))
				{
					// Deleted objects are read from the right project. Column 0 shows them when
					// accepted or in single-column display, and shows an empty cell otherwise.
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.RightProject.ProjectHandle, _rightObjectGuid);
					Debug.Assert(null != mos);
					if (Common.IsContentAccepted(_acceptState))
					{
						return new ProjectDiffViewNodeObjectData(
							GetImage(mos),
							GetObjectName(mos),
							Color.Blue,
							Color.Gold,
							FontStyle.Bold);
					}
					else if (_model.SingleColumnDisplay)
					{
						return new ProjectDiffViewNodeObjectData(
							GetImage(mos),
							GetObjectName(mos),
							Color.Blue,
							Color.LightGray,
							FontStyle.Bold);
					}
					else
					{
						return new ProjectDiffViewNodeObjectData(
							Common.Empty,
							string.Empty,
							Color.Blue,
							Color.LightGray,
							FontStyle.Bold);
					}
				}
				else if (Common.IsAnythingChanged(_diffState))
				{
					IMetaObjectStub mosL = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.LeftProject.ProjectHandle, _leftObjectGuid);
					IMetaObjectStub mos = mosL;
					// For an accepted move the name comes from the right object, while the icon
					// stays that of the left object.
					if (_diffState.HasFlag(DiffState.MoveChange) && Common.IsContentAccepted(_acceptState))
					{
						mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.RightProject.ProjectHandle, _rightObjectGuid);
					}
					Debug.Assert(null != mosL);
					FontStyle style;
					// Text is bold only when the content differs; any other kind of change on its
					// own keeps regular text.
					if (Common.IsContentDifferent(_diffState))
					{
						style = FontStyle.Bold;
					}
					else
					{
						style = FontStyle.Regular;
					}
					if (Common.IsContentAccepted(_acceptState))
					{
						return new ProjectDiffViewNodeObjectData(
							GetImage(mosL),
							GetObjectName(mos),
							Color.Red,
							Color.Gold,
							style);
					}
					else
					{
						return new ProjectDiffViewNodeObjectData(
							GetImage(mosL),
							GetObjectName(mos),
							Color.Red,
							Color.LightGray,
							style);
					}
				}
				else
				{
					Debug.Fail("Unknown diffstate");
					return null;
				}
			case 1:
				// The four slots, in order, are the content/addition/deletion or failure icon,
				// then folder, access rights and properties. Each slot holds an accepted or a
				// different icon, or Common.Empty when that aspect is unchanged.
				Image[] images = new Image[4];
				if (MarkedAsFailure)
				{
					images[0] = Common.MarkedAsFailure;
				}
				else if (Common.IsContentDifferent(_diffState))
				{
					if (Common.IsContentAccepted(_acceptState))
					{
						 images[0] = Common.AcceptedContents;
					}
					else
					{
						 images[0] = Common.DifferentContent;
					}
				}
				else if (Common.IsAdded(_diffState) && Common.IsContentAccepted(_acceptState))
				{
					images[0] = Common.AcceptedDeletion;
				}
				else if (Common.IsDeleted(_diffState) && Common.IsContentAccepted(_acceptState))
				{
					images[0] = Common.AcceptedAddition;
				}
				else
				{
					images[0] = Common.Empty;
				}
				images[1] = Common.IsFolderDifferent(_diffState) ? (Common.IsFolderAccepted(_acceptState) ? Common.AcceptedFolder : Common.DifferentFolder) : Common.Empty;
				images[2] = Common.IsAccessRightsDifferent(_diffState) ? (Common.IsAccessRightsAccepted(_acceptState) ? Common.AcceptedAccessRights : Common.DifferentAccessRights) : Common.Empty;
				images[3] = Common.IsPropertiesDifferent(_diffState) ? (Common.IsPropertiesAccepted(_acceptState) ? Common.AcceptedProperties : Common.DifferentProperties) : Common.Empty;
				return new ProjectDiffViewNodeDiffData(images, _diffState, _acceptState);
			case 2:
				// Unlike column 0, there is no fallback to the left stub here; an invalid right
				// guid yields an empty name.
				if (MarkedAsFailure)
				{
					try
					{
						IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.RightProject.ProjectHandle, _rightObjectGuid);
						Debug.Assert(null != mos);
						return new ProjectDiffViewNodeObjectData(
							Common.MarkedAsFailure,
							GetObjectName(mos),
							Color.Black,
							Color.Yellow,
							FontStyle.Bold);
					}
					catch (InvalidObjectGuidException)
					{
						return new ProjectDiffViewNodeObjectData(
							Common.MarkedAsFailure,
							string.Empty,
							Color.Black,
							Color.Yellow,
							FontStyle.Bold);
					}
				}
				else if (Common.IsEqual(_diffState))
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.RightProject.ProjectHandle, _rightObjectGuid);
					Debug.Assert(null != mos);
					return new ProjectDiffViewNodeObjectData(
						GetImage(mos),
						GetObjectName(mos),
						Color.Black,
						Color.White,
						FontStyle.Regular);
				}
				else if (Common.IsAdded(_diffState))
				{
					// An added object has nothing on the right side, so this cell stays blank.
					return new ProjectDiffViewNodeObjectData(
						Common.Empty,
						string.Empty,
						Color.Green,
						Color.LightGray,
						FontStyle.Bold);
				}
				else if (Common.IsDeleted(_diffState))
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.RightProject.ProjectHandle, _rightObjectGuid);
					Debug.Assert(null != mos);
					return new ProjectDiffViewNodeObjectData(
						GetImage(mos),
						GetObjectName(mos),
						Color.Blue,
						Color.LightGray,
						FontStyle.Bold);
				}
				else if (Common.IsAnythingDifferent(_diffState))
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.RightProject.ProjectHandle, _rightObjectGuid);
					Debug.Assert(null != mos);
					FontStyle style;
					if (Common.IsContentDifferent(_diffState))
					{
						style = FontStyle.Bold;
					}
					else
					{
						style = FontStyle.Regular;
					}
					return new ProjectDiffViewNodeObjectData(
						GetImage(mos),
						GetObjectName(mos),
						Color.Red,
						Color.LightGray,
						style);
				}
				else
				{
					Debug.Fail("Unknown diffstate");
					return null;
				}
			default:
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}
		
		
		public bool HasChildren
		{
			get
			{
				return _childNodes.Count > 0;
			}
		}
		
		
		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}
		
		
		public ITreeTableNode Parent
		{
			get
			{
				return _parent;
			}
		}
		
		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		/// <summary>
		/// Both indices are rewritten after the swap, so GetIndex and the change notifications keep
		/// pointing at the correct rows.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			ProjectDiffViewNode tmp = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = tmp;
			_childNodes[nIndex1]._nIndexInParent = nIndex1;
			_childNodes[nIndex2]._nIndexInParent = nIndex2;
		}
		#endregion



		/// <summary>
		/// True when this node or any descendant has an accept state other than Neutral; the check
		/// stops at the first such node.
		/// </summary>
		internal bool IsDirty()
		{
			if (_acceptState != AcceptState.Neutral)
			{
				return true;
			}
			
			for (int i = 0; i < ChildCount; i++)
			{
				ProjectDiffViewNode child = (ProjectDiffViewNode)GetChild(i);
				if (child.IsDirty())
				{
					return true;
				}
			}
			
			return false;
		}
		#endregion
		
		
		#region Misc Operation
		/// <summary>
		/// Asks the frame for a complex icon with false, then with true, and otherwise falls back
		/// to GetIcon, converting the result from its handle. It returns null only if GetIcon
		/// returns null.
		/// </summary>
		private static Image GetImage(IMetaObjectStub mos)
		{
			Debug.Assert(mos != null);
			IFrame frame = SystemInstances.Engine.Frame;
			if ((frame != null) && (frame is IFrame2))
			{
				IFrame2 frame2 = frame as IFrame2;
				Image img = frame2.GetComplexIconForObject(mos, false);
				if (img != null)
				{
					return img;
				}
				img = frame2.GetComplexIconForObject(mos, true);
				if (img != null)
				{
					return img;
				}
			}
			   
			Icon icon = GetIcon(mos);
			if (icon != null)
			{
				return Bitmap.FromHicon(icon.Handle);
			}
			return null;
		}
		
		
		/// <summary>
		/// Common.EmptyIcon is used when there is no frame or when neither icon request returns
		/// one.
		/// </summary>
		private static Icon GetIcon(IMetaObjectStub mos)
		{
			Debug.Assert(mos != null);
			
			IFrame frame = SystemInstances.Engine.Frame;
			Icon icon = (frame != null) ? frame.GetIconForObject(mos, false) : null;
			if (icon == null && frame != null) icon = frame.GetIconForObject(mos, true);
			if (icon == null) icon = Common.EmptyIcon;
			return icon;
		}
		
		
		/// <summary>
		/// Gives the same text for every column: the messages of all recorded failures, one per
		/// line, or null when there are none.
		/// </summary>
		public string GetToolTipText(int nColumnIndex)
		{
			if (0 < _failures.Count)
			{
				return string.Join(Environment.NewLine, _failures.Select(f => f.Message));
			}
			else
			{
				return null;
			}
		}
		#endregion
		
		
		#region Merging and accepting
		/// <summary>
		/// Searches the subtree depth-first for the node with exactly this guid pair. The first
		/// match gets the failures added and a change raised, and the search stops there. Returns
		/// false if no node in the subtree matches.
		/// </summary>
		internal bool MarkAsFailure(Guid leftObjectGuid, Guid rightObjectGuid, IEnumerable<Exception> failures)
		{
			Debug.Assert(null != failures);
			if (LeftObjectGuid == leftObjectGuid
				&& RightObjectGuid == rightObjectGuid)
			{
				_failures.UnionWith(failures);
				// A top-level node has no parent, so the index comes from the model's Sentinel
				// instead.
				_model.RaiseChanged(new TreeTableModelEventArgs(
					_parent,
					(_parent ?? _model.Sentinel).GetIndex(this),
					this));
				return true;
			}
			else
			{
				foreach (ProjectDiffViewNode child in _childNodes)
				{
					if (child.MarkAsFailure(leftObjectGuid, rightObjectGuid, failures))
					{
						return true;
					}
				}
				return false;
			}
		}
		
		
		/// <summary>
		/// Only changed nodes without failures take the state, but the whole subtree is still
		/// visited, so the children of equal or failed nodes are set too. The explicit notification
		/// here fires even when the setter has already notified or the state was unchanged.
		/// </summary>
		internal void SetAllAccepted(AcceptState state)
		{
			if (Common.IsAnythingChanged(DiffState) && 0 == _failures.Count)
			{
				AcceptState = state;
				_model.RaiseChanged(new TreeTableModelEventArgs(_parent, (_parent ?? _model.Sentinel).GetIndex(this), this));
			}
			foreach (ProjectDiffViewNode child in _childNodes)
			{
				child.SetAllAccepted(state);
			}
		}
		
		
		/// <summary>
		/// Unlike SetAllAccepted, this sets the state without checking the diff state or failures.
		/// </summary>
		/// <summary>
		/// Finds the node of the guid pair in this subtree, as SetAcceptState does, and gives its accept state.
		/// </summary>
		internal bool GetAcceptState(Guid leftObjectGuid, Guid rightObjectGuid, out AcceptState state)
		{
			if (LeftObjectGuid == leftObjectGuid
				&& RightObjectGuid == rightObjectGuid)
			{
				state = AcceptState;
				return true;
			}
			foreach (ProjectDiffViewNode child in _childNodes)
			{
				if (child.GetAcceptState(leftObjectGuid, rightObjectGuid, out state))
				{
					return true;
				}
			}
			state = AcceptState.Nothing;
			return false;
		}

		/// <summary>
		/// Searches depth-first, like MarkAsFailure. The setter notifies only on a real change, and
		/// a further notification follows regardless.
		/// </summary>
		internal bool SetAcceptState(Guid leftObjectGuid, Guid rightObjectGuid, AcceptState state)
		{
			if (LeftObjectGuid == leftObjectGuid
				&& RightObjectGuid == rightObjectGuid)
			{
				AcceptState = state;
				_model.RaiseChanged(new TreeTableModelEventArgs(_parent, (_parent ?? _model.Sentinel).GetIndex(this), this));
				return true;
			}
			else
			{
				foreach (ProjectDiffViewNode child in _childNodes)
				{
					if (child.SetAcceptState(leftObjectGuid, rightObjectGuid, state))
					{
						return true;
					}
				}
				return false;
			}
		}
		

		/// <summary>
		/// True only if this node and every descendant have left Neutral; a single Neutral node
		/// anywhere in the subtree makes it false.
		/// </summary>
		internal bool IsEverythingAccepted()
		{
			if (_acceptState == AcceptState.Neutral)
			{
				return false;
			}
			else
			{
				for (int i = 0; i < ChildCount; ++i)
				{
					ProjectDiffViewNode child = (ProjectDiffViewNode)GetChild(i);
					if (!child.IsEverythingAccepted())
					{
						return false;
					}
				}
				return true;
			}
		}
		
		
		/// <summary>
		/// Counts the nodes in the subtree whose diff state shares at least one flag with state and
		/// whose accept state is not Neutral. For example, passing two flags OR-ed together counts
		/// a node that has either flag exactly once.
		/// </summary>
		internal int GetAcceptedDiffStateCount(DiffState state)
		{
			int nCount = 0;
			if ((state & DiffState) != 0 && AcceptState != AcceptState.Neutral)
			{
				nCount++;
			}
			for (int i = 0; i < ChildCount; ++i)
			{
				ProjectDiffViewNode child = (ProjectDiffViewNode)GetChild(i);
				nCount += child.GetAcceptedDiffStateCount(state);
			}
			return nCount;
		}


		#endregion
		
		#region Private Attributes
		/// <summary>
		/// The list order is the row order, and each child's _nIndexInParent must equal its
		/// position here.
		/// </summary>
		private readonly LList<ProjectDiffViewNode> _childNodes = new LList<ProjectDiffViewNode>();
		/// <summary>
		/// A set, so the same exception reported twice is kept only once.
		/// </summary>
		private readonly System.Collections.Generic.HashSet<Exception> _failures = new System.Collections.Generic.HashSet<Exception>();
		
		private ProjectDiffViewModel _model;
		private ProjectDiffViewNode _parent;
		
		private Guid _leftObjectGuid;
		private Guid _rightObjectGuid;

		private DiffState _diffState;
		private AcceptState _acceptState;
		
		private int _nIndexInParent;
		#endregion
	}
}
