/*
 * Renames identifiers inside network code by overriding two of the base traversal hooks: operands
 * get their expression text rewritten, and boxes get their type name and parameter names replaced.
 * Both look up the cross-references stored under the item's id in the shared dictionary, act only
 * on rename operations, and skip event accesses. Operand text goes through Change, which applies
 * each match at its recorded offset via DoTextChangeIfPossible and ChangeTextPossible. Any change
 * sets the shared modified flag that callers read after the traversal.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Refactoring;
using LMU = PELTELOR.ElreVia.LanguageModelUtilities;
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.NWLObject
{
    /// <summary>
    /// Traverses the inline code and performs renaming.
    /// </summary>
    internal class NWLRefactorRenamer : AbstractNWLRefactorer
    {
        /// <summary>
        /// Initalizes a new instance.
        /// </summary>
        /// <param name="dict">The references which could be maybe changed.</param>
        internal NWLRefactorRenamer(IDictionary<long, PELTELOR.ElreVia.Refactoring.ICrossRefCollection> dict) : base(dict)
        {}

        /// <summary>
        /// Can the shift be done (text typed is as expected)?
        /// </summary>
        /// <param name="stSourceText">Source text.</param>
        /// <param name="stExpectedText">Expected text at position (not casesensitive).</param>
        /// <param name="nPositionOffset">Position offset within source text.</param>
        /// <param name="nLength">Number of chars at position offset.</param>
        /// <returns>Can the shift be done (text typed is as expected)?</returns>
        private bool ChangeTextPossible(string stSourceText, string stExpectedText, short nPositionOffset, int nLength)
        {
            // The range is checked first so Substring cannot throw; e.g. a 10-char text with
            // offset 8 and length 3 needs 11 chars and returns false.
            if (stSourceText.Length >= nPositionOffset + nLength)
            {
                string stToCheck = stSourceText.Substring(nPositionOffset, nLength);
                // The comparison ignores case, so "foo" in the source matches an expected "FOO".
                return string.Equals(stToCheck, stExpectedText, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        /// <summary>
        /// Does the shift if possible and decide wheter the shift is allowed in case the text doens't match.
        /// </summary>
        /// <param name="stSourceText">Source text.</param>
        /// <param name="stNewName">New text.</param>
        /// <param name="stExpectedText">Expected text (matches mostly the old text but not always).</param>
        /// <param name="nPositionOffset">Position offset within the source text.</param>
        /// <param name="nLength">Number of chars at position offset.</param>
        /// <param name="bAllowShift">Is shifting allowed in case position expected text don't match.</param>
        /// <returns>Changed?</returns>
        private bool DoTextChangeIfPossible(ref string stSourceText, string stNewName, string stExpectedText, short nPositionOffset, int nLength, bool bAllowShift)
        {
            // Both attempts test the same unchanged text.
            string stBefore = stSourceText;
            if (ChangeTextPossible(stBefore, stExpectedText, nPositionOffset, nLength))
            {
                // Removing then inserting replaces exactly nLength chars; e.g. "a+Foo", offset 2,
                // length 3, new "Bar2" gives "a+Bar2".
                var stRemoved = stBefore.Remove(nPositionOffset, nLength);
                stSourceText = stRemoved.Insert(nPositionOffset, stNewName);
                return true;
            }
            else if (bAllowShift && nPositionOffset > 0 && ChangeTextPossible(stBefore, stExpectedText, (short)(nPositionOffset - 1), nLength))
            {
                // This is the one-char fallback: with offset 3 but "Foo" starting at 2 in "a+Foo",
                // the replacement is done at 2. Offset 0 never tries it.
                var stRemoved = stBefore.Remove(nPositionOffset - 1, nLength);
                stSourceText = stRemoved.Insert(nPositionOffset - 1, stNewName);
                return true;
            }
            // When neither position matches, stSourceText keeps its old value.
            return false;
        }

        /// <summary>
        /// Refactors the inline text.
        /// </summary>
        /// <param name="lId">The id.</param>
        /// <param name="st">The inline code.</param>
        /// <param name="bShiftAllowed">Can shift should be done or not?</param>
        /// <param name="bChanged">Were changes performed?</param>
        /// <returns>The new inline code.</returns>
        private String Change(long lId, string st, Boolean bShiftAllowed, out Boolean bChanged)
        {
            PELTELOR.ElreVia.Refactoring.ICrossRefCollection matches;
            string stNew = st;
            // If the id has no entry, the input comes back unchanged and bChanged stays false.
            bChanged = false;
            if (_dict.TryGetValue(lId, out matches))
            {
                // Each entry pairs the original offset of an applied edit with the length change
                // it caused.
                var shifts = new List<KeyValuePair<int, int>>();
                foreach (ICrossReferenceNode node in matches)
                {
                    var op = matches[node] as PELTELOR.ElreVia.Refactoring.IRefactoringRenameOperation;
                    if (op != null)
                    {
                        string newName = op.NewName;
                        string oldName = op.OldName;
                        // Offsets are shorts, so adjusted values are cast back to short.
                        short posOffset = node.PositionOffset;
                        int length = node.Length;
                        int lenBefore = stNew.Length;
                        // Earlier replacements before this position move it by their length change.
                        foreach (var s in shifts)
                        {
                            // This compares with the node's original offset, so the result does
                            // not depend on iteration order. Example: "Foo" at 2 becomes "Bar2"
                            // (+1), so a match recorded at 8 is applied at 9.
                            if (s.Key < node.PositionOffset)
                            {
                                posOffset = (short)(posOffset + s.Value);
                            }
                        }

                        // Event accesses are not edited; since the length is unchanged, no shift
                        // is recorded for them.
                        if (node.AccessInfo.Access != AccessFlag.Event)
                        {
                            if (node.MatchType.HasFlag(PELTELOR.ElreVia.LanguageModelUtilities.CrossReferenceMatchType.Simple))
                            {
                                // For a simple match, the old name is expected at the position and
                                // replaced by the new name.
                                bChanged |= DoTextChangeIfPossible(ref stNew, newName, oldName, posOffset, length, bShiftAllowed);
                            }
                            else if (node.MatchType.HasFlag(CrossReferenceMatchType.Extended))
                            {
                                var expr = node.IdentifierInfo;
                                if (expr != null && expr.Signature != null)
                                {
                                    // For an extended match, the new name is qualified with the
                                    // signature's OrgName; e.g. "POU" and "Bar" give "POU.Bar".
                                    // Here the expected text is the new name, not the old one.
                                    string newNameEx = expr.Signature.OrgName + "." + newName;
                                    bChanged |= DoTextChangeIfPossible(ref stNew, newNameEx, newName, posOffset, length, bShiftAllowed);
                                }
                            }
                            else if (node.MatchType.HasFlag(CrossReferenceMatchType.Shadow))
                            {
                                // Filter should not give this matches
                                var expr = node.ShadowConflictIdentifierInfo;
                                if (expr != null && expr.Signature != null)
                                {
                                    // A shadow match uses the same qualified form but expects the
                                    // old name at the position.
                                    string newNameEx = expr.Signature.OrgName + "." + newName;
                                    bChanged |= DoTextChangeIfPossible(ref stNew, newNameEx, oldName, posOffset, length, bShiftAllowed);
                                }
                            }
                        }
                        if (stNew.Length != lenBefore)
                        {
                            // The delta is stored under the node's original offset, matching the
                            // comparison above.
                            shifts.Add(new KeyValuePair<int, int>(node.PositionOffset, stNew.Length - lenBefore));
                        }
                    }
                }
            }
            return stNew;
        }

        /// <summary>
        /// Scanns the operand and performs renaming.
        /// </summary>
        /// <param name="iop">The operand.</param>
        protected override void Process(IOperand iop)
        {
            bool bChanged;
            // Shifting is allowed only in the textual model and only when the expression is not a
            // plain literal, variable, or access form that needs no brackets.
            bool bShiftAllowed = _bTextualLanguageModel && Common.BracketsRequired(iop.OperandExpr);
            var stNew = Change(iop.Id, iop.OperandExpr, bShiftAllowed, out bChanged);
            if (bChanged)
            {
                // The operand is written back only when an edit happened, so unchanged operands
                // are never reassigned.
                iop.OperandExpr = stNew;
                _bModified = true;
            }
        }

        /// <summary>
        /// Scanns the box and performs renaming.
        /// </summary>
        /// <param name="ibtb">The box (Operator, Function, FB, Method, Property).</param>
        protected override void Process(IBoxTreeBox ibtb)
        {
            bool bChanged = false;
            PELTELOR.ElreVia.Refactoring.ICrossRefCollection matches = null;
            // Matches come from the instance operand's id when the box has a non-empty instance
            // expression; otherwise they come from the box's own id. Only one of the two sets is
            // used.
            if (ibtb.Instance != null && !string.IsNullOrEmpty(ibtb.Instance.OperandExpr))
            {
                _dict.TryGetValue(ibtb.Instance.Id, out matches);
            }
            else
            {
                _dict.TryGetValue(ibtb.Id, out matches);
            }
            if (matches != null)
            {
                foreach (ICrossReferenceNode node in matches)
                {
                    var op = matches[node] as PELTELOR.ElreVia.Refactoring.IRefactoringRenameOperation;
                    if (op != null)
                    {
                        string oldName = op.OldName;
                        string newName = op.NewName;
                        if (node.AccessInfo.Access != AccessFlag.Event)
                        {
                            var boxType = ibtb.BoxType;
                            // boxType was captured before any edit, so the extended check below
                            // still sees the old type. If both flags are set, the qualified name
                            // overwrites the simple rename.
                            if (node.MatchType.HasFlag(PELTELOR.ElreVia.LanguageModelUtilities.CrossReferenceMatchType.Simple)
                                && string.Equals(boxType, oldName, StringComparison.OrdinalIgnoreCase))
                            {
                                ibtb.BoxType = newName;
                                bChanged = true;
                            }
                            if (node.MatchType.HasFlag(CrossReferenceMatchType.Extended))
                            {
                                var expr = node.IdentifierInfo;
                                if (expr != null && expr.Signature != null)
                                {
                                    string newNameEx = expr.Signature.OrgName + "." + newName;
                                    if (string.Equals(boxType, oldName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // The type is replaced only when it equals the old name
                                        // ignoring case, e.g. "POU.Bar" for old type "foo".
                                        ibtb.BoxType = newNameEx;
                                        bChanged = true;
                                    }
                                }
                            }
                            // Only the first input parameter named like the old name is renamed.
                            // Removing and re-inserting at the same index keeps its position and
                            // type.
                            for (int i = 0; i < ibtb.InputParams.Names.Length; i++)
                            {
                                var name = ibtb.InputParams.Names[i];
                                var type = ibtb.InputParams.Types[i];
                                if (string.Equals(name, oldName, StringComparison.OrdinalIgnoreCase))
                                {
                                    ibtb.InputParams.RemoveParam(i);
                                    ibtb.InputParams.InsertParam(i, newName, type);
                                    bChanged = true;
                                    break;
                                }
                            }
                            // Output parameters are handled the same way, with only the first
                            // match renamed.
                            for (int i = 0; i < ibtb.OutputParams.Names.Length; i++)
                            {
                                var name = ibtb.OutputParams.Names[i];
                                var type = ibtb.OutputParams.Types[i];
                                if (string.Equals(name, oldName, StringComparison.OrdinalIgnoreCase))
                                {
                                    ibtb.OutputParams.RemoveParam(i);
                                    ibtb.OutputParams.InsertParam(i, newName, type);
                                    bChanged = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (bChanged)
            {
                // The flag is only ever set here, never cleared, so it reports a change from any
                // item in the traversal.
                _bModified = true;
            }
        }
    }
}
