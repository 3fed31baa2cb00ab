using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels
{
    /// <summary>
    /// Two-way mapping between alarm table column indexes and AlarmProperty values. GetColumnIndex
    /// and GetProperty must stay inverse to each other, and AlarmColumnComparer switches on the
    /// same constants. Update all three when a column is added or moved.
    /// </summary>
    [TypeGuid("{FDCE1223-B984-4551-AD46-105D30116832}")]
    internal sealed class AlarmTableColumns : IAlarmColumnLookup
    {
        /// <summary>
        /// Columnindex of the ID column. Column with index for read-only ID.
        /// </summary>
        internal const int COLIDX_ID = 0;
        /// <summary>
        /// Columnindex of the observation type column. 
        /// </summary>
        internal const int COLIDX_OBSERVATION_TYPE = 1;
        /// <summary>
        /// Columnindex of the details column. Column with index for observation expression details.
        /// </summary>
        internal const int COLIDX_DETAILS = 2;
        /// <summary>
        /// Columnindex of the deactivation column. Column with index for deactivation delay.
        /// </summary>
        internal const int COLIDX_DEACTIVATION = 3;
        /// <summary>
        /// Columnindex of the alarm class column. Column with index for alarm class name.
        /// </summary>
        internal const int COLIDX_ALARM_CLASS = 4;
        /// <summary>
        /// Columnindex of the message column. Column with index for alarm message.
        /// </summary>
        internal const int COLIDX_MESSAGE = 5;
        /// <summary>
        /// Columnindex of the pending column. Column with index for pending/delay time.
        /// </summary>
        internal const int COLIDX_MIN_PENDING_TIME = 6;
        /// <summary>
        /// Firstcolumnindex of the column latch. Column with index for latching variable 1.
        /// </summary>
        internal const int COLIDX_LATCHVAR1 = 7;
        /// <summary>
        /// Secondcolumnindex of the column latch. Column with index for latching variable 2.
        /// </summary>
        internal const int COLIDX_LATCHVAR2 = 8;
        /// <summary>
        /// Columnindex of the alarm parent column. Column with index for parent alarm id.
        /// </summary>
        internal const int COLIDX_HIGHER_PRIO_ALARM = 9;

        #region IAlarmColumnLookup

        /// <summary>
        /// Gets the corresponding column index of the specified property.
        /// </summary>
        /// <param name="prop">The AlarmProperty.</param>
        /// <returns>The columnindex or -1.</returns>
        public int GetColumnIndex(AlarmProperty prop)
        {
            // Properties without a column, including Invalid, yield -1.
            int iIndex = -1;

            switch (prop)
            {
                case AlarmProperty.ID:
                    iIndex = COLIDX_ID;
                    break;
                case AlarmProperty.ObservationType:
                    iIndex = COLIDX_OBSERVATION_TYPE;
                    break;
                case AlarmProperty.Details:
                    iIndex = COLIDX_DETAILS;
                    break;
                case AlarmProperty.Deactivation:
                    iIndex = COLIDX_DEACTIVATION;
                    break;
                case AlarmProperty.AlarmClass:
                    iIndex = COLIDX_ALARM_CLASS;
                    break;
                case AlarmProperty.Message:
                    iIndex = COLIDX_MESSAGE;
                    break;
                case AlarmProperty.Pending:
                    iIndex = COLIDX_MIN_PENDING_TIME;
                    break;
                case AlarmProperty.Latch:
                    // Latch goes to the first latch column (7); Latch2 goes to the second (8).
                    iIndex = COLIDX_LATCHVAR1;
                    break;
                case AlarmProperty.Latch2:
                    iIndex = COLIDX_LATCHVAR2;
                    break;
                case AlarmProperty.Parent:
                    iIndex = COLIDX_HIGHER_PRIO_ALARM;
                    break;
                default:
                    iIndex = -1;
                    break;
            }

            return iIndex;
        }

        /// <summary>
        /// Gets the corresponding AlarmProperty of the specified column index.
        /// </summary>
        /// <param name="iColumnIndex">The column index.</param>
        /// <returns>The AlarmProperty.</returns>
        public AlarmProperty GetProperty(int iColumnIndex)
        {
            // Overwritten on every path. Unknown indexes yield AlarmProperty.Invalid, not this
            // default.
            AlarmProperty property = default(AlarmProperty);

            switch (iColumnIndex)
            {
                case COLIDX_ID:
                    property = AlarmProperty.ID;
                    break;
                case COLIDX_OBSERVATION_TYPE:
                    property = AlarmProperty.ObservationType;
                    break;
                case COLIDX_DETAILS:
                    property = AlarmProperty.Details;
                    break;
                case COLIDX_DEACTIVATION:
                    property = AlarmProperty.Deactivation;
                    break;
                case COLIDX_ALARM_CLASS:
                    property = AlarmProperty.AlarmClass;
                    break;
                case COLIDX_MESSAGE:
                    property = AlarmProperty.Message;
                    break;
                case COLIDX_MIN_PENDING_TIME:
                    property = AlarmProperty.Pending;
                    break;
                case COLIDX_LATCHVAR1:
                    property = AlarmProperty.Latch;
                    break;
                case COLIDX_LATCHVAR2:
                    property = AlarmProperty.Latch2;
                    break;
                case COLIDX_HIGHER_PRIO_ALARM:
                    property = AlarmProperty.Parent;
                    break;
                default:
                    // Covers -1 and any index outside 0..9.
                    property = AlarmProperty.Invalid;
                    break;
            }

            return property;
        }

        #endregion
    }
}
