/*
 * A compiler version range built from one start version, with an upper bound of
 * Version(int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue). Equality and hashing use both
 * bounds, so two instances wrapping equal versions count as one key. That lets the entries be
 * grouped in a dictionary keyed by range.
 */
using System;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
	class SingleCompilerVersion : ICompilerVersionRange
	{
		private Version _version;

		internal SingleCompilerVersion(Version version)
		{
			if (version == null)
			{
				throw new ArgumentNullException("version");
			}
			_version = version;
		}

		public Version FromVersion
		{
			get { return _version; }
		}

		public Version ToVersion
		{
			get { return new Version(int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue); }
		}

		public override bool Equals(object obj)
		{
			ICompilerVersionRange compilerVersionRange = obj as ICompilerVersionRange;
			// Version's == compares values, so this matches any ICompilerVersionRange with equal
			// bounds, not only SingleCompilerVersion.
			return (compilerVersionRange != null) && (compilerVersionRange.FromVersion == this.FromVersion) && (compilerVersionRange.ToVersion == this.ToVersion);
		}

		public override int GetHashCode()
		{
 			return this.FromVersion.GetHashCode() ^ this.ToVersion.GetHashCode();
		}

		public override string ToString()
		{
			// Only the start version is shown; the open upper bound is not shown.
			return _version.ToString();
		}
	}
}
