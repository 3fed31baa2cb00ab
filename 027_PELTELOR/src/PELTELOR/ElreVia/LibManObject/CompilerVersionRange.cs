/*
 * Represents a range of compiler versions in which a missing bound becomes MIN_VERSION or
 * MAX_VERSION, so every range has two real bounds. It compares by value, and it prints the same
 * text form that the string constructor reads.
 */
using System;

namespace PELTELOR.ElreVia.LibManObject
{
    /// <summary>
    /// The compiler versions for which a library profile entry holds, both bounds inclusive. Its
    /// text form is "From-To", "From" (no upper bound) or empty (all versions).
    /// </summary>
    internal class CompilerVersionRange : ICompilerVersionRange
    {
        internal static readonly Version MIN_VERSION = new Version(0, 0, 0, 0);

        /// <summary>
        /// All four components are int.MaxValue, so no real version is greater than this bound.
        /// </summary>
        internal static readonly Version MAX_VERSION = new Version(int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue);

        private Version _fromVersion;

        private Version _toVersion;

        internal CompilerVersionRange(Version fromVersion, Version toVersion)
        {
            _fromVersion = fromVersion ?? MIN_VERSION;
            _toVersion = toVersion ?? MAX_VERSION;
        }

        /// <summary>Parses the text form; throws where a bound is no version.</summary>
        internal CompilerVersionRange(string stRange)
        {
            _fromVersion = MIN_VERSION;
            _toVersion = MAX_VERSION;
            if (string.IsNullOrWhiteSpace(stRange))
                return;
            string[] bounds = stRange.Split('-');
            if (bounds.Length > 2)
                throw new FormatException(stRange);
            if (bounds[0].Trim().Length > 0)
                _fromVersion = new Version(bounds[0].Trim());
            if (bounds.Length == 2 && bounds[1].Trim().Length > 0)
                _toVersion = new Version(bounds[1].Trim());
        }

        public Version FromVersion
        {
            get { return _fromVersion; }
        }

        public Version ToVersion
        {
            get { return _toVersion; }
        }

        public override bool Equals(object obj)
        {
            ICompilerVersionRange range = obj as ICompilerVersionRange;
            // Version's == operator compares the components, so two ranges with equal bounds are
            // equal whatever their class.
            return range != null && range.FromVersion == FromVersion && range.ToVersion == ToVersion;
        }

        public override int GetHashCode()
        {
            return FromVersion.GetHashCode() ^ ToVersion.GetHashCode();
        }

        public override string ToString()
        {
            if (_toVersion == MAX_VERSION)
                return _fromVersion == MIN_VERSION ? string.Empty : _fromVersion.ToString();
            return _fromVersion + "-" + _toVersion;
        }
    }
}
