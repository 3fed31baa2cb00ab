// Part of the stand-in for the platform: what editor views offer besides IEditorView: positions in
// order, multi-selection (SourceRange), notice of being shown or hidden, breakpoint positions and a
// movable splitter between their panes.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IEditorPositionComparer
    {
        /// <summary>Less than 0, 0 or greater than 0 as the first position comes before, at or after the second.</summary>
        int ComparePositions(long nPosition1, long nPosition2);
    }

    public struct SourceRange
    {
        public SourceRange(long lPosition, int nLength)
        {
            Position = lPosition;
            Length = nLength;
        }

        public long Position { get; }

        public int Length { get; }
    }

    public interface ISupportsMultiSelection
    {
        IEnumerable<SourceRange> GetSelection();

        void Select(IEnumerable<SourceRange> selection);
    }

    public interface INotifyOnVisibilityChanged
    {
        void OnVisibilityChanged(bool bVisible);

        void EnableVisibilityChangeNotification();
    }

    public interface IHasModifiableBreakpoints
    {
        long ModifyPositionForBreakpoint(long nPosition);

        void SelectPositionForBreakpoint(long nPosition, int nLength);
    }

    public enum MovableSplitterPosition
    {
        Normal,
        Panel1Minimized,
        Panel2Minimized,

        Panel1Min = Panel1Minimized,
        Panel2Min = Panel2Minimized
    }

    public interface IViewHasMovableSplitter
    {
        MovableSplitterPosition MovableSplitterPosition { get; set; }
    }
}
