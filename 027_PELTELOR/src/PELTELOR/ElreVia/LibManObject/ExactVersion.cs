/*
 * Holds an exact version of two, three or four parts, storing an absent build or revision as -1.
 * It formats the version as dotted text and converts it to System.Version with the same number of
 * parts.
 */
using System;
using __SI = PELTELOR.ElreVia.Core.SystemInstances;
using _UT = PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManObject
{
  internal class ExactVersion : AbstractVersion
  {
    public readonly int Major;
    public readonly int Minor;
    public readonly int Build;
    public readonly int Revision;

    /// <summary>
    /// Each constructor chains to the shorter one, so every given part is checked to be
    /// non-negative and missing parts stay -1. AbstractVersion.Parse turns these range errors into
    /// FormatException.
    /// </summary>
    public ExactVersion(int nMajor, int nMinor)
    {
      if (nMajor < 0)
        throw new ArgumentOutOfRangeException("nMajor");
      if (nMinor < 0)
        throw new ArgumentOutOfRangeException("nMinor");
      this.Major = nMajor;
      this.Minor = nMinor;
      this.Build = -1;
      this.Revision = -1;
    }

    public ExactVersion(int nMajor, int nMinor, int nBuild)
      : this(nMajor, nMinor)
    {
      if (nBuild < 0)
        throw new ArgumentOutOfRangeException("nBuild");
      this.Build = nBuild;
    }

    public ExactVersion(int nMajor, int nMinor, int nBuild, int nRevision)
      : this(nMajor, nMinor, nBuild)
    {
      if (nRevision < 0)
        throw new ArgumentOutOfRangeException("nRevision");
      this.Revision = nRevision;
    }

    public override string ToString()
    {
      string majorMinor = string.Format("{0}.{1}", this.Major, this.Minor);
      if (this.Build >= 0)
      {
        string fullVersion = majorMinor + string.Format(".{0}", this.Build);
        if (this.Revision >= 0)
          fullVersion += string.Format(".{0}", this.Revision);
        return fullVersion;
      }
      return majorMinor;
    }

    public Version ToVersion()
    {
      // A revision is only ever set together with a build, so the checks run from longest to
      // shortest. Note that 1.2 and 1.2.0 give System.Version objects that do not compare equal.
      if (this.Revision >= 0)
        return new Version(this.Major, this.Minor, this.Build, this.Revision);
      if (this.Build >= 0)
        return new Version(this.Major, this.Minor, this.Build);
      return new Version(this.Major, this.Minor);
    }
  }
}
