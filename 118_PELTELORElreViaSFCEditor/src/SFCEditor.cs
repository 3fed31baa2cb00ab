using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.CommonUtility.GenericValue;

using PELTELOR.ElreVia.Controls.Controls;

using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.PropertyView;
using System.Text;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ObjectCommands;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.AutoDeclare;

namespace PELTELOR.ElreVia.SFCEditor
{
	[AssociatedOnlineHelpTopic("elrevia.chm::/core_sfceditor_editor_home.htm")]
	[TypeGuid("{CEC97D2C-10C5-4d64-8B6D-42672F1A08ED}")]
	[AssociatedOnlineHelpTopic("core.SFCeditor.Editor.chm::/home.htm")]
	public class SFCEditor : UserControl, IEditor, IEditorView, IView, IHasOnlineMode, IPropertyViewModelProvider, IPrintableEx, IHasToolBoxItems2, IHasToolBoxItems
	{

		#region Initialize and Dispose

		// singleton members for toolbars
		private static IToolBoxItem s_stepToolBoxItem = new SFCStepToolBoxItem();
		private static IToolBoxItem s_transitionToolBoxItem = new SFCTransitionToolBoxItem();
		private static IToolBoxItem s_actionToolBoxItem = new SFCActionToolBoxItem();
		private static IToolBoxItem s_jumpToolBoxItem = new SFCJumpToolBoxItem();
		private static IToolBoxItem s_macroToolBoxItem = new SFCMacroToolBoxItem();
		private static IToolBoxItem s_branchToolBoxItem = new SFCBranchToolBoxItem();

		private static readonly Guid GUID_UNDOMANAGER = new Guid("{80B00ACE-B8B1-454a-83F8-F96F29308EC6}");

		public static readonly Guid GUID_ATTRIBUTE_INITSTEP = new Guid("{6844A48E-46C2-4cc8-A185-A478F3B99CC0}");
		public static readonly Guid GUID_ATTRIBUTE_PARALLEL = new Guid("{23BDAA98-72EC-41f7-817B-9DEDE5697086}");
		public static readonly Guid GUID_ATTRIBUTE_MINTIME = new Guid("{CACF1A68-236E-47c2-B7B1-1CF9199718CB}");
		public static readonly Guid GUID_ATTRIBUTE_MAXTIME = new Guid("{B693554C-1B01-4a8d-AFDE-9E3A46F7465D}");

		private CompoundAction _ca;
		private IEditor _pouEditor;
		private ISFCImplementationObjectProvider _implSFCProvider;
		private LList<long> _selection = new LList<long>();
		private InfoBarControl _headerPanel = new InfoBarControl();
		private GfxEdControl _gfxEdControl;
		private SFCGfxAdapter _adapter;
		private long _lCurrentSegment = -1;
		private ISFCElementFactory _elementFactory;
		private IUndoManager _undoMgr = (IUndoManager)ComponentManager.Singleton.CreateInstance(GUID_UNDOMANAGER);
		private EventHandler<GfxCellTextChangedEventArgs> _ehTextChanged;
		private EventHandler _ehDblClick;
		private OnlineState _onlineState;
		private bool _bDisablePropertyUpdate;
		private IToolBoxItem[] _toolBoxItems;
		private System.Windows.Forms.ToolTip _toolTip;
		private System.Windows.Forms.Timer _timer;
		private long _hoverStartTicks;
		private bool _bHovered;
		private bool _bHangingDropMode;
		private PropertyViewModelEventHandler _ehChangedProperties;
		private Rectangle _toolTipRectangle = Rectangle.Empty;
		private Point _currentMousePosition = Point.Empty;
		private Point _currentHoverPosition = Point.Empty;

		LDictionary<long, IPropertyViewNode> _propertyNodes = new LDictionary<long,IPropertyViewNode>();

		/// <summary>
		/// Initializes a new instance of the SFCEditor class
		/// </summary>
		public SFCEditor()
		{
			InitializeComponent();

			// create and initialize adapter which wraps all functionality of our 
			// control, necessary to read and generate properties
			// be aware that adapter is just using SFCEditors ui but is connected to
			// a different SFC tree, it is of temporary nature
			// has no reference to this editor at the moment, but used only for a couple
			// of read only methods
			_adapter = new SFCGfxAdapter(_gfxEdControl, false);

			// Text was changed in the text cell by user, cells are delegating the action
			_gfxEdControl.SelectionChanged += new EventHandler(OnSelectionChanged);
			_ehTextChanged = new EventHandler<GfxCellTextChangedEventArgs>(OnTextChanged);
			_ehDblClick = new EventHandler(OnCellDoubleClick);

			// create the factory which will create the node items used by propertyview
			_propertyFactory = (IPropertyViewNodeItemFactory)ComponentManager.Singleton.CreateInstance(Common.GUID_NODEITEMFACTORY);
		}

		/// <summary>
		/// Initializes the editor with all services.
		/// </summary>
		/// <param name="pouEditor">The editor responsible for the SFC object.</param>
		/// <param name="implSFCProvider">The provider for the SFC implementation objects.</param>
		public void Initialize(IEditor pouEditor, ISFCImplementationObjectProvider implSFCProvider)
		{

			if (pouEditor == null)
			{
				throw new ArgumentNullException("pouEditor");
			}
			if (implSFCProvider == null)
			{
				throw new ArgumentNullException("implSFCProvider");
			}

			_pouEditor = pouEditor;
			_implSFCProvider = implSFCProvider;

			_headerPanel.HeaderVisible = false;
			_headerPanel.ContentControl = _gfxEdControl;
			_headerPanel.Dock = DockStyle.Fill;
			this.Controls.Clear();
			this.Controls.Add(_headerPanel);

			_toolBoxItems = new IToolBoxItem[]
			{
				s_stepToolBoxItem,
				s_transitionToolBoxItem,
				s_actionToolBoxItem,
				s_jumpToolBoxItem,
				s_macroToolBoxItem,
				s_branchToolBoxItem
			};
		}

		/// <summary>
		/// Releases the instance
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Processes the Load event
		/// </summary>
		/// <param name="e">Arguments for this event</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		/// <summary>
		/// Processes the HandleCreated event
		/// </summary>
		/// <param name="e">Arguments for this event</param>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			if (_propertyView == null)
			{
				_propertyView = (IPropertyView)SystemInstances.Engine.Frame.OpenView(Common.GUID_PROPERTYVIEWFACTORY, null);
				((IPropertyViewEx2)_propertyView).ChangedViewProperties += new PropertyViewModelEventHandler(OnPropertiesChanged);
			}
			SystemInstances.OptionStorage.OptionChanged += new OptionEventHandler(OnOptionChanged);
			
			this.Enter += new EventHandler(OnEditorEnter);
		}

		/// <summary>
		/// Processes the HandleDestroyed event
		/// </summary>
		/// <param name="e">Arguments for this event</param>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);

			SystemInstances.OptionStorage.OptionChanged -= new OptionEventHandler(OnOptionChanged);
			if (_propertyView != null)
			{
				((IPropertyViewEx2)_propertyView).ChangedViewProperties -= new PropertyViewModelEventHandler(OnPropertiesChanged);
				IPropertyView pv = _propertyView;
				_propertyView = null;
				pv.UpdateModel();
			}

			this.Enter -= new EventHandler(OnEditorEnter);
		}

		#endregion


		#region Event Handling (keyboard handling,...)

		//this is a solution to use our keys with this control as well (like TAB,arrows,...)
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (sender == _gfxEdControl)
			{
				switch (e.KeyData)
				{
					case (Keys.Control|Keys.Home): // select first
						if (CurrentSegment.Count > 0)
						{
							_gfxEdControl.DeselectAll();

							ISFCElement element = CurrentSegment.GetElement(0);
							GfxCell first = _adapter.GetCell(element.Id);
							if (first != null)
							{
								first.Selected = true;

								_gfxEdControl.FocusedCell = first;
								_gfxEdControl.EnsureVisible(first);
							}
						}
						break;
					case (Keys.Control|Keys.End): // select last
						if (CurrentSegment.Count > 0)
						{
							_gfxEdControl.DeselectAll();

							SFCLastCell lastCell = new SFCLastCell(_adapter);
							CurrentSegment.GetElement(CurrentSegment.Count - 1).Accept(lastCell);
							GfxCell last = lastCell.Cell;

							if (last != null)
							{
								last.Selected = true;

								_gfxEdControl.FocusedCell = last;
								_gfxEdControl.EnsureVisible(last);
							}
						}
						break;
					case Keys.Return:
						{
							SFCCell sfcCell = _gfxEdControl.FocusedCell as SFCCell;
							if (sfcCell != null)
							{
								OnCellDoubleClick(sfcCell, new EventArgs());
							}
						}
						break;
					case Keys.Escape: 
						if (_bHangingDropMode)
						{
							_adapter.HangingDropStartCell = null;
							_adapter.HangingDropStartPos = Pos.None;
							_adapter.HangingDropItem = null;
							_bHangingDropMode = false;

							_gfxEdControl.Invalidate();
							
						}
						break;
				}
			}
		}

		#endregion

		#region IPrintable Members

		/// <summary>
		/// Creates the print painter for this PrintableEditor.
		/// </summary>
		/// <returns>The IPrintPainter for this IPrintablePouEditor object.</returns>
		public IPrintPainterEx CreatePrintPainter(long nPosition, int nLength)
		{
			// As we paint the whole chart when printing, we may as well ignore nPosition and nLength

			ISFCImplementationObject impl = (ISFCImplementationObject)GetImplementationObject(false).Clone();
			IMetaObject mo = GetObjectToRead();

			GfxEdControl ctrl = new GfxEdControl();
			SFCGfxAdapter adapter = new SFCGfxAdapter(ctrl, true);
			adapter.SetObject(mo.ProjectHandle, mo.ObjectGuid, impl);

			return new SFCPrintPainter(adapter, this);
		}

		#endregion

		#region IPropertyViewModelProvider Members

		/// <summary>
		/// Creates and returns the IPropertyViewNode (and all of its children) 
		/// representing the editor state.
		/// </summary>
		/// <returns>The created node tree.</returns>
		public IPropertyViewNode GetPropertyRootNode()
		{
			// Pseudo-implementation to make ElreVia happy. We need to return something because 
			// the PropertyView is 'critical path'. But we want to provide our real implementation
			// lazily via the PropertyRootNodes property below instead.
			return null;
		}

		/// <summary>
		/// Returns the name of this provider
		/// </summary>
		public string ProviderName
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Gets the roots of the model offered by this provider.
		/// </summary>
		public IPropertyViewNode[] PropertyRootNodes
		{
			get{
				_propertyNodes.Clear();
				
				if (_propertyView == null)
					return new IPropertyViewNode[0];
	
				ISFCImplementationObject impl;
				LList<IPropertyViewNode> result = new LList<IPropertyViewNode>();
				LDictionary<long, ISFCElement> elements = new LDictionary<long, ISFCElement>();

				try{

					impl = GetImplementationObject(false);
					foreach (SFCCell cell in _gfxEdControl.SelectedCells)
					{
						ISFCElement element = impl.GetElement(GetId(impl, cell));
						if (!elements.ContainsKey(element.Id))
						{
							result.Add(GetPropertyRootNode(impl, element));
							elements.Add(element.Id, element);
						}
					}
	
					return result.ToArray();
				}catch(InvalidProjectHandleException){}

				return new IPropertyViewNode[0];
			}
		}

		/// <summary>
		/// Returns a comparer for the node items in the propertyview
		/// </summary>
		public IPropertyViewComparer PropertyComparer
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the filter for the node items in the propertyview
		/// </summary>
		public IPropertyViewFilter PropertyFilter
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// This event is fired if the user has changed a property
		/// </summary>
		public event PELTELOR.ElreVia.PropertyView.PropertyViewModelEventHandler ChangedProperties
		{
			add
			{
				PropertyViewModelEventHandler handler = _ehChangedProperties;
				PropertyViewModelEventHandler assumed;

				do
				{
					assumed = handler;
					PropertyViewModelEventHandler comb = (PropertyViewModelEventHandler) Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _ehChangedProperties, comb, assumed);
				} while (handler != assumed);
			}
			remove
			{
				PropertyViewModelEventHandler handler = _ehChangedProperties;
				PropertyViewModelEventHandler assumed;

				do
				{
					assumed = handler;
					PropertyViewModelEventHandler remo = (PropertyViewModelEventHandler) Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _ehChangedProperties, remo, assumed);
				} while (handler != assumed);
			}
		}
		
		/// <summary>
		/// Return the property view control related to this instance.
		/// </summary>
		public IPropertyView PropertyView
		{
			get
			{ 
				return _propertyView;
			}
		}

		/// <summary>
		/// Update the IPropertyView control with our properties.
		/// </summary>
		private void UpdatePropertyView()
		{
			if (!_bDisablePropertyUpdate && _propertyView != null)
			{
				_propertyView.UpdateModel();
			}
		}

		/// <summary>
		/// Invoke our properties changed event.
		/// </summary>
		/// <param name="e"></param>
		private void PropertiesChanged(PropertyViewModelEventArgs e)
		{
			if (_ehChangedProperties != null)
			{
				_ehChangedProperties(this, e);
			}
		}

		/// <summary>
		/// Handles the changes in the property grid.
		/// </summary>
		/// <param name="sender">The property grid.</param>
		/// <param name="e">Arguments for this event.</param>
		private void OnPropertiesChanged(object sender, PropertyViewModelEventArgs e)
		{
			if (_pouEditor == null || _pouEditor != SystemInstances.Engine.Frame.EditorViewInFront)
				return;

			ISFCImplementationObject impl = GetImplementationObject(true);
			if (impl == null)
			{
				UpdatePropertyView();
				return;
			}

			// create an action to be able to undo/redo these changes
			try
			{
				SetCompoundAction(new CompoundAction(this, true, true));

				// change all properties in any element
				for (int i = 0; i < e.Nodes.Length; i++)
				{
					IPropertyViewNode node = e.Nodes[i];
					ISFCAttribute attribute = node.Item.Tag as ISFCAttribute;
					if (attribute != null && attribute.Value.Value != e.Values[i].ToString())
					{
						PerformAction(new ChangeAttributeAction(this, attribute.Id, e.Values[i].ToString(), false, true));
						Autodeclare(impl, attribute, e.Values[i].ToString());
					}
				}

			}
			finally
			{
				SetCompoundAction(null);
			}
		}

		/// <summary>
		/// Creates the root IPropertyViewNode and all of its children.
		/// </summary>
		/// <param name="impl">The actual implementation object.</param>
		/// <param name="element">The actual element.</param>
		/// <returns>The created ProperyViewNode.</returns>
		private IPropertyViewNode GetPropertyRootNode(ISFCImplementationObject impl, ISFCElement element)
		{
			ISFCAttribute[] attributes = element.Attributes;
			IPropertyViewItem rootItem = _propertyFactory.CreatePropertyViewItem();
			IPropertyViewNode node = _propertyFactory.CreatePropertyViewNode();
			if (node is IPropertyViewNode4)
			{
				((IPropertyViewNode4)node).AdditionalFlag |= 1;
			}
			node.Item = rootItem;

			LDictionary<Guid, IPropertyViewNode> dictCategories = new LDictionary<Guid, IPropertyViewNode>();

			//insert all attributes as properties
			foreach (ISFCAttribute attribute in attributes)
			{
				ISFCAttributeDescription desc = impl.GetAttributeDescription(attribute.AttributeId);
				if ((desc == null) || desc.Hidden)
					continue;

				// get this attribute's parent category, insert nodes when necessary
				InsertCategoryNodes(impl, node, dictCategories, desc);

				IPropertyViewNode insertNode = node;
				string stCategory = null;
				IPropertyViewNode contained;
				if (desc.ParentCategory != Guid.Empty && dictCategories.TryGetValue(desc.ParentCategory, out contained))
				{
					insertNode = contained;
					stCategory = impl.GetCategory(desc.ParentCategory).Identifier;
				}

				PropertyViewAccess access = PropertyViewAccess.ReadWrite;
				if (desc.ReadOnly || IsOnline())
					access = PropertyViewAccess.ReadOnly;

				PropertyViewType type = GetPropertyType(impl, attribute);
				object data = GetPropertyData(attribute.Value);
				IPropertyViewObjectWrapper wrapper = GetPropertyObjectWrapper(attribute.Value);
				
				string stName = desc.Title;
				if (_adapter.DebugMode)
					stName += " [" + ((ISFCItem)attribute).Id.ToString("d") + " (" + ((ISFCItem)attribute).IdParent.ToString("d") + ")]";

				IPropertyViewNode child = CreatePropertyNode(impl, stName, desc.Description, stCategory, access,
															 type, data, wrapper, attribute);
				// only a very few attributes (which are the children of elements) can change dynamically - so remember
				// these and update them if the PropertyViewControl queries the tree...
				_propertyNodes.Add(attribute.Id, child);

				insertNode.AppendChild(child);
			}
			return node;
		}

		private static IPropertyViewObjectWrapper GetPropertyObjectWrapper(IGenericValue attributevalue)
		{
			// create the wrapper used by the enum node types
			if (attributevalue is IEnumValue)
			{
				IEnumValue enumvalue = attributevalue as IEnumValue;
				string[] displayvalues = new string[enumvalue.Count];

				// we must show the DISPLAY values
				for (int i = 0; i < enumvalue.Count; i++)
				{
					displayvalues[i] = enumvalue.GetDisplayIdentifierAt(i);
				}

				EnumPropertyWrapper wrapper = new EnumPropertyWrapper(displayvalues);
				wrapper.StandardObject = enumvalue.GetDisplayIdentifier(enumvalue.LongValue);
				return wrapper;
			}
			return null;
		}

		private static object GetPropertyData(IGenericValue attributevalue)
		{
			if (attributevalue is IBoolValue)
				return ((IBoolValue)attributevalue).TypedValue;
			else
				return attributevalue.Value;
		}

		private static PropertyViewType GetPropertyType(ISFCImplementationObject impl, ISFCAttribute attribute)
		{
			if (Common.GetInputAssistentCategories(impl, attribute) != null)
				return PropertyViewType.TextWithAssist;
			else if (attribute.Value is IBoolValue)
				return PropertyViewType.Bool;
			else if (attribute.Value is IEnumValue)
				return PropertyViewType.Enum;

			ISFCAttributeDescription3 desc = impl.GetAttributeDescription(attribute.AttributeId) as ISFCAttributeDescription3;
			if (desc != null && desc.MultiLineEdit)
				return PropertyViewType.MultiLineText;

			return PropertyViewType.Text;
		}

		private void InsertCategoryNodes(ISFCImplementationObject impl, IPropertyViewNode parent,
			LDictionary<Guid, IPropertyViewNode> dictCategories, ISFCAttributeDescription desc)
		{
			if (desc.ParentCategory == Guid.Empty)
				return;
			ISFCAttributeCategory category = impl.GetCategory(desc.ParentCategory);
			InsertCategoryNodes(impl, parent, dictCategories, category);
		}

		private IPropertyViewNode InsertCategoryNodes(ISFCImplementationObject impl, IPropertyViewNode parent,
			LDictionary<Guid, IPropertyViewNode> dictCategories, ISFCAttributeCategory category)
		{
			IPropertyViewNode newNode;
			if (dictCategories.TryGetValue(category.Id, out newNode))
				return newNode;

			// add an additional node to our tree
			newNode = CreatePropertyNode(impl, category.Title, category.Description, null, PropertyViewAccess.ReadOnly,
				PropertyViewType.Category, null, null, category);
			dictCategories[category.Id] = newNode;

			// our parent might belongs to another category as well...
			if (category.ParentCategory != Guid.Empty)
			{
				ISFCAttributeCategory parentCategory = impl.GetCategory(category.ParentCategory);
				parent = InsertCategoryNodes(impl, parent, dictCategories, parentCategory);
			}

			// insert ourselves as the last child
			parent.AppendChild(newNode);
			return newNode;
		}

		private IPropertyViewNode CreatePropertyNode(ISFCImplementationObject impl, string stName, string stDesc,
			string stCategory, PropertyViewAccess access, PropertyViewType type, object dataObject,
			IPropertyViewObjectWrapper wrapper, object tag)
		{
			if (stName == null)
				stName = string.Empty;

			if (stDesc == null)
				stDesc = string.Empty;

			if (stCategory == null)
				stCategory = string.Empty;

			if (dataObject == null)
				dataObject = string.Empty;

			IPropertyViewItem item = _propertyFactory.CreatePropertyViewItem();
			System.Diagnostics.Debug.Assert(item != null);
			IPropertyViewNode result = _propertyFactory.CreatePropertyViewNode();
			System.Diagnostics.Debug.Assert(result != null);

			item.Name = stName;
			item.Description = stDesc;
			item.Category = stCategory;
			item.Access = access;
			item.Type = type;
			if (item.Type == PropertyViewType.TextWithAssist)
				item.EditorFactory = new InputAssistantTextBoxEditorFactory(Common.GetInputAssistentCategories(impl, tag as ISFCItem), IsOnline(), _pouEditor.ProjectHandle, _pouEditor.ObjectGuid);
				
			item.DataObject = dataObject;
			item.ObjectWrapper = wrapper;
			item.Tag = tag;

			result.Item = item;
			if (result is IPropertyViewNode4)
			{
				((IPropertyViewNode4)result).AdditionalFlag |= 1;
			}
			return result;
		}

		#endregion

		#region Windows Forms Designer generated code

		private IContainer components;


		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SFCEditor));
			this._gfxEdControl = new PELTELOR.ElreVia.Controls.Controls.GfxEdControl();
			this._toolTip = new System.Windows.Forms.ToolTip(this.components);
			this._timer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// _gfxEdControl
			// 
			this._gfxEdControl.AllowDrop = true;
			resources.ApplyResources(this._gfxEdControl, "_gfxEdControl");
			this._gfxEdControl.AutoUpdateCanvasSize = true;
			this._gfxEdControl.BackColor = System.Drawing.SystemColors.Window;
			this._gfxEdControl.CanvasSize = new System.Drawing.Size(32, 32);
			this._gfxEdControl.CellSelectionHandler = null;
			this._gfxEdControl.CenterPoint = new System.Drawing.Point(148, 144);
			this._gfxEdControl.DanglingCellsArea = null;
			this._gfxEdControl.FocusedCell = null;
			this._gfxEdControl.MinimumCanvasSize = new System.Drawing.Size(0, 0);
			this._gfxEdControl.MouseTool = PELTELOR.ElreVia.Controls.Controls.MouseTool.Pointer;
			this._gfxEdControl.Name = "_gfxEdControl";
			this._gfxEdControl.NeighborCellHandler = null;
			this._gfxEdControl.ZoomButtonVisible = true;
			this._gfxEdControl.ZoomFactor = 1F;
			this._gfxEdControl.DragDrop += OnDragDrop;
			this._gfxEdControl.DragEnter += OnDragEnter;
			this._gfxEdControl.DragOver += OnDragOver;
			this._gfxEdControl.DragLeave += OnDragLeave;
			this._gfxEdControl.KeyDown += OnKeyDown;
			this._gfxEdControl.MouseDown += new MouseEventHandler(OnControlMouseDown);
			this._gfxEdControl.MouseLeave += new EventHandler(OnMouseLeave);
			this._gfxEdControl.MouseMove += new MouseEventHandler(OnControlMouseMove);
			this._timer.Enabled = true;
			this._timer.Interval = 200;
			this._timer.Tick += new System.EventHandler(this._timer_Tick);
			// 
			// SFCEditor
			// 
			this.Controls.Add(this._gfxEdControl);
			this.Name = "SFCEditor";
			resources.ApplyResources(this, "$this");
			this.KeyUp += OnKeyDown;
			this.ResumeLayout(false);
		}

		#endregion

		#region IEditor Members

		/// <summary>
		/// Gets the IMetaObject associated with the object this editor object is editing.
		/// </summary>
		/// <returns>The IMetaObject associated with this editor object's POU.</returns>
		public PELTELOR.ElreVia.Core.Objects.IMetaObject GetObjectToRead()
		{
			if (_pouEditor == null)
			{
				throw new InvalidOperationException("This instance has not been initialized yet.");
			}
			return _pouEditor.GetObjectToRead();
		}

		/// <summary>
		/// Gets the object guid of this editor object's POU object.
		/// </summary>
		/// <returns>The object guid of this editor object's POU object.</returns>
		public Guid ObjectGuid
		{
			get
			{
				if (_pouEditor == null)
				{
					throw new InvalidOperationException("This instance has not been initialized yet.");
				}
				return _pouEditor.ObjectGuid;
			}
		}

		/// <summary>
		/// Reloads the contents of the editor.
		/// </summary>
		public void Reload()
		{
			ISFCImplementationObject impl = GetImplementationObject(false);
			if (impl != null)
			{
				_lCurrentSegment = impl.Root.Id;
			}
			else 
			{
				_lCurrentSegment = -1;
			}
			RefreshEditorContent(true);
		}

		/// <summary>
		/// Sets the POU this editor is responsible for.
		/// </summary>
		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			// we do nothing when SetObject is called.
		}

		/// <summary>
		/// Gets the project handle of this object.
		/// </summary>
		public int ProjectHandle
		{
			get
			{
				return _pouEditor.ProjectHandle;
			}
		}

		/// <summary>
		/// Saves the modified SFC Object.
		/// </summary>
		/// <param name="bCommit">Determines whether to commit the transaction started when the first change was made 
		/// or keep it pending so that the user can undo the changes.</param>
		public void Save(bool bCommit)
		{
			// hand over to adapter
			_adapter.Save(bCommit);
		}

		/// <summary>
		/// Gets the current selection in the underlying POU editor view.
		/// </summary>
		/// <param name="nPosition">The start position of the selection, in Unicode characters.</param>
		/// <param name="nLength">The length of the selection, in Unicode characters. This value must be positive.</param>
		public void GetSelection(out long nPosition, out int nLength)
		{
			nPosition = -1;
			nLength = 0;

			// if we are edited in progress and we have propertyview in front, return the current text selection...
			IPropertyViewEx3 pv = _propertyView as IPropertyViewEx3;
			if (pv != null)
			{
				IPropertyViewNode[] nodes = pv.GetSelectedNodes();
				if (nodes.Length > 0)
				{
					ISFCAttribute attribute = nodes[0].Item.Tag as ISFCAttribute;
					// only act for the few attributes, who are editable and which are children of elements
					if (attribute != null)
					{
						// get the selection inside the cell's editor, propertygrid knows...
						long nControlPosition = pv.GetEditPositionOffset(nodes[0], 1);
						int nUnused = 0;
						ControlPositionHelper.SplitPosition(nControlPosition, out nUnused, out nLength);
						// combine id and position inside to new unicode position
						nPosition = PositionHelper.CombinePosition(attribute.Id, (short)nUnused);
						return;
					}
				}
			}

			// return text cell's selection...
			if (_gfxEdControl.FocusedCell != null)
			{
				SFCCell sfcCell = _gfxEdControl.FocusedCell as SFCCell;
				if (sfcCell is SFCTextCell)
				{
					SFCTextCell textCell = sfcCell as SFCTextCell;
					nPosition = PositionHelper.CombinePosition(textCell.ItemId, (short)(textCell.SelectionStart & 0x7fff));
					nLength = textCell.SelectionLength;
				}
				// make line selection when one cell selected
				else if (sfcCell != null)
				{
					nPosition = PositionHelper.CombinePosition(sfcCell.ItemId, 0);
					nLength = 0;
				}
			}
		}

		/// <summary>
		/// Selects a specific marked text segment. Scrolling is performed if necessary so that the segment is visible.
		/// </summary>
		/// <param name="nPosition">The position of the marked segment, in Unicode characters.</param>
		/// <param name="nLength">The length of the marked segment in Unicode characters. This value must be positive.</param>
		public void Select(long nPosition, int nLength)
		{
			long id;
			short pos;
			PositionHelper.SplitPosition(nPosition, out id, out pos);

			ISFCImplementationObject impl = GetImplementationObject(false);
			ISFCElement element = impl.GetElement(id);
			GfxCell cellToShow = null;
			IPropertyViewEx3 pv = null;
			if (element != null)
			{
				try
				{
					BeginUpdate();

					// first deselect all (if we must switch to a different scope (macro)) without refresh it...
					DeselectAll();
					ISFCSegment parentSegment = GetParentEditorSegment(impl, element);
					if (parentSegment != null && parentSegment.Id != CurrentSegment.Id)
					{
						DisplaySegment(impl, parentSegment.Id);
					}
					
					// select new cell or ourself (store what we can finally focus in cellToShow)...
					cellToShow = _adapter.GetCell(id);
					if (cellToShow == null || !cellToShow.Visible)
					{
						cellToShow = _adapter.GetCell(element.Id);
					}
					if (cellToShow != null)
					{
						cellToShow.Selected = true;
						_gfxEdControl.FocusedCell = cellToShow;
					}

					// special behaviour for our attributes (if global text coming from propertyview we
					// with tricks here to open the correct node there)...
					if (element.Id != id)
					{
						pv = AssurePropertyViewShown() as IPropertyViewEx3;
						if (pv == null)	// first time could still return null...
							pv = AssurePropertyViewShown() as IPropertyViewEx3;

					}
				}
				finally
				{
					if (cellToShow != null)
					{
						_gfxEdControl.EnsureVisible(cellToShow);
						_gfxEdControl.Focus();
					}
					EndUpdate();
					if (pv != null)
					{
						// check if propertyview is already in front, otherwise make the switch, otherwise the
						// setting here has no effect yet as no underlying property grid exists yet!
						Focus();
						pv.CheckEditorViewInFront();

						// adapter know our nodes, so we can query, bring to front and show specific position (which was
						// converted from global ) there...
						IPropertyViewNode node;
						if (_propertyNodes.TryGetValue(id, out node))
						{
							// Set the focus on our adapter item and notify the objectmanager.
							IPropertyViewNode[] nodes = pv.GetSelectedNodes();
							if (nodes != null && nodes.Length == 1 && nodes[0] != node)
							{
								pv.ChangeSelection(new IPropertyViewNode[] { node });
								try
								{
									pv.SetEditPositionOffset(node, 1,
										ControlPositionHelper.CombinePosition((int)pos, nLength), false);
								}
								catch
								{
									// after change selection sometimes nodes are not there yet, next time better...
									pv.ChangeSelection(new IPropertyViewNode[] { node });
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Unmarks all marked text segments. Does nothing in this case.
		/// </summary>
		/// <param name="tag">Identifies the type of segment to be unmarked or null; if null, unmarks all segments.</param>
		public void UnmarkAll(object tag)
		{
			// Do
			// nothing
		}

		/// <summary>
		/// Gets the IEditor of this object.
		/// </summary>
		public IEditor Editor
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// There is no such thing in a SFC editor at this stage. Does nothing
		/// </summary>
		/// <param name="nPosition">The start position of the segment to mark, in Unicode characters.</param>
		/// <param name="nLength">The length of the segment to mark in Unicode characters. This value must be positive.</param>
		/// <param name="tag">A user definable value which identifies this mark.</param>
		public void Mark(long nPosition, int nLength, object tag)
		{
			// Do
			// nothing
		}

		/// <summary>
		/// Determines if the editor can execute a standard command.
		/// </summary>
		/// <param name="commandGuid">Guid of the standard command to determine.</param>
		/// <returns>True if the standard command can be executed, else false.</returns>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			ISFCImplementationObject impl = GetImplementationObject(false);
			if (impl != null)
			{
				if (!IsOnline())
				{
					if (commandGuid == Common.GUID_EDITUNDO)
					{
						return CanUndo;
					}
					else if (commandGuid == Common.GUID_EDITREDO)
					{
						return CanRedo;
					}
					else if (commandGuid == Common.GUID_EDITCUT)
					{
						return CanCut;
					}
					else if (commandGuid == Common.GUID_EDITPASTE)
					{
						return CanPaste;
					}
					else if (commandGuid == Common.GUID_EDITDELETE)
					{
						return CanDelete;
					}
					else if (commandGuid == Common.GUID_EDITSELECTALL)
					{
						return true;
					}
				}

				if (commandGuid == Common.GUID_EDITCOPY)
				{
					return CanCopy;
				}
			}

			return false;
		}

		/// <summary>
		/// Executes the specified standard command.
		/// </summary>
		/// <param name="commandGuid">Guid of the standard command to execute.</param>
		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if (commandGuid == Common.GUID_EDITUNDO)
			{
				Undo();
			}
			else if (commandGuid == Common.GUID_EDITREDO)
			{
				Redo();
			}
			else if (commandGuid == Common.GUID_EDITCUT)
			{
				Cut();
			}
			else if (commandGuid == Common.GUID_EDITCOPY)
			{
				Copy();
			}
			else if (commandGuid == Common.GUID_EDITPASTE)
			{
				Paste(false);
			}
			else if (commandGuid == Common.GUID_EDITDELETE)
			{
				Delete();
			}
			else if (commandGuid == Common.GUID_EDITSELECTALL)
			{
				SelectAll();
			}
		}

		#endregion

		#region IHasOnlineMode Members

		/// <summary>
		/// Invokes the dialog which shows the available and useable online mode(s) of this editor. 
		/// </summary>
		/// <param name="uiServices">The services interface encapsulating the user interface that might be displayed.</param>
		/// <param name="onlineState">For the selected combination of online mode and application, the connection
		/// and operation mode.</param>
		public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
		{
			if (uiServices == null)
			{
				throw new ArgumentNullException("uiServices");
			}
			return uiServices.SelectOnlineState(this.Editor.ProjectHandle, this.Editor.ObjectGuid, out onlineState);
		}

		/// <summary>
		/// Gets and sets the current online state of this object editor.
		/// </summary>
		public OnlineState OnlineState
		{
			get
			{
				return _onlineState;
			}
			set
			{
				_onlineState = value;
				RefreshEditorContent(false);
			}
		}

		/// <summary>
		/// Is SFC online or not.
		/// </summary>
		/// <returns>True if the application is online.</returns>
		internal bool IsOnline()
		{
			return !(this.OnlineState.OnlineApplication == Guid.Empty);
		}

		#endregion

		#region Canning Commands

		private bool CanUndo
		{
			get
			{
				return (_undoMgr.CanUndo);
			}
		}

		private bool CanRedo
		{
			get
			{
				return (_undoMgr.CanRedo);
			}
		}

		private bool CanCut
		{
			get
			{
				return (CanCopy && CanDelete);
			}
		}

		private bool CanCopy
		{
			get
			{
				return (_gfxEdControl.SelectedCells.Count > 0);
			}
		}

		private bool CanPaste
		{
			get
			{
				IDataObject ido = Clipboard.GetDataObject();
				return (ido != null && (ido.GetData(Common.CLIPBOARDDATA_SFCSEGMENT) is byte[] || ido.GetData(Common.CLIPBOARDDATA_SFCACTIONLIST) is byte[]));
			}
		}

		public bool CanPasteAfter
		{
			get
			{
				return (CanPaste);
			}
		}

		private bool CanDelete
		{
			get
			{
				return (_gfxEdControl.SelectedCells.Count > 0);
			}
		}


		#endregion

		#region Standard Commands

		private void Undo()
		{
			if (CanUndo)
			{
				BeginUpdate();
				LList<long> arSelection = _undoMgr.Undo() as LList<long>;
				if (!SelectIds(GetImplementationObject(false), arSelection))
				{
					UpdatePropertyView();
				}
				EndUpdate();
			}
		}

		private void Redo()
		{
			if (CanRedo)
			{
				BeginUpdate();
				LList<long> arSelection = _undoMgr.Redo() as LList<long>;
				if (!SelectIds(GetImplementationObject(false), arSelection))
				{
					UpdatePropertyView();
				}
				EndUpdate();
			}
		}

		private void Delete()
		{
			if (!CanDelete)
				return;

			ISFCImplementationObject impl = GetImplementationObject(true);
			if (impl == null)
				return;

			GfxCellCollection cells = _gfxEdControl.SelectedCells;
			if (cells.Count <= 0)
				return;

			// determine the element which should get the focus after deleting
			long idFocus = GetId(impl, _gfxEdControl.FocusedCell);
			if (idFocus != impl.IDVOID)
			{
				ISFCElement next = impl.GetElement(idFocus);
				idFocus = impl.IDVOID;
				if (next != null)
				{
					SFCInternalActionCell internalCell = _gfxEdControl.FocusedCell as SFCInternalActionCell;
					if (internalCell != null)
					{
						SFCCell elementCell = _adapter.GetCell(next.Id) as SFCCell;
						if (elementCell != null && elementCell.Selected)
						{
							next = GetSuccessorElement(impl, next);
						}
					}
					else
					{
						next = GetSuccessorElement(impl, next);
					}

					if (next != null)
					{
						idFocus = next.Id;
					}
				}
			}

			try
			{
				SetCompoundAction(new CompoundAction(this, true));

				foreach (GfxCell cell in cells)
				{
					long id = GetId(impl, cell);
					if (id == impl.IDVOID)
						continue;

					if (cell is SFCInternalActionCell)
					{
						// entry, exit and active actions are just cleared
						PerformAction(new ChangeAttributeAction(this, id, "", true));
					}
					else
					{
						ISFCElement element = impl.GetElement(id);
						if (element != null)
						{
							ISFCContainer container = impl.FindItem(element.IdParent) as ISFCContainer;
							if (container != null)
							{
								PerformAction(new RemoveElementAction(this, id, true));
							}
						}
					}
				}

				// remove what became useless by deleting
				SFCCleaner cleaner = new SFCCleaner(this);
				CurrentSegment.Accept(cleaner);

				// there must always be an init step
				SFCInitStepHandler inhe = new SFCInitStepHandler(this, impl, SFCInitStepMode.Contains);
				impl.Root.Accept(inhe);
				if (!inhe.ContainsInit)
				{
					inhe = new SFCInitStepHandler(this, impl, SFCInitStepMode.SetFirst);
					impl.Root.Accept(inhe);
				}
			}
			finally
			{
				SetCompoundAction(null);
			}

			SetFocusCell(impl, idFocus);
		}

		private void Cut()
		{
			if (Copy())
			{
				Delete();
			}
		}

		private bool Copy()
		{
			GfxCellCollection cells = _gfxEdControl.SelectedCells;
			if (cells.Count <= 0)
				return false;

			ISFCImplementationObject impl = GetImplementationObject(false);
			if (impl == null)
				return false;

			bool bActionsOnly = true;
			bool bNoActions = true;
			GetSelectionInfo(impl, cells, out bActionsOnly, out bNoActions);
			if (!bActionsOnly && !bNoActions)
			{
				SystemInstances.Engine.MessageService.Warning(Strings.GetString("Editor.Warning.InconsistentCopySelection"));
				return false;
			}

			try
			{
				this.Cursor = Cursors.WaitCursor;

				ClipboardSelection selection = GetClipboardSelection(impl, cells);

				IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Common.GUID_BINARYARCHIVEWRITER);
				Debug.Assert(writer != null);
				MemoryStream stream = new MemoryStream();
				writer.Initialize(stream, Encoding.Unicode);
				writer.Save(selection);
				stream.Close();

				byte[] data = stream.GetBuffer();
				System.Windows.Forms.DataObject dataObject = new System.Windows.Forms.DataObject(selection.DataId, data);
				Clipboard.SetDataObject(dataObject, true);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
			return true;
		}

		internal void Paste(bool bPasteAfter)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;

				IDataObject ido = Clipboard.GetDataObject();
				if (ido == null)
					return;

				bool bActionList = false;
				byte[] data = ido.GetData(Common.CLIPBOARDDATA_SFCSEGMENT) as byte[];
				if (data == null)
				{
					data = ido.GetData(Common.CLIPBOARDDATA_SFCACTIONLIST) as byte[];
					bActionList = true;
				}
				if (data == null)
					return;

				if (_gfxEdControl.FocusedCell == null && CurrentSegment == null)
					return;

				ISFCImplementationObject impl = GetImplementationObject(false);
				if (impl == null)
					return;

				long idTarget = impl.IDVOID;
				if (_gfxEdControl.FocusedCell != null)
				{
					idTarget = GetId(impl, _gfxEdControl.FocusedCell);
				}
				else
				{
					idTarget = CurrentSegment.Id;
				}

				// actions can only be pasted to steps and actions, everything else not to actions
				ISFCElement target = impl.GetElement(idTarget);
				if (bActionList)
				{
					if (!(target is ISFCStep) && !(target is ISFCActionAssociation))
					{
						SystemInstances.Engine.MessageService.Warning(Strings.GetString("Editor.Warning.InvalidPasteSelection"));
						return;
					}
				}
				else if (target is ISFCActionAssociation)
				{
					SystemInstances.Engine.MessageService.Warning(Strings.GetString("Editor.Warning.InvalidPasteSelection"));
					return;
				}

				impl = GetImplementationObject(true);
				if (impl == null)
					return;
				target = impl.GetElement(idTarget);

				try
				{
					SetCompoundAction(new CompoundAction(this, true));

					MemoryStream stream = new MemoryStream(data);
					IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Common.GUID_BINARYARCHIVEREADER);
					Debug.Assert(reader != null);
					reader.Initialize(stream);
					ClipboardSelection selection = reader.Load() as ClipboardSelection;

					if (bActionList)
					{
						ISFCStep step = null;
						int nIndex = 0;
						if (target is ISFCActionAssociation)
						{
							step = impl.GetElement(target.IdParent) as ISFCStep;
							nIndex = step.Find(target);
							if (nIndex < 0)
								nIndex = 0;
						}
						else if (target is ISFCStep)
						{
							step = target as ISFCStep;
							nIndex = step.ActionCount;
						}

						if (step != null)
						{
							ISFCElement[] elements = selection.Elements;
							if (bPasteAfter && nIndex < step.ActionCount)
								nIndex++;

							foreach (ISFCElement element in elements)
							{
								PerformAction(new InsertElementAction(this, step.Id, nIndex, element, true));
								nIndex++;
							}
						}
					}
					else
					{
						ISFCElement[] elements = selection.Elements;
						Debug.Assert(elements.Length == 1);
						ISFCSegment segment = elements[0] as ISFCSegment;
						Debug.Assert(segment != null);

						// a single branch without start and end line is pasted as new segments of the selected branch
						if (selection.UnselectedBranch && target is ISFCBranch)
						{
							ISFCBranch branch = segment.GetElement(0) as ISFCBranch;
							if (branch != null)
							{
								for (int i = branch.SegmentCount - 1; i >= 0; i--)
								{
									ISFCSegment newSegment = ElementFactory.CreateSegment();
									long idSegment = PerformAction(new InsertElementAction(this, target.Id, 0, newSegment, false));
									for (int j = branch.GetSegment(i).ElementCount - 1; j >= 0; j--)
									{
										PerformAction(new InsertElementAction(this, idSegment, 0, branch.GetSegment(i).GetElement(j), true));
									}
								}
							}
						}
						else
						{
							ISFCContainer container = CurrentSegment;
							int nIndex = container.Count;
							if (target.Id != container.Id)
							{
								container = impl.GetElement(target.IdParent) as ISFCContainer;
								nIndex = container.Find(target);
								if (nIndex < 0)
									nIndex = container.Count;
							}

							if (container != null)
							{
								if (bPasteAfter && nIndex < container.Count)
									nIndex++;

								for (int i = segment.ElementCount - 1; i >= 0; i--)
								{
									PerformAction(new InsertElementAction(this, container.Id, nIndex, segment.GetElement(i), true));
								}
							}
						}
					}
				}
				finally
				{
					SetCompoundAction(null);
				}
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		public void SelectAll()
		{
			try
			{
				BeginUpdate();
				foreach (GfxCell cell in _gfxEdControl.Cells)
				{
					cell.Selected = true;
				}

				if (_gfxEdControl.FocusedCell == null && _gfxEdControl.SelectedCells.Count > 0)
				{
					_gfxEdControl.FocusedCell = _gfxEdControl.Cells[0];
					_gfxEdControl.EnsureVisible(_gfxEdControl.FocusedCell);
				}
			}
			finally
			{
				EndUpdate();
			}
		}

		public void DeselectAll()
		{
			_gfxEdControl.DeselectAll();
		}

		#endregion

		#region Commands

		private void OnControlMouseDown(object sender, MouseEventArgs e)
		{

			switch (e.Button)
			{
				case MouseButtons.Right:
					SystemInstances.Engine.Frame.DisplayContextMenu(Guid.Empty, null, null, _gfxEdControl,
						new Point(e.X, e.Y));
					break;

				case MouseButtons.Left:
					if (_bHangingDropMode)
					{
						// to drop a hanging toolbox item,
						// the user has to select another ISFCDropCell which is different to the hanging start cell
						Point canvasPoint = _gfxEdControl.PointToCanvas(new Point(e.X, e.Y));
						ISFCDropCell dropCell = _adapter.HoveredSpecialCell as ISFCDropCell;
#if DEBUG
						Debug.Assert(_adapter.HangingDropItem != null);
#endif
						if (dropCell != null)
						{
							Pos calculatedPos = dropCell.GetDropPosition(_adapter.HangingDropItem, canvasPoint);
							if (calculatedPos != Pos.None)
							{
								ProcessHangingDrop(_adapter.HangingDropItem, dropCell, calculatedPos);
							}
						}
					}
					break;

			}
		}

		void OnMouseLeave(object sender, EventArgs e)
		{
			_toolTip.Hide(_gfxEdControl);
			_toolTipRectangle = Rectangle.Empty;
			_currentMousePosition = Point.Empty;
		}

		void OnControlMouseMove(object sender, MouseEventArgs e)
		{
			if (!_toolTipRectangle.IsEmpty && !_toolTipRectangle.Contains(e.X, e.Y + 22))
			{
				this._toolTip.Hide(_gfxEdControl);
				_toolTipRectangle = Rectangle.Empty;
			}
			_currentMousePosition = new Point(e.X, e.Y);

			if (_bHangingDropMode)
			{
				_adapter.Control.Invalidate();
			}
		}

		void OnTextChanged(object sender, GfxCellTextChangedEventArgs e)
		{
			SFCTextCell tb = sender as SFCTextCell;
			if (tb != null && !IsOnline())
			{
				string st = tb.Text;
				ISFCItem item = tb.Item;
				if(item != null && item is ISFCAttribute){
					ISFCAttribute attribute = item as ISFCAttribute;
					if (attribute.Value.Value != st)
					{
						ISFCImplementationObject impl = GetImplementationObject(true);
						if (impl != null)
						{
							item = tb.Item;
							attribute = item as ISFCAttribute;
							if(attribute != null){
								PerformAction(new ChangeAttributeAction(this, attribute.Id , st, true));
								if (tb is SFCLeftFatherTextCell)
								{
									string s = st.ToUpperInvariant().Trim();
									if (s == "FALSE" || s == "TRUE")
									{
										tb.Attributes = _adapter.BooleanLiteral;
									}
									else 
									{
										if (!Common.CheckInvalidChars(s))
										{
											tb.Attributes = _adapter.ErrorTextAttrs;
											_gfxEdControl.InvalidateCell(tb);
										}
										else
										{
											tb.Attributes = _adapter.OperandTextAttrs;
										}
									}
								}

								Autodeclare(impl, attribute, st);
							}
						}
						else
						{
							tb.Text = attribute.Value.Value;
							_gfxEdControl.InvalidateCell(tb);
						}
					}
				}
			}
		}

		void OnCellDoubleClick(object sender, EventArgs e)
		{
			if (sender is SFCMacroCell)
			{
				ZoomMacro(false);
			}
			else if (sender is SFCInternalActionCell || sender is SFCActionCell || sender is SFCStepCell || sender is SFCTransitionCell)
			{
				ZoomOrCreateActionTransition(sender as SFCCell, null);
			}
		}

		void OnOptionChanged(object sender, OptionEventArgs e)
		{
			// currently we make UI update for AutoDeclare and Text settings
			if (e.OptionKey != null 
				&& (
				(e.OptionKey.Name == OptionsHelper.SUB_KEY )
				|| (e.OptionKey.Name == TextOptionsHelper.SUB_KEY)
				|| (e.OptionKey.Name == WatchOptionsHelper.SUB_KEY)
				|| (e.OptionKey.Name == TextOptionsHelper.SFC_SUB_KEY)
				)) 
			{
				if (_adapter != null)
					_adapter.UpdateProperties();
			
				RefreshEditorContent(true);

			}
		}

		#region Cut/Copy/Paste

		/// <summary>
		/// Checks content of current selection, which elements are selected, which not...
		/// </summary>
		/// <param name="impl"></param>
		/// <param name="cells"></param>
		/// <param name="bActionsOnly"></param>
		/// <param name="bNoActions"></param>
		private void GetSelectionInfo(ISFCImplementationObject impl, GfxCellCollection cells, out bool bActionsOnly, out bool bNoActions)
		{
			bActionsOnly = true;
			bNoActions = true;
			
			foreach (GfxCell cell in cells){
				ISFCElement element = impl.GetElement(GetId(impl, cell));
				if (element != null)
				{
					if (element is ISFCActionAssociation)
					{
						GfxCell parentCell = _adapter.GetCell(element.IdParent);
						if (parentCell == null || !parentCell.Selected)
							bNoActions = false;
					}
					else
						bActionsOnly = false;
				}

				// bail if both are true
				if (!bNoActions && !bActionsOnly)
					break;
			}
		}

		/// <summary>
		/// Collects all selected elements in impl into an instance of ClipboardSelection
		/// for later serialization.
		/// </summary>
		/// <param name="impl">Selection's implementation object</param>
		/// <param name="cells">Collection of all selected cells to copy.</param>
		/// <returns>Selection object</returns>
		private ClipboardSelection GetClipboardSelection(ISFCImplementationObject impl, GfxCellCollection cells)
		{
			ClipboardSelection selection = new ClipboardSelection();
			if (cells.Count > 0)
			{
				bool bActionsOnly = true;
				bool bNoActions = true;
				GetSelectionInfo(impl, cells, out bActionsOnly, out bNoActions);

				// a.) check if only actions were selected
				if (bActionsOnly)
				{
					// Status determining whether all selected actions belong to the same parent.
					bool bSameParents = true;
					// Parent of the youngest ancestor of the selected actions.
					long idParent = -1;
					// Dictionary for fast access from the guid to the elements.
					LDictionary<long, ISFCElement> dictActions = new LDictionary<long,ISFCElement>();
					foreach (GfxCell cell in cells)
					{
						ISFCElement element = impl.GetElement(GetId(impl, cell));

						ISFCActionAssociation actionAssociation = element as ISFCActionAssociation;
						System.Diagnostics.Debug.Assert(actionAssociation != null);

						dictActions.Add(actionAssociation.Id, actionAssociation);

						if (idParent == -1)
						{
							idParent = actionAssociation.IdParent;
						}
						else if (idParent != actionAssociation.IdParent)
						{
							bSameParents = false;
							break;
						}
					}

					// all selected actions belong to the same step -> 
					//	add all actions in this step successively to the selection
					if (bSameParents && idParent != -1)
					{
						ISFCStep step = impl.GetElement(idParent) as ISFCStep;
						System.Diagnostics.Debug.Assert(step != null);

						for (int i = 0; i < step.ActionCount; i++)
						{
							long idToCheck = step.GetActionAssociation(i).Id;
							ISFCElement elementToCheck;
							if (dictActions.TryGetValue(idToCheck, out elementToCheck))
								selection.AddElement(elementToCheck);
						}
					}
					// otherwise -> add all actions to the selection in the order they were selected
					else 
					{
						foreach (GfxCell cell in cells)
						{
							ISFCElement element = impl.GetElement(GetId(impl, cell));
							if (element != null)
								selection.AddElement(element);
						}
					}
				}
				// b.) otherwise (can be segment, branch, just steps or whatever) -> sort everything into its implementation and return it as new segment'S elements
				else if (bNoActions)
				{
					ISFCSegment segment = CurrentSegment;
					// if there are more than 200 cells in my adapter very quickly remove everything
					// which does not help and paste to other like branch but is not part of the selection...
					if (_adapter.Control.Cells.Count > 200 
						&& cells.Count < _adapter.Control.Cells.Count / 3)
					{
						LList<LList<long>> allrootpaths = new LList<LList<long>>(cells.Count);
						foreach (GfxCell cell in cells)
						{
							ISFCElement element = impl.GetElement(GetId(impl, cell));
							if (element != null)
							{
								SFCRootPathCreator creator = new SFCRootPathCreator(impl, true);
								element.Accept(creator);
								allrootpaths.Add(creator.RootPath);
							}
						}

						int nParentDepth = GetYoungestAncestor(allrootpaths);
						if (nParentDepth >= 0 && allrootpaths.Count > 0 && nParentDepth < allrootpaths[0].Count)
						{
							ISFCElement element = impl.GetElement(allrootpaths[0][nParentDepth]);
							if (element != null)
							{
								if (element is ISFCSegment)
									segment = element as ISFCSegment;
								else if (element is ISFCSegmentElement)
								{
									segment = ElementFactory.CreateSegment();
									segment.AppendElement(element as ISFCSegmentElement);
								}
							}
						}
					}

					// remove unselected as well as not really copied attributes from copied cells
					segment = segment.Clone() as ISFCSegment;

					SFCRemoveUnselected remover = new SFCRemoveUnselected(_adapter);
					segment.Accept(remover);

					// remove not even selected childrens of selected ones (i.e. suppressed branches)
					SFCCleaner cleaner = new SFCCleaner(null);
					segment.Accept(cleaner);

					selection.AddElement(segment);

					// if we just copy a single branch in a branch cell without start and endline,
					// set property unselected branch to true in selection so that we are able to recognize later.
					if (segment.ElementCount == 1 && segment.GetElement(0) is ISFCBranch)
					{
						GfxCell branchCell = _adapter.GetCell(segment.GetElement(0).Id);
						selection.UnselectedBranch = branchCell == null || !branchCell.Selected;
					}
				}
			}
			
			return selection;
		}

		/// <summary>
		/// Find the segment and the start- & endrange to insert a selection after paste.
		/// </summary>
		/// <param name="impl"></param>
		/// <param name="cells"></param>
		/// <param name="nStart"></param>
		/// <param name="nEnd"></param>
		/// <param name="bNoActions"></param>
		/// <returns></returns>
		private ISFCContainer GetCompoundSelection(ISFCImplementationObject impl, GfxCellCollection cells, out int nStart, out int nEnd, bool bNoActions)
		{
			nStart = -1;
			nEnd = -1;

			if (cells.Count <= 0)
			{
				return null;
			}

			LList<LList<long>> allrootpaths = new LList<LList<long>>(cells.Count);
			ISFCElement element;
			SFCRootPathCreator creator;
			foreach (GfxCell cell in cells)
			{
				element = impl.GetElement(GetId(impl, cell));
				if (element != null)
				{
					creator = new SFCRootPathCreator(impl, bNoActions);
					element.Accept(creator);
					allrootpaths.Add(creator.RootPath);
				}
			}

			int nParentDepth = GetYoungestAncestor(allrootpaths);
			if (nParentDepth < 0 || allrootpaths.Count == 0 || nParentDepth >= allrootpaths[0].Count)
			{
				return null;
			}
			int nDepthCheck = nParentDepth + 1;
	
			ISFCContainer parentOfSelection = impl.GetElement(allrootpaths[0][nParentDepth]) as ISFCContainer;
			if (parentOfSelection == null)
				return null;
			
			for (int i = 0; i < allrootpaths.Count; i++)
			{
				if (nDepthCheck >= allrootpaths[i].Count)
					continue;

				// determine indexes for insertion
				element = impl.GetElement(allrootpaths[i][nDepthCheck]);
				if (element == null)
					continue;

				int nIndex = parentOfSelection.Find(element);
				if (nIndex >= 0)
				{
					if (nStart > nIndex || nStart < 0)
						nStart = nIndex;
					if (nEnd < nIndex)
						nEnd = nIndex;
				}						
			}

			return parentOfSelection;

		}

		/// <summary>
		/// Return father branch for compound monitoring, we need the start and endrange
		/// the container has to insert a branch surrounding the selected elements
		/// </summary>
		/// <param name="impl">original ImplementationObject (not a copy of it)</param>
		/// <param name="container">Segment where we insert and of which we are going to extend the range (nStart,nEnd)</param>
		/// <param name="nStart">range from which on segment should be taken for surrounding</param>
		/// <param name="nEnd">range up to which segment should be taken for surrounding</param>
		/// <returns>Branch which is responsible for its segments, if no one found NULL otherwise.</returns>
		private ISFCBranch GetFatherBranch(ISFCImplementationObject impl, ISFCContainer container, ref int nStart, ref int nEnd)
		{
			if (container is ISFCBranch)
			{
				return container as ISFCBranch;
			}

			// if just a single segment is selected just remove the segment and take its father branch
			if (nStart == nEnd && nStart >= 0)
			{
				ISFCBranch branch = container.Get(nStart) as ISFCBranch;
				if (branch != null)
				{
					nStart = 0;
					nEnd = branch.SegmentCount - 1;
					return branch;
				}
			}
			if (nStart == 0 && nEnd == container.Count - 1)
			{
				ISFCBranch branch = impl.FindItem(container.IdParent) as ISFCBranch;
				if (branch != null)
				{
					nStart = nEnd = branch.Find(container);
					return branch;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the index of the youngest ancestor of all paths
		/// -1 (could not find one) can return from this methode too!
		/// </summary>
		/// <param name="allrootpaths"></param>
		/// <returns></returns>
		private int GetYoungestAncestor(System.Collections.IList allrootpaths)
		{
			int nParentDepth = 0;
			while (allrootpaths.Count > 0)
			{
				for (int i = 0; i < allrootpaths.Count; i++)
				{
					if(((IList)allrootpaths[0]).Count <= nParentDepth + 1		// only one path
						|| ((IList)allrootpaths[i]).Count <= nParentDepth + 1	// other has only one
						|| (long)((IList)allrootpaths[0])[nParentDepth] != (long)((IList)allrootpaths[i])[nParentDepth])
					{
						return nParentDepth - 1;
					}
				}
				nParentDepth++;
			}
			return -1;
		}

		/// <summary>
		/// Returns element (needs to be ISFCSegmentElement) in the container that comes after the given element
		/// </summary>
		/// <param name="impl"></param>
		/// <param name="element"></param>
		/// <returns></returns>
		private ISFCElement GetSuccessorElement(ISFCImplementationObject impl, ISFCElement element)
		{
			if (element != null)
			{
				ISFCContainer container = impl.GetElement(element.IdParent) as ISFCContainer;
				if (container != null)
				{
					int index = container.Find(element);
					if (index >= 0 && index < container.Count - 1)
						return container.Get(index + 1);
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the item id of the given cell. If the cell is invalid invalid value will be returned.
		/// </summary>
		/// <param name="impl"></param>
		/// <param name="cell"></param>
		/// <returns></returns>
		private long GetId(ISFCImplementationObject impl, GfxCell cell)
		{
			long id = impl.IDVOID;

			if (cell != null)
			{
				try
				{
					id = (long)cell.Tag;
				}
				catch
				{
				}
			}

			return id;
		}

		#endregion

		#region Zoom

		/// <summary>
		/// Displays the segment with the given guid.
		/// </summary>
		/// <param name="idSegment"></param>
		private void DisplaySegment(ISFCImplementationObject impl, long idSegment)
		{

			_lCurrentSegment = idSegment;
			RefreshEditorContent(true);

			ISFCSegment root = RootSegment;
			ISFCSegment curr = CurrentSegment;

			if (root != null && root.Id != curr.Id)
			{
				_headerPanel.HeaderText = impl.GetElementPath(curr, "", " -> ");
				_headerPanel.HeaderVisible = true;
			}
			else
			{
				_headerPanel.HeaderVisible = false;
			}
		}

		/// <summary>
		/// Gets the parent ISFCSegment of the given ISFCElement.
		/// </summary>
		/// <param name="element"></param>
		/// <returns></returns>
		internal ISFCSegment GetParentEditorSegment(ISFCImplementationObject impl, ISFCElement element)
		{
			if (element.IdParent != impl.IDVOID)
			{
				ISFCElement parent = impl.GetElement(element.IdParent);
				while (parent != null)
				{
					if (parent is ISFCMacro)
					{
						return (parent as ISFCMacro).GetSegment();
					}
					parent = impl.GetElement(parent.IdParent);
				}
			}
			return RootSegment;
		}

		/// <summary>
		/// Find the Segment for an item, it finds the parent Segment
		/// and if it exists it zooms to SegmetItem with CurrentAttribut
		/// </summary>
		/// <param name="element"></param>
		/// <returns></returns>
		private ISFCSegment FindParentEditorSegment(ISFCImplementationObject impl, ISFCElement element)
		{
			if (element.IdParent != impl.IDVOID)
			{
				ISFCMacro parent = impl.GetElement(element.IdParent) as ISFCMacro;
				if (parent != null)
				{
					return GetParentEditorSegment(impl, parent);
				}
			}
			return RootSegment;
		}

		#endregion

		#endregion

		#region Refreshing

		/// <summary>
		/// Refreshes the editor with all model changes.
		/// </summary>
		/// <param name="bReset">Determines whether our state should be completely reset (scratch) or
		/// to what extend the editor should adopt its state.</param>
		internal void RefreshEditorContent(bool bReset)
		{
			if (!SystemInstances.ObjectMgr.ExistsObject(_pouEditor.ProjectHandle, _pouEditor.ObjectGuid))
				return;

			try
			{
				BeginUpdate();
				if (bReset)
				{
					UpdateCells(CurrentSegment, false, true);
				}
				LayoutCells();
			}
			finally
			{
				EndUpdate();
			}

		}

		/// <summary>
		/// SFCCell uses this to update the local ui and redraw the cells, etc.
		/// </summary>
		/// <param name="element"></param>
		/// <param name="bRemove"></param>
		/// <param name="bReset"></param>
		internal void UpdateCells(ISFCElement element, bool bRemove, bool bReset)
		{
			bool restore = _bDisablePropertyUpdate;
			_bDisablePropertyUpdate = true;
			
			ISFCImplementationObject impl = GetImplementationObject(false);

			if (bRemove)
			{
				SFCCellRemover cre = new SFCCellRemover(_adapter);
				element.Accept(cre);
			}
			else
			{
				SFCCellGenerator cg = new SFCCellGenerator(_adapter, _ehTextChanged, _ehDblClick);				
				if (bReset)
				{
					_adapter.ClearCells();
				}
				element.Accept(cg);
			}

			_bDisablePropertyUpdate = restore;
			UpdatePropertyView();
		}

		internal void LayoutCells()
		{
			ISFCSegment current = CurrentSegment;
			ISFCImplementationObject impl = GetImplementationObject(false);
			bool active = false;
			ISFCImplementationObject2 impl2 = impl as ISFCImplementationObject2;
			if (impl2 != null)
				active = impl2.CalcActiveTransOnly;
			SFCCellLayouter csl = new SFCCellLayouter(ProjectHandle, ObjectGuid, _adapter, OnlineState, current == RootSegment, active, false);
			if (current != null)
			{
				current.Accept(csl);
			}
		}

		/// <summary>
		/// SFCCell uses this to select marked cells
		/// </summary>
		/// <param name="ids"></param>
		private bool SelectIds(ISFCImplementationObject impl, LList<long> ids)
		{
			if (ids != null)
			{
				GfxCell focus = null;
				for (int i = 0; i < ids.Count; i++)
				{
					long id = ids[i];
					if (id != impl.IDVOID)
					{
						ISFCElement element = impl.GetElement(id);
						if (element != null)
						{
							ISFCSegment parent = GetParentEditorSegment(impl, element);							
							if (parent != null && parent != CurrentSegment)
							{
								DisplaySegment(impl, parent.Id);
							}
							DeselectAll();
							break;
						}
					}
				}
				LList<GfxCell> arSelected = new LList<GfxCell>();
				for (int i = 0; i < ids.Count; i++)
				{
					long id = ids[i];
					if (id != impl.IDVOID)
					{
						GfxCell cell = _adapter.GetCell(id);
						if (cell != null && cell.LocalVisible)
						{
							cell.Selected = true;
							focus = cell;
							arSelected.Add(cell);
						}
						else
						{
							ISFCElement element = impl.GetElement(id);
							if (element != null)
							{
								cell = _adapter.GetCell(element.Id);
								if (cell != null)
								{
									cell.Selected = true;
									focus = cell;
									arSelected.Add(cell);
								}
							}
						}
					}
				}
				
				if (focus != null)
				{
					_gfxEdControl.FocusedCell = focus;
					_gfxEdControl.EnsureVisible(arSelected.ToArray());
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// SFCCell uses this to select a cell
		/// </summary>
		/// <param name="impl"></param>
		/// <param name="idFocus"></param>
		private void SetFocusCell(ISFCImplementationObject impl, long idFocus)
		{
			DeselectAll();
			
			if (idFocus != impl.IDVOID)
			{
				GfxCell cell = _adapter.GetCell(idFocus);
				if (cell != null)
				{
					cell.Selected = true;
					_gfxEdControl.FocusedCell = cell;
				}
			}
		}

		/// <summary>
		/// Starts to redraw the control after (optionally) applying visual changes.
		/// </summary>
		internal void BeginUpdate()
		{
			_adapter.BeginUpdate();
		}

		/// <summary>
		/// Invokes GfxEdControl's EndUpdate() method.
		/// </summary>
		internal void EndUpdate()
		{
			_adapter.EndUpdate();
		}

		/// <summary>
		/// Get the ISFCSegment with CurrentAttribut
		/// </summary>
		private ISFCSegment CurrentSegment
		{
			get
			{
				ISFCSegment segment = null;
				ISFCImplementationObject impl = GetImplementationObject(false);
				if (impl != null && _lCurrentSegment != impl.IDVOID)
				{
					segment = impl.GetElement(_lCurrentSegment) as ISFCSegment;
				}
				return segment;
			}
		}

		/// <summary>
		/// Get the ISFCSegment with RootAttribut
		/// </summary>
		private ISFCSegment RootSegment
		{
			get
			{
				ISFCSegment root = null;
				ISFCImplementationObject impl = GetImplementationObject(false);
				if (impl != null)
				{
					root = impl.Root;
				}
				return root;
			}
		}

		private void Autodeclare(ISFCImplementationObject impl, ISFCAttribute attribute, string st)
		{
			ISFCElement element = impl.GetElement(attribute);
			if (SmartCodingOptionsHelper.EnableAutoDeclare)
			{
				if (attribute.AttributeId.Equals(Common.GUID_ATTRIBUTE_NAME))
				{
					if (element is ISFCTransition || element is ISFCActionAssociation)
					{
						IAutoDeclareService autoDeclareService = (IAutoDeclareService)ComponentManager.Singleton.CreateInstance(Common.GUID_AUTODECLARESERVICE);
						Debug.Assert(autoDeclareService != null);
						IToken token = null;
						IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(st, false, false, false, false);
						scanner.GetNext(ref token);

						string stType = null;
						if (token.Type == TokenType.Identifier)
						{
							scanner.GetNext(ref token);
							if (token.Type == TokenType.Colon)
							{
								stType = "BOOL";
							}
						}

						autoDeclareService.Invoke(this.Editor.ProjectHandle, this.Editor.ObjectGuid, st, false, stType);
					}
				}
			}
		}

		private PELTELOR.ElreVia.PropertyView.IPropertyViewNodeItemFactory _propertyFactory;
		private PELTELOR.ElreVia.PropertyView.IPropertyView _propertyView;

		/// <summary>
		/// If the action is within a CompoundAction just add it to this CompoundAction and return the
		/// element id. As the id of the concept and corresponding element in buffer remain unchanged
		/// until the complete CompoundAction (including all internal actions) was processed we
		/// can just return the current id. If necessary we call redo on the current action to synchronize our
		/// tree to the objects tree (because already some actions added to the objects tree but we are
		/// also performing some more actions on the actual tree)
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		internal long PerformAction(AbstractAction action)
		{
			if (_ca != null)
			{
				if (action != null)
				{
					_ca.AddAction(action);
					LList<long> selectedIds = action.Redo(false);
					// Add all new element's ids to our internal select list, which should be 
					// selected after performing all actions.
					if (selectedIds != null)
						_selection.AddRange(selectedIds);
					return action.Id;
				}
				else
				{
					if (_ca.Count == 0)
					{
						action = _ca;
						_ca = null;
						this._bDisablePropertyUpdate = false;
						EndUpdate();
						_selection.Clear();
						return action.Id;
					}

					// keep track of local selections
					bool refreshSelection = !_ca.SelectOnUndoRedoOnly;
					action = _ca;
					_ca = null;
					LayoutCells();
					this._bDisablePropertyUpdate = false;
					if (refreshSelection)
					{
						if (!SelectIds(GetImplementationObject(false), _selection))
						{
							UpdatePropertyView();
						}
					}
					EndUpdate();
					_selection.Clear();
				}
			}
			else
			{
				try
				{
					BeginUpdate();
					LList<long> arNewSelections = action.Redo() as LList<long>;
					if (arNewSelections != null)
					{
						SelectIds(GetImplementationObject(false), arNewSelections);
					}
				}
				finally
				{
					EndUpdate();
				}
			}
			
			// keep track for Undos
			_undoMgr.AddAction(action);

			return action.Id;
		}

		/// <summary>
		/// Finishes the pending compound action (if any) and starts collecting actions into the given one.
		/// </summary>
		/// <param name="ca">The new compound action or null to just finish the pending one.</param>
		private void SetCompoundAction(CompoundAction ca)
		{
			if (ca != null)
			{
				_bDisablePropertyUpdate = true;
			}

			if (_ca != null)
			{
				PerformAction(null);
			}
			else
			{
				BeginUpdate();
			}

			_ca = ca;
			_selection.Clear();
		}

		/// <summary>
		/// Gets the factory creating new sfc elements.
		/// </summary>
		private ISFCElementFactory ElementFactory
		{
			get
			{
				if (_elementFactory == null)
				{
					_elementFactory = ComponentManager.Singleton.CreateInstance(Common.GUID_SFCELEMENTFACTORY) as ISFCElementFactory;
					if (_elementFactory == null)
					{
						throw new InvalidOperationException("No sfc element factory present");
					}
				}
				return _elementFactory;
			}
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			UpdatePropertyView();
		}

		/// <summary>
		/// Opens the property view and brings it to front.
		/// </summary>
		private IPropertyView AssurePropertyViewShown()
		{
			IView view = SystemInstances.Engine.Frame.OpenView(Common.GUID_PROPERTYVIEWFACTORY, null);
			if (view != null)
			{
				SystemInstances.Engine.Frame.ActiveView = view;
			}
			return view as IPropertyView;
		}

		private void OnEditorEnter(object sender, EventArgs e)
		{
			RefreshEditorContent(false);
		}

		#endregion
		
		#region ISFCEditor Members

		/// <summary>
		/// Gets an array containing all possible cell based controls, we only have one at the moment...
		/// </summary>
		public System.Windows.Forms.Control[] Panes
		{
			get
			{
				Control[] controls = new Control[1];
				controls[0] = _gfxEdControl;
				return controls;
			}
		}

		/// <summary>
		/// Gets the editors main control.
		/// </summary>
		public Control Control
		{
			get
			{
				return this;
			}
		}

		#endregion

		#region IView Members

		/// <summary>
		/// Gets the large icon.
		/// </summary>
		/// <remarks>Identical to the small icon in this case.</remarks>
		public Icon LargeIcon
		{
			get
			{
				return SmallIcon;
			}
		}

		/// <summary>
		/// Gets the editor view's caption.
		/// </summary>
		public string Caption
		{
			get
			{
				IMetaObject mo = GetObjectToRead();
				if (mo == null)
				{
					return string.Empty;
				}
				else
				{
					return mo.Name;
				}
			}
		}

		/// <summary>
		/// Gets the editor view's description that is shown when the mouse cursor rests on it.
		/// </summary>
		public string Description
		{
			get
			{
				return Caption;
			}
		}

		/// <summary>
		/// Gets the desired docking position.
		/// </summary>
		public DockingPosition DefaultDockingPosition
		{
			get
			{
				return DockingPosition.Document;
			}
		}

		/// <summary>
		/// Gets the small icon.
		/// </summary>
		public Icon SmallIcon
		{
			get
			{
				return Common.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.SFCEditor.Resources.SFCSmall.ico");
			}
		}

		/// <summary>
		/// Gets the desired docking restrictions.
		/// </summary>
		public DockingPosition PossibleDockingPositions
		{
			get
			{
				return DockingPosition.Left | DockingPosition.Right | DockingPosition.Top | DockingPosition.Bottom | DockingPosition.Float | DockingPosition.Document;
			}
		}

		#endregion

		#region IComparable Members

		/// <summary>
		/// Compares two positions.
		/// </summary>
		/// <param name="nPosition1">Position to compare with <paramref name="nPosition2"/>.</param>
		/// <param name="nPosition2">Position to compare with <paramref name="nPosition1"/>.</param>
		/// <returns>Less than 0 if <paramref name="nPosition1"/> precedes <paramref name="nPosition2"/>,
		/// 0 if <paramref name="nPosition1"/> equals <paramref name="nPosition2"/>, greater than 0 if
		/// <paramref name="nPosition1"/> succeeds <paramref name="nPosition2"/>.</returns>
		public int ComparePositions(long nPosition1, long nPosition2)
		{
			return nPosition1.CompareTo(nPosition2);
		}

		#endregion

		#region Object Access

		/// <summary>
		/// Gets the IMetaObject object for POU editor.
		/// </summary>
		/// <returns>The meta object to change.</returns>
		public IMetaObject GetObjectToModify()
		{
			return _pouEditor.GetObjectToModify();
		}
		#endregion
		
		#region private Helper

		internal ISFCImplementationObject GetImplementationObject(bool bToModify)
		{
			IMetaObject mo = null;
			if (bToModify)
			{
				if (_onlineState.OnlineApplication == Guid.Empty)
				{
					mo = GetObjectToModify();
				}
			}
			else
			{
				mo = GetObjectToRead();
			}

			if (mo != null)
			{
				ISFCImplementationObject impl = this._implSFCProvider.GetSFCImplementationObject(mo.Object);
				_adapter.SetObject(mo.ProjectHandle, mo.ObjectGuid, impl);
				return impl;
			}

			return null;
		}
		#endregion

		#region Insert Elements

		/// <summary>
		/// returns whether we should enable the command InsertBranch
		/// </summary>
		/// <param name="bAfter"></param>
		/// <returns></returns>
		public bool InsertBranchEnabled(bool bAfter)
		{
			GfxCellCollection cells = _gfxEdControl.SelectedCells;
			if (cells.Count <= 0)
			{
				return false;
			}

			if (_gfxEdControl.FocusedCell != null && !IsOnline())
			{
				ISFCImplementationObject impl = GetImplementationObject(false);

				if (impl != null)
				{
					long curr = GetId(impl, _gfxEdControl.FocusedCell);
					if (curr == impl.IDVOID)
					{
						return false;
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Inserts a new branch after given element.
		/// Can unwrap surrounding branches.
		/// </summary>
		/// <param name="bRight"></param>
		public void InsertBranch(bool bRight)
		{
			GfxCellCollection cells = _gfxEdControl.SelectedCells;
			if (cells.Count <= 0)
			{
				return;
			}

			ISFCImplementationObject impl = GetImplementationObject(true);
			if (impl == null)
			{
				return;
			}

			int nStart = -1;
			int nEnd = -1;
			ISFCContainer container = GetCompoundSelection(impl, cells, out nStart, out nEnd, true);

			// the highest containing element of all selected elements
			if (container != null)
			{
				ISFCBranch newBranch = null;
				ISFCSegment newSegment = ElementFactory.CreateSegment();
				ISFCBranch fatherBranch = GetFatherBranch(impl, container, ref nStart, ref nEnd);
				int nIndex = nStart;
				if (bRight)
				{
					nIndex = nEnd;
				}

				try
				{
					SetCompoundAction(new CompoundAction(this, true));
				// create new branch if either the father container is not a branch
				// for example segment, macro,...
				if (fatherBranch == null)
				{
					ISFCSegment segment = container as ISFCSegment;
					if (segment != null)
					{
						newBranch = ElementFactory.CreateBranch();
						SFCDefaultIdentifierCreator identCreator = new SFCDefaultIdentifierCreator(DefaultIdentifierType.Branch);
						// Check if this branch is inserted within an action.
						// Then use this action's name as suffix
						identCreator.Suffix = impl.OwnerObject is IActionObject ? "_" + impl.OwnerObject.MetaObject.Name : String.Empty;
						RootSegment.Accept(identCreator);
						newBranch.Name.Value.Value = identCreator.DefaultIdentifier;

						// determine from its content if this should be a parallel or a selection branch
						ISFCElement firstElement = segment.GetElement(nStart);
						if (firstElement is ISFCMacro || firstElement is ISFCStep || firstElement is ISFCJump)
						{
							newBranch.Parallel = true;
						}

						ISFCSegment previous = ElementFactory.CreateSegment();

						// we must generate unique Ids, to prevent online change problems.
						// first is branch the second segment
						long branchId = PerformAction(new InsertElementAction(this, segment.Id, nStart, newBranch, false));
						long segmentId = PerformAction(new InsertElementAction(this, branchId, 0, previous, false));

						// fix indexes for next loop and move
						nStart++; nEnd++;
						for (int i = nEnd; i >= nStart; i--)
						{
							ISFCSegmentElement element = segment.GetElement(i);
							PerformAction(new RemoveElementAction(this, element.Id, false));
							PerformAction(new InsertElementAction(this, segmentId, 0, element, false));
						}

						// set again to our new branch
						newBranch = impl.GetElement(branchId) as ISFCBranch;
						Debug.Assert(newBranch != null);
						nIndex = 0;
					}
					else
					{
						throw new InvalidOperationException("Internal state corrupted");
					}
				}
				else
				{
					newBranch = fatherBranch;
				}

				// increase index if we would like to insert right after
				if (bRight)
				{
					nIndex++;
				}

				// step 1: create a new segment for our inserted branch
				long idSegment = PerformAction(new InsertElementAction(this, newBranch.Id, nIndex, newSegment, false));

				// step 2: create the new element and insert them
				ISFCStep step = ElementFactory.CreateStep();
				SFCDefaultIdentifierCreator identCreatorStep = new SFCDefaultIdentifierCreator(DefaultIdentifierType.Step);
				// Check if this action is inserted within an action.
				// Then use this action's name as suffix
				identCreatorStep.Suffix = impl.OwnerObject is IActionObject ? "_" + impl.OwnerObject.MetaObject.Name : String.Empty;
				RootSegment.Accept(identCreatorStep);
				step.Name.Value.Value = identCreatorStep.DefaultIdentifier;
				if (newBranch.Parallel)
				{
					PerformAction(new InsertElementAction(this, idSegment, 0, step, true));
				}
				else
				{
					SFCDefaultIdentifierCreator identCreatorTransition = new SFCDefaultIdentifierCreator(DefaultIdentifierType.Transition);
					// Check if this action is inserted within an action.
					// Then use this action's name as suffix
					identCreatorTransition.Suffix = impl.OwnerObject is IActionObject ? "_" + impl.OwnerObject.MetaObject.Name : String.Empty;
					RootSegment.Accept(identCreatorTransition);
					int nDefaultIdentifierNumber = identCreatorTransition.DefaultIdentifierNumber;

					ISFCTransition trans = ElementFactory.CreateTransition();
					trans.Name.Value.Value = identCreatorTransition.BuildDefaultIdentifier(nDefaultIdentifierNumber);
					nDefaultIdentifierNumber++;

					PerformAction(new InsertElementAction(this, idSegment, 0, trans, true));
					PerformAction(new InsertElementAction(this, idSegment, 1, step, true));

					trans = ElementFactory.CreateTransition();
					trans.Name.Value.Value = identCreatorTransition.BuildDefaultIdentifier(nDefaultIdentifierNumber);
					PerformAction(new InsertElementAction(this, idSegment, 2, trans, true));

				}
				}
				finally
				{
					SetCompoundAction(null);
				}
			}
		}

		/// <summary>
		/// Tells whether inserting a transition is possible at the current position
		/// </summary>
		/// <param name="bAfter"></param>
		/// <returns></returns>
		public bool InsertTransStepEnabled(bool bAfter)
		{
		
			// insertion relative to a focused cell
			if (!IsOnline())
			{
				if (_gfxEdControl.FocusedCell != null)
				{
					ISFCImplementationObject impl = GetImplementationObject(false);
					if (impl != null)
					{
						long curr = GetId(impl, _gfxEdControl.FocusedCell);
						if (curr == impl.IDVOID)
						{
							return false;
						}

						ISFCElement element = impl.GetElement(curr);
						if (!(element is ISFCSegmentElement))
						{
							return false;
						}

						return true;
					}
				}
				else if (CurrentSegment != null && CurrentSegment.Count <= 0) // allow to insert in an empty segment e.g. branching
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Tells whether inserting a transition is possible at the current position
		/// </summary>
		/// <param name="bAfter"></param>
		/// <returns></returns>
		public bool InsertTransEnabled(bool bAfter)
		{
			return InsertTransStepEnabled(bAfter);
		}

		/// <summary>
		/// Tells whether inserting a step is possible
		/// </summary>
		/// <param name="bAfter"></param>
		/// <returns></returns>
		public bool InsertStepEnabled(bool bAfter)
		{
			return InsertTransStepEnabled(bAfter);
		}
		
		/// <summary>
		/// Inserts a transition and a step at once (mostly used for parallel branching) at the current position
		/// </summary>
		/// <param name="bAfter"></param>
		public void InsertTransStep(bool bAfter)
		{
			// insertion relative to a focused cell or if CurrentSegment is empty ->
		//	in this case insert pseudoly at position zero (the only one possible)
			if (_gfxEdControl.FocusedCell != null || (CurrentSegment != null && CurrentSegment.Count <= 0))
			{
				ISFCImplementationObject impl = GetImplementationObject(true);
				if (impl != null)
				{
					long idCurr = impl.IDVOID;
					if (_gfxEdControl.FocusedCell != null)
					{
						idCurr = GetId(impl, _gfxEdControl.FocusedCell);
					}

					// determine whether there already is an init step - we have to set this
					// now if this is the first step in the sfc!
					SFCInitStepHandler inhe = new SFCInitStepHandler(this, impl, SFCInitStepMode.Contains);
					impl.Root.Accept(inhe);
					bool bInitAlreadyThere = inhe.ContainsInit;
					
					// create new step
					SFCDefaultIdentifierCreator stepIdCreator = new SFCDefaultIdentifierCreator(DefaultIdentifierType.Step);
					// Check if this action is inserted within an action.
					// Then use this action's name as suffix
					stepIdCreator.Suffix = impl.OwnerObject is IActionObject ? "_" + impl.OwnerObject.MetaObject.Name : String.Empty;
					RootSegment.Accept(stepIdCreator);
					ISFCStep step = ElementFactory.CreateStep();
					step.Name.Value.Value = stepIdCreator.DefaultIdentifier;

					// create new transition
					SFCDefaultIdentifierCreator tsCreator = new SFCDefaultIdentifierCreator(DefaultIdentifierType.Transition);
					// Check if this action is inserted within an action.
					// Then use this action's name as suffix
					tsCreator.Suffix = impl.OwnerObject is IActionObject ? "_" + impl.OwnerObject.MetaObject.Name : String.Empty;
					RootSegment.Accept(tsCreator);
					ISFCTransition trans = ElementFactory.CreateTransition();
					trans.Name.Value.Value = tsCreator.DefaultIdentifier;

					// fetch current element, in case of an empty segment select first
					ISFCSegmentElement element = impl.GetElement(idCurr) as ISFCSegmentElement;
					ISFCSegment segment = null;

					// select parent segment, in case of an empty schould select currentsegment
					if (element != null)
					{
						segment = impl.FindItem(element.IdParent) as ISFCSegment;
					}
					else
					{
						bAfter = false; // wrong statement, but from correct: we are inserting first!
						segment = CurrentSegment;
					}

					// if we have a segment, find element in segment
					if (segment != null)
					{
						int nIndex = 0;
						if (element != null)
						{
							nIndex = segment.Find(element);
						}

						if (nIndex >= 0)
						{
							try
							{
								SetCompoundAction(new CompoundAction(this, true));
							// increase index if we would like to insert after
							if (bAfter)
							{
								nIndex++;
							}

							long lastInserted = impl.IDVOID;

							if (element == null || element is ISFCMacro || element is ISFCStep || element is ISFCJump
								|| (element is ISFCBranch && (element as ISFCBranch).Parallel))
							{
								if (bAfter)
								{
									PerformAction(new InsertElementAction(this, segment.Id, nIndex, trans, true));
									lastInserted = PerformAction(new InsertElementAction(this, segment.Id, nIndex + 1, step, true));
								}
								else
								{
									PerformAction(new InsertElementAction(this, segment.Id, nIndex, trans, true));
									lastInserted = PerformAction(new InsertElementAction(this, segment.Id, nIndex, step, true));
								}
							}
							else if (element is ISFCTransition || (element is ISFCBranch && !(element as ISFCBranch).Parallel))
							{
								if (bAfter)
								{
									lastInserted = PerformAction(new InsertElementAction(this, segment.Id, nIndex, step, true));
									PerformAction(new InsertElementAction(this, segment.Id, nIndex + 1, trans, true));
								}
								else
								{
									lastInserted = PerformAction(new InsertElementAction(this, segment.Id, nIndex, step, true));
									PerformAction(new InsertElementAction(this, segment.Id, nIndex, trans, true));
								}
							}
							else
							{
								return;
							}

							// change initstep later to the automatically generated step if it was inserted first
							if (!bInitAlreadyThere && lastInserted != impl.IDVOID)
							{
								inhe = new SFCInitStepHandler(this, impl, SFCInitStepMode.SetFirst);
								ISFCElement newinit = impl.GetElement(lastInserted);
								if (newinit != null)
									newinit.Accept(inhe);
							}
							}
							finally
							{
								SetCompoundAction(null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Inserts a transition at the current position
		/// </summary>
		/// <param name="bAfter"></param>
		public void InsertTrans(bool bAfter)
		{

			// insertion relative to a focused cell or if CurrentSegment is empty ->
		//	in this case insert pseudoly at position zero (the only one possible)
			if (_gfxEdControl.FocusedCell != null || (CurrentSegment != null && CurrentSegment.Count <= 0))
			{
				ISFCImplementationObject impl = GetImplementationObject(true);
				if (impl != null)
				{
					long idCurr = impl.IDVOID;
					if (_gfxEdControl.FocusedCell != null)
					{
						idCurr = GetId(impl, _gfxEdControl.FocusedCell);
					}

					SFCDefaultIdentifierCreator idCreator = new SFCDefaultIdentifierCreator(DefaultIdentifierType.Transition);
					// Check if this action is inserted within an action.
					// Then use this action's name as suffix
					idCreator.Suffix = impl.OwnerObject is IActionObject ? "_" + impl.OwnerObject.MetaObject.Name : String.Empty;
					RootSegment.Accept(idCreator);
					ISFCTransition element = ElementFactory.CreateTransition();
					element.Name.Value.Value = idCreator.DefaultIdentifier;

					// fetch current element, in case of an empty segment select first
					ISFCSegmentElement select = impl.GetElement(idCurr) as ISFCSegmentElement;
					ISFCSegment segment = null;

					// select parent segment, in case of first insert we select currentsegment
					if (select != null)
					{
						segment = impl.FindItem(select.IdParent) as ISFCSegment;
					}
					else
					{
						bAfter = false; // wrong statement, but from correct: we are inserting first!
						segment = CurrentSegment;
					}
					if (segment != null)
					{
						int nIndex = 0;
						if (select != null)
						{
							nIndex = segment.Find(select);
						}

						if (nIndex >= 0)
						{
							try
							{
								SetCompoundAction(new CompoundAction(this, true));

							// increase index if we would like to insert after
							if (bAfter)
							{
								nIndex++;
							}

							PerformAction(new InsertElementAction(this, segment.Id, nIndex, element, true));
							}
							finally
							{
								SetCompoundAction(null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Inserts a step at the current position
		/// </summary>
		/// <param name="bAfter"></param>
		public void InsertStep(bool bAfter)
		{

			// insertion relative to a focused cell or if CurrentSegment is empty ->
		//	in this case insert pseudoly at position zero (the only one possible)
			if (_gfxEdControl.FocusedCell != null || (CurrentSegment != null && CurrentSegment.Count <= 0))
			{
				ISFCImplementationObject impl = GetImplementationObject(true);
				if (impl != null)
				{
					long idCurr = impl.IDVOID;
					if (_gfxEdControl.FocusedCell != null)
					{
						idCurr = GetId(impl, _gfxEdControl.FocusedCell);
					}

					// determine whether there already is an init step - we have to set this
					// now if this is the first step in the sfc!
					SFCInitStepHandler inhe = new SFCInitStepHandler(this, impl, SFCInitStepMode.Contains);
					impl.Root.Accept(inhe);
					bool bInitAlreadyThere = inhe.ContainsInit;
					
					// create it
					SFCDefaultIdentifierCreator idCreator = new SFCDefaultIdentifierCreator(DefaultIdentifierType.Step);
					// Check if this action is inserted within an action.
					// Then use this action's name as suffix
					idCreator.Suffix = impl.OwnerObject is IActionObject ? "_" + impl.OwnerObject.MetaObject.Name : String.Empty;
					RootSegment.Accept(idCreator);
					ISFCStep element = ElementFactory.CreateStep();
					element.Name.Value.Value = idCreator.DefaultIdentifier;

					// fetch current element, in case of an empty segment select first
					ISFCSegmentElement select = impl.GetElement(idCurr) as ISFCSegmentElement;
					ISFCSegment segment = null;

					// select parent segment, in case of an empty schould select currentsegment
					if (select != null)
					{
						segment = impl.FindItem(select.IdParent) as ISFCSegment;
					}
					else
					{
						bAfter = false; // wrong statement, but from correct: we are inserting first!
						segment = CurrentSegment;
					}
					if (segment != null)
					{
						int nIndex = 0;
						if (select != null)
						{
							nIndex = segment.Find(select);
						}

						if (nIndex >= 0)
						{
							try
							{
								SetCompoundAction(new CompoundAction(this, true));

							// increase index if we would like to insert after
							if (bAfter)
							{
								nIndex++;
							}


							// insert it
							long lastInserted = impl.IDVOID;
							lastInserted = PerformAction(new InsertElementAction(this, segment.Id, nIndex, element, true));
														
							// change initstep later to the automatically generated step if it was
							// the first step inserted ever into this sfc
							if (!bInitAlreadyThere && lastInserted != impl.IDVOID)
							{
								inhe = new SFCInitStepHandler(this, impl, SFCInitStepMode.SetFirst);
								ISFCElement newinit = impl.GetElement(lastInserted);
								if (newinit != null)
									newinit.Accept(inhe);
							}
							}
							finally
							{
								SetCompoundAction(null);
							}
						}
					}
				}
			}
		}

		#endregion

		#region Insert Single Elements

		/// <summary>
		/// Checks whether a jump can be inserted here.
		/// </summary>
		/// <param name="bAfter"></param>
		/// <returns></returns>
		public bool InsertJumpEnabled(bool bAfter)
		{
			if (!IsOnline())
			{
				if (_gfxEdControl.FocusedCell != null)
				{
					ISFCImplementationObject impl = GetImplementationObject(false);
					if (impl != null)
					{
						long curr = GetId(impl, _gfxEdControl.FocusedCell);
						if (curr == impl.IDVOID)
						{
							return false;
						}

						ISFCElement element = impl.GetElement(curr);
						if (!(element is ISFCSegmentElement))
						{
							return false;
						}

						return true;
					}
				}
				else if (CurrentSegment != null && CurrentSegment.Count <= 0) // allow to insert in an empty segment e.g. branching
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Inserts a jump at the current position.
		/// </summary>
		/// <param name="bAfter"></param>
		public void InsertJump(bool bAfter)
		{
			// insertion relative to a focused cell or if CurrentSegment is empty ->
		//	in this case insert pseudoly at position zero (the only one possible)
			if (_gfxEdControl.FocusedCell != null || (CurrentSegment != null && CurrentSegment.Count <= 0))
			{
				ISFCImplementationObject impl = GetImplementationObject(true);
				if (impl != null)
				{
					long idCurr = impl.IDVOID;
					if (_gfxEdControl.FocusedCell != null)
					{
						idCurr = GetId(impl, _gfxEdControl.FocusedCell);
					}

					// create it
					ISFCJump element = ElementFactory.CreateJump();
					element.Name.Value.Value = "Step";

					// fetch current element, in case of an empty segment select first
					ISFCSegmentElement select = impl.GetElement(idCurr) as ISFCSegmentElement;
					ISFCSegment segment = null;

					// select parent segment, in case of an empty schould select currentsegment
					if (select != null)
					{
						segment = impl.FindItem(select.IdParent) as ISFCSegment;
					}
					else // insert at zero
						segment = CurrentSegment;

					if (segment != null)
					{
						int nIndex = 0;
						if (select != null)
						{
							nIndex = segment.Find(select);
						}

						if (nIndex >= 0)
						{
							// increase index if we would like to insert after
							if (bAfter && select != null)
							{
								nIndex++;
							}

							PerformAction(new InsertElementAction(this, segment.Id, nIndex, element, true));
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks whether an action association can be inserted here.
		/// </summary>
		/// <param name="bAfter"></param>
		/// <returns></returns>
		public bool InsertActionAssociationEnabled(bool bAfter)
		{
			if (!IsOnline())
			{
				if (_gfxEdControl.FocusedCell != null)
				{
					ISFCImplementationObject impl = GetImplementationObject(false);
					if (impl != null)
					{
						long curr = GetId(impl, _gfxEdControl.FocusedCell);
						if (curr == impl.IDVOID)
						{
							return false;
						}

						ISFCElement element = impl.GetElement(curr);
						if (element is ISFCStep || element is ISFCActionAssociation)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Inserts an action association at the current position.
		/// </summary>
		/// <param name="bAfter"></param>
		public void InsertActionAssociation(bool bAfter)
		{
			if (_gfxEdControl.FocusedCell != null)
			{
				ISFCImplementationObject impl = GetImplementationObject(true);
				if (impl != null)
				{
					long curr = impl.IDVOID;
					if (_gfxEdControl.FocusedCell != null)
					{
						curr = GetId(impl, _gfxEdControl.FocusedCell);
					}

					// create it
					ISFCElement element = impl.GetElement(curr);
					if (element != null)
					{
						ISFCActionAssociation action = ElementFactory.CreateActionAssociation();
						action.Qualifier.Value.Value = "N";

						// attach them
						if (element is ISFCStep)
						{
							ISFCStep step = element as ISFCStep;
							if (bAfter)
							{
								PerformAction(new InsertElementAction(this, step.Id, step.ActionCount, action, true));
							}
							else
							{
								PerformAction(new InsertElementAction(this, step.Id, 0, action, true));
							}
						}
						else if (element is ISFCActionAssociation)
						{
							ISFCStep step = impl.GetElement(element.IdParent) as ISFCStep;
							if (step != null)
							{
								int nIndex = step.Find(element);
								if (nIndex < 0 || bAfter)
								{
									nIndex++;
								}
								PerformAction(new InsertElementAction(this, step.Id, nIndex, action, true));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks whether a macro can be inserted here.
		/// </summary>
		/// <param name="bAfter"></param>
		/// <returns></returns>
		public bool InsertMacroEnabled(bool bAfter)
		{
			if (!IsOnline())
			{

				if (_gfxEdControl.FocusedCell != null)
				{
					// find element by current cell
					ISFCImplementationObject impl = GetImplementationObject(false);
					if (impl != null)
					{

						long curr = GetId(impl, _gfxEdControl.FocusedCell);
						if (curr == impl.IDVOID)
						{
							return false;
						}

						ISFCElement element = impl.GetElement(curr);
						if (!(element is ISFCSegmentElement))
						{
							return false;
						}
						return true;
					}
				}
				else if (CurrentSegment != null && CurrentSegment.Count <= 0) // allow to insert in an empty segment e.g. branching
				{
					return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Inserts a macro at the current position.
		/// </summary>
		/// <param name="bAfter"></param>
		public void InsertMacro(bool bAfter)
		{
			// insertion relative to a focused cell or if CurrentSegment is empty ->
		//	in this case insert pseudoly at position zero (the only one possible)
			if (_gfxEdControl.FocusedCell != null || (CurrentSegment != null && CurrentSegment.Count <= 0))
			{
				ISFCImplementationObject impl = GetImplementationObject(true);
				if (impl != null)
				{
					long idCurr = impl.IDVOID;
					if (_gfxEdControl.FocusedCell != null)
					{
						idCurr = GetId(impl, _gfxEdControl.FocusedCell);
					}

					// create it
					SFCDefaultIdentifierCreator idCreator = new SFCDefaultIdentifierCreator(DefaultIdentifierType.Macro);
					RootSegment.Accept(idCreator);
					ISFCMacro element = ElementFactory.CreateMacro();
					element.Name.Value.Value = idCreator.DefaultIdentifier;

					// fetch current element, in case of an empty segment select first
					ISFCSegmentElement select = impl.GetElement(idCurr) as ISFCSegmentElement;
					ISFCSegment segment = null;

					// select parent segment, in case of an empty schould select currentsegment
					if (select != null)
					{
						segment = impl.FindItem(select.IdParent) as ISFCSegment;
					}
					else
					{
						segment = CurrentSegment;
					}

					// if we have a segment, find element in segment
					if (segment != null)
					{
						int nIndex = 0;
						if (select != null)
						{
							nIndex = segment.Find(select);
						}

						if (nIndex >= 0)
						{
							// increase index if we would like to insert after
							if (bAfter && select != null)
							{
								nIndex++;
							}

							PerformAction(new InsertElementAction(this, segment.Id, nIndex, element, true));
						}
					}
				}
			}
		}

		/// <summary>
		/// Zoom in or out of a macro.
		/// </summary>
		/// <param name="bOut"></param>
		/// <returns></returns>
		public bool ZoomMacroEnabled(bool bOut)
		{
			if (_bHangingDropMode)
				return false;

			// out
			if (bOut)
			{
				// active segment not the root segment
				ISFCSegment root = RootSegment;
				ISFCSegment curr = CurrentSegment;
				if (root != null && curr != null)
				{
					return !(root.Id == curr.Id);
				}
			}
				// in
			else
			{
				if (_gfxEdControl.FocusedCell != null)
				{
					ISFCImplementationObject impl = GetImplementationObject(false);
					if (impl != null)
					{
						long curr = GetId(impl, _gfxEdControl.FocusedCell);
						if (curr == impl.IDVOID)
						{
							return false;
						}

						ISFCMacro macro = impl.GetElement(curr) as ISFCMacro;
						return !(macro == null);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Zoom in or out of a macro.
		/// </summary>
		/// <param name="bOut"></param>
		public void ZoomMacro(bool bOut)
		{
			ISFCImplementationObject impl = GetImplementationObject(false);
			if (impl == null)
				return;

			if (_bHangingDropMode)
				return;

			ISFCSegment root = RootSegment;
			ISFCSegment curr = CurrentSegment;
			_adapter.EndEdit(true);
			// out
			if (bOut)
			{
				if (root != null && curr != null && root.Id != curr.Id)
				{
					ISFCSegment parentSegment = FindParentEditorSegment(impl, curr);
					if (parentSegment != null)
					{
						ISFCElement macroElement = impl.GetElement(curr.Id);
						ISFCMacro macro = null;
						if (macroElement != null)
							macro = impl.GetElement(macroElement.IdParent) as ISFCMacro;
						DisplaySegment(impl, parentSegment.Id);
					
						if (macro != null)
						{
							GfxCell cell = _adapter.GetCell(macro.Id);
							if (cell != null)
							{
								cell.Selected = true;
								_gfxEdControl.FocusedCell = cell;
								_gfxEdControl.EnsureVisible(cell);
							}
						}
					}
				}
			}
				// in
			else
			{
				if (_gfxEdControl.FocusedCell != null)
				{
					long curr2 = GetId(impl, _gfxEdControl.FocusedCell);
					if (curr2 == impl.IDVOID)
					{
						return;
					}

					ISFCMacro macro = impl.GetElement(curr2) as ISFCMacro;
					if (macro != null)
					{
						DisplaySegment(impl, macro.GetSegment().Id);
					}
				}
			}
		}

		/// <summary>
		/// Tells whether the branch at the current position has the given (non)parallel mode
		/// </summary>
		/// <param name="bParallel"></param>
		/// <returns></returns>
		public bool BranchModeChecked(bool bParallel)
		{
			// insertion relative to a focused cell
			if (_gfxEdControl.FocusedCell != null)
			{
				ISFCImplementationObject impl = GetImplementationObject(false);
				if (impl == null)
					return false;

				long curr = GetId(impl, _gfxEdControl.FocusedCell);
				if (curr == impl.IDVOID)
				{
					return false;
				}

				ISFCBranch branch = impl.GetElement(curr) as ISFCBranch;
				if (branch != null)
					return bParallel ^ !branch.Parallel;
			}

			return false;
		}

		/// <summary>
		/// Tells whether setting our branch to (non)parallel is possible at the current position
		/// </summary>
		/// <returns></returns>
		public bool BranchModeEnabled()
		{
			// insertion relative to a focused cell
			if (!IsOnline() && _gfxEdControl.FocusedCell != null)
			{
				ISFCImplementationObject impl = GetImplementationObject(false);
				if (impl == null)
					return false;

				long curr = GetId(impl, _gfxEdControl.FocusedCell);
				if (curr == impl.IDVOID)
				{
					return false;
				}

				ISFCElement element = impl.GetElement(curr);
				return (element as ISFCBranch != null);
			}

			return false;
		}

		/// <summary>
		/// Sets our branch at the current position to (non)parallel
		/// </summary>
		/// <param name="bParallel"></param>
		public void SetBranchMode(bool bParallel)
		{

			// insertion relative to a focused cell
			if (_gfxEdControl.FocusedCell != null)
			{
				ISFCImplementationObject impl = GetImplementationObject(false);
				if (impl == null)
					return;

				long curr = GetId(impl, _gfxEdControl.FocusedCell);
				if (curr == impl.IDVOID)
				{
					return;
				}
				ISFCBranch branch = impl.GetElement(curr) as ISFCBranch;
				if (branch != null && branch.Parallel != bParallel)
				{
					ISFCAttribute parallel = branch.GetAttribute(GUID_ATTRIBUTE_PARALLEL);
					// form the new text for it
					Debug.Assert(parallel != null);
					string st = bParallel.ToString().ToUpperInvariant();
					PerformAction(new ChangeAttributeAction(this, parallel.Id, st, true));
				}
			}
		}

		internal void ProcessHangingDrop(IToolBoxItem tbi, ISFCDropCell dropCell, Pos dropPosition)
		{
			if (_bHangingDropMode)
			{
				BeginUpdate();
				DeselectAll();

				GfxCell focusedCell = _adapter.HangingDropStartCell as GfxCell;
				GfxCell dropGfxCell = dropCell as GfxCell;
				try
				{
					// there is a possibility that the parent branch has already been selected
					// by the first left click -> insert the new elements for the parent branch
					// but don't insert the new branch itselfe
					if (focusedCell != null && dropGfxCell != null)
					{
						ISFCImplementationObject impl = GetImplementationObject(false);
						if (impl != null)
						{
							LList<LList<long>> ids = new LList<LList<long>>(2);

							ISFCElement element1 = impl.GetElement(GetId(impl, focusedCell));
							ISFCElement element2 = impl.GetElement(GetId(impl, dropGfxCell));

							if (element1 != null)
							{
								// the parent branch
								SFCRootPathCreator creator = new SFCRootPathCreator(impl, true);
								element1.Accept(creator);
								ids.Add(creator.RootPath);
							}

							if (element2 != null)
							{
								SFCRootPathCreator creator = new SFCRootPathCreator(impl, true);
								element2.Accept(creator);
								ids.Add(creator.RootPath);
							}

							// find the youngest common ancestor of the old parent branch and the selected element
							int nParentDepth = GetYoungestAncestor(ids);
							if (nParentDepth >= 0 && ids.Count > 0 && nParentDepth <= ids[0].Count)
							{
								// select the highest common ancestor beneath the youngest parent
								int nDepthCheck = nParentDepth + 1;
								ISFCContainer parent = impl.GetElement(ids[0][nParentDepth]) as ISFCContainer;

								if (parent != null && nDepthCheck < ids[0].Count && nDepthCheck < ids[1].Count)
								{
									// determine indexes for insertion
									ISFCElement highestCommonElement = impl.GetElement(ids[0][nDepthCheck]);
									ISFCElement secondHighestCommonElement = impl.GetElement(ids[1][nDepthCheck]);

									if (highestCommonElement != null && secondHighestCommonElement != null)
									{
										int nIndex1 = parent.Find(highestCommonElement);
										int nIndex2 = parent.Find(secondHighestCommonElement);

										if(nIndex2 < nIndex1)
										{
											// push the focused cell one cell to the left if we want to insert the dropped cell
											// in front of the existing cell
											if (_adapter.HangingDropStartPos == Pos.BeforeElement)
											{
												focusedCell = (_adapter.HangingDropStartCell as SFCCell).GetNeighborCell(GfxDirection.WEST, false);
											}
										}
										// handle the case that there has already been a branch/element inserted between
										// the last inserted branch and dropped cell branch
										else if (nIndex2 != nIndex1)
										{
											// push the dropped cell one cell to the left if we want to insert it ahead the cell where the
											// hanging start save pos was inside
											if (dropPosition == Pos.BeforeElement)
											{
												dropGfxCell = (dropCell as SFCCell).GetNeighborCell(GfxDirection.WEST, false);
											}
										}

										if (dropGfxCell != null)
										{
											// select the focused cell and the dom cell for insertation of the new branch
											_adapter.Control.SelectCell(focusedCell, true);
											_adapter.Control.SelectCell(dropGfxCell, true);
											_adapter.Control.FocusedCell = focusedCell;

											// insert a new branch
											if (_adapter.HangingDropItem is SFCBranchToolBoxItem && InsertBranchEnabled(true))
											{
												InsertBranch(true);
											}

										}

									}

								}
							}
						}
					}
				}
				finally
				{
					_bHangingDropMode = false;
					_adapter.HangingDropStartCell = null;
					_adapter.HangingDropStartPos = Pos.None;
					_adapter.HangingDropItem = null;

					EndUpdate();
				}

			}
			else
			{
				// enter hanging mode
				_bHangingDropMode = true;
				_adapter.HangingDropStartCell = dropCell;
				_adapter.HangingDropStartPos = dropPosition;
				_adapter.HangingDropItem = tbi;
			}
			_adapter.HoveredSpecialCell = null;

		}

		#endregion

		#region Insert Action Elements

		/// <summary>
		/// Checks whether we have an init step here, we should switch to normal step then.
		/// </summary>
		/// <returns></returns>
		public bool InitStepChecked()
		{
			// insertion relative to a focused cell
			if (_gfxEdControl.FocusedCell != null)
			{
				ISFCImplementationObject impl = GetImplementationObject(false);
				if (impl == null)
					return false;

				long curr = GetId(impl, _gfxEdControl.FocusedCell);
				if (curr == impl.IDVOID)
				{
					return false;
				}

				ISFCStep step = impl.GetElement(curr) as ISFCStep;
				if (step != null)
					return step.InitStep;
			}

			return false;
		}

		/// <summary>
		/// Tells whether setting our step to initstep is possible
		/// </summary>
		/// <returns></returns>
		public bool SetInitStepEnabled()
		{
			// insertion relative to a focused cell
			if (!IsOnline() && _gfxEdControl.FocusedCell != null)
			{
				ISFCImplementationObject impl = GetImplementationObject(false);
				if (impl == null)
					return false;

				long curr = GetId(impl, _gfxEdControl.FocusedCell);
				if (curr == impl.IDVOID)
				{
					return false;
				}

				ISFCElement element = impl.GetElement(curr);
				return (element as ISFCStep != null);
			}

			return false;
		}

		/// <summary>
		/// Sets the focused step as init step.
		/// </summary>
		public void SetInitStep()
		{

			// insertion relative to a focused cell
			if (_gfxEdControl.FocusedCell != null)
			{
				ISFCImplementationObject impl = GetImplementationObject(false);
				if (impl == null)
					return;

				long curr = GetId(impl, _gfxEdControl.FocusedCell);
				if (curr == impl.IDVOID)
				{
					return;
				}
				ISFCStep step = impl.GetElement(curr) as ISFCStep;
				if (step != null && !step.InitStep)
				{
					// we have to change the existing step
					impl = GetImplementationObject(true);
					if (impl == null)
						return;

					try
					{
						SetCompoundAction(new CompoundAction(this, true));

					SFCInitStepHandler inhe = new SFCInitStepHandler(this, impl, SFCInitStepMode.Reset);
					impl.Root.Accept(inhe);

					// refresh our current step
					step = impl.GetElement(curr) as ISFCStep;
					ISFCAttribute attribute = step.GetAttribute(GUID_ATTRIBUTE_INITSTEP);
					Debug.Assert(attribute != null);
					PerformAction(new ChangeAttributeAction(this, attribute.Id, true.ToString().ToUpperInvariant(), true));
					}
					finally
					{
						SetCompoundAction(null);
					}
				}
			}
		}


		/// <summary>
		/// Tells whether adding an entry or exit action is possible
		/// </summary>
		/// <param name="bExit"></param>
		public bool AddEntryExitActionEnabled(bool bExit)
		{
			if (_onlineState.OnlineApplication != Guid.Empty)
				return false;

			if (_gfxEdControl.FocusedCell != null)
			{
				ISFCImplementationObject impl = GetImplementationObject(false);
				if (impl == null)
					return false;

				long curr = GetId(impl, _gfxEdControl.FocusedCell);
				if (curr == impl.IDVOID)
				{
					return false;
				}
				ISFCStep step = impl.GetElement(curr) as ISFCStep;
				return (step != null);
			}

			return false;
		}

		/// <summary>
		/// Zoom to an existing entry or exit action or create a new one.
		/// </summary>
		public void AddEntryExitAction(bool bExit)
		{
			// insertion relative to a focused cell
			if (_gfxEdControl.FocusedCell != null)
			{
				ISFCImplementationObject impl = GetImplementationObject(false);
				if (impl == null)
					return;

				long curr = GetId(impl, _gfxEdControl.FocusedCell);
				if (curr == impl.IDVOID)
				{
					return;
				}
				ISFCStep step = impl.GetElement(curr) as ISFCStep;
				if (step != null)
				{
					if (bExit)
					{
						SFCCell actionCell = _adapter.GetCell(step.ExitAction.Id) as SFCCell;
						if (actionCell != null && !actionCell.LocalVisible)
						{
							ZoomOrCreateActionTransition(actionCell, String.Format("{0}_exit",step.Name.Value.Value.Trim()));
						}
					}
					else
					{
						SFCCell actionCell = _adapter.GetCell(step.EntryAction.Id) as SFCCell;
						if (actionCell != null && !actionCell.LocalVisible)
						{
							ZoomOrCreateActionTransition(actionCell, String.Format("{0}_entry", step.Name.Value.Value.Trim()));
						}
					}
				}
			}
		}

		#endregion

		#region Tooltips

		/// <summary>
		/// Shows the tooltip for the cell the mouse rests on.
		/// </summary>
		private void ProcessMouseHover()
		{
			Point clientPoint = _gfxEdControl.PointToClient(MousePosition);
			Point canvasPoint = _gfxEdControl.PointToCanvas(clientPoint);
			SFCCell cell = _gfxEdControl.GetCellAt(canvasPoint) as SFCCell;
			bool bEmpty = _gfxEdControl.Cells.Count == 0;

			if (_adapter.DraggedObject != null && _adapter.HoveredSpecialCell != null)
			{
				cell = _adapter.HoveredSpecialCell;
			}

			if (_adapter.HangingDropStartCell != null)
			{
				ISFCDropCell startCell = _adapter.HangingDropStartCell;
				Debug.Assert(startCell != null);
				if (_adapter.HoveredSpecialCell != null)
				{
					cell = _adapter.HoveredSpecialCell;
				}

				Rectangle rect;
				if (startCell.Contains(Pos.BeforeElement, canvasPoint, out rect)
					|| startCell.Contains(Pos.AfterElement, canvasPoint, out rect))
				{
					cell = _adapter.HangingDropStartCell as SFCCell;
				}
			}

			string stText = string.Empty;
			if (cell != null)
			{
				ISFCElement element = _adapter.Implementation.GetElement(cell.ItemId);
				if (cell is SFCPropertyTextCell)
				{
					stText = (cell as SFCPropertyTextCell).FullText;
				}
				else if (cell.Item != null)
				{
					stText = element.Name.Value.Value;
				}

				if (!Common.CheckInvalidChars(stText))
				{
					stText = Strings.GetString("Check.InvalidChars") + ":\r\n" + stText;
				}

				if (_adapter.DraggedObject != null)
				{
					// tell the user what would happen when dropping here
					if (cell is SFCStepTextCell)
					{
						cell = cell.Parent as SFCCell;
					}

					ISFCDropCell dropCell = cell as ISFCDropCell;
					if (dropCell != null)
					{
						switch (dropCell.GetDropPosition(_adapter.DraggedObject, canvasPoint))
						{
							case Pos.StepEntry:
								stText = Strings.GetString("DragAndDrop.AddEntryAction");
								break;
							case Pos.StepExit:
								stText = Strings.GetString("DragAndDrop.AddExitAction");
								break;
							case Pos.StepActive:
								stText = Strings.GetString("DragAndDrop.AddActiveAction");
								break;
							case Pos.StepEmptyActionBlock:
							case Pos.ActionBlockBefore:
							case Pos.ActionBlockAfter:
							case Pos.ActionAssociationBefore:
								stText = Strings.GetString("DragAndDrop.AddActionAssociation");
								break;
							case Pos.BeforeElement:
							case Pos.AfterElement:
								if (_adapter.DraggedObject is SFCBranchToolBoxItem)
								{
									stText = Strings.GetString("DragAndDrop.DefineBranchStart");
								}
								else
								{
									stText = Strings.GetString("DragAndDrop.InsertElement");
								}
								break;
						}
					}
				}
				else if (object.ReferenceEquals(cell, _adapter.HangingDropStartCell))
				{
					ISFCDropCell dropCell = cell as ISFCDropCell;
					Debug.Assert(dropCell != null);
					Rectangle rect;
					if ((_adapter.HangingDropStartPos == Pos.BeforeElement && dropCell.Contains(Pos.BeforeElement, canvasPoint, out rect))
						|| (_adapter.HangingDropStartPos == Pos.AfterElement && dropCell.Contains(Pos.AfterElement, canvasPoint, out rect)))
					{
						stText = Strings.GetString("DragAndDrop.SelectOrLeaveBranch");
					}
					else
					{
						stText = Strings.GetString("DragAndDrop.SelectEndBranchPosition");
					}
				}
				else if (_adapter.HangingDropStartCell != null && cell is ISFCDropCell)
				{
					ISFCDropCell dropCell = cell as ISFCDropCell;
					Rectangle rect;
					if (dropCell.Contains(Pos.BeforeElement, canvasPoint, out rect)
						|| dropCell.Contains(Pos.AfterElement, canvasPoint, out rect))
					{
						stText = Strings.GetString("DragAndDrop.SelectEndBranchPosition");
					}
				}
			}
			else if (bEmpty && _adapter.DraggedObject != null)
			{
				stText = Strings.GetString("DragAndDrop.DropAnywhere");
			}

			if (!string.IsNullOrEmpty(stText))
			{
				Point toolTipPoint = _gfxEdControl.PointToControl(clientPoint);
				toolTipPoint.Y += 22;
				_toolTipRectangle = new Rectangle(toolTipPoint, new Size(100, 100));
				_toolTip.Show(stText, _gfxEdControl, toolTipPoint);
			}
		}

		private void _timer_Tick(object sender, EventArgs e)
		{
			if (_currentHoverPosition == _currentMousePosition)
			{
				// the mouse rests at least 250 ms at the same position
				if (!_bHovered && DateTime.Now.Ticks - _hoverStartTicks >= 2500000L)
				{
					ProcessMouseHover();
					_bHovered = true;
				}
			}
			else
			{
				_currentHoverPosition = _currentMousePosition;
				_hoverStartTicks = DateTime.Now.Ticks;
				_bHovered = false;
			}
		}

		#endregion

		#region IHasToolBoxItems Members

		public bool HasToolBoxItems
		{
			get
			{
				return true;
			}
		}

		public IToolBoxItem[] ToolBoxItems
		{
			get
			{
				return _toolBoxItems;
			}
		}

		#endregion

		#region Drag and Drop

		private void OnDragEnter(object sender, DragEventArgs e)
		{
			_currentMousePosition = new Point(e.X, e.Y);
			SetDragDropEffects(e);
		}

		private void OnDragLeave(object sender, EventArgs e)
		{
			_adapter.SetDropContext(null, _toolBoxItems);
			_toolTip.Hide(_gfxEdControl);
			_toolTipRectangle = Rectangle.Empty;
			_currentMousePosition = Point.Empty;
			_gfxEdControl.Invalidate();
		}

		private void OnDragDrop(object sender, DragEventArgs e)
		{
			Debug.Assert(e != null);
			try
			{
				_gfxEdControl.BeginUpdate();
				bool bEmpty = _gfxEdControl.Cells.Count == 0;
				Point canvasPoint = _gfxEdControl.PointToCanvas(_gfxEdControl.PointToClient(new Point(e.X, e.Y)));
				SFCCell cell = _gfxEdControl.GetCellAt(canvasPoint) as SFCCell;
				if (_adapter.DraggedObject != null && _adapter.HoveredSpecialCell != null)
				{
					cell = _adapter.HoveredSpecialCell;
				}

				if (cell == null && !bEmpty)
					return;

				// text cells hand over the drop to their owning cell
				if (cell is SFCStepTextCell || cell is SFCPropertyTextCell || cell is SFCActionTextCell || cell is SFCQualifierTextCell)
				{
					cell = cell.Parent as SFCCell;
				}

				AbstractSFCToolBoxItem item = _adapter.ToolBoxItemFromDataObject(e.Data, _toolBoxItems) as AbstractSFCToolBoxItem;

				_gfxEdControl.DeselectAll();
				if (cell != null)
				{
					cell.Selected = true;
					_gfxEdControl.FocusedCell = cell;
				}

				if (item != null)
				{
					ISFCDropCell dropCell = cell as ISFCDropCell;
					if (dropCell != null)
					{
						Pos dropPosition = dropCell.GetDropPosition(item, canvasPoint);
						if (dropPosition != Pos.None)
						{
							switch (item.KindOf)
							{
								case KindOfToolBoxItem.Action:
									switch (dropPosition)
									{
										case Pos.StepEntry:
											if (AddEntryExitActionEnabled(false))
												AddEntryExitAction(false);
											break;
										case Pos.StepExit:
											if (AddEntryExitActionEnabled(true))
												AddEntryExitAction(true);
											break;
										case Pos.StepActive:
											ZoomOrCreateActionTransition(cell, null);
											break;
										case Pos.StepEmptyActionBlock:
										case Pos.ActionBlockBefore:
										case Pos.ActionAssociationBefore:
											if (InsertActionAssociationEnabled(false))
												InsertActionAssociation(false);
											break;
										case Pos.ActionBlockAfter:
											if (InsertActionAssociationEnabled(true))
												InsertActionAssociation(true);
											break;
									}
									break;
								case KindOfToolBoxItem.Step:
									if (dropPosition == Pos.BeforeElement && InsertStepEnabled(false))
										InsertStep(false);
									else if (dropPosition == Pos.AfterElement && InsertStepEnabled(true))
										InsertStep(true);
									break;
								case KindOfToolBoxItem.Transition:
									if (dropPosition == Pos.BeforeElement && InsertTransEnabled(false))
										InsertTrans(false);
									else if (dropPosition == Pos.AfterElement && InsertTransEnabled(true))
										InsertTrans(true);
									break;
								case KindOfToolBoxItem.Jump:
									if (dropPosition == Pos.BeforeElement && InsertJumpEnabled(false))
										InsertJump(false);
									else if (dropPosition == Pos.AfterElement && InsertJumpEnabled(true))
										InsertJump(true);
									break;
								case KindOfToolBoxItem.Macro:
									if (dropPosition == Pos.BeforeElement && InsertMacroEnabled(false))
										InsertMacro(false);
									else if (dropPosition == Pos.AfterElement && InsertMacroEnabled(true))
										InsertMacro(true);
									break;
								case KindOfToolBoxItem.Branch:
									ProcessHangingDrop(item, dropCell, dropPosition);
									break;
							}
						}
					}
					else if (cell == null && bEmpty)
					{
						// the first element of an empty chart
						switch (item.KindOf)
						{
							case KindOfToolBoxItem.Step:
								InsertStep(false);
								break;
							case KindOfToolBoxItem.Transition:
								InsertTrans(false);
								break;
							case KindOfToolBoxItem.Jump:
								InsertJump(false);
								break;
							case KindOfToolBoxItem.Macro:
								InsertMacro(false);
								break;
						}
					}
				}
			}
			finally
			{
				_adapter.SetDropContext(null, _toolBoxItems);
				if (_adapter.HangingDropStartCell != null)
				{
					// waiting for the end of the branch, nothing stays selected
					_adapter.HoveredSpecialCell = null;
					DeselectAll();
					_gfxEdControl.FocusedCell = null;
					_gfxEdControl.EndUpdate();
				}
				else
				{
					_gfxEdControl.Focus();
					_gfxEdControl.EndUpdate();
					_gfxEdControl.Focus();
				}
			}
		}

		private void OnDragOver(object sender, DragEventArgs e)
		{
			Debug.Assert(e != null);
			_currentMousePosition = new Point(e.X, e.Y);
			SetDragDropEffects(e);
		}

		private void SetDragDropEffects(DragEventArgs e)
		{
			Debug.Assert(e != null);
			e.Effect = DragDropEffects.None;

			// no dropping while online or while the end of a branch is awaited
			if (_onlineState.OnlineApplication != Guid.Empty || _bHangingDropMode)
			{
				_adapter.SetDropContext(null, _toolBoxItems);
				return;
			}

			if (_gfxEdControl.Cells.Count == 0)
			{
				IToolBoxItem item = _adapter.ToolBoxItemFromDataObject(e.Data, _toolBoxItems);
				if (item is SFCStepToolBoxItem || item is SFCMacroToolBoxItem || item is SFCTransitionToolBoxItem || item is SFCJumpToolBoxItem)
				{
					e.Effect = DragDropEffects.Copy;
					_adapter.SetDropContext(e, _toolBoxItems);
					return;
				}
			}

			_adapter.SetDropContext(e, _toolBoxItems);
			_gfxEdControl.Invalidate();
			if (e.Effect == DragDropEffects.None)
			{
				_toolTip.Hide(_gfxEdControl);
				_toolTipRectangle = Rectangle.Empty;
			}
		}

		#endregion

		#region AddObject Helpers

		public bool TransitionFilter(Type objectType)
		{
			return (typeof(ITransitionObject).IsAssignableFrom(objectType));
		}

		public bool ActionFilter(Type objectType)
		{
			return (typeof(IActionObject).IsAssignableFrom(objectType));
		}

		/// <summary>
		/// Invokes with context filter for the actions or transitions
		/// </summary>
		internal void ZoomOrCreateActionTransition(SFCCell cell, string stAction)
		{
			ISFCImplementationObject impl = GetImplementationObject(false);
			if (impl == null)
				return;

			ISFCElement element = impl.GetElement(cell.ItemId);
			if (element == null)
				return;

			ValidObjectTypeDelegate handler = null;
			ISFCAttribute attribute = null;
			string stTitle = null;

			if (cell is SFCInternalActionCell)
			{
				SFCInternalActionCell intact = cell as SFCInternalActionCell;
				if (intact.Entry)
				{
					attribute = (element as ISFCStep).EntryAction;
					stTitle = Strings.GetString("AddObjectTitle.EntryAction");
				}
				else
				{
					attribute = (element as ISFCStep).ExitAction;
					stTitle = Strings.GetString("AddObjectTitle.ExitAction");
				}

				handler = new ValidObjectTypeDelegate(this.ActionFilter);
			}
			else if (cell is SFCStepCell)
			{
				attribute = (element as ISFCStep).MainAction;

				handler = new ValidObjectTypeDelegate(this.ActionFilter);
				stTitle = Strings.GetString("AddObjectTitle.Action");
				if (attribute.Value.Value.Trim().Length == 0)
					stAction = String.Format("{0}_active", element.Name.Value.Value.Trim());
			}
			else if (cell is SFCTransitionCell)
			{
				attribute = (element as ISFCTransition).Name;

				handler = new ValidObjectTypeDelegate(this.TransitionFilter);
				stTitle = Strings.GetString("AddObjectTitle.Transition");
			}
			else if (cell is SFCActionCell)
			{
				attribute = (element as ISFCActionAssociation).Name;

				handler = new ValidObjectTypeDelegate(this.ActionFilter);
				stTitle = Strings.GetString("AddObjectTitle.Action");
			}

			if (attribute != null)
			{
				bool bFilter = false;
				IMetaObjectStub pou = this.GetPOUObject(impl);
				if (stAction == null)
					stAction = attribute.Value.Value.Trim();

				// user can specify an conditions when inserting a new action block,
				// we try to create a unique name for it...
				if (stAction.Length > 0)
				{
					// special test if this can be an action with condition, when identifier is empty
					if (attribute.Value.Value.Trim().Length == 0)
					{
						string stTest = stAction;
						int nNumber = 0;
						while (GetSubObject(impl, pou, stTest) != null)
						{
							stTest = stAction + "_" + nNumber.ToString("d");
							nNumber++;
						}
						stAction = stTest;
						// we don't need our filter for unique names in sfcaction...
						bFilter = true;
					}
					else	// otherwise do not filter at all
					{
						// Check if there already exists an identifier with the given
						// Name. If this is a variable it must have at attribute
						// transition or property. Containing a propert definition,
						// too 
						IPreCompileContext context = null;
						ISignature pouSignature = Common.FindSignature(this.ObjectGuid, out context, false);
						IIdentifierInfo[] infos = null;
						if (pouSignature != null)
						{
							infos = context.GetIdentifierInfo(pouSignature.ObjectGuid, stAction);
						}

						if (infos != null && infos.Length > 0 && infos[0] != null)
						{
							IVariable variable = infos[0].Variable;
							ISignature signature = infos[0].Signature;

							if (variable != null && signature != null &&
								(variable.HasAttribute("transition") || variable.HasAttribute("property")))
							{
							}
							else
							{
								// normal variable => no creation allowed
								return;
							}
						}

						// Check if this is a valid identifier. We only create new transitions when
						// a valid identifier is specified
						IToken token = null;
						IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stAction, false, false, false, false);
						Debug.Assert(scanner != null);
						scanner.GetNext(ref token);

						bFilter = (token.Type == TokenType.Identifier && scanner.GetNext(ref token) == TokenType.Semicolon);

						IMetaObjectStub meta = null;
						if (bFilter)
						{
							meta = this.GetSubObject(impl, pou, stAction);
						}
						else
						{
							meta = Common.GetSubObjectByName(this.ProjectHandle, this.ObjectGuid, stAction, false);
						}

						if (meta != null)
						{
							SystemInstances.Engine.Frame.OpenEditorView(meta, Guid.Empty, null);
							return;
						}
					}
				}

				// in online mode we are not allowed to create objects, just open them...
				if (_onlineState.OnlineApplication != Guid.Empty)
					return;
				
				// for transition objects always just create, for actions only when typed extra one...
				if (!bFilter)
					return;

				IAddObjectService ado = (IAddObjectService)ComponentManager.Singleton.CreateInstance(Common.GUID_ADDOBJECTSERVICE);
				if (ado != null && ado.Invoke(stTitle, pou.ObjectGuid, stAction, handler, true) == System.Windows.Forms.DialogResult.OK)
				{
					if (ado.ObjectGuid != Guid.Empty)
					{
						IMetaObjectStub newObj = SystemInstances.ObjectMgr.GetMetaObjectStub(pou.ProjectHandle, ado.ObjectGuid);
						if (attribute.Value.Value != newObj.Name)
						{
							PerformAction(new ChangeAttributeAction(this, attribute.Id, newObj.Name, true));
						}
					}
				}
			}
		}

		#endregion

		#region AddObject Helper

		internal IMetaObjectStub GetPOUObject(ISFCImplementationObject impl)
		{
			IObject embedded = impl.OwnerObject;
			int nProjectHandle = embedded.MetaObject.ProjectHandle;
			Guid refGuid = embedded.MetaObject.ObjectGuid;

			// check types
			while (refGuid != Guid.Empty)
			{

				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, refGuid);

				if (typeof(IPOUObject).IsAssignableFrom(stub.ObjectType))
				{
					return stub;
				}
				else
				{
					refGuid = stub.ParentObjectGuid;
				}
			}

			return null;
		}

		internal IMetaObjectStub GetSubObject(ISFCImplementationObject impl, IMetaObjectStub parent, string stChild)
		{
			IObject embedded = impl.OwnerObject;
			int nProjectHandle = embedded.MetaObject.ProjectHandle;

			Guid[] arGuids = parent.SubObjectGuids;
			foreach (Guid guidObject in arGuids)
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);

				if (String.Compare(mos.Name, stChild, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return mos;
				}
			}
			return null;
		}
		#endregion
	}


}
