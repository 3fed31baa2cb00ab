/*
 * Shows a FlagsProvider's flags as a flat, editable tree table. Reload wraps the provider in a new
 * FlagsTreeModel and expands it, and edits then go through the model's nodes. Before any edit
 * starts, the provider's GetWriteCopy is asked, and a false answer cancels the edit. Column widths
 * are refit whenever the table is resized.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Summary description for FlagsControl.
	/// </summary>
	public class FlagsControl : System.Windows.Forms.UserControl
	{
		public FlagsControl()
		{
			
			InitializeComponent();
		}

        #region Properties

        public FlagsProvider Provider
        {
            get
            {
                return _provider;
            }
            set
            {
                _provider = value;
            }
        }

        /// <summary>
        /// Read-only also turns the text grey; clearing it sets the text colour to black.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return _flagsTreeTableView.ReadOnly;
            }
            set
            {
                _flagsTreeTableView.ReadOnly = value;
                if (value)
                {
                    _flagsTreeTableView.ForeColor = SystemColors.GrayText;
                }
                else
                {
                    _flagsTreeTableView.ForeColor = Color.Black;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Needs a model from an earlier Reload with a non-null Provider; until then Model is null.
        /// </summary>
        public void InvalidateModel()
        {
            this.Model.Invalidate();
        }
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

        public void Reload()
        {
            // The assert fires only in debug builds; in release, a missing provider makes Reload
            // do nothing and keep the old model.
            Debug.Assert(this.Provider != null);
            if (this.Provider != null)
            {
                try
                {
                    // BeginUpdate and EndUpdate bracket the model swap and expansion, and finally
                    // guarantees EndUpdate even if building the model throws.
                    _flagsTreeTableView.BeginUpdate();
                    _flagsTreeTableView.Model = new FlagsTreeModel(this.Provider);
                    _flagsTreeTableView.ExpandAll();
                }
                finally
                {
                    _flagsTreeTableView.EndUpdate();
                }
            }
        }

        public void AdjustColumnWidths(bool bAll)
        {
            _flagsTreeTableView.FitToControl(true, !bAll, bAll);
        }
        
        #endregion

        #region Events

        /// <summary>
        /// Provider is dereferenced without a null check, so it must be set before the user can
        /// start an edit.
        /// </summary>
        private void OnParametersTreeBeforeEdit(object sender, TreeTableViewEditEventArgs e)
        {
            Debug.Assert(this.Provider != null);
            if (!this.Provider.GetWriteCopy())
            {
                e.Cancel = true;
                return;
            }
        }

        private void OnSizeChanged(object sender, System.EventArgs e)
        {
            if (sender == _flagsTreeTableView)
            {
                this.AdjustColumnWidths(true);
            }        
        }
        #endregion

        #region members

        public FlagsTreeModel Model
        {
            get
            {
                return _flagsTreeTableView.Model as FlagsTreeModel;
            }
        }


        #endregion
        #region Component Designer generated code

		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FlagsControl));
            this._flagsTreeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.SuspendLayout();
            // 
            // _flagsTreeTableView
            // 
            resources.ApplyResources(this._flagsTreeTableView, "_flagsTreeTableView");
            this._flagsTreeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._flagsTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._flagsTreeTableView.DoNotShrinkColumnsAutomatically = false;
            this._flagsTreeTableView.GridLines = true;
            this._flagsTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
            this._flagsTreeTableView.HideSelection = false;
            this._flagsTreeTableView.ImmediateEdit = true;
            this._flagsTreeTableView.Indent = 20;
            this._flagsTreeTableView.KeepColumnWidthsAdjusted = false;
            this._flagsTreeTableView.Model = null;
            this._flagsTreeTableView.MultiSelect = false;
            this._flagsTreeTableView.Name = "_flagsTreeTableView";
            this._flagsTreeTableView.OpenEditOnDblClk = true;
            this._flagsTreeTableView.ReadOnly = false;
            this._flagsTreeTableView.Scrollable = true;
            this._flagsTreeTableView.ShowLines = true;
            this._flagsTreeTableView.ShowPlusMinus = false;
            this._flagsTreeTableView.ShowRootLines = false;
            this._flagsTreeTableView.SizeChanged += new System.EventHandler(this.OnSizeChanged);
            this._flagsTreeTableView.BeforeEdit += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler(this.OnParametersTreeBeforeEdit);
            // 
            // FlagsControl
            // 
            this.Controls.Add(this._flagsTreeTableView);
            this.Name = "FlagsControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }
		#endregion

        #region members

        private TreeTableView _flagsTreeTableView;

        private FlagsProvider _provider = null;

        private System.ComponentModel.Container components = null;
        #endregion

    }
}
