#pragma warning disable 1591

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass
{
	using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.DetailViews;
	using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
	using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
	using PELTELOR.ElreVia.AlarmConfigurationObjects;
	using PELTELOR.ElreVia.Controls.Controls;
	using System;
	using System.Collections.Generic;

	[PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopic("ElreVia.chm::/alarm_classes_editor.htm")]
	public abstract class AbstractAlarmClassObjectEditorView : AlarmObjectEditorView, PELTELOR.ElreVia.Core.Views.IEditorView, PELTELOR.ElreVia.Core.Views.IView, IAlarmClassObjectEditorModelListener, IAlarmObjectEditorModelListener
	{
		#region Constructor

		public AbstractAlarmClassObjectEditorView()
		{
			AlarmClassObjectEditorController alarmClassObjectEditorController = new AlarmClassObjectEditorController(this);
			AlarmObjectEditorViewListener = alarmClassObjectEditorController;
			_alarmClassObjectEditorViewListener = alarmClassObjectEditorController;
			_alarmClassObjectEditor = alarmClassObjectEditorController;
			InitializeComponent();
            // we show no visible view until we get one
            _messageDetailView.Visible = false;
            _variableDetailView.Visible = false;
            _executeDetailView.Visible = false;
            _callDetailView.Visible = false;
            _variableDetailView.AlarmClassObjectEditorViewListener = alarmClassObjectEditorController;
            _messageDetailView.AlarmClassObjectEditorViewListener = alarmClassObjectEditorController;
            _executeDetailView.AlarmClassObjectEditorViewListener = alarmClassObjectEditorController;
            _callDetailView.AlarmClassObjectEditorViewListener = alarmClassObjectEditorController;
            _callDetailView.TextBoxFBInstance.LaunchInputAssistantButton.Click += new EventHandler(_callNofiableFbInstanceLaunchInputAssistantButton_Click);
			_toolTip1 = new ImageTooltip();
			_toolTip1.SetToolTip(_cmbAcknownledgement, Strings.AcknowledgeMethod_Tooltip);
			_toolTip1.ToolTipText = Strings.AcknowledgeMethod_Tooltip;

			EnabledChanged += new EventHandler(AlarmClassObjectEditorView_EnabledChanged);
			
			ActivateTreeTableViewContextMenu(_tblNotificationActions);

			// restore splitter positions
			_bFromController = true;
			try
			{
				int lowerSplitter = LocalOptions.Instance.GetAlarmClassLowerSplitterPosition(300);
				_lowerSplitContainer.SplitterDistance = lowerSplitter;
				int upperSplitter = LocalOptions.Instance.GetAlarmClassUpperSplitterPosition(110);
				_upperSplitContainer.SplitterDistance = upperSplitter;
			}
			finally
			{
				_bFromController = false;
			}
		}
        #endregion
        #region Methods
        void AlarmClassObjectEditorView_EnabledChanged(object sender, EventArgs e)
		{
			if (Enabled)
			{
				_tblNotificationActions.BackColor = System.Drawing.Color.White;
				_tblDisplayOptions.BackColor = System.Drawing.Color.White;
				_callDetailView.TableAdditionalParameter.BackColor = System.Drawing.Color.White;
			}
			else
			{
				_tblNotificationActions.BackColor = DISABLED_TABLE_BACKGROUND_COLOR;
				_tblDisplayOptions.BackColor = DISABLED_TABLE_BACKGROUND_COLOR;
				_callDetailView.TableAdditionalParameter.BackColor = DISABLED_TABLE_BACKGROUND_COLOR;
			}
		}
		#endregion
		#region Properties

		/// <summary>
		/// Gets the resource name of the small icon of this view.
		/// </summary>
		protected abstract string SmallIconName
		{
			get;
		}

		public PELTELOR.ElreVia.Core.Objects.IEditor Editor
		{
			get { return _alarmClassObjectEditor; }
		}
        #endregion

		#region MethodsAbstractAlarmObjectEditorView
		protected override void Select(System.Int64 nPosition, Int32 nLength, long lPositionId, short sPositionOffset)
		{
			EmbeddedSubelement verySwitch = EmbeddedSubelement.NoSubelement;
			int iRow = -1;
			byte iColumn = 255;
			Utils.EditorPositionCalculator.DetermineEditorPosition((EditorPosition)nPosition, out verySwitch, out iRow, out iColumn);
			if (0 <= iRow)
			{
				Int32[] modelIds = null;
				switch (verySwitch)
				{
					case EmbeddedSubelement.NotificationActions:
						SetFocus((EditorPosition)nPosition);
						modelIds = new Int32[]{iRow};
						_alarmClassObjectEditorViewListener.SelectedNotificationActionsChanged(modelIds);
						SetFocus((EditorPosition)nPosition, sPositionOffset, (int)nLength);
						// use lPositionId if present
						EditorPosition oDetailsEditorPosition = (EditorPosition)(lPositionId & 255);
						if (EditorPosition.NoEditorPosition != oDetailsEditorPosition)
						{
							SetFocus(oDetailsEditorPosition, sPositionOffset, (int)nLength);
						}

						break;
					case EmbeddedSubelement.ParameterTable:
						int iRowFromModelId = (Int32)(nPosition & 255);
						// select the suitable row in the EmbeddedSubelement
						FocusCell(_tblNotificationActions, iRowFromModelId, (Byte)0, 0, 0, true);
						// inform controller to select suitable row in NotificationActions table
						modelIds = new Int32[] { iRowFromModelId } ;
						_alarmClassObjectEditorViewListener.SelectedNotificationActionsChanged(modelIds);
						SetFocus((EditorPosition)nPosition, (Int16)sPositionOffset, (int)nLength);
						break;
				}
			}
			else
			{
				SetFocus((EditorPosition)lPositionId, sPositionOffset, (int)nLength);
			}
		}
		#endregion

		#region IStandardCommandHandler Members

		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			return _bTableNotificationActionsHasFocus && _alarmClassObjectEditorViewListener.CanExecuteStandardCommand(commandGuid);
		}

		#endregion

		#region IView Members

		public System.Drawing.Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public string Description
		{
			get { return _alarmClassObjectEditorViewListener.Description; }
		}

		public string Caption
		{
			get { return _alarmClassObjectEditorViewListener.Caption; }
		}

		#endregion

		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if (_bTableNotificationActionsHasFocus)
			{
				_alarmClassObjectEditorViewListener.ExecuteStandardCommand(commandGuid);
			}
		}

        /// <summary>
        /// Gets the icon of this view.
        /// </summary>
        public System.Drawing.Icon SmallIcon
		{
			get
			{
				// create the icon with the resource manager
				return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), SmallIconName);
			}
		}

		#region Overrides
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		public override bool Equals(object obj)
		{
			AbstractAlarmClassObjectEditorView another = obj as AbstractAlarmClassObjectEditorView;
			bool bRetVal = false;
			if (null != another)
			{
				bRetVal = _alarmClassObjectEditorViewListener.Equals(another._alarmClassObjectEditorViewListener);
			}
			return bRetVal;
		}


		public override int GetHashCode()
		{
			return _alarmClassObjectEditorViewListener.GetHashCode();
		}

		#endregion

		private IAlarmClassObjectEditorViewListener _alarmClassObjectEditorViewListener;
		private PELTELOR.ElreVia.Core.Objects.IEditor _alarmClassObjectEditor;
		private bool _bFromController = false;
        private static Dictionary<AcknowledgeMethod, string> s_mapAcknowledgeMethodBitmapNames;

		/// <summary>
		/// Initializes the mapping from acknowledge methods to bitmap names.
		/// </summary>
		static AbstractAlarmClassObjectEditorView()
		{
			s_mapAcknowledgeMethodBitmapNames = new Dictionary<AcknowledgeMethod, string>();
			s_mapAcknowledgeMethodBitmapNames = new Dictionary<AcknowledgeMethod, string>();
            s_mapAcknowledgeMethodBitmapNames.Add(AcknowledgeMethod.AS_ACKNOWLEDGE_WITHOUT_REPORTING, @"ACK_tooltip.png");
            s_mapAcknowledgeMethodBitmapNames.Add(AcknowledgeMethod.STATE_REPORT_AND_STATE_ACKNOWLEDGE, @"ACK_REP_tooltip.png");
            s_mapAcknowledgeMethodBitmapNames.Add(AcknowledgeMethod.STATE_REPORT_AND_SEPARATE_ACKNOWLEDGE, @"ACK_REP_ACK_tooltip.png");
            s_mapAcknowledgeMethodBitmapNames.Add(AcknowledgeMethod.AS_STATE_REPORT, @"REP_tooltip.png");
            s_mapAcknowledgeMethodBitmapNames.Add(AcknowledgeMethod.STATE_REPORT_AND_AS_ACKNOWLEDGE, @"REP_ACK_tooltip.png");
        }

        private Dictionary<SubObject, IAlarmNotifiable> _mapSubObjectToIAlarmNotifiable = new Dictionary<SubObject, IAlarmNotifiable>();
        private Dictionary<AcknowledgeMethod, System.Drawing.Bitmap> _mapAcknowledgeMethodBitmaps = new Dictionary<AcknowledgeMethod, System.Drawing.Bitmap>();
        private bool _bTableNotificationActionsHasFocus = false;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AbstractAlarmClassObjectEditorView));
            this._panelAll = new System.Windows.Forms.Panel();
            this._lowerSplitContainer = new System.Windows.Forms.SplitContainer();
            this._gbNotificationActions = new System.Windows.Forms.GroupBox();
            this._upperSplitContainer = new System.Windows.Forms.SplitContainer();
            this._tblNotificationActions = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.ColumnWidthPreservingTreeTable();
            this._gbDetails = new System.Windows.Forms.GroupBox();
            this._callDetailView = new PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.DetailViews.CallDetailView();
            this._executeDetailView = new PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.DetailViews.ExecuteDetailView();
            this._variableDetailView = new PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.DetailViews.VariableDetailView();
            this._messageDetailView = new PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.DetailViews.MessageDetailView();
            this._gbDisplayOptions = new System.Windows.Forms.GroupBox();
            this._tblDisplayOptions = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.ColumnWidthPreservingTreeTable();
            this._nudPriority = new System.Windows.Forms.NumericUpDown();
            this._gbAcknowledgement = new System.Windows.Forms.GroupBox();
            this._cbAcknownledgeSeparately = new System.Windows.Forms.CheckBox();
            this._cmbAcknownledgement = new System.Windows.Forms.ComboBox();
            this._lbAcknowledgement = new System.Windows.Forms.Label();
            this._cbArchiving = new System.Windows.Forms.CheckBox();
            this._lbPriority = new System.Windows.Forms.Label();
            this._panelAll.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._lowerSplitContainer)).BeginInit();
            this._lowerSplitContainer.Panel1.SuspendLayout();
            this._lowerSplitContainer.Panel2.SuspendLayout();
            this._lowerSplitContainer.SuspendLayout();
            this._gbNotificationActions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._upperSplitContainer)).BeginInit();
            this._upperSplitContainer.Panel1.SuspendLayout();
            this._upperSplitContainer.Panel2.SuspendLayout();
            this._upperSplitContainer.SuspendLayout();
            this._gbDetails.SuspendLayout();
            this._gbDisplayOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._nudPriority)).BeginInit();
            this._gbAcknowledgement.SuspendLayout();
            this.SuspendLayout();
            // 
            // _panelAll
            // 
            resources.ApplyResources(this._panelAll, "_panelAll");
            this._panelAll.Controls.Add(this._lowerSplitContainer);
            this._panelAll.Controls.Add(this._nudPriority);
            this._panelAll.Controls.Add(this._gbAcknowledgement);
            this._panelAll.Controls.Add(this._cbArchiving);
            this._panelAll.Controls.Add(this._lbPriority);
            this._panelAll.Name = "_panelAll";
            // 
            // _lowerSplitContainer
            // 
            resources.ApplyResources(this._lowerSplitContainer, "_lowerSplitContainer");
            this._lowerSplitContainer.Name = "_lowerSplitContainer";
            // 
            // _lowerSplitContainer.Panel1
            // 
            this._lowerSplitContainer.Panel1.Controls.Add(this._gbNotificationActions);
            // 
            // _lowerSplitContainer.Panel2
            // 
            this._lowerSplitContainer.Panel2.Controls.Add(this._gbDisplayOptions);
            this._lowerSplitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this._lowerSplitContainer_SplitterMoved);
            // 
            // _gbNotificationActions
            // 
            resources.ApplyResources(this._gbNotificationActions, "_gbNotificationActions");
            this._gbNotificationActions.Controls.Add(this._upperSplitContainer);
            this._gbNotificationActions.Name = "_gbNotificationActions";
            this._gbNotificationActions.TabStop = false;
            // 
            // _upperSplitContainer
            // 
            resources.ApplyResources(this._upperSplitContainer, "_upperSplitContainer");
            this._upperSplitContainer.Name = "_upperSplitContainer";
            // 
            // _upperSplitContainer.Panel1
            // 
            this._upperSplitContainer.Panel1.Controls.Add(this._tblNotificationActions);
            // 
            // _upperSplitContainer.Panel2
            // 
            this._upperSplitContainer.Panel2.Controls.Add(this._gbDetails);
            this._upperSplitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this._upperSplitContainer_SplitterMoved);
            // 
            // _tblNotificationActions
            // 
            resources.ApplyResources(this._tblNotificationActions, "_tblNotificationActions");
            this._tblNotificationActions.BackColor = System.Drawing.SystemColors.Window;
            this._tblNotificationActions.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._tblNotificationActions.DoNotShrinkColumnsAutomatically = false;
            this._tblNotificationActions.GridLines = true;
            this._tblNotificationActions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._tblNotificationActions.HideSelection = false;
            this._tblNotificationActions.ImmediateEdit = true;
            this._tblNotificationActions.Indent = 20;
            this._tblNotificationActions.KeepColumnWidthsAdjusted = true;
            this._tblNotificationActions.Model = null;
            this._tblNotificationActions.MultiSelect = true;
            this._tblNotificationActions.Name = "_tblNotificationActions";
            this._tblNotificationActions.OpenEditOnDblClk = true;
            this._tblNotificationActions.ReadOnly = false;
            this._tblNotificationActions.Scrollable = true;
            this._tblNotificationActions.ShowLines = false;
            this._tblNotificationActions.ShowPlusMinus = false;
            this._tblNotificationActions.ShowRootLines = false;
            this._tblNotificationActions.SelectionChanged += new System.EventHandler(this._tblNotificationActions_SelectionChanged);
            this._tblNotificationActions.Enter += new System.EventHandler(this._tblNotificationActions_Enter);
            this._tblNotificationActions.Leave += new System.EventHandler(this._tblNotificationActions_Leave);
            // 
            // _gbDetails
            // 
            resources.ApplyResources(this._gbDetails, "_gbDetails");
            this._gbDetails.Controls.Add(this._callDetailView);
            this._gbDetails.Controls.Add(this._executeDetailView);
            this._gbDetails.Controls.Add(this._variableDetailView);
            this._gbDetails.Controls.Add(this._messageDetailView);
            this._gbDetails.Name = "_gbDetails";
            this._gbDetails.TabStop = false;
            // 
            // _callDetailView
            // 
            resources.ApplyResources(this._callDetailView, "_callDetailView");
            this._callDetailView.Name = "_callDetailView";
            // 
            // _executeDetailView
            // 
            resources.ApplyResources(this._executeDetailView, "_executeDetailView");
            this._executeDetailView.Name = "_executeDetailView";
            // 
            // _variableDetailView
            // 
            resources.ApplyResources(this._variableDetailView, "_variableDetailView");
            this._variableDetailView.Name = "_variableDetailView";
            // 
            // _messageDetailView
            // 
            resources.ApplyResources(this._messageDetailView, "_messageDetailView");
            this._messageDetailView.Name = "_messageDetailView";
            // 
            // _gbDisplayOptions
            // 
            resources.ApplyResources(this._gbDisplayOptions, "_gbDisplayOptions");
            this._gbDisplayOptions.Controls.Add(this._tblDisplayOptions);
            this._gbDisplayOptions.Name = "_gbDisplayOptions";
            this._gbDisplayOptions.TabStop = false;
            // 
            // _tblDisplayOptions
            // 
            resources.ApplyResources(this._tblDisplayOptions, "_tblDisplayOptions");
            this._tblDisplayOptions.BackColor = System.Drawing.SystemColors.Window;
            this._tblDisplayOptions.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._tblDisplayOptions.DoNotShrinkColumnsAutomatically = false;
            this._tblDisplayOptions.GridLines = true;
            this._tblDisplayOptions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._tblDisplayOptions.HideSelection = false;
            this._tblDisplayOptions.ImmediateEdit = true;
            this._tblDisplayOptions.Indent = 20;
            this._tblDisplayOptions.KeepColumnWidthsAdjusted = true;
            this._tblDisplayOptions.Model = null;
            this._tblDisplayOptions.MultiSelect = false;
            this._tblDisplayOptions.Name = "_tblDisplayOptions";
            this._tblDisplayOptions.OpenEditOnDblClk = true;
            this._tblDisplayOptions.ReadOnly = false;
            this._tblDisplayOptions.Scrollable = true;
            this._tblDisplayOptions.ShowLines = false;
            this._tblDisplayOptions.ShowPlusMinus = false;
            this._tblDisplayOptions.ShowRootLines = false;
            // 
            // _nudPriority
            // 
            resources.ApplyResources(this._nudPriority, "_nudPriority");
            this._nudPriority.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this._nudPriority.Name = "_nudPriority";
            this._nudPriority.ValueChanged += new System.EventHandler(this._nudPriority_ValueChanged);
            // 
            // _gbAcknowledgement
            // 
            resources.ApplyResources(this._gbAcknowledgement, "_gbAcknowledgement");
            this._gbAcknowledgement.Controls.Add(this._cbAcknownledgeSeparately);
            this._gbAcknowledgement.Controls.Add(this._cmbAcknownledgement);
            this._gbAcknowledgement.Controls.Add(this._lbAcknowledgement);
            this._gbAcknowledgement.Name = "_gbAcknowledgement";
            this._gbAcknowledgement.TabStop = false;
            // 
            // _cbAcknownledgeSeparately
            // 
            resources.ApplyResources(this._cbAcknownledgeSeparately, "_cbAcknownledgeSeparately");
            this._cbAcknownledgeSeparately.Name = "_cbAcknownledgeSeparately";
            this._cbAcknownledgeSeparately.UseVisualStyleBackColor = true;
            this._cbAcknownledgeSeparately.CheckedChanged += new System.EventHandler(this._cbAcknownledgeSeparately_CheckedChanged);
            // 
            // _cmbAcknownledgement
            // 
            this._cmbAcknownledgement.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbAcknownledgement.FormattingEnabled = true;
            resources.ApplyResources(this._cmbAcknownledgement, "_cmbAcknownledgement");
            this._cmbAcknownledgement.Name = "_cmbAcknownledgement";
            this._cmbAcknownledgement.SelectedIndexChanged += new System.EventHandler(this._cmbAcknownledgement_SelectedIndexChanged);
            // 
            // _lbAcknowledgement
            // 
            resources.ApplyResources(this._lbAcknowledgement, "_lbAcknowledgement");
            this._lbAcknowledgement.Name = "_lbAcknowledgement";
            // 
            // _cbArchiving
            // 
            resources.ApplyResources(this._cbArchiving, "_cbArchiving");
            this._cbArchiving.Name = "_cbArchiving";
            this._cbArchiving.UseVisualStyleBackColor = true;
            this._cbArchiving.CheckedChanged += new System.EventHandler(this._cbArchiving_CheckedChanged);
            // 
            // _lbPriority
            // 
            resources.ApplyResources(this._lbPriority, "_lbPriority");
            this._lbPriority.Name = "_lbPriority";
            // 
            // AlarmClassObjectEditorView
            // 
            this.Controls.Add(this._panelAll);
            resources.ApplyResources(this, "$this");
            this.Name = "AlarmClassObjectEditorView";
            this._panelAll.ResumeLayout(false);
            this._panelAll.PerformLayout();
            this._lowerSplitContainer.Panel1.ResumeLayout(false);
            this._lowerSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._lowerSplitContainer)).EndInit();
            this._lowerSplitContainer.ResumeLayout(false);
            this._gbNotificationActions.ResumeLayout(false);
            this._upperSplitContainer.Panel1.ResumeLayout(false);
            this._upperSplitContainer.Panel1.PerformLayout();
            this._upperSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._upperSplitContainer)).EndInit();
            this._upperSplitContainer.ResumeLayout(false);
            this._gbDetails.ResumeLayout(false);
            this._gbDisplayOptions.ResumeLayout(false);
            this._gbDisplayOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._nudPriority)).EndInit();
            this._gbAcknowledgement.ResumeLayout(false);
            this._gbAcknowledgement.PerformLayout();
            this.ResumeLayout(false);

		}


        #endregion

		// --- event handling
		
		#region Designer code
		private void _nudPriority_ValueChanged(object sender, EventArgs e)
		{
			if (!_bFromController)
			{
				_alarmClassObjectEditorViewListener.PriorityChanged((byte) _nudPriority.Value);
			}
		}

		private void _cbArchiving_CheckedChanged(object sender, EventArgs e)
		{
			if (!_bFromController)
			{
				_alarmClassObjectEditorViewListener.ArchivingChanged(_cbArchiving.Checked);
			}
		}

		private void _cbAcknownledgeSeparately_CheckedChanged(object sender, EventArgs e)
		{
			if (!_bFromController)
			{
				_alarmClassObjectEditorViewListener.AcknowledgeSeparatelyChanged(_cbAcknownledgeSeparately.Checked);
			}
		}

		private void _cmbAcknownledgement_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!_bFromController)
			{
				AcknowledgeMethod oAcknowledgeMethod = (AcknowledgeMethod)_cmbAcknownledgement.SelectedItem;
				// inform the controller
				_alarmClassObjectEditorViewListener.AcknowledgeMethodChanged(oAcknowledgeMethod);

				// update the tooltip image
				SetAcknowledgeMethodTooltip(oAcknowledgeMethod);
			}
		}

		private void _tblNotificationActions_SelectionChanged(object sender, EventArgs e)
		{
			AlarmNotificationTreeTableModel oCurrentModel = (AlarmNotificationTreeTableModel)_tblNotificationActions.Model;

			// get all selected nodes
			TreeTableViewNode[] oSelection = new TreeTableViewNode[_tblNotificationActions.SelectedNodes.Count];
			_tblNotificationActions.SelectedNodes.CopyTo(oSelection, 0);
			// the model ids for the selected rows are needed, 
			List<Int32> lstNodeIndices = new List<Int32>();
			foreach(TreeTableViewNode oTableNode in oSelection)
			{
				AlarmNotificationTreeTableNode oModelNode = (AlarmNotificationTreeTableNode)_tblNotificationActions.GetModelNode(oTableNode);
				lstNodeIndices.Add(oCurrentModel.Sentinel.GetIndex(oModelNode));
			}
			{
				Int32[] aNodeIndices = lstNodeIndices.ToArray();
				_alarmClassObjectEditorViewListener.SelectedNotificationActionsChanged(aNodeIndices);
			}
		}


		private void _lowerSplitContainer_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			if (!_bFromController)
			{
				LocalOptions.Instance.SetAlarmClassLowerSplitterPosition(e.Y);
			}
		}

		private void _upperSplitContainer_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			if (!_bFromController)
			{
				LocalOptions.Instance.SetAlarmClassUpperSplitterPosition(e.Y);
			}
		}


		private void _callNofiableFbInstanceLaunchInputAssistantButton_Click(object sender, EventArgs e)
		{
			_alarmClassObjectEditorViewListener.FunctionblockInstanceLaunchInputAssistant();
		}

		#endregion

		#region AlarmClassObjectEditorView
		protected override void OnResize(EventArgs e)
		{
			_bFromController = true;
			try
			{
				base.OnResize(e);
			}
			finally
			{
				_bFromController = false;
			}
		}

		private global::PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.DetailViews.CallDetailView _callDetailView;
		private global::PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.DetailViews.ExecuteDetailView _executeDetailView;
		private global::PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.DetailViews.VariableDetailView _variableDetailView;
		private global::PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.DetailViews.MessageDetailView _messageDetailView;
		private System.Windows.Forms.Panel _panelAll;
		private System.Windows.Forms.Label _lbPriority;
		private System.Windows.Forms.NumericUpDown _nudPriority;
		private System.Windows.Forms.CheckBox _cbArchiving;
		private System.Windows.Forms.GroupBox _gbAcknowledgement;
		private System.Windows.Forms.ComboBox _cmbAcknownledgement;
		private System.Windows.Forms.Label _lbAcknowledgement;
		private System.Windows.Forms.CheckBox _cbAcknownledgeSeparately;
		private System.Windows.Forms.GroupBox _gbNotificationActions;
		private System.Windows.Forms.GroupBox _gbDisplayOptions;
		private ColumnWidthPreservingTreeTable _tblDisplayOptions;
		private ColumnWidthPreservingTreeTable _tblNotificationActions;
		private System.Windows.Forms.GroupBox _gbDetails;
		private ImageTooltip _toolTip1;
		private System.Windows.Forms.SplitContainer _lowerSplitContainer;
		private System.Windows.Forms.SplitContainer _upperSplitContainer;

		#endregion

		public void InitializeIntellisenseVariableNotifiable(int iProjectHandle, Guid applObjectGuid,
			PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] inputAssistantCategoriesLValue,
			global::PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] inputAssistantCategoriesRValue,
			global::PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] intellisenseCategories)
		{
			_variableDetailView.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategoriesLValue,
				inputAssistantCategoriesRValue, intellisenseCategories);
		}

        public void InitializeIntellisenseCallNotifiable(int iProjectHandle, Guid applObjectGuid,
            PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] inputAssistantCategories,
            global::PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] intellisenseCategories)
        {
            _callDetailView.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategories,
                intellisenseCategories);
        }

        // raised by controller

		/// <summary>
		/// Set the controller's priority value also in view.
		/// </summary>
		/// <param name="byPriority">Priority.</param>
		public void PriorityChanged(Byte byPriority)
		{
			_bFromController = true;
			try
			{
				_nudPriority.Value = byPriority;
			}
			finally
			{
				_bFromController = false;
			}
		}

		/// <summary>
		/// Set the controller's archiving value also in view.
		/// </summary>
		/// <param name="bArchiving">True if alarm class is to be archived.</param>
		public void ArchivingChanged(bool bArchiving)
		{
			_bFromController = true;
			try
			{
				_cbArchiving.Checked = bArchiving;
			}
			finally
			{
				_bFromController = false;
			}
		}

		public void SetFocus(EditorPosition position)
		{
			SetFocus(position, 0, 0);
		}

		/// <summary>
		/// Sets the input focus to a (sub-)element of the text, at a given offset.
		/// 0 is the start position of the element, 1 is the first position after the start position.
		/// </summary>
		/// <param name="position">Position (e. g. error position).</param>
		/// <param name="sPositionOffset">Offset at the position in which page error box is to be placed; 0 or positive offset from the beginning of the page.</param>
		/// <param name="iLength">Length of error marker.</param>
		public void SetFocus(EditorPosition position, Int16 sPositionOffset, Int32 iLength)
		{
			// first clear other edit positions
			_tblNotificationActions.SetEditPositionOffset(null, -1, -1, true);
			_tblDisplayOptions.SetEditPositionOffset(null, -1, -1, true);
			_callDetailView.TableAdditionalParameter.SetEditPositionOffset(null, -1, -1, true);

			switch (position)
			{
				case EditorPosition.Priority:
					_nudPriority.Focus();
					break;
				case EditorPosition.Archiving:
					_cbArchiving.Focus();
					break;
				case EditorPosition.AcknowledgeMode:
					_cmbAcknownledgement.Focus();
					break;
				case EditorPosition.AcknowledgeMethod:
					_cbAcknownledgeSeparately.Focus();
					break;
				case EditorPosition.VariableNotifiableLValue:
					ActivateDetailView(SubObject.VariableNotifiable);
					SetFocus(_variableDetailView.TextBoxLValue, sPositionOffset, iLength);
					break;
				case EditorPosition.VariableNotifiableRValue:
					ActivateDetailView(SubObject.VariableNotifiable);
					SetFocus(_variableDetailView.TextBoxRValue, sPositionOffset, iLength);
					break;
				case EditorPosition.MessageNotifiableMessage:
					ActivateDetailView(SubObject.MessageNotifiable);
					_messageDetailView.TextBoxMessage.Focus();
					_messageDetailView.TextBoxMessage.Select(sPositionOffset, iLength);
					break;
				case EditorPosition.ExecuteNotifiableExecutable:
					ActivateDetailView(SubObject.ExecuteNotifiable);
					_executeDetailView.TextBoxExecutable.Focus();
					_executeDetailView.TextBoxExecutable.Select(sPositionOffset, iLength);
					break;
				case EditorPosition.ExecuteNotifiableParameter:
					ActivateDetailView(SubObject.ExecuteNotifiable);
					_executeDetailView.TextBoxParameter.Focus();
					_executeDetailView.TextBoxParameter.Select(sPositionOffset, iLength);
					break;
				case EditorPosition.CallNotifiableFBInstance:
					ActivateDetailView(SubObject.CallNotifiable);
					SetFocus(_callDetailView.TextBoxFBInstance, sPositionOffset, iLength);
					break;
				default:
					EmbeddedSubelement verySwitch = EmbeddedSubelement.NoSubelement;
					int iRow = -1;
					byte iColumn = 0xFF;
					if (Utils.EditorPositionCalculator.DetermineEditorPosition(position, out verySwitch, out iRow, out iColumn))
					{
						ColumnWidthPreservingTreeTable oTableToSelect = null;
						switch (verySwitch)
						{
							case EmbeddedSubelement.NotificationActions:
								oTableToSelect = _tblNotificationActions;
								break;
							case EmbeddedSubelement.DisplayOptions:
								iRow = FindRow(iRow);
								oTableToSelect = _tblDisplayOptions;
								break;
							case EmbeddedSubelement.AdditionalParameterStructure:
								oTableToSelect = _callDetailView.TableAdditionalParameter;
								break;
						}

						FocusCell(oTableToSelect, iRow, iColumn, sPositionOffset, iLength, true);
					}
					break;
			}

		}

		/// <summary>
		/// Sets the focus to the notification actions table.
		/// </summary>
		/// <param name="iRow">Row to focus, zero based.</param>
		/// <param name="iCol">Column to focus, zero based.</param>
		public void FocusCell(Int32 iRow, Int32 iCol)
		{
			this.FocusCell(_tblNotificationActions, iRow, (Byte)iCol, 0, 0, false);
		}

		/// <summary>
		/// Set the acknowledge methods supported by the alarm class.
		/// </summary>
		/// <param name="acknowledgeMethods">Array of all currently supported acknowledge methods.</param>
		public void SetAcknowledgeMethods(AcknowledgeMethod[] acknowledgeMethods)
		{
			_bFromController = true;
			try
			{
				_mapAcknowledgeMethodBitmaps = new Dictionary<AcknowledgeMethod, System.Drawing.Bitmap>();
				
				// fill combo box items
				_cmbAcknownledgement.Items.Clear();
				foreach (AcknowledgeMethod acknowledgeMethod in acknowledgeMethods)
				{
					_cmbAcknownledgement.Items.Add(acknowledgeMethod);

					//check if we have a name for the bitmap
					string stBitmapName = null;
					if (s_mapAcknowledgeMethodBitmapNames.TryGetValue(acknowledgeMethod, out stBitmapName))
					{
						// load the bitmap with the resource manager
						System.Drawing.Bitmap bitmap = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetBitmap(this.GetType(), @"PELTELOR.ElreVia.AlarmConfigurationEditors.Resources." + stBitmapName);
						if (null != bitmap)
						{
							_mapAcknowledgeMethodBitmaps.Add(acknowledgeMethod, bitmap);
						}
					}
				}
			}
			finally
			{
				_bFromController = false;
			}
		}

		/// <summary>
		/// Call by controller to update the dialog.
		/// </summary>
		/// <param name="acknowledgeMethod">Acknowledge method to set</param>
		public void AcknowledgeMethodChanged(AcknowledgeMethod acknowledgeMethod)
		{
			_bFromController = true;
			try
			{
				_cmbAcknownledgement.SelectedItem = acknowledgeMethod;
				SetAcknowledgeMethodTooltip(acknowledgeMethod);
			}
			finally
			{
				_bFromController = false;
			}
		}

		/// <summary>
		/// Call by controller to update the dialog.
		/// </summary>
		/// <param name="bAcknowledgeSeparately">True if alarms are to be acknowledged separately.</param>
		public void AcknowledgeSeparatelyChanged(bool bAcknowledgeSeparately)
		{
			_bFromController = true;
			try
			{
				_cbAcknownledgeSeparately.Checked = bAcknowledgeSeparately;
			}
			finally
			{
				_bFromController = false;
			}
		}

		public void SetTableModel(AlarmNotificationTreeTableModel tableModel)
		{
			_bFromController = true;
			try
			{
				try
				{
					_tblNotificationActions.Model = tableModel;
				}
				catch
				{
				}
			}
			finally
			{
				_bFromController = false;
			}
		}

		/// <summary>
		/// Select all table rows.
		/// </summary>
		public void SelectAll()
		{
			_bFromController = true;
			try
			{
				foreach (TreeTableViewNode node in _tblNotificationActions.Nodes)
				{
					node.Selected = true;
				}
			}
			finally
			{
				_bFromController = false;
			}	
		}

		public void SetTableModel(DisplayOptionsTreeTableModel tableModel)
		{
			_bFromController = true;
			try
			{
				try
				{
					_tblDisplayOptions.Model = tableModel;
				}
				catch
				{
				}
			}
			finally
			{
				_bFromController = false;
			}
		}

		public void BeginUpdate(AlarmNotificationTreeTableModel tableModel)
		{
			_tblNotificationActions.BeginUpdate();
		}

		public void EndUpdate(AlarmNotificationTreeTableModel tableModel)
		{
			_tblNotificationActions.EndUpdate();
		}

		/// <summary>
		/// Shows DetailViews based on the type of the alarm notifiable.
		/// </summary>
		/// <param name="detailView">Identifies the detail view that is to be activated.</param>
		/// <param name="alarmNotifiable">The current alarm notifiable object.</param>
		public void ActivateDetailView(SubObject detailView, IAlarmNotifiable alarmNotifiable)
		{
			_messageDetailView.Visible = SubObject.MessageNotifiable == detailView;
			_variableDetailView.Visible = SubObject.VariableNotifiable == detailView;
			_executeDetailView.Visible = SubObject.ExecuteNotifiable == detailView;
			_callDetailView.Visible = SubObject.CallNotifiable == detailView;
			if (null == alarmNotifiable)
			{
				_gbDetails.Text = Strings.NotificationTableDetails_Label;
			}
			else
			{
				_gbDetails.Text = alarmNotifiable.Name;
			}

			if (!_mapSubObjectToIAlarmNotifiable.ContainsKey(detailView))
			{
				_mapSubObjectToIAlarmNotifiable.Add(detailView, alarmNotifiable);
			}
		}

		public void LValueChanged(String stLValue)
        {
			_variableDetailView.LValueChanged(stLValue);
        }

		public void RValueChanged(String stRValue)
        {
            _variableDetailView.RValueChanged(stRValue);
        }

		public void MessageChanged(String stMessage)
        {
            _messageDetailView.MessageChanged(stMessage);
        }

        public void ExecutableChanged(String stExecutable)
        {
            _executeDetailView.ExecutableChanged(stExecutable);
        }

        public void ParametersChanged(String stParameters)
        {
            _executeDetailView.ParametersChanged(stParameters);
        }

        public void FunctionblockInstanceChanged(String stFunctionblockInstance)
        {
            _callDetailView.FunctionblockInstanceChanged(stFunctionblockInstance);
        }
        
		public void AdditionalParameterStructureChanged(String stStructure)
        {
            // update group box text
            string strGroupBoxText;
            if (String.IsNullOrEmpty(stStructure))
            {
                strGroupBoxText = Strings.AdditionalParameterStructureEmpty_Text;
            }
            else
            {
                strGroupBoxText = String.Format(Strings.AdditionalParameterStructure_Text, stStructure);
            }
            _callDetailView.GroupBox.Text = strGroupBoxText;
        }

		public void SetTableModel(AdditionalParameterStructureTreeTableModel tableModel)
        {
            _bFromController = true;
            try
            {
                try
                {
                    _callDetailView.TableAdditionalParameter.Model = tableModel;
                }
                catch
                {
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

		public void SetAdditionalParameterStructureError(string stErrorMsg)
        {
            _callDetailView.InvalidPOUType(stErrorMsg);
        }
        
		public void ShowWaitCursor(bool bWaitCursor)
        {
            if (bWaitCursor)
            {
                Cursor = System.Windows.Forms.Cursors.WaitCursor;
            }
            else
            {
                Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

		/// <summary>
		/// Finds a row in the DisplayOptions table. The indices of the DisplayOptions table can be set arbitrarily. The model Id
		/// is store in the TreeTableNode's state property. This method searches for a given Id.
		/// </summary>
		/// <param name="iRowIdentifier">The Id to search for in the DisplayOption table.</param>
		/// <returns>The row index in the table.</returns>
		private int FindRow(int iRowIdentifier)
		{
			int row = -1;
			DisplayOptionsTreeTableModel model = _tblDisplayOptions.Model as DisplayOptionsTreeTableModel;
			if (null != model)
			{
				DisplayOptionsTreeTableNode[] aNodes = model.Nodes;
				if (null != aNodes)
				{
					bool isFound = false;
					int iCurrent = 0;
					while (!isFound && iCurrent < aNodes.Length)
					{
						isFound = iRowIdentifier == (int)aNodes[iCurrent].State;
						if (isFound)
						{
							row = iCurrent;
						}
						else
						{
							iCurrent++;
						}
					}
				}
			}
			return row;
		}

		/// <summary>
		/// Shows DetailViews based on the type of the alarm notifiable that was registered for the detail view.
		/// </summary>
		/// <param name="detailView">Identifies the detail view that is to be activated.</param>
		private void ActivateDetailView(SubObject detailView)
		{
			IAlarmNotifiable alarmNotifiable = null;
			_mapSubObjectToIAlarmNotifiable.TryGetValue(detailView, out alarmNotifiable);
			ActivateDetailView(detailView, alarmNotifiable);
		}

		private void SetAcknowledgeMethodTooltip(AcknowledgeMethod acknowledgeMethod)
		{
			System.Drawing.Bitmap bitmapAcknowledgeMethod = null;
			_mapAcknowledgeMethodBitmaps.TryGetValue(acknowledgeMethod, out bitmapAcknowledgeMethod);
			_toolTip1.Bitmap = bitmapAcknowledgeMethod;
		}

		private void _tblNotificationActions_Enter(object sender, EventArgs e)
		{
			_bTableNotificationActionsHasFocus = true;
		}

		private void _tblNotificationActions_Leave(object sender, EventArgs e)
		{
			_bTableNotificationActionsHasFocus = false;
		}
    }
}

#pragma warning restore 1591
