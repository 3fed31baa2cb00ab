/*
 * Provides a modal dialog that edits a grid of header or footer cells, with a live preview. The
 * caller calls Initialize with a caption, the HeaderFooter and a preview width, shows the dialog,
 * and reads the edited object back through the HeaderFooter property. The selected cell is held in
 * _nSelectedRow/_nSelectedColumn and changes when the user clicks in the preview control. Each
 * edit handler writes one attribute of that cell into _headerFooter and then calls
 * UpdateControlStates. UpdateControlStates reloads every control from the model while
 * _bDuringUpdate is set, so the change events it raises are ignored instead of being written back.
 */
#region Using directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls.Common;

#endregion

namespace PELTELOR.ElreVia.PrintEngine
{
	/// <summary>
	/// Summary description for HeaderFooterDialog.
	/// </summary>
	[AssociatedOnlineHelpTopic("elrevia.chm::/Page_Setup.htm")]
	[AssociatedOnlineHelpTopic("core.PrintEngine.Print.chm::/Page_Setup....htm")]
	public class HeaderFooterDialog : System.Windows.Forms.Form
	{
		#region Attributes
		//-------------------------------------------------------------------------------------------------
		private HeaderFooter _headerFooter = new HeaderFooter();
		/// <summary>
		/// Preview width passed to the preview control; this default is used only if Initialize is
		/// never called.
		/// </summary>
		private int _nPreviewWidth = 1800;

		/// <summary>
		/// Re-entrancy guard: while true, every change handler returns without touching the model,
		/// so loading values into controls cannot feed them back as edits.
		/// </summary>
		private bool _bDuringUpdate;

		/// <summary>
		/// Row and column of the cell being edited; -1 means no cell is selected, and
		/// UpdateControlStates then disables the format and content groups.
		/// </summary>
		private int _nSelectedRow = -1;
		private int _nSelectedColumn = -1;
		//-------------------------------------------------------------------------------------------------
		#endregion
		
		#region Controls
		//-------------------------------------------------------------------------------------------------
		private System.Windows.Forms.GroupBox _overallSettingsGroupBox;
		private System.Windows.Forms.NumericUpDown _columnsUpDown;
		private System.Windows.Forms.Label _columnsLabel;
		private System.Windows.Forms.Label _horizontalAlignmentLabel;
		private System.Windows.Forms.ComboBox _horizontalAlignmentComboBox;
		private System.Windows.Forms.ComboBox _verticalAlignmentComboBox;
		private System.Windows.Forms.Label _verticalAlignmentLabel;
		private System.Windows.Forms.Label _orientationLabel;
		private System.Windows.Forms.NumericUpDown _orientationUpDown;
		private System.Windows.Forms.Label _orientationUnitLabel;
		private System.Windows.Forms.NumericUpDown _columnSpanningUpDown;
		private System.Windows.Forms.Label _columnSpanningLabel;
		private System.Windows.Forms.CheckBox _lineWrapCheckBox;
		private System.Windows.Forms.CheckBox _leftEdgeCheckBox;
		private System.Windows.Forms.Label _fontLabel;
		private System.Windows.Forms.CheckBox _topEdgeCheckBox;
		private System.Windows.Forms.CheckBox _rightEdgeCheckBox;
		private System.Windows.Forms.CheckBox _bottomEdgeCheckBox;
		private System.Windows.Forms.CheckBox _fillCheckBox;
		private System.Windows.Forms.CheckBox _widthCheckBox;
		private System.Windows.Forms.ComboBox _widthComboBox;
		private System.Windows.Forms.TextBox _fontTextBox;
		private System.Windows.Forms.Button _fontButton;
		private PELTELOR.ElreVia.Controls.Controls.ColorPicker _leftEdgeColorPicker;
		private PELTELOR.ElreVia.Controls.Controls.ColorPicker _topEdgeColorPicker;
		private PELTELOR.ElreVia.Controls.Controls.ColorPicker _rightEdgeColorPicker;
		private PELTELOR.ElreVia.Controls.Controls.ColorPicker _bottomEdgeColorPicker;
		private PELTELOR.ElreVia.Controls.Controls.ColorPicker _fillColorPicker;
		private System.Windows.Forms.Label _bottomEdgeUnitLabel;
		private System.Windows.Forms.Label _rightEdgeUnitLabel;
		private System.Windows.Forms.Label _topEdgeUnitLabel;
		private System.Windows.Forms.Label _leftEdgeUnitLabel;
		private System.Windows.Forms.NumericUpDown _bottomEdgeUpDown;
		private System.Windows.Forms.NumericUpDown _rightEdgeUpDown;
		private System.Windows.Forms.NumericUpDown _topEdgeUpDown;
		private System.Windows.Forms.NumericUpDown _leftEdgeUpDown;
		private System.Windows.Forms.GroupBox _formatGroupBox;
		private System.Windows.Forms.GroupBox _contentGroupBox;
		private System.Windows.Forms.RadioButton _textRadioButton;
		private System.Windows.Forms.TextBox _contentTextBox;
		private System.Windows.Forms.RadioButton _pictureRadioButton;
		private System.Windows.Forms.PictureBox _pictureBox;
		private System.Windows.Forms.Button _pictureButton;
		private System.Windows.Forms.Button _placeholderButton;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Label _heightLabel;
		private System.Windows.Forms.Label _heightUnitLabel;
		private System.Windows.Forms.NumericUpDown _rowsUpDown;
		private System.Windows.Forms.Label _rowsLabel;
		private System.Windows.Forms.NumericUpDown _rowSpanningUpDown;
		private System.Windows.Forms.Label _rowSpanningLabel;
		private HeaderFooterPreviewControl _previewControl;
		private System.Windows.Forms.NumericUpDown _heightUpDown;
		private System.Windows.Forms.FontDialog _fontDialog;
		private System.Windows.Forms.NumericUpDown _relativeWidthUpDown;
		private System.Windows.Forms.NumericUpDown _absoluteWidthUpDown;
		private System.Windows.Forms.ContextMenu _placeholderMenu;
		private System.Windows.Forms.MenuItem _pageMenuItem;
		private System.Windows.Forms.MenuItem _pagesMenuItem;
		private System.Windows.Forms.MenuItem _dateMenuItem;
		private System.Windows.Forms.MenuItem _timeMenuItem;
		private System.Windows.Forms.MenuItem _pathMenuItem;
		private System.Windows.Forms.MenuItem _fileMenuItem;
		private System.Windows.Forms.MenuItem _chapterMenuItem;
		private System.Windows.Forms.MenuItem _separator1;
		private System.Windows.Forms.MenuItem _sizeMenuItem;
		private System.Windows.Forms.MenuItem _msdosNameMenuItem;
		private System.Windows.Forms.MenuItem _createdMenuItem;
		private System.Windows.Forms.MenuItem _changedMenuItem;
		private System.Windows.Forms.MenuItem _lastAccessMenuItem;
		private System.Windows.Forms.MenuItem _attributesMenuItem;
		private System.Windows.Forms.MenuItem _profileMenuItem;
		private System.Windows.Forms.MenuItem _separator2;
		private System.Windows.Forms.MenuItem _companyMenuItem;
		private System.Windows.Forms.MenuItem _titleMenuItem;
		private System.Windows.Forms.MenuItem _versionMenuItem;
		private System.Windows.Forms.MenuItem _defaultNamespaceMenuItem;
		private System.Windows.Forms.MenuItem _authorMenuItem;
		private System.Windows.Forms.MenuItem _descriptionMenuItem;
		private System.Windows.Forms.OpenFileDialog _openFileDialog;
		//-------------------------------------------------------------------------------------------------
		#endregion

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Builds the controls only; Initialize must supply the data before the dialog is shown, or
		/// the empty HeaderFooter created by the field initializer is edited.
		/// </summary>
		public HeaderFooterDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Both reference arguments are required; nPreviewWidth is passed to the preview control
		/// without any checks.
		/// </summary>
		public void Initialize(string stCaption, HeaderFooter headerFooter, int nPreviewWidth)
		{
			if (stCaption == null)
			{
				throw new ArgumentNullException ("stCaption");
			}
			
			if (headerFooter == null)
			{
				throw new ArgumentNullException ("headerFooter");
			}

			Text = stCaption;
			// The dialog edits the object returned by Clone rather than the caller's instance, so
			// the caller decides whether to adopt the result.
			_headerFooter = (HeaderFooter) ((GenericObject2) headerFooter).Clone();
			_nPreviewWidth = nPreviewWidth;
			_previewControl.HeaderFooter = _headerFooter;
			_previewControl.PreviewWidth = _nPreviewWidth;

			// A non-empty grid starts with cell (0,0) selected in both the dialog and the preview;
			// an empty grid leaves the selection at -1 and the editing groups disabled.
			if (_headerFooter.Rows > 0 && _headerFooter.Columns > 0)
			{
				_nSelectedRow = 0;
				_nSelectedColumn = 0;
				_previewControl.SelectedRow = 0;
				_previewControl.SelectedColumn = 0;
			}
		}

		/// <summary>
		/// The edited clone; after ShowDialog returns OK the caller reads the result from here.
		/// </summary>
		public HeaderFooter HeaderFooter
		{
			get
			{
				return _headerFooter;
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

		#region Event Handling

		/// <summary>
		/// Seeds the width controls inside the guard so that these starting values are not stored
		/// as a column width. UpdateControlStates then replaces them with the selected cell's
		/// values, except when that column has a greedy width, which leaves the seeds visible.
		/// </summary>
		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);

			try
			{
				_bDuringUpdate = true;
				_relativeWidthUpDown.Value = 25;
				_absoluteWidthUpDown.Value = 5;
				_widthComboBox.SelectedIndex = 0;
			}
			finally
			{
				_bDuringUpdate = false;
			}

			UpdateControlStates();
		}

		/// <summary>
		/// Refreshes the whole dialog from the model for the selected cell and then repaints the
		/// preview; every edit path ends here.
		/// </summary>
		private void UpdateControlStates()
		{
			// The finally block clears the guard even when a model getter throws, so later user
			// edits are still handled.
			try
			{
				_bDuringUpdate = true;

				_rowsUpDown.Value = _headerFooter.Rows;
				_columnsUpDown.Value = _headerFooter.Columns;
				
				// Clamps the selection after the grid shrinks: with Rows reduced from 3 to 2 and
				// row 2 selected, the row becomes 1. With Rows at 0 it becomes -1, which disables
				// the groups below.
				_nSelectedRow = Math.Min(_headerFooter.Rows-1, _nSelectedRow);
				_nSelectedColumn = Math.Min(_headerFooter.Columns-1, _nSelectedColumn);

				if (_headerFooter.Rows == 0 || _headerFooter.Columns == 0 || _nSelectedRow < 0 || _nSelectedColumn < 0)
				{
					_formatGroupBox.Enabled = false;
					_contentGroupBox.Enabled = false;
				}
				else
				{
					_formatGroupBox.Enabled = true;
					_contentGroupBox.Enabled = true;

					// Maps Near/Center/Far to combo indices 0/1/2; any other value leaves the
					// combo as it was. The alignment handlers use the reverse mapping, so the item
					// order must match.
					switch (_headerFooter.GetHorizontalAlignment(_nSelectedRow, _nSelectedColumn))
					{
						case StringAlignment.Near:
							_horizontalAlignmentComboBox.SelectedIndex = 0;
							break;
						case StringAlignment.Center:
							_horizontalAlignmentComboBox.SelectedIndex = 1;
							break;
						case StringAlignment.Far:
							_horizontalAlignmentComboBox.SelectedIndex = 2;
							break;
					}

					switch (_headerFooter.GetVerticalAlignment(_nSelectedRow, _nSelectedColumn))
					{
						case StringAlignment.Near:
							_verticalAlignmentComboBox.SelectedIndex = 0;
							break;
						case StringAlignment.Center:
							_verticalAlignmentComboBox.SelectedIndex = 1;
							break;
						case StringAlignment.Far:
							_verticalAlignmentComboBox.SelectedIndex = 2;
							break;
					}

					_orientationUpDown.Value = _headerFooter.GetOrientation(_nSelectedRow, _nSelectedColumn);
					_rowSpanningUpDown.Value = _headerFooter.GetRowSpanning(_nSelectedRow, _nSelectedColumn);
					_columnSpanningUpDown.Value = _headerFooter.GetColumnSpanning(_nSelectedRow, _nSelectedColumn);

					ColumnWidth columnWidth = _headerFooter.GetColumnWidth(_nSelectedColumn);

					// Stored relative widths are tenths of the displayed value: a stored 250 shows
					// as 25. Absolute widths are hundredths: a stored 500 shows as 5.0.
					if (columnWidth is RelativeColumnWidth)
					{
						_widthCheckBox.Checked = true;
						_widthComboBox.SelectedIndex = 0;
						_relativeWidthUpDown.Value = ((RelativeColumnWidth) columnWidth).Width / 10M;
						_relativeWidthUpDown.Visible = true;
						_absoluteWidthUpDown.Visible = false;
					}
					else if (columnWidth is AbsoluteColumnWidth)
					{
						_widthCheckBox.Checked = true;
						_widthComboBox.SelectedIndex = 1;
						_absoluteWidthUpDown.Value = ((AbsoluteColumnWidth) columnWidth).Width / 100M;
						_absoluteWidthUpDown.Visible = true;
						_relativeWidthUpDown.Visible = false;
					}
					else
					{
						// Any other ColumnWidth, such as the greedy width, unchecks the box and
						// leaves the previously shown width controls unchanged.
						_widthCheckBox.Checked = false;
					}

					// Row heights are also stored in hundredths: a stored 150 shows as 1.5.
					_heightUpDown.Value = _headerFooter.GetRowHeight(_nSelectedRow) / 100M;

					_fontTextBox.Text = Common.GetFontString(_headerFooter.GetFont(_nSelectedRow, _nSelectedColumn));
					_fontTextBox.ForeColor = _headerFooter.GetForeColor(_nSelectedRow, _nSelectedColumn);
					// The font box previews the cell's fore color on its fill color.
					_fontTextBox.BackColor = _headerFooter.GetInterior(_nSelectedRow, _nSelectedColumn).Color;

					CellBorder leftBorder = _headerFooter.GetLeftBorder(_nSelectedRow, _nSelectedColumn);
					CellBorder topBorder = _headerFooter.GetTopBorder(_nSelectedRow, _nSelectedColumn);
					CellBorder rightBorder = _headerFooter.GetRightBorder(_nSelectedRow, _nSelectedColumn);
					CellBorder bottomBorder = _headerFooter.GetBottomBorder(_nSelectedRow, _nSelectedColumn);
					CellInterior cellInterior = _headerFooter.GetInterior(_nSelectedRow, _nSelectedColumn);

					_leftEdgeCheckBox.Checked = leftBorder.Draw;
					_leftEdgeColorPicker.Color = leftBorder.Color;
					// Thickness is a float cast to decimal; a value outside the up-down's 0.25 to
					// 6 range would throw here.
					_leftEdgeUpDown.Value = (decimal) leftBorder.Thickness;

					_topEdgeCheckBox.Checked = topBorder.Draw;
					_topEdgeColorPicker.Color = topBorder.Color;
					_topEdgeUpDown.Value = (decimal) topBorder.Thickness;

					_rightEdgeCheckBox.Checked = rightBorder.Draw;
					_rightEdgeColorPicker.Color = rightBorder.Color;
					_rightEdgeUpDown.Value = (decimal) rightBorder.Thickness;

					_bottomEdgeCheckBox.Checked = bottomBorder.Draw;
					_bottomEdgeColorPicker.Color = bottomBorder.Color;
					_bottomEdgeUpDown.Value = (decimal) bottomBorder.Thickness;

					_fillCheckBox.Checked = cellInterior.Draw;
					_fillColorPicker.Color = cellInterior.Color;

					_lineWrapCheckBox.Checked = _headerFooter.GetWrapLines(_nSelectedRow, _nSelectedColumn);

					CellContent cellContent = _headerFooter.GetContent(_nSelectedRow, _nSelectedColumn);

					if (cellContent is TextCellContent)
					{
						_textRadioButton.Checked = true;
						_contentTextBox.Text = ((TextCellContent) cellContent).Text;
						_pictureBox.Image = null;
						_pictureBox.Tag = null;
					}
					else if (cellContent is PictureCellContent)
					{
						// Any exception while reading the image is swallowed, and the picture
						// controls keep whatever they showed before.
						try
						{
							_pictureRadioButton.Checked = true;
							_pictureBox.Image = ((PictureCellContent) cellContent).Image;
							_pictureBox.Tag = ((PictureCellContent) cellContent).ImageData;
						}
						catch
						{
						}
					}
				}
			}
			finally
			{
				_bDuringUpdate = false;
			}

			// These enable states are derived after the guard is cleared, from the check boxes and
			// radio buttons the model just set, so dependent controls follow their switch.
			_relativeWidthUpDown.Enabled = _widthCheckBox.Checked;
			_absoluteWidthUpDown.Enabled = _widthCheckBox.Checked;
			_widthComboBox.Enabled = _widthCheckBox.Checked;

			_leftEdgeColorPicker.Enabled = _leftEdgeCheckBox.Checked;
			_leftEdgeUpDown.Enabled = _leftEdgeCheckBox.Checked;
			_leftEdgeUnitLabel.Enabled = _leftEdgeCheckBox.Checked;

			_topEdgeColorPicker.Enabled = _topEdgeCheckBox.Checked;
			_topEdgeUpDown.Enabled = _topEdgeCheckBox.Checked;
			_topEdgeUnitLabel.Enabled = _topEdgeCheckBox.Checked;

			_rightEdgeColorPicker.Enabled = _rightEdgeCheckBox.Checked;
			_rightEdgeUpDown.Enabled = _rightEdgeCheckBox.Checked;
			_rightEdgeUnitLabel.Enabled = _rightEdgeCheckBox.Checked;

			_bottomEdgeColorPicker.Enabled = _bottomEdgeCheckBox.Checked;
			_bottomEdgeUpDown.Enabled = _bottomEdgeCheckBox.Checked;
			_bottomEdgeUnitLabel.Enabled = _bottomEdgeCheckBox.Checked;

			_fillColorPicker.Enabled = _fillCheckBox.Checked;

			_contentTextBox.Enabled = _textRadioButton.Checked;
			_placeholderButton.Enabled = _textRadioButton.Checked;

			_pictureBox.Enabled = _pictureRadioButton.Checked;
			_pictureButton.Enabled = _pictureRadioButton.Checked;

			// Repaints the preview, which shares the same HeaderFooter instance and so shows each
			// edit at once.
			_previewControl.Refresh();
		}

		/// <summary>
		/// Rebuilds the column width of the selected column from the width controls. Index 0 gives
		/// a relative width of the value times 10 (25 gives 250), other indices give an absolute
		/// width of the value times 100 (5.0 gives 500), and an unchecked box gives a greedy width.
		/// </summary>
		private void WidthChanged()
		{
			ColumnWidth columnWidth;

			if (_widthCheckBox.Checked)
			{
				if (_widthComboBox.SelectedIndex == 0)
				{
					columnWidth = new RelativeColumnWidth((int) (_relativeWidthUpDown.Value * 10));
				}
				else
				{
					columnWidth = new AbsoluteColumnWidth((int) (_absoluteWidthUpDown.Value * 100));
				}
			}
			else
			{
				columnWidth = new GreedyColumnWidth();
			}

			// Width is set per column, so it applies to every cell in _nSelectedColumn, not only
			// the selected cell.
			_headerFooter.SetColumnWidth(_nSelectedColumn, columnWidth);

			UpdateControlStates();
		}

		/// <summary>
		/// Each edge is rebuilt from all three of its controls at once, so changing the box, the
		/// color or the thickness saves the whole border. The top, right and bottom methods below
		/// follow the same pattern.
		/// </summary>
		private void LeftEdgeChanged()
		{
			CellBorder cellBorder = new CellBorder(_leftEdgeCheckBox.Checked, (float) _leftEdgeUpDown.Value, _leftEdgeColorPicker.Color);

			_headerFooter.SetLeftBorder(_nSelectedRow, _nSelectedColumn, cellBorder);

			UpdateControlStates();
		}

		private void TopEdgeChanged()
		{
			CellBorder cellBorder = new CellBorder(_topEdgeCheckBox.Checked, (float) _topEdgeUpDown.Value, _topEdgeColorPicker.Color);

			_headerFooter.SetTopBorder(_nSelectedRow, _nSelectedColumn, cellBorder);

			UpdateControlStates();
		}

		private void RightEdgeChanged()
		{
			CellBorder cellBorder = new CellBorder(_rightEdgeCheckBox.Checked, (float) _rightEdgeUpDown.Value, _rightEdgeColorPicker.Color);

			_headerFooter.SetRightBorder(_nSelectedRow, _nSelectedColumn, cellBorder);

			UpdateControlStates();
		}

		private void BottomEdgeChanged()
		{
			CellBorder cellBorder = new CellBorder(_bottomEdgeCheckBox.Checked, (float) _bottomEdgeUpDown.Value, _bottomEdgeColorPicker.Color);

			_headerFooter.SetBottomBorder(_nSelectedRow, _nSelectedColumn, cellBorder);

			UpdateControlStates();
		}

		/// <summary>
		/// The fill checkbox and color together become the cell interior; the font box background
		/// shows this color after the refresh.
		/// </summary>
		private void FillChanged()
		{
			CellInterior cellInterior = new CellInterior(_fillCheckBox.Checked, _fillColorPicker.Color);

			_headerFooter.SetInterior(_nSelectedRow, _nSelectedColumn, cellInterior);

			UpdateControlStates();
		}

		/// <summary>
		/// Builds text content from the text box, or picture content from the image bytes kept in
		/// the picture box's Tag.
		/// </summary>
		private void ContentChanged()
		{
			CellContent cellContent;

			if (_textRadioButton.Checked)
			{
				cellContent = new TextCellContent(_contentTextBox.Text);
			}
			else
			{
				if (_pictureBox.Tag == null)
				{
					// No picture loaded yet: enable the picture controls and wait for a file.
					_contentTextBox.Enabled = false;
					_placeholderButton.Enabled = false;
					_pictureBox.Enabled = true;
					_pictureButton.Enabled = true;
					// Returns without storing content or refreshing, so the cell keeps its old
					// content until a picture file is loaded.
					return;
				}

				// Tag holds the raw file bytes so that switching back to picture mode can rebuild
				// the content without reloading the file.
				cellContent = new PictureCellContent((byte[]) _pictureBox.Tag);
			}

			_headerFooter.SetContent(_nSelectedRow, _nSelectedColumn, cellContent);

			UpdateControlStates();
		}

		/// <summary>
		/// Replaces the current selection, or inserts at the caret. The resulting TextChanged event
		/// runs ContentChanged, which stores the new text in the model.
		/// </summary>
		private void InsertText(string stText)
		{
			_contentTextBox.SelectedText = stText;
			// Collapses the selection so the caret sits after the inserted token.
			_contentTextBox.SelectionLength = 0;
			_contentTextBox.Focus();
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// The limits set here bound what the handlers can write: rows, columns and spans up to 16,
		/// spans at least 1, orientation 0 to 359, and edge thickness 0.25 to 6 in steps of 0.25.
		/// Height and absolute width range from 0.1 to 16 in steps of 0.1, and relative width from
		/// 1 to 99.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HeaderFooterDialog));
			this._overallSettingsGroupBox = new System.Windows.Forms.GroupBox();
			this._columnsUpDown = new System.Windows.Forms.NumericUpDown();
			this._columnsLabel = new System.Windows.Forms.Label();
			this._rowsUpDown = new System.Windows.Forms.NumericUpDown();
			this._rowsLabel = new System.Windows.Forms.Label();
			this._formatGroupBox = new System.Windows.Forms.GroupBox();
			this._absoluteWidthUpDown = new System.Windows.Forms.NumericUpDown();
			this._heightUpDown = new System.Windows.Forms.NumericUpDown();
			this._relativeWidthUpDown = new System.Windows.Forms.NumericUpDown();
			this._heightUnitLabel = new System.Windows.Forms.Label();
			this._heightLabel = new System.Windows.Forms.Label();
			this._bottomEdgeUnitLabel = new System.Windows.Forms.Label();
			this._rightEdgeUnitLabel = new System.Windows.Forms.Label();
			this._topEdgeUnitLabel = new System.Windows.Forms.Label();
			this._leftEdgeUnitLabel = new System.Windows.Forms.Label();
			this._bottomEdgeUpDown = new System.Windows.Forms.NumericUpDown();
			this._rightEdgeUpDown = new System.Windows.Forms.NumericUpDown();
			this._topEdgeUpDown = new System.Windows.Forms.NumericUpDown();
			this._leftEdgeUpDown = new System.Windows.Forms.NumericUpDown();
			this._fillColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
			this._bottomEdgeColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
			this._rightEdgeColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
			this._topEdgeColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
			this._leftEdgeColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
			this._fontButton = new System.Windows.Forms.Button();
			this._fontTextBox = new System.Windows.Forms.TextBox();
			this._widthComboBox = new System.Windows.Forms.ComboBox();
			this._widthCheckBox = new System.Windows.Forms.CheckBox();
			this._fillCheckBox = new System.Windows.Forms.CheckBox();
			this._bottomEdgeCheckBox = new System.Windows.Forms.CheckBox();
			this._rightEdgeCheckBox = new System.Windows.Forms.CheckBox();
			this._topEdgeCheckBox = new System.Windows.Forms.CheckBox();
			this._fontLabel = new System.Windows.Forms.Label();
			this._leftEdgeCheckBox = new System.Windows.Forms.CheckBox();
			this._lineWrapCheckBox = new System.Windows.Forms.CheckBox();
			this._columnSpanningUpDown = new System.Windows.Forms.NumericUpDown();
			this._columnSpanningLabel = new System.Windows.Forms.Label();
			this._rowSpanningUpDown = new System.Windows.Forms.NumericUpDown();
			this._rowSpanningLabel = new System.Windows.Forms.Label();
			this._orientationUnitLabel = new System.Windows.Forms.Label();
			this._orientationUpDown = new System.Windows.Forms.NumericUpDown();
			this._orientationLabel = new System.Windows.Forms.Label();
			this._verticalAlignmentComboBox = new System.Windows.Forms.ComboBox();
			this._verticalAlignmentLabel = new System.Windows.Forms.Label();
			this._horizontalAlignmentComboBox = new System.Windows.Forms.ComboBox();
			this._horizontalAlignmentLabel = new System.Windows.Forms.Label();
			this._contentGroupBox = new System.Windows.Forms.GroupBox();
			this._placeholderButton = new System.Windows.Forms.Button();
			this._pictureButton = new System.Windows.Forms.Button();
			this._pictureBox = new System.Windows.Forms.PictureBox();
			this._pictureRadioButton = new System.Windows.Forms.RadioButton();
			this._contentTextBox = new System.Windows.Forms.TextBox();
			this._textRadioButton = new System.Windows.Forms.RadioButton();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._previewControl = new PELTELOR.ElreVia.PrintEngine.HeaderFooterPreviewControl();
			this._fontDialog = new System.Windows.Forms.FontDialog();
			this._placeholderMenu = new System.Windows.Forms.ContextMenu();
			this._pageMenuItem = new System.Windows.Forms.MenuItem();
			this._pagesMenuItem = new System.Windows.Forms.MenuItem();
			this._dateMenuItem = new System.Windows.Forms.MenuItem();
			this._timeMenuItem = new System.Windows.Forms.MenuItem();
			this._pathMenuItem = new System.Windows.Forms.MenuItem();
			this._fileMenuItem = new System.Windows.Forms.MenuItem();
			this._chapterMenuItem = new System.Windows.Forms.MenuItem();
			this._separator1 = new System.Windows.Forms.MenuItem();
			this._sizeMenuItem = new System.Windows.Forms.MenuItem();
			this._msdosNameMenuItem = new System.Windows.Forms.MenuItem();
			this._createdMenuItem = new System.Windows.Forms.MenuItem();
			this._changedMenuItem = new System.Windows.Forms.MenuItem();
			this._lastAccessMenuItem = new System.Windows.Forms.MenuItem();
			this._attributesMenuItem = new System.Windows.Forms.MenuItem();
			this._profileMenuItem = new System.Windows.Forms.MenuItem();
			this._separator2 = new System.Windows.Forms.MenuItem();
			this._companyMenuItem = new System.Windows.Forms.MenuItem();
			this._titleMenuItem = new System.Windows.Forms.MenuItem();
			this._versionMenuItem = new System.Windows.Forms.MenuItem();
			this._defaultNamespaceMenuItem = new System.Windows.Forms.MenuItem();
			this._authorMenuItem = new System.Windows.Forms.MenuItem();
			this._descriptionMenuItem = new System.Windows.Forms.MenuItem();
			this._openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this._overallSettingsGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._columnsUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._rowsUpDown)).BeginInit();
			this._formatGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._absoluteWidthUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._heightUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._relativeWidthUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._bottomEdgeUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._rightEdgeUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._topEdgeUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._leftEdgeUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._columnSpanningUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._rowSpanningUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._orientationUpDown)).BeginInit();
			this._contentGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _overallSettingsGroupBox
			// 
			this._overallSettingsGroupBox.AccessibleDescription = null;
			this._overallSettingsGroupBox.AccessibleName = null;
			resources.ApplyResources(this._overallSettingsGroupBox, "_overallSettingsGroupBox");
			this._overallSettingsGroupBox.BackgroundImage = null;
			this._overallSettingsGroupBox.Controls.Add(this._columnsUpDown);
			this._overallSettingsGroupBox.Controls.Add(this._columnsLabel);
			this._overallSettingsGroupBox.Controls.Add(this._rowsUpDown);
			this._overallSettingsGroupBox.Controls.Add(this._rowsLabel);
			this._overallSettingsGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this._overallSettingsGroupBox.Font = null;
			this._overallSettingsGroupBox.Name = "_overallSettingsGroupBox";
			this._overallSettingsGroupBox.TabStop = false;
			// 
			// _columnsUpDown
			// 
			this._columnsUpDown.AccessibleDescription = null;
			this._columnsUpDown.AccessibleName = null;
			resources.ApplyResources(this._columnsUpDown, "_columnsUpDown");
            this._columnsUpDown.Font = null;
            this._columnsUpDown.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
			this._columnsUpDown.Name = "_columnsUpDown";
			this._columnsUpDown.ValueChanged += new System.EventHandler(this._columnsUpDown_ValueChanged);
			// 
			// _columnsLabel
			// 
			this._columnsLabel.AccessibleDescription = null;
			this._columnsLabel.AccessibleName = null;
			resources.ApplyResources(this._columnsLabel, "_columnsLabel");
			this._columnsLabel.Font = null;
			this._columnsLabel.Name = "_columnsLabel";
			// 
			// _rowsUpDown
			// 
			this._rowsUpDown.AccessibleDescription = null;
			this._rowsUpDown.AccessibleName = null;
			resources.ApplyResources(this._rowsUpDown, "_rowsUpDown");
            this._rowsUpDown.Font = null;
            this._rowsUpDown.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
			this._rowsUpDown.Name = "_rowsUpDown";
			this._rowsUpDown.ValueChanged += new System.EventHandler(this._rowsUpDown_ValueChanged);
			// 
			// _rowsLabel
			// 
			this._rowsLabel.AccessibleDescription = null;
			this._rowsLabel.AccessibleName = null;
			resources.ApplyResources(this._rowsLabel, "_rowsLabel");
			this._rowsLabel.Font = null;
			this._rowsLabel.Name = "_rowsLabel";
			// 
			// _formatGroupBox
			// 
			this._formatGroupBox.AccessibleDescription = null;
			this._formatGroupBox.AccessibleName = null;
			resources.ApplyResources(this._formatGroupBox, "_formatGroupBox");
			this._formatGroupBox.BackgroundImage = null;
			this._formatGroupBox.Controls.Add(this._absoluteWidthUpDown);
			this._formatGroupBox.Controls.Add(this._heightUpDown);
			this._formatGroupBox.Controls.Add(this._relativeWidthUpDown);
			this._formatGroupBox.Controls.Add(this._heightUnitLabel);
			this._formatGroupBox.Controls.Add(this._heightLabel);
			this._formatGroupBox.Controls.Add(this._bottomEdgeUnitLabel);
			this._formatGroupBox.Controls.Add(this._rightEdgeUnitLabel);
			this._formatGroupBox.Controls.Add(this._topEdgeUnitLabel);
			this._formatGroupBox.Controls.Add(this._leftEdgeUnitLabel);
			this._formatGroupBox.Controls.Add(this._bottomEdgeUpDown);
			this._formatGroupBox.Controls.Add(this._rightEdgeUpDown);
			this._formatGroupBox.Controls.Add(this._topEdgeUpDown);
			this._formatGroupBox.Controls.Add(this._leftEdgeUpDown);
			this._formatGroupBox.Controls.Add(this._fillColorPicker);
			this._formatGroupBox.Controls.Add(this._bottomEdgeColorPicker);
			this._formatGroupBox.Controls.Add(this._rightEdgeColorPicker);
			this._formatGroupBox.Controls.Add(this._topEdgeColorPicker);
			this._formatGroupBox.Controls.Add(this._leftEdgeColorPicker);
			this._formatGroupBox.Controls.Add(this._fontButton);
			this._formatGroupBox.Controls.Add(this._fontTextBox);
			this._formatGroupBox.Controls.Add(this._widthComboBox);
			this._formatGroupBox.Controls.Add(this._widthCheckBox);
			this._formatGroupBox.Controls.Add(this._fillCheckBox);
			this._formatGroupBox.Controls.Add(this._bottomEdgeCheckBox);
			this._formatGroupBox.Controls.Add(this._rightEdgeCheckBox);
			this._formatGroupBox.Controls.Add(this._topEdgeCheckBox);
			this._formatGroupBox.Controls.Add(this._fontLabel);
			this._formatGroupBox.Controls.Add(this._leftEdgeCheckBox);
			this._formatGroupBox.Controls.Add(this._lineWrapCheckBox);
			this._formatGroupBox.Controls.Add(this._columnSpanningUpDown);
			this._formatGroupBox.Controls.Add(this._columnSpanningLabel);
			this._formatGroupBox.Controls.Add(this._rowSpanningUpDown);
			this._formatGroupBox.Controls.Add(this._rowSpanningLabel);
			this._formatGroupBox.Controls.Add(this._orientationUnitLabel);
			this._formatGroupBox.Controls.Add(this._orientationUpDown);
			this._formatGroupBox.Controls.Add(this._orientationLabel);
			this._formatGroupBox.Controls.Add(this._verticalAlignmentComboBox);
			this._formatGroupBox.Controls.Add(this._verticalAlignmentLabel);
			this._formatGroupBox.Controls.Add(this._horizontalAlignmentComboBox);
			this._formatGroupBox.Controls.Add(this._horizontalAlignmentLabel);
			this._formatGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this._formatGroupBox.Font = null;
			this._formatGroupBox.Name = "_formatGroupBox";
			this._formatGroupBox.TabStop = false;
			// 
			// _absoluteWidthUpDown
			// 
			this._absoluteWidthUpDown.AccessibleDescription = null;
			this._absoluteWidthUpDown.AccessibleName = null;
			resources.ApplyResources(this._absoluteWidthUpDown, "_absoluteWidthUpDown");
            this._absoluteWidthUpDown.DecimalPlaces = 1;
            this._absoluteWidthUpDown.Font = null;
            this._absoluteWidthUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._absoluteWidthUpDown.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this._absoluteWidthUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this._absoluteWidthUpDown.Name = "_absoluteWidthUpDown";
            this._absoluteWidthUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._absoluteWidthUpDown.ValueChanged += new System.EventHandler(this._absoluteWidthUpDown_ValueChanged);
			// 
			// _heightUpDown
			// 
			this._heightUpDown.AccessibleDescription = null;
			this._heightUpDown.AccessibleName = null;
			resources.ApplyResources(this._heightUpDown, "_heightUpDown");
			this._heightUpDown.DecimalPlaces = 1;
            this._heightUpDown.Font = null;
            this._heightUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._heightUpDown.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this._heightUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this._heightUpDown.Name = "_heightUpDown";
            this._heightUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._heightUpDown.ValueChanged += new System.EventHandler(this._heightUpDown_ValueChanged);
			// 
			// _relativeWidthUpDown
			// 
			this._relativeWidthUpDown.AccessibleDescription = null;
			this._relativeWidthUpDown.AccessibleName = null;
			resources.ApplyResources(this._relativeWidthUpDown, "_relativeWidthUpDown");
            this._relativeWidthUpDown.Font = null;
            this._relativeWidthUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this._relativeWidthUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._relativeWidthUpDown.Name = "_relativeWidthUpDown";
            this._relativeWidthUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._relativeWidthUpDown.ValueChanged += new System.EventHandler(this._relativeWidthUpDown_ValueChanged);
			// 
			// _heightUnitLabel
			// 
			this._heightUnitLabel.AccessibleDescription = null;
			this._heightUnitLabel.AccessibleName = null;
			resources.ApplyResources(this._heightUnitLabel, "_heightUnitLabel");
			this._heightUnitLabel.Font = null;
			this._heightUnitLabel.Name = "_heightUnitLabel";
			// 
			// _heightLabel
			// 
			this._heightLabel.AccessibleDescription = null;
			this._heightLabel.AccessibleName = null;
			resources.ApplyResources(this._heightLabel, "_heightLabel");
			this._heightLabel.Font = null;
			this._heightLabel.Name = "_heightLabel";
			// 
			// _bottomEdgeUnitLabel
			// 
			this._bottomEdgeUnitLabel.AccessibleDescription = null;
			this._bottomEdgeUnitLabel.AccessibleName = null;
			resources.ApplyResources(this._bottomEdgeUnitLabel, "_bottomEdgeUnitLabel");
			this._bottomEdgeUnitLabel.Font = null;
			this._bottomEdgeUnitLabel.Name = "_bottomEdgeUnitLabel";
			// 
			// _rightEdgeUnitLabel
			// 
			this._rightEdgeUnitLabel.AccessibleDescription = null;
			this._rightEdgeUnitLabel.AccessibleName = null;
			resources.ApplyResources(this._rightEdgeUnitLabel, "_rightEdgeUnitLabel");
			this._rightEdgeUnitLabel.Font = null;
			this._rightEdgeUnitLabel.Name = "_rightEdgeUnitLabel";
			// 
			// _topEdgeUnitLabel
			// 
			this._topEdgeUnitLabel.AccessibleDescription = null;
			this._topEdgeUnitLabel.AccessibleName = null;
			resources.ApplyResources(this._topEdgeUnitLabel, "_topEdgeUnitLabel");
			this._topEdgeUnitLabel.Font = null;
			this._topEdgeUnitLabel.Name = "_topEdgeUnitLabel";
			// 
			// _leftEdgeUnitLabel
			// 
			this._leftEdgeUnitLabel.AccessibleDescription = null;
			this._leftEdgeUnitLabel.AccessibleName = null;
			resources.ApplyResources(this._leftEdgeUnitLabel, "_leftEdgeUnitLabel");
			this._leftEdgeUnitLabel.Font = null;
			this._leftEdgeUnitLabel.Name = "_leftEdgeUnitLabel";
			// 
			// _bottomEdgeUpDown
			// 
			this._bottomEdgeUpDown.AccessibleDescription = null;
			this._bottomEdgeUpDown.AccessibleName = null;
			resources.ApplyResources(this._bottomEdgeUpDown, "_bottomEdgeUpDown");
			this._bottomEdgeUpDown.DecimalPlaces = 2;
            this._bottomEdgeUpDown.Font = null;
            this._bottomEdgeUpDown.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this._bottomEdgeUpDown.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this._bottomEdgeUpDown.Minimum = new decimal(new int[] {
            25,
            0,
            0,
            131072});
			this._bottomEdgeUpDown.Name = "_bottomEdgeUpDown";
            this._bottomEdgeUpDown.Value = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this._bottomEdgeUpDown.ValueChanged += new System.EventHandler(this._bottomEdgeUpDown_ValueChanged);
			// 
			// _rightEdgeUpDown
			// 
			this._rightEdgeUpDown.AccessibleDescription = null;
			this._rightEdgeUpDown.AccessibleName = null;
			resources.ApplyResources(this._rightEdgeUpDown, "_rightEdgeUpDown");
			this._rightEdgeUpDown.DecimalPlaces = 2;
            this._rightEdgeUpDown.Font = null;
            this._rightEdgeUpDown.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this._rightEdgeUpDown.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this._rightEdgeUpDown.Minimum = new decimal(new int[] {
            25,
            0,
            0,
            131072});
			this._rightEdgeUpDown.Name = "_rightEdgeUpDown";
            this._rightEdgeUpDown.Value = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this._rightEdgeUpDown.ValueChanged += new System.EventHandler(this._rightEdgeUpDown_ValueChanged);
			// 
			// _topEdgeUpDown
			// 
			this._topEdgeUpDown.AccessibleDescription = null;
			this._topEdgeUpDown.AccessibleName = null;
			resources.ApplyResources(this._topEdgeUpDown, "_topEdgeUpDown");
			this._topEdgeUpDown.DecimalPlaces = 2;
            this._topEdgeUpDown.Font = null;
            this._topEdgeUpDown.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this._topEdgeUpDown.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this._topEdgeUpDown.Minimum = new decimal(new int[] {
            25,
            0,
            0,
            131072});
			this._topEdgeUpDown.Name = "_topEdgeUpDown";
            this._topEdgeUpDown.Value = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this._topEdgeUpDown.ValueChanged += new System.EventHandler(this._topEdgeUpDown_ValueChanged);
			// 
			// _leftEdgeUpDown
			// 
			this._leftEdgeUpDown.AccessibleDescription = null;
			this._leftEdgeUpDown.AccessibleName = null;
			resources.ApplyResources(this._leftEdgeUpDown, "_leftEdgeUpDown");
			this._leftEdgeUpDown.DecimalPlaces = 2;
            this._leftEdgeUpDown.Font = null;
            this._leftEdgeUpDown.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this._leftEdgeUpDown.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this._leftEdgeUpDown.Minimum = new decimal(new int[] {
            25,
            0,
            0,
            131072});
			this._leftEdgeUpDown.Name = "_leftEdgeUpDown";
            this._leftEdgeUpDown.Value = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this._leftEdgeUpDown.ValueChanged += new System.EventHandler(this._leftEdgeUpDown_ValueChanged);
			// 
			// _fillColorPicker
			// 
			this._fillColorPicker.AccessibleDescription = null;
			this._fillColorPicker.AccessibleName = null;
			resources.ApplyResources(this._fillColorPicker, "_fillColorPicker");
			this._fillColorPicker.BackgroundImage = null;
			this._fillColorPicker.Color = System.Drawing.Color.Black;
			this._fillColorPicker.Font = null;
			this._fillColorPicker.Name = "_fillColorPicker";
			this._fillColorPicker.SelectedColorChanged += new System.EventHandler(this._fillColorPicker_SelectedColorChanged);
			// 
			// _bottomEdgeColorPicker
			// 
			this._bottomEdgeColorPicker.AccessibleDescription = null;
			this._bottomEdgeColorPicker.AccessibleName = null;
			resources.ApplyResources(this._bottomEdgeColorPicker, "_bottomEdgeColorPicker");
			this._bottomEdgeColorPicker.BackgroundImage = null;
			this._bottomEdgeColorPicker.Color = System.Drawing.Color.Black;
			this._bottomEdgeColorPicker.Font = null;
			this._bottomEdgeColorPicker.Name = "_bottomEdgeColorPicker";
			this._bottomEdgeColorPicker.SelectedColorChanged += new System.EventHandler(this._bottomEdgeColorPicker_SelectedColorChanged);
			// 
			// _rightEdgeColorPicker
			// 
			this._rightEdgeColorPicker.AccessibleDescription = null;
			this._rightEdgeColorPicker.AccessibleName = null;
			resources.ApplyResources(this._rightEdgeColorPicker, "_rightEdgeColorPicker");
			this._rightEdgeColorPicker.BackgroundImage = null;
			this._rightEdgeColorPicker.Color = System.Drawing.Color.Black;
			this._rightEdgeColorPicker.Font = null;
			this._rightEdgeColorPicker.Name = "_rightEdgeColorPicker";
			this._rightEdgeColorPicker.SelectedColorChanged += new System.EventHandler(this._rightEdgeColorPicker_SelectedColorChanged);
			// 
			// _topEdgeColorPicker
			// 
			this._topEdgeColorPicker.AccessibleDescription = null;
			this._topEdgeColorPicker.AccessibleName = null;
			resources.ApplyResources(this._topEdgeColorPicker, "_topEdgeColorPicker");
			this._topEdgeColorPicker.BackgroundImage = null;
			this._topEdgeColorPicker.Color = System.Drawing.Color.Black;
			this._topEdgeColorPicker.Font = null;
			this._topEdgeColorPicker.Name = "_topEdgeColorPicker";
			this._topEdgeColorPicker.SelectedColorChanged += new System.EventHandler(this._topEdgeColorPicker_SelectedColorChanged);
			// 
			// _leftEdgeColorPicker
			// 
			this._leftEdgeColorPicker.AccessibleDescription = null;
			this._leftEdgeColorPicker.AccessibleName = null;
			resources.ApplyResources(this._leftEdgeColorPicker, "_leftEdgeColorPicker");
			this._leftEdgeColorPicker.BackgroundImage = null;
			this._leftEdgeColorPicker.Color = System.Drawing.Color.Black;
			this._leftEdgeColorPicker.Font = null;
			this._leftEdgeColorPicker.Name = "_leftEdgeColorPicker";
			this._leftEdgeColorPicker.SelectedColorChanged += new System.EventHandler(this._leftEdgeColorPicker_SelectedColorChanged);
			// 
			// _fontButton
			// 
			this._fontButton.AccessibleDescription = null;
			this._fontButton.AccessibleName = null;
			resources.ApplyResources(this._fontButton, "_fontButton");
			this._fontButton.BackgroundImage = null;
			this._fontButton.Font = null;
			this._fontButton.Name = "_fontButton";
			this._fontButton.Click += new System.EventHandler(this._fontButton_Click);
			// 
			// _fontTextBox
			// 
			this._fontTextBox.AccessibleDescription = null;
			this._fontTextBox.AccessibleName = null;
			resources.ApplyResources(this._fontTextBox, "_fontTextBox");
			this._fontTextBox.BackgroundImage = null;
			this._fontTextBox.Font = null;
			this._fontTextBox.Name = "_fontTextBox";
			this._fontTextBox.TextChanged += new System.EventHandler(this._fontTextBox_TextChanged);
			// 
			// _widthComboBox
			// 
			this._widthComboBox.AccessibleDescription = null;
			this._widthComboBox.AccessibleName = null;
			resources.ApplyResources(this._widthComboBox, "_widthComboBox");
			this._widthComboBox.BackgroundImage = null;
			this._widthComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._widthComboBox.Font = null;
			this._widthComboBox.Items.AddRange(new object[] {
            resources.GetString("_widthComboBox.Items"),
            resources.GetString("_widthComboBox.Items1")});
			this._widthComboBox.Name = "_widthComboBox";
			this._widthComboBox.SelectedIndexChanged += new System.EventHandler(this._widthComboBox_SelectedIndexChanged);
			// 
			// _widthCheckBox
			// 
			this._widthCheckBox.AccessibleDescription = null;
			this._widthCheckBox.AccessibleName = null;
			resources.ApplyResources(this._widthCheckBox, "_widthCheckBox");
			this._widthCheckBox.BackgroundImage = null;
			this._widthCheckBox.Font = null;
			this._widthCheckBox.Name = "_widthCheckBox";
			this._widthCheckBox.CheckedChanged += new System.EventHandler(this._widthCheckBox_CheckedChanged);
			// 
			// _fillCheckBox
			// 
			this._fillCheckBox.AccessibleDescription = null;
			this._fillCheckBox.AccessibleName = null;
			resources.ApplyResources(this._fillCheckBox, "_fillCheckBox");
			this._fillCheckBox.BackgroundImage = null;
			this._fillCheckBox.Font = null;
			this._fillCheckBox.Name = "_fillCheckBox";
			this._fillCheckBox.CheckedChanged += new System.EventHandler(this._fillCheckBox_CheckedChanged);
			// 
			// _bottomEdgeCheckBox
			// 
			this._bottomEdgeCheckBox.AccessibleDescription = null;
			this._bottomEdgeCheckBox.AccessibleName = null;
			resources.ApplyResources(this._bottomEdgeCheckBox, "_bottomEdgeCheckBox");
			this._bottomEdgeCheckBox.BackgroundImage = null;
			this._bottomEdgeCheckBox.Font = null;
			this._bottomEdgeCheckBox.Name = "_bottomEdgeCheckBox";
			this._bottomEdgeCheckBox.CheckedChanged += new System.EventHandler(this._bottomEdgeCheckBox_CheckedChanged);
			// 
			// _rightEdgeCheckBox
			// 
			this._rightEdgeCheckBox.AccessibleDescription = null;
			this._rightEdgeCheckBox.AccessibleName = null;
			resources.ApplyResources(this._rightEdgeCheckBox, "_rightEdgeCheckBox");
			this._rightEdgeCheckBox.BackgroundImage = null;
			this._rightEdgeCheckBox.Font = null;
			this._rightEdgeCheckBox.Name = "_rightEdgeCheckBox";
			this._rightEdgeCheckBox.CheckedChanged += new System.EventHandler(this._rightEdgeCheckBox_CheckedChanged);
			// 
			// _topEdgeCheckBox
			// 
			this._topEdgeCheckBox.AccessibleDescription = null;
			this._topEdgeCheckBox.AccessibleName = null;
			resources.ApplyResources(this._topEdgeCheckBox, "_topEdgeCheckBox");
			this._topEdgeCheckBox.BackgroundImage = null;
			this._topEdgeCheckBox.Font = null;
			this._topEdgeCheckBox.Name = "_topEdgeCheckBox";
			this._topEdgeCheckBox.CheckedChanged += new System.EventHandler(this._topEdgeCheckBox_CheckedChanged);
			// 
			// _fontLabel
			// 
			this._fontLabel.AccessibleDescription = null;
			this._fontLabel.AccessibleName = null;
			resources.ApplyResources(this._fontLabel, "_fontLabel");
			this._fontLabel.Font = null;
			this._fontLabel.Name = "_fontLabel";
			// 
			// _leftEdgeCheckBox
			// 
			this._leftEdgeCheckBox.AccessibleDescription = null;
			this._leftEdgeCheckBox.AccessibleName = null;
			resources.ApplyResources(this._leftEdgeCheckBox, "_leftEdgeCheckBox");
			this._leftEdgeCheckBox.BackgroundImage = null;
			this._leftEdgeCheckBox.Font = null;
			this._leftEdgeCheckBox.Name = "_leftEdgeCheckBox";
			this._leftEdgeCheckBox.CheckedChanged += new System.EventHandler(this._leftEdgeCheckBox_CheckedChanged);
			// 
			// _lineWrapCheckBox
			// 
			this._lineWrapCheckBox.AccessibleDescription = null;
			this._lineWrapCheckBox.AccessibleName = null;
			resources.ApplyResources(this._lineWrapCheckBox, "_lineWrapCheckBox");
			this._lineWrapCheckBox.BackgroundImage = null;
			this._lineWrapCheckBox.Font = null;
			this._lineWrapCheckBox.Name = "_lineWrapCheckBox";
			this._lineWrapCheckBox.CheckedChanged += new System.EventHandler(this._lineWrapCheckBox_CheckedChanged);
			// 
			// _columnSpanningUpDown
			// 
			this._columnSpanningUpDown.AccessibleDescription = null;
			this._columnSpanningUpDown.AccessibleName = null;
			resources.ApplyResources(this._columnSpanningUpDown, "_columnSpanningUpDown");
            this._columnSpanningUpDown.Font = null;
            this._columnSpanningUpDown.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this._columnSpanningUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._columnSpanningUpDown.Name = "_columnSpanningUpDown";
            this._columnSpanningUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._columnSpanningUpDown.ValueChanged += new System.EventHandler(this._columnSpanningUpDown_ValueChanged);
			// 
			// _columnSpanningLabel
			// 
			this._columnSpanningLabel.AccessibleDescription = null;
			this._columnSpanningLabel.AccessibleName = null;
			resources.ApplyResources(this._columnSpanningLabel, "_columnSpanningLabel");
			this._columnSpanningLabel.Font = null;
			this._columnSpanningLabel.Name = "_columnSpanningLabel";
			// 
			// _rowSpanningUpDown
			// 
			this._rowSpanningUpDown.AccessibleDescription = null;
			this._rowSpanningUpDown.AccessibleName = null;
			resources.ApplyResources(this._rowSpanningUpDown, "_rowSpanningUpDown");
            this._rowSpanningUpDown.Font = null;
            this._rowSpanningUpDown.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this._rowSpanningUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._rowSpanningUpDown.Name = "_rowSpanningUpDown";
            this._rowSpanningUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._rowSpanningUpDown.ValueChanged += new System.EventHandler(this._rowSpanningUpDown_ValueChanged);
			// 
			// _rowSpanningLabel
			// 
			this._rowSpanningLabel.AccessibleDescription = null;
			this._rowSpanningLabel.AccessibleName = null;
			resources.ApplyResources(this._rowSpanningLabel, "_rowSpanningLabel");
			this._rowSpanningLabel.Font = null;
			this._rowSpanningLabel.Name = "_rowSpanningLabel";
			// 
			// _orientationUnitLabel
			// 
			this._orientationUnitLabel.AccessibleDescription = null;
			this._orientationUnitLabel.AccessibleName = null;
			resources.ApplyResources(this._orientationUnitLabel, "_orientationUnitLabel");
			this._orientationUnitLabel.Font = null;
			this._orientationUnitLabel.Name = "_orientationUnitLabel";
			// 
			// _orientationUpDown
			// 
			this._orientationUpDown.AccessibleDescription = null;
			this._orientationUpDown.AccessibleName = null;
			resources.ApplyResources(this._orientationUpDown, "_orientationUpDown");
            this._orientationUpDown.Font = null;
            this._orientationUpDown.Maximum = new decimal(new int[] {
            359,
            0,
            0,
            0});
			this._orientationUpDown.Name = "_orientationUpDown";
			this._orientationUpDown.ValueChanged += new System.EventHandler(this._orientationUpDown_ValueChanged);
			// 
			// _orientationLabel
			// 
			this._orientationLabel.AccessibleDescription = null;
			this._orientationLabel.AccessibleName = null;
			resources.ApplyResources(this._orientationLabel, "_orientationLabel");
			this._orientationLabel.Font = null;
			this._orientationLabel.Name = "_orientationLabel";
			// 
			// _verticalAlignmentComboBox
			// 
			this._verticalAlignmentComboBox.AccessibleDescription = null;
			this._verticalAlignmentComboBox.AccessibleName = null;
			resources.ApplyResources(this._verticalAlignmentComboBox, "_verticalAlignmentComboBox");
			this._verticalAlignmentComboBox.BackgroundImage = null;
			this._verticalAlignmentComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._verticalAlignmentComboBox.Font = null;
			this._verticalAlignmentComboBox.Items.AddRange(new object[] {
            resources.GetString("_verticalAlignmentComboBox.Items"),
            resources.GetString("_verticalAlignmentComboBox.Items1"),
            resources.GetString("_verticalAlignmentComboBox.Items2")});
			this._verticalAlignmentComboBox.Name = "_verticalAlignmentComboBox";
			this._verticalAlignmentComboBox.SelectedIndexChanged += new System.EventHandler(this._verticalAlignmentComboBox_SelectedIndexChanged);
			// 
			// _verticalAlignmentLabel
			// 
			this._verticalAlignmentLabel.AccessibleDescription = null;
			this._verticalAlignmentLabel.AccessibleName = null;
			resources.ApplyResources(this._verticalAlignmentLabel, "_verticalAlignmentLabel");
			this._verticalAlignmentLabel.Font = null;
			this._verticalAlignmentLabel.Name = "_verticalAlignmentLabel";
			// 
			// _horizontalAlignmentComboBox
			// 
			this._horizontalAlignmentComboBox.AccessibleDescription = null;
			this._horizontalAlignmentComboBox.AccessibleName = null;
			resources.ApplyResources(this._horizontalAlignmentComboBox, "_horizontalAlignmentComboBox");
			this._horizontalAlignmentComboBox.BackgroundImage = null;
			this._horizontalAlignmentComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._horizontalAlignmentComboBox.Font = null;
			this._horizontalAlignmentComboBox.Items.AddRange(new object[] {
            resources.GetString("_horizontalAlignmentComboBox.Items"),
            resources.GetString("_horizontalAlignmentComboBox.Items1"),
            resources.GetString("_horizontalAlignmentComboBox.Items2")});
			this._horizontalAlignmentComboBox.Name = "_horizontalAlignmentComboBox";
			this._horizontalAlignmentComboBox.SelectedIndexChanged += new System.EventHandler(this._horizontalAlignmentComboBox_SelectedIndexChanged);
			// 
			// _horizontalAlignmentLabel
			// 
			this._horizontalAlignmentLabel.AccessibleDescription = null;
			this._horizontalAlignmentLabel.AccessibleName = null;
			resources.ApplyResources(this._horizontalAlignmentLabel, "_horizontalAlignmentLabel");
			this._horizontalAlignmentLabel.Font = null;
			this._horizontalAlignmentLabel.Name = "_horizontalAlignmentLabel";
			// 
			// _contentGroupBox
			// 
			this._contentGroupBox.AccessibleDescription = null;
			this._contentGroupBox.AccessibleName = null;
			resources.ApplyResources(this._contentGroupBox, "_contentGroupBox");
			this._contentGroupBox.BackgroundImage = null;
			this._contentGroupBox.Controls.Add(this._placeholderButton);
			this._contentGroupBox.Controls.Add(this._pictureButton);
			this._contentGroupBox.Controls.Add(this._pictureBox);
			this._contentGroupBox.Controls.Add(this._pictureRadioButton);
			this._contentGroupBox.Controls.Add(this._contentTextBox);
			this._contentGroupBox.Controls.Add(this._textRadioButton);
			this._contentGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this._contentGroupBox.Font = null;
			this._contentGroupBox.Name = "_contentGroupBox";
			this._contentGroupBox.TabStop = false;
			// 
			// _placeholderButton
			// 
			this._placeholderButton.AccessibleDescription = null;
			this._placeholderButton.AccessibleName = null;
			resources.ApplyResources(this._placeholderButton, "_placeholderButton");
			this._placeholderButton.BackgroundImage = null;
			this._placeholderButton.Font = null;
			this._placeholderButton.Name = "_placeholderButton";
			this._placeholderButton.Click += new System.EventHandler(this._placeholderButton_Click);
			// 
			// _pictureButton
			// 
			this._pictureButton.AccessibleDescription = null;
			this._pictureButton.AccessibleName = null;
			resources.ApplyResources(this._pictureButton, "_pictureButton");
			this._pictureButton.BackgroundImage = null;
			this._pictureButton.Font = null;
			this._pictureButton.Name = "_pictureButton";
			this._pictureButton.Click += new System.EventHandler(this._pictureButton_Click);
			// 
			// _pictureBox
			// 
			this._pictureBox.AccessibleDescription = null;
			this._pictureBox.AccessibleName = null;
			resources.ApplyResources(this._pictureBox, "_pictureBox");
			this._pictureBox.BackgroundImage = null;
			this._pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._pictureBox.Font = null;
			this._pictureBox.ImageLocation = null;
			this._pictureBox.Name = "_pictureBox";
			this._pictureBox.TabStop = false;
			// 
			// _pictureRadioButton
			// 
			this._pictureRadioButton.AccessibleDescription = null;
			this._pictureRadioButton.AccessibleName = null;
			resources.ApplyResources(this._pictureRadioButton, "_pictureRadioButton");
			this._pictureRadioButton.BackgroundImage = null;
			this._pictureRadioButton.Font = null;
			this._pictureRadioButton.Name = "_pictureRadioButton";
			this._pictureRadioButton.CheckedChanged += new System.EventHandler(this._pictureRadioButton_CheckedChanged);
			// 
			// _contentTextBox
			// 
			this._contentTextBox.AcceptsReturn = true;
			this._contentTextBox.AcceptsTab = true;
			this._contentTextBox.AccessibleDescription = null;
			this._contentTextBox.AccessibleName = null;
			resources.ApplyResources(this._contentTextBox, "_contentTextBox");
			this._contentTextBox.BackgroundImage = null;
			this._contentTextBox.Font = null;
			this._contentTextBox.Name = "_contentTextBox";
			this._contentTextBox.TextChanged += new System.EventHandler(this._contentTextBox_TextChanged);
			// 
			// _textRadioButton
			// 
			this._textRadioButton.AccessibleDescription = null;
			this._textRadioButton.AccessibleName = null;
			resources.ApplyResources(this._textRadioButton, "_textRadioButton");
			this._textRadioButton.BackgroundImage = null;
			this._textRadioButton.Font = null;
			this._textRadioButton.Name = "_textRadioButton";
			this._textRadioButton.CheckedChanged += new System.EventHandler(this._textRadioButton_CheckedChanged);
			// 
			// _okButton
			// 
			this._okButton.AccessibleDescription = null;
			this._okButton.AccessibleName = null;
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.BackgroundImage = null;
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Font = null;
			this._okButton.Name = "_okButton";
			// 
			// _cancelButton
			// 
			this._cancelButton.AccessibleDescription = null;
			this._cancelButton.AccessibleName = null;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.BackgroundImage = null;
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Font = null;
			this._cancelButton.Name = "_cancelButton";
			// 
			// _previewControl
			// 
			this._previewControl.AccessibleDescription = null;
			this._previewControl.AccessibleName = null;
			resources.ApplyResources(this._previewControl, "_previewControl");
			this._previewControl.BackColor = System.Drawing.Color.White;
			this._previewControl.BackgroundImage = null;
			this._previewControl.Cursor = System.Windows.Forms.Cursors.Hand;
			this._previewControl.Font = null;
			this._previewControl.Name = "_previewControl";
			this._previewControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this._previewControl_MouseDown);
			// 
			// _fontDialog
			// 
            this._fontDialog.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._fontDialog.ShowColor = true;
			// 
			// _placeholderMenu
			// 
			this._placeholderMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._pageMenuItem,
            this._pagesMenuItem,
            this._dateMenuItem,
            this._timeMenuItem,
            this._pathMenuItem,
            this._fileMenuItem,
            this._chapterMenuItem,
            this._separator1,
            this._sizeMenuItem,
            this._msdosNameMenuItem,
            this._createdMenuItem,
            this._changedMenuItem,
            this._lastAccessMenuItem,
            this._attributesMenuItem,
            this._profileMenuItem,
            this._separator2,
            this._companyMenuItem,
            this._titleMenuItem,
            this._versionMenuItem,
            this._defaultNamespaceMenuItem,
            this._authorMenuItem,
            this._descriptionMenuItem});
			resources.ApplyResources(this._placeholderMenu, "_placeholderMenu");
			// 
			// _pageMenuItem
			// 
			resources.ApplyResources(this._pageMenuItem, "_pageMenuItem");
			this._pageMenuItem.Index = 0;
			this._pageMenuItem.Click += new System.EventHandler(this._pageMenuItem_Click);
			// 
			// _pagesMenuItem
			// 
			resources.ApplyResources(this._pagesMenuItem, "_pagesMenuItem");
			this._pagesMenuItem.Index = 1;
			this._pagesMenuItem.Click += new System.EventHandler(this._pagesMenuItem_Click);
			// 
			// _dateMenuItem
			// 
			resources.ApplyResources(this._dateMenuItem, "_dateMenuItem");
			this._dateMenuItem.Index = 2;
			this._dateMenuItem.Click += new System.EventHandler(this._dateMenuItem_Click);
			// 
			// _timeMenuItem
			// 
			resources.ApplyResources(this._timeMenuItem, "_timeMenuItem");
			this._timeMenuItem.Index = 3;
			this._timeMenuItem.Click += new System.EventHandler(this._timeMenuItem_Click);
			// 
			// _pathMenuItem
			// 
			resources.ApplyResources(this._pathMenuItem, "_pathMenuItem");
			this._pathMenuItem.Index = 4;
			this._pathMenuItem.Click += new System.EventHandler(this._pathMenuItem_Click);
			// 
			// _fileMenuItem
			// 
			resources.ApplyResources(this._fileMenuItem, "_fileMenuItem");
			this._fileMenuItem.Index = 5;
			this._fileMenuItem.Click += new System.EventHandler(this._fileMenuItem_Click);
			// 
			// _chapterMenuItem
			// 
			resources.ApplyResources(this._chapterMenuItem, "_chapterMenuItem");
			this._chapterMenuItem.Index = 6;
			this._chapterMenuItem.Click += new System.EventHandler(this._chapterMenuItem_Click);
			// 
			// _separator1
			// 
			resources.ApplyResources(this._separator1, "_separator1");
			this._separator1.Index = 7;
			// 
			// _sizeMenuItem
			// 
			resources.ApplyResources(this._sizeMenuItem, "_sizeMenuItem");
			this._sizeMenuItem.Index = 8;
			this._sizeMenuItem.Click += new System.EventHandler(this._sizeMenuItem_Click);
			// 
			// _msdosNameMenuItem
			// 
			resources.ApplyResources(this._msdosNameMenuItem, "_msdosNameMenuItem");
			this._msdosNameMenuItem.Index = 9;
			this._msdosNameMenuItem.Click += new System.EventHandler(this._msdosNameMenuItem_Click);
			// 
			// _createdMenuItem
			// 
			resources.ApplyResources(this._createdMenuItem, "_createdMenuItem");
			this._createdMenuItem.Index = 10;
			this._createdMenuItem.Click += new System.EventHandler(this._createdMenuItem_Click);
			// 
			// _changedMenuItem
			// 
			resources.ApplyResources(this._changedMenuItem, "_changedMenuItem");
			this._changedMenuItem.Index = 11;
			this._changedMenuItem.Click += new System.EventHandler(this._changedMenuItem_Click);
			// 
			// _lastAccessMenuItem
			// 
			resources.ApplyResources(this._lastAccessMenuItem, "_lastAccessMenuItem");
			this._lastAccessMenuItem.Index = 12;
			this._lastAccessMenuItem.Click += new System.EventHandler(this._lastAccessMenuItem_Click);
			// 
			// _attributesMenuItem
			// 
			resources.ApplyResources(this._attributesMenuItem, "_attributesMenuItem");
			this._attributesMenuItem.Index = 13;
			this._attributesMenuItem.Click += new System.EventHandler(this._attributesMenuItem_Click);
			// 
			// _profileMenuItem
			// 
			resources.ApplyResources(this._profileMenuItem, "_profileMenuItem");
			this._profileMenuItem.Index = 14;
			this._profileMenuItem.Click += new System.EventHandler(this._profileMenuItem_Click);
			// 
			// _separator2
			// 
			resources.ApplyResources(this._separator2, "_separator2");
			this._separator2.Index = 15;
			// 
			// _companyMenuItem
			// 
			resources.ApplyResources(this._companyMenuItem, "_companyMenuItem");
			this._companyMenuItem.Index = 16;
			this._companyMenuItem.Click += new System.EventHandler(this._companyMenuItem_Click);
			// 
			// _titleMenuItem
			// 
			resources.ApplyResources(this._titleMenuItem, "_titleMenuItem");
			this._titleMenuItem.Index = 17;
			this._titleMenuItem.Click += new System.EventHandler(this._titleMenuItem_Click);
			// 
			// _versionMenuItem
			// 
			resources.ApplyResources(this._versionMenuItem, "_versionMenuItem");
			this._versionMenuItem.Index = 18;
			this._versionMenuItem.Click += new System.EventHandler(this._versionMenuItem_Click);
			// 
			// _defaultNamespaceMenuItem
			// 
			resources.ApplyResources(this._defaultNamespaceMenuItem, "_defaultNamespaceMenuItem");
			this._defaultNamespaceMenuItem.Index = 19;
			this._defaultNamespaceMenuItem.Click += new System.EventHandler(this._defaultNamespaceMenuItem_Click);
			// 
			// _authorMenuItem
			// 
			resources.ApplyResources(this._authorMenuItem, "_authorMenuItem");
			this._authorMenuItem.Index = 20;
			this._authorMenuItem.Click += new System.EventHandler(this._authorMenuItem_Click);
			// 
			// _descriptionMenuItem
			// 
			resources.ApplyResources(this._descriptionMenuItem, "_descriptionMenuItem");
			this._descriptionMenuItem.Index = 21;
			this._descriptionMenuItem.Click += new System.EventHandler(this._descriptionMenuItem_Click);
			// 
			// _openFileDialog
			// 
			resources.ApplyResources(this._openFileDialog, "_openFileDialog");
			// 
			// HeaderFooterDialog
			// 
			this.AcceptButton = this._okButton;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._previewControl);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._contentGroupBox);
			this.Controls.Add(this._formatGroupBox);
			this.Controls.Add(this._overallSettingsGroupBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "HeaderFooterDialog";
			this.ShowInTaskbar = false;
			this._overallSettingsGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._columnsUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._rowsUpDown)).EndInit();
			this._formatGroupBox.ResumeLayout(false);
			this._formatGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._absoluteWidthUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._heightUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._relativeWidthUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._bottomEdgeUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._rightEdgeUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._topEdgeUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._leftEdgeUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._columnSpanningUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._rowSpanningUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._orientationUpDown)).EndInit();
			this._contentGroupBox.ResumeLayout(false);
			this._contentGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// Changing the row count resizes the model first; UpdateControlStates then clamps the
		/// selection to the new size.
		/// </summary>
		private void _rowsUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				_headerFooter.Rows = (int) _rowsUpDown.Value;
				UpdateControlStates();
			}
		}

		private void _columnsUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				_headerFooter.Columns = (int) _columnsUpDown.Value;
				UpdateControlStates();
			}
		}

		/// <summary>
		/// Reverses the index mapping used in UpdateControlStates: 0 is Near, 1 is Center, 2 is
		/// Far.
		/// </summary>
		private void _horizontalAlignmentComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				switch (_horizontalAlignmentComboBox.SelectedIndex)
				{
					case 0:
						_headerFooter.SetHorizontalAlignment(_nSelectedRow, _nSelectedColumn, StringAlignment.Near);
						break;
					case 1:
						_headerFooter.SetHorizontalAlignment(_nSelectedRow, _nSelectedColumn, StringAlignment.Center);
						break;
					case 2:
						_headerFooter.SetHorizontalAlignment(_nSelectedRow, _nSelectedColumn, StringAlignment.Far);
						break;
				}
				UpdateControlStates();
			}
		}

		private void _verticalAlignmentComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				switch (_verticalAlignmentComboBox.SelectedIndex)
				{
					case 0:
						_headerFooter.SetVerticalAlignment(_nSelectedRow, _nSelectedColumn, StringAlignment.Near);
						break;
					case 1:
						_headerFooter.SetVerticalAlignment(_nSelectedRow, _nSelectedColumn, StringAlignment.Center);
						break;
					case 2:
						_headerFooter.SetVerticalAlignment(_nSelectedRow, _nSelectedColumn, StringAlignment.Far);
						break;
				}
				UpdateControlStates();
			}
		}

		/// <summary>
		/// Stores the up-down's whole-number value, limited to 0 to 359 by the control.
		/// </summary>
		private void _orientationUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				_headerFooter.SetOrientation(_nSelectedRow, _nSelectedColumn, (int) _orientationUpDown.Value);
				UpdateControlStates();
			}
		}

		/// <summary>
		/// Span values come from up-downs limited to 1 to 16; this dialog does not check them
		/// against the grid size.
		/// </summary>
		private void _rowSpanningUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				_headerFooter.SetRowSpanning(_nSelectedRow, _nSelectedColumn, (int) _rowSpanningUpDown.Value);
				UpdateControlStates();
			}
		}

		private void _columnSpanningUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				_headerFooter.SetColumnSpanning(_nSelectedRow, _nSelectedColumn, (int) _columnSpanningUpDown.Value);
				UpdateControlStates();
			}
		}

		private void _widthCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				WidthChanged();
			}
		}

		private void _widthUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				WidthChanged();
			}
		}

		private void _widthComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				WidthChanged();
			}
		}

		/// <summary>
		/// Converts the display value back to hundredths: 1.5 is stored as 150. Height applies to
		/// the whole selected row.
		/// </summary>
		private void _heightUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				_headerFooter.SetRowHeight(_nSelectedRow, (int) (_heightUpDown.Value * 100));
				UpdateControlStates();
			}
		}

		/// <summary>
		/// Needs no guard, because a click is never raised by UpdateControlStates. The dialog
		/// starts from the cell's current font and color, and a cancel leaves the model unchanged.
		/// </summary>
		private void _fontButton_Click(object sender, System.EventArgs e)
		{
			_fontDialog.Font = _headerFooter.GetFont(_nSelectedRow, _nSelectedColumn);
			_fontDialog.Color = _headerFooter.GetForeColor(_nSelectedRow, _nSelectedColumn);
			
			if (_fontDialog.ShowDialog(this) == DialogResult.OK)
			{
				_headerFooter.SetFont(_nSelectedRow, _nSelectedColumn, _fontDialog.Font);
				_headerFooter.SetForeColor(_nSelectedRow, _nSelectedColumn, _fontDialog.Color);

				UpdateControlStates();
			}
		}

		private void _leftEdgeCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				LeftEdgeChanged();
			}
		}

		private void _leftEdgeColorPicker_SelectedColorChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				LeftEdgeChanged();
			}
		}

		private void _leftEdgeUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				LeftEdgeChanged();
			}
		}

		private void _topEdgeCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				TopEdgeChanged();
			}
		}

		private void _topEdgeColorPicker_SelectedColorChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				TopEdgeChanged();
			}
		}

		private void _topEdgeUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				TopEdgeChanged();
			}
		}

		private void _rightEdgeCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				RightEdgeChanged();
			}
		}

		private void _rightEdgeColorPicker_SelectedColorChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				RightEdgeChanged();
			}
		}

		private void _rightEdgeUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				RightEdgeChanged();
			}
		}

		private void _bottomEdgeCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				BottomEdgeChanged();
			}
		}

		private void _bottomEdgeColorPicker_SelectedColorChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				BottomEdgeChanged();
			}
		}

		private void _bottomEdgeUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				BottomEdgeChanged();
			}
		}

		private void _fillCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				FillChanged();
			}
		}

		private void _fillColorPicker_SelectedColorChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				FillChanged();
			}
		}

		private void _lineWrapCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				_headerFooter.SetWrapLines(_nSelectedRow, _nSelectedColumn, _lineWrapCheckBox.Checked);
				UpdateControlStates();
			}
		}

		private void _textRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				ContentChanged();
			}
		}

		private void _contentTextBox_TextChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				ContentChanged();
			}
		}

		private void _pictureRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				ContentChanged();
			}
		}

		private void _relativeWidthUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				WidthChanged();
			}
		}

		private void _absoluteWidthUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				WidthChanged();
			}
		}

		/// <summary>
		/// Only refreshes the dialog and preview; the font itself is changed solely through the
		/// font dialog.
		/// </summary>
		private void _fontTextBox_TextChanged(object sender, System.EventArgs e)
		{
			if (!_bDuringUpdate)
			{
				UpdateControlStates();
			}
		}

		/// <summary>
		/// Runs without the guard because a mouse press is user input. The preview and the dialog
		/// both take the hit cell, and if GetCellAt reports a negative index, UpdateControlStates
		/// disables the editing groups.
		/// </summary>
		private void _previewControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int nRow;
			int nColumn;

			_previewControl.GetCellAt(e.X, e.Y, out nRow, out nColumn);
			
			_previewControl.SelectedRow = nRow;
			_previewControl.SelectedColumn = nColumn;
			
			_nSelectedRow = nRow;
			_nSelectedColumn = nColumn;
			
			UpdateControlStates();
		}
		#region Developer defined functions

		/// <summary>
		/// Opens the token menu just to the right of the button's top edge, in button coordinates.
		/// </summary>
		private void _placeholderButton_Click(object sender, System.EventArgs e)
		{
			_placeholderMenu.Show(_placeholderButton, new Point(_placeholderButton.Width+1, 0));
		}

		/// <summary>
		/// Each menu item inserts its brace-delimited token through InsertText.
		/// </summary>
		private void _pageMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Page}");
		}

		private void _pagesMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Pages}");
		}

		private void _dateMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Date}");
		}

		private void _timeMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Time}");
		}

		private void _pathMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Path}");
		}

		private void _fileMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{File}");
		}

		private void _chapterMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Chapter}");
		}

		private void _sizeMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Size}");
		}

		private void _msdosNameMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{MSDOSName}");
		}

		private void _createdMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Created}");
		}

		private void _changedMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Changed}");
		}

		private void _lastAccessMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{LastAccess}");
		}

		private void _attributesMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Attributes}");
		}

		private void _profileMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Profile}");
		}

		private void _companyMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Company}");
		}

		private void _titleMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Title}");
		}

		private void _versionMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Version}");
		}

		private void _defaultNamespaceMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{DefaultNamespace}");
		}

		private void _authorMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Author}");
		}

		private void _descriptionMenuItem_Click(object sender, System.EventArgs e)
		{
			InsertText("{Description}");
		}

		/// <summary>
		/// The fixed Guid is the key under which FileDialogHelper restores the file dialog's state
		/// and stores it again. The state is stored only after the user confirms a file.
		/// </summary>
		private void _pictureButton_Click(object sender, System.EventArgs e)
		{
			Guid folderID = new Guid("{1ED2E973-A5F8-4492-A839-468FE4669A6B}");
			FileDialogHelper.RestoreState(_openFileDialog, folderID);
			
			if (_openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				FileDialogHelper.StoreState(_openFileDialog, folderID);
				FileStream fileStream = null;
				try
				{
					fileStream = File.OpenRead(_openFileDialog.FileName);

					// Reads the whole file into a buffer sized from the stream length with one
					// Read call.
					byte[] imageData = new byte[fileStream.Length];
					fileStream.Read(imageData, 0, imageData.Length);

					PictureCellContent pictureCellContent = new PictureCellContent(imageData);

					// The content is written to the model directly; the picture box shows the
					// image and keeps the bytes in Tag for ContentChanged.
					_headerFooter.SetContent(_nSelectedRow, _nSelectedColumn, pictureCellContent);
					_pictureBox.Image = pictureCellContent.Image;
					_pictureBox.Tag = imageData;
					UpdateControlStates();
				}
				catch (Exception exc)
				{
					// Any failure to open, read or decode the file is shown as an error message,
					// and the model stays unchanged when the failure comes before SetContent.
					SystemInstances.Engine.MessageService.Error(exc.Message);
				}
				finally
				{
					// The stream is closed on both success and failure; it stays null only when
					// OpenRead itself failed.
					if (fileStream != null)
					{
						fileStream.Close ();	
					}					
				}
			}
		}
		//-------------------------------------------------------------------------------------------------
		#endregion
	}
}
