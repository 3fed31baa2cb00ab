/*
 * Reads and writes a few values in the program's option storage: a reminder date under a subkey of
 * the global options, and two table column widths under a subkey of the dialog options. Each
 * access opens its subkey anew through CreateSubKey and keeps no key object between calls. When
 * HasValue does not report a value of the requested type, reading returns a fixed default and
 * writes nothing back.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>The date from which the package manager reminds the user to rate the last store
    /// package (the same option that part 128's rating dialog reads).</summary>
    internal static class OptionHelper
    {
        private static readonly string SUB_KEY_RATING_SCHEDULER = "{717FF764-BC0D-4052-A7CF-BF5059A78206}";
        private static readonly string REMINDER_DATE = "ReminderDate";

        internal static DateTime ReminderDate
        {
            get
            {
                IOptionKey key = OptionKeyRatingScheduler;
                if (key.HasValue(REMINDER_DATE, typeof(DateTime)))
                    return (DateTime)key[REMINDER_DATE];
                // With no stored date the getter returns DateTime.MaxValue, the latest value a
                // DateTime can hold, rather than throwing or using the current date.
                return DateTime.MaxValue;
            }
            set
            {
                // Any DateTime is stored as given; nothing compares it with the current date.
                OptionKeyRatingScheduler[REMINDER_DATE] = value;
            }
        }

        private static IOptionKey OptionKeyRatingScheduler
        {
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.GlobalOption).CreateSubKey(SUB_KEY_RATING_SCHEDULER); }
        }
    }

    /// <summary>The column widths of the package designer's string and file tables.</summary>
    internal static class OptionsHelper
    {
        private static readonly string SUB_KEY_PACKAGE_DESIGNER = "{5EFEDD97-PackageDesigner}";
        private static readonly string FILE_TABLE_COLUMN_WIDTH = "FileTableColumnWidth";
        private static readonly string STRING_TABLE_COLUMN_WIDTH = "StringTableColumnWidth";
        /// <summary>
        /// Read returns this for either width when HasValue does not report an int under that name,
        /// for example before the width was ever set.
        /// </summary>
        private const int DEFAULT_WIDTH = 150;

        internal static int FileTableColumnWidth
        {
            get { return Read(FILE_TABLE_COLUMN_WIDTH); }
            // Stored without a range check, so a zero or negative width is kept as given; the same
            // holds for StringTableColumnWidth.
            set { OptionKey[FILE_TABLE_COLUMN_WIDTH] = value; }
        }

        internal static int StringTableColumnWidth
        {
            get { return Read(STRING_TABLE_COLUMN_WIDTH); }
            set { OptionKey[STRING_TABLE_COLUMN_WIDTH] = value; }
        }

        private static int Read(string stName)
        {
            IOptionKey key = OptionKey;
            return key.HasValue(stName, typeof(int)) ? (int)key[stName] : DEFAULT_WIDTH;
        }

        private static IOptionKey OptionKey
        {
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.DialogOptions).CreateSubKey(SUB_KEY_PACKAGE_DESIGNER); }
        }
    }
}
