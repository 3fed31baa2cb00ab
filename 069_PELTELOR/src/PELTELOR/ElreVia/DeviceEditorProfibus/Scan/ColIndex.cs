namespace PELTELOR.ElreVia.DeviceEditorProfibus.Scan
{
    /// <summary>
    /// The columns of the scan table, in the order ScanTableModel adds them.
    /// </summary>
    internal enum ColIndex
    {
        Addr = 0,
        ID = 1,
        Status = 2,
        IOConfig = 3
    }
}
