namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Windows.Forms;

    using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.DetailViews;
    using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
    using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist;
    using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
    using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
    using PELTELOR.ElreVia.AlarmConfigurationObjects;
    using PELTELOR.ElreVia.Controls.Controls;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.OnlineHelp;
    using PELTELOR.ElreVia.Core.Views;
    using PELTELOR.ElreVia.InputAssistant;
    using PELTELOR.ElreVia.IECTextEditor;


    /// <summary>
    /// The EditorView for Alarm group, also known as the Alarm table.
    /// </summary>
    [TypeGuid("{9EE9D364-7C51-4153-ABD5-BD9A0C9B29ED}")]
    [AssociatedOnlineHelpTopic("ElreVia.chm::/alarm_groups_editor.htm")]
    public class AlarmGroupObjectEditorView : AlarmObjectEditorView, IEditorView, IAlarmGroupObjectEditorModelListener {
        #region members

        /// <summary>
        /// Reference to the editor's controller for which the view has been constructed for.
        /// </summary>
        private IAlarmGroupObjectEditorViewListener _alarmGroupObjectEditorViewListener;

        /// <summary>
        /// Reference to the application object that is edited in this editor.
        /// </summary>
        private IEditor _alarmGroupObjectEditor;

        /// <summary>
        /// Indicator if a value has been modified from controller (<c>true</c>) or due to user input(<c>false</c>).
        /// </summary>
        private bool _bFromController;

        private System.Windows.Forms.SplitContainer _splitContainer;
        private SingleLineIECTextEditorControl _deactivationControl;
        private System.Windows.Forms.Label _lbDeactivation;
        private ColumnWidthPreservingTreeTable _tblAlarms;
        private System.Windows.Forms.Label _lbTextlist;
        private IconComboBox _cmbArchiving;
        private System.Windows.Forms.Label _lbArchiving;
        private IconComboBox _cmbTextlist;
        private ErrorProvider _errorProvider;
        private System.Windows.Forms.Panel _panelAll;
        private ImageTooltip _toolTip1;
        private System.Windows.Forms.GroupBox _gbDetails;
        private AreaDetailView _areaDetailView;
        private ChangeDetailView _changeDetailView;
        private DigitalDetailView _digitalDetailView;
        private HysteresisDetailView _hysteresisDetailView;
        private System.ComponentModel.IContainer components;

        private static Dictionary<AcknowledgeMethod, string> s_mapAcknowledgeMethodBitmapNames;
        private readonly Dictionary<SubObject, IObservationType> _mapSubObjectToIObservationType = new Dictionary<SubObject, IObservationType>();
        private readonly Dictionary<AcknowledgeMethod, Bitmap> _mapAcknowledgeMethodBitmaps = new Dictionary<AcknowledgeMethod, Bitmap>();

        #endregion


        #region constructor/destructor

        /// <summary>
        /// Initializes static members of the <see cref="AlarmGroupObjectEditorView"/> class.
        /// </summary>
        static AlarmGroupObjectEditorView() {
            s_mapAcknowledgeMethodBitmapNames = new Dictionary<AcknowledgeMethod, string>();

            s_mapAcknowledgeMethodBitmapNames = new Dictionary<AcknowledgeMethod, string>();

            // Maps each acknowledge method to the file name of its tooltip bitmap. Dictionary.Add
            // throws on a duplicate key, so each method may appear only once.
            s_mapAcknowledgeMethodBitmapNames.Add(AcknowledgeMethod.ACK, "ACK_tooltip.png");
            s_mapAcknowledgeMethodBitmapNames.Add(AcknowledgeMethod.REP_ACK, "ACK_REP_tooltip.png");
            s_mapAcknowledgeMethodBitmapNames.Add(AcknowledgeMethod.REP_ACK_ACK, "ACK_REP_ACK_tooltip.png");
            s_mapAcknowledgeMethodBitmapNames.Add(AcknowledgeMethod.REP, "REP_tooltip.png");
            s_mapAcknowledgeMethodBitmapNames.Add(AcknowledgeMethod.REP_ACK_REP, "REP_ACK_tooltip.png");
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AlarmGroupObjectEditorView() {
            // The controller is created before InitializeComponent and stored as all three
            // listener roles. The detail views below receive the same instance.
            AlarmGroupObjectEditorController controller = new AlarmGroupObjectEditorController(this);
            this.AlarmObjectEditorViewListener = controller;
            this._alarmGroupObjectEditorViewListener = controller;
            this._alarmGroupObjectEditor = controller;

            InitializeComponent();

            // All detail views start hidden, and ActivateDetailView decides which one is shown.
            this._areaDetailView.Visible = false;
            this._changeDetailView.Visible = false;
            this._digitalDetailView.Visible = false;
            this._hysteresisDetailView.Visible = false;

            this._areaDetailView.AlarmGroupObjectEditorViewListener = controller;
            this._changeDetailView.AlarmGroupObjectEditorViewListener = controller;
            this._digitalDetailView.AlarmGroupObjectEditorViewListener = controller;
            this._hysteresisDetailView.AlarmGroupObjectEditorViewListener = controller;

            this.EnabledChanged += this.AlarmGroupObjectEditorView_EnabledChanged;

            // register popup menu
            ActivateTreeTableViewContextMenu(this._tblAlarms);

            // initialize tooltips
            this._toolTip1 = new ImageTooltip();

            // initialize user configuration
            this._bFromController = true;
            try {
                int iPos = LocalOptions.Instance.GetAlarmGroupSplitterPosition(200);
                this._splitContainer.SplitterDistance = iPos;
            } finally {
                this._bFromController = false;
            }
        }

        /// <summary>
        /// Event fired when this view is enabled or disabled
        /// </summary>
        /// <param name="sender">The object firing this event</param>
        /// <param name="e">Event arguments for this event</param>
        private void AlarmGroupObjectEditorView_EnabledChanged(object sender, System.EventArgs e) {
            // The table background changes only on enable state changes. Until the first change it
            // keeps the SystemColors.Window set in InitializeComponent.
            if( this.Enabled ) {
                this._tblAlarms.BackColor = System.Drawing.Color.White;
            } else {
                this._tblAlarms.BackColor = DISABLED_TABLE_BACKGROUND_COLOR;
            }
        }

        #endregion


        #region IEditorView Members

        /// <summary>
        /// Gets the editor for this view.
        /// </summary>
        public IEditor Editor {
            get { return this._alarmGroupObjectEditor; }
        }

        /// <summary>
        /// Attempts to select the element at the specified text position.
        /// </summary>
        /// <param name="nPosition">The text position to select.</param>
        /// <param name="nLength">Length of the selection.</param>
        /// <param name="lPositionId">The identifier of the target position for ICE compile error markers</param>
        /// <param name="sPositionOffset">Highlighting offset for ICE compile error markers.</param>
        /// <remarks>
        /// If the there is no element at the text position, the current selection does not change.
        /// </remarks>
        protected override void Select(long nPosition, int nLength, long lPositionId, short sPositionOffset) {
            // These defaults stay in place when DetermineEditorPosition does not fill in the
            // reference arguments. For example, a row of -1 makes FindRow return -1, so the table
            // branch is skipped.
            EmbeddedSubelement sObjId = EmbeddedSubelement.NoEmbeddedSubelement;
            int iRow = -1;
            byte bySubElementIndex = Byte.MaxValue;

            EditorPositionCalculator.DetermineEditorPosition((EditorPosition)nPosition, out sObjId, out iRow, out bySubElementIndex);

            if (EmbeddedSubelement.Monitoring == sObjId) {
                int iPosition = FindRow(iRow);
                if (iPosition >= 0) {
                    this._alarmGroupObjectEditorViewListener.SelectedAlarmsChanged(new int[] { iPosition });

                    // focus 'long Description' position
                    this.SetFocus((EditorPosition)nPosition, sPositionOffset, nLength);

                    // The low byte of lPositionId carries a second editor position for the short
                    // description. For example, 0x1234 & 0xff gives 0x34. When that byte equals
                    // NoEditorPosition, only the long description is focused.
                    EditorPosition epShortDesc = (EditorPosition)(lPositionId & 0xff);
                    if (epShortDesc != EditorPosition.NoEditorPosition) {
                        // focus 'short Description' position
                        SetFocus(epShortDesc, sPositionOffset, nLength);
                    }
                    return;
                }
            }
            // This runs when the position is not in the monitoring table or the row identifier
            // matches no row. The full lPositionId is then used as the editor position.
            SetFocus((EditorPosition)lPositionId, sPositionOffset, nLength);
        }

        /// <summary>
        /// Determines if the specified command is supported by this editor.
        /// </summary>
        /// <param name="commandGuid">The command to test.</param>
        /// <returns>
        /// <c>True</c> if the specified command is supported by
        /// this Editor; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// Valid commands are defined in <see cref="StandardCommands"/> or 
        /// left to individual editors to define.
        /// </remarks>
        /// <seealso cref="StandardCommands"/>
        public new bool CanExecuteStandardCommand(Guid commandGuid) {
            //required to add "new" to avoid warning CS0108
            return this._alarmGroupObjectEditorViewListener.CanExecuteStandardCommand(commandGuid);
        }

        /// <summary>
        /// Gets the iconic representation of this Editor in a large format.
        /// </summary>
        public Icon LargeIcon {
            // The large icon is the same instance as the small one.
            get { return this.SmallIcon; }
        }

        /// <summary>
        /// Gets the description of the view.
        /// </summary>
        public string Description {
            get { return this._alarmGroupObjectEditorViewListener.Description; }
        }

        /// <summary>
        /// Gets the caption of this editor view.
        /// </summary>
        /// <remarks>
        /// This corresponds to Editor.Instance.Owner.Name in most simple cases except for editors derived from TextEditor and
        /// GraphicalEditor. Those can provide a different behavior.
        /// </remarks>
        public string Caption {
            get { return this._alarmGroupObjectEditorViewListener.Caption; }
        }

        /// <summary>
        /// Executes the specified standard command.
        /// </summary>
        /// <param name="commandGuid">The command to execute.</param>
        /// <remarks>
        /// Valid commands are defined in <see cref="StandardCommands"/> or 
        /// left to individual editors to define.
        /// 
        /// If a call to this method throws an exception, the failed command might have introduced an inconsistency.
        /// </remarks>
        /// <exception cref="ElreVia.Core.Commands.CommandNotSupportedException">If passed command is not supported by this editor.</exception>
        /// <exception cref="System.ArgumentNullException">If <c>commandGuid = Guid.Empty</c>.</exception>
        public new void ExecuteStandardCommand(Guid commandGuid) {
            //required to add "new" to avoid warning CS0108
            this._alarmGroupObjectEditorViewListener.ExecuteStandardCommand(commandGuid);
        }

        /// <summary>
        /// Gets the Icon for this Editor.
        /// </summary>
        /// <remarks>
        /// While calling this method several times during the lifetime of an object it is guaranteed that it will
        /// always return the same instance of <see cref="System.Drawing.Icon"/>.
        /// </remarks>
        /// <seealso cref="PELTELOR.ElreVia.Core.Components.IEngine.ResourceManager"/>
        public Icon SmallIcon {
            // The name must match the embedded icon resource exactly, including namespace and
            // extension.
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.AlarmGroupSmall.ico"); }
        }

        #endregion


        #region IHandleViewNotification Members

        /// <summary>
        /// Called after the control has been added to the parent's <see cref="Control.ControlCollection"/>.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs" /> containing the event data.</param>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
        }

        /// <summary>
        /// Indirectly called whenever a view is destroyed.
        /// </summary>
        /// <param name="disposing">If <c>true</c> indicates that the object is disposed gracefully, otherwise the garbage collector does the destruction.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }

            // call base class version
            base.Dispose(disposing);
        }

        #endregion

        #region Other functions

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="obj">Another object to compare to.</param>
        /// <returns><c>True</c> if <paramref name="obj" /> and this instance are the same type
        /// and represent the same value; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj) {
            // Two views are equal when their controllers are equal. Each view creates its own
            // controller in the constructor, so equality follows the controller's Equals.
            AlarmGroupObjectEditorView aloev = obj as AlarmGroupObjectEditorView;
            bool bEqual = false;
            if (aloev != null) {
                bEqual = this._alarmGroupObjectEditorViewListener.Equals(aloev._alarmGroupObjectEditorViewListener);
            }
            return bEqual;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode() {
            // The hash comes from the controller, the same object Equals compares, which keeps the
            // two consistent.
            return this._alarmGroupObjectEditorViewListener.GetHashCode();
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            var resources = new ComponentResourceManager(typeof(AlarmGroupObjectEditorView));
            this._panelAll = new Panel();
            this._splitContainer = new SplitContainer();
            this._cmbTextlist = new IconComboBox();
            this._deactivationControl = new SingleLineIECTextEditorControl();
            this._lbDeactivation = new Label();
            this._gbDetails = new GroupBox();
            this._changeDetailView = new ChangeDetailView();
            this._hysteresisDetailView = new HysteresisDetailView();
            this._digitalDetailView = new DigitalDetailView();
            this._areaDetailView = new AreaDetailView();
            this._tblAlarms = new ColumnWidthPreservingTreeTable();
            this._lbTextlist = new Label();
            this._cmbArchiving = new IconComboBox();
            this._lbArchiving = new Label();
            this._errorProvider = new ErrorProvider(this.components);
            this._panelAll.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._splitContainer)).BeginInit();
            this._splitContainer.Panel1.SuspendLayout();
            this._splitContainer.Panel2.SuspendLayout();
            this._splitContainer.SuspendLayout();
            this._gbDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();

            // _panelAll
            // 
            resources.ApplyResources(this._panelAll, "_panelAll");
            this._panelAll.Controls.Add(this._splitContainer);
            this._panelAll.Name = "_panelAll";

            // _splitContainer
            // 
            resources.ApplyResources(this._splitContainer, "_splitContainer");
            this._splitContainer.Name = "_splitContainer";

            // _splitContainer.Panel1
            // 
            this._splitContainer.Panel1.Controls.Add(this._cmbTextlist);
            this._splitContainer.Panel1.Controls.Add(this._deactivationControl);
            this._splitContainer.Panel1.Controls.Add(this._lbDeactivation);
            this._splitContainer.Panel1.Controls.Add(this._tblAlarms);
            this._splitContainer.Panel1.Controls.Add(this._lbTextlist);
            this._splitContainer.Panel1.Controls.Add(this._cmbArchiving);
            this._splitContainer.Panel1.Controls.Add(this._lbArchiving);
            this._splitContainer.Panel1.Resize += this._splitContainer_Panel1_Resize;

            // _splitContainer.Panel2
            // 
            this._splitContainer.Panel2.Controls.Add(this._gbDetails);
            this._splitContainer.SplitterMoved += this._splitContainer_SplitterMoved;

            // _cmbTextlist
            // 
            this._cmbTextlist.DrawMode = DrawMode.OwnerDrawFixed;
            this._cmbTextlist.DropDownStyle = ComboBoxStyle.DropDownList;
            this._cmbTextlist.FormattingEnabled = true;
            this._errorProvider.SetIconPadding(this._cmbTextlist, ((int)(resources.GetObject("_cmbTextlist.IconPadding"))));
            resources.ApplyResources(this._cmbTextlist, "_cmbTextlist");
            this._cmbTextlist.Name = "_cmbTextlist";
            this._cmbTextlist.SelectedIndexChanged += this._cmbTextlist_SelectedIndexChanged;

            // _deactivationControl
            // 
            resources.ApplyResources(this._deactivationControl, "_deactivationControl");
            this._deactivationControl.Name = "_deactivationControl";

            // _lbDeactivation
            // 
            resources.ApplyResources(this._lbDeactivation, "_lbDeactivation");
            this._lbDeactivation.Name = "_lbDeactivation";

            // _tblAlarms
            // 
            resources.ApplyResources(this._tblAlarms, "_tblAlarms");
            this._tblAlarms.BackColor = SystemColors.Window;
            this._tblAlarms.BorderStyle = BorderStyle.Fixed3D;
            this._tblAlarms.DoNotShrinkColumnsAutomatically = false;
            this._tblAlarms.ForceFocusOnClick = false;
            this._tblAlarms.GridLines = true;
            this._tblAlarms.HeaderStyle = ColumnHeaderStyle.Clickable;
            this._tblAlarms.HideSelection = false;
            this._errorProvider.SetIconPadding(this._tblAlarms, ((int)(resources.GetObject("_tblAlarms.IconPadding"))));
            this._tblAlarms.ImmediateEdit = true;
            this._tblAlarms.Indent = 20;
            this._tblAlarms.KeepColumnWidthsAdjusted = true;
            this._tblAlarms.Model = null;
            this._tblAlarms.MultiSelect = true;            
            this._tblAlarms.Name = "_tblAlarms";
            this._tblAlarms.OpenEditOnDblClk = true;
            this._tblAlarms.ReadOnly = false;
            this._tblAlarms.Scrollable = true;
            this._tblAlarms.ShowLines = false;
            this._tblAlarms.ShowPlusMinus = false;
            this._tblAlarms.ShowRootLines = false;
            this._tblAlarms.ColumnClick += this.OnColumnClicked;
            this._tblAlarms.SelectionChanged += this._tblAlarms_SelectionChanged;

            // _lbTextlist
            // 
            resources.ApplyResources(this._lbTextlist, "_lbTextlist");
            this._lbTextlist.Name = "_lbTextlist";

            // _cmbArchiving
            // 
            this._cmbArchiving.DrawMode = DrawMode.OwnerDrawFixed;
            this._cmbArchiving.DropDownStyle = ComboBoxStyle.DropDownList;
            this._cmbArchiving.FormattingEnabled = true;
            this._errorProvider.SetIconPadding(this._cmbArchiving, ((int)(resources.GetObject("_cmbArchiving.IconPadding"))));
            resources.ApplyResources(this._cmbArchiving, "_cmbArchiving");
            this._cmbArchiving.Name = "_cmbArchiving";
            this._cmbArchiving.SelectedIndexChanged += this._cmbArchiving_SelectedIndexChanged;

            // _lbArchiving
            // 
            resources.ApplyResources(this._lbArchiving, "_lbArchiving");
            this._lbArchiving.Name = "_lbArchiving";

            // _gbDetails
            // 
            resources.ApplyResources(this._gbDetails, "_gbDetails");
            this._gbDetails.Controls.Add(this._changeDetailView);
            this._gbDetails.Controls.Add(this._hysteresisDetailView);
            this._gbDetails.Controls.Add(this._digitalDetailView);
            this._gbDetails.Controls.Add(this._areaDetailView);
            this._gbDetails.Name = "_gbDetails";
            this._gbDetails.TabStop = false;

            // _changeDetailView
            // 
            resources.ApplyResources(this._changeDetailView, "_changeDetailView");
            this._changeDetailView.Name = "_changeDetailView";

            // _hysteresisDetailView
            // 
            resources.ApplyResources(this._hysteresisDetailView, "_hysteresisDetailView");
            this._hysteresisDetailView.Name = "_hysteresisDetailView";

            // _digitalDetailView
            // 
            resources.ApplyResources(this._digitalDetailView, "_digitalDetailView");
            this._digitalDetailView.Name = "_digitalDetailView";
            
            // _areaDetailView
            // 
            resources.ApplyResources(this._areaDetailView, "_areaDetailView");
            this._areaDetailView.Name = "_areaDetailView";

            // _errorProvider
            // 
            this._errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this._errorProvider.ContainerControl = this;

            // AlarmGroupObjectEditorView
            // 
            this.Controls.Add(this._panelAll);
            resources.ApplyResources(this, "$this");
            this.Name = "AlarmGroupObjectEditorView";
            this._panelAll.ResumeLayout(false);
            this._splitContainer.Panel1.ResumeLayout(false);
            this._splitContainer.Panel1.PerformLayout();
            this._splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._splitContainer)).EndInit();
            this._splitContainer.ResumeLayout(false);
            this._gbDetails.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion


        #region handling events of ui elements

        /// <summary>
        /// <c>ColumnClick</c> handler of the <see cref="_tblAlarms"/> table.
        /// </summary>
        /// <param name="sender"><c>ColumnClick</c> sender</param>
        /// <param name="e"><c>ColumnClick</c> event argument</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
            Justification = "In case args are null the EventHandler throws an ArgumentNullException.")]
        private void OnColumnClicked(object sender, ColumnClickEventArgs e) {
            this._alarmGroupObjectEditorViewListener.SortingChanged(e.Column);
        }

        /// <summary>
        /// <c>TextChanged</c> event handler of the <see cref="_deactivationControl"/> input field.
        /// </summary>
        /// <param name="sender"><c>TextChanged</c> sender</param>
        /// <param name="e"><c>TextChanged</c> event argument</param>
        private void _tbDeactivation_TextChanged(object sender, EventArgs e) {
            // Changes made while the controller updates the view are ignored here. Only user input
            // is reported.
            if (!this._bFromController) {
                this._alarmGroupObjectEditorViewListener.DeactivationChanged(this._deactivationControl.Text);
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the _tblAlarms control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void _tblAlarms_SelectionChanged(object sender, EventArgs e) {
            // This assumes the table holds an AlarmTreeTableModel, which is the only model type
            // SetTableModel assigns.
            AlarmTreeTableModel model = (AlarmTreeTableModel)this._tblAlarms.Model;

            TreeTableViewNode[] selectedTreeTableViewNodes = new TreeTableViewNode[this._tblAlarms.SelectedNodes.Count];
            this._tblAlarms.SelectedNodes.CopyTo(selectedTreeTableViewNodes, 0);

            List<int> selectedIndexes = new List<int>();

            foreach (TreeTableViewNode treeTableViewNode in selectedTreeTableViewNodes) {
                AlarmTreeTableNode node = (AlarmTreeTableNode)this._tblAlarms.GetModelNode(treeTableViewNode);
                // The indexes come from the model's Sentinel and keep the order of SelectedNodes,
                // not the table order.
                selectedIndexes.Add(model.Sentinel.GetIndex(node));
            }

            int[] aiIndexes = selectedIndexes.ToArray();

            this._alarmGroupObjectEditorViewListener.SelectedAlarmsChanged(aiIndexes);
        }

        /// <summary>
        /// <c>SelectedIndexChanged</c> event handler of the <see cref="_cmbArchiving"/> input field.
        /// </summary>
        /// <param name="sender"><c>SelectedIndexChanged</c> sender</param>
        /// <param name="e"><c>SelectedIndexChanged</c> event argument</param>
        private void _cmbArchiving_SelectedIndexChanged(object sender, EventArgs e) {
            if (!this._bFromController) {
                IconComboBoxItem selectedItem = this._cmbArchiving.SelectedItem as IconComboBoxItem;
                if (selectedItem != null) {
                    // For the "none" entry the cast yields null, which is how the controller is
                    // told that no storage is selected.
                    IAlarmStorageObject storageObj = selectedItem.Tag as IAlarmStorageObject;
                    this._alarmGroupObjectEditorViewListener.StorageObjectChanged(storageObj);
                }
            }
        }

        /// <summary>
        /// <c>SelectedIndexChanged</c> event handler of the <see cref="_cmbTextlist"/> input field.
        /// </summary>
        /// <param name="sender"><c>SelectedIndexChanged</c> sender</param>
        /// <param name="e"><c>SelectedIndexChanged</c> event argument</param>
        private void _cmbTextlist_SelectedIndexChanged(object sender, EventArgs e) {
            if (!this._bFromController) {
                IconComboBoxItem selectedItem = this._cmbTextlist.SelectedItem as IconComboBoxItem;
                if (selectedItem != null) {
                    ITextListAdapter textListAdapter = selectedItem.Tag as ITextListAdapter;
                    this._alarmGroupObjectEditorViewListener.TextListChanged(textListAdapter);
                }
            }
        }

        /// <summary>
        /// <c>SplitterMoved</c> event handler of the <see cref="_splitContainer"/> splitter.
        /// </summary>
        /// <param name="sender"><c>SplitterMoved</c> sender</param>
        /// <param name="e"><c>SplitterMoved</c> event argument</param>
        private void _splitContainer_SplitterMoved(object sender, SplitterEventArgs e) {
            // Only user drags reach this point, because the constructor and OnResize set the flag
            // around programmatic moves. The stored Y coordinate is the value the constructor
            // reads back into SplitterDistance.
            if (!this._bFromController) {
                LocalOptions.Instance.SetAlarmGroupSplitterPosition(e.Y);
            }
        }

        /// <inheritdoc/>
        protected override void OnResize(EventArgs e) {
            // Resizing the view can move the splitter, and the flag stops those layout-driven
            // moves from overwriting the stored user position.
            this._bFromController = true;
            try {
                base.OnResize(e);
            } finally {
                this._bFromController = false;
            }
        }

        #endregion


        #region IAlarmGroupObjectEditorModelListener Members

        /// <summary>
        /// Initializes the intellisense for <see cref="_deactivationControl"/>.
        /// </summary>
        /// <param name="iProjectHandle">Handle of the owner ICE project.</param>
        /// <param name="applObjectGuid">Instance path of alarm group being edited.</param>
        /// <param name="inputAssistantCategories">Intellisense for the instance path.</param>
        /// <param name="intellisenseCategories">Available for the intellisense (standard ElreVia plus the alarm group pous).</param>
        public void InitializeIntellisenseDeactivationAlarmGroup(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intellisenseCategories) {
            this._deactivationControl.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);
            // The TextChanged handler is attached only after intellisense is set up, so text set
            // earlier is never reported.
            this._deactivationControl.AttachEventHandler(this._tbDeactivation_TextChanged);
        }

        /// <summary>
        /// Initializes the intellisense for <see cref="_digitalDetailView"/>.
        /// </summary>
        /// <param name="iProjectHandle">Handle of the owner ICE project.</param>
        /// <param name="applObjectGuid">Instance path of alarm group being edited.</param>
        /// <param name="inputAssistantCategories">Intellisense for the instance path.</param>
        /// <param name="intellisenseCategories">Available for the intellisense (standard ElreVia plus the alarm group pous).</param>
        public void InitializeIntellisenseDigitalObservation(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intellisenseCategories) {
            this._digitalDetailView.InitializeIntellisenseDigitalObservation(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);
        }

        /// <summary>
        /// Initializes the intellisense for <see cref="_hysteresisDetailView"/> and <see cref="_areaDetailView"/>.
        /// </summary>
        /// <param name="iProjectHandle">Handle of the owner ICE project.</param>
        /// <param name="applObjectGuid">Instance path of alarm group being edited.</param>
        /// <param name="inputAssistantCategories">Intellisense for the instance path.</param>
        /// <param name="intellisenseCategories">Available for the intellisense (standard ElreVia plus the alarm group pous).</param>
        public void InitializeIntellisenseNumericObservation(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intellisenseCategories) {
            this._hysteresisDetailView.InitializeIntellisenseNumericObservation(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);
            this._areaDetailView.InitializeIntellisenseNumericObservation(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);
        }

        /// <summary>
        /// Initializes the intellisense for <see cref="_changeDetailView"/>.
        /// </summary>
        /// <param name="iProjectHandle">Handle of the owner ICE project.</param>
        /// <param name="applObjectGuid">Instance path of alarm group being edited.</param>
        /// <param name="inputAssistantCategories">Intellisense for the instance path.</param>
        /// <param name="intellisenseCategories">Available for the intellisense (standard ElreVia plus the alarm group pous).</param>
        public void InitializeIntellisenseAnyTypeObservation(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intellisenseCategories) {
            this._changeDetailView.InitializeIntellisenseAnyTypeObservation(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);
        }

        /// <summary>
        /// Displays the given deactivation in the appropriate GUI element.
        /// </summary>
        /// <param name="stDeactivation">The text to be displayed.</param>
        public void DeactivationChanged(string stDeactivation) {
            // The flag suppresses the TextChanged handler, so a value coming from the controller
            // is not sent back to it as a user edit.
            this._bFromController = true;
            try {
                this._deactivationControl.Text = stDeactivation;
            } finally {
                this._bFromController = false;
            }
        }

        /// <summary>
        /// Sets focus to the appropriate element depending on <c>position</c>. 
        /// </summary>
        /// <param name="position">Determines specific element of this input mask.</param>
        public void SetFocus(EditorPosition position) {
            this.SetFocus(position, 0, 0);
        }

        /// <summary>
        /// Sets focus to the appropriate element depending on <c>position</c>. 
        /// </summary>
        /// <param name="position">Determines specific element of this input mask.</param>
        /// <param name="sPositionOffset">Positive cursor offset to place the cursor from the beginning of given position.</param>
        /// <param name="iLength">The length of highlighted text.</param>
        public void SetFocus(EditorPosition position, short sPositionOffset, int iLength) {
            // set focus
            this._tblAlarms.SetEditPositionOffset(null, -1, -1, true);
            this.DeselectLastFocussedIECTextEditorControl();

            switch (position) {
                case EditorPosition.OnDeactivation: {
                    this.SetFocus(this._deactivationControl, sPositionOffset, iLength);
                }
                break;

                case EditorPosition.OnObservationDigitalExpression: {
                    this.ActivateDetailView(SubObject.ObservationTypeDigital);
                    this.SetFocus(this._digitalDetailView.TextBoxExpression, sPositionOffset, iLength);
                }
                break;

                case EditorPosition.OnObservationDigitalComparisonOperator: {
                    this.ActivateDetailView(SubObject.ObservationTypeDigital);
                    this._digitalDetailView.ComboBoxOperator.Focus();
                }
                break;

                case EditorPosition.OnObservationDigitalExpressionToCompareWith: {
                    this.ActivateDetailView(SubObject.ObservationTypeDigital);
                    this.SetFocus(this._digitalDetailView.TextBoxExpressionToCompareWith, sPositionOffset, iLength);
                }
                break;

                case EditorPosition.OnObservationUpperLimitExpression:
                case EditorPosition.OnObservationLowerLimitExpression: {
                    // Upper and lower limit positions share the hysteresis view and both use the
                    // UpperLimit key. The title and observation type restored here are therefore
                    // whatever was stored under that key.
                    this.ActivateDetailView(SubObject.ObservationTypeUpperLimit);
                    this.SetFocus(this._hysteresisDetailView.TextBoxExpression, sPositionOffset, iLength);
                }
                break;

                case EditorPosition.OnObservationUpperLimitComparisonOperator:
                case EditorPosition.OnObservationLowerLimitComparisonOperator: {
                    this.ActivateDetailView(SubObject.ObservationTypeUpperLimit);
                    this._hysteresisDetailView.ComboBoxOperator.Focus();
                }
                break;

                case EditorPosition.OnObservationUpperLimitExpressionToCompareWith:
                case EditorPosition.OnObservationLowerLimitExpressionToCompareWith: {
                    this.ActivateDetailView(SubObject.ObservationTypeUpperLimit);
                    this.SetFocus(this._hysteresisDetailView.TextBoxExpressionToCompareWith, sPositionOffset, iLength);
                }
                break;

                case EditorPosition.OnObservationUpperLimitHysteresisExpression:
                case EditorPosition.OnObservationLowerLimitHysteresisExpression: {
                    this.ActivateDetailView(SubObject.ObservationTypeUpperLimit);
                    this.SetFocus(this._hysteresisDetailView.TextBoxHysteresis, sPositionOffset, iLength);
                }
                break;

                case EditorPosition.OnObservationAllowedAreaExpression:
                case EditorPosition.OnObservationForbiddenAreaExpression: {
                    // Allowed and forbidden area positions both use the OutOfArea key, so the
                    // restored title and observation type come from the entry stored under that
                    // key.
                    this.ActivateDetailView(SubObject.ObservationTypeOutOfArea);
                    this.SetFocus(this._areaDetailView.TextBoxExpression, sPositionOffset, iLength);
                }
                break;

                case EditorPosition.OnObservationAllowedAreaUpperBoundComparisonOperator:
                case EditorPosition.OnObservationForbiddenAreaUpperBoundComparisonOperator: {
                    this.ActivateDetailView(SubObject.ObservationTypeOutOfArea);
                    this._areaDetailView.ComboBoxUpperBoundOperator.Focus();
                }
                break;

                case EditorPosition.OnObservationAllowedAreaUpperBoundExpressionToCompareWith:
                case EditorPosition.OnObservationForbiddenAreaUpperBoundExpressionToCompareWith: {
                    this.ActivateDetailView(SubObject.ObservationTypeOutOfArea);
                    this.SetFocus(this._areaDetailView.TextBoxUpperBoundExpression, sPositionOffset, iLength);
                }
                break;

                case EditorPosition.OnObservationAllowedAreaLowerBoundComparisonOperator:
                case EditorPosition.OnObservationForbiddenAreaLowerBoundComparisonOperator: {
                    this.ActivateDetailView(SubObject.ObservationTypeOutOfArea);
                    this._areaDetailView.ComboBoxLowerBoundOperator.Focus();
                }
                break;

                case EditorPosition.OnObservationAllowedAreaLowerBoundExpressionToCompareWith:
                case EditorPosition.OnObservationForbiddenAreaLowerBoundExpressionToCompareWith: {
                    this.ActivateDetailView(SubObject.ObservationTypeOutOfArea);
                    this.SetFocus(this._areaDetailView.TextBoxLowerBoundExpression, sPositionOffset, iLength);
                }
                break;

                case EditorPosition.OnObservationAllowedAreaUpperBoundHysteresisExpression:
                case EditorPosition.OnObservationForbiddenAreaUpperBoundHysteresisExpression: {
                    this.ActivateDetailView(SubObject.ObservationTypeOutOfArea);
                    this.SetFocus(this._areaDetailView.TextBoxHysteresis, sPositionOffset, iLength);
                }
                break;

                case EditorPosition.OnObservationDifferenceExpression: {
                    this.ActivateDetailView(SubObject.ObservationTypeChange);
                    this.SetFocus(this._changeDetailView.TextBoxExpression, sPositionOffset, iLength);
                }
                break;

                default: {
                    EmbeddedSubelement sObjId = EmbeddedSubelement.NoEmbeddedSubelement;
                    int iRow = -1;
                    int iSelectedIndex = -1;
                    byte bySubElementIndex = Byte.MaxValue;

                    if (EditorPositionCalculator.DetermineEditorPosition(position, out sObjId, out iRow, out bySubElementIndex)) {
                        TreeTableView view = null;

                        switch (sObjId) {
                            case EmbeddedSubelement.Monitoring:
                                iSelectedIndex = this.FindRow(iRow);
                                if (iSelectedIndex >= 0) {
                                    view = this._tblAlarms;
                                }
                                break;

                            default:
                                break;
                        }

                        // When sObjId is not Monitoring or the row is not found, view stays null
                        // and iSelectedIndex stays -1, and FocusCell is still called with them.
                        this.FocusCell(view, iSelectedIndex, bySubElementIndex, sPositionOffset, iLength, true);
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Sets focus to the appropriate element depending on the given row and column identifier.
        /// </summary>
        /// <param name="iRow">The identifier of the selected row</param>
        /// <param name="iCol">identifier of the selected column</param>
        public void FocusCell(int iRow, int iCol) {
            // The column is narrowed to a byte, so only the low 8 bits survive. For example, a
            // column of 300 becomes 44.
            this.FocusCell(this._tblAlarms, iRow, (byte)iCol, 0, 0, false);
        }

        /// <summary>
        /// Sets the table model to show in the table.
        /// </summary>
        /// <param name="tableModel">Reference to the new model.</param>
        public void SetTableModel(AlarmTreeTableModel tableModel) {
            // Any exception from assigning the model is swallowed, so the flag is reset after the
            // try in every case.
            this._bFromController = true;
            try {
                this._tblAlarms.Model = tableModel;
            } catch { }

            this._bFromController = false;
        }


        /// <summary>
        /// Selects all alarms in the table (by it's corresponding view therefore delegated from the controller).
        /// </summary>
        public void SelectAll()
        {
            // The SelectionChanged handler does not consult this flag, so selecting the nodes here
            // still reports the selection to the controller.
            this._bFromController = true;
            try
            {
                foreach (TreeTableViewNode treeTableViewNode in this._tblAlarms.Nodes) {
                    treeTableViewNode.Selected = true;
                }
            }
            finally
            {
                this._bFromController = false;
            }
        }

        /// <summary>
        /// Activates the detail view as well as the appropriate sub view.
        /// </summary>
        /// <param name="detailView">The detail view it self or the sub view.</param>
        /// <param name="observationType">Observation type to view in detail view.</param>
        public void ActivateDetailView(SubObject detailView, IObservationType observationType) {
            // At most one detail view is visible afterwards. A SubObject matching none of these
            // comparisons hides all four views.
            this._digitalDetailView.Visible = (SubObject.ObservationTypeDigital == detailView);
            this._hysteresisDetailView.Visible = (SubObject.ObservationTypeUpperLimit == detailView) || (SubObject.ObservationTypeLowerLimit == detailView);
            this._areaDetailView.Visible = (SubObject.ObservationTypeOutOfArea == detailView) || (SubObject.ObservationTypeForbiddenArea == detailView);
            this._changeDetailView.Visible = (SubObject.ObservationTypeChange == detailView);

            // With no observation type, the group box shows the generic title and the detail views
            // keep their previous ObservationType.
            if (null == observationType) {
                this._gbDetails.Text = Strings.AlarmTableDetails_Title;
            } else {
                this._gbDetails.Text = observationType.Name;
                // The observation type is pushed to both the hysteresis view and the area view,
                // whichever one is visible.
                this._hysteresisDetailView.ObservationType = observationType.Type;
                this._areaDetailView.ObservationType = observationType.Type;
            }

            // Only the first observation type recorded for a SubObject is kept, and later calls
            // with another observation type for the same key leave the entry unchanged. If the
            // first call passed null, the parameterless overload keeps finding null and shows the
            // generic details title.
            if (!this._mapSubObjectToIObservationType.ContainsKey(detailView)) {
                this._mapSubObjectToIObservationType.Add(detailView, observationType);
            }
        }


        /// <summary>
        /// Sets text lists.
        /// </summary>
        /// <param name="textListAdapter">An array of <see cref="ITextListAdapter"/> which represents registered Textlists in Cfg.
        /// Or null if there are non.</param>
        public void SetTextListNames(ITextListAdapter[] textListAdapter) {
            this._bFromController = true;
            try {
                // Clearing the items can raise SelectedIndexChanged, and the flag keeps that from
                // reaching the controller. A null array leaves the combo box empty.
                this._cmbTextlist.Items.Clear();

                if (null != textListAdapter) {
                    Icon iconTextList = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(),
                        "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.TextListSmall.ico");

                    for (int i = 0; i < textListAdapter.Length; ++i) {
                        IconComboBoxItem item = new IconComboBoxItem(textListAdapter[i].Name, iconTextList, textListAdapter[i]);
                        this._cmbTextlist.Items.Add(item);
                    }
                }
            } finally {
                this._bFromController = false;
            }
        }

        /// <summary>
        /// Sets text list on view.
        /// </summary>
        /// <param name="textListAdapter">An <see cref="ITextListAdapter"/> which represents an Textlist in Cfg. 
        /// Or null if there is non.</param>
        public void SetTextListName(ITextListAdapter textListAdapter) {
            this._bFromController = true;

            try {
                string stErrMsg = null;

                // A null adapter (no text list) leaves the selection unchanged and clears the
                // error. An unavailable adapter leaves the selection unchanged and shows its Name
                // as the error text.
                if (null != textListAdapter && textListAdapter.Available) {
                    bool bFound = false;
                    int i = 0;
                    while (!bFound && i < this._cmbTextlist.Items.Count) {
                        IconComboBoxItem item = this._cmbTextlist.Items[i] as IconComboBoxItem;

                        if (null == item) {
                            i++;
                            continue;
                        }

                        ITextListAdapter textListAdapterItr = item.Tag as ITextListAdapter;

                        if (null == textListAdapterItr) {
                            i++;
                            continue;
                        }

                        // Items whose text list has no meta object are skipped. For the remaining
                        // items, the passed adapter must also have a meta object, since its Guid
                        // is read for the comparison.
                        if (null != textListAdapterItr.TextListObject.MetaObject) {
                            Guid guidMetaObject = textListAdapterItr.TextListObject.MetaObject.ObjectGuid;

                            bFound = guidMetaObject.Equals(textListAdapter.TextListObject.MetaObject.ObjectGuid);
                        }

                        if (!bFound) {
                            i++;
                        }
                    }

                    // When no item matches, the selection stays as it was, but the error icon is
                    // still cleared below.
                    if (bFound) {
                        this._cmbTextlist.SelectedIndex = i;
                    }
                } else if (null != textListAdapter) {
                    stErrMsg = textListAdapter.Name;
                }

                // A null message clears the error icon, so an available text list always removes a
                // previous error.
                this._errorProvider.SetError(this._cmbTextlist, stErrMsg);
            } finally {
                this._bFromController = false;
            }
        }

        /// <summary>
        /// Enters wait state for view.
        /// </summary>
        /// <param name="tableModel">Reference to the new model.</param>
        public void BeginUpdate(AlarmTreeTableModel tableModel)
        {
            this._tblAlarms.BeginUpdate();
        }

        /// <summary>
        /// Leaves wait state for view.
        /// </summary>
        /// <param name="tableModel">Reference to the new model.</param>
        public void EndUpdate(AlarmTreeTableModel tableModel)
        {
            this._tblAlarms.EndUpdate();
        }

        /// <summary>
        /// Sets <see cref="IAlarmStorageObject"/> objects.
        /// </summary>
        /// <param name="storageObjects">An array of available <see cref="IAlarmStorageObject"/>.</param>
        public void SetStorageObjects(IAlarmStorageObject[] storageObjects) {
            this._bFromController = true;
            try {
                // The list is rebuilt from scratch each time, with "none" first and then one entry
                // per storage object in array order.
                this._cmbArchiving.Items.Clear();

                Icon iconNoStorage = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(),
                    "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.NoStorage.ico");

                // The "none" entry is always at index 0. Its Tag is an empty string rather than an
                // IAlarmStorageObject, so FindItem never matches it, and the selection handler
                // passes null to the controller when it is chosen.
                IconComboBoxItem itemNoStorage = new IconComboBoxItem(Strings.AlarmStorageNone_Text, iconNoStorage, string.Empty);
                this._cmbArchiving.Items.Add(itemNoStorage);

                if (null != storageObjects) {
                    Icon iconStorage = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(),
                        "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.AlarmStorageFilesystemSmall.ico");
                    for (int i = 0; i < storageObjects.Length; ++i) {
                        itemNoStorage = new IconComboBoxItem(storageObjects[i].MetaObject.Name, iconStorage, storageObjects[i]);
                        this._cmbArchiving.Items.Add(itemNoStorage);
                    }
                }
            } finally {
                this._bFromController = false;
            }
        }

        /// <summary>
        /// Sets or changes the currently selected <see cref="IAlarmStorageObject"/> displayed in the view.
        /// </summary>
        /// <param name="storageObject">The currently selected <see cref="IAlarmStorageObject"/>. <c>null</c> if there is non.</param>
        public void StorageObjectChanged(IAlarmStorageObject storageObject) {
            this._bFromController = true;
            try {
                int iSelected = 0;
                if (null != storageObject) {
                    // The lookup tries the meta object Guid first and falls back to the name. If
                    // both fail, SelectedIndex becomes -1 and the combo box shows no selection. A
                    // null storage object selects index 0, the "none" entry.
                    iSelected = this.FindItem(storageObject, false);
                    if (0 > iSelected) {
                        iSelected = this.FindItem(storageObject, true);
                    }
                }
                this._cmbArchiving.SelectedIndex = iSelected;
            } finally {
                this._bFromController = false;
            }
        }

        /// <summary>
        /// Re-Actives the complete editor - mostly this happens after removing an <see cref="IAlarmStorageObject"/>.
        /// Displays the no instance found error msg.
        /// </summary>
        /// <param name="stErrMsg">Error msg to show as tool tip.</param>
        public void StorageObjectNotFound(string stErrMsg) {
            // ErrorProvider treats a null or empty message as clearing the error, so the same call
            // removes the icon.
            this._errorProvider.SetError(this._cmbArchiving, stErrMsg);
        }

        /// <summary>
        /// Sets supported <see cref="PELTELOR.ElreVia.AlarmConfigurationObjects.IObservationType"/>s depending on the detail view.
        /// </summary>
        /// <param name="expressionObservation">Edited <see cref="IExpressionObservation"/>.</param>
        /// <param name="operatorAdapter">An array of <see cref="OperatorAdapter"/> found in the type config.</param>
        public void SetSupportedOperators(IExpressionObservation expressionObservation, OperatorAdapter[] operatorAdapter) {
            // expressionObservation must not be null. Area and difference observations are ignored
            // here, because area operators go through the other overload.
            switch (expressionObservation.Type) {
                case ObservationType.Digital:
                    this._digitalDetailView.SetSupportedOperators(operatorAdapter);
                    break;

                case ObservationType.UpperLimit:
                case ObservationType.LowerLimit:
                    this._hysteresisDetailView.SetSupportedOperators(operatorAdapter);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Change the expression to observe displayed in the view.
        /// </summary>
        /// <param name="stExpression">The expression to observe.</param>
        /// <param name="observationType">The type of the observation the expression is changed for.</param>
        public void ObservedExpressionChanged(ObservationType observationType, string stExpression) {
            switch (observationType) {
                case ObservationType.Digital:
                    this._digitalDetailView.ObservedExpressionChanged(stExpression);
                    break;

                case ObservationType.UpperLimit:
                case ObservationType.LowerLimit:
                    this._hysteresisDetailView.ObservedExpressionChanged(stExpression);
                    break;

                case ObservationType.AllowedArea:
                case ObservationType.ForbiddenArea:
                    this._areaDetailView.ObservedExpressionChanged(stExpression);
                    break;

                case ObservationType.Difference:
                    this._changeDetailView.ObservedExpressionChanged(stExpression);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Changes the compare operator in the view.
        /// </summary>
        /// <param name="observationType">Triggering observation type.</param>
        /// <param name="operatorAdapter">Operator to use as comparison.</param>
        public void CompareOperatorChanged(ObservationType observationType, OperatorAdapter operatorAdapter) {
            switch (observationType) {
                case ObservationType.Digital:
                    this._digitalDetailView.SetOperator(operatorAdapter);
                    break;

                case ObservationType.UpperLimit:
                case ObservationType.LowerLimit:
                    this._hysteresisDetailView.SetOperator(operatorAdapter);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Change the expression to compare with displayed in the view.
        /// </summary>
        /// <param name="observationType">The observation type specifies which text box is to be updated.</param>
        /// <param name="stExpression">The expression to compare with.</param>
        public void CompareExpressionChanged(ObservationType observationType, string stExpression) {
            switch (observationType) {
                case ObservationType.Digital:
                    this._digitalDetailView.CompareExpressionChanged(stExpression);
                    break;

                case ObservationType.UpperLimit:
                case ObservationType.LowerLimit:
                    this._hysteresisDetailView.CompareExpressionChanged(stExpression);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Displays the hysteresis expression change in the input mask.
        /// </summary>
        /// <param name="observationType">Triggering observation type (hysteresis observation).</param>
        /// <param name="stExpression">New value of the hysteresis.</param>
        public void HysteresisExpressionChanged(ObservationType observationType, string stExpression) {
            switch (observationType) {
                case ObservationType.UpperLimit:
                case ObservationType.LowerLimit:
                    this._hysteresisDetailView.HysteresisExpressionChanged(stExpression);
                    break;

                case ObservationType.AllowedArea:
                case ObservationType.ForbiddenArea:
                    this._areaDetailView.HysteresisExpressionChanged(stExpression);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Sets supported <see cref="PELTELOR.ElreVia.AlarmConfigurationObjects.IObservationType"/>s depending on the detail view.
        /// </summary>
        /// <param name="areaObservation">Edited <see cref="IAreaObservation"/>.</param>
        /// <param name="lowerBoundsOperators">Supported operators for lower bounds.</param>
        /// <param name="upperBoundsOperators">Supported operator for upper bounds.</param>
        public void SetSupportedOperators(IAreaObservation areaObservation,
            OperatorAdapter[] lowerBoundsOperators, OperatorAdapter[] upperBoundsOperators)
        {
            this._areaDetailView.SetSupportedOperators(areaObservation, lowerBoundsOperators, upperBoundsOperators);
        }

        /// <summary>
        /// Changes the lower bound operator in the view.
        /// </summary>
        /// <param name="observationType">The type of the observation the lower bounds operator is changed for.</param>
        /// <param name="operatorAdapter">The operator to use as comparison to expression to test.</param>
        public void LowerBoundOperatorChanged(ObservationType observationType, OperatorAdapter operatorAdapter) {
            this._areaDetailView.LowerBoundOperatorChanged(observationType, operatorAdapter);
        }

        /// <summary>
        /// Change the expression to compare with displayed in the view.
        /// </summary>
        /// <param name="observationType">The observation type specifies which text box is to be updated.</param>
        /// <param name="stExpression">The expression to compare with.</param>
        public void LowerBoundExpressionChanged(ObservationType observationType, string stExpression) {
            this._areaDetailView.LowerBoundExpressionChanged(observationType, stExpression);
        }

        /// <summary>
        /// Changes the upper bound operator in the view.
        /// </summary>
        /// <param name="observationType">The type of the observation the upper bounds operator is changed for.</param>
        /// <param name="operatorAdapter">The operator to use as comparison to expression to test.</param>
        public void UpperBoundOperatorChanged(ObservationType observationType, OperatorAdapter operatorAdapter) {
            this._areaDetailView.UpperBoundOperatorChanged(observationType, operatorAdapter);
        }

        /// <summary>
        /// Change the expression to compare with displayed in the view.
        /// </summary>
        /// <param name="observationType">The observation type specifies which text box is to be updated.</param>
        /// <param name="stExpression">The expression to compare with.</param>
        public void UpperBoundExpressionChanged(ObservationType observationType, string stExpression) {
            this._areaDetailView.UpperBoundExpressionChanged(observationType, stExpression);
        }

        /// <summary>
        /// Wait cursor for longer updates.
        /// </summary>
        /// <param name="bWaitCursor">Show wait cursor or not.</param>
        public void ShowWaitCursor(bool bWaitCursor) {
            // Only two states exist: the wait cursor while true and the default cursor otherwise.
            if (bWaitCursor) {
                this.Cursor = Cursors.WaitCursor;
            } else {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Sets the callback to call when a start intellisense is requested.
        /// </summary>
        /// <param name="callback">Callback for the user intellisense.</param>
        public void SetUserInputCallback(UserInputCallback callback) {
            // The callback is passed only to the deactivation editor. The detail views do not
            // receive it.
            this._deactivationControl.SetUserInputCallback(callback);
        }

        #endregion


        #region private methods

        /// <summary>
        /// Activates the detail view without context information <see cref="IObservationType"/>.
        /// </summary>
        /// <param name="detailView">The detail view it self or the sub view.</param>
        private void ActivateDetailView(SubObject detailView) {
            // When nothing has been stored for the SubObject, observationType stays null and the
            // generic title is shown.
            IObservationType observationType = null;
            this._mapSubObjectToIObservationType.TryGetValue(detailView, out observationType);

            this.ActivateDetailView(detailView, observationType);
        }

        /// <summary>
        /// Searches items in the alarm storage combobox which references the given <see cref="IAlarmStorageObject"/>.
        /// </summary>
        /// <param name="storageObject">The based of equals/==/CompareTo.</param>
        /// <param name="bCompareName">If <c>true</c> identity by <see cref="IAlarmStorageObject"/>.MetaObject.Name otherwise Guid.</param>
        /// <returns>Index of found item.<para />
        /// Or <c>-1</c> if the item is not found.</returns>
        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "Not possible.")]
        private int FindItem(IAlarmStorageObject storageObject, bool bCompareName) {
            bool bFound = false;
            int i = 0;
            while (!bFound && i < this._cmbArchiving.Items.Count) {
                IconComboBoxItem item = this._cmbArchiving.Items[i] as IconComboBoxItem;
                if (null == item) {
                    ++i;
                    continue;
                }

                IAlarmStorageObject itemStorageObject = item.Tag as IAlarmStorageObject;
                if (null == itemStorageObject) {
                    ++i;
                    continue;
                }

                if (bCompareName) {
                    // Names are compared with string.Equals, which is ordinal and case-sensitive.
                    // Items whose Tag is not a storage object, including the "none" entry, are
                    // skipped, and the first match is returned.
                    bFound = itemStorageObject.MetaObject.Name.Equals(storageObject.MetaObject.Name);
                } else {
                    Guid guid = itemStorageObject.MetaObject.ObjectGuid;
                    bFound = guid.Equals(storageObject.MetaObject.ObjectGuid);
                }

                if (!bFound) {
                    ++i;
                }
            }
            if (!bFound) {
                return -1;
            } else {
                return i;
            }
        }

        /// <summary>
        /// Finds actual row index (position in table) by given row identifier within this user interface model.
        /// </summary>
        /// <param name="iRowIdentifier">The identifier of a row containing a connection within <see cref="AlarmTreeTableNode.Alarm"/>'s <see cref="Alarm.ID"/>.</param>
        /// <returns>Actual row index (position in table).</returns>
        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "Not possible.")]
        private int FindRow(int iRowIdentifier) {
            int iFoundRow = -1;

            AlarmTreeTableModel model = this._tblAlarms.Model as AlarmTreeTableModel;

            if (null != model) {
                AlarmTreeTableNode[] nodes = model.Nodes;
                if (null != nodes) {
                    bool bFound = false;
                    int i = 0;
                    while (!bFound && i < nodes.Length) {
                        if ((null != nodes[i].Alarm)
                         && (null != nodes[i].Alarm.ID)) {
                            // Rows are matched by the hash code of the alarm ID, not by the ID
                            // itself. Nodes without an alarm or ID are skipped, and the first
                            // match wins. The result is an index into model.Nodes, and -1 means no
                            // model, no nodes or no match.
                            bFound = (iRowIdentifier == nodes[i].Alarm.ID.GetHashCode());
                        }

                        if (bFound) {
                            iFoundRow = i;
                        } else {
                            ++i;
                        }
                    }
                }
            }

            return iFoundRow;
        }

        /// <summary>
        /// <c>Resize</c> event handler of the <see cref="_splitContainer"/> panel 1.
        /// </summary>
        /// <param name="sender"><c>Resize</c> sender</param>
        /// <param name="e"><c>Resize</c> event argument</param>
        private void _splitContainer_Panel1_Resize(object sender, EventArgs e) {
            // Every control in the top row gets the same height of 25.
            const int iHeight = 25;
            const int iSpacer5 = 15;
            const int iSpacer3 = 10;

            // calculates distibution of:
            // label texts' loc.X together width all controls / spacer
            int iLabelTextWidth,
                iLabelText1Width,
                iLabelText2Width,
                iSpacerWidth;
            // space between
            int iLeftSpacer = 0,
                iRightSpacer = 0;

            Control control = (Control)sender;
            int iPanelWidth = control.Width - iLeftSpacer - iRightSpacer;

            Size size;

            // get label texts width
            size = System.Windows.Forms.TextRenderer.MeasureText(this._lbDeactivation.Text, this._lbDeactivation.Font);
            iLabelTextWidth = size.Width;
            size = System.Windows.Forms.TextRenderer.MeasureText(this._lbTextlist.Text, this._lbTextlist.Font);
            iLabelText1Width = size.Width;
            iLabelText2Width = System.Windows.Forms.TextRenderer.MeasureText(this._lbArchiving.Text, this._lbArchiving.Font).Width;

            // The field width is the panel width minus the three measured label widths, three
            // label-to-field gaps of 10 and two group gaps of 15, split evenly across the text
            // list box, the archiving box and the deactivation editor. For example, a 900 px panel
            // with labels of 50, 70 and 60 gives (900 - 180 - 30 - 30) / 3 = 220. Integer division
            // can leave up to 2 px unused at the right edge. The value is not clamped, so a panel
            // narrower than the labels plus spacers yields a zero or negative width.
            iSpacerWidth = (iPanelWidth
                          - (iLabelTextWidth + iLabelText1Width + iLabelText2Width)
                          - 3 * iSpacer3
                          - 2 * iSpacer5)
                          / 3;

            // layout of the controls in container panel
            int iPos = iLeftSpacer;

            // Controls are placed left to right as text list label, text list box, archiving
            // label, archiving box, deactivation label, deactivation editor. Only X, Width and
            // Height are set here, and Y keeps the value from the resources. With the numbers
            // above the X positions are 0, 60, 295, 375, 610 and 680, so the editor ends exactly
            // at 900.
            Rectangle rc = this._lbTextlist.Bounds;
            rc.Width = iLabelText1Width;
            rc.X = iPos;
            rc.Height = iHeight;
            this._lbTextlist.Bounds = rc;
            iPos += iLabelText1Width + iSpacer3;

            rc = this._cmbTextlist.Bounds;
            rc.Width = iSpacerWidth;
            rc.X = iPos;
            rc.Height = iHeight;
            this._cmbTextlist.Bounds = rc;
            iPos += iSpacerWidth + iSpacer5;

            rc = this._lbArchiving.Bounds;
            rc.Width = iLabelText2Width;
            rc.X = iPos;
            rc.Height = iHeight;
            this._lbArchiving.Bounds = rc;
            iPos += iLabelText2Width + iSpacer3;

            rc = this._cmbArchiving.Bounds;
            rc.Width = iSpacerWidth;
            rc.X = iPos;
            rc.Height = iHeight;
            this._cmbArchiving.Bounds = rc;
            iPos += iSpacerWidth + iSpacer5;

            rc = this._lbDeactivation.Bounds;
            rc.Width = iLabelTextWidth;
            rc.X = iPos;
            rc.Height = iHeight;
            this._lbDeactivation.Bounds = rc;
            iPos += iLabelTextWidth + iSpacer3;

            rc = this._deactivationControl.Bounds;
            rc.Width = iSpacerWidth;
            rc.X = iPos;
            rc.Height = iHeight;
            // The deactivation editor is positioned through its own SetBounds method rather than
            // the Bounds property used for the other controls.
            this._deactivationControl.SetBounds(rc);
        }

        #endregion
    }
}
