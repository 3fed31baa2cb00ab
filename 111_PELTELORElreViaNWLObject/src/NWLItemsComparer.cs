/*
 * Decides whether two language-model items are structurally equal. It checks their exact runtime
 * type, compares the fields of that kind and recurses into child items with the same flags.
 * Networks recurse into IL lines or into the tree or split point at each position, and IL
 * statements into their operand. Boxes, assignments, demuxes, parallels and terminators recurse
 * into their operands and subtrees. Initialize sets the only state, whether dependencies such as
 * box instances, IL operands and box inputs and outputs are skipped; until it is called the field
 * is false and they are compared. Text fields go through TextsEqual, and every check returns false
 * at the first difference.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.NWLObject
{
    /// <summary>
    /// Compare leftItem and rightItem
    ///  Implements the INWLDiffComparer interface
    /// </summary>
    [TypeGuid("{ECCDB23A-37FB-4d91-AC87-B5113FCA7988}")]
    public class NWLItemsComparer : INWLDiffComparer
    {
        #region INWLDiffComparer members

        // compare method use this variable to know how far must be compared
        bool               _bIgnoreDependencies; 
              
        /// <inheritdoc/>
        public void Initialize(DiffComparerParams diffComparerParams)
        {
            // Any set IgnoreDependencies bit turns skipping on; each call overwrites the previous
            // setting, so one instance can be reinitialized with new parameters.
            _bIgnoreDependencies = (diffComparerParams & DiffComparerParams.IgnoreDependencies) > 0;
        }
        #endregion
              
        #region Private Methods - comparer methods

        /// <summary>
        /// Compare two strings, respecting settings in ignore user preferences.
        /// </summary>
        /// <param name="stLeft">first string for compare</param>
        /// <param name="stRight">second string for compare</param>
        /// <param name="bIgnoreWhitespace">Ignore/no Ignore white spaces?</param>
        /// <returns>true if equal</returns>
        private bool TextsEqual(string stLeft, string stRight, bool bIgnoreWhitespace)
        {
            // Check null-reference.
            if (string.IsNullOrEmpty(stLeft) && !string.IsNullOrEmpty(stRight) ||
                !string.IsNullOrEmpty(stLeft) && string.IsNullOrEmpty(stRight))
            {
                // Rejects a pair where exactly one side is null or empty, so "" against "x" fails
                // before any whitespace handling.
                return false;
            }

            if (stLeft == null && stRight == null)
            {
                // Two nulls are equal.
                return true;
            }
            
            if ((stLeft != null && stRight == null) || (stLeft == null && stRight != null))
            {
                // Reached for null against an empty string: both passed the first test, yet they
                // still count as different here.
                return false;
            }
            // Remove white spaces at beginning and end of the expressions.
            if (stLeft.Trim() != stRight.Trim())
            {
                // Trimmed texts must match exactly, so ignoring whitespace only forgives leading
                // and trailing blanks. " a" and "a" get past this test, while "a b" and "a  b"
                // fail it whatever the flag says.
                return false;
            }

            // Check for white spaces in expressions-body
            if (stLeft != stRight && !bIgnoreWhitespace)
            {
                // With whitespace respected, the untrimmed texts must also match, so " a" against
                // "a" fails at this point.
                return false;
            }

            return true;
        }       
        #endregion

        #region Public methods - Compare methods

        /// <summary>
        /// Compare two objects
        /// </summary>
        /// <param name="leftItem">First object to compare</param>
        /// <param name="rightItem">Second object to compare</param>
        /// <param name="bIgnoreWhitespace">Ignore/Don't ignore white spaces</param>
        /// <param name="bIgnoreComments">Ignore/Don't ignore comments</param>
        /// <param name="bIgnoreProperties">Ignore/Don't ignore properties</param>
        /// <returns>
        /// True, if inwlItems are equal; otherwise false.
        /// </returns>
        public bool Equals(object leftItem, object rightItem, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
        {
            // Both arguments are cast before the null check, so an argument that is not an
            // INWLItem throws an InvalidCastException here.
            INWLItem _leftItem = (INWLItem)leftItem;
            INWLItem _rightItem = (INWLItem)rightItem;

            // Both items must be present.
            if (_leftItem == null
                || _rightItem == null)
            {
                // A null on either side throws instead of returning false, and this includes
                // recursive calls made below with a missing child.
                throw new Exception("not NWLItems");
            }


            // Check if we really have objects with the same type.
            if (leftItem.GetType() != rightItem.GetType())
            {
                // Exact runtime types must match, so two different classes implementing the same
                // interface never compare equal.
                return false;
            }
            
            // The branches are tried in the order operand, network, IL statement, box tree. An
            // item matching none of them falls through to the final return and counts as equal.
            if (leftItem is IOperand)
            {
                IOperand _leftOperand = (IOperand)leftItem;
                IOperand _rightOperand = (IOperand)rightItem;
   
                if (!this.TextsEqual(_leftOperand.OperandExpr, _rightOperand.OperandExpr, bIgnoreWhitespace))
                {
                    return false;
                }

                // Addresses must match regardless of any flag.
                if (_leftOperand.Address != _rightOperand.Address)
                {
                    return false;
                }

                // With comments ignored, the text comparison still runs but its result is
                // discarded.
                if (!this.TextsEqual(_leftOperand.Comment, _rightOperand.Comment, bIgnoreWhitespace) && !bIgnoreComments)
                {
                    return false;
                }

                // The symbol comment is treated like the comment and is likewise skipped when
                // comments are ignored.
                if (!this.TextsEqual(_leftOperand.SymbolComment, _rightOperand.SymbolComment, bIgnoreWhitespace) && !bIgnoreComments)
                {
                    return false;
                }
                //flags are about the constant flags
                if (!_leftOperand.Flags.Equals(_rightOperand.Flags))
                {
                    return false;
                }
            }
            else        
            if (leftItem is INetwork)
            {
                INetwork _leftNetwork = (INetwork)leftItem;
                INetwork _rightNetwork = (INetwork)rightItem;

                // Header fields come first: item count, comment state, label, comment and title.
                // Contents are only compared further below, and only for networks that implement
                // INetworkWithIL.
                if (_leftNetwork.NetworkItemCount != _rightNetwork.NetworkItemCount)
                {
                    return false;
                }

                if (_leftNetwork.OutCommented != _rightNetwork.OutCommented)
                {
                    return false;
                }

                // The label is compared with whitespace always significant, whatever
                // bIgnoreWhitespace says.
                if (!this.TextsEqual(_leftNetwork.Label, _rightNetwork.Label, false))
                {
                    return false;
                }

                if (!this.TextsEqual(_leftNetwork.Comment, _rightNetwork.Comment, bIgnoreWhitespace) && !bIgnoreComments)
                {
                    return false;
                }

                // The title counts as a comment here and is skipped together with it.
                if (!this.TextsEqual(_leftNetwork.Title, _rightNetwork.Title, bIgnoreWhitespace) && !bIgnoreComments)
                {
                    return false;
                }

                INetworkWithIL _leftNILNetw = leftItem as INetworkWithIL;
                INetworkWithIL _rightNILNetw = rightItem as INetworkWithIL;

                // Both INetworkWithIL?
                if (_leftNILNetw != null && _rightNILNetw == null
                    || _leftNILNetw == null && _rightNILNetw != null)
                {
                    // A network with IL support and one without are never equal.
                    return false;
                }

                if (_leftNILNetw != null
                    && _rightNILNetw != null)
                {
                    if (_leftNILNetw.ILActive != _rightNILNetw.ILActive)
                    {
                        return false;
                    }

                    // Line counts must match even when IL is inactive and only the trees are
                    // compared below.
                    if (_leftNILNetw.ILLineCount != _rightNILNetw.ILLineCount)
                    {
                        return false;
                    }

                    // Active IL: lines are compared pairwise by index, each through a recursive
                    // call.
                    if (_leftNILNetw.ILActive)
                    {
                        for (int iNumber = 0; iNumber < _leftNILNetw.ILLineCount; iNumber++)
                        {
                            IILStatement _leftILLine = _leftNILNetw.GetILLine(iNumber);
                            IILStatement _rightILLine = _rightNILNetw.GetILLine(iNumber);

                            if (!this.Equals(_leftILLine, _rightILLine, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // The item counts were already found equal, so indexing both sides with
                        // the left count stays in range. At each position the tree is used, or the
                        // split point when there is no tree. A tree on one side against a split
                        // point on the other fails the runtime-type test. A position that is empty
                        // on either side after the fallback makes the recursive call throw.
                        for (int iNumber = 0; iNumber < ((INetwork)_leftNILNetw).NetworkItemCount; iNumber++)
                        {
                            INWLItem _leftItemIB = ((INetwork)_leftNILNetw).GetTree(iNumber);
                            INWLItem _rightItemIB = ((INetwork)_rightNILNetw).GetTree(iNumber);
                            if (_leftItemIB == null)
                            {
                                _leftItemIB = ((INetwork)_leftNILNetw).GetSplitPoint(iNumber);
                            }
                            if (_rightItemIB == null)
                            {
                                _rightItemIB = ((INetwork)_rightNILNetw).GetSplitPoint(iNumber);
                            }
                            if (!this.Equals(_leftItemIB, _rightItemIB, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
                            {
                                return false;
                            }
                        }
                    }
                }

            }
            else        
            if (leftItem is IILStatement)
            {
                IILStatement _leftILStatement = (IILStatement)leftItem;
                IILStatement _rightILStatement = (IILStatement)rightItem;

                // Operator, postfix and prefix texts are all compared with the caller's whitespace
                // setting.
                if (!this.TextsEqual(_leftILStatement.Operator, _rightILStatement.Operator, bIgnoreWhitespace))
                {
                    return false;
                }
                if (!this.TextsEqual(_leftILStatement.PostFix, _rightILStatement.PostFix, bIgnoreWhitespace))
                {
                    return false;
                }
                if (!this.TextsEqual(_leftILStatement.PreFix, _rightILStatement.PreFix, bIgnoreWhitespace))
                {
                    return false;
                }
                // Unless dependencies are ignored, the operands must both be absent, or both
                // present and equal; one missing operand fails. The null tests come before the
                // recursive call, which would throw on a null.
                if (!_bIgnoreDependencies
                    && (_leftILStatement.Operand != null || _rightILStatement.Operand != null)
                    && (_leftILStatement.Operand == null || _rightILStatement.Operand == null
                        || !this.Equals(_leftILStatement.Operand, _rightILStatement.Operand, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties)))
                {
                    return false;
                }
            }
            else
            if (leftItem is IBoxTree)
            {
                IBoxTree _leftIBT = (IBoxTree)leftItem;
                IBoxTree _rightIBT = (IBoxTree)rightItem;

                // Box-tree kinds are tested in this order; an IBoxTree of any other kind reaches
                // the throw at the end.
                if (_leftIBT is IBoxTreeOperand)
                {
                    IBoxTreeOperand _leftOperandIB = (IBoxTreeOperand)leftItem;
                    IBoxTreeOperand _rightOperandIB = (IBoxTreeOperand)rightItem;

                    // The wrapped operands are compared without a null check, so a missing operand
                    // on either side throws; the flags are compared after that.
                    if (!this.Equals(_leftOperandIB.Operand, _rightOperandIB.Operand, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
                    {
                        return false;
                    }
                    if (!_leftOperandIB.Flags.Equals(_rightOperandIB.Flags))
                    {
                        return false;
                    }
                }
                else if (_leftIBT is IBoxTreeBox)
                {
                    IBoxTreeBox _leftBoxIB = (IBoxTreeBox)leftItem;
                    IBoxTreeBox _rightBoxIB = (IBoxTreeBox)rightItem;

                    // Check call type.
                    if (!TextsEqual(_leftBoxIB.BoxType, _rightBoxIB.BoxType, bIgnoreWhitespace))
                    {
                        return false;
                    }

                    // Check instance if present and allowed (not ignored) 
                    if (!_bIgnoreDependencies
                        && (_leftBoxIB.Instance != null || _rightBoxIB.Instance != null)
                        && (_leftBoxIB.Instance == null || _rightBoxIB.Instance == null
                            || !this.Equals(_leftBoxIB.Instance, _rightBoxIB.Instance, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties)))
                    {
                        return false;
                    }
                    // Flags are compared for every box, even when dependencies are ignored.
                    if(!_leftIBT.Flags.Equals(_rightIBT.Flags))
                    {
                        return false;
                    }
                    // Input parameter names must match one for one, both in count and in text.
                    if (_leftBoxIB.InputParams.Names.Length != _rightBoxIB.InputParams.Names.Length)
                    {
                        return false;
                    }
                    else
                    {
                        for (int iNumber = 0; iNumber < _leftBoxIB.InputParams.Names.Length; iNumber++)
                        {
                            if (!this.TextsEqual(_leftBoxIB.InputParams.Names[iNumber], _rightBoxIB.InputParams.Names[iNumber], bIgnoreWhitespace))
                            {
                                return false;
                            }
                        }
                    }

                    // Output name lists of different length are tolerated only when both boxes are
                    // operator-like calls and one list holds a single blank name against an empty
                    // list. ["  "] against [] continues, while ["Q"] against [], or two names
                    // against none, fails.
                    if (_leftBoxIB.OutputParams.Names.Length != _rightBoxIB.OutputParams.Names.Length)
                    {
                        if (Common.OperatorLikeCall(_leftBoxIB) && Common.OperatorLikeCall(_rightBoxIB))
                        {
                            if (_leftBoxIB.OutputParams.Names.Length == 1 && _rightBoxIB.OutputParams.Names.Length == 0)
                            {
                                if (!string.IsNullOrWhiteSpace(_leftBoxIB.OutputParams.Names[0]))
                                    return false;
                            }
                            else
                                if (_leftBoxIB.OutputParams.Names.Length == 0 && _rightBoxIB.OutputParams.Names.Length == 1)
                                {
                                    if (!string.IsNullOrWhiteSpace(_rightBoxIB.OutputParams.Names[0]))
                                        return false;
                                }
                                else
                                {
                                    return false;
                                }
                        }
                        else
                        {
                            return false;
                        }
                    }


                    else
                    {
                        // Equal lengths: names are compared pairwise with the caller's whitespace
                        // setting.
                        for (int iNumber = 0; iNumber < _leftBoxIB.OutputParams.Names.Length; iNumber++)
                        {
                            if (!this.TextsEqual(_leftBoxIB.OutputParams.Names[iNumber], _rightBoxIB.OutputParams.Names[iNumber], bIgnoreWhitespace))
                            {
                                return false;
                            }
                        }
                    }

                    //Outputs and inputs are dependencies -> it is not necessary to compare them if dependencies are ignored
                    if (!_bIgnoreDependencies)
                    {
                        // Output operand lists follow the same length rule, with a null entry
                        // playing the part of the blank name. For operator-like boxes, a single
                        // null output against no outputs is accepted.
                        if (_leftBoxIB.Outputs.List.Length != _rightBoxIB.Outputs.List.Length)
                        {
                            if (Common.OperatorLikeCall(_leftBoxIB) && Common.OperatorLikeCall(_rightBoxIB))
                            {
                                if (_leftBoxIB.Outputs.List.Length == 1 && _rightBoxIB.Outputs.List.Length == 0)
                                {
                                    if (_leftBoxIB.Outputs.List[0] != null)
                                        return false;
                                }
                                else
                                if (_leftBoxIB.Outputs.List.Length == 0 && _rightBoxIB.Outputs.List.Length == 1)
                                {
                                    if (_rightBoxIB.Outputs.List[0] != null)
                                        return false;
                                }
                                else
                                    return false;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else if (Common.OperatorLikeCall(_leftBoxIB) && Common.OperatorLikeCall(_rightBoxIB) &&
                            _leftBoxIB.Outputs.List.Length == 1 && _rightBoxIB.Outputs.List.Length == 1)
                        {
                            // Both boxes are operator-like with exactly one output each. A null
                            // output matches a null on the other side or an operand whose trimmed
                            // expression is empty, so a box with an unfilled output equals a box
                            // with none. Otherwise the two operands are compared recursively.
                            IOperand _leftOut = _leftBoxIB.Outputs.List[0];
                            IOperand _rightOut = _rightBoxIB.Outputs.List[0];
                            bool equal = false;
                            if (_leftOut == null && _rightOut == null)
                            {
                                equal = true;
                            }
                            else
                            if (_rightOut == null && _leftOut != null && string.IsNullOrEmpty(_leftOut.OperandExpr.Trim()))
                            {
                                equal = true;
                            }
                            else
                            if (_leftOut == null && _rightOut != null && string.IsNullOrEmpty(_rightOut.OperandExpr.Trim()))
                            {
                                equal = true;
                            }
                            else
                            {
                                equal = Equals(_leftOut, _rightOut, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
                            }
                            if (!equal)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // All other equal-length cases: entries are compared pairwise, and
                            // null matches only null.
                            for (int iNumber = 0; iNumber < _leftBoxIB.Outputs.List.Length; iNumber++)
                            {
                                IOperand _leftOp = _leftBoxIB.Outputs.List[iNumber];
                                IOperand _rightOp = _rightBoxIB.Outputs.List[iNumber];
                                if (_leftOp == null && _rightOp != null
                                    || _leftOp != null && _rightOp == null)
                                {
                                    return false;
                                }
                                else
                                    if (_leftOp != null && _rightOp != null
                                    && !Equals(_leftOp, _rightOp, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
                                {
                                    return false;
                                }

                            }
                        }

                        // Inputs must have the same count. Each input tree is compared
                        // recursively, and then its input flag at the same index.
                        if (_leftBoxIB.InputItemList.Length != _rightBoxIB.InputItemList.Length)
                        {
                            return false;
                        }
                        for (int iNumber = 0; iNumber < _leftBoxIB.InputItemList.Length; iNumber++)
                        {
                            IBoxTree _leftIn = _leftBoxIB.InputItemList[iNumber];
                            IBoxTree _rightIn = _rightBoxIB.InputItemList[iNumber];
                            if (!Equals(_leftIn, _rightIn, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
                            {
                                return false;
                            }
                            // Both sides are cast to IBoxTreeBox6 to read input flags; _rightIBT
                            // is the same object as _rightBoxIB.
                            IFlags2 _leftInputFlag = (_leftBoxIB as IBoxTreeBox6).InputFlags[iNumber];
                            IFlags2 _rightInputFlag = (_rightIBT as IBoxTreeBox6).InputFlags[iNumber];
                            if (!_leftInputFlag.Equals(_rightInputFlag))
                            {
                                return false;
                            }
                       }
                    }
                    else //compare flags also, if no dependencies are compared
                    {
                        // With dependencies ignored, the input trees are skipped but their flags
                        // are not. Only the first n positions are compared, so 3 inputs against 2
                        // check flags 0 and 1, and the count difference itself is not rejected.
                        int n = Math.Min(_leftBoxIB.InputItemList.Length, _rightBoxIB.InputItemList.Length);
                        for (int iNumber = 0; iNumber < n; iNumber++)
                        {
                            IFlags2 _leftInputFlag = (_leftBoxIB as IBoxTreeBox6).InputFlags[iNumber];
                            IFlags2 _rightInputFlag = (_rightIBT as IBoxTreeBox6).InputFlags[iNumber];
                            if (!_leftInputFlag.Equals(_rightInputFlag))
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                if (_leftIBT is IBoxTreeAssign)
                {
                    // Assignments compare flags, then the assigned operands pairwise, then the
                    // right-hand tree. These are compared even when dependencies are ignored, and
                    // a null operand or right-hand side on either side throws in the recursive
                    // call.
                    IBoxTreeAssign _leftAssignIB = (IBoxTreeAssign)leftItem;
                    IBoxTreeAssign _rightAssignIB = (IBoxTreeAssign)rightItem;

                    if (!_leftIBT.Flags.Equals(_rightIBT.Flags))
                    {
                        return false;
                    }
                    // not same count of assignment operands
                    if (_leftAssignIB.Outputs.List.Length != _rightAssignIB.Outputs.List.Length)
                    {
                        return false;
                    }
                    for (int iNumber = 0; iNumber < _leftAssignIB.Outputs.List.Length; iNumber++)
                    {
                        IOperand _leftOp = _leftAssignIB.Outputs.List[iNumber];
                        IOperand _rightOp = _rightAssignIB.Outputs.List[iNumber];
                        if (!Equals(_leftOp, _rightOp, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
                        {
                            return false;
                        }
                    }
                    IBoxTree _leftOutput = _leftAssignIB.RValue;
                    IBoxTree _rightOutput = _rightAssignIB.RValue;
                    if (!Equals(_leftOutput, _rightOutput, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
                    {
                        return false;
                    }
                }
                else
                if (_leftIBT is IBoxTreeDemux)
                {
                    IBoxTreeDemux _leftDemuxIB = (IBoxTreeDemux)leftItem;
                    IBoxTreeDemux _rightDemuxIB = (IBoxTreeDemux)rightItem;

                    // Demux: flags first, then the input, which may be absent on both sides; two
                    // absent inputs end at the final return true.
                    if (!_leftDemuxIB.Flags.Equals(_rightDemuxIB.Flags))
                    {
                        return false;
                    }
                    // check if one is different to null
                    if (_leftDemuxIB.Input == null && _rightDemuxIB.Input != null
                        || _leftDemuxIB.Input != null && _rightDemuxIB.Input == null)
                    {
                        return false;
                    }
                    if (_leftDemuxIB.Input != null && _rightDemuxIB.Input != null)
                    {
                        // The result of the input comparison becomes the result for the whole
                        // demux.
                        return this.Equals(_leftDemuxIB.Input, _rightDemuxIB.Input, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
                    }
                }
                else
                if (_leftIBT is IBoxTreeParallel)
                {
                    IBoxTreeParallel _leftBoxParallelIB = (IBoxTreeParallel)leftItem;
                    IBoxTreeParallel _rightBoxParallelIB = (IBoxTreeParallel)rightItem;
                    
                    // check if one is different to null
                    if (_leftBoxParallelIB.Input == null && _rightBoxParallelIB.Input != null
                        || _leftBoxParallelIB.Input != null && _rightBoxParallelIB.Input == null)
                    {
                        return false;
                    }
                    // The preceding test rejected a null input on one side only, so a non-null
                    // left input here implies a non-null right input.
                    if (_leftBoxParallelIB.Input != null && _rightBoxParallelIB != null
                        && !Equals(_leftBoxParallelIB.Input, _rightBoxParallelIB.Input, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
                    {
                        return false;
                    }
                    // Mode, tree count and every branch in order must match; branches are compared
                    // recursively.
                    if (_leftBoxParallelIB.Mode != _rightBoxParallelIB.Mode)
                    {
                        return false;
                    }
                    if (_leftBoxParallelIB.Trees.Length != _rightBoxParallelIB.Trees.Length)
                    {
                        return false;
                    }
                    for (int iNumber = 0; iNumber < _leftBoxParallelIB.Trees.Length; iNumber++)
                    {
                        IBoxTree _leftTree = _leftBoxParallelIB.Trees[iNumber];
                        IBoxTree _rightTree = _rightBoxParallelIB.Trees[iNumber];
                        if (!Equals(_leftTree, _rightTree, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
                        {
                            return false;
                        }
                    }
                }
                else
                if (_leftIBT is IBoxTreeTerminator)
                {
                    IBoxTreeTerminator _leftBoxTerminatorIB = (IBoxTreeTerminator)leftItem;
                    IBoxTreeTerminator _rightBoxTerminatorIB = (IBoxTreeTerminator)rightItem;

                    // Terminators compare only their input, with the same null handling as demux
                    // and parallel.
                    if (_leftBoxTerminatorIB.Input == null && _rightBoxTerminatorIB.Input != null
                        || _leftBoxTerminatorIB.Input != null && _rightBoxTerminatorIB.Input == null)
                    {
                        return false;
                    }
                    if (_leftBoxTerminatorIB.Input != null && _rightBoxTerminatorIB.Input != null
                        && !Equals(_leftBoxTerminatorIB.Input, _rightBoxTerminatorIB.Input, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
                    {
                        return false;
                    }
                }
                else
                {
                    // Reached for an IBoxTree whose kind is not among those listed above.
                    throw new Exception("Unknown NWLItem");
                }
            }

            // Reached only when no check failed, including for items of a kind that no branch
            // handles.
            return true;
        }

        /// <inheritdoc/>
        public int GetHashCode(object item, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
        {
            // Every item hashes to 0, which stays consistent with Equals for any flag combination.
            // It also puts all items in one hash bucket, leaving every hash-based lookup to
            // Equals.
            return 0;
        }
        #endregion
    }
}
