/*
 * Provides the name cell of a step. It refuses an edit whose text is not a plain identifier and
 * maps arrow keys to neighboring cells. Up and Down resolve the step through ItemId. Plain Down
 * steps into the entry action, then the exit action, then the successor, skipping any action whose
 * value yields no identifier. Right goes to the first action association of the step named by
 * IdParent.
 */
#region

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.SFCObject;

#endregion

namespace PELTELOR.ElreVia.SFCEditor
{
    public class SFCStepTextCell : SFCParentMonitoringTextCell
    {
        public SFCStepTextCell(SFCGfxAdapter adapter) : base(adapter)
        {
        }

        /// <summary>
        /// A name that is no identifier is refused at Return (the build would report it): the edit box
        /// stays, and Escape leaves the old name.
        /// </summary>
        protected override void OnAfterEdit(AfterEditCancelEventArgs e)
        {
            // A null PendingText is never cancelled here. Because the comparison is against the
            // trimmed text, leading or trailing spaces alone do not refuse a name. The base
            // handler then sees the Cancel flag set here.
            e.Cancel = e.PendingText != null && (e.PendingText.Trim().Length == 0 || Common.GetIdentifier(e.PendingText) != e.PendingText.Trim());
            base.OnAfterEdit(e);
        }

        public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
        {
            switch (direction)
            {
                case GfxDirection.Up:

                    ISFCStep step = Adapter.Implementation.GetElement(this.ItemId) as ISFCStep;

                    // Plain Up goes to the step's own cell. With the alternative flag it goes to
                    // the step's predecessor, and to null if there is none.
                    if (bAlternative)
                    {
                        ISFCElement pred = FindPredecessor((ISFCItem)step);
                        if (pred != null)
                        {
                            return Adapter.GetCell((pred.Id));
                        }
                    }
                    else
                    {
                        return Adapter.GetCell((step.Id));
                    }

                    break;

                case GfxDirection.Down:

                    ISFCStep st = Adapter.Implementation.GetElement(this.ItemId) as ISFCStep;

                    // With the alternative flag, Down jumps over both actions straight to the
                    // step's successor.
                    if (bAlternative)
                    {
                        ISFCElement final = FindSuccessor((ISFCItem)st);
                        if (final != null)
                        {
                            return Adapter.GetCell((final.Id));
                        }
                    }
                    else
                    {
                        // walk through the inner cell hierarchy
                        if (Common.GetIdentifier(st.EntryAction.Value.Value).Length > 0)
                            return Adapter.GetCell(st.EntryAction.Id); // entry action comes first
                        // Reached only when the entry action yields no identifier, so an empty
                        // entry action is skipped.
                        if (Common.GetIdentifier(st.ExitAction.Value.Value).Length > 0)
                            return Adapter.GetCell(st.ExitAction.Id); // then exit action
                        ISFCElement successor = FindSuccessor(Item); // then successor
                        if (successor != null)
                        {
                            return Adapter.GetCell(successor.Id);
                        }
                    }

                    break;

                case GfxDirection.Right:

                    // Right reads the step through IdParent, not ItemId, so this cell's parent
                    // element must be a step. When that step has no action associations the result
                    // is null.
                    ISFCStep parent = Adapter.Implementation.GetElement(Item.IdParent) as ISFCStep;
                    if (parent.ActionCount > 0)
                    {
                        return Adapter.GetCell(parent.GetActionAssociation(0).Id);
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
