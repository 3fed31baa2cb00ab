#region Using directives

using System;
using PELTELOR.ElreVia.Controls.Controls;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Represents node for a logical drive attached to this host.
	/// </summary>
	class DriveNode : AbstractFSONode
	{
        #region Construction
        /// <summary>
        /// constructor for this node
        /// </summary>
        /// <param name="stPath"></param>
        public DriveNode(string stPath)
            : base(stPath)
        {
        }
        #endregion
        #region public Methods
        /// <summary>
        /// Gets the value of the cell.
        /// </summary>
        /// <param name="nColumnIndex">Index of the column.</param>
        /// <returns>Value of the cell.</returns>
        public override object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLIDX_NAME:
                    // Shows the drive string unchanged, as returned by
                    // Environment.GetLogicalDrives, for example "C:\".
                    return new IconLabelTreeTableViewCellData(GetImage(), Name);

                case COLIDX_SIZE:
                    return string.Empty;

                case COLIDX_CHANGEDATE:
                    return string.Empty;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Specifies whether the value of the specified column is editable.
        /// </summary>
        /// <param name="nColumnIndex">Index of the column.</param>
        /// <returns>
        /// <c>true</c> if value is editable; otherwise <c>false</c></returns>
        public override bool IsEditable(int nColumnIndex)
        {
            // Drives cannot be renamed here, so SetValue always throws.
            return false;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="nColumnIndex">Index of the column.</param>
        /// <param name="value">The value.</param>
        public override void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException(Strings.NodeIsReadOnly);
        } 
        #endregion
	}
}
