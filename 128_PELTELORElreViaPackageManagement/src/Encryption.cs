/*
 * Encrypts and decrypts strings with a password. The string overloads turn text into UTF-16 bytes
 * and derive a 32-byte key and a 16-byte IV from the password and a fixed salt with
 * PasswordDeriveBytes. They pass these to the byte-array overloads, which run the data through a
 * Rijndael CryptoStream into a memory buffer. Ciphertext is carried as Base64. Both string methods
 * return an empty string for null or empty input and for any exception, so callers cannot tell a
 * failed decrypt from an empty value.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

namespace PELTELOR.ElreVia.PackageManagementUI
{
    /// <summary>
    /// Provides methods for encoding and decoding a string using Rijndael encryption.
    /// </summary>
    public class Encryption
    {
        private static byte[] EncryptString(byte[] clearText, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            // The CryptoStream writes into ms, so encrypted bytes only exist in ms after the
            // stream is closed.
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearText, 0, clearText.Length);
            // Closing flushes the final padded block; calling ms.ToArray before this would drop
            // the last block.
            cs.Close();
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }

        internal static string EncryptString(string clearText, string Password)
        {
            if (string.IsNullOrEmpty(clearText))
            {
                return string.Empty;
            }
            try
            {
                byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
                byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; //At least eight bytes long

                PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, salt);
                // GetBytes continues one derived stream, so the first 32 bytes become the key and
                // the next 16 the IV; swapping the calls would change both and make stored values
                // undecryptable.
                byte[] encryptedData = EncryptString(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16));
                return Convert.ToBase64String(encryptedData);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static byte[] DecryptString(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            // Same write-through pattern as encryption; a wrong key typically fails the padding
            // check when cs.Close runs and throws, which the caller turns into an empty string.
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }

        internal static string DecryptString(string cipherText, string Password)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }
            try
            {
                // Invalid Base64 throws FormatException here, which the catch below maps to an
                // empty string.
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; //At least eight bytes long
                PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, salt);
                // Key and IV must be drawn in the same order as in EncryptString to reproduce the
                // same values.
                byte[] decryptedData = DecryptString(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
                return Encoding.Unicode.GetString(decryptedData);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
