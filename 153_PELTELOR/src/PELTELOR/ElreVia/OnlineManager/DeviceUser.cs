/*
 * Keeps one device user's name, flags and password hash, and writes them to and reads them from
 * XML. Passwords are stored only as an uppercase hex MD5 string built by CalculateMD5. Renames go
 * through the owning management object's user list, so the list's name index changes before the
 * local name does. The public Name and PasswordHash setters require flag bits on this user. The
 * NoCheck variants skip those checks; Upload uses the flag constructor and then
 * SetPasswordHashNoCheck to take the hash reported by the device.
 */
using System;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
    class DeviceUser : IDeviceUser
    {
        #region attributes

        /// <summary>
        /// Owning management object, used only to reach its user list so that renames keep the
        /// list's name lookup in step with this object.
        /// </summary>
        private DeviceUserManagement _userMgmt;
        private DeviceUserManagementFlags _flags;
        private string _stName;
        /// <summary>
        /// Until a hash is set, this holds the hex MD5 of the empty string, so a freshly built user
        /// carries the hash of an empty password.
        /// </summary>
        private string _stPasswordHash = CalculateMD5(String.Empty);

        #endregion

        #region construction and destruction
        
        internal DeviceUser(DeviceUserManagement userMgmt, DeviceUserManagementFlags flags, string stName)
        {
            if (userMgmt == null)
                throw new ArgumentNullException("userMgmt");
            if (stName == null)
                throw new ArgumentNullException("stName");

            _userMgmt = userMgmt;
            _flags = flags;
            _stName = stName;
        }

        /// <summary>
        /// Reads the attributes that Save writes. XmlElement.GetAttribute returns an empty string
        /// for a missing attribute, so a missing PasswordHash yields "" rather than the
        /// empty-password hash, and a missing Name yields "".
        /// </summary>
        internal DeviceUser(DeviceUserManagement userMgmt, XmlElement element)
        {
            if (userMgmt == null)
                throw new ArgumentNullException("userMgmt");
            if (element == null)
                throw new ArgumentNullException("element");

            _userMgmt = userMgmt;
            _flags = XmlHelper.ReadFlagsAttribute(element);
            _stName = element.GetAttribute("Name");
            _stPasswordHash = element.GetAttribute("PasswordHash");
        }

        #endregion

        #region properties 

        /// <inheritdoc cref="IDeviceUser.Flags"/>
        public DeviceUserManagementFlags Flags
        {
            get { return _flags; }
        }

        /// <inheritdoc cref="IDeviceUser.Name"/>
        public string Name
        {
            get { return _stName; }
            // Both the Encrypted and UserNameEditable bits must be set, or NotSupportedException
            // is thrown before anything changes. The list is renamed before the field, so a
            // duplicate or unknown name makes Rename throw and leaves _stName untouched.
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                if ((_flags & DeviceUserManagementFlags.Encrypted) != DeviceUserManagementFlags.Encrypted)
                    throw new NotSupportedException();
                if ((_flags & DeviceUserManagementFlags.UserNameEditable) != DeviceUserManagementFlags.UserNameEditable)
                    throw new NotSupportedException();
                
                // check if device user list is modifiable
                _userMgmt.UserListImpl.Rename(_stName, value);

                // update user name
                _stName = value;
            }
        }

        /// <summary>
        /// Skips the flag checks but still goes through the list's Rename, so duplicate or missing
        /// names still throw and the field is then left unchanged.
        /// </summary>
        internal void SetNameNoCheck(string stName)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");

            _userMgmt.UserListImpl.Rename(_stName, stName);

            // update user name
            _stName = stName;
        }

        /// <inheritdoc cref="IDeviceUser.SetPassword"/>
        public void SetPassword(string stPassword)
        {
            if (stPassword == null)
                throw new ArgumentNullException("stPassword");

            // Goes through the PasswordHash setter, so setting a password also requires the
            // Encrypted flag.
            this.PasswordHash = CalculateMD5(stPassword);                 
        }

        /// <inheritdoc cref="IDeviceUser.PasswordHash"/>
        public string PasswordHash
        {
            get { return _stPasswordHash; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                if ((_flags & DeviceUserManagementFlags.Encrypted) != DeviceUserManagementFlags.Encrypted)
                    throw new NotSupportedException();
                
                _stPasswordHash = value;
            }
        }

        /// <summary>
        /// Sets the hash whatever the flags are; Upload uses this to apply the hash read from the
        /// device.
        /// </summary>
        internal void SetPasswordHashNoCheck(string stPasswordHash)
        {
            if (stPasswordHash == null)
                throw new ArgumentNullException("stPasswordHash");
            _stPasswordHash = stPasswordHash;
        }

        #endregion

        #region methods

        /// <summary>
        /// ASCII bytes are hashed to 16 bytes, and each byte becomes two uppercase hex digits,
        /// giving 32 characters (a byte 0x0A becomes "0A"). Encoding.ASCII turns non-ASCII
        /// characters into '?', so such characters are indistinguishable in the hash.
        /// </summary>
        private static string CalculateMD5(string st)
        {
            byte[] btPlain = Encoding.ASCII.GetBytes(st);
            MD5 md5 = MD5CryptoServiceProvider.Create();
            byte[] btHash = md5.ComputeHash(btPlain);
            LStringBuilder stHash = new LStringBuilder();
            foreach (byte bt in btHash)
                stHash.AppendFormat("{0:X2}", bt);
            return stHash.ToString();
        }

        /// <summary>
        /// Writes a User element whose Name and PasswordHash attributes, plus the flags attribute,
        /// are what the XML constructor reads back.
        /// </summary>
        internal void Save(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartElement("User");

            writer.WriteAttributeString("Name", _stName);
            writer.WriteAttributeString("PasswordHash", _stPasswordHash);
            XmlHelper.WriteFlagsAttribute(_flags, writer);

            writer.WriteEndElement();
        }

        #endregion
    }
}
