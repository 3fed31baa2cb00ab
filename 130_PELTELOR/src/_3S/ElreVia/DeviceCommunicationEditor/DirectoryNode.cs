#region Using directives

using System;
using System.IO;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.CommonIcons;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Represents a filesystem directory node.
	/// </summary>
	class DirectoryNode : AbstractFSONode
	{
		private HostFSOModel _model;

        #region Construction
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="stPath">Fully qualified path.</param>
		public DirectoryNode(string stPath, HostFSOModel model) : base(stPath)
		{
			_model = model;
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
                    // Shows only the last path segment, so "C:\a\b" appears as "b".
                    return new IconLabelTreeTableViewCellData(GetImage(), Path.GetFileName(Name));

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
            return nColumnIndex == COLIDX_NAME;
        }


		/// <summary>
		/// Sets the value of the cell.
		/// </summary>
		/// <param name="nColumnIndex">Index of the column.</param>
		/// <param name="value">Value of the cell.</param>
		/// <exception cref="System.InvalidOperationException">If value could not be changed</exception>
        public override void SetValue(int nColumnIndex, object value)
        {
            if (nColumnIndex == COLIDX_NAME)
            {
                try
                {
                    string stNameNew = (string)((IconLabelTreeTableViewCellData)value).Label;
                    // The edited label replaces only the last segment, so renaming "C:\a\old" to
                    // "new" moves it to "C:\a\new".
                    string stFullNameNew = Path.Combine(Path.GetDirectoryName(Name), stNameNew);

                    Directory.Move(_stName, stFullNameNew);
                    // The stored path changes only after the move succeeded. On failure the node
                    // keeps its old path, and the error is shown instead of thrown.
                    _stName = stFullNameNew;

                    // Notifies the view through the owning model so that the row is redrawn with
                    // the new name.
                    _model.RaiseChanged(this.CreateEventArgs());
                }
                catch (Exception e)
                {
                    SystemInstances.Engine.MessageService.Error(e.Message);
                }
            }
            else
            {
                throw new InvalidOperationException(Strings.ColumnIsReadOnly);
            }
        }
        #endregion
        #region private Methods
		/// <summary>
		/// Creates the event args for changing this node.
		/// </summary>
		private TreeTableModelEventArgs CreateEventArgs()
		{
            return new TreeTableModelEventArgs(null, -1, this);
		}
        #endregion
    }
}
