/*
 * Holds a version number as a project object by wrapping an immutable System.Version. The wrapped
 * Version is replaced, never changed in place, whenever a part is set. Part setters rebuild the
 * whole value from the current parts, and FromString and FromVersion replace it outright.
 * ToVersion hands out a copy, so callers never hold the stored instance. Comparison, equality and
 * hashing all use the wrapped Version, and other IVersion values are read through their ToVersion
 * copy. The private TheVersion string property connects the value to storage through ToString and
 * FromString.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.ProjectInfoObject
{
    [TypeGuid("{78562AE7-5A2E-4542-9033-C5C093009235}"), StorageVersion ("3.3.0.0")]
    public class VersionImpl : GenericObject2, IVersion
    {
        [DefaultDuplication (DuplicationMethod.NewClone)]
        Version _version = new Version ("1.0.0.0");

        #region Properties

        /// <summary>
        /// System.Version is immutable, so each setter builds a new instance. Every part must be
        /// non-negative, or the constructor throws. A missing Build or Revision is taken as zero.
        /// </summary>
        public int Major
        {
            get { return _version.Major; }
            // Example: starting from "1.2", Build and Revision read as -1, so setting Major to 3
            // gives 3.2.0.0.
            set { _version = new Version (value, Minor, Math.Max (Build, 0), Math.Max (Revision, 0)); }
        }

        public int Minor
        {
            get { return _version.Minor; }
            set { _version = new Version (Major, value, Math.Max (Build, 0), Math.Max (Revision, 0)); }
        }

        public int Build
        {
            get { return _version.Build; }
            set { _version = new Version (Major, Minor, value, Math.Max (Revision, 0)); }
        }

        public int Revision
        {
            get { return _version.Revision; }
            set { _version = new Version (Major, Minor, Math.Max (Build, 0), value); }
        }
        
        #endregion

        #region Methods

        public void FromString (string stVersion)
        {
            // Version parsing needs two to four numeric parts and throws on null, malformed or
            // out-of-range text, leaving the old value in place.
            _version = new Version (stVersion);
        }

        public void FromVersion (Version version)
        {
            if (version == null)
            {
                throw new ArgumentNullException ("version");
            }
            _version = (Version)version.Clone ();
        }

        public override string ToString ()
        {
            return _version.ToString ();
        }

        public string ToString (int nFieldCount)
        {
            // Asking for more fields than the value defines throws, for example 4 on a value
            // parsed from "1.2".
            return _version.ToString (nFieldCount);
        }

        public Version ToVersion ()
        {
            return (Version)_version.Clone ();
        }

        public override int CompareTo (object obj)
        {
            Version vThis = ToVersion ();
            // The cast throws if obj is not an IVersion.
            Version vOther = ((IVersion)obj).ToVersion ();
            return vThis.CompareTo (vOther);
        }

        public override bool Equals (object obj)
        {
            IVersion other = obj as IVersion;
            if (other == null)
            {
                return false;
            }

            return ToVersion ().Equals (other.ToVersion ());
        }

        public override int GetHashCode ()
        {
            // Hashes the same Version that Equals compares, so equal objects hash alike.
            return _version.GetHashCode ();
        }

        [StorageVersion("3.3.0.0"), DefaultSerializationAttribute("Version")]
        string TheVersion
        {
            // Writing back the string it read parses to the same parts, so the stored value
            // round-trips.
            get { return ToString (); }
            set { FromString (value); }
        }

        #endregion
    }
}
