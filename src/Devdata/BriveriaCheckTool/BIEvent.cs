/*
 * Gathers machine details and uses them to set up a tracking manager and send analytics events.
 * The details are the BIOS serial number, the board model, the SMBIOS chassis type, the OS version
 * with build revision and a factory date from the registry. Each getter catches its own errors and
 * returns a default, so DoBILogEventAsync goes on with partial data. The tracking manager is set
 * up once, guarded by IsConfig and BI_init_state; later calls go straight to sending. BIInit only
 * writes the collected values to Trace.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using BusinessIntelligenceCollection;
using BusinessIntelligenceCollection.Collection;
using BusinessIntelligenceCollection.ProxyImpl;
using Microsoft.Win32;
using System.Management;
using System.Reflection;

namespace AluCheckTool
{
    internal class BIEvent : SingletonBase<BIEvent>
    {
        /// <summary>
        /// Passed unchanged as the track ID to the tracking manager's Init.
        /// </summary>
        const string BITrackID = "F4G+1cMeGJMpBV2rPJuYCFxSSBMdwctqo65tyjgUN7xgc=";

        string BIPath = string.Empty;
        string AppVersion = string.Empty;

        /// <summary>
        /// Becomes true only after both Init and WebTransferInit succeed; while it is false,
        /// DoBILogEventAsync returns Uninit without sending.
        /// </summary>
        bool BI_init_state = false;

        /// <summary>
        /// Private, so instances come only through SingletonBase, which calls it by reflection;
        /// AppVersion is read from the executing assembly's file.
        /// </summary>
        BIEvent()
        {
            BIPath = System.AppDomain.CurrentDomain.BaseDirectory;
            string exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            AppVersion = System.Reflection.AssemblyName.GetAssemblyName(exePath).Version.ToString();
        }

        /// <summary>
        /// Reads a ManufacturingDate string from the 64-bit HKLM registry view; a missing key, an
        /// empty value or any read or parse error leaves the 1900/1/1 default. Convert.ToDateTime
        /// uses the current culture, so the stored text must parse under it.
        /// </summary>
        internal DateTime GetManufacturingDate()
        {
            string DefaultDate = "1900/1/1";
            DateTime d_date = Convert.ToDateTime(DefaultDate);
            try
            {
                RegistryKey HKLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if (HKLM != null)
                {
                    RegistryKey HKLM_SW = HKLM.OpenSubKey(@"SOFTWARE\BRIVERIA\FactoryConfig", false);
                    if (HKLM_SW != null)
                    {
                        string m_time = (string)HKLM_SW.GetValue("ManufacturingDate");
                        if (m_time != null && m_time != string.Empty)
                        {
                            d_date = Convert.ToDateTime(m_time);
                        }
                        else
                        {
                            d_date = Convert.ToDateTime(DefaultDate);
                        }
                    }
                }
            }
            catch
            {
            }
            return d_date;
        }
  
        internal string GetModelName()
        {
            string ModelName = string.Empty;
            try
            {
                ManagementObjectSearcher baseboard = new ManagementObjectSearcher(@"root\WMI", "SELECT BaseBoardProduct FROM MS_SystemInformation");
                // Each loop overwrites the result, so with several objects or properties the last
                // value read wins; a null property value throws, and the catch keeps whatever was
                // set before.
                foreach (ManagementObject obj in baseboard.Get())
                {
                    foreach (PropertyData prop in obj.Properties)
                    {
                        ModelName = prop.Value.ToString();
                    }
                }
                baseboard.Dispose();
            }
            catch
            {
            }
            return ModelName;
        }

        /// <summary>
        /// Returns the BIOS serial number, or an empty string if the query fails or yields nothing.
        /// </summary>
        internal string GetComputerSerialNumber()
        {
            string SerialNumber = string.Empty;
            try
            {
                ManagementObjectSearcher bios = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS");
                foreach (ManagementObject obj in bios.Get())
                {
                    foreach (PropertyData prop in obj.Properties)
                    {
                        SerialNumber = prop.Value.ToString();
                    }
                }
                bios.Dispose();
            }
            catch
            {
            }
            return SerialNumber;
        }

        /// <summary>
        /// SMBIOS structure type 3 is the system enclosure, and its byte at offset 5 is the chassis
        /// type; the first type-3 entry is used, and 0 is returned when none exists or the entry is
        /// too short.
        /// </summary>
        internal int GetDeviceTypeVal()
        {
            int devicetype = 0;

            try
            {
                var smb = SingletonBase<SMBIOS.SMBIOSHelper>.Instance;

                ReadOnlyCollection<byte[]> SMBIOSTable = smb.GetSMBIOSTable();
                if (SMBIOSTable != null)
                {
                    foreach (byte[] SMBIOS in SMBIOSTable)
                    {
                        if (SMBIOS[0] == 0x03)
                        {
                            if (SMBIOS.Length > 0x05)
                                devicetype = SMBIOS[0x05];
                            break;
                        }
                    }
                }
            }
            catch
            {
            }

            return devicetype;
        }

        /// <summary>
        /// Joins the WMI version and the registry UBR value with a dot, so version V and UBR N give
        /// "V.N"; if either step throws, the whole result becomes "Unknown".
        /// </summary>
        internal string GetOSVersion()
        {
            string version = string.Empty;
            try
            {
                ManagementObjectSearcher mCommand = new ManagementObjectSearcher("SELECT Version FROM Win32_OperatingSystem");
                foreach (ManagementObject tmpStr in mCommand.Get())
                {
                    foreach (PropertyData prop in tmpStr.Properties)
                    {
                        version = prop.Value.ToString();

                    }
                }

                mCommand.Dispose();

                var view1 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                var view2 = view1.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                version = version + "." + view2.GetValue("UBR").ToString();
            }
            catch
            {
                version = "Unknown";
            }
            return version;
        }

        internal void Log(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg);
        }

        /// <summary>
        /// Returns Uninit when setup has never succeeded or an exception occurs, otherwise whatever
        /// the send returns; category and label go straight into the event, and Page2 passes a MAC
        /// address as the category.
        /// </summary>
        public async Task<BIErrorCode> DoBILogEventAsync(string category, string label)
        {
            BIErrorCode ret = BIErrorCode.Uninit;

            try
            {
                BITrackingManager tracking_Mgr = BusinessIntelligenceWin32Dispatcher.Context.GetInstance(TrackingManagerID.Service_GiftBox);
                string s_n = GetComputerSerialNumber();
                string osver = GetOSVersion();
                string uiLang = "en";


                // The base directory must exist before it is handed to Init.
                if (!Directory.Exists(BIPath))
                {
                    Directory.CreateDirectory(BIPath);
                }

                DateTime date = GetManufacturingDate();
                string modelname = GetModelName();
                int devicetype = GetDeviceTypeVal();

                // Init and WebTransferInit run only while the manager reports it is not
                // configured; once it is configured, BI_init_state from an earlier successful call
                // decides whether to send, and if the manager was configured elsewhere the flag
                // stays false and nothing is sent.
                if (tracking_Mgr != null && !tracking_Mgr.IsConfig)
                {
                    if (tracking_Mgr.Init(BITrackID, s_n, AppVersion, AppVersion, osver, uiLang, BIPath))
                    {
                        if (tracking_Mgr.WebTransferInit(s_n, modelname, devicetype, date, "ALUCHK"))
                        {
                            BI_init_state = true;
                        }
                    }
                }

                if (BI_init_state)
                {
                    // Sends one InfoLog event with count 1 under a fixed subject and page; "3" is
                    // passed through unchanged.
                    ret = await tracking_Mgr.BISendEventExtHTTPPostAsync(BI_SUBJECTS.ALU_WIN32_2, category, BI_BEHAVIOR.InfoLog, BI_PAGES.UNKNOWN, "3", label, 0x01);

                }
            }
            catch (Exception ex)
            {
                Log("DoBILogEventAsync(): " + ex.Message);
            }
            return ret;
        }

        public void BIInit()
        {
            try
            {
                string ModelName = GetModelName();
                int DeviceType = GetDeviceTypeVal();
                string sn = GetComputerSerialNumber();
                DateTime MFGDate = GetManufacturingDate();
                string os_ver = GetOSVersion();

                Log("OS version = " + os_ver);
                Log("BI Init(): SN = " + sn);
                Log("BI Init(): ModelName = " + ModelName);
                Log("BI Init(): devicetype = " + DeviceType.ToString());
                Log("BI Init(): mdate = " + MFGDate.ToString());
            }
            catch
            {

            }
        }

    }
}
