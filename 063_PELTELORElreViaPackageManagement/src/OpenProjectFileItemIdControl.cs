/*
 * Shows a list of integer file item ids in a list box, preselects one, and returns the user's
 * choice as a nullable int.
 */
#region Using Directives

using PELTELOR.ElreVia.Controls;
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Messages;
using System.ComponentModel;
using System.Windows.Forms;

#endregion

namespace PELTELOR.ElreVia.PackageManagement
{
    public class OpenProjectFileItemIdControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox _lbIds;

        /// <summary>
        /// Ids are stored as strings, so the preselected id is found by matching its ToString text;
        /// an id not in the list leaves nothing selected, and any exception while selecting is
        /// ignored.
        /// </summary>
        public OpenProjectFileItemIdControl(List<int> availableIds, object selectedId)
        {
            InitializeComponent();
            foreach (int id in availableIds)
            {
                _lbIds.Items.Add(id.ToString());
            }

            try
            {
                if (selectedId != null)
                {
                    var foundItem = _lbIds.Items.IndexOf(selectedId.ToString());
                    if (foundItem > -1)
                    {
                        _lbIds.SetSelected(foundItem, true);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns null when nothing is selected; otherwise parses the selected string back to an
        /// int.
        /// </summary>
        public int? GetSelectedId()
        {
            int? selectedId = null;
            if (_lbIds.SelectedItem == null)
            {
                selectedId = null;
            }
            else
            {
                selectedId = int.Parse(_lbIds.SelectedItem.ToString());
            }
            return selectedId;
        }

        /// <summary>
        /// Disposes the designer components container before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region private methodes


        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OpenProjectFileItemIdControl));
            this._lbIds = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            //
            // _lbIds
            //
            resources.ApplyResources(this._lbIds, "_lbIds");
            this._lbIds.FormattingEnabled = true;
            this._lbIds.Name = "_lbIds";
            //
            // OpenProjectFileItemIdControl
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._lbIds);
            this.Name = "OpenProjectFileItemIdControl";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
