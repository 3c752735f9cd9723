/*
 * Holds the setup for event recording. Init takes identity, version, language and folder values,
 * validates the track ID checksum, cleans up or renames recorded event files in the folder, and
 * sets the configured flag. WebTransferInit stores client device details and marks the RPC service
 * ready when a random UUID is present. Most properties read and write the shared
 * IUserConfiguration.Context singleton rather than fields of this object, so values set through
 * one manager are seen by every other user of that singleton. File cleanup runs as fire-and-forget
 * work that Init does not wait for.
 */
using BusinessIntelligenceCollection.ProxyImpl;
using ProtoBuf;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessIntelligenceCollection.Collection
{
    public sealed class BITrackingManager : RecorderIOStaff
    {
        /// <summary>
        /// File-count threshold passed to DeleteEventFiles when the track ID is valid: .abi or .rcd
        /// files are deleted only when the folder holds 1024 or more of that kind.
        /// </summary>
        private readonly int MaxSafetyCounts = 1024;

        public BITrackingManager(TrackingManagerID recorder)
        {
            _recorderID = recorder;
        }
        /// <summary>
        /// Sets the configured flag directly. If it is true before Init succeeds, Init skips the
        /// .rcd to .abi rename.
        /// </summary>
        public void Enable(bool enable)
        {
            _isConfig = enable;
        }

        /// <summary>
        /// The order of checks decides the result. A track ID whose two-character checksum prefix
        /// matches is stripped of that prefix: "26abc" becomes "abc", since 97+98+99 = 294 and 294
        /// &amp; 0xFF = 0x26. A bad or short ID deletes every .abi and .rcd file present (threshold
        /// 1), clears the flag and returns false. An empty device ID also clears the flag. A
        /// missing folder returns false but leaves the flag as it was.
        /// </summary>
        public bool Init(string _TrackID, string _DeviceSN, string _CallerAppVersion, string _CallerServiceVersion, string _OSVersion, string _CurrentUiLanguage, string _DataFolder)
        {
            TrackID = _TrackID;
            DeviceID = _DeviceSN;
            CallerAppVersion = _CallerAppVersion;
            CallerServiceVersion = _CallerServiceVersion;
            CallerOSVersion = _OSVersion;
            CurrentUiLanguage = _CurrentUiLanguage;
            RecorderLocation = _DataFolder;

            var myUtilityHelper = new BIUtilityHelper();

            string outTrackIDStr;

            if (myUtilityHelper.ValidateCheckSumString(TrackID, out outTrackIDStr))
            {
                TrackID = outTrackIDStr;
                // With a valid ID, old files are cleared only when 1024 or more have built up.
                // These calls return before deletion finishes.
                DeleteEventFiles(RecorderLocation, "*.abi", MaxSafetyCounts);
                DeleteEventFiles(RecorderLocation, "*.rcd", MaxSafetyCounts);
            }
            else
            {
                // always assume tampering of data for Unknown ID
                DeleteEventFiles(RecorderLocation, "*.abi", 1);
                DeleteEventFiles(RecorderLocation, "*.rcd", 1);
                _isConfig = false;
                return false;
            }

            if (string.IsNullOrEmpty(DeviceID))
            {
                _isConfig = false;
                return false;
            }

            // Returns false without touching _isConfig, so an earlier Enable(true) still leaves
            // IsConfig true.
            if (!Directory.Exists(RecorderLocation))
            {
                return false;
            }
            // Only a successful Init that finds the flag false renames pending .rcd files to .abi.
            // A repeat Init with the flag already true skips the rename.
            if (!_isConfig)
            {
                _isConfig = true;
                RenameEventFilesToABI(RecorderLocation);
            }

            return _isConfig;
        }

        /// <summary>
        /// Stores the client details unconditionally; only the UUID decides readiness. A null or
        /// empty UUID sets both the web-transfer flag and IsRpcServiceReady to false even when the
        /// other values are filled.
        /// </summary>
        public bool WebTransferInit(string _RandomUUID, string DeviceModel, int ProductType, DateTime ManufacturingDate, string CallerAppName)
        {
            ClientRandomUUID = _RandomUUID;
            ClientModel = DeviceModel;
            ClientProductType = ProductType;
            ClientManufactureDate = ManufacturingDate;
            ClientCallerAppName = CallerAppName;

            if (!string.IsNullOrEmpty(ClientRandomUUID))
            {
                _isWebTransferInit = true;
            }
            else
            {
                _isWebTransferInit = false;
            }
            IsRpcServiceReady = _isWebTransferInit;

            return _isWebTransferInit;
        }

        /// <summary>
        /// async void: the .rcd list is taken synchronously before the first await, then the moves
        /// run on a thread-pool thread the caller cannot wait on. Every failure, per file or
        /// overall, is swallowed, so a file that cannot be moved keeps its .rcd name.
        /// </summary>
        private async void RenameEventFilesToABI(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                    return;

                string[] filesArray = Directory.GetFiles(path, "*.rcd");

                await Task.Run(() =>
                {
                    foreach (string srcFileName in filesArray)
                    {
                        try
                        {
                            File.Move(srcFileName, srcFileName.Replace(".rcd", ".abi"));
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes every file matching filepattern, but only when their count reaches maxFileCount;
        /// with a threshold of 1, any matching file triggers removal of all of them. As with the
        /// rename, the listing happens before the caller resumes, and deletion continues in the
        /// background with all errors ignored.
        /// </summary>
        private async void DeleteEventFiles(string path, string filepattern, int maxFileCount)
        {
            try
            {
                if (!Directory.Exists(path))
                    return;

                string[] filesArray = Directory.GetFiles(path, filepattern);
                if (filesArray.Count() >= maxFileCount)
                {
                    await Task.Run(() =>
                    {
                        foreach (string srcFileName in filesArray)
                        {
                            try
                            {
                                File.Delete(srcFileName);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Null or empty input is ignored, so the shared language setting keeps its previous value.
        /// </summary>
        public void SetLanguage(string language)
        {
            if (string.IsNullOrEmpty(language))
                return;

            CurrentUiLanguage = language;
        }

        /// <summary>
        /// Backed by the shared configuration singleton, not by this instance; Init writes it too.
        /// </summary>
        public string CurrentUiLanguage
        {
            get
            {
                return IUserConfiguration.Context.UILanguage;
            }
            set
            {
                IUserConfiguration.Context.UILanguage = value;
            }
        }
        public string CallerAppVersion
        {
            get
            {
                return IUserConfiguration.Context.CallerAppVersion;
            }
            set
            {
                IUserConfiguration.Context.CallerAppVersion = value;
            }
        }

        public string CallerServiceVersion
        {
            get
            {
                return IUserConfiguration.Context.CallerServiceVersion;
            }
            set
            {
                IUserConfiguration.Context.CallerServiceVersion = value;
            }
        }

        public string DeviceID
        {
            get
            {
                return IUserConfiguration.Context.DeviceID;
            }
            set
            {
                IUserConfiguration.Context.DeviceID = value;
            }
        }

        public string ClientRandomUUID
        {
            get
            {
                return IUserConfiguration.Context.ClientRandomUUID;
            }
            set
            {
                IUserConfiguration.Context.ClientRandomUUID = value;
            }
        }

        public string ClientModel
        {
            get
            {
                return IUserConfiguration.Context.DeviceModel;
            }
            set
            {
                IUserConfiguration.Context.DeviceModel = value;
            }
        }

        public string CallerOSVersion
        {
            get
            {
                return IUserConfiguration.Context.CallerOSVersion;
            }
            set
            {
                IUserConfiguration.Context.CallerOSVersion = value;
            }
        }

        /// <summary>
        /// Mirrors the singleton's InitRpcService value, which WebTransferInit sets from the UUID
        /// check.
        /// </summary>
        public bool IsRpcServiceReady
        {
            get
            {
                return IUserConfiguration.Context.InitRpcService;
            }
            set
            {
                IUserConfiguration.Context.InitRpcService = value;
            }
        }

        /// <summary>
        /// Reflects the inherited flag written by Enable, by Init and by Init's failure paths.
        /// </summary>
        public bool IsConfig => _isConfig;

        public string RecorderLocation { get => _location; set => _location = value; }
        public string TrackID
        {
            get
            {
                return IUserConfiguration.Context.TrackID;
            }
            set
            {
                IUserConfiguration.Context.TrackID = value;
            }
        }
        public int ClientProductType
        {
            get
            {
                return IUserConfiguration.Context.DeviceProductType;
            }
            set
            {
                IUserConfiguration.Context.DeviceProductType = value;
            }
        }
        public DateTime ClientManufactureDate
        {
            get
            {
                return IUserConfiguration.Context.ManufacturingDate;
            }
            set
            {
                IUserConfiguration.Context.ManufacturingDate = value;
            }
        }
        public string ClientCallerAppName
        {
            get
            {
                return IUserConfiguration.Context.CallerAppName;
            }
            set
            {
                IUserConfiguration.Context.CallerAppName = value;
            }
        }
    }
}
