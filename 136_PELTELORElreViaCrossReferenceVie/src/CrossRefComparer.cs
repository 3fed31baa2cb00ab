/*
 * Orders cross-reference nodes for sorted lists. CrossRefComparer ranks nodes by string value 0,
 * or in wildcard mode by value 1 and then value 0. It then puts Write accesses ahead of other
 * accesses and finally orders by SequenceNumber. Its static overloads let callers compare without
 * an instance, and the two-argument overload reads the shared static flag. CrossRefColumnComparer
 * sorts by a single column index; CrossRefModel.SortByColumn builds a new one for each sort,
 * passing the direction it has just toggled. Both comparers treat the same reference as equal, and
 * both cast their arguments to CrossRefNode without checking.
 */
using System;
using System.Collections;

namespace PELTELOR.ElreVia.CrossReferenceView
{
    /// <summary>
    /// higher performance comparer, doesn't check interfaces, only standard CrossRefs
    /// </summary>
    internal class CrossRefComparer : IComparer
    {
        #region CrossRefComparer

        /// <summary>
        /// Wildcard setting shared by every caller of the two-argument sCompare overload; it is
        /// read at each call, so a change takes effect on the next comparison.
        /// </summary>
        public static bool s_bWithWildcards;

        /// <summary>
        /// Per-instance wildcard setting fixed at construction; Compare passes it on, so instances
        /// do not depend on the static flag.
        /// </summary>
        private bool _bWithWildcards = false;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CrossRefComparer(bool bWithWildcards)
        {
            _bWithWildcards = bWithWildcards;
        }

        /// <summary>
        /// Compares two cross references.
        /// </summary>
        /// <param name="o1">First CrossRef object to compare.</param>
        /// <param name="o2">Second CrossRef object to compare.</param>
        /// <returns>1 if the first object is "greater" than the second, 0 if they are equals and -1 else.</returns>
        public int Compare(object o1, object o2)
        {
            return sCompare(o1, o2, _bWithWildcards);
        }

        public static int sCompare(object o1, object o2)
        {
            // Same ordering as the instance comparer, but the wildcard mode comes from the static
            // s_bWithWildcards at the moment of the call.
            return sCompare(o1, o2, CrossRefComparer.s_bWithWildcards);
        }

        public static int sCompare(object o1, object o2, bool bWithWildcards)
        {
            // Reference equality short-circuits before the casts, so the same node, or two null
            // references, compare as 0 without reading any values.
            if (o1 == o2)
            {
                return 0;
            }

            // Direct casts: any non-null argument that is not a CrossRefNode throws
            // InvalidCastException here.
            CrossRefNode node1 = (CrossRefNode)o1;
            CrossRefNode node2 = (CrossRefNode)o2;

            int iSortValue = 0;

            // In wildcard mode value 1 is the primary key and value 0 only breaks its ties;
            // otherwise value 0 alone is the key. string.CompareTo compares with the current
            // culture, so the resulting order can vary with the culture setting.
            if (bWithWildcards)
            {
                iSortValue = node1.GetStringValue(1, true).CompareTo(node2.GetStringValue(1, true));

                if (iSortValue == 0)
                {
                    iSortValue = node1.GetStringValue(0, true).CompareTo(node2.GetStringValue(0, true));
                }
            }
            else
            {
                iSortValue = node1.GetStringValue(0, true).CompareTo(node2.GetStringValue(0, true));
            }

            // Equal keys fall back to access: a Write node sorts before a non-Write one, e.g.
            // node1 Write and node2 Read gives -1, so node1 comes first. When both or neither are
            // Write, the lower SequenceNumber comes first, and only identical sequence numbers
            // yield 0.
            if (iSortValue == 0)
            {
                if (node1.AccessInfo.Access == Core.LanguageModel.AccessFlag.Write
                    && node2.AccessInfo.Access != Core.LanguageModel.AccessFlag.Write)
                {
                    return -1;
                }
                else if (node2.AccessInfo.Access == Core.LanguageModel.AccessFlag.Write
                         && node1.AccessInfo.Access != Core.LanguageModel.AccessFlag.Write)
                {
                    return 1;
                }
                else if (node1.SequenceNumber < node2.SequenceNumber)
                {
                    return -1;
                }
                else if (node1.SequenceNumber > node2.SequenceNumber)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                // A non-zero key result is returned exactly as CompareTo produced it, so callers
                // should test its sign rather than expect exactly 1 or -1.
                return iSortValue;
            }
        }
        #endregion
    }

    /// <summary>
    /// higher performance comparer, doesn't check interfaces, only standard CrossRefs
    /// </summary>
    internal class CrossRefColumnComparer : IComparer
    {
        /// <summary>
        /// Column index chosen at construction; Compare switches on it for every pair.
        /// </summary>
        private int _iColumn = -1;
        /// <summary>
        /// When false, Compare flips the sign of each non-zero primary result to give descending
        /// order.
        /// </summary>
        private bool _bAscending = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CrossRefColumnComparer(int iColumnIndex, bool bAscending)
        {
            _iColumn = iColumnIndex;
            _bAscending = bAscending;
        }
        #region CrossRefComparer

        /// <summary>
        /// Compares two cross references.
        /// </summary>
        /// <param name="o1">First CrossRefColumn object to compare.</param>
        /// <param name="o2">Second CrossRefColumn object to compare.</param>
        /// <returns>1 if the first object is "greater" than the second, 0 if they are equals and -1 else.</returns>
        public int Compare(object o1, object o2)
        {

            if (o1 == o2)
            {
                return 0;
            }

            CrossRefNode node1 = (CrossRefNode)o1;
            CrossRefNode node2 = (CrossRefNode)o2;

            // Each case derives a primary result for one column, then applies _bAscending only to
            // that primary result; tie-break results returned inside a case are never flipped.
            switch (_iColumn)
            {
                case 0:
                    // Ties on column 0 are broken first by putting Write before non-Write, then by
                    // Location compared after ToUpperInvariant, so locations that differ only in
                    // letter case compare equal. These tie-breaks return early and keep the same
                    // order whatever _bAscending is.
                    int iSortValue = node1.GetStringValue(0, true).CompareTo(node2.GetStringValue(0, true));
                    if (iSortValue == 0)
                    {
                        if (node1.AccessInfo.Access == Core.LanguageModel.AccessFlag.Write
                            && node2.AccessInfo.Access != Core.LanguageModel.AccessFlag.Write)
                        {
                            return -1;
                        }
                        else if (node2.AccessInfo.Access == Core.LanguageModel.AccessFlag.Write
                                 && node1.AccessInfo.Access != Core.LanguageModel.AccessFlag.Write)
                        {
                            return 1;
                        }
                        return node1.Location.ToUpperInvariant().CompareTo(node2.Location.ToUpperInvariant());
                    }
                    // Descending maps any negative result to 1 and any positive result to -1; e.g.
                    // a CompareTo result of -1 becomes 1 and places node1 after node2.
                    if (_bAscending == false && iSortValue < 0)
                    {
                        iSortValue = 1;
                    }
                    else if (_bAscending == false && iSortValue > 0)
                    {
                        iSortValue = -1;
                    }

                    return iSortValue;

                case 1:
                    // Column 1 uses the same Write-first and case-insensitive Location tie-breaks
                    // as column 0, and these are also unaffected by the sort direction.
                    int iSortValue2 = node1.GetStringValue(1, true).CompareTo(node2.GetStringValue(1, true));
                    if (iSortValue2 == 0)
                    {
                        if (node1.AccessInfo.Access == Core.LanguageModel.AccessFlag.Write
                            && node2.AccessInfo.Access != Core.LanguageModel.AccessFlag.Write)
                        {
                            return -1;
                        }
                        else if (node2.AccessInfo.Access == Core.LanguageModel.AccessFlag.Write
                                 && node1.AccessInfo.Access != Core.LanguageModel.AccessFlag.Write)
                        {
                            return 1;
                        }
                        return node1.Location.ToUpperInvariant().CompareTo(node2.Location.ToUpperInvariant());
                    }
                    if (_bAscending == false && iSortValue2 < 0)
                    {
                        iSortValue2 = 1;
                    }
                    else if (_bAscending == false && iSortValue2 > 0)
                    {
                        iSortValue2 = -1;
                    }

                    return iSortValue2;

                case 2:
                    // Columns 2 to 5 and column 7 have no tie-break: equal strings simply return 0
                    // in either direction.
                    int iSortValue3 = node1.GetStringValue(2, true).CompareTo(node2.GetStringValue(2, true));
                    if (iSortValue3 == 0)
                    {
                        return iSortValue3;
                    }
                    if (_bAscending == false && iSortValue3 < 0)
                    {
                        iSortValue3 = 1;
                    }
                    else if (_bAscending == false && iSortValue3 > 0)
                    {
                        iSortValue3 = -1;
                    }

                    return iSortValue3;

                case 3:
                    int iSortValue4 = node1.GetStringValue(3, true).CompareTo(node2.GetStringValue(3, true));
                    if (iSortValue4 == 0)
                    {
                        return iSortValue4;
                    }
                    if (_bAscending == false && iSortValue4 < 0)
                    {
                        iSortValue4 = 1;
                    }
                    else if (_bAscending == false && iSortValue4 > 0)
                    {
                        iSortValue4 = -1;
                    }

                    return iSortValue4;

                case 4:
                    int iSortValue5 = node1.GetStringValue(4, true).CompareTo(node2.GetStringValue(4, true));
                    if (iSortValue5 == 0)
                    {
                        return iSortValue5;
                    }
                    if (_bAscending == false && iSortValue5 < 0)
                    {
                        iSortValue5 = 1;
                    }
                    else if (_bAscending == false && iSortValue5 > 0)
                    {
                        iSortValue5 = -1;
                    }

                    return iSortValue5;

                case 5:
                    int iSortValue6 = node1.GetStringValue(5, true).CompareTo(node2.GetStringValue(5, true));
                    if (iSortValue6 == 0)
                    {
                        return iSortValue6;
                    }
                    if (_bAscending == false && iSortValue6 < 0)
                    {
                        iSortValue6 = 1;
                    }
                    else if (_bAscending == false && iSortValue6 > 0)
                    {
                        iSortValue6 = -1;
                    }

                    return iSortValue6;

                case 6:
                    // Column 6 is ordered by the numeric SequenceNumber instead of a string value,
                    // so 9 sorts before 10, where a string comparison would put "10" first.
                    int iSortValue7 = 0;
                    if (node1.SequenceNumber < node2.SequenceNumber)
                    {
                        iSortValue7 = -1;
                    }
                    else if (node1.SequenceNumber > node2.SequenceNumber)
                    {
                        iSortValue7 = 1;
                    }
                    if (iSortValue7 == 0)
                    {
                        return iSortValue7;
                    }
                    if (_bAscending == false && iSortValue7 < 0)
                    {
                        iSortValue7 = 1;
                    }
                    else if (_bAscending == false && iSortValue7 > 0)
                    {
                        iSortValue7 = -1;
                    }

                    return iSortValue7;

                case 7:
                    int iSortValue8 = node1.GetStringValue(7, true).CompareTo(node2.GetStringValue(7, true));
                    if (iSortValue8 == 0)
                    {
                        return iSortValue8;
                    }
                    if (_bAscending == false && iSortValue8 < 0)
                    {
                        iSortValue8 = 1;
                    }
                    else if (_bAscending == false && iSortValue8 > 0)
                    {
                        iSortValue8 = -1;
                    }

                    return iSortValue8;

                default:
                    return -1;

            }
        }
        #endregion
    }
}
