/*
 * Keeps a user name and a password for persistence, holding the password only as encrypted bytes
 * next to a random salt and IV. Setting Password draws a fresh 16-byte salt and IV, derives a
 * 256-bit Rijndael key from a passphrase built at run time plus that salt, and encrypts the UTF-8
 * text. Reading Password repeats the derivation with the stored salt and IV and decrypts. The
 * three byte arrays only work as a matching set, so they have to be persisted and copied together.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DataSourceObject
{
    [TypeGuid("{7B43EC19-115A-46b0-AD89-DDA7E33D6094}")]
    [StorageVersion("3.3.0.0")]
    public class Credentials : GenericObject2
    {
        /// <summary>
        /// Ciphertext written by the Password setter; null until a password is set.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("PasswordCrypted")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private byte[] _btPWData;

        /// <summary>
        /// Regenerated each time Password is set and fed into key derivation, so replacing it
        /// without re-encrypting leaves _btPWData undecryptable.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("PasswordSalt")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private byte[] _btSalt;

        /// <summary>
        /// Regenerated with the salt on every Password set and applied as the cipher IV in
        /// CreateRijndael.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("PasswordIV")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private byte[] _btIV;

        #region Construction
        
        /// <summary>
        /// Leaves the user name empty and all three arrays null, so Password reads as an empty
        /// string.
        /// </summary>
        public Credentials() { }
        /// <summary>
        /// A null user name throws here, and a null password throws in the Password setter.
        /// </summary>
        public Credentials(string stUserName, string stPassword)
        {
            if (stUserName == null)
                throw new ArgumentNullException("stUserName");

            _stUserName = stUserName;
            Password = stPassword;
        }
        #endregion



        /// <summary>
        /// Starts empty, and the UserName setter rejects null.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Username")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private string _stUserName = String.Empty;

        #region Obfuscation hardening

        // just for safety reasons (never ever use it as a security method!!!)
        // the method we use to secure the password does not have a password input mask,
        // but it prevents direct exchange of a crypted password in the xml file (which
        // allows non-crypted logins <evil grin>) and direct string search for a password

        internal string Password
        {
            get
            {
                // Returns an empty string instead of failing when any array is missing, as on an
                // object built with the parameterless constructor.
                if (_btIV == null || _btSalt == null || _btPWData == null)
                    return String.Empty;

                SymmetricAlgorithm algRijndael = null;
                ChunkedMemoryStream ms = null;
                CryptoStream crStream = null;
                try
                {
                    algRijndael = CreateRijndael();
                    ms = new ChunkedMemoryStream(_btPWData);
                    crStream = new CryptoStream(ms, algRijndael.CreateDecryptor(), CryptoStreamMode.Read);

                    int nRead;
                    // Decrypts in 128-byte chunks until Read returns 0; the CryptoStream strips
                    // the PKCS7 padding at the end of the stream.
                    byte[] btTmp = new byte[128];
                    ChunkedMemoryStream msDec = new ChunkedMemoryStream();

                    while ((nRead = crStream.Read(btTmp, 0, btTmp.Length)) != 0)
                        msDec.Write(btTmp, 0, nRead);

                    return s_Encoding.GetString(msDec.ToArray());
                }
                finally
                {
                    // Clear wipes the algorithm's key material, and the streams are closed even if
                    // decryption throws, for example when the arrays don't match.
                    if (algRijndael != null)
                        algRijndael.Clear();
                    if (crStream != null)
                        crStream.Close();
                    if (ms != null)
                        ms.Close();
                }
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Password");

                // The new salt and IV must be stored before CreateRijndael runs, because it reads
                // them from the fields; swapping the order would encrypt with the previous values.
                _btSalt = GetRandomBytes(16);
                _btIV = GetRandomBytes(16);

                SymmetricAlgorithm algRijndael = null;
                ChunkedMemoryStream ms = null;
                CryptoStream crStream = null;
                try
                {
                    algRijndael = CreateRijndael();
                    ms = new ChunkedMemoryStream();
                    crStream = new CryptoStream(ms, algRijndael.CreateEncryptor(), CryptoStreamMode.Write);

                    byte[] btPlain = s_Encoding.GetBytes(value);
                    crStream.Write(btPlain, 0, btPlain.Length);
                }
                finally
                {
                    if (algRijndael != null)
                        algRijndael.Clear();
                    // Closing the CryptoStream writes the final padded block into ms, which is why
                    // _btPWData is taken only after the finally block.
                    if (crStream != null)
                        crStream.Close();
                    if (ms != null)
                        ms.Close();
                }
                _btPWData = ms.ToArray();
            }
        }

        /// <summary>
        /// Character table from which CreateRijndael assembles its passphrase.
        /// </summary>
        private static readonly char[] s_cData = new char[] { 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'R' };

        /// <summary>
        /// Shared cryptographic random source for the salt and IV.
        /// </summary>
        private static readonly RandomNumberGenerator RNG = new RNGCryptoServiceProvider();

        public string UserName
        {
            get { return _stUserName; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("UserName");

                _stUserName = value;
            }
        }

        /// <summary>
        /// These values drive the index arithmetic in CreateRijndael and depend on VarDummy0 and
        /// VarDummy1, so changing either changes the passphrase.
        /// </summary>
        private static uint s_Magic1 { get { return (uint)(2884190769 + VarDummy0); } }
        private static uint s_Magic2 { get { return (uint)(2884190769 * VarDummy1); } }
        private static uint s_Magic3 { get { return (uint)(4067872054 * VarDummy1 + VarDummy0); } }

        private byte[] GetRandomBytes(int nCount)
        {
            byte[] btRandomBytes = new byte[nCount];
            RNG.GetBytes(btRandomBytes);

            return btRandomBytes;
        }

        /// <summary>
        /// Assembles a ten-character passphrase by indexing s_cData, then derives a 32-byte key
        /// from it with the stored salt. It reads _btSalt and _btIV, so both must be set first, and
        /// callers must Clear the returned algorithm.
        /// </summary>
        private SymmetricAlgorithm CreateRijndael()
        {
            string stKey = String.Empty;
            stKey += s_cData[s_Magic1 ^ s_Magic2];
            stKey += s_cData[(s_Magic2 ^ s_Magic1) + 1];
            stKey += s_cData[(byte)(s_Magic3 - s_Magic2)];
            stKey += s_cData[(byte)(s_Magic3 - s_Magic1) - 1];
            stKey += s_cData[7];
            stKey += s_cData[8];
            uint ind = 0;
            for (int i = 0; i < 3; i++)
                ind += (byte)(s_Magic3 - s_Magic1);
            ind = ind % 4;
            stKey += s_cData[ind];
            stKey += s_cData[(ind * 2) % 4 + (s_Magic1 ^ s_Magic2)];
            stKey += s_cData[(byte)(s_Magic3 - s_Magic1) * 2 - VarDummy1 /* avoid varname 1 */];
            ind = 7;
            for (int i = 10; i < 15; i++)
                ind += s_Magic1 ^ s_Magic3;
            stKey += s_cData[(byte)(s_Magic3 - s_Magic2) + (s_Magic1 ^ s_Magic2) + VarDummy1/* avoid varname 1 */];

#pragma warning disable 612,618
            PasswordDeriveBytes spec = new PasswordDeriveBytes(stKey, _btSalt, "SHA256", 1000);
            SymmetricAlgorithm sa = Rijndael.Create();
            sa.KeySize = 256;
            sa.Key = spec.GetBytes(32);
#pragma warning restore 612,618
            sa.Padding = PaddingMode.PKCS7;
            sa.IV = _btIV;

            return sa;
        }

        /// <summary>
        /// Part of the passphrase arithmetic, so they have to keep their values for stored
        /// passwords to decrypt.
        /// </summary>
        private static int VarDummy0 = 0;
        private static int VarDummy1 = 1;

        /// <summary>
        /// The same encoding is needed in both directions, or decrypted text will differ from what
        /// was set.
        /// </summary>
        private static readonly Encoding s_Encoding = Encoding.UTF8;

        #endregion
    }
}
