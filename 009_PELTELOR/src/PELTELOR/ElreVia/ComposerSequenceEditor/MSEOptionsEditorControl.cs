/*
 * Edits the sequence editor's display options, which are held as static properties of
 * MSEConstantOptions. The constructor copies the current values into checkboxes, color pickers,
 * text boxes and font buttons. Each event handler then writes one control's value straight back.
 * Tile sizes are committed when their text box loses focus and only within fixed ranges. Both
 * fonts are picked through a single shared FontDialog and capped at 36 points.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    [AssociatedOnlineHelpTopic("ELREVIA.chm::/ac_sequenceeditor_options.htm")]
    public partial class MSEOptionsEditorControl : UserControl
    {
        #region Constructor

        public MSEOptionsEditorControl()
        {
            // Must run first, because it creates the controls and wires their handlers. Setting
            // Checked afterwards may raise CheckedChanged, which writes the same value back with
            // no net change.
            InitializeComponent();

            m_checkShowRef.Checked = MSEConstantOptions.ShowReferences;
            m_checkShowPar.Checked = MSEConstantOptions.ShowParameters;
            m_checkShowIO.Checked = MSEConstantOptions.ShowIOMapping;
            m_checkShowCom.Checked = MSEConstantOptions.ShowComment;
            m_checkShowInstName.Checked = MSEConstantOptions.ShowInstanceName;
            m_checkShowOnlineVars.Checked = MSEConstantOptions.ShowOnlineWatchVars;

            // The numbers are shown as text and are parsed back to int only in the Leave handlers.
            m_textStepWidth.Text = MSEConstantOptions.TileWidth.ToString();
            m_textStepSpaceV.Text = MSEConstantOptions.TileVSpace.ToString();

            m_colorStdCon.Color = MSEConstantOptions.ColorConnectionLine;
            m_colorACon.Color = MSEConstantOptions.ColorAConnectionLine;
            m_colorBCon.Color = MSEConstantOptions.ColorBConnectionLine;
            m_colorText.Color = MSEConstantOptions.ColorText;
            m_colorParams.Color = MSEConstantOptions.ColorParameter;
            m_colorRefs.Color = MSEConstantOptions.ColorReference;
            m_colorIOs.Color = MSEConstantOptions.ColorIOMapping;

            // Each font button is drawn in the font it stands for, which gives a preview of the
            // current choice.
            m_ButtonFontText.Font = MSEConstantOptions.FontText;
            m_ButtonFontComments.Font = MSEConstantOptions.FontComment;
        }

        #endregion

        #region Event-Handler

        /// <summary>
        /// Handles the references checkbox. Like the other checkbox handlers, it applies the option
        /// on every toggle, with no separate confirm step.
        /// </summary>
        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            MSEConstantOptions.ShowReferences = m_checkShowRef.Checked;
        } // end of private void checkBox2_CheckedChanged(object sender, EventArgs e)

        private void m_checkShowPar_CheckedChanged(object sender, EventArgs e)
        {
            MSEConstantOptions.ShowParameters = m_checkShowPar.Checked;
        } // end of private void m_checkShowPar_CheckedChanged(object sender, EventArgs e)

        private void m_checkShowIO_CheckedChanged(object sender, EventArgs e)
        {
            MSEConstantOptions.ShowIOMapping = m_checkShowIO.Checked;
        } // end of private void m_checkShowIO_CheckedChanged(object sender, EventArgs e)

        private void m_checkShowCom_CheckedChanged(object sender, EventArgs e)
        {
            MSEConstantOptions.ShowComment = m_checkShowCom.Checked;
        } // end of private void m_checkShowCom_CheckedChanged(object sender, EventArgs e)

        private void m_checkInstName_CheckedChanged(object sender, EventArgs e)
        {
            MSEConstantOptions.ShowInstanceName = m_checkShowInstName.Checked;
        } // end of private void m_checkInstName_CheckedChanged(object sender, EventArgs e)

        /// <summary>
        /// The color handlers follow one pattern: each copies its picker's color into the matching
        /// option whenever the picker's selection changes.
        /// </summary>
        private void m_colorStdCon_ColorChanged(object sender, EventArgs e)
        {
            MSEConstantOptions.ColorConnectionLine = m_colorStdCon.Color;
        } // end of private void m_colorStdCon_ColorChanged(object sender, EventArgs e)

        private void m_colorACon_ColorChanged(object sender, EventArgs e)
        {
            MSEConstantOptions.ColorAConnectionLine = m_colorACon.Color;
        } // end of private void m_colorACon_ColorChanged(object sender, EventArgs e)

        private void m_colorBCon_ColorChanged(object sender, EventArgs e)
        {
            MSEConstantOptions.ColorBConnectionLine = m_colorBCon.Color;
        } // end of private void m_colorBCon_ColorChanged(object sender, EventArgs e)

        private void m_colorText_ColorChanged(object sender, EventArgs e)
        {
            MSEConstantOptions.ColorText = m_colorText.Color;
        } // end of private void m_colorText_ColorChanged(object sender, EventArgs e)

        private void m_colorParams_ColorChanged(object sender, EventArgs e)
        {
            MSEConstantOptions.ColorParameter = m_colorParams.Color;
        } // end of private void m_colorParams_ColorChanged(object sender, EventArgs e)

        private void m_colorRefs_ColorChanged(object sender, EventArgs e)
        {
            MSEConstantOptions.ColorReference = m_colorRefs.Color;
        } // end of private void m_colorRefs_ColorChanged(object sender, EventArgs e)

        private void m_colorIOs_ColorChanged(object sender, EventArgs e)
        {
            MSEConstantOptions.ColorIOMapping = m_colorIOs.Color;
        } // end of private void m_colorIOs_ColorChanged(object sender, EventArgs e)

        /// <summary>
        /// The dialog flags are reset on every call because the comment-font button uses the same
        /// dialog. The dialog is seeded with the current font. On OK, a font of 36 points or less
        /// is stored and shown on the button. A larger size, such as 48, raises a warning and
        /// changes nothing. Cancel also changes nothing.
        /// </summary>
        private void m_FontText_Click(object sender, EventArgs e)
        {
            m_FontDialog.ShowApply = false;
            m_FontDialog.ShowColor = false;
            m_FontDialog.ShowEffects = false;
            m_FontDialog.Font = MSEConstantOptions.FontText;
            DialogResult res = m_FontDialog.ShowDialog();
            if (res == DialogResult.OK)
            {
                if (m_FontDialog.Font.Size <= 36f)
                {
                    MSEConstantOptions.FontText = m_FontDialog.Font;
                    m_ButtonFontText.Font = m_FontDialog.Font;
                }
                else
                {
                    SystemInstances.Engine.MessageService.Warning(MSEStrings.Msg_FontToBig);
                }
            }
        } // end of private void m_FontText_Click(object sender, EventArgs e)

        /// <summary>
        /// Same flow as the text font, but it reads and writes FontComment and the comment button.
        /// </summary>
        private void m_ButtonFontComments_Click(object sender, EventArgs e)
        {
            m_FontDialog.ShowApply = false;
            m_FontDialog.ShowColor = false;
            m_FontDialog.ShowEffects = false;
            m_FontDialog.Font = MSEConstantOptions.FontComment;
            DialogResult res = m_FontDialog.ShowDialog();
            if (res == DialogResult.OK)
            {
                if (m_FontDialog.Font.Size <= 36f)
                {
                    MSEConstantOptions.FontComment = m_FontDialog.Font;
                    m_ButtonFontComments.Font = m_FontDialog.Font;
                }
                else
                {
                    SystemInstances.Engine.MessageService.Warning(MSEStrings.Msg_FontToBig);
                }
            }
        } // end of private void m_ButtonFontComments_Click(object sender, EventArgs e)

        /// <summary>
        /// Runs when focus leaves the box. Text that is not a valid int is ignored: the option
        /// keeps its old value and the text stays as typed. A valid value from 25 to 500 is stored.
        /// For example, with 120 stored, entering 600 raises a warning and resets the text to
        /// "120".
        /// </summary>
        private void m_textStepWidth_Leave(object sender, EventArgs e)
        {
            if (TypeDescriptor.GetConverter(typeof(int)).IsValid(m_textStepWidth.Text))
            {
                int i = (int)TypeDescriptor.GetConverter(typeof(int)).ConvertFromString(m_textStepWidth.Text);
                if (25 <= i && i <= 500)
                    MSEConstantOptions.TileWidth = i;
                else
                {
                    SystemInstances.Engine.MessageService.Warning(MSEStrings.Msg_WidthToBig);
                    m_textStepWidth.Text = MSEConstantOptions.TileWidth.ToString();
                }
            }
        } // end of private void m_textStepWidth_Leave(object sender, EventArgs e)

        /// <summary>
        /// Same rule with the range 10 to 100. For example, entering 5 raises a warning and puts
        /// the current spacing back into the box.
        /// </summary>
        private void m_textStepSpaceV_Leave(object sender, EventArgs e)
        {
            if (TypeDescriptor.GetConverter(typeof(int)).IsValid(m_textStepSpaceV.Text))
            {
                int i = (int)TypeDescriptor.GetConverter(typeof(int)).ConvertFromString(m_textStepSpaceV.Text);
                if (10 <= i && i <= 100)
                    MSEConstantOptions.TileVSpace = i;
                else
                {
                    SystemInstances.Engine.MessageService.Warning(MSEStrings.Msg_VSpaceToBig);
                    m_textStepSpaceV.Text = MSEConstantOptions.TileVSpace.ToString();
                }
            }
        } // end of private void m_textStepSpaceV_Leave(object sender, EventArgs e)

        /// <summary>
        /// Applies the online watch variable option on every toggle, like the other checkboxes.
        /// </summary>
        private void m_checkShowOnlineVars_CheckedChanged(object sender, EventArgs e)
        {
            MSEConstantOptions.ShowOnlineWatchVars = m_checkShowOnlineVars.Checked;
        } // end of private void m_checkShowOnlineVars_CheckedChanged(object sender, EventArgs e)

        #endregion
    }
}
