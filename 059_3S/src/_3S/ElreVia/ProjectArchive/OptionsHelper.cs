/*
 * Stores the extract dialog's destination choices as options under a fixed sub key of the
 * UserMachine option root. That key is fetched anew on every access. The location falls back to
 * the user's personal documents folder when no string value is stored. ExtractToArchiveFolder
 * reads as false unless a boolean value is stored and is true.
 */
namespace PELTELOR.ElreVia.ProjectArchive
{
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Options;
    using System;

    internal static class OptionsHelper
    {
        private static readonly string EXTRACT_PROJECT_LOCATION = "ExtractProjectLocation";
        private static readonly string EXTRACT_TO_ARCHIVE_FOLDER = "ExtractToArchiveFolder";

        private static readonly string SUB_KEY = "{E93963DB-3847-4430-AD38-685BBD450300}";

        internal static string ExtractProjectLocation
        {
            get
            {
                if (OptionKey.HasValue(EXTRACT_PROJECT_LOCATION, typeof(String)))
                {
                    return (String)OptionKey[EXTRACT_PROJECT_LOCATION];
                }
                return System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            set
            {
                OptionKey[EXTRACT_PROJECT_LOCATION] = value;
            }
        }

        internal static bool ExtractToArchiveFolder
        {
            get
            {
                // The type check comes first, so a missing value or one of another type gives
                // false instead of a failed cast.
                return OptionKey.HasValue(EXTRACT_TO_ARCHIVE_FOLDER, typeof(Boolean)) && (bool)OptionKey[EXTRACT_TO_ARCHIVE_FOLDER];
            }
            set
            {
                OptionKey[EXTRACT_TO_ARCHIVE_FOLDER] = value;
            }
        }

        private static IOptionKey OptionKey
        {
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.UserMachine).CreateSubKey(SUB_KEY); }
        }
    }
}
