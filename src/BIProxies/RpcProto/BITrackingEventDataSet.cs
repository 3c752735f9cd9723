/*
 * Protocol buffer message for one client event, identified by subject, category, application,
 * action, page and label, plus a count and a format version. ==, != and Equals treat events as
 * equal when those six identifying members match and leave out EventCount and myFormatVer, so
 * events that differ only in count compare equal. New instances start at format version 2.
 */
using ProtoBuf;
using System.Reflection;

namespace BusinessIntelligenceCollection.ProtoBuf
{
    [ProtoContract]
    public class BITrackingEventDataSet
    {
        [ProtoMember(1)] public int EventSubject { get; set; }
        [ProtoMember(2)] public string EventCategory { get; set; }
        [ProtoMember(3)] public int EventAppID { get; set; }
        [ProtoMember(4)] public int EventAction { get; set; }
        [ProtoMember(5)] public int EventPage { get; set; }
        [ProtoMember(6)] public int EventCount { get; set; }
        [ProtoMember(7)] public string EventLabel { get; set; }
        [ProtoMember(8)] public int myFormatVer { get; set; }  // serialization data format version

        /// <summary>
        /// Nulls compare equal only to each other. EventCategory and EventLabel are compared as
        /// ordinal strings.
        /// </summary>
        public static bool operator ==(BITrackingEventDataSet x, BITrackingEventDataSet y)
        {
            bool isEqual = false;

            if (ReferenceEquals(x, null))
            {
                return ReferenceEquals(y, null);
            }
            if (ReferenceEquals(y, null))
                return false;
            if (x.EventSubject == y.EventSubject &&
                x.EventCategory == y.EventCategory &&
                x.EventAppID == y.EventAppID &&
                x.EventAction == y.EventAction &&
                x.EventLabel == y.EventLabel &&
                x.EventPage == y.EventPage)
                isEqual = true;

            return isEqual;
        }

        public static bool operator !=(BITrackingEventDataSet x, BITrackingEventDataSet y)
        {
            bool isInEqual = false;
            if (ReferenceEquals(x, null))
                return !ReferenceEquals(y, null);
            if (ReferenceEquals(y, null))
                return true;
            if (!(x.EventSubject == y.EventSubject &&
                  x.EventCategory == y.EventCategory &&
                  x.EventAppID == y.EventAppID &&
                  x.EventAction == y.EventAction &&
                  x.EventLabel == y.EventLabel &&
                  x.EventPage == y.EventPage))
                isInEqual = true;

            return isInEqual;
        }

        /// <summary>
        /// Returns false for null or for any object that is not a BITrackingEventDataSet.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isEqual = false;

            if (obj == null)
                return isEqual;

            BITrackingEventDataSet tmp = obj as BITrackingEventDataSet;

            if (ReferenceEquals(tmp, null))
                return isEqual;

            if (EventSubject == tmp.EventSubject &&
                EventCategory == tmp.EventCategory &&
                EventAppID == tmp.EventAppID &&
                EventAction == tmp.EventAction &&
                EventLabel == tmp.EventLabel &&
                EventPage == tmp.EventPage)
                isEqual = true;

            return isEqual;
        }

        /// <summary>
        /// No public fields are declared, so the loop runs zero times and the hash is 0 for every
        /// instance, which still agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hashResult = 0;

            FieldInfo[] field = typeof(BITrackingEventDataSet).GetFields();
            foreach (FieldInfo p in field)
            {
                hashResult ^= p.GetHashCode();
            }

            return hashResult;
        }

        public BITrackingEventDataSet()
        {
            myFormatVer = 2;
        }
    }
}
