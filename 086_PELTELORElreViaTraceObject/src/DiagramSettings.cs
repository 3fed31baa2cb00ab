/*
 * Holds the diagram's two background colours, a normal one (BgColor) and a second one
 * (BgColorSel). Both are stored as ARGB integers. The constructor and the properties convert to
 * and from Color with ToArgb and FromArgb. CreateDefault gives white and beige.
 */
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.TraceObject
{
	/// <summary>
	/// This class holds the background colors of the trace diagram
	/// </summary>
	[StorageVersion("3.4.3.0")]
	[TypeGuid("{61889F9A-966B-4cce-8523-BDFA9A5AB097}")]
	public class DiagramSettings : GenericObject2, IDiagramSettings
	{
        // private members
        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("Col")]
        [StorageVersion("3.4.3.0")]
        private int m_iCol;
        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("ColSel")]
        [StorageVersion("3.4.3.0")]
        private int m_iColSel;

		#region constructors
		/// <summary>
		/// Leaves both integers at 0. FromArgb reads 0 as fully transparent black, not white.
		/// </summary>
		public DiagramSettings()
		{
		} // constructor

        public DiagramSettings(Color col, Color colSel)
        {
            m_iCol = col.ToArgb();
            m_iColSel = colSel.ToArgb();
        } // constructor

        #endregion
        #region properties

        public Color BgColor
        {
            get { return Color.FromArgb(m_iCol); }
            set { m_iCol = value.ToArgb(); }
        }

        /// <summary>
        /// Like BgColor, a named colour set here reads back as an unnamed Color with the same ARGB
        /// value.
        /// </summary>
        public Color BgColorSel
        {
            get { return Color.FromArgb(m_iColSel); }
            set { m_iColSel = value.ToArgb(); }
        }

        #endregion
        #region static methods

        public static DiagramSettings CreateDefault()
        {
            return new DiagramSettings(Color.White, Color.Beige);
        }

		#endregion
	}
}
