/*
 * Protocol buffer message for a group of client events that share one set of language, application
 * version, service version and OS version strings. Equality through ==, != and Equals compares
 * only those four strings and ignores the event list and format version. Two groups with different
 * events but the same settings therefore count as equal. The copy constructor builds a group from
 * another group's settings and a supplied event list.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Reflection;

namespace BusinessIntelligenceCollection.ProtoBuf
{
    [ProtoContract]
    public class BITrackingEventConfigSet
    {
        [ProtoMember(1)] public string UI_Language { get; set; }
        [ProtoMember(2)] public string UAP_Version { get; set; }
        [ProtoMember(3)] public string Service_Version { get; set; }
        [ProtoMember(4)] public string CallerOSVersion { get; set; }
        [ProtoMember(5)] public List<BITrackingEventDataSet> Client_Events { get; set; }
        [ProtoMember(6)] public int myFormatVer { get; set; }  // serialization data format version

        /// <summary>
        /// Two nulls are equal, and a null never equals an object. String comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        public static bool operator ==(BITrackingEventConfigSet x, BITrackingEventConfigSet y)
        {
            bool isEqual = false;

            if (ReferenceEquals(x, null))
            {
                return ReferenceEquals(y, null);
            }
            if (ReferenceEquals(y, null))
                return false;
            if (x.UI_Language == y.UI_Language &&
                x.UAP_Version == y.UAP_Version &&
                x.Service_Version == y.Service_Version &&
                x.CallerOSVersion == y.CallerOSVersion)
                isEqual = true;

            return isEqual;
        }

        /// <summary>
        /// Written out separately, but gives exactly the negation of ==.
        /// </summary>
        public static bool operator !=(BITrackingEventConfigSet x, BITrackingEventConfigSet y)
        {
            bool isInEqual = false;
            if (ReferenceEquals(x, null))
                return !ReferenceEquals(y, null);
            if (ReferenceEquals(y, null))
                return true;
            if (!(x.UI_Language == y.UI_Language &&
                  x.UAP_Version == y.UAP_Version &&
                  x.Service_Version == y.Service_Version &&
                  x.CallerOSVersion == y.CallerOSVersion))
                isInEqual = true;

            return isInEqual;
        }

        public override bool Equals(object obj)
        {
            bool isEqual = false;

            if (obj == null)
                return isEqual;

            BITrackingEventConfigSet tmp = obj as BITrackingEventConfigSet;

            if (ReferenceEquals(tmp, null))
                return isEqual;

            if (UI_Language == tmp.UI_Language &&
                UAP_Version == tmp.UAP_Version &&
                Service_Version == tmp.Service_Version &&
                CallerOSVersion == tmp.CallerOSVersion)
                isEqual = true;

            return isEqual;
        }

        /// <summary>
        /// The type declares properties, not public fields, so GetFields returns nothing here and
        /// every instance hashes to 0. That stays consistent with Equals, since equal objects share
        /// a hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashResult = 0;

            FieldInfo[] field = typeof(BITrackingEventConfigSet).GetFields();
            foreach (FieldInfo p in field)
            {
                hashResult ^= p.GetHashCode();
            }

            return hashResult;
        }

        public BITrackingEventConfigSet()
        {
            Client_Events = new List<BITrackingEventDataSet>();
            UI_Language = string.Empty;
            UAP_Version = string.Empty;
            Service_Version = string.Empty;
            CallerOSVersion = string.Empty;
            myFormatVer = 1;
        }

        /// <summary>
        /// Reads settings from p, so a null p throws. The list k is stored as given, not copied, so
        /// later changes to k show up in Client_Events.
        /// </summary>
        public BITrackingEventConfigSet(BITrackingEventConfigSet p, List<BITrackingEventDataSet> k)
        {
            UI_Language = p.UI_Language;
            UAP_Version = p.UAP_Version;
            Service_Version = p.Service_Version;
            CallerOSVersion = p.CallerOSVersion;
            Client_Events = k;
            myFormatVer = 1;
        }
    }
}
