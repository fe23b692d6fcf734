using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace torsatra.Common.Util
{
    /// <summary>
    /// DES 
    /// </summary>
    public static class EncryptUtil
    {
        private const string KEY_64 = "CHANGEME";
        private const string IV_64 = "CHANGEME";

        public static String Encode(String data)
        {
            if (String.IsNullOrEmpty(data))
                return null;
            byte[] key = Encoding.ASCII.GetBytes(KEY_64);
            byte[] IV = Encoding.ASCII.GetBytes(IV_64);
            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();

            int i = cryptoProvider.KeySize;
            MemoryStream ms = new MemoryStream();
            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateEncryptor(key, IV), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cst);
            sw.Write(data);
            sw.Flush();
            cst.FlushFinalBlock();
            sw.Flush();
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);

        }

        public static String Decode(String data)
        {
            if (String.IsNullOrEmpty(data))
                return null;
            byte[] key = Encoding.ASCII.GetBytes(KEY_64);
            byte[] IV = Encoding.ASCII.GetBytes(IV_64);
            byte[] byEnc;
            try
            {
                byEnc = Convert.FromBase64String(data);
            }
            catch (Exception)
            {
                return null;
            }

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream(byEnc);
            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateDecryptor(key, IV), CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cst);
            return sr.ReadToEnd();
        }

        /// <summary>
        /// Decode that never throws: null when the text is not a DES-encoded value, so callers
        /// can fall back to the text as given.
        /// </summary>
        public static String SafeDecode(String data)
        {
            try
            {
                return Decode(data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Encode that never throws: "" when the text cannot be encoded. Used to keep secrets out
        /// of log lines.
        /// </summary>
        public static String SafeEncode(String data)
        {
            try
            {
                return Encode(data);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Reverses the RSA form written by the encryption filter (Base64 blocks of UTF-16 text,
        /// each followed by a comma) with this user's "torsatra" key container. Text that is not
        /// in that form, or not encrypted with that key, is returned unchanged.
        /// </summary>
        public static String SafeRSADecode(String data)
        {
            if (String.IsNullOrEmpty(data))
                return data;
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = "torsatra" }))
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (String block in data.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        sb.Append(Encoding.Unicode.GetString(rsa.Decrypt(Convert.FromBase64String(block), false)));
                    }
                    return sb.ToString();
                }
            }
            catch (Exception)
            {
                return data;
            }
        }
    }
}
