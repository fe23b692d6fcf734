/*
 * Internal contract with Init followed by getters for a public and private key.
 */
namespace soldera.Normalize.Encryption.Common
{
    interface KeyGenerator
    {
        void Init();
        string GeneratePublicKey();
        string GeneratePrivateKey();
    }
}
