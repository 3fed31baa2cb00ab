/*
 * Prepares device image and icon files and registers them as local file references on a
 * description builder. CreateDeviceIconFile writes an icon to the temp folder and returns the
 * path, which BuildDeviceIcon then registers under an ID suffixed by module and safety flags.
 * Helpers also hash a file's contents to hex and derive a short numeric product ID from a string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Schema;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;

namespace PELTELOR.ElreVia.Ethercat
{
    /// <summary>
    /// Converts the native EtherCAT device description into a generic "DeviceDescription" that is compatible with the new managed device scan.
    /// See also class <see cref="PELTELOR.ElreVia.DeviceObject.DeviceDescription"/>.
    /// </summary>
    public partial class EthercatDeviceDescriptionConverter: IDeviceDescriptionConverter4
    {
        //---------------------------------------------------
        #region IDeviceDescriptionConverter
        //---------------------------------------------------

        //-----------------------------------------------------------------------------
        private IBuilder3 CreateBuilder()
        {
            // The "as" cast yields null when the created component does not implement IBuilder3,
            // so callers get null rather than an exception.
            return ComponentManager.Singleton.CreateInstance(GUID_DEVICEDESCRIPTIONBUILDER) as IBuilder3; 
        }

        //-----------------------------------------------------------------------------
        private IBuilderFileRef BuildDeviceImage(
            IBuilder builder, ETCDevice dev)
        {
            IBuilderFileRef fileRef = null;
            string stFile = "test";
            // A reference is added only when the file exists on disk; otherwise the method returns
            // null.
            if (stFile != null && File.Exists(stFile))
            {
                fileRef = builder.AddFileRef("", "local", FILEID_DEVICEIMAGE, stFile);
            }
            return fileRef;
        }

        //-----------------------------------------------------------------------------
        private string SHA1StringHash(string strString)
        {
		    string strResult = String.Empty; 
		    string strHashData = String.Empty;
		    byte[] hash;

		    // Despite the parameter name, the hash is taken over the contents of the file at that
		    // path, read with shared read access.
		    using (SHA1CryptoServiceProvider objSHA1 = new SHA1CryptoServiceProvider())
		    using (FileStream files = new FileStream(strString, FileMode.Open, FileAccess.Read, FileShare.Read, 8192))
            {
                hash = objSHA1.ComputeHash(files);
            }

            //turn the hasHed byte array into a string. 
            foreach (var b in hash)
            {
                // Each byte becomes lowercase hex and is left-padded to two characters, e.g. 0x0A
                // gives "a" then "0a", so a 20-byte SHA-1 yields 40 characters.
                strHashData = Convert.ToString(b, 16);
                if (strHashData.Length == 1)
                    strHashData = strHashData.Insert(0, "0");
                strResult = strResult + strHashData;
            }
            return strResult;
        }

        //-----------------------------------------------------------------------------
        public static string genProductID(string input)
        {
            StringBuilder id = new StringBuilder(string.Empty);
            if (input != null)
            {
                for (int i = 0; i < input.Length; i++)
                    id.AppendFormat("{0}", (int)Encoding.ASCII.GetBytes(input.Substring(i, 1))[0]);
            }

            if (id.Length > 5)
            {
                // Keeps the first digit and the last four, e.g. "ABC" gives "656667", then
                // removing one digit at index 1 gives "65667". Null or empty input returns an
                // empty string.
                id.Remove(1, id.Length - 5);
            }

            return id.ToString();
        }

        //-----------------------------------------------------------------------------
        private string CreateDeviceIconFile(Icon icon, string stIcon)
        {
            string stFile = null;
            if (icon != null)
            {
                stFile = Path.GetTempPath() + stIcon;
                // File.Open is outside the try, so an open failure propagates instead of returning
                // null.
                FileStream fs = File.Open(stFile, FileMode.Create, FileAccess.Write, FileShare.None);
                try
                {
                    icon.Save(fs);
                }
                catch
                {
                    // Only a failed save nulls the path; the finally block still closes the
                    // stream.
                    stFile = null; // Error accessing file. Can't use as resource file
                }
                finally
                {
                    fs.Close();
                }
            }
            return stFile;
        }

        //-----------------------------------------------------------------------------
        private IBuilderFileRef BuildDeviceIcon(
            IBuilder builder, string stFile, bool bModule, bool bSaftey)
        {
            IBuilderFileRef fileRef = null;
            if (stFile != null && File.Exists(stFile))
            {
                string fileid = FILEID_DEVICEICON;
                if (bModule) fileid += ".Module";
                // With both flags set the ID becomes FILEID_DEVICEICON + ".Module.Safety"; module
                // always precedes safety.
                if (bSaftey) fileid += ".Safety";
                fileRef = builder.AddFileRef("", "local", fileid, stFile);
            }
            return fileRef;
        }
        #endregion IDeviceDescriptionConverter
    }
}
