#region Using directives

using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.CommonIcons;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;


#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Represents the level up node for the filesystem on any host.
	/// </summary>
	class DirectoryLevelUpNode : AbstractFSONode
	{
		/// <summary>
		/// Loaded once for all instances when the type is first used. A failure here throws
		/// TypeInitializationException on every later use of the type.
		/// </summary>
		static readonly Image IMAGE_LEVELUP = Bitmap.FromHicon(SystemInstances.Engine.ResourceManager.GetIcon(typeof(DirectoryLevelUpNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.LevelUpSmall.ico").Handle);

        #region Construction

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="stPath"></param>
		public DirectoryLevelUpNode(string stPath) : base(stPath)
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
                    // Name holds where the node leads: the parent folder, or the empty string for
                    // the drive list. The label is always "..".
                    return new IconLabelTreeTableViewCellData(IMAGE_LEVELUP, ".."); //$NON-NLS-1$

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
            // Every column is read-only, so SetValue always throws.
            return false;
        }


		/// <summary>
		/// Sets the value of the cell.
		/// </summary>
		/// <param name="nColumnIndex">Index of the column.</param>
		/// <param name="value">Value of the cell.</param>
		/// <exception cref="System.InvalidOperationException">Always thrown, because object is read-only.</exception>
        public override void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException(Strings.NodeIsReadOnly);
        }
        #endregion
	}
}
