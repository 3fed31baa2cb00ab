/*
 * Edits a trace record's appearance (time-axis and Y-axis scaling, plus the diagram's background
 * and selection colors) and shows the result in a live plot preview. The two AxisSettingsCtrl tabs
 * and the color pickers are loaded from m_tr.Appearance in InitDialog. Color choices are written
 * straight back into m_tr.Appearance as they are picked, not on OK. Each change calls
 * ConfigurePreview, and the preview's FixedScaler reads the current axis settings through the Get*
 * callbacks. Axis validation errors from either tab disable OK until both tabs report cleared.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.Trace
{
	[AssociatedOnlineHelpTopic("core.TraceEditor.Editor.chm::/trace_edit_appearance.htm")]
	public class EditAppearanceDialog : System.Windows.Forms.Form
	{
		// Visual Components
		private System.Windows.Forms.Label _divider;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private TraceRec m_tr;
		private ColorPicker _backColorPicker;
		private ColorPicker _backSelectionColorPicker;
		private System.Windows.Forms.Label _backColorLabel;
		private System.Windows.Forms.Label _backSelectionColorLabel;
		/// <summary>
		/// True while InitDialog pushes values into the controls, so the color-changed handlers do
		/// not write those values back into the appearance.
		/// </summary>
		private bool _bInInit;

		private FixedScaler _scaler;
		/// <summary>
		/// One error flag per axis tab, so clearing an error on one tab cannot re-enable OK while
		/// the other tab still has an error.
		/// </summary>
		private bool m_bConfigErrorTime;
		private bool m_bConfigErrorY;
		private System.Windows.Forms.Button _buttonReset;
		private System.Windows.Forms.Button _btUseAsDefault;
		private System.Windows.Forms.TabPage _yAxisTabPage;
		private System.Windows.Forms.TabPage _xaxisTabPage;
		private System.Windows.Forms.TabControl _axisTabControl;
		private FPlotControl _fplotPreview;
		private System.Windows.Forms.Panel m_panelPreview;
		private AxisSettingsCtrl _avsT;
		private AxisSettingsCtrl _avsY;

		public EditAppearanceDialog(TraceRec tr)
		{
			InitializeComponent();
			m_tr = tr;
			_bInInit = false;
			// The scaler holds callbacks rather than values, so every rescale of the preview reads
			// the current m_tr.Appearance.
			_scaler = new FixedScaler(GetTInterval, GetYInterval, GetTFixedSpacing, GetYFixedSpacing);
			_fplotPreview.ChangeScaler(_scaler);
			_fplotPreview.SetLeftBorder(45);
			m_bConfigErrorTime = false;
			m_bConfigErrorY = false;
			this.Text = Strings.EditAppearance;

		}

		/// <summary>
		/// Builds the time-axis interval, with settings multiplied by 1000. For FIXED/ENSURERANGE,
		/// MinVal 2 and MaxVal 1 give [2000, 2000], because the upper end is clamped to at least
		/// the lower. For FIXEDRANGE, the interval starts at 0 and a negative Range becomes [0, 0].
		/// Any other mode hits Debug.Fail and returns the identity interval.
		/// </summary>
		private Interval GetTInterval (PlotAxis aT)
		{
			IAxisSettings asc = m_tr.Appearance.TimeAxis;
			
			{
				switch (asc.Mode) 
				{
					case EAxisScaleMode.FIXED:
					case EAxisScaleMode.ENSURERANGE: 
					{
						return new Interval (1000.0 * asc.MinVal, 1000.0 * Math.Max (asc.MinVal, asc.MaxVal));
					}
					case EAxisScaleMode.FIXEDRANGE: 
					{
						return new Interval (0.0, 1000.0 * Math.Max (0.0, asc.Range));
					}
				}
			}
			Debug.Fail ("Internal error");
			return Interval.Identity ();
		}

		/// <summary>
		/// Uses min/max regardless of mode, with the same ×1000 scaling and clamping of the upper
		/// end to MinVal.
		/// </summary>
		private Interval GetYInterval (PlotAxis aY)
		{
			IAxisSettings asc = m_tr.Appearance.YAxisCommon;
			return new Interval (1000.0 * asc.MinVal, 1000.0 * Math.Max (asc.MinVal, asc.MaxVal));
		}

		private bool GetTFixedSpacing (PlotAxis aT)
		{
			IAxisSettings2 asc = (IAxisSettings2)m_tr.Appearance.TimeAxis;
			return HasFixedSpacing(asc);
		}

		private bool GetYFixedSpacing (PlotAxis aT)
		{
			IAxisSettings2 asc = (IAxisSettings2)m_tr.Appearance.YAxisCommon;
			return HasFixedSpacing(asc);
		}

		private static bool HasFixedSpacing(IAxisSettings2 ac)
		{
			return HasFixedSpacing(ac.Mode, ac.TickMarkFixedSpacing);
		}

		/// <summary>
		/// FIXED never uses fixed tick spacing. FIXEDRANGE and ENSURERANGE follow the tick-mark
		/// flag, and unknown modes fail in debug and return false.
		/// </summary>
		public static bool HasFixedSpacing(EAxisScaleMode eAxisScaleMode, bool bTickMarkFixedSpacing)
		{
			switch (eAxisScaleMode) 
			{
				case EAxisScaleMode.FIXED: 
				{
					return false;
				}
				case EAxisScaleMode.FIXEDRANGE: 
				case EAxisScaleMode.ENSURERANGE: 
				{
							return bTickMarkFixedSpacing;
				}
				default:
				{
					Debug.Fail ("Internal error");
					return false;
				}
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditAppearanceDialog));
			this._divider = new System.Windows.Forms.Label();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this._backColorPicker = new ColorPicker();
			this._backSelectionColorPicker = new ColorPicker();
			this._backColorLabel = new System.Windows.Forms.Label();
			this._backSelectionColorLabel = new System.Windows.Forms.Label();
			this._buttonReset = new System.Windows.Forms.Button();
			this._btUseAsDefault = new System.Windows.Forms.Button();
			this._yAxisTabPage = new System.Windows.Forms.TabPage();
			this._avsY = new AxisSettingsCtrl();
			this._xaxisTabPage = new System.Windows.Forms.TabPage();
			this._avsT = new AxisSettingsCtrl();
			this._axisTabControl = new System.Windows.Forms.TabControl();
			this._fplotPreview = new PELTELOR.ElreVia.FPlot.FPlotControl();
			this.m_panelPreview = new System.Windows.Forms.Panel();
			this._yAxisTabPage.SuspendLayout();
			this._xaxisTabPage.SuspendLayout();
			this._axisTabControl.SuspendLayout();
			this.m_panelPreview.SuspendLayout();
			this.SuspendLayout();
			// 
			// _divider
			// 
			this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._divider, "_divider");
			this._divider.Name = "_divider";
			// 
			// OK
			// 
			this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.OK, "OK");
			this.OK.Name = "OK";
			// 
			// Cancel
			// 
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.Cancel, "Cancel");
			this.Cancel.Name = "Cancel";
			// 
			// _backColorPicker
			// 
			this._backColorPicker.Color = System.Drawing.Color.White;
			resources.ApplyResources(this._backColorPicker, "_backColorPicker");
			this._backColorPicker.Name = "_backColorPicker";
			this._backColorPicker.SelectedColorChanged += new System.EventHandler(this._backColorPicker_SelectedColorChanged);
			// 
			// _backSelectionColorPicker
			// 
			this._backSelectionColorPicker.Color = System.Drawing.Color.Beige;
			resources.ApplyResources(this._backSelectionColorPicker, "_backSelectionColorPicker");
			this._backSelectionColorPicker.Name = "_backSelectionColorPicker";
			this._backSelectionColorPicker.SelectedColorChanged += new System.EventHandler(this._backSelectionColorPicker_SelectedColorChanged);
			// 
			// _backColorLabel
			// 
			resources.ApplyResources(this._backColorLabel, "_backColorLabel");
			this._backColorLabel.Name = "_backColorLabel";
			// 
			// _backSelectionColorLabel
			// 
			resources.ApplyResources(this._backSelectionColorLabel, "_backSelectionColorLabel");
			this._backSelectionColorLabel.Name = "_backSelectionColorLabel";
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
			// _avsY
			// 
			resources.ApplyResources(this._avsY, "_avsY");
			this._avsY.IsTimeAxis = false;
			this._avsY.Name = "_avsY";
			this._avsY.ErrorCleared += new System.EventHandler(this.OnYAxisConfigErrorCleared);
			this._avsY.ErrorSet += new System.EventHandler(this.OnYAxisConfigErrorSet);
			this._avsY.ConfigChanged += new System.EventHandler(this.OnAxisConfigChanged);
			// 
			// _xaxisTabPage
			// 
			this._xaxisTabPage.Controls.Add(this._avsT);
			resources.ApplyResources(this._xaxisTabPage, "_xaxisTabPage");
			this._xaxisTabPage.Name = "_xaxisTabPage";
			this._xaxisTabPage.UseVisualStyleBackColor = true;
			// 
			// _avsT
			// 
			resources.ApplyResources(this._avsT, "_avsT");
			this._avsT.IsTimeAxis = true;
			this._avsT.Name = "_avsT";
			this._avsT.ErrorCleared += new System.EventHandler(this.OnTimeAxisConfigErrorCleared);
			this._avsT.ErrorSet += new System.EventHandler(this.OnTimeAxisConfigErrorSet);
			this._avsT.ConfigChanged += new System.EventHandler(this.OnAxisConfigChanged);
			// 
			// _axisTabControl
			// 
			this._axisTabControl.Controls.Add(this._xaxisTabPage);
			this._axisTabControl.Controls.Add(this._yAxisTabPage);
			resources.ApplyResources(this._axisTabControl, "_axisTabControl");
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
			this.m_panelPreview.Controls.Add(this._fplotPreview);
			resources.ApplyResources(this.m_panelPreview, "m_panelPreview");
			this.m_panelPreview.Name = "m_panelPreview";
			// 
			// EditAppearanceDialog
			// 
			this.AcceptButton = this.OK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.Cancel;
			this.Controls.Add(this.m_panelPreview);
			this.Controls.Add(this._btUseAsDefault);
			this.Controls.Add(this._backSelectionColorLabel);
			this.Controls.Add(this._backColorLabel);
			this.Controls.Add(this._backSelectionColorPicker);
			this.Controls.Add(this._backColorPicker);
			this.Controls.Add(this._axisTabControl);
			this.Controls.Add(this.Cancel);
			this.Controls.Add(this.OK);
			this.Controls.Add(this._divider);
			this.Controls.Add(this._buttonReset);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditAppearanceDialog";
			this.ShowInTaskbar = false;
			this._yAxisTabPage.ResumeLayout(false);
			this._xaxisTabPage.ResumeLayout(false);
			this._axisTabControl.ResumeLayout(false);
			this.m_panelPreview.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		private System.ComponentModel.Container components;

        protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// Steps the selected tab down from 2 to 0, ending on the first (time-axis) tab before
			// the controls are filled.
			_axisTabControl.SelectedIndex = 2;
			_axisTabControl.SelectedIndex = 1;
			_axisTabControl.SelectedIndex = 0;
			InitDialog();
		}

		/// <summary>
		/// Resets the record's appearance, then reloads every control from the reset values.
		/// </summary>
		private void _buttonReset_Click(object sender, System.EventArgs e)
		{
			((ITraceRecord4)m_tr.Record).ResetAppearance();
			InitDialog();
		}

		private void _btUseAsDefault_Click(object sender, System.EventArgs e)
		{
			m_tr.Record.UseAsDefaultAppearance();
			SystemInstances.Engine.MessageService.Information(Strings.AppearanceSavedAsDefault);
		}

		private void InitDialog()
		{
			// The finally block clears the flag even if an Init call throws, so later color picks
			// still reach the appearance.
			_bInInit = true; 
			try
			{
				_avsT.Init(Fun.Tuple((IAxisSettings2)m_tr.Appearance.TimeAxis), m_tr.Record.bMicroSeconds);
				_avsY.Init(Fun.Tuple((IAxisSettings2)m_tr.Appearance.YAxisCommon), m_tr.Record.bMicroSeconds);
				_backColorPicker.Color = m_tr.Appearance.Diagram.BgColor;
				_backSelectionColorPicker.Color = m_tr.Appearance.Diagram.BgColorSel;
				ConfigurePreview();
			}
			finally			
			{ 
				_bInInit = false;
			}
		}

		private void OnAxisConfigChanged(object sender, EventArgs args)
		{
			ConfigurePreview();
		}



		private void OnTimeAxisConfigErrorSet(object sender, EventArgs args)
		{
			m_bConfigErrorTime = true;
			OK.Enabled = false;
		}

		private void OnTimeAxisConfigErrorCleared(object sender, EventArgs args)
		{
			m_bConfigErrorTime = false;
			// OK comes back only when the Y-axis tab also has no error.
			OK.Enabled = !m_bConfigErrorTime && !m_bConfigErrorY;
		}

		private void OnYAxisConfigErrorSet(object sender, EventArgs args)
		{
			m_bConfigErrorY = true;
			OK.Enabled = false;
		}

		private void OnYAxisConfigErrorCleared(object sender, EventArgs args)
		{
			m_bConfigErrorY = false;
			OK.Enabled = !m_bConfigErrorTime && !m_bConfigErrorY;
		}

		private void ConfigurePreview()
		{
			// Batches the three config pushes inside BeginUpdate/EndUpdate.
			_fplotPreview.BeginUpdate();
			_fplotPreview.SetCommonDiagramConfig(m_tr.DiagramConfig);
			_fplotPreview.SetCommonXAxisConfig(m_tr.TAxisConfig);
			_fplotPreview.SetCommonYAxisConfig(m_tr.YAxisCommonConfig);
			_fplotPreview.EndUpdate();
		}
		private void _backSelectionColorPicker_SelectedColorChanged(object sender, EventArgs e)
		{
			if (!_bInInit)
			{
				m_tr.Appearance.Diagram.BgColorSel = _backSelectionColorPicker.Color;
				ConfigurePreview();
			}
		}

		private void _backColorPicker_SelectedColorChanged(object sender, EventArgs e)
		{
			if(!_bInInit)
			{
				m_tr.Appearance.Diagram.BgColor = _backColorPicker.Color;
				ConfigurePreview();
			}
		}
	}
}
