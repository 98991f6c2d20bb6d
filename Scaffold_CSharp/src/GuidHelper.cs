/*
 * Converts a protobuf GUID message into a System.Guid. The conversion reads either the raw bytes
 * or the string form, according to the storage type and byte order. An unrecognised storage type
 * or byte order yields Guid.Empty.
 */
using m6pb_cs;
using System;
using Guid = System.Guid;

namespace Scaffold_CSharp
{
    /// <summary>
    /// Helper class for Guid related operations
    /// </summary>
    public static class GuidHelper
    {
        public static Guid NewDeserializeGuid(m6pb_cs.Guid guid_pb)
        {
            if (guid_pb.StorageType == m6pb_cs.Guid.Types.StorageType.BYTEARRAY)
            {
                if (guid_pb.ByteOrder == m6pb_cs.Guid.Types.ByteOrder.BO_DIRECT)
                {
                    return NewFromRawBytes(guid_pb.ByteArray.ToByteArray());
                }
                else if (guid_pb.ByteOrder == m6pb_cs.Guid.Types.ByteOrder.BO_MICROSOFT)
                {
                    // Copies the first 16 bytes; a shorter byte array makes the indexer throw.
                    byte[] buf = new byte[16];
                    var raw = guid_pb.ByteArray;
                    for (int i = 0; i < 16; i++)
                    {
                        buf[i] = raw[i];
                    }
                    // Reverses bytes 0-3 and swaps 4-5 and 6-7, so 00 01 02 03 04 05 06 07 becomes
                    // 03 02 01 00 05 04 07 06, with bytes 8-15 unchanged, before Guid(byte[])
                    // reads those first three groups little-endian.
                    var tmp = buf[0];
                    buf[0] = buf[3];
                    buf[3] = tmp;

                    tmp = buf[1];
                    buf[1] = buf[2];
                    buf[2] = tmp;

                    tmp = buf[4];
                    buf[4] = buf[5];
                    buf[5] = tmp;

                    tmp = buf[6];
                    buf[6] = buf[7];
                    buf[7] = tmp;

                    return NewFromRawBytes(buf);
                }
                else
                {
                    return NewEmptyGuid();
                }
            }
            else if (guid_pb.StorageType == m6pb_cs.Guid.Types.StorageType.STRING)
            {
                string s = guid_pb.GuidStr;
                // new Guid(string) throws FormatException when the text is not a GUID.
                return new Guid(s);
            }
            else
            {
                return NewEmptyGuid();
            }
        }

        public static Guid NewFromRawBytes(byte[] raw)
        {
            // Guid(byte[]) throws ArgumentException unless raw holds exactly 16 bytes.
            return new Guid(raw);
        }

        public static Guid NewEmptyGuid()
        {
            // Equal to Guid.Empty.
            return new Guid("00000000-0000-0000-0000-000000000000");
        }

    }
}
