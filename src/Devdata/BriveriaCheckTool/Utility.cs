/*
 * Helpers for reading MAC addresses and checking a file's Authenticode signature. GetMacAddress
 * lists non-loopback adapters whose description does not mention "virtual". VerifyFileSignature
 * passes only when three checks all hold: the certificate chain verifies, WinVerifyTrust accepts
 * the file content, and the signer's subject name and public key equal fixed expected strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace AluCheckTool
{
    class Utility
    {
        /// <summary>
        /// Action GUID that selects the generic Authenticode verification policy in WinVerifyTrust.
        /// </summary>
        static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Managed layout of WINTRUST_FILE_INFO; cbStruct must hold the structure size or the API
        /// rejects it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class WinTrustFileInfo
        {
            public int cbStruct = Marshal.SizeOf(typeof(WinTrustFileInfo));
            public string pcwszFilePath;
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;
        }

        /// <summary>
        /// Managed layout of WINTRUST_DATA, set up to check a single file with no UI and no
        /// revocation checks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class WinTrustData
        {
            public int cbStruct = Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            public int dwUIChoice = 2;          // WTD_UI_NONE
            public int fdwRevocationChecks = 0; // WTD_REVOKE_NONE
            public int dwUnionChoice = 1;       // WTD_CHOICE_FILE
            public IntPtr pFile = IntPtr.Zero;
            public int dwStateAction = 0;       // WTD_STATEACTION_IGNORE
            public IntPtr hWVTStateData = IntPtr.Zero;
            public IntPtr pwszURLReference = IntPtr.Zero;
            public int dwProvFlags = 0;
            public int dwUIContext = 0;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, WinTrustData pWVTData);

        // True when the file's Authenticode signature matches its content.
        static bool VerifyFileContent(string filepath)
        {
            WinTrustFileInfo fileInfo = new WinTrustFileInfo { pcwszFilePath = filepath };
            // The file info is copied into unmanaged memory because WINTRUST_DATA points to it;
            // the finally block frees the marshalled string and the block even if the call throws.
            WinTrustData trustData = new WinTrustData { pFile = Marshal.AllocHGlobal(Marshal.SizeOf(fileInfo)) };
            try
            {
                Marshal.StructureToPtr(fileInfo, trustData.pFile, false);
                // WinVerifyTrust returns 0 only when the signature is valid for this file.
                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, trustData) == 0;
            }
            finally
            {
                Marshal.DestroyStructure(trustData.pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(trustData.pFile);
            }
        }

        /// <summary>
        /// Returns an empty list if enumeration fails; PhysicalAddress.ToString yields uppercase
        /// hex with no separators, and adapters with no address give an empty string and are
        /// skipped.
        /// </summary>
        public static List<string> GetMacAddress()
        {
            List<string> macAddrList = new List<string>();
           
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        string macAddress = nic.GetPhysicalAddress().ToString();
                        // Filters by name: any adapter whose description contains "virtual", in
                        // any case, is excluded.
                        Boolean isNotVM = !nic.Description.ToLower().Contains("virtual");

                        if (macAddress != null && macAddress != string.Empty && isNotVM)
                        {
                            macAddrList.Add(nic.GetPhysicalAddress().ToString());
                        }
                    }
                }
            }
            catch
            {
            }
            return macAddrList;
        }

        /// <summary>
        /// Returns false for a missing file or any exception, for example an unsigned file making
        /// CreateFromSignedFile throw.
        /// </summary>
        public static bool VerifyFileSignature(string filepath)
        {
            bool ret = false;

            string certName = "CN=ObroDor Computer Inc., OU=SYS PC SW center, O=ObroDor Computer Inc., L=Taipei, C=TW, SERIALNUMBER=23638777, OID.2.5.4.15=Private Organization, OID.1.3.6.1.4.1.311.60.2.1.3=TW";
            string publicKey = "<RSAKeyValue><Modulus>z/CeItYu//XVILEgBz5i84L5atZFLDLsPuxC8n6f2gGK7j0UxBseC8CxKLghxJsWGBERQ8whHXrGDC8YSNwLB++PlIhj+8WehU4ZEj9PLmTeqajKtGdW2AlgppQgeZAKaYTAvgMcKSN2Wdu+w2YMRNdVR0dGfNcBrakF7MlZmKBAMMEdhF5nlOCjyY5WI1JMH5p/clJrcsYUEbKTiiMLhsHuCWg2xxRmJXX9aWD8qIJYjRo9twYxrl4h2VkUbr0ZOom/MYPbvl+VtnQdDOPDpkb1mhqWgkeCKQgXlnvJH0DvQX3ay6skZhj7sC/DYK3KXgebQwSrKoAPCWsf7M8cxQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

            if (File.Exists(filepath))
            {
                bool isValidName=false;
                bool isValidPK = false;
                try {
                    X509Certificate signer = X509Certificate.CreateFromSignedFile(filepath);
                    X509Certificate2 fileCertificate = new X509Certificate2(signer.Handle);
                    // Verify checks the certificate chain, and VerifyFileContent checks the file
                    // bytes against the signature.
                    bool isValid = fileCertificate.Verify() && VerifyFileContent(filepath);

                    // Both comparisons are exact string equality; the key is compared in its
                    // public-only XML form.
                    if (fileCertificate.SubjectName.Name == certName) isValidName = true;
                    if (fileCertificate.PublicKey.Key.ToXmlString(false) == publicKey) isValidPK = true;
                    
                    // The non-short-circuit & combines three results that are already computed;
                    // any false one makes the method return false.
                    if (isValid & isValidName & isValidPK)
                    {
                        ret = true;
                    }

                }
                catch
                {
                }
            }

            return ret;
     
        }
    }
}
