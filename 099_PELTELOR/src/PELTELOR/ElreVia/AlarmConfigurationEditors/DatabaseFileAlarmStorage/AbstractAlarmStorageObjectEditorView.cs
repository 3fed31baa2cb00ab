/*
 * Windows Forms editor panel for a database-file alarm storage: a subdirectory text box, a choice
 * between no limit, a record-count limit and a storage-size limit with its unit, and a
 * circular-buffer check box. User edits go from the control event handlers to a controller created
 * in the constructor, which acts both as view listener and as editor. The controller side calls
 * back through the model-listener methods to update the controls. The shared _bFromController flag
 * is raised during each such callback, so the change events those updates fire are not sent back
 * to the controller as new user edits. Concrete subclasses supply only the icon resource name.
 */
using System;

using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.RuntimeStorage;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage
{
	[AssociatedOnlineHelpTopicAttribute("ElreVia.chm::/alarm_storage_editor.htm")]
	public abstract class AbstractAlarmStorageObjectEditorView : AlarmObjectEditorView, IEditorView, IDatabaseFileAlarmStorageObjectEditorModelListener, IAlarmObjectEditorModelListener
	{
		private IDatabaseFileAlarmStorageObjectEditorViewListener _databaseFileAlarmStorageObjectEditorViewListener;
		private PELTELOR.ElreVia.Core.Objects.IEditor _databaseFileAlarmStorageObjectEditor;
		System.Collections.Generic.Dictionary<EditorPosition,IObservationType> _mapEditorPositionToIObservationType = new System.Collections.Generic.Dictionary<EditorPosition, IObservationType>();
		System.Collections.Generic.Dictionary<AcknowledgeMethod,Bitmap> _mapAcknowledgeMethodBitmaps = new System.Collections.Generic.Dictionary<AcknowledgeMethod, Bitmap>();
		/// <summary>
		/// True only while a model-listener method is writing to a control. Every control event
		/// handler checks it and stays silent while it is set, which keeps programmatic updates
		/// from being reported as user edits.
		/// </summary>
		private bool _bFromController;

		#region Child controls
		private System.Windows.Forms.Label _lbSubdirectory;
		private System.Windows.Forms.TextBox _tbSubDirectory;
		private System.Windows.Forms.GroupBox _gbLimit;
		private System.Windows.Forms.RadioButton _rbStorageSize;
		private System.Windows.Forms.RadioButton _rbMaxRecordCount;
		private System.Windows.Forms.ComboBox _cmbUnit;
		private System.Windows.Forms.NumericUpDown _nudStorageSize;
		private System.Windows.Forms.NumericUpDown _nudMaxRecordCount;
		private System.Windows.Forms.CheckBox _cbCircularBuffer;
		private System.Windows.Forms.RadioButton _rbNoLimit;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.ComponentModel.IContainer components;
		#endregion

		private ImageTooltip _toolTip1;

		public AbstractAlarmStorageObjectEditorView()
		{
			// One controller instance fills all three roles, so view events, the editor identity
			// and the alarm-object callbacks all reach the same object. It is built before
			// InitializeComponent, so the child controls are still null when the controller
			// receives this view.
			DatabaseFileAlarmStorageObjectEditorController controller = new DatabaseFileAlarmStorageObjectEditorController(this);
			AlarmObjectEditorViewListener = controller;
			_databaseFileAlarmStorageObjectEditorViewListener = controller;
			_databaseFileAlarmStorageObjectEditor = controller;

			InitializeComponent();

			_toolTip1 = new ImageTooltip();
		}

		#region IEditorView Members
		public PELTELOR.ElreVia.Core.Objects.IEditor Editor
		{
			get
			{
				return _databaseFileAlarmStorageObjectEditor;
			}
		}

		/// <summary>
		/// Only the position id is used: it is cast to EditorPosition and passed to SetFocus, and
		/// the text position, length and offset are ignored.
		/// </summary>
		protected override void Select(long nPosition, int nLength, long lPositionId, short sPositionOffset)
		{
			SetFocus((EditorPosition)lPositionId);
		}
		#endregion
		#region IStandardCommandUser Members

		/// <summary>
		/// Command queries and execution, as well as Description and Caption, are forwarded to the
		/// controller unchanged.
		/// </summary>
		public bool CanExecuteStandardCommand(System.Guid commandGuid)
		{
			return _databaseFileAlarmStorageObjectEditorViewListener.CanExecuteStandardCommand(commandGuid);
		}

		#endregion
		#region IObjectView Members

		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return this.SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return _databaseFileAlarmStorageObjectEditorViewListener.Description;
			}
		}

		public string Caption
		{
			get
			{
				return _databaseFileAlarmStorageObjectEditorViewListener.Caption;
			}
		}

		#endregion
		#region ISourceViewer Members
		public void ExecuteStandardCommand(System.Guid commandGuid)
		{
			_databaseFileAlarmStorageObjectEditorViewListener.ExecuteStandardCommand(commandGuid);
		}

		#endregion
		#region private

		protected abstract string SmallIconName { get;}

		/// <summary>
		/// The icon is looked up by the runtime type and the resource name each subclass supplies.
		/// LargeIcon returns this same small icon.
		/// </summary>
		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), SmallIconName);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}
		#endregion

		/// <summary>
		/// Two views are equal when their controllers are equal, and GetHashCode uses the same
		/// controller, so the two stay consistent. Any object that is not such a view, including
		/// null, compares unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			AbstractAlarmStorageObjectEditorView actionView = obj as AbstractAlarmStorageObjectEditorView;

			bool bResult = false;
			if (actionView != null)
			{
				bResult = _databaseFileAlarmStorageObjectEditorViewListener.Equals(actionView._databaseFileAlarmStorageObjectEditorViewListener);
			}
			return bResult;
		}

		public override int  GetHashCode()
		{
			return _databaseFileAlarmStorageObjectEditorViewListener.GetHashCode ();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AbstractAlarmStorageObjectEditorView));
			this._lbSubdirectory = new System.Windows.Forms.Label();
			this._tbSubDirectory = new System.Windows.Forms.TextBox();
			this._gbLimit = new System.Windows.Forms.GroupBox();
			this._rbNoLimit = new System.Windows.Forms.RadioButton();
			this._cmbUnit = new System.Windows.Forms.ComboBox();
			this._nudStorageSize = new System.Windows.Forms.NumericUpDown();
			this._nudMaxRecordCount = new System.Windows.Forms.NumericUpDown();
			this._rbStorageSize = new System.Windows.Forms.RadioButton();
			this._rbMaxRecordCount = new System.Windows.Forms.RadioButton();
			this._cbCircularBuffer = new System.Windows.Forms.CheckBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this._gbLimit.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._nudStorageSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._nudMaxRecordCount)).BeginInit();
			this.SuspendLayout();
			// 
			// _lbSubdirectory
			// 
			resources.ApplyResources(this._lbSubdirectory, "_lbSubdirectory");
			this._lbSubdirectory.Name = "_lbSubdirectory";
			// 
			// _tbSubDirectory
			// 
			resources.ApplyResources(this._tbSubDirectory, "_tbSubDirectory");
			this._tbSubDirectory.Name = "_tbSubDirectory";
			this._tbSubDirectory.TextChanged += new System.EventHandler(this._tbSubDirectory_TextChanged);
			// 
			// _gbLimit
			// 
			this._gbLimit.Controls.Add(this._rbNoLimit);
			this._gbLimit.Controls.Add(this._cmbUnit);
			this._gbLimit.Controls.Add(this._nudStorageSize);
			this._gbLimit.Controls.Add(this._nudMaxRecordCount);
			this._gbLimit.Controls.Add(this._rbStorageSize);
			this._gbLimit.Controls.Add(this._rbMaxRecordCount);
			resources.ApplyResources(this._gbLimit, "_gbLimit");
			this._gbLimit.Name = "_gbLimit";
			this._gbLimit.TabStop = false;
			// 
			// _rbNoLimit
			// 
			resources.ApplyResources(this._rbNoLimit, "_rbNoLimit");
			this._rbNoLimit.Name = "_rbNoLimit";
			this._rbNoLimit.TabStop = true;
			this._rbNoLimit.UseVisualStyleBackColor = true;
			this._rbNoLimit.CheckedChanged += new System.EventHandler(this._rbNoLimit_CheckedChanged);
			// 
			// _cmbUnit
			// 
			this._cmbUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbUnit.FormattingEnabled = true;
			resources.ApplyResources(this._cmbUnit, "_cmbUnit");
			this._cmbUnit.Name = "_cmbUnit";
			this._cmbUnit.SelectedIndexChanged += new System.EventHandler(this._cmbUnit_SelectedIndexChanged);
			// 
			// _nudStorageSize
			// 
			resources.ApplyResources(this._nudStorageSize, "_nudStorageSize");
			this._nudStorageSize.Maximum = new decimal(new int[] {
            -1,
            -1,
            0,
            0});
			this._nudStorageSize.Name = "_nudStorageSize";
			this._nudStorageSize.ValueChanged += new System.EventHandler(this._nudStorageSize_ValueChanged);
			// 
			// _nudMaxRecordCount
			// 
			resources.ApplyResources(this._nudMaxRecordCount, "_nudMaxRecordCount");
			this._nudMaxRecordCount.Maximum = new decimal(new int[] {
            -1,
            -1,
            0,
            0});
			this._nudMaxRecordCount.Name = "_nudMaxRecordCount";
			this._nudMaxRecordCount.ValueChanged += new System.EventHandler(this._nudMaxRecordCount_ValueChanged);
			// 
			// _rbStorageSize
			// 
			resources.ApplyResources(this._rbStorageSize, "_rbStorageSize");
			this._rbStorageSize.Name = "_rbStorageSize";
			this._rbStorageSize.TabStop = true;
			this.toolTip1.SetToolTip(this._rbStorageSize, resources.GetString("_rbStorageSize.ToolTip"));
			this._rbStorageSize.UseVisualStyleBackColor = true;
			this._rbStorageSize.CheckedChanged += new System.EventHandler(this._rbStorageSize_CheckedChanged);
			// 
			// _rbMaxRecordCount
			// 
			resources.ApplyResources(this._rbMaxRecordCount, "_rbMaxRecordCount");
			this._rbMaxRecordCount.Name = "_rbMaxRecordCount";
			this._rbMaxRecordCount.TabStop = true;
			this._rbMaxRecordCount.UseVisualStyleBackColor = true;
			this._rbMaxRecordCount.CheckedChanged += new System.EventHandler(this._rbMaxRecordCount_CheckedChanged);
			// 
			// _cbCircularBuffer
			// 
			resources.ApplyResources(this._cbCircularBuffer, "_cbCircularBuffer");
			this._cbCircularBuffer.Name = "_cbCircularBuffer";
			this._cbCircularBuffer.UseVisualStyleBackColor = true;
			this._cbCircularBuffer.CheckedChanged += new System.EventHandler(this._cbCircularBuffer_CheckedChanged);
			// 
			// DatabaseFileAlarmStorageObjectEditorView
			// 
			this.Controls.Add(this._cbCircularBuffer);
			this.Controls.Add(this._gbLimit);
			this.Controls.Add(this._tbSubDirectory);
			this.Controls.Add(this._lbSubdirectory);
			resources.ApplyResources(this, "$this");
			this.Name = "DatabaseFileAlarmStorageObjectEditorView";
			this._gbLimit.ResumeLayout(false);
			this._gbLimit.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._nudStorageSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._nudMaxRecordCount)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		#region Control Handling
		private void _tbSubDirectory_TextChanged(object sender, EventArgs e)
		{
			if(!_bFromController)
			{
				_databaseFileAlarmStorageObjectEditorViewListener.SubDirectoryChanged(this._tbSubDirectory.Text);
			}
		}

		/// <summary>
		/// Unchecking a radio button also raises CheckedChanged, so each of the three limit
		/// handlers reports only the button that became checked. A user switch from one limit to
		/// another therefore sends exactly one LimitChanged.
		/// </summary>
		private void _rbNoLimit_CheckedChanged(object sender, EventArgs e)
		{
			if(!_bFromController && this._rbNoLimit.Checked)
			{
				_databaseFileAlarmStorageObjectEditorViewListener.LimitChanged(FileLimit.None);
			}
		}

		private void _rbMaxRecordCount_CheckedChanged(object sender, EventArgs e)
		{
			if(!_bFromController && this._rbMaxRecordCount.Checked)
			{
				_databaseFileAlarmStorageObjectEditorViewListener.LimitChanged(FileLimit.Count);
			}
		}

		private void _rbStorageSize_CheckedChanged(object sender, EventArgs e)
		{
			if(!_bFromController && this._rbStorageSize.Checked)
			{
				_databaseFileAlarmStorageObjectEditorViewListener.LimitChanged(FileLimit.StorageSize);
			}
		}

		private void _nudMaxRecordCount_ValueChanged(object sender, EventArgs e)
		{
			if(!_bFromController)
			{
				// The spin box's decimal value is converted to ulong before it is sent; the
				// storage-size handler below does the same.
				_databaseFileAlarmStorageObjectEditorViewListener.CountRecordsChanged((ulong)this._nudMaxRecordCount.Value);
			}
		}

		private void _nudStorageSize_ValueChanged(object sender, EventArgs e)
		{
			if(!_bFromController)
			{
				_databaseFileAlarmStorageObjectEditorViewListener.StorageSizeChanged((ulong)this._nudStorageSize.Value);
			}
		}

		private void _cmbUnit_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(!_bFromController)
			{
				// SelectedItem holds the StorageSizeUnit values added by SetStorageSizeUnits, so
				// the cast yields the unit itself.
				StorageSizeUnit unit = (StorageSizeUnit)this._cmbUnit.SelectedItem;
				_databaseFileAlarmStorageObjectEditorViewListener.StorageSizeUnitChanged(unit);
			}
		}

		private void _cbCircularBuffer_CheckedChanged(object sender, EventArgs e)
		{
			if(!_bFromController)
			{
				_databaseFileAlarmStorageObjectEditorViewListener.CircularBufferChanged(this._cbCircularBuffer.Checked);
			}
		}

		#endregion
		#region IDatabaseFileAlarmStorageObjectEditorModelListener Members

		/// <summary>
		/// Each model-listener setter follows one pattern: raise the flag, write the control, then
		/// clear the flag in finally. An exception from the control therefore does not leave every
		/// handler muted.
		/// </summary>
		public void SubDirectoryChanged(string stSubDirectory)
		{
			_bFromController = true;

			try
			{
				this._tbSubDirectory.Text = stSubDirectory;
			}
			finally
			{
				_bFromController = false;
			}
		}

		/// <summary>
		/// Positions outside the eight handled values move no focus.
		/// </summary>
		public void SetFocus(EditorPosition position)
		{
			switch (position)
			{
				case EditorPosition.SubDirectory:
					this._tbSubDirectory.Focus();
					break;

				case EditorPosition.NoLimit:
					this._rbNoLimit.Focus();
					break;

				case EditorPosition.CountRecords:
					this._rbMaxRecordCount.Focus();
					break;

				case EditorPosition.CountRecordsValue:
					this._nudMaxRecordCount.Focus();
					break;

				case EditorPosition.MaximumStorage:
					this._rbStorageSize.Focus();
					break;

				case EditorPosition.MaximumStorageValue:
					this._nudStorageSize.Focus();
					break;

				case EditorPosition.MaximumStorageUnit:
					this._cmbUnit.Focus();
					break;

				case EditorPosition.CircularBuffer:
					this._cbCircularBuffer.Focus();
					break;

				default:
					// Should never come here
					break;
			}
		}

		/// <summary>
		/// Only the value fields and the circular-buffer box can be toggled here; the radio buttons
		/// and subdirectory box are not. Any other position trips a debug assertion and is
		/// otherwise ignored.
		/// </summary>
		public void SetEnabled(EditorPosition position, bool bEnable)
		{
			switch(position)
			{
				case EditorPosition.CountRecordsValue:
					this._nudMaxRecordCount.Enabled = bEnable;
					break;

				case EditorPosition.MaximumStorageValue:
					this._nudStorageSize.Enabled = bEnable;
					break;

				case EditorPosition.MaximumStorageUnit:
					this._cmbUnit.Enabled = bEnable;
					break;

				case EditorPosition.CircularBuffer:
					this._cbCircularBuffer.Enabled = bEnable;
					break;

				default:
					// Should never come here
					System.Diagnostics.Debug.Assert(false,"Unexpected call of SetEnabled for EditorPosition value = " + position);
					break;
			}
		}

		public void LimitChanged(FileLimit limit)
		{
			_bFromController = true;

			try
			{
				// All three buttons are written, so exactly one ends up checked when limit is one
				// of the three values. The flag keeps their CheckedChanged events from going back
				// to the controller.
				this._rbNoLimit.Checked = FileLimit.None == limit;
				this._rbMaxRecordCount.Checked = FileLimit.Count == limit;
				this._rbStorageSize.Checked = FileLimit.StorageSize == limit;
			}
			finally
			{
				_bFromController = false;
			}
		}

		public void CircularBufferChanged(bool bCircularBuffer)
		{
			_bFromController = true;

			try
			{
				this._cbCircularBuffer.Checked = bCircularBuffer;
			}
			finally
			{
				_bFromController = false;
			}
		}

		public void CountRecordsChanged(ulong ulCountRecords)
		{
			_bFromController = true;

			try
			{
				// Assigning a value outside the spin box's Minimum and Maximum throws
				// ArgumentOutOfRangeException; the finally still clears the flag.
				this._nudMaxRecordCount.Value = ulCountRecords;
			}
			finally
			{
				_bFromController = false;
			}
		}

		public void StorageSizeChanged(ulong ulSize)
		{
			_bFromController = true;

			try
			{
				this._nudStorageSize.Value = ulSize;
			}
			finally
			{
				_bFromController = false;
			}
		}

		public void SetStorageSizeUnits(StorageSizeUnit[] units)
		{
			_bFromController = true;

			try
			{
				// The list is cleared first, so a null array leaves it empty. Selection-change
				// events raised while the list is rebuilt are ignored because the flag is set.
				this._cmbUnit.Items.Clear();
				if(units != null)
				{
					for(int i = 0;i < units.Length;i++)
					{
						this._cmbUnit.Items.Add(units[i]);
					}
				}
			}
			finally
			{
				_bFromController = false;
			}
		}

		public void StorageSizeUnitChanged(StorageSizeUnit unit)
		{
			_bFromController = true;

			try
			{
				this._cmbUnit.SelectedItem = unit;
			}
			finally
			{
				_bFromController = false;
			}
		}
		#endregion
	}
}
