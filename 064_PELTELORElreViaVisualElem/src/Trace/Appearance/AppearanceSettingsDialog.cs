/*
 * Modal dialog for editing a trace's appearance: two AxisSettingsControl instances on tabs edit
 * the time (X) axis and the Y axis, a check box and a colour picker edit the background colour,
 * and an FPlotControl shows a preview. The dialog is the passive view of an
 * AppearanceSettingsDialogController, which it creates with itself as model listener and with the
 * controllers of the two axis controls. User actions go to the controller through
 * IAppearanceSettingsDialogViewListener, and the controller pushes state back through SetEnabled,
 * the Show methods and UpdatePreview.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.VisualElem.Trace.Appearance.Axis;
using PELTELOR.ElreVia.VisualElem.Trace.Common;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.Core.Online;
namespace PELTELOR.ElreVia.VisualElem.Trace.Appearance
{
	[AssociatedOnlineHelpTopicAttribute("core_Visualization.chm::/visu_trace_edit_appearance.htm")]
	internal sealed class AppearanceSettingsDialog
		: Form, IAppearanceSettingsDialogModelListener
	{
		/// <summary>
		/// Receives every user action; assigned once in the constructor, before Initialize runs.
		/// </summary>
		private IAppearanceSettingsDialogViewListener _appearanceSettingsDialogViewListener;
		/// <summary>
		/// True while the controller is writing a value into a control, so the change event that
		/// write raises is not sent back to the controller as a user edit.
		/// </summary>
		private bool _bFromController;
		
		#region Constructors ... 
		public AppearanceSettingsDialog(ITraceMgrPacket traceMgrPacketWorkingCopy, ulong? ulTaskCycleTimeMicros,
			int iProjectHandle, Guid gdVisualization, IVisualElem element)
		{
			// The axis controls must exist before InitializeComponent, which applies resources to
			// them and adds them to the tab pages; creating them afterwards would leave that code
			// working on null fields.
			_avsT = new AxisSettingsControl(traceMgrPacketWorkingCopy, ulTaskCycleTimeMicros, iProjectHandle, gdVisualization, element);
			_avsY = new AxisSettingsControl(traceMgrPacketWorkingCopy, ulTaskCycleTimeMicros, iProjectHandle, gdVisualization, element);
			InitializeComponent();
			
			Text = Strings.EditAppearance_Text;
			
			IAxisSettingsControlViewListener controllerT = _avsT.Controller;
			IAxisSettingsControlViewListener controllerY = _avsY.Controller;
			
			_appearanceSettingsDialogViewListener = new AppearanceSettingsDialogController(
			                                              	this,
			                                              	traceMgrPacketWorkingCopy,
			                                              	controllerT,
			                                              	controllerY, iProjectHandle, gdVisualization
			                                              	);
			// Called last, once the view, both axis controllers and the listener field are in
			// place, so any call the controller makes back into this dialog finds every control
			// built.
			_appearanceSettingsDialogViewListener.Initialize();
		}
		
		
		#endregion
		
		#region Dispose
		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
		
		#region User Code
		private Label _divider;
		private Button _btOK;
		private Button _btCancel;
		private Button _buttonReset;
		private Button _btUseAsDefault;
		private TabPage _yAxisTabPage;
		private TabPage _xaxisTabPage;
		private TabControl _axisTabControl;
		private FPlotControl _fplotPreview;
		private Panel m_panelPreview;
		private AxisSettingsControl _avsT;
		private AxisSettingsControl _avsY;
		private CheckBox _cbUseBackColor;
		private StyleColorSelectionControl _backColorSelectionControl;
		
		private System.ComponentModel.Container components = null; 		
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppearanceSettingsDialog));
			this._divider = new System.Windows.Forms.Label();
			this._btOK = new System.Windows.Forms.Button();
			this._btCancel = new System.Windows.Forms.Button();
			this._buttonReset = new System.Windows.Forms.Button();
			this._btUseAsDefault = new System.Windows.Forms.Button();
			this._yAxisTabPage = new System.Windows.Forms.TabPage();
			this._xaxisTabPage = new System.Windows.Forms.TabPage();
			this._axisTabControl = new System.Windows.Forms.TabControl();
			this._fplotPreview = new PELTELOR.ElreVia.FPlot.FPlotControl();
			this.m_panelPreview = new System.Windows.Forms.Panel();
			this._cbUseBackColor = new System.Windows.Forms.CheckBox();
			this._backColorSelectionControl = new PELTELOR.ElreVia.VisualElem.Trace.Common.StyleColorSelectionControl();
			this._yAxisTabPage.SuspendLayout();
			this._xaxisTabPage.SuspendLayout();
			this._axisTabControl.SuspendLayout();
			this.m_panelPreview.SuspendLayout();
			this.SuspendLayout();
			// 
			// _avsT
			// 
			resources.ApplyResources(this._avsT, "_avsT");
			this._avsT.MinimumSize = new System.Drawing.Size(283, 218);
			this._avsT.Name = "_avsT";
			// 
			// _avsY
			// 
			resources.ApplyResources(this._avsY, "_avsY");
			this._avsY.MinimumSize = new System.Drawing.Size(283, 218);
			this._avsY.Name = "_avsY";
			// 
			// _divider
			// 
			resources.ApplyResources(this._divider, "_divider");
			this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._divider.Name = "_divider";
			// 
			// _btOK
			// 
			resources.ApplyResources(this._btOK, "_btOK");
			this._btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btOK.Name = "_btOK";
			this._btOK.Click += new System.EventHandler(this._buttonOk_Click);
			// 
			// _btCancel
			// 
			resources.ApplyResources(this._btCancel, "_btCancel");
			this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btCancel.Name = "_btCancel";
			// 
			// _buttonReset
			// 
			resources.ApplyResources(this._buttonReset, "_buttonReset");
			this._buttonReset.Name = "_buttonReset";
			this._buttonReset.Click += new System.EventHandler(this._buttonReset_Click);
			// 
			// _btUseAsDefault
			// 
			resources.ApplyResources(this._btUseAsDefault, "_btUseAsDefault");
			this._btUseAsDefault.Name = "_btUseAsDefault";
			this._btUseAsDefault.Click += new System.EventHandler(this._btUseAsDefault_Click);
			// 
			// _yAxisTabPage
			// 
			this._yAxisTabPage.Controls.Add(this._avsY);
			resources.ApplyResources(this._yAxisTabPage, "_yAxisTabPage");
			this._yAxisTabPage.Name = "_yAxisTabPage";
			this._yAxisTabPage.UseVisualStyleBackColor = true;
			// 
			// _xaxisTabPage
			// 
			this._xaxisTabPage.Controls.Add(this._avsT);
			resources.ApplyResources(this._xaxisTabPage, "_xaxisTabPage");
			this._xaxisTabPage.Name = "_xaxisTabPage";
			this._xaxisTabPage.UseVisualStyleBackColor = true;
			// 
			// _axisTabControl
			// 
			resources.ApplyResources(this._axisTabControl, "_axisTabControl");
			this._axisTabControl.Controls.Add(this._xaxisTabPage);
			this._axisTabControl.Controls.Add(this._yAxisTabPage);
			this._axisTabControl.Name = "_axisTabControl";
			this._axisTabControl.SelectedIndex = 2;
			// 
			// _fplotPreview
			// 
			resources.ApplyResources(this._fplotPreview, "_fplotPreview");
			this._fplotPreview.MultiChannel = false;
			this._fplotPreview.Name = "_fplotPreview";
			this._fplotPreview.TabStop = false;
			// 
			// m_panelPreview
			// 
			resources.ApplyResources(this.m_panelPreview, "m_panelPreview");
			this.m_panelPreview.Controls.Add(this._fplotPreview);
			this.m_panelPreview.Name = "m_panelPreview";
			// 
			// _cbUseBackColor
			// 
			resources.ApplyResources(this._cbUseBackColor, "_cbUseBackColor");
			this._cbUseBackColor.Checked = true;
			this._cbUseBackColor.CheckState = System.Windows.Forms.CheckState.Checked;
			this._cbUseBackColor.Name = "_cbUseBackColor";
			this._cbUseBackColor.UseVisualStyleBackColor = true;
			this._cbUseBackColor.CheckedChanged += new System.EventHandler(this._cbUseBackColor_CheckedChanged);
			// 
			// _backColorSelectionControl
			// 
			resources.ApplyResources(this._backColorSelectionControl, "_backColorSelectionControl");
			this._backColorSelectionControl.Name = "_backColorSelectionControl";
			this._backColorSelectionControl.SelectedColorChanged += new System.EventHandler(this._backColorPicker_SelectedColorChanged);
			// 
			// AppearanceSettingsDialog
			// 
			this.AcceptButton = this._btOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._btCancel;
			this.Controls.Add(this._backColorSelectionControl);
			this.Controls.Add(this._cbUseBackColor);
			this.Controls.Add(this.m_panelPreview);
			this.Controls.Add(this._btUseAsDefault);
			this.Controls.Add(this._axisTabControl);
			this.Controls.Add(this._btCancel);
			this.Controls.Add(this._btOK);
			this.Controls.Add(this._divider);
			this.Controls.Add(this._buttonReset);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AppearanceSettingsDialog";
			this.ShowInTaskbar = false;
			this._yAxisTabPage.ResumeLayout(false);
			this._xaxisTabPage.ResumeLayout(false);
			this._axisTabControl.ResumeLayout(false);
			this.m_panelPreview.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		
		#endregion
		
		#region Overriden Methods: Form	
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Selecting each tab page in turn before settling on the first makes every page get
			// shown once while the dialog loads.
			_axisTabControl.SelectedIndex = 2;
			_axisTabControl.SelectedIndex = 1;
			_axisTabControl.SelectedIndex = 0;
		}
		#endregion
		
		#region Implementation of IAppearanceSettingsDialogModelListener
		public void SetEnabled(EditorPosition editorPosition, bool bEnable)
		{
			// Positions other than Ok and BackColor are ignored.
			switch (editorPosition)
			{
				case EditorPosition.Ok:
					_btOK.Enabled = bEnable;
					break;
				case EditorPosition.BackColor:
					_backColorSelectionControl.Enabled = bEnable;
					break;
			}
		}
		public void ShowUseBackColor(bool bUseBackColor)
		{
			// The flag is reset in finally so that an exception from the setter cannot leave later
			// user changes suppressed.
			_bFromController = true;
			try
			{
				_cbUseBackColor.Checked = bUseBackColor;
			}
			finally
			{
				_bFromController = false;
			}
		}
		
		#endregion

		public void ShowBackColor(INamedStyleColor styleColor, int iColor)
		{
			_bFromController = true;
			try
			{
				_backColorSelectionControl.SetSelectedNamedColor(styleColor, iColor);
			}
			finally
			{
				_bFromController = false;
			}
		}
		
		public void UpdatePreview(IAxisScaler scaler, PlotDiagramConfig diagramConfig, PlotAxisConfig xAxisConfig, PlotAxisConfig yAxisConfig)
		{
			// The scaler is swapped before the batched update; BeginUpdate and EndUpdate bracket
			// the three config changes.
			_fplotPreview.ChangeScaler(scaler);
			
			_fplotPreview.BeginUpdate();
			_fplotPreview.SetCommonDiagramConfig(diagramConfig);
			_fplotPreview.SetCommonXAxisConfig(xAxisConfig);
			_fplotPreview.SetCommonYAxisConfig(yAxisConfig);
			_fplotPreview.EndUpdate();
		}

		public void ShowStyleColors(System.Collections.Generic.ICollection<IVisualizationStyleEntry> styleColors)
		{
			_bFromController = true;
			try
			{
				_backColorSelectionControl.SetStyleColors(styleColors);
			}
			finally
			{
				_bFromController = false;
			}
		}
		
		#region ... Eventhandling
		void _cbUseBackColor_CheckedChanged(object sender, EventArgs e)
		{
			// Changes made while the controller sets the box are not reported back to it.
			if (!_bFromController
			    && _appearanceSettingsDialogViewListener != null)
			{
				_appearanceSettingsDialogViewListener.UseBackColorChanged(_cbUseBackColor.Checked);
			}
		}
		
		void _backColorPicker_SelectedColorChanged(object sender, EventArgs e)
		{
			 if (! _bFromController)
			{
				 INamedStyleColor namedColor = _backColorSelectionControl.SelectedNamedColor;
				 _appearanceSettingsDialogViewListener.BackColorChanged(namedColor);
			}
		}
		
		void _buttonReset_Click(object sender, EventArgs e)
		{
			_appearanceSettingsDialogViewListener.Reset();
		}

		void _btUseAsDefault_Click(object sender, EventArgs e)
		{
			_appearanceSettingsDialogViewListener.UseAsDefault();
		}
		
		/// <summary>
		/// Runs before the form closes with DialogResult.OK, so the controller saves while the
		/// dialog is still open.
		/// </summary>
		void _buttonOk_Click(object sender, EventArgs e)
		{
			_appearanceSettingsDialogViewListener.SaveChanges();
		}
		
        #endregion	
	}
}
