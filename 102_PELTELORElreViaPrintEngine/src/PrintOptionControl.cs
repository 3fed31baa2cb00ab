/*
 * Provides a tabbed user control for editing print options: paper, margins, header and footer,
 * document headings and table of contents, and title page. The constructor loads page, printer,
 * header, footer, title-page and document settings from OptionsHelper into private fields. OnLoad
 * fills the paper lists from the printer, and UpdateControlStates copies the fields into the
 * controls. Button handlers replace or change those fields through dialogs and then refresh the
 * controls. Save reads the controls back, checks that the margins fit the paper, and writes
 * everything back through OptionsHelper; preview runs Save before it shows anything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Controls;


namespace PELTELOR.ElreVia.PrintEngine
{
	/// <summary>
	/// Print dialog to set printing options like orientation, paper size, paper source, margins, header, footer etc.
	/// </summary>
	public class PrintOptionControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Working copy of the page settings, changed by Save and by the driver dialog, and handed
		/// to OptionsHelper only at the end of a successful Save.
		/// </summary>
		private System.Drawing.Printing.PageSettings _pageSettings;
		private System.Drawing.Printing.PrinterSettings _printerSettings;
		/// <summary>
		/// Header, footer and title page are replaced as whole objects when their edit dialog
		/// returns OK, so the preview controls must be pointed at the new object again.
		/// </summary>
		private HeaderFooter					_header;
		private HeaderFooter					_footer;
		private HeaderFooter					_titlePage;
		/// <summary>
		/// TocFont and heading fonts are set on this object as soon as a font dialog returns OK,
		/// while TocLevels and OnePagePerObject are copied from the controls only in Save.
		/// </summary>
		private DocumentSettings				_documentSettings;
		/// <summary>
		/// Model shown by the headings tree view; it is built over _documentSettings, so heading
		/// edits made through it land in that object.
		/// </summary>
		private HeadingsTreeTableModel			_headingsModel;
		private System.Windows.Forms.TabControl _tabControl;
		private System.Windows.Forms.TabPage _paperTabPage;
		private System.Windows.Forms.Button _optionsButton;
		private System.Windows.Forms.ComboBox _qualityComboBox;
		private System.Windows.Forms.Label _qualityLabel;
		private System.Windows.Forms.ComboBox _sourceComboBox;
		private System.Windows.Forms.Label _sourceLabel;
		private System.Windows.Forms.ComboBox _formatComboBox;
		private System.Windows.Forms.Label _formatLabel;
		private System.Windows.Forms.GroupBox _orientationGroupBox;
		private System.Windows.Forms.RadioButton _portraitRadioButton;
		private System.Windows.Forms.PictureBox _portraitPictureBox;
		private System.Windows.Forms.PictureBox _landscapePictureBox;
		private System.Windows.Forms.RadioButton _landscapeRadioButton;
		private System.Windows.Forms.Button _previewButton;
		private System.Windows.Forms.TabPage _marginsTabPage;
		private System.Windows.Forms.Label _bottomUnitLabel;
		private System.Windows.Forms.Label _rightUnitLabel;
		private System.Windows.Forms.Label _leftUnitLabel;
		private System.Windows.Forms.Label _topUnitLabel;
		private System.Windows.Forms.NumericUpDown _bottomUpDown;
		private System.Windows.Forms.Label _bottomLabel;
		private System.Windows.Forms.NumericUpDown _rightUpDown;
		private System.Windows.Forms.Label _rightLabel;
		private System.Windows.Forms.NumericUpDown _leftUpDown;
		private System.Windows.Forms.NumericUpDown _topUpDown;
		private System.Windows.Forms.Label _topMarginLabel;
		private System.Windows.Forms.Button _optionsButton2;
		private System.Windows.Forms.Button _previewButton2;
		private System.Windows.Forms.TabPage _headerFooterTabPage;
		private System.Windows.Forms.GroupBox _footerGroupBox;
		private HeaderFooterPreviewControl _footerPreviewControl;
		private System.Windows.Forms.Button _footerButton;
		private System.Windows.Forms.GroupBox _headerGroupBox;
		private HeaderFooterPreviewControl _headerPreviewControl;
		private System.Windows.Forms.Button _headerButton;
		private System.Windows.Forms.Button _optionsButton3;
		private System.Windows.Forms.Button _previewButton3;
		private System.Windows.Forms.Label _leftMarginLabel;
		private System.Windows.Forms.TabPage _documentTabPage;
		private System.Windows.Forms.GroupBox _headingsGroupBox;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _headingsTreeTableView;
		private System.Windows.Forms.Button _optionsButton4;
		private System.Windows.Forms.Button _previewButton4;
		private System.Windows.Forms.Button _addLevelButton;
		private System.Windows.Forms.Button _editLevelButton;
		private System.Windows.Forms.Button _removeLevelButton;
		private System.Windows.Forms.GroupBox _tocGroupBox;
		private System.Windows.Forms.Label _tocFontLabel;
		private System.Windows.Forms.TextBox _tocFontTextBox;
		private System.Windows.Forms.Button _tocFontButton;
		private System.Windows.Forms.Label _tocLevelsLabel;
		private System.Windows.Forms.NumericUpDown _tocLevelsUpDown;
		private System.Windows.Forms.FontDialog _fontDialog;
		private System.Windows.Forms.CheckBox _onePagePerObjectCheckBox;
		private System.Windows.Forms.TabPage _titlePageTabPage;
		private System.Windows.Forms.Button _optionsButton5;
		private System.Windows.Forms.Button _previewButton5;
		private System.Windows.Forms.GroupBox _titlePageGroupBox;
		private HeaderFooterPreviewControl _titlePagePreviewControl;
		private System.Windows.Forms.Button _editTitlePageButton;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Win32 call used twice by OnOptionsButtonClick: fMode 0 returns the DEVMODE buffer size,
		/// and fMode 14 (DM_IN_BUFFER, DM_IN_PROMPT and DM_OUT_BUFFER) shows the driver dialog and
		/// returns IDOK (1) when the user confirms.
		/// </summary>
		[DllImport("winspool.drv",	SetLastError = true,
			    ExactSpelling = true,
			    CharSet = CharSet.Unicode,
			    CallingConvention = CallingConvention.StdCall)]
        private static extern int DocumentPropertiesW(
			IntPtr hWnd,
			IntPtr hPrinter,
			[MarshalAs( UnmanagedType.LPWStr )]
			string pszDeviceName,
			IntPtr pDevModeOutput, 
			ref IntPtr pDevModeInput,
			int fMode);

		#region ctor
		/// <summary>
		/// Default c-tor.
		/// </summary>
		public PrintOptionControl()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		
			// Must run after InitializeComponent, because the tree view that receives the model
			// below is created there.
			OptionsHelper.GetPageAndPrinterSettings(out _pageSettings, out _printerSettings);
			_header = OptionsHelper.GetHeader();
			_footer = OptionsHelper.GetFooter();
			_titlePage = OptionsHelper.GetTitlePage();
			_documentSettings = OptionsHelper.DocumentSettings;
			_headingsModel = new HeadingsTreeTableModel(_documentSettings);
			_headingsTreeTableView.Model = _headingsModel;
		}
		#endregion

		#region Save
		/// <summary>
		/// Save current options.
		/// </summary>
		/// <param name="stMessage">
		/// Error message, will be set if save fails.
		/// </param>
		/// <param name="failedControl">
		/// Failed control, will be set if save fails.
		/// </param>
		public bool Save(ref string stMessage, ref Control failedControl)
		{
			// The finally block restores the cursor on every exit, including the early returns and
			// any exception from the settings calls.
			try
			{
				// With no printer installed, Save reports success but writes nothing, not even the
				// header, footer or document settings.
				if (PrinterSettings.InstalledPrinters == null || PrinterSettings.InstalledPrinters.Count == 0)
				{
					return true;
				}

				this.Cursor = Cursors.WaitCursor;

				_pageSettings.Landscape = _landscapeRadioButton.Checked;

				// An empty selection keeps the value already in the page settings.
				if (_formatComboBox.SelectedItem != null)
				{
					_pageSettings.PaperSize = ((PaperSizeItem)_formatComboBox.SelectedItem).PaperSize;
				}

				if (_sourceComboBox.SelectedItem != null)
				{
					_pageSettings.PaperSource = ((PaperSourceItem)_sourceComboBox.SelectedItem).PaperSource;
				}

				if (_qualityComboBox.SelectedItem != null)
				{
					_pageSettings.PrinterResolution = ((PrinterResolutionItem)_qualityComboBox.SelectedItem).PrinterResolution;
				}

				// Converts centimetres to hundredths of an inch and truncates; for example, 2.5
				// gives 2.5*100/2.54 = 98.43, stored as 98.
				_pageSettings.Margins.Top = (int)( _topUpDown.Value*100/(decimal)2.54);
				_pageSettings.Margins.Left = (int)( _leftUpDown.Value*100/(decimal)2.54);
				_pageSettings.Margins.Right = (int)( _rightUpDown.Value*100/(decimal)2.54);
				_pageSettings.Margins.Bottom = (int)( _bottomUpDown.Value*100/(decimal)2.54);

				// Margins must leave printable space along both axes, and landscape swaps which
				// paper dimension applies. For example, a portrait paper 1100 high rejects top 550
				// plus bottom 550. The page settings have already been changed in place when this
				// check fails, but OptionsHelper has not been called.
				if ((_pageSettings.Margins.Top + _pageSettings.Margins.Bottom >= (_pageSettings.Landscape ? _pageSettings.PaperSize.Width : _pageSettings.PaperSize.Height)) || (_pageSettings.Margins.Left + _pageSettings.Margins.Right >= (_pageSettings.Landscape ? _pageSettings.PaperSize.Height : _pageSettings.PaperSize.Width)))
				{
					stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MarginsDoNotFitOntoPage");
					// The top margin field is reported for horizontal failures as well as vertical
					// ones.
					failedControl = _topUpDown;
					return false;
				}

				_documentSettings.TocLevels = (int)_tocLevelsUpDown.Value;
				_documentSettings.OnePagePerObject = _onePagePerObjectCheckBox.Checked;

				// Runs only after validation has passed, so OptionsHelper never receives margins
				// that fail the check above.
				OptionsHelper.SetPageAndPrinterSettings(_pageSettings, _printerSettings);
				OptionsHelper.SetHeader(_header);
				OptionsHelper.SetFooter(_footer);
				OptionsHelper.SetTitlePage(_titlePage);
				OptionsHelper.DocumentSettings = _documentSettings;

				return true;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		#endregion

		#region overrides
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

		/// <summary>
		/// Fill in control values from page and printer settings.
		/// </summary>
		/// <param name="e">
		/// Event info.
		/// </param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// Without a printer the control is disabled, and the lists and field values are never
			// filled.
			if (PrinterSettings.InstalledPrinters == null || PrinterSettings.InstalledPrinters.Count == 0)
			{
				string msg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoPrinterInstalled");
				SystemInstances.Engine.MessageService.Warning(msg);
				this.Enabled = false;
				return;
			}
			
			
			// The lists are filled from the current printer's capabilities before
			// UpdateControlStates tries to select the saved values in them.
			foreach (PaperSize paperSize in _printerSettings.PaperSizes)
			{
				this._formatComboBox.Items.Add(new PaperSizeItem(paperSize));
			}
			
			foreach (PaperSource paperSource in _printerSettings.PaperSources)
			{
				this._sourceComboBox.Items.Add(new PaperSourceItem(paperSource));
			}

			foreach (PrinterResolution printerResolution in _printerSettings.PrinterResolutions)
			{
				this._qualityComboBox.Items.Add(new PrinterResolutionItem(printerResolution));
			}
				
			UpdateControlStates(false);
		}
		#endregion
		#region helpers
		/// <summary>
		/// This method is called when the page changes to update the state of the buttons.
		/// </summary>
		/// <param name="bButtonStatesOnly">
		/// Don't update control values, only the states visual states of buttons etc.
		/// </param>
		private void UpdateControlStates(bool bButtonStatesOnly)
		{
			// A value of false reloads every control from the fields and discards anything typed
			// since then; a value of true only recomputes which buttons are enabled.
			if (!bButtonStatesOnly)
			{
				if(_pageSettings.Landscape)
				{
					_landscapeRadioButton.Checked = true;
				}
				else
				{
					_portraitRadioButton.Checked = true;
				}
			
				// ComboBox looks for a new wrapper object through Items.IndexOf, so whether an
				// entry gets selected depends on how the wrapper types compare.
				_formatComboBox.SelectedItem = new PaperSizeItem(_pageSettings.PaperSize);
				_sourceComboBox.SelectedItem = new PaperSourceItem(_pageSettings.PaperSource);
				_qualityComboBox.SelectedItem = new PrinterResolutionItem(_pageSettings.PrinterResolution);
				// Converts hundredths of an inch back to centimetres; 98 gives 2.4892, which is
				// shown as 2.5 and converts back to 98 in Save.
				_topUpDown.Value = _pageSettings.Margins.Top*(decimal)2.54/100;
				_leftUpDown.Value = _pageSettings.Margins.Left*(decimal)2.54/100;
				_rightUpDown.Value = _pageSettings.Margins.Right*(decimal)2.54/100;
				_bottomUpDown.Value = _pageSettings.Margins.Bottom*(decimal)2.54/100;

				_headerPreviewControl.HeaderFooter = _header;
				_headerPreviewControl.PreviewWidth = HeaderFooterPreviewWidth;
				_headerPreviewControl.Refresh();
				_footerPreviewControl.HeaderFooter = _footer;
				_footerPreviewControl.PreviewWidth = HeaderFooterPreviewWidth;
				_footerPreviewControl.Refresh();
				
				_titlePagePreviewControl.HeaderFooter = _titlePage;
				_titlePagePreviewControl.PreviewWidth = HeaderFooterPreviewWidth;
				_titlePagePreviewControl.Refresh();

				_tocFontTextBox.Text = Common.GetFontString(_documentSettings.TocFont);
				_tocLevelsUpDown.Value = _documentSettings.TocLevels;
				_onePagePerObjectCheckBox.Checked = _documentSettings.OnePagePerObject;
			}

			// Always recomputed. Edit needs exactly one selected heading row, and removal depends
			// on the model.
			_removeLevelButton.Enabled = _headingsModel.CanRemoveLevel;
			_editLevelButton.Enabled = _headingsTreeTableView.SelectedNodes.Count == 1;
		}

		/// <summary>
		/// Page width in hundredths of an inch multiplied by 2.54; a width of 850 gives 2159, which
		/// is passed to all three preview controls and header/footer dialogs.
		/// </summary>
		private int HeaderFooterPreviewWidth
		{
			get
			{
				return (int)((float)_pageSettings.Bounds.Width*(float)2.54);
			}
		}
		#endregion
		#region Designer Code
		/// <summary>
		/// Builds the tabs and applies localized layout from resources. All five options buttons
		/// share OnOptionsButtonClick, and all five preview buttons share OnPreviewButtonClick.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintOptionControl));
			this._tabControl = new System.Windows.Forms.TabControl();
			this._paperTabPage = new System.Windows.Forms.TabPage();
			this._optionsButton = new System.Windows.Forms.Button();
			this._qualityComboBox = new System.Windows.Forms.ComboBox();
			this._qualityLabel = new System.Windows.Forms.Label();
			this._sourceComboBox = new System.Windows.Forms.ComboBox();
			this._sourceLabel = new System.Windows.Forms.Label();
			this._formatComboBox = new System.Windows.Forms.ComboBox();
			this._formatLabel = new System.Windows.Forms.Label();
			this._orientationGroupBox = new System.Windows.Forms.GroupBox();
			this._portraitRadioButton = new System.Windows.Forms.RadioButton();
			this._portraitPictureBox = new System.Windows.Forms.PictureBox();
			this._landscapePictureBox = new System.Windows.Forms.PictureBox();
			this._landscapeRadioButton = new System.Windows.Forms.RadioButton();
			this._previewButton = new System.Windows.Forms.Button();
			this._marginsTabPage = new System.Windows.Forms.TabPage();
			this._bottomUnitLabel = new System.Windows.Forms.Label();
			this._rightUnitLabel = new System.Windows.Forms.Label();
			this._leftUnitLabel = new System.Windows.Forms.Label();
			this._topUnitLabel = new System.Windows.Forms.Label();
			this._bottomUpDown = new System.Windows.Forms.NumericUpDown();
			this._bottomLabel = new System.Windows.Forms.Label();
			this._rightUpDown = new System.Windows.Forms.NumericUpDown();
			this._rightLabel = new System.Windows.Forms.Label();
			this._leftUpDown = new System.Windows.Forms.NumericUpDown();
			this._leftMarginLabel = new System.Windows.Forms.Label();
			this._topUpDown = new System.Windows.Forms.NumericUpDown();
			this._topMarginLabel = new System.Windows.Forms.Label();
			this._optionsButton2 = new System.Windows.Forms.Button();
			this._previewButton2 = new System.Windows.Forms.Button();
			this._headerFooterTabPage = new System.Windows.Forms.TabPage();
			this._footerGroupBox = new System.Windows.Forms.GroupBox();
			this._footerPreviewControl = new HeaderFooterPreviewControl();
			this._footerButton = new System.Windows.Forms.Button();
			this._headerGroupBox = new System.Windows.Forms.GroupBox();
			this._headerPreviewControl = new HeaderFooterPreviewControl();
			this._headerButton = new System.Windows.Forms.Button();
			this._optionsButton3 = new System.Windows.Forms.Button();
			this._previewButton3 = new System.Windows.Forms.Button();
			this._documentTabPage = new System.Windows.Forms.TabPage();
			this._onePagePerObjectCheckBox = new System.Windows.Forms.CheckBox();
			this._tocGroupBox = new System.Windows.Forms.GroupBox();
			this._tocLevelsUpDown = new System.Windows.Forms.NumericUpDown();
			this._tocLevelsLabel = new System.Windows.Forms.Label();
			this._tocFontButton = new System.Windows.Forms.Button();
			this._tocFontTextBox = new System.Windows.Forms.TextBox();
			this._tocFontLabel = new System.Windows.Forms.Label();
			this._optionsButton4 = new System.Windows.Forms.Button();
			this._previewButton4 = new System.Windows.Forms.Button();
			this._headingsGroupBox = new System.Windows.Forms.GroupBox();
			this._removeLevelButton = new System.Windows.Forms.Button();
			this._editLevelButton = new System.Windows.Forms.Button();
			this._addLevelButton = new System.Windows.Forms.Button();
			this._headingsTreeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._titlePageTabPage = new System.Windows.Forms.TabPage();
			this._titlePageGroupBox = new System.Windows.Forms.GroupBox();
			this._titlePagePreviewControl = new HeaderFooterPreviewControl();
			this._editTitlePageButton = new System.Windows.Forms.Button();
			this._optionsButton5 = new System.Windows.Forms.Button();
			this._previewButton5 = new System.Windows.Forms.Button();
			this._fontDialog = new System.Windows.Forms.FontDialog();
			this._tabControl.SuspendLayout();
			this._paperTabPage.SuspendLayout();
			this._orientationGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._portraitPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._landscapePictureBox)).BeginInit();
			this._marginsTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._bottomUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._rightUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._leftUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._topUpDown)).BeginInit();
			this._headerFooterTabPage.SuspendLayout();
			this._footerGroupBox.SuspendLayout();
			this._headerGroupBox.SuspendLayout();
			this._documentTabPage.SuspendLayout();
			this._tocGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._tocLevelsUpDown)).BeginInit();
			this._headingsGroupBox.SuspendLayout();
			this._titlePageTabPage.SuspendLayout();
			this._titlePageGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _tabControl
			// 
			this._tabControl.AccessibleDescription = null;
			this._tabControl.AccessibleName = null;
			resources.ApplyResources(this._tabControl, "_tabControl");
			this._tabControl.BackgroundImage = null;
			this._tabControl.Controls.Add(this._paperTabPage);
			this._tabControl.Controls.Add(this._marginsTabPage);
			this._tabControl.Controls.Add(this._headerFooterTabPage);
			this._tabControl.Controls.Add(this._documentTabPage);
			this._tabControl.Controls.Add(this._titlePageTabPage);
			this._tabControl.Font = null;
			this._tabControl.Name = "_tabControl";
			this._tabControl.SelectedIndex = 0;
			// 
			// _paperTabPage
			// 
			this._paperTabPage.AccessibleDescription = null;
			this._paperTabPage.AccessibleName = null;
			resources.ApplyResources(this._paperTabPage, "_paperTabPage");
			this._paperTabPage.BackgroundImage = null;
			this._paperTabPage.Controls.Add(this._optionsButton);
			this._paperTabPage.Controls.Add(this._qualityComboBox);
			this._paperTabPage.Controls.Add(this._qualityLabel);
			this._paperTabPage.Controls.Add(this._sourceComboBox);
			this._paperTabPage.Controls.Add(this._sourceLabel);
			this._paperTabPage.Controls.Add(this._formatComboBox);
			this._paperTabPage.Controls.Add(this._formatLabel);
			this._paperTabPage.Controls.Add(this._orientationGroupBox);
			this._paperTabPage.Controls.Add(this._previewButton);
			this._paperTabPage.Font = null;
			this._paperTabPage.Name = "_paperTabPage";
			this._paperTabPage.UseVisualStyleBackColor = true;
			// 
			// _optionsButton
			// 
			this._optionsButton.AccessibleDescription = null;
			this._optionsButton.AccessibleName = null;
			resources.ApplyResources(this._optionsButton, "_optionsButton");
			this._optionsButton.BackgroundImage = null;
			this._optionsButton.Font = null;
			this._optionsButton.Name = "_optionsButton";
			this._optionsButton.Click += new System.EventHandler(this.OnOptionsButtonClick);
			// 
			// _qualityComboBox
			// 
			this._qualityComboBox.AccessibleDescription = null;
			this._qualityComboBox.AccessibleName = null;
			resources.ApplyResources(this._qualityComboBox, "_qualityComboBox");
			this._qualityComboBox.BackgroundImage = null;
			this._qualityComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._qualityComboBox.Font = null;
			this._qualityComboBox.Name = "_qualityComboBox";
			// 
			// _qualityLabel
			// 
			this._qualityLabel.AccessibleDescription = null;
			this._qualityLabel.AccessibleName = null;
			resources.ApplyResources(this._qualityLabel, "_qualityLabel");
			this._qualityLabel.Font = null;
			this._qualityLabel.Name = "_qualityLabel";
			// 
			// _sourceComboBox
			// 
			this._sourceComboBox.AccessibleDescription = null;
			this._sourceComboBox.AccessibleName = null;
			resources.ApplyResources(this._sourceComboBox, "_sourceComboBox");
			this._sourceComboBox.BackgroundImage = null;
			this._sourceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._sourceComboBox.Font = null;
			this._sourceComboBox.Name = "_sourceComboBox";
			// 
			// _sourceLabel
			// 
			this._sourceLabel.AccessibleDescription = null;
			this._sourceLabel.AccessibleName = null;
			resources.ApplyResources(this._sourceLabel, "_sourceLabel");
			this._sourceLabel.Font = null;
			this._sourceLabel.Name = "_sourceLabel";
			// 
			// _formatComboBox
			// 
			this._formatComboBox.AccessibleDescription = null;
			this._formatComboBox.AccessibleName = null;
			resources.ApplyResources(this._formatComboBox, "_formatComboBox");
			this._formatComboBox.BackgroundImage = null;
			this._formatComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._formatComboBox.Font = null;
			this._formatComboBox.Name = "_formatComboBox";
			// 
			// _formatLabel
			// 
			this._formatLabel.AccessibleDescription = null;
			this._formatLabel.AccessibleName = null;
			resources.ApplyResources(this._formatLabel, "_formatLabel");
			this._formatLabel.Font = null;
			this._formatLabel.Name = "_formatLabel";
			// 
			// _orientationGroupBox
			// 
			this._orientationGroupBox.AccessibleDescription = null;
			this._orientationGroupBox.AccessibleName = null;
			resources.ApplyResources(this._orientationGroupBox, "_orientationGroupBox");
			this._orientationGroupBox.BackgroundImage = null;
			this._orientationGroupBox.Controls.Add(this._portraitRadioButton);
			this._orientationGroupBox.Controls.Add(this._portraitPictureBox);
			this._orientationGroupBox.Controls.Add(this._landscapePictureBox);
			this._orientationGroupBox.Controls.Add(this._landscapeRadioButton);
			this._orientationGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this._orientationGroupBox.Font = null;
			this._orientationGroupBox.Name = "_orientationGroupBox";
			this._orientationGroupBox.TabStop = false;
			// 
			// _portraitRadioButton
			// 
			this._portraitRadioButton.AccessibleDescription = null;
			this._portraitRadioButton.AccessibleName = null;
			resources.ApplyResources(this._portraitRadioButton, "_portraitRadioButton");
			this._portraitRadioButton.BackgroundImage = null;
			this._portraitRadioButton.Font = null;
			this._portraitRadioButton.Name = "_portraitRadioButton";
			// 
			// _portraitPictureBox
			// 
			this._portraitPictureBox.AccessibleDescription = null;
			this._portraitPictureBox.AccessibleName = null;
			resources.ApplyResources(this._portraitPictureBox, "_portraitPictureBox");
			this._portraitPictureBox.BackgroundImage = null;
			this._portraitPictureBox.Font = null;
			this._portraitPictureBox.ImageLocation = null;
			this._portraitPictureBox.Name = "_portraitPictureBox";
			this._portraitPictureBox.TabStop = false;
			// 
			// _landscapePictureBox
			// 
			this._landscapePictureBox.AccessibleDescription = null;
			this._landscapePictureBox.AccessibleName = null;
			resources.ApplyResources(this._landscapePictureBox, "_landscapePictureBox");
			this._landscapePictureBox.BackgroundImage = null;
			this._landscapePictureBox.Font = null;
			this._landscapePictureBox.ImageLocation = null;
			this._landscapePictureBox.Name = "_landscapePictureBox";
			this._landscapePictureBox.TabStop = false;
			// 
			// _landscapeRadioButton
			// 
			this._landscapeRadioButton.AccessibleDescription = null;
			this._landscapeRadioButton.AccessibleName = null;
			resources.ApplyResources(this._landscapeRadioButton, "_landscapeRadioButton");
			this._landscapeRadioButton.BackgroundImage = null;
			this._landscapeRadioButton.Font = null;
			this._landscapeRadioButton.Name = "_landscapeRadioButton";
			// 
			// _previewButton
			// 
			this._previewButton.AccessibleDescription = null;
			this._previewButton.AccessibleName = null;
			resources.ApplyResources(this._previewButton, "_previewButton");
			this._previewButton.BackgroundImage = null;
			this._previewButton.Font = null;
			this._previewButton.Name = "_previewButton";
			this._previewButton.Click += new System.EventHandler(this.OnPreviewButtonClick);
			// 
			// _marginsTabPage
			// 
			this._marginsTabPage.AccessibleDescription = null;
			this._marginsTabPage.AccessibleName = null;
			resources.ApplyResources(this._marginsTabPage, "_marginsTabPage");
			this._marginsTabPage.BackgroundImage = null;
			this._marginsTabPage.Controls.Add(this._bottomUnitLabel);
			this._marginsTabPage.Controls.Add(this._rightUnitLabel);
			this._marginsTabPage.Controls.Add(this._leftUnitLabel);
			this._marginsTabPage.Controls.Add(this._topUnitLabel);
			this._marginsTabPage.Controls.Add(this._bottomUpDown);
			this._marginsTabPage.Controls.Add(this._bottomLabel);
			this._marginsTabPage.Controls.Add(this._rightUpDown);
			this._marginsTabPage.Controls.Add(this._rightLabel);
			this._marginsTabPage.Controls.Add(this._leftUpDown);
			this._marginsTabPage.Controls.Add(this._leftMarginLabel);
			this._marginsTabPage.Controls.Add(this._topUpDown);
			this._marginsTabPage.Controls.Add(this._topMarginLabel);
			this._marginsTabPage.Controls.Add(this._optionsButton2);
			this._marginsTabPage.Controls.Add(this._previewButton2);
			this._marginsTabPage.Font = null;
			this._marginsTabPage.Name = "_marginsTabPage";
			this._marginsTabPage.UseVisualStyleBackColor = true;
			// 
			// _bottomUnitLabel
			// 
			this._bottomUnitLabel.AccessibleDescription = null;
			this._bottomUnitLabel.AccessibleName = null;
			resources.ApplyResources(this._bottomUnitLabel, "_bottomUnitLabel");
			this._bottomUnitLabel.Font = null;
			this._bottomUnitLabel.Name = "_bottomUnitLabel";
			// 
			// _rightUnitLabel
			// 
			this._rightUnitLabel.AccessibleDescription = null;
			this._rightUnitLabel.AccessibleName = null;
			resources.ApplyResources(this._rightUnitLabel, "_rightUnitLabel");
			this._rightUnitLabel.Font = null;
			this._rightUnitLabel.Name = "_rightUnitLabel";
			// 
			// _leftUnitLabel
			// 
			this._leftUnitLabel.AccessibleDescription = null;
			this._leftUnitLabel.AccessibleName = null;
			resources.ApplyResources(this._leftUnitLabel, "_leftUnitLabel");
			this._leftUnitLabel.Font = null;
			this._leftUnitLabel.Name = "_leftUnitLabel";
			// 
			// _topUnitLabel
			// 
			this._topUnitLabel.AccessibleDescription = null;
			this._topUnitLabel.AccessibleName = null;
			resources.ApplyResources(this._topUnitLabel, "_topUnitLabel");
			this._topUnitLabel.Font = null;
			this._topUnitLabel.Name = "_topUnitLabel";
			// 
			// _bottomUpDown
			// 
			this._bottomUpDown.AccessibleDescription = null;
			this._bottomUpDown.AccessibleName = null;
			resources.ApplyResources(this._bottomUpDown, "_bottomUpDown");
			this._bottomUpDown.DecimalPlaces = 1;
			this._bottomUpDown.Font = null;
			this._bottomUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            65536});
			this._bottomUpDown.Name = "_bottomUpDown";
			// 
			// _bottomLabel
			// 
			this._bottomLabel.AccessibleDescription = null;
			this._bottomLabel.AccessibleName = null;
			resources.ApplyResources(this._bottomLabel, "_bottomLabel");
			this._bottomLabel.Font = null;
			this._bottomLabel.Name = "_bottomLabel";
			// 
			// _rightUpDown
			// 
			this._rightUpDown.AccessibleDescription = null;
			this._rightUpDown.AccessibleName = null;
			resources.ApplyResources(this._rightUpDown, "_rightUpDown");
			this._rightUpDown.DecimalPlaces = 1;
			this._rightUpDown.Font = null;
			this._rightUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            65536});
			this._rightUpDown.Name = "_rightUpDown";
			// 
			// _rightLabel
			// 
			this._rightLabel.AccessibleDescription = null;
			this._rightLabel.AccessibleName = null;
			resources.ApplyResources(this._rightLabel, "_rightLabel");
			this._rightLabel.Font = null;
			this._rightLabel.Name = "_rightLabel";
			// 
			// _leftUpDown
			// 
			this._leftUpDown.AccessibleDescription = null;
			this._leftUpDown.AccessibleName = null;
			resources.ApplyResources(this._leftUpDown, "_leftUpDown");
			this._leftUpDown.DecimalPlaces = 1;
			this._leftUpDown.Font = null;
			this._leftUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            65536});
			this._leftUpDown.Name = "_leftUpDown";
			// 
			// _leftMarginLabel
			// 
			this._leftMarginLabel.AccessibleDescription = null;
			this._leftMarginLabel.AccessibleName = null;
			resources.ApplyResources(this._leftMarginLabel, "_leftMarginLabel");
			this._leftMarginLabel.Font = null;
			this._leftMarginLabel.Name = "_leftMarginLabel";
			// 
			// _topUpDown
			// 
			this._topUpDown.AccessibleDescription = null;
			this._topUpDown.AccessibleName = null;
			resources.ApplyResources(this._topUpDown, "_topUpDown");
			this._topUpDown.DecimalPlaces = 1;
			this._topUpDown.Font = null;
			this._topUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            65536});
			this._topUpDown.Name = "_topUpDown";
			// 
			// _topMarginLabel
			// 
			this._topMarginLabel.AccessibleDescription = null;
			this._topMarginLabel.AccessibleName = null;
			resources.ApplyResources(this._topMarginLabel, "_topMarginLabel");
			this._topMarginLabel.Font = null;
			this._topMarginLabel.Name = "_topMarginLabel";
			// 
			// _optionsButton2
			// 
			this._optionsButton2.AccessibleDescription = null;
			this._optionsButton2.AccessibleName = null;
			resources.ApplyResources(this._optionsButton2, "_optionsButton2");
			this._optionsButton2.BackgroundImage = null;
			this._optionsButton2.Font = null;
			this._optionsButton2.Name = "_optionsButton2";
			this._optionsButton2.Click += new System.EventHandler(this.OnOptionsButtonClick);
			// 
			// _previewButton2
			// 
			this._previewButton2.AccessibleDescription = null;
			this._previewButton2.AccessibleName = null;
			resources.ApplyResources(this._previewButton2, "_previewButton2");
			this._previewButton2.BackgroundImage = null;
			this._previewButton2.Font = null;
			this._previewButton2.Name = "_previewButton2";
			this._previewButton2.Click += new System.EventHandler(this.OnPreviewButtonClick);
			// 
			// _headerFooterTabPage
			// 
			this._headerFooterTabPage.AccessibleDescription = null;
			this._headerFooterTabPage.AccessibleName = null;
			resources.ApplyResources(this._headerFooterTabPage, "_headerFooterTabPage");
			this._headerFooterTabPage.BackgroundImage = null;
			this._headerFooterTabPage.Controls.Add(this._footerGroupBox);
			this._headerFooterTabPage.Controls.Add(this._headerGroupBox);
			this._headerFooterTabPage.Controls.Add(this._optionsButton3);
			this._headerFooterTabPage.Controls.Add(this._previewButton3);
			this._headerFooterTabPage.Font = null;
			this._headerFooterTabPage.Name = "_headerFooterTabPage";
			this._headerFooterTabPage.UseVisualStyleBackColor = true;
			// 
			// _footerGroupBox
			// 
			this._footerGroupBox.AccessibleDescription = null;
			this._footerGroupBox.AccessibleName = null;
			resources.ApplyResources(this._footerGroupBox, "_footerGroupBox");
			this._footerGroupBox.BackgroundImage = null;
			this._footerGroupBox.Controls.Add(this._footerPreviewControl);
			this._footerGroupBox.Controls.Add(this._footerButton);
			this._footerGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this._footerGroupBox.Font = null;
			this._footerGroupBox.Name = "_footerGroupBox";
			this._footerGroupBox.TabStop = false;
			// 
			// _footerPreviewControl
			// 
			this._footerPreviewControl.AccessibleDescription = null;
			this._footerPreviewControl.AccessibleName = null;
			resources.ApplyResources(this._footerPreviewControl, "_footerPreviewControl");
			this._footerPreviewControl.BackColor = System.Drawing.Color.White;
			this._footerPreviewControl.BackgroundImage = null;
			this._footerPreviewControl.Font = null;
			this._footerPreviewControl.Name = "_footerPreviewControl";
			// 
			// _footerButton
			// 
			this._footerButton.AccessibleDescription = null;
			this._footerButton.AccessibleName = null;
			resources.ApplyResources(this._footerButton, "_footerButton");
			this._footerButton.BackgroundImage = null;
			this._footerButton.Font = null;
			this._footerButton.Name = "_footerButton";
			this._footerButton.Click += new System.EventHandler(this.OnFooterButtonClick);
			// 
			// _headerGroupBox
			// 
			this._headerGroupBox.AccessibleDescription = null;
			this._headerGroupBox.AccessibleName = null;
			resources.ApplyResources(this._headerGroupBox, "_headerGroupBox");
			this._headerGroupBox.BackgroundImage = null;
			this._headerGroupBox.Controls.Add(this._headerPreviewControl);
			this._headerGroupBox.Controls.Add(this._headerButton);
			this._headerGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this._headerGroupBox.Font = null;
			this._headerGroupBox.Name = "_headerGroupBox";
			this._headerGroupBox.TabStop = false;
			// 
			// _headerPreviewControl
			// 
			this._headerPreviewControl.AccessibleDescription = null;
			this._headerPreviewControl.AccessibleName = null;
			resources.ApplyResources(this._headerPreviewControl, "_headerPreviewControl");
			this._headerPreviewControl.BackColor = System.Drawing.Color.White;
			this._headerPreviewControl.BackgroundImage = null;
			this._headerPreviewControl.Font = null;
			this._headerPreviewControl.Name = "_headerPreviewControl";
			// 
			// _headerButton
			// 
			this._headerButton.AccessibleDescription = null;
			this._headerButton.AccessibleName = null;
			resources.ApplyResources(this._headerButton, "_headerButton");
			this._headerButton.BackgroundImage = null;
			this._headerButton.Font = null;
			this._headerButton.Name = "_headerButton";
			this._headerButton.Click += new System.EventHandler(this.OnHeaderButtonClick);
			// 
			// _optionsButton3
			// 
			this._optionsButton3.AccessibleDescription = null;
			this._optionsButton3.AccessibleName = null;
			resources.ApplyResources(this._optionsButton3, "_optionsButton3");
			this._optionsButton3.BackgroundImage = null;
			this._optionsButton3.Font = null;
			this._optionsButton3.Name = "_optionsButton3";
			this._optionsButton3.Click += new System.EventHandler(this.OnOptionsButtonClick);
			// 
			// _previewButton3
			// 
			this._previewButton3.AccessibleDescription = null;
			this._previewButton3.AccessibleName = null;
			resources.ApplyResources(this._previewButton3, "_previewButton3");
			this._previewButton3.BackgroundImage = null;
			this._previewButton3.Font = null;
			this._previewButton3.Name = "_previewButton3";
			this._previewButton3.Click += new System.EventHandler(this.OnPreviewButtonClick);
			// 
			// _documentTabPage
			// 
			this._documentTabPage.AccessibleDescription = null;
			this._documentTabPage.AccessibleName = null;
			resources.ApplyResources(this._documentTabPage, "_documentTabPage");
			this._documentTabPage.BackgroundImage = null;
			this._documentTabPage.Controls.Add(this._onePagePerObjectCheckBox);
			this._documentTabPage.Controls.Add(this._tocGroupBox);
			this._documentTabPage.Controls.Add(this._optionsButton4);
			this._documentTabPage.Controls.Add(this._previewButton4);
			this._documentTabPage.Controls.Add(this._headingsGroupBox);
			this._documentTabPage.Font = null;
			this._documentTabPage.Name = "_documentTabPage";
			this._documentTabPage.UseVisualStyleBackColor = true;
			// 
			// _onePagePerObjectCheckBox
			// 
			this._onePagePerObjectCheckBox.AccessibleDescription = null;
			this._onePagePerObjectCheckBox.AccessibleName = null;
			resources.ApplyResources(this._onePagePerObjectCheckBox, "_onePagePerObjectCheckBox");
			this._onePagePerObjectCheckBox.BackgroundImage = null;
			this._onePagePerObjectCheckBox.Font = null;
			this._onePagePerObjectCheckBox.Name = "_onePagePerObjectCheckBox";
			// 
			// _tocGroupBox
			// 
			this._tocGroupBox.AccessibleDescription = null;
			this._tocGroupBox.AccessibleName = null;
			resources.ApplyResources(this._tocGroupBox, "_tocGroupBox");
			this._tocGroupBox.BackgroundImage = null;
			this._tocGroupBox.Controls.Add(this._tocLevelsUpDown);
			this._tocGroupBox.Controls.Add(this._tocLevelsLabel);
			this._tocGroupBox.Controls.Add(this._tocFontButton);
			this._tocGroupBox.Controls.Add(this._tocFontTextBox);
			this._tocGroupBox.Controls.Add(this._tocFontLabel);
			this._tocGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this._tocGroupBox.Font = null;
			this._tocGroupBox.Name = "_tocGroupBox";
			this._tocGroupBox.TabStop = false;
			// 
			// _tocLevelsUpDown
			// 
			this._tocLevelsUpDown.AccessibleDescription = null;
			this._tocLevelsUpDown.AccessibleName = null;
			resources.ApplyResources(this._tocLevelsUpDown, "_tocLevelsUpDown");
			this._tocLevelsUpDown.Font = null;
			this._tocLevelsUpDown.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this._tocLevelsUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._tocLevelsUpDown.Name = "_tocLevelsUpDown";
			this._tocLevelsUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// _tocLevelsLabel
			// 
			this._tocLevelsLabel.AccessibleDescription = null;
			this._tocLevelsLabel.AccessibleName = null;
			resources.ApplyResources(this._tocLevelsLabel, "_tocLevelsLabel");
			this._tocLevelsLabel.Font = null;
			this._tocLevelsLabel.Name = "_tocLevelsLabel";
			// 
			// _tocFontButton
			// 
			this._tocFontButton.AccessibleDescription = null;
			this._tocFontButton.AccessibleName = null;
			resources.ApplyResources(this._tocFontButton, "_tocFontButton");
			this._tocFontButton.BackgroundImage = null;
			this._tocFontButton.Font = null;
			this._tocFontButton.Name = "_tocFontButton";
			this._tocFontButton.Click += new System.EventHandler(this._tocFontButton_Click);
			// 
			// _tocFontTextBox
			// 
			this._tocFontTextBox.AccessibleDescription = null;
			this._tocFontTextBox.AccessibleName = null;
			resources.ApplyResources(this._tocFontTextBox, "_tocFontTextBox");
			this._tocFontTextBox.BackgroundImage = null;
			this._tocFontTextBox.Font = null;
			this._tocFontTextBox.Name = "_tocFontTextBox";
			this._tocFontTextBox.ReadOnly = true;
			// 
			// _tocFontLabel
			// 
			this._tocFontLabel.AccessibleDescription = null;
			this._tocFontLabel.AccessibleName = null;
			resources.ApplyResources(this._tocFontLabel, "_tocFontLabel");
			this._tocFontLabel.Font = null;
			this._tocFontLabel.Name = "_tocFontLabel";
			// 
			// _optionsButton4
			// 
			this._optionsButton4.AccessibleDescription = null;
			this._optionsButton4.AccessibleName = null;
			resources.ApplyResources(this._optionsButton4, "_optionsButton4");
			this._optionsButton4.BackgroundImage = null;
			this._optionsButton4.Font = null;
			this._optionsButton4.Name = "_optionsButton4";
			this._optionsButton4.Click += new System.EventHandler(this.OnOptionsButtonClick);
			// 
			// _previewButton4
			// 
			this._previewButton4.AccessibleDescription = null;
			this._previewButton4.AccessibleName = null;
			resources.ApplyResources(this._previewButton4, "_previewButton4");
			this._previewButton4.BackgroundImage = null;
			this._previewButton4.Font = null;
			this._previewButton4.Name = "_previewButton4";
			this._previewButton4.Click += new System.EventHandler(this.OnPreviewButtonClick);
			// 
			// _headingsGroupBox
			// 
			this._headingsGroupBox.AccessibleDescription = null;
			this._headingsGroupBox.AccessibleName = null;
			resources.ApplyResources(this._headingsGroupBox, "_headingsGroupBox");
			this._headingsGroupBox.BackgroundImage = null;
			this._headingsGroupBox.Controls.Add(this._removeLevelButton);
			this._headingsGroupBox.Controls.Add(this._editLevelButton);
			this._headingsGroupBox.Controls.Add(this._addLevelButton);
			this._headingsGroupBox.Controls.Add(this._headingsTreeTableView);
			this._headingsGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this._headingsGroupBox.Font = null;
			this._headingsGroupBox.Name = "_headingsGroupBox";
			this._headingsGroupBox.TabStop = false;
			// 
			// _removeLevelButton
			// 
			this._removeLevelButton.AccessibleDescription = null;
			this._removeLevelButton.AccessibleName = null;
			resources.ApplyResources(this._removeLevelButton, "_removeLevelButton");
			this._removeLevelButton.BackgroundImage = null;
			this._removeLevelButton.Font = null;
			this._removeLevelButton.Name = "_removeLevelButton";
			this._removeLevelButton.Click += new System.EventHandler(this._removeLevelButton_Click);
			// 
			// _editLevelButton
			// 
			this._editLevelButton.AccessibleDescription = null;
			this._editLevelButton.AccessibleName = null;
			resources.ApplyResources(this._editLevelButton, "_editLevelButton");
			this._editLevelButton.BackgroundImage = null;
			this._editLevelButton.Font = null;
			this._editLevelButton.Name = "_editLevelButton";
			this._editLevelButton.Click += new System.EventHandler(this._editLevelButton_Click);
			// 
			// _addLevelButton
			// 
			this._addLevelButton.AccessibleDescription = null;
			this._addLevelButton.AccessibleName = null;
			resources.ApplyResources(this._addLevelButton, "_addLevelButton");
			this._addLevelButton.BackgroundImage = null;
			this._addLevelButton.Font = null;
			this._addLevelButton.Name = "_addLevelButton";
			this._addLevelButton.Click += new System.EventHandler(this._addLevelButton_Click);
			// 
			// _headingsTreeTableView
			// 
			this._headingsTreeTableView.AccessibleDescription = null;
			this._headingsTreeTableView.AccessibleName = null;
			resources.ApplyResources(this._headingsTreeTableView, "_headingsTreeTableView");
			this._headingsTreeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._headingsTreeTableView.BackgroundImage = null;
			this._headingsTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._headingsTreeTableView.DoNotShrinkColumnsAutomatically = false;
			this._headingsTreeTableView.Font = null;
			this._headingsTreeTableView.GridLines = false;
			this._headingsTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._headingsTreeTableView.HideSelection = false;
			this._headingsTreeTableView.ImmediateEdit = false;
			this._headingsTreeTableView.Indent = 20;
			this._headingsTreeTableView.KeepColumnWidthsAdjusted = true;
			this._headingsTreeTableView.Model = null;
			this._headingsTreeTableView.MultiSelect = false;
			this._headingsTreeTableView.Name = "_headingsTreeTableView";
			this._headingsTreeTableView.OpenEditOnDblClk = false;
			this._headingsTreeTableView.Scrollable = true;
			this._headingsTreeTableView.ShowLines = false;
			this._headingsTreeTableView.ShowPlusMinus = false;
			this._headingsTreeTableView.ShowRootLines = false;
			this._headingsTreeTableView.DoubleClick += new System.EventHandler(this._headingsTreeTableView_DoubleClick);
			this._headingsTreeTableView.SelectionChanged += new System.EventHandler(this._headingsTreeTableView_SelectionChanged);
			// 
			// _titlePageTabPage
			// 
			this._titlePageTabPage.AccessibleDescription = null;
			this._titlePageTabPage.AccessibleName = null;
			resources.ApplyResources(this._titlePageTabPage, "_titlePageTabPage");
			this._titlePageTabPage.BackgroundImage = null;
			this._titlePageTabPage.Controls.Add(this._titlePageGroupBox);
			this._titlePageTabPage.Controls.Add(this._optionsButton5);
			this._titlePageTabPage.Controls.Add(this._previewButton5);
			this._titlePageTabPage.Font = null;
			this._titlePageTabPage.Name = "_titlePageTabPage";
			this._titlePageTabPage.UseVisualStyleBackColor = true;
			// 
			// _titlePageGroupBox
			// 
			this._titlePageGroupBox.AccessibleDescription = null;
			this._titlePageGroupBox.AccessibleName = null;
			resources.ApplyResources(this._titlePageGroupBox, "_titlePageGroupBox");
			this._titlePageGroupBox.BackgroundImage = null;
			this._titlePageGroupBox.Controls.Add(this._titlePagePreviewControl);
			this._titlePageGroupBox.Controls.Add(this._editTitlePageButton);
			this._titlePageGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this._titlePageGroupBox.Font = null;
			this._titlePageGroupBox.Name = "_titlePageGroupBox";
			this._titlePageGroupBox.TabStop = false;
			// 
			// _titlePagePreviewControl
			// 
			this._titlePagePreviewControl.AccessibleDescription = null;
			this._titlePagePreviewControl.AccessibleName = null;
			resources.ApplyResources(this._titlePagePreviewControl, "_titlePagePreviewControl");
			this._titlePagePreviewControl.BackColor = System.Drawing.Color.White;
			this._titlePagePreviewControl.BackgroundImage = null;
			this._titlePagePreviewControl.Font = null;
			this._titlePagePreviewControl.Name = "_titlePagePreviewControl";
			// 
			// _editTitlePageButton
			// 
			this._editTitlePageButton.AccessibleDescription = null;
			this._editTitlePageButton.AccessibleName = null;
			resources.ApplyResources(this._editTitlePageButton, "_editTitlePageButton");
			this._editTitlePageButton.BackgroundImage = null;
			this._editTitlePageButton.Font = null;
			this._editTitlePageButton.Name = "_editTitlePageButton";
			this._editTitlePageButton.Click += new System.EventHandler(this.OnTitlePageButtonClick);
			// 
			// _optionsButton5
			// 
			this._optionsButton5.AccessibleDescription = null;
			this._optionsButton5.AccessibleName = null;
			resources.ApplyResources(this._optionsButton5, "_optionsButton5");
			this._optionsButton5.BackgroundImage = null;
			this._optionsButton5.Font = null;
			this._optionsButton5.Name = "_optionsButton5";
			this._optionsButton5.Click += new System.EventHandler(this.OnOptionsButtonClick);
			// 
			// _previewButton5
			// 
			this._previewButton5.AccessibleDescription = null;
			this._previewButton5.AccessibleName = null;
			resources.ApplyResources(this._previewButton5, "_previewButton5");
			this._previewButton5.BackgroundImage = null;
			this._previewButton5.Font = null;
			this._previewButton5.Name = "_previewButton5";
			this._previewButton5.Click += new System.EventHandler(this.OnPreviewButtonClick);
			// 
			// PrintOptionControl
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this._tabControl);
			this.Name = "PrintOptionControl";
			this._tabControl.ResumeLayout(false);
			this._paperTabPage.ResumeLayout(false);
			this._orientationGroupBox.ResumeLayout(false);
			this._orientationGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._portraitPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._landscapePictureBox)).EndInit();
			this._marginsTabPage.ResumeLayout(false);
			this._marginsTabPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._bottomUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._rightUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._leftUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._topUpDown)).EndInit();
			this._headerFooterTabPage.ResumeLayout(false);
			this._footerGroupBox.ResumeLayout(false);
			this._headerGroupBox.ResumeLayout(false);
			this._documentTabPage.ResumeLayout(false);
			this._tocGroupBox.ResumeLayout(false);
			this._tocGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._tocLevelsUpDown)).EndInit();
			this._headingsGroupBox.ResumeLayout(false);
			this._titlePageTabPage.ResumeLayout(false);
			this._titlePageGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region event handler
		private void OnOptionsButtonClick(object sender, System.EventArgs e)
		{
			try
			{
				// GetHdevmode returns a new global DEVMODE handle, which this method must free on
				// both paths.
				IntPtr hDevmode = _printerSettings.GetHdevmode();
				// The driver dialog starts from the values currently held in _pageSettings.
				_pageSettings.CopyToHdevmode(hDevmode);
				IntPtr pDevmode = Kernel32.GlobalLock(hDevmode);
				// First call only measures the size of the output buffer.
				int sizeNeeded = DocumentPropertiesW(this.Handle, IntPtr.Zero, _printerSettings.PrinterName, IntPtr.Zero, ref pDevmode,0);
				IntPtr buf = Marshal.AllocHGlobal(sizeNeeded);
				// Shows the driver dialog on the locked input DEVMODE and writes the result into
				// buf.
				if (DocumentPropertiesW(this.Handle, IntPtr.Zero, _printerSettings.PrinterName, buf, ref pDevmode, 14) == 1)
				{
					//ok
					Kernel32.GlobalUnlock(hDevmode);
					// Both settings objects take the driver's output before the buffers are freed.
					_printerSettings.SetHdevmode(buf);
					_pageSettings.SetHdevmode(buf);
					Kernel32.GlobalFree(hDevmode);
					Marshal.FreeHGlobal(buf);
				}
				else
				{
					//has failed, release resources 
					Kernel32.GlobalUnlock(hDevmode);
					Kernel32.GlobalFree(hDevmode);
					Marshal.FreeHGlobal(buf);
				}
				// Reloads all controls from the settings whether the dialog was confirmed or
				// cancelled.
				UpdateControlStates(false);
			}
			catch
			{
				// Any exception in the sequence ends up here, with a fixed English message instead
				// of a resource string.
				SystemInstances.Engine.MessageService.Warning("Cannot display printer driver dialog.");
			}
		}
		private void OnHeaderButtonClick(object sender, System.EventArgs e)
		{
			HeaderFooterDialog dlg = new HeaderFooterDialog();
			// The dialog title is the button text without surrounding dots or mnemonic ampersands;
			// for example, "&Header..." becomes "Header".
			dlg.Initialize(this._headerButton.Text.Trim('.').Replace("&", ""), _header, HeaderFooterPreviewWidth);
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				// The field changes only on OK, so cancelling leaves the previous header in place.
				_header = dlg.HeaderFooter;
				UpdateControlStates(false);
			}
		}

		private void OnFooterButtonClick(object sender, System.EventArgs e)
		{
			HeaderFooterDialog dlg = new HeaderFooterDialog();
			// Same pattern as the header button, applied to the footer field.
			dlg.Initialize(_footerButton.Text.Trim('.').Replace("&", ""), _footer, HeaderFooterPreviewWidth);
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				_footer = dlg.HeaderFooter;
				UpdateControlStates(false);
			}
		}

		private void OnTitlePageButtonClick(object sender, System.EventArgs e)
		{
			HeaderFooterDialog dlg = new HeaderFooterDialog();
			// Same pattern, applied to the title page with the same preview width.
			dlg.Initialize(_editTitlePageButton.Text.Trim('.').Replace("&", ""), _titlePage, HeaderFooterPreviewWidth);
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				_titlePage = dlg.HeaderFooter;
				UpdateControlStates(false);
			}
		}

		private void _headingsTreeTableView_SelectionChanged(object sender, System.EventArgs e)
		{
			// A selection change affects only the Edit and Remove buttons, so the values are not
			// reloaded.
			UpdateControlStates(true);
		}

		private void _addLevelButton_Click(object sender, System.EventArgs e)
		{
			_headingsModel.AddLevel();
			// Selects the last row in the view after the model has added a level.
			_headingsTreeTableView.Nodes[_headingsTreeTableView.Nodes.Count-1].Selected = true;
			UpdateControlStates(true);
		}

		private void _removeLevelButton_Click(object sender, System.EventArgs e)
		{
			_headingsModel.RemoveLevel();
			// Selects the last remaining row; the remove button is enabled again only while the
			// model reports CanRemoveLevel.
			_headingsTreeTableView.Nodes[_headingsTreeTableView.Nodes.Count-1].Selected = true;
			UpdateControlStates(true);
		}

		private void _editLevelButton_Click(object sender, System.EventArgs e)
		{
			if (_headingsTreeTableView.SelectedNodes.Count == 1)
			{
				PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node = _headingsTreeTableView.SelectedNodes[0];
				// The row position is used as the heading level index in both the document
				// settings and the model.
				int index = node.Index;
				_fontDialog.Font = _documentSettings.GetHeadingFont(index);
				if (_fontDialog.ShowDialog(this) == DialogResult.OK)
				{
					_headingsModel.EditLevel(index, _fontDialog.Font);
				}
			}
		}

		private void _headingsTreeTableView_DoubleClick(object sender, System.EventArgs e)
		{
			// Double-click goes through the same single-selection check as the Edit button.
			_editLevelButton_Click(sender, e);
		}

		private void _tocFontButton_Click(object sender, System.EventArgs e)
		{
			_fontDialog.Font = _documentSettings.TocFont;
			if (_fontDialog.ShowDialog(this) == DialogResult.OK)
			{
				// Stored in the document settings at once; the refresh then shows the new font
				// name in the read-only text box.
				_documentSettings.TocFont = _fontDialog.Font;
				UpdateControlStates(false);
			}
		}

		private void OnPreviewButtonClick(object sender, System.EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;

				string message = null;
				Control c = null;
				// Save runs first, so a preview writes the current options through OptionsHelper
				// before showing them; if validation fails, nothing is shown and the failing field
				// receives focus.
				if (Save(ref message, ref c))
				{
					OurPrintPreviewDialog od = new OurPrintPreviewDialog();
					IProgressCallback callback = od.StartLengthyOperation();
					try
					{
						// Empty ID list combined with the all-objects flag, with header and footer
						// turned on and document options hidden.
						od.Document = new DocumentProjectPrintDocument(new Guid[0],
							true, //all objects in project
							true, //header footer
							PrintType.Print,
							callback,
							true); //hide document options

						od.ShowDialog(this);
					}
					catch(Exception ex)
					{
						SystemInstances.Engine.MessageService.Error(ex.Message);
					}
					finally
					{
						if (callback != null)
						{
							// Finish runs even when building or showing the preview throws, so the
							// progress dialog started above is always closed.
							callback.Finish(); //so that dispose will be called of progress dialog
						}
					}
				}
				else
				{
					SystemInstances.Engine.MessageService.Error(message);
					c.Focus();
				}
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		#endregion
	}
}
