/*
 * Localized texts, such as dialog titles, row labels and error and diagnostic messages, each read
 * by a static property that looks up its own key. All properties share one ResourceManager,
 * created on the first read over the PELTELOR.ElreVia.Ethercat.Safety.SafetyStrings resources of
 * this assembly. All of them pass the static Culture, so one assignment switches every later text;
 * while Culture is null, ResourceManager uses the calling thread's current UI culture. Nothing is
 * cached here, so each property read is a fresh lookup.
 */
namespace PELTELOR.ElreVia.Ethercat.Safety
{
    /// <summary>The part's localized strings (resources PELTELOR.ElreVia.Ethercat.Safety.SafetyStrings).</summary>
    internal class SafetyStrings
    {
        /// <summary>
        /// Null until ResourceManager is first read; from then on it is the single manager behind
        /// every property.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // ReferenceEquals compares with null directly, without any operator overload;
                // after the first read this branch is skipped and the same manager is returned.
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.Ethercat.Safety.SafetyStrings", typeof(SafetyStrings).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Static, so a value set here applies to all threads and to all properties of this class;
        /// texts already read keep the language they were read in.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// The string passed to GetString, not the property name, picks the entry. A key absent
        /// from the chosen culture falls back through parent cultures to the neutral resources, a
        /// key found nowhere gives null, and an entry that is not a string throws
        /// InvalidOperationException.
        /// </summary>
        internal static string DiagConnectionInStartup { get { return ResourceManager.GetString("DiagConnectionInStartup", Culture); } }
        internal static string DiagError { get { return ResourceManager.GetString("DiagError", Culture); } }
        /// <summary>
        /// The DiagFB texts are separate keys with nothing linking them; adding one means adding
        /// both a property and a resource entry named exactly like the key string.
        /// </summary>
        internal static string DiagFBAnd { get { return ResourceManager.GetString("DiagFBAnd", Culture); } }
        internal static string DiagFBCS { get { return ResourceManager.GetString("DiagFBCS", Culture); } }
        internal static string DiagFBDecoupler { get { return ResourceManager.GetString("DiagFBDecoupler", Culture); } }
        internal static string DiagFBEDM { get { return ResourceManager.GetString("DiagFBEDM", Culture); } }
        internal static string DiagFBEStop { get { return ResourceManager.GetString("DiagFBEStop", Culture); } }
        internal static string DiagFBMode { get { return ResourceManager.GetString("DiagFBMode", Culture); } }
        internal static string DiagFBMon { get { return ResourceManager.GetString("DiagFBMon", Culture); } }
        internal static string DiagFBMuting { get { return ResourceManager.GetString("DiagFBMuting", Culture); } }
        internal static string DiagFBOr { get { return ResourceManager.GetString("DiagFBOr", Culture); } }
        internal static string DiagFBRS { get { return ResourceManager.GetString("DiagFBRS", Culture); } }
        internal static string DiagFBSR { get { return ResourceManager.GetString("DiagFBSR", Culture); } }
        internal static string DiagFBTof { get { return ResourceManager.GetString("DiagFBTof", Culture); } }
        internal static string DiagFBTon { get { return ResourceManager.GetString("DiagFBTon", Culture); } }
        internal static string DiagFBTwoHand { get { return ResourceManager.GetString("DiagFBTwoHand", Culture); } }
        /// <summary>
        /// Each read calls GetString again, so code that shows many diagnostics in a loop pays one
        /// lookup per text per read.
        /// </summary>
        internal static string DiagFSoEConnection { get { return ResourceManager.GetString("DiagFSoEConnection", Culture); } }
        internal static string DiagFault { get { return ResourceManager.GetString("DiagFault", Culture); } }
        internal static string DiagFunctionBlock { get { return ResourceManager.GetString("DiagFunctionBlock", Culture); } }
        internal static string DiagInputSizeMismatch { get { return ResourceManager.GetString("DiagInputSizeMismatch", Culture); } }
        internal static string DiagMasterError { get { return ResourceManager.GetString("DiagMasterError", Culture); } }
        internal static string DiagMasterNoProcessData { get { return ResourceManager.GetString("DiagMasterNoProcessData", Culture); } }
        internal static string DiagNotAllowedCommand { get { return ResourceManager.GetString("DiagNotAllowedCommand", Culture); } }
        /// <summary>
        /// DiagOK, like every text here, is returned as stored; this class neither formats nor
        /// combines texts, so any placeholders in a resource text are left for the caller to fill.
        /// </summary>
        internal static string DiagOK { get { return ResourceManager.GetString("DiagOK", Culture); } }
        internal static string DiagOffline { get { return ResourceManager.GetString("DiagOffline", Culture); } }
        internal static string DiagOutputSizeMismatch { get { return ResourceManager.GetString("DiagOutputSizeMismatch", Culture); } }
        internal static string DiagProjectState { get { return ResourceManager.GetString("DiagProjectState", Culture); } }
        internal static string DiagReset { get { return ResourceManager.GetString("DiagReset", Culture); } }
        internal static string DiagRestore { get { return ResourceManager.GetString("DiagRestore", Culture); } }
        internal static string DiagRun { get { return ResourceManager.GetString("DiagRun", Culture); } }
        internal static string DiagSafe { get { return ResourceManager.GetString("DiagSafe", Culture); } }
        internal static string DiagSafePOUStatus { get { return ResourceManager.GetString("DiagSafePOUStatus", Culture); } }
        internal static string DiagSlaveError { get { return ResourceManager.GetString("DiagSlaveError", Culture); } }
        internal static string DiagSlaveNoProcessData { get { return ResourceManager.GetString("DiagSlaveNoProcessData", Culture); } }
        internal static string DiagStart { get { return ResourceManager.GetString("DiagStart", Culture); } }
        internal static string DiagStop { get { return ResourceManager.GetString("DiagStop", Culture); } }
        internal static string DiagUnexpectedSessionCommand { get { return ResourceManager.GetString("DiagUnexpectedSessionCommand", Culture); } }
        internal static string DiagUnknownCommand { get { return ResourceManager.GetString("DiagUnknownCommand", Culture); } }
        /// <summary>
        /// The key string must stay letter for letter the same as the resource entry's name;
        /// respelling it here alone makes the property return null.
        /// </summary>
        internal static string DiagWachdogExpired { get { return ResourceManager.GetString("DiagWachdogExpired", Culture); } }
        internal static string DiagWrongCRC { get { return ResourceManager.GetString("DiagWrongCRC", Culture); } }
        internal static string DiagWrongCommParam { get { return ResourceManager.GetString("DiagWrongCommParam", Culture); } }
        internal static string DiagWrongConnectionID { get { return ResourceManager.GetString("DiagWrongConnectionID", Culture); } }
        internal static string DiagWrongData { get { return ResourceManager.GetString("DiagWrongData", Culture); } }
        internal static string DiagWrongFSoEAddress { get { return ResourceManager.GetString("DiagWrongFSoEAddress", Culture); } }
        internal static string DiagWrongLengthCommParam { get { return ResourceManager.GetString("DiagWrongLengthCommParam", Culture); } }
        internal static string DiagWrongLengthUserParam { get { return ResourceManager.GetString("DiagWrongLengthUserParam", Culture); } }
        internal static string DiagWrongUserParam { get { return ResourceManager.GetString("DiagWrongUserParam", Culture); } }
        internal static string DownloadCanceled { get { return ResourceManager.GetString("DownloadCanceled", Culture); } }
        internal static string DownloadSuccessfull { get { return ResourceManager.GetString("DownloadSuccessfull", Culture); } }
        internal static string ErrorCRC { get { return ResourceManager.GetString("ErrorCRC", Culture); } }
        internal static string ErrorConnectionData { get { return ResourceManager.GetString("ErrorConnectionData", Culture); } }
        internal static string ErrorDownload { get { return ResourceManager.GetString("ErrorDownload", Culture); } }
        internal static string ErrorEnableData { get { return ResourceManager.GetString("ErrorEnableData", Culture); } }
        internal static string ErrorFBUnknown { get { return ResourceManager.GetString("ErrorFBUnknown", Culture); } }
        /// <summary>
        /// The key ends in an underscore and is looked up exactly so; nothing here appends a suffix
        /// or number to it.
        /// </summary>
        internal static string ErrorFB_ { get { return ResourceManager.GetString("ErrorFB_", Culture); } }
        internal static string ErrorGroupData { get { return ResourceManager.GetString("ErrorGroupData", Culture); } }
        internal static string ErrorInconsistentData { get { return ResourceManager.GetString("ErrorInconsistentData", Culture); } }
        internal static string ErrorLoginWatchdog { get { return ResourceManager.GetString("ErrorLoginWatchdog", Culture); } }
        internal static string ErrorNoAccess { get { return ResourceManager.GetString("ErrorNoAccess", Culture); } }
        internal static string ErrorOutputMapping { get { return ResourceManager.GetString("ErrorOutputMapping", Culture); } }
        internal static string ErrorProcessDataInput { get { return ResourceManager.GetString("ErrorProcessDataInput", Culture); } }
        internal static string ErrorProcessDataLength { get { return ResourceManager.GetString("ErrorProcessDataLength", Culture); } }
        internal static string ErrorProcessDataOutput { get { return ResourceManager.GetString("ErrorProcessDataOutput", Culture); } }
        internal static string ErrorTimeout { get { return ResourceManager.GetString("ErrorTimeout", Culture); } }
        internal static string ErrorVersionControl { get { return ResourceManager.GetString("ErrorVersionControl", Culture); } }
        /// <summary>
        /// ChangePassword shows this text when its two password entries differ on an OK close.
        /// </summary>
        internal static string ErrorWrongPassword { get { return ResourceManager.GetString("ErrorWrongPassword", Culture); } }
        internal static string ErrorWrongSerialNumber { get { return ResourceManager.GetString("ErrorWrongSerialNumber", Culture); } }
        internal static string ErrorWrongUser { get { return ResourceManager.GetString("ErrorWrongUser", Culture); } }
        /// <summary>
        /// ChangePassword passes this to its base constructor as the dialog title.
        /// </summary>
        internal static string FormChangePassword { get { return ResourceManager.GetString("FormChangePassword", Culture); } }
        internal static string FormLogin { get { return ResourceManager.GetString("FormLogin", Culture); } }
        /// <summary>
        /// LoginForm takes its title from its caller instead of reading a title here itself.
        /// </summary>
        internal static string FormStartProject { get { return ResourceManager.GetString("FormStartProject", Culture); } }
        /// <summary>
        /// Labels both password rows of ChangePassword and the password row of LoginForm, so
        /// changing the text changes all three.
        /// </summary>
        internal static string Password { get { return ResourceManager.GetString("Password", Culture); } }
        internal static string SerialNumber { get { return ResourceManager.GetString("SerialNumber", Culture); } }
        /// <summary>
        /// Labels the user row of both dialogs; Username below is a separate key with its own text.
        /// </summary>
        internal static string User { get { return ResourceManager.GetString("User", Culture); } }
        internal static string Username { get { return ResourceManager.GetString("Username", Culture); } }
    }
}
