// Stand-in for M6Geometry.ObjectProperties.Record and NameServiceProvider, from the maker's
// record-model library M6Geometry. A Record is one typed row: its RecordMetadata and one m6pb_cs.Field
// per FieldMetadata.Index, converted to and from m6pb_cs.Record (Record.Field[i] holds the value of
// the field whose Index is i). The class also keeps the registry of record types (every subclass in
// this assembly with a static RecordMetadata field, found on first use, plus foreign metadata that
// the server sends), runs the registered post-processors on records made from messages, converts
// field values to and from Excel cell values, compares records and builds the ProjectDiff of a change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Google.ProtocolBuffers;
using m6pb_cs;
using Guid = System.Guid;
using DateTime = System.DateTime;
using PGuid = m6pb_cs.Guid;
using PDateTime = m6pb_cs.DateTime;
using VST = m6pb_cs.FieldMetadata.Types.FieldValueStorageType;

namespace M6Geometry.ObjectProperties
{
    /// <summary>What Record asks a name service: user names for user-id fields shown in Excel, and back.</summary>
    public interface NameServiceProvider
    {
        string GetUserNameForUserId(Guid userId);
        Guid GetUserIdForUserName(string userName);
    }

    public class Record
    {
        #region registry
        static readonly object registryLock = new object();
        static Dictionary<Guid, RecordMetadata> metadataById;   // built-in and foreign record types
        static Dictionary<Guid, Type> typeById;                 // built-in record types: their subclass
        static readonly Dictionary<Guid, List<Action<Record>>> postProcessors = new Dictionary<Guid, List<Action<Record>>>();
        static NameServiceProvider nameService;

        /// <summary>
        /// Fills the registry on first use from every Record subclass of this assembly that declares a
        /// public static RecordMetadata field. Reading the field runs that class's static initializer, so no
        /// type can be missed whatever the order in which classes were first touched.
        /// </summary>
        static void EnsureRegistry()
        {
            lock (registryLock)
            {
                if (metadataById != null) return;
                var rmds = new Dictionary<Guid, RecordMetadata>();
                var types = new Dictionary<Guid, Type>();
                Type[] all;
                try { all = typeof(Record).Assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in all.Where(t => typeof(Record).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    FieldInfo f = t.GetField("RecordMetadata", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                    if (f == null || f.FieldType != typeof(RecordMetadata)) continue;
                    var rmd = (RecordMetadata)f.GetValue(null);
                    Guid id = PGuid.Convert(rmd.Id);
                    if (types.ContainsKey(id)) throw new InvalidOperationException("Record types " + types[id] + " and " + t + " share the id " + id);
                    rmds[id] = rmd;
                    types[id] = t;
                }
                typeById = types;
                metadataById = rmds;
            }
        }

        static RecordMetadata RegisteredMetadata(Guid id)
        {
            EnsureRegistry();
            lock (registryLock) { RecordMetadata m; return metadataById.TryGetValue(id, out m) ? m : null; }
        }

        public static bool RecordMetadataIsRegistered(RecordMetadata rmd) => rmd != null && RegisteredMetadata(PGuid.Convert(rmd.Id)) != null;

        /// <summary>Registers a record type this library has no class for; records of it come back as plain Records.</summary>
        public static void RegisterForeignRecordMetadata(RecordMetadata rmd)
        {
            Guid id = PGuid.Convert(rmd.Id);
            EnsureRegistry();
            lock (registryLock) { if (!typeById.ContainsKey(id)) metadataById[id] = rmd; }
        }

        /// <summary>The post-processor runs on every record of that type made from a message (FromRecord, Create).</summary>
        public static void RegisterRecordPostProcessor(Guid recordMetadataId, Action<Record> postProcessor)
        {
            lock (registryLock)
            {
                List<Action<Record>> list;
                if (!postProcessors.TryGetValue(recordMetadataId, out list)) postProcessors[recordMetadataId] = list = new List<Action<Record>>();
                list.Add(postProcessor);
            }
        }

        public static void SetNameServiceProvider(NameServiceProvider provider) { nameService = provider; }
        #endregion

        #region the record
        readonly RecordMetadata rmd;
        Field[] values;
        Guid instanceIdWithoutField;

        protected Record(RecordMetadata recordMetadata)
        {
            rmd = recordMetadata ?? throw new ArgumentNullException(nameof(recordMetadata));
            values = new Field[Width(rmd)];
        }

        /// <summary>A new record of a built-in type: all fields unset, a new instance id.</summary>
        protected Record(RecordMetadata recordMetadata, bool newInstance) : this(recordMetadata)
        {
            if (newInstance) InstanceId = Guid.NewGuid();
        }

        static int Width(RecordMetadata m) => m.FieldMetadataCount == 0 ? 0 : m.FieldMetadataList.Max(f => f.Index) + 1;

        public RecordMetadata GetRecordMetadata() => rmd;
        public Guid GetRecordMetadataId() => PGuid.Convert(rmd.Id);

        /// <summary>The metadata's default UI descriptor, or one column per field when it has none.</summary>
        public RecordUIDescriptor GetDefaultRUID()
        {
            if (rmd.DefaultRuid.FieldUiDescriptorCount > 0) return rmd.DefaultRuid;
            var ruid = new RecordUIDescriptor.Builder();
            foreach (FieldMetadata f in rmd.FieldMetadataList) ruid.AddFieldUiDescriptor(Fuid(f, ruid.FieldUiDescriptorCount, false, false));
            return ruid.Build();
        }

        /// <summary>A copy of the field's value; changing it changes the record only through SetField.</summary>
        public Field.Builder GetField(FieldMetadata fmd)
        {
            if (fmd == null) throw new ArgumentNullException(nameof(fmd));
            Field f = Value(fmd.Index);
            return f == null ? Field.CreateBuilder() : Field.CreateBuilder(f);
        }

        public void SetField(FieldMetadata fmd, Field.Builder value)
        {
            if (fmd == null) throw new ArgumentNullException(nameof(fmd));
            SetValue(fmd.Index, value == null ? null : value.Build());
        }

        Field Value(int index) => index >= 0 && index < values.Length ? values[index] : null;

        void SetValue(int index, Field value)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));
            if (index >= values.Length) Array.Resize(ref values, index + 1);
            values[index] = value;
        }

        /// <summary>Sets a field from a .NET value, converted to the field's storage type.</summary>
        protected void SetValue(FieldMetadata fmd, object value) => SetField(fmd, ToField(value, fmd.ValueStorageType, null));

        int InstanceIdIndex => rmd.HasFieldIndexInstanceId ? rmd.FieldIndexInstanceId : -1;

        /// <summary>The value of the field FieldIndexInstanceId names (Guid.Empty when unset).</summary>
        public Guid InstanceId
        {
            get
            {
                if (InstanceIdIndex < 0) return instanceIdWithoutField;
                Field f = Value(InstanceIdIndex);
                return f != null && f.HasValueGuid ? PGuid.Convert(f.ValueGuid) : Guid.Empty;
            }
            set
            {
                if (InstanceIdIndex < 0) instanceIdWithoutField = value;
                else SetValue(InstanceIdIndex, new Field.Builder { ValueStorageType = VST.GUID, ValueGuid = PGuid.Convert(value) }.Build());
            }
        }

        /// <summary>Writes this record into the message: TypeId and one Field per index (unset ones empty).</summary>
        public m6pb_cs.Record.Builder ToRecord(m6pb_cs.Record.Builder builder)
        {
            builder.TypeId = rmd.Id;
            builder.ClearField();
            foreach (Field f in values) builder.AddField(f ?? Field.DefaultInstance);
            return builder;
        }

        /// <summary>Takes all values from the message, then runs the post-processors of this record type.</summary>
        public void Create(m6pb_cs.Record record)
        {
            values = new Field[Math.Max(Width(rmd), record.FieldCount)];
            for (int i = 0; i < record.FieldCount; i++) values[i] = record.GetField(i);
            instanceIdWithoutField = Guid.Empty;
            List<Action<Record>> registered, list = null;
            lock (registryLock) if (postProcessors.TryGetValue(GetRecordMetadataId(), out registered)) list = registered.ToList();
            if (list != null) foreach (Action<Record> p in list) p(this);
        }

        /// <summary>
        /// A record made from the message: an instance of the registered subclass for its type, an
        /// ObjectProperty or plain Record for a foreign type, or a plain Record with one field per value for
        /// a type nobody registered.
        /// </summary>
        public static Record FromRecord(m6pb_cs.Record record)
        {
            Guid typeId = PGuid.Convert(record.TypeId);
            RecordMetadata m = RegisteredMetadata(typeId);
            Type type;
            lock (registryLock) typeById.TryGetValue(typeId, out type);
            Record r;
            if (type != null) r = (Record)Activator.CreateInstance(type, true);
            else if (m != null) r = ObjectProperty.HasCommonFields(m) ? new ObjectProperty(m) : new Record(m);
            else
            {
                var s = new Schema(record.TypeId, "");
                for (int i = 0; i < record.FieldCount; i++)
                    s.Add("FIELD_" + i, record.GetField(i).HasValueStorageType ? record.GetField(i).ValueStorageType : VST.STRING);
                r = new Record(s.Build());
            }
            r.Create(record);
            return r;
        }

        /// <summary>Stamps user and time into the created_*/CREATED_* and the (LAST_)MODIFIED_* fields the type has.</summary>
        public void SetCreationInfo(string userName, Guid userId, DateTime when) => Stamp(userName, userId, when, true);

        void Stamp(string userName, Guid userId, DateTime when, bool creating)
        {
            foreach (FieldMetadata fmd in rmd.FieldMetadataList)
            {
                string n = fmd.FieldName.ToUpperInvariant();
                if (n.StartsWith("FMD_")) n = n.Substring(4);
                if (!(n.StartsWith("MODIFIED_") || n.StartsWith("LAST_MODIFIED_") || creating && n.StartsWith("CREATED_"))) continue;
                Kind k = KindOf(fmd.ValueStorageType);
                if (k == Kind.Guid && (n.EndsWith("_BY") || n.EndsWith("_BY_ID"))) SetValue(fmd, userId);
                else if (k == Kind.String && n.EndsWith("_BY")) SetValue(fmd, userName);
                else if ((k == Kind.Time || k == Kind.LocalTime) && (n.EndsWith("_ON") || n.EndsWith("_AT") || n.EndsWith("_DATE"))) SetValue(fmd, when);
            }
        }

        public string DebugString() =>
            (rmd.RecordTypeName.Length > 0 ? rmd.RecordTypeName : GetRecordMetadataId().ToString()) + " " + InstanceId + " {" +
            string.Join(", ", rmd.FieldMetadataList.Select(f => f.FieldName + "=" + (GetFieldValueObject(GetField(f)) ?? "null"))) + "}";
        #endregion

        #region metadata
        public static FieldMetadata GetFieldMetadata(RecordMetadata rmd, string fieldName) =>
            rmd.FieldMetadataList.FirstOrDefault(f => f.FieldName == fieldName);

        /// <summary>The field's display name in the registered type's default UI descriptor, else one made from its name.</summary>
        public static string GetDefaultFieldDisplayName(Guid recordMetadataId, FieldMetadata fmd)
        {
            RecordMetadata m = RegisteredMetadata(recordMetadataId);
            FieldUIDescriptor fuid = m == null ? null : m.DefaultRuid.FieldUiDescriptorList.FirstOrDefault(u => u.Fmd.Index == fmd.Index);
            return fuid != null && fuid.FieldDisplayName.Length > 0 ? fuid.FieldDisplayName : DisplayName(fmd.FieldName);
        }

        /// <summary>"FMD_CX_ITEM_ID" -> "Cx Item Id", "warrantyStartDate" -> "Warranty Start Date".</summary>
        static string DisplayName(string fieldName)
        {
            string n = fieldName.StartsWith("FMD_") ? fieldName.Substring(4) : fieldName;
            var words = new List<string>();
            foreach (string part in n.Split(new[] { '_', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int start = 0;
                for (int i = 1; i <= part.Length; i++)
                    if (i == part.Length || char.IsUpper(part[i]) && char.IsLower(part[i - 1])) { words.Add(part.Substring(start, i - start)); start = i; }
            }
            return string.Join(" ", words.Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1).ToLowerInvariant()));
        }

        public static bool FieldMetadatasEqual(FieldMetadata a, FieldMetadata b) =>
            a == null || b == null ? a == b : a.Index == b.Index && a.FieldName == b.FieldName && a.ValueStorageType == b.ValueStorageType;

        /// <summary>Same record type (by id).</summary>
        public static bool RecordMetadatasEqual(RecordMetadata a, RecordMetadata b) =>
            a == null || b == null ? a == b : PGuid.Convert(a.Id) == PGuid.Convert(b.Id);

        public static bool RecordsAreEqual(Record a, Record b) =>
            a == null || b == null ? a == b : a.GetRecordMetadataId() == b.GetRecordMetadataId()
                && a.rmd.FieldMetadataList.All(f => FieldValuesEqual(f, a.GetField(f), b.GetField(f)));

        /// <summary>
        /// Builds the definition of a record type: fields in the order added, one UI column per
        /// shown field. Built-in record classes use it with one line per field.
        /// </summary>
        protected sealed class Schema
        {
            readonly RecordMetadata.Builder rmd = new RecordMetadata.Builder();
            readonly RecordUIDescriptor.Builder ruid = new RecordUIDescriptor.Builder();
            readonly string prefix;

            public Schema(string id, string typeName, string prefix = "FMD_") : this(PGuid.Convert(new Guid(id)), typeName) { this.prefix = prefix; }
            internal Schema(PGuid id, string typeName) { rmd.Id = id; rmd.RecordTypeName = typeName; prefix = ""; }

            public Guid Id => PGuid.Convert(rmd.Id);

            public FieldMetadata Add(string name, VST type, bool shown = true, bool readOnly = false, bool userId = false) =>
                Add(new FieldMetadata.Builder { FieldName = prefix + name, Index = rmd.FieldMetadataCount, ValueStorageType = type }.Build(), shown, readOnly, userId);

            public FieldMetadata Add(FieldMetadata fmd, bool shown, bool readOnly = false, bool userId = false)
            {
                if (fmd.Index != rmd.FieldMetadataCount) throw new ArgumentException("field " + fmd.FieldName + " out of order");
                rmd.AddFieldMetadata(fmd);
                if (!shown) return fmd;
                ruid.AddFieldUiDescriptor(Fuid(fmd, ruid.FieldUiDescriptorCount, readOnly, userId));
                return fmd;
            }

            /// <summary>The record's identity: a read-only Guid field that FieldIndexInstanceId names.</summary>
            public FieldMetadata Key(string name = "INSTANCE_ID") { rmd.FieldIndexInstanceId = rmd.FieldMetadataCount; return Add(name, VST.GUID, true, true); }
            public FieldMetadata Str(string name) => Add(name, VST.FVST_STRING);
            public FieldMetadata Int(string name) => Add(name, VST.FVST_INT32);
            public FieldMetadata Ref(string name) => Add(name, VST.GUID);
            public FieldMetadata User(string name) => Add(name, VST.GUID, userId: true);
            public FieldMetadata Time(string name) => Add(name, VST.FVST_UTCTIMESTAMP);
            public FieldMetadata Bytes(string name) => Add(name, VST.kBytes);

            /// <summary>Adds fields "name[:code]" (code s string, i int, d double, g guid, t timestamp; a leading '-' hides the column).</summary>
            public Schema Fields(string spec)
            {
                foreach (string token in spec.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] p = (token.TrimStart('-') + ":s").Split(':');
                    VST t = p[1] == "i" ? VST.FVST_INT32 : p[1] == "d" ? VST.DOUBLE : p[1] == "g" ? VST.GUID : p[1] == "t" ? VST.FVST_UTCTIMESTAMP : VST.FVST_STRING;
                    Add(p[0], t, !token.StartsWith("-"));
                }
                return this;
            }

            public RecordMetadata Build(RecordTableInfo.Types.RecordTableTypeHint? hint = null)
            {
                rmd.DefaultRuid = ruid.Build();
                if (hint.HasValue) rmd.RecordTableInfo = new RecordTableInfo.Builder { RecordTableTypeHint = hint.Value }.Build();
                return rmd.Build();
            }
        }

        static FieldUIDescriptor.Builder Fuid(FieldMetadata fmd, int column, bool readOnly, bool userId)
        {
            var fuid = new FieldUIDescriptor.Builder { Fmd = fmd, ColumnIndex = column, FieldDisplayName = DisplayName(fmd.FieldName), ReadOnly = readOnly };
            if (userId) fuid.GuidSubtype = FieldUIDescriptor.Types.GuidSubtype.USER_IDENTIFIER;
            return fuid;
        }
        #endregion

        #region field values
        enum Kind { None, String, Int, Long, UInt, Float, Double, Bool, Guid, Time, LocalTime, Bytes }

        static Kind KindOf(VST t) =>
            t == VST.FVST_STRING || t == VST.TEXT || t == VST.LIST ? Kind.String : t == VST.FVST_INT32 ? Kind.Int : t == VST.FVST_INT64 ? Kind.Long
            : t == VST.UNSIGNED_INT ? Kind.UInt : t == VST.FLOAT ? Kind.Float : t == VST.DOUBLE ? Kind.Double : t == VST.FVST_BOOL ? Kind.Bool
            : t == VST.GUID ? Kind.Guid : t == VST.FVST_UTCTIMESTAMP ? Kind.Time : t == VST.FVST_LOCAL_TIMESTAMP ? Kind.LocalTime
            : t == VST.kBytes ? Kind.Bytes : Kind.None;

        static bool Holds(Field f, Kind k)
        {
            switch (k)
            {
                case Kind.String: return f.HasValueString;
                case Kind.Int: case Kind.Bool: return f.HasValueInt;
                case Kind.Long: return f.HasValueLong;
                case Kind.UInt: return f.HasValueUnsignedInt;
                case Kind.Float: return f.HasValueFloat;
                case Kind.Double: return f.HasValueDouble;
                case Kind.Guid: return f.HasValueGuid;
                case Kind.Time: case Kind.LocalTime: return f.HasValueTimestamp;
                case Kind.Bytes: return f.HasValueBytes;
                default: return false;
            }
        }

        static readonly Kind[] inferenceOrder = { Kind.String, Kind.Guid, Kind.Time, Kind.Int, Kind.Long, Kind.Double, Kind.Float, Kind.UInt, Kind.Bytes };

        /// <summary>The kind the field holds: its own storage type, else the metadata's, else whatever it holds.</summary>
        static Kind KindOf(Field f, FieldMetadata fmd)
        {
            Kind k = f.HasValueStorageType ? KindOf(f.ValueStorageType) : fmd != null ? KindOf(fmd.ValueStorageType) : Kind.None;
            if (Holds(f, k)) return k;
            Kind found = inferenceOrder.FirstOrDefault(i => Holds(f, i));
            return found != Kind.None ? found : k;
        }

        /// <summary>The typed value (string, int, long, uint, float, double, bool, Guid, DateTime, byte[]), null when unset.</summary>
        static object Typed(Field f, Kind k)
        {
            if (!Holds(f, k)) return null;
            switch (k)
            {
                case Kind.String: return f.ValueString;
                case Kind.Int: return f.ValueInt;
                case Kind.Bool: return f.ValueInt != 0;
                case Kind.Long: return f.ValueLong;
                case Kind.UInt: return f.ValueUnsignedInt;
                case Kind.Float: return f.ValueFloat;
                case Kind.Double: return f.ValueDouble;
                case Kind.Guid: return PGuid.Convert(f.ValueGuid);
                case Kind.Bytes: return f.ValueBytes.ToByteArray();
                default:
                    DateTime d = PDateTime.Convert(f.ValueTimestamp);
                    return d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d;
            }
        }

        public static object GetFieldValueObject(Field.Builder field)
        {
            if (field == null) return null;
            Field f = field.Build();
            return Typed(f, KindOf(f, null));
        }

        /// <summary>Null, or an empty string, counts as no value.</summary>
        public static bool FieldIsNull(FieldMetadata fmd, Field.Builder field) => Comparable(fmd, field) == null;

        static object Comparable(FieldMetadata fmd, Field.Builder field)
        {
            if (field == null) return null;
            Field f = field.Build();
            object v = Typed(f, KindOf(f, fmd));
            return v is string s && s.Length == 0 ? null : v;
        }

        static bool IsNumber(object v) => v is int || v is long || v is uint || v is float || v is double;

        public static bool FieldValuesEqual(FieldMetadata fmd, Field.Builder a, Field.Builder b)
        {
            object x = Comparable(fmd, a), y = Comparable(fmd, b);
            if (x == null || y == null) return x == null && y == null;
            if (x is byte[] bx) return y is byte[] by && bx.SequenceEqual(by);
            if (IsNumber(x) && IsNumber(y)) return Convert.ToDouble(x) == Convert.ToDouble(y);
            return x.Equals(y);
        }

        /// <summary>Orders values of one field: unset first, then numbers, times, Guids, text (culture order).</summary>
        internal static int CompareFieldValues(FieldMetadata fmd, Field.Builder a, Field.Builder b)
        {
            object x = Comparable(fmd, a), y = Comparable(fmd, b);
            if (x == null || y == null) return (x == null ? 0 : 1) - (y == null ? 0 : 1);
            if (IsNumber(x) && IsNumber(y)) return Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));
            if (x is byte[] || y is byte[] || x.GetType() != y.GetType()) return string.Compare(Text(x), Text(y), StringComparison.CurrentCulture);
            return x is string ? string.Compare((string)x, (string)y, StringComparison.CurrentCulture) : ((IComparable)x).CompareTo(y);
        }

        static string Text(object v) => v is byte[] b ? Convert.ToBase64String(b) : Convert.ToString(v, CultureInfo.CurrentCulture);

        /// <summary>
        /// The field as an Excel cell value: text as string; every number as double; a UTC timestamp as its
        /// local-time OLE date serial (the sheet formats it as a date); a local timestamp as DateTime; a
        /// bool as bool; a Guid as text, or the user's name when the column is a user id and a name service
        /// is set; bytes as base64 text; an unset field as null.
        /// </summary>
        public static object GetFieldValueAsExcelObject(Field.Builder field, FieldUIDescriptor fuid)
        {
            if (field == null) return null;
            Field f = field.Build();
            Kind k = KindOf(f, fuid == null ? null : fuid.Fmd);
            object v = Typed(f, k);
            if (v == null || v is string || v is bool || v is DateTime && k == Kind.LocalTime) return v;
            if (v is DateTime) return ((DateTime)v).ToOADate();
            if (v is byte[]) return Convert.ToBase64String((byte[])v);
            if (v is Guid) return IsUserId(fuid) && nameService != null ? nameService.GetUserNameForUserId((Guid)v) : v.ToString();
            return Convert.ToDouble(v, CultureInfo.InvariantCulture);
        }

        static bool IsUserId(FieldUIDescriptor fuid) => fuid != null && fuid.GuidSubtype == FieldUIDescriptor.Types.GuidSubtype.USER_IDENTIFIER;

        /// <summary>
        /// A field from an Excel cell value, typed as the old field's storage type or else the metadata's.
        /// Accepts strings (parsed: numbers in the current or invariant culture, dates, Guids, user names for
        /// user-id columns, true/false/yes/no/1/0, base64 for bytes), numbers (dates as OLE serials), DateTime
        /// and bool. An empty cell gives a field without a value. Unparsable text throws FormatException.
        /// </summary>
        public static Field.Builder CreateFieldFromExcelValue(object value, FieldMetadata fmd, Field.Builder oldField, RecordUIDescriptor ruid = null)
        {
            VST type = oldField != null && oldField.HasValueStorageType ? oldField.ValueStorageType : fmd.ValueStorageType;
            FieldUIDescriptor fuid = ruid == null ? null : ruid.FieldUiDescriptorList.FirstOrDefault(u => u.Fmd.Index == fmd.Index);
            return ToField(value, type, ruid == null || IsUserId(fuid) ? nameService : null);
        }

        static Field.Builder ToField(object value, VST type, NameServiceProvider names)
        {
            Kind k = KindOf(type);
            var fb = new Field.Builder();
            string s = value as string;
            if (value == null || s != null && s.Trim().Length == 0 && k != Kind.String && k != Kind.None) return fb;
            fb.ValueStorageType = k == Kind.None ? VST.FVST_STRING : type;
            try
            {
                switch (k)
                {
                    case Kind.Int: fb.ValueInt = checked((int)ToLong(value)); break;
                    case Kind.Bool: fb.ValueInt = ToBool(value) ? 1 : 0; break;
                    case Kind.Long: fb.ValueLong = ToLong(value); break;
                    case Kind.UInt: fb.ValueUnsignedInt = checked((uint)ToLong(value)); break;
                    case Kind.Float: fb.ValueFloat = (float)ToDouble(value); break;
                    case Kind.Double: fb.ValueDouble = ToDouble(value); break;
                    case Kind.Guid: fb.ValueGuid = PGuid.Convert(ToGuid(value, names)); break;
                    case Kind.Time: case Kind.LocalTime: fb.ValueTimestamp = PDateTime.Convert(ToDate(value)); break;
                    case Kind.Bytes: fb.ValueBytes = ByteString.CopyFrom(value as byte[] ?? Convert.FromBase64String(s ?? value.ToString())); break;
                    default: fb.ValueString = s ?? (value is DateTime ? value.ToString() : Convert.ToString(value, CultureInfo.CurrentCulture)); break;
                }
            }
            catch (OverflowException e) { throw new FormatException("'" + value + "' is out of range: " + e.Message); }
            return fb;
        }

        static double ToDouble(object v)
        {
            double d;
            string s = (v as string)?.Trim();
            if (s != null)
            {
                if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out d)
                    || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
                throw new FormatException("'" + s + "' is not a number");
            }
            if (v is bool) return (bool)v ? 1 : 0;
            if (v is DateTime) return ((DateTime)v).ToOADate();
            return Convert.ToDouble(v, CultureInfo.InvariantCulture);
        }

        static long ToLong(object v)
        {
            long l;
            if (v is string && long.TryParse(((string)v).Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out l)) return l;
            if (v is long) return (long)v;
            double d = ToDouble(v);
            if (d != Math.Floor(d) || double.IsInfinity(d)) throw new FormatException("'" + v + "' is not a whole number");
            return checked((long)d);
        }

        static bool ToBool(object v)
        {
            if (v is bool) return (bool)v;
            if (!(v is string)) return ToDouble(v) != 0;
            switch (((string)v).Trim().ToLowerInvariant())
            {
                case "true": case "yes": case "y": case "x": case "1": return true;
                case "false": case "no": case "n": case "0": return false;
                default: throw new FormatException("'" + v + "' is not true or false");
            }
        }

        static DateTime ToDate(object v)
        {
            if (v is DateTime) return (DateTime)v;
            if (v is string) return DateTime.Parse((string)v, CultureInfo.CurrentCulture);
            return DateTime.FromOADate(ToDouble(v));
        }

        static Guid ToGuid(object v, NameServiceProvider names)
        {
            if (v is Guid) return (Guid)v;
            string s = v.ToString().Trim();
            Guid g;
            if (Guid.TryParse(s, out g)) return g;
            if (names != null && (g = names.GetUserIdForUserName(s)) != Guid.Empty) return g;
            throw new FormatException("'" + s + "' is neither a GUID nor a known user name");
        }
        #endregion

        #region project diff
        static List<FieldMetadata> ChangedFields(Record before, Record after) =>
            after.rmd.FieldMetadataList.Where(f => !FieldValuesEqual(f, before == null ? null : before.GetField(f), after.GetField(f))).ToList();

        static Column.Builder Column(int index, Field.Builder value) => new Column.Builder { Index = index, Field = value.Build() };

        /// <summary>
        /// Fills the diff if after differs from before (null = a new record). Editing an existing record:
        /// stamps the modification fields and gives one UpdateColumns row keyed by the instance id, with
        /// the changed columns and their old values as undo. Otherwise: stamps the creation info and gives
        /// an AddRecord diff with the whole row. Returns whether anything changed.
        /// </summary>
        public static bool getProjectDiff(ProjectDiff.Builder diff, Record before, Record after, bool editingExisting,
            string userName, Guid userId, string summaryPrefix)
        {
            if (after == null) throw new ArgumentNullException(nameof(after));
            if (ChangedFields(before, after).Count == 0) return false;
            RecordMetadata m = after.rmd;
            string type = m.RecordTypeName, summary;
            var table = new ProjectDiff_RecordTable.Builder { TableId = m.Id, TableDefinition = m };
            if (editingExisting && before != null)
            {
                after.Stamp(userName, userId, DateTime.Now, false);
                List<FieldMetadata> changed = ChangedFields(before, after);
                var update = new ColumnUpdate.Builder();
                update.AddPrimaryKey(Column(after.InstanceIdIndex, new Field.Builder { ValueStorageType = VST.GUID, ValueGuid = PGuid.Convert(after.InstanceId) }));
                foreach (FieldMetadata f in changed)
                {
                    update.AddUpdate(Column(f.Index, after.GetField(f)));
                    update.AddUndo(Column(f.Index, before.GetField(f)));
                }
                table.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.UpdateColumns;
                table.AddColumnUpdate(update);
                summary = (string.IsNullOrEmpty(summaryPrefix) ? "Updated " + type + " record " + after.InstanceId : summaryPrefix)
                    + ": " + string.Join(", ", changed.Select(f => DisplayName(f.FieldName)));
            }
            else
            {
                after.SetCreationInfo(userName, userId, DateTime.Now);
                table.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.AddRecord;
                table.AddRow(after.ToRecord(new m6pb_cs.Record.Builder()));
                summary = string.IsNullOrEmpty(summaryPrefix) ? "Created " + type + " record " + after.InstanceId : summaryPrefix;
            }
            diff.ProjectDiffId = PGuid.Convert(Guid.NewGuid());
            diff.ProjectDiffRecordTable = table.Build();
            diff.SummaryText = summary;
            diff.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.FILE_SYNCTABLE;
            return true;
        }
        #endregion
    }
}
