/*
 * Holds a major/minor version pair parsed from text or from a file, and compares it with other
 * versions by major first, then minor. The attributes mark the three fields for the object
 * framework's serialization and duplication.
 */
using System;
using System.IO;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    [StorageVersionAttribute("3.4.1.0")]
    [PELTELOR.ElreVia.Core.Components.TypeGuidAttribute("{C611E400-7FB9-4c35-B9AC-4E314B599643}")]
    public class VersionInfo : GenericObject2, IVersionInfo
    {
        [DefaultDuplicationAttribute(DuplicationMethod.Deep)]
        [DefaultSerializationAttribute("MajorVersion")]
        [StorageVersion("3.4.1.0")]
        private int _iMajorVersion;

        [DefaultDuplicationAttribute(DuplicationMethod.Deep)]
        [DefaultSerializationAttribute("MinorVersion")]
        [StorageVersion("3.4.1.0")]	
        private int _iMinorVersion;

        [StorageVersion("3.4.1.0")]
        [DefaultDuplicationAttribute(DuplicationMethod.Deep)]
        [DefaultSerializationAttribute("Legacy")]
        private bool _bLegacy = true;

        #region Constructors

        public VersionInfo()
        {
        }

        /// <summary>
        /// Any failure is swallowed. For 3.x, major becomes 3 but minor stays 0 and legacy stays
        /// true. Text without a dot leaves all defaults.
        /// </summary>
        public VersionInfo(string stVersion)
        {
            try
            {
                string[] ar = stVersion.Split(new char[] { '.' });
                if (ar.Length >= 2)
                {
                    _iMajorVersion = int.Parse(ar[0].Trim());
                    _iMinorVersion = int.Parse(ar[1].Trim());
                    _bLegacy = false;
                }
            }
            catch
            {
            }
        }

        public VersionInfo( string stFilePath, Encoding encoding )
        {
            // A missing file leaves 0.0 and legacy. Unlike the string constructor, parse errors
            // here reach the caller. Text 3.4.1 gives 3 and 4; the third part is ignored.
            if( File.Exists( stFilePath ) == false ) return;

            StreamReader sr = null;
            try
            {
                sr = new StreamReader( stFilePath, encoding );

                string stText = sr.ReadToEnd();
                string[] ar = stText.Split( new char[] { '.' } );
                if( ar.Length >= 2 )
                {
                    _iMajorVersion = int.Parse( ar[0] );
                    _iMinorVersion = int.Parse( ar[1] );
                    _bLegacy = false;
                } 
            }
            finally
            {
                // The finally block closes the reader even when a parse throws.
                if( sr != null ) sr.Close();
            } 
        }

        #endregion

        #region Accessors
        public int MajorVersion
        {
            get { return _iMajorVersion; }
        }

        public int MinorVersion
        {
            get { return _iMinorVersion; }
        }

        public bool LegacyOnly
        {
            get { return _bLegacy; }
        }

        public bool InterfaceVersionInfo
        {
            get 
            {
                // Major first, then minor: 2.2, 3.0 and 3.4 give true, 2.1 gives false.
                return GE(2, 2);
            }
        }
        #endregion

        #region IVersionInfo Members

        public bool IsEqual(IVersionInfo vi)
        {
            // Compares the numbers only; the legacy flag is ignored.
            return this._iMajorVersion == vi.MajorVersion && this._iMinorVersion == vi.MinorVersion;
        }

        public bool GE(int nMajor, int nMinor)
        {
            // 2.2 with GE(2,2) gives true, 3.0 with GE(3,1) gives false, and 3.0 with GE(2,9)
            // gives true.
            return (_iMajorVersion == nMajor && _iMinorVersion >= nMinor ||
                _iMajorVersion > nMajor);
        }

        public bool Greater(IVersionInfo vi)
        {
            // Compares majors only: 3.4 is not greater than 3.1.
            return this._iMajorVersion > vi.MajorVersion;
        }

        public bool GE(IVersionInfo vi)
        {
            return (this._iMajorVersion == vi.MajorVersion && this._iMinorVersion >= vi.MinorVersion ||
                this._iMajorVersion > vi.MajorVersion);
        }
        #endregion

    }
}
