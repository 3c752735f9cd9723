using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;

namespace AluCheckTool
{
    class Utility
    {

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
                    bool isValid = fileCertificate.Verify();

                    if (fileCertificate.SubjectName.Name == certName) isValidName = true;
                    if (fileCertificate.PublicKey.Key.ToXmlString(false) == publicKey) isValidPK = true;
                    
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
