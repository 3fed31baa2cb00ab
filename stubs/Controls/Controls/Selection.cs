// Part of the stand-in for the platform: a selection of the syntax editor SynEdControl.
namespace PELTELOR.ElreVia.Controls.Controls
{
    public abstract class Selection
    {
        /// <summary>The first selected offset.</summary>
        public abstract int Start { get; }

        /// <summary>The offset after the last selected character.</summary>
        public abstract int End { get; }

        /// <summary>The buffer of the editor that shows the selection (set when the editor takes it).</summary>
        internal Buffer Buffer { get; set; }

        public int StartLine
        {
            get { return Buffer == null ? 0 : Buffer.FindLineByOffset(Start); }
        }

        public int EndLine
        {
            get { return Buffer == null ? 0 : Buffer.FindLineByOffset(End); }
        }
    }

    /// <summary>The characters between two offsets, given in either order.</summary>
    public class RangeSelection : Selection
    {
        private readonly int _nStart;
        private readonly int _nEnd;

        public RangeSelection(int nStart, int nEnd)
        {
            _nStart = System.Math.Min(nStart, nEnd);
            _nEnd = System.Math.Max(nStart, nEnd);
        }

        public override int Start
        {
            get { return _nStart; }
        }

        public override int End
        {
            get { return _nEnd; }
        }
    }
}
