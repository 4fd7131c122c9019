/*
 * Encrypts and decrypts strings with AES, using a key and IV derived from a password string by
 * Rfc2898DeriveBytes (PBKDF2) and a random 32-byte salt. Encrypt derives the key material from a
 * fresh salt and writes the text through a CryptoStream. It returns Base64 of the salt followed by
 * the ciphertext. Decrypt splits that layout apart, derives the same key and IV again from the
 * stored salt, and reads the plaintext back. The two methods must agree on the salt size and on
 * the order in which key and IV bytes are drawn.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Enterprise.Utils;

public class AESCryptor
{
    /// <summary>
    /// Decrypt uses this salt length to find where the ciphertext starts, so changing it makes
    /// every previously produced string undecryptable.
    /// </summary>
    private static readonly int _saltSize = 32;

    public static string Decrypt(string ciphertext, string key)
    {
        if (string.IsNullOrEmpty(ciphertext))
        {
            throw new ArgumentNullException("cipherText");
        }

        if (string.IsNullOrEmpty(key))
        {
            throw new ArgumentNullException("key");
        }

        // Input that is not valid Base64 makes Convert throw FormatException before any decryption
        // work starts.
        var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(ciphertext);

        var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(_saltSize).ToArray();
        // Everything after the first 32 bytes is ciphertext, so input shorter than the salt leaves
        // this array empty.
        var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip(_saltSize).Take(cipherTextBytesWithSaltAndIv.Length - _saltSize).ToArray();

        using (var password = new Rfc2898DeriveBytes(key, saltStringBytes))
        {
            // The key is drawn before the IV. Successive GetBytes calls continue one derived byte
            // stream, so this order must match Encrypt to get back the same 32-byte key and
            // 16-byte IV.
            byte[] keyBytes = password.GetBytes(32);
            byte[] ivBytes = password.GetBytes(16);

            using (AesManaged aes = new AesManaged())
            {
                using (ICryptoTransform decryptor = aes.CreateDecryptor(keyBytes, ivBytes))
                {
                    using (MemoryStream ms = new MemoryStream(cipherTextBytes))
                    {
                        using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader sr = new StreamReader(cs))
                            {
                                // A wrong key normally fails the padding check and throws instead
                                // of returning text.
                                return sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
        }
    }

    public static string Encrypt(string plainText, string key)
    {
        if (string.IsNullOrEmpty(plainText))
        {
            throw new ArgumentNullException("plainText");
        }

        if (string.IsNullOrEmpty(key))
        {
            throw new ArgumentNullException("key");
        }

        using (var password = new Rfc2898DeriveBytes(key, _saltSize))
        {
            // The salt is generated at random and must travel with the output so that Decrypt can
            // derive the same key again.
            var salt = password.Salt;
            byte[] keyBytes = password.GetBytes(32);
            byte[] ivBytes = password.GetBytes(16);

            using (AesManaged aes = new AesManaged())
            {
                using (ICryptoTransform encryptor = aes.CreateEncryptor(keyBytes, ivBytes))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        byte[] encryptedBytes;
                        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter sw = new StreamWriter(cs))
                            {
                                sw.Write(plainText);
                            }
                        }

                        // This is read only after the CryptoStream is disposed, because disposing
                        // it flushes the final padded block into ms.
                        encryptedBytes = ms.ToArray();
                        // The salt array is grown into the output buffer: bytes 0 to 31 keep the
                        // salt, and the ciphertext is copied in after them at offset 32.
                        Array.Resize(ref salt, salt.Length + encryptedBytes.Length);
                        Array.Copy(encryptedBytes, 0, salt, _saltSize, encryptedBytes.Length);
                        return Convert.ToBase64String(salt);
                    }
                }
            }
        }
    }

}
