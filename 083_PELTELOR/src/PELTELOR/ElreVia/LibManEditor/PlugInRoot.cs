/*
 * Supplies the library manager editor with view factories and a property model for visual object
 * interfaces. Each factory's AcceptsObject resolves the item's signature or property info through
 * Common, using the parent object guid, and its CreateView builds the view from the same info.
 * VisualInterfacePropertyModelProvider builds a cached tree of visual objects and their non-output
 * interface variables the first time PropertyRootNodes is read. SaveChanges later rewrites each
 * object's interface text from that tree. Variable cells are edited through one shared editor that
 * pairs a single-line IEC text editor with an input assistant button.
 */
#region Using directives
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualObject;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace PELTELOR.ElreVia.LibManEditor
{
	#region ParameterViewFactory class
	/// <summary>
	/// Offers the parameter view only for items that pass TestParameterList.
	/// </summary>
	[TypeGuid("{A04876EE-9893-4957-B625-9A88F1DD1AC3}")]
	public class ParameterViewFactory: ILibManEditorViewFactory3
	{
		#region ILibManEditorViewFactory3 Members
		/// <summary>
		/// Assumes AcceptsObject has accepted the item. The cast to ILibManItem3 and the use of
		/// info.Signature are not checked here. bTopLevelItem is passed straight through to the
		/// view.
		/// </summary>
		public System.Windows.Forms.Control CreateView(ILibManItem item, int nProjectHandle, System.Guid objectGuid, ILibManEditor owner, bool bTopLevelItem)
		{
			ParameterView view = new ParameterView();
			SignatureOrPropertyInfo info = Common.GetSignatureOrPropertyInfo(item, objectGuid, Common.GetParentObjectGuid(nProjectHandle, objectGuid));
			view.Initialize (info.Signature, (ILibManItem3) item, owner, bTopLevelItem);
			return view;
		}
		#endregion

		#region ILibManEditorViewFactory2 Members
		/// <summary>
		/// Same as the five-argument overload, but the item is always treated as top level.
		/// </summary>
		public System.Windows.Forms.Control CreateView(ILibManItem item, int nProjectHandle, System.Guid objectGuid, ILibManEditor owner)
		{
			ParameterView view = new ParameterView();
			SignatureOrPropertyInfo info = Common.GetSignatureOrPropertyInfo(item, objectGuid, Common.GetParentObjectGuid(nProjectHandle, objectGuid));
			view.Initialize (info.Signature, (ILibManItem3) item, owner, true);
			return view;
		}
		#endregion

		#region ILibManEditorViewFactory Members

		public System.Windows.Forms.Control CreateView(ILibManItem item, int nProjectHandle, System.Guid objectGuid)
		{
			// The null owner selects the four-argument overload, so this call also builds a
			// top-level view.
			return CreateView (item, nProjectHandle, objectGuid, null);
		}

		/// <summary>
		/// The same icon is used at both sizes.
		/// </summary>
		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				// Text is looked up in the resources keyed by the Strings type, so it follows the
				// current resource culture.
				return SystemInstances.Engine.ResourceManager.GetString (typeof(Strings), "ParameterViewFactory_Description");
			}
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString (typeof(Strings), "ParameterViewFactory_Name");
			}
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon (GetType(), "PELTELOR.ElreVia.LibManEditor.Resources.ParameterView.ico");
			}
		}
		#endregion

		/// <summary>
		/// Runs the checks in order and returns false at the first one that fails. The item must
		/// implement ILibManItem3, have signature info, carry the parameter-list attribute and hold
		/// at least one parameter value. For example, a signature with the attribute but an empty
		/// value dictionary is rejected.
		/// </summary>
		internal static bool TestParameterList (ILibManItem item, int nProjectHandle, System.Guid objectGuid)
		{
			// Check if the ILibManItem supports the interface we need
			if (!(item is ILibManItem3))
				return false;

			SignatureOrPropertyInfo info = Common.GetSignatureOrPropertyInfo (item, objectGuid, Common.GetParentObjectGuid(nProjectHandle,objectGuid));
			if (info == null)
				return false;
			if (info.Signature == null)
				return false;
			if (!info.Signature.HasAttribute (CompileAttributes.ATTRIBUTE_PARAMETERLIST))
				return false;
			Dictionary<string, IExpression> dictValues = ((ILibManItem3) item).GetParameterValues ();
			if (dictValues == null || dictValues.Count == 0)
				return false;
			
			return true;
		}

		#region ILibManEditorViewFactory Members

		public bool AcceptsObject (ILibManItem item, int nProjectHandle, System.Guid objectGuid)
		{
			return TestParameterList (item, nProjectHandle, objectGuid);
		}

		#endregion
	}
	#endregion

	#region GraphicalViewFactory class
	/// <summary>
	/// Offers the graphical view only for the body types listed in AcceptsObject.
	/// </summary>
	[TypeGuid("{08E0B72A-BFCD-4fd6-9907-68529F3205BC}")]
	public class GraphicalViewFactory: ILibManEditorViewFactory
	{
		#region ILibManEditorViewFactory Members

		/// <summary>
		/// The view is initialized from the project handle and object guid rather than the item.
		/// info.Signature is used without a null check, so AcceptsObject must have accepted the
		/// object first.
		/// </summary>
		public System.Windows.Forms.Control CreateView(ILibManItem item, int nProjectHandle, System.Guid objectGuid)
		{
			GraphicalView view = new GraphicalView();
			SignatureOrPropertyInfo info = Common.GetSignatureOrPropertyInfo(item, objectGuid, Common.GetParentObjectGuid(nProjectHandle, objectGuid));
			view.Initialize (info.Signature, nProjectHandle, objectGuid);
			return view;
		}

		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString (typeof(Strings), "GraphicalViewFactory_Description");
			}
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString (typeof(Strings), "GraphicalViewFactory_Name");
			}
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon (GetType(), "PELTELOR.ElreVia.LibManEditor.Resources.GraphicalView.ico");
			}
		}
		#endregion

		#region ILibManEditorViewFactory Members

		public bool AcceptsObject (ILibManItem item, int nProjectHandle, System.Guid objectGuid)
		{
			SignatureOrPropertyInfo info = Common.GetSignatureOrPropertyInfo (item, objectGuid, Common.GetParentObjectGuid (nProjectHandle, objectGuid));
			if (info == null)
				return false;
			if (info.Signature == null)
				return false;
			// Function block, method, program, class and interface bodies are accepted. Any other
			// POU type, such as a function body, is rejected.
			switch (info.Signature.POUType)
			{
				case Operator.FBBody:
				case Operator.MethodBody:
				case Operator.ProgramBody:
				case Operator.ClassBody:
				case Operator.InterfaceBody:
					return true;
				default:
					return false;
			}
		}

		#endregion
	}
	#endregion

	#region DocumentationViewFactory class
	/// <summary>
	/// Offers the documentation view for objects that have either signature info or a documentation
	/// property.
	/// </summary>
	[TypeGuid("{6D8A06A8-188F-49ad-BD1C-C29ACDE9F49D}")]
	public class DocumentationViewFactory: ILibManEditorViewFactory
	{
		#region ILibManEditorViewFactory Members

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString (typeof(Strings), "DocumentationViewFactory_Name");
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString (typeof(Strings), "DocumentationViewFactory_Description");
			}
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon (GetType(), "PELTELOR.ElreVia.LibManEditor.Resources.HelpSmall.ico");
			}
		}

		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return SmallIcon;
			}
		}

		/// <summary>
		/// Returns true when signature info exists, or when no signature info exists but a
		/// documentation property is found. Otherwise it returns the inline flag reported by
		/// GetDocumentationProperty. For example, with no info and no property but bInline set to
		/// true, the result is true.
		/// </summary>
		public bool AcceptsObject (ILibManItem item, int nProjectHandle, System.Guid objectGuid)
		{
			bool bInline;
			string stName;
			// The inner if is the whole body of this outer if.
			if (Common.GetSignatureOrPropertyInfo (item, objectGuid, Common.GetParentObjectGuid (nProjectHandle, objectGuid)) == null)
				if (Common.GetDocumentationProperty (nProjectHandle, objectGuid, out stName, out bInline) == null)
					return bInline;

			return true;
		}

		/// <summary>
		/// Signature info takes priority over the documentation property. If neither is available
		/// and the flag is not inline, the view is returned uninitialized.
		/// </summary>
		public System.Windows.Forms.Control CreateView(ILibManItem item, int nProjectHandle, System.Guid objectGuid)
		{
			DocumentationView view = new DocumentationView();
			SignatureOrPropertyInfo info = Common.GetSignatureOrPropertyInfo (item, objectGuid, Common.GetParentObjectGuid (nProjectHandle, objectGuid));
			if (info != null)
				view.Initialize (info);
			else
			{
				string stName;
				bool bInline;
				IDocumentationProperty docProp = Common.GetDocumentationProperty (nProjectHandle, objectGuid, out stName, out bInline);
				if (docProp != null || bInline)
					view.Initialize (docProp, stName, bInline);
			}
			return view;
		}
		#endregion
	}
	#endregion

	#region VisualInterfacePropertyModelProvider class
	/// <summary>
	/// Models the interfaces of visual objects as a property tree. The hidden root has one child
	/// per visual object, each object node has one child per variable, and each variable node has
	/// an Enum child that selects the input type.
	/// </summary>
	public class VisualInterfacePropertyModelProvider: IPropertyModelProvider
	{
		private int _nProjectHandle;
		private IPropertyModel _propertyModel;
		/// <summary>
		/// Created lazily by PropertyRootNodes and reused afterwards. SaveChanges walks it, so
		/// PropertyRootNodes must have been read before SaveChanges is called.
		/// </summary>
		private IPropertyNode _sentinelNode;

		/// <summary>
		/// SaveChanges indexes this array with the selected enum value, so the order matters: index
		/// 0 writes VAR_INPUT and index 1 writes VAR_IN_OUT.
		/// </summary>
		private static readonly string[] InputTypes = new string[] {"VAR_INPUT", "VAR_IN_OUT"};

		/// <summary>
		/// Component guid used to create the service that lists a visual object's interface
		/// variables.
		/// </summary>
		private static readonly Guid VisualInterfaceVariablesServiceGuid = new Guid("{45B724B3-D433-4D3D-BD0D-71042292ED0B}");
		
		public VisualInterfacePropertyModelProvider(int nProjectHandle)
		{
			_nProjectHandle = nProjectHandle;
			PropertyModel propertyModel = new PropertyModel();
			propertyModel.PropertyModelProvider = this;
			// Subscribes to its own model so that edited values are copied into the nodes'
			// DataObject, which SaveChanges reads.
			propertyModel.ChangedProperties += new PropertyModelEventHandler(OnPropertiesChanged);
			_propertyModel = propertyModel;
		}

		/// <summary>
		/// Scans every object in the project linearly and returns the first visual object whose
		/// name matches exactly, using case-sensitive string equality. Returns Guid.Empty when
		/// nothing matches.
		/// </summary>
		private Guid FindVisualObject(string stName)
		{
			IObjectManager om = SystemInstances.ObjectMgr;
			Guid[] aGuids = om.GetAllObjects(_nProjectHandle);
			foreach (Guid guid in aGuids)
			{
				IMetaObjectStub stub = om.GetMetaObjectStub(_nProjectHandle, guid);
				if (typeof (IVisualObject).IsAssignableFrom (stub.ObjectType))
					if (stub.Name.Equals (stName))
						return guid;
			}
			return System.Guid.Empty;
		}

		/// <summary>
		/// Matches each object node to a visual object by name, then replaces that object's whole
		/// interface text with a VAR_INPUT block followed by a VAR_IN_OUT block. For example, a:INT
		/// set to VAR_INPUT and b:BOOL set to VAR_IN_OUT produce
		/// "VAR_INPUT\na:INT;\nEND_VAR\nVAR_IN_OUT\nb:BOOL;\nEND_VAR\n".
		/// </summary>
		public void SaveChanges()
		{
			ITreeTableNode treeTableNode = (ITreeTableNode) _sentinelNode;
			for (int i = 0; i < treeTableNode.ChildCount; ++i)
			{
				ITreeTableNode childNode = treeTableNode.GetChild (i);
				IPropertyNode propertyNode = (IPropertyNode) childNode;
				string stName = propertyNode.PropertyItem.Name;
				Guid guid = FindVisualObject (stName);
			
				if (guid != System.Guid.Empty)
				{
					IObjectManager om = SystemInstances.ObjectMgr;
					IMetaObject obj = om.GetObjectToModify(_nProjectHandle, guid);
					if (obj != null)
					{
						// Objects that the object manager does not report as modifiable are
						// skipped without any change.
						if (om.IsObjectToModify (obj))
						{
							IVisualObject visObj = (IVisualObject) obj.Object;
							LStringBuilder inputSb = new LStringBuilder ();
							LStringBuilder inoutSb = new LStringBuilder (); 
							ITextDocument doc = visObj.Interface;
							inputSb.Append ("VAR_INPUT\n");
							inoutSb.Append ("VAR_IN_OUT\n");

							for (int j = 0; j < childNode.ChildCount; ++j)
							{
								ITreeTableNode childChildNode = childNode.GetChild (j);
								IPropertyNode childPropertyNode = (IPropertyNode) childChildNode;
							
								// Only variable nodes with exactly one child, the input-type node,
								// are written. Any other variable node is left out of the rebuilt
								// text.
								if(childPropertyNode.ChildCount == 1 )
								{
									PropertyNode childChildPropertyNode = (PropertyNode) childPropertyNode;
									IPropertyNode propNode = (IPropertyNode) childChildPropertyNode.GetChild (0);

									if(propNode.PropertyItem.ObjectWrapper != null )
									{
										// The selected entry is read as an integer index into
										// InputTypes.
										int nWrapperInt = (int) propNode.PropertyItem.ObjectWrapper.StandardObject;
										string stInputType = InputTypes[nWrapperInt];
										if(stInputType.Equals("VAR_INPUT"))
										{
											inputSb.Append (childPropertyNode.PropertyItem.Name + ":" + childPropertyNode.PropertyItem.DataObject + ";\n");
										}
										else if(stInputType.Equals("VAR_IN_OUT"))
										{
											inoutSb.Append (childPropertyNode.PropertyItem.Name + ":" + childPropertyNode.PropertyItem.DataObject + ";\n");
										}
									}
								}
							}
							inputSb.Append ("END_VAR\n");
							inoutSb.Append ("END_VAR\n");
							// The in-out block is appended after the input block, so both sections
							// end up in one text.
							inputSb.Append (inoutSb.ToString ());
							doc.Text = inputSb.ToString ();
							// Commits the modified object back through the object manager.
							om.SetObject (obj, true, this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Top-level items get the Declaration type and all others get Text. Description and
		/// category are left empty.
		/// </summary>
		private IPropertyItem CreatePropertyItem (string stName, string stDataObject, bool bTopLevel, ITreeTableViewEditorFactory editorFactory)
		{
			IPropertyItem item = PropertyHelper.CreatePropertyItem();
			item.Name = stName;
			item.Description = "";
			item.Access = PropertyAccess.ReadWrite;
			item.DataObject = stDataObject;
			item.EditorFactory = editorFactory;
			if (bTopLevel)
				item.Type = PropertyType.Declaration;
			else
				item.Type = PropertyType.Text;
			item.Category = "";
			return item;
		}

		#region IPropertyModelProvider Members

		public string ProviderName
		{
			get
			{
				return "VisualInterfacePropertyModelProvider";
			}
		}

		/// <summary>
		/// Builds the tree only on the first call, while _sentinelNode is null. Later calls return
		/// the cached tree even if the project's objects have changed since.
		/// </summary>
		public IPropertyNode[] PropertyRootNodes
		{
			get
			{
				LList<IPropertyNode> list = new LList<IPropertyNode>();

				bool bStub = false;
				if (_sentinelNode == null)
				{
					IObjectManager om = SystemInstances.ObjectMgr;
					Guid[] aguidObjects = om.GetAllObjects (_nProjectHandle);
					_sentinelNode = PropertyHelper.CreatePropertyNode();
					_sentinelNode.PropertyItem = CreatePropertyItem ("Sentinel", string.Empty, true, null);

					foreach (Guid guid in aguidObjects)
					{
						IMetaObjectStub stub = om.GetMetaObjectStub (_nProjectHandle, guid);
					
						if (typeof (IVisualObject).IsAssignableFrom (stub.ObjectType))
						{
							// check for a stub visualization profile
							if (!bStub)
							{
								// Runs once per build, at the first visual object found. If the
								// profile manager supports IVisualizationProfileManager4, the
								// libraries from the newest profile are added before any interface
								// is read.
								bStub = true;
								IVisualizationProfileManager profileManager = (IVisualizationProfileManager) ComponentManager.Singleton.InstanceFactory.GetSystemInstance (typeof (IVisualizationProfileManager).FullName);
								if (profileManager is IVisualizationProfileManager4)
									((IVisualizationProfileManager4)profileManager).AddNecessaryLibrariesFromNewestProfile (_nProjectHandle, Guid.Empty);
							}
						
							IMetaObject obj = om.GetObjectToRead(_nProjectHandle, guid);
							if (obj != null)
							{
								IVisualObject visObj = (IVisualObject) obj.Object;
								ITextDocument doc = visObj.Interface;
								string stText = doc.Text;
								// Only objects whose interface text contains the case-sensitive
								// substring "None" get a node.
								if (stText.IndexOf ("None") >= 0)
								{
									IPropertyNode elementParamsNode = PropertyHelper.CreatePropertyNode();
									elementParamsNode.PropertyItem = CreatePropertyItem (obj.Name, string.Empty, true, null);
									_sentinelNode.AppendChild (elementParamsNode);
									// A new service instance is created and initialized for each
									// qualifying visual object.
									IVisualInterfaceService visInterfaceService = (IVisualInterfaceService) ComponentManager.Singleton.CreateInstance (VisualInterfaceVariablesServiceGuid);
									visInterfaceService.Initialize (visObj);
									IVisualInterfaceVariable[] visVars = visInterfaceService.GetVariables ((GetVariablesRequest)0);
									
									if (visVars.Length > 0)
									{
										foreach (IVisualInterfaceVariable visVar in visVars)
										{
											// Not need to use the InputTypes variables as input, output variables are implicitely excluded
											if (visVar.VariableType == Operator.Output)
												continue;
											// Collect all input variables
											string stTemp = SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), "VisualInputType");
											// Each variable gets its own factory bound to this
											// visual object's guid, so input assistance works
											// within that object.
											InputAssistantTextBoxEditorFactory factory = new InputAssistantTextBoxEditorFactory (_nProjectHandle, guid);
											IPropertyNode parentInputVariableNode = PropertyHelper.CreatePropertyNode();
											// An exact, case-sensitive type of "NONE" is stored as
											// an empty value. Any other type is stored as given.
											if (visVar.Type.Equals ("NONE"))
												parentInputVariableNode.PropertyItem = CreatePropertyItem (visVar.Name, string.Empty, false, factory);
											else
												parentInputVariableNode.PropertyItem = CreatePropertyItem (visVar.Name, visVar.Type, false, factory);
											IPropertyNode childInputVariableNode = PropertyHelper.CreatePropertyNode();
											childInputVariableNode.PropertyItem = CreatePropertyItem (stTemp, "VAR_IN_OUT", false, null);
											// Setting the property type to Enum enables the possilitiy to display a validating combobox for selection 
											childInputVariableNode.PropertyItem.Type = PropertyType.Enum;
											childInputVariableNode.PropertyItem.ObjectWrapper = new EnumPropertyWrapper (InputTypes);
											// The input-type selection starts as VAR_IN_OUT for
											// every variable.
											childInputVariableNode.PropertyItem.ObjectWrapper.StandardObject = "VAR_IN_OUT";
											parentInputVariableNode.AppendChild (childInputVariableNode);
											elementParamsNode.AppendChild (parentInputVariableNode);
										}
									}
								}
							}
						}
					}
				}

				// When no visual object qualified, an empty array is returned instead of the root.
				if (_sentinelNode.ChildCount > 0)
					list.Add (_sentinelNode);

				return list.ToArray();
			}
		}

		public IPropertyComparer PropertyComparer
		{
			get
			{
				// No custom ordering and no filtering is supplied.
				return null;
			}
		}

		public IPropertyFilter PropertyFilter
		{
			get
			{
				return null;
			}
		}

		public IPropertyModel PropertyModel
		{
			get
			{
				return _propertyModel;
			}
		}

		public event PropertyModelEventHandler ChangedProperties;

		/// <summary>
		/// Raises ChangedProperties only when it has subscribers.
		/// </summary>
		private void PropertiesChanged(PropertyModelEventArgs e)
		{
			if (ChangedProperties != null)
				ChangedProperties (this, e);
		}

		/// <summary>
		/// Pairs nodes and values by index, so Values must hold at least as many entries as
		/// PropertyNodes.
		/// </summary>
		private void OnPropertiesChanged (object sender, PropertyModelEventArgs e)
		{
			IPropertyNode[] propertyNodes = e.PropertyNodes;
			ArrayList values = e.Values;

			for(int i = 0; i < propertyNodes.Length; i++)
			{
				propertyNodes[i].PropertyItem.DataObject = values[i];
			}
		}
		#endregion
	}
	#endregion

	/// <summary>
	/// Edits a tree-table cell with a single-line IEC text editor and a "..." button that opens the
	/// input assistant. Both work within the project and object given to the constructor.
	/// </summary>
	public class InputAssistantTextBoxTreeTableViewEditor: ITreeTableViewEditor, IInputAssistantTarget
	{
		private Guid _gdObject;
		private int _nProjectHandle;

		public InputAssistantTextBoxTreeTableViewEditor (int nProjectHandle, Guid objectGuid)
		{
			_nProjectHandle = nProjectHandle;
			_gdObject = objectGuid;
		}

		#region ITreeTableViewEditor Members

		/// <summary>
		/// Returns a panel placed at the cell's edit bounds, with the button at the right edge and
		/// the editor filling the rest. For example, a 200×18 cell gets a 24×18 button at x 176 and
		/// a 176-pixel-wide editor.
		/// </summary>
		public System.Windows.Forms.Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			if (node == null)
				throw new System.ArgumentNullException("node");

			TreeTableView view = node.View;
			if (view == null)
				throw new System.ArgumentException("The node is not associated with a view.");
			
			// nColumnIndex must be a valid index into CellValues.
			object value = node.CellValues[nColumnIndex];
			
			Panel panel = new Panel();
			panel.Bounds = node.GetBounds (nColumnIndex, CellBoundsPortion.EditValue);
			panel.GotFocus += new EventHandler (OnPanelGotFocus);

			Button editButton = new Button();
			editButton.FlatStyle = FlatStyle.Standard;
			editButton.Text = "...";
			editButton.Size = new System.Drawing.Size (24, panel.Bounds.Height);
			editButton.Location = new Point (panel.Bounds.Width - editButton.Size.Width, 0);
			editButton.Font = view.Font;
			editButton.Click += new EventHandler (OnButtonClick);
			
			ISingleLineIECTextEditor editor = (ISingleLineIECTextEditor) ComponentManager.Singleton.CreateInstance (Guids.SingleLineIECTextEditor);
			editor.InputAssistantCategories = CommonInputAssistantCategories.ExpressionCategories;
			editor.BackColor = view.BackColor;
			editor.Bounds = new Rectangle (0, 0, panel.Bounds.Width - editButton.Bounds.Width, panel.Bounds.Height);
			editor.Font = view.Font;
			editor.ForeColor = view.ForeColor;
			// When cImmediate is 0, editing starts from the current cell text, or from an empty
			// string if the value is null. Otherwise the typed character replaces that text.
			editor.Text = (cImmediate == 0) ?  ((value == null) ? String.Empty : value.ToString()) : cImmediate.ToString();
			editor.SetIntelliSenseItemsCallback (new IntelliSenseItemsCallback (this.EditorIntelliSenseItemsCallback));

			// The existing text is selected entirely so that typing replaces it. A typed character
			// is instead followed by the caret, placed at position 1.
			if (cImmediate == 0)
				editor.SelectAll();
			else
				editor.Select (1, 0);

			// Both tags point to the editor so that the event handlers and AcceptEdit can find it
			// from whichever control they receive.
			panel.Tag = editor;
			editButton.Tag = editor;

			panel.Controls.Add (editor.Control);
			panel.Controls.Add (editButton);

			return panel;
		}

		/// <summary>
		/// Expects the panel returned by BeginEdit. Any control without an editor in its Tag yields
		/// null.
		/// </summary>
		public object AcceptEdit(TreeTableViewNode node, System.Windows.Forms.Control control)
		{
			ISingleLineIECTextEditor textEditor = control.Tag as ISingleLineIECTextEditor;
			if (textEditor != null)
				return textEditor.Text;
			return null;
		}

		public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
		{
			return false;
		}


		/// <summary>
		/// Passes focus from the panel on to the embedded editor.
		/// </summary>
		private void OnPanelGotFocus (object sender, EventArgs e)
		{
			ISingleLineIECTextEditor textEditor = ((System.Windows.Forms.Control) sender).Tag as ISingleLineIECTextEditor;
			if (textEditor != null)
				textEditor.Control.Focus();
		}

		/// <summary>
		/// Opens the input assistant with the expression categories for this project and object. A
		/// non-null result replaces the editor text, and the editor takes focus again in either
		/// case.
		/// </summary>
		private void OnButtonClick (object sender, EventArgs e)
		{
			ISingleLineIECTextEditor textEditor = ((System.Windows.Forms.Control) sender).Tag as ISingleLineIECTextEditor;
			if (textEditor == null)
				return;

			IInputAssistantService service = (IInputAssistantService) ComponentManager.Singleton.CreateInstance (InputAssistantGuids.Service);
			Debug.Assert(service != null);

			string stNewText = service.Invoke (CommonInputAssistantCategories.ExpressionCategories, null, null, null, null, null, _nProjectHandle, _gdObject,
				(System.Windows.Forms.Control) sender);

			if (stNewText != null)
				textEditor.Text = stNewText;

			textEditor.Control.Focus();
		}

		/// <summary>
		/// Delegates to the general IntelliSense helper, using the same project and object as the
		/// input assistant.
		/// </summary>
		private void EditorIntelliSenseItemsCallback(string stAccessPath, out System.Drawing.Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
		{
			InputAssistantUtilities.GeneralIntellisenseCallbackHelper(stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate,
				_nProjectHandle, _gdObject);
		} 
		#endregion

		#region IInputAssistantTarget Members

		public IInputAssistantArgumentsFormatter FunctionBlockArgumentsFormatter
		{
			get
			{
				return null;
			}
		}

		public IInputAssistantCategory[] GetInputAssistantCategories()
		{
			return CommonInputAssistantCategories.ExpressionCategories;
		}

		/// <summary>
		/// Does nothing, because OnButtonClick applies the returned text itself.
		/// </summary>
		public void InputAssistantCompleted(string stText)
		{
		}

		public IInputAssistantArgumentsFormatter ActionArgumentsFormatter
		{
			get
			{
				return null;
			}
		}

		public IInputAssistantArgumentsFormatter ProgramArgumentsFormatter
		{
			get
			{
				return null;
			}
		}

		public bool IsEnabled
		{
			get
			{
				return true;
			}
		}

		public IInputAssistantArgumentsFormatter MethodArgumentsFormatter
		{
			get
			{
				return null;
			}
		}

		public IInputAssistantArgumentsFormatter FunctionArgumentsFormatter
		{
			get
			{
				return null;
			}
		}
		#endregion
	}

	/// <summary>
	/// Creates one editor in its constructor and returns it for every request, so all cells served
	/// by this factory share one editor and one object scope.
	/// </summary>
	public class InputAssistantTextBoxEditorFactory: ITreeTableViewEditorFactory
	{
		private InputAssistantTextBoxTreeTableViewEditor _editor;

		public InputAssistantTextBoxEditorFactory (int nProjectHandle, Guid owningObjectGuid)
		{
			_editor = new InputAssistantTextBoxTreeTableViewEditor (nProjectHandle, owningObjectGuid);
		}

		#region ITreeTableViewEditorFactory Members
		/// <summary>
		/// The guid argument is not used.
		/// </summary>
		public ITreeTableViewEditor CreateTreeTableViewEditor(System.Guid guid)
		{
			return _editor;
		}
		#endregion
	}
}
