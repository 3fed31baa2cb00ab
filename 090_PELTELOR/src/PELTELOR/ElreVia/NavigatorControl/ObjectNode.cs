namespace PELTELOR.ElreVia.NavigatorControl
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Drawing;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.Utilities;

	/// <summary>
	/// Node for an object in the tree.
	/// </summary>
	public class ObjectNode : ITreeTableNode2, ITreeTableNode
	{
		#region Constants
		/// <summary>
		/// While false, the GUID suffix code in OrgName never runs.
		/// </summary>
		private static readonly bool DEBUG = false;
		#endregion Constants

		#region Fields
		private TreeTableModel _model;
		private Guid _objectGuid;
		/// <summary>
		/// _objectType and _embeddedObjectTypes are read once from the object stub and then cached
		/// for the node's lifetime.
		/// </summary>
		private Type _objectType;
		private Type[] _embeddedObjectTypes;
		private LList<Guid> _childObjectGuids;
		/// <summary>
		/// Either another ObjectNode or a TopLevelNode. When it is null, Index falls back to the
		/// model's sentinel.
		/// </summary>
		private ITreeTableNode _parent;
		private bool _bChecked;
		private Icon _lastIcon;
		private Bitmap _iconBitmap;
		private static Icon s_unknownIcon;
		#endregion Fields

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectNode"/> class.
		/// </summary>
		/// <param name="model">Model to which this node is asociated.</param>
		/// <param name="objectGuid">GUID of the object that owns this node.</param>
		/// <param name="parent">Parent node (object or top level node).</param>
		public ObjectNode(TreeTableModel model, Guid objectGuid, ITreeTableNode parent)
		{
			if(model == null)
			{
				throw new ArgumentNullException("model");
			}
			_model = model;
			_objectGuid = objectGuid;
			_parent = parent;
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
			if(nColumnIndex != 0)
			{
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}
			// If the project handle or object GUID is no longer valid, the node renders as an
			// empty placeholder with handle -1 instead of throwing.
			try
			{

				Icon[] decoratingIcons = null;
				Color foreColor = Color.Black;
				Color backColor = Color.Transparent;
				FontStyle fontStyle = FontStyle.Regular;
				// OrgName is read twice. The rendering callback may change text, while the data
				// keeps the unchanged name so SetValue can detect a rename.
				string text = OrgName;
				Image image = GetComplexIcon();
				
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.GetEffectiveProjectHandle(), _objectGuid);
				Debug.Assert(stub != null);

				Icon[] actionButtonIcons = null;
				NavigatorActionButtonExecuteCallback[] actionButtonExecuteCallbacks = null;
				
				_model.CallRenderingCallback(stub, ref image, ref text, ref foreColor, ref backColor, ref fontStyle, ref decoratingIcons);

				_model.CallActionButtonCallback(stub, ref actionButtonIcons, ref actionButtonExecuteCallbacks);
				
				// The complex icon is passed as image, so the icon argument is not needed here.
				// Checkable follows the model, while the checked flag is stored per node.
				return new ObjectNodeData(stub.ProjectHandle, stub.ObjectGuid, image, null, decoratingIcons, OrgName, text, foreColor, backColor, fontStyle, _model.CheckableNodes, _bChecked, actionButtonIcons, actionButtonExecuteCallbacks);
			}
			catch(InvalidProjectHandleException)
			{
				//an object below will close, so nothing to do here
			}
			catch(InvalidObjectGuidException)
			{
				//an object below will close, so nothing to do here
			}
			return new ObjectNodeData(-1, Guid.Empty, null, null, null, string.Empty, string.Empty, Color.Black, Color.Transparent, FontStyle.Regular, false, false, null, null);
		}

		public void SetValue(int nColumnIndex, object value)
		{
			if(nColumnIndex != 0)
			{
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}
			// Compare against the current name, not the displayed text, so callback changes to the
			// text never trigger a rename.
			INavigatorControlObjectNodeData ncond = GetValue(nColumnIndex) as INavigatorControlObjectNodeData;
			Debug.Assert(ncond != null);

			INavigatorControlObjectNodeData ncv = value as INavigatorControlObjectNodeData;
			if(ncv == null)
			{
				throw new ArgumentException("value is not of type ProjectModelNodeData.");
			}
			
			// Only a changed OrgName renames the object. Changes to text, colours or check state
			// are ignored here.
			if(ncond.OrgName != ncv.OrgName)
			{
				IProjectModelNode pmn = _model.GetPMNode(_objectGuid);
				Debug.Assert(pmn != null);
				pmn.Rename(ncv.OrgName);
			}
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
				ITreeTableNode parent = Parent;
				if(parent != null)
				{
					// Position among the parent's children, or -1 if the parent does not list this
					// node's GUID.
					return parent.GetIndex(this);
				}
				return _model.Sentinel.GetIndex(this);
			}
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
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
			// Renaming is allowed unless the whole model is read-only.
			return !_model.ReadOnly;
		}

		public ITreeTableNode Parent
		{
			get
			{
				return _parent;
			}
		}

		public ObjectNode ObjectNodeParent
		{
			get
			{
				return _parent as ObjectNode;
			}
		}
		#endregion ITreeTableNode implementation

		#region Properties & Methods
		/// <summary>
		/// Gets the GUID of the object handled by this node.
		/// </summary>
		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

		/// <summary>
		/// Gets the original name (Project model node name) of the object handled by this node.
		/// </summary>
		public string OrgName
		{
			get
			{
				IProjectModelNode pmn = _model.GetPMNode(_objectGuid);
				Debug.Assert(pmn != null);
				string objectName = pmn.Name;
				
				// Append some characters for debug purpose if DEBUG flag is on.
				if(DEBUG)
				{
					string tmpObjectGuid = _objectGuid.ToString("D");
					// Keeps the first group of the "D" format. For example, a GUID starting
					// 1a2b3c4d- gives "Name [1a2b3c4d]".
					tmpObjectGuid = tmpObjectGuid.Substring(0, tmpObjectGuid.IndexOf('-'));
					objectName += " [" + tmpObjectGuid + "]";
				}
				return objectName;
			}
		}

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

		/// <summary>
		/// Gets the type of the object that owns this node.
		/// </summary>
		public Type ObjectType
		{
			get
			{
				// After the first lookup the type is cached and not read from the stub again.
				if(_objectType == null)
				{
					IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.GetEffectiveProjectHandle(), _objectGuid);
					Debug.Assert(stub != null);
					_objectType = stub.ObjectType;
				}
				return _objectType;
			}
		}

		/// <summary>
		/// Gets all embedded object types.
		/// </summary>
		public Type[] EmbeddedObjectTypes
		{
			get
			{
				if(_embeddedObjectTypes == null)
				{
					IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.GetEffectiveProjectHandle(), _objectGuid);
					Debug.Assert(stub != null);
					_embeddedObjectTypes = stub.EmbeddedObjectTypes;
				}
				return _embeddedObjectTypes;
			}
		}

		/// <summary>
		/// Overridden, only two <see cref="ObjectNode"/>s are equal
		/// if their <see cref="ObjectGuid"/>s are equal.
		/// </summary>
		/// <param name="obj">Object to compare with <c>this</c>.</param>
		/// <returns>True if the passed object accords to the specification.</returns>
		public override bool Equals(object obj)
		{
			// Equality uses the GUID alone, so two node instances for the same object compare
			// equal, e.g. in IndexOf lookups or hash sets. GetHashCode must stay in step.
			ObjectNode other = obj as ObjectNode;
			return ((other != null) 
				&& (other.ObjectGuid == this.ObjectGuid));
		}

		/// <summary>
		/// Overriden, returns hashcode of <see cref="ObjectGuid"/>.
		/// </summary>
		/// <returns>The hashcode.</returns>
		public override int GetHashCode()
		{
			return this.ObjectGuid.GetHashCode();
		}
		#endregion Properties & Methods

		#region Checking and non-checking nodes
		/// <summary>
		/// Gets/sets a value that determines if this node is checked.
		/// </summary>
		public bool Checked
		{
			get
			{
				return _bChecked;
			}
			set
			{
				// This node changes first, then each child recursively, so the whole subtree
				// follows. Each node that actually changes raises its own Changed event.
				SetCheckedNonRecursive(value);

				// Check or uncheck sub-tree.
				for(int nChildIndex = 0; nChildIndex < ChildCount; nChildIndex++)
				{
					((ObjectNode)GetChild(nChildIndex)).Checked = value;
				}
			}
		}

		/// <summary>
		/// Sets the checked status of this node only.
		/// </summary>
		/// <param name="bChecked">true if checked, false otherwise.</param>
		public void SetCheckedNonRecursive(bool bChecked)
		{
			// Setting the same value again raises no event.
			if(bChecked != _bChecked)
			{
				_bChecked = bChecked;
				_model.RaiseChanged(new TreeTableModelEventArgs(_parent, -1, this));
			}
		}
		#endregion Checking and non-checking nodes

		#region Private methods
		/// <summary>
		/// Gets the icon for the represented object.
		/// </summary>
		/// <returns>The icon for the represented object, or null in case no icon is found.</returns>
		private Icon GetIcon()
		{
			int nProjectHandle = _model.GetEffectiveProjectHandle();
			
			IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, _objectGuid);
			Debug.Assert(stub != null);

			// Find the icon using the registered icon providers.
			Icon icon = SystemInstances.Engine.Frame.GetIconForObject(stub, false);
			// Lookup order is the icon providers with false, then with true, then the built-in
			// Unknown icon.
			if(icon == null)
			{
				icon = SystemInstances.Engine.Frame.GetIconForObject(stub, true);
			}
			if(icon == null)
			{
				// One instance for all nodes, so the bitmap made from it is kept (see GetComplexIcon).
				if(s_unknownIcon == null)
				{
					s_unknownIcon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(TreeTableModel), "PELTELOR.ElreVia.NavigatorControl.Resources.Unknown.ico");
				}
				icon = s_unknownIcon;
			}
			return icon;
		}

		/// <summary>
		/// Gets the complex icon for the represented object.
		/// </summary>
		/// <returns>The complex icon for the represented object, or null in case no icon is found.</returns>
		private Image GetComplexIcon()
		{
			int nProjectHandle = _model.GetEffectiveProjectHandle();
			
			IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, _objectGuid);
			Debug.Assert(stub != null);

			// Find the icon using the registered icon providers.
			IFrame frame = SystemInstances.Engine.Frame;
			// Complex images come only from an IFrame2 frame. Otherwise, or if both lookups fail,
			// the plain icon is converted to a bitmap.
			if((frame != null) && (frame is IFrame2))
			{
				IFrame2 frame2 = frame as IFrame2;
				Image image = frame2.GetComplexIconForObject(stub, false);
				if(image != null)
				{
					return image;
				}
				image = frame2.GetComplexIconForObject(stub, true);
				if(image != null)
				{
					return image;
				}
			}
			Icon icon = GetIcon();
			if(icon != null)
			{
				if((_iconBitmap == null) || (icon != _lastIcon))
				{
					if(_iconBitmap != null)
					{
						_iconBitmap.Dispose();
					}
					_iconBitmap = Bitmap.FromHicon(icon.Handle);
					_lastIcon = icon;
				}
				return _iconBitmap;
			}
			return null;
		}
		#endregion Private methods

		#region ITreeTableNode2 Members
		/// <summary>
		/// Gets a tooltip text.
		/// </summary>
		/// <param name="nColumnIndex">Index of column for which the tooltip is requested.</param>
		/// <returns>The tooltip text.</returns>
		public string GetToolTipText(int nColumnIndex)
		{
			if(nColumnIndex != 0)
			{
				return string.Empty;
			}			
			LStringBuilder sb = new LStringBuilder();
			// The tooltip starts with the displayed text, including any rendering-callback
			// changes.
			sb.Append(((INavigatorControlObjectNodeData)GetValue(0)).Text);
			
			IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(_model.GetEffectiveProjectHandle(), _objectGuid);
			Debug.Assert(stub != null);
			
			// Use IHasDocumentation.Documentation if available.
			if(typeof(IHasDocumentation).IsAssignableFrom(stub.ObjectType))
			{
				foreach(IObjectProperty property in stub.Properties)
				{
					if(property is IDocumentationProperty)
					{
						// Every non-blank documentation property is appended, each after a blank
						// line.
						string doc = ((IDocumentationProperty)property).Documentation;
						if(!string.IsNullOrWhiteSpace(doc))
						{
							sb.AppendLine();
							sb.AppendLine();
							sb.Append(doc);
						}
					}
				}
			}
			// Object is not available and might not be loadable since we don't know if
			// object comes from a 2.3.9.x project that has no object dependencies 
			// (therefore does not reference common.library).
			else if(SystemInstances.ObjectMgr is IObjectManager2
				&& !((IObjectManager2)SystemInstances.ObjectMgr).IsObjectLoaded(stub.ProjectHandle, stub.ObjectGuid))
			{
				sb.AppendLine();
				sb.AppendLine();
				sb.Append(Strings.DocumentationNotYetAvailable);
			}
			else
			{
				IPreCompileContext context;
				ISignature signature = SystemInstances.LanguageModelMgr.FindSignature(stub.ObjectGuid, out context);
				if(signature != null)
				{
					string comment;
					// ''DOCU__COMMENT takes precedence over ''NORMAL__COMMENT when both exist.
					if(signature.HasAttribute("''DOCU__COMMENT"))
					{
						comment = signature.GetAttributeValue("''DOCU__COMMENT");
					}
					else if(signature.HasAttribute("''NORMAL__COMMENT"))
					{
						comment = signature.GetAttributeValue("''NORMAL__COMMENT");
					}
					else
					{
						comment = null;
					}
					if(!string.IsNullOrWhiteSpace(comment))
					{
						comment = comment.Replace("<summary>", string.Empty).Replace("</summary>", string.Empty);
						// Long comments are cut to 1024 characters plus "...", so at most 1027
						// characters are added.
						if(comment.Length > 1024)
						{
							comment = comment.Substring(0, 1024) + "...";
						}
						sb.AppendLine();
						sb.AppendLine();
						sb.Append(comment);
					}
				}
			}
			// The blank-line separators can leave leading, trailing or doubled empty lines, and
			// these are cleaned up here.
			return NormalizeEmptyLines(sb.ToString());
		}

		/// <summary>
		/// Drops blank or whitespace-only lines at both ends and collapses each run of blank lines
		/// to one. For example, "", "A", "", "", "B", "" gives "A", "", "B". Empty input yields an
		/// empty string.
		/// </summary>
		private static string NormalizeEmptyLines(string st)
		{
		    using(StringReader reader = new StringReader(st))
		    {
		        LList<string> lines = new LList<string>();
		        string line;
		        while((line = reader.ReadLine()) != null)
		        {
		        	lines.Add(line);
		        }
		        
		        // Remove empty lines at start and end.
		        int i;
		        // The i--, i++ pair leaves i unchanged, so after each removal the new first line
		        // is checked again. The loop stops at the first non-blank line.
		        for(i = 0; i < lines.Count; i--, i++)
		        {
		            if(!string.IsNullOrWhiteSpace(lines[i]))
		            {
		                break;
		            }
		            lines.RemoveAt(i);
		        }
		        for(i = (lines.Count - 1); i >= 0; i--)
		        {
		            if(!string.IsNullOrWhiteSpace(lines[i]))
		            {
		                break;
		            }
		            lines.RemoveAt(i);
		        }

		        // Remove double empty lines.
		        bool bLastWasEmpty = false;
		        // Walking backwards keeps the indexes of unvisited lines valid after a removal.
		        for(i = (lines.Count - 1); i >= 0; i--)
		        {
		            if(string.IsNullOrWhiteSpace(lines[i]))
		            {
		                if(bLastWasEmpty)
		                {
		                    lines.RemoveAt(i);
		                }
		                else
		                {
		                    bLastWasEmpty = true;
		                }
		            }
		            else
		            {
		                bLastWasEmpty = false;
		            }
		        }
                // Lines are rejoined with Environment.NewLine whatever line breaks the input used.
                return string.Join(Environment.NewLine, lines.ToArray());
		    }
		}
		#endregion ITreeTableNode2 Members
	}
}
