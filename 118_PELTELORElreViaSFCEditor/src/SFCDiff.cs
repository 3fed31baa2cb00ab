/*
 * Compares two SFC implementation objects, flattens the result into one list of diff rows, and
 * rebuilds object trees from those rows for side-by-side display and for the merged result.
 * Calculate gets rows for each pair of segments from a diff engine component. It expands macros
 * and branches into start and end tag rows, with their nested content between them, so the nested
 * structure becomes a linear sequence addressed by row index. Callers set an accept state per row.
 * CreateVirtualSFCImplObj then builds a view tree for one side, and ResultingObject writes the
 * accepted result into a given object. Both builders walk the rows with a stack of open containers
 * and record which row each new node came from, so a node can be mapped back to its row; Calculate
 * must run before any row-based member.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SFCEditor
{
    /// <summary>
    /// Holds both inputs, the diff rows with one accept state per row, and the id-to-row maps
    /// filled by the tree builders; row indices are the "virtual lines" used by the accessors.
    /// </summary>
    class SFCDiff
    {
        /// <summary>
        /// Class ids handed to ComponentManager in CompareSegments: the first creates the diff
        /// engine, the second the comparer that engine uses for SFC elements.
        /// </summary>
        readonly static Guid GUID_DIFFENGINE = new Guid("{7C7CB79F-1A93-490b-A445-0323F024BFD1}");
        readonly static Guid GUID_SFC_ELEMENTS_COMPARER = new Guid("{33BFB6D1-5B33-4642-B31E-25B893A116B5}");

        /// <summary>
        /// The two objects being compared; they are only read, because the builders work on clones.
        /// </summary>
        private ISFCImplementationObject _implObjLeft;
        private ISFCImplementationObject _implObjRight;

        /// <summary>
        /// Passed unchanged to the diff engine on every segment comparison, so changing them needs
        /// a new Calculate.
        /// </summary>
        private Boolean _bIgnoreWhitespace;
        private Boolean _bIgnoreComments;
        private Boolean _bOpposeChanges;

        /// <summary>
        /// Flat rows produced by Calculate; null until Calculate yields at least one row.
        /// </summary>
        private IDiffItem[] _diffItems;
        /// <summary>
        /// Parallel to _diffItems with the same length; allocated with default values by Calculate
        /// and filled through SetAcceptState.
        /// </summary>
        private AcceptState[] _acceptStates;

        /// <summary>
        /// Map from the id of a node in a tree built by this class to the row it was built from;
        /// left is filled by CreateVirtualSFCImplObj(true) and by ResultingObject, right by
        /// CreateVirtualSFCImplObj(false).
        /// </summary>
        private LDictionary<Int64, Int32> _dictIdToIndexLeft;
        private LDictionary<Int64, Int32> _dictIdToIndexRight;

        /// <summary>
        /// Per-state row counts from the last Calculate; tag rows are excluded.
        /// </summary>
        private Int32 _nAdditionsCount;
        private Int32 _nDeletionsCount;
        private Int32 _nChangesCount;

        /// <summary>
        /// Both objects must be non-null; the three flags only take effect when Calculate runs.
        /// </summary>
        internal SFCDiff(ISFCImplementationObject implObjLeft, ISFCImplementationObject implObjRight, Boolean bIgnoreWhitespace, Boolean bIgnoreComments, Boolean bOpposeChanges)
        {
            if (null == implObjLeft) throw new ArgumentNullException("implObjLeft");
            if (null == implObjRight) throw new ArgumentNullException("implObjRight");

            _implObjLeft = implObjLeft;
            _implObjRight = implObjRight;

            _bIgnoreWhitespace = bIgnoreWhitespace;
            _bIgnoreComments = bIgnoreComments;
            _bOpposeChanges = bOpposeChanges;

            _dictIdToIndexLeft = new LDictionary<long, int>();
            _dictIdToIndexRight = new LDictionary<long, int>();
        }

        /// <summary>
        /// Indexes straight into the row array, so nVirtualLine must be within 0 and
        /// GetVirtualElementsCount() - 1.
        /// </summary>
        internal DiffState GetDiffState(Int32 nVirtualLine)
        {
            return _diffItems[nVirtualLine].DiffState;
        }

        internal AcceptState GetAcceptState(Int32 nVirtualLine)
        {
            return _acceptStates[nVirtualLine];
        }

        /// <summary>
        /// Only stores the choice. The counts and any tree built earlier are not updated; the
        /// virtual getters and ResultingObject read the new value the next time they run.
        /// </summary>
        internal void SetAcceptState(Int32 nVirtualLine, AcceptState acceptState)
        {
            IDiffItem diffItem = _diffItems[nVirtualLine];
            _acceptStates[nVirtualLine] = acceptState;
        }

        /// <summary>
        /// Valid after Calculate; tag rows for macros, branches and segments are not counted.
        /// </summary>
        internal Int32 AdditionsCount
        {
            get
            {
                return _nAdditionsCount;
            }
        }

        internal Int32 DeletionsCount
        {
            get
            {
                return _nDeletionsCount;
            }
        }

        internal Int32 ChangesCount
        {
            get
            {
                return _nChangesCount;
            }
        }

        /// <summary>
        /// Builds the flat row list in two phases: a root comparison, then a single forward walk
        /// that replaces each row holding a macro or branch with tag rows and inserts the contents
        /// after it. Because inserted rows sit after the current index, the same walk later reaches
        /// and expands nested macros and branches, so no recursion is needed. The order of start
        /// tag, contents and end tag is what lets the builders keep their stack balanced.
        /// </summary>
        internal void Calculate()
        {
            // Reset so that calling Calculate again does not add to the previous totals.
            _nAdditionsCount = 0;
            _nDeletionsCount = 0;
            _nChangesCount = 0;

            Int32 nIndex = 0;

            LList<IDiffItem> liDiffItems = new LList<IDiffItem>();

            // Seeds the list with the top-level rows at position 0; all later insertions go after
            // the row being handled.
            CompareSegments(_implObjLeft.Root, _implObjRight.Root, liDiffItems, 0);

            // Count is read on every pass because the loop body inserts and removes rows.
            while (nIndex < liDiffItems.Count)
            {
                IDiffItem diffItem = liDiffItems[nIndex];

                // Either side may be null for one-sided rows; tag rows are left unchanged by the
                // cases below, because every case tests for a macro or branch on at least one
                // side.
                ISFCElement sfcItemLeft = diffItem.LeftItem as ISFCElement;
                ISFCElement sfcItemRight = diffItem.RightItem as ISFCElement;

                // A branch paired with a macro cannot be expanded as one structure. Row N becomes
                // (null, macro, Addition) and row N+1 becomes (branch, null, Deletion). The
                // continue skips nIndex++, so row N is examined again and now matches the
                // right-only macro case, which replaces it with macro tag rows. The deletion row
                // is expanded when the walk reaches it.
                if (sfcItemLeft is ISFCBranch && sfcItemRight is ISFCMacro)
                {
                    IDiffItem diffItemAddition = new SFCDiffItem(null, sfcItemRight, DiffState.Addition);
                    IDiffItem diffItemDeletion = new SFCDiffItem(sfcItemLeft, null, DiffState.Deletion);

                    liDiffItems[nIndex] = diffItemAddition;
                    liDiffItems.Insert(nIndex + 1, diffItemDeletion);
                    continue;
                }
                else if (sfcItemLeft is ISFCMacro && sfcItemRight is ISFCBranch)
                {
                    // Mirror of the case above: the right-hand branch goes first as an addition
                    // and the left-hand macro follows as a deletion, and both are expanded on
                    // later passes.
                    IDiffItem diffItemAddition = new SFCDiffItem(null, sfcItemRight, DiffState.Addition);
                    IDiffItem diffItemDeletion = new SFCDiffItem(sfcItemLeft, null, DiffState.Deletion);

                    liDiffItems[nIndex] = diffItemAddition;
                    liDiffItems.Insert(nIndex + 1, diffItemDeletion);
                    continue;
                }
                else if (sfcItemLeft is ISFCBranch && sfcItemRight is ISFCBranch)
                {
                    // nPosBranch tracks the last row written for this branch. Example with two
                    // segments holding 1 and 2 elements, starting at row 0: BranchStart 0, segment
                    // start 1, content 2, end 3, segment start 4, content 5 and 6, end 7,
                    // BranchEnd 8.
                    var nPosBranch = nIndex;
                    // Each side gets its own tag id; start and end tags of the same side share it
                    // so the pair can be matched.
                    var guidTagBranchLeft = Guid.NewGuid();
                    var guidTagBranchRight = Guid.NewGuid();
                    SFCTag tagBranchStartLeft = new SFCTag(SFCTagType.BranchStart, guidTagBranchLeft, sfcItemLeft);
                    SFCTag tagBranchStartRight = new SFCTag(SFCTagType.BranchStart, guidTagBranchRight, sfcItemRight);
                    // This replaces diffItem on position nIndex
                    IDiffItem diffItemBranchStart = new SFCDiffItem(tagBranchStartLeft, tagBranchStartRight, diffItem.DiffState);
                    liDiffItems[nPosBranch] = diffItemBranchStart;

                    // Segments are paired by position. The longer branch sets the loop length, and
                    // missing segments on the shorter side become null.
                    var nSegmentCountBarnchLeft = (sfcItemLeft as ISFCBranch).SegmentCount;
                    var nSegmentCountBarnchRight = (sfcItemRight as ISFCBranch).SegmentCount;
                    var nSegmentsCount = Math.Max(nSegmentCountBarnchLeft, nSegmentCountBarnchRight);
                    for (var index = 0; index < nSegmentsCount; index++)
                    {
                        var guidTagBranchSegmentLeft = Guid.NewGuid();
                        var guidTagBranchSegmentRight = Guid.NewGuid();
                        ISFCSegment segmentLeft = index < nSegmentCountBarnchLeft ? (sfcItemLeft as ISFCBranch).GetSegment(index) : null;
                        ISFCSegment segmentRight = index < nSegmentCountBarnchRight ? (sfcItemRight as ISFCBranch).GetSegment(index) : null;
                        var tagBranchSegmentStartLeft = new SFCTag(SFCTagType.BranchSegmentStart, guidTagBranchSegmentLeft, segmentLeft);
                        var tagBranchSegmentStartRight = new SFCTag(SFCTagType.BranchSegmentStart, guidTagBranchSegmentRight, segmentRight);
                        tagBranchSegmentStartLeft.Index = tagBranchSegmentStartRight.Index = index;
                        // Stays Nothing when both segments exist, even if their contents differ,
                        // because the content rows carry their own states.
                        DiffState diffBranchSegmentState = DiffState.Nothing;
                        if (null == segmentLeft && null != segmentRight)            // segment added
                        {
                            diffBranchSegmentState = DiffState.Addition;
                        }
                        else if (null != segmentLeft && null == segmentRight)       // segment removed
                        {
                            diffBranchSegmentState = DiffState.Deletion;
                        }
                        var diffItem2 = new SFCDiffItem(tagBranchSegmentStartLeft, tagBranchSegmentStartRight, diffBranchSegmentState);
                        // The segment start goes right after the previous row of this branch:
                        // after BranchStart for index 0, after the last segment end otherwise.
                        liDiffItems.Insert(nPosBranch + 1, diffItem2);

                        // Contents go after the segment start; the returned count lets the
                        // position skip past them (for example 0 + 2 + 1 = 3 for one element after
                        // the start at row 1).
                        var nElementCount = CompareSegments(segmentLeft, segmentRight, liDiffItems, nPosBranch + 2);
                        nPosBranch += 2 + nElementCount;
                        var tagBranchSegmentEndLeft = new SFCTag(SFCTagType.BranchSegmentEnd, guidTagBranchSegmentLeft, segmentLeft);
                        var tagBranchSegmentEndRight = new SFCTag(SFCTagType.BranchSegmentEnd, guidTagBranchSegmentRight, segmentRight);
                        var diffItem3 = new SFCDiffItem(tagBranchSegmentEndLeft, tagBranchSegmentEndRight, diffBranchSegmentState);
                        // Inserted at nPosBranch, which now points just past the contents.
                        liDiffItems.Insert(nPosBranch, diffItem3);
                    }
                    // Moves past the last segment end; with no segments this is the row right
                    // after BranchStart.
                    nPosBranch += 1;
                    SFCTag tagBranchEndLeft = new SFCTag(SFCTagType.BranchEnd, guidTagBranchLeft, sfcItemLeft);
                    SFCTag tagBranchEndRight = new SFCTag(SFCTagType.BranchEnd, guidTagBranchRight, sfcItemRight);
                    IDiffItem diffItemBranchEnd = new SFCDiffItem(tagBranchEndLeft, tagBranchEndRight, diffItem.DiffState);
                    // The start and end rows take the diff state the engine gave the whole branch
                    // pair.
                    liDiffItems.Insert(nPosBranch, diffItemBranchEnd);                }
                else if (sfcItemLeft is ISFCBranch && !(sfcItemRight is ISFCBranch))
                {
                    // Handles a left branch whose partner is neither a branch nor a macro,
                    // including null. The partner, if any, is kept as an addition row before the
                    // deleted branch's rows.
                    Int32 nPosBranch = nIndex;

                    if (null != sfcItemRight)
                    {
                        IDiffItem diffItemAddition = new SFCDiffItem(null, sfcItemRight, DiffState.Addition);
                        liDiffItems[nPosBranch] = diffItemAddition;
                        nPosBranch++;
                    }
                    else
                    {
                        // Without a right partner, the original row is dropped and BranchStart
                        // takes its position.
                        liDiffItems.RemoveAt(nPosBranch);
                        //startpoint for add branchstart - posBranch stays the same
                    }
                    Guid guidTagBranchLeft = Guid.NewGuid();
                    Guid guidTagBranchRight = Guid.NewGuid();

                    SFCTag tagBranchStartLeft = new SFCTag(SFCTagType.BranchStart, guidTagBranchLeft, sfcItemLeft);
                    // The right-hand tags carry a null element, because that side has nothing
                    // here.
                    SFCTag tagBranchStartRight = new SFCTag(SFCTagType.BranchStart, guidTagBranchRight, null);
                    IDiffItem diffItemBranchStart = new SFCDiffItem(tagBranchStartLeft, tagBranchStartRight, DiffState.Deletion);
                    liDiffItems.Insert(nPosBranch, diffItemBranchStart);
                    nPosBranch++;
                    
                    // Every left segment becomes a deleted segment, and its contents are compared
                    // against null.
                    for (Int32 index = 0; index < (sfcItemLeft as ISFCBranch).SegmentCount; index++)
                    {
                        Guid guidTagBranchSegmentLeft = Guid.NewGuid();
                        Guid guidTagBranchSegmentRight = Guid.NewGuid();

                        ISFCSegment segmentLeft = (sfcItemLeft as ISFCBranch).GetSegment(index);
                        ISFCSegment segmentRight = null;

                        SFCTag tagBranchSegmentStartLeft = new SFCTag(SFCTagType.BranchSegmentStart, guidTagBranchSegmentLeft, segmentLeft);
                        SFCTag tagBranchSegmentStartRight = new SFCTag(SFCTagType.BranchSegmentStart, guidTagBranchSegmentRight, null);
                        tagBranchSegmentStartLeft.Index = tagBranchSegmentStartRight.Index = index;
                        IDiffItem diffItemAddition = new SFCDiffItem(tagBranchSegmentStartLeft, tagBranchSegmentStartRight, DiffState.Deletion);
                        liDiffItems.Insert(nPosBranch++, diffItemAddition);

                        // Advances past the inserted contents, so the segment end follows them.
                        Int32 nPosSegment = CompareSegments(segmentLeft, segmentRight, liDiffItems, nPosBranch);
                        nPosBranch = nPosBranch + nPosSegment;

                        SFCTag tagBranchSegmentEndLeft = new SFCTag(SFCTagType.BranchSegmentEnd, guidTagBranchSegmentLeft, segmentLeft);
                        SFCTag tagBranchSegmentEndRight = new SFCTag(SFCTagType.BranchSegmentEnd, guidTagBranchSegmentRight, null);
                        IDiffItem diffItemEnd = new SFCDiffItem(tagBranchSegmentEndLeft, tagBranchSegmentEndRight, DiffState.Deletion);
                        liDiffItems.Insert(nPosBranch, diffItemEnd);
                        nPosBranch++;
                    }

                    // BranchEnd goes after the last segment end, or straight after BranchStart
                    // when the branch has no segments.
                    SFCTag tagBranchEndLeft = new SFCTag(SFCTagType.BranchEnd, guidTagBranchLeft, sfcItemLeft);
                    SFCTag tagBranchEndRight = new SFCTag(SFCTagType.BranchEnd, guidTagBranchRight, null);
                    IDiffItem diffItemBranchEnd = new SFCDiffItem(tagBranchEndLeft, tagBranchEndRight, DiffState.Deletion);
                    liDiffItems.Insert(nPosBranch, diffItemBranchEnd);
                }
                else if (!(sfcItemLeft is ISFCBranch) && sfcItemRight is ISFCBranch)
                {
                    // Mirror of the left-only case: any left partner stays as a deletion row ahead
                    // of the added branch's tag rows, and the right-hand segments are compared
                    // against null.
                    Int32 nPosBranch = nIndex;

                    if (null != sfcItemLeft)
                    {
                        IDiffItem diffItemDeletion = new SFCDiffItem(sfcItemLeft, null, DiffState.Deletion);
                        liDiffItems[nPosBranch] = diffItemDeletion;
                        nPosBranch++;
                    }
                    else
                    {
                        liDiffItems.RemoveAt(nPosBranch);
                        //startpoint for add branchstart - posBranch stays the same
                    }
                    Guid guidTagBranchLeft = Guid.NewGuid();
                    Guid guidTagBranchRight = Guid.NewGuid();

                    // The left-hand tags carry a null element, because the left side has nothing
                    // here.
                    SFCTag tagBranchStartLeft = new SFCTag(SFCTagType.BranchStart, guidTagBranchLeft, null);
                    SFCTag tagBranchStartRight = new SFCTag(SFCTagType.BranchStart, guidTagBranchRight, sfcItemRight);
                    IDiffItem diffItemBranchStart = new SFCDiffItem(tagBranchStartLeft, tagBranchStartRight, DiffState.Addition);
                    liDiffItems.Insert(nPosBranch, diffItemBranchStart);
                    nPosBranch++;

                    for (Int32 index = 0; index < (sfcItemRight as ISFCBranch).SegmentCount; index++)
                    {
                        Guid guidTagBranchSegmentLeft = Guid.NewGuid();
                        Guid guidTagBranchSegmentRight = Guid.NewGuid();

                        ISFCSegment segmentLeft = null;
                        ISFCSegment segmentRight = (sfcItemRight as ISFCBranch).GetSegment(index);

                        SFCTag tagBranchSegmentStartLeft = new SFCTag(SFCTagType.BranchSegmentStart, guidTagBranchSegmentLeft, null);
                        SFCTag tagBranchSegmentStartRight = new SFCTag(SFCTagType.BranchSegmentStart, guidTagBranchSegmentRight, segmentRight);
                        tagBranchSegmentStartLeft.Index = tagBranchSegmentStartRight.Index = index;
                        IDiffItem diffItemAddition = new SFCDiffItem(tagBranchSegmentStartLeft, tagBranchSegmentStartRight, DiffState.Addition);
                        liDiffItems.Insert(nPosBranch++, diffItemAddition);

                        // nPosBranch already points past the segment start, so the contents follow
                        // it.
                        Int32 nPosSegment = CompareSegments(segmentLeft, segmentRight, liDiffItems, nPosBranch);
                        nPosBranch = nPosBranch + nPosSegment;

                        SFCTag tagBranchSegmentEndLeft = new SFCTag(SFCTagType.BranchSegmentEnd, guidTagBranchSegmentLeft, null);
                        SFCTag tagBranchSegmentEndRight = new SFCTag(SFCTagType.BranchSegmentEnd, guidTagBranchSegmentRight, segmentRight);
                        IDiffItem diffItemEnd = new SFCDiffItem(tagBranchSegmentEndLeft, tagBranchSegmentEndRight, DiffState.Addition);
                        liDiffItems.Insert(nPosBranch, diffItemEnd);
                        nPosBranch++;
                    }

                    // Closes the added branch after its last segment end.
                    SFCTag tagBranchEndLeft = new SFCTag(SFCTagType.BranchEnd, guidTagBranchLeft, null);
                    SFCTag tagBranchEndRight = new SFCTag(SFCTagType.BranchEnd, guidTagBranchRight, sfcItemRight);
                    IDiffItem diffItemBranchEnd = new SFCDiffItem(tagBranchEndLeft, tagBranchEndRight, DiffState.Addition);
                    liDiffItems.Insert(nPosBranch, diffItemBranchEnd);
                }
                else if (sfcItemLeft is ISFCMacro && !(sfcItemRight is ISFCMacro))
                {
                    // Unlike the branch cases, this advances nIndex itself. Example for row N with
                    // a right partner: N becomes the addition, MacroStart goes to N+1, MacroEnd to
                    // N+2, and the contents are inserted at N+2 so they push MacroEnd behind them.
                    // The loop's final nIndex++ then lands on the first content row.
                    if (null != sfcItemRight)
                    {
                        IDiffItem diffItemAddition = new SFCDiffItem(null, sfcItemRight, DiffState.Addition);
                        liDiffItems[nIndex] = diffItemAddition;
                        nIndex++;
                    }
                    else 
                    {
                        // Without a right partner, MacroStart takes over the removed row's
                        // position.
                        liDiffItems.RemoveAt(nIndex);
                    }
                    Guid guidTagMacroLeft = Guid.NewGuid();
                    Guid guidTagMacroRight = Guid.NewGuid();
                    SFCTag tagMacroStartLeft = new SFCTag(SFCTagType.MacroStart, guidTagMacroLeft, sfcItemLeft);
                    SFCTag tagMacroStartRight = new SFCTag(SFCTagType.MacroStart, guidTagMacroRight, null);
                    IDiffItem diffItemMacroStart = new SFCDiffItem(tagMacroStartLeft, tagMacroStartRight, DiffState.Deletion);
                    // Start and end are inserted next to each other first; the contents are placed
                    // between them below.
                    liDiffItems.Insert(nIndex, diffItemMacroStart);

                    SFCTag tagMacroEndLeft = new SFCTag(SFCTagType.MacroEnd, guidTagMacroLeft, sfcItemLeft);
                    SFCTag tagMacroEndRight = new SFCTag(SFCTagType.MacroEnd, guidTagMacroRight, null);
                    IDiffItem diffItemMacroEnd = new SFCDiffItem(tagMacroEndLeft, tagMacroEndRight, DiffState.Deletion);
                    liDiffItems.Insert(nIndex + 1, diffItemMacroEnd);

                    // Inserting at nIndex + 1 puts the contents between MacroStart and MacroEnd.
                    CompareSegments((sfcItemLeft as ISFCMacro).GetSegment(), null, liDiffItems, nIndex + 1);
                }
                else if (!(sfcItemLeft is ISFCMacro) && sfcItemRight is ISFCMacro)
                {
                    // Mirror of the left-only macro case: any left partner stays as a deletion
                    // row, and the added macro's contents are compared against null.
                    if (null != sfcItemLeft)
                    {
                        IDiffItem diffItemDeletion = new SFCDiffItem(sfcItemLeft, null, DiffState.Deletion);
                        liDiffItems[nIndex] = diffItemDeletion;
                        nIndex++;
                    }
                    else
                    {
                        liDiffItems.RemoveAt(nIndex);
                    }
                    Guid guidTagMacroLeft = Guid.NewGuid();
                    Guid guidTagMacroRight = Guid.NewGuid();
                    SFCTag tagMacroStartLeft = new SFCTag(SFCTagType.MacroStart, guidTagMacroLeft, null);
                    SFCTag tagMacroStartRight = new SFCTag(SFCTagType.MacroStart, guidTagMacroRight, sfcItemRight);
                    IDiffItem diffItemMacroStart = new SFCDiffItem(tagMacroStartLeft, tagMacroStartRight, DiffState.Addition);
                    liDiffItems.Insert(nIndex, diffItemMacroStart);

                    SFCTag tagMacroEndLeft = new SFCTag(SFCTagType.MacroEnd, guidTagMacroLeft, null);
                    SFCTag tagMacroEndRight = new SFCTag(SFCTagType.MacroEnd, guidTagMacroRight, sfcItemRight);
                    IDiffItem diffItemMacroEnd = new SFCDiffItem(tagMacroEndLeft, tagMacroEndRight, DiffState.Addition);
                    liDiffItems.Insert(nIndex + 1, diffItemMacroEnd);

                    CompareSegments(null, (sfcItemRight as ISFCMacro).GetSegment(), liDiffItems, nIndex + 1);
                }
                else if (sfcItemLeft is ISFCMacro && sfcItemRight is ISFCMacro)
                {
                    // Wir duerfen den Diff-State des MacroStart/MacroEnd nicht ueberschreiben(SubElement),
                    // sondern muessen ihn durch den berechneten ersetzen.
                    // Die Annahme, das auf MacroStart/MacroEnd Ebene der gleiche Diff-State vorliegt.

                    Guid guidTagMacroLeft = Guid.NewGuid();
                    // The original row becomes MacroStart, and MacroEnd is inserted right after
                    // it; both keep the state the engine gave the macro pair.
                    Guid guidTagMacroRight = Guid.NewGuid();
                    SFCTag tagMacroStartLeft = new SFCTag(SFCTagType.MacroStart, guidTagMacroLeft, sfcItemLeft);
                    SFCTag tagMacroStartRight = new SFCTag(SFCTagType.MacroStart, guidTagMacroRight, sfcItemRight);
                    IDiffItem diffItemMacroStart = new SFCDiffItem(tagMacroStartLeft, tagMacroStartRight, diffItem.DiffState);
                    liDiffItems[nIndex] = diffItemMacroStart;

                    SFCTag tagMacroEndLeft = new SFCTag(SFCTagType.MacroEnd, guidTagMacroLeft, sfcItemLeft);
                    SFCTag tagMacroEndRight = new SFCTag(SFCTagType.MacroEnd, guidTagMacroRight, sfcItemRight);
                    IDiffItem diffItemMacroEnd = new SFCDiffItem(tagMacroEndLeft, tagMacroEndRight, diffItem.DiffState);
                    liDiffItems.Insert(nIndex + 1, diffItemMacroEnd);

                    // The two macro segments are diffed and their rows placed between the start
                    // and end tags.
                    CompareSegments((sfcItemLeft as ISFCMacro).GetSegment(), (sfcItemRight as ISFCMacro).GetSegment(), liDiffItems, nIndex + 1);
                }

                // For expanded rows this moves onto the first row inserted after the current one,
                // so nested content is expanded next.
                nIndex++;
            }
            // An empty list leaves both arrays as they were, which is null when no earlier
            // Calculate produced rows.
            if (liDiffItems.Count > 0)
            {
                _diffItems = liDiffItems.ToArray();
                // A fresh accept-state array, so every choice made before is discarded.
                _acceptStates = new AcceptState[_diffItems.Length];
            }

            if (null != _diffItems)
            {
                for (Int32 i = 0; i < _diffItems.Length; i++)
                {
                    IDiffItem diffItem = _diffItems[i];

                    // Every tag row built above has tags on both sides, so checking the left item
                    // is enough to skip structure rows.
                    if (diffItem.LeftItem is SFCTag)
                        continue;

                    // Rows with state Nothing are not counted.
                    switch (diffItem.DiffState)
                    {
                        case DiffState.Deletion:
                            _nDeletionsCount++;
                            break;
                        case DiffState.Change:
                            _nChangesCount++;
                            break;
                        case DiffState.Addition:
                            _nAdditionsCount++;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Diffs the flattened elements of two segments and inserts the resulting rows at
        /// nInsertPos. It returns how many rows were inserted so callers can move their positions
        /// past them, or 0 when there is no list or a component could not be created. A null
        /// segment counts as an empty element list.
        /// </summary>
        internal Int32 CompareSegments(ISFCSegment sfcSegmentLeft, ISFCSegment sfcSegmentRight, LList<IDiffItem> diffItemsSegment, Int32 nInsertPos)
        {
            if (null == diffItemsSegment)
                return 0;

            ReadOnlyCollection<ISFCElement> sfcElementsLeft = this.SeparateSFCElements(sfcSegmentLeft);
            ReadOnlyCollection<ISFCElement> sfcElementsRight = this.SeparateSFCElements(sfcSegmentRight);

            // New component instances are created on every call through ComponentManager; the
            // casts assume the registered classes implement these interfaces.
            IDiffEngine diffEngine = (IDiffEngine)ComponentManager.Singleton.CreateInstance(GUID_DIFFENGINE);
            IDiffComparer diffComparer = (IDiffComparer)ComponentManager.Singleton.CreateInstance(GUID_SFC_ELEMENTS_COMPARER);
            if (null != diffEngine
                && null != diffComparer)
            {
                // The engine receives the two element lists, the comparer and the stored flags.
                IDiffItem[] diffItems = diffEngine.Compare(sfcElementsLeft, sfcElementsRight, diffComparer, _bIgnoreWhitespace, _bIgnoreComments, true, _bOpposeChanges);
                if (null != diffItems)
                {
                    diffItemsSegment.InsertRange(nInsertPos, diffItems);
                }
                return diffItems.Length;
            }
            return 0;
        }

        /// <summary>
        /// Returns -1 when the id was not recorded by the last left-side build.
        /// </summary>
        internal Int32 GetLeftDiffIndex(Int64 id)
        {
            Int32 nDiffIndex;
            if (_dictIdToIndexLeft.TryGetValue(id, out nDiffIndex))
            {
                return nDiffIndex;
            }

            return -1;
        }

        /// <summary>
        /// Returns -1 when the id was not recorded by the last CreateVirtualSFCImplObj(false).
        /// </summary>
        internal Int32 GetRightDiffIndex(Int64 id)
        {
            Int32 nDiffIndex;
            if (_dictIdToIndexRight.TryGetValue(id, out nDiffIndex))
            {
                return nDiffIndex;
            }

            return -1;
        }

        /// <summary>
        /// Collects a segment's elements with the SFCElementSeparator visitor. A null segment
        /// yields an empty read-only list, which is what lets one-sided comparisons pass null.
        /// </summary>
        private ReadOnlyCollection<ISFCElement> SeparateSFCElements(ISFCSegment sfcSegment)
        {
            LList<ISFCElement> liSFCElements = new LList<ISFCElement>();
            if (null != sfcSegment)
            {
                SFCElementSeparator sfcElementSeparator = new SFCElementSeparator(sfcSegment);
                sfcSegment.Accept(sfcElementSeparator);

                liSFCElements.AddRange(sfcElementSeparator.Elements);
            }
            return liSFCElements.AsReadOnly();
        }

        /// <summary>
        /// Needs Calculate to have produced rows first.
        /// </summary>
        internal Int32 GetVirtualElementsCount()
        {
            return _diffItems.Length;
        }

        /// <summary>
        /// Removes from the front until the segment is empty; the builders call it on clones so
        /// their children can be re-added from the rows.
        /// </summary>
        internal void RemoveSegmentContent(ISFCSegment sfcSegment)
        {
            while (sfcSegment.ElementCount > 0)
                sfcSegment.RemoveElement(0);
        }

        /// <summary>
        /// Empties a cloned step, because its action associations arrive as separate rows and are
        /// re-attached afterwards.
        /// </summary>
        internal void RemoveActionAssociations(ISFCStep sfcStep)
        {
            while (0 < sfcStep.ActionCount)
                sfcStep.RemoveActionAssociation(0);
        }

        /// <summary>
        /// Empties a cloned branch, because its segments arrive as BranchSegmentStart rows.
        /// </summary>
        internal void RemoveSegments(ISFCBranch sfcBranch)
        {
            while (0 < sfcBranch.SegmentCount)
                sfcBranch.RemoveSegment(0);
        }

        /// <summary>
        /// Builds a tree for one side of the view, with one node for each row that yields an
        /// element. A row missing on this side takes the other side's element, so both views get a
        /// node for it. Containers are cloned, emptied and refilled row by row, and each appended
        /// node's id is mapped to its row for later lookups.
        /// </summary>
        internal ISFCImplementationObject CreateVirtualSFCImplObj(Boolean bLeft)
        {
            ISFCImplementationObject implObj;

            LStack<ISFCElement> stackSFCElements = new LStack<ISFCElement>();

            if (bLeft)
            {
                // Works on a clone, so the compared objects are not changed; the owner is set
                // explicitly on the clone.
                implObj = (_implObjLeft as ICloneable).Clone() as ISFCImplementationObject;
                implObj.OwnerObject = _implObjLeft.OwnerObject;
                // The map for this side is replaced, so ids from an earlier build of that side are
                // dropped.
                _dictIdToIndexLeft = new LDictionary<long, int>();
            }
            else
            {
                implObj = (_implObjRight as ICloneable).Clone() as ISFCImplementationObject;
                implObj.OwnerObject = _implObjRight.OwnerObject;
                _dictIdToIndexRight = new LDictionary<long, int>();
            }

            // The root is emptied and then refilled from the rows.
            this.RemoveSegmentContent(implObj.Root);

            Int32 i = 0;
            // The stack top is where the next node goes: a segment for elements, or a branch
            // between segment rows. Tag rows push and pop it, and that relies on the start and end
            // order Calculate produced.
            stackSFCElements.Push(implObj.Root);
            while (i < _diffItems.Length)
            {
                ISFCElement sfcElement = null;
                ISFCElement sfcElementRight = null;
                if (bLeft)
                {
                    // The element this side shows, and the other side's element as a fallback.
                    sfcElement = this.GetVirtualLeftSFCElement(i);
                    sfcElementRight = this.GetVirtualRightSFCElement(i);
                }
                else
                {
                    sfcElement = this.GetVirtualRightSFCElement(i);
                    sfcElementRight = this.GetVirtualLeftSFCElement(i);
                }
                // take the Element on the other side if this side is empty
                if (null == sfcElement)
                {
                    sfcElement = sfcElementRight;
                }
                Debug.Assert(null != sfcElement);
                if (null != sfcElement)
                {
                    // Tag rows open or close containers instead of adding plain elements.
                    if (sfcElement is SFCTag)
                    {
                        SFCTag tag = sfcElement as SFCTag;
                        switch (tag.TagType)
                        {
                            case SFCTagType.MacroStart:
                                // The macro is cloned, emptied and appended, and its segment
                                // becomes the target for the rows up to MacroEnd.
                                ISFCMacro macro = (tag.Element as ISFCMacro as ICloneable).Clone() as ISFCMacro;
                                ISFCSegment macroSegment = macro.GetSegment();
                                Debug.Assert(null != macroSegment);
                                this.RemoveSegmentContent(macroSegment);
                                this.AppendElement(stackSFCElements.Peek() as ISFCSegment, macro, i, bLeft);
                                stackSFCElements.Push(macroSegment);
                                break;
                            // Returns to the container that was active before the matching start
                            // row.
                            case SFCTagType.MacroEnd:
                                stackSFCElements.Pop();
                                break;
                            case SFCTagType.BranchStart:
                                // The branch is cloned and stripped of segments, then pushed so
                                // the following segment rows attach to it.
                                ISFCBranch branch = (tag.Element as ISFCBranch as ICloneable).Clone() as ISFCBranch;
                                this.RemoveSegments(branch);
                                this.AppendElement(stackSFCElements.Peek() as ISFCSegment, branch, i, bLeft);
                                stackSFCElements.Push(branch);
                                break;
                            case SFCTagType.BranchEnd:
                                Debug.Assert(stackSFCElements.Peek() is ISFCBranch);
                                stackSFCElements.Pop();
                                break;
                            case SFCTagType.BranchSegmentStart:
                                Int32 index = tag.Index;
                                ISFCBranch branchElement = stackSFCElements.Peek() as ISFCBranch;
                                Debug.Assert(null != branchElement);
                                // The segment is cloned, emptied and appended to the branch on
                                // top, then pushed so its content rows land inside it.
                                ISFCSegment segment = (tag.Element as ISFCSegment as ICloneable).Clone() as ISFCSegment;
                                this.RemoveSegmentContent(segment);
                                this.AppendSegment(stackSFCElements.Peek() as ISFCBranch, segment, i, bLeft);
                                stackSFCElements.Push(segment);
                                break;
                            case SFCTagType.BranchSegmentEnd:
                                stackSFCElements.Pop();
                                break;
                        }
                    }
                    else if (sfcElement is ISFCStep)
                    {
                        // Steps are added without their actions, because the following
                        // action-association rows re-attach them.
                        ISFCStep sfcStep = (sfcElement as ICloneable).Clone() as ISFCStep;
                        this.RemoveActionAssociations(sfcStep);
                        this.AppendElement(stackSFCElements.Peek() as ISFCSegment, sfcStep, i, bLeft);
                    }
                    else if (sfcElement is ISFCActionAssociation)
                    {
                        // An action row attaches to the nearest step before it in the current
                        // segment.
                        ISFCSegment sfcSegment = stackSFCElements.Peek() as ISFCSegment;
                        ISFCStep sfcStep = this.GetLastStepOfSegment(sfcSegment);
                        Debug.Assert(null != sfcStep);
                        ISFCActionAssociation sfcActionAsssociation = (sfcElement as ICloneable).Clone() as ISFCActionAssociation;
                        this.AppendActionAssociation(sfcStep, sfcActionAsssociation, i, bLeft);
                    }
                    else
                    {
                        // Any other element is cloned and appended to the current segment.
                        ISFCElement sfcElementDuplicated = (sfcElement as ICloneable).Clone() as ISFCElement;
                        this.AppendElement(stackSFCElements.Peek() as ISFCSegment, sfcElementDuplicated as ISFCSegmentElement, i, bLeft);
                    }
                }
                // Every row is visited once, in order.
                i++;
            }

            return implObj;
        }

        /// <summary>
        /// Scans from the end and skips elements that are not steps; returns null if the segment
        /// has no step.
        /// </summary>
        private ISFCStep GetLastStepOfSegment(ISFCSegment sfcSegment)
        {
            Debug.Assert(sfcSegment != null);
            for (Int32 index = sfcSegment.ElementCount - 1; index >= 0; index--)
            {
                ISFCStep sfcStep = sfcSegment.GetElement(index) as ISFCStep;
                if (null != sfcStep)
                {
                    return sfcStep;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends the node, then reads the id back from the element now last in the segment and
        /// maps it to the row, so the recorded key is the id the container holds after the append.
        /// </summary>
        private void AppendElement(ISFCSegment sfcSegment, ISFCSegmentElement sfcElementToAppend, Int32 nDiffLine, Boolean bLeft)
        {
            Debug.Assert(null != sfcSegment);
            Debug.Assert(null != sfcElementToAppend);
            Int64 id = sfcElementToAppend.Id;

            sfcSegment.AppendElement(sfcElementToAppend);
            Int64 idToAdd = sfcSegment.GetElement(sfcSegment.ElementCount - 1).Id;

            if (bLeft)
                _dictIdToIndexLeft.Add(idToAdd, nDiffLine);
            else
                _dictIdToIndexRight.Add(idToAdd, nDiffLine);
        }
        /// <summary>
        /// Same pattern for a segment appended to a branch: the id is read from the branch's last
        /// segment.
        /// </summary>
        private void AppendSegment(ISFCBranch sfcBranch, ISFCSegment sfcSegmentToAppend, Int32 nDiffLine, Boolean bLeft)
        {
            Debug.Assert(null != sfcBranch);
            Debug.Assert(null != sfcSegmentToAppend);
            Int64 id = sfcSegmentToAppend.Id;

            sfcBranch.AppendSegment(sfcSegmentToAppend);
            long idToAdd = sfcBranch.GetSegment(sfcBranch.SegmentCount - 1).Id;
            if (bLeft)
                _dictIdToIndexLeft.Add(idToAdd, nDiffLine);
            else
                _dictIdToIndexRight.Add(idToAdd, nDiffLine);
        }
        /// <summary>
        /// Same pattern for an action association: the id is read from the step's last association.
        /// </summary>
        private void AppendActionAssociation(ISFCStep sfcStep, ISFCActionAssociation sfcActionAssociationToAppend, Int32 nDiffLine, Boolean bLeft)
        {
            Debug.Assert(null != sfcStep);
            Debug.Assert(null != sfcActionAssociationToAppend);

            Int64 id = sfcActionAssociationToAppend.Id;

            sfcStep.AppendActionAssociation(sfcActionAssociationToAppend);

            Int64 idToAdd = sfcStep.GetActionAssociation(sfcStep.ActionCount - 1).Id;
            if (bLeft)
                _dictIdToIndexLeft.Add(idToAdd, nDiffLine);
            else
                _dictIdToIndexRight.Add(idToAdd, nDiffLine);
        }

        /// <summary>
        /// Left view, following the accept state. Deletion returns the left item for both accept
        /// states. Change returns the item of the accepted side. Addition returns the right item
        /// only when the right side is accepted. Nothing returns the left item. Any other accept or
        /// diff state fails a debug assertion and yields null.
        /// </summary>
        internal ISFCElement GetVirtualLeftSFCElement(Int32 nIndex)
        {
            IDiffItem diffItem = _diffItems[nIndex];

            switch (diffItem.DiffState)
            {
                case DiffState.Deletion:
                    {
                        AcceptState acceptState = _acceptStates[nIndex];
                        switch (acceptState)
                        {
                            case AcceptState.AcceptLeft:
                            case AcceptState.AcceptRight:
                                return diffItem.LeftItem as ISFCElement;
                            default:
                                Debug.Fail("Unexpected accept-state");
                                break;
                        }
                        return null;
                    }
                case DiffState.Change:
                    {
                        AcceptState acceptState = _acceptStates[nIndex];
                        switch (acceptState)
                        {
                            // Picks the accepted side: for example, AcceptRight on a changed step
                            // shows the right step in the left view.
                            case AcceptState.AcceptRight:
                                if (null != diffItem.RightItem)
                                    return diffItem.RightItem as ISFCElement;
                                return null; // nicht einfügen
                            case AcceptState.AcceptLeft:
                                if (null != diffItem.LeftItem)
                                    return diffItem.LeftItem as ISFCElement;
                                return null;
                            default:
                                Debug.Fail("Unexpected accept-state");
                                break;
                        }
                        return null;
                    }
                // With AcceptLeft this returns null, and CreateVirtualSFCImplObj then falls back
                // to the right item.
                case DiffState.Addition:
                    {
                        AcceptState acceptState = _acceptStates[nIndex];
                        switch (acceptState)
                        {
                            case AcceptState.AcceptRight:
                                return diffItem.RightItem as ISFCElement;
                            case AcceptState.AcceptLeft:
                                return null; // nicht einfügen
                            default:
                                Debug.Fail("Unexpected accept-state");
                                break;
                        }
                        return null;
                    }
                case DiffState.Nothing:
                    return diffItem.LeftItem as ISFCElement;
                default:
                    Debug.Fail("Unexpected diff-state");
                    break;
            }
            return null;
        }

        /// <summary>
        /// Right view, which ignores the accept state except in the Change branch, and both choices
        /// there return the right item. Deletions yield null, so the builder falls back to the left
        /// item.
        /// </summary>
        internal ISFCElement GetVirtualRightSFCElement(Int32 nIndex)
        {
            IDiffItem diffItem = _diffItems[nIndex];

            switch (diffItem.DiffState)
            {
                case DiffState.Deletion:
                    return null; // nicht einfügen
                case DiffState.Addition:
                    if (null != diffItem.RightItem)
                        return diffItem.RightItem as ISFCElement;
                    return null;
                case DiffState.Nothing:
                    if (null == diffItem.RightItem)
                        return null;

                    return diffItem.RightItem as ISFCElement;
                case DiffState.Change:
                    {
                        AcceptState acceptState = _acceptStates[nIndex];
                        switch (acceptState)
                        {
                            case AcceptState.AcceptRight:
                                if (null != diffItem.RightItem)
                                    return diffItem.RightItem as ISFCElement;
                                return null; // nicht einfügen
                            case AcceptState.AcceptLeft:
                                if (null != diffItem.RightItem)
                                    return diffItem.RightItem as ISFCElement;
                                return null;
                            default:
                                Debug.Fail("Unexpected accept-state");
                                break;
                        }
                        return null;
                    }
                default:
                    Debug.Fail("Unexpected diff-state");
                    break;
            }
            return null;
        }

        /// <summary>
        /// Null until Calculate produces rows.
        /// </summary>
        internal IDiffItem[] DiffItems
        {
            get { return _diffItems; }
        }

        /// <summary>
        /// Returns null for an index at or beyond the end instead of throwing.
        /// </summary>
        internal IDiffItem GetDiffItem(Int32 nIndex)
        {
            if (_diffItems.Length > nIndex)
                return (_diffItems[nIndex]);
            return null;
        }

        /// <summary>
        /// Maps a node from a tree built by this instance back to its row and accept state. The
        /// node must have been built by the matching side's builder, otherwise the index is -1. A
        /// MacroStart row is returned as a new item pairing the two macros themselves, so callers
        /// see macros instead of tags; other rows are returned as stored.
        /// </summary>
        internal IDiffItem GetDiffItem(ISFCElement sfcElement, Boolean bLeft, out AcceptState acceptState, out Int32 nIndex)
        {
            nIndex = -1;
            nIndex = bLeft ? this.GetLeftDiffIndex(sfcElement.Id) : this.GetRightDiffIndex(sfcElement.Id);
            Debug.Assert(-1 != nIndex);
            IDiffItem diffItem = _diffItems[nIndex];
            acceptState = _acceptStates[nIndex];
            if (diffItem.LeftItem is SFCTag
                && (diffItem.LeftItem as SFCTag).TagType == SFCTagType.MacroStart)
            {
                SFCTag leftSFCTag = diffItem.LeftItem as SFCTag;
                SFCTag rightSFCTag = diffItem.RightItem as SFCTag;
                Debug.Assert(null != rightSFCTag);
                Debug.Assert(rightSFCTag.TagType == SFCTagType.MacroStart);
                SFCDiffItem diffItemReal = new SFCDiffItem(leftSFCTag.Element, rightSFCTag.Element, diffItem.DiffState);
                return diffItemReal;
            }
            return diffItem;
        }

        /// <summary>
        /// Writes the merged result into implObj itself: its root is emptied and refilled from the
        /// rows according to each accept state. Branch-structure tags are kept for rejected branch
        /// rows, so the stack stays balanced. Deleted macros rejected in favour of the right side
        /// are removed after the walk, and a cleaner visitor then runs over the root.
        /// </summary>
        internal void ResultingObject(ISFCImplementationObject implObj)
        {
            LStack<ISFCElement> stackSFCElements = new LStack<ISFCElement>();

            // Every node here is recorded with bLeft true, so the left map now refers to this
            // result tree.
            _dictIdToIndexLeft = new LDictionary<long, int>();

            this.RemoveSegmentContent(implObj.Root);

            Int32 i = 0;
            stackSFCElements.Push(implObj.Root);
            // Ids of macros to take out after the walk.
            LList<Int64> liIdsToRemove = new LList<Int64>();
            while (i < _diffItems.Length)
            {
                ISFCElement sfcElementLeft = null;
                ISFCElement sfcElementRight = null;
                // Reads the row and its choice; the left variable ends up holding the element to
                // build, or null to skip the row.
                IDiffItem diffItem = _diffItems[i];
                AcceptState acceptState = _acceptStates[i];
                sfcElementLeft = diffItem.LeftItem as ISFCElement;
                sfcElementRight = diffItem.RightItem as ISFCElement;
                // There is no default branch: with any other accept state the left item is used as
                // it is.
                switch (acceptState)
                {
                    case AcceptState.AcceptLeft:
                        // Rejecting an addition drops the row, except for branch-structure tags.
                        if (diffItem.DiffState == DiffState.Addition)
                        {
                            if (sfcElementLeft is SFCTag)
                            {
                                if ((sfcElementLeft as SFCTag).TagType == SFCTagType.BranchStart
                                    || (sfcElementLeft as SFCTag).TagType == SFCTagType.BranchSegmentStart
                                    || (sfcElementLeft as SFCTag).TagType == SFCTagType.BranchEnd
                                    || (sfcElementLeft as SFCTag).TagType == SFCTagType.BranchSegmentEnd)
                                {
                                    // The right-hand tag is used so the branch and its segments
                                    // are still opened and closed, keeping stack pushes and pops
                                    // paired while the added content rows are dropped.
                                    sfcElementLeft = sfcElementRight;
                                    // branch already added
                                    break;
                                }
                            }
                            // Covers added macro start and end rows together, so neither tag of a
                            // rejected macro changes the stack.
                            sfcElementLeft = null;
                        }
                        break;
                    // Accepting the right side uses the right item for every row that is not a
                    // deletion.
                    case AcceptState.AcceptRight:
                        // A deletion here means the left-only item is rejected; branch-structure
                        // tags switch to the right-hand tag as in the addition case.
                        if (diffItem.DiffState == DiffState.Deletion)
                        {
                            if (sfcElementLeft is SFCTag)
                            {
                                if ((sfcElementLeft as SFCTag).TagType == SFCTagType.BranchStart
                                    || (sfcElementLeft as SFCTag).TagType == SFCTagType.BranchSegmentStart
                                    || (sfcElementLeft as SFCTag).TagType == SFCTagType.BranchEnd
                                    || (sfcElementLeft as SFCTag).TagType == SFCTagType.BranchSegmentEnd)
                                {
                                    sfcElementLeft = sfcElementRight;
                                    // branch already added
                                    break;
                                }
                            }
                            // A deleted macro rejected in favour of the right side is still built
                            // from its start row and closed by its end row. Its id is queued and
                            // the macro is removed from its parent segment after the walk.
                            if (sfcElementLeft is SFCTag
                                && (sfcElementLeft as SFCTag).TagType == SFCTagType.MacroStart)
                            {
                                // The row is still built so its MacroEnd can pop the stack.
                                liIdsToRemove.Add((sfcElementLeft as SFCTag).Element.Id);
                            }
                            else if (!(sfcElementLeft is SFCTag
                                && (sfcElementLeft as SFCTag).TagType == SFCTagType.MacroEnd)) sfcElementLeft = null;
                        }
                        else sfcElementLeft = sfcElementRight;
                        // Non-deletion rows take the right item, including Nothing rows.
                        break;
                }

                // The same construction as the virtual builder follows, always recorded on the
                // left map.
                if (null != sfcElementLeft)
                {
                    if (sfcElementLeft is SFCTag)
                    {
                        SFCTag tag = sfcElementLeft as SFCTag;
                        switch (tag.TagType)
                        {
                            case SFCTagType.MacroStart:
                                // The macro is cloned, emptied, appended and pushed so its content
                                // rows go inside it.
                                ISFCMacro macro = (tag.Element as ISFCMacro as ICloneable).Clone() as ISFCMacro;
                                ISFCSegment macroSegment = macro.GetSegment();
                                Debug.Assert(null != macroSegment);
                                this.RemoveSegmentContent(macroSegment);
                                this.AppendElement(stackSFCElements.Peek() as ISFCSegment, macro, i, true);
                                stackSFCElements.Push(macroSegment);
                                break;
                            case SFCTagType.MacroEnd:
                                stackSFCElements.Pop();
                                break;
                            // The branch is cloned, its segments removed, then it is appended and
                            // pushed for its segment rows.
                            case SFCTagType.BranchStart:
                                ISFCBranch branch = (tag.Element as ISFCBranch as ICloneable).Clone() as ISFCBranch;
                                this.RemoveSegments(branch);
                                this.AppendElement(stackSFCElements.Peek() as ISFCSegment, branch, i, true);
                                stackSFCElements.Push(branch);
                                break;
                            case SFCTagType.BranchEnd:
                                Debug.Assert(stackSFCElements.Peek() is ISFCBranch);
                                stackSFCElements.Pop();
                                break;
                            // The segment is cloned, emptied and appended to the branch on top,
                            // then pushed for its contents.
                            case SFCTagType.BranchSegmentStart:
                                Int32 index = tag.Index;
                                ISFCBranch branchElement = stackSFCElements.Peek() as ISFCBranch;
                                Debug.Assert(null != branchElement);
                                ISFCSegment segment = (tag.Element as ISFCSegment as ICloneable).Clone() as ISFCSegment;
                                this.RemoveSegmentContent(segment);
                                this.AppendSegment(stackSFCElements.Peek() as ISFCBranch, segment, i, true);
                                stackSFCElements.Push(segment);
                                break;
                            case SFCTagType.BranchSegmentEnd:
                                stackSFCElements.Pop();
                                break;
                        }
                    }
                    else if (sfcElementLeft is ISFCStep)
                    {
                        // Actions are stripped from the step, because association rows follow it.
                        ISFCStep sfcStep = (sfcElementLeft as ICloneable).Clone() as ISFCStep;
                        this.RemoveActionAssociations(sfcStep);
                        this.AppendElement(stackSFCElements.Peek() as ISFCSegment, sfcStep, i, true);
                    }
                    else if (sfcElementLeft is ISFCActionAssociation)
                    {
                        // Unlike the virtual builder, this takes the segment's last element as the
                        // step and appends the association object from the row without cloning it.
                        ISFCSegment sfcSegment = stackSFCElements.Peek() as ISFCSegment;
                        Debug.Assert(null != sfcSegment);
                        ISFCStep sfcStep = sfcSegment.GetElement(sfcSegment.ElementCount - 1) as ISFCStep;
                        Debug.Assert(null != sfcStep);
                        this.AppendActionAssociation(sfcStep, sfcElementLeft as ISFCActionAssociation, i, true);
                    }
                    else
                    {
                        // Other elements are cloned and appended to the current segment.
                        ISFCElement sfcElementDuplicated = (sfcElementLeft as ICloneable).Clone() as ISFCElement;
                        this.AppendElement(stackSFCElements.Peek() as ISFCSegment, sfcElementDuplicated as ISFCSegmentElement, i, true);
                    }
                }
                i++;
            }

            // Going backwards handles later macros first, including ones nested inside an earlier
            // queued macro, before the macro that encloses them.
            for (Int32 index = liIdsToRemove.Count - 1; index >= 0; index--)
            {
                Int64 id = liIdsToRemove[index];
                // Looked up by the queued id in the result tree, then removed from the segment
                // named by its parent id.
                ISFCMacro macro = implObj.FindItem(id) as ISFCMacro;
                ISFCSegment segment = implObj.FindItem(macro.IdParent) as ISFCSegment;
                segment.Remove(macro);
            }
            // Runs only after all rows are built and the queued macros are removed.
            SFCCleaner cleaner = new SFCCleaner(null);
            implObj.Root.Accept(cleaner);
        }
    }
}
