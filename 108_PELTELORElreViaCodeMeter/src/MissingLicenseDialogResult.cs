namespace PELTELOR.ElreVia.CodeMeter
{
    /// <summary>
    /// The choice made in the MissingLicenseDialog. The dialog's buttons set Retry, Continue and
    /// Exit; the start reads them as DisableRequiringPlugIns and LoadRequiringPlugInsAnyway
    /// (the older start as ShowDemo and Continue).
    /// </summary>
    public enum MissingLicenseDialogResult
    {
        /// <summary>End the program.</summary>
        Exit,
        /// <summary>Start without the plug-ins whose licence is missing.</summary>
        DisableRequiringPlugIns,
        /// <summary>Load the plug-ins whose licence is missing all the same.</summary>
        LoadRequiringPlugInsAnyway,

        Retry = DisableRequiringPlugIns,
        ShowDemo = DisableRequiringPlugIns,
        Continue = LoadRequiringPlugInsAnyway
    }
}
