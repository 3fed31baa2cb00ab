using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourceObject;
using System.Xml;
using TD.SandBar;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.OnlineHelp;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.ApplicationObject;
using ToolBar = TD.SandBar.ToolBar;

namespace PELTELOR.ElreVia.DataSourceEditor
{
	/// <summary>
	/// Summary description for DataSourceItemEditor.
	/// </summary>
	[AssociatedOnlineHelpTopic("ELREVIA.chm::/Data_Source_configuration.htm")]
	public class DataSourceItemEditor : System.Windows.Forms.UserControl, IDataSourceEditorPage
	{
		private DataSourceModel _providerModel;
		private DataSourceModel _dataSourceModel;
		private IEditor _parentEditor;
		private string _stDocumentationTempFile;
		private DefaultMonitoringTable _defMonTable;
		private System.Windows.Forms.Panel _panelAll;
		private System.Windows.Forms.Panel _panelBottom;
		private System.Windows.Forms.CheckBox _showDocumentationCheckBox;
		private System.Windows.Forms.Label _documentationLabel;
		private System.Windows.Forms.CheckBox _structuredViewCheckBox;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Label _lblDataSourceType;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.SplitContainer _splitPanelTop;
		private System.Windows.Forms.Panel _panelSelection;
		private System.Windows.Forms.Panel _panelSelRight;
		private TreeTableView _dataSourceView;
		private System.Windows.Forms.Splitter splitter3;
		private System.Windows.Forms.Button _btnAdd;
		private System.Windows.Forms.Button _btnRemove;
		private System.Windows.Forms.Button _btnAddAll;
		private System.Windows.Forms.Button _btnRemoveAll;
		private System.Windows.Forms.Panel _panelSelLeft;
		private TreeTableView _providerView;
		private System.Windows.Forms.Label _errorLabel;
		private System.Windows.Forms.Label _errorLabelIcon;
		private ToolBar _providerToolbar;
		private LabelItem _providerToolbarLabel;
		private ButtonItem _providerRebindButton;
		private ButtonItem _providerRefreshButton;
		private ToolBar _selectionToolbar;
		private LabelItem _selectionToolbarLabel;
		private System.Windows.Forms.ToolTip _toolTip;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private static readonly Guid GUID_OBJECT_MANAGER_UTILITIES = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");
		private System.Windows.Forms.Panel _documentationViewPanel;
		private System.Windows.Forms.WebBrowser _documentationView;
		private TD.SandBar.ButtonItem _selectionUpdateByDefaultButton;
		#region construction
		
		private int _nLargeHeight = 100;
		private int _nSmallHeight = 20;


        public DataSourceItemEditor(IEditor parentEditor)
		{
			InitializeComponent();

			if(!this.DesignMode)
			{
				InitializeToolbars();
			}

			_parentEditor = parentEditor;

			_nLargeHeight = _panelBottom.Height;
			_nSmallHeight = 25;

			_structuredViewCheckBox.Checked = OptionsHelper.StructuredView;
			_showDocumentationCheckBox.Checked = OptionsHelper.ShowDocumentation;

			UpdateShowDocumentation();

			// create temp. file for documentation
			_stDocumentationTempFile = System.IO.Path.GetTempFileName();
			System.IO.File.Delete(_stDocumentationTempFile);
			_stDocumentationTempFile = System.IO.Path.ChangeExtension(_stDocumentationTempFile, ".html");

			// clear documentation
			UpdateDocumentation(null);
		}

		#endregion construction
		
		private void InitializeToolbars()
		{ 
			this.SuspendLayout();
			
			// Toolbar "provider items"
			this._providerToolbarLabel = new LabelItem();
			this._providerToolbarLabel.BeginGroup = true;
			this._providerToolbarLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._providerToolbarLabel.Text = Strings.AvailableItems;
			this._providerToolbarLabel.Stretch = true;

			this._providerRefreshButton = new ButtonItem();
			this._providerRefreshButton.BeginGroup = true;
			this._providerRefreshButton.Enabled = true;
			this._providerRefreshButton.Text = Strings.Refresh;
			this._providerRefreshButton.Icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DataSourceEditor.Resources.RefreshSmall.ico");
			this._providerRefreshButton.Activate += new System.EventHandler(this.OnRefreshClick);
			this._providerRefreshButton.ToolTipText = Strings.RefreshTooltip;

			this._providerRebindButton = new ButtonItem();
			this._providerRebindButton.Enabled = true;
			this._providerRebindButton.Text = Strings.Rebind;
			this._providerRebindButton.Icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DataSourceEditor.Resources.DataSourceSmall.ico");
			this._providerRebindButton.Activate += new System.EventHandler(this.OnRebindClick);
			this._providerRebindButton.ToolTipText = Strings.RebindTooltip;

			this._providerToolbar = new ToolBar();
			this._providerToolbar.Guid = new Guid("3bb90074-5116-48a3-a1ea-efe3cfdd287d");
			this._providerToolbar.Items.AddRange(new ToolbarItemBase[] { this._providerToolbarLabel,
                                                                         this._providerRefreshButton,
                                                                         this._providerRebindButton
                                                                       });
			this._providerToolbar.Name = "_providerToolbar";
			this._providerToolbar.Renderer = new WhidbeyRenderer();
			this._providerToolbar.Dock = System.Windows.Forms.DockStyle.Top; // add toolbar to panel
			_panelSelLeft.Controls.Add(this._providerToolbar);

			// Toolbar "selection"
			this._selectionToolbarLabel = new LabelItem();
			this._selectionToolbarLabel.BeginGroup = true;
			this._selectionToolbarLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._selectionToolbarLabel.Text = Strings.SelectedItems;
			this._selectionToolbarLabel.Stretch = true;
			this._selectionUpdateByDefaultButton = new ButtonItem();
			this._selectionUpdateByDefaultButton.BeginGroup = true;
			this._selectionUpdateByDefaultButton.Enabled = true;
			this._selectionUpdateByDefaultButton.Text = Strings.UpdateByDefault;
			this._selectionUpdateByDefaultButton.Icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DataSourceEditor.Resources.UpdateByDefault.ico");
			this._selectionUpdateByDefaultButton.Activate += new System.EventHandler(this.OnUpdateByDefaultButtonClick);
			this._selectionUpdateByDefaultButton.ToolTipText = Strings.UpdateDefaultTooltip;
			this._selectionToolbar = new ToolBar();
			this._selectionToolbar.Guid = new Guid("3bb90074-5116-48a3-a1ea-efe3cfdd287d");
			this._selectionToolbar.Items.AddRange(new ToolbarItemBase[] { this._selectionToolbarLabel,
                                                                          this._selectionUpdateByDefaultButton
                                                                        });
			this._selectionToolbar.Name = "_selectionToolbar";
			this._selectionToolbar.Renderer = new WhidbeyRenderer();
			this._selectionToolbar.Dock = System.Windows.Forms.DockStyle.Top; // add toolbar to panel
			_panelSelRight.Controls.Add(this._selectionToolbar);

			
			this.ResumeLayout();
		}

		#region IEditorPage members
		/// <summary>
		/// Page Name
		/// </summary>
		public string PageName
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ItemPageName"); }
		}

		/// <summary>
		/// Icon of Page
		/// </summary>
		public System.Drawing.Icon Icon
		{
			get { return null; }
		}
		
		/// <summary>
		/// Control of Page
		/// </summary>
		public System.Windows.Forms.Control Control
		{
			get { return this; }
		}

		/// <summary>
		/// Reloads the data of the underlying data not saved since last reload.
		/// </summary>
		public void Reload()
		{
			LoadDataSourceObject();
		}

		/// <summary>
		/// Releases the resources used by the editor. After this call the editor is disposed.
		/// </summary>
		public void Close()
		{
			System.IO.File.Delete(_stDocumentationTempFile);
		}

		#endregion

		#region base
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
		}
		#endregion

		#region Update methods
		public void LoadDataSourceObject()
		{
			if (_providerModel == null)
			{
				// initialize the model of the provider view
				_providerModel = new DataSourceModel(false);
				_providerView.Model = _providerModel;
			}
			if (_dataSourceModel == null)
			{
				// initialize the model of the data source view
				_dataSourceModel = new DataSourceModel(true);
				_dataSourceView.Model = _dataSourceModel;

				// listen to changes of tree table models
				_dataSourceModel.AccessRightChanged += new EventHandler(this.OnAccessRightChanged);
				_dataSourceModel.DefaultMonitoringChanged += new EventHandler(this.OnDefaultMonitoringChanged);
			}

			// get meta obj.
			IMetaObject metaObj = _parentEditor.GetObjectToRead();
			// get the data source oject.
			IDataSourceObject dso = (IDataSourceObject) metaObj.Object;
			IDataSourceProvider provider = dso.Provider;

			// view structured ?
			if (provider != null && provider.StructuredView == DataSourceStructuredProvider.False)
			{	// unchecked
				_structuredViewCheckBox.Checked = false; 
			}
			if (provider != null && provider.StructuredView == DataSourceStructuredProvider.True)
			{	// checked
				_structuredViewCheckBox.Checked = true; 
			}
			if (provider != null && provider.StructuredView == DataSourceStructuredProvider.NoOption)
			{	// grayed
				_structuredViewCheckBox.Enabled = false; 
			}

			// show data source type
			if (provider != null && provider.TypeName != null)
				_lblDataSourceType.Text = provider.TypeName;

			// update the provider items
			UpdateProviderItems();

			// update data source items
			UpdateDataSourceItems();
		}

		private void UpdateShowDocumentation()
		{
			if (_showDocumentationCheckBox.Checked) // large size
			{
				_documentationLabel.Visible = true;
				_documentationView.Visible = true;
				_panelBottom.Height = _nLargeHeight;
				OptionsHelper.ShowDocumentation = true;
			}
			else // small size
			{
				_documentationLabel.Visible = false;
				_documentationView.Visible = false;
				_panelBottom.Height = _nSmallHeight;
				OptionsHelper.ShowDocumentation = false;
			}
		}

		private void UpdateDocumentation(string stHtml)
		{
			if (stHtml == null)
			{
				stHtml  = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
				stHtml += "<HTML>";
				stHtml += "<BODY>";
				stHtml += "</BODY>";
				stHtml += "</HTML>";
			}

			// open temp file
			StreamWriter sw = null;
			try
			{
				sw = new StreamWriter(_stDocumentationTempFile, false);
				sw.Write(stHtml);
			}
			finally
			{
				if (sw != null)
				{
					sw.Close();
				}
			}

			// reload browser
			_documentationView.Navigate(_stDocumentationTempFile);
		}

		private void UpdateProviderItems()
		{
			UpdateProviderItems(false, null);
		}

		private bool IsInvalidProvider(IDataSourceProvider provider, out string stMessage)
		{
			stMessage = null;
			IDataSourceProviderWithDependencies dspWithDependencies = provider as IDataSourceProviderWithDependencies;
			IGenericInterfaceExtensionProvider gieProvider = provider as IGenericInterfaceExtensionProvider;

			List<string> missingObjectNames = new List<string>();

			if (dspWithDependencies != null)
			{
				string[] missingDependencies = dspWithDependencies.GetMissingDependencies();
				if (missingDependencies != null)
					missingObjectNames.AddRange(missingDependencies);
			}
			else if (gieProvider != null)
			{
				if (!gieProvider.IsFunctionAvailable("GetMissingDependencies"))
					//If provider does not provide this functionality we cannot verify it
					return false;

				XmlDocument input = new XmlDocument();
				input.AppendChild(input.CreateElement("param")); //This function does not need any input data!

				XmlDocument output = gieProvider.CallFunction("GetMissingDependencies", input);
				if (output == null)
					return false; //Provider does not provide the function or it could not be executed, interpret as all is fine!

				//Verify output data
				if (output.DocumentElement != null && output.DocumentElement.HasChildNodes)
					foreach (XmlNode node in output.DocumentElement.ChildNodes)
						if (node.LocalName == "missingdependency" && !string.IsNullOrEmpty(node.InnerText))
							missingObjectNames.Add(node.InnerText);
			}

			//Verify result
			if (missingObjectNames.Count == 0)
				return false;

			if (missingObjectNames.Count == 1)
			{
				stMessage = Strings.InvalidProviderSingular + " " + missingObjectNames[0];
				return true;
			}

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(Strings.InvalidProviderPlural);
			foreach (string objectName in missingObjectNames)
				sb.Append(Environment.NewLine + "• " + objectName);

			stMessage = sb.ToString();
			return true;
		}

		private bool CheckInvalidProvider(IDataSourceProvider provider)
		{
			string stMessage;

			bool bInvalid = IsInvalidProvider(provider, out stMessage);

			if (bInvalid)
			{
				Debug.Assert(stMessage != null);
				_splitPanelTop.Panel2Collapsed = false;
				_errorLabel.Text = stMessage;
			}
			else
			{
				_errorLabel.Text = string.Empty;
				_splitPanelTop.Panel2Collapsed = true;
			}

			return bInvalid;
		}


		private void UpdateProviderItems(bool bDuringRefresh, object tag)
		{
			if (_providerModel != null)
			{
				bool bStructuredView = _structuredViewCheckBox.Checked;
				TreeTableViewNode nodeToSelect = null;

				// get meta obj.
				IMetaObject metaObj = _parentEditor.GetObjectToRead();
				// get the data source oject.
				IDataSourceObject dso = (IDataSourceObject) metaObj.Object;
				IDataSourceProvider provider = dso.Provider;

				try
				{
					// set wait cursor
					this.Cursor = Cursors.WaitCursor;

					// begin update (compute column width...)
					_providerView.BeginUpdate();

					// show root line if top-level has been changed
					_providerView.ShowRootLines = _structuredViewCheckBox.Checked;

					if (CheckInvalidProvider(provider))
						_providerModel.SetDataSource(null, bStructuredView, bDuringRefresh, tag);
					else
						_providerModel.SetDataSource((IDataSource) provider, bStructuredView, bDuringRefresh, tag);

				}
				finally
				{
					// end update
					_providerView.EndUpdate();

					// restore cursor
					this.Cursor = Cursors.Default;
				}

				// if the provider exists
				if (provider != null)
				{
					_structuredViewCheckBox.Enabled = true;

					// select the first content item
					if (nodeToSelect != null)
					{
						nodeToSelect.Selected = true;
						nodeToSelect.Focus(0);
					}
				}
				else	// disable structured view
				{
					_structuredViewCheckBox.Enabled = false;
				}
			}
		}

		private void UpdateDataSourceItems()
		{
			if (_dataSourceModel != null)
			{
				bool bStructuredView = _structuredViewCheckBox.Checked;
				TreeTableViewNode nodeToSelect = null;

				// get meta obj.
				IMetaObject metaObj = _parentEditor.GetObjectToRead();
				// get the data source oject.
				IDataSourceObject dso = (IDataSourceObject) metaObj.Object;
				IDataSourceSelection sel = dso.Selection;

				try
				{
					// set wait cursor
					this.Cursor = Cursors.WaitCursor;

					// begin update (compute column width...)
					_dataSourceView.BeginUpdate();

					// show root line if top-level has been changed
					_dataSourceView.ShowRootLines = _structuredViewCheckBox.Checked;

					_dataSourceModel.SetDataSource(sel, bStructuredView);
				}
				finally
				{
					// end update
					_dataSourceView.EndUpdate();

					// restore cursor
					this.Cursor = Cursors.Default;
				}

				// if the data stuff exists
				if (sel != null)
				{
					// select the first content item
					if (nodeToSelect != null)
					{
						nodeToSelect.Selected = true;
						nodeToSelect.Focus(0);
					}
				}
			}
		}

		private void ExpandProviderItems(TreeTableViewNode node, ref TreeTableViewNode nodeToSelect)
		{
			TreeTableViewNodeCollection nodes = (node != null) ? node.Nodes : _providerView.Nodes;
			Debug.Assert(nodes != null);
			foreach (TreeTableViewNode nodeTemp in nodes)
			{
				DataSourceItemNode itemNode = _providerView.GetModelNode(nodeTemp) as DataSourceItemNode;
				if (itemNode != null && itemNode.Item != null)
				{
					// leaf?
					if (itemNode.Item.ChildCount == 0)
					{
						// save first leaf...
						if (nodeToSelect == null)
							nodeToSelect = nodeTemp;
					}
					else	// expand the non-leaf
					{
						nodeTemp.Expand();
						ExpandProviderItems(nodeTemp, ref nodeToSelect);
					}
				}
			}
		}

		private void ExpandDataSourceItems(TreeTableViewNode node, ref TreeTableViewNode nodeToSelect)
		{
			TreeTableViewNodeCollection nodes = (node != null) ? node.Nodes : _dataSourceView.Nodes;
			Debug.Assert(nodes != null);
			foreach (TreeTableViewNode nodeTemp in nodes)
			{
				DataSourceItemNode itemNode = _dataSourceView.GetModelNode(nodeTemp) as DataSourceItemNode;
				if (itemNode != null && itemNode.Item != null)
				{
					// leaf?
					if (itemNode.Item.ChildCount == 0)
					{
						// save first leaf...
						if (nodeToSelect == null)
							nodeToSelect = nodeTemp;
					}
					else	// expand the non-leaf
					{
						nodeTemp.Expand();
						ExpandDataSourceItems(nodeTemp, ref nodeToSelect);
					}
				}
			}
		}

		private void UpdateValidSelectionItems()
		{
			bool bStructuredView = _structuredViewCheckBox.Checked;
			// get meta obj.
			IMetaObject metaObj = _parentEditor.GetObjectToRead();
			// get the data source oject.
			IDataSourceObject dso = (IDataSourceObject) metaObj.Object;

			//Check if object has an valid provider
			IDataSourceSelection selection = dso.Selection;
			if (CheckInvalidProvider(dso.Provider))
				selection.UpdateItems(new IDataSourceItem[]{ (IDataSourceItem) ComponentManager.Singleton.CreateInstance(Guids.DeviceDataSourceItem)} );
			else
				selection.UpdateItems( ((IDataSource)dso.Provider).GetItems(bStructuredView) );
		}

		#endregion Update methods

		#region methods
		private IDataSourceItem SelectedProviderItem
		{
			get
			{	
				if (_providerView.SelectedNodes.Count > 0)
				{
					TreeTableViewNode node = (TreeTableViewNode) _providerView.SelectedNodes[0];
					DataSourceItemNode currentNode = _providerView.GetModelNode(node) as DataSourceItemNode;
					if (currentNode != null) 
						return currentNode.Item;
				}
				return null; 
			}
		}

		private IDataSourceItem SelectedDataSourceItem
		{
			get
			{	
				if (_dataSourceView.SelectedNodes.Count > 0)
				{
					TreeTableViewNode node = (TreeTableViewNode) _dataSourceView.SelectedNodes[0];
					DataSourceItemNode currentNode = _dataSourceView.GetModelNode(node) as DataSourceItemNode;
					if (currentNode != null) 
						return currentNode.Item;
				}
				return null; 
			}
		}

		private void CheckAndInsertAlarmManagerLibrary(IDataSourceItem item)
		{
			if (this.ContainsAlarmConfiguration(item))
			{
				IMetaObject metaObject = _parentEditor.GetObjectToRead();
				IObjectManagerUtilities objectManagerUtil = (IObjectManagerUtilities) ComponentManager.Singleton.CreateInstance(GUID_OBJECT_MANAGER_UTILITIES);
				IMetaObjectStub applicationObject = objectManagerUtil.FindOwningObject(metaObject.ProjectHandle, metaObject.ObjectGuid, typeof(IApplicationObject));
				//Import the standard library AlarmManager
				LibraryUtility.TryToInsertAlarmManagerLibrary(applicationObject.ProjectHandle, applicationObject.ObjectGuid);
			}
		}

		private void InsertAllIntoDataSource()
		{
			IDataSourceObject dso;
			IDataSourceProvider provider;

			if (GetModifiableObjectWithCheckedProvider(out dso, out provider))
			{
				Debug.Assert(dso != null);
				Debug.Assert(provider != null);

				// show all items
				foreach(IDataSourceItem item in ((IDataSource)provider).GetItems(true))
				{
					InsertOnlyChildItems(dso.Selection, item, item);
					CheckAndInsertAlarmManagerLibrary(item);
				}

				// update items (to structure them)
				dso.Selection.UpdateItems(null);

				_dataSourceView.ExpandAll();
			}
		}

		private void InsertIntoDataSource()
		{
			IDataSourceItem selectedItem = this.SelectedProviderItem;

			if (selectedItem != null)
			{
				IMetaObject metaObj = _parentEditor.GetObjectToModify();
				if (metaObj != null && metaObj.IsToModify) 
				{
					// get the data source oject and insert the item into the data source
					IDataSourceObject dso = (IDataSourceObject) metaObj.Object;
					InsertOnlyChildItems(dso.Selection, selectedItem, selectedItem);
					// update items (to structure them)
					dso.Selection.UpdateItems(null);

					//Insert node into selection
					this.InsertNodeToDataSource(selectedItem, dso.Selection);

					CheckAndInsertAlarmManagerLibrary(selectedItem);
				}
			}
		}

		//Check if the selectedItem or one of its subItems defines an Alarm configuration
		private bool ContainsAlarmConfiguration(IDataSourceItem selectedItem)
		{
			if (selectedItem.HasAttribute("AlarmConfiguration"))
				return true;

			bool containsAlarmConfiguration = false;
			int itemCount = selectedItem.ChildCount;
			int itemIndex = 0;
			while (!containsAlarmConfiguration && itemIndex < itemCount)
			{
				IDataSourceItem item = selectedItem.GetChild(itemIndex);
				containsAlarmConfiguration = this.ContainsAlarmConfiguration(item);
				
				if (!containsAlarmConfiguration)
					++itemIndex;
			}

			return containsAlarmConfiguration;
		}
		
		private void InsertNodeToDataSource(IDataSourceItem item, IDataSourceSelection selection)
		{
			Debug.Assert(item != null, "item != null");
			Debug.Assert(selection != null, "selection != null");

			// begin update
			try
			{
				_dataSourceView.BeginUpdate();

				//Find the corresponding selection item to the inserted item
				IDataSourceItem selectionItem = this.FindSelectionItem(item, selection);

				//Add the item to the selection
				DataSourceItemNode node = _dataSourceModel.AddItem(selectionItem);

				TreeTableViewNode viewNode = node != null ? _dataSourceView.GetViewNode(node) : null;
				if (viewNode != null)
				{
					//Expand node and show it
					viewNode.Expand();
					viewNode.EnsureVisible(0);
				}
			}
			finally 
			{
				// end update
				_dataSourceView.EndUpdate();
			}
		}

		private void InsertOnlyChildItems(IDataSourceSelection selection, IDataSourceItem item, IDataSourceItem originallyInsertedItem)
		{
			if (item.ChildCount == 0)
			{
                IDataSourceSelection3 extendedSelection = selection as IDataSourceSelection3;
                if (extendedSelection == null)
                    selection.AddItem(item);
                else
					extendedSelection.AddItem(item, originallyInsertedItem);

				return;
			}
			// insert child elements, but skip item element
			IDataSourceItem[] childItems = item.GetItems();

			foreach (IDataSourceItem childItem in childItems)
				InsertOnlyChildItems(selection, childItem, originallyInsertedItem);
		}

		private void RemoveFromDataSource()
		{
			IDataSourceItem selectedItem = this.SelectedDataSourceItem;

			if (selectedItem != null)
			{
				IMetaObject metaObj = _parentEditor.GetObjectToModify();
				if (metaObj != null && metaObj.IsToModify) 
				{
					string pathOfSelectedItem = selectedItem.Path;
					// get the data source oject and remove selected item from data source
					IDataSourceObject dso = (IDataSourceObject) metaObj.Object;
					dso.Selection.RemoveItem(selectedItem);
					// update items (to structure them)
					dso.Selection.UpdateItems(null);

					//Remove node form selection tree view
					_dataSourceModel.RemoveNodeByPath(pathOfSelectedItem);
				}
			}
		}

		private bool GetModifiableObjectWithCheckedProvider(out IDataSourceObject dso, out IDataSourceProvider provider)
		{
			// get meta obj. & data source object
			IMetaObject metaObj = _parentEditor.GetObjectToRead();
			Debug.Assert(metaObj != null);
			dso = (IDataSourceObject) metaObj.Object;
			provider = dso.Provider;
			if (!CheckInvalidProvider(provider))
			{
				// get modifiable object
				metaObj = _parentEditor.GetObjectToModify();
				if (metaObj != null && metaObj.IsToModify)
				{
					dso = (IDataSourceObject) metaObj.Object;
					provider = dso.Provider;
					return true;
				}
			}
			dso = null;
			provider = null;
			return false;
		}

		private void RemoveAllFromDataSource()
		{
			IDataSourceObject dso;
			IDataSourceProvider provider;

			if (GetModifiableObjectWithCheckedProvider(out dso, out provider))
			{
				Debug.Assert(dso != null);
				Debug.Assert(provider != null);

				// show all items
				foreach(IDataSourceItem item in ((IDataSource)provider).GetItems(true))
				{
					dso.Selection.RemoveItem(item);
				}

				// update items (to structure them)
				dso.Selection.UpdateItems(null);
			}
		}
		#endregion methods

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataSourceItemEditor));
			this._panelAll = new System.Windows.Forms.Panel();
			this._splitPanelTop = new System.Windows.Forms.SplitContainer();
			this._panelSelection = new System.Windows.Forms.Panel();
			this._panelSelRight = new System.Windows.Forms.Panel();
			this._dataSourceView = new TreeTableView();
			this.splitter3 = new System.Windows.Forms.Splitter();
			this._btnAdd = new System.Windows.Forms.Button();
			this._btnRemove = new System.Windows.Forms.Button();
			this._btnAddAll = new System.Windows.Forms.Button();
			this._btnRemoveAll = new System.Windows.Forms.Button();
			this._panelSelLeft = new System.Windows.Forms.Panel();
			this._providerView = new TreeTableView();
			this._errorLabelIcon = new System.Windows.Forms.Label();
			this._errorLabel = new System.Windows.Forms.Label();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this._panelBottom = new System.Windows.Forms.Panel();
			this._lblDataSourceType = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this._showDocumentationCheckBox = new System.Windows.Forms.CheckBox();
			this._documentationLabel = new System.Windows.Forms.Label();
			this._structuredViewCheckBox = new System.Windows.Forms.CheckBox();
			this._toolTip = new System.Windows.Forms.ToolTip(this.components);
			this._documentationViewPanel = new System.Windows.Forms.Panel();
			this._documentationView = new System.Windows.Forms.WebBrowser();
			this._panelAll.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._splitPanelTop)).BeginInit();
			this._splitPanelTop.Panel1.SuspendLayout();
			this._splitPanelTop.Panel2.SuspendLayout();
			this._splitPanelTop.SuspendLayout();
			this._panelSelection.SuspendLayout();
			this._panelSelRight.SuspendLayout();
			this.splitter3.SuspendLayout();
			this._panelSelLeft.SuspendLayout();
			this._panelBottom.SuspendLayout();
			this._documentationViewPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _panelAll
			// 
			resources.ApplyResources(this._panelAll, "_panelAll");
			this._panelAll.Controls.Add(this._splitPanelTop);
			this._panelAll.Controls.Add(this.splitter1);
			this._panelAll.Controls.Add(this._panelBottom);
			this._panelAll.Name = "_panelAll";
			// 
			// _splitPanelTop
			// 
			resources.ApplyResources(this._splitPanelTop, "_splitPanelTop");
			this._splitPanelTop.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this._splitPanelTop.Name = "_splitPanelTop";
			// 
			// _splitPanelTop.Panel1
			// 
			this._splitPanelTop.Panel1.Controls.Add(this._panelSelection);
			// 
			// _splitPanelTop.Panel2
			// 
			this._splitPanelTop.Panel2.Controls.Add(this._errorLabelIcon);
			this._splitPanelTop.Panel2.Controls.Add(this._errorLabel);
			this._splitPanelTop.Panel2Collapsed = true;
			// 
			// _panelSelection
			// 
			this._panelSelection.Controls.Add(this._panelSelRight);
			this._panelSelection.Controls.Add(this.splitter3);
			this._panelSelection.Controls.Add(this._panelSelLeft);
			resources.ApplyResources(this._panelSelection, "_panelSelection");
			this._panelSelection.Name = "_panelSelection";
			// 
			// _panelSelRight
			// 
			this._panelSelRight.Controls.Add(this._dataSourceView);
			resources.ApplyResources(this._panelSelRight, "_panelSelRight");
			this._panelSelRight.Name = "_panelSelRight";
			// 
			// _dataSourceView
			// 
			this._dataSourceView.BackColor = System.Drawing.SystemColors.Window;
			this._dataSourceView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._dataSourceView, "_dataSourceView");
			this._dataSourceView.DoNotShrinkColumnsAutomatically = false;
			this._dataSourceView.GridLines = false;
			this._dataSourceView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._dataSourceView.HideSelection = false;
			this._dataSourceView.ImmediateEdit = false;
			this._dataSourceView.Indent = 20;
			this._dataSourceView.KeepColumnWidthsAdjusted = true;
			this._dataSourceView.Model = null;
			this._dataSourceView.MultiSelect = false;
			this._dataSourceView.Name = "_dataSourceView";
			this._dataSourceView.OpenEditOnDblClk = false;
			this._dataSourceView.ReadOnly = false;
			this._dataSourceView.Scrollable = true;
			this._dataSourceView.ShowLines = true;
			this._dataSourceView.ShowPlusMinus = true;
			this._dataSourceView.ShowRootLines = true;
			this._dataSourceView.SelectionChanged += new System.EventHandler(this.OnDataSourceViewSelectionChanged);
			this._dataSourceView.DoubleClick += new System.EventHandler(this.OnDataSourceViewDoubleClick);
			// 
			// splitter3
			// 
			this.splitter3.BackColor = System.Drawing.SystemColors.Control;
			this.splitter3.Controls.Add(this._btnAdd);
			this.splitter3.Controls.Add(this._btnRemove);
			this.splitter3.Controls.Add(this._btnAddAll);
			this.splitter3.Controls.Add(this._btnRemoveAll);
			resources.ApplyResources(this.splitter3, "splitter3");
			this.splitter3.Name = "splitter3";
			this.splitter3.TabStop = false;
			// 
			// _btnAdd
			// 
			this._btnAdd.Cursor = System.Windows.Forms.Cursors.Arrow;
			resources.ApplyResources(this._btnAdd, "_btnAdd");
			this._btnAdd.Name = "_btnAdd";
			this._toolTip.SetToolTip(this._btnAdd, resources.GetString("_btnAdd.ToolTip"));
			this._btnAdd.Click += new System.EventHandler(this.OnButtonAddClick);
			// 
			// _btnRemove
			// 
			this._btnRemove.Cursor = System.Windows.Forms.Cursors.Arrow;
			resources.ApplyResources(this._btnRemove, "_btnRemove");
			this._btnRemove.Name = "_btnRemove";
			this._toolTip.SetToolTip(this._btnRemove, resources.GetString("_btnRemove.ToolTip"));
			this._btnRemove.Click += new System.EventHandler(this.OnButtonRemoveClick);
			// 
			// _btnAddAll
			// 
			this._btnAddAll.Cursor = System.Windows.Forms.Cursors.Arrow;
			resources.ApplyResources(this._btnAddAll, "_btnAddAll");
			this._btnAddAll.Name = "_btnAddAll";
			this._toolTip.SetToolTip(this._btnAddAll, resources.GetString("_btnAddAll.ToolTip"));
			this._btnAddAll.Click += new System.EventHandler(this.OnButtonAddAllClick);
			// 
			// _btnRemoveAll
			// 
			this._btnRemoveAll.Cursor = System.Windows.Forms.Cursors.Arrow;
			resources.ApplyResources(this._btnRemoveAll, "_btnRemoveAll");
			this._btnRemoveAll.Name = "_btnRemoveAll";
			this._toolTip.SetToolTip(this._btnRemoveAll, resources.GetString("_btnRemoveAll.ToolTip"));
			this._btnRemoveAll.Click += new System.EventHandler(this.OnButtonRemoveAllClick);
			// 
			// _panelSelLeft
			// 
			this._panelSelLeft.Controls.Add(this._providerView);
			resources.ApplyResources(this._panelSelLeft, "_panelSelLeft");
			this._panelSelLeft.Name = "_panelSelLeft";
			// 
			// _providerView
			// 
			this._providerView.BackColor = System.Drawing.SystemColors.Window;
			this._providerView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._providerView, "_providerView");
			this._providerView.DoNotShrinkColumnsAutomatically = false;
			this._providerView.GridLines = false;
			this._providerView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._providerView.HideSelection = false;
			this._providerView.ImmediateEdit = false;
			this._providerView.Indent = 20;
			this._providerView.KeepColumnWidthsAdjusted = true;
			this._providerView.Model = null;
			this._providerView.MultiSelect = false;
			this._providerView.Name = "_providerView";
			this._providerView.OpenEditOnDblClk = false;
			this._providerView.ReadOnly = false;
			this._providerView.Scrollable = true;
			this._providerView.ShowLines = true;
			this._providerView.ShowPlusMinus = true;
			this._providerView.ShowRootLines = true;
			this._providerView.SelectionChanged += new System.EventHandler(this.OnProviderViewSelectionChanged);
			this._providerView.DoubleClick += new System.EventHandler(this.OnProviderViewDoubleClick);
			// 
			// _errorLabelIcon
			// 
			resources.ApplyResources(this._errorLabelIcon, "_errorLabelIcon");
			this._errorLabelIcon.BackColor = System.Drawing.SystemColors.Info;
			this._errorLabelIcon.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._errorLabelIcon.ForeColor = System.Drawing.Color.Blue;
			this._errorLabelIcon.Name = "_errorLabelIcon";
			// 
			// _errorLabel
			// 
			resources.ApplyResources(this._errorLabel, "_errorLabel");
			this._errorLabel.BackColor = System.Drawing.SystemColors.Info;
			this._errorLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._errorLabel.ForeColor = System.Drawing.Color.Blue;
			this._errorLabel.Name = "_errorLabel";
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.SystemColors.Control;
			this.splitter1.Cursor = System.Windows.Forms.Cursors.HSplit;
			resources.ApplyResources(this.splitter1, "splitter1");
			this.splitter1.Name = "splitter1";
			this.splitter1.TabStop = false;
			// 
			// _panelBottom
			// 
			this._panelBottom.Controls.Add(this._documentationViewPanel);
			this._panelBottom.Controls.Add(this._lblDataSourceType);
			this._panelBottom.Controls.Add(this.label1);
			this._panelBottom.Controls.Add(this._showDocumentationCheckBox);
			this._panelBottom.Controls.Add(this._documentationLabel);
			this._panelBottom.Controls.Add(this._structuredViewCheckBox);
			resources.ApplyResources(this._panelBottom, "_panelBottom");
			this._panelBottom.Name = "_panelBottom";
			// 
			// _lblDataSourceType
			// 
			resources.ApplyResources(this._lblDataSourceType, "_lblDataSourceType");
			this._lblDataSourceType.Name = "_lblDataSourceType";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// _showDocumentationCheckBox
			// 
			resources.ApplyResources(this._showDocumentationCheckBox, "_showDocumentationCheckBox");
			this._showDocumentationCheckBox.Name = "_showDocumentationCheckBox";
			this._showDocumentationCheckBox.CheckedChanged += new System.EventHandler(this.OnShowDocumentationCheckBoxCheckedChanged);
			// 
			// _documentationLabel
			// 
			resources.ApplyResources(this._documentationLabel, "_documentationLabel");
			this._documentationLabel.Name = "_documentationLabel";
			// 
			// _structuredViewCheckBox
			// 
			resources.ApplyResources(this._structuredViewCheckBox, "_structuredViewCheckBox");
			this._structuredViewCheckBox.Name = "_structuredViewCheckBox";
			this._structuredViewCheckBox.CheckedChanged += new System.EventHandler(this.OnStructuredViewChanged);
			// 
			// _documentationViewPanel
			// 
			resources.ApplyResources(this._documentationViewPanel, "_documentationViewPanel");
			this._documentationViewPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._documentationViewPanel.Controls.Add(this._documentationView);
			this._documentationViewPanel.Name = "_documentationViewPanel";
			// 
			// _documentationView
			// 
			this._documentationView.AllowWebBrowserDrop = false;
			resources.ApplyResources(this._documentationView, "_documentationView");
			this._documentationView.IsWebBrowserContextMenuEnabled = false;
			this._documentationView.MinimumSize = new System.Drawing.Size(20, 20);
			this._documentationView.Name = "_documentationView";
			this._documentationView.ScriptErrorsSuppressed = true;
			this._documentationView.WebBrowserShortcutsEnabled = false;
			// 
			// DataSourceItemEditor
			// 
			this.Controls.Add(this._panelAll);
			resources.ApplyResources(this, "$this");
			this.Name = "DataSourceItemEditor";
			this._panelAll.ResumeLayout(false);
			this._splitPanelTop.Panel1.ResumeLayout(false);
			this._splitPanelTop.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._splitPanelTop)).EndInit();
			this._splitPanelTop.ResumeLayout(false);
			this._panelSelection.ResumeLayout(false);
			this._panelSelRight.ResumeLayout(false);
			this.splitter3.ResumeLayout(false);
			this._panelSelLeft.ResumeLayout(false);
			this._panelBottom.ResumeLayout(false);
			this._panelBottom.PerformLayout();
			this._documentationViewPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region private methods
		private IDataSourceItem FindSelectionItem(IDataSourceItem itemToFind, IDataSourceSelection selection)
		{
			IDataSourceItem finalItem = null;

			IDataSourceItem[] selectionItems = selection.GetItems(true); //Items must be already structured
			foreach (IDataSourceItem selectionItem in selectionItems)
			{
				finalItem = this.GetSelectionItem(itemToFind, selectionItem);
				if (finalItem != null)
					return finalItem;
			}

			return finalItem;
		}

		private IDataSourceItem GetSelectionItem(IDataSourceItem itemToFind, IDataSourceItem selectionItem)
		{
			//Verify item path after item name is final node in path
			if (itemToFind.Path.Equals(selectionItem.Path))
				return selectionItem;

			IDataSourceItem finalItem = null;

			IDataSourceItem[] items = selectionItem.GetItems();
			foreach (IDataSourceItem item in items)
			{
				finalItem = this.GetSelectionItem(itemToFind, item);
				if (finalItem != null)
					return finalItem;
			}

			return null;
		}

		#endregion private methods

		#region event handler
		private void OnAccessRightChanged(object sender, EventArgs e)
		{
			if (sender.Equals(_dataSourceModel))
			{
				TreeTableModelEventArgs ttme = e as TreeTableModelEventArgs;
				DataSourceItemNode itemNode = ttme.Child as DataSourceItemNode;
				IDataSourceItem itemWithUpdatedAccessRight = itemNode.Item;

				// get modifiable object
				IMetaObject metaObj = _parentEditor.GetObjectToModify();
				if (metaObj != null && metaObj.IsToModify) 
				{
					// get data source oject
					IDataSourceObject dso = (IDataSourceObject) metaObj.Object;
					IDataSourceSelection selection = dso.Selection;
					IDataSourceItem item = this.FindSelectionItem(itemWithUpdatedAccessRight, selection);
					if (item != null)
					{
						((IVariableDataSourceItem) item).AccessRight = ((IVariableDataSourceItem) itemWithUpdatedAccessRight).AccessRight;
					}
				}
			}
		}

		private void OnDefaultMonitoringChanged(object sender, EventArgs e)
		{
			if (sender.Equals(_dataSourceModel))
			{
				TreeTableModelEventArgs ttme = e as TreeTableModelEventArgs;
				DataSourceItemNode itemNode = ttme.Child as DataSourceItemNode;
				IDataSourceItem itemWithUpdatedDefaultMon = itemNode.Item;

				// get modifiable object
				IMetaObject metaObj = _parentEditor.GetObjectToModify();
				if (metaObj != null && metaObj.IsToModify) 
				{
					// get data source oject
					IDataSourceObject dso = (IDataSourceObject) metaObj.Object;
					IDataSourceSelection selection = dso.Selection;
					IDataSourceItem item = this.FindSelectionItem(itemWithUpdatedDefaultMon, selection);

					if (item != null)
					{
						bool bValueExists = itemWithUpdatedDefaultMon.HasAttribute("MonitorByDefault");
						string stValue = string.Empty;
						if (bValueExists)
						{
							stValue = itemWithUpdatedDefaultMon.GetAttributeValue("MonitorByDefault");
						}
						item.RemoveAttribute("MonitorByDefault");
						if (bValueExists)
						{
							item.AddAttribute("MonitorByDefault", stValue);
						}
					}
				}
			}
		}

		private void OnProviderViewSelectionChanged(object sender, EventArgs e)
		{
			IDataSourceItem selectedItem = this.SelectedProviderItem;
			// getSelectedItem...
			if(selectedItem != null)
			{
				UpdateDocumentation(selectedItem.HtmlDocumentation);
				OptionsHelper.SelectedItem = selectedItem.QualifiedName;
			}
			else
			{
				UpdateDocumentation(null);
			}
		}

		private void OnDataSourceViewSelectionChanged(object sender, EventArgs e)
		{
			IDataSourceItem selectedItem = this.SelectedDataSourceItem;
			if(selectedItem != null)
			{
				UpdateDocumentation(selectedItem.HtmlDocumentation);
				OptionsHelper.SelectedItem = selectedItem.QualifiedName;
			}
			else
			{
				UpdateDocumentation(null);
			}
		}

		private void OnShowDocumentationCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			UpdateShowDocumentation();
		}

		private void OnProviderViewDoubleClick(object sender, EventArgs e)
		{
			try
			{
				InsertIntoDataSource();
				ClearDefaultMonitoringTable();
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		private void OnDataSourceViewDoubleClick(object sender, EventArgs e)
		{
			try
			{
				// remove only root items but not the child items, therefore check the level of the
				// focused item. The DoubleClick may hit on node or child element.
				int level = 0;
				_dataSourceView.GetFocusedNode(out level);
				if (level == 0)
				{
					RemoveFromDataSource();
					ClearDefaultMonitoringTable();
				}
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		private void OnButtonAddAllClick(object sender, EventArgs e)
		{
			try
			{
				SystemInstances.FrameForm.Cursor = Cursors.WaitCursor;
				InsertAllIntoDataSource();
				UpdateDataSourceItems();
				ClearDefaultMonitoringTable();
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				SystemInstances.FrameForm.Cursor = Cursors.Default;
			}
		}

		private void OnButtonAddClick(object sender, EventArgs e)
		{
			try
			{
				SystemInstances.FrameForm.Cursor = Cursors.WaitCursor;
				InsertIntoDataSource();
				ClearDefaultMonitoringTable();
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				SystemInstances.FrameForm.Cursor = Cursors.Default;
			}
		}

		private void OnButtonRemoveClick(object sender, EventArgs e)
		{
			try
			{
				SystemInstances.FrameForm.Cursor = Cursors.WaitCursor;
				RemoveFromDataSource();
				ClearDefaultMonitoringTable();
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				SystemInstances.FrameForm.Cursor = Cursors.Default;
			}
		}

		private void OnButtonRemoveAllClick(object sender, EventArgs e)
		{
			try
			{
				SystemInstances.FrameForm.Cursor = Cursors.WaitCursor;
				RemoveAllFromDataSource();
				UpdateDataSourceItems();
				ClearDefaultMonitoringTable();
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				SystemInstances.FrameForm.Cursor = Cursors.Default;
			}
		}

		private void OnStructuredViewChanged(object sender, EventArgs e)
		{
			try
			{
				UpdateProviderItems();
				UpdateDataSourceItems();
				ClearDefaultMonitoringTable();
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}
		#endregion event handler

		#region special part of default monitoring - begin
		private void ClearDefaultMonitoringTable()
		{
			_defMonTable = null;
		}

		private IDataSourceItem[] GetAllItems(IDataSourceSelection selection)
		{
			ArrayList alItems = new ArrayList();
			IDataSourceItem[] itemsRoot = selection.GetItems(true);
			foreach (IDataSourceItem itemRoot in itemsRoot)
			{
				GetAllItemsRec(itemRoot, alItems);
			}

			IDataSourceItem[] itemsAll = new IDataSourceItem[alItems.Count];
			alItems.CopyTo(itemsAll);
			return itemsAll;
		}

		private void GetAllItemsRec(IDataSourceItem itemRoot, ArrayList al)
		{
			al.Add(itemRoot);

			IDataSourceItem[] items = itemRoot.GetItems();
			foreach (IDataSourceItem item in items)
			{
				this.GetAllItemsRec(item, al);
			}
		}

		private void SetDefaultMonitoringAll(bool bSet, IDataSourceSelection selection)
		{
			IDataSourceItem[] items = GetAllItems(selection);
			foreach(IDataSourceItem item in items)
			{
				if ((item is IVariableDataSourceItem) && item.HasAttribute("MonitorByDefault"))
				{
					item.RemoveAttribute("MonitorByDefault");
					if (bSet)
					{
						item.AddAttribute("MonitorByDefault", "true");
					}
					else
					{
						item.AddAttribute("MonitorByDefault", "false");
					}
				}
			}
		}

		private void SetDefaultMonitoringPart(IDataSourceSelection selection, IDataSourceItem[] items)
		{
			foreach(IDataSourceItem item in items)
			{
				IDataSourceItem toChange = FindSelectionItem(item, selection);
				if (toChange != null)
				{
					toChange.RemoveAttribute("MonitorByDefault");
					toChange.AddAttribute("MonitorByDefault", "true");
				}
			}
		}

		private IDataSourceItem RootSelectionItem
		{
			get
			{
				if (_dataSourceModel.Sentinel.ChildCount == 1 && _dataSourceModel.Sentinel.GetChild(0) is DataSourceItemNode)
				{
					DataSourceItemNode node = (DataSourceItemNode)_dataSourceModel.Sentinel.GetChild(0);
					return node.Item;
				}
				return null;
			}
		}
		#endregion special part of default monitoring - end

		#region toolbar click handler
		private void OnRebindClick(object sender, EventArgs e)
		{
			try
			{
				RebindDialogHelper helper = new RebindDialogHelper(_parentEditor.ProjectHandle, _parentEditor.ObjectGuid);

				Point point = PointToScreen(new Point(this._providerRebindButton.ButtonBounds.Left, this._providerRebindButton.ButtonBounds.Top));
				if (helper.ShowModal(point + new Size(10,10)) == DialogResult.OK)
				{
					// get meta obj.
					IMetaObject metaObj = _parentEditor.GetObjectToModify();
					if (metaObj != null)
					{
						// get the data source oject.
						IDataSourceObject dso = (IDataSourceObject) metaObj.Object;
						// update provider with result from re-binding dialog
						dso.Provider = helper.Result;

						LoadDataSourceObject();
						UpdateValidSelectionItems();

						//Clear LanguageModel cache of current object because variables could have changed
						SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(_parentEditor.ProjectHandle, _parentEditor.ObjectGuid);
					}
				}
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		private void OnRefreshClick(object sender, EventArgs e)
		{
			try
			{
				// get meta obj.
				IMetaObject metaObj = _parentEditor.GetObjectToRead();
				// get the data source oject.
				IDataSourceObject dso = (IDataSourceObject) metaObj.Object;
				IDataSourceProvider provider = dso.Provider;

				if (provider is IComplexRefreshProvider)
				{
					IComplexRefreshProvider crProvider = ((IComplexRefreshProvider)provider);

					object tag = null;
					string stError;
					if (crProvider.BeforeRefreshing(out tag, out stError))
					{
						this.UpdateProviderItems(true, tag);
						this.UpdateValidSelectionItems();
					}
					else if (stError != null)
					{
						throw new Exception(stError);
					}
				}
				else
				{
					UpdateProviderItems();
					UpdateValidSelectionItems();
				}
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		private void OnUpdateByDefaultButtonClick(object sender, EventArgs e)
		{
			try
			{
				if (RootSelectionItem != null)
				{
					if (_defMonTable == null)
					{
						// create a new one for every root item
						_defMonTable = new DefaultMonitoringTable(RootSelectionItem);
					}

					// get modifiable object
					IMetaObject metaObj = _parentEditor.GetObjectToModify();
					if (metaObj != null && metaObj.IsToModify) 
					{
						try
						{
							this.Cursor = Cursors.WaitCursor;

							// get data source oject
							IDataSourceObject dso = (IDataSourceObject) metaObj.Object;
							IDataSourceSelection selection = dso.Selection;
							switch (_defMonTable.WhatTodo)
							{
								case DefaultMonitoringTable.Todo.SetAll:
									SetDefaultMonitoringAll(true, selection);
									_defMonTable.WhatTodo = DefaultMonitoringTable.Todo.ResetAll;
									break;
								case DefaultMonitoringTable.Todo.ResetAll:
									SetDefaultMonitoringAll(false, selection);
									_defMonTable.WhatTodo = DefaultMonitoringTable.Todo.SetToTable;
									break;
								case DefaultMonitoringTable.Todo.SetToTable:
									SetDefaultMonitoringPart(selection, _defMonTable.DefaultMonitoringActiveItems);
									_defMonTable = null;
									break;
							}
						}
						finally
						{
							this.Cursor = Cursors.Default;
						}
						UpdateDataSourceItems();
					}
				}
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}
		#endregion

		private class DefaultMonitoringTable
		{
			public enum Todo {SetAll, ResetAll, SetToTable};
			private Todo _todo;
			private IDataSourceItem[] _defaultMonitoringItems; //current items with attribute DefaultMonitoring==TRUE

			public DefaultMonitoringTable(IDataSourceItem root)
			{
				if (root == null)
					throw new ArgumentNullException("root");
				bool bAllDefaultMonitoring = true;
				FillTable(root, out bAllDefaultMonitoring);
				if (bAllDefaultMonitoring)
					_todo = Todo.ResetAll;
				else
					_todo = Todo.SetAll;
			}

			private void FillTable(IDataSourceItem root, out bool bAllActive)
			{
				bAllActive = true;
				ArrayList al = new ArrayList();
				FillTableRec(root, al, ref bAllActive);
				_defaultMonitoringItems = new IDataSourceItem[al.Count];
				al.CopyTo(_defaultMonitoringItems);
			}

			private void FillTableRec(IDataSourceItem root, ArrayList listToFill, ref bool bAllActive)
			{
				if (root is IVariableDataSourceItem)
				{
					if (root.HasAttribute("MonitorByDefault") && string.Compare(root.GetAttributeValue("MonitorByDefault"), "true", StringComparison.OrdinalIgnoreCase)==0)
					{
						listToFill.Add(root);
					}
					else
					{
						bAllActive = false;
					}
				}
				IDataSourceItem[] items = root.GetItems();
				foreach(IDataSourceItem item in items)
				{
					FillTableRec(item, listToFill, ref bAllActive);
				}
			}

			public IDataSourceItem[] DefaultMonitoringActiveItems
			{
				get{return _defaultMonitoringItems;}
			}

			public Todo WhatTodo
			{
				get
				{
					return _todo;
				}
				set
				{
					_todo = value;
				}
			}
		}
	}
}
