/*
 * Utility methods for track IDs and machine details. They cover a one-byte additive checksum with
 * its prefix check, a unique-ID generator that mixes a GUID with the current time, and WMI and
 * registry lookups for the BIOS serial number and Windows version. The methods keep no state, so
 * any instance gives the same results.
 */
using System;
using System.Management;
using System.Text;

namespace BusinessIntelligenceCollection.Collection
{
    public class BIUtilityHelper
    {
        /// <summary>
        /// Sums the ASCII bytes and keeps the low 8 bits as two uppercase hex digits: "abc" gives
        /// 97+98+99 = 294, and 294 &amp; 0xFF = 38, so "26". Non-ASCII characters are encoded as
        /// '?' before summing.
        /// </summary>
        public string CalculateChecksum(string dataToCalculate)
        {
            byte[] byteToCalculate = Encoding.ASCII.GetBytes(dataToCalculate);
            int checksum = 0;
            foreach (byte b in byteToCalculate)
            {
                checksum += b;
            }
            checksum = checksum & 0xFF;
            return checksum.ToString("X2");
        }

        /// <summary>
        /// Expects the checksum as the first two characters. The comparison is case-sensitive, so a
        /// lowercase hex prefix never matches. On failure, outStr is "Unknown".
        /// </summary>
        public bool ValidateCheckSumString(string sourceStr, out string outStr)
        {
            if (sourceStr == null || sourceStr.Length < 2)
            {
                outStr = "Unknown";
                return false;
            }
            string trackIdWithoutCheckSum = sourceStr.Substring(2);
            string checksumString = sourceStr.Substring(0, 2);
            string checksumOfData = CalculateChecksum(trackIdWithoutCheckSum);
            if (checksumString != checksumOfData)
            {
                outStr = "Unknown";
                return false;
            }
            outStr = trackIdWithoutCheckSum;
            return true;
        }

        public string BIGuidGenerator()
        {
            // Milliseconds since the Unix epoch plus the current local millisecond component. The
            // next line writes this in lowercase hex after "G" and the GUID's hyphenated form.
            Int64 ticks = (Int64)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds * 1000 + DateTime.Now.Millisecond);
            return String.Format("G{0}{1}", Guid.NewGuid(), string.Format("{0:x}", ticks));
        }

        /// <summary>
        /// Keeps the value of the last property seen, so with several results the last one wins.
        /// When there are no results, the string stays empty.
        /// </summary>
        public string QueryBIOSSerialNumber()
        {
            string strSerialNumber = string.Empty;
            ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS");

            foreach (ManagementObject mo in mos.Get())
            {
                foreach (PropertyData prop in mo.Properties)
                {
                    strSerialNumber = prop.Value.ToString();
                }
            }
            mos.Dispose();
            return strSerialNumber;
        }

        public string GetWinVersion()
        {
             var tmpVersion = string.Empty;
            using (ManagementObjectSearcher mosVer = new ManagementObjectSearcher("SELECT Version FROM Win32_OperatingSystem"))
            {
                foreach (ManagementObject win_ver in mosVer.Get())
                {
                    foreach (PropertyData prop_win_ver in win_ver.Properties)
                    {
                        tmpVersion = prop_win_ver.Value.ToString();
                    }
                }
            }
            try
            {
                // A missing key or UBR value throws inside this try and leaves the WMI version
                // unchanged. Otherwise the update number is appended after a dot.
                var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                tmpVersion = tmpVersion + "." + key.GetValue("UBR").ToString();
            }
            catch (Exception)
            {
            }

            return tmpVersion;
        }
    }
}
