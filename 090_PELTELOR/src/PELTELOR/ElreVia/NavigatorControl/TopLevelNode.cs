namespace PELTELOR.ElreVia.NavigatorControl
{
	using System;
	using System.Drawing;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Views;

	/// <summary>
	/// Node that represents the project(s).
	/// </summary>
	public class TopLevelNode : ITreeTableNode
	{
		#region Fields
		private TreeTableModel _model;
		/// <summary>
		/// Child object GUIDs in display order. The list is null while there are no children, so
		/// every reader treats null as an empty list.
		/// </summary>
		private LList<Guid> _childObjectGuids;
		#endregion Fields

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="TopLevelNode"/> class.
		/// </summary>
		/// <param name="model">Model to which this node is asociated.</param>
		public TopLevelNode(TreeTableModel model)
		{
			if(model == null)
			{
				throw new ArgumentNullException("model");
			}
			_model = model;
		}
		#endregion Constructor

		#region ITreeTableNode implementation
		public bool HasChildren
		{
			get
			{
				if(_childObjectGuids == null)
				{
					return false;
				}
				return (_childObjectGuids.Count > 0);
			}
		}

		public int ChildCount
		{
			get
			{
				if(_childObjectGuids == null)
				{
					return 0;
				}
				return _childObjectGuids.Count;
			}
		}

		public object GetValue(int nColumnIndex)
		{
			// Only column 0 exists in the navigator tree.
			if(nColumnIndex != 0)
			{
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}
			int nProjectHandle = _model.GetEffectiveProjectHandle();

			IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle);
			// If the handle names no loaded project, the name falls back to an empty string
			// instead of failing.
			string path = ((project != null) ? System.IO.Path.GetFileNameWithoutExtension(project.Path) : string.Empty);
			string text = path;
			Color foreColor = Color.Black;
			Color backColor = Color.Transparent;
			FontStyle fontStyle = FontStyle.Italic;
			Icon[] childrenOverlayIcons = null;
			
			// The rendering callback may replace text, colours, font style and overlay icons. The
			// defaults above apply when it changes nothing, and path keeps the plain file name as
			// OrgName.
			_model.CallRenderingCallback(nProjectHandle, ref text, ref foreColor, ref backColor, ref fontStyle, ref childrenOverlayIcons);

			Icon[] actionButtonIcons = null;
			NavigatorActionButtonExecuteCallback[] actionButtonExecuteCallbacks = null;
			
			_model.CallActionButtonCallback(nProjectHandle, ref actionButtonIcons, ref actionButtonExecuteCallbacks);
			
			// Guid.Empty marks the project node. The null image makes ObjectNodeData use the given
			// project icon, and this node is never checkable.
			return new ObjectNodeData(nProjectHandle, Guid.Empty, null, SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.NavigatorControl.Resources.TopLevelSmall.ico"), childrenOverlayIcons, path, text, foreColor, backColor, fontStyle, false, false, actionButtonIcons, actionButtonExecuteCallbacks);
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public int GetIndex(ITreeTableNode node)
		{
			if(node == null)
			{
				throw new ArgumentNullException("node");
			}
			if((_childObjectGuids != null) && (node is ObjectNode))
			{
				return _childObjectGuids.IndexOf(((ObjectNode)node).ObjectGuid);
			}
			return -1;
		}

		public int Index
		{
			get
			{
				// This node has no parent, so its index is its position below the model's sentinel
				// root.
				return _model.Sentinel.GetIndex(this);
			}
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// Both indexes must be valid. With no children the list is null and this throws.
			Guid guidToMove = _childObjectGuids[nIndex1];
			_childObjectGuids[nIndex1] = _childObjectGuids[nIndex2];
			_childObjectGuids[nIndex2] = guidToMove;
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return _model.GetObjectNode(_childObjectGuids[nIndex]);
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get
			{
				return null;
			}
		}
		#endregion ITreeTableNode implementation

		#region Structural changes
		/// <summary>
		/// Adds the specified object GUID to the child list.
		/// </summary>
		/// <param name="childObjectGuid">GUID of child object to add.</param>
		/// <returns>Index of added child object GUID in the child list.</returns>
		public int AddChild(Guid childObjectGuid)
		{
			if(_childObjectGuids == null)
			{
				_childObjectGuids = new LList<Guid>();
			}
			_childObjectGuids.Add(childObjectGuid);
			// Returns the new last index, e.g. 2 after adding a third child. Duplicates are not
			// checked.
			return (_childObjectGuids.Count - 1);
		}

		/// <summary>Inserts the object GUID at the index of the child list (at the end where the index is past it).</summary>
		public void InsertChild(int nIndex, Guid childObjectGuid)
		{
			AddChild(childObjectGuid);
			if (nIndex >= 0 && nIndex < _childObjectGuids.Count - 1)
			{
				_childObjectGuids.RemoveAt(_childObjectGuids.Count - 1);
				_childObjectGuids.Insert(nIndex, childObjectGuid);
			}
		}

		/// <summary>
		/// Removes the specified object GUID from the child list.
		/// </summary>
		/// <param name="nIndex">Index of the object GUID to remove in the child list.</param>
		public void RemoveChildAt(int nIndex)
		{
			if(_childObjectGuids == null)
			{
				throw new ArgumentOutOfRangeException("nIndex");
			}
			_childObjectGuids.RemoveAt(nIndex);
			
			// Set child list to null for optimization.
			if(_childObjectGuids.Count == 0)
			{
				_childObjectGuids = null;
			}
		}
		#endregion Structural changes
	}
}
