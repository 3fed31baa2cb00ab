/*
 * Handles arrow-key navigation for this text cell. Left returns the cell of the element that
 * ItemId names. Up and Down move to the predecessor or successor, and with the alternative flag
 * they first use the element found by FindParent. Right and any other direction give null.
 */
#region

using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.SFCObject;

#endregion

namespace PELTELOR.ElreVia.SFCEditor
{
    public class SFCLeftFatherTextCell : SFCTextCell
    {
        public SFCLeftFatherTextCell(SFCGfxAdapter adapter) : base(adapter)
        {
        }

        public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
        {
            switch (direction)
            {
                case GfxDirection.Left:
                    ISFCElement item = Adapter.Implementation.GetElement(this.ItemId);
                    return Adapter.GetCell(item.Id);
                case GfxDirection.Down:
                    ISFCItem first = this.Item;
                    // With the alternative flag, Down starts from the parent found by FindParent
                    // when there is one, so the move leaves the enclosing element. Without a
                    // parent it uses this item's successor as in the plain case.
                    if (bAlternative)
                    {
                        ISFCElement largest = FindParent(Item);
                        if (largest != null)
                            first = largest;
                    }
                    ISFCElement succ = FindSuccessor(first);
                    if (succ != null)
                        return Adapter.GetCell(succ.Id);
                    break;
                case GfxDirection.Up:
                    // With the flag, Up goes to that parent itself; without it, Up goes to the
                    // predecessor. Either way the result is null when nothing is found.
                    if (bAlternative)
                    {
                        ISFCElement largest = FindParent(Item);
                        if (largest != null)
                            return Adapter.GetCell(largest.Id);
                    }
                    else
                    {
                        ISFCElement pred = FindPredecessor(Item);
                        if (pred != null)
                            return Adapter.GetCell(pred.Id);
                    }
                    break;
            }
            return null;
        }
    }
}
