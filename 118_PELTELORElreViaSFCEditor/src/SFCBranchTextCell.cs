/*
 * Handles keyboard navigation for a branch's text cell. GetNeighborCell takes an arrow direction
 * and an alternative flag and picks the cell to focus next. It resolves model elements through the
 * adapter's implementation and turns each element id back into a cell through the adapter. A null
 * result means there is no move in that direction, which is always the case for Left.
 */
#region

using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.SFCObject;

#endregion

namespace PELTELOR.ElreVia.SFCEditor
{
    public class SFCBranchTextCell : SFCTextCell
    {
        public SFCBranchTextCell(SFCGfxAdapter adapter) : base(adapter)
        {
        }

        public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
        {
            switch (direction)
            {
                case GfxDirection.Right:
                    // Right moves to the cell of the element named by IdParent. The parent is
                    // looked up before the flag is checked, and with the alternative flag the case
                    // falls through to null.
                    ISFCElement parent = Adapter.Implementation.GetElement(Item.IdParent);
                    if (!bAlternative)
                    {
                        return Adapter.GetCell(parent.Id);
                    }
                    break;

                case GfxDirection.Up:
                    ISFCElement pred = FindPredecessor(Item);
                    if (pred != null)
                    {
                        return Adapter.GetCell(pred.Id);
                    }
                    break;

                case GfxDirection.Down:
                    // With the alternative flag, Down skips past the whole branch to its
                    // successor. Otherwise it enters the branch at the first element of segment 0,
                    // and a branch with no segments or an empty first segment yields null.
                    ISFCBranch branch = Adapter.Implementation.GetElement(this.ItemId) as ISFCBranch;
                    if (branch != null)
                    {
                        if (bAlternative)
                        {
                            ISFCElement final = FindSuccessor((ISFCItem)branch);
                            if (final != null)
                            {
                                return Adapter.GetCell((final.Id));
                            }
                        }
                        else
                        {
                            if (branch.SegmentCount > 0)
                            {
                                ISFCSegment segment = branch.GetSegment(0);
                                if (segment.Count > 0)
                                {
                                    ISFCElement step = segment.GetElement(0);
                                    return Adapter.GetCell((step.Id));
                                }
                            }
                        }
                    }
                    break;

                case GfxDirection.Left:
                default:
                    break;
            }

            return null;
        }
    }
}
