using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
using System.Drawing;
using System.Collections.Generic;
using Microsoft.Win32;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.ObjectCommands
{
	/// <summary>
	/// Add object dialog. Currently, it is derived from <see cref="System.Windows.Forms.Form"/>, but this
	/// may be changed in later ElreVia versions. Therefore, you <b>must not</b> call methods or properties
	/// (event handlers) of <see cref="System.Windows.Forms.Form"/>, you may only use members of this class.
	/// </summary>
	public partial class AddObjectDialog : Form, IHasAssociatedOnlineHelpTopic
	{
		/// <summary>
		/// Decides how OnLoad finds a parent. When true, a factory is listed only if the selected
		/// object itself accepts it, or if nothing non-folder is selected. When false, ancestors of
		/// the selected object are also searched, and a parentless object is the last resort.
		/// </summary>
		private bool _bInvokedFromContextMenu;
		private bool _bCompletelyInitialized = false;
		private ValidObjectTypeDelegate _filter;
		private string _stDefaultName;
		private ISVNode _selectedNode;
		private System.Windows.Forms.ListView _listView;
		private System.Windows.Forms.Panel _wizardPanel;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.TextBox _descriptionTextBox;
		private System.Windows.Forms.Button _openButton;
		private System.Windows.Forms.ImageList _imageList;
		private System.Windows.Forms.Label _pleaseSelectLabel;
		private System.Windows.Forms.ColumnHeader _header;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Stays Guid.Empty until an object is created; callers read Guid.Empty as nothing added.
		/// </summary>
		private Guid _objectGuid = Guid.Empty;

		public AddObjectDialog()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// <para>Initialize the dialog for a <i>context menu invocation</i>.</para>
		/// <para>
		/// A context menu invocation is given if ...
		/// <list type="bullet">
		/// 	<item>either the <i>"Add Object ..."</i> menu item is opened via the <i>"Edit/Structure > Project > Project Structureview"</i> context menu,</item>
		/// 	<item>or the <i>"Add Object ..."</i> menu item is opened via the <i>"Edit/Structure > Project Structure"</i> menu with a variable selected in the Project Structureview.</item>
		/// </list>
		/// </para>
		/// </summary>
		/// <param name="selectedNode">The 'source' structured view node to use as the 'target' of the new object.</param>
		/// <param name="stDialogTitle">Specify a custom dialog title, or specify <c>null</c> to show the default dialog title.</param>
		/// <param name="stDefaultName">Specify a custom default name, or specify <c>null</c> to use the default name provided by the object manager.</param>
		/// <param name="filter">An optional filter provided by the caller which is used when populating the list view dynamically.</param>
		public void Initialize(string stDialogTitle, ISVNode selectedNode, string stDefaultName, ValidObjectTypeDelegate filter)
		{
			// A node given here replaces the project's current selection in OnLoad.
			_selectedNode = selectedNode;
			_filter = filter;
			_stDefaultName = stDefaultName;
			// A null title keeps the title applied from resources by InitializeComponent.
			if (stDialogTitle != null)
			{
				Text = stDialogTitle;
			}
			// This overload always counts as a context menu invocation, so OnLoad never searches
			// parent objects for a fitting target.
			_bInvokedFromContextMenu = true;
		}

		/// <param name="bInvokedFromContextMenu"><c>true</c>, if the dialog for a <i>context menu invocation</i> should be initialized; <c>false</c>, otherwise.</param>
		public void Initialize(bool bInvokedFromContextMenu)
		{
			// Clears what the other overload may have set, so OnLoad uses the project's selection,
			// lists every factory and takes the factory's base name.
			_bInvokedFromContextMenu = bInvokedFromContextMenu;
			_selectedNode = null;
			_filter = null;
			_stDefaultName = null;
		}

		/// <returns>The object GUID associated with the created object, or <see cref="Guid.Empty"/> if the user has aborted the dialog.</returns>
		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

		/// <summary>
		/// <para>Has the new object (including any relationships) been <i>completely</i> initialized?</para>
		/// <para>
		/// In the case of <see cref="PELTELOR.ElreVia.ObjectCommands.AddObjectCommand"/> commands being executed <i>interactively</i>, this property is always set to <c>false</c> since the
		/// command is responsible for ensuring a uniform procedure when adding new objects via both context menus and the menu bar.
		/// In this case, the new object has <i>not</i> been completely initialized yet, and will be edited as soon as the invoking command has completed.
		/// </para>
		/// <para>
		/// Otherwise (in the case of batch invocation), the new object has already been edited completely in this dialog, so this property is set to <c>true</c>.
		/// </para>
		/// </summary>
		public bool CompletelyInitialized
		{
			get
			{
				return _bCompletelyInitialized;
			}
		}

		/// <summary>
		/// <see cref="System.Windows.Forms.Form.Dispose"/> override which ensures that all resources allocated by this dialog are released properly.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			// The wizard page is its factory's, which shows it again next time: it is not disposed here.
			if (disposing && _wizardPanel.Controls.Count > 0 && _wizardPanel.Controls[0] != _pleaseSelectLabel)
				_wizardPanel.Controls.Clear();
			base.Dispose(disposing);
		}

		/// <summary>
		/// <see cref="System.Windows.Forms.Form.OnLoad"/> override which opens the page.
		/// </summary>
		protected override void OnLoad(System.EventArgs e)
		{
			try
			{
				base.OnLoad (e);
				// The finally block restores the cursor even if enumerating factories throws.
				Cursor = Cursors.WaitCursor;

				IProject project = SystemInstances.Engine.Projects.PrimaryProject;
				Debug.Assert (project != null);

				ISVNode selectedNonFolderSVNode = null;
				IMetaObject selectedNonFolderMetaObject = null;
				ISVNode[] selectedNodes = null;
				if (_selectedNode != null)
				{
					selectedNodes = new ISVNode[] {_selectedNode};
				}
				else
				{
					selectedNodes = project.SelectedSVNodes;
				}

				// Only a single selection yields a parent. With zero or several selected nodes,
				// only factories that accept a missing parent are listed, each without a node.
				if (selectedNodes != null && selectedNodes.Length == 1)
				{
					selectedNonFolderSVNode = selectedNodes[0];
					// Skips folder nodes up to the nearest non-folder ancestor. If every ancestor
					// is a folder, nonFolderNode ends as null and the selection is treated as having no parent
					// object.
					ISVNode nonFolderNode = selectedNonFolderSVNode;
					for (
						;
						nonFolderNode != null && nonFolderNode.IsFolder;
						nonFolderNode = nonFolderNode.Parent) {}
					if (nonFolderNode != null)
					{
						selectedNonFolderMetaObject = SystemInstances.ObjectMgr.GetObjectToRead (nonFolderNode.ProjectHandle, nonFolderNode.ObjectGuid);
					}
				}

				IObjectFactoryManager om = SystemInstances.ObjectMgr.ObjectFactoryManager;
				IObjectFactory[] validFactories = om.Factories;
				ListViewItem itemToSelect = null;
				foreach (IObjectFactory factory in validFactories)
				{
					bool bGotValidParent = false;
					ISVNode selectedNode = null;
					try
					{
						// Note: Since accessing ObjectFactory.WizardPage may throw TypeLoadExceptions,
						// we now check for WizardPage being null separately. We can't just check for
						// exceptions being thrown by WizardPage access, because the TypeLoadException
						// is also thrown here in a try-catch block and we don't want to eat it. Very
						// unsatisfying, I know.
						if (selectedNonFolderMetaObject != null)
						{
							// check if the structured view node itself is a valid drop target
							if (CheckObjectRelationships (project.Handle, selectedNonFolderMetaObject, factory))
							{
								// A null filter admits every object type.
								if (_filter == null || _filter (factory.ObjectType))
								{
									bGotValidParent = true;
									selectedNode = selectedNonFolderSVNode;
								}
							}
							else
							{
								// Menu bar invocation: follow ParentObjectGuid upward and take the
								// first ancestor that accepts this factory.
								if (!_bInvokedFromContextMenu)
								{
									// find the first parent sv node supporting objects of type 'factory'
									Guid parentGuid = selectedNonFolderMetaObject.ParentObjectGuid;
									// Guid.Empty is the parent GUID of a top-level object, so the
									// walk ends there.
									while (parentGuid != Guid.Empty)
									{
										IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, parentGuid);
										Debug.Assert (mo != null);

										if ( CheckObjectRelationships (project.Handle, mo, factory) )
										{
											bGotValidParent = true;
											selectedNode = selectedNonFolderSVNode.StructuredView.GetNode (mo.ObjectGuid);
											break;
										}
			
										parentGuid = mo.ParentObjectGuid;
									}
									// No ancestor accepted, so fall back to creating the object
									// without a parent. A null node records that on the list item.
									if (!bGotValidParent && CheckObjectRelationships(project.Handle, null, factory))
									{
										bGotValidParent = true;
										selectedNode = null;
									}
								}
							}
						}
						else
						{
							if (CheckObjectRelationships(project.Handle, null, factory) && (_filter == null || _filter (factory.ObjectType)))
							{
								bGotValidParent = true;
								// A selected folder, or a folder chain without an object, is still
								// kept as the item's node. Its NonFolderParentSVNode is then null.
								selectedNode = selectedNodes != null && selectedNodes.Length == 1 ? selectedNodes[0] : null;
							}
						}
					}
					catch (TypeLoadException)
					{
						// can't use this factory
					}

					// Factories without a wizard page are never listed, because the page is what
					// the dialog shows for the selected type.
					if (bGotValidParent && factory.WizardPage != null)
					{
						// Icon and item are paired by position: each item takes the index of the
						// image just added.
						_imageList.Images.Add ( (Icon) factory.SmallIcon);
						ListViewItem item = new ListViewItem(factory.Name);
						item.Tag = new ObjectTypeItem(factory, selectedNode);
						item.ImageIndex = _imageList.Images.Count - 1;
						// The state image index is capped at 14. For example, the 20th listed item
						// gets 14 and not 19.
						item.StateImageIndex = Math.Min(_imageList.Images.Count - 1, 14);
						_listView.Items.Add(item);

						// The factory whose type GUID matches the stored option is preselected. If
						// several match, the last one listed wins.
						Guid g = TypeGuidAttribute.FromObject(factory).Guid;
						if (g == OptionsHelper.SelectedObjectFactory)
							itemToSelect = item;
					}
				}

				// Selecting an item raises SelectedIndexChanged, which loads that factory's wizard
				// page and proposes a name.
				if (itemToSelect != null)
				{
					// select the last selected item
					itemToSelect.Selected = true;
					// A width of -1 sizes the column to its longest item, so it has to be set
					// after all items are added.
					_listView.Columns[0].Width = -1;
				}
				else if (_listView.Items.Count > 0)
				{
					// select the first item in the list
					_listView.Items[0].Selected = true;
					_listView.Columns[0].Width = -1;
				}
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Folder types fit anywhere, and any type fits under a folder object. Otherwise the parent
		/// must accept the child and the factory must accept the parent. A null parent means the
		/// object has no parent, and only the factory-side test runs. The relationship checker of
		/// IObjectManager13 is used when the object manager provides it.
		/// </summary>
		private static bool CheckObjectRelationships(int projectHandle, IMetaObject parentMetaObject, IObjectFactory factory)
		{
			Debug.Assert (factory != null);

			if (typeof(IFolderObject).IsAssignableFrom(factory.ObjectType))
			{
				return true;
			}

			if (parentMetaObject != null && typeof(IFolderObject).IsAssignableFrom(parentMetaObject.Object.GetType()))
			{
				return true;
			}

			// Starts true and each test is combined with &&, so one refusal rejects the type and
			// skips the later tests.
			bool isValid = true;

			if (parentMetaObject != null)
			{
				if (SystemInstances.ObjectMgr is IObjectManager13)
				{
					isValid = isValid && ((IObjectManager13) SystemInstances.ObjectMgr).ObjectRelationshipChecker.AcceptsChildObject(projectHandle,
						parentMetaObject.Object, factory.ObjectType, factory.EmbeddedObjectTypes
						);
				}
				else
				{
					isValid = isValid && parentMetaObject.Object.AcceptsChildObject(factory.ObjectType);
				}
			}

			IObject parentObject = (parentMetaObject != null) ? parentMetaObject.Object : null;
			if (SystemInstances.ObjectMgr is IObjectManager13)
			{
				isValid = isValid && ((IObjectManager13) SystemInstances.ObjectMgr).ObjectRelationshipChecker.AcceptsParentObject (projectHandle, factory, parentObject);
			}
			else
			{
				isValid = isValid && factory.AcceptsParentObject (parentObject);
			}
			return isValid;
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddObjectDialog));
			this._listView = new System.Windows.Forms.ListView();
			this._header = new System.Windows.Forms.ColumnHeader();
			this._imageList = new System.Windows.Forms.ImageList( this.components );
			this._wizardPanel = new System.Windows.Forms.Panel();
			this._pleaseSelectLabel = new System.Windows.Forms.Label();
			this._cancelButton = new System.Windows.Forms.Button();
			this._openButton = new System.Windows.Forms.Button();
			this._descriptionTextBox = new System.Windows.Forms.TextBox();
			this._wizardPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _listView
			// 
			this._listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this._header});
			this._listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._listView.HideSelection = false;
			resources.ApplyResources(this._listView, "_listView");
			this._listView.MultiSelect = false;
			this._listView.Name = "_listView";
			this._listView.SmallImageList = this._imageList;
			this._listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this._listView.UseCompatibleStateImageBehavior = false;
			this._listView.View = System.Windows.Forms.View.Details;
			this._listView.SelectedIndexChanged += new System.EventHandler(this.OnListViewSelectedIndexChanged);
			// 
			// _imageList
			// 
			this._imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			resources.ApplyResources(this._imageList, "_imageList");
			this._imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// _wizardPanel
			// 
			this._wizardPanel.Controls.Add(this._pleaseSelectLabel);
			resources.ApplyResources(this._wizardPanel, "_wizardPanel");
			this._wizardPanel.Name = "_wizardPanel";
			// 
			// _pleaseSelectLabel
			// 
			resources.ApplyResources(this._pleaseSelectLabel, "_pleaseSelectLabel");
			this._pleaseSelectLabel.Name = "_pleaseSelectLabel";
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			// 
			// _openButton
			// 
			resources.ApplyResources(this._openButton, "_openButton");
			this._openButton.Name = "_openButton";
			this._openButton.Click += new System.EventHandler(this.OnOpenClick);
			// 
			// _descriptionTextBox
			// 
			resources.ApplyResources(this._descriptionTextBox, "_descriptionTextBox");
			this._descriptionTextBox.Name = "_descriptionTextBox";
			this._descriptionTextBox.ReadOnly = true;
			// 
			// AddObjectDialog
			// 
			this.AcceptButton = this._openButton;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._descriptionTextBox);
			this.Controls.Add(this._openButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._wizardPanel);
			this.Controls.Add(this._listView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddObjectDialog";
			this.ShowInTaskbar = false;
			this._wizardPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#region Event handlers

		/// <summary>
		/// Change the visible object set options page every time a different item is selected.
		/// Replaces the helper page and displays the resulting wizard page.
		/// </summary>
		private void OnListViewSelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The panel holds only one control at a time; GetOnlineHelpUrl relies on that by
			// reading Controls[0].
			_wizardPanel.Controls.Clear();

			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			Debug.Assert (project != null);
			// Also runs when the selection is cleared, for example between deselecting one item
			// and selecting the next. The placeholder is then shown and Open is disabled.
			if (_listView.SelectedItems.Count > 0)
			{
				ListViewItem item = _listView.SelectedItems[0];

				// Activate the wizard page for the selected item
				ObjectTypeItem objectTypeItem = (ObjectTypeItem) item.Tag;
				Debug.Assert (objectTypeItem != null);
				IObjectFactory factory = objectTypeItem.Factory;
				Debug.Assert (factory != null);
				
				IObjectFactory3 factory3 = factory as IObjectFactory3;
				Control newPage;
				if (factory3 != null)
				{
					// Guid.Empty stands for no non-folder parent: the item has no node, or only
					// folders lie above it.
					newPage = factory3.GetWizardPage (project.Handle, objectTypeItem.NonFolderParentSVNode != null ? objectTypeItem.NonFolderParentSVNode.ObjectGuid : Guid.Empty);
				}
				else
				{
					newPage = factory.WizardPage;
				}
				_wizardPanel.Controls.Add(newPage);
				
				// Default object name on new page
				string stBaseName = this._stDefaultName;
				// An empty custom name counts as none. The fallback is the factory's
				// ObjectBaseName, then its display name.
				if (string.IsNullOrEmpty (stBaseName))
				{
					stBaseName = factory.ObjectBaseName != null ? factory.ObjectBaseName : factory.Name;
				}
				
				Guid objectGuid;
				// The name is recomputed on every selection change, so switching types replaces
				// whatever was typed into the earlier page.
				factory.ObjectNameControl.Text = SystemInstances.ObjectMgr.GetUniqueName(project.Handle, objectTypeItem.NonFolderParentSVNode != null ? objectTypeItem.NonFolderParentSVNode.ObjectGuid : Guid.Empty, factory.Namespace, stBaseName, out objectGuid);
				_descriptionTextBox.Text = factory.Description;
				this._openButton.Enabled = true;
			}
			else
			{
				// Controls.Clear only removes the label from the panel without disposing it, so it
				// can be added again.
				_wizardPanel.Controls.Add(_pleaseSelectLabel);
				_descriptionTextBox.Text = string.Empty;
				this._openButton.Enabled = false;
			}
		}

		/// <summary>
		/// We are opened or closed, and do the appropriate processing.
		/// </summary>
		private void OnOpenClick(object sender, System.EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// Both buttons are disabled while the object is created, and the finally block
				// re-enables them even if DoAddObject throws. The dialog closes with OK once the
				// object was added. (The Open button carries no DialogResult: Mono closes a modal
				// form as soon as a button sets it, before this handler runs.)
				this._openButton.Enabled = this._cancelButton.Enabled = false;

				DoAddObject();
			}
			finally
			{
				this._openButton.Enabled = this._cancelButton.Enabled = true;
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Creates the object of the selected type below the item's node. On success the factory is
		/// remembered for the next time; on failure the error is shown and the dialog stays open.
		/// </summary>
		private void DoAddObject()
		{
			if (_listView.SelectedItems.Count == 0)
			{
				this.DialogResult = DialogResult.None;
				return;
			}
			ObjectTypeItem objectTypeItem = (ObjectTypeItem) _listView.SelectedItems[0].Tag;
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			Control wizardPage = _wizardPanel.Controls.Count > 0 && _wizardPanel.Controls[0] != _pleaseSelectLabel ? _wizardPanel.Controls[0] : null;
			try
			{
				_objectGuid = ObjectCommandHelper.AddObject (project.Handle, objectTypeItem.Factory, wizardPage, objectTypeItem.ParentSVNode);
				OptionsHelper.SelectedObjectFactory = TypeGuidAttribute.FromObject (objectTypeItem.Factory).Guid;
				this.DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				_objectGuid = Guid.Empty;
				this.DialogResult = DialogResult.None;
				SystemInstances.Engine.MessageService.Error (ex.Message);
			}
		}

		#endregion

		#region IHasAssociatedOnlineHelpTopic implementation

		/// <summary>
		/// Reimplemented method which provides a PLC-specific topic identifiers for dynamic on-line help using a Index.HHK index file.
		/// </summary>
		/// <returns>A topic identifier to be used as a dynamic on-line help search string, or <c>null</c> if either not applicable or directed to another URL.</returns>
		public string GetOnlineHelpKeyword()
		{
			// No keyword; help is routed through GetOnlineHelpUrl.
			return null;
		}

		/// <summary>
		/// Reimplemented method which directs a HTML help window to open the dialog's associated help topic.
		/// </summary>
		/// <returns>A custom help file URL in the form of file.chm::/name.html, or <c>null</c> if the context-sensitive help of the wizard page has been shown.</returns>
		public string GetOnlineHelpUrl()
		{
			IOnlineHelpService onlineHelp = (IOnlineHelpService) ComponentManager.Singleton.CreateInstance (GUID_ONLINEHELPSERVICE);
			Debug.Assert (onlineHelp != null);

			// A wizard page with its own help shows it, and null is returned so the default topic
			// is not opened as well.
			if (this._wizardPanel.Controls.Count > 0
				&& onlineHelp.HasContextSensitiveHelp (this._wizardPanel.Controls[0], true))
			{
				onlineHelp.ShowContextSensitiveHelp (this._wizardPanel.Controls[0]);
				return null;
			}

			return "core.ObjectCommands.Objects.chm::/add_object.htm";
		}

		private static readonly Guid GUID_ONLINEHELPSERVICE = new Guid ("{EF0330CE-5108-4f66-BA7A-100F9D4AF87D}");

		#endregion
	}

	/// <summary>
	/// Holds an <see cref="PELTELOR.ElreVia.Core.Objects.IObjectFactory"/> together with the structured view node to use as parent of the new object.
	/// </summary>
	internal class ObjectTypeItem
	{
		private IObjectFactory _factory;
		private ISVNode _parentSVNode;

		public ObjectTypeItem (IObjectFactory factory, ISVNode parentSVNode)
		{
			// The factory is required; a null node means the new object gets no parent.
			if (factory == null)
			{
				throw new ArgumentNullException ("factory");
			}

			_factory = factory;
			_parentSVNode = parentSVNode;
		}

		public IObjectFactory Factory
		{
			get { return _factory; }
		}

		public ISVNode ParentSVNode
		{
			get { return _parentSVNode; }
		}

		public ISVNode NonFolderParentSVNode
		{
			get
			{
				// Same folder-skipping walk as in OnLoad. The result is null at top level or under
				// folders only.
				ISVNode nonFolderNode = _parentSVNode;
				for (; nonFolderNode != null && nonFolderNode.IsFolder; nonFolderNode = nonFolderNode.Parent);
				return nonFolderNode;
			}
		}
	}
}
