using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VersionCompatibilityManager;
using PELTELOR.ElreVia.VisualObject;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualStyles
{
	/// <summary>
	/// Expected call order is NewVersionAvailable, then Initialize, then Save or Cancel. Save
	/// writes the chosen style versions into every visual manager of the primary project.
	/// </summary>
	public class VersionSelectionControl : UserControl, IVersionSelectionControl
	{
		private System.ComponentModel.IContainer components;
		private Label _noteLabel;
		private TreeTableView _treeTableView;
		private Label label1;

		// cached update information evaluated by method NewVersionAvailable
		List<UpdateInformation> _updateInformationList = new List<UpdateInformation>();

		public VersionSelectionControl()
		{
			InitializeComponent();
		}

		#region IVersionSelectionControl Members

		/// <summary>
		/// Determines whether new versions of visualization styles are available.
		/// </summary>
		/// <param name="bAutomaticCheck"><em>true</em>, if there was no user action triggering this function, <em>false</em>, if user specifically asked for an update.</param>
		/// <returns><em>true</em>, if any updates are known to the system, <em>false</em> otherwise.</returns>
		public bool NewVersionAvailable(bool bAutomaticCheck)
		{
			// Cache result to be used immediatly after in Initialize method
			_updateInformationList = GetStyles();

			// GetStyles returns null when the project has no visual managers, and an empty list
			// when none uses an outdated style.
			return (_updateInformationList != null && _updateInformationList.Count > 0);
		}

		/// <summary>
		/// Initializes the control's data with a version check.
		/// </summary>
		public void Initialize()
		{
			// Reuses the list cached by NewVersionAvailable and recomputes only if it is missing
			// or empty.
			if (_updateInformationList == null || _updateInformationList.Count == 0)
			{
				_updateInformationList = GetStyles();
			}

			// With a null list no model is set, and SetAllItemsToNewestVersion then returns null.
			if(_updateInformationList != null)
			{
				_treeTableView.Model = new PromptUpdateModel(_updateInformationList);
				_noteLabel.Text = string.Format(Resources.Strings.VersionSelectionControlDescription, Resources.Strings.UpdateAction);
			}
		}

		/// <summary>
		/// Applies the values selected in the control.
		/// </summary>
		public void Save()
		{
			if (_updateInformationList != null && _updateInformationList.Count > 0)
			{
				// Copy any control state into the data object
				foreach(TreeTableViewNode node in _treeTableView.Nodes)
				{
					// Pending edits in the update action column must be committed before
					// SelectedUpdateVersion is read below.
					node.EndEdit(PromptUpdateModel.COLIDX_UPDATEACTION, false);
				}

                var mapOldStyleNametoNewStyleName = new Dictionary<string, string>();
				foreach (var current in _updateInformationList)
				{
					// Prepare a lookup table by old style name
					if(current.SelectedUpdateVersion != null)
					{
                        // Entries with a null SelectedUpdateVersion are skipped, so their managers
                        // keep the old style.
                        mapOldStyleNametoNewStyleName[current.StyleIdent.DisplayName] = DisplayNameHelper.BuildDisplayName(
						    current.StyleIdent.Name, current.StyleIdent.Company, current.SelectedUpdateVersion);
					}
				}

				if (mapOldStyleNametoNewStyleName.Count > 0)
				{
					foreach (var visuMgrObject in GetVisualManagerObjectList())
					{
						var viewSettings = visuMgrObject.ViewSettings as IVisualManagerViewSettings5;
                        if (viewSettings != null && viewSettings.VisualizationStyle != null)
						{
                            if (mapOldStyleNametoNewStyleName.ContainsKey(viewSettings.VisualizationStyle))
							{
								IMetaObject metaObject = null;
								// The listed objects were read-only copies, so a writable one is
								// fetched. The finally block hands it back through SetObject even
								// if the change below throws.
								try
								{
									metaObject = SystemInstances.ObjectMgr.GetObjectToModify(visuMgrObject.MetaObject.ProjectHandle, visuMgrObject.MetaObject.ObjectGuid);
									var visuMgr = metaObject.Object as IVisualManagerObject;
									var viewSettingsToModify = (IVisualManagerViewSettings5)visuMgr.ViewSettings;
                                    // Looked up again through the writable copy, not the read-only
                                    // settings checked above.
                                    var stNewStyleName = mapOldStyleNametoNewStyleName[viewSettingsToModify.VisualizationStyle];
                                    viewSettingsToModify.VisualizationStyle = stNewStyleName;
								}
								finally
								{
									if (metaObject != null && metaObject.IsToModify)
										SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Cleans up and restores old settings.
		/// </summary>
		public void Cancel()
		{
		}

		/// <summary>
		/// Determines whether any item in the UI needs to be changed and does so if needed. Returns a list of changed items or <em>null</em>,
		/// if no item was changed.
		/// </summary>
		/// <returns>List of changed items or <em>null</em>, if no item was changed.</returns>
		public Dictionary<string, string> SetAllItemsToNewestVersion()
		{
			Dictionary<string, string> changedItems = new Dictionary<string, string>();

			// Returns null both when there is no model and when nothing changed.
			if (_treeTableView.Model == null)
				return null;

			for (int i = 0; i < _treeTableView.Model.Sentinel.ChildCount; i++)
			{
				// The as-cast skips the PromptUpdateDummyNode that the model adds for an empty
				// list.
				var node = _treeTableView.Model.Sentinel.GetChild(i) as PromptUpdateNode;
				if (node != null)
				{
					var current = (System.Version)node.GetValue(PromptUpdateModel.COLIDX_CURRENTVERSION);
					var recommended = (System.Version)node.GetValue(PromptUpdateModel.COLIDX_RECOMMENDED_VERSION);

					// Version overloads != to compare values, not references.
					if (current != recommended)
					{
						if(node.SetNewestVersion())
						{
							changedItems.Add(node.GetValue(PromptUpdateModel.COLIDX_STYLE) + ": " + current.ToString(), recommended.ToString());
						}
					}
				}
			}

			return (changedItems.Count > 0) ? changedItems : null;
		}

		#endregion

		private string GetStyleKey(IVisualizationStyleIdentification ident)
		{
			// A tab separates name and company, so all versions of one style from one company
			// share a key, for example "Dark\tCo".
			return string.Format("{0}\t{1}", ident.Name, ident.Company);
		}

		/// <summary>
		/// Gets a node list containing all styles matching the current visu manager settings.
		/// </summary>
		/// <returns>Node list of found styles.</returns>
		private List<UpdateInformation> GetStyles()
		{
			List<UpdateInformation> info = new List<UpdateInformation>();

			List<IVisualManagerObject> objectList = GetVisualManagerObjectList();
			if (objectList.Count == 0)
			{
				// Returns null, not an empty list, when the project has no visual managers.
				return null;
			}
			else
			{
				// Create a lookup table by "style name + TAB + company name"
                var mapEntriesByNameCompany = new Dictionary<string, List<IVisualizationStyleIdentification>>();
				foreach (var currentEntry in Repository.Singleton.GetAllStyles())
				{
					List<IVisualizationStyleIdentification> entriesGroup;
                    if (!mapEntriesByNameCompany.TryGetValue(GetStyleKey(currentEntry), out entriesGroup))
					{
						entriesGroup = new List<IVisualizationStyleIdentification>();
						mapEntriesByNameCompany.Add(GetStyleKey(currentEntry), entriesGroup);
					}
					entriesGroup.Add(currentEntry);
				}

				foreach (var currentVisuMan in objectList)
				{
					var viewSettings = currentVisuMan.ViewSettings as IVisualManagerViewSettings5;
                    if (viewSettings != null && viewSettings.VisualizationStyle != null)
					{
                        IVisualizationStyleIdentification currentIdent;
                        // Style names that do not parse as display names are skipped.
                        if (DisplayNameHelper.TryParseDisplayName(viewSettings.VisualizationStyle, out currentIdent))
						{
							List<System.Version> availableUpdateVersions = new List<Version>();
                            List<IVisualizationStyleIdentification> updateStyles;
                            if (mapEntriesByNameCompany.TryGetValue(GetStyleKey(currentIdent), out updateStyles))
							{
								foreach (var thisUpdateStyle in updateStyles)
								{
                                    // Only strictly newer versions are offered.
                                    if ((Version)thisUpdateStyle.Version > (Version)currentIdent.Version)
									{
                                        availableUpdateVersions.Add((Version)thisUpdateStyle.Version);
									}
								}

								if (availableUpdateVersions.Count > 0)
								{
									// Sort update versions ascending
									availableUpdateVersions.Sort();

                                    UpdateInformation newInfo = new UpdateInformation(viewSettings.VisualizationStyle, availableUpdateVersions.ToArray());
									// Several managers using the same style produce only one
									// entry.
									UpdateInformation existingInfo = info.Find(delegate(UpdateInformation temp)
									{
										return temp.StyleIdent.DisplayName == newInfo.StyleIdent.DisplayName;
									});

									if(existingInfo == null)
									{
										info.Add(newInfo);
									}
								}
							}

						}
					}
				}
			}

			return info;
		}

		private List<IVisualManagerObject> GetVisualManagerObjectList()
		{
			List<IVisualManagerObject> visMgrObjects = new List<IVisualManagerObject>();

			// Only the primary project is searched.
			var nProjHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(nProjHandle);
			foreach (Guid curGuid in objectGuids)
			{
				var metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjHandle, curGuid);
				if (typeof(IVisualManagerObject).IsAssignableFrom(metaObjectStub.ObjectType))
				{
					// Objects that fail to load are left out of the list without any message.
					try
					{
						var metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjHandle, curGuid);
						visMgrObjects.Add((IVisualManagerObject)metaObject.Object);
					}
					catch
					{
						// don't add this element to the list
					}
				}
			}

			return visMgrObjects;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VersionSelectionControl));
			this._noteLabel = new Label();
			this._treeTableView = new TreeTableView();
			this.label1 = new Label();
			this.SuspendLayout();
			// 
			// _noteLabel
			// 
			resources.ApplyResources(this._noteLabel, "_noteLabel");
			this._noteLabel.BackColor = System.Drawing.SystemColors.Info;
			this._noteLabel.BorderStyle = BorderStyle.FixedSingle;
			this._noteLabel.ForeColor = System.Drawing.Color.Blue;
			this._noteLabel.Name = "_noteLabel";
			// 
			// _treeTableView
			// 
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BorderStyle = BorderStyle.Fixed3D;
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = false;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = true;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = false;
			this._treeTableView.ShowPlusMinus = false;
			this._treeTableView.ShowRootLines = false;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// VersionSelectionControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this._noteLabel);
			this.Controls.Add(this._treeTableView);
			this.Controls.Add(this.label1);
			this.MinimumSize = new System.Drawing.Size(580, 486);
			this.Name = "VersionSelectionControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}

    [TypeGuid("{A1219DD4-CA62-4f4d-9DDC-4830129EC680}")]
	public class VersionSelectionControlProvider : IVersionSelectionControlProvider
	{
		#region IVersionSelectionControlProvider Members

		/// <summary>
		/// Each call returns a new, uninitialized control.
		/// </summary>
		public UserControl GetControl()
		{
			return new VersionSelectionControl();
		}

		public string ProviderName
		{
			get { return VisualStyles.Resources.Strings.VisualizationStyles; }
		}

		#endregion
	}

	/// <summary>
	/// Helper class carrying information about one settings item.
	/// </summary>
	class UpdateInformation
	{
        internal readonly IVisualizationStyleIdentification StyleIdent;
		
		/// <summary>
		/// New versions are sorted descending
		/// </summary>
		internal readonly Version[] AvailableUpdateVersions;

		/// <summary>
		/// Selected version or null for no update required.
		/// </summary>
		internal Version SelectedUpdateVersion;

		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateInformation"/> class.
		/// </summary>
		/// <param name="stDisplayName">Name of the styles.</param>
		/// <param name="availableUpdateVersions">Version numbers of available updates.</param>
        internal UpdateInformation(string stDisplayName, Version[] availableUpdateVersions)
		{
		    IVisualizationStyleIdentification ident;
            // The result is ignored, and StyleIdent stays null if parsing fails. GetStyles only
            // passes names that already parsed.
            DisplayNameHelper.TryParseDisplayName(stDisplayName, out ident);
		    StyleIdent = ident;

			// Sort versions Descending
			List<Version> temp = new List<Version>();
			// Reverses the input order, so it is descending only if the caller passes it
			// ascending.
			for (int i = availableUpdateVersions.Length - 1; i >= 0; i--)
			{
				temp.Add(availableUpdateVersions[i]);
			}

			AvailableUpdateVersions = temp.ToArray();
		}
	}

	/// <summary>
	/// Model for the VisuMgr update notification window.
	/// </summary>
	class PromptUpdateModel : AbstractTreeTableModel
	{
		/// <summary>
		/// These indexes must match the order of the AddColumn calls in the constructor.
		/// </summary>
		internal const int COLIDX_STYLE = 0;
		internal const int COLIDX_CURRENTVERSION = 1;
		internal const int COLIDX_RECOMMENDED_VERSION = 2;
		internal const int COLIDX_UPDATEACTION = 3;

		/// <summary>
		/// Initializes a new instance of the <see cref="PromptUpdateModel"/> class.
		/// </summary>
		/// <param name="updateList">The update list.</param>
		internal PromptUpdateModel(List<UpdateInformation> updateList)
		{
			UnderlyingModel.AddColumn(Resources.Strings.Style, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Resources.Strings.CurrentVersion, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Resources.Strings.RecommendedVersion, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Resources.Strings.UpdateAction, HorizontalAlignment.Left, GenericCellTreeTableViewRenderer.Generic, GenericCellTreeTableViewEditor.Prompt, true);

			// A null or empty list yields a single PromptUpdateDummyNode instead of no rows.
			if (updateList != null && updateList.Count > 0)
			{
				foreach(var current in updateList)
				{
					UnderlyingModel.AddRootNode(new PromptUpdateNode(this, current));
				}
			}
			else
			{
				UnderlyingModel.AddRootNode(new PromptUpdateDummyNode());
			}
		}
	}
}
