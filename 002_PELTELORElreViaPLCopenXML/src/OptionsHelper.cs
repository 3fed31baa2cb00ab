using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// The user's options of the PLCopenXML commands (key PLCopenXML of the current user's options):
    /// declarations written as plain text, folder structure written and read.
    /// </summary>
    internal static class OptionsHelper
    {
        private const string SUB_KEY = "PLCopenXML";
        private const string EXPORT_DECLARATIONS_AS_PLAIN_TEXT = "ExportDeclarationsAsPlainText";
        private const string EXPORT_FOLDER_STRUCTURE = "ExportFolderStructure";
        private const string IMPORT_FOLDER_STRUCTURE = "ImportFolderStructure";

        /// <summary>Declarations are written in the PLCopen elements only, unless this is set.</summary>
        internal static bool ExportDeclarationsAsPlainText
        {
            get { return GetBool(EXPORT_DECLARATIONS_AS_PLAIN_TEXT, false); }
            set { OptionKey[EXPORT_DECLARATIONS_AS_PLAIN_TEXT] = value; }
        }

        /// <summary>The folders of the exported objects are written (on unless switched off).</summary>
        internal static bool ExportFolderStructure
        {
            get { return GetBool(EXPORT_FOLDER_STRUCTURE, true); }
            set { OptionKey[EXPORT_FOLDER_STRUCTURE] = value; }
        }

        /// <summary>The folders written in a file are made again on import (on unless switched off).</summary>
        internal static bool ImportFolderStructure
        {
            get { return GetBool(IMPORT_FOLDER_STRUCTURE, true); }
            set { OptionKey[IMPORT_FOLDER_STRUCTURE] = value; }
        }

        private static bool GetBool(string stName, bool bDefault)
        {
            IOptionKey key = OptionKey;
            return key.HasValue(stName, typeof(bool)) ? (bool)key[stName] : bDefault;
        }

        private static IOptionKey OptionKey
        {
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.CurrentUser).CreateSubKey(SUB_KEY); }
        }
    }
}
