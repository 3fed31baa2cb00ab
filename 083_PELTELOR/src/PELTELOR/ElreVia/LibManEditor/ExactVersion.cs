/*
 * An exact version of two to four non-negative parts. A value of -1 in Build or Revision marks a
 * part that was not given, and the constructors chain so that each one checks only its own new
 * part.
 */
#region Using Directives

using System;

#endregion

namespace PELTELOR.ElreVia.LibManEditor
{
	class ExactVersion : AbstractVersion
	{
		#region Fields (instance, public)

		public readonly int Major;
		public readonly int Minor;
		public readonly int Build;
		public readonly int Revision;

		#endregion

		#region Constructors (public)

		public ExactVersion(int nMajor, int nMinor)
		{
			if (nMajor < 0)
				throw new ArgumentOutOfRangeException("nMajor");
			if (nMinor < 0)
				throw new ArgumentOutOfRangeException("nMinor");

			Major = nMajor;
			Minor = nMinor;
			Build = -1;
			Revision = -1;
		}

		public ExactVersion(int nMajor, int nMinor, int nBuild)
			: this(nMajor, nMinor)
		{
			if (nBuild < 0)
				throw new ArgumentOutOfRangeException("nBuild");

			Build = nBuild;
		}

		public ExactVersion(int nMajor, int nMinor, int nBuild, int nRevision)
			: this(nMajor, nMinor, nBuild)
		{
			if (nRevision < 0)
				throw new ArgumentOutOfRangeException("nRevision");

			Revision = nRevision;
		}

		#endregion

		#region Methods (instance, public)

		public override string ToString()
		{
			string st = string.Format("{0}.{1}", Major, Minor);

			// A Revision is printed only when a Build exists. For example, (1, 2, 3) prints
			// "1.2.3".
			if (Build >= 0) {
				st += string.Format(".{0}", Build);

				if (Revision >= 0) {
					st += string.Format(".{0}", Revision);
				}
			}

			return st;
		}

		public Version ToVersion()
		{
			// Builds a System.Version with the same number of parts, so (1, 2) maps to Version(1,
			// 2) rather than 1.2.0.0.
			if (Revision >= 0)
				return new Version(Major, Minor, Build, Revision);
			else if (Build >= 0)
				return new Version(Major, Minor, Build);
			else
				return new Version(Major, Minor);
		}

		#endregion
	}
}
