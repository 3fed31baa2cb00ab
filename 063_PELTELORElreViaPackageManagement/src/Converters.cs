/*
 * Type converters let the package designer's property grid show item properties as text and, for
 * some of them, turn typed text back into values. The parsing converters add string as a source
 * type and pass any other source to the base TypeConverter. The display-only converters override
 * only ConvertTo, so input conversion stays with the base class. The ExpandableObjectConverter
 * subclasses add no code; they let the grid open an object's own properties beneath it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace PELTELOR.ElreVia.PackageManagement
{
    // The type converters of the properties that the package designer's property grid shows.

    /// <summary>A version as text, and text as a version; empty text is no version.</summary>
    internal class VersionConverter : TypeConverter
    {
        /// <summary>
        /// Only string is added as a source type, and the grid passes typed text as a string.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string st = value as string;
            // Surrounding blanks are trimmed first, so blank text gives null (no version) and "
            // 1.2 " gives version 1.2. Text the Version constructor cannot parse, such as "1",
            // throws from that constructor.
            if (st != null)
                return st.Trim().Length == 0 ? null : new Version(st.Trim());
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>The required installer version, shown and entered like any version.</summary>
    internal class RequiredInstallerConverterVersion : VersionConverter
    {
    }

    /// <summary>A number, or for a nullable number also empty text as no number.</summary>
    internal class IntConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string st = value as string;
            // Empty or blank text becomes null for a nullable number. Otherwise the trimmed text
            // is parsed in the given culture, or in the current culture where none is passed, so "
            // 42 " gives 42 and "4x" throws FormatException.
            if (st != null)
                return st.Trim().Length == 0 ? (object)null : int.Parse(st.Trim(), culture ?? CultureInfo.CurrentCulture);
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>A localized string shown in the current culture.</summary>
    internal class LocalizedStringConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Any other value or target type goes to the base converter.
            if (destinationType == typeof(string) && value is ILocalizedString)
                return ((ILocalizedString)value).LocalizedString;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>A path of the package shown as its archive path.</summary>
    internal class PathConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is IPath)
                return ((IPath)value).ArchivePath;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>A localized path shown as the archive path of the current culture.</summary>
    internal class LocalizedPathConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ILocalizedPath)
            {
                IPath path = ((ILocalizedPath)value).LocalizedPath;
                // A localized path with no path for the current culture shows as empty text
                // instead of failing.
                return path != null ? path.ArchivePath : string.Empty;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>A culture as its name, and a name as a culture; empty text is the invariant culture.</summary>
    internal class CultureConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string st = value as string;
            // GetCultureInfo turns trimmed empty text into the invariant culture, and an unknown
            // name throws CultureNotFoundException.
            if (st != null)
                return CultureInfo.GetCultureInfo(st.Trim());
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Name gives "de-DE" for German (Germany) and empty text for the invariant culture,
            // which ConvertFrom reads back to the same culture.
            if (destinationType == typeof(string) && value is CultureInfo)
                return ((CultureInfo)value).Name;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>A list of strings as one text separated by ';'.</summary>
    internal class StringArrayConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string st = value as string;
            // Empty parts are dropped but parts are not trimmed, so "a;;b ;" gives "a" and "b ",
            // and empty text gives an empty array.
            if (st != null)
                return st.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Joining gives the text form back, so text typed as "a;;b" shows again as "a;b".
            if (destinationType == typeof(string) && value is string[])
                return string.Join(";", (string[])value);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>The ids of the required components as one text separated by ';'.</summary>
    internal class RequiredComponentIdConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string st = value as string;
            // Each part is trimmed and parsed with the invariant culture, so "3; 7;;12" gives {3,
            // 7, 12}. A part that is not a whole number throws FormatException, and so does a part
            // of only blanks, as in "3; ;4", because it trims to empty text.
            if (st != null)
                return st.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // {3, 7, 12} becomes "3;7;12", the form that ConvertFrom reads back.
            if (destinationType == typeof(string) && value is int[])
                return string.Join(";", ((int[])value).Select(n => n.ToString(CultureInfo.InvariantCulture)));
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>A target folder is plain text.</summary>
    internal class TargetFolderConverter : StringConverter
    {
    }

    // Objects whose properties the grid shows below the property itself.
    internal class OverwriteConverter : ExpandableObjectConverter { }
    /// <summary>
    /// Each of these adds nothing to ExpandableObjectConverter, so the grid shows the object
    /// through its ToString and lists its properties below it.
    /// </summary>
    internal class ProcessInfoConverter : ExpandableObjectConverter { }
    internal class ProcessExitConverter : ExpandableObjectConverter { }
    internal class StoreInfoConverter : ExpandableObjectConverter { }
    internal class ProfileSelectionListConverter : ExpandableObjectConverter { }
    internal class ExternalCodeConverter : ExpandableObjectConverter { }
    internal class InsertionPath2Converter : ExpandableObjectConverter { }
    internal class PopupConverter : ExpandableObjectConverter { }
    internal class PopupInsertionPositionConverter : ExpandableObjectConverter { }
    internal class CommandInsertionPositionConverter : ExpandableObjectConverter { }
    internal class OptionValueConverter : ExpandableObjectConverter { }
}
