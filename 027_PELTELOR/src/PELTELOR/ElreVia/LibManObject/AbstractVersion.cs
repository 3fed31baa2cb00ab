/*
 * Turns a version text into one of three version kinds. "=" gives a same-as-container version.
 * Text ending in ".*", or a lone "*", gives a newest-version request that fixes the components
 * before the star. Two to four plain numbers give an exact version. Null raises
 * ArgumentNullException, and every other rejected input raises FormatException, except for
 * overflowing numbers.
 */
using System;
using System.Diagnostics;
using __SI = PELTELOR.ElreVia.Core.SystemInstances;
using _UT = PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManObject
{
  internal abstract class AbstractVersion
  {
    public static AbstractVersion Parse(string st)
    {
      if (st == null)
        throw new ArgumentNullException("st");
      // This is compared before trimming, so only the bare "=" matches.
      if (st == "=")
        return new SameAsContainerVersion();
      string[] strArray = st.Trim().Split('.');
      Debug.Assert(strArray != null && strArray.Length > 0);
      try
      {
        // Example: "3.5.*" splits into three parts and yields NewestVersion(3, 5).
        if (strArray[strArray.Length - 1] == "*")
        {
          switch (strArray.Length)
          {
            case 1:
              return new NewestVersion();
            case 2:
              return new NewestVersion(int.Parse(strArray[0]));
            case 3:
              return new NewestVersion(int.Parse(strArray[0]), int.Parse(strArray[1]));
            case 4:
              return new NewestVersion(int.Parse(strArray[0]), int.Parse(strArray[1]), int.Parse(strArray[2]));
          }
          throw new FormatException("Too many components");
        }
        switch (strArray.Length)
        {
          // An empty or blank string also lands here, because splitting it yields one empty part.
          case 1:
            throw new FormatException("Too few components");
          case 2:
            return new ExactVersion(int.Parse(strArray[0]), int.Parse(strArray[1]));
          case 3:
            return new ExactVersion(int.Parse(strArray[0]), int.Parse(strArray[1]), int.Parse(strArray[2]));
          case 4:
            return new ExactVersion(int.Parse(strArray[0]), int.Parse(strArray[1]), int.Parse(strArray[2]), int.Parse(strArray[3]));
          default:
            throw new FormatException("Too many components");
        }
      }
      catch (ArgumentOutOfRangeException ex)
      {
        // A negative number parses fine but is rejected by the version constructor, and that range
        // error is reported as a format error. Overflowing numbers throw OverflowException from
        // int.Parse and are not converted.
        throw new FormatException("One component is out of range", ex);
      }
    }
  }
}
