/*
 * A modal dialog for editing a ColorFontView's font name, style, size and color, limited to the
 * fonts listed by an IVisualTargetFonts. Setting ColorFontView clones the value and calls
 * ChangeSelection(INIT). That fills the font list once, then fills the size and style lists from
 * the chosen font's pipe-separated strings and preselects the current values. SelectFont then
 * builds a Font into the clone and shows it in the preview box. List-selection events re-run
 * ChangeSelection unless _bInInit is set, and color changes go straight into the clone, which the
 * getter returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms.Design;

using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.PropertyView
{
	#region TargetFontDialog
	public class TargetFontDialog : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.ListBox _lbvFont;
        private System.Windows.Forms.Label _lbFont;
        private System.Windows.Forms.Label _lbFontStyle;
        private System.Windows.Forms.ListBox _lbvFontStyle;
        private System.Windows.Forms.Label _lbFontSize;
        private System.Windows.Forms.ListBox _lbvFontSize;
        private System.Windows.Forms.GroupBox _gbExample;
        private System.Windows.Forms.TextBox _tbExample;
        private string _stExample = "AaBbYyZz";
        private PELTELOR.ElreVia.Controls.Controls.ColorPicker _colorPicker;
        private System.Windows.Forms.GroupBox _gbColor;
        private ColorFontView _colorFont;
        private IVisualTargetFonts _fonts;
        /// <summary>
        /// While true, the three list handlers return at once, so refilling or preselecting lists
        /// in code does not re-enter ChangeSelection.
        /// </summary>
        private bool _bInInit;
		public  static readonly int INIT = 0; // 現在選択中のフォントの “サイズ”と“スタイル” のリストをセットする
        public static readonly int   FONT_LIST = 1; // フォントが選択されたときのイベント
        public static readonly int   FONT_STYLE_LIST = 2; // スタイルが選択されたときのイベント
        public static readonly int   FONT_SIZE_LIST = 3; // サイズが選択されたときのイベント
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// ColorFontView must be set before the dialog is used, since the selection code reads
        /// _colorFont.
        /// </summary>
        public TargetFontDialog(IVisualTargetFonts fonts, Color[] colors)
		{
            _fonts = fonts;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // A null or empty array keeps the picker's own palette.
            if (colors != null && colors.Length > 0)
            {
                _colorPicker.Colors = colors;
            }
            _tbExample.Text = _stExample;
            // Caps the preview height at 35 pixels so a large sample font cannot enlarge the box.
            _tbExample.MaximumSize = new System.Drawing.Size(_tbExample.Width, 35);
            // ChangeSelection fills the font list only while it is empty, so the first INIT call
            // populates it.
            _lbvFont.Items.Clear();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

        /// <summary>
        /// Designer code: texts and layout come from the resources. OK and Cancel close the dialog
        /// through DialogResult and double as the Accept and Cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TargetFontDialog));
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._lbvFont = new System.Windows.Forms.ListBox();
            this._lbFont = new System.Windows.Forms.Label();
            this._lbFontStyle = new System.Windows.Forms.Label();
            this._lbvFontStyle = new System.Windows.Forms.ListBox();
            this._lbFontSize = new System.Windows.Forms.Label();
            this._lbvFontSize = new System.Windows.Forms.ListBox();
            this._gbExample = new System.Windows.Forms.GroupBox();
            this._tbExample = new System.Windows.Forms.TextBox();
            this._gbColor = new System.Windows.Forms.GroupBox();
            this._colorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._gbExample.SuspendLayout();
            this._gbColor.SuspendLayout();
            this.SuspendLayout();
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Name = "_okButton";
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            // 
            // _lbvFont
            // 
            resources.ApplyResources(this._lbvFont, "_lbvFont");
            this._lbvFont.Name = "_lbvFont";
            this._lbvFont.SelectedIndexChanged += new System.EventHandler(this._lbvFont_SelectedIndexChanged);
            // 
            // _lbFont
            // 
            resources.ApplyResources(this._lbFont, "_lbFont");
            this._lbFont.Name = "_lbFont";
            // 
            // _lbFontStyle
            // 
            resources.ApplyResources(this._lbFontStyle, "_lbFontStyle");
            this._lbFontStyle.Name = "_lbFontStyle";
            // 
            // _lbvFontStyle
            // 
            resources.ApplyResources(this._lbvFontStyle, "_lbvFontStyle");
            this._lbvFontStyle.Name = "_lbvFontStyle";
            this._lbvFontStyle.SelectedIndexChanged += new System.EventHandler(this._lbvFontStyle_SelectedIndexChanged);
            // 
            // _lbFontSize
            // 
            resources.ApplyResources(this._lbFontSize, "_lbFontSize");
            this._lbFontSize.Name = "_lbFontSize";
            // 
            // _lbvFontSize
            // 
            resources.ApplyResources(this._lbvFontSize, "_lbvFontSize");
            this._lbvFontSize.Name = "_lbvFontSize";
            this._lbvFontSize.SelectedIndexChanged += new System.EventHandler(this._lbvFontSize_SelectedIndexChanged);
            // 
            // _gbExample
            // 
            this._gbExample.Controls.Add(this._tbExample);
            resources.ApplyResources(this._gbExample, "_gbExample");
            this._gbExample.Name = "_gbExample";
            this._gbExample.TabStop = false;
            // 
            // _tbExample
            // 
            resources.ApplyResources(this._tbExample, "_tbExample");
            this._tbExample.Name = "_tbExample";
            // 
            // _gbColor
            // 
            this._gbColor.Controls.Add(this._colorPicker);
            resources.ApplyResources(this._gbColor, "_gbColor");
            this._gbColor.Name = "_gbColor";
            this._gbColor.TabStop = false;
            // 
            // _colorPicker
            // 
            this._colorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._colorPicker, "_colorPicker");
            this._colorPicker.Name = "_colorPicker";
            this._colorPicker.SelectedColorChanged += new System.EventHandler(this._colorPicker_SelectedColorChanged);
            // 
            // TargetFontDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._gbColor);
            this.Controls.Add(this._gbExample);
            this.Controls.Add(this._lbFontSize);
            this.Controls.Add(this._lbvFontSize);
            this.Controls.Add(this._lbFontStyle);
            this.Controls.Add(this._lbvFontStyle);
            this.Controls.Add(this._lbFont);
            this.Controls.Add(this._lbvFont);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TargetFontDialog";
            this.ShowInTaskbar = false;
            this._gbExample.ResumeLayout(false);
            this._gbExample.PerformLayout();
            this._gbColor.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// INIT and FONT_LIST refill the size and style lists for the selected font.
        /// FONT_STYLE_LIST and FONT_SIZE_LIST only recheck the OK button and rebuild the preview.
        /// </summary>
        private void ChangeSelection(int nType)
        {
            if (nType == FONT_LIST || nType == INIT)
            {
                if (_lbvFont.Items.Count == 0)
                {
                    
                    foreach (IVisualTargetFont font in _fonts.TargetFonts)
                    {
                        _lbvFont.Items.Add(font.FontName);
                        if (font.FontName.Equals(_colorFont.FontName))
                        {
                            // Preselects the entry whose name matches the current font; with
                            // duplicate names the last match wins.
                            _lbvFont.SelectedIndex = _lbvFont.Items.Count - 1;
                        }

                    }
                }
                if (_lbvFont.SelectedIndex >= 0)
                {
                    // The list was filled in TargetFonts order and never reordered, so the list
                    // index also indexes TargetFonts.
                    IVisualTargetFont selectedFont = _fonts.TargetFonts[_lbvFont.SelectedIndex];
                    // The previous flag is saved and restored because this runs both from the
                    // setter (already true) and from a user event (false).
                    bool bPrevInInit = _bInInit;
                    _bInInit = true;
                    // _colorFont.Font still holds the previous choice, so changing the font name
                    // keeps the size and style when the new font offers them.
                    FillSizes(selectedFont.Sizes, true);
                    FillStyles(selectedFont.Styles, true);
                    _bInInit = bPrevInInit;
                }
            }
            // OK is enabled only when all three lists have a selection.
            if (_lbvFont.SelectedIndex >= 0 && 
                _lbvFontStyle.SelectedIndex >= 0 &&
                _lbvFontSize.SelectedIndex >= 0)
            {
                _okButton.Enabled = true;
            }
            else
            {
                _okButton.Enabled = false;
            }
            SelectFont();
        }

        /// <summary>
        /// Maps the localized display text back to a FontStyle by case-insensitive comparison; any
        /// other text, or no selection, gives Regular.
        /// </summary>
        private FontStyle GetFontStyle()
        {
            FontStyle style = FontStyle.Regular;

            if (_lbvFontStyle.SelectedItem != null)
            {
                string stStyle = _lbvFontStyle.SelectedItem.ToString();
                if (String.Compare(stStyle, Strings.GetString("font_bold"), true) == 0)
                {
                    style = FontStyle.Bold;
                }
                else if (String.Compare(stStyle, Strings.GetString("font_italic"), true) == 0)
                {
                    style = FontStyle.Italic;
                }
                else if (String.Compare(stStyle, Strings.GetString("font_bold_italic"), true) == 0)
                {
                    style = FontStyle.Bold | FontStyle.Italic;
                }
            }
            return style;
        }

        private void SelectFont()
        {
            // Defaults to 10 points when no size is selected or the text does not parse.
            float fSize = 10;

            if (_lbvFontSize.SelectedItem != null)
            {
                try
                {
                    fSize = float.Parse(_lbvFontSize.SelectedItem.ToString());
                }
                catch
                {
                }
            }

            string stFont = "Arial";
            if (_lbvFont.SelectedItem != null)
            {
                stFont = _lbvFont.SelectedItem.ToString();
            }

            // If no target font matches, FontName and WindowsFontName keep their previous values.
            foreach (IVisualTargetFont font in _fonts.TargetFonts)
            {
                if (font.FontName.Equals(stFont))
                {
                    _colorFont.FontName = font.FontName;
                    _colorFont.WindowsFontName = font.WindowsMatchingFontName;
                    break;
                }
            }
            // Prefers the matching Windows font name, so the preview uses a font installed on this
            // system; otherwise it uses the target name itself.
            if (!String.IsNullOrEmpty(_colorFont.WindowsFontName))
            {
                _colorFont.Font = new Font(_colorFont.WindowsFontName, fSize, GetFontStyle());
            }
            else
            {
                _colorFont.Font = new Font(_colorFont.FontName, fSize, GetFontStyle());
            }
            _tbExample.Font = _colorFont.Font;
        }

        /// <summary>
        /// Sizes are matched as text: a 10-point font gives "10", which selects the token "10" but
        /// not "10.0".
        /// </summary>
        private void FillSizes(string stSizes, bool bInit)
        {
            // Clearing the list can raise SelectedIndexChanged; callers set _bInInit first so that
            // does not recurse.
            string[] sizes = stSizes.Split('|');
            _lbvFontSize.Items.Clear();

            string stSize = _colorFont.Font.Size.ToString();

            foreach (string size in sizes)
            {
                _lbvFontSize.Items.Add(size);
                if (bInit && String.Compare(size, stSize, true) == 0)
                {
                    _lbvFontSize.SelectedIndex = _lbvFontSize.Items.Count - 1;
                }
            }
        }

        private void FillStyles(string stStyles, bool bInit)
        {
            string[] styles = stStyles.Split('|');
            _lbvFontStyle.Items.Clear();

            string stStyle = String.Empty;
            if (bInit)
            {
                // Turns the FontStyle name into the token format: Bold|Italic prints as "Bold,
                // Italic", becomes "Bold Italic", then "Bold_Italic", which matches a token
                // "bold_italic" case-insensitively.
                stStyle = _colorFont.Font.Style.ToString();
                stStyle = stStyle.Replace(",", "");
                stStyle = stStyle.Replace(" ", "_");
            }
            
            foreach (string style in styles)
            {
                // The raw token is used for matching, and the "font_"-prefixed lookup gives the
                // text shown and later read by GetFontStyle.
                string stTxt = Strings.GetString("font_" + style);
                _lbvFontStyle.Items.Add(stTxt);
                if (bInit && String.Compare(style, stStyle, true) == 0)
                {
                    _lbvFontStyle.SelectedIndex = _lbvFontStyle.Items.Count - 1;
                }
            }
        }

        public ColorFontView ColorFontView
        {
            get
            {
                return _colorFont;
            }
            set
            {
                // The dialog edits and returns this clone, so callers read the result through the
                // getter.
                _colorFont = (ColorFontView)value.Clone();
                _bInInit = true;
                ChangeSelection(INIT);
                // Set while _bInInit is still true, along with the list selections.
                _colorPicker.Color = _colorFont.Color;
                _bInInit = false;
            }
        }

        /// <summary>
        /// User selections are handled only outside initialization.
        /// </summary>
        private void _lbvFont_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (_bInInit)
            {
                return;
            }
            ChangeSelection(FONT_LIST);
        }

        private void _lbvFontStyle_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (_bInInit)
            {
                return;
            }
            ChangeSelection(FONT_STYLE_LIST);
        }

        private void _lbvFontSize_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (_bInInit)
            {
                return;
            }
            ChangeSelection(FONT_SIZE_LIST);
        }

        /// <summary>
        /// Color changes are written at once without the _bInInit check; before ColorFontView is
        /// set they are ignored.
        /// </summary>
        private void _colorPicker_SelectedColorChanged(object sender, System.EventArgs e)
        {
            if (_colorFont != null)
            {
                _colorFont.Color = _colorPicker.Color;
            }
        }
	}
	#endregion
}
