/*
 * Exports the key pair of one kept RSA provider as XML strings in Init; the getters return those
 * cached strings, which stay null until Init runs.
 */
using System.Security.Cryptography;

namespace soldera.Normalize.Encryption.Common
{
    class RSAKeyGenerator : KeyGenerator
    {
        string publicKey; // for encryption
        string privateKey;
        private RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

        public void Init() 
        {
            this.publicKey = this.rsa.ToXmlString(false);

            // ToXmlString(true) includes the private parameters, so this string holds the full key
            // pair.
            this.privateKey = this.rsa.ToXmlString(true);
          

        }

        public string GeneratePublicKey()
        {
            return this.publicKey;
        }

        public string GeneratePrivateKey()
        {
            return this.privateKey;
        }

    }
}
