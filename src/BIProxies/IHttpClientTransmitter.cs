/*
 * Builds one encrypted analytics report per call, posts it over HTTP and maps the server reply to
 * a BIErrorCode. BIHTTPPost wraps a shared HttpClient in a new Transmitter. The Transmitter
 * constructor does all the preparation: it reads the configuration, hashes, encrypts and
 * serializes, and records in _IsReadyToSend whether that worked. SendPayload posts only when that
 * flag is set, so the constructor must finish first, and a Transmitter posts at most once because
 * SendPayload clears the flag. Failures in either stage are caught and show up only as the
 * returned code.
 */
using BusinessIntelligenceCollection.ProtoBuf;
using BusinessIntelligenceCollection.Collection;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace BusinessIntelligenceCollection.ProxyImpl
{
    class IHttpClientTransmitter
    {
        /// <summary>
        /// Every Transmitter made by this instance shares this client, so the 40-second timeout set
        /// in the constructor applies to every post.
        /// </summary>
        private HttpClient _singleHttpSender = new HttpClient();

        private static string WebApiUrl = string.Empty;

        private readonly IList<Task> _dispatchingTasks = new List<Task>();

         internal IHttpClientTransmitter()
        {
            _singleHttpSender.Timeout = TimeSpan.FromSeconds(40f);
        }

        /// <summary>
        /// Each call builds a fresh Transmitter, so report data and encryption results are never
        /// shared between calls; only the HttpClient is reused.
        /// </summary>
        internal async Task<BIErrorCode> BIHTTPPost(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, string label, uint count)
        {
            using (var transmitter = new Transmitter(_singleHttpSender, subject, category, action, page, label, count)) {
                return await transmitter.SendPayload();
            }
        }

        internal class Transmitter : IDisposable
        {
            private HttpClient _sender;

            /// <summary>
            /// Envelope built at the end of the constructor and serialized by SendPayload; it stays
            /// null if construction throws before that point.
            /// </summary>
            private BITrackingClientEncryptedData en_report;

            /// <summary>
            /// Set to true only when the constructor reaches its last step without throwing;
            /// SendPayload checks it and resets it after one attempt.
            /// </summary>
            bool _IsReadyToSend = false;

            /// <summary>
            /// Both encoded values come from environment variables when those are set, otherwise
            /// from the built-in strings; CryptoURLHelper.GetCode turns them into the RSA public
            /// key and the post URL used below.
            /// </summary>
            string _publicKeyCode = Environment.GetEnvironmentVariable("BI_PUBLIC_KEY_CODE") ?? "6b3RDudQMGZIsbPiKyarmzNgtaDLlmO+/4TAEyT2JPFK+wjt1YXv0+cIBGfcRCsN6xrt3m5+7WsT8riQyo9uG2u/qgxEBXX5ZLwQa7GLUwcbyoiC6t0Q2biy+7SlAsVOZ7GUoJ3x+QanJN58Jcannm10Pb9szbUs8nTFVR71WdFqVr3Hc4hf5wGpU4ONbrKZYvc27G24rDKXeb77DxVEHM/9hNH7tDCaOcbe22Z7QtGUUcOh1zgTuSyCQCFYSmg7/BrtpRKipCjVWz+FWkT/mcj4GDlXMdnCQoSY1YTom7Ac6kmZkLTuWUPC7jwuFrTMUli7n9CBa79+O+z20y7S4w==";
            string _encode_releaseAesUrl = Environment.GetEnvironmentVariable("BI_URL_CODE") ?? "2N6cimXgw8+VrCoWk0k8yEMWyAVrgimjCiv+3ttgDZMCJHO66rFgKpIFTrt4Bv7AtwzR+LMkKOtwQoSM89b5tPoRN6sal3HaBtqJUZVew5E=";
            /// <summary>
            /// Filled inside the constructor; it stays empty if construction fails before that
            /// step.
            /// </summary>
            string _biUrl = "";
            internal Transmitter(HttpClient sender, BI_SUBJECTS subject, string category, BI_BEHAVIOR action,
                BI_PAGES page, string label, uint count)
            {
                _sender = sender;

                try
                {
                    string publicKey = string.Empty;
                    string s_base64code = string.Empty;

                    // Every report field below is read from the user configuration context; if
                    // this or any later step throws, the catch leaves the Transmitter unable to
                    // send.
                    UserConfigurationDataContract ucd = new UserConfigurationDataContract(IUserConfiguration.Context.ConfigurationInfo);

                    using (var oCryptoURLHelper = new CryptoURLHelper())
                    {
                        publicKey = oCryptoURLHelper.GetCode(_publicKeyCode);
                        // The random UUID is reversed character by character before RSA
                        // encryption, so "abc1" becomes "1cba"; only the encrypted text goes into
                        // the report.
                        char[] charArray = ucd.RandomUUID.ToCharArray();

                        Array.Reverse(charArray);
                        string uuid = new string(charArray);
                        s_base64code = oCryptoURLHelper.RSAEncrypt(publicKey, uuid);
                    }
                    // The report holds exactly one event group with exactly one event built from
                    // the method arguments; SerialNumber is fixed to "n/a" and the serial count to
                    // 1.
                    BITrackingClientReportData trackReport = new BITrackingClientReportData(forSerialize: 1)
                    {
                        Track_ID = ucd.TrackID,
                        Track_ProtocolVer = ucd.TrackProtocolVer,
                        Track_Serial_Count = 1,

                        Client_utcDateTime = DateTime.UtcNow,
                        Client_RandomUUID = s_base64code,
                        Client_DeviceModel = ucd.DeviceModel,
                        Client_DeviceProductType = ucd.DeviceProductType,
                        Client_CallerAppName = ucd.CallerAppName,
                        SerialNumber = "n/a",
                        Client_ManufacturingDate = ucd.ManufacturingDate,

                        BITrackingEventGroups = new List<BITrackingEventConfigSet>
                        {
                            new BITrackingEventConfigSet()
                            {
                                UI_Language = ucd.UILanguage,
                                UAP_Version= ucd.CallerAppVersion,
                                Service_Version = ucd.CallerServiceVersion,
                                CallerOSVersion = ucd.CallerOSVersion,

                                Client_Events = new List<BITrackingEventDataSet>
                                {
                                    new BITrackingEventDataSet
                                    {
                                        // Enum arguments are sent as their integer values and
                                        // count is cast from uint to int; the app ID is always
                                        // DEFAULT_APPID.General.
                                        EventSubject = (int)subject,
                                        EventCategory = category,
                                        EventAction = (int)action,
                                        EventPage = (int)page,
                                        EventAppID = (int)DEFAULT_APPID.General,
                                        EventLabel = label,
                                        EventCount = (int)count,                            
                                    }
                                }
                            }
                        }
                    };

                    // Receives the Base64 form of the first hash through the out parameter.
                    string encode_release_code2 = "";

                    // The hashes must be computed after the report fields are set, because they
                    // cover this report's serial number, encrypted UUID, caller name and
                    // timestamp; Code gets the raw hash bytes and Code2 the same hash in Base64.
                    trackReport.Code = this.GetSha256HashCode(trackReport.SerialNumber , trackReport.Client_RandomUUID, trackReport.Client_CallerAppName, trackReport.Client_utcDateTime, out encode_release_code2);

                    trackReport.Code2 = encode_release_code2;
                    // Code3 hashes a wider set of fields with a digits-only timestamp; below it is
                    // the second argument to CreateCode2 and, RSA-encrypted, the envelope's Code.
                    trackReport.Code3 = this.GetSha256HashCodeV2(trackReport.Track_ID, trackReport.SerialNumber, trackReport.Client_DeviceModel, trackReport.Client_RandomUUID, trackReport.Client_CallerAppName, trackReport.Client_utcDateTime);

                     using (var url_help = new CryptoURLHelper())
                     {
                        _biUrl = url_help.GetCode(_encode_releaseAesUrl);
                        // The whole report is protobuf-serialized and passed with Code3 to
                        // CreateCode2; the result becomes the envelope's Package.
                        string encode_release = url_help.CreateCode2(ProtobufSerializer.PBSerialize<BITrackingClientReportData>(trackReport), trackReport.Code3);

                        // Only the track ID and protocol version travel in the clear, next to the
                        // RSA-encrypted Code3 and the Package.
                        en_report = new BITrackingClientEncryptedData(forSerialize: 1)
                        {
                            Track_ID = ucd.TrackID,
                            Track_ProtocolVer = ucd.TrackProtocolVer,
                            Code = url_help.RSAEncrypt(publicKey, trackReport.Code3),
                            Package = encode_release
                         };
                     }

                    publicKey = "";
                    _IsReadyToSend = true;
                }
                catch (Exception ex)
                {
                    ex.ToString();
                    // After a failure SendPayload returns InternetIoError without making any
                    // network call.
                    _IsReadyToSend = false;
                }
            }

            internal async Task< BIErrorCode > SendPayload()
            {
                // InternetIoError is the default result for a Transmitter that is not ready, a
                // null serialization, a non-200 status or any exception during the post.
                BIErrorCode ret = BIErrorCode.InternetIoError;
                if (_IsReadyToSend)
                {
                    try
                    {
                        byte[] pbsData = ProtobufSerializer.PBSerialize < BITrackingClientEncryptedData >(en_report);
                        if (pbsData != null)
                        {
                            var content = new ByteArrayContent(pbsData);
                            // The body is the protobuf bytes of the envelope, labelled with a
                            // protobuf content type.
                            content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/x-protobuf;charset=utf-8");

                            using (var responseMessage = await _sender.PostAsync(_biUrl, content))
                            {
                                if (responseMessage.StatusCode == HttpStatusCode.OK)
                                {
                                    using (var mycontent = responseMessage.Content)
                                    {
                                        string mycontent_string = await mycontent.ReadAsStringAsync();

                                        // A 200 reply whose body is exactly "_TRUE_MATCHED_" maps
                                        // to CheckFailed, and any other 200 body maps to Success;
                                        // the check tool reads CheckFailed as a positive match.
                                        if (mycontent_string == "_TRUE_MATCHED_")
                                        {
                                            ret = BIErrorCode.CheckFailed;
                                        }
                                        else
                                            ret = BIErrorCode.Success;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Reset whether or not the post worked, so a second call returns
                    // InternetIoError without posting.
                    _IsReadyToSend = false;
                }
                return ret;
            }

            public void Dispose()
            {
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Hashes sn + uuid + caller + time formatted as MM/dd/yyyy HH:mm:ss:fff, UTF-8
            /// encoded, with SHA-256; returns the 32 hash bytes and their 44-character Base64 text,
            /// or null and an empty string if hashing throws.
            /// </summary>
            private byte[] GetSha256HashCode(string sn, string uuid, string caller, DateTime now, out string base64code)
            {
                byte[] b_code = null;
                base64code = string.Empty;
                try
                {
                    string raw_code = sn + uuid + caller + now.ToString(@"MM\/dd\/yyyy HH:mm:ss:fff");
                    SHA256CryptoServiceProvider SHA256Hasher = new SHA256CryptoServiceProvider();
                    byte[] rawDataToHash = Encoding.UTF8.GetBytes(raw_code);
                    b_code = SHA256Hasher.ComputeHash(rawDataToHash);

                    base64code = Convert.ToBase64String(b_code);
                }
                catch (Exception)
                { }

                return b_code;
            }

            /// <summary>
            /// Same SHA-256 scheme over six fields, with the time written as the 17 digits of
            /// yyyyMMddHHmmssfff; returns only the Base64 text, or an empty string on failure.
            /// </summary>
            private string GetSha256HashCodeV2(string Track_ID, string SerialNumber, string Client_DeviceModel, string Client_RandomUUID,
                string Client_CallerAppName, DateTime Client_utcDateTime)
            {
                string base64code = string.Empty;
                try
                {
                    string raw_code = Track_ID + SerialNumber + Client_DeviceModel + Client_RandomUUID + Client_CallerAppName + Client_utcDateTime.ToString(@"yyyyMMddHHmmssfff");
                    SHA256CryptoServiceProvider SHA256Hasher = new SHA256CryptoServiceProvider();
                    byte[] rawDataToHash = Encoding.UTF8.GetBytes(raw_code);
                    base64code = Convert.ToBase64String(SHA256Hasher.ComputeHash(rawDataToHash));
                }
                catch (Exception)
                { }

                return base64code;
            }
        }
    }
}
