/*
 * Builds language-model case branches that let generated code clear a permission flag for specific
 * elements of each user group, and shift an element index by a per-group offset. The two access
 * methods emit, for each group id, a case labelled with that id whose body is a nested case
 * statement on an element-number expression; every element it lists runs an assignment that sets
 * the supplied result expression to false. The offset method emits one case per group that adds
 * that group's offset to the index expression. Each method only appends to the caller's case list
 * and does not build the enclosing case statement on the group value.
 */
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    internal partial class CodeGenerationVisu
    {
        /// <summary>
        /// For every id in GroupsHasInput, appends one case to GroupCaseList. That case's label is
        /// the group id, and its body selects on iElemenNr to set retVal to false for the group's
        /// element numbers from both right lists.
        /// </summary>
        private void GenerateCaseListForHasInputAccess(
            List<int> GroupsHasInput,
            List<ICase> GroupCaseList,
            IExpression iElemenNr,
            IExpression retVal,
            List<UserGroupandElement> ListInvisibleRight,
            List<UserGroupandElement> ListVisibleRight)
        {
            //-------------------------
            // Statement
            //-------------------------
            var assign = LMBuilder.CreateAssignmentStatement(null, retVal, LMBuilder.CreateLiteralExpression(null, false));
            // One sequence object is built here and passed to CreateCase for every group's element
            // case, rather than a fresh one per group.
            ISequenceStatement2 stat1 = LMHelp.CreateSequenceStatement(assign);

            foreach (int Groupid in GroupsHasInput)
            {
                //-------------------------
                //    CaseLabelStatement
                //-------------------------
                ICaseLabelStatement casel;
                List<IExpression> iResult = new List<IExpression>();
                iResult.Add(LMBuilder.CreateLiteralExpression(null, Groupid));
                casel = LMBuilder.CreateCaseLabelStatement(null, iResult);

                List<IExpression> iResultArgs = new List<IExpression>();
                List<ICase> listArgCase = new List<ICase>();
                // Matching entries are read as one run from the first to the last match inclusive,
                // so an entry of another group lying between them is taken as well. With no match,
                // nothing is added from this list.
                if (ListInvisibleRight.FindIndex(Entry => Entry.GroupId == Groupid) != -1)
                {
                    int iFirst = ListInvisibleRight.FindIndex(Entry => Entry.GroupId == Groupid);
                    int iLast = ListInvisibleRight.FindLastIndex(Entry => Entry.GroupId == Groupid);
                    for (int i = iFirst; i <= iLast; i++)
                    {
                        UserGroupandElement ue = ListInvisibleRight[i];
                        iResultArgs.Add(LMBuilder.CreateLiteralExpression(null, ue.ElementNo));
                    }
                }
                // Element numbers from the visible list are appended after the invisible ones,
                // giving one combined label. For example, group 2 with invisible elements 5 and 7
                // and visible element 9 yields the label 5, 7, 9.
                if (ListVisibleRight.FindIndex(Entry => Entry.GroupId == Groupid) != -1)
                {
                    int iFirst = ListVisibleRight.FindIndex(Entry => Entry.GroupId == Groupid);
                    int iLast = ListVisibleRight.FindLastIndex(Entry => Entry.GroupId == Groupid);
                    for (int i = iFirst; i <= iLast; i++)
                    {
                        UserGroupandElement ue = ListVisibleRight[i];
                        iResultArgs.Add(LMBuilder.CreateLiteralExpression(null, ue.ElementNo));
                    }
                }

                // If the group has no entries in either list, this label is built with an empty
                // value list.
                ICaseLabelStatement caselArg = LMBuilder.CreateCaseLabelStatement(null, iResultArgs);
                ICase caseArg = LMBuilder.CreateCase(caselArg, stat1);
                listArgCase.Add(caseArg);

                // CaseStatement für Element
                ICaseStatement caseStat = LMBuilder.CreateCaseStatement(null, iElemenNr, listArgCase, null);

                // The nested element case statement becomes the whole body of the group's case.
                IStatement stat2 = caseStat;
                ISequenceStatement2 stat3 = LMHelp.CreateSequenceStatement(stat2);
                ICase case1 = LMBuilder.CreateCase(casel, stat3);
                GroupCaseList.Add(case1);
                iResultArgs.Clear();
                iResult.Clear();
                listArgCase.Clear();
            }
        }

        /// <summary>
        /// Follows the same steps as the input variant, writing to GroupCaseListVis and selecting
        /// on iElemenNrVisibility. The element numbers come from ListInvisibleRight alone.
        /// </summary>
        private void GenerateCaseListForHasVisibilityAccess(
            List<int> GroupsHasVisibility,
            List<ICase> GroupCaseListVis,
            IExpression iElemenNrVisibility,
            IExpression retValVis,
            List<UserGroupandElement> ListInvisibleRight,
            List<UserGroupandElement> ListVisibleRight)
        {
            // This list is created once, outside the loop, and emptied at the end of each
            // iteration, so each group starts with an empty list.
            List<ICase> listArgCaseVis = new List<ICase>();

            //-------------------------
            // Statement
            //-------------------------
            var assign = LMBuilder.CreateAssignmentStatement(null, retValVis, LMBuilder.CreateLiteralExpression(null, false));
            ISequenceStatement2 stat1 = LMHelp.CreateSequenceStatement(assign);

            foreach (int Groupid in GroupsHasVisibility)
            {
                //-------------------------
                //    CaseLabelStatement
                //-------------------------
                ICaseLabelStatement casel;
                List<IExpression> iResult = new List<IExpression>();
                iResult.Add(LMBuilder.CreateLiteralExpression(null, Groupid));
                casel = LMBuilder.CreateCaseLabelStatement(null, iResult);

                List<IExpression> iResultArgs = new List<IExpression>();
                // Same contiguous first-to-last scan as in the input variant, so any entry of
                // another group between two matches is included.
                if (ListInvisibleRight.FindIndex(Entry => Entry.GroupId == Groupid) != -1)
                {
                    int iFirst = ListInvisibleRight.FindIndex(Entry => Entry.GroupId == Groupid);
                    int iLast = ListInvisibleRight.FindLastIndex(Entry => Entry.GroupId == Groupid);
                    for (int i = iFirst; i <= iLast; i++)
                    {
                        UserGroupandElement ue = ListInvisibleRight[i];
                        iResultArgs.Add(LMBuilder.CreateLiteralExpression(null, ue.ElementNo));
                    }
                }

                ICaseLabelStatement caselArg = LMBuilder.CreateCaseLabelStatement(null, iResultArgs);
                ICase caseArg = LMBuilder.CreateCase(caselArg, stat1);
                // Exactly one element case is in this list when it is handed to
                // CreateCaseStatement.
                listArgCaseVis.Add(caseArg);

                // CaseStatement für Element
                ICaseStatement caseStat = LMBuilder.CreateCaseStatement(null, iElemenNrVisibility, listArgCaseVis, null);

                IStatement stat2 = caseStat;
                ISequenceStatement2 stat3 = LMHelp.CreateSequenceStatement(stat2);
                ICase case1Vis = LMBuilder.CreateCase(casel, stat3);
                GroupCaseListVis.Add(case1Vis);
                iResultArgs.Clear();
                iResult.Clear();
                listArgCaseVis.Clear();
            }
        }

        /// <summary>
        /// For each entry, appends a case labelled with its group id that runs iElemenIndex =
        /// iElemenIndex + offset. For example, group 3 with offset 100 yields the case 3: index =
        /// index + 100.
        /// </summary>
        private void GenerateCaseListForGroupOffset(List<ICase> GroupOffsetCaseList, List<GroupIdAndOffset> GroupIdAndOffset, IExpression iElemenID, IExpression iElemenIndex)
        {
            // A single label list is reused: it is filled with one id per iteration and cleared
            // after that case is added.
            List<IExpression> iResultOffset = new List<IExpression>();
            foreach (var ID in GroupIdAndOffset)
            {
                // Label
                iResultOffset.Add(LMBuilder.CreateLiteralExpression(null, ID._iGroupId));
                ICaseLabelStatement caselOffs = LMBuilder.CreateCaseLabelStatement(null, iResultOffset);

                // Statement
                var addOffset = LMBuilder.CreateOperatorExpression(null, Operator.Add, iElemenIndex, LMBuilder.CreateLiteralExpression(null, ID._iOffset));
                // The offset is added to the index expression's current value, not assigned over
                // it.
                IStatement st1 = LMBuilder.CreateAssignmentStatement(null, iElemenIndex, addOffset);
                ICase caseOffset = LMBuilder.CreateCase(caselOffs, LMHelp.CreateSequenceStatement(st1));

                GroupOffsetCaseList.Add(caseOffset);
                iResultOffset.Clear();
            }
        }
    }
}
