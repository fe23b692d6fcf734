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

            Assert.NotEqual(plain, encrypted.Take(plain.Length).ToArray());
            // Decrypt returns a buffer as long as the cipher text: the plain text, then zeros.
            Assert.Equal(plain, decrypted.Take(plain.Length).ToArray());
            Assert.All(decrypted.Skip(plain.Length), b => Assert.Equal(0, b));
        }
    }
}
