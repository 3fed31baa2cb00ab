/*
 * Stores a repository's format version as a text file named by FormatInfoFile, holding major and
 * minor numbers joined by a dot. FromFolder returns null instead of throwing when the file is
 * missing or unreadable as a version, and ToFolder writes the form that FromFolder reads back.
 */
using System.IO;
using System;

namespace PELTELOR.ElreVia.VisualStyles
{
    class FormatInfo
    {
        internal const string FormatInfoFile = "formatinfo";

        int _iMajorVersion;
        int _iMinorVersion;

        public int MajorVersion
        { get { return _iMajorVersion; } }


        public int MinorVersion
        { get { return _iMinorVersion; } }

        public FormatInfo(int iMajor, int iMinor)
        {
            _iMajorVersion = iMajor;
            _iMinorVersion = iMinor;
        }

        public static FormatInfo FromFolder(string stRootFolder)
        {
            string stPath = Path.Combine(stRootFolder, FormatInfoFile);
            if (!File.Exists(stPath))
                return null;

            using( StreamReader reader = new StreamReader(stPath)) 
            {
                String strVersion = reader.ReadToEnd();
                // Text "1.2" splits into "1" and "2" and yields version 1.2, while "12" or "1.2.3"
                // gives a part count other than two and returns null.
                string[] parts = strVersion.Split('.');

                if (parts.Length != 2)
                    return null;

                int iMajor;
                if (!Int32.TryParse(parts[0], out iMajor))
                    return null;

                int iMinor;
                if (!Int32.TryParse(parts[1], out iMinor))
                    return null;

                return new FormatInfo(iMajor, iMinor);
            }

        }


        public void ToFolder(string stRootFolder)
        {
            string stPath = Path.Combine(stRootFolder, FormatInfoFile);
            using (StreamWriter writer = new StreamWriter(stPath))
            {
                // Replaces any existing file content, so major 1 and minor 2 leave exactly "1.2"
                // in the file.
                writer.Write(string.Format("{0}.{1}", _iMajorVersion, _iMinorVersion));
            }
           
        }


    }
}
