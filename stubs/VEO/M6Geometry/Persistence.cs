// Stand-in for M6Geometry.Persistence (the maker's record-model library M6Geometry): the signed-in User,
// and the persistence manager that reads the local VEO cache on disk.
//
// The cache (PersistenceManager_SQL) is every "*.db" file in the cache directory, read as UTF-8 text with
// one entry per line; empty lines and lines starting with '#' are skipped:
//   project <base64 of an m6pb_cs.Project>                  a project version (Id, Version, Name, DateCreated)
//   record <project id> <base64 of an m6pb_cs.Record>       an object property of the project (COBie or Revit parameter)
//   file <project id> <base64 of an m6pb_cs.FileInfo>       a document of the project
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using M6Geometry.ObjectProperties;
using m6pb_cs;
using Guid = System.Guid;
using DateTime = System.DateTime;
using PGuid = m6pb_cs.Guid;
using Record = M6Geometry.ObjectProperties.Record;

namespace M6Geometry.Persistence
{
    public class User
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; } = "";
        public string UserEmail { get; set; } = "";

        public void FromProtoBuf(m6pb_cs.User user)
        {
            UserId = PGuid.Convert(user.UserId);
            UserName = user.UserName;
            UserEmail = user.UserEmail;
        }
    }

    /// <summary>One stored version of an item (a project): its id, version and time.</summary>
    public class PersistenceManagerItem
    {
        public Guid id;
        public Guid version;
        public DateTime timestamp;
    }

    public class PersistenceManagerResult
    {
        public bool Success { get; set; }
        public string Message { get; set; } = "";
        public Msg_RecordQueryResponse QueryResponse { get; set; }
    }

    public abstract class PersistenceManager : IDisposable
    {
        public abstract List<PersistenceManagerItem> GetProjectList(User user);

        /// <summary>The m6pb_cs.Project of that id and version, or null.</summary>
        public abstract object LoadProject(Guid id, Guid version, User user);

        public virtual void Dispose() { }
    }

    /// <summary>Reads the cache directory's "*.db" files (format at the top of this file) on each call.</summary>
    public class PersistenceManager_SQL : PersistenceManager
    {
        readonly string cacheDir;

        public PersistenceManager_SQL(string cacheDir, User user)
        {
            if (!Directory.Exists(cacheDir)) throw new DirectoryNotFoundException("VEO cache directory not found: " + cacheDir);
            this.cacheDir = cacheDir;
        }

        /// <summary>The entries of one kind: (project id or null, message bytes).</summary>
        IEnumerable<KeyValuePair<Guid, byte[]>> Entries(string kind)
        {
            foreach (string file in Directory.GetFiles(cacheDir, "*.db").OrderBy(f => f, StringComparer.Ordinal))
            {
                int lineNo = 0;
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    lineNo++;
                    string[] p = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (p.Length == 0 || p[0].StartsWith("#") || p[0] != kind) continue;
                    Guid project = Guid.Empty;
                    if (p.Length != (kind == "project" ? 2 : 3) || kind != "project" && !Guid.TryParse(p[1], out project))
                        throw new InvalidDataException(file + ":" + lineNo + ": malformed " + kind + " entry");
                    yield return new KeyValuePair<Guid, byte[]>(project, Convert.FromBase64String(p[p.Length - 1]));
                }
            }
        }

        IEnumerable<Project> Projects() => Entries("project").Select(e => Project.ParseFrom(e.Value));

        public override List<PersistenceManagerItem> GetProjectList(User user) =>
            Projects().Select(p => new PersistenceManagerItem
            {
                id = PGuid.Convert(p.Id), version = PGuid.Convert(p.Version),
                timestamp = p.HasDateCreated ? m6pb_cs.DateTime.Convert(p.DateCreated) : DateTime.MinValue,
            }).ToList();

        public override object LoadProject(Guid id, Guid version, User user) =>
            Projects().FirstOrDefault(p => PGuid.Convert(p.Id) == id && PGuid.Convert(p.Version) == version);

        /// <summary>The project's object properties: Revit parameters in one list, all other object properties (COBie) in the other.</summary>
        public PersistenceManagerResult LoadObjectPropertiesForProject(Guid projectId, out List<Record> cobieProperties, out List<Record> revitParameters, User user)
        {
            cobieProperties = new List<Record>();
            revitParameters = new List<Record>();
            foreach (m6pb_cs.Record row in Records(projectId))
            {
                Record r = Record.FromRecord(row);
                if (r is RevitParameter) revitParameters.Add(r);
                else if (r is ObjectProperty) cobieProperties.Add(r);
            }
            return new PersistenceManagerResult { Success = true, Message = cobieProperties.Count + " object properties, " + revitParameters.Count + " Revit parameters" };
        }

        /// <summary>The stored rows of the project (every table).</summary>
        public IEnumerable<m6pb_cs.Record> Records(Guid projectId) =>
            Entries("record").Where(e => e.Key == projectId).Select(e => m6pb_cs.Record.ParseFrom(e.Value));

        public PersistenceManagerResult GetFileInfoListForCobieSheet(Guid projectId, User user, out List<m6pb_cs.FileInfo> fileInfoList)
        {
            fileInfoList = Entries("file").Where(e => e.Key == projectId).Select(e => m6pb_cs.FileInfo.ParseFrom(e.Value)).ToList();
            return new PersistenceManagerResult { Success = true, Message = fileInfoList.Count + " files" };
        }
    }

    /// <summary>Runs record queries against the local persistence manager instead of the server.</summary>
    public class PersistenceManagerInterop
    {
        readonly PersistenceManager_SQL pm;

        public PersistenceManagerInterop(PersistenceManager pm) { this.pm = pm as PersistenceManager_SQL; }

        public PersistenceManagerResult QueryRecordTable(Guid projectId, RecordQuery query)
        {
            if (pm == null) return new PersistenceManagerResult { Message = "No local persistence manager" };
            var response = new Msg_RecordQueryResponse.Builder { TableId = query.TableId };
            foreach (m6pb_cs.Record r in pm.Records(projectId))
                if (r.TypeId.Equals(query.TableId) && (!query.HasParticle || Matches(query.Particle, r))) response.AddRecord(r);
            return new PersistenceManagerResult { Success = true, QueryResponse = response.Build() };
        }

        /// <summary>
        /// Evaluates a query particle on a row: a node joins its two sides with AND/OR; a leaf compares
        /// the row's field at the particle's field index with the particle's value.
        /// </summary>
        public static bool Matches(QueryParticle p, m6pb_cs.Record r)
        {
            if (p.HasBooleanOp)
                return p.BooleanOp == QueryParticle.Types.BoolType.OR
                    ? Matches(p.LeftParticle, r) || Matches(p.RightParticle, r)
                    : Matches(p.LeftParticle, r) && Matches(p.RightParticle, r);
            int i = p.FieldType.Index;
            object value = i < r.FieldCount ? Record.GetFieldValueObject(r.GetField(i).ToBuilder()) : null;
            object wanted = Record.GetFieldValueObject(p.Field.ToBuilder());
            if (p.EvalType == QueryParticle.Types.EvalType.LIKE)
                return value != null && System.Text.RegularExpressions.Regex.IsMatch(value.ToString(),
                    "^" + System.Text.RegularExpressions.Regex.Escape(wanted + "").Replace("%", ".*").Replace("_", ".") + "$",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            int c = Compare(value, wanted);
            switch (p.EvalType)
            {
                case QueryParticle.Types.EvalType.NOT_EQUALS: return c != 0;
                case QueryParticle.Types.EvalType.LESS_THAN: return value != null && c < 0;
                case QueryParticle.Types.EvalType.LESS_EQUALS: return value != null && c <= 0;
                case QueryParticle.Types.EvalType.GREATER_THAN: return value != null && c > 0;
                case QueryParticle.Types.EvalType.GREATER_EQUALS: return value != null && c >= 0;
                default: return c == 0;
            }
        }

        static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null ? 0 : a == null ? -1 : 1;
            if (a is IConvertible && b is IConvertible && !(a is string) && !(b is string) && !(a is DateTime) && !(b is DateTime))
                return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            if (a is IComparable && a.GetType() == b.GetType()) return ((IComparable)a).CompareTo(b);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
