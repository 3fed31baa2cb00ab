/*
 * Edits the IEC text editor options held in the static OptionsHelper, using a user control with
 * four tab pages: editing, text area, margin and inline monitoring. OnLoad copies each
 * OptionsHelper value into its widget, turning enum settings into combo-box positions through the
 * *ToIndex methods, and Save copies them back through the IndexTo* methods. Checkbox and
 * wrap-combo handlers rerun UpdateControlStates so that dependent widgets are enabled only when
 * they apply. The monitoring colour pickers and the editor font button refresh two sample labels
 * whose fonts this control owns and disposes. The two font buttons write to OptionsHelper at once
 * when their dialog is confirmed, outside Save.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.IECTextEditor
{
    /// <summary>
    /// Class for the settings control of the IEC text editor in the options dialog.
    /// </summary>
    [AssociatedOnlineHelpTopic("core.Frame.Preferences.Options.chm::/Options_Text_editor.htm")]
    public class OptionControl : UserControl
    {
        #region Constants

        /// <summary>
        /// Combo-box positions for the folding choices. Each group of constants must follow the
        /// order of the items the designer loads from resources, because the conversion methods map
        /// enum values to these positions and back. Folding and wrap have three items, auto indent
        /// and the click actions four.
        /// </summary>
        private const int FOLDING_NONE = 0;
        private const int FOLDING_INDENT = 1;
        private const int FOLDING_EXPLICIT = 2;

        private const int WRAP_NONE = 0;
        private const int WRAP_SOFT = 1;
        private const int WRAP_HARD = 2;

        private const int AUTOINDENT_NONE = 0;
        private const int AUTOINDENT_BLOCK = 1;
        private const int AUTOINDENT_SMART = 2;
        private const int AUTOINDENT_SMARTWITHCODECOMPLETION = 3;

        private const int CLICKACTION_NONE = 0;
        private const int CLICKACTION_SELECTFOLD = 1;
        private const int CLICKACTION_TOGGLEFOLD = 2;
        private const int CLICKACTION_TOGGLEFOLDFULLY = 3;

        #endregion Constants

        #region Fields

        #region ControlFields

        private TabControl _tabControl;
        private TabPage _editingTabPage;
        private Label _undoCountLabel;
        private NumericUpDown _undoCountUpDown;
        private Label _foldingLabel;
        private ComboBox _foldingComboBox;
        private Label _wrapLabel;
        private ComboBox _wrapComboBox;
        private Label _maxLineLengthLabel;
        private NumericUpDown _maxLineLengthUpDown;
        private Label _tabSizeLabel;
        private NumericUpDown _tabSizeUpDown;
        private Label _indentSizeLabel;
        private NumericUpDown _indentSizeUpDown;
        private CheckBox _keepTabsCheckBox;
        private TabPage _marginTabPage;
        private CheckBox _marginLineNumbersCheckBox;
        private Label _marginForegroundColorLabel;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _marginForegroundColorPicker;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _marginBackgroundColorPicker;
        private Label _marginBackgroundColorLabel;
        private CheckBox _marginHighlightCurrentLineCheckBox;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _marginHighlightColorPicker;
        private CheckBox _marginBracketHighlightCheckBox;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _marginBracketHighlightColorPicker;
        private Label _marginFocusBorderColorLabel;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _marginFocusBorderColorPicker;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _marginNoFocusBorderColorPicker;
        private Label _marginNoFocusBorderColorLabel;
        private Label _mouseActionsLabel;
        private Label _marginClickActionLabel;
        private Label _marginShiftClickActionLabel;
        private Label _marginControlClickActionLabel;
        private Label _marginAltClickActionLabel;
        private ComboBox _marginClickActionComboBox;
        private ComboBox _marginShiftClickActionComboBox;
        private ComboBox _marginControlClickActionComboBox;
        private ComboBox _marginAltClickActionComboBox;
        private Label _marginFontLabel;
        private Button _marginFontButton;
        private TabPage _textAreaTabPage;
        private Button _fontButton;
        private Label _fontLabel;
        private CheckBox _lineHighlightCheckBox;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _lineHighlightColorPicker;
        private CheckBox _bracketHighlightCheckBox;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _bracketHighlightColorPicker;
        private CheckBox _eolMarkersCheckBox;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _eolMarkerColorPicker;
        private CheckBox _wrapGuideCheckBox;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _wrapGuideColorPicker;
        private Label _caretColorLabel;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _caretColorPicker;
        private Label _selectionColorLabel;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _selectionColorPicker;
        private Label _foldLineForegroundColorLabel;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _foldLineForegroundColorPicker;
        private Label _foldLineBackgroundColorLabel;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _foldLineBackgroundColorPicker;
        private FontDialog _fontDialog;
        private Label _autoIndentLabel;
        private ComboBox _autoIndentComboBox;
        private Label _maxLineLengthExplanationLabel;
        private TabPage _monitoringTabPage;
        private CheckBox _enableInlineMonitoringCheckBox;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _monitoringBackgroundColorPicker;
        private Label _monitoringBackgroundColorLabel;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _monitoringForegroundColorPicker;
        private Label _monitoringForegroundColorLabel;
        private NumericUpDown _floatPrecisionUpDown;
        private Label _floatPrecisionLabel;
        private Label _floatPrecisionLabel2;
        private Label _stringLengthLabel2;
        private NumericUpDown _stringLengthUpDown;
        private Label _stringLengthLabel;
        private Label _monitoringSampleLabel2;
        private Label _monitoringSampleLabel;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _flowControlBackgroundColorPicker;
        private Label _flowControlBackgroundColorLabel;
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _flowControlForegroundColorPicker;
        private Label _flowControlForegroundColorLabel;
        private Label _flowControlSampleLabel;
        private Label _flowControlSampleLabel2;
        /// <summary>
        /// Only Dispose reads this field, and there it is null-checked first.
        /// </summary>
        private System.ComponentModel.Container components;
        /// <summary>
        /// Sample font created by UpdateMonitoringSample for the monitoring sample label. It is
        /// null until the first update, it is owned by this control, and it is disposed when
        /// replaced or in Dispose.
        /// </summary>
        private Font _monitoringSampleFont;
        private Font _flowControlSampleFont;

        #endregion ControlFields

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the OptionControl class.
        /// </summary>
        public OptionControl()
        {
            // Builds the widgets with designer defaults only. The stored option values are put
            // into them later, in OnLoad.
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        #region Public

        /// <summary>
        /// Stores the values from the control into the given values
        /// </summary>
        /// <param name="stMessage">Error message if value is not valid</param>
        /// <param name="failedControl">Control which value cannot be stored</param>
        /// <returns>True if successful, otherwise false.</returns>
        public bool Save(ref string stMessage, ref Control failedControl)
        {
            // Save copies every widget straight into OptionsHelper without checking anything:
            // stMessage and failedControl are left as passed, and the result is always true.
            // Numeric ranges are bounded by the up-down controls instead (undo 1 to 1000, tab and
            // indent size 1 to 16, line length up to 240), and the int casts drop any fraction.
            OptionsHelper.UndoCount = (int)_undoCountUpDown.Value;
            // A SelectedIndex of -1 (nothing selected) or any unknown position falls through to
            // Folding.None. The wrap and click-action combos follow the same rule.
            OptionsHelper.Folding = IndexToFolding(_foldingComboBox.SelectedIndex);
            OptionsHelper.Wrap = IndexToWrap(_wrapComboBox.SelectedIndex);
            OptionsHelper.MaxLineLength = (int)_maxLineLengthUpDown.Value;
            OptionsHelper.TabSize = (int)_tabSizeUpDown.Value;
            OptionsHelper.IndentSize = (int)_indentSizeUpDown.Value;
            // The checkbox is the inverse of the stored flag: "keep tabs" checked saves NoTabs as
            // false.
            OptionsHelper.NoTabs = !_keepTabsCheckBox.Checked;
            // Unlike the other combos, an unknown or -1 position here becomes
            // SmartWithCodeCompletion rather than a "none" value.
            OptionsHelper.AutoIndent = IndexToAutoIndent(_autoIndentComboBox.SelectedIndex);
            OptionsHelper.LineHighlight = _lineHighlightCheckBox.Checked;
            OptionsHelper.LineHighlightColor = _lineHighlightColorPicker.Color;
            OptionsHelper.BracketHighlight = _bracketHighlightCheckBox.Checked;
            OptionsHelper.BracketHighlightColor = _bracketHighlightColorPicker.Color;
            OptionsHelper.EolMarkers = _eolMarkersCheckBox.Checked;
            OptionsHelper.EolMarkerColor = _eolMarkerColorPicker.Color;
            OptionsHelper.WrapGuide = _wrapGuideCheckBox.Checked;
            OptionsHelper.WrapGuideColor = _wrapGuideColorPicker.Color;
            OptionsHelper.CaretColor = _caretColorPicker.Color;
            OptionsHelper.SelectionColor = _selectionColorPicker.Color;
            OptionsHelper.FoldLineForegroundColor = _foldLineForegroundColorPicker.Color;
            OptionsHelper.FoldLineBackgroundColor = _foldLineBackgroundColorPicker.Color;
            OptionsHelper.MarginLineNumbers = _marginLineNumbersCheckBox.Checked;
            OptionsHelper.MarginForegroundColor = _marginForegroundColorPicker.Color;
            OptionsHelper.MarginBackgroundColor = _marginBackgroundColorPicker.Color;
            OptionsHelper.MarginHighlightCurrentLine = _marginHighlightCurrentLineCheckBox.Checked;
            OptionsHelper.MarginHighlightColor = _marginHighlightColorPicker.Color;
            OptionsHelper.MarginBracketHighlight = _marginBracketHighlightCheckBox.Checked;
            OptionsHelper.MarginBracketHighlightColor = _marginBracketHighlightColorPicker.Color;
            OptionsHelper.MarginFocusBorderColor = _marginFocusBorderColorPicker.Color;
            OptionsHelper.MarginNoFocusBorderColor = _marginNoFocusBorderColorPicker.Color;
            // All four margin click combos share one mapping, so their item lists must be in the
            // same order.
            OptionsHelper.MarginClickAction = IndexToClickAction(_marginClickActionComboBox.SelectedIndex);
            OptionsHelper.MarginShiftClickAction = IndexToClickAction(_marginShiftClickActionComboBox.SelectedIndex);
            OptionsHelper.MarginControlClickAction = IndexToClickAction(_marginControlClickActionComboBox.SelectedIndex);
            OptionsHelper.MarginAltClickAction = IndexToClickAction(_marginAltClickActionComboBox.SelectedIndex);
            OptionsHelper.EnableInlineMonitoring = _enableInlineMonitoringCheckBox.Checked;
            OptionsHelper.MonitoringForegroundColor = _monitoringForegroundColorPicker.Color;
            OptionsHelper.MonitoringBackgroundColor = _monitoringBackgroundColorPicker.Color;
            OptionsHelper.FlowControlForegroundColor = _flowControlForegroundColorPicker.Color;
            OptionsHelper.FlowControlBackgroundColor = _flowControlBackgroundColorPicker.Color;
            // The up-downs bound these values: float precision to 1 to 20 and string length to 1
            // to 80.
            OptionsHelper.MonitoringFloatPrecision = (int) _floatPrecisionUpDown.Value;
            OptionsHelper.MonitoringStringLength = (int) _stringLengthUpDown.Value;

            return true;
        }
        #endregion Public

        #region Protected

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed first. Base disposal then disposes the child
            // controls, including the sample labels.
            if ((disposing) && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
            // The sample fonts are released only after base disposal, so no live label still uses
            // them. Nulling the fields keeps a second Dispose call from disposing them again.
            if (disposing)
            {
                if (_monitoringSampleFont != null)
                {
                    _monitoringSampleFont.Dispose();
                    _monitoringSampleFont = null;
                }
                if (_flowControlSampleFont != null)
                {
                    _flowControlSampleFont.Dispose();
                    _flowControlSampleFont = null;
                }
            }
        }

        /// <summary>
        /// Fills the widgets from OptionsHelper each time the control is loaded. A control that has
        /// not been loaded shows designer defaults, and Save would then write those defaults back.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // The base call comes first so Load handlers run before the values are filled in.
            base.OnLoad(e);

            // NumericUpDown.Value throws ArgumentOutOfRangeException when given a value outside
            // its Minimum and Maximum. A stored undo count of 0, for example, would throw here
            // because the minimum is 1.
            _undoCountUpDown.Value = OptionsHelper.UndoCount;
            // An enum value the switch does not list is shown as the first item, position 0.
            _foldingComboBox.SelectedIndex = FoldingToIndex(OptionsHelper.Folding);
            // Setting this raises SelectedIndexChanged when the position changes, and that runs
            // UpdateControlStates while other widgets still hold designer defaults.
            _wrapComboBox.SelectedIndex = WrapToIndex(OptionsHelper.Wrap);
            _maxLineLengthUpDown.Value = OptionsHelper.MaxLineLength;
            _tabSizeUpDown.Value = OptionsHelper.TabSize;
            _indentSizeUpDown.Value = OptionsHelper.IndentSize;
            // Inverted again: a stored NoTabs of true shows "keep tabs" unchecked.
            _keepTabsCheckBox.Checked = !OptionsHelper.NoTabs;
            _autoIndentComboBox.SelectedIndex = AutoIndentToIndex(OptionsHelper.AutoIndent);
            _lineHighlightCheckBox.Checked = OptionsHelper.LineHighlight;
            _lineHighlightColorPicker.Color = OptionsHelper.LineHighlightColor;
            _bracketHighlightCheckBox.Checked = OptionsHelper.BracketHighlight;
            _bracketHighlightColorPicker.Color = OptionsHelper.BracketHighlightColor;
            _eolMarkersCheckBox.Checked = OptionsHelper.EolMarkers;
            _eolMarkerColorPicker.Color = OptionsHelper.EolMarkerColor;
            _wrapGuideCheckBox.Checked = OptionsHelper.WrapGuide;
            _wrapGuideColorPicker.Color = OptionsHelper.WrapGuideColor;
            _caretColorPicker.Color = OptionsHelper.CaretColor;
            _selectionColorPicker.Color = OptionsHelper.SelectionColor;
            _foldLineForegroundColorPicker.Color = OptionsHelper.FoldLineForegroundColor;
            _foldLineBackgroundColorPicker.Color = OptionsHelper.FoldLineBackgroundColor;
            // The font button previews the editor font on itself, always in regular style, because
            // the editor font keeps no style of its own.
            _fontButton.Font = this.CombineFont(OptionsHelper.Font, OptionsHelper.FontSize, FontStyle.Regular);
            _marginLineNumbersCheckBox.Checked = OptionsHelper.MarginLineNumbers;
            _marginForegroundColorPicker.Color = OptionsHelper.MarginForegroundColor;
            _marginBackgroundColorPicker.Color = OptionsHelper.MarginBackgroundColor;
            _marginHighlightCurrentLineCheckBox.Checked = OptionsHelper.MarginHighlightCurrentLine;
            _marginHighlightColorPicker.Color = OptionsHelper.MarginHighlightColor;
            _marginBracketHighlightCheckBox.Checked = OptionsHelper.MarginBracketHighlight;
            _marginBracketHighlightColorPicker.Color = OptionsHelper.MarginBracketHighlightColor;
            _marginFocusBorderColorPicker.Color = OptionsHelper.MarginFocusBorderColor;
            _marginNoFocusBorderColorPicker.Color = OptionsHelper.MarginNoFocusBorderColor;
            _marginClickActionComboBox.SelectedIndex = ClickActionToIndex(OptionsHelper.MarginClickAction);
            _marginShiftClickActionComboBox.SelectedIndex = ClickActionToIndex(OptionsHelper.MarginShiftClickAction);
            _marginControlClickActionComboBox.SelectedIndex = ClickActionToIndex(OptionsHelper.MarginControlClickAction);
            _marginAltClickActionComboBox.SelectedIndex = ClickActionToIndex(OptionsHelper.MarginAltClickAction);
            // The margin font keeps its stored style, unlike the editor font above.
            _marginFontButton.Font = this.CombineFont(OptionsHelper.MarginFont, OptionsHelper.MarginFontSize, OptionsHelper.MarginFontStyle);
            _enableInlineMonitoringCheckBox.Checked = OptionsHelper.EnableInlineMonitoring;
            _monitoringForegroundColorPicker.Color = OptionsHelper.MonitoringForegroundColor;
            _monitoringBackgroundColorPicker.Color = OptionsHelper.MonitoringBackgroundColor;
            _flowControlForegroundColorPicker.Color = OptionsHelper.FlowControlForegroundColor;
            _flowControlBackgroundColorPicker.Color = OptionsHelper.FlowControlBackgroundColor;
            _floatPrecisionUpDown.Value = OptionsHelper.MonitoringFloatPrecision;
            _stringLengthUpDown.Value = OptionsHelper.MonitoringStringLength;
            
            // Change events fire only when a value actually changes, so a checkbox whose loaded
            // value matches its default never ran UpdateControlStates. This final pass makes every
            // enabled state match the loaded values.
            this.UpdateControlStates();

            // Selecting the second page and then the first leaves the first page shown, whatever
            // page was selected before.
            _tabControl.SelectedIndex = 1;
            _tabControl.SelectedIndex = 0;
        }
        #endregion Protected

        #region Private

        /// <summary>
        /// Maps a folding mode to its combo position; an unlisted value gives FOLDING_NONE.
        /// Example: Folding.Explicit gives 2, and IndexToFolding(2) returns Explicit again.
        /// </summary>
        private int FoldingToIndex(PELTELOR.ElreVia.Controls.Controls.Folding folding)
        {
            switch (folding)
            {
                case PELTELOR.ElreVia.Controls.Controls.Folding.None:
                    return FOLDING_NONE;

                case PELTELOR.ElreVia.Controls.Controls.Folding.Indent:
                    return FOLDING_INDENT;

                case PELTELOR.ElreVia.Controls.Controls.Folding.Explicit:
                    return FOLDING_EXPLICIT;
            }
            return FOLDING_NONE;
        }

        /// <summary>
        /// Reverse of FoldingToIndex. Any position other than 0, 1 or 2, including -1, gives
        /// Folding.None.
        /// </summary>
        private PELTELOR.ElreVia.Controls.Controls.Folding IndexToFolding(int nIndex)
        {
            switch (nIndex)
            {
                case FOLDING_NONE:
                    return PELTELOR.ElreVia.Controls.Controls.Folding.None;

                case FOLDING_INDENT:
                    return PELTELOR.ElreVia.Controls.Controls.Folding.Indent;

                case FOLDING_EXPLICIT:
                    return PELTELOR.ElreVia.Controls.Controls.Folding.Explicit;
            }
            return PELTELOR.ElreVia.Controls.Controls.Folding.None;
        }

        /// <summary>
        /// Maps a wrap mode to its combo position; unlisted values give WRAP_NONE (0).
        /// UpdateControlStates treats position 0 as "no wrap", so those values also disable the
        /// line-length widgets.
        /// </summary>
        private int WrapToIndex(PELTELOR.ElreVia.Controls.Controls.Wrap wrap)
        {
            switch (wrap)
            {
                case PELTELOR.ElreVia.Controls.Controls.Wrap.None:
                    return WRAP_NONE;

                case PELTELOR.ElreVia.Controls.Controls.Wrap.Soft:
                    return WRAP_SOFT;

                case PELTELOR.ElreVia.Controls.Controls.Wrap.Hard:
                    return WRAP_HARD;
            }
            return WRAP_NONE;
        }

        /// <summary>
        /// Reverse of WrapToIndex. Positions outside 0 to 2 give Wrap.None.
        /// </summary>
        private PELTELOR.ElreVia.Controls.Controls.Wrap IndexToWrap(int nIndex)
        {
            switch (nIndex)
            {
                case WRAP_NONE:
                    return PELTELOR.ElreVia.Controls.Controls.Wrap.None;

                case WRAP_SOFT:
                    return PELTELOR.ElreVia.Controls.Controls.Wrap.Soft;

                case WRAP_HARD:
                    return PELTELOR.ElreVia.Controls.Controls.Wrap.Hard;
            }
            return PELTELOR.ElreVia.Controls.Controls.Wrap.None;
        }

        /// <summary>
        /// The default case shares its branch with SmartWithCodeCompletion, so an unlisted value
        /// shows the last item, position 3, instead of the first.
        /// </summary>
        private int AutoIndentToIndex(AutoIndent indent)
        {
            switch (indent)
            {
                case AutoIndent.None:
                    return AUTOINDENT_NONE;

                case AutoIndent.Block:
                    return AUTOINDENT_BLOCK;

                case AutoIndent.Smart:
                    return AUTOINDENT_SMART;

                case AutoIndent.SmartWithCodeCompletion:
                default:
                    return AUTOINDENT_SMARTWITHCODECOMPLETION;
            }
        }

        /// <summary>
        /// Reverse of AutoIndentToIndex. Any position other than 0 to 2, including -1 or 7, gives
        /// SmartWithCodeCompletion.
        /// </summary>
        private AutoIndent IndexToAutoIndent(int nIndex)
        {
            switch (nIndex)
            {
                case AUTOINDENT_NONE:
                    return AutoIndent.None;

                case AUTOINDENT_BLOCK:
                    return AutoIndent.Block;

                case AUTOINDENT_SMART:
                    return AutoIndent.Smart;

                case AUTOINDENT_SMARTWITHCODECOMPLETION:
                default:
                    return AutoIndent.SmartWithCodeCompletion;
            }
        }

        /// <summary>
        /// Maps a margin click action to its position in any of the four click combos; unlisted
        /// values give CLICKACTION_NONE.
        /// </summary>
        private int ClickActionToIndex(PELTELOR.ElreVia.Controls.Controls.ClickAction clickAction)
        {
            switch (clickAction)
            {
                case PELTELOR.ElreVia.Controls.Controls.ClickAction.None:
                    return CLICKACTION_NONE;

                case PELTELOR.ElreVia.Controls.Controls.ClickAction.SelectFold:
                    return CLICKACTION_SELECTFOLD;

                case PELTELOR.ElreVia.Controls.Controls.ClickAction.ToggleFold:
                    return CLICKACTION_TOGGLEFOLD;

                case PELTELOR.ElreVia.Controls.Controls.ClickAction.ToggleFoldFully:
                    return CLICKACTION_TOGGLEFOLDFULLY;
            }
            return CLICKACTION_NONE;
        }

        /// <summary>
        /// Reverse of ClickActionToIndex. Positions outside 0 to 3 give ClickAction.None.
        /// </summary>
        private PELTELOR.ElreVia.Controls.Controls.ClickAction IndexToClickAction(int nIndex)
        {
            switch (nIndex)
            {
                case CLICKACTION_NONE:
                    return PELTELOR.ElreVia.Controls.Controls.ClickAction.None;

                case CLICKACTION_SELECTFOLD:
                    return PELTELOR.ElreVia.Controls.Controls.ClickAction.SelectFold;

                case CLICKACTION_TOGGLEFOLD:
                    return PELTELOR.ElreVia.Controls.Controls.ClickAction.ToggleFold;

                case CLICKACTION_TOGGLEFOLDFULLY:
                    return PELTELOR.ElreVia.Controls.Controls.ClickAction.ToggleFoldFully;
            }
            return PELTELOR.ElreVia.Controls.Controls.ClickAction.None;
        }

        /// <summary>
        /// Builds a new Font on every call, and the caller owns the result. UpdateMonitoringSample
        /// disposes the fonts it replaces.
        /// </summary>
        private Font CombineFont(string stFontName, float fFontSize, FontStyle fontStyle)
        {
            return new Font(stFontName, fFontSize, fontStyle);
        }

        /// <summary>
        /// Reverse of CombineFont. It reads back the name, size and style so the font handlers can
        /// store them in OptionsHelper one by one.
        /// </summary>
        private void SplitFont(Font font, out string stFontName, out float fFontSize, out FontStyle fontStyle)
        {
            stFontName = font.Name;
            fFontSize = font.Size;
            fontStyle = font.Style;
        }

        /// <summary>
        /// Colours are copied from the pickers on every call. The fonts are rebuilt only when their
        /// size no longer matches the editor font size. The sample labels use the generic
        /// sans-serif family at three quarters of OptionsHelper.FontSize: a 12-point editor font,
        /// for example, gives 9-point samples.
        /// </summary>
        private void UpdateMonitoringSample()
        {
            _monitoringSampleLabel2.ForeColor = _monitoringForegroundColorPicker.Color;
            _monitoringSampleLabel2.BackColor = _monitoringBackgroundColorPicker.Color;
            // A new font only for a new size: a label given a font equal to its own keeps its own
            // (.NET), so the one replaced here could still be in use.
            if (_monitoringSampleFont == null || _monitoringSampleFont.Size != 3f/4f * OptionsHelper.FontSize)
            {
                // The old font is kept until the label has been switched to the new one, so the
                // label never refers to a disposed font.
                Font oldMonitoringFont = _monitoringSampleFont;
                _monitoringSampleFont = CombineFont(FontFamily.GenericSansSerif.Name, 3f/4f * OptionsHelper.FontSize, FontStyle.Regular);
                _monitoringSampleLabel2.Font = _monitoringSampleFont;
                if (oldMonitoringFont != null)
                {
                    oldMonitoringFont.Dispose();
                }
            }

            // Same steps for the flow-control sample, which has its own font object so each label
            // can be disposed or replaced on its own.
            _flowControlSampleLabel2.ForeColor = _flowControlForegroundColorPicker.Color;
            _flowControlSampleLabel2.BackColor = _flowControlBackgroundColorPicker.Color;
            if (_flowControlSampleFont == null || _flowControlSampleFont.Size != 3f/4f * OptionsHelper.FontSize)
            {
                Font oldFlowControlFont = _flowControlSampleFont;
                _flowControlSampleFont = CombineFont(FontFamily.GenericSansSerif.Name, 3f/4f * OptionsHelper.FontSize, FontStyle.Regular);
                _flowControlSampleLabel2.Font = _flowControlSampleFont;
                if (oldFlowControlFont != null)
                {
                    oldFlowControlFont.Dispose();
                }
            }
        }
        #endregion Private

        #region UIElements

        /// <summary>
        /// Derives every enabled state from the widgets' current values alone, so it can run any
        /// number of times in any order. Position 0 is WRAP_NONE, so a line length is editable only
        /// for soft or hard wrap (positions 1 and 2).
        /// </summary>
        private void UpdateControlStates()
        {
            _maxLineLengthLabel.Enabled = (_wrapComboBox.SelectedIndex != WRAP_NONE);
            _maxLineLengthUpDown.Enabled = (_wrapComboBox.SelectedIndex != WRAP_NONE);
            // Each colour picker follows the checkbox that turns its feature on. Its colour is
            // still saved while it is disabled.
            _lineHighlightColorPicker.Enabled = _lineHighlightCheckBox.Checked;
            _bracketHighlightColorPicker.Enabled = _bracketHighlightCheckBox.Checked;
            _eolMarkerColorPicker.Enabled = _eolMarkersCheckBox.Checked;
            _wrapGuideColorPicker.Enabled = _wrapGuideCheckBox.Checked;
            _marginHighlightColorPicker.Enabled = _marginHighlightCurrentLineCheckBox.Checked;
            _marginBracketHighlightColorPicker.Enabled = _marginBracketHighlightCheckBox.Checked;
            // Every label, picker, up-down and sample on the monitoring tab follows the enable
            // checkbox. The checkbox itself always stays enabled.
            _monitoringForegroundColorLabel.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _monitoringForegroundColorPicker.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _monitoringBackgroundColorLabel.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _monitoringBackgroundColorPicker.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _flowControlForegroundColorLabel.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _flowControlForegroundColorPicker.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _flowControlBackgroundColorLabel.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _flowControlBackgroundColorPicker.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _floatPrecisionLabel.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _floatPrecisionLabel2.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _floatPrecisionUpDown.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _stringLengthLabel.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _stringLengthLabel2.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _stringLengthUpDown.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _monitoringSampleLabel.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _monitoringSampleLabel2.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _flowControlSampleLabel.Enabled = _enableInlineMonitoringCheckBox.Checked;
            _flowControlSampleLabel2.Enabled = _enableInlineMonitoringCheckBox.Checked;
        }

        #endregion UIElements

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionControl));
            this._tabControl = new TabControl();
            this._editingTabPage = new TabPage();
            this._maxLineLengthExplanationLabel = new Label();
            this._autoIndentComboBox = new ComboBox();
            this._autoIndentLabel = new Label();
            this._keepTabsCheckBox = new CheckBox();
            this._indentSizeUpDown = new NumericUpDown();
            this._indentSizeLabel = new Label();
            this._tabSizeUpDown = new NumericUpDown();
            this._tabSizeLabel = new Label();
            this._maxLineLengthUpDown = new NumericUpDown();
            this._maxLineLengthLabel = new Label();
            this._wrapComboBox = new ComboBox();
            this._wrapLabel = new Label();
            this._foldingComboBox = new ComboBox();
            this._foldingLabel = new Label();
            this._undoCountUpDown = new NumericUpDown();
            this._undoCountLabel = new Label();
            this._textAreaTabPage = new TabPage();
            this._foldLineBackgroundColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._foldLineBackgroundColorLabel = new Label();
            this._foldLineForegroundColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._foldLineForegroundColorLabel = new Label();
            this._selectionColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._selectionColorLabel = new Label();
            this._caretColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._caretColorLabel = new Label();
            this._wrapGuideColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._wrapGuideCheckBox = new CheckBox();
            this._eolMarkerColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._eolMarkersCheckBox = new CheckBox();
            this._bracketHighlightCheckBox = new CheckBox();
            this._bracketHighlightColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._lineHighlightCheckBox = new CheckBox();
            this._fontButton = new Button();
            this._fontLabel = new Label();
            this._lineHighlightColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._marginTabPage = new TabPage();
            this._marginFontButton = new Button();
            this._marginFontLabel = new Label();
            this._marginAltClickActionComboBox = new ComboBox();
            this._marginControlClickActionComboBox = new ComboBox();
            this._marginShiftClickActionComboBox = new ComboBox();
            this._marginClickActionComboBox = new ComboBox();
            this._marginAltClickActionLabel = new Label();
            this._marginControlClickActionLabel = new Label();
            this._marginShiftClickActionLabel = new Label();
            this._marginClickActionLabel = new Label();
            this._mouseActionsLabel = new Label();
            this._marginNoFocusBorderColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._marginNoFocusBorderColorLabel = new Label();
            this._marginFocusBorderColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._marginFocusBorderColorLabel = new Label();
            this._marginBracketHighlightColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._marginBracketHighlightCheckBox = new CheckBox();
            this._marginHighlightColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._marginHighlightCurrentLineCheckBox = new CheckBox();
            this._marginBackgroundColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._marginBackgroundColorLabel = new Label();
            this._marginForegroundColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._marginForegroundColorLabel = new Label();
            this._marginLineNumbersCheckBox = new CheckBox();
            this._monitoringTabPage = new TabPage();
            this._flowControlSampleLabel2 = new Label();
            this._flowControlBackgroundColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._flowControlBackgroundColorLabel = new Label();
            this._flowControlForegroundColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._flowControlForegroundColorLabel = new Label();
            this._monitoringSampleLabel2 = new Label();
            this._monitoringSampleLabel = new Label();
            this._stringLengthLabel2 = new Label();
            this._stringLengthUpDown = new NumericUpDown();
            this._stringLengthLabel = new Label();
            this._floatPrecisionLabel2 = new Label();
            this._floatPrecisionUpDown = new NumericUpDown();
            this._floatPrecisionLabel = new Label();
            this._monitoringBackgroundColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._monitoringBackgroundColorLabel = new Label();
            this._monitoringForegroundColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._monitoringForegroundColorLabel = new Label();
            this._enableInlineMonitoringCheckBox = new CheckBox();
            this._flowControlSampleLabel = new Label();
            this._fontDialog = new FontDialog();
            this._tabControl.SuspendLayout();
            this._editingTabPage.SuspendLayout();
            ((ISupportInitialize)(this._indentSizeUpDown)).BeginInit();
            ((ISupportInitialize)(this._tabSizeUpDown)).BeginInit();
            ((ISupportInitialize)(this._maxLineLengthUpDown)).BeginInit();
            ((ISupportInitialize)(this._undoCountUpDown)).BeginInit();
            this._textAreaTabPage.SuspendLayout();
            this._marginTabPage.SuspendLayout();
            this._monitoringTabPage.SuspendLayout();
            ((ISupportInitialize)(this._stringLengthUpDown)).BeginInit();
            ((ISupportInitialize)(this._floatPrecisionUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // _tabControl
            // 
            this._tabControl.Controls.Add(this._editingTabPage);
            this._tabControl.Controls.Add(this._textAreaTabPage);
            this._tabControl.Controls.Add(this._marginTabPage);
            this._tabControl.Controls.Add(this._monitoringTabPage);
            resources.ApplyResources(this._tabControl, "_tabControl");
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            // 
            // _editingTabPage
            // 
            this._editingTabPage.Controls.Add(this._maxLineLengthExplanationLabel);
            this._editingTabPage.Controls.Add(this._autoIndentComboBox);
            this._editingTabPage.Controls.Add(this._autoIndentLabel);
            this._editingTabPage.Controls.Add(this._keepTabsCheckBox);
            this._editingTabPage.Controls.Add(this._indentSizeUpDown);
            this._editingTabPage.Controls.Add(this._indentSizeLabel);
            this._editingTabPage.Controls.Add(this._tabSizeUpDown);
            this._editingTabPage.Controls.Add(this._tabSizeLabel);
            this._editingTabPage.Controls.Add(this._maxLineLengthUpDown);
            this._editingTabPage.Controls.Add(this._maxLineLengthLabel);
            this._editingTabPage.Controls.Add(this._wrapComboBox);
            this._editingTabPage.Controls.Add(this._wrapLabel);
            this._editingTabPage.Controls.Add(this._foldingComboBox);
            this._editingTabPage.Controls.Add(this._foldingLabel);
            this._editingTabPage.Controls.Add(this._undoCountUpDown);
            this._editingTabPage.Controls.Add(this._undoCountLabel);
            resources.ApplyResources(this._editingTabPage, "_editingTabPage");
            this._editingTabPage.Name = "_editingTabPage";
            this._editingTabPage.UseVisualStyleBackColor = true;
            // 
            // _maxLineLengthExplanationLabel
            // 
            resources.ApplyResources(this._maxLineLengthExplanationLabel, "_maxLineLengthExplanationLabel");
            this._maxLineLengthExplanationLabel.Name = "_maxLineLengthExplanationLabel";
            // 
            // _autoIndentComboBox
            // 
            this._autoIndentComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._autoIndentComboBox, "_autoIndentComboBox");
            this._autoIndentComboBox.Items.AddRange(new object[] {
            resources.GetString("_autoIndentComboBox.Items"),
            resources.GetString("_autoIndentComboBox.Items1"),
            resources.GetString("_autoIndentComboBox.Items2"),
            resources.GetString("_autoIndentComboBox.Items3")});
            this._autoIndentComboBox.Name = "_autoIndentComboBox";
            // 
            // _autoIndentLabel
            // 
            resources.ApplyResources(this._autoIndentLabel, "_autoIndentLabel");
            this._autoIndentLabel.Name = "_autoIndentLabel";
            // 
            // _keepTabsCheckBox
            // 
            resources.ApplyResources(this._keepTabsCheckBox, "_keepTabsCheckBox");
            this._keepTabsCheckBox.Name = "_keepTabsCheckBox";
            // 
            // _indentSizeUpDown
            // 
            resources.ApplyResources(this._indentSizeUpDown, "_indentSizeUpDown");
            this._indentSizeUpDown.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this._indentSizeUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._indentSizeUpDown.Name = "_indentSizeUpDown";
            this._indentSizeUpDown.Value = new decimal(new int[] {
            4,
            0,
            0,
            0});
            // 
            // _indentSizeLabel
            // 
            resources.ApplyResources(this._indentSizeLabel, "_indentSizeLabel");
            this._indentSizeLabel.Name = "_indentSizeLabel";
            // 
            // _tabSizeUpDown
            // 
            resources.ApplyResources(this._tabSizeUpDown, "_tabSizeUpDown");
            this._tabSizeUpDown.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this._tabSizeUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._tabSizeUpDown.Name = "_tabSizeUpDown";
            this._tabSizeUpDown.Value = new decimal(new int[] {
            4,
            0,
            0,
            0});
            // 
            // _tabSizeLabel
            // 
            resources.ApplyResources(this._tabSizeLabel, "_tabSizeLabel");
            this._tabSizeLabel.Name = "_tabSizeLabel";
            // 
            // _maxLineLengthUpDown
            // 
            resources.ApplyResources(this._maxLineLengthUpDown, "_maxLineLengthUpDown");
            this._maxLineLengthUpDown.Maximum = new decimal(new int[] {
            240,
            0,
            0,
            0});
            this._maxLineLengthUpDown.Name = "_maxLineLengthUpDown";
            // 
            // _maxLineLengthLabel
            // 
            resources.ApplyResources(this._maxLineLengthLabel, "_maxLineLengthLabel");
            this._maxLineLengthLabel.Name = "_maxLineLengthLabel";
            // 
            // _wrapComboBox
            // 
            this._wrapComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._wrapComboBox, "_wrapComboBox");
            this._wrapComboBox.Items.AddRange(new object[] {
            resources.GetString("_wrapComboBox.Items"),
            resources.GetString("_wrapComboBox.Items1"),
            resources.GetString("_wrapComboBox.Items2")});
            this._wrapComboBox.Name = "_wrapComboBox";
            this._wrapComboBox.SelectedIndexChanged += new EventHandler(this._wrapComboBox_SelectedIndexChanged);
            // 
            // _wrapLabel
            // 
            resources.ApplyResources(this._wrapLabel, "_wrapLabel");
            this._wrapLabel.Name = "_wrapLabel";
            // 
            // _foldingComboBox
            // 
            this._foldingComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._foldingComboBox, "_foldingComboBox");
            this._foldingComboBox.Items.AddRange(new object[] {
            resources.GetString("_foldingComboBox.Items"),
            resources.GetString("_foldingComboBox.Items1"),
            resources.GetString("_foldingComboBox.Items2")});
            this._foldingComboBox.Name = "_foldingComboBox";
            // 
            // _foldingLabel
            // 
            resources.ApplyResources(this._foldingLabel, "_foldingLabel");
            this._foldingLabel.Name = "_foldingLabel";
            // 
            // _undoCountUpDown
            // 
            resources.ApplyResources(this._undoCountUpDown, "_undoCountUpDown");
            this._undoCountUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this._undoCountUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._undoCountUpDown.Name = "_undoCountUpDown";
            this._undoCountUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // _undoCountLabel
            // 
            resources.ApplyResources(this._undoCountLabel, "_undoCountLabel");
            this._undoCountLabel.Name = "_undoCountLabel";
            // 
            // _textAreaTabPage
            // 
            this._textAreaTabPage.Controls.Add(this._foldLineBackgroundColorPicker);
            this._textAreaTabPage.Controls.Add(this._foldLineBackgroundColorLabel);
            this._textAreaTabPage.Controls.Add(this._foldLineForegroundColorPicker);
            this._textAreaTabPage.Controls.Add(this._foldLineForegroundColorLabel);
            this._textAreaTabPage.Controls.Add(this._selectionColorPicker);
            this._textAreaTabPage.Controls.Add(this._selectionColorLabel);
            this._textAreaTabPage.Controls.Add(this._caretColorPicker);
            this._textAreaTabPage.Controls.Add(this._caretColorLabel);
            this._textAreaTabPage.Controls.Add(this._wrapGuideColorPicker);
            this._textAreaTabPage.Controls.Add(this._wrapGuideCheckBox);
            this._textAreaTabPage.Controls.Add(this._eolMarkerColorPicker);
            this._textAreaTabPage.Controls.Add(this._eolMarkersCheckBox);
            this._textAreaTabPage.Controls.Add(this._bracketHighlightCheckBox);
            this._textAreaTabPage.Controls.Add(this._bracketHighlightColorPicker);
            this._textAreaTabPage.Controls.Add(this._lineHighlightCheckBox);
            this._textAreaTabPage.Controls.Add(this._fontButton);
            this._textAreaTabPage.Controls.Add(this._fontLabel);
            this._textAreaTabPage.Controls.Add(this._lineHighlightColorPicker);
            resources.ApplyResources(this._textAreaTabPage, "_textAreaTabPage");
            this._textAreaTabPage.Name = "_textAreaTabPage";
            this._textAreaTabPage.UseVisualStyleBackColor = true;
            // 
            // _foldLineBackgroundColorPicker
            // 
            this._foldLineBackgroundColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._foldLineBackgroundColorPicker, "_foldLineBackgroundColorPicker");
            this._foldLineBackgroundColorPicker.Name = "_foldLineBackgroundColorPicker";
            this._foldLineBackgroundColorPicker.SelectedNamedColor = null;
            // 
            // _foldLineBackgroundColorLabel
            // 
            resources.ApplyResources(this._foldLineBackgroundColorLabel, "_foldLineBackgroundColorLabel");
            this._foldLineBackgroundColorLabel.Name = "_foldLineBackgroundColorLabel";
            // 
            // _foldLineForegroundColorPicker
            // 
            this._foldLineForegroundColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._foldLineForegroundColorPicker, "_foldLineForegroundColorPicker");
            this._foldLineForegroundColorPicker.Name = "_foldLineForegroundColorPicker";
            this._foldLineForegroundColorPicker.SelectedNamedColor = null;
            // 
            // _foldLineForegroundColorLabel
            // 
            resources.ApplyResources(this._foldLineForegroundColorLabel, "_foldLineForegroundColorLabel");
            this._foldLineForegroundColorLabel.Name = "_foldLineForegroundColorLabel";
            // 
            // _selectionColorPicker
            // 
            this._selectionColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._selectionColorPicker, "_selectionColorPicker");
            this._selectionColorPicker.Name = "_selectionColorPicker";
            this._selectionColorPicker.SelectedNamedColor = null;
            // 
            // _selectionColorLabel
            // 
            resources.ApplyResources(this._selectionColorLabel, "_selectionColorLabel");
            this._selectionColorLabel.Name = "_selectionColorLabel";
            // 
            // _caretColorPicker
            // 
            this._caretColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._caretColorPicker, "_caretColorPicker");
            this._caretColorPicker.Name = "_caretColorPicker";
            this._caretColorPicker.SelectedNamedColor = null;
            // 
            // _caretColorLabel
            // 
            resources.ApplyResources(this._caretColorLabel, "_caretColorLabel");
            this._caretColorLabel.Name = "_caretColorLabel";
            // 
            // _wrapGuideColorPicker
            // 
            this._wrapGuideColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._wrapGuideColorPicker, "_wrapGuideColorPicker");
            this._wrapGuideColorPicker.Name = "_wrapGuideColorPicker";
            this._wrapGuideColorPicker.SelectedNamedColor = null;
            // 
            // _wrapGuideCheckBox
            // 
            resources.ApplyResources(this._wrapGuideCheckBox, "_wrapGuideCheckBox");
            this._wrapGuideCheckBox.Name = "_wrapGuideCheckBox";
            this._wrapGuideCheckBox.CheckedChanged += new EventHandler(this._wrapGuideCheckBox_CheckedChanged);
            // 
            // _eolMarkerColorPicker
            // 
            this._eolMarkerColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._eolMarkerColorPicker, "_eolMarkerColorPicker");
            this._eolMarkerColorPicker.Name = "_eolMarkerColorPicker";
            this._eolMarkerColorPicker.SelectedNamedColor = null;
            // 
            // _eolMarkersCheckBox
            // 
            resources.ApplyResources(this._eolMarkersCheckBox, "_eolMarkersCheckBox");
            this._eolMarkersCheckBox.Name = "_eolMarkersCheckBox";
            this._eolMarkersCheckBox.CheckedChanged += new EventHandler(this._eolMarkersCheckBox_CheckedChanged);
            // 
            // _bracketHighlightCheckBox
            // 
            resources.ApplyResources(this._bracketHighlightCheckBox, "_bracketHighlightCheckBox");
            this._bracketHighlightCheckBox.Name = "_bracketHighlightCheckBox";
            this._bracketHighlightCheckBox.CheckedChanged += new EventHandler(this._bracketHighlightCheckBox_CheckedChanged);
            // 
            // _bracketHighlightColorPicker
            // 
            this._bracketHighlightColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._bracketHighlightColorPicker, "_bracketHighlightColorPicker");
            this._bracketHighlightColorPicker.Name = "_bracketHighlightColorPicker";
            this._bracketHighlightColorPicker.SelectedNamedColor = null;
            // 
            // _lineHighlightCheckBox
            // 
            resources.ApplyResources(this._lineHighlightCheckBox, "_lineHighlightCheckBox");
            this._lineHighlightCheckBox.Name = "_lineHighlightCheckBox";
            this._lineHighlightCheckBox.CheckedChanged += new EventHandler(this._lineHighlightCheckBox_CheckedChanged);
            // 
            // _fontButton
            // 
            this._fontButton.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this._fontButton, "_fontButton");
            this._fontButton.ForeColor = System.Drawing.Color.Black;
            this._fontButton.Name = "_fontButton";
            this._fontButton.UseVisualStyleBackColor = false;
            this._fontButton.Click += new EventHandler(this._fontButton_Click);
            // 
            // _fontLabel
            // 
            resources.ApplyResources(this._fontLabel, "_fontLabel");
            this._fontLabel.Name = "_fontLabel";
            // 
            // _lineHighlightColorPicker
            // 
            this._lineHighlightColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._lineHighlightColorPicker, "_lineHighlightColorPicker");
            this._lineHighlightColorPicker.Name = "_lineHighlightColorPicker";
            this._lineHighlightColorPicker.SelectedNamedColor = null;
            // 
            // _marginTabPage
            // 
            this._marginTabPage.Controls.Add(this._marginFontButton);
            this._marginTabPage.Controls.Add(this._marginFontLabel);
            this._marginTabPage.Controls.Add(this._marginAltClickActionComboBox);
            this._marginTabPage.Controls.Add(this._marginControlClickActionComboBox);
            this._marginTabPage.Controls.Add(this._marginShiftClickActionComboBox);
            this._marginTabPage.Controls.Add(this._marginClickActionComboBox);
            this._marginTabPage.Controls.Add(this._marginAltClickActionLabel);
            this._marginTabPage.Controls.Add(this._marginControlClickActionLabel);
            this._marginTabPage.Controls.Add(this._marginShiftClickActionLabel);
            this._marginTabPage.Controls.Add(this._marginClickActionLabel);
            this._marginTabPage.Controls.Add(this._mouseActionsLabel);
            this._marginTabPage.Controls.Add(this._marginNoFocusBorderColorPicker);
            this._marginTabPage.Controls.Add(this._marginNoFocusBorderColorLabel);
            this._marginTabPage.Controls.Add(this._marginFocusBorderColorPicker);
            this._marginTabPage.Controls.Add(this._marginFocusBorderColorLabel);
            this._marginTabPage.Controls.Add(this._marginBracketHighlightColorPicker);
            this._marginTabPage.Controls.Add(this._marginBracketHighlightCheckBox);
            this._marginTabPage.Controls.Add(this._marginHighlightColorPicker);
            this._marginTabPage.Controls.Add(this._marginHighlightCurrentLineCheckBox);
            this._marginTabPage.Controls.Add(this._marginBackgroundColorPicker);
            this._marginTabPage.Controls.Add(this._marginBackgroundColorLabel);
            this._marginTabPage.Controls.Add(this._marginForegroundColorPicker);
            this._marginTabPage.Controls.Add(this._marginForegroundColorLabel);
            this._marginTabPage.Controls.Add(this._marginLineNumbersCheckBox);
            resources.ApplyResources(this._marginTabPage, "_marginTabPage");
            this._marginTabPage.Name = "_marginTabPage";
            this._marginTabPage.UseVisualStyleBackColor = true;
            // 
            // _marginFontButton
            // 
            this._marginFontButton.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this._marginFontButton, "_marginFontButton");
            this._marginFontButton.ForeColor = System.Drawing.Color.Black;
            this._marginFontButton.Name = "_marginFontButton";
            this._marginFontButton.UseVisualStyleBackColor = false;
            this._marginFontButton.Click += new EventHandler(this._marginFontButton_Click);
            // 
            // _marginFontLabel
            // 
            resources.ApplyResources(this._marginFontLabel, "_marginFontLabel");
            this._marginFontLabel.Name = "_marginFontLabel";
            // 
            // _marginAltClickActionComboBox
            // 
            this._marginAltClickActionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._marginAltClickActionComboBox, "_marginAltClickActionComboBox");
            this._marginAltClickActionComboBox.Items.AddRange(new object[] {
            resources.GetString("_marginAltClickActionComboBox.Items"),
            resources.GetString("_marginAltClickActionComboBox.Items1"),
            resources.GetString("_marginAltClickActionComboBox.Items2"),
            resources.GetString("_marginAltClickActionComboBox.Items3")});
            this._marginAltClickActionComboBox.Name = "_marginAltClickActionComboBox";
            // 
            // _marginControlClickActionComboBox
            // 
            this._marginControlClickActionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._marginControlClickActionComboBox, "_marginControlClickActionComboBox");
            this._marginControlClickActionComboBox.Items.AddRange(new object[] {
            resources.GetString("_marginControlClickActionComboBox.Items"),
            resources.GetString("_marginControlClickActionComboBox.Items1"),
            resources.GetString("_marginControlClickActionComboBox.Items2"),
            resources.GetString("_marginControlClickActionComboBox.Items3")});
            this._marginControlClickActionComboBox.Name = "_marginControlClickActionComboBox";
            // 
            // _marginShiftClickActionComboBox
            // 
            this._marginShiftClickActionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._marginShiftClickActionComboBox, "_marginShiftClickActionComboBox");
            this._marginShiftClickActionComboBox.Items.AddRange(new object[] {
            resources.GetString("_marginShiftClickActionComboBox.Items"),
            resources.GetString("_marginShiftClickActionComboBox.Items1"),
            resources.GetString("_marginShiftClickActionComboBox.Items2"),
            resources.GetString("_marginShiftClickActionComboBox.Items3")});
            this._marginShiftClickActionComboBox.Name = "_marginShiftClickActionComboBox";
            // 
            // _marginClickActionComboBox
            // 
            this._marginClickActionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._marginClickActionComboBox, "_marginClickActionComboBox");
            this._marginClickActionComboBox.Items.AddRange(new object[] {
            resources.GetString("_marginClickActionComboBox.Items"),
            resources.GetString("_marginClickActionComboBox.Items1"),
            resources.GetString("_marginClickActionComboBox.Items2"),
            resources.GetString("_marginClickActionComboBox.Items3")});
            this._marginClickActionComboBox.Name = "_marginClickActionComboBox";
            // 
            // _marginAltClickActionLabel
            // 
            resources.ApplyResources(this._marginAltClickActionLabel, "_marginAltClickActionLabel");
            this._marginAltClickActionLabel.Name = "_marginAltClickActionLabel";
            // 
            // _marginControlClickActionLabel
            // 
            resources.ApplyResources(this._marginControlClickActionLabel, "_marginControlClickActionLabel");
            this._marginControlClickActionLabel.Name = "_marginControlClickActionLabel";
            // 
            // _marginShiftClickActionLabel
            // 
            resources.ApplyResources(this._marginShiftClickActionLabel, "_marginShiftClickActionLabel");
            this._marginShiftClickActionLabel.Name = "_marginShiftClickActionLabel";
            // 
            // _marginClickActionLabel
            // 
            resources.ApplyResources(this._marginClickActionLabel, "_marginClickActionLabel");
            this._marginClickActionLabel.Name = "_marginClickActionLabel";
            // 
            // _mouseActionsLabel
            // 
            resources.ApplyResources(this._mouseActionsLabel, "_mouseActionsLabel");
            this._mouseActionsLabel.Name = "_mouseActionsLabel";
            // 
            // _marginNoFocusBorderColorPicker
            // 
            this._marginNoFocusBorderColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._marginNoFocusBorderColorPicker, "_marginNoFocusBorderColorPicker");
            this._marginNoFocusBorderColorPicker.Name = "_marginNoFocusBorderColorPicker";
            this._marginNoFocusBorderColorPicker.SelectedNamedColor = null;
            // 
            // _marginNoFocusBorderColorLabel
            // 
            resources.ApplyResources(this._marginNoFocusBorderColorLabel, "_marginNoFocusBorderColorLabel");
            this._marginNoFocusBorderColorLabel.Name = "_marginNoFocusBorderColorLabel";
            // 
            // _marginFocusBorderColorPicker
            // 
            this._marginFocusBorderColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._marginFocusBorderColorPicker, "_marginFocusBorderColorPicker");
            this._marginFocusBorderColorPicker.Name = "_marginFocusBorderColorPicker";
            this._marginFocusBorderColorPicker.SelectedNamedColor = null;
            // 
            // _marginFocusBorderColorLabel
            // 
            resources.ApplyResources(this._marginFocusBorderColorLabel, "_marginFocusBorderColorLabel");
            this._marginFocusBorderColorLabel.Name = "_marginFocusBorderColorLabel";
            // 
            // _marginBracketHighlightColorPicker
            // 
            this._marginBracketHighlightColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._marginBracketHighlightColorPicker, "_marginBracketHighlightColorPicker");
            this._marginBracketHighlightColorPicker.Name = "_marginBracketHighlightColorPicker";
            this._marginBracketHighlightColorPicker.SelectedNamedColor = null;
            // 
            // _marginBracketHighlightCheckBox
            // 
            resources.ApplyResources(this._marginBracketHighlightCheckBox, "_marginBracketHighlightCheckBox");
            this._marginBracketHighlightCheckBox.Name = "_marginBracketHighlightCheckBox";
            this._marginBracketHighlightCheckBox.CheckedChanged += new EventHandler(this._marginBracketHighlightCheckBox_CheckedChanged);
            // 
            // _marginHighlightColorPicker
            // 
            this._marginHighlightColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._marginHighlightColorPicker, "_marginHighlightColorPicker");
            this._marginHighlightColorPicker.Name = "_marginHighlightColorPicker";
            this._marginHighlightColorPicker.SelectedNamedColor = null;
            // 
            // _marginHighlightCurrentLineCheckBox
            // 
            resources.ApplyResources(this._marginHighlightCurrentLineCheckBox, "_marginHighlightCurrentLineCheckBox");
            this._marginHighlightCurrentLineCheckBox.Name = "_marginHighlightCurrentLineCheckBox";
            this._marginHighlightCurrentLineCheckBox.CheckedChanged += new EventHandler(this._marginHighlightCurrentLineCheckBox_CheckedChanged);
            // 
            // _marginBackgroundColorPicker
            // 
            this._marginBackgroundColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._marginBackgroundColorPicker, "_marginBackgroundColorPicker");
            this._marginBackgroundColorPicker.Name = "_marginBackgroundColorPicker";
            this._marginBackgroundColorPicker.SelectedNamedColor = null;
            // 
            // _marginBackgroundColorLabel
            // 
            resources.ApplyResources(this._marginBackgroundColorLabel, "_marginBackgroundColorLabel");
            this._marginBackgroundColorLabel.Name = "_marginBackgroundColorLabel";
            // 
            // _marginForegroundColorPicker
            // 
            this._marginForegroundColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._marginForegroundColorPicker, "_marginForegroundColorPicker");
            this._marginForegroundColorPicker.Name = "_marginForegroundColorPicker";
            this._marginForegroundColorPicker.SelectedNamedColor = null;
            // 
            // _marginForegroundColorLabel
            // 
            resources.ApplyResources(this._marginForegroundColorLabel, "_marginForegroundColorLabel");
            this._marginForegroundColorLabel.Name = "_marginForegroundColorLabel";
            // 
            // _marginLineNumbersCheckBox
            // 
            resources.ApplyResources(this._marginLineNumbersCheckBox, "_marginLineNumbersCheckBox");
            this._marginLineNumbersCheckBox.Name = "_marginLineNumbersCheckBox";
            // 
            // _monitoringTabPage
            // 
            this._monitoringTabPage.Controls.Add(this._flowControlSampleLabel2);
            this._monitoringTabPage.Controls.Add(this._flowControlBackgroundColorPicker);
            this._monitoringTabPage.Controls.Add(this._flowControlBackgroundColorLabel);
            this._monitoringTabPage.Controls.Add(this._flowControlForegroundColorPicker);
            this._monitoringTabPage.Controls.Add(this._flowControlForegroundColorLabel);
            this._monitoringTabPage.Controls.Add(this._monitoringSampleLabel2);
            this._monitoringTabPage.Controls.Add(this._monitoringSampleLabel);
            this._monitoringTabPage.Controls.Add(this._stringLengthLabel2);
            this._monitoringTabPage.Controls.Add(this._stringLengthUpDown);
            this._monitoringTabPage.Controls.Add(this._stringLengthLabel);
            this._monitoringTabPage.Controls.Add(this._floatPrecisionLabel2);
            this._monitoringTabPage.Controls.Add(this._floatPrecisionUpDown);
            this._monitoringTabPage.Controls.Add(this._floatPrecisionLabel);
            this._monitoringTabPage.Controls.Add(this._monitoringBackgroundColorPicker);
            this._monitoringTabPage.Controls.Add(this._monitoringBackgroundColorLabel);
            this._monitoringTabPage.Controls.Add(this._monitoringForegroundColorPicker);
            this._monitoringTabPage.Controls.Add(this._monitoringForegroundColorLabel);
            this._monitoringTabPage.Controls.Add(this._enableInlineMonitoringCheckBox);
            this._monitoringTabPage.Controls.Add(this._flowControlSampleLabel);
            resources.ApplyResources(this._monitoringTabPage, "_monitoringTabPage");
            this._monitoringTabPage.Name = "_monitoringTabPage";
            this._monitoringTabPage.UseVisualStyleBackColor = true;
            // 
            // _flowControlSampleLabel2
            // 
            this._flowControlSampleLabel2.BackColor = System.Drawing.Color.White;
            this._flowControlSampleLabel2.BorderStyle = BorderStyle.FixedSingle;
            this._flowControlSampleLabel2.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this._flowControlSampleLabel2, "_flowControlSampleLabel2");
            this._flowControlSampleLabel2.Name = "_flowControlSampleLabel2";
            // 
            // _flowControlBackgroundColorPicker
            // 
            this._flowControlBackgroundColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._flowControlBackgroundColorPicker, "_flowControlBackgroundColorPicker");
            this._flowControlBackgroundColorPicker.Name = "_flowControlBackgroundColorPicker";
            this._flowControlBackgroundColorPicker.SelectedNamedColor = null;
            this._flowControlBackgroundColorPicker.SelectedColorChanged += new EventHandler(this._flowControlBackgroundColorPicker_SelectedColorChanged);
            // 
            // _flowControlBackgroundColorLabel
            // 
            resources.ApplyResources(this._flowControlBackgroundColorLabel, "_flowControlBackgroundColorLabel");
            this._flowControlBackgroundColorLabel.Name = "_flowControlBackgroundColorLabel";
            // 
            // _flowControlForegroundColorPicker
            // 
            this._flowControlForegroundColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._flowControlForegroundColorPicker, "_flowControlForegroundColorPicker");
            this._flowControlForegroundColorPicker.Name = "_flowControlForegroundColorPicker";
            this._flowControlForegroundColorPicker.SelectedNamedColor = null;
            this._flowControlForegroundColorPicker.SelectedColorChanged += new EventHandler(this._flowControlForegroundColorPicker_SelectedColorChanged);
            // 
            // _flowControlForegroundColorLabel
            // 
            resources.ApplyResources(this._flowControlForegroundColorLabel, "_flowControlForegroundColorLabel");
            this._flowControlForegroundColorLabel.Name = "_flowControlForegroundColorLabel";
            // 
            // _monitoringSampleLabel2
            // 
            this._monitoringSampleLabel2.BackColor = System.Drawing.Color.White;
            this._monitoringSampleLabel2.BorderStyle = BorderStyle.FixedSingle;
            this._monitoringSampleLabel2.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this._monitoringSampleLabel2, "_monitoringSampleLabel2");
            this._monitoringSampleLabel2.Name = "_monitoringSampleLabel2";
            // 
            // _monitoringSampleLabel
            // 
            resources.ApplyResources(this._monitoringSampleLabel, "_monitoringSampleLabel");
            this._monitoringSampleLabel.Name = "_monitoringSampleLabel";
            // 
            // _stringLengthLabel2
            // 
            resources.ApplyResources(this._stringLengthLabel2, "_stringLengthLabel2");
            this._stringLengthLabel2.Name = "_stringLengthLabel2";
            // 
            // _stringLengthUpDown
            // 
            resources.ApplyResources(this._stringLengthUpDown, "_stringLengthUpDown");
            this._stringLengthUpDown.Maximum = new decimal(new int[] {
            80,
            0,
            0,
            0});
            this._stringLengthUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._stringLengthUpDown.Name = "_stringLengthUpDown";
            this._stringLengthUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // _stringLengthLabel
            // 
            resources.ApplyResources(this._stringLengthLabel, "_stringLengthLabel");
            this._stringLengthLabel.Name = "_stringLengthLabel";
            // 
            // _floatPrecisionLabel2
            // 
            resources.ApplyResources(this._floatPrecisionLabel2, "_floatPrecisionLabel2");
            this._floatPrecisionLabel2.Name = "_floatPrecisionLabel2";
            // 
            // _floatPrecisionUpDown
            // 
            resources.ApplyResources(this._floatPrecisionUpDown, "_floatPrecisionUpDown");
            this._floatPrecisionUpDown.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this._floatPrecisionUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._floatPrecisionUpDown.Name = "_floatPrecisionUpDown";
            this._floatPrecisionUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // _floatPrecisionLabel
            // 
            resources.ApplyResources(this._floatPrecisionLabel, "_floatPrecisionLabel");
            this._floatPrecisionLabel.Name = "_floatPrecisionLabel";
            // 
            // _monitoringBackgroundColorPicker
            // 
            this._monitoringBackgroundColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._monitoringBackgroundColorPicker, "_monitoringBackgroundColorPicker");
            this._monitoringBackgroundColorPicker.Name = "_monitoringBackgroundColorPicker";
            this._monitoringBackgroundColorPicker.SelectedNamedColor = null;
            this._monitoringBackgroundColorPicker.SelectedColorChanged += new EventHandler(this._monitoringBackgroundColorPicker_SelectedColorChanged);
            // 
            // _monitoringBackgroundColorLabel
            // 
            resources.ApplyResources(this._monitoringBackgroundColorLabel, "_monitoringBackgroundColorLabel");
            this._monitoringBackgroundColorLabel.Name = "_monitoringBackgroundColorLabel";
            // 
            // _monitoringForegroundColorPicker
            // 
            this._monitoringForegroundColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._monitoringForegroundColorPicker, "_monitoringForegroundColorPicker");
            this._monitoringForegroundColorPicker.Name = "_monitoringForegroundColorPicker";
            this._monitoringForegroundColorPicker.SelectedNamedColor = null;
            this._monitoringForegroundColorPicker.SelectedColorChanged += new EventHandler(this._monitoringForegroundColorPicker_SelectedColorChanged);
            // 
            // _monitoringForegroundColorLabel
            // 
            resources.ApplyResources(this._monitoringForegroundColorLabel, "_monitoringForegroundColorLabel");
            this._monitoringForegroundColorLabel.Name = "_monitoringForegroundColorLabel";
            // 
            // _enableInlineMonitoringCheckBox
            // 
            resources.ApplyResources(this._enableInlineMonitoringCheckBox, "_enableInlineMonitoringCheckBox");
            this._enableInlineMonitoringCheckBox.Name = "_enableInlineMonitoringCheckBox";
            this._enableInlineMonitoringCheckBox.CheckedChanged += new EventHandler(this._enableInlineMonitoringCheckBox_CheckedChanged);
            // 
            // _flowControlSampleLabel
            // 
            resources.ApplyResources(this._flowControlSampleLabel, "_flowControlSampleLabel");
            this._flowControlSampleLabel.Name = "_flowControlSampleLabel";
            // 
            // _fontDialog
            // 
            this._fontDialog.ShowColor = true;
            this._fontDialog.ShowEffects = false;
            // 
            // OptionControl
            // 
            this.Controls.Add(this._tabControl);
            resources.ApplyResources(this, "$this");
            this.Name = "OptionControl";
            this._tabControl.ResumeLayout(false);
            this._editingTabPage.ResumeLayout(false);
            ((ISupportInitialize)(this._indentSizeUpDown)).EndInit();
            ((ISupportInitialize)(this._tabSizeUpDown)).EndInit();
            ((ISupportInitialize)(this._maxLineLengthUpDown)).EndInit();
            ((ISupportInitialize)(this._undoCountUpDown)).EndInit();
            this._textAreaTabPage.ResumeLayout(false);
            this._textAreaTabPage.PerformLayout();
            this._marginTabPage.ResumeLayout(false);
            this._marginTabPage.PerformLayout();
            this._monitoringTabPage.ResumeLayout(false);
            this._monitoringTabPage.PerformLayout();
            ((ISupportInitialize)(this._stringLengthUpDown)).EndInit();
            ((ISupportInitialize)(this._floatPrecisionUpDown)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion Windows Form Designer generated code

        #region Private

        #region EventHandlers for UIElements

        /// <summary>
        /// Each wrap and checkbox handler recomputes all enabled states, not just the one for its
        /// own control.
        /// </summary>
        private void _wrapComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateControlStates();
        }

        private void _lineHighlightCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateControlStates();
        }

        private void _bracketHighlightCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateControlStates();
        }

        private void _eolMarkersCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateControlStates();
        }

        private void _wrapGuideCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateControlStates();
        }

        private void _marginHighlightCurrentLineCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateControlStates();
        }

        private void _marginBracketHighlightCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateControlStates();
        }

        /// <summary>
        /// The dialog opens on the stored editor font in regular style. A confirmed choice is
        /// written to OptionsHelper here, not in Save.
        /// </summary>
        private void _fontButton_Click(object sender, EventArgs e)
        {
            string stFontName = OptionsHelper.Font;
            float fFontSize = OptionsHelper.FontSize;
            FontStyle fontStyle = FontStyle.Regular;
            _fontDialog.Font = CombineFont(stFontName, fFontSize, fontStyle);
            // ShowDialog blocks with this control as owner. Any result other than OK leaves
            // everything unchanged.
            if (DialogResult.OK == _fontDialog.ShowDialog(this))
            {
                SplitFont(_fontDialog.Font, out stFontName, out fFontSize, out fontStyle);
                // A font family without a regular style is rejected with an error message naming
                // it, and OptionsHelper keeps its previous font.
                if (!_fontDialog.Font.FontFamily.IsStyleAvailable(FontStyle.Regular))
                {
                    string stText = string.Format(PELTELOR.ElreVia.IECTextEditor.Strings.WrongFont, stFontName);
                    SystemInstances.Engine.MessageService.Error(stText);
                }
                else
                {
                    // Only the name and size are stored; the style picked in the dialog is
                    // dropped, and the button shows the font in regular style.
                    OptionsHelper.Font = stFontName;
                    OptionsHelper.FontSize = fFontSize;
                    _fontButton.Font = this.CombineFont(stFontName, fFontSize, FontStyle.Regular);
                    // The sample labels are sized from the editor font size, so a new size
                    // rebuilds their fonts.
                    this.UpdateMonitoringSample();
                }
            }
        }

        /// <summary>
        /// Works like the editor font button, but the margin font keeps the style chosen in the
        /// dialog.
        /// </summary>
        private void _marginFontButton_Click(object sender, EventArgs e)
        {
            string stFontName = OptionsHelper.MarginFont;
            float fFontSize = OptionsHelper.MarginFontSize;
            FontStyle fontStyle = OptionsHelper.MarginFontStyle;
            _fontDialog.Font = CombineFont(stFontName, fFontSize, fontStyle);
            if (DialogResult.OK == _fontDialog.ShowDialog(this))
            {
                SplitFont(_fontDialog.Font, out stFontName, out fFontSize, out fontStyle);
                if (!_fontDialog.Font.FontFamily.IsStyleAvailable(FontStyle.Regular))
                {
                    string stText = string.Format(PELTELOR.ElreVia.IECTextEditor.Strings.WrongFont, stFontName);
                    SystemInstances.Engine.MessageService.Error(stText);
                }
                else
                {
                    OptionsHelper.MarginFont = stFontName;
                    OptionsHelper.MarginFontSize = fFontSize;
                    OptionsHelper.MarginFontStyle = fontStyle;
                    // The button is given the dialog's own Font object, which already carries the
                    // chosen name, size and style.
                    _marginFontButton.Font = _fontDialog.Font;
                }
            }
        }

        /// <summary>
        /// Turning inline monitoring on or off enables or disables the whole monitoring tab through
        /// UpdateControlStates.
        /// </summary>
        private void _enableInlineMonitoringCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateControlStates();
        }

        /// <summary>
        /// Each of the four monitoring colour pickers repaints both sample labels, so either pair
        /// of colours can be previewed as soon as it changes.
        /// </summary>
        private void _monitoringForegroundColorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            this.UpdateMonitoringSample();
        }

        private void _monitoringBackgroundColorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            this.UpdateMonitoringSample();
        }

        private void _flowControlForegroundColorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            this.UpdateMonitoringSample();
        }

        private void _flowControlBackgroundColorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            this.UpdateMonitoringSample();
        }

        #endregion EventHandlers for UIElements
        #endregion Private

        #endregion Methods
    }
}
