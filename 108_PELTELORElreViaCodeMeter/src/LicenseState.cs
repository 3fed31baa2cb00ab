namespace PELTELOR.ElreVia.CodeMeter
{
    /// <summary>
    /// State of a licence on a dongle or on a device.
    /// </summary>
    public enum LicenseState
    {
        Missing,
        Active,
        Inactive,
        Valid,
        Invalid,
        Expired,
        NotAvailable
    }
}
