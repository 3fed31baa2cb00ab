/*
 * Shows the properties of whichever editor view, or focused pane of it, is in front, and lets the
 * user edit them. A 250 ms timer polls the frame. When the front view or its focused pane changes,
 * the old provider's category filter is saved and the provider is dropped. The view or pane is
 * then adopted if it implements the provider interface, column widths are reapplied and the
 * property control is refreshed. The property control calls back into this class for root nodes,
 * expansion state and a persistence GUID, which are forwarded to the provider through a typed
 * interface or through XML generic functions. Model value changes are re-raised to weak
 * subscribers, and login and logout swap the stored column-width set, with two flags that make the
 * next width and size events skip their handling.
 */
#define DEBUG

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.PropertyView {
	[TypeGuid("{509BF48E-49C9-456b-9FDD-6768E4C20B1D}")]
	[AssociatedOnlineHelpTopic(@"core_Visualization.chm::/element_properties_editor.htm")]
	public class PropertyView : System.Windows.Forms.UserControl, IPropertyViewEx3, IPropertyViewEx2, IPropertyViewEx, IPropertyView, IOccasionalView, IView, IInputAssistantTarget, IPropertyModelProvider3, IPropertyModelProvider2, IPropertyModelProvider, IGenericInterfaceExtensionProvider, IHasAssociatedOnlineHelpTopic {
		
		/// <summary>
		/// Element names for the XML documents exchanged with providers through generic function
		/// calls. Input is the root of every request built here, and ReadStringListFromXmlElement
		/// collects String elements wherever they sit.
		/// </summary>
		abstract public class PropertyViewXmlConstants
		{
			public const string TAG_INPUT = "Input";
			public const string TAG_VALUE = "Value";
			public const string TAG_STRINGLIST = "StringList";
			public const string TAG_STRING = "String";
			public const string TAG_PERSISTENCEGUID = "PersistenceGuid";
			public const string TAG_EXPANDEDNODES = "ExpandedNodes";
		}
		
		// Context Menu
		private static readonly Guid GUID_EDITCUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
		private static readonly Guid GUID_EDITCOPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
		private static readonly Guid GUID_EDITPASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
		private static readonly Guid GUID_EDITDELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
		private static readonly Guid GUID_EDITSELECTALL = new Guid("{1C36CA5E-E26D-4edc-9AB7-C7D87690C328}");
		/// <summary>
		/// The edit command identifiers above are compared in CanExecuteStandardCommand and
		/// ExecuteStandardCommand. This one instead names the component created in the constructor
		/// to back AttachToEvent, DetachFromEvent and RaiseEvent.
		/// </summary>
		private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
		// Expansion types.
		private const int EXPAND_ALL = 0;
		/// <summary>
		/// Together with EXPAND_ALL, these are the integer codes a provider returns as text from
		/// its GetExpansionType generic function. ExpansionType maps any other number to expand
		/// all.
		/// </summary>
		private const int COLLAPSE_ALL = 1;
		private const int EXPAND_AS_BEFORE = 2;
		
		// Delegate declarations for online help dialog.
		private delegate string OnlineHelpCheckDelegate(IPropertyViewItem2 item);
		
		// Static instances of the above delegates for performance reasons.
		private static OnlineHelpCheckDelegate onlineHelpKeywordLocationDelegate = delegate(IPropertyViewItem2 item)
		{
		  // Picks the keyword field of an item; FindOnlineHelpOfNodeRecursive applies it to each
		  // item from the selected node up to the root.
		  return item.OnlineHelpKeyword;
		};
		
		/// <summary>
		/// URL counterpart of the keyword selector, used by GetOnlineHelpUrl.
		/// </summary>
		private static OnlineHelpCheckDelegate onlineHelpURLLocationDelegate = delegate(IPropertyViewItem2 item)
		{
		  return item.OnlineHelpURL;
		};
		
		/// <summary>
		/// Makes the property control query this instance as its model provider, so root nodes,
		/// expansion state and persistence data flow through the members below. The handlers added
		/// to the online manager and the perspective manager are removed again in Dispose.
		/// </summary>
		public PropertyView() {
			InitializeComponent();
			_model = new PropertyViewModel();
			_propertyControl.PropertyModelProvider = this;
			_propertyControl.ColumnWidthsChanged += OnColumnWidthsChanged;
			_model.ChangedProperties += OnPropertiesChanged;
			
			// GenericInterface
			_baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
			
			// Register for size changed events in order to take care that the first two columns aren't of zero width anymore.
			_propertyControl.SizeChanged += OnSizeChanged;
			
			// Register for online login/logout events
			SystemInstances.OnlineMgr.AfterApplicationLogin += new AfterApplicationLoginEventHandler(OnAfterApplicationLogin);
			SystemInstances.OnlineMgr.AfterApplicationLogout += new AfterApplicationLogoutEventHandler(OnAfterApplicationLogout);
			
			// Perspective events exist only on frames implementing IFrame9; Dispose repeats the
			// same test before unsubscribing.
			if(SystemInstances.Engine.Frame is IFrame9)
			{
				IPerspectiveManager pm = ((IFrame9)SystemInstances.Engine.Frame).PerspectiveMgr;
				pm.PerspectiveActivated += new EventHandler<PerspectiveActivatedEventArgs>(OnPerspectiveActivated);
			}
		}
		
		/// <summary>
		/// Clears both suppression flags when a perspective is activated, so a flag raised at login
		/// or logout that no width or size event consumed cannot swallow a later user change.
		/// </summary>
		private void OnPerspectiveActivated(object sender, PerspectiveActivatedEventArgs e)
		{
			if(_bOnlineModeChangedOnColumnWidthsChanged)
			{
				_bOnlineModeChangedOnColumnWidthsChanged = false;
			}
			
			
			if(_bOnlineModeChangedOnSizeChanged)
			{
				_bOnlineModeChangedOnSizeChanged = false;
			}
		}
		
		/// <summary>
		/// Repairs the first two column widths after a resize. The first size change after login or
		/// logout only resets its flag. Otherwise the repair needs an active provider, a control
		/// wider than 80 pixels and a stored width set. If either of the first two columns is then
		/// narrower than 40 pixels, both are reset and saved.
		/// </summary>
		private void OnSizeChanged(object sender, System.EventArgs e)
		{
			if(_bOnlineModeChangedOnSizeChanged)
			{
				_bOnlineModeChangedOnSizeChanged = false;
				return; // Do NOT call SetColumnConfiguration in perspective change processing because the right widths are set already (called by SetColumnConfiguration when our size changed due to the perspective change).
			}
			
			if(_modelProvider != null)
			{
				const int MIN_COLUMN_WIDTH = 40;
				const int MIN_WIDTH_TO_CORR = 2*MIN_COLUMN_WIDTH;
				Rectangle bounds = _propertyControl.Bounds;
				// A null ColumnWidths means no width set has been stored for the current suffix
				// yet, and no correction is made.
				if(bounds.Width > MIN_WIDTH_TO_CORR && OptionsHelper.ColumnWidths != null)
				{
					// Correct the options of the property control if the control is to small to show the first two columns.
					if(_propertyControl.ColumnWidths[0] < MIN_COLUMN_WIDTH || _propertyControl.ColumnWidths[1] < MIN_COLUMN_WIDTH)
					{
						// The control width is split in two halves, with the odd pixel going to
						// the second column: a width of 301 gives 150 and 151, so the two columns
						// always add up to the full width.
						int nWidth = _propertyControl.Bounds.Width;
						OptionsHelper.ColumnWidths[0] = nWidth/2;
						OptionsHelper.ColumnWidths[1] = nWidth-OptionsHelper.ColumnWidths[0];
						_propertyControl.ColumnWidths[0] = OptionsHelper.ColumnWidths[0];
						_propertyControl.ColumnWidths[1] = OptionsHelper.ColumnWidths[1];
						_propertyControl.UpdateModel();
					}
				}
			}
		}
		
		/// <summary>
		/// The suffix is changed before SetColumnConfiguration so it reads or seeds the online
		/// width set. Both flags are raised first so the width and size events caused by applying
		/// those widths each skip their handling once.
		/// </summary>
		private void OnAfterApplicationLogin(object sender, OnlineEventArgs e)
		{
			_bOnlineModeChangedOnColumnWidthsChanged = true;
			_bOnlineModeChangedOnSizeChanged = true;
			
			// Change the current settings to "Online"
			OptionsHelper.CURRENT_SUFFIX = "Online";
			// Load the column configuration for the PLC-configuration and set this at the property window.
			SetColumnConfiguration();
		}
		/// <summary>
		/// Mirror of the login handler; the empty suffix selects the offline width set.
		/// </summary>
		private void OnAfterApplicationLogout(object sender, OnlineEventArgs e)
		{
			_bOnlineModeChangedOnColumnWidthsChanged = true;
			_bOnlineModeChangedOnSizeChanged = true;
			
			// Change the current settings to "Offline" (empty string)
			OptionsHelper.CURRENT_SUFFIX = String.Empty;
			// Load the column configuration for the offline-configuration and set this at the property window.
			SetColumnConfiguration();
		}
		#region Dispose
		/// <summary>
		/// Removes the handlers added in the constructor from the online manager and the
		/// perspective manager. Their delegates reference this instance, so they are removed when
		/// it is disposed.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				SystemInstances.OnlineMgr.AfterApplicationLogin -= new AfterApplicationLoginEventHandler(OnAfterApplicationLogin);
				SystemInstances.OnlineMgr.AfterApplicationLogout -= new AfterApplicationLogoutEventHandler(OnAfterApplicationLogout);
				if(SystemInstances.Engine.Frame is IFrame9)
				{
					IPerspectiveManager pm = ((IFrame9)SystemInstances.Engine.Frame).PerspectiveMgr;
					pm.PerspectiveActivated -= new EventHandler<PerspectiveActivatedEventArgs>(OnPerspectiveActivated);
				}
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose (disposing);
		}
		#endregion
		
		#region IPropertyView-Members
		/// <summary>
		/// An object that is not an IPropertyViewModelProvider leaves _modelProvider null. For a
		/// provider2, its stored category filter and expert flag are pushed into the control, and
		/// OnTimer writes the filter back before switching away.
		/// </summary>
		public void SetPropertyModelProvider(object propertyModelProvider)
		{
			IPropertyViewModelProvider provider = propertyModelProvider as IPropertyViewModelProvider;
			
			_modelProvider = provider;
			IPropertyViewModelProvider2 provider2 = provider as IPropertyViewModelProvider2;
			if(provider2 != null)
			{
				_propertyControl.SortByCategory = provider2.CategoryFilter;
				_propertyControl.ShowExpert = provider2.ShowExpert;
			}
		}
		public void UpdateModel()
		{
			_propertyControl.UpdateModel();
		}
		/// <summary>
		/// Copies the untyped array element by element into a node array. Array.CopyTo throws
		/// InvalidCastException if an element is not an IPropertyNode.
		/// </summary>
		public void ChangeSelection(object[] nodes)
		{
			// Implemented to support the previous interface version.
			IPropertyNode[] nodes2 = new IPropertyNode[nodes.Length];
			nodes.CopyTo(nodes2, 0);
			_propertyControl.ChangeSelection(nodes2);
		}
		public object GetPropertyModelProvider()
		{
			return _modelProvider;
		}
		public void ChangeSelection(IPropertyViewNode[] nodes)
		{
			IPropertyNode[] nodes2 = new IPropertyNode[nodes.Length];
			nodes.CopyTo(nodes2, 0);
			_propertyControl.ChangeSelection(nodes2);
		}
		/// <summary>
		/// Subscribers are held in the WeakMulticastDelegate _ehChanged and invoked from
		/// OnPropertiesChanged.
		/// </summary>
		public event PropertyViewModelEventHandler ChangedViewProperties {
			add
			{
				_ehChanged = WeakMulticastDelegate.CombineUnique(_ehChanged, value);
			}
			remove
			{
				_ehChanged = WeakMulticastDelegate.Remove(_ehChanged, value);
			}
		}
		/// <summary>
		/// Returns an empty array rather than null when no provider is active, so callers can loop
		/// over the result without a null test.
		/// </summary>
		public IPropertyViewNode[] GetSelectedNodes() {
			if(_modelProvider != null) {
				IPropertyNode[] nodes = _propertyControl.GetSelectedNodes();
				IPropertyViewNode[] views2 = new IPropertyViewNode[nodes.Length];
				nodes.CopyTo(views2, 0);
				return views2;
			}
			IPropertyViewNode[] views = new IPropertyViewNode[0];
			return views;
		}
		public void SetEditPositionOffset(IPropertyViewNode node, int nIndex, long lPositionOffset, bool bCancelEdit)
		{
			_propertyControl.SetEditPositionOffset((IPropertyNode)node, nIndex, lPositionOffset, bCancelEdit);
		}
		public long GetEditPositionOffset(IPropertyViewNode node, int nIndex)
		{
			return _propertyControl.GetEditPositionOffset((IPropertyNode)node, nIndex);
		}
		/// <summary>
		/// Runs the timer check at once, so a caller can force a provider switch without waiting up
		/// to 250 ms for the next tick.
		/// </summary>
		public void CheckEditorViewInFront()
		{
			OnTimer(null, new System.EventArgs()); 
		}
		#endregion
		
		#region IPropertyModelProvider-Members
		public string ProviderName { get { return _modelProvider != null ? _modelProvider.ProviderName : String.Empty; }}
		public IPropertyModel PropertyModel { get { return _model; }}
		/// <summary>
		/// Re-types the provider's root nodes for the property control; without a provider the
		/// control sees an empty tree.
		/// </summary>
		public IPropertyNode[] PropertyRootNodes {
			get {
				if(_modelProvider != null) {
					IPropertyViewNode[] nodes = _modelProvider.PropertyRootNodes;
					IPropertyNode[] views2 = new IPropertyNode[nodes.Length];
					nodes.CopyTo(views2, 0);
					return views2;
				}
				IPropertyNode[] views = new IPropertyNode[0];
				return views;
			}
		}
		public IPropertyComparer PropertyComparer { get { return null; }}
		public IPropertyFilter PropertyFilter { get { return null; }}
		
		public event PropertyModelEventHandler ChangedProperties;
		private void nodeArrayMethod()
		{
			if(ChangedProperties != null)
				ChangedProperties(this, null);
		}
		#endregion
		
		#region IPropertyViewModelProvider2-Members
		/// <summary>
		/// A provider3 answers directly. Otherwise a provider offering GetExpansionType is called
		/// with an empty Input document, and its output root text is parsed as an integer code,
		/// throwing on non-numeric text. Without either mechanism the result is expand all. For
		/// example, output text 2 gives ExpandAsBefore and 7 gives ExpandAll.
		/// </summary>
		public PropertyNodeExpansionType ExpansionType {
			get {
				if( _modelProvider is IPropertyViewModelProvider3 )
					switch(((IPropertyViewModelProvider3)_modelProvider).ExpansionType)
					{
						case PropertyViewNodeExpansionType.ExpandAll:
						return PropertyNodeExpansionType.ExpandAll;
						case PropertyViewNodeExpansionType.CollapseAll:
						return PropertyNodeExpansionType.CollapseAll;
						case PropertyViewNodeExpansionType.ExpandAsBefore:
						return PropertyNodeExpansionType.ExpandAsBefore;
						default:
						return PropertyNodeExpansionType.ExpandAll;
					}
				else
				{
					int expansionType = EXPAND_ALL;
					if(_modelProvider is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)_modelProvider).IsFunctionAvailable("GetExpansionType"))
					{
						XmlDocument inputDocument = new XmlDocument();
						inputDocument.AppendChild(inputDocument.CreateElement(PropertyViewXmlConstants.TAG_INPUT));
						XmlDocument outputDocument = ((IGenericInterfaceExtensionProvider)_modelProvider).CallFunction("GetExpansionType", inputDocument);
						expansionType =  XmlConvert.ToInt32(outputDocument.DocumentElement.InnerText);
					}
					switch(expansionType)
					{
						case EXPAND_ALL:
						return PropertyNodeExpansionType.ExpandAll;
						case COLLAPSE_ALL:
						return PropertyNodeExpansionType.CollapseAll;
						case EXPAND_AS_BEFORE:
						return PropertyNodeExpansionType.ExpandAsBefore;
						default:
						return PropertyNodeExpansionType.ExpandAll;
					}
				}
			}
		}
		/// <summary>
		/// Uses the same fallback order as ExpansionType. The generic reply's root text is parsed
		/// with XmlConvert.ToGuid, and a provider offering neither mechanism yields Guid.Empty.
		/// </summary>
		public Guid PersistenceGuid {
			get {
				if( _modelProvider is IPropertyViewModelProvider3 )
				{
					return ((IPropertyViewModelProvider3)_modelProvider).PersistenceGuid;
				}
				
				Guid retVal = Guid.Empty;
				if(_modelProvider is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)_modelProvider).IsFunctionAvailable("GetPersistenceGuid"))
				{
					XmlDocument inputDocument = new XmlDocument();
					inputDocument.AppendChild(inputDocument.CreateElement(PropertyViewXmlConstants.TAG_INPUT));
					XmlDocument outputDocument = ((IGenericInterfaceExtensionProvider)_modelProvider).CallFunction("GetPersistenceGuid", inputDocument);
					retVal = XmlConvert.ToGuid(outputDocument.DocumentElement.InnerText);
				}
				return retVal;
			}
		}
		/// <summary>
		/// The request is Input with a Value child holding the GUID text, and each String element
		/// in the reply becomes one entry in order. A provider supporting neither path gives null,
		/// while a reply with no String elements gives an empty array.
		/// </summary>
		public string[] GetExpandedNodes(Guid persistenceGuid)
		{
			if( _modelProvider is IPropertyViewModelProvider3 )
			{
				return ((IPropertyViewModelProvider3)_modelProvider).GetExpandedNodes(persistenceGuid);
			}
			
			String[] result = null;
			if(_modelProvider is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)_modelProvider).IsFunctionAvailable("GetExpandedNodes"))
			{
				// Setup the input document.
				XmlDocument inputDocument = new XmlDocument();
				inputDocument.AppendChild(inputDocument.CreateElement(PropertyViewXmlConstants.TAG_INPUT));
				
				// Setup the value in the input document.
				inputDocument.DocumentElement.AppendChild(inputDocument.CreateElement(PropertyViewXmlConstants.TAG_VALUE));
				
				// Set the guid value as plain string to the value node of the input document.
				inputDocument.DocumentElement[PropertyViewXmlConstants.TAG_VALUE].InnerText = XmlConvert.ToString(persistenceGuid);
				
				// Call the generic function.
				XmlDocument dataDocument = ((IGenericInterfaceExtensionProvider)_modelProvider).CallFunction("GetExpandedNodes", inputDocument);
				result = ReadStringListFromXmlElement(dataDocument.DocumentElement);
			}
			
			return result;
		}
		/// <summary>
		/// Builds Input with two children. PersistenceGuid holds the GUID text followed by an empty
		/// Value child, and ExpandedNodes holds a StringList with one String per node. The reply is
		/// discarded, and a provider supporting neither path is left untouched.
		/// </summary>
		public void SetExpandedNodes(Guid persistenceGuid, String[] expandedNodes)
		{
			if( _modelProvider is IPropertyViewModelProvider3 )
			{
				((IPropertyViewModelProvider3)_modelProvider).SetExpandedNodes(persistenceGuid, expandedNodes);
				return;
			}
			
			if(_modelProvider is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)_modelProvider).IsFunctionAvailable("SetExpandedNodes"))
			{
				// Setup the input document.
				XmlDocument inputDocument = new XmlDocument();
				XmlElement inputElement = inputDocument.CreateElement(PropertyViewXmlConstants.TAG_INPUT);
				
				// Create the PersistenceGuid element in the input document.
				XmlElement persistenceGuidElement = inputDocument.CreateElement(PropertyViewXmlConstants.TAG_PERSISTENCEGUID);
				persistenceGuidElement.InnerText = XmlConvert.ToString(persistenceGuid);
				persistenceGuidElement.AppendChild(inputDocument.CreateElement(PropertyViewXmlConstants.TAG_VALUE));
				inputElement.AppendChild(persistenceGuidElement);
				
				// Create the ExpandedNodes element in the input document.
				XmlElement expandedNodesElement = inputDocument.CreateElement(PropertyViewXmlConstants.TAG_EXPANDEDNODES);
				// A null expandedNodes array makes the foreach in AddStringListToXmlElement throw
				// NullReferenceException.
				AddStringListToXmlElement(inputDocument, expandedNodesElement, expandedNodes);
				inputElement.AppendChild(expandedNodesElement);
				
				// Append the input element to the input document.
				inputDocument.AppendChild(inputElement);
				
				// Call the generic function.
				((IGenericInterfaceExtensionProvider)_modelProvider).CallFunction("SetExpandedNodes", inputDocument);
			}
		}
		
		/// <summary>
		/// Returns an empty string when the provider is not a provider2.
		/// </summary>
		public string DefaultCategory
		{
			get
			{
				if(_modelProvider is IPropertyViewModelProvider2)
					return ((IPropertyViewModelProvider2)_modelProvider).DefaultCategory;
				return "";
			}
		}
		#endregion
		
		#region Private Methods
		/// <summary>
		/// Appends one StringList element holding a String child per entry, in array order; an
		/// empty array gives an empty StringList.
		/// </summary>
		void AddStringListToXmlElement(XmlDocument document, XmlElement element, String[] strings)
		{
			XmlElement stringListElement = document.CreateElement(PropertyViewXmlConstants.TAG_STRINGLIST);
			foreach(String s in strings)
			{
				XmlElement stringElement = document.CreateElement(PropertyViewXmlConstants.TAG_STRING);
				stringElement.InnerText = s;
				stringListElement.AppendChild(stringElement);
			}
			element.AppendChild(stringListElement);
		}
		
		/// <summary>
		/// GetElementsByTagName matches descendants at any depth in document order, so the list is
		/// found whether or not it sits inside a StringList wrapper.
		/// </summary>
		String[] ReadStringListFromXmlElement(XmlElement element)
		{
			List<String> stringList = new List<string>();
			XmlNodeList stringListElements = element.GetElementsByTagName(PropertyViewXmlConstants.TAG_STRING);
			foreach(XmlElement stringList_Element in stringListElements)
			{
				stringList.Add(stringList_Element.InnerText);
			}
			return stringList.ToArray();
		}
		
		/// <summary>
		/// Seeds or applies the width set for the current suffix. If nothing is stored yet, the
		/// control's current widths become the stored set; otherwise the stored widths replace the
		/// control's. It is called after each suffix change and whenever OnTimer finds a new
		/// provider.
		/// </summary>
		private void SetColumnConfiguration()
		{
			// Get the last online property view configuration.
			// If the configuration is empty, the current configuration is the default.
			// So the default configuration is stored and can be changed by the user.
			int[] columnConfiguration = OptionsHelper.ColumnWidths;
			if(columnConfiguration == null)
				OptionsHelper.ColumnWidths = _propertyControl.ColumnWidths;
			else
			{
				// Set the offline configuration.
				_propertyControl.ColumnWidths = OptionsHelper.ColumnWidths;
			}
		}
		
		/// <summary>
		/// Saves user column-width changes to the options while a provider is shown. The first
		/// change after login or logout only resets its flag, and nothing is saved while no
		/// provider is active.
		/// </summary>
		private void OnColumnWidthsChanged(object sender, System.EventArgs e)
		{
			if(_bOnlineModeChangedOnColumnWidthsChanged)
			{
				_bOnlineModeChangedOnColumnWidthsChanged = false;
				return; // Do NOT call SetColumnConfiguration in perspective change processing because the right widths are set already (called by SetColumnConfiguration when our column widths changed due to the perspective change).
			}
			
			if(_modelProvider != null)
			{
				OptionsHelper.ColumnWidths = _propertyControl.ColumnWidths;
			}
		}

		#region OnPropertiesChanged
		/// <summary>
		/// Re-types the model's nodes as view nodes and passes the values on, then invokes every
		/// weak subscriber with this view as sender. e.Values must be an ArrayList, or the cast
		/// throws.
		/// </summary>
		public void OnPropertiesChanged(object sender, PropertyModelEventArgs e)
		{
			if(_ehChanged != null)
			{
			
				IPropertyNode[] arrPNodes = e.PropertyNodes;
				IPropertyViewNode[] arrVNodes = new IPropertyViewNode[arrPNodes.Length];
				arrPNodes.CopyTo(arrVNodes, 0);

				PropertyViewModelEventArgs args = new PropertyViewModelEventArgs(arrVNodes, (ArrayList)e.Values);
				_ehChanged.Invoke(new object[]{ this, args });
			}
		}
		#endregion

		#endregion
		
		#region Windows.Forms.UserControl
		/// <summary>
		/// Any two PropertyView instances compare equal, and the hash depends only on the runtime
		/// type, so equal instances always share a hash code.
		/// </summary>
		public override bool Equals(object obj) {
			PropertyView byCmp = obj as PropertyView;
			return byCmp != null;
		}
		
		public override int GetHashCode() {
			return this.GetType().GetHashCode();
		}
		#endregion
		
		#region IView-Members
		/// <summary>
		/// The view's single pane is the property control.
		/// </summary>
		public Control Control { get { return this; }}
		public Control[] Panes { get { return new Control[]{ _propertyControl }; }}
		/// <summary>
		/// Caption and icon come from resources through Strings; Description and LargeIcon reuse
		/// them.
		/// </summary>
		public string Caption { get { return Strings.GetString("PropertyView_Name"); }}
		public string Description { get { return Caption;}}
		public Icon SmallIcon { get { return Strings.GetIcon("PropertyViewSmall.ico"); } }
		public Icon LargeIcon { get { return SmallIcon; } }
		#endregion
		
		#region IViewClient-Members
		/// <summary>
		/// Each edit command GUID maps to its Can property, and any unknown GUID is reported as not
		/// executable.
		/// </summary>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			if(commandGuid==GUID_EDITCUT)
				return CanCut;
			if(commandGuid==GUID_EDITCOPY)
				return CanCopy;
			if(commandGuid==GUID_EDITPASTE)
				return CanPaste;
			if(commandGuid==GUID_EDITDELETE)
				return CanDelete;
			if(commandGuid==GUID_EDITSELECTALL)
				return CanSelectAll;
			return false;
		}
		
		/// <summary>
		/// The GUIDs are tested one after another without early return; at most one can match
		/// because they all differ.
		/// </summary>
		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if(commandGuid==GUID_EDITCUT)
				Cut();
			if(commandGuid==GUID_EDITCOPY)
				Copy();
			if(commandGuid==GUID_EDITPASTE)
				Paste();
			if(commandGuid==GUID_EDITDELETE)
				Delete();
			if(commandGuid==GUID_EDITSELECTALL)
				SelectAll();
		}
		#endregion
		
		#region IOccasionalView-Members
		/// <summary>
		/// Docks at the bottom right by default; the flag combination lists every position the
		/// frame may offer for this view.
		/// </summary>
		public DockingPosition DefaultDockingPosition { get { return DockingPosition.RightBottom;}}
		public DockingPosition PossibleDockingPositions
		{
			get
			{
				return DockingPosition.RightBottom |
					DockingPosition.RightTop |
					DockingPosition.RightCenter |
					DockingPosition.MessageView |
					DockingPosition.LeftCenter;
			}
		}
		#endregion

		#region UI
		#region Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyView));
			this._propertyControl = new PELTELOR.ElreVia.Controls.Controls.PropertyControl();
			this._timer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// _propertyControl
			// 
			this._propertyControl.ColumnWidths = new int[] {
						135,
						15};
			resources.ApplyResources(this._propertyControl, "_propertyControl");
			this._propertyControl.Name = "_propertyControl";
			this._propertyControl.PropertyModelProvider = null;
			this._propertyControl.ShowExpert = false;
			this._propertyControl.SortAscending = true;
			this._propertyControl.SortByCategory = "";
			this._propertyControl.SortByType = true;
			// 
			// _timer
			// 
			this._timer.Enabled = true;
			this._timer.Interval = 250;
			this._timer.Tick += new System.EventHandler(this.OnTimer);
			// 
			// PropertyView
			// 
			this.Controls.Add(this._propertyControl);
			this.Name = "PropertyView";
			this.ResumeLayout(false);
		}
		#endregion

		private void OnControlPropertiesChanged(object sender, PropertyModelEventArgs e)
		{
			OnPropertiesChanged(sender, e);
		}
		#endregion
		
		#region Private
		
		/// <summary>
		/// Cut, copy and delete are enabled whenever at least one node is selected.
		/// </summary>
		private bool CanCut
		{
			get
			{
				return _propertyControl.GetSelectedNodes().Length > 0;
			}
		}
		/// <summary>
		/// Cut copies the first selected value, then clears every selected value.
		/// </summary>
		private void Cut()
		{
			Copy();
			Delete();
		}
		
		private bool CanCopy
		{
			get
			{
				return _propertyControl.GetSelectedNodes().Length > 0;
			}
		}
		
		/// <summary>
		/// Only the first selected node's column 1 value is copied as text, and concatenation turns
		/// a null value into an empty string. Passing true keeps the data on the clipboard after
		/// the application exits.
		/// </summary>
		private void Copy()
		{
			string sValue =  string.Empty;
			IPropertyNode[] nodes = _propertyControl.GetSelectedNodes();
			if(nodes.Length > 0)
			{
				sValue += ((ITreeTableNode)nodes[0]).GetValue(1);
				Clipboard.SetDataObject(sValue, true);
			}
		}
		
		/// <summary>
		/// Reading the clipboard can throw, for example when another process holds it open, so any
		/// exception disables paste.
		/// </summary>
		private bool CanPaste
		{
			get
			{
				try
				{
					IDataObject obj = Clipboard.GetDataObject();
					return (obj != null) ? obj.GetDataPresent(DataFormats.StringFormat) : false;
				}
				catch
				{
					return false;
				}
			}
		}
		/// <summary>
		/// Writes the clipboard text into column 1 of each selected PropertyViewNode and skips
		/// other node types. A node without a model is first given this view's model.
		/// </summary>
		private void Paste()
		{
			IDataObject obj = Clipboard.GetDataObject();
			if(obj != null && obj.GetDataPresent(DataFormats.StringFormat))
			{
				string stCBData = obj.GetData(DataFormats.StringFormat) as string;
				if(stCBData != null)
				{
					IPropertyNode[] nodes = _propertyControl.GetSelectedNodes();
					foreach (IPropertyNode node in nodes)
					{
						if(node is PropertyViewNode)
						{
							PropertyViewNode pvNode = (PropertyViewNode)node;
							if(pvNode.Model == null)
								pvNode.Model = _model;
							pvNode.SetValue(1, stCBData);
						}
					}
				}
			}
		}
		
		private bool CanDelete
		{
			get
			{
				return _propertyControl.GetSelectedNodes().Length > 0;
			}
		}
		/// <summary>
		/// Clears column 1 to an empty string on each selected PropertyViewNode, giving nodes
		/// without a model this view's model first.
		/// </summary>
		private void Delete()
		{
			IPropertyNode[] nodes = _propertyControl.GetSelectedNodes();
			foreach (IPropertyNode node in nodes)
			{
				if(node is PropertyViewNode)
				{
					PropertyViewNode pvNode = (PropertyViewNode)node;
					if(pvNode.Model == null)
						pvNode.Model = _model;
					pvNode.SetValue(1, "");
				}
			}
		}
		
		/// <summary>
		/// Select all is offered only when the control reports more than one node.
		/// </summary>
		private bool CanSelectAll
		{
			get
			{
				return _propertyControl.GetNodeCount() > 1;
			}
		}
		private void SelectAll()
		{
			_propertyControl.SelectAll();
		}
		
		/// <summary>
		/// Detects a switch of the front editor view, or of its focused pane, and rebinds the
		/// provider. A pane change counts only when some pane has focus, so moving focus into this
		/// window keeps the current provider. When both the view and the pane are providers, the
		/// pane wins because it is set second.
		/// </summary>
		private void OnTimer(object sender, System.EventArgs e) {
			IEditorView editorViewInFront = SystemInstances.Engine.Frame.EditorViewInFront;
			Control activePane = null;
			Control[] panes = null;
			if(editorViewInFront != null)
				panes = editorViewInFront.Panes;
			if(panes != null)
			{
				foreach (Control pane in panes)
				{
					if(pane.ContainsFocus)
					{
						activePane = pane;
						break;
					}
				}
			}
			
			// Example: with the same view in front, focus moving from pane A to pane B rebinds.
			// Focus moving into the property window gives a null activePane, so nothing changes.
			if(editorViewInFront != _editorViewInFront || (activePane != null && _activePane != activePane))
			{
				_editorViewInFront = editorViewInFront;
				_activePane = activePane;
				
				// The old provider's category filter is saved before the control's filter and
				// expert flag are reset for the next provider.
				if(_modelProvider is IPropertyViewModelProvider2)
					((IPropertyViewModelProvider2)_modelProvider).CategoryFilter = _propertyControl.SortByCategory;
				_modelProvider = null;
				_propertyControl.ShowExpert = false;
				_propertyControl.SortByCategory = "";

				if(editorViewInFront is IPropertyViewModelProvider)
				{
					SetPropertyModelProvider(editorViewInFront);
				}
				if(_activePane != null && _activePane is IPropertyViewModelProvider)
				{
					SetPropertyModelProvider(_activePane);
				}
				// Widths are reloaded only when a provider was found. UpdateModel runs in every
				// case, so the control re-reads the root list, which is empty without a provider.
				if(_modelProvider != null)
				{
					SetColumnConfiguration();
				}
				UpdateModel();
			}
		}
		#endregion
	
		#region IInputAssistantTarget Members
	
		/// <summary>
		/// A target exists only for exactly one selected node whose item has no object wrapper but
		/// has an editor factory. A new editor is created from the factory on every read and used
		/// only if it implements IInputAssistantTarget. The members below read this property twice,
		/// so each call creates two editors.
		/// </summary>
		private IInputAssistantTarget CurrentEditorAsInputAssistantTarget
		{
			get
			{
				IPropertyNode[] nodes = _propertyControl.GetSelectedNodes();
				if (nodes != null && nodes.Length == 1)
				{
					IPropertyItem item = nodes[0].PropertyItem;
					if (item.ObjectWrapper == null && item.EditorFactory != null)
					{
						//Create the Editor
						ITreeTableViewEditor editor = item.EditorFactory.CreateTreeTableViewEditor(item.EditorGuid);
						if (editor is IInputAssistantTarget)
							return editor as IInputAssistantTarget;
					}
				}
				return null;
			}
		}
		
		/// <summary>
		/// This and the other formatter members and GetInputAssistantCategories delegate to the
		/// editor built above, returning null when no target exists.
		/// </summary>
		public IInputAssistantArgumentsFormatter FunctionBlockArgumentsFormatter
		{
			get
			{
				if (CurrentEditorAsInputAssistantTarget == null)
					return null;
				return CurrentEditorAsInputAssistantTarget.FunctionBlockArgumentsFormatter;
			}
		}

		public IInputAssistantCategory[] GetInputAssistantCategories()
		{
			if (CurrentEditorAsInputAssistantTarget == null)
				return null;
			return CurrentEditorAsInputAssistantTarget.GetInputAssistantCategories();
		}
	
		/// <summary>
		/// Writes the chosen text into column 1 only when exactly one PropertyViewNode is selected
		/// and its value differs. Null text or no target leaves it unchanged. GetValue(1) must not
		/// be null, because ToString is called on it.
		/// </summary>
		public void InputAssistantCompleted(string stText)
		{
			if ((stText == null) || (CurrentEditorAsInputAssistantTarget == null))
				return;
			
			IPropertyNode[] nodes = _propertyControl.GetSelectedNodes();
			if ((nodes.Length == 1) && (nodes[0] is ITreeTableNode))
			{
				ITreeTableNode item = (ITreeTableNode)nodes[0];
				if (item.GetValue(1).ToString() != stText && item is PropertyViewNode)
				{
					PropertyViewNode pvnItem = (PropertyViewNode)item;
					if(pvnItem.Model == null)
						pvnItem.Model = _model;
					item.SetValue(1, stText);
				}
			}
		}

		public IInputAssistantArgumentsFormatter ActionArgumentsFormatter
		{
			get
			{
				if (CurrentEditorAsInputAssistantTarget == null)
					return null;
				return CurrentEditorAsInputAssistantTarget.ActionArgumentsFormatter;
			}
		}

		public IInputAssistantArgumentsFormatter ProgramArgumentsFormatter
		{
			get
			{
				if (CurrentEditorAsInputAssistantTarget == null)
					return null;
				return CurrentEditorAsInputAssistantTarget.ProgramArgumentsFormatter;
			}
		}

		/// <summary>
		/// Input assistance is enabled exactly when a target editor can be built for the current
		/// selection.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return CurrentEditorAsInputAssistantTarget != null;
			}
		}

		public IInputAssistantArgumentsFormatter MethodArgumentsFormatter
		{
			get
			{
				if (CurrentEditorAsInputAssistantTarget == null)
					return null;
				return CurrentEditorAsInputAssistantTarget.MethodArgumentsFormatter;
			}
		}

		public IInputAssistantArgumentsFormatter FunctionArgumentsFormatter
		{
			get
			{
				if (CurrentEditorAsInputAssistantTarget == null)
					return null;
				return CurrentEditorAsInputAssistantTarget.FunctionArgumentsFormatter;
			}
		}

		#endregion
		
		#region IGenericInterfaceExtensionProvider members
		/// <summary>
		/// This and the other two event methods forward to the component created in the
		/// constructor, and throw NotSupportedException when _baseGenericInterfaceExtensionProvider
		/// is null.
		/// </summary>
		public void AttachToEvent(string stEvent, GenericEventDelegate callback)
		{
			if(_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
			else
				throw new NotSupportedException();
		}
		
		public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
		{
			if(_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
			else
				throw new NotSupportedException();
		}
		
		public void RaiseEvent(string stEvent, XmlDocument eventData)
		{
			if(_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
			else
				throw new NotSupportedException();
		}

		/// <summary>
		/// Only DoNotSaveEditor is advertised. A null name throws, and any other name returns
		/// false.
		/// </summary>
		public bool IsFunctionAvailable(string stFunction)
		{
			if(stFunction == null)
				throw new ArgumentNullException("stFunction");
			switch(stFunction)
			{
				case "DoNotSaveEditor":
					return true;
				default:
					return false;
			}
		}
		
		/// <summary>
		/// Always returns an Output document, which stays empty for names other than
		/// DoNotSaveEditor. For DoNotSaveEditor, the provider's DoNotSaveProvider reply is parsed
		/// as a boolean and written back as XML text, or false when the provider lacks that
		/// function. For example, reply text 1 is written back as true.
		/// </summary>
		public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
		{
			if(stFunction == null)
				throw new ArgumentNullException("stFunction");
			if(functionData == null)
				throw new ArgumentNullException("functionData");

			// Prepare the default value for the output.
			XmlDocument outputDocument = new XmlDocument();
			outputDocument.AppendChild(outputDocument.CreateElement("Output"));
			switch(stFunction)
			{
				// This function passes the information if the active provider can be saved or not.
				case "DoNotSaveEditor":
					{
						bool fDoNotSaveWindow = false;
						if(_modelProvider is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)_modelProvider).IsFunctionAvailable("DoNotSaveProvider"))
						{
							// Prepare the input document.
							XmlDocument inputDocument = new XmlDocument();
							inputDocument.AppendChild(inputDocument.CreateElement("Input"));
							XmlDocument outputDocument2 = ((IGenericInterfaceExtensionProvider)_modelProvider).CallFunction("DoNotSaveProvider", inputDocument);
							fDoNotSaveWindow = XmlConvert.ToBoolean(outputDocument2.DocumentElement.InnerText);
						}
						outputDocument.DocumentElement.InnerText = XmlConvert.ToString(fDoNotSaveWindow);
						break;
					}
			}
			return outputDocument;
		}
		#endregion
		
		#region IHasOnlineHelpDocumentSpecifier Members
		/// <summary>
		/// Search order: the selected node and its ancestors, then the provider if it opts in,
		/// otherwise null.
		/// </summary>
		public string GetOnlineHelpKeyword()
		{
			string retVal;
			
			// First we check all selected properties for WhatsThisHelpID fields
			retVal = FindOnlineHelpOfNodeRecursive(onlineHelpKeywordLocationDelegate);
			if (retVal != null)
				return retVal;
			
			// If we found none we check the wrapped object (if there is one)
			IHasAssociatedOnlineHelpTopic helpProvider = GetParentAsOnlineHelperProviderIf();
			if (helpProvider != null)
				return helpProvider.GetOnlineHelpKeyword();
			
			// Still no help found.. :-(
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			string retVal;
			
			// First we check all selected properties for WhatsThisHelpURL field
			retVal = FindOnlineHelpOfNodeRecursive(onlineHelpURLLocationDelegate);
			if (retVal != null)
				return retVal;
			
			// If we found none we check the wrapped object (if there is one)
			IHasAssociatedOnlineHelpTopic helpProvider = GetParentAsOnlineHelperProviderIf();
			if (helpProvider != null)
				return helpProvider.GetOnlineHelpUrl();
			
			// Still no help found.. :-(
			return null;
		}

		/// <summary>
		/// Runs through all selected properties and all their parents to get the
		/// information about each referenced object usning the specified
		/// callback function.
		/// </summary>
		/// <param name="callback">Function to be called for getting the required
		/// information from the IPropertyViewItem2.</param>
		/// <returns>The string received from the first call of the callback that
		/// returned a non-empty string, null otherwise.</returns>
		private string FindOnlineHelpOfNodeRecursive(OnlineHelpCheckDelegate callback)
		{
			System.Diagnostics.Debug.Assert(callback != null, "callback != null");
			
			// Check for all selected nodes (presumably there's only one) and
			// check for its parent if there is one.
			IPropertyNode[] nodes = _propertyControl.GetSelectedNodes();
			if (nodes != null && nodes.Length > 0)
			{
				// Only the first selected node is examined. The loop climbs ParentNode to the root
				// and skips items that are not IPropertyViewItem2, so the nearest node with a
				// non-empty value wins.
				for (IPropertyNode node = nodes[0]; node != null; node = node.ParentNode)
				{
					IPropertyViewItem2 item = node.PropertyItem as IPropertyViewItem2;
					if (item != null)
					{
						string retVal = callback(item);
						if (!String.IsNullOrEmpty(retVal))
							return retVal;
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Determines if the model provider specifies that this property view's
		/// online help should be forwarded to refernced objects.
		/// </summary>
		/// <returns>The model provider or null if it does not specify that the help
		/// should be forwarded to references objects.</returns>
		private IHasAssociatedOnlineHelpTopic GetParentAsOnlineHelperProviderIf()
		{
			// The property view may forward its online help to the referenced object
			IPropertyViewModelProvider4 modelProvider4 = _modelProvider as IPropertyViewModelProvider4;
			IHasAssociatedOnlineHelpTopic modelProviderHelp = _modelProvider as IHasAssociatedOnlineHelpTopic;
			// The provider must implement both interfaces and set UseProviderOnlineHelp; otherwise
			// the help methods end with null.
			if (modelProviderHelp != null && modelProvider4 != null && modelProvider4.UseProviderOnlineHelp)
				return modelProviderHelp;
			return null;
		}
		#endregion

		/// <summary>
		/// True when the front editor view, or any of its panes, is a property model provider.
		/// Unlike OnTimer, any pane counts here, focused or not.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				IEditorView siv = SystemInstances.Engine.Frame.EditorViewInFront;
				if (siv == null)
					return false;
				
				if (siv is IPropertyViewModelProvider)
					return true;
				
				Control[] panes = siv.Panes;
				if (panes != null)
					foreach (Control pane in panes)
						if (pane is IPropertyViewModelProvider)
							return true;
				
				return false;
			}
		}

		#region Members
		/// <summary>
		/// The model the property control edits through; Paste, Delete and InputAssistantCompleted
		/// give it to nodes that have none.
		/// </summary>
		PropertyViewModel _model;
		/// <summary>
		/// The current provider, replaced or cleared by OnTimer and SetPropertyModelProvider; most
		/// members return defaults while it is null.
		/// </summary>
		IPropertyViewModelProvider _modelProvider = null;
		/// <summary>
		/// Together with _activePane, holds the last state OnTimer saw, which it compares against
		/// to detect a switch.
		/// </summary>
		IEditorView _editorViewInFront;
		Control _activePane;
		/// <summary>
		/// Weak subscribers of ChangedViewProperties, invoked from OnPropertiesChanged.
		/// </summary>
		WeakMulticastDelegate _ehChanged = null;
		PELTELOR.ElreVia.Controls.Controls.PropertyControl _propertyControl;
		System.Windows.Forms.Timer _timer;
		System.ComponentModel.IContainer components;
		/// <summary>
		/// Raised by login and logout; each flag is cleared by its first matching event or by a
		/// perspective activation.
		/// </summary>
		bool _bOnlineModeChangedOnColumnWidthsChanged = false;
		bool _bOnlineModeChangedOnSizeChanged = false;

		// Generic interface extension provider.
		IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider = null;
		#endregion
	}
}
