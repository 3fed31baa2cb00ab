/*
 * Holds a token's position (start offset, line, column and length), which is set once in the
 * constructor and never changes. PH.RangePos builds one of these to span several tokens.
 */
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core.LanguageModel;

using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    public class TokPos : ITokPos
    {
        private int m_iStartOffset;
        private int m_iLine;
        private int m_iCol;
        private int m_iLen;

        /// <summary>
        /// When built by a range, the length runs from the first token's start to the end of the
        /// last token. Offsets 10 (length 3) and 20 (length 4) give length 14.
        /// </summary>
        public TokPos(int iStartOffset, int iLine, int iCol, int iLen)
        {
            this.m_iStartOffset = iStartOffset;
            this.m_iLine = iLine;
            this.m_iCol = iCol;
            this.m_iLen = iLen;
        }

        public int StartOffset
        {
            get { return m_iStartOffset; }
        }

        public int Line
        {
            get { return m_iLine; }
        }

        public int Column
        {
            get { return m_iCol; }
        }

        public int Length
        {
            get { return m_iLen; }
        }
    }
}
