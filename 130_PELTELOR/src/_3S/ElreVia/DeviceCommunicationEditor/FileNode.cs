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
	/// Represents a filesystem file node.
	/// </summary>
    class FileNode : AbstractFSONode
	{
		private FileInfo _fileInfo;
		private Exception _exception;
		private HostFSOModel _model;
        #region Construction

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="stPath">Fully qualified path.</param>
		public FileNode(string stPath, HostFSOModel model) : base(stPath)
		{
			// determine file informations
			try
			{
				// FileInfo rejects malformed paths. The exception is kept and shown as "<message>"
				// in the size and date cells instead of failing the whole listing.
				_fileInfo = new FileInfo(stPath);
				_model = model;
			}
			catch (Exception e)
			{
				_exception = e;
			}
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
                    return new IconLabelTreeTableViewCellData(GetImage(), Path.GetFileName(Name));

				case COLIDX_SIZE	:
					// The constructor sets either _fileInfo or _exception, so the final branch is
					// not expected to run.
					if (_fileInfo != null)
						return GetFileSizeText(_fileInfo.Length);
					else
					{
						if (_exception != null)
							return string.Format("<{0}>", _exception.Message);
						else
						{
							System.Diagnostics.Debug.Fail(string.Empty);
							return string.Empty;
						}
					}

				case COLIDX_CHANGEDATE:
					// Date and time use the short formats of the current culture.
					if (_fileInfo != null)
						return string.Format("{0} {1}", _fileInfo.LastWriteTime.ToShortDateString(), _fileInfo.LastWriteTime.ToShortTimeString());
					else
					{
						if (_exception != null)
							return string.Format("<{0}>", _exception.Message);
						else
						{
							System.Diagnostics.Debug.Fail(string.Empty);
							return string.Empty;
						}
					}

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
		public override void SetValue(int nColumnIndex, object value)
        {
            if (nColumnIndex == COLIDX_NAME)
            {
                try
                {
                    string stNameNew = (string)((IconLabelTreeTableViewCellData)value).Label;
                    // The edited label replaces only the last segment, so renaming "C:\a\x.txt" to
                    // "y.txt" moves it to "C:\a\y.txt".
                    string stFullNameNew = Path.Combine(Path.GetDirectoryName(Name), stNameNew);

                    File.Move(_stName, stFullNameNew);
                    // The stored path changes only after the move succeeded. On failure the node
                    // keeps its old path, and the error is shown instead of thrown.
                    _stName = stFullNameNew;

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
		/// Creates the event args for the change of this node.
		/// </summary>
		private TreeTableModelEventArgs CreateEventArgs()
		{
			return new TreeTableModelEventArgs(null, -1, this);
		}

		/// <summary>
		/// Gets the file size in B, KB, MB or GB.
		/// </summary>
		/// <param name="nFileSize">File size.</param>
		/// <returns>File size in B, KB, MB or GB.</returns>
		private string GetFileSizeText(long nFileSize)
		{
			// The thresholds are powers of 1024. For example, 1536 bytes passes 1.5 and 1536 to
			// KB_Pattern, and 1073741824 bytes falls into the GB branch. All divisors stay within
			// int range.
			if (nFileSize < 1024)
				return string.Format(Strings.B_Pattern, nFileSize);
			else if (nFileSize < 1024*1024)
				return string.Format(Strings.KB_Pattern, (float)nFileSize/1024, nFileSize);
			else if (nFileSize < 1024*1024*1024)
				return string.Format(Strings.MB_Pattern, (float)nFileSize/(1024*1024), nFileSize);
			else
				return string.Format(Strings.GB_Pattern, (float)nFileSize/(1024*1024*1024), nFileSize);
		}
        #endregion
	}
}
