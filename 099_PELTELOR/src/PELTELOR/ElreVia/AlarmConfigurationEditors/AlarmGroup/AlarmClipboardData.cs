/*
 * Carries a set of alarms through the clipboard and through storage. Code in this assembly builds
 * it from an IAlarm array and reads the array back through Alarms. The storage layer reaches the
 * same array through AlarmsToStore, under the key that Format also reports.
 */
using System;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup
{
    [
        TypeGuidAttribute("{8C418887-ED8C-4849-ACAC-2B5589A45B7D}"),
        StorageVersionAttribute("3.4.3.0"),
    ]
    public class AlarmClipboardData : GenericObject2, IClipboardData, IArchivable
    {
        /// <summary>
        /// Serves as both the clipboard format name and the serialization key of AlarmsToStore, so
        /// changing it changes both.
        /// </summary>
        public const string KEYWORD = "Alarms";

        // Alarms of alarm list to be cut
        private IAlarm[] _alarms = null;

        #region ### store/restore ### 

        /// <summary>
        /// Converts in both directions by copying. The getter needs _alarms to be set. The setter
        /// throws InvalidCastException from Array.Copy if a stored element is not an IAlarm.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization(KEYWORD)]
        [StorageVersion("3.4.3.0")]
        private object[] AlarmsToStore
        {
            get
            {
                object[] objAlarms = new object[this._alarms.Length];
                System.Array.Copy(this._alarms, objAlarms, this._alarms.Length);
                return objAlarms;
            }
            set
            {
                this._alarms = new IAlarm[value.Length];
                System.Array.Copy(value, this._alarms, value.Length);
            }
        }
        #endregion

        #region ### constructor ### 

        public AlarmClipboardData()
        {
        }

        /// <summary>
        /// Keeps the caller's array itself, not a copy, and Alarms hands back that same array.
        /// </summary>
        internal AlarmClipboardData(IAlarm[] alarms)
        {
            this._alarms = alarms;
        }

        #endregion

        # region ### Getter for Attributes ###

        internal IAlarm[] Alarms
        {
            get
            {
                return this._alarms;
            }
        }

        #endregion

        #region Implementation of IClipboardData

        public string Format
        {
            get
            {
                return AlarmClipboardData.KEYWORD;
            }
        }

        #endregion
    }
}
