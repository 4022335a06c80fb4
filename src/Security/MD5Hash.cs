/*
 * Hashes text with MD5 and renders the digest as 32 uppercase hex characters. The input is
 * ASCII-encoded first, so characters outside ASCII become '?' before hashing. CompareHash
 * recomputes and compares with case-sensitive equality, so a stored hash must be in uppercase to
 * match.
 */
using System.Security.Cryptography;
using System.Text;

namespace SmartText.Security
{
    class MD5Hash
    {
        internal static string ComputeHash(
            string sSourceData)
        {
            Byte[] tmpSource;
            Byte[] tmpHash;

            //Create a byte array from source data.
            tmpSource = ASCIIEncoding.ASCII.GetBytes(sSourceData);

            //Compute hash based on source data.
            tmpHash = new MD5CryptoServiceProvider().ComputeHash(tmpSource);

            return ByteArrayToString(tmpHash);
        }

        internal static bool CompareHash(
            string sourceString, string computedHash)
        {
            var sourceHash = ComputeHash(sourceString);
            return sourceHash.Equals(computedHash);
        }

        static string ByteArrayToString(byte[] arrInput)
        {
            int i;
            StringBuilder sOutput = new StringBuilder(arrInput.Length);
            for (i = 0; i < arrInput.Length; i++)
            {
                // "X2" writes each byte as two uppercase hex digits, so byte 10 becomes "0A" and
                // 16 bytes become 32 characters.
                sOutput.Append(arrInput[i].ToString("X2"));
            }
            return sOutput.ToString();
        }
    }
}
