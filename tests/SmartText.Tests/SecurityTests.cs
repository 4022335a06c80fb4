/*
 * Checks AESEncryption's two encrypt and decrypt pairs, and MD5Hash.CompareHash.
 */
using SmartText.Security;
using Xunit;

namespace SmartText.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void EncryptData_RoundTripsWithAKeyLongerThanSixteenCharacters()
        {
            // The key is longer than 16 characters, which checks that the longer key does not make
            // the call fail.
            const string key = "a-system-identifier-longer-than-16";
            string encrypted = AESEncryption.EncryptData("ABCDE-12345-FGHIJ", key);

            // What the registry keeps: AES-128-CBC keyed (and IV) by the key's first 16 bytes.
            Assert.Equal("d9bJg+hbBRB3piyj8N2xh1SXpTBveaQTssrfznrGk1o=", encrypted);
            Assert.Equal("ABCDE-12345-FGHIJ", AESEncryption.DecryptData(encrypted, key));
        }

        [Fact]
        public void EncryptPbkdf2_RoundTrips()
        {
            // No fixed ciphertext is compared here. The test checks only that decrypting with the
            // same key returns the original text.
            string encrypted = AESEncryption.Encrypt_PBKDF2("secret password", "test-key");

            Assert.Equal("secret password", AESEncryption.Decrypt_PBKDF2(encrypted, "test-key"));
        }

        [Fact]
        public void CompareHash_MatchesOnlyTheSourceOfTheHash()
        {
            // The test expects this upper-case hex digest to match "abc", the standard MD5 test
            // vector, and a one-letter change to fail the comparison.
            Assert.True(MD5Hash.CompareHash("abc", "900150983CD24FB0D6963F7D28E17F72"));
            Assert.False(MD5Hash.CompareHash("abd", "900150983CD24FB0D6963F7D28E17F72"));
        }
    }
}
