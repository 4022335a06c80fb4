/*
 * Encrypts and decrypts strings with AES in two formats that cannot read each other's output.
 * EncryptData and DecryptData form one pair: the password's UTF-8 bytes are cut or zero-filled to
 * 16 bytes, those bytes serve as both the 128-bit key and the CBC IV, and the output is plain
 * Base64 ciphertext. Encrypt_PBKDF2 and Decrypt_PBKDF2 form the other pair: a random 8-byte salt
 * feeds PBKDF2 to derive a 256-bit key. The salt and IV are stored in front of the ciphertext so
 * that decryption can rebuild the key.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SmartText.Security
{
    public class AESEncryption 
    {
        internal static string EncryptData(string textData, string Encryptionkey)
        {
            RijndaelManaged objrij = new RijndaelManaged();

            objrij.Mode = CipherMode.CBC;
            objrij.Padding = PaddingMode.PKCS7;
            objrij.KeySize = 0x80;
            objrij.BlockSize = 0x80;

            byte[] passBytes = Encoding.UTF8.GetBytes(Encryptionkey);

            // The key is the UTF-8 password fitted into 16 bytes. A 3-byte password fills bytes 0
            // to 2 and leaves 13 zero bytes. A 20-byte password loses its last 4 bytes, so
            // passwords that share their first 16 bytes give the same key.
            byte[] EncryptionkeyBytes = new byte[0x10];

            int len = passBytes.Length;

            if (len > EncryptionkeyBytes.Length)
                len = EncryptionkeyBytes.Length;

            Array.Copy(passBytes, EncryptionkeyBytes, len);

            objrij.Key = EncryptionkeyBytes;
            // The same 16 bytes also serve as the IV, so the same text under the same password
            // always gives the same output. DecryptData must repeat this exactly.
            objrij.IV = EncryptionkeyBytes;

            var encryptor = objrij.CreateEncryptor();

            byte[] textDataByte = Encoding.UTF8.GetBytes(textData);
            // PKCS7 pads the text to whole 16-byte blocks. For example, 5 bytes of text become 16
            // bytes of ciphertext, which is 24 Base64 characters.
            return Convert.ToBase64String(encryptor.TransformFinalBlock(textDataByte, 0, textDataByte.Length));
        }

        internal static string DecryptData(string EncryptedText, string Encryptionkey)
        {
            RijndaelManaged objrij = new RijndaelManaged();

            objrij.Mode = CipherMode.CBC;
            objrij.Padding = PaddingMode.PKCS7;
            objrij.KeySize = 0x80;
            objrij.BlockSize = 0x80;

            // Throws FormatException if the input is not valid Base64.
            byte[] encryptedTextByte = Convert.FromBase64String(EncryptedText);
            byte[] passBytes = Encoding.UTF8.GetBytes(Encryptionkey);
            byte[] EncryptionkeyBytes = new byte[0x10];
            int len = passBytes.Length;
            if (len > EncryptionkeyBytes.Length)
            {
                len = EncryptionkeyBytes.Length;
            }
            Array.Copy(passBytes, EncryptionkeyBytes, len);
            objrij.Key = EncryptionkeyBytes;
            objrij.IV = EncryptionkeyBytes;
            // The key and IV setup above must match EncryptData step for step, or the output will
            // not decrypt.
            byte[] TextByte = objrij.CreateDecryptor().TransformFinalBlock(encryptedTextByte, 0, encryptedTextByte.Length);
            return Encoding.UTF8.GetString(TextByte);
        }

        public static string Encrypt_PBKDF2(string plaintext, string EncryptKey)
        {
            byte[] salt = new byte[8];
            // A fresh random salt on each call gives a different key, IV and output every time,
            // even for the same text and password.
            RandomNumberGenerator.Fill(salt);

            // Derive key and IV using PBKDF2
            using (var pbkdf2Key = new Rfc2898DeriveBytes(EncryptKey, salt, 10000))
            {
                // Both values come from one PBKDF2 stream with 10000 iterations. The first 32
                // bytes become the AES-256 key and the next 16 bytes become the IV. Decrypt_PBKDF2
                // must use the same salt and iteration count.
                byte[] key = pbkdf2Key.GetBytes(32);
                byte[] iv = pbkdf2Key.GetBytes(16);

                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;

                    ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    byte[] encryptedBytes;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter sw = new StreamWriter(cs))
                            {
                                sw.Write(plaintext);
                            }
                            // Disposing the writer closes the CryptoStream, which writes the final
                            // padded block. So ms is read only after that point, and
                            // MemoryStream.ToArray still works once the stream is closed.
                            encryptedBytes = ms.ToArray();
                        }
                    }

                    // The layout is salt (8 bytes), then IV (16 bytes), then ciphertext. For
                    // example, 5 bytes of plaintext give 8 + 16 + 16 = 40 bytes, which is 56
                    // Base64 characters.
                    byte[] resultBytes = new byte[salt.Length + iv.Length + encryptedBytes.Length];
                    Buffer.BlockCopy(salt, 0, resultBytes, 0, salt.Length);
                    Buffer.BlockCopy(iv, 0, resultBytes, salt.Length, iv.Length);
                    Buffer.BlockCopy(encryptedBytes, 0, resultBytes, salt.Length + iv.Length, encryptedBytes.Length);

                    return Convert.ToBase64String(resultBytes);
                }
            }
        }

        public static string Decrypt_PBKDF2(string encryptedText, string password)
        {
            byte[] fullBytes = Convert.FromBase64String(encryptedText);

            byte[] salt = new byte[8];
            byte[] iv = new byte[16];
            Buffer.BlockCopy(fullBytes, 0, salt, 0, salt.Length);
            // Splits the bytes using the layout Encrypt_PBKDF2 writes. Input shorter than 24 bytes
            // makes BlockCopy throw.
            Buffer.BlockCopy(fullBytes, salt.Length, iv, 0, iv.Length);

            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                // Only the key is derived again here. The IV is read from the stored bytes, and at
                // encryption time it was the second 16 derived bytes.
                byte[] key = pbkdf2.GetBytes(32);

                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;

                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                        {
                            // Leaving this using block disposes the CryptoStream, which flushes
                            // the final block and strips the padding before ms is read.
                            cs.Write(fullBytes, salt.Length + iv.Length, fullBytes.Length - salt.Length - iv.Length);
                        }

                        return Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
            }
        }
    }
}
