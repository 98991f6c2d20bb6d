// Stand-in for Google.ProtocolBuffers.ByteString (protobuf-csharp-port runtime): an immutable
// byte sequence, compared by content.
using System;
using System.Linq;

namespace Google.ProtocolBuffers
{
    public sealed class ByteString : IEquatable<ByteString>
    {
        readonly byte[] bytes;
        ByteString(byte[] bytes) { this.bytes = bytes; }

        public static ByteString Empty { get; } = new ByteString(new byte[0]);
        public static ByteString CopyFrom(byte[] bytes) => new ByteString((byte[])bytes.Clone());
        internal static ByteString Wrap(byte[] bytes) => new ByteString(bytes);

        public int Length => bytes.Length;
        public byte this[int index] => bytes[index];
        public byte[] ToByteArray() => (byte[])bytes.Clone();
        internal byte[] Bytes => bytes;

        public bool Equals(ByteString other) => other != null && bytes.SequenceEqual(other.bytes);
        public override bool Equals(object obj) => Equals(obj as ByteString);
        public override int GetHashCode() => Hash(bytes);
        internal static int Hash(byte[] b)
        {
            unchecked { int h = 17; foreach (byte x in b) h = h * 31 + x; return h; }
        }
    }
}

namespace Google.ProtocolBuffers.Collections
{
    /// <summary>The read-only list type of a message's repeated field (the namespace is imported by the code).</summary>
    public static class Lists
    {
        public static System.Collections.Generic.IList<T> AsReadOnly<T>(System.Collections.Generic.IList<T> list) =>
            new System.Collections.ObjectModel.ReadOnlyCollection<T>(list);
    }
}
