using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace soldera.Extractor.Util
{
    /// <summary>
    /// DES 
    /// </summary>
    static class EncryptUtil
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
    }
}
