using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace AluCheckTool.SMBIOS
{
    /// <summary>
    /// Reads the raw SMBIOS table of the firmware.
    /// </summary>
    internal class SMBIOSHelper : SingletonBase<SMBIOSHelper>
    {
        // 'RSMB': the raw SMBIOS firmware table provider
        const uint RSMB = 0x52534D42;
        // RawSMBIOSData: Used20CallingMethod, SMBIOSMajorVersion, SMBIOSMinorVersion, DmiRevision, Length (DWORD)
        const int RawHeaderSize = 8;
        const byte EndOfTable = 127;

        [DllImport("kernel32.dll")]
        static extern uint GetSystemFirmwareTable(uint FirmwareTableProviderSignature, uint FirmwareTableID, byte[] pFirmwareTableBuffer, uint BufferSize);

        SMBIOSHelper()
        {
        }

        /// <summary>
        /// One entry per SMBIOS structure, in table order, each beginning at the structure's header
        /// (byte 0 its type, byte 1 its formatted length); null where the table can't be read.
        /// </summary>
        internal ReadOnlyCollection<byte[]> GetSMBIOSTable()
        {
            try
            {
                uint size = GetSystemFirmwareTable(RSMB, 0, null, 0);
                if (size <= RawHeaderSize)
                    return null;

                byte[] raw = new byte[size];
                if (GetSystemFirmwareTable(RSMB, 0, raw, size) != size)
                    return null;

                int end = (int)Math.Min(RawHeaderSize + (long)BitConverter.ToUInt32(raw, 4), raw.Length);
                List<byte[]> structures = new List<byte[]>();
                int offset = RawHeaderSize;

                while (offset + 4 <= end)
                {
                    byte type = raw[offset];
                    int length = raw[offset + 1];
                    if (length < 4 || offset + length > end)
                        break;

                    // the string set that follows the formatted area ends with two zero bytes
                    int next = offset + length;
                    while (next + 1 < end && (raw[next] != 0 || raw[next + 1] != 0))
                        next++;
                    next = Math.Min(next + 2, end);

                    byte[] structure = new byte[next - offset];
                    Array.Copy(raw, offset, structure, 0, structure.Length);
                    structures.Add(structure);

                    if (type == EndOfTable)
                        break;
                    offset = next;
                }

                return structures.AsReadOnly();
            }
            catch
            {
            }
            return null;
        }
    }
}
