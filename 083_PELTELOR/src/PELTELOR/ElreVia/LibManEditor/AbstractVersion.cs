/*
 * Turns a version string into one of three version kinds. The string "=" gives a
 * SameAsContainerVersion. A last component of "*" gives a NewestVersion that fixes the leading
 * parts. Two to four numeric parts give an ExactVersion. Each subclass's ToString writes the same
 * syntax back, so a parsed value round-trips.
 */
#region Using Directives

using System;
using System.Diagnostics;

#endregion

namespace PELTELOR.ElreVia.LibManEditor
{
	abstract class AbstractVersion
	{
		#region Methods (static)

		public static AbstractVersion Parse(string st)
		{
			if (st == null)
				throw new ArgumentNullException("st");

			// The string is compared here before it is trimmed.
			if (st == "=")
				return new SameAsContainerVersion();

			// An empty or blank string splits into one empty component, which is neither "*" nor
			// enough parts, so it ends in "Too few components".
			string[] components = st.Trim().Split('.');
			Debug.Assert((components != null) && (components.Length > 0));

			try {
				// A wildcard with one to three leading numbers is accepted: "*" means any version,
				// and "1.2.*" becomes NewestVersion(1, 2). Five or more parts, as in "1.2.3.4.*",
				// fail.
				if (components[components.Length - 1] == "*") {
					switch (components.Length) {
					case 1:
						return new NewestVersion();
					case 2:
						return new NewestVersion(int.Parse(components[0]));
					case 3:
						return new NewestVersion(int.Parse(components[0]), int.Parse(components[1]));
					case 4:
						return new NewestVersion(int.Parse(components[0]), int.Parse(components[1]), int.Parse(components[2]));
					default:
						throw new FormatException("Too many components");
					}
				}
				else {
					switch (components.Length) {
					case 1:
						throw new FormatException("Too few components");
					case 2:
						return new ExactVersion(int.Parse(components[0]), int.Parse(components[1]));
					case 3:
						return new ExactVersion(int.Parse(components[0]), int.Parse(components[1]), int.Parse(components[2]));
					case 4:
						return new ExactVersion(int.Parse(components[0]), int.Parse(components[1]), int.Parse(components[2]), int.Parse(components[3]));
					default:
						throw new FormatException("Too many components");
					}
				}
			}
			catch (ArgumentOutOfRangeException ex) {
				// A negative part such as "1.-2" parses as an int but is rejected by the
				// constructor, so it surfaces here as a FormatException.
				throw new FormatException("One component is out of range", ex);
			}
		}

		#endregion
	}
}
