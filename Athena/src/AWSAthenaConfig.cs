/*
 * Holds an optional KMS key ID and an encryption option; supplying a key ID turns KMS encryption
 * on, and only the option setter checks option values.
 */
namespace Athena

{
    public struct AWSAthenaConfig
    {
        string kmsKeyID;
        string kmsEncryptionOption;

        public AWSAthenaConfig(string keyID = null , string keyOption = "SSE_KMS")
        {
            kmsKeyID = keyID;
            kmsEncryptionOption = keyOption;

        }

        public bool UseKMSKeyEncryption
        {

            get{
                // True only when the constructor received a key ID, since no setter can change it
                // later.
                if (kmsKeyID == null)
                {
                    return false;
                }
                return true;
            }
        }

        public string KMSKeyID
        {
            get {
                return kmsKeyID;
            }

        }

        public string KMSEncryptionOption
        {
            get {
                return kmsEncryptionOption;
            }
            set {
                // Only these three exact, case-sensitive values pass; any other value throws and
                // keeps the current option.
                if (value != "CSE_KMS" && value != "SSE_KMS" && value != "SSE_S3")
                {
                    throw new System.Exception("Invalid value of KMS option");
                }
                kmsEncryptionOption = value;
            }
        }

    }

}
