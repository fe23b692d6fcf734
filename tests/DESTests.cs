/*
 * Round-trips a UTF-8 string through BDNADES with an 8-byte ASCII key and IV, checking that the
 * ciphertext differs from the plaintext and that decryption restores it byte for byte.
 */
using System.Linq;
using System.Text;
using DES;
using Xunit;

namespace Extractor.Tests
{
    public class DESTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheInputBack()
        {
            byte[] secret = Encoding.ASCII.GetBytes("k3y-8byt");
            byte[] iv = Encoding.ASCII.GetBytes("iv-8byte");
            byte[] plain = Encoding.UTF8.GetBytes("extractor round trip");

            byte[] encrypted = new BDNADES(plain, secret, iv).EncryptToBytes();
            byte[] decrypted = new BDNADES(encrypted, secret, iv).DecryptToBytes();

            // Only as many ciphertext bytes as the plaintext has are compared, so the check holds
            // whatever length the ciphertext ends up with.
            Assert.NotEqual(plain, encrypted.Take(plain.Length).ToArray());
            Assert.Equal(plain, decrypted);
        }
    }
}
