/*
 * Declares the database file alarm storage editor's enum and listeners. The model notifies a
 * view-side listener of field values and enabled states, and the view reports the same edits back
 * through a mirror interface. EditorPosition names the editor fields that SetFocus and SetEnabled
 * target.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.RuntimeStorage;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage
{
    public enum EditorPosition
    {
        Undefined,
        StorageFormatTextual,
        StorageFormatBinary,
        SubDirectory,
        NoLimit,
        CountRecords,
        /// <summary>
        /// The members before this one take the values 0 to 5 implicitly, and from here the values
        /// jump to 192 through 198. The enum is therefore not a contiguous range.
        /// </summary>
        CountRecordsValue = 192,
        MaximumStorageValue = 193,
        MaximumStorage = 194,
        MaximumStorageUnit = 195,
        CircularBuffer = 196,
        CreateBackupFile = 197,
        BufferedWriting = 198
    }

    internal interface IDatabaseFileAlarmStorageObjectEditorModelListener : IAlarmObjectEditorModelListener
    {	    
	    void SetFocus( EditorPosition position );
        /// <summary>
        /// This overload enables or disables a single field, alongside the inherited
        /// SetEnabled(bool) for the whole editor.
        /// </summary>
        void SetEnabled( EditorPosition position, bool bEnable );
	    void SubDirectoryChanged( string stSubDirectory );
        void LimitChanged( FileLimit limit );
	    void CircularBufferChanged( bool bCircularBuffer );
	    /// <summary>
	    /// Counts and sizes are ulong, so negative values cannot be passed.
	    /// </summary>
	    void CountRecordsChanged( ulong ulCountRecords );
	    void StorageSizeChanged( ulong ulSize );
        void SetStorageSizeUnits( StorageSizeUnit[] units );
        void StorageSizeUnitChanged( StorageSizeUnit unit );
    }

    internal interface IDatabaseFileAlarmStorageObjectEditorViewListener : IAlarmObjectEditorViewListener
    {
        void SubDirectoryChanged( string stSubDirectory );
        void LimitChanged( FileLimit limit );
        void CircularBufferChanged( bool bCircularBuffer );
        void CountRecordsChanged( ulong ulCountRecords );
        void StorageSizeChanged( ulong ulSize );
        void StorageSizeUnitChanged( StorageSizeUnit unit );
    }
}
