/*
 * Encrypts and decrypts text with AES, using key material taken from the string passed to the
 * constructor; encryption returns Base64 text and decryption returns plain text. Both directions
 * call GenerateInternalKeyAndIV, which rebuilds the IV field and returns the key on every call.
 * The key and IV therefore stay fixed for a given constructor string, and ciphertext decrypts with
 * any instance built from the same string. Failures in either direction are swallowed and reported
 * as an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace BusinessIntelligenceCollection.Collection
{
    sealed class AesDesktopEncryptDecrypt : IDisposable
    {
        private byte[] _sKey;
        private byte[] IV;
        private readonly int keyLength = 16;

        /// <summary>
        /// A null serialNumber throws here. An empty one is accepted but makes key derivation
        /// divide by zero later, which Encrypt and Decrypt turn into an empty result.
        /// </summary>
        public AesDesktopEncryptDecrypt(string serialNumber)
        {
            _sKey = Encoding.UTF8.GetBytes(serialNumber);
        }

        public Task<string> Encrypt(string source)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(source))
                    return "";

                try
                {
                    using (var aes = new AesCryptoServiceProvider())
                    {
                        aes.Padding = PaddingMode.PKCS7;
                        // GenerateInternalKeyAndIV must run before the IV field is read on the
                        // next line, because that call is what fills IV.
                        aes.Key = GenerateInternalKeyAndIV();
                        aes.IV = IV;

                        using (var cryptoTransform = aes.CreateEncryptor(aes.Key, aes.IV))
                        {
                            var bufIn = Encoding.UTF8.GetBytes(source);
                            // The trailing space, carriage return and line feed are not Base64
                            // characters. Convert.FromBase64String skips such whitespace, so
                            // Decrypt accepts this output unchanged.
                            return Convert.ToBase64String(cryptoTransform.TransformFinalBlock(bufIn, 0, bufIn.Length)) + " \r\n";
                        }
                    }
                }
                catch (Exception)
                {
                }
                return "";
            });
        }

        public string Decrypt(string source)
        {
            if (string.IsNullOrEmpty(source))
                return "";

            string srcAsPlainText = "";

            try
            {
                using (var aes = new AesCryptoServiceProvider())
                {
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = GenerateInternalKeyAndIV();
                    aes.IV = IV;

                    using (var cryptoTransform = aes.CreateDecryptor(aes.Key, aes.IV))
                    {
                        using (MemoryStream mStream = new MemoryStream(Convert.FromBase64String(source)))
                        {
                            using (CryptoStream cStream = new CryptoStream(mStream, cryptoTransform, CryptoStreamMode.Read))
                            {
                                using (StreamReader reader = new StreamReader(cStream))
                                {
                                    srcAsPlainText = reader.ReadToEnd();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                srcAsPlainText = "";
            }

            return srcAsPlainText;

        }

        /// <summary>
        /// Expands the constructor bytes to 16 IV bytes, cycling them when they are shorter: "ABC"
        /// gives A,B,C,A,B,C,… for 16 bytes, while a 20-byte string keeps only its first 16. The
        /// 32-byte key then holds IV bytes 0-14 at positions 0-14 and the whole IV at 15-30,
        /// because the second copy starts at 15 and overwrites position 15; position 31 stays zero.
        /// Encrypt and Decrypt both depend on this layout, so they must change together.
        /// </summary>
        private byte[] GenerateInternalKeyAndIV()
        {
            IV = new byte[keyLength];

            byte[] fullKey = new byte[keyLength * 2];

            if (_sKey.Length >= keyLength)
            {
                Array.Copy(_sKey, IV, keyLength);
            }
            else
            {
                for (int i = 0; i < keyLength; i++)
                {
                    IV[i] = _sKey[i % _sKey.Length];
                }
            }
            Array.Copy(IV, fullKey, keyLength);
            Array.Copy(IV, 0, fullKey, keyLength - 1, keyLength);
            return fullKey;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
