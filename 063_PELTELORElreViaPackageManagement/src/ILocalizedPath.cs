/*
 * Turns a stored path value into a localized path. Create returns a FixedPath for a literal, and a
 * StringTablePath for a value starting with "$", whose remainder is a string-table id. FixedPath
 * wraps one Path that serves every culture. StringTablePath builds a new Path from the package's
 * StringTable on every access, so it reflects later edits to the table.
 */
using System;
using System.Globalization;

namespace PELTELOR.ElreVia.PackageManagement
{
    internal abstract class AbstractLocalizedPath : ILocalizedPath2, ILocalizedPath
    {

        public abstract IPath LocalizedPath {get;}

        public abstract CultureInfo[] DefinedCultures {get;}

        public abstract IPath GetLocalizedPath(CultureInfo culture);

        public abstract IPath NeutralPath { get; }

        public abstract String Id { get; set;}

        internal static ILocalizedPath Create(String stValue, Package package)
        {
            if (stValue == null)
            {
                throw new ArgumentNullException("stValue");
            }

            if (stValue.StartsWith("$"))
            {
                // Example: "$logo" gives id "logo", while "img/a.png" gives a FixedPath. The check
                // below passes the invariant culture, so the table goes straight to the neutral
                // text; it throws XmlSchemaException if the id lacks either its localized entry or
                // its neutral text.
                ILocalizedPath lp = new StringTablePath(stValue.Substring(1), package);

                // force check if string is defined
                lp.GetLocalizedPath(CultureInfo.InvariantCulture);
                return lp;
            }
            else
            {
                return new FixedPath(stValue, package);
            }
        }
    }

    internal class FixedPath : AbstractLocalizedPath
    {
        IPath _path;

        internal FixedPath( String st, Package package)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }

            _path = new Path(st, package);
        }

        public override IPath LocalizedPath
        {
            get { return _path; }
        }

        public override CultureInfo[] DefinedCultures
        {
            // Reports no cultures because the same path serves all of them.
            get { return new CultureInfo[0]; }
        }

        public override IPath GetLocalizedPath(CultureInfo culture)
        {
            return _path;
        }

        public override IPath NeutralPath
        {
            get { return _path; }
        }

        public override String Id
        {
            get { return _path.ArchivePath; }
            // The setter assumes the wrapped IPath is a Path and changes its archive path in
            // place.
            set { ((Path)_path).ArchivePath = value; }
        }

        public override string ToString()
        {
            return Id;
        }
    }

    internal class StringTablePath : AbstractLocalizedPath
    {
        private String _stId;
        private Package _package;

        internal StringTablePath(String stId, Package package)
        {
            if (stId == null)
            {
                throw new ArgumentNullException("stId");
            }

            if (package == null)
            {
                throw new ArgumentNullException("package");
            }

            _stId = stId;
            _package = package;
        }

        public override IPath LocalizedPath
        {
            // Resolves with the thread's current UI culture through
            // StringTable.GetLocalizedString(string).
            get { return new Path(_package.StringTable.GetLocalizedString(_stId), _package); }
        }

        public override CultureInfo[] DefinedCultures
        {
            get { return _package.StringTable.GetDefinedCultures(_stId); }
        }

        public override IPath GetLocalizedPath(CultureInfo culture)
        {
            return new Path(_package.StringTable.GetLocalizedString(_stId, culture), _package);
        }

        public override IPath NeutralPath
        {
            get { return new Path(_package.StringTable.GetNeutralString(_stId), _package); }
        }

        public override String Id
        {
            // The "$" prefix lets Id go back through Create unchanged. The setter stores the value
            // as given, so it expects the bare id without "$".
            get { return "$" + _stId; }
            set { _stId = value; }
        }

        public override string ToString()
        {
            return Id;
        }

    }
}
