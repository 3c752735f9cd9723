/*
 * Protocol buffer message carrying a track ID, a protocol version, code and package strings, and a
 * format version; the ProtoMember numbers fix the wire layout. The parameterless constructor sets
 * the version to -1, and the int constructor, whose argument is not read, sets it to 1.
 */
using ProtoBuf;

namespace BusinessIntelligenceCollection.ProtoBuf
{
    [ProtoContract]
    public class BITrackingClientEncryptedData
    {
        [ProtoMember(1)] public string Track_ID { get; set; }
        [ProtoMember(2)] public string Track_ProtocolVer { get; set; }
        [ProtoMember(3)] public string Code { get; set; }
        [ProtoMember(4)] public string Package { get; set; }
        [ProtoMember(5)] public int myFormatVer { get; set; }  // serialization data format version

        public BITrackingClientEncryptedData()
        {
            Code = string.Empty;
            myFormatVer = -1;
        }
        public BITrackingClientEncryptedData(int forSerialize)
        {
            Code = string.Empty;
            myFormatVer = 1;
        }
    }
}
