// Stand-in for the VEO record server: one project's state, learnt from what the add-in publishes (record
// tables with their rows and UI descriptors, the revision, SPIID counters), the publish diffs applied to it
// and record queries evaluated over it. A row is an m6pb_cs.Record whose field i is the table's field with
// Index i; rows are told apart by the field FieldIndexInstanceId names (else the RecordTableInfo primary
// key fields, else all fields).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using m6pb_cs;
using Guid = System.Guid;
using PGuid = m6pb_cs.Guid;
using DiffType = m6pb_cs.ProjectDiff_RecordTable.Types.RecordTableDiffType;
using EvalType = m6pb_cs.QueryParticle.Types.EvalType;

namespace VeoServer
{
    sealed class PublishException : Exception
    {
        public PublishException(string message) : base(message) { }
    }

    sealed class Table
    {
        public Guid Id;
        public RecordMetadata Definition;
        public List<Record> Rows = new List<Record>();
        public Dictionary<string, RecordUIDescriptor> Ruids = new Dictionary<string, RecordUIDescriptor>();

        /// <summary>The definition as clients get it: a published "default" UI descriptor replaces its own.</summary>
        public RecordMetadata Metadata
        {
            get
            {
                if (!Ruids.TryGetValue("default", out RecordUIDescriptor ruid)) return Definition;
                RecordMetadata.Builder b = Definition.ToBuilder();
                b.DefaultRuid = ruid;
                return b.Build();
            }
        }

        public string Name => Definition.RecordTypeName;

        public Table Copy() => new Table { Id = Id, Definition = Definition, Rows = new List<Record>(Rows), Ruids = new Dictionary<string, RecordUIDescriptor>(Ruids) };

        public IList<int> KeyIndices(Record row) =>
            Definition.HasFieldIndexInstanceId ? new[] { Definition.FieldIndexInstanceId }
            : Definition.HasRecordTableInfo && Definition.RecordTableInfo.PrimaryKeyList.Count > 0 ? Definition.RecordTableInfo.PrimaryKeyList
            : Enumerable.Range(0, row.FieldCount).ToList();

        public string Key(Record row) => string.Join("\u0001", KeyIndices(row).Select(i => Values.Canonical(Values.FieldAt(row, i))));

        /// <summary>Row positions by key.</summary>
        public Dictionary<string, int> Index()
        {
            var index = new Dictionary<string, int>();
            for (int i = 0; i < Rows.Count; i++) index[Key(Rows[i])] = i;
            return index;
        }
    }

    sealed class Project
    {
        public readonly Guid Id;
        public readonly string Name;
        public readonly List<AccessGroup> Groups;
        public Guid Revision = Guid.NewGuid();
        public List<Table> Tables = new List<Table>();
        public readonly Dictionary<string, int> LabelCounters = new Dictionary<string, int>();
        public readonly Dictionary<Guid, List<ProjectDiff>> PendingPublishes = new Dictionary<Guid, List<ProjectDiff>>();

        public Project(Guid id, string name, List<AccessGroup> groups) { Id = id; Name = name; Groups = groups; }

        public Table Find(Guid tableId) => Tables.FirstOrDefault(t => t.Id == tableId);

        /// <summary>Applies the diffs in order to a copy, which becomes the project's state with a new revision. Returns the error, or null.</summary>
        public string Publish(IEnumerable<ProjectDiff> diffs)
        {
            List<Table> work = Tables.Select(t => t.Copy()).ToList();
            try
            {
                foreach (ProjectDiff d in diffs)
                    if (d.HasProjectDiffRecordTable) Apply(work, d.ProjectDiffRecordTable);
            }
            catch (PublishException e) { return e.Message; }
            Tables = work;
            Revision = Guid.NewGuid();
            return null;
        }

        static void Apply(List<Table> work, ProjectDiff_RecordTable diff)
        {
            RecordMetadata definition = diff.TableDefinition;
            Guid id = PGuid.Convert(diff.TableId);
            if (id == Guid.Empty) id = PGuid.Convert(definition.Id);
            Table t = work.FirstOrDefault(x => x.Id == id);
            if (diff.DiffType == DiffType.REMOVE_TABLE_DEFINITION) { work.RemoveAll(x => x.Id == id); return; }
            if (t == null && diff.DiffType == DiffType.DELETE_ROW) return;   // nothing there to delete
            if (t == null || diff.DiffType == DiffType.ADD_TABLE_DEFINITION)
            {
                if (definition.FieldMetadataCount == 0) throw new PublishException("Table " + id + " is not in the project and the change carries no definition of it.");
                if (t == null) work.Add(t = new Table { Id = id });
                t.Definition = definition;
            }
            Dictionary<string, int> index = t.Index();
            switch (diff.DiffType)
            {
                case DiffType.ADD_TABLE_DEFINITION: case DiffType.ADD_OR_REPLACE_ROW: case DiffType.UPDATE_ROW:
                    foreach (Record row in diff.RowList)
                    {
                        string key = t.Key(row);
                        if (index.TryGetValue(key, out int at)) t.Rows[at] = row;
                        else { index[key] = t.Rows.Count; t.Rows.Add(row); }
                    }
                    break;
                case DiffType.UpdateColumns:
                    foreach (ColumnUpdate update in diff.ColumnUpdateList) UpdateColumns(t, update, ref index);
                    break;
                case DiffType.DELETE_ROW:
                    var gone = new HashSet<string>(diff.RowList.Select(t.Key));
                    t.Rows.RemoveAll(r => gone.Contains(t.Key(r)));
                    break;
                case DiffType.ADD_RECORD_UI_DESCRIPTOR:
                    t.Ruids[string.IsNullOrEmpty(diff.RuidName) ? "default" : diff.RuidName] = diff.Ruid;
                    break;
                default: throw new PublishException("Unknown change type " + diff.DiffType + " for table " + t.Name + ".");
            }
        }

        /// <summary>Sets the update columns in every row whose primary key columns hold the given values.</summary>
        static void UpdateColumns(Table t, ColumnUpdate update, ref Dictionary<string, int> index)
        {
            IList<int> keyIndices = t.Rows.Count > 0 ? t.KeyIndices(t.Rows[0]) : new int[0];
            List<int> targets = new List<int>();
            if (update.PrimaryKeyList.Select(c => c.Index).SequenceEqual(keyIndices)
                && index.TryGetValue(string.Join("\u0001", update.PrimaryKeyList.Select(c => Values.Canonical(c.Field))), out int at))
                targets.Add(at);
            else
                targets.AddRange(Enumerable.Range(0, t.Rows.Count).Where(i => update.PrimaryKeyList.All(c =>
                    Values.Compare(Values.Of(Values.FieldAt(t.Rows[i], c.Index)), Values.Of(c.Field)) == 0)));
            if (targets.Count == 0)
                throw new PublishException("Table " + t.Name + " has no row with "
                    + string.Join(", ", update.PrimaryKeyList.Select(c => "field " + c.Index + " = " + Values.Text(Values.Of(c.Field)))) + " to update.");
            foreach (int i in targets)
            {
                List<Field> fields = t.Rows[i].FieldList.ToList();
                foreach (Column c in update.UpdateList)
                {
                    while (fields.Count <= c.Index) fields.Add(Field.DefaultInstance);
                    fields[c.Index] = c.Field;
                }
                Record.Builder b = t.Rows[i].ToBuilder().ClearField();
                foreach (Field f in fields) b.AddField(f);
                t.Rows[i] = b.Build();
            }
            if (update.UpdateList.Any(c => keyIndices.Contains(c.Index))) index = t.Index();
        }

        /// <summary>The rows of the table the query's particle tree accepts (all rows without one), in stored order.</summary>
        public static IEnumerable<Record> Query(Table t, RecordQuery query) =>
            query.HasParticle ? t.Rows.Where(r => Matches(query.Particle, r)) : t.Rows;

        static bool Matches(QueryParticle p, Record row)
        {
            if (p.HasBooleanOp || p.ParticleType == QueryParticle.Types.ParticleType.BOOLEAN)
                return p.BooleanOp == QueryParticle.Types.BoolType.OR
                    ? Matches(p.LeftParticle, row) || Matches(p.RightParticle, row)
                    : Matches(p.LeftParticle, row) && Matches(p.RightParticle, row);
            object value = Values.Of(Values.FieldAt(row, p.FieldType.Index)), operand = Values.Of(p.Field);
            if (p.EvalType == EvalType.LIKE) return value != null && Values.Like(Values.Text(value), Values.Text(operand));
            if (p.EvalType == 0) return true;   // a particle with no comparison accepts every row
            int? c = value == null || operand == null ? (value == operand ? 0 : (int?)null) : Values.Compare(value, operand);
            switch (p.EvalType)
            {
                case EvalType.EQUALS: return c == 0;
                case EvalType.NOT_EQUALS: return c != 0;
                case EvalType.LESS_THAN: return c < 0;
                case EvalType.LESS_EQUALS: return c <= 0;
                case EvalType.GREATER_THAN: return c > 0;
                case EvalType.GREATER_EQUALS: return c >= 0;
                default: return false;
            }
        }
    }

    /// <summary>Field values as comparable objects: text, number (double), Guid, UTC time, bytes (as Base64 text).</summary>
    static class Values
    {
        public static Field FieldAt(Record row, int index) => index >= 0 && index < row.FieldCount ? row.GetField(index) : null;

        /// <summary>The field's value; null when it holds none (an empty text counts as none).</summary>
        public static object Of(Field f)
        {
            if (f == null) return null;
            if (f.HasValueString) return f.ValueString.Length == 0 ? null : f.ValueString;
            if (f.HasValueInt) return (double)f.ValueInt;
            if (f.HasValueLong) return (double)f.ValueLong;
            if (f.HasValueUnsignedInt) return (double)f.ValueUnsignedInt;
            if (f.HasValueFloat) return (double)f.ValueFloat;
            if (f.HasValueDouble) return f.ValueDouble;
            if (f.HasValueGuid) return PGuid.Convert(f.ValueGuid);
            if (f.HasValueTimestamp) { System.DateTime d = m6pb_cs.DateTime.Convert(f.ValueTimestamp); return d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : d; }
            if (f.HasValueBytes) return Convert.ToBase64String(f.ValueBytes.ToByteArray());
            return null;
        }

        public static string Text(object v) =>
            v == null ? "" : v is double d ? d.ToString("R", CultureInfo.InvariantCulture) : v is System.DateTime t ? t.ToString("o", CultureInfo.InvariantCulture) : v.ToString();

        /// <summary>The value as a key part: its kind and text.</summary>
        public static string Canonical(Field f)
        {
            object v = Of(f);
            return v == null ? "" : v.GetType().Name + ":" + Text(v);
        }

        /// <summary>Orders two values, reading a text as the other side's kind when it is a number, Guid or time; else compares texts.</summary>
        public static int? Compare(object a, object b)
        {
            if (a == null || b == null) return a == b ? 0 : (int?)null;
            if (a is string && !(b is string)) a = As(a, b);
            if (b is string && !(a is string)) b = As(b, a);
            if (a is double x && b is double y) return x.CompareTo(y);
            if (a is Guid g && b is Guid h) return g.CompareTo(h);
            if (a is System.DateTime s && b is System.DateTime u) return s.CompareTo(u);
            return string.CompareOrdinal(Text(a), Text(b));
        }

        static object As(object text, object kind)
        {
            string s = (string)text;
            if (kind is double && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            if (kind is Guid && Guid.TryParse(s, out Guid g)) return g;
            if (kind is System.DateTime && System.DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out System.DateTime t)) return t;
            return s;
        }

        /// <summary>SQL LIKE, ignoring case: % any run of characters, _ one character.</summary>
        public static bool Like(string value, string pattern) =>
            Regex.IsMatch(value, "^" + string.Concat(pattern.Select(ch => ch == '%' ? ".*" : ch == '_' ? "." : Regex.Escape(ch.ToString()))) + "$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }
}
