/*
 * Shows logger entries imported from a device in a read-only table with four columns, and routes
 * clicks to handlers that open the source position of an exception entry. The dialog passes the
 * entries' array to ModelImportedLoggerEntries, which turns each entry into a
 * TreeNodeImportedLoggerNodes root. Each node maps a column index to a severity icon, the
 * timestamp, the description text or the component. Mouse-up and double-click on the view go to
 * one ExceptionLogEntryCommonEventHandlers instance that carries the PLC guid. Column widths are
 * recomputed as fixed fractions of the view width when the handle is created and on every resize.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;

#pragma warning disable 1591  // missing XML code comments
#pragma warning disable 1587  // XML comment is not placed on a valid element
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	#region class ImportedLoggerEntriesDialog

	/// <summary>
	/// Summary description for ImportedLoggerEntriesDialog.
	/// </summary>
	[AssociatedOnlineHelpTopic("elrevia.chm::/Log_device.htm")]
	public class ImportedLoggerEntriesDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Kept for the logger name; the model receives only the entry array.
		/// </summary>
		LoggerEntries _entries;
		ExceptionLogEntryCommonEventHandlers _exceptionLogentryEventHandler;

		#region designer generated

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button _buttonClose;
		private TreeTableView _treeViewImportedLoggerEntries;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label _tbLoggerName;
		#endregion

		public ImportedLoggerEntriesDialog(LoggerEntries entries, Guid plcGuid)
		{
			// Must run first, because it creates the tree view and the label that the next lines
			// use.
			InitializeComponent();

			_entries = entries;
			// The model constructor loops over entries.Logger.Entry, so a null array throws here.
			_treeViewImportedLoggerEntries.Model = new ModelImportedLoggerEntries(entries.Logger.Entry);

			_tbLoggerName.Text = _entries.Logger.name;

			/* jump to exception in source code */
			_exceptionLogentryEventHandler = new ExceptionLogEntryCommonEventHandlers();
			// Set before the handlers are attached, so every event they handle already has the
			// guid.
			_exceptionLogentryEventHandler.PLCGuid = plcGuid;
			_treeViewImportedLoggerEntries.MouseUp += new MouseEventHandler(_exceptionLogentryEventHandler.OnTreeTableViewMouseUp);
			_treeViewImportedLoggerEntries.DoubleClick += new EventHandler(_exceptionLogentryEventHandler.OnOpenSourcePositionForException);


		} // ImportedLoggerEntriesDialog(LoggerEntries entries)

		protected override void OnHandleCreated(EventArgs e)
		{
			// Splits the view width 1/10, 1/5, 1/2 and 1/5 across the four columns. Integer
			// division rounds down: a 600-pixel view gives 60, 120, 300 and 120, while a 605-pixel
			// view gives 60, 121, 302 and 121, one pixel short. Indexes 0 to 3 assume the model's
			// four columns are already present.
			base.OnHandleCreated(e);

			// initial fit to ((Control)_treeViewImportedLoggerEntries).Width
			_treeViewImportedLoggerEntries.Columns[0].Width = ((Control)_treeViewImportedLoggerEntries).Width / 10;
			_treeViewImportedLoggerEntries.Columns[1].Width = ((Control)_treeViewImportedLoggerEntries).Width / 5;
			_treeViewImportedLoggerEntries.Columns[2].Width = ((Control)_treeViewImportedLoggerEntries).Width / 2;
			_treeViewImportedLoggerEntries.Columns[3].Width = ((Control)_treeViewImportedLoggerEntries).Width / 5;
		} // OnHandleCreated()


		/// <summary>
		/// called when the window is resized
		/// </summary>
		/// <param name="e"></param>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// The guard skips resizes that arrive before the model has given the view its columns,
			// such as the ones during InitializeComponent.
			if (_treeViewImportedLoggerEntries.Columns.Count != 0)
			{
				// initial fit to ((Control)_treeViewImportedLoggerEntries).Width
				_treeViewImportedLoggerEntries.Columns[0].Width = ((Control)_treeViewImportedLoggerEntries).Width / 10;
				_treeViewImportedLoggerEntries.Columns[1].Width = ((Control)_treeViewImportedLoggerEntries).Width / 5;
				_treeViewImportedLoggerEntries.Columns[2].Width = ((Control)_treeViewImportedLoggerEntries).Width / 2;
				_treeViewImportedLoggerEntries.Columns[3].Width = ((Control)_treeViewImportedLoggerEntries).Width / 5;
			}
		} // OnSizeChanged()

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportedLoggerEntriesDialog));
			this._buttonClose = new System.Windows.Forms.Button();
			this._treeViewImportedLoggerEntries = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this.label1 = new System.Windows.Forms.Label();
			this._tbLoggerName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _buttonClose
			// 
			resources.ApplyResources(this._buttonClose, "_buttonClose");
			this._buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._buttonClose.Name = "_buttonClose";
			this._buttonClose.UseVisualStyleBackColor = true;
			// 
			// _treeViewImportedLoggerEntries
			// 
			resources.ApplyResources(this._treeViewImportedLoggerEntries, "_treeViewImportedLoggerEntries");
			this._treeViewImportedLoggerEntries.BackColor = System.Drawing.SystemColors.Window;
			this._treeViewImportedLoggerEntries.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._treeViewImportedLoggerEntries.DoNotShrinkColumnsAutomatically = false;
			this._treeViewImportedLoggerEntries.ForceFocusOnClick = false;
			this._treeViewImportedLoggerEntries.GridLines = true;
			this._treeViewImportedLoggerEntries.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
			this._treeViewImportedLoggerEntries.HideSelection = true;
			this._treeViewImportedLoggerEntries.ImmediateEdit = false;
			this._treeViewImportedLoggerEntries.Indent = 20;
			this._treeViewImportedLoggerEntries.KeepColumnWidthsAdjusted = false;
			this._treeViewImportedLoggerEntries.Model = null;
			this._treeViewImportedLoggerEntries.MultiSelect = true;
			this._treeViewImportedLoggerEntries.Name = "_treeViewImportedLoggerEntries";
			this._treeViewImportedLoggerEntries.NoSearchStrings = false;
			this._treeViewImportedLoggerEntries.OpenEditOnDblClk = false;
			this._treeViewImportedLoggerEntries.ReadOnly = false;
			this._treeViewImportedLoggerEntries.Scrollable = true;
			this._treeViewImportedLoggerEntries.ShowLines = true;
			this._treeViewImportedLoggerEntries.ShowPlusMinus = false;
			this._treeViewImportedLoggerEntries.ShowRootLines = true;
			this._treeViewImportedLoggerEntries.ToggleOnDblClk = false;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// _tbLoggerName
			// 
			resources.ApplyResources(this._tbLoggerName, "_tbLoggerName");
			this._tbLoggerName.Name = "_tbLoggerName";
			// 
			// ImportedLoggerEntriesDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._tbLoggerName);
			this.Controls.Add(this.label1);
			this.Controls.Add(this._treeViewImportedLoggerEntries);
			this.Controls.Add(this._buttonClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ImportedLoggerEntriesDialog";
			this.ResumeLayout(false);
			this.PerformLayout();

		} // InitializeComponent()

		#endregion

	} // class ImportedLoggerEntriesDialog
	#endregion class ImportedLoggerEntriesDialog


	#region class ModelImportedLoggerEntries

	public class ModelImportedLoggerEntries : AbstractTreeTableModel
	{
		#region ctors

		public ModelImportedLoggerEntries(LoggerEntriesLoggerEntry[] entries)
		{
			// The order of these columns fixes the indexes TreeNodeImportedLoggerNodes uses:
			// severity 0, timestamp 1, description 2, component 3. Only the severity column uses
			// the icon renderer.
			base.UnderlyingModel.AddColumn(Strings.LoggerColumn_Severity, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, IconTextBoxTreeTableViewEditor.TextBox, false);
			base.UnderlyingModel.AddColumn(Strings.LoggerColumn_Timestamp, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			base.UnderlyingModel.AddColumn(Strings.LoggerColumn_Description, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			base.UnderlyingModel.AddColumn(Strings.LoggerColumn_Component, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

			// The assignment stores the array and also yields it for the loop. Entries become
			// roots in array order, with no sorting.
			foreach (LoggerEntriesLoggerEntry entry in _entries = entries)
			{
				base.UnderlyingModel.AddRootNode(new TreeNodeImportedLoggerNodes(entry));
			}
		} // ModelImportedLoggerEntries()
		#endregion ctors

		private LoggerEntriesLoggerEntry[] _entries;

	} // class ModelImportedLoggerEntries
	#endregion class ModelImportedLoggerEntries


	#region class TreeNodeImportedLoggerNodes

	public class TreeNodeImportedLoggerNodes : ITreeTableNode, ILoggerPageDataNode
	{
		LoggerEntriesLoggerEntry _entry;

		#region ctors

		public TreeNodeImportedLoggerNodes(LoggerEntriesLoggerEntry entry)
		{
			_entry = entry;
			// Runs once per node, so every entry loads its own six bitmaps instead of sharing
			// them.
			InitImages();
		} // TreeNodeLoggerNode()
		#endregion ctors


		/// <summary>
		/// LoggerEntriesLoggerEntry.Value
		/// </summary>
		public string Description
		{
			// Same text that the description column shows.
			get
			{
				return _entry.Value;
			}
		} // Description


		public int ChildCount { get { return 0; } }
		/// <summary>
		/// A leaf: GetChild returns null and GetIndex returns -1 for any argument.
		/// </summary>
		public ITreeTableNode GetChild(int nIndex) { return null; }
		public int GetIndex(ITreeTableNode node) { return -1; }

		/// <summary>
		/// These values must match the column order added in ModelImportedLoggerEntries.
		/// </summary>
		const int SEVERITY = 0;
		const int TIMESTAMP = 1;
		const int DESCRIPTION = 2;
		const int COMPONENT = 3;

		/// <summary>
		/// Instance fields despite the upper-case names; only InitImages fills them.
		/// </summary>
		Image IMAGE_ERROR;
		Image IMAGE_WARNING;
		Image IMAGE_INFO;
		Image IMAGE_EXCEPTION;
		Image IMAGE_EMPTY;
		Image IMAGE_DEBUG;

		#region load images

		private void InitImages()
		{
			// All six bitmaps are looked up by resource name relative to LoggerOnlineDataNode.
			// After loading, each one is made transparent in the colour of its top-left pixel.
			IMAGE_ERROR = (Image)SystemInstances.Engine.ResourceManager.GetBitmap(typeof(LoggerOnlineDataNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.Error.bmp");
			IMAGE_WARNING = (Image)SystemInstances.Engine.ResourceManager.GetBitmap(typeof(LoggerOnlineDataNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.Warning.bmp");
			IMAGE_INFO = (Image)SystemInstances.Engine.ResourceManager.GetBitmap(typeof(LoggerOnlineDataNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.Info.bmp");
			IMAGE_EXCEPTION = (Image)SystemInstances.Engine.ResourceManager.GetBitmap(typeof(LoggerOnlineDataNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.Exception.bmp");
			IMAGE_EMPTY = (Image)SystemInstances.Engine.ResourceManager.GetBitmap(typeof(LoggerOnlineDataNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.Empty.bmp");
			IMAGE_DEBUG = (Image)SystemInstances.Engine.ResourceManager.GetBitmap(typeof(LoggerOnlineDataNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.Debug.bmp");

			((Bitmap)IMAGE_ERROR).MakeTransparent(((Bitmap)IMAGE_ERROR).GetPixel(0, 0));
			((Bitmap)IMAGE_WARNING).MakeTransparent(((Bitmap)IMAGE_WARNING).GetPixel(0, 0));
			((Bitmap)IMAGE_INFO).MakeTransparent(((Bitmap)IMAGE_INFO).GetPixel(0, 0));
			((Bitmap)IMAGE_EXCEPTION).MakeTransparent(((Bitmap)IMAGE_EXCEPTION).GetPixel(0, 0));
			((Bitmap)IMAGE_EMPTY).MakeTransparent(((Bitmap)IMAGE_EMPTY).GetPixel(0, 0));
			((Bitmap)IMAGE_DEBUG).MakeTransparent(((Bitmap)IMAGE_DEBUG).GetPixel(0, 0));
		} //  InitImages()
		#endregion load images

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{

				case SEVERITY:
					{
						Image icon = null;
						// Matching is exact and case-sensitive: "Warning", an unknown word or a
						// null severity matches no case and falls through to IMAGE_EMPTY.
						switch (_entry.severity)
						{
							case "information": icon = IMAGE_INFO; break;
							case "warning": icon = IMAGE_WARNING; break;
							case "error": icon = IMAGE_ERROR; break;
							case "exception": icon = IMAGE_EXCEPTION; break;
							case "debug": icon = IMAGE_DEBUG; break;
						}

						if (icon == null)
						{
							icon = IMAGE_EMPTY;
						}
						// The label is empty, so the severity shows as an icon only.
						return new IconLabelTreeTableViewCellData(icon, string.Empty);
					} // SEVERITY
				// Timestamp and component are returned as stored in the entry, with no formatting.
				case TIMESTAMP:
					return _entry.timestamp;
				case DESCRIPTION:
					return _entry.Value;
				case COMPONENT:
					return _entry.component;
			}

			// Any index outside 0 to 3 yields an empty string instead of throwing.
			return string.Empty;
		} // GetValue()

		public bool HasChildren { get { return false; } }

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		} // IsEditable()

		public ITreeTableNode Parent { get { return null; } }

		/// <summary>
		/// Read-only: IsEditable returns false for every column, and both edits and swaps throw.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			throw new System.InvalidOperationException("Not editable!");
		} // SetValue()

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new System.InvalidOperationException("Not swapable!");
		} // SwapChildren()

	} // class TreeNodeImportedLoggerNodes

	#endregion class TreeNodeImportedLoggerNodes

} // namespace PELTELOR.ElreVia.DeviceCommunicationEditor
#pragma warning restore 1591  // missing XML code comments
#pragma warning restore 1587  // XML comment is not placed on a valid element
