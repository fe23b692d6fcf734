/*
 * Encrypts or decrypts one in-memory buffer with DES in CBC mode, using a key and IV that the
 * caller supplies. The buffer, key and IV are shared state set by a constructor or the properties,
 * and each public encrypt or decrypt call reads all three. Stream input is first copied to a byte
 * array, and results can be wrapped back into a MemoryStream, so the cipher methods only work on
 * arrays.
 */
using System;
using System.Security.Cryptography;
using System.Security;
using System.IO;

namespace DES
{
    public class BDNADES
    {
        private byte[] mySecret = new byte[0];
        private byte[] myIV = new byte[0];
        private byte[] myBytes = new byte[0];
        public byte[] Secret { get { return mySecret; } set { mySecret = value; } }
        public byte[] IV { get { return myIV; } set { myIV = value; } }
        public byte[] Bytes { get { return myBytes; } set { myBytes = value; } }
        public BDNADES(byte[] bytes, byte[] secret, byte[] iv) 
        {
            this.myBytes = bytes;
            this.mySecret = secret;
            this.myIV = iv;
        }
        public BDNADES(Stream stream, byte[] secret, byte[] iv)
        {
            // The whole stream is read at once, from position zero, so the object holds a full
            // copy of its contents.
            this.myBytes = StreamToBytes(stream);
            this.mySecret = secret;
            this.myIV = iv;
        }
        public byte[] EncryptToBytes()
        {
            // Only encryption rejects an empty buffer; DecryptToBytes passes the buffer on without
            // this check.
            if (this.myBytes.Length <= 0)
            {
                throw(new InvalidOperationException("No input bytes to encrypt."));
            }           
            return Encrypt(this.myBytes);
        }
        public MemoryStream EncryptToStream()
        {
            byte[] bytes = EncryptToBytes();
            return BytesToStream(bytes);
        }
        private byte[] Encrypt(byte[] bytes)
        {
            SymmetricAlgorithm DESalg = System.Security.Cryptography.DES.Create();
            // DES takes an 8-byte key and an 8-byte IV, and setting either to another length
            // throws a CryptographicException.
            DESalg.Key = this.mySecret;
            DESalg.IV = this.myIV;
            DESalg.Mode = CipherMode.CBC;

            byte[] encBytes;
            using (MemoryStream stream = new MemoryStream())
            {
                using (CryptoStream encStream = new CryptoStream(stream, DESalg.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    encStream.Write(bytes, 0, bytes.Length);
                    // This writes the padded last block; without it the final bytes would be
                    // missing. With the default PKCS7 padding, 5 input bytes give 8 output bytes,
                    // and 8 give 16.
                    encStream.FlushFinalBlock();
                    encBytes = stream.ToArray(); 
                }        
            }
            return encBytes;
        }
        public byte[] DecryptToBytes()
        {
            return Decrypt(this.myBytes);
        }
        public MemoryStream DecryptToStream()
        {
            byte[] bytes = DecryptToBytes();
            return BytesToStream(bytes);
        }
        private byte[] Decrypt(byte[] bytes)
        {
            SymmetricAlgorithm DESalg = System.Security.Cryptography.DES.Create();
            DESalg.Key = this.mySecret;
            DESalg.IV = this.myIV;
            DESalg.Mode = CipherMode.CBC;

            byte[] decBytes;
            using (MemoryStream stream = new MemoryStream(bytes)) 
            {   
                using (CryptoStream decStream = new CryptoStream(stream, DESalg.CreateDecryptor(), CryptoStreamMode.Read))
                using (MemoryStream plain = new MemoryStream())
                {
                    // Padding is checked and removed while reading, so a wrong key or corrupted
                    // input can throw a CryptographicException here.
                    decStream.CopyTo(plain);
                    decBytes = plain.ToArray();
                }
            }
            return decBytes;
        }
        public static byte[] StreamToBytes(Stream input)
        {
            byte[] myBinaryData;
            using (MemoryStream ms = new MemoryStream()) 
            {
                // Rewinding needs a seekable stream; a non-seekable one throws
                // NotSupportedException.
                input.Position = 0;
                input.CopyTo(ms);
                myBinaryData = ms.ToArray();
            }
            return myBinaryData;
        }
        public static MemoryStream BytesToStream(byte[] bytes)
        {
            // The stream wraps the given array without copying it and cannot grow.
            MemoryStream stream = new MemoryStream(bytes);
            return stream;
        }
    }
}
