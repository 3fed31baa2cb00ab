/*
 * Handles arrow-key navigation for a macro's text cell. Plain Up goes to the macro's own cell, and
 * Up with the alternative flag goes to its predecessor. Down goes to the successor of this cell's
 * item. Left, Right and any other direction give null.
 */
#region

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.SFCObject;

#endregion

namespace PELTELOR.ElreVia.SFCEditor
{
    public class SFCMacroTextCell : SFCParentMonitoringTextCell
    {
        public SFCMacroTextCell(SFCGfxAdapter adapter) : base(adapter)
        {
        }

        public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
        {
            switch (direction)
            {
                case GfxDirection.Up:

                    ISFCElement macroElem = Adapter.Implementation.GetElement(this.ItemId);
                    // If the alternative lookup finds no predecessor, the case breaks out and
                    // returns null rather than the macro's own cell.
                    if (bAlternative)
                    {
                        ISFCElement pred = FindPredecessor((ISFCItem)macroElem);
                        if (pred != null)
                        {
                            return Adapter.GetCell((pred.Id));
                        }
                    }
                    else
                    {
                        return Adapter.GetCell((macroElem.Id));
                    }

                    break;

                case GfxDirection.Down:

                    // Down ignores the alternative flag.
                    ISFCElement final = FindSuccessor(Item);
                    if (final != null)
                    {
                        return Adapter.GetCell((final.Id));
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
