/*
 * Checks column encryption in two ways. EncryptionManager is asked which tables and fields its
 * config lists, and a value is encrypted into comma-separated RSA blocks; this test picks the
 * table with InitFilterChain before calling Process. The internal RSAKeyGenerator is reached by
 * reflection, and its key pair must decrypt what it encrypted.
 */
using System;
using System.Security.Cryptography;
using soldera.Normalize.Encryption;
using Xunit;

namespace Extractor.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void ListedColumnIsEncryptedOthersPassThrough()
        {
            // torsatra.encryption.config beside the assembly lists users.password.
            var manager = new EncryptionManager();
            Assert.True(manager.CheckTable("users"));
            // Field names match regardless of case: the listed password is found when asked for as
            // Password.
            Assert.True(manager.CheckField("Password", "users"));
            Assert.False(manager.CheckField("name", "users"));
            Assert.False(manager.CheckTable("orders"));

            manager.InitFilterChain("users");
            string value = new string('x', 60);
            string encrypted = manager.Process(value);

            // 60 characters make two blocks of 50 and 10, each a Base64 RSA-2048 block and a comma.
            string[] blocks = encrypted.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.EndsWith(",", encrypted);
            Assert.Equal(2, blocks.Length);
            // 256 bytes is the modulus size of a 2048-bit RSA key, so each piece is one whole
            // ciphertext.
            Assert.All(blocks, b => Assert.Equal(256, Convert.FromBase64String(b).Length));
            Assert.DoesNotContain("xxxx", encrypted);
        }

        [Fact]
        public void GeneratedPrivateKeyDecryptsWhatThePublicKeyEncrypted()
        {
            // The generator the config names for auto-generated keys; the class is internal.
            Type type = Type.GetType("soldera.Normalize.Encryption.Common.RSAKeyGenerator, solderaNormalizeEncryptionCommon", true);
            // The true argument lets Activator call a non-public constructor.
            object generator = Activator.CreateInstance(type, true);
            // Init is called before either key is read.
            type.GetMethod("Init").Invoke(generator, null);
            var publicKey = new RSACryptoServiceProvider();
            publicKey.FromXmlString((string)type.GetMethod("GeneratePublicKey").Invoke(generator, null));
            var privateKey = new RSACryptoServiceProvider();
            privateKey.FromXmlString((string)type.GetMethod("GeneratePrivateKey").Invoke(generator, null));

            // The public key XML has no private parameters, so this provider can only encrypt.
            Assert.True(publicKey.PublicOnly);
            // false selects PKCS#1 v1.5 padding rather than OAEP in both calls.
            Assert.Equal(new byte[] { 1, 2, 3 }, privateKey.Decrypt(publicKey.Encrypt(new byte[] { 1, 2, 3 }, false), false));
        }
    }
}
