// Stand-in for the protobuf-csharp-port runtime (Google.ProtocolBuffers): the bases of the
// generated messages and builders, and the one encoding all m6pb_cs messages share.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Google.ProtocolBuffers
{
    public class InvalidProtocolBufferException : IOException
    {
        public InvalidProtocolBufferException(string message) : base(message) { }
    }

    /// <summary>
    /// A message's field values by field number. A value is held as set (typed: a repeated field as
    /// a List&lt;T&gt;), or as parsed (a list of raw entries) until a typed accessor first reads it.
    /// Encoding: each field in number order as varint((number &lt;&lt; 3) | wire) and its value;
    /// wire 0 = varint (bool, int, uint, long, enum), 1 = 8 bytes (double), 5 = 4 bytes (float),
    /// 2 = varint length + bytes (UTF-8 string, ByteString, nested message). A repeated field writes
    /// one entry per element; a singular field read twice keeps the last (a message merges them).
    /// </summary>
    internal sealed class FieldSet
    {
        sealed class Raw { public int Wire; public ulong Num; public byte[] Bytes; }
        readonly SortedDictionary<int, object> values = new SortedDictionary<int, object>();

        public bool Has(int n) => values.ContainsKey(n);
        public void Clear(int n) => values.Remove(n);
        public int Count(int n) { lock (values) return values.TryGetValue(n, out object v) ? ((IList)v).Count : 0; }
        public void Set(int n, object value) => values[n] = value ?? throw new ArgumentNullException(nameof(value));

        // A message is read from several threads; the lock covers the first typed read of a parsed value.
        public T Get<T>(int n)
        {
            lock (values)
            {
                if (!values.TryGetValue(n, out object v)) return Default<T>.Value;
                // A parsed value is decoded here, on its first typed read, so a malformed nested
                // message or a value of the wrong wire type throws InvalidProtocolBufferException
                // from the accessor and not from ParseFrom. The real runtime parses nested
                // messages as soon as ParseFrom runs, so it throws there.
                if (v is List<Raw> raws) { T t = Decode<T>(raws); values[n] = t; return t; }
                return (T)v;
            }
        }

        /// <summary>The repeated field's list, made typed on first use; null if absent and not created.</summary>
        public List<T> List<T>(int n, bool create)
        {
            lock (values)
            {
                if (!values.TryGetValue(n, out object v))
                {
                    if (!create) return null;
                    values[n] = v = new List<T>();
                }
                if (v is List<Raw> raws) values[n] = v = raws.Select(r => Decode<T>(new List<Raw> { r })).ToList();
                return (List<T>)v;
            }
        }

        public FieldSet Clone()
        {
            var c = new FieldSet();
            lock (values)
                foreach (var kv in values)
                    c.values[kv.Key] = kv.Value is IList l ? Activator.CreateInstance(l.GetType(), l) : kv.Value;
            return c;
        }

        static class Default<T>
        {
            public static readonly T Value = typeof(T) == typeof(string) ? (T)(object)""
                : typeof(T) == typeof(ByteString) ? (T)(object)ByteString.Empty
                : typeof(AbstractMessage).IsAssignableFrom(typeof(T)) ? (T)Activator.CreateInstance(typeof(T))
                : default(T);
        }
        internal static T DefaultOf<T>() => Default<T>.Value;

        static T Decode<T>(List<Raw> raws)
        {
            Type t = typeof(T);
            Raw r = raws[raws.Count - 1];
            object o;
            if (r.Wire == 2)
            {
                if (t == typeof(string)) o = Encoding.UTF8.GetString(r.Bytes);
                else if (t == typeof(ByteString)) o = ByteString.Wrap(r.Bytes);
                else if (typeof(AbstractMessage).IsAssignableFrom(t))
                    o = AbstractMessage.Parse(t, raws.Count == 1 ? r.Bytes : raws.SelectMany(x => x.Bytes).ToArray());
                else throw new InvalidProtocolBufferException("length-delimited value for a " + t.Name);
            }
            else if (t == typeof(float)) o = BitConverter.ToSingle(BitConverter.GetBytes((uint)r.Num), 0);
            else if (t == typeof(double)) o = BitConverter.Int64BitsToDouble((long)r.Num);
            else if (t == typeof(bool)) o = r.Num != 0;
            else if (t.IsEnum) o = Enum.ToObject(t, (long)r.Num);
            else if (t == typeof(int)) o = (int)(long)r.Num;
            else if (t == typeof(uint)) o = (uint)r.Num;
            else if (t == typeof(long)) o = (long)r.Num;
            else throw new InvalidProtocolBufferException("numeric value for a " + t.Name);
            return (T)o;
        }

        public byte[] ToBytes()
        {
            var s = new MemoryStream();
            lock (values)
                foreach (var kv in values)
                {
                    if (kv.Value is IList list) foreach (object item in list) Write(s, kv.Key, item);
                    else Write(s, kv.Key, kv.Value);
                }
            return s.ToArray();
        }

        static void Write(Stream s, int n, object v)
        {
            switch (v)
            {
                case Raw r: WriteEntry(s, n, r.Wire, r.Num, r.Bytes); break;
                case float f: WriteEntry(s, n, 5, BitConverter.ToUInt32(BitConverter.GetBytes(f), 0), null); break;
                case double d: WriteEntry(s, n, 1, (ulong)BitConverter.DoubleToInt64Bits(d), null); break;
                case string str: WriteEntry(s, n, 2, 0, Encoding.UTF8.GetBytes(str)); break;
                case ByteString b: WriteEntry(s, n, 2, 0, b.Bytes); break;
                case AbstractMessage m: WriteEntry(s, n, 2, 0, m.Bytes); break;
                case bool b: WriteEntry(s, n, 0, b ? 1UL : 0UL, null); break;
                default: WriteEntry(s, n, 0, (ulong)Convert.ToInt64(v), null); break;
            }
        }

        static void WriteEntry(Stream s, int n, int wire, ulong num, byte[] bytes)
        {
            WriteVarint(s, ((ulong)n << 3) | (uint)wire);
            if (wire == 0) WriteVarint(s, num);
            else if (wire == 2) { WriteVarint(s, (ulong)bytes.Length); s.Write(bytes, 0, bytes.Length); }
            else for (int i = 0; i < (wire == 1 ? 8 : 4); i++) s.WriteByte((byte)(num >> (8 * i)));
        }

        static void WriteVarint(Stream s, ulong v)
        {
            for (; v >= 0x80; v >>= 7) s.WriteByte((byte)(v | 0x80));
            s.WriteByte((byte)v);
        }

        public static FieldSet Parse(byte[] data)
        {
            var f = new FieldSet();
            int pos = 0;
            while (pos < data.Length)
            {
                ulong tag = ReadVarint(data, ref pos);
                var r = new Raw { Wire = (int)(tag & 7) };
                int n = (int)(tag >> 3), size = r.Wire == 1 ? 8 : r.Wire == 5 ? 4 : 0;
                if (r.Wire == 0) r.Num = ReadVarint(data, ref pos);
                else if (r.Wire == 2) size = (int)ReadVarint(data, ref pos);
                else if (size == 0) throw new InvalidProtocolBufferException("unknown wire type " + r.Wire);
                if (size < 0 || pos + size > data.Length) throw new InvalidProtocolBufferException("truncated message");
                if (r.Wire == 2) { r.Bytes = new byte[size]; Array.Copy(data, pos, r.Bytes, 0, size); }
                else if (r.Wire != 0) for (int i = 0; i < size; i++) r.Num |= (ulong)data[pos + i] << (8 * i);
                pos += size;
                if (!f.values.TryGetValue(n, out object list)) f.values[n] = list = new List<Raw>();
                ((List<Raw>)list).Add(r);
            }
            return f;
        }

        static ulong ReadVarint(byte[] data, ref int pos)
        {
            ulong v = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                if (pos >= data.Length) throw new InvalidProtocolBufferException("truncated varint");
                byte b = data[pos++];
                v |= (ulong)(b & 0x7f) << shift;
                if (b < 0x80) return v;
            }
            throw new InvalidProtocolBufferException("malformed varint");
        }
    }

    /// <summary>Base of all messages: immutable field values, the encoding, equality by value.</summary>
    public abstract class AbstractMessage
    {
        internal FieldSet Fields = new FieldSet();
        byte[] bytes;
        internal byte[] Bytes => bytes ?? (bytes = Fields.ToBytes());

        internal static AbstractMessage Parse(Type t, byte[] data)
        {
            var m = (AbstractMessage)Activator.CreateInstance(t);
            m.Fields = FieldSet.Parse(data);
            return m;
        }

        protected T Get<T>(int n) => Fields.Get<T>(n);
        protected bool Has(int n) => Fields.Has(n);
        protected IList<T> List<T>(int n)
        {
            List<T> l = Fields.List<T>(n, false);
            return l == null ? (IList<T>)new T[0] : Collections.Lists.AsReadOnly(l);
        }
        protected int Count(int n) => Fields.Count(n);
        protected T Item<T>(int n, int index) => List<T>(n)[index];

        public int SerializedSize => Bytes.Length;
        public byte[] ToByteArray() => (byte[])Bytes.Clone();
        public ByteString ToByteString() => ByteString.Wrap(Bytes);
        /// <summary>
        /// Equality compares the encodings. A message parsed from data that repeats a singular
        /// field still holds both entries, so it differs from one built with only the last value.
        /// The real runtime compares field values and finds these two equal.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is AbstractMessage m && m.GetType() == GetType() && m.Bytes.SequenceEqual(Bytes);
        public override int GetHashCode() => ByteString.Hash(Bytes);
    }

    public abstract class GeneratedMessage<TMessage, TBuilder> : AbstractMessage
        where TMessage : GeneratedMessage<TMessage, TBuilder>, new()
        where TBuilder : GeneratedBuilder<TMessage, TBuilder>, new()
    {
        public static TMessage DefaultInstance => FieldSet.DefaultOf<TMessage>();
        public static TBuilder CreateBuilder() => new TBuilder();
        public static TBuilder CreateBuilder(TMessage prototype) => new TBuilder().MergeFrom(prototype);
        public TBuilder ToBuilder() => CreateBuilder((TMessage)this);
        public static TMessage ParseFrom(ByteString data) => ParseFrom(data.Bytes);
        public static TMessage ParseFrom(byte[] data) => (TMessage)Parse(typeof(TMessage), data);
    }

    /// <summary>Base of all builders: mutable field values; Build() gives an immutable copy.</summary>
    public abstract class GeneratedBuilder<TMessage, TBuilder>
        where TMessage : GeneratedMessage<TMessage, TBuilder>, new()
        where TBuilder : GeneratedBuilder<TMessage, TBuilder>, new()
    {
        FieldSet fields = new FieldSet();

        /// <summary>
        /// Build copies the fields without checking that required fields are set. The real
        /// runtime's Build throws UninitializedMessageException when one is missing.
        /// </summary>
        public TMessage Build() => new TMessage { Fields = fields.Clone() };
        public TBuilder MergeFrom(TMessage other)
        {
            fields = FieldSet.Parse(fields.ToBytes().Concat(other.Bytes).ToArray());
            return (TBuilder)this;
        }

        protected T Get<T>(int n) => fields.Get<T>(n);
        protected bool Has(int n) => fields.Has(n);
        protected void Put(int n, object value) => fields.Set(n, value);
        protected TBuilder Set(int n, object value) { fields.Set(n, value); return (TBuilder)this; }
        protected TBuilder Clear(int n) { fields.Clear(n); return (TBuilder)this; }
        protected IList<T> List<T>(int n) => fields.List<T>(n, true);
        protected int Count(int n) => fields.Count(n);
        protected TBuilder Add<T>(int n, T value)
        {
            fields.List<T>(n, true).Add(value == null ? throw new ArgumentNullException(nameof(value)) : value);
            return (TBuilder)this;
        }
        /// <summary>
        /// Unlike Add, this stores a null value without throwing, and ToBytes then writes it as the
        /// number 0. The real runtime's indexed setters throw ArgumentNullException for a null
        /// string or message.
        /// </summary>
        protected TBuilder SetAt<T>(int n, int index, T value) { fields.List<T>(n, true)[index] = value; return (TBuilder)this; }
    }
}
