// Part of the stand-in for the platform: the encryption of protected library content (part 027's
// compiled libraries): AES with the key given, the initialization vector ahead of the data.
using System.IO;
using System.Security.Cryptography;

namespace PELTELOR.ElreVia.Utilities
{
    public static class EncryptionUtil
    {
        public static byte[] GenerateRandomBytes(int nCount)
        {
            byte[] bytes = new byte[nCount];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return bytes;
        }

        public static void EncryptStream(Stream input, Stream output, byte[] key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                output.Write(aes.IV, 0, aes.IV.Length);
                CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write);
                input.CopyTo(crypto);
                crypto.FlushFinalBlock();
            }
        }

        public static void DecryptStream(Stream input, Stream output, byte[] key)
        {
            using (Aes aes = Aes.Create())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                input.Read(iv, 0, iv.Length);
                aes.Key = key;
                aes.IV = iv;
                CryptoStream crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read);
                crypto.CopyTo(output);
                output.Position = 0;
            }
        }
    }
}
