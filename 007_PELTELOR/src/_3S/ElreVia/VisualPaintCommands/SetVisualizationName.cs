using System.Text;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    /// <summary>
    /// Command for setting the name of a visualization
    /// </summary>
    public class SetVisualizationName :
        CommandBase
    {
        #region attributes
        string m_stVisualizationName;
        #endregion

        /// <summary>
        /// default constructor
        /// </summary>
        public SetVisualizationName()
        {
        }

        /// <summary>
        /// constructor initialising this command from an ReadHelper object
        /// </summary>
        /// <param name="rh">reader which is used to parse the data</param>
        public SetVisualizationName(ReadHelper rh)
        {
            // The name is read behind a 16-bit length prefix and decoded with the system's default
            // ANSI code page.
            ushort usSize = rh.ReadWord();
            Encoding encoding = Encoding.Default;
            m_stVisualizationName = rh.ReadString(usSize, encoding);
        }

        #region IVisualPaintCommand Members
        /// <include file="Includes/IVisualPaintCommand.xml" path="IVisualPaintCommand_doc/Execute/*" />
        public override void Execute(Graphics g, IVisualEditorRenderer rend)
        {
            // The renderer must implement IOnlineEditorRenderer2, because this direct cast throws
            // InvalidCastException otherwise.
            IOnlineEditorRenderer2 rend2 = (IOnlineEditorRenderer2)rend;
            if (rend2.Control != null)
            {
                // If the control does not implement IVisualEditor2, the name is silently not
                // applied.
                IVisualEditor2 ctrl = rend2.Control as IVisualEditor2;
                if (ctrl != null)
                {
                    // set new visualization name
                    ctrl.VisualizationName = m_stVisualizationName;
                }
            }
        }
        #endregion

        /// <summary>
        /// new property for getting the name of the visualization
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Always)]
        protected string VisualizationName
        {
            get
            {
                return m_stVisualizationName;
            }
            set
            {
                m_stVisualizationName = value;
            }
        }

        /// <summary>
        /// returns the command as a string for debugging purposes
        /// </summary>
        /// <returns>command as string</returns>
        public override string ToString()
        {
            return string.Format("SetVisualizationName:\nVisualizationName: {0}", m_stVisualizationName);
        }
    }
}
