/*
 * Orders alarm tree-table nodes by the value of one column so that the table can be sorted
 * ascending or descending. Empty nodes are placed after all others in both directions. The ID,
 * time, latch, parent and deactivation columns compare as 64-bit integers when both values parse,
 * and fall back to text otherwise. Other columns compare display text, names or enum names. The
 * column index and the direction are fixed when the comparer is built.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.AlarmConfigurationObjects;


namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels
{
    /// <summary>
    /// This class compares the nodes of a tree table by one of its column values to do sorting.
    /// </summary>
    internal sealed class AlarmColumnComparer : IComparer
    {
        #region Constants

        /// <summary>
        /// Value is less according to comparison
        /// </summary>
        internal const int LESS = -1;
        /// <summary>
        /// Value is equal according to comparison
        /// </summary>
        internal const int EQUAL = 0;
        /// <summary>
        /// Value is greater according to comparison
        /// </summary>
        internal const int GREATER = 1;

        #endregion

        // data members

        private int _iColumn = -1;
        /// <summary>
        /// When false, the sign of every result is reversed, except for the empty-node cases, which
        /// return before the reversal.
        /// </summary>
        private bool _bAscending = true;


        /// <summary>
        /// Creates a new comparer for sorting
        /// </summary>
        /// <param name="iColumnIndex">The column to use to compare.</param>
        /// <param name="bAscending">Specifies if sorting ascending (true) or descending (false)</param>
        internal AlarmColumnComparer(int iColumnIndex, bool bAscending)
        {
            // The index is matched against the AlarmTableColumns constants. Any other index makes
            // every pair of non-empty nodes compare equal.
            _iColumn = iColumnIndex;
            _bAscending = bAscending;
        }


        /// <summary>
        /// Compare method for IComparer at nodes of trees
        /// </summary>
        public int Compare(Object x, Object y)
        {
            AlarmTreeTableNode leftNode = (AlarmTreeTableNode)x;
            AlarmTreeTableNode rightNode = (AlarmTreeTableNode)y;

            int iResult = EQUAL;
            // These early returns skip the descending reversal, so empty rows stay at the bottom
            // whatever the direction.
            if (leftNode.IsEmpty && rightNode.IsEmpty)
                return EQUAL;
            else if (leftNode.IsEmpty)
                return GREATER;
            else if (rightNode.IsEmpty)
                return LESS;

            string stColumnValueLeft = null;
            string stColumnValueRight = null;

            switch (_iColumn)
            {
                case AlarmTableColumns.COLIDX_ID:
                case AlarmTableColumns.COLIDX_MIN_PENDING_TIME:
                case AlarmTableColumns.COLIDX_LATCHVAR1:
                case AlarmTableColumns.COLIDX_LATCHVAR2:
                case AlarmTableColumns.COLIDX_HIGHER_PRIO_ALARM:
                case AlarmTableColumns.COLIDX_DEACTIVATION:
                    stColumnValueLeft = (string)leftNode.GetValue(_iColumn);
                    stColumnValueRight = (string)rightNode.GetValue(_iColumn);
                    // Example: "9" and "10" both parse and give LESS, whereas a text comparison
                    // would give GREATER because '9' sorts after '1'.
                    long lLeftNumber = 0;
                    long lRightNumber = 0;
                    bool bLeftValueIsNumber = Int64.TryParse(stColumnValueLeft, out lLeftNumber);
                    // The right value is parsed only if the left one parsed, since a numeric
                    // comparison needs both. If either side fails, both are compared as text.
                    bool bRightValueIsNumber = bLeftValueIsNumber && Int64.TryParse(stColumnValueRight, out lRightNumber);
                    if (bLeftValueIsNumber && bRightValueIsNumber)
                    {
                        if (lLeftNumber < lRightNumber)
                            iResult = LESS;
                        else if (lLeftNumber > lRightNumber)
                            iResult = GREATER;
                        else
                            iResult = EQUAL;
                    }
                    else
                    {
                        // String.CompareTo is culture-sensitive and may return any negative or
                        // positive number, not only LESS or GREATER.
                        iResult = stColumnValueLeft.CompareTo(stColumnValueRight);
                    }
                    break;

                case AlarmTableColumns.COLIDX_OBSERVATION_TYPE:
                    ObservationType observationTypeLeft = ((IObservationType)leftNode.GetValue(_iColumn)).Type;
                    ObservationType observationTypeRight = ((IObservationType)rightNode.GetValue(_iColumn)).Type;
                    // Compares the enum member names, so the order is alphabetical by name rather
                    // than by the enum's numeric values.
                    iResult = observationTypeLeft.ToString().CompareTo(observationTypeRight.ToString());
                    break;

                case AlarmTableColumns.COLIDX_DETAILS:
                    string left = ((Common.Adapter.IDetailAdapter)leftNode.GetValue(_iColumn)).Details;
                    string right = ((Common.Adapter.IDetailAdapter)rightNode.GetValue(_iColumn)).Details;
                    iResult = left.CompareTo(right);
                    break;

                case AlarmTableColumns.COLIDX_ALARM_CLASS:
                    stColumnValueLeft = ((IAlarmClassAdapter)leftNode.GetValue(_iColumn)).Name;
                    stColumnValueRight = ((IAlarmClassAdapter)rightNode.GetValue(_iColumn)).Name;
                    iResult = stColumnValueLeft.CompareTo(stColumnValueRight);
                    break;

                case AlarmTableColumns.COLIDX_MESSAGE:
                    stColumnValueLeft = ((Textlist.ITextListRowAdapter)leftNode.GetValue(_iColumn)).Default;
                    stColumnValueRight = ((Textlist.ITextListRowAdapter)rightNode.GetValue(_iColumn)).Default;
                    iResult = stColumnValueLeft.CompareTo(stColumnValueRight);
                    break;
                // Unlisted columns leave iResult at EQUAL, which the reversal keeps at zero.
                default:
                    break;
            }

            // Reverse if sorting must be descending
            if (!_bAscending)
                iResult *= -1;

            return iResult;
        }

    }
}
