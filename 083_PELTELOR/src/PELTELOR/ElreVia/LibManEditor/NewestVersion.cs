/*
 * A version pattern ending in a wildcard. A value of -1 in Major, Minor or Build means that part
 * and all later parts are unconstrained. Evaluate filters candidate versions through Matches and
 * keeps the highest match. Each constructor adds one fixed part on top of the previous one.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;

#endregion

namespace PELTELOR.ElreVia.LibManEditor
{
	class NewestVersion : AbstractVersion
	{
		#region Fields (instance, public)

		public readonly int Major;
		public readonly int Minor;
		public readonly int Build;

		#endregion

		#region Constructors (public)

		public NewestVersion()
		{
			Major = -1;
			Minor = -1;
			Build = -1;
		}

		public NewestVersion(int nMajor)
			: this()
		{
			if (nMajor < 0)
				throw new ArgumentOutOfRangeException("nMajor");

			Major = nMajor;
		}

		public NewestVersion(int nMajor, int nMinor)
			: this(nMajor)
		{
			if (nMinor < 0)
				throw new ArgumentOutOfRangeException("nMinor");

			Minor = nMinor;
		}

		public NewestVersion(int nMajor, int nMinor, int nBuild)
			: this(nMajor, nMinor)
		{
			if (nBuild < 0)
				throw new ArgumentOutOfRangeException("nBuild");

			Build = nBuild;
		}

		#endregion

		#region Methods (instance, public)

		public override string ToString()
		{
			if (Major < 0) {
				return "*";
			}
			else if (Minor < 0) {
				return string.Format("{0}.*", Major);
			}
			else if (Build < 0) {
				return string.Format("{0}.{1}.*", Major, Minor);
			}
			else {
				return string.Format("{0}.{1}.{2}.*", Major, Minor, Build);
			}
		}

		/// <summary>
		/// Returns the greatest matching version, or null when the collection is empty or nothing
		/// matches. For example, "1.*" over {1.0, 1.5, 2.0} gives 1.5.
		/// </summary>
		public Version Evaluate(ICollection<Version> versions)
		{
			if (versions == null)
				throw new ArgumentNullException("versions");

			Version resultVersion = null;
			foreach (Version version in versions) {
				if (Matches(version)) {
					if ((resultVersion == null) || (version > resultVersion)) {
						resultVersion = version;
					}
				}
			}
			return resultVersion;
		}

		#endregion

		#region Methods (instance, private)

		/// <summary>
		/// Compares only the parts that are fixed, so for "1.2.*" any build or revision of 1.2
		/// matches.
		/// </summary>
		private bool Matches(Version version)
		{
			Debug.Assert(version != null);

			if (Major < 0) {
				return true;
			}
			else if (Minor < 0) {
				return (version.Major == Major);
			}
			else if (Build < 0) {
				return (version.Major == Major) && (version.Minor == Minor);
			}
			else {
				return (version.Major == Major) && (version.Minor == Minor) && (version.Build == Build);
			}
		}

		#endregion
	}
}
