/*
 * Thin wrappers over protobuf-net that turn an object into bytes and back. Each direction holds
 * its own static lock, so serializations run one at a time and deserializations one at a time,
 * though one of each can overlap. Null input and any library exception both produce null, so
 * callers cannot tell a failure from a null argument.
 */
using System;
using System.IO;

namespace BusinessIntelligenceCollection.ProtoBuf
{
    class ProtobufSerializer
    {
        private static object SerializeLock = new object();
        private static object DeserializeLock = new object();

        internal static byte[] PBSerialize<T>(T record) where T : class
        {
            if (record == null)
                return null;

            try
            {
                lock (SerializeLock)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        global::ProtoBuf.Serializer.Serialize(stream, record);
                        // ToArray copies only the bytes actually written, not the stream's whole
                        // internal buffer.
                        return stream.ToArray();
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        internal static T PBDeserialize<T>(byte[] data) where T : class
        {
            if (data == null)
                return default(T);

            try
            {
                lock (DeserializeLock)
                {
                    T record = default(T);
                    using (MemoryStream stream = new MemoryStream(data))
                    {
                        record = global::ProtoBuf.Serializer.Deserialize<T>(stream);
                    }
                    return record;
                }
            }
            catch (Exception)
            {
            }
            return default(T);
        }
    }
}
