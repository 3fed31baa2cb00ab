/*
 * Status bar field that shows whether the focused editor control is in insert or overwrite mode,
 * with both labels read once from resources in the static constructor. Text and Visible both look
 * up the focused control on every read, so the field hides itself and returns empty text when no
 * such editor has focus.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TextEditorBase.Properties;

namespace PELTELOR.ElreVia.TextEditorBase {
    [TypeGuid("{189E356F-9A56-4e92-BC41-BCC25A7D378E}")]
    public class InsertModeStatusField : ITextStatusField {
        /// <summary>
        /// A single command instance is shared by every field and returned for double-clicks.
        /// </summary>
        static InsertModeStatusField() {
            DOUBLECLICK_COMMAND = new ToggleInsertModeCommand();
            
            INS = Resources.InsertModeStatusField_Insert;
            OVR = Resources.InsertModeStatusField_Overwrite;
        }

        #region IStatusField Members
        public string Text {
            get {
                object editor = Common.FocusedSynEdControl;
                if(editor == null) return string.Empty;
                if(!Common.SynEdControl_GetOverwrite(editor)) 
                    return INS;
                return OVR;
            }
        }

        /// <summary>
        /// Fixed width, independent of the label text.
        /// </summary>
        public int Width {
            get { return 32; }
        }

        public ICommand DoubleClickCommand {
            get { return DOUBLECLICK_COMMAND; }
        }
        #endregion
        
        #region ITextStatusField Members
        public Color BackColor {
            get { return Color.Transparent; }
        }
        
        public Color ForeColor {
            get { return SystemColors.ControlText; }
        }
        
        public bool Visible {
            get { return Common.FocusedSynEdControl != null; }
        }
        #endregion

        private static readonly string INS;
        private static readonly string OVR;
        private static readonly ICommand DOUBLECLICK_COMMAND;
    }
}
