/*
 * Shows the local disk (host side, left) beside the file system of an online device (runtime side,
 * right), with a middle panel of buttons that copy items between them. The host tree is driven by
 * HostFSOModel.CurrentFolder, and its combo lists the logical drives plus the chain of folders
 * down to the current one. The runtime tree is moved with Destination, LevelUpDestination or
 * DropDownDestination and then filled by RefillSync. Every device action brackets its work with
 * SharedConnect and SharedDisconnect on one owner token. Upload copies device items into the host
 * folder and download copies host items to the device; both report through an IProgressCallback
 * and poll asynchronous transfers while pumping window messages. Two flags stop the path combos'
 * change events from re-entering while code rebuilds them, and Initialize must be called before
 * any device action.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using System.Drawing;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.CommonIcons;

using Path = System.IO.Path;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// User control with two TreeTableViews and a sync panel between them; the attribute ties the
	/// page to a topic in a compiled help file.
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("elrevia.chm::/Files.htm")]
	public class UpDownloadPage : System.Windows.Forms.UserControl, IEditorPage, IEditorPageAppearance2, IEditorPageAppearance
	{	
		#region Initialisation
		/// <summary>
		/// Set only by Initialize; every device lookup goes through GetDeviceObject on it, so it
		/// must be set before any runtime action runs.
		/// </summary>
		private DeviceCommunicationEditor _comEditor;
		/// <summary>
		/// Model behind the host tree; its CurrentFolder is both what the tree shows and the base
		/// for host paths in transfers.
		/// </summary>
		private HostFSOModel _modelHost;
		/// <summary>
		/// Model behind the runtime tree; CurrentPath is the device directory used as the target of
		/// downloads and the source of uploads.
		/// </summary>
		private RuntimeRFSModel _modelRuntime;
		private System.Windows.Forms.Panel _hostPanel;
		private Controls.Controls.TreeTableView _hostTreeTableView;
		private System.Windows.Forms.Panel _runtimePanel;
		private Controls.Controls.TreeTableView _runtimeTreeTableView;
		private TD.SandBar.ToolBar _runtimeLocationComboBox;
		private TD.SandBar.LabelItem _runtimeCaptionLabel;
		private TD.SandBar.LabelItem _runtimeLocationLabel;
		private TD.SandBar.ButtonItem _runtimeRefreshButton;
		private System.Windows.Forms.Button _uploadButton;
		private System.Windows.Forms.Button _downloadButton;
		private System.Windows.Forms.Panel _syncPanel;
		/// <summary>
		/// Re-fetched from the online manager at the start of most device actions, and shared with
		/// helpers such as GetDirectoryInfosRT and UploadFileFromRT, which use the field rather
		/// than a parameter.
		/// </summary>
		private IOnlineDevice3 _onlineDevice = null;
		private IDeviceObject _deviceObject = null;
		/// <summary>
		/// Snapshot of the host selection taken in OnHostSelectionChanged and read by the Delete
		/// key handler; it stays null until the first selection change.
		/// </summary>
		private AbstractFSONode[] _hostNodes;
		private TD.SandBar.ButtonItem _deleteRuntimeItemButton;
		/// <summary>
		/// Snapshot of the runtime selection taken in OnRuntimeSelectionChanged and read by the
		/// runtime Delete key handler.
		/// </summary>
		private AbstractRTFSNode[] _runtimeNodes;
		private Panel _messagePanel;
		private Label _messageLabel;
		private TD.SandBar.ComboBoxItem _runtimeComboBox;
		private TD.SandBar.ToolBar _hostToolBar;
		private TD.SandBar.LabelItem _hostCaptionLabel;
		private TD.SandBar.LabelItem _hostLocationLabel;
		private TD.SandBar.ComboBoxItem _hostComboBox;
		private TD.SandBar.ButtonItem buttonItem1;
		private TD.SandBar.ButtonItem _createRuntimeDirectoryButton;
		private TD.SandBar.ButtonItem _deleteHostItemButton;
		private TD.SandBar.ButtonItem _createHostDirectoryButton;
		private TD.SandBar.ButtonItem _hostRefreshButton;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// True while code is rebuilding or selecting in the runtime combo, so the
		/// SelectedValueChanged it raises does not navigate a second time.
		/// </summary>
		private bool _bDuringRuntimePathChange;
		/// <summary>
		/// Same guard for the host combo, set around RefreshDropDownHost and the SelectedItem
		/// assignment in BrowseToSelection.
		/// </summary>
		private bool _bDuringHostPathChange;
        	
		/// <summary>
		/// ANSI import of the shell call that returns an icon handle for a path; GetIconForFile is
		/// its only caller here.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Shell32.dll", EntryPoint="SHGetFileInfo", CharSet=System.Runtime.InteropServices.CharSet.Ansi) ]
		[System.Security.SuppressUnmanagedCodeSecurity]
		private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref PInvoke.SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

		/// <summary>
		/// The combos are seeded before the models exist, and the handlers are attached last, so
		/// seeding raises no navigation.
		/// </summary>
		public UpDownloadPage()
		{
			InitializeComponent();

			InitializeHostCombo();
			InitializeRuntimeCombo();

			_modelHost      = new HostFSOModel();
			// The runtime model is given the view so it can act on the tree while it refills.
			_modelRuntime   = new RuntimeRFSModel( _runtimeTreeTableView );
			_hostTreeTableView.Model    = _modelHost;
			_runtimeTreeTableView.Model = _modelRuntime;

			// Transfer and create buttons start disabled; selection handlers and successful
			// navigation switch them on.
			_downloadButton.Enabled = false;
			_uploadButton.Enabled	= false;
			_createRuntimeDirectoryButton.Enabled = false;
			_createHostDirectoryButton.Enabled = false;
            
			// Stays disabled until a runtime path change succeeds, because choosing a device path
			// needs a connection.
			_runtimeComboBox.ComboBox.Enabled = false;
			// Items are drawn by the handlers below, which show folder icons and indent each
			// level.
			_hostComboBox.ComboBox.DrawMode = DrawMode.OwnerDrawFixed; 
			_hostComboBox.ComboBox.MeasureItem += new MeasureItemEventHandler(this.OnComboBoxMeasureItem);
			_hostComboBox.ComboBox.DrawItem += new DrawItemEventHandler(this.OnHostComboBoxDrawItem);
			_hostComboBox.ComboBox.SelectedValueChanged += new EventHandler(this.OnComboBoxSelectedItemChanged);

			_runtimeComboBox.ComboBox.DrawMode = DrawMode.OwnerDrawFixed;
			_runtimeComboBox.ComboBox.MeasureItem += new MeasureItemEventHandler(this.OnComboBoxMeasureItem);
			_runtimeComboBox.ComboBox.DrawItem += new DrawItemEventHandler(this.OnRuntimeComboBoxDrawItem);
			_runtimeComboBox.ComboBox.SelectedValueChanged += new EventHandler(this.OnRuntimeComboBoxSelectedItemChanged);
		}

		#region RUNTIME COMBO
		/// <summary>
		/// Navigates the runtime tree to the path picked in the combo: it connects, moves the model
		/// to that path, refills it synchronously and then releases the connection.
		/// </summary>
		private void OnRuntimeComboBoxSelectedItemChanged(object sender, EventArgs e)
		{
			_deviceObject = _comEditor.GetDeviceObject( false );
			_onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(_deviceObject.MetaObject.ObjectGuid) as IOnlineDevice3;

			// A wait cursor already showing means another operation is in progress; the combo is
			// then not rebuilt and the panels stay disabled at the end, since UpdateControlStates
			// receives false.
			bool	isPwrRT = true;
			if ( System.Windows.Forms.Cursor.Current == Cursors.WaitCursor )
				isPwrRT = false;

			this.Cursor = Cursors.WaitCursor;

			// RefreshDropDownRuntime sets SelectedIndex, which raises this event again; the flag
			// makes that nested call skip the work.
			if (!_bDuringRuntimePathChange)
			{
				_bDuringRuntimePathChange = true;
				// A fresh object for each call, so this SharedDisconnect releases only the
				// connection this handler took.
				object owner = new object();

				UpdateControlStates( false );
				try
				{
					object	item = _runtimeComboBox.ComboBox.SelectedItem;
					// The combo shows the root as "/", while the model takes an empty string for
					// it.
					string	stPath = item.ToString();
					if ( stPath == "/" )
						stPath = string.Empty;

					if ( isPwrRT )
						RefreshDropDownRuntime( stPath );

					// The model is moved first and then refilled, so RefillSync reads the
					// CurrentPath that DropDownDestination has just set.
					_modelRuntime.DropDownDestination( stPath );

					_onlineDevice.SharedConnect( owner );
					_modelRuntime.RefillSync( _onlineDevice, _modelRuntime.CurrentPath );

					_runtimeComboBox.ComboBox.Enabled = true;
					_createRuntimeDirectoryButton.Enabled = true;
				}
				catch(Exception ce)
				{
					SystemInstances.Engine.MessageService.Error( ce.Message );
					Reset();
				}
				finally
				{
					this.Cursor = Cursors.Default;
					_bDuringRuntimePathChange = false;
					
					// Disconnect errors are ignored so the panels are still re-enabled below.
					try { _onlineDevice.SharedDisconnect( owner ); } catch {}
					UpdateControlStates( isPwrRT );
				}
			}
		}

		/// <summary>
		/// Rebuilds the runtime combo as "/" followed by each prefix of the path, then selects the
		/// deepest one. For "a/b" the items are "/", "a", "a/b" with "a/b" selected; "" gives just
		/// "/" selected at index 0; "/" itself leaves nothing selected (-1).
		/// </summary>
		private void RefreshDropDownRuntime( string currentPath )
		{
			string	pathRoot = "/";			
			object rootObj = pathRoot;
			int	selIndex = -1;
			string item = string.Empty;
			string itemText = string.Empty;
			
			char[] _dirSep = new char[2] {'\\', '/'};
			string[] dirs = currentPath.Split( _dirSep, StringSplitOptions.RemoveEmptyEntries );
			
			_runtimeComboBox.Items.Clear();

			try
			{
				_runtimeComboBox.Items.Add( rootObj );

				if( currentPath != pathRoot )
				{
					for( int i=0; i<dirs.Length; i++ )
					{
						// Path.Combine joins with a backslash on Windows, so it is turned back
						// into the device's "/" form: "" and "a" give "a", then "a" and "b" give
						// "a/b".
						item = Path.Combine( item, dirs[i] ).Replace( "\\", "/" );
						_runtimeComboBox.Items.Add( item );
					}
				
					selIndex = _runtimeComboBox.Items.Count - 1;
				}

				// Selecting raises SelectedValueChanged. Callers that set
				// _bDuringRuntimePathChange turn that into a no-op; the refresh button and F5 do
				// not set it, so the handler then reconnects and refills the tree.
				_runtimeComboBox.ComboBox.SelectedIndex = selIndex;
			}
			catch(System.Exception _e)
			{
				throw _e;
			}

			// Weights 2:1:1 split the width among the three columns, then column 2 is fitted to
			// its content and the rest is stretched to the control.
			_runtimeTreeTableView.DistributeColumnWidths( new int[]{ 2, 1, 1} );
			_runtimeTreeTableView.AdjustColumnWidth( 2, true );
			_runtimeTreeTableView.FitToControl( false, true );
		}
			
		/// <summary>
		/// Draws a runtime combo entry with a folder icon. In the drop-down list only the last path
		/// segment is shown, indented 10 px per level; in the edit box the full path is shown at
		/// indent 1.
		/// </summary>
		private void OnRuntimeComboBoxDrawItem(object sender, DrawItemEventArgs e)
		{
			Image img = FileTransferHelper.GetImageFromCommonIcon( CommonIconNames.FOLDER_SMALL );
			Rectangle    r = e.Bounds;
			int	indent = 1;

			// Index -1 is raised when nothing is selected, and there is then no item to draw.
			if (e.Index < 0)
				return;

			string item = _runtimeComboBox.Items[ e.Index ].ToString();
			string txt = item;
			e.DrawBackground();
			e.DrawFocusRectangle();
			StringFormat fmt = new StringFormat();
			fmt.LineAlignment = StringAlignment.Center;
			
			string stDrive = System.IO.Path.GetPathRoot( txt );
			char[] _dirSep = new char[2] {'\\', '/'};
			string[] dirs = txt.Split( _dirSep, StringSplitOptions.RemoveEmptyEntries );
			int	length = dirs.Length;
			// "a/b" has two segments, so the list shows "b" at indent 20; "/" has none and is
			// drawn whole at indent 1.
			if ( length > 0 &&  (e.State & DrawItemState.ComboBoxEdit) != DrawItemState.ComboBoxEdit )
			{
				txt = dirs[ length-1 ];
				if( _runtimeComboBox.ComboBox.Width > length )
					indent = length * 10;
			}

			if( ( e.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit)
				indent = 1;

			// The icon box is ItemHeight-2 wide and ItemHeight tall, one pixel inside the item
			// bounds.
			Rectangle imgRect = new Rectangle (	indent+r.Left+1, 
				r.Top+1,
				_runtimeComboBox.ComboBox.ItemHeight-2, 
				_runtimeComboBox.ComboBox.ItemHeight
				);

			Size    imgSize = imgRect.Size;

			// Text starts 3 px to the right of the icon and is vertically centred by fmt.
			Rectangle textRect = new Rectangle (indent+r.Left+1+imgSize.Width+3 , 
				r.Top,
				r.Width-imgSize.Width-3, 
				r.Height);

			e.Graphics.DrawImage (img, imgRect);
			e.Graphics.DrawString (txt, e.Font, new SolidBrush(e.ForeColor), textRect, fmt);
		}
		#endregion //RUNTIME COMBO

		#region HOST COMBO
		/// <summary>
		/// Applies the host path picked in the combo to the model and rebuilds the combo for it;
		/// the flag stops the rebuild's own SelectedIndex change from re-entering.
		/// </summary>
		private void OnComboBoxSelectedItemChanged(object sender, EventArgs e)
		{
			if (!_bDuringHostPathChange)
			{
				_bDuringHostPathChange = true;
				try
				{
					object	item = _hostComboBox.ComboBox.SelectedItem;
					string	stPath = item.ToString();
				
					_modelHost.CurrentFolder = stPath;
					RefreshDropDownHost( _modelHost.CurrentFolder );
				}
				finally { _bDuringHostPathChange = false; }
			}
		}

		/// <summary>
		/// Shortcut for the default small shell icon with no extra flags.
		/// </summary>
		public static System.Drawing.Icon GetIconForFile(string stName)
		{
			return GetIconForFile(stName, 0);
		}

		/// <summary>
		/// Asks the shell for the icon of a path. 0x100 and 0x1 are the documented SHGFI_ICON and
		/// SHGFI_SMALLICON flags, and callers may OR in more.
		/// </summary>
		public static System.Drawing.Icon GetIconForFile(string stName, uint nAdditionalFlags)
		{
			PInvoke.SHFILEINFO shFileInfo = new PInvoke.SHFILEINFO();
			uint nFileInfoFlags = 0x100;
			nFileInfoFlags |= 0x1 | nAdditionalFlags;
      
			SHGetFileInfo(stName, 0, ref shFileInfo, (uint)System.Runtime.InteropServices.Marshal.SizeOf(shFileInfo), nFileInfoFlags);
			// Null is returned when the shell gives no icon handle, for example for a path it
			// cannot resolve.
			if (shFileInfo.hIcon == IntPtr.Zero)
				return null;
			// Icon.FromHandle does not take ownership of the handle, so a managed copy is cloned
			// before the native handle is destroyed.
			Icon icon = (Icon)Icon.FromHandle(shFileInfo.hIcon).Clone(); 
			PInvoke.User32.DestroyIcon(shFileInfo.hIcon);
			return icon;
		}

		/// <summary>
		/// Draws a host combo entry with the shell icon of that path. Unlike the runtime version, a
		/// path is shortened only when it has more than one segment, so drive roots such as "C:\"
		/// are always shown whole.
		/// </summary>
		private void OnHostComboBoxDrawItem(object sender, DrawItemEventArgs e)
		{
			Rectangle    r = e.Bounds;
			if (e.Index == -1)
				return;
			string item = _hostComboBox.Items[ e.Index ].ToString();
			string txt = item;
			int	indent = 1;
			e.DrawBackground();
			e.DrawFocusRectangle();
			StringFormat fmt = new StringFormat();
			fmt.LineAlignment = StringAlignment.Center;
			
			string stDrive = System.IO.Path.GetPathRoot( txt );
			char[] _dirSep = new char[2] {'\\', '/'};
			string[] dirs = txt.Split( _dirSep, StringSplitOptions.RemoveEmptyEntries );
			int	length = dirs.Length;
			// "C:\Data\Logs" splits into C:, Data and Logs, so the list shows "Logs" at indent 30.
			if ( length > 1 &&  (e.State & DrawItemState.ComboBoxEdit) != DrawItemState.ComboBoxEdit )
			{
				txt = dirs[ length-1 ];
				if( _hostComboBox.ComboBox.Width > length )
					indent = length * 10;
			}

			Rectangle imgRect = new Rectangle (	indent+r.Left+1, 
				r.Top+1,
				_hostComboBox.ComboBox.ItemHeight-2, 
				_hostComboBox.ComboBox.ItemHeight
				);

			Size    imgSize = imgRect.Size;

			Rectangle textRect = new Rectangle (indent+r.Left+1+imgSize.Width+3 , 
				r.Top,
				r.Width-imgSize.Width-3, 
				r.Height);

			// Looked up on every paint; when no icon is available only the text is drawn.
			Icon icon = GetIconForFile(item);
			if (icon != null)
				e.Graphics.DrawIcon( icon, imgRect );

			e.Graphics.DrawString (txt, e.Font, new SolidBrush(e.ForeColor), textRect, fmt);
		}
		#endregion // HOST COMBO

		/// <summary>
		/// Shared by both combos: the first three items get fixed heights, any later item keeps the
		/// height the event carried in, and every item is 260 px wide.
		/// </summary>
		private void OnComboBoxMeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
		{
			switch( e.Index )
			{
				case 0:
					e.ItemHeight = 45;
					break;
				case 1:
					e.ItemHeight = 20;
					break;
				case 2:
					e.ItemHeight = 35;
					break;
			}

			e.ItemWidth = 260;
		}

		/// <summary>
		/// The root entry exists before any connection, so the combo is never empty on startup.
		/// </summary>
		private void InitializeRuntimeCombo()
		{
			_runtimeComboBox.Items.Add( "/" );
		}

		/// <summary>
		/// Lists every logical drive, such as "C:\" and "D:\"; RefreshDropDownHost later inserts
		/// the current folder chain under its drive.
		/// </summary>
		private void InitializeHostCombo()
		{
			string[] logicalDrives = System.Environment.GetLogicalDrives();
			foreach( string drivename in logicalDrives)
				_hostComboBox.Items.Add( drivename );
		}

		/// <summary>
		/// Returns only the runtime side to a blank, disconnected look; the host side is not
		/// touched.
		/// </summary>
		public void Reset()
		{
			// instanziieren falls keins vorhanden ist
			if( _runtimeTreeTableView.Model == null )
				_runtimeTreeTableView.Model = new RuntimeRFSModel(_runtimeTreeTableView);

			((RuntimeRFSModel)_runtimeTreeTableView.Model).Reset();	

			// Column 0 is fitted to its content and the rest is split between columns 1 and 2: a
			// 400 px view with a 150 px first column gives (400-150-4)/2 = 123 px each, and a
			// negative remainder is clamped to 0.
			_runtimeTreeTableView.AdjustColumnWidth( 0, true );
			int	firstColWidth = _runtimeTreeTableView.Columns[0].Width;
			int treeTableViewWidth = _runtimeTreeTableView.Width - firstColWidth - 4;
			if(treeTableViewWidth < 0)
				treeTableViewWidth = 0;
			_runtimeTreeTableView.Columns[1].Width = treeTableViewWidth / 2;
			_runtimeTreeTableView.Columns[2].Width = treeTableViewWidth / 2;
			
			// An empty combo makes OnRuntimeSelectionChanged and the next navigation rebuild the
			// path list.
			_runtimeComboBox.Items.Clear();

			_runtimeComboBox.Enabled = false;
			_createRuntimeDirectoryButton.Enabled = false;
			_deleteRuntimeItemButton.Enabled = false;
			_downloadButton.Enabled = false;
			_uploadButton.Enabled = false;
		}

		#region Events

		/// <summary>
		/// Each load starts with the runtime side cleared and its buttons disabled.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			Reset();
		}

		/// <summary>
		/// Must run before any runtime action, because those actions get the device object through
		/// this editor.
		/// </summary>
		public void Initialize(DeviceCommunicationEditor comEditor)
		{
			_comEditor = comEditor;
		}

		/// <summary>
		/// Column weights need a real window handle to size against, so they are applied here
		/// rather than in the constructor.
		/// </summary>
		protected override void OnHandleCreated (EventArgs e)
		{
			base.OnHandleCreated (e);

			_hostTreeTableView.DistributeColumnWidths( new int[]{ 2, 1, 1} );
			_runtimeTreeTableView.DistributeColumnWidths( new int[]{ 2, 1, 1} );

		}

		protected void RefreshHost()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Host and runtime panels each take half of what the fixed-width sync panel leaves, with
		/// the message panel along the bottom. At Width 1000 and sync width 80 the host panel spans
		/// 0-460, sync 460-540 and runtime 540-1000.
		/// </summary>
		protected override void OnSizeChanged(System.EventArgs e) 
		{
			base.OnSizeChanged(e);

			_hostPanel.Bounds = new Rectangle(0, 0, (Width - _syncPanel.Width) / 2, Height - _messagePanel.Height);
			_runtimePanel.Bounds = new Rectangle(_hostPanel.Width + _syncPanel.Width, 0, (Width - _syncPanel.Width)/2, Height - _messagePanel.Height);
			_syncPanel.Bounds = new Rectangle((Width - _syncPanel.Width) /2 , 0, _syncPanel.Width, Height - _messagePanel.Height);
			_messagePanel.Bounds = new Rectangle(0, _hostPanel.Height, _runtimePanel.Width + _hostPanel.Width + _syncPanel.Width, Height - _runtimePanel.Height);
			// The buttons sit either side of the vertical centre: at Height 400 with 23 px
			// buttons, download is at 177 and upload at 223.
			_uploadButton.Top = (Height + 2 * _downloadButton.Height ) / 2;
			_downloadButton.Top = ( Height - 2*_uploadButton.Height ) / 2;
		}

		/// <summary>
		/// Names of the selected host directory nodes, used as the directory list for download; an
		/// empty array when none are selected.
		/// </summary>
		private string[] SelectedHostDirectories()
		{
			ArrayList alNames = new ArrayList();

			foreach (TreeTableViewNode nodeView in _hostTreeTableView.SelectedNodes)
			{
				AbstractFSONode node = _hostTreeTableView.GetModelNode(nodeView) as AbstractFSONode;
				if( node != null && node is DirectoryNode )
					alNames.Add( node.Name );
			}

			{
				string[] sa = new string[alNames.Count];
				alNames.CopyTo(sa);
				return sa;
			}
		}


		/// <summary>
		/// Names of the selected host file nodes, used as the file list for download.
		/// </summary>
		private string[] SelectedHostFiles()
		{
			ArrayList alNames = new ArrayList();

			foreach (TreeTableViewNode nodeView in _hostTreeTableView.SelectedNodes)
			{
				AbstractFSONode node = _hostTreeTableView.GetModelNode(nodeView) as AbstractFSONode;
				if( node != null && node is FileNode )
					alNames.Add( node.Name );
			}

			{
				string[] sa = new string[alNames.Count];
				alNames.CopyTo(sa);
				return sa;
			}
		}

		/// <summary>
		/// Destinations of the selected runtime directories, used by upload; after an exception has
		/// been shown it returns null.
		/// </summary>
		private string[] SelectedRuntimeDirectories()
		{
			ArrayList alNames = new ArrayList();

			string[] sa = null;
			try
			{
				foreach (TreeTableViewNode nodeView in _runtimeTreeTableView.SelectedNodes)
				{
					AbstractRTFSNode node = _runtimeTreeTableView.GetModelNode(nodeView) as AbstractRTFSNode;
					if( node != null && node is DirectoryNodeRT )
						alNames.Add( node.Destination );
				}
			
			
				sa = new string[alNames.Count];
				alNames.CopyTo(sa);
			}
			catch(Exception _e)
			{
				SystemInstances.Engine.MessageService.Error( _e.Message );
			}
			return sa;
		}

		/// <summary>
		/// Destinations of the selected runtime files, used by upload; like the directory variant
		/// it returns null after an exception has been shown.
		/// </summary>
		private string[] SelectedRuntimeFiles()
		{
			ArrayList alNames = new ArrayList();

			string[] sa = null;

			try
			{
				foreach (TreeTableViewNode nodeView in _runtimeTreeTableView.SelectedNodes)
				{
					AbstractRTFSNode node = _runtimeTreeTableView.GetModelNode(nodeView) as AbstractRTFSNode;
					if( node != null && node is FileNodeRT )
						alNames.Add( node.Destination );
				}
			
				sa = new string[alNames.Count];
				alNames.CopyTo(sa);
			}
			catch(Exception _e)
			{
				SystemInstances.Engine.MessageService.Error( _e.Message );
			}
			return sa;
		}	

		/// <summary>
		/// One slot per selected row in selection order; a slot stays null when its model node is
		/// not an AbstractRTFSNode.
		/// </summary>
		private AbstractRTFSNode[] SelectedRuntimeNodes()
		{
			AbstractRTFSNode[] nodes = new AbstractRTFSNode[_runtimeTreeTableView.SelectedNodes.Count];	

			int i = 0;
			foreach (TreeTableViewNode nodeView in _runtimeTreeTableView.SelectedNodes)
			{
				AbstractRTFSNode node = _runtimeTreeTableView.GetModelNode(nodeView) as AbstractRTFSNode;
				nodes[i] = node;
				i++;
			}

			return nodes;
		}

		/// <summary>
		/// Host counterpart of SelectedRuntimeNodes, with the same order and null rule.
		/// </summary>
		private AbstractFSONode[] SelectedHostNodes()
		{
			AbstractFSONode[] nodes = new AbstractFSONode[_hostTreeTableView.SelectedNodes.Count];	

			int i = 0;
			foreach (TreeTableViewNode nodeView in _hostTreeTableView.SelectedNodes)
			{
				AbstractFSONode node = _hostTreeTableView.GetModelNode(nodeView) as AbstractFSONode;
				nodes[i] = node;
				i++;
			}

			return nodes;
		}

		/// <summary>
		/// Designer layout: creates the panels, trees, toolbars and buttons, hooks their events to
		/// the handlers in this class, and reads text, sizes and positions from resources.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpDownloadPage));
			this._hostPanel = new System.Windows.Forms.Panel();
			this._hostTreeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._hostToolBar = new TD.SandBar.ToolBar();
			this._hostCaptionLabel = new TD.SandBar.LabelItem();
			this._hostLocationLabel = new TD.SandBar.LabelItem();
			this._hostComboBox = new TD.SandBar.ComboBoxItem();
			this._createHostDirectoryButton = new TD.SandBar.ButtonItem();
			this._deleteHostItemButton = new TD.SandBar.ButtonItem();
			this._hostRefreshButton = new TD.SandBar.ButtonItem();
			this._runtimePanel = new System.Windows.Forms.Panel();
			this._runtimeTreeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._runtimeLocationComboBox = new TD.SandBar.ToolBar();
			this._runtimeCaptionLabel = new TD.SandBar.LabelItem();
			this._runtimeLocationLabel = new TD.SandBar.LabelItem();
			this._runtimeComboBox = new TD.SandBar.ComboBoxItem();
			this._createRuntimeDirectoryButton = new TD.SandBar.ButtonItem();
			this._deleteRuntimeItemButton = new TD.SandBar.ButtonItem();
			this._runtimeRefreshButton = new TD.SandBar.ButtonItem();
			this._uploadButton = new System.Windows.Forms.Button();
			this._downloadButton = new System.Windows.Forms.Button();
			this._syncPanel = new System.Windows.Forms.Panel();
			this._messagePanel = new System.Windows.Forms.Panel();
			this._messageLabel = new System.Windows.Forms.Label();
			this.buttonItem1 = new TD.SandBar.ButtonItem();
			this._hostPanel.SuspendLayout();
			this._runtimePanel.SuspendLayout();
			this._syncPanel.SuspendLayout();
			this._messagePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _hostPanel
			// 
			this._hostPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this._hostTreeTableView,
																					 this._hostToolBar});
			resources.ApplyResources(this._hostPanel, "_hostPanel");
			this._hostPanel.Name = "_hostPanel";
			// 
			// _hostTreeTableView
			// 
			resources.ApplyResources(this._hostTreeTableView, "_hostTreeTableView");
			this._hostTreeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._hostTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._hostTreeTableView.DoNotShrinkColumnsAutomatically = false;
			this._hostTreeTableView.GridLines = false;
			this._hostTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
			this._hostTreeTableView.HideSelection = true;
			this._hostTreeTableView.ImmediateEdit = false;
			this._hostTreeTableView.Indent = 20;
			this._hostTreeTableView.KeepColumnWidthsAdjusted = false;
			this._hostTreeTableView.Model = null;
			this._hostTreeTableView.MultiSelect = true;
			this._hostTreeTableView.Name = "_hostTreeTableView";
			this._hostTreeTableView.OpenEditOnDblClk = false;
			this._hostTreeTableView.ReadOnly = false;
			this._hostTreeTableView.Scrollable = true;
			this._hostTreeTableView.ShowLines = false;
			this._hostTreeTableView.ShowPlusMinus = false;
			this._hostTreeTableView.ShowRootLines = false;
			this._hostTreeTableView.Load += new System.EventHandler(this._hostTreeTableView_Load);
			this._hostTreeTableView.SelectionChanged += new System.EventHandler(this.OnHostSelectionChanged);
			this._hostTreeTableView.DoubleClick += new System.EventHandler(this.OnHostTreeTableViewDoubleClick);
			this._hostTreeTableView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnHostTreeTableViewKeyUp);
			this._hostTreeTableView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnHostTreeTableViewKeyDown);
			// 
			// _hostToolBar
			// 
			this._hostToolBar.Guid = new System.Guid("3bb90074-5116-48a3-a1ea-efe3cfdd287d");
			this._hostToolBar.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
																				  this._hostCaptionLabel,
																				  this._hostLocationLabel,
																				  this._hostComboBox,
																				  this._createHostDirectoryButton,
																				  this._deleteHostItemButton,
																				  this._hostRefreshButton});
			resources.ApplyResources(this._hostToolBar, "_hostToolBar");
			this._hostToolBar.Name = "_hostToolBar";
			this._hostToolBar.Renderer = new TD.SandBar.WhidbeyRenderer();
			// 
			// _hostCaptionLabel
			// 
			this._hostCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			resources.ApplyResources(this._hostCaptionLabel, "_hostCaptionLabel");
			// 
			// _hostLocationLabel
			// 
			this._hostLocationLabel.BeginGroup = true;
			resources.ApplyResources(this._hostLocationLabel, "_hostLocationLabel");
			// 
			// _hostComboBox
			// 
			this._hostComboBox.BeginGroup = true;
			this._hostComboBox.ControlHeight = 21;
			this._hostComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._hostComboBox.MinimumControlWidth = 50;
			this._hostComboBox.Stretch = true;
			// 
			// _createHostDirectoryButton
			// 
			this._createHostDirectoryButton.BeginGroup = true;
			this._createHostDirectoryButton.Enabled = false;
			this._createHostDirectoryButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_createHostDirectoryButton.Icon")));
			resources.ApplyResources(this._createHostDirectoryButton, "_createHostDirectoryButton");
			this._createHostDirectoryButton.Activate += new System.EventHandler(this.OnHostCreateDirectoryButtonClick);
			// 
			// _deleteHostItemButton
			// 
			this._deleteHostItemButton.Enabled = false;
			this._deleteHostItemButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_deleteHostItemButton.Icon")));
			resources.ApplyResources(this._deleteHostItemButton, "_deleteHostItemButton");
			this._deleteHostItemButton.Activate += new System.EventHandler(this.OnHostDeleteButtonActivate);
			// 
			// _hostRefreshButton
			// 
			this._hostRefreshButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_hostRefreshButton.Icon")));
			this._hostRefreshButton.Activate += new System.EventHandler(this._hostRefreshButton_Activate);
			// 
			// _runtimePanel
			// 
			this._runtimePanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this._runtimeTreeTableView,
																						this._runtimeLocationComboBox});
			resources.ApplyResources(this._runtimePanel, "_runtimePanel");
			this._runtimePanel.Name = "_runtimePanel";
			// 
			// _runtimeTreeTableView
			// 
			resources.ApplyResources(this._runtimeTreeTableView, "_runtimeTreeTableView");
			this._runtimeTreeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._runtimeTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._runtimeTreeTableView.DoNotShrinkColumnsAutomatically = false;
			this._runtimeTreeTableView.GridLines = false;
			this._runtimeTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
			this._runtimeTreeTableView.HideSelection = true;
			this._runtimeTreeTableView.ImmediateEdit = false;
			this._runtimeTreeTableView.Indent = 20;
			this._runtimeTreeTableView.KeepColumnWidthsAdjusted = false;
			this._runtimeTreeTableView.Model = null;
			this._runtimeTreeTableView.MultiSelect = true;
			this._runtimeTreeTableView.Name = "_runtimeTreeTableView";
			this._runtimeTreeTableView.OpenEditOnDblClk = false;
			this._runtimeTreeTableView.ReadOnly = false;
			this._runtimeTreeTableView.Scrollable = true;
			this._runtimeTreeTableView.ShowLines = false;
			this._runtimeTreeTableView.ShowPlusMinus = false;
			this._runtimeTreeTableView.ShowRootLines = false;
			this._runtimeTreeTableView.SelectionChanged += new System.EventHandler(this.OnRuntimeSelectionChanged);
			this._runtimeTreeTableView.DoubleClick += new System.EventHandler(this.OnRuntimeTreeTableViewDoubleClick);
			this._runtimeTreeTableView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnRuntimeTreeTableViewKeyUp);
			this._runtimeTreeTableView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnRuntimeTreeTableViewKeyDown);
			// 
			// _runtimeLocationComboBox
			// 
			this._runtimeLocationComboBox.Guid = new System.Guid("3bb90074-5116-48a3-a1ea-efe3cfdd287d");
			this._runtimeLocationComboBox.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
																							  this._runtimeCaptionLabel,
																							  this._runtimeLocationLabel,
																							  this._runtimeComboBox,
																							  this._createRuntimeDirectoryButton,
																							  this._deleteRuntimeItemButton,
																							  this._runtimeRefreshButton});
			resources.ApplyResources(this._runtimeLocationComboBox, "_runtimeLocationComboBox");
			this._runtimeLocationComboBox.Name = "_runtimeLocationComboBox";
			this._runtimeLocationComboBox.Renderer = new TD.SandBar.WhidbeyRenderer();
			// 
			// _runtimeCaptionLabel
			// 
			this._runtimeCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			resources.ApplyResources(this._runtimeCaptionLabel, "_runtimeCaptionLabel");
			// 
			// _runtimeLocationLabel
			// 
			this._runtimeLocationLabel.BeginGroup = true;
			resources.ApplyResources(this._runtimeLocationLabel, "_runtimeLocationLabel");
			// 
			// _runtimeComboBox
			// 
			this._runtimeComboBox.BeginGroup = true;
			this._runtimeComboBox.ControlHeight = 21;
			this._runtimeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._runtimeComboBox.MinimumControlWidth = 50;
			this._runtimeComboBox.Stretch = true;
			// 
			// _createRuntimeDirectoryButton
			// 
			this._createRuntimeDirectoryButton.BeginGroup = true;
			this._createRuntimeDirectoryButton.Enabled = false;
			this._createRuntimeDirectoryButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_createRuntimeDirectoryButton.Icon")));
			resources.ApplyResources(this._createRuntimeDirectoryButton, "_createRuntimeDirectoryButton");
			this._createRuntimeDirectoryButton.Activate += new System.EventHandler(this.OnRuntimeCreateDirectoryButtonClick);
			// 
			// _deleteRuntimeItemButton
			// 
			this._deleteRuntimeItemButton.Enabled = false;
			this._deleteRuntimeItemButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_deleteRuntimeItemButton.Icon")));
			resources.ApplyResources(this._deleteRuntimeItemButton, "_deleteRuntimeItemButton");
			this._deleteRuntimeItemButton.Activate += new System.EventHandler(this.OnRuntimeDeleteButtonActivate);
			// 
			// _runtimeRefreshButton
			// 
			this._runtimeRefreshButton.Icon = ((System.Drawing.Icon)(resources.GetObject("_runtimeRefreshButton.Icon")));
			resources.ApplyResources(this._runtimeRefreshButton, "_runtimeRefreshButton");
			this._runtimeRefreshButton.Activate += new System.EventHandler(this.OnRuntimeRefreshButtonActivate);
			// 
			// _uploadButton
			// 
			resources.ApplyResources(this._uploadButton, "_uploadButton");
			this._uploadButton.Name = "_uploadButton";
			this._uploadButton.Click += new System.EventHandler(this.OnUploadButtonClick);
			// 
			// _downloadButton
			// 
			resources.ApplyResources(this._downloadButton, "_downloadButton");
			this._downloadButton.Name = "_downloadButton";
			this._downloadButton.Click += new System.EventHandler(this.OnDownloadButtonClick);
			// 
			// _syncPanel
			// 
			this._syncPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this._downloadButton,
																					 this._uploadButton});
			resources.ApplyResources(this._syncPanel, "_syncPanel");
			this._syncPanel.Name = "_syncPanel";
			// 
			// _messagePanel
			// 
			this._messagePanel.AccessibleRole = System.Windows.Forms.AccessibleRole.StatusBar;
			this._messagePanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._messagePanel.Controls.Add(this._messageLabel);
			resources.ApplyResources(this._messagePanel, "_messagePanel");
			this._messagePanel.Name = "_messagePanel";
			// 
			// _messageLabel
			// 
			this._messageLabel.AccessibleRole = System.Windows.Forms.AccessibleRole.StatusBar;
			resources.ApplyResources(this._messageLabel, "_messageLabel");
			this._messageLabel.Name = "_messageLabel";
			// 
			// UpDownloadPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this._messagePanel,
																		  this._runtimePanel,
																		  this._hostPanel,
																		  this._syncPanel});
			resources.ApplyResources(this, "$this");
			this.Name = "UpDownloadPage";
			this._hostPanel.ResumeLayout(false);
			this._runtimePanel.ResumeLayout(false);
			this._syncPanel.ResumeLayout(false);
			this._messagePanel.ResumeLayout(false);
			this._messagePanel.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Opens the focused host directory: the model moves to it, the first row is selected and
		/// the path combo is rebuilt. Files are ignored.
		/// </summary>
		private void BrowseToSelection()
		{	
			try 
			{
				Cursor = Cursors.WaitCursor;

				UpdateControlStates( false );

				TreeTableViewNode nodeView = _hostTreeTableView.FocusedNode;
				AbstractFSONode node = _hostTreeTableView.GetModelNode(nodeView) as AbstractFSONode;

				// Returning here still runs the finally block, so the combo is rebuilt and the
				// cursor reset even with no focused node.
				if (node == null) return;

				if (!(node is FileNode))
				{
					_hostTreeTableView.BeginUpdate();
					// Directory nodes carry the folder path in Name, which becomes the new current
					// folder.
					_modelHost.CurrentFolder = node.Name;

					// Selecting and focusing the first row lets keyboard navigation continue in
					// the new folder.
					if(_hostTreeTableView.Nodes.Count>0) 
					{
						_hostTreeTableView.Nodes[0].Selected = true;
						_hostTreeTableView.Nodes[0].Focus(0);
					}
				}
			}
			finally
			{
				try
				{
					// Guarded so the SelectedIndex set inside RefreshDropDownHost does not
					// navigate again through OnComboBoxSelectedItemChanged.
					if ( !_bDuringHostPathChange )
					{
						_bDuringHostPathChange = true;
						RefreshDropDownHost( _modelHost.CurrentFolder );
					}

					// Runs with the flag still set, so the change event raised here does nothing.
					_hostComboBox.ComboBox.SelectedItem = _modelHost.CurrentFolder;
				}
				finally { _bDuringHostPathChange = false; }
			
				_hostTreeTableView.EndUpdate();
				// Modified as wide as its dates, File name takes what is left (the share of a narrow page cut the dates).
				_hostTreeTableView.AdjustColumnWidth( 2, true );
				_hostTreeTableView.FitToControl( false, true );

				Cursor = Cursors.Default;

				// Panels stay disabled while the runtime model reports an online operation, so a
				// running device transfer is not interrupted.
				if ( !((RuntimeRFSModel)_runtimeTreeTableView.Model).IsInOnlineOperation )
					UpdateControlStates( true );
			}
		}

		/// <summary>
		/// Re-reads the runtime directory: rebuilding the combo reselects the current path, and
		/// because no guard flag is set, the change handler reconnects and refills the tree.
		/// </summary>
		private void OnRuntimeRefreshButtonActivate(object sender, EventArgs e)
		{
			try
			{
				UpdateControlStates( false );
				RefreshDropDownRuntime( _modelRuntime.CurrentPath );
			}
			catch(Exception ce) { SystemInstances.Engine.MessageService.Error( ce.Message ); }
			finally { if ( !((RuntimeRFSModel)_runtimeTreeTableView.Model).IsInOnlineOperation ) UpdateControlStates( true ); }
		}

		/// <summary>
		/// Rebuilds the host combo as the drive list with the chain of the current folder inserted
		/// after its drive, then selects the deepest entry. For "C:\Data\Logs" with drives C:\ and
		/// D:\ the items are C:\, C:\Data, C:\Data\Logs, D:\ with index 2 selected.
		/// </summary>
		private void RefreshDropDownHost( string currentPath )
		{
			int	selIndex = -1;
			string item = string.Empty;
			string itemText = string.Empty;
			string rootPath = string.Empty;

			// An empty path gives no root, so no drive matches and nothing ends up selected.
			if ( currentPath != String.Empty )
				rootPath = Path.GetPathRoot( currentPath );
			
			char[] _dirSep = new char[2] { '\\', '/' };
			string[] dirs = currentPath.Split( _dirSep, StringSplitOptions.RemoveEmptyEntries );
			string[] logicalDrives = System.Environment.GetLogicalDrives();
			
			try
			{
				_hostComboBox.Items.Clear();

				foreach(string drivename in logicalDrives )
				{
					_hostComboBox.Items.Add( drivename );

					if ( drivename == rootPath )
					{
						itemText = rootPath;
						// Starts at 1 because dirs[0] is the drive part ("C:"), which is already
						// in the list as "C:\".
						for ( int j=1; j<dirs.Length; j++ )
						{
							itemText = Path.Combine( itemText, dirs[ j ] );
							// GetFullPath turns the combined text into the same normalised form
							// the model uses.
							_hostComboBox.Items.Add( Path.GetFullPath( itemText ) );
						}
						selIndex = 	_hostComboBox.Items.Count-1;
					}
					
				}
				
				// A folder can be created only when the current folder is shown in the combo; with
				// no match, host delete is switched off as well.
				_createHostDirectoryButton.Enabled = (selIndex != -1);

				if ( selIndex == -1 )
					_deleteHostItemButton.Enabled = false;

				_hostComboBox.ComboBox.SelectedIndex = selIndex;
			}
			catch ( Exception e )
			{
				SystemInstances.Engine.MessageService.Error( e.Message );
			}
		}

		/// <summary>
		/// Opens the focused runtime directory or goes one level up, refills the tree and resyncs
		/// the combo; file rows and RefreshNodeRT rows are ignored.
		/// </summary>
		private void BrowseToRTSelection()
		{
			_deviceObject = _comEditor.GetDeviceObject( false );
			_onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(_deviceObject.MetaObject.ObjectGuid) as IOnlineDevice3;
			object owner = new object();

			try
			{
				Cursor = Cursors.WaitCursor;
				UpdateControlStates( false );

				TreeTableViewNode nodeView = _runtimeTreeTableView.FocusedNode;
				AbstractRTFSNode node = _runtimeTreeTableView.GetModelNode(nodeView) as AbstractRTFSNode;
				// These early returns still run the finally block, which clears the flag, resets
				// the cursor and disconnects.
				if( node == null || node is RefreshNodeRT )
					return;
				_onlineDevice.SharedConnect( owner );
				if(!(node is FileNodeRT))
				{
					// A level-up row moves to the parent; any other directory row moves to the
					// path that node carries.
					if(node is DirectoryLevelUpRTNode)
						_modelRuntime.LevelUpDestination();
					else
						_modelRuntime.Destination(node.Destination);

					// The tree is filled again from the new CurrentPath over the connection taken
					// above.
					_modelRuntime.RefillSync( _onlineDevice, _modelRuntime.CurrentPath );

					// With the flag set, the SelectedIndex change inside RefreshDropDownRuntime
					// does not trigger a second navigation; the finally block clears it.
					if ( !_bDuringRuntimePathChange )
					{
						_bDuringRuntimePathChange = true;
						RefreshDropDownRuntime( _modelRuntime.CurrentPath );
					}

					// After a refill nothing is selected, so delete is switched off until a new
					// selection arrives.
					_deleteRuntimeItemButton.Enabled = false;
				}
			}
			finally
			{
				_bDuringRuntimePathChange = false;
				Cursor = Cursors.Default;

				try { _onlineDevice.SharedDisconnect( owner ); } catch {}
				if ( !((RuntimeRFSModel)_runtimeTreeTableView.Model).IsInOnlineOperation )
					UpdateControlStates( true );
			}
		}

		/// <summary>
		/// Delete asks for confirmation and then deletes the selected host items; F5 only rebuilds
		/// the path combo. Delete relies on _hostNodes having been set by a selection change first.
		/// </summary>
		private void OnHostTreeTableViewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				if (_hostNodes.Length>0 && _deleteHostItemButton.Enabled)
					if (PromptResult.Yes == SystemInstances.Engine.MessageService.Prompt(Strings.FileDeleteAreYouSure,
						PromptChoice.YesNo,
						PromptResult.Cancel))
						DeleteHostItem();
			}
			else if ( e.KeyCode == Keys.F5 )
			{
				RefreshDropDownHost( _modelHost.CurrentFolder );
			}
		}

		/// <summary>
		/// Enter opens the focused host directory, like a double click.
		/// </summary>
		private void OnHostTreeTableViewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
				BrowseToSelection();
		}

		private void OnHostTreeTableViewDoubleClick(object sender, EventArgs e)
		{
			BrowseToSelection();
		}
		/// <summary>
		/// Switches the three panels as a whole; each button keeps its own Enabled value, which
		/// takes effect again once its panel is re-enabled.
		/// </summary>
		private void UpdateControlStates( bool bEnable )
		{
			_runtimePanel.Enabled = bEnable;
			_hostPanel.Enabled = bEnable;
			_syncPanel.Enabled = bEnable;
		}
		#endregion // Events

		#region IEditorPage Members

		/// <summary>
		/// The page is its own control.
		/// </summary>
		public Control Control
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Null means the page has no tab icon.
		/// </summary>
		public System.Drawing.Icon Icon
		{
			get
			{
				return null;
			}
		}

		public string PageName
		{
			get 
			{
				return Strings.DownloadUploadPageName;
			}
		}
		#endregion

		/// <summary>
		/// Only a single selected directory or level-up row is opened; multiple or file selections
		/// are ignored.
		/// </summary>
		private void OnRuntimeTreeTableViewDoubleClick(object sender, EventArgs e)
		{
			try
			{
				AbstractRTFSNode[] nodes = this.SelectedRuntimeNodes();
				if(nodes.Length > 1 || nodes.Length == 0 || (!(nodes[0] is DirectoryNodeRT) && !(nodes[0] is DirectoryLevelUpRTNode)))
					return;						
				this.BrowseToRTSelection();
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		/// <param name="stPathHost">local path</param>
		/// <param name="stPathRts">remote path</param>
		private bool UploadDirectoriesRecursively(string stPathHost, string stPathRts, IProgressCallback cb, bool bVerboseMode)
		{
			// Copies a device directory tree into a host directory, creating the host directory
			// when it is missing. When it already exists, only the top-level call (verbose) asks
			// whether to continue; nested calls pass false and never prompt. Returns false as soon
			// as any step fails or is cancelled.
			if(!Directory.Exists(stPathHost))
			{
				cb.NextTask(stPathHost, -1, string.Empty );
				try { Directory.CreateDirectory(stPathHost); }
				catch(Exception eCreateDir) 
				{
					SystemInstances.Engine.MessageService.Error( eCreateDir.Message );
					return false;
				}
			}
			else
			{
				if ( bVerboseMode )
					if (PromptResult.Cancel == SystemInstances.Engine.MessageService.Prompt(String.Format(Strings.Prompt_DirectoryExists, stPathHost),
						PromptChoice.OkCancel,
						PromptResult.Cancel))
						return false;
			}

			// Lists the device directory; this also polls for abort.
			IDirInfo[] infos = GetDirectoryInfosRT(stPathRts, cb);

			foreach(IDirInfo info in infos)
			{
				// The "." and ".." entries would point back at the same directory or its parent
				// and are skipped.
				if(info.Name != "." && info.Name != "..")
				{
					string stLocalItem = Path.Combine(stPathHost, info.Name);
					// Entries whose combined host path lands outside stPathHost, for example a
					// name like "..\x" or a rooted name that Path.Combine returns unchanged, are
					// skipped instead of written.
					if (!IsInsideDirectory(stPathHost, stLocalItem))
						continue;
					// Joins with a single "/": "/" and "a" give "/a", while "cfg" and "a" give
					// "cfg/a".
					string stRemoteItem = stPathRts;
					if(stPathRts.EndsWith("/"))
						stRemoteItem = stRemoteItem + info.Name;
					else
						stRemoteItem = stRemoteItem + "/" + info.Name;

					// Entries with Flag 2 are copied by recursion and every other entry as a file;
					// the first false result stops the whole tree.
					if(info.Flag == 2)
					{
						if (!UploadDirectoriesRecursively(stLocalItem, stRemoteItem, cb, false) )
							return false;
					}

					else if ( !UploadFileFromRT(stLocalItem, stRemoteItem, cb, false ) )
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Checks the full path against the base plus one separator, case-insensitively. The
		/// separator keeps "C:\Out" from matching "C:\Output\x", while "C:\Out\a" matches.
		/// </summary>
		private static bool IsInsideDirectory(string stBase, string stPath)
		{
			string stFullBase = Path.GetFullPath(stBase).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string stFull = Path.GetFullPath(stPath);
			return stFull.StartsWith(stFullBase, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Copies one device file to a host path. It returns false on cancel, user abort or error,
		/// with errors shown only while the user is not aborting.
		/// </summary>
		private bool UploadFileFromRT(string stPathHost, string stPathRts, IProgressCallback cb, bool bVerboseMode)
		{
			IAsyncResult ar = null;

			try
			{
				FileStream stream = null;
				System.IO.FileInfo hostFile = new System.IO.FileInfo( stPathHost );
				// An existing host file needs confirmation in verbose mode, and a read-only one
				// raises an exception that the outer catch shows before returning false.
				if ( hostFile.Exists)
				{
					string	stPrompt = String.Format(Strings.Prompt_FileExists, hostFile.FullName);

					if( bVerboseMode && ( SystemInstances.Engine.MessageService.Prompt( stPrompt, PromptChoice.OkCancel,
						PromptResult.Cancel) == PromptResult.Cancel ) )
						return false;

					FileInfo fi = new FileInfo( stPathHost );

					if (fi.IsReadOnly)
						throw new Exception(String.Format(Strings.FileIsReadOnly, stPathHost));

					// An existing file of zero length is deleted and created again before the
					// transfer.
					stream = new System.IO.FileStream(stPathHost, FileMode.Open);
					if(stream.Length == 0)
					{
						stream.Close();
						fi.Delete();
						stream = new System.IO.FileStream(stPathHost, FileMode.Create);
					}
				}
				else
					stream = new System.IO.FileStream(stPathHost, FileMode.Create);

				// total stays -1 until the transfer reports a size; prevTransferred turns
				// cumulative byte counts into per-poll increments.
				long curTransferred = 0, total = -1, prevTransferred = 0;
				bool newProgress = true;
				IFileUpload2 download = _onlineDevice.CreateFileUpload(stream, stPathRts) as IFileUpload2;

				// Transfers that support IFileUpload3 are also told the host path.
				IFileUpload3 upload = download as IFileUpload3;
				if (upload != null)
					upload.SetHostPath(stPathHost);

				// No callback is given; completion is found by polling IsCompleted below.
				ar = download.BeginUpload(true, null, null);

				try 
				{
					UploadProgress progress;
					cb.NextTask(stPathRts, 1,"");
					// Each 10 ms poll pumps messages so the page redraws and the abort flag of the
					// progress callback can change.
					while (!ar.IsCompleted)
					{
						download.GetProgress(ar, out progress, out curTransferred, out total);
						switch (progress)
						{
							case UploadProgress.Preparing:
								cb.TaskProgress( Strings.ReadingFileInfo, 0 );
								break;
							case UploadProgress.Initialize:
								cb.TaskProgress( Strings.FileTransferInitialize , 0 );
								break;
							case UploadProgress.Upload:
								// The first time the Upload phase is seen, a task is opened with
								// the byte total. Later polls add the difference: cumulative 4096
								// then 10240 reports 4096 and then 6144.
								if ( newProgress )
								{
									cb.NextTask(stPathRts, (int)total, " bytes" );
									newProgress = false;
								}

								cb.TaskProgress( Strings.FileTransferUpload , (int)( curTransferred-prevTransferred) );
								prevTransferred = curTransferred;
								break;
							case UploadProgress.Finished:
								cb.TaskProgress( Strings.FileTansferFinish , 0 );
								break;
						}
						// Abort cancels the transfer, shows a message and returns false; the
						// finally block still closes the host file.
						if (cb.Aborting)
						{
							download.CancelUpload(ar);

							SystemInstances.Engine.MessageService.Error( Strings.UploadCancel );
							return false;
						}
						Application.DoEvents();
						Thread.Sleep(10);
					}
				}
				catch (Exception eEx) { ar = null; throw eEx; }
				finally { stream.Close(); }
				// Ends the asynchronous transfer after the loop has seen it complete.
				download.EndUpload(ar);
			}
			catch (Exception e) 
			{
				if(!cb.Aborting)
					SystemInstances.Engine.MessageService.Error(e.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Joins a runtime directory and a name. Without a ":" the backslash from Path.Combine
		/// becomes "/" ("cfg" and "a.txt" give "cfg/a.txt"); a path containing ":" is returned as
		/// combined.
		/// </summary>
		private String ConstructSafeRuntimePath(string stDir, string stFile)
		{
			string stOut = Path.Combine(stDir, stFile);
			if(!stOut.Contains(":"))
				stOut = stOut.Replace("\\", "/");

			return stOut;
		}

		/// <summary>
		/// Upload copies the selected runtime directories and then the selected runtime files into
		/// the current host folder under one shared connection and one progress operation.
		/// </summary>
		private void OnUploadButtonClick(object sender, EventArgs e)
		{
			String[] Files = SelectedRuntimeFiles();
			String[] Directories = SelectedRuntimeDirectories();
			String stRemotePath = "";
			String stLocalPath = "";
			// Assigned back to the model in the finally block, the same self-assignment the host
			// refresh button makes.
			String stOldCurrentPath = _modelHost.CurrentFolder;
			_deviceObject = _comEditor.GetDeviceObject( false );

			IProgressCallback cb = SystemInstances.Engine.StartLengthyOperation();
			cb.NextTask( Strings.FileOperationPreparing, -1, string.Empty );

			// Tells the user a connect may take a while before SharedConnect is tried.
			if (!_onlineDevice.IsConnected)
				cb.NextTask( Strings.TryToConnect, -1, string.Empty );

			object owner = new object();
			try
			{
				_onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(_deviceObject.MetaObject.ObjectGuid) as IOnlineDevice3;
				_onlineDevice.SharedConnect( owner );
			}
			catch( Exception ce )
			{
				// On a failed connect the progress is closed, and unless the user cancelled, the
				// error is shown and the runtime side reset.
				cb.Finish();
				if ( !(ce is CancelledByUserException ) )
				{
					SystemInstances.Engine.MessageService.Error( ce.Message );
					Reset();
				}
				return;
			}

			// Abort becomes available only after the connection exists.
			cb.Abortable = true;
			try 
			{
				bool result = true;
				// Directories go first and the first failure stops everything; files are copied
				// only when all directories succeeded, and the file loop also stops at its first
				// failure.
				foreach( string dir in Directories)
				{
					stLocalPath = Path.Combine(_modelHost.CurrentFolder, dir);
					// With an empty current path, "logs" stays "logs"; in "cfg" it becomes
					// "cfg/logs".
					stRemotePath = ConstructSafeRuntimePath(_modelRuntime.CurrentPath, dir);

					if( !UploadDirectoriesRecursively(stLocalPath, stRemotePath, cb, true ) )
					{
						result = false;
						break;
					}
				}
				if( result == true )
				{
					foreach( string file in Files)
					{
						stLocalPath = Path.Combine(_modelHost.CurrentFolder, file);
						stRemotePath = ConstructSafeRuntimePath(_modelRuntime.CurrentPath, file);
						if(!UploadFileFromRT(stLocalPath, stRemotePath, cb, true ))
							break;
					}
				}
			}
			catch{}
			finally
			{
				// The connection is released and the progress closed whatever happened above.
				try { _onlineDevice.SharedDisconnect( owner ); } catch {}
				
				_modelHost.CurrentFolder = stOldCurrentPath;
				cb.Finish();
			}
		}

		/// <param name="stPathAndFileNameHost"></param>
		/// <param name="stPathRts"> Zielpfad im RTS </param>
		private bool DownloadFileToRT(string stPathAndFileNameHost, string stPathRts, IDirInfo[] dirInfosRts, IProgressCallback cb, bool bVerboseMode )
		{
			// Sends one host file into the device directory stPathRts. dirInfosRts is the listing
			// of that directory and is used only to ask about overwriting in verbose mode. It
			// returns false on abort, disconnect or error.
			DownloadProgress status = DownloadProgress.Idle;
			bool bReadOnlyTmp = false;
			bool bDontDownload = false;

			try
			{
				System.IO.FileInfo fileinfo = new System.IO.FileInfo(stPathAndFileNameHost);
				// A missing host file raises NoFile, which the outer catch shows before returning
				// false.
				if(fileinfo.Exists)
				{
					cb.NextTask( stPathAndFileNameHost, -1, string.Empty );

					if( bVerboseMode && dirInfosRts != null)
					{
						foreach(IDirInfo dirInfoRts in dirInfosRts)
						{

							// Compares only the file name with each entry already in the device
							// directory.
							if(dirInfoRts.Name == Path.GetFileName(stPathAndFileNameHost).Replace("\\", "/"))
							{
								string	stPrompt = String.Format(Strings.Prompt_FileExists, stPathAndFileNameHost);
								if ( SystemInstances.Engine.MessageService.Prompt( stPrompt, PromptChoice.OkCancel,
									PromptResult.Cancel) == PromptResult.Cancel )
								{
									// Cancelling the overwrite skips this file, yet the method
									// still returns true, so the caller goes on with the next one.
									bDontDownload = true; 
									break;
								}
							}
						}
					}

					if(!bDontDownload)
					{
						long curTransferred = 0, total = -1, prevTransferred = 0;

						// A read-only file is opened for reading only, and its attribute is
						// cleared for the transfer and set again in the finally block.
						FileAccess fileAccess = FileAccess.ReadWrite;
						bReadOnlyTmp = fileinfo.IsReadOnly;
						if(bReadOnlyTmp)
						{
							fileAccess = FileAccess.Read;
							fileinfo.IsReadOnly = false;
						}
						FileStream stream = new FileStream(stPathAndFileNameHost, FileMode.Open, fileAccess);
						cb.NextTask(stPathAndFileNameHost, (int)stream.Length, " bytes" );
						// The device path gains the file name: "cfg" and "a.txt" give "cfg/a.txt",
						// and an empty path gives just "a.txt".
						if ( stPathRts != string.Empty )
							stPathRts = stPathRts + "/" + Path.GetFileName( stPathAndFileNameHost );
						else
							stPathRts = Path.GetFileName( stPathAndFileNameHost );

						IFileDownload2 download = ( _onlineDevice.CreateFileDownload(stream, stPathRts) as IFileDownload2);
						IAsyncResult ar = download.BeginDownload(true, null, null);
						try 
						{
							// Polls every 10 ms with message pumping, like the upload loop,
							// reporting byte increments during the Download phase.
							while (!ar.IsCompleted && !bDontDownload)
							{
								
								download.GetProgress(ar, out status, out curTransferred, out total);
								switch (status)
								{
									case DownloadProgress.Preparing:
										cb.TaskProgress( Strings.ReadingFileInfo, 0 );
										break;
									case DownloadProgress.Initialize:
										cb.TaskProgress( Strings.FileTransferInitialize, 0 );
										break;
									case DownloadProgress.Download:
										cb.TaskProgress( Strings.FileTransferDownload, (int)( curTransferred-prevTransferred) );
										prevTransferred = curTransferred;
										break;
									case DownloadProgress.Finished:
										cb.TaskProgress( Strings.FileTansferFinish, 0 );
										break;
								}
								// Abort cancels the transfer, shows a message and returns false;
								// the stream and read-only attribute are restored by the finally
								// blocks.
								if (cb.Aborting)
								{
									bDontDownload = true;
									download.CancelDownload(ar);
									SystemInstances.Engine.MessageService.Error( Strings.DownloadCancel );
									return false;
								}
								Application.DoEvents();
								Thread.Sleep(10);
							}
						}
						catch(Exception _e)
						{
							// A transfer error is shown; only a lost connection ends with false,
							// otherwise control goes on to EndDownload.
							SystemInstances.Engine.MessageService.Error( _e.Message );

							if(!_onlineDevice.IsConnected)
								return false;
						}
						finally
						{
							stream.Close();
						}
						download.EndDownload(ar);
					}

					return true;
				}
				else
					throw new Exception(Strings.NoFile);
			}
			catch(Exception ex) 
			{
				if(!cb.Aborting && !( ex is CancelledByUserException ) )
					SystemInstances.Engine.MessageService.Error(ex.Message);
			
				return false;
			}
			finally
			{
				// Runs on every exit path so the host file gets its read-only attribute back.
				if(bReadOnlyTmp)
				{
					System.IO.FileInfo fileinfotmp = new System.IO.FileInfo(stPathAndFileNameHost);
					fileinfotmp.IsReadOnly = true;
				}
			}
		}


		/// <param name="stPathHost">lokaler Pfad</param>
		/// <param name="stPathRts">Pfad auf dem RTS</param>
		private bool DownloadDirectoriesRecursively( string stPathHost, string stPathRts, IDirInfo[] infos, IProgressCallback cb, bool bVerboseMode)
		{
			// Sends a host directory tree to stPathRts. infos is the listing of the parent device
			// directory and decides whether the directory must be created. Nested calls pass
			// verbose false, so only the top level asks before reusing an existing directory.
			bool bDontCreateDir = false;
			string	stDirName = Path.GetFileName( stPathHost );

			if (infos!=null)
			{
				foreach(IDirInfo info in infos)
				{
					// A matching name with Flag 2 counts as an existing directory, which is reused
					// instead of created.
					string dirname = Path.GetFileName( info.Name ).Replace("\\", "/");
					if ( dirname == stDirName )
					{
						if ( info.Flag == 2 )
						{
							if ( bVerboseMode )
								if (PromptResult.Cancel == SystemInstances.Engine.MessageService.Prompt( 
									String.Format(Strings.Prompt_DirectoryExists, info.Name),
									PromptChoice.OkCancel,
									PromptResult.Cancel))
									return false;

							bDontCreateDir = true; 

							break;
						}
					}
				}
			}

			if(!bDontCreateDir)
			{
				// A missing directory is created first, and a failure to create it ends the whole
				// tree.
				cb.NextTask( stPathRts, -1, string.Empty );
				if (!CreateRuntimeDirectoryNoUI( stPathRts ) ) 
					return false;
			}

			// Subdirectories are sent before files, and the fresh listing of this device directory
			// is passed down for their existence and overwrite checks.
			string[] dirs = Directory.GetDirectories(stPathHost);
			IDirInfo[] newInfos = GetDirectoryInfosRT(stPathRts, cb);

			foreach(string dir in dirs)
			{
				string stHostDir    = Path.Combine( stPathHost, dir );
				string stRemoteDir  = stPathRts + "/" + Path.GetFileName( dir );

				// A null listing, as returned after an abort, stops the recursion.
				if( newInfos == null || !DownloadDirectoriesRecursively(stHostDir, stRemoteDir, newInfos, cb, false ) )
					return false;
			}


			string[] files = Directory.GetFiles(stPathHost);
			foreach(string stPathAndFileName in files)
			{
				if(!DownloadFileToRT(stPathAndFileName, stPathRts, newInfos, cb, false ))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Reads a device directory listing asynchronously, polling every 100 ms with message
		/// pumping. When the user aborts it cancels the request and returns null.
		/// </summary>
		private IDirInfo[] GetDirectoryInfosRT(string stPathRT, IProgressCallback cb)
		{
			IDirectoryFunctionService dirSrv = _onlineDevice.CreateDirFunctionService();
			cb.TaskProgress( Strings.ReadingFileInfo );
			IAsyncResult ar = dirSrv.BeginGetDirectoryInfos(null, null, stPathRT, true );
			while (!ar.IsCompleted)
			{
				if (cb.Aborting)
				{
					dirSrv.CancelGetDirectoryInfo(ar);
					return null;
				}
				Application.DoEvents();
				Thread.Sleep(100);
			}

			return dirSrv.EndGetDirectoryInfo(ar);
		}

		/// <summary>
		/// Download sends the selected host directories and then the selected host files into the
		/// current runtime directory, then refreshes the runtime tree.
		/// </summary>
		private void OnDownloadButtonClick(object sender, EventArgs e)
		{
			String[] Files = SelectedHostFiles();
			String[] Directories = SelectedHostDirectories();
			_deviceObject = _comEditor.GetDeviceObject( false );

			IProgressCallback cb = SystemInstances.Engine.StartLengthyOperation();
			cb.NextTask( Strings.FileOperationPreparing, -1, string.Empty);

			if (!_onlineDevice.IsConnected)
				cb.NextTask( Strings.TryToConnect, -1, string.Empty );

			object owner = new object();
			try
			{
				_onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(_deviceObject.MetaObject.ObjectGuid) as IOnlineDevice3;
				_onlineDevice.SharedConnect( owner );
			}
			catch( Exception ce )
			{
				cb.Finish();
				if(!(ce is CancelledByUserException))
				{
					SystemInstances.Engine.MessageService.Error( ce.Message );
					Reset();
				}
				return;
			}

			cb.Abortable = true;
			try
			{
				// The listing of the target directory drives the overwrite checks; a null result
				// after an abort skips the whole transfer.
				IDirInfo[] DirInfoRTS  = GetDirectoryInfosRT(_modelRuntime.CurrentPath, cb);

				if (DirInfoRTS!=null)
				{
					bool result = true;
					foreach(string dir in Directories)
					{
						string stLocalPath = Path.Combine(_modelHost.CurrentFolder, dir);
						// Builds the device directory path: "/" and "logs" give "/logs", "cfg"
						// gives "cfg/logs", and an empty path leaves "logs".
						string stRemotePath = Path.GetFileName(dir);

						if( _modelRuntime.CurrentPath != String.Empty )
						{
							if ( _modelRuntime.CurrentPath.EndsWith("/") )
								stRemotePath = _modelRuntime.CurrentPath + stRemotePath;
							else 
								stRemotePath = _modelRuntime.CurrentPath + "/" + stRemotePath;
						}
						result = DownloadDirectoriesRecursively(dir, stRemotePath, DirInfoRTS, cb, true );
					}

					if( result == true )
					{
						foreach(string file in Files)
						{
							// Files go straight into the current runtime path; at the first
							// failure the host folder is assigned to itself and the loop stops.
							if(!DownloadFileToRT(file, _modelRuntime.CurrentPath, DirInfoRTS, cb, true ))
							{
								_modelHost.CurrentFolder = _modelHost.CurrentFolder;
								break;
							}

						}
					}
				}
			}
			catch{}
			finally
			{
				// Refilled before the connection is released, while it is still usable.
				if(_onlineDevice.IsConnected)
					_modelRuntime.RefillSync( _onlineDevice, _modelRuntime.CurrentPath );

				try { _onlineDevice.SharedDisconnect( owner ); } catch {}
				cb.Finish();
			}
		}

		/// <summary>
		/// Delete for the runtime side: one confirmation, a scan of the selected directories for
		/// contents and, if any has contents, a second confirmation, then the delete under one
		/// progress operation.
		/// </summary>
		private void OnRuntimeDeleteButtonActivate(object sender, EventArgs e)
		{
			IProgressCallback cb = null;
			if (_runtimeTreeTableView.SelectedNodes.Count != 0)
			{
				try
				{
					bool promt = false;
					AbstractRTFSNode[] selectedNodes = SelectedRuntimeNodes();

					if(SystemInstances.Engine.MessageService.Prompt(Strings.FileDeleteAreYouSure, PromptChoice.YesNo,
						PromptResult.Cancel) != PromptResult.Yes)
						return;
				
					cb = SystemInstances.Engine.StartLengthyOperation();
					cb.NextTask(Strings.FileOperationPreparing , -1 , string.Empty);
					cb.Abortable = true;
					
					string currentPath = ((RuntimeRFSModel)_runtimeTreeTableView.Model).CurrentPath;

					//check if setected directories are empty
					foreach (AbstractRTFSNode node in selectedNodes)
					{
						if (node is DirectoryNodeRT)
						{
							if (cb.Aborting)
								break;

							// Builds the full device path and trims a trailing "/": in "/" the
							// name "logs" gives "/logs", in "cfg" it gives "cfg/logs".
							string stDirPath = node.EntryInfo.Name;
							IDirInfo[] infos = null;

							if (currentPath != string.Empty)
							{
								if (currentPath.EndsWith("/"))
									stDirPath = currentPath + stDirPath;
								else 
									stDirPath = currentPath + "/" + stDirPath;

								if (stDirPath.EndsWith("/"))
									stDirPath = stDirPath.Substring(0, stDirPath.Length - 1);
							}
							
							infos = ((RuntimeRFSModel)_runtimeTreeTableView.Model).GetDirectoryEntriesSync(cb, _onlineDevice, stDirPath);

							if (infos != null)
							{
								foreach (IDirInfo info in infos)
								{
									// A directory counts as not empty when it holds any Flag 0
									// entry or any Flag 2 entry other than "." and ".."; the scan
									// stops at the first such directory.
									if ((info.Flag == 2 && info.Name != "." && info.Name != "..") || info.Flag == 0)
									{
										promt = true;
										break;
									}
								}
							}
						}
						if (promt == true)
							break;
					}

					// Aborting during the scan leaves without deleting; the finally block still
					// closes the progress.
					if (cb.Aborting)
						return;
					if(promt)
					{
						if(SystemInstances.Engine.MessageService.Prompt(Strings.FileDeleteDirectorieNotEmpty, PromptChoice.YesNo, 
							PromptResult.Cancel) != PromptResult.Yes)
							return;
					}

					DeleteRuntimeItems(cb, selectedNodes, currentPath);
				}
				finally
				{
					if (cb != null)
						cb.Finish();
				}
			}
		}


		///<param name="onldev">Objekt fuer die OnlineKommunikation</param>
		///<param name="stFilePath">Path of the File on RTS</param>
		private void DeleteRuntimeFileSync(IOnlineDevice onldev, string stFilePath, bool bIsDirectory)
		{
			// Starts a device delete of a file or directory and waits until the callback marks the
			// shared state as done, or until the time limit passes.
			IDirectoryFunctionService dirSrv = _onlineDevice.CreateDirFunctionService();
			IAsyncResult ar = null;
			try
			{
				DirServiceStateInformation state = new DirServiceStateInformation(_onlineDevice.CreateDirFunctionService());
				string relFilePath = stFilePath.Replace("\\", "/");

				if(bIsDirectory)
				{
					ar = dirSrv.BeginDeleteDir(new AsyncCallback(CallbackDeleteRuntimeSync ), state, relFilePath );
					// When the service finished during the Begin call, the callback is invoked
					// here directly.
					if (ar.CompletedSynchronously) 
						CallbackDeleteRuntimeSync(ar);
				}
				else
				{
					ar = dirSrv.BeginDeleteFile(new AsyncCallback(CallbackDeleteRuntimeSync ), state, relFilePath );
					if (ar.CompletedSynchronously) 
						CallbackDeleteRuntimeSync(ar);
				}

				long iStart = DateTime.Now.Ticks;
				// Messages keep being pumped so the callback and the UI can run while this waits.
				while ( state.Infos == null)//do not operate after this method is terminated
				{
					Application.DoEvents();
					// DateTime ticks are 100 ns, so 3 × 10^8 ticks is the limit; after it the
					// method returns without knowing whether the delete finished.
					if( (DateTime.Now.Ticks - iStart) > 3*100000000 ) //30 seconds
						break;
				}
			}
			catch (Exception ensure)
			{
				SystemInstances.Engine.MessageService.Error(ensure.Message);
			}
		}


		/// <summary>
		/// Finishes a delete request; a failure is shown as a generic message. Infos is set in
		/// finally so the waiting loop in DeleteRuntimeFileSync ends on success and on failure
		/// alike.
		/// </summary>
		private void CallbackDeleteRuntimeSync( IAsyncResult result ) 
		{
			DirServiceStateInformation stateInfo = result.AsyncState as DirServiceStateInformation;
			try
			{
				stateInfo.DirService.EndDeleteFile(result);
			}
			catch
			{
				SystemInstances.Engine.MessageService.Error( Strings.FileDeletingFailed );
			}
			finally
			{
				if ( stateInfo!=null )
					stateInfo.Infos  = new IDirInfo[0];
			}
		}

		/// <param name="onlineDevice">Runtime to delete</param>
		/// <param name="stDirPath">Path of the Directory to delete</param>
		private void DeleteRuntimeItemsRecursivelySync(IProgressCallback cb,IOnlineDevice3 onlineDevice, string stDirPath)
		{
			// Empties a device directory depth-first, deleting files and recursing into
			// subdirectories, then deletes the directory itself. "logs" with "a.txt" and "old"
			// deletes logs/a.txt, then logs/old and its contents, then logs.
			IDirInfo[] infos = ((RuntimeRFSModel)_runtimeTreeTableView.Model).GetDirectoryEntriesSync(null, _onlineDevice, stDirPath);

			if (infos != null)
			{
				foreach (IDirInfo info in infos)
				{
					if (cb != null && cb.Aborting)
						return;

					if (info.Flag == 2 && info.Name != "." && info.Name != "..")
						DeleteRuntimeItemsRecursivelySync(cb, onlineDevice, stDirPath + "/" + info.Name);
					else if (info.Flag == 0)
						DeleteRuntimeFileSync(onlineDevice, stDirPath + "/" + info.Name, false);
				}
			}
			// An abort here leaves the directory itself in place.
			if (cb != null && cb.Aborting)
				return;

			DeleteRuntimeFileSync(onlineDevice, stDirPath, true);
		}

		/// <summary>
		/// Deletes the given runtime nodes, each relative to stDirPath, under its own connection to
		/// the device of the editor, then refills the runtime tree.
		/// </summary>
		private void DeleteRuntimeItems(IProgressCallback cb, AbstractRTFSNode[] selectedNodes, string stDirPath)
		{
			object owner = null;
			IOnlineDevice3 onlineDevice = null;
			string currentPath = _modelRuntime.CurrentPath;
			try 
			{
				bool showDlg = false;

				onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(_comEditor.DeviceEditorFrame.Editor.ObjectGuid ) as IOnlineDevice3;

				if(cb != null && !onlineDevice.IsConnected)
					cb.NextTask( Strings.TryToConnect , selectedNodes.Length, string.Empty );

				owner = new object();
				onlineDevice.SharedConnect( owner );

				cb.NextTask(Strings.FileDeleting , selectedNodes.Length, string.Empty );
				foreach (AbstractRTFSNode node in selectedNodes)
				{
					if (cb != null && cb.Aborting)
						break;

					string stFilePath = node.EntryInfo.Name;
					// The first item only shows its name; each later item also moves the progress
					// on by one.
					if(cb != null)
					{
						if(!showDlg)
							cb.TaskProgress(stFilePath);
						else
							cb.TaskProgress(stFilePath, 1);

					}

					// Same path joining and trailing "/" trim as in the delete button handler.
					if (stDirPath != string.Empty)
					{
						if (stDirPath.EndsWith("/"))
							stFilePath = stDirPath + stFilePath;
						else 
							stFilePath = stDirPath + "/" + stFilePath;

						if (stFilePath.EndsWith("/"))
							stFilePath = stFilePath.Substring(0, stFilePath.Length - 1);
					}

					// A directory is emptied first, with its subdirectories handled by the
					// recursive helper, and then deleted.
					if(node is DirectoryNodeRT)
					{
						IDirInfo[] infos = ((RuntimeRFSModel)_runtimeTreeTableView.Model).GetDirectoryEntriesSync(null, _onlineDevice, stFilePath);
						if (infos != null)
						{
							foreach (IDirInfo info in infos)
							{
								if (cb != null && cb.Aborting)
									break;

								if (info.Flag == 2 && info.Name != "." && info.Name != "..")
									DeleteRuntimeItemsRecursivelySync(cb, onlineDevice, stFilePath + "/" + info.Name);
								else if (info.Flag == 0)
									DeleteRuntimeFileSync(onlineDevice, stFilePath + "/" + info.Name, false);
							}
						}

						DeleteRuntimeFileSync(onlineDevice, stFilePath, true);
					}
					else if (node is FileNodeRT)
					{
						DeleteRuntimeFileSync(onlineDevice, stFilePath, false);
					}

					showDlg = true;
				}

				
				// Refilled with the path captured at the start of the method.
				_modelRuntime.RefillSync( onlineDevice, currentPath );
				

			} 
			catch (Exception _e) 
			{
				// Failures are shown and the runtime side reset.
				SystemInstances.Engine.MessageService.Error( _e.Message );
				Reset();
			} 
			finally
			{
				// Disconnect runs only when a device was found and an owner token was created.
				if(onlineDevice != null && owner != null)
					onlineDevice.SharedDisconnect( owner );
			}

			
		}

		
		/// <summary>
		/// Creates one device directory with no progress display, used during recursive download.
		/// The directory service object serves as the connection owner, and it returns false on
		/// failure, showing the error unless the user cancelled.
		/// </summary>
		private bool CreateRuntimeDirectoryNoUI(string stDirName)
		{
			_deviceObject = _comEditor.GetDeviceObject( false );
			_onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(_deviceObject.MetaObject.ObjectGuid) as IOnlineDevice3;

			IDirectoryFunctionService dirSrv = _onlineDevice.CreateDirFunctionService();
			try
			{
				_onlineDevice.SharedConnect(dirSrv);

				stDirName = stDirName.Replace('\\', '/');

				dirSrv.CreateDirectory( stDirName );
			}
			catch( Exception ce ) 
			{
				if (!(ce is CancelledByUserException))
					SystemInstances.Engine.MessageService.Error( ce.Message ); 
			
				return false;
			}
			finally
			{
				try { _onlineDevice.SharedDisconnect(dirSrv); } catch {}
			}
			return true;
		}
		/// <summary>
		/// Creates a directory under the current runtime path with progress and refills the tree.
		/// "cfg" and "new" give "cfg/new"; at an empty path the result is "new".
		/// </summary>
		private void CreateRuntimeDirectory(string stDirname)
		{
			IProgressCallback cb = SystemInstances.Engine.StartLengthyOperation();
			cb.NextTask( Strings.FileOperationPreparing, -1, string.Empty);

			_deviceObject = _comEditor.GetDeviceObject( false );

			_onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(_deviceObject.MetaObject.ObjectGuid) as IOnlineDevice3;
			if (!_onlineDevice.IsConnected)
				cb.NextTask( Strings.TryToConnect, -1, string.Empty );

			IDirectoryFunctionService dirSrv = _onlineDevice.CreateDirFunctionService();
			try
			{
				_onlineDevice.SharedConnect(dirSrv);

				cb.NextTask(Strings.CreatingDirectory, 1, string.Empty);
				cb.TaskProgress(stDirname);

				string stName = stDirname;
				string stPath =  Path.Combine( _modelRuntime.CurrentPath, stName );
				stPath = stPath.Replace('\\', '/');

				dirSrv.CreateDirectory(stPath);
				_modelRuntime.RefillSync( _onlineDevice, _modelRuntime.CurrentPath );
			}
			catch( Exception ce ) 
			{
				if ( !(ce is CancelledByUserException) )
				{
					Reset();
					SystemInstances.Engine.MessageService.Error( ce.Message ); 
				}
			}
			finally
			{
				try { _onlineDevice.SharedDisconnect(dirSrv); } catch {}
				cb.Finish();
			}
		}

		/// <summary>
		/// Updates the runtime buttons for the new selection and disables the host-side actions, so
		/// only the side selected last offers actions.
		/// </summary>
		private void OnRuntimeSelectionChanged(object sender, EventArgs e)
		{
			bool bIsDirUp = false;

			if( _runtimeComboBox.ComboBox.SelectedItem != null )
			{
				// When the model is at the root but the combo shows a deeper path, the combo is
				// rebuilt to show the root.
				if( _modelRuntime.CurrentPath == "" && !(_runtimeComboBox.ComboBox.SelectedItem as string).Equals("/"))
				{
					this.RefreshDropDownRuntime("");
				}
			}

			try 
			{
				_messageLabel.Text = string.Empty;
				_runtimeNodes = SelectedRuntimeNodes();

				if (_runtimeNodes.Length > 0 )
				{
					// A level-up row selected first, or a RefreshNodeRT row at the top of the
					// tree, disables delete and upload.
					if(_runtimeNodes[0] is DirectoryLevelUpRTNode || (_runtimeTreeTableView.Nodes.Count > 0 && _runtimeTreeTableView.GetModelNode(_runtimeTreeTableView.Nodes[0]) is RefreshNodeRT))
					{
						_deleteRuntimeItemButton.Enabled = false;
						_uploadButton.Enabled = false;
						return;
					}
					else
						_deleteRuntimeItemButton.Enabled = true;
				}

				for(int i = 0; i < _runtimeNodes.Length; i++)
				{
					if(_runtimeNodes[i] is DirectoryLevelUpRTNode)
						bIsDirUp = true;
				}

				// Upload needs a current host folder, a non-empty selection and no level-up row in
				// it.
				if( _modelHost.CurrentFolder != String.Empty && !bIsDirUp && this._runtimeTreeTableView.SelectedNodes.Count > 0)
				{
					_uploadButton.Enabled = true;
				}
				// disable upload if no iten is selected
				else if(_runtimeTreeTableView.SelectedNodes.Count == 0)
				{
					_uploadButton.Enabled = false;
					_deleteRuntimeItemButton.Enabled = false;
				}
				else 
				{
					_uploadButton.Enabled = false;
				}

				// Runtime selection disables host download and delete, so the buttons match the
				// side selected last.
				_downloadButton.Enabled = false;
				_deleteHostItemButton.Enabled = false;
			}
			catch (Exception eEx) 
			{
				SystemInstances.Engine.MessageService.Error(eEx.Message);
			}
		}

		/// <summary>
		/// Host counterpart of the runtime selection handler. Download also requires that the
		/// runtime tree does not start with a RefreshNodeRT row.
		/// </summary>
		private void OnHostSelectionChanged(object sender, EventArgs e)
		{
			bool bIsDirUp = false;

			try 
			{
				_messageLabel.Text = string.Empty;
				_hostNodes = SelectedHostNodes();

				if (_hostNodes.Length > 0 )
				{
					if(_hostNodes[0] is DirectoryLevelUpNode)
					{
						_deleteHostItemButton.Enabled = false;
						_downloadButton.Enabled = false;
						return;
					}
					else if( _hostComboBox.ComboBox.SelectedIndex != -1)
						_deleteHostItemButton.Enabled = true;
				}

				for(int i = 0; i < _hostNodes.Length; i++)
				{
					if(_hostNodes[i] is DirectoryLevelUpNode)
						bIsDirUp = true;
				}
				
				// enable download only if no directoryleveup is focused and download is possible
				if(!bIsDirUp && _hostTreeTableView.SelectedNodes.Count > 0
					&& !(_runtimeTreeTableView.Nodes.Count > 0 && 
					_runtimeTreeTableView.GetModelNode(_runtimeTreeTableView.Nodes[0]) is RefreshNodeRT))
				{
					_downloadButton.Enabled = true;
				}
				// disable download if no iten is selected
				else if(_hostTreeTableView.SelectedNodes.Count == 0)
				{
					_downloadButton.Enabled = false;
					_deleteHostItemButton.Enabled = false;
				}
				else 
				{
					_downloadButton.Enabled = false;
				}

				_uploadButton.Enabled = false;
				_deleteRuntimeItemButton.Enabled = false;


			}
			catch (Exception eEx) 
			{
				SystemInstances.Engine.MessageService.Error(eEx.Message);
			}
		}

		/// <summary>
		/// Asks for a name in a dialog and creates that directory on the device only when the
		/// dialog returns OK.
		/// </summary>
		private void OnRuntimeCreateDirectoryButtonClick(object sender, System.EventArgs e)
		{
			try
			{
				DirectoryForm Dlg = new DirectoryForm();
			
				DialogResult Choice = Dlg.ShowDialog();

				if(Choice == DialogResult.OK)
				{
					CreateRuntimeDirectory(Dlg.DirectoryName);
				}
			}
			catch(Exception _e) 
			{
				SystemInstances.Engine.MessageService.Error( _e.Message );
			}
		}


		/// <summary>
		/// Asks once and then deletes every selected host item.
		/// </summary>
		private void OnHostDeleteButtonActivate(object sender, EventArgs e)
		{
			if(_hostTreeTableView.SelectedNodes.Count != 0)
			{
				if (PromptResult.Yes != SystemInstances.Engine.MessageService.Prompt(Strings.FileDeleteAreYouSure,
					PromptChoice.YesNo,
					PromptResult.Cancel))
					return;
	
				this.DeleteHostItem();
			}
		}

		/// <summary>
		/// Deletes the selected host files and directories from disk. Read-only files are left in
		/// place with a warning, and directories are deleted with everything in them.
		/// </summary>
		private void DeleteHostItem()
		{
			bool readOnlyTmp = false;
			_hostNodes = this.SelectedHostNodes();
			this._hostPanel.Enabled  = false;
			this._runtimePanel.Enabled  = false;
			try
			{
				this.UpdateControlStates( false );

				foreach (AbstractFSONode node in _hostNodes)
				{
					if (!(node is DirectoryLevelUpNode))
					{
						if (node is FileNode)
						{
							FileInfo fi = new FileInfo( node.Name );
							// readOnlyTmp keeps the result of the most recently processed file
							// node, and it decides below whether rows are removed from the view.
							readOnlyTmp = fi.IsReadOnly;
							if(readOnlyTmp)
							{
								SystemInstances.Engine.MessageService.Warning(string.Format(Strings.FileIsReadOnly, node.Name));
								readOnlyTmp = true;
							}
							else
								fi.Delete();
						}
						else if (node is DirectoryNode)
							Directory.Delete(node.Name, true);
					}
					
				}
			
				foreach (TreeTableViewNode nodeView in _hostTreeTableView.SelectedNodes)
				{
					// The row at index 0 is never removed here.
					if (nodeView.Index != 0  && !readOnlyTmp)
						nodeView.Remove();
				}
			}
			catch(Exception _e) 
			{
				SystemInstances.Engine.MessageService.Error( _e.Message );
			}
			finally 	
			{ 
				// Focus returns to the host tree and the panels are re-enabled even after an
				// error.
				_hostTreeTableView.Focus();
				this.UpdateControlStates( true ); 
			}

		}

		/// <summary>
		/// The dialog receives the host model to create the folder in.
		/// </summary>
		private void OnHostCreateDirectoryButtonClick(object sender, System.EventArgs e)
		{
			DirectoryHostForm Dlg = new DirectoryHostForm(_modelHost);
			Dlg.ShowDialog();
	
		}


		/// <summary>
		/// Delete runs the same path as the delete button; F5 rebuilds the combo, whose selection
		/// change reconnects and refills the tree.
		/// </summary>
		private void OnRuntimeTreeTableViewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				if (_runtimeNodes.Length>0 && _deleteRuntimeItemButton.Enabled)
					OnRuntimeDeleteButtonActivate(this, new EventArgs());

				e.Handled = true;
			}
			else if ( e.KeyCode == Keys.F5 )
			{
				RefreshDropDownRuntime( _modelRuntime.CurrentPath );
				e.Handled = true;
			}
		}

		/// <summary>
		/// Enter opens the focused runtime row, like a double click.
		/// </summary>
		private void OnRuntimeTreeTableViewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				this.BrowseToRTSelection();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Assigns the current folder to itself, the same assignment other code in this class uses
		/// after host changes.
		/// </summary>
		private void _hostRefreshButton_Activate(object sender, EventArgs e)
		{
			_modelHost.CurrentFolder = _modelHost.CurrentFolder;
		}

		private void _hostTreeTableView_Load(object sender, EventArgs e)
		{
		
		}

		#region IEditorPageAppearance Members

		/// <summary>
		/// Fixed identifier of this page.
		/// </summary>
		public string PageIdentifier
		{
			get
			{
				return "UpDownloadPage";
			}
		}

		/// <summary>
		/// True tells the editor that this page has an online mode.
		/// </summary>
		public bool HasOnlineMode
		{
			get
			{
				return true;
			}
		}

		#endregion

		/// <summary>
		/// IAsyncResult built on a ManualResetEvent: completion is the event being set, and
		/// IsCompleted tests it without waiting.
		/// </summary>
		public class DownloadUploadAsyncResult : IAsyncResult
		{
			private AsyncCallback _callback;
			private object _state;
			private bool _bIsCompletedSynchronously = false;

			private System.Exception _ex = null;

			private ManualResetEvent _waitHandle;

			public DownloadUploadAsyncResult( AsyncCallback callback,object state)
			{
				_callback = callback;
				_state = state;
				_waitHandle = new ManualResetEvent(false);
			}

			/// <summary>
			/// Setting it signals completion and records the flag, without invoking the callback.
			/// </summary>
			public bool SetCompletedSynchronously
			{
				set 
				{
					_waitHandle.Set();
					_bIsCompletedSynchronously = value;
				}
			}

			public Exception Exception
			{
				get { return _ex; }
				set { _ex = value; }
			}

			/// <summary>
			/// Signals completion, then runs the callback; any exception the callback throws is
			/// swallowed.
			/// </summary>
			public void Complete()
			{
				try
				{
					_waitHandle.Set();
					if (_callback != null) 
						_callback(this);
				}
				catch { }
			}

			/// <summary>
			/// Closes the event and drops state and callback; a second call does nothing because
			/// the handle is already null.
			/// </summary>
			public void Dispose()
			{
				if (_waitHandle != null )
				{
					_waitHandle.Close();
					_waitHandle = null;
					_state = null;
					_callback = null;
				}
			}

			/// <summary>
			/// Throws once Dispose has closed the event.
			/// </summary>
			public void Validate()
			{
				if ( _waitHandle == null )
					throw new InvalidOperationException();
			}

			#region IAsyncResult Members

			public object AsyncState
			{
				get { return _state; }
			}

			public bool CompletedSynchronously
			{
				get { return _bIsCompletedSynchronously; }
			}

			/// <summary>
			/// The typed event is exposed here, and the interface property returns the same object.
			/// </summary>
			public ManualResetEvent AsyncWaitHandle
			{
				get { return _waitHandle; }
			}

			System.Threading.WaitHandle IAsyncResult.AsyncWaitHandle 
			{
				get { return this.AsyncWaitHandle; }
			}

			public bool IsCompleted
			{
				// WaitOne with a zero timeout only tests whether the event is set and returns at
				// once.
				get { return _waitHandle.WaitOne(0, false);}
			}
			#endregion
		}

	}
}
