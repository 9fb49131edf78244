using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CyvaVel.Core
{
    /// <summary>
    /// Decrypts text that a company stored encrypted with its pass phrase (Company.salt): base64 of
    /// a 16-byte key salt, a 16-byte IV and the AES-256-CBC cipher text, the key derived with
    /// PBKDF2 (1000 rounds).
    /// </summary>
    public static class StringCipher
    {
        public static string Decrypt(string cipherText, string passPhrase)
        {
            var all = Convert.FromBase64String(cipherText);
            var salt = new byte[16];
            var iv = new byte[16];
            Buffer.BlockCopy(all, 0, salt, 0, 16);
            Buffer.BlockCopy(all, 16, iv, 0, 16);
            using (var key = new Rfc2898DeriveBytes(passPhrase, salt, 1000))
            using (var aes = Aes.Create())
            {
                aes.Key = key.GetBytes(32);
                aes.IV = iv;
                using (var dec = aes.CreateDecryptor())
                using (var ms = new MemoryStream(all, 32, all.Length - 32))
                using (var crypto = new CryptoStream(ms, dec, CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }
}
