using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// A user control to display the loaded visualization extensions.
	/// </summary>
	public class AvailableExtensionsControl : System.Windows.Forms.UserControl
	{
		TreeTableView _treeTableView;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		bool _bLoaded;
		Profiles.ProfileProperties _properties;
		IVisualElementIdentification[] _selectedElements;

		/// <summary>
		/// Initializes a new instance of the <see cref="AvailableExtensionsControl"/> class.
		/// </summary>
		/// <param name="properties">The properties.</param>
		public AvailableExtensionsControl(Profiles.ProfileProperties properties)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			_properties = properties;
		}

		/// <summary>
		/// Clean up any resources being used.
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AvailableExtensionsControl));
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this.SuspendLayout();
			// 
			// _treeTableView
			// 
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._treeTableView.HideSelection = true;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = true;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = false;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = true;
			this._treeTableView.ShowPlusMinus = true;
			this._treeTableView.ShowRootLines = true;
			this._treeTableView.SelectionChanged += new System.EventHandler(this._treeTableView_SelectionChanged);
			// 
			// AvailableExtensionsControl
			// 
			this.Controls.Add(this._treeTableView);
			this.Name = "AvailableExtensionsControl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Raises the <see cref="Control.Load"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		/// <summary>
		/// Reloads the content.
		/// </summary>
		/// <param name="profile">The profile to which the extensions shall be applied.</param>
		/// <param name="parent">The parent.</param>
		/// <param name="activeExtensions">The active extensions.</param>
		public void ReloadContent(Profiles.IVisualizationProfile profile, Control parent, Profiles.IVisualizationProfile[] activeExtensions)
		{
			try
			{
				// The wait cursor is set on the parent; the finally block restores the default
				// cursor even if the update throws.
				parent.Cursor = Cursors.WaitCursor;
				UpdateContent(!_bLoaded, profile, activeExtensions);
			}
			finally
			{
				parent.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Resets the load ability.
		/// </summary>
		/// <remarks>Call this method when new extensions or extension-libraries have been added for <em>this</em> profile.</remarks>
		public void ResetLoad()
		{
			_bLoaded = false;
		}

		/// <summary>
		/// Updates the content.
		/// </summary>
		/// <param name="bReadIn">if set to <c>true</c> [read in].</param>
		/// <param name="profile">The profile to which the extensions shall be applied.</param>
		/// <param name="activeExtensions">The active extensions.</param>
		void UpdateContent(bool bReadIn, Profiles.IVisualizationProfile profile, Profiles.IVisualizationProfile[] activeExtensions)
		{
			// Fill the tree with Extensions
			Profiles.IVisualizationProfile[] extensions = Profiles.VisualProfileManager.Singleton.AvailableExtensions;
			List<Profiles.IVisualizationProfile> filteredExtensions = new List<Profiles.IVisualizationProfile>();
			// Every available extension has its Active flag cleared and recomputed from
			// activeExtensions. These are the shared objects from the profile manager, so flags
			// from a previously shown profile do not carry over.
			foreach (Profiles.IVisualizationProfile profile_loc in extensions)
			{
			    // Each available extension must implement IVisualizationExtension, or this cast
			    // throws InvalidCastException.
			    Profiles.IVisualizationExtension extension_loc = (Profiles.IVisualizationExtension)profile_loc;

                // reset the Active flag in the extension
			    extension_loc.Active = false;
                // then set it back if it is active
				if (activeExtensions != null)
				{
					// if the extension is in the list of active extensions, the Active flag is also set
					foreach (Profiles.IVisualizationProfile ext in activeExtensions)
					{
						Profiles.IVisualizationExtension activeExtension = (Profiles.IVisualizationExtension)ext;
						// Matches by IsEqual, not by reference, so equal extension objects from
						// another source still count as active.
						if (((Profiles.VisualizationProfile)activeExtension).IsEqual((Profiles.VisualizationProfile)extension_loc))
							extension_loc.Active = true;
					}
				}
                // filter the extensions by version compatibility
				if (profile is Profiles.IVisualizationProfile3 && ((Profiles.IVisualizationProfile3)profile).IsInterfaceVersionCompatible(extension_loc))
				    filteredExtensions.Add(extension_loc);
			}

			// Sorts with the default comparer of the element type, so the order depends on how the
			// extensions compare themselves.
			filteredExtensions.Sort();

			// Hides the control when nothing is compatible. A profile that does not implement
			// IVisualizationProfile3 never yields any extension.
			this.Visible = filteredExtensions.Count > 0;

			// A new model is built on each call, and the cached selection is dropped because it
			// referred to nodes of the old model.
			_treeTableView.Model = new ExtensionElementsModel(filteredExtensions.ToArray(), _properties);
			_selectedElements = null;
			_treeTableView.ExpandAll();
		}

		IVisualElementIdentification[] SelectedElements
		{
			// we need to ask the TreeTable, so lazy accessed
			get
			{
				// Built lazily from the tree's selection. The cache is cleared on SelectionChanged
				// and when the model is replaced. Only element nodes are included, not hierarchy
				// or sub element nodes.
				if (_selectedElements == null)
				{
					// make a copy of the indices that are selected
					List<IVisualElementIdentification> usedElements = new List<IVisualElementIdentification>();
					for (int i = 0; i < _treeTableView.SelectedNodes.Count; i++)
					{
						TreeTableViewNode node = _treeTableView.SelectedNodes[i];
						AvailableElementNode iteratingTreeTableNode = (AvailableElementNode)_treeTableView.GetModelNode(node);
						if (iteratingTreeTableNode.ElementNode)
							usedElements.Add(iteratingTreeTableNode.Element);
					}
					_selectedElements = usedElements.ToArray();
				}
				return _selectedElements;
			}
		}

		private void _treeTableView_SelectionChanged(object sender, EventArgs e)
		{
			// Invalidates the cached selection so the next read rebuilds it.
			_selectedElements = null;
		}
	}
}
