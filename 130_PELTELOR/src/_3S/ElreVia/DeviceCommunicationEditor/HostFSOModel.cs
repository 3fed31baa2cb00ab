#region Using directives

using System;
using System.IO;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using System.Diagnostics;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// The underlying model to display the Host FileSystemObjects (e.g. in HostService Dialog).
	/// </summary>
	public class HostFSOModel : AbstractTreeTableModel
	{
		#region Construction

		/// <summary>
		/// Constructor.
		/// </summary>
		public HostFSOModel()
		{
			// The three columns must stay in this order, because the nodes read cells by
			// COLIDX_NAME 0, COLIDX_SIZE 1 and COLIDX_CHANGEDATE 2.
			string stColumnNameFile = Strings.FileName;
			string stColumnNameFileSize = Strings.Size;
			string stColumnNameChangeDate = Strings.Modified;
			
			// add columns
			this.UnderlyingModel.AddColumn(stColumnNameFile, System.Windows.Forms.HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, IconTextBoxTreeTableViewEditor.TextBox, true);
			this.UnderlyingModel.AddColumn(stColumnNameFileSize, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			this.UnderlyingModel.AddColumn(stColumnNameChangeDate, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
				
			// go in an empty directory
			this.CurrentFolder = string.Empty;
		}
		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the current host folder.<br/>
		/// The empty string shows the root folders of this host.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">If value is <c>null</c>.</exception>	
		public string CurrentFolder
		{
			get
			{
				return _stCurrentFolder;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				
				_stCurrentFolder = value;
				
				// Every assignment re-reads the folder, even when the value is unchanged. The
				// empty string lists the logical drives instead of a folder.
				this.Refill();
			}
		}
		#endregion
		#region Methods

		/// <summary>
		/// Refills this model.
		/// </summary>
		private void Refill()
		{
			// clear
			this.UnderlyingModel.ClearRootNodes();
			
			// refill
			if (_stCurrentFolder.Length > 0)
			{
				// not the root folders (drives), read the content of _stCurrentPath
				
				string stLevelUp;
				// change up?
				if (PathEquals(Path.GetPathRoot(_stCurrentFolder), _stCurrentFolder))
					stLevelUp = string.Empty;
				else
					stLevelUp = Path.GetDirectoryName(_stCurrentFolder);
				// At a drive root the level-up node leads back to the drive list. "C:\" is its own
				// root, so the target is the empty string, while "C:\a\b" goes up to "C:\a".
				DirectoryLevelUpNode node = new DirectoryLevelUpNode(stLevelUp);
				// Added before the listing is read, so it stays reachable even when reading the
				// folder fails.
				this.UnderlyingModel.AddRootNode(node);

				try
				{
					// Both lists are read before any node is added, so a failure in either leaves
					// only the level-up node. Directories are then listed ahead of files.
					string[] stDirectories = Directory.GetDirectories(_stCurrentFolder);
					string[] stFiles = Directory.GetFiles(_stCurrentFolder);
						
					// add files to view
					if (stDirectories != null)
					{
						foreach (string strDir in stDirectories)
						{
							DirectoryNode fsNode = new DirectoryNode(strDir, this);
							this.UnderlyingModel.AddRootNode(fsNode);
						}
					}

					if (stFiles != null)
					{
						foreach (string strFile in stFiles)
						{
							FileNode fsNode = new FileNode(strFile, this);
							this.UnderlyingModel.AddRootNode(fsNode);
						}
					}
				}
				catch (Exception e)
				{
					SystemInstances.Engine.MessageService.Error(e.Message);
				}		
			}
			else
			{
				// show drives
				try
				{
					string[] stDrives = Environment.GetLogicalDrives();

					if (stDrives != null)
					{
						foreach (string strDrive in stDrives)
						{
							DriveNode fsNode = new DriveNode(strDrive);
							this.UnderlyingModel.AddRootNode(fsNode);
						}
					}
				}
				catch (Exception e)
				{
					SystemInstances.Engine.MessageService.Error(e.Message);
				}		
			}
		}

		/// <summary>
		/// Determines whether this path is the same.
		/// </summary>
		/// <param name="stPath1">The path1 to compare.</param>
		/// <param name="stPath2">The path2 to compare.</param>
		private static bool PathEquals(string stPath1, string stPath2)
		{
			// Only separators are normalized, so "C:/" equals "C:\". The comparison is ordinal, so
			// letter case and a trailing separator still make paths differ.
			Debug.Assert(stPath1 != null);
			Debug.Assert(stPath2 != null);
			
			stPath1 = stPath1.Replace('/', '\\');
			stPath2 = stPath2.Replace('/', '\\');

			return stPath1 == stPath2;
		} 

		#endregion
        #region fields
		/// <summary>
		/// Specifies the current host folder.
		/// </summary>
		string _stCurrentFolder;

        #endregion
	}
}
