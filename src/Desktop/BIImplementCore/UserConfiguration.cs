using System;
namespace BusinessIntelligenceCollection.Collection
{
    /// <summary> User and device configuration attached to recorded events.</summary>
    internal class UserConfiguration
    {
        /// <summary> GDPR consent flag.</summary>
        private bool _gdprFlag;

        private bool _initRpcService;

        /// <summary> Account ID property holder.</summary>
        private string _briveriaId = String.Empty;
        /// <summary> UI Language property holder.</summary>
        private string _uiLanguage = String.Empty;
        /// <summary> Caller app version property holder.</summary>
        private string _callerAppVersion = string.Empty;
        /// <summary> Caller Service version property holder.</summary>
        private string _callerServiceVersion = String.Empty;

        private string _callerOSVersion = string.Empty;
        /// <summary> Device ID property holder.</summary>
        private string _deviceID = String.Empty;
        /// <summary> Windwos Account property holder.</summary>
        private string _windowsAccount = String.Empty;

        /// <summary> Device ID Type property holder.</summary>
        internal int DeviceProductType { get; set; }
        /// <summary> Device Model Track Uuid property holder.</summary>
        internal string TrackID { get; set; } = "Unknwon TrackID";
        /// <summary> Device UUID property holder.</summary>
        internal string DeviceUUID { get; set; } = String.Empty;
        /// <summary> Device Model property holder.</summary>
        internal string DeviceModel { get; set; } = String.Empty;
        /// <summary> Device Model ManufacturingDate property holder.</summary>
        internal DateTime ManufacturingDate { get; set; } = new DateTime(1900, 1, 1);

        /// <summary> Device ClientRandomUUID property holder.</summary>
        private string _clientRandomUUID = String.Empty;

        /// <summary> UAP App name property holder.</summary>
        internal string CallerAppName { get; set; } = string.Empty;

        /// <summary>
        /// Fields start as empty strings, false flags, product type 0 and a manufacturing date of
        /// 1900-01-01.
        /// </summary>
        internal UserConfiguration()
        {

        }

        /// <summary> UI Language property getter and setter.</summary>
        internal string UILanguage
        {
            get { return _uiLanguage; }
            // Stored as given, so null is kept, unlike the version setters.
            set { _uiLanguage = value; }
        }

        /// <summary>
        /// Caller app version property getter and setter.
        /// </summary>
        internal string CallerAppVersion
        {
            get { return _callerAppVersion; }
            // Null or empty becomes "Unknown", so the getter never returns null. Before any set it
            // returns an empty string.
            set { _callerAppVersion = String.IsNullOrEmpty(value) ? "Unknown" : value; }
        }

        /// <summary>
        /// Caller Service version property getter and setter.
        /// </summary>
        internal string CallerServiceVersion
        {
            get { return _callerServiceVersion; }
            // Same rule as CallerAppVersion: null or empty is stored as "Unknown".
            set { _callerServiceVersion = String.IsNullOrEmpty(value) ? "Unknown" : value; }
        }

        internal string CallerOSVersion
        {
            get { return _callerOSVersion; }
            // Stored unchanged, with no "Unknown" fallback, unlike the other version properties.
            set { _callerOSVersion = value; }
        }

        internal bool GdprFlag
        {
            get { return _gdprFlag; }
            set { _gdprFlag = value; }
        }

        internal string DeviceID
        {
            get { return _deviceID; }
            // Null collapses to an empty string, so the getter never returns null.
            set { _deviceID = String.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        internal bool InitRpcService
        {
            get { return _initRpcService; }
            set { _initRpcService = value; }
        }

        internal string ClientRandomUUID
        {
            get { return _clientRandomUUID; }
            set { _clientRandomUUID = value; }
        }

        internal string TrackProtocolVer
        {
            // Fixed value, not stored, so every instance reports the same protocol version.
            get { return "2.0e"; }
        }
    }
}
