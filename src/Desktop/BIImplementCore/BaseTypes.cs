using System;

namespace BusinessIntelligenceCollection.Collection
{
    /// <summary>
    /// Error code of BI
    /// </summary>
    public enum BIErrorCode
    {
        /// <summary>
        /// The function invoke successfully
        /// </summary>
        Success = 0,
        /// <summary>
        /// The function invoke error, invalid argument
        /// </summary>
        ArgumentError = 1,
        /// <summary>
        /// The function invoke error during data Io
        /// </summary>
        FileIoError = 3,
        /// <summary>
        /// The function invoke error during data transfer
        /// </summary>
        InternetIoError = 4,
        /// <summary>
        /// The function object is not initialized
        /// </summary>
        Uninit = 5,
        /// <summary>
        /// An internal check failed
        /// </summary>
        CheckFailed = 6
    }
    /// <summary>
    /// Define Product type
    /// </summary>
    public enum BITrackingProductTypes
        : int
    {
        /// <summary> Device ID Type property init value when unknown.</summary>
        PRODUCT_TYPE_UNKNOWN = 0,
        /// <summary> Device ID Type property init value when DESKTOP.</summary>
        PRODUCT_TYPE_DESKTOP = 3,
        /// <summary> Device ID Type property init value when NOTEBOOK.</summary>
        PRODUCT_TYPE_NOTEBOOK = 10,
        /// <summary> Device ID Type property init value when ALLINONE.</summary>
        PRODUCT_TYPE_ALL_IN_ONE = 13,
        /// <summary> Device ID Type property init value when TABLET.</summary>
        PRODUCT_TYPE_TABLET = 30,
        /// <summary> Device ID Type property init value when CONVERTIBLE.</summary>
        PRODUCT_TYPE_CONVERTIBLE = 31,
        /// <summary> Device ID Type property init value when DETACHABLE.</summary>
        PRODUCT_TYPE_DETACHABLE = 32,
    }
    /// <summary>
    /// Event behavior.
    /// </summary>
    public enum BI_BEHAVIOR
        : int
    {
        /// <summary>
        /// Values are explicit and run from 0 to 23 without gaps. Add new behaviors with the next
        /// number and keep existing numbers fixed, because the underlying int is what a stored or
        /// converted value carries. Unknown is also the default of an unset field.
        /// </summary>
        Unknown = 0,
        View = 1,
        Hover = 2,
        Click = 3,
        Download = 4,
        Launch = 5,
        Login = 6,
        Logout = 7,
        FirstLaunch = 8,
        Relaunch = 9,
        Suspending = 10,
        InstallSuccess = 11,
        Timing = 12,
        Exit = 13,
        UninstallUAP = 14,
        EnterPage = 15,
        ExitPage = 16,
        EnterFunc = 17,
        ExitFunc = 18,
        ErrorLog = 19,
        InfoLog = 20,
        Uninstall = 21,
        Active = 22,
        Set = 23
    }
    /// <summary>
    /// ID of the caller's tracking manager.
    /// </summary>
    public enum TrackingManagerID
    {
        /// <summary> Tracking manager of the gift box service.</summary>
        Service_GiftBox
    }
    /// <summary>
    /// Item of the user configuration to set.
    /// </summary>
    public enum ConfigType
    {
        /// <summary> UI language.</summary>
        Language,
        /// <summary> Caller app version.</summary>
        CallerAppVersion,
        /// <summary> Caller service version.</summary>
        CallerServiceVersion,
        /// <summary> GDPR consent flag.</summary>
        GdprFlag,
        /// <summary> Device ID.</summary>
        DeviceID
    }
    /// <summary>
    /// Event subject.
    /// </summary>
    public enum BI_SUBJECTS
        : int
    {
        /// <summary>
        /// With no explicit value this member is 0, which is also the default of an unset
        /// BI_SUBJECTS field.
        /// </summary>
        ALU_WIN32_2
    }
    /// <summary>
    /// Event page.
    /// </summary>
    public enum BI_PAGES
        : int
    {
        /// <summary>
        /// Zero is the default of an unset BI_PAGES field, so a page that is never assigned reads
        /// as UNKNOWN.
        /// </summary>
        UNKNOWN = 0
    }
    /// <summary>
    /// Default app ID of events.
    /// </summary>
    internal enum DEFAULT_APPID
        : int
    {
        /// <summary>
        /// This is the only member, and because the enum is internal, this default app ID cannot be
        /// named from outside this assembly.
        /// </summary>
        General = 3
    }
}
