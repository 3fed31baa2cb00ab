using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TextList
{
    /// <summary>
    /// TextList settingsstorage.
    /// Classhierarchy: General "option table" -> Subtable -> Entry (as logic, not object oriented).
    /// </summary>
    abstract internal class OptionHelper
	{
        #region Storage keys

		/// <summary>
		/// All settings are stored under this subkey, both in the machine root and in the user
		/// root.
		/// </summary>
		private const string SUB_KEY = "{246001F4-279D-43AC-B241-948EB31120E1}";
		private const string TEXT_LIST_FILES_WITHOUT_PATH = "TextListFilesWithoutPath";
        private const string GLOBAL_TEXT_LIST_FILE_PATH = "GlobalTextListFilePath";
        private const string LAST_TEXT_LIST_IMPORT_FILE_NAME = "LastTextListImportFileName";
        private const string LAST_TEXT_LIST_EXPORT_FILE_NAME = "LastTextListExportFileName";
        private const string LAST_TEXT_LIST_IMPORT_EXPORT_TYPE = "LastTextListImportExportType";
        private const string LAST_COLUMN_WIDTHS = "LastColumnWidths";

        #endregion


        #region public interface for TextList settingstorage

        /// <summary>
        /// Return if a file for the GlobalTextList will be save without 
        /// a path or in the project directory (default behavior).
        /// </summary>
        public static bool TextListFilesWithoutPath
        {
            get
            {
                // A missing value, or one stored with another type, reads as false.
                return OptionKeyUser.HasValue(TEXT_LIST_FILES_WITHOUT_PATH, typeof(bool)) && (bool)OptionKeyUser[TEXT_LIST_FILES_WITHOUT_PATH];
            }
            set 
            {
                OptionKeyUser[TEXT_LIST_FILES_WITHOUT_PATH] = value;
            }
        }

        /// <summary>
        /// Returns the file path of the GlobalTextList. 
        /// It is now project settings or a global setting can be used.
        /// </summary>
        public static string GlobalTextListFilePath
        {
            get
            {
                string stPathProject = string.Empty;
                string stPathGlobal = string.Empty;

                // The machine-wide value wins over the user value. An empty string in either
                // counts as unset.
                if (OptionKey.HasValue(GLOBAL_TEXT_LIST_FILE_PATH, typeof(string)))
                    stPathProject = (string)OptionKey[GLOBAL_TEXT_LIST_FILE_PATH];

                if (OptionKeyUser.HasValue(GLOBAL_TEXT_LIST_FILE_PATH, typeof(string)))
                    stPathGlobal = (string)OptionKeyUser[GLOBAL_TEXT_LIST_FILE_PATH];

                // look which path is valid: project path, global path or local project path
                if (!string.IsNullOrEmpty(stPathProject))
                    return stPathProject;

                if (!string.IsNullOrEmpty(stPathGlobal))
                    return stPathGlobal;

                // Used only when neither stored path is set.
                return ".\\"; //local project path
            }
        }

        /// <summary>
        /// The last filename used for TextList import.
        /// </summary>
        public static string LastTextListImportFileName
        {
            get
            {
                // A missing value gives an empty string.
                if (OptionKeyUser.HasValue(LAST_TEXT_LIST_IMPORT_FILE_NAME, typeof(string)))
                {
                    return (string)OptionKeyUser[LAST_TEXT_LIST_IMPORT_FILE_NAME];
                }
                return string.Empty;
            }
            set
            {
                OptionKeyUser[LAST_TEXT_LIST_IMPORT_FILE_NAME] = value;
            }
        }

        /// <summary>
        /// The last filename used for TextList export.
        /// </summary>
        public static string LastTextListExportFileName
        { 
            get
            {
                if (OptionKeyUser.HasValue(LAST_TEXT_LIST_EXPORT_FILE_NAME, typeof (string)))
                {
                    return (string)OptionKeyUser[LAST_TEXT_LIST_EXPORT_FILE_NAME];
                }
                return string.Empty;
            }
            set 
            {
                OptionKeyUser[LAST_TEXT_LIST_EXPORT_FILE_NAME] = value;
            }
        }

        /// <summary>
        /// The type which was selected the last time for import or export (on the import/export wizard page).
        /// </summary>
        public static uint LastTextListImportExportType
        {
            get 
            { 
                // A missing value, or one stored with another type, gives 0.
                if (OptionKeyUser.HasValue(LAST_TEXT_LIST_IMPORT_EXPORT_TYPE, typeof (UInt32)))
                {
                    return (UInt32)OptionKeyUser[LAST_TEXT_LIST_IMPORT_EXPORT_TYPE];
                }
                return 0;
            }
            set 
            {
                OptionKeyUser[LAST_TEXT_LIST_IMPORT_EXPORT_TYPE] = value;
            }
        }

        /// <summary>
        /// The last columnwidths of the TextList before closure from GUI.
        /// </summary>
        public static int[] LastColumnWidths
        {
            get
            {
                // Returns null when nothing is stored, so callers must handle that.
                if (OptionKeyUser.HasValue(LAST_COLUMN_WIDTHS, typeof (int[])))
                {
                    return (int[])OptionKeyUser[LAST_COLUMN_WIDTHS];
                }
                return null;
            }
            set
            {
                OptionKeyUser[LAST_COLUMN_WIDTHS] = value;
            }
        }

        #endregion


        #region private interface for storage: keys

        /// <summary>
        /// Optionkey for TextListSettings.
        /// </summary>
        private static IOptionKey OptionKey
        {
			// Each access opens or creates the subkey under LocalMachine, so values read here
			// apply to the machine, not the user.
			get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.LocalMachine).CreateSubKey(SUB_KEY); }
        }
        
		/// <summary>
        /// UserOptionkey for TextListSettings.
        /// </summary>
		private static IOptionKey OptionKeyUser
		{
            // The same subkey under CurrentUser. Every setter in this class writes here, so the
            // machine value is only ever read.
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.CurrentUser).CreateSubKey(SUB_KEY); }
		}
        #endregion
    }
}
