/*
 * Builds the table model for the missing-license dialog: three read-only columns, with the name in
 * bold followed by company and description, and one root row per required license. Each row is a
 * leaf node that returns the license's fields by column index and rejects edits and child access.
 * The order of the AddColumn calls must match the node's COLIDX constants, because the view asks
 * for values by position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using PELTELOR.ElreVia.CodeMeter.Properties;
using PELTELOR.ElreVia.Controls.Controls;


namespace PELTELOR.ElreVia.CodeMeter
{
    /// <summary>
    /// List of missing licenses as tree table model.
    /// </summary>
    internal class MissingLicenseTreeTableModel : AbstractTreeTableModel
    {
        internal MissingLicenseTreeTableModel(IEnumerable<RequiredLicenseInfo> missingLicenses)
        {
            // Column 0 uses the bold renderer defined below; columns 1 and 2 share the normal
            // string renderer.
            UnderlyingModel.AddColumn(Resources.ColumnName, System.Windows.Forms.HorizontalAlignment.Left,
                new BoldLabelTreeTableViewRenderer(), TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Resources.ColumnCompany, System.Windows.Forms.HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Resources.ColumnDescription, System.Windows.Forms.HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            
            // A null sequence leaves a table with columns but no rows; a null element throws
            // ArgumentNullException from the node constructor.
            if (missingLicenses != null)
            {
                foreach(RequiredLicenseInfo missingLicense in missingLicenses)
                {
                    // Rows follow the sequence's order, and duplicate entries become separate
                    // rows.
                    UnderlyingModel.AddRootNode(new MissingLicenseTreeTableNode(missingLicense));
                }
            }
        }
    }

    /// <summary>
    /// Node in the missing license tree table.
    /// Row data: name, company and description of missing license
    /// </summary>
    internal class MissingLicenseTreeTableNode : ITreeTableNode
    {
        #region ITreeTable

        public int ChildCount
        {
            get{ return 0;}
        }
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="nIndex"/> does not exist.
        /// </exception>
        public ITreeTableNode GetChild(int nIndex)
        {
            throw new ArgumentOutOfRangeException("nIndex");
        }
        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }
        public object GetValue(int nColumnIndex)
        {
            // Values come straight from the license with no NA fallback, so a null field reaches
            // the renderer as null; an index of 3 or more throws.
            switch(nColumnIndex)
            {
                case COLIDX_NAME: return _missingLicense.Name;
                case COLIDX_COMPANY: return _missingLicense.Company;
                case COLIDX_DESCRIPTION: return _missingLicense.Description;
                default: throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }
        public bool HasChildren
        {
            get{ return false; }
        }
        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }
        public ITreeTableNode Parent
        {
            get{ return null; }
        }
        /// <exception cref="System.InvalidOperationException">
        /// Always thrown because this node is read-only.
        /// </exception>
        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("This node is read-only.");
        }
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="nIndex1"/> does not exist.
        /// </exception>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            // A leaf has no children, so any pair of indices throws, naming the first index.
            throw new ArgumentOutOfRangeException("nIndex1");
        }

        #endregion

        #region constructor

    	/// <param name="missingLicense"> the missing license info</param>
        internal MissingLicenseTreeTableNode(RequiredLicenseInfo missingLicense)
        {
			// This check lets GetValue read _missingLicense without null tests.
			if(missingLicense == null)
			{
				throw new ArgumentNullException("missingLicense");
			}

			this._missingLicense = missingLicense;
		}

		#endregion

        /// <summary>
        /// These must stay in the same order as the columns added in the model constructor: name,
        /// company, description.
        /// </summary>
        private const int COLIDX_NAME = 0;
        private const int COLIDX_COMPANY = 1;
        private const int COLIDX_DESCRIPTION = 2;

        #region variables

        private RequiredLicenseInfo _missingLicense;

		#endregion
	}

    internal class BoldLabelTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        internal BoldLabelTreeTableViewRenderer()
            : base(false)
        { }
        
        /// <summary>
        /// Returns Bold for every cell this renderer draws, whatever the node or column.
        /// </summary>
        protected override System.Drawing.FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
        {
            return System.Drawing.FontStyle.Bold;
        }
    }
}
