// Part of the stand-in for the platform: the diff engine of the project compare ({7C7CB79F-...}) and its rows,
// which the SFC editor (part 118) creates by GUID to align two element lists.
using System.Collections;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ProjectCompare
{
    /// <summary>One row of a comparison: the left and the right item (null where a side has none) and what differs.</summary>
    public interface IDiffItem
    {
        object LeftItem { get; }

        object RightItem { get; }

        DiffState DiffState { get; }
    }

    public interface IDiffEngine
    {
        IDiffItem[] Compare(IList leftItems, IList rightItems, IDiffComparer comparer, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, bool bOpposeChanges);
    }

    /// <summary>
    /// Aligns two lists by their longest common subsequence (equality by the comparer). Between two equal rows,
    /// with bOpposeChanges the remaining left and right items are set opposite each other as changes, the rest are
    /// deletions or additions; without it all of them are deletions, then additions.
    /// </summary>
    [TypeGuid("{7C7CB79F-1A93-490b-A445-0323F024BFD1}")]
    public class DiffEngine : IDiffEngine
    {
        private class DiffItem : IDiffItem
        {
            public DiffItem(object left, object right, DiffState state)
            {
                LeftItem = left;
                RightItem = right;
                DiffState = state;
            }

            public object LeftItem { get; private set; }

            public object RightItem { get; private set; }

            public DiffState DiffState { get; private set; }
        }

        public IDiffItem[] Compare(IList leftItems, IList rightItems, IDiffComparer comparer, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, bool bOpposeChanges)
        {
            int nLeft = leftItems == null ? 0 : leftItems.Count;
            int nRight = rightItems == null ? 0 : rightItems.Count;
            int[,] anLength = new int[nLeft + 1, nRight + 1];
            for (int i = nLeft - 1; i >= 0; i--)
                for (int j = nRight - 1; j >= 0; j--)
                    anLength[i, j] = comparer.Equals(leftItems[i], rightItems[j], bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties)
                        ? anLength[i + 1, j + 1] + 1 : System.Math.Max(anLength[i + 1, j], anLength[i, j + 1]);

            LList<IDiffItem> liItems = new LList<IDiffItem>();
            int l = 0, r = 0, lGap = 0, rGap = 0;
            while (l < nLeft || r < nRight)
            {
                if (l < nLeft && r < nRight && comparer.Equals(leftItems[l], rightItems[r], bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties)
                    && anLength[l, r] == anLength[l + 1, r + 1] + 1)
                {
                    AddGap(liItems, leftItems, lGap, l, rightItems, rGap, r, bOpposeChanges);
                    liItems.Add(new DiffItem(leftItems[l], rightItems[r], DiffState.Nothing));
                    lGap = ++l;
                    rGap = ++r;
                }
                else if (r >= nRight || (l < nLeft && anLength[l + 1, r] >= anLength[l, r + 1]))
                    l++;
                else
                    r++;
            }
            AddGap(liItems, leftItems, lGap, nLeft, rightItems, rGap, nRight, bOpposeChanges);
            return liItems.ToArray();
        }

        private static void AddGap(LList<IDiffItem> liItems, IList leftItems, int lFrom, int lTo, IList rightItems, int rFrom, int rTo, bool bOpposeChanges)
        {
            if (bOpposeChanges)
            {
                for (; lFrom < lTo && rFrom < rTo; lFrom++, rFrom++)
                    liItems.Add(new DiffItem(leftItems[lFrom], rightItems[rFrom], DiffState.Change));
            }
            for (; lFrom < lTo; lFrom++)
                liItems.Add(new DiffItem(leftItems[lFrom], null, DiffState.Deletion));
            for (; rFrom < rTo; rFrom++)
                liItems.Add(new DiffItem(null, rightItems[rFrom], DiffState.Addition));
        }
    }
}
