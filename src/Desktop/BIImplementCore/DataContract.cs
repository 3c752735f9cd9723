/*
 * Turns a user configuration and single event fields into JSON-style text by string concatenation.
 * HitDataContract.Builder is the entry point: it builds a contract inside a using block, calls its
 * Serializer, and returns an empty string if construction or serialization throws.
 * UserConfigurationDataContract keeps no copies and reads through to the given UserConfiguration
 * on each property access, so the output reflects the configuration at the moment Serializer runs.
 * EventDataContract instead fixes every field in its constructor, quoting the text fields there so
 * Serializer can splice them in directly.
 */
using System;

namespace BusinessIntelligenceCollection.Collection
{
    internal sealed class UserConfigurationDataContract: IDisposable
    {
        private readonly UserConfiguration _config;
        private readonly string NA = "n/a";
        private readonly string DisagreeGDPR = "0";
        private readonly string AgreeGDPR = "1";
        private readonly string ModelName = "";
        private readonly string BISoftWareUUID ="";
        internal UserConfigurationDataContract(UserConfiguration config)
        {
            _config = config;
        }
        internal string Serializer()
        {
            // Only four configuration values are written here; the other properties of this class
            // are not part of the text. With language "en", app version "1.0", service version
            // "2.0" and OS "10", the result is {"UI_Language": "en","UAP_Version":
            // "1.0","Service_Version": "2.0","CallerOSVersion": "10",}.
            string strData = "\"UI_Language\": \"" + UILanguage
                + "\",\"UAP_Version\": \"" + CallerAppVersion
                + "\",\"Service_Version\": \"" + CallerServiceVersion
                + "\",\"CallerOSVersion\": \"" + CallerOSVersion
                + "\","
            ;

            return "{" + strData + "}";
        }

        /// <summary>
        /// Holds no unmanaged resources; Dispose exists only so Builder can scope the object with
        /// using.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        internal string UILanguage
        {
            get { return _config.UILanguage; }
        }
        internal string CallerAppName
        {
            get { return _config.CallerAppName; }
        }
        internal string CallerAppVersion
        {
            get { return _config.CallerAppVersion; }
        }
        internal string CallerServiceVersion
        {
            get { return _config.CallerServiceVersion; }
        }

        internal string CallerOSVersion
        {
            get { return _config.CallerOSVersion; }
        }

        internal string GdprFlag
        {
            // Maps the boolean consent to the text "0" when false and "1" when true.
            get {
                if (!_config.GdprFlag)
                    return DisagreeGDPR;
                return AgreeGDPR;
            }
        }

        internal string DeviceID
        {
            get {
                // Null or empty device IDs are reported as "n/a" rather than passed through.
                if (!String.IsNullOrEmpty(_config.DeviceID))
                    return _config.DeviceID;
                return NA;

            }
        }

        internal string TrackID
        {
            get { return _config.TrackID; }
        }
        internal string TrackProtocolVer
        {
            get { return _config.TrackProtocolVer; }
        }
        internal string RandomUUID
        {
            get
            {
                // This and the next three properties fall back to fixed defaults unless
                // InitRpcService is set; the date default of 1900-01-01 matches the
                // UserConfiguration initial value.
                if (!_config.InitRpcService)
                    return BISoftWareUUID;
                return _config.ClientRandomUUID;
            }
        }

        internal string DeviceModel
        {
            get
            {
                if (!_config.InitRpcService)
                    return  ModelName;
                return _config.DeviceModel;
            }
        }
        internal int DeviceProductType
        {
            get
            {
                if (!_config.InitRpcService)
                    return 0;
                return _config.DeviceProductType;
            }
        }
        internal DateTime ManufacturingDate
        {
            get
            {
                if (!_config.InitRpcService)
                    return  new DateTime(1900,1,1);
                return _config.ManufacturingDate;
            }
        }
    }

    internal sealed class EventDataContract : IDisposable
    {
        private string m_category;
        private int m_action;
        private int m_subject;
        private int m_page;
        private string m_appid;
        private string m_label;
        private uint m_count;

        public EventDataContract(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, string appId, string label, uint count)
        {
            m_subject = (int)subject;
            m_action = (int)action;
            m_page = (int)page;
            m_count = count;
            // Category and label are wrapped in quotes here, and null or empty becomes a pair of
            // quotes, so Serializer inserts them without adding quotes. The app ID is not quoted;
            // when missing it becomes "3" from DEFAULT_APPID.General.
            m_category = string.IsNullOrEmpty(category) ? "\"\"" : "\"" + category + "\"";
            m_appid = string.IsNullOrEmpty(appId) ? $"{DEFAULT_APPID.General:D}" : appId;
            m_label = string.IsNullOrEmpty(label) ? "\"\"" : "\"" + label + "\"";
        }


        public EventDataContract(int subject, string category, int action, int page, string appId, string label, uint count)
        {
            m_subject = subject;
            m_action = action;
            m_page = page;
            m_count = count;
            m_category = string.IsNullOrEmpty(category) ? "\"\"" : "\"" + category + "\"";
            m_appid = string.IsNullOrEmpty(appId) ? $"{DEFAULT_APPID.General:D}" : appId;
            m_label = string.IsNullOrEmpty(label) ? "\"\"" : "\"" + label + "\"";
        }


        /// <summary>
        /// With subject ALU_WIN32_2, null category, Click, page UNKNOWN, null app ID, label "x" and
        /// count 1 this yields {"EventSubject": 0,"EventCategory": "","EventAction":
        /// 3,"EventAppID": 3,"EventPage": 0,"EventLabel": "x","EventCount": 1}.
        /// </summary>
        internal string Serializer()
        {

            string strData =
                  $"\"EventSubject\": {m_subject:D}," +
                  "\"EventCategory\": " + m_category +
                  ","+
                  $"\"EventAction\": {m_action:D}," +
                  $"\"EventAppID\": {m_appid:D}," +
                  $"\"EventPage\": {m_page:D}," +
                  "\"EventLabel\": " + m_label +
                  ","+
                  $"\"EventCount\": {m_count:D}"
                ;

            return "{" + strData + "}";
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

    internal sealed class HitDataContract
    {
        /// <summary>
        /// Casts the enums to int and uses the integer constructor; any exception is swallowed and
        /// an empty string returned.
        /// </summary>
        internal static string Builder(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, string appId, string label, uint count)
        {
            try
            {
                using (EventDataContract tmp = new EventDataContract((int)subject, category, (int)action, (int)page, appId, label, count))
                {
                    return tmp.Serializer();
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }


        /// <summary>
        /// A null configuration throws when a property is read during serialization, so this
        /// returns an empty string.
        /// </summary>
        internal static string Builder(UserConfiguration configuration)
        {
            try
            {
                using (UserConfigurationDataContract tmp = new UserConfigurationDataContract(configuration))
                {
                    return tmp.Serializer();
                }
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }


    }
}
