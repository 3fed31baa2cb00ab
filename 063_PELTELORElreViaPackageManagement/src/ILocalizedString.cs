/*
 * Turns a stored text value into a localized string. Create returns a FixedString for a literal,
 * and a StringTableString for a value starting with "$", whose remainder is an id in the given
 * StringTable. StringTableString keeps only the id and the table and asks the table on every read,
 * so its values follow table edits and the current UI culture.
 */
using System;
using System.Globalization;

namespace PELTELOR.ElreVia.PackageManagement
{
    internal abstract class AbstractLocalizedString : ILocalizedString2, ILocalizedString
    {
        public abstract string LocalizedString
        {
            get;
        }

        public abstract CultureInfo[] DefinedCultures
        {
            get;
        }

        public abstract string GetLocalizedString(CultureInfo culture);

        public abstract string NeutralString
        {
            get;
        }

        public abstract string Id
        {
            get;
        }

        internal static ILocalizedString Create(String stValue, StringTable stringTable)
        {
            if (stValue == null)
            {
                throw new ArgumentNullException("stValue");
            }

            if (stValue.StartsWith("$"))
            {
                // Example: "$title" gives id "title", while "Hello" gives a FixedString. The check
                // below uses the invariant culture, so it resolves straight to the neutral text
                // and throws XmlSchemaException if the id lacks its localized entry or its neutral
                // text.
                ILocalizedString ls = new StringTableString(stValue.Substring(1), stringTable);

                // force check if string is defined
                ls.GetLocalizedString(CultureInfo.InvariantCulture);

                return ls;
            }
            else
            {
                return new FixedString(stValue);
            }
        }
    }

    internal class FixedString : AbstractLocalizedString
    {
        String _st;

        internal FixedString(String st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }

            _st = st;
        }

        public override string LocalizedString
        {
            get { return _st; }
        }

        public override CultureInfo[] DefinedCultures
        {
            // A literal has no per-culture variants, so the list is empty.
            get { return new CultureInfo[0]; }
        }

        public override string GetLocalizedString(CultureInfo culture)
        {
            return _st;
        }

        public override string NeutralString
        {
            get { return _st; }
        }

        public override string Id
        {
            // The literal text doubles as the Id.
            get { return _st; }
        }

        public override string ToString()
        {
            return Id;
        }
    }

    internal class StringTableString : AbstractLocalizedString
    {
        private String _stId;
        private StringTable _stringTable;

        internal StringTableString(String stId, StringTable stringTable)
        {
            if (stId == null)
            {
                throw new ArgumentNullException("stId");
            }

            if (stringTable == null)
            {
                throw new ArgumentNullException("stringTable");
            }

            _stId = stId;
            _stringTable = stringTable;
        }

        public override CultureInfo[] DefinedCultures
        {
            get { return _stringTable.GetDefinedCultures(_stId); }
        }

        public override string LocalizedString
        {
            // Uses the thread's CurrentUICulture and falls back through parent cultures to the
            // neutral text.
            get { return _stringTable.GetLocalizedString(_stId); }
        }

        public override string GetLocalizedString(CultureInfo culture)
        {
            return _stringTable.GetLocalizedString(_stId, culture);
        }

        public override string NeutralString
        {
            get { return _stringTable.GetNeutralString(_stId); }
        }

        public override string Id
        {
            // The "$" prefix lets Id go back through Create to an equivalent StringTableString.
            get { return "$" + _stId; }
        }

        public override string ToString()
        {
            return Id;
        }

    }
}
