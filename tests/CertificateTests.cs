/*
 * Builds a throwaway RSA root and a leaf signed by it with BouncyCastle, then checks
 * CertificateUtil.VerifyCert against a list of allowed thumbprints. The first checks run before
 * the root is trusted, the rest after it is added to the current user's Root store. MakeCert and
 * NewKeys supply the certificates and keys. The root is added only for the middle section and
 * removed in a finally block, so the store is left as it was found.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using torsatra.Common.Util;
using Xunit;

namespace Extractor.Tests
{
    public class CertificateTests
    {
        // CertificateRequest is not implemented on Mono, so the certificates are made with BouncyCastle.
        static X509Certificate2 MakeCert(string subject, AsymmetricKeyParameter publicKey, string issuer, AsymmetricKeyParameter signingKey, bool ca)
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            generator.SetSubjectDN(new X509Name(subject));
            generator.SetIssuerDN(new X509Name(issuer));
            // Starting the validity a day back makes the certificate valid at once when it is
            // checked right after creation; it ends 30 days ahead.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(30));
            generator.SetPublicKey(publicKey);
            // The basic constraints extension is marked critical; ca true lets the root act as an
            // issuer when the chain is built, while the leaf gets false.
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
            // The BouncyCastle certificate is signed with SHA-256 and RSA by signingKey, then
            // re-read from its DER bytes so the .NET X509 types can use it; built that way it
            // carries no private key.
            return new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", signingKey)).GetEncoded());
        }

        static AsymmetricCipherKeyPair NewKeys()
        {
            var generator = new RsaKeyPairGenerator();
            // Each call makes a fresh 2048-bit RSA pair from a new SecureRandom.
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            return generator.GenerateKeyPair();
        }

        [Fact]
        public void VerifyCertAcceptsAListedRootAndRefusesOthers()
        {
            var rootKeys = NewKeys();
            var leafKeys = NewKeys();
            // Subject and issuer match and the root signs itself with its own private key, which
            // is what makes it self-issued.
            var root = MakeCert("CN=Extractor Test Root", rootKeys.Public, "CN=Extractor Test Root", rootKeys.Private, true);
            // The leaf names the root as issuer and is signed with the root's private key, so a
            // leaf-to-root chain exists once the root is trusted.
            var leaf = MakeCert("CN=Extractor Test Leaf", leafKeys.Public, "CN=Extractor Test Root", rootKeys.Private, false);
            string message;

            // Untrusted root: the chain does not build.
            Assert.False(CertificateUtil.VerifyCert(leaf, new List<string> { root.Thumbprint }, out message));
            // Self-issued certificates are refused.
            Assert.False(CertificateUtil.VerifyCert(root, new List<string> { root.Thumbprint }, out message));
            Assert.Equal("This is a self issued certificate.", message);

            var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(root);
            try
            {
                // With the root trusted, a list without its thumbprint still fails, so trust in
                // the store alone is not enough.
                Assert.False(CertificateUtil.VerifyCert(leaf, new List<string> { "00" }, out message));
                // The thumbprint matches even in lower case, and the message counts list entries
                // from 1; the root's thumbprint is the second entry, hence #2.
                Assert.True(CertificateUtil.VerifyCert(leaf, new List<string> { "00", root.Thumbprint.ToLower() }, out message));
                Assert.Equal("Your certificate tested successfully with CA certificate#2", message);
            }
            finally
            {
                store.Remove(root);
                store.Close();
            }
        }
    }
}
