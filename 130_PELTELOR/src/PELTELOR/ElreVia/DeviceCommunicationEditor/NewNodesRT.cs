using System;
using System.Drawing;
using System.IO;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.CommonIcons;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	#region Directory
	/// <summary>
	/// A node for a directory-entry of the runtime file system.
	/// </summary>
	internal class DirectoryNodeRT : AbstractRTFSNode
	{
		/// <summary>
		/// Loaded once and shared by every directory node.
		/// </summary>
		private static readonly Image IMAGE_FOLDER = FileTransferHelper.GetImageFromCommonIcon(CommonIconNames.FOLDER_SMALL);

		private RuntimeRFSModel _model;


		/// <summary>
		/// Constructor for a directory-node
		/// </summary>
		/// <param name="destination">the directory path</param>
		/// <param name="model">the RuntimeFileSystemModel, into the node belongs</param>
		public DirectoryNodeRT(String destination, RuntimeRFSModel model)
			: base(destination)
		{
			_model = model;
		}

		/// <see cref="ITreeTableNode.GetValue"/>
		public override Object GetValue(Int32 nColumnIndex)
		{
			// Directory rows show only a name; size, date and any unknown column stay empty.
			switch (nColumnIndex)
			{
				case RuntimeRFSModel.NAME:
					return new IconLabelTreeTableViewCellData(IMAGE_FOLDER, _stDestination);
				case RuntimeRFSModel.SIZE:
				case RuntimeRFSModel.DATEMODIFIED:
				default:
					return String.Empty;
			}
		}
		/// <see cref="ITreeTableNode.SetValue"/>
		public override void SetValue(Int32 nColumnIndex, Object value)
		{
			
			// Only if the name is modified 
			if (nColumnIndex == RuntimeRFSModel.NAME)
			{
				// Only the name column can be edited; any other column index throws
				// ArgumentException.
				String oldValue = _stDestination;
				try
				{
					// This must be built before _stDestination is overwritten below, or the old
					// and new paths would be the same. Path.Combine joins with a backslash, which
					// is turned into '/', so "a" and "b" give "a/b".
					oldValue = Path.Combine(_model.CurrentPath, _stDestination).Replace("\\", "/");
					// If value is not an IconLabelTreeTableViewCellData, the cast throws and
					// _stDestination keeps its old name.
					_stDestination = (String)((IconLabelTreeTableViewCellData)value).Label;
					String newValue = Path.Combine(_model.CurrentPath, _stDestination).Replace("\\", "/");
					_model.RaiseValueChangedDirSync(oldValue, newValue);
				}
				catch (Exception e)
				{
					// Failures such as a bad cast, or invalid path characters rejected by
					// Path.Combine, are shown as a message rather than thrown to the tree table.
					SystemInstances.Engine.MessageService.Error(e.Message);
				}
				
			}
			else
				throw new ArgumentException();
		}

		/// <summary>
		/// internal help-method, to create the right arguments for "ValueChanged".
		/// </summary>
		/// <returns>the arguments</returns>
		TreeTableModelEventArgs CreateEventArgs()
		{
            return new TreeTableModelEventArgs(null, -1, this);
		}
	}
	#endregion

	#region File
	/// <summary>
	/// A node for a file-entry of the runtime file system.
	/// </summary>
	internal class FileNodeRT : AbstractRTFSNode
	{
		private RuntimeRFSModel _model;


		/// <summary>
		/// Constructor for a file-node
		/// </summary>
		/// <param name="destination">the file path</param>
		/// <param name="model">the RuntimeFileSystemModel, into the node belongs</param>
		public FileNodeRT(String destination, RuntimeRFSModel model)
			: base(destination)
		{
			_model = model;
		}

		/// <see cref="ITreeTableNode.GetValue"/>
		public override Object GetValue(Int32 nColumnIndex)
		{

			switch (nColumnIndex)
			{
				case RuntimeRFSModel.NAME:
					return new IconLabelTreeTableViewCellData(GetImage(), _entryInfo.Name);
				case RuntimeRFSModel.SIZE:
                    String text = _entryInfo.GetFileSize();
					return text;
				case RuntimeRFSModel.DATEMODIFIED:
					return _entryInfo.LastModification;
				default:
					return String.Empty;
			}
		}
		/// <see cref="ITreeTableNode.SetValue"/>
		public override void SetValue(Int32 nColumnIndex, Object value)
		{

			// Only if the name is modified
			if (nColumnIndex == RuntimeRFSModel.NAME)
			{
				String oldValue = _stDestination;
				try
				{
					// The old path is built from _entryInfo.Name, not from _stDestination.
					oldValue = Path.Combine(_model.CurrentPath, _entryInfo.Name).Replace("\\", "/");
					String name = (String)((IconLabelTreeTableViewCellData)value).Label;
					// The new name is only passed on in the event. _entryInfo is not changed, so
					// the name column keeps showing the old name.
					String newValue = Path.Combine(_model.CurrentPath, name).Replace("\\", "/");
					_model.RaiseValueChangedDirSync(oldValue, newValue);
				}
				catch (Exception e)
				{
					SystemInstances.Engine.MessageService.Error(e.Message);
				}
				
			}
			else
				throw new ArgumentException();
		}

		/// <summary>
		/// internal help-method, to create the right arguments for "ValueChanged".
		/// </summary>
		/// <returns>the arguments</returns>
		TreeTableModelEventArgs CreateEventArgs()
		{
            return new TreeTableModelEventArgs(null, -1, this);
		}
	}
	#endregion

	#region Refresh
	/// <summary>
	/// A node for a refresh-item of the runtime file system.
	/// </summary>
	internal class RefreshNodeRT : AbstractRTFSNode
	{
		/// <summary>
		/// Constructor for a refresh-node
		/// </summary>
		public RefreshNodeRT()
			: base(String.Empty)
		{
		}

		/// <see cref="ITreeTableNode.GetValue"/>
		public override Object GetValue(Int32 nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case RuntimeRFSModel.NAME:
					// There is no icon; the row only shows the refresh prompt.
					return new IconLabelTreeTableViewCellData(null, Strings.UpDownloadRefreshListMessage);
				case RuntimeRFSModel.SIZE:
					return String.Empty;
				case RuntimeRFSModel.DATEMODIFIED:
					return String.Empty;
				default:
					return String.Empty;
			}
		}

		/// <see cref="ITreeTableNode.SetValue"/>
		public override void SetValue(Int32 nColumnIndex, Object value)
		{
			// Refresh rows cannot be edited in any column.
			throw new ArgumentException();
		}

		/// <see cref="ITreeTableNode.IsEditable"/>
		public Boolean IsEditable(Int32 nColumnIndex)
		{
			return false;
		}
	}
	#endregion
}
