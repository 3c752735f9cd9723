/*
 * Converts between text or bytes and Base64 AES ciphertext, and wraps RSA encryption with
 * XML-formatted keys. CreateCode and GetCode take their key material from the reversed InitHeader
 * array, while CreateCode2 and GetCode2 take it from the UTF-8 bytes of a caller string. In each
 * case GenerateKeyIV turns that material into a 32-byte key and a 16-byte IV, and
 * PerformCryptography runs the transform. AES errors raised inside the try blocks come back as an
 * empty string or null, whereas the RSA methods let exceptions through.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BusinessIntelligenceCollection.Collection
{
    sealed class CryptoURLHelper : IDisposable
    {
        private byte[] InitHeader = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// A null from PerformCryptography makes GetString throw, which the catch turns into an
        /// empty string, as it does for invalid Base64.
        /// </summary>
        public string GetCode(string source)
        {
            string strDecrypt = string.Empty;
            try
            {
                byte[] newBytes = Convert.FromBase64String(source);
                byte[] decrypted = AESDecrypt(newBytes, InitHeader.Reverse().ToArray());
                strDecrypt = Encoding.UTF8.GetString(decrypted);
            }
            catch
            {
                return string.Empty;
            }
            return strDecrypt;
        }

        public string CreateCode(string url)
        {
            string retStr = string.Empty;
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(url);
                retStr = Convert.ToBase64String(AESEncrypt(bytes, InitHeader.Reverse().ToArray()));
            }
            catch
            {
                return string.Empty;
            }
            return retStr;
        }


        /// <summary>
        /// IH is encoded before the try, so a null IH throws to the caller. An empty IH instead
        /// fails inside key derivation and yields null.
        /// </summary>
        public byte[] GetCode2(string source, string IH)
        {
            byte[] decrypted = null;
            byte[] byteIH = Encoding.UTF8.GetBytes(IH);

            try
            {
                byte[] newBytes = Convert.FromBase64String(source);
                decrypted = AESDecrypt(newBytes, byteIH);
            }
            catch
            {
                return null;
            }
            return decrypted;
        }

        public string CreateCode2(byte[] data, string IH)
        {
            string retStr = string.Empty;
            byte[] byteIH = Encoding.UTF8.GetBytes(IH);

            try
            {
                retStr = Convert.ToBase64String(AESEncrypt(data, byteIH));
            }
            catch
            {
                return string.Empty;
            }
            return retStr;
        }

        /// <summary>
        /// The false argument selects PKCS#1 v1.5 padding, which limits the UTF-8 encoded content
        /// to the key size in bytes minus 11. Errors propagate to the caller.
        /// </summary>
        public string RSAEncrypt(string publicKey, string content)
        {
            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();
            rsaProvider.FromXmlString(publicKey);
            return Convert.ToBase64String(rsaProvider.Encrypt(Encoding.UTF8.GetBytes(content), false));
        }

        public string RSADecrypt(string privateKey, string encryptedContent)
        {
            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();
            rsaProvider.FromXmlString(privateKey);
            return Encoding.UTF8.GetString(rsaProvider.Decrypt(Convert.FromBase64String(encryptedContent), false));
        }

        /// <summary>
        /// The Aes object only supplies the transform. Its default CBC mode and PKCS7 padding
        /// apply, with the derived key and IV passed explicitly.
        /// </summary>
        private byte[] AESEncrypt(byte[] source, byte[] key)
        {
            byte[] result;

            using (Aes aes = Aes.Create())
            {
                byte[] aesKey = new byte[32];
                byte[] aesIV = new byte[16];

                GenerateKeyIV(key, aesKey, aesIV);

                using (ICryptoTransform transform = aes.CreateEncryptor(aesKey, aesIV))
                {
                    result = PerformCryptography(transform, source);
                }
            }

            return result;
        }

        private byte[] AESDecrypt(byte[] encrypted, byte[] key)
        {
            byte[] result;

            using (Aes aes = Aes.Create())
            {
                byte[] aesKey = new byte[32];
                byte[] aesIV = new byte[16];

                GenerateKeyIV(key, aesKey, aesIV);

                using (ICryptoTransform transform = aes.CreateDecryptor(aesKey, aesIV))
                {
                    result = PerformCryptography(transform, encrypted);
                }
            }
            return result;
        }

        /// <summary>
        /// Reverses the material, then fills the IV from its first 16 bytes, or repeats it
        /// cyclically when it is shorter: "ABC" reverses to C,B,A and gives C,B,A,C,B,A,… An empty
        /// array divides by zero here. The 32-byte key gets IV bytes 0-14 at positions 0-14 and the
        /// full IV at 15-30, while byte 31 keeps its initial value. Encryption and decryption agree
        /// as long as both use this method.
        /// </summary>
        private void GenerateKeyIV(byte[] key, byte[] aesKey, byte[] aesIV)
        {
            byte[] reverseK = key.Reverse().ToArray();

            if (reverseK.Length >= 16)
            {
                Array.Copy(reverseK, aesIV, 16);
            }
            else
            {
                for (int i = 0; i < 16; i++)
                {
                    aesIV[i] = reverseK[i % reverseK.Length];
                }
            }
            Array.Copy(aesIV, aesKey, 16);
            Array.Copy(aesIV, 0, aesKey, 15, 16);
        }

        /// <summary>
        /// FlushFinalBlock writes the last padded block before ToArray reads the buffer. Any
        /// failure, such as bad padding during decryption, is swallowed and null is returned.
        /// </summary>
        private byte[] PerformCryptography( ICryptoTransform cryptoTransform, byte[] data)
        {
            byte[] bytes = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                try
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(data, 0, data.Length);
                        cryptoStream.FlushFinalBlock();
                        bytes = memoryStream.ToArray();
                    }
                }
                catch (Exception)
                {
                }
                return bytes;
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
