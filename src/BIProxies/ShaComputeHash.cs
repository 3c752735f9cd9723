/*
 * Hashes text with SHA-256 into an uppercase hex string, and parses hex strings back into bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace BusinessIntelligenceCollection.Collection
{
    public class ShaComputeHash : IDisposable
    {
        private SHA256 _sha256;

        string _outHash = String.Empty;
        /// <summary>
        /// Trims surrounding whitespace before hashing, so " a " and "a" hash alike, and
        /// whitespace-only input is hashed as empty text instead of returning empty. The result is
        /// 64 uppercase hex characters with BitConverter's dashes removed; _outHash keeps the last
        /// result.
        /// </summary>
        public string ComputeHash(string hashSource)
        {
            if (string.IsNullOrEmpty(hashSource))
                return string.Empty;

            try
            {
                var trimmedSource = hashSource.Trim();
                var bytevalue = Encoding.UTF8.GetBytes(trimmedSource);
                _sha256 = SHA256.Create();
                var hashValue = BitConverter.ToString(_sha256.ComputeHash(bytevalue));

                _outHash = hashValue.Replace("-", "");
            }
            catch (Exception)
            {
                _outHash = string.Empty;
            }

            return _outHash;
        }

        /// <summary>
        /// Reads two characters per byte, in upper or lower case: "0A1f" gives 0x0A, 0x1F. An odd
        /// length makes the last Substring throw, and like a non-hex character, that returns null.
        /// </summary>
        public byte[] HexStringToByteArray(string hexSource)
        {
            if (string.IsNullOrEmpty(hexSource))
                return null;

            var outArray = new byte[hexSource.Length / 2];
            try
            {
                for (int i = 0; i < hexSource.Length; i += 2)
                    outArray[i / 2] = Convert.ToByte(hexSource.Substring(i, 2), 16);
            }
            catch (Exception)
            {
                return null;
            }

            return outArray;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
