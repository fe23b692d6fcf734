/*
 * Filter that RSA-encrypts a string with the key XML given to SetKey, which must be called before
 * Filt. The input is split into pieces of up to 50 characters, and each piece is encoded as UTF-16
 * and encrypted with PKCS#1 v1.5 padding (false means no OAEP). Each result is written as Base64
 * followed by a comma. Null or empty input gives null.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using soldera.Normalize.Encryption.Common;

namespace soldera.Normalize.Encryption
{
    public class RSAEncryptionFilter : Filter
    {
        RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
        String key;
        public String Filt(String source)
        {
            if (!String.IsNullOrEmpty(source))
            {
                    RSA.FromXmlString(key);
                    byte[] dataToEncrypt;
                    byte[] encryptedData=null;
                    // Number of 50-character pieces, rounded up. For example, 120 characters give
                    // 3 pieces of 50, 50 and 20, which yield three comma-terminated Base64
                    // strings.
                    int count = (int)Math.Ceiling((double)source.Length / 50);
                    StringBuilder sb = new StringBuilder();
                    try
                    {
                        for (int j = 0; j <= count - 1; j++)
                        {
                            // A 50-character piece is 100 bytes in UTF-16, within the 117-byte
                            // PKCS#1 v1.5 limit of a 1024-bit key.
                            dataToEncrypt = new UnicodeEncoding().GetBytes(source.Substring(j * 50,
                            source.Length - j * 50 > 50 ? 50 : source.Length - j * 50));
                            encryptedData = RSA.Encrypt(dataToEncrypt, false);
                            sb.Append(Convert.ToBase64String(encryptedData) + ",");
                        }
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                    return sb.ToString();
                }
                return null;
            }

        public void SetKey(String key)
        {
            this.key = key;
        }
    }
}
