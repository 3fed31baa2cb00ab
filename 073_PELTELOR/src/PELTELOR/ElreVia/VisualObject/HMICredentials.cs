using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Formatters;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Serializabled credentials needed for accessing the device used for polling.
    /// </summary>
    [TypeGuid("{E210A04A-2329-43ef-ACAB-8978D37E386B}")]
    [StorageVersionAttribute("3.4.3.0")]
    public class HMICredentials :
                            GenericObject2,
                            IHMICredentials
    {
        #region Serialized member fields
        [DefaultSerializationAttribute("Username"),
        StorageVersionAttribute("3.4.3.0"),
        DefaultDuplication(DuplicationMethod.Cloned)]
        private String _stUsername = string.Empty;

        [DefaultSerializationAttribute("PasswordCrypted"),
        StorageVersionAttribute("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private byte[] _btPWData = null;

        [DefaultSerializationAttribute("PasswordSalt"),
        StorageVersionAttribute("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private byte[] _btSalt = null;

        [DefaultSerializationAttribute("PasswordIV"),
        StorageVersionAttribute("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private byte[] _btIV = null;
        #endregion

        #region IHMICredentials Members

        /// <summary>
        /// Gets or sets the username used for login on host.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">If set would be invoked with a null value.</exception>
        public string Username
        {
            get { return _stUsername;  }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Username");
                }

                _stUsername = value;
            }
        }

        #region Password En/Decryption
        /// <summary>
        /// Stores the password as crypted binary and, if reading, decrypts and returns the password
        /// </summary>
        /// <exception cref="System.ArgumentNullException">If set would be invoked with a null value.</exception>
        public string Password
        {
            get
            {
                if (_btIV == null || _btSalt == null || _btPWData == null)
                {
                    return string.Empty;
                }
                SymmetricAlgorithm rijAlg = null;
                ChunkedMemoryStream msDecrypt = null;
                CryptoStream csDecrypt = null;
                try
                {
                    // Create a Rijndael class.  
                    // setup Rijndael class
                    rijAlg = CreateRijndael();

                    // Create a decrytor to perform the stream transform.
                    // Create the streams used for decryption.                
                    msDecrypt = new ChunkedMemoryStream(_btPWData);
                    csDecrypt = new CryptoStream(msDecrypt, rijAlg.CreateDecryptor(), CryptoStreamMode.Read);

                    int nCount;
                    byte[] btBuffer = new byte[128];
                    ChunkedMemoryStream msResult = new ChunkedMemoryStream();

                    while ((nCount = csDecrypt.Read(btBuffer, 0, btBuffer.Length)) != 0)
                    {
                        msResult.Write(btBuffer, 0, nCount);
                    }

                    return s_Encoding.GetString(msResult.ToArray());
                }
                finally
                {
                    if(rijAlg != null)
                        rijAlg.Clear();
                    if (csDecrypt != null)
                        csDecrypt.Close();
                    if (msDecrypt != null)
                        msDecrypt.Close();
                }
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Password");
                }

                _btSalt = GetRandomBytes(16);
                _btIV = GetRandomBytes(16);
                SymmetricAlgorithm rijAlg = null;
                ChunkedMemoryStream msEncrypt = null;
                CryptoStream csEncrypt = null;
                try
                {
                    // Create a Rijndael class.  
                    // setup Rijndael class                
                    rijAlg = CreateRijndael();

                    // Create a encrytor to perform the stream transform.
                    // Create the streams used for encryption.
                    msEncrypt = new ChunkedMemoryStream();

                    csEncrypt = new CryptoStream(msEncrypt, rijAlg.CreateEncryptor(), CryptoStreamMode.Write);
                    
                    byte[] btValue = s_Encoding.GetBytes(value);
                    csEncrypt.Write(btValue, 0, btValue.Length);
                }
                finally
                {
                    if (rijAlg != null)
                        rijAlg.Clear();
                    if (csEncrypt != null)
                        csEncrypt.Close();
                    if (msEncrypt != null)
                        msEncrypt.Close();
                }

                _btPWData = msEncrypt.ToArray();
            }
        }
        /// <summary>
        /// Gets a byte array filled with (crypto secure) random bytes.
        /// </summary>
        /// <param name="nCount">Number of bytes to generate.</param>
        /// <returns>Byte array with crypto secure random bytes.</returns>
        private byte[] GetRandomBytes(int nCount)
        {
            byte[] btRandom = new byte[nCount];
            RNG.GetBytes(btRandom);
            return btRandom;
        }

        /// <summary>
        /// Creates cryptographic class and sets salt (and other) values.
        /// </summary>
        /// <returns>Symmetric cryptographic class.</returns>
        private SymmetricAlgorithm CreateRijndael()
        {
            string stKey = string.Empty;
            stKey += s_cData[s_Magic1 ^ s_Magic2];
            stKey += s_cData[(s_Magic2 ^ s_Magic1) + 1];
            stKey += s_cData[(byte)((s_Magic3) - s_Magic2)];
            stKey += s_cData[(byte)((s_Magic3 - s_Magic1) - 1)];
            stKey += s_cData[7];
            stKey += s_cData[8];

            uint nResult = 0;
            for (int i = 0; i < 3; i++)
            {
                nResult += (byte)(s_Magic3 - s_Magic1);
            }
            nResult %= 4;

            stKey += s_cData[nResult];
            stKey += s_cData[(nResult * 2) % 4 + (s_Magic1 ^ s_Magic2)];
            stKey += s_cData[((byte)(s_Magic3 - s_Magic1) * 2) - VarDummy1];

            stKey += s_cData[((byte)(s_Magic3 - s_Magic2) + (s_Magic1 ^ s_Magic2)) + VarDummy1];

            PasswordDeriveBytes pdb = new PasswordDeriveBytes(stKey, _btSalt, "SHA256", 1000);
            SymmetricAlgorithm rijAlg = Rijndael.Create();
            rijAlg.KeySize = 256;
            rijAlg.Key = pdb.GetBytes(32);
            rijAlg.Padding = PaddingMode.PKCS7;
            rijAlg.IV = _btIV;

            return rijAlg;
        }

        /// <summary>
        /// Holds very basic data to construct encryption password.
        /// </summary>
        static private readonly char[] s_cData = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        /// <summary>
        /// Dummy value to hide constant results in code.
        /// </summary>
        static private int VarDummy0 = 0;
        /// <summary>
        /// Dummy value to hide constant results in code.
        /// </summary>
        static private int VarDummy1 = 1;

        /// <summary>
        /// Used to generate random key for password encryption.
        /// </summary>
        static private readonly RandomNumberGenerator RNG = new RNGCryptoServiceProvider();

        /// <summary>
        /// Encoding to use for password in memory.
        /// </summary>
        static private readonly Encoding s_Encoding = Encoding.UTF8;
        #endregion

        #region Magic numbers (for the market bazaar)
        static private uint s_Magic1
        {
            get
            {
                return (uint)(2884190769L + VarDummy0);
            }
        }
        static private uint s_Magic2
        {
            get
            {
                return (uint)(2884190769L * VarDummy1);
            }
        }
        static private uint s_Magic3
        {
            get
            {
                return (uint)(4067872054L * VarDummy1 + VarDummy0);
            }
        }
        #endregion

        #endregion
    }
}
