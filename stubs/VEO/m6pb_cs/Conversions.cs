// Stand-in for the VEO protocol's generated protobuf messages (m6pb_cs): the conversions between
// the protocol's Guid/DateTime messages and System.Guid/System.DateTime, and one public type in
// each protobuf namespace the code only imports.
using Google.ProtocolBuffers;

namespace m6pb_cs
{
    public sealed partial class Guid
    {
        /// <summary>Stored as BYTEARRAY/BO_DIRECT: the 16 bytes of System.Guid.ToByteArray().</summary>
        public static Guid Convert(System.Guid g) => new Builder
        {
            StorageType = Types.StorageType.BYTEARRAY, ByteOrder = Types.ByteOrder.BO_DIRECT,
            ByteArray = ByteString.CopyFrom(g.ToByteArray()),
        }.Build();

        /// <summary>Reads every storage form; an unset or unknown form gives System.Guid.Empty.</summary>
        public static System.Guid Convert(Guid g)
        {
            if (g == null) return System.Guid.Empty;
            if (g.StorageType == Types.StorageType.STRING) return new System.Guid(g.GuidStr);
            byte[] b = g.ByteArray.ToByteArray();
            if (g.StorageType != Types.StorageType.BYTEARRAY || b.Length != 16) return System.Guid.Empty;
            if (g.ByteOrder == Types.ByteOrder.BO_MICROSOFT)
            {
                System.Array.Reverse(b, 0, 4); System.Array.Reverse(b, 4, 2); System.Array.Reverse(b, 6, 2);
            }
            else if (g.ByteOrder != Types.ByteOrder.BO_DIRECT) return System.Guid.Empty;
            return new System.Guid(b);
        }
    }

    public static class GuidConvertExtensions
    {
        public static Guid Convert(this System.Guid g) => Guid.Convert(g);
        public static System.Guid Convert(this Guid g) => Guid.Convert(g);
    }

    /// <summary>A point in time: System.DateTime's ticks and kind.</summary>
    public sealed partial class DateTime : GeneratedMessage<DateTime, DateTime.Builder>
    {
        public static DateTime Convert(System.DateTime d)
        {
            var m = new DateTime();
            m.Fields.Set(1, d.Ticks);
            m.Fields.Set(2, (int)d.Kind);
            return m;
        }

        public static System.DateTime Convert(DateTime d) =>
            new System.DateTime(d.Get<long>(1), (System.DateTimeKind)d.Get<int>(2));

        public sealed class Builder : GeneratedBuilder<DateTime, Builder> { }
    }
}

namespace m6pb_cs.ngx
{
    /// <summary>Marks the namespace, which the code only imports.</summary>
    public static class NgxMessages { }
}

namespace M6ProtocolBuffers
{
    /// <summary>Marks the namespace, which the code only imports.</summary>
    public static class M6ProtocolBuffersMessages { }
}

namespace Evdevo.ProtocolBuffers
{
    /// <summary>Marks the namespace, which the code only imports.</summary>
    public static class EvdevoMessages { }
}
