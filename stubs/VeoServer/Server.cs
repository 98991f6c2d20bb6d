// Stand-in for the VEO record server: the sessions and what the server answers to each message, computed
// from the seed and from what the add-in has published (Project.cs keeps a project's tables and rows).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using m6pb_cs;
using DateTime = System.DateTime;
using Guid = System.Guid;
using PGuid = m6pb_cs.Guid;
using MessageType = m6pb_cs.Message.Types.MessageType;

namespace VeoServer
{
    /// <summary>One client's link: its user once logged in, its subscriptions and the messages waiting for it.</summary>
    sealed class Session
    {
        public readonly Guid Id = Guid.NewGuid();
        public Seed.User User;
        public readonly HashSet<Guid> Subscriptions = new HashSet<Guid>();
        public DateTime LastSeen = DateTime.UtcNow;
        readonly Queue<Message> outbox = new Queue<Message>();

        public bool Closed { get; private set; }

        public void Post(Message m)
        {
            lock (outbox) { outbox.Enqueue(m); Monitor.PulseAll(outbox); }
        }

        /// <summary>The next waiting message, waiting up to milliseconds for one; null if none came.</summary>
        public Message Take(int milliseconds)
        {
            LastSeen = DateTime.UtcNow;
            lock (outbox)
            {
                if (outbox.Count == 0 && !Closed) Monitor.Wait(outbox, milliseconds);
                LastSeen = DateTime.UtcNow;
                return outbox.Count > 0 ? outbox.Dequeue() : null;
            }
        }

        public void Close()
        {
            lock (outbox) { Closed = true; Monitor.PulseAll(outbox); }
        }
    }

    sealed class Server
    {
        /// <summary>The salt Messenger.ComputeSaltedHash is given for login passwords.</summary>
        const string PasswordSalt = "Bonneville";
        static readonly TimeSpan SessionIdleLimit = TimeSpan.FromMinutes(10);

        public readonly Seed Seed;
        readonly Dictionary<Guid, Project> projects = new Dictionary<Guid, Project>();
        readonly Dictionary<Guid, Session> sessions = new Dictionary<Guid, Session>();
        readonly object gate = new object();

        public Server(Seed seed)
        {
            Seed = seed;
            foreach (Seed.Project p in seed.Projects)
            {
                projects[p.Id] = new Project(p.Id, p.Name, AccessGroups(p));
                projects[p.Id].Tables.AddRange(p.Tables.Select(rmd => new Table { Id = PGuid.Convert(rmd.Id), Definition = rmd }));
            }
        }

        /// <summary>Per project: "NAME Write" (the admin users), "NAME Read" (all users) and one group per seed team.</summary>
        List<AccessGroup> AccessGroups(Seed.Project p)
        {
            var groups = new List<AccessGroup>
            {
                Group(p, p.Name + " Write", Seed.Users.Where(u => u.Admin)),
                Group(p, p.Name + " Read", Seed.Users),
            };
            groups.AddRange(Seed.Teams.Select(t => Group(p, t.Name, t.Members.Select(Seed.FindUser))));
            return groups;
        }

        static AccessGroup Group(Seed.Project p, string name, IEnumerable<Seed.User> users)
        {
            var g = new AccessGroup.Builder
            {
                Id = PGuid.Convert(Seed.NameGuid(p.Id + "/" + name)), ReferentId = PGuid.Convert(p.Id), Name = name,
                AccessGroupType = EditAccessGroup.Types.AccessGroupType.ACCESS_GROUP_USER,
            };
            foreach (Seed.User u in users) g.AddUserId(PGuid.Convert(u.Id));
            return g.Build();
        }

        #region sessions
        public Session OpenSession()
        {
            var s = new Session();
            lock (gate)
            {
                foreach (Session idle in sessions.Values.Where(x => DateTime.UtcNow - x.LastSeen > SessionIdleLimit).ToList()) CloseSession(idle);
                sessions[s.Id] = s;
            }
            return s;
        }

        public Session FindSession(string id)
        {
            lock (gate) return Guid.TryParse(id, out Guid g) && sessions.TryGetValue(g, out Session s) ? s : null;
        }

        public void CloseSession(Session s)
        {
            lock (gate) sessions.Remove(s.Id);
            s.Close();
        }

        public void CloseAllSessions()
        {
            lock (gate) foreach (Session s in sessions.Values.ToList()) CloseSession(s);
        }
        #endregion

        /// <summary>A synchronous call: the first reply is the answer, any further replies wait for the receive.</summary>
        public Message Call(Session s, Message m)
        {
            List<Message> replies = Handle(s, m);
            foreach (Message later in replies.Skip(1)) s.Post(later);
            return replies.FirstOrDefault();
        }

        public void Send(Session s, Message m)
        {
            foreach (Message reply in Handle(s, m)) s.Post(reply);
        }

        /// <summary>The replies to the sender, in order; notices to other sessions are posted to them here.</summary>
        List<Message> Handle(Session s, Message m)
        {
            lock (gate)
            {
                s.LastSeen = DateTime.UtcNow;
                if (m.Type != MessageType.MSGLOGIN && s.User == null) return One(Info(m, "Not logged in."));
                switch (m.Type)
                {
                    case MessageType.MSGLOGIN: return One(Login(s, m));
                    case MessageType.MSGLOGOUT:
                        s.User = null;
                        s.Subscriptions.Clear();
                        return One(Reply(m, MessageType.MSGACK, b => b.MsgAck = Msg_Ack.DefaultInstance));
                    case MessageType.MSG_SUBSCRIBE: return Subscribe(s, m);
                    case MessageType.MSG_T_RECORD_TABLE_LIST_REQUEST: return One(TableList(m));
                    case MessageType.MSG_T_RECORD_QUERY_REQUEST: return One(Query(m));
                    case MessageType.MSG_REQUEST_PUBLISH_BUNDLE: return Publish(s, m);
                    case MessageType.MSGACCESS: return One(Access(m));
                    case MessageType.MSG_LABEL: return One(Labels(m));
                    case MessageType.MSG_GET_RUID_REQUEST: return One(Ruid(m));
                    default: return One(Info(m, "This server cannot serve a " + m.Type + " message."));
                }
            }
        }

        static List<Message> One(Message m) => new List<Message> { m };

        static Message Reply(Message request, MessageType type, Action<Message.Builder> fill)
        {
            var b = new Message.Builder { Type = type, MessageId = PGuid.Convert(Guid.NewGuid()), InReplyTo = request.MessageId };
            fill(b);
            return b.Build();
        }

        static Message Info(Message request, string text) =>
            Reply(request, MessageType.MSGINFO, b => b.MsgInfo = new Msg_Info.Builder { TitleStr = "VEO Server", MessageStr = text }.Build());

        Project FindProject(PGuid id) => projects.TryGetValue(PGuid.Convert(id), out Project p) ? p : null;

        static string Unknown(PGuid projectId) => "There is no project " + PGuid.Convert(projectId) + " on this server.";

        /// <summary>The password must be Messenger.ComputeSaltedHash of the seed's password.</summary>
        Message Login(Session s, Message m)
        {
            UserCredentials c = m.MsgLogin.UserCredentials;
            Seed.User user = Seed.FindUser(c.UserName);
            string error = null;
            if (!string.Equals(c.AccountName, Seed.Account, StringComparison.OrdinalIgnoreCase)) error = "Unknown account '" + c.AccountName + "'.";
            else if (user == null || c.Password != Messenger_CSharp.Messenger.ComputeSaltedHash(user.Password, Encoding.UTF8.GetBytes(PasswordSalt)))
                error = "Wrong user name or password.";
            var reply = new Msg_LoginReply.Builder { Success = error == null };
            if (error != null) reply.ErrorMessage = error;
            else
            {
                s.User = user;
                reply.UserId = PGuid.Convert(user.Id);
                reply.FirmId = PGuid.Convert(Seed.AccountId);
                reply.UserType = user.Admin ? Msg_LoginReply.Types.UserType.ADMIN : Msg_LoginReply.Types.UserType.READONLY;
                foreach (Project p in projects.Values)
                    reply.AddProjectInfo(new ProjectInfo.Builder { ProjectId = PGuid.Convert(p.Id), ProjectName = p.Name, LatestVersion = PGuid.Convert(p.Revision) }.Build());
            }
            return Reply(m, MessageType.MSGLOGINREPLY, b => b.MsgLoginReply = reply.Build());
        }

        List<Message> Subscribe(Session s, Message m)
        {
            Msg_Subscribe request = m.MsgSubscribe;
            Guid id = PGuid.Convert(request.ProjectId);
            if (!request.Subscribe) { s.Subscriptions.Remove(id); return new List<Message>(); }
            if (!projects.ContainsKey(id)) return One(Info(m, Unknown(request.ProjectId)));
            s.Subscriptions.Add(id);
            return new List<Message>();
        }

        Message TableList(Message m)
        {
            Project p = FindProject(m.MsgRecordTableListRequest.ProjectId);
            if (p == null) return Info(m, Unknown(m.MsgRecordTableListRequest.ProjectId));
            var reply = new Msg_RecordTableListResponse.Builder();
            foreach (Table t in p.Tables) reply.AddRecordMetadata(t.Metadata);
            return Reply(m, MessageType.MSGRECORDTABLELISTRESPONSE, b => b.MsgRecordTableListResponse = reply.Build());
        }

        /// <summary>The table's current metadata, with the UI descriptor last published for it.</summary>
        Message Ruid(Message m)
        {
            GetRuidRequest request = m.MsgGetRuidRequest;
            Project p = FindProject(request.ProjectId);
            Table t = p == null ? null : p.Find(PGuid.Convert(request.TableId));
            if (t == null) return Info(m, "No table " + PGuid.Convert(request.TableId) + " to configure.");
            RecordMetadata rmd = t.Metadata;
            return Reply(m, MessageType.MSG_GET_RUID_RESPONSE, b => b.MsgGetRuidResponse = new GetRuidResponse.Builder { RecordMetadata = rmd, Ruid = rmd.DefaultRuid }.Build());
        }

        Message Query(Message m)
        {
            Msg_RecordQueryRequest request = m.MsgRecordQueryRequest;
            Project p = FindProject(request.ProjectId);
            if (p == null) return Info(m, Unknown(request.ProjectId));
            Table t = p.Find(PGuid.Convert(request.RecordQuery.TableId));
            if (t == null) return Info(m, "Project " + p.Name + " has no table " + PGuid.Convert(request.RecordQuery.TableId) + ".");
            var reply = new Msg_RecordQueryResponse.Builder { RequestId = request.RequestId, TableId = request.RecordQuery.TableId, RecordMetadata = t.Metadata };
            foreach (Record r in Project.Query(t, request.RecordQuery)) reply.AddRecord(r);
            return Reply(m, MessageType.MSGRECORDQUERYRESPONSE, b => b.MsgRecordQueryResponse = reply.Build());
        }

        /// <summary>
        /// Collects the segments of a publish; the last applies all its diffs in order (all or nothing). Success:
        /// PublishNotify to every subscriber of the project and to the sender (its publish completes only with
        /// all three), then PublishProcessed and PublishResponse to the sender.
        /// </summary>
        List<Message> Publish(Session s, Message m)
        {
            Msg_PublishRequest request = m.MsgPublishRequest;
            Project p = FindProject(request.ProjectId);
            if (p == null) return One(Info(m, Unknown(request.ProjectId)));
            Guid publishId = PGuid.Convert(request.PublishId);
            Func<bool, string, Message> response = (ok, error) => Reply(m, MessageType.MSGPUBLISHRESPONSE, b => b.MsgPublishResponse =
                new Msg_PublishResponse.Builder { RequestId = request.RequestId, PublishId = request.PublishId, Segment = request.Segment, Success = ok, ErrorMessage = error ?? "" }.Build());
            if (!s.User.Admin)
            {
                p.PendingPublishes.Remove(publishId);
                return One(response(false, "User " + s.User.Name + " is read-only and cannot change project " + p.Name + "."));
            }
            if (!p.PendingPublishes.TryGetValue(publishId, out List<ProjectDiff> diffs)) p.PendingPublishes[publishId] = diffs = new List<ProjectDiff>();
            diffs.AddRange(request.Payload.DiffList);
            if (!request.IsLast) return One(response(true, null));
            p.PendingPublishes.Remove(publishId);
            string failure = p.Publish(diffs);
            if (failure != null) return One(response(false, failure));

            Message notify = Reply(m, MessageType.MSGPUBLISHNOTIFY, b => b.MsgPublishNotify = new Msg_PublishNotify.Builder { ProjectPublishId = request.PublishId }.Build());
            foreach (Session other in sessions.Values.Where(x => x != s && x.User != null && x.Subscriptions.Contains(p.Id))) other.Post(notify);
            Message processed = Reply(m, MessageType.MSG_PUBLISH_PROCESSED, b => b.MsgPublishProcessed = new Msg_PublishProcessed.Builder { PublishId = request.PublishId }.Build());
            return new List<Message> { notify, processed, response(true, null) };
        }

        /// <summary>The access groups of the project asked for (of every project when none is named) and all users.</summary>
        Message Access(Message m)
        {
            AccessListRequest request = m.MsgAccess.AccessListRequest;
            Guid referent = PGuid.Convert(request.ReferentId);
            if (referent != Guid.Empty && !projects.ContainsKey(referent)) return Info(m, Unknown(request.ReferentId));
            var list = new AccessListResponse.Builder();
            foreach (Project p in projects.Values.Where(x => referent == Guid.Empty || x.Id == referent))
                foreach (AccessGroup g in p.Groups) list.AddAccessGroup(g);
            foreach (Seed.User u in Seed.Users)
                list.AddUser(new User.Builder
                {
                    UserId = PGuid.Convert(u.Id), UserName = u.Name, UserEmail = u.Email, FirmId = PGuid.Convert(Seed.AccountId),
                    IsAdmin = u.Admin, IsReadOnly = !u.Admin,
                }.Build());
            return Reply(m, MessageType.MSGACCESS, b => b.MsgAccess = new Msg_Access.Builder { AccessType = m.MsgAccess.AccessType, AccessListResponse = list.Build() }.Build());
        }

        /// <summary>SPIIDs: each Guid gets the prefix and the prefix's next number in the project, padded to PadTo digits.</summary>
        Message Labels(Message m)
        {
            CreateLabelsRequest request = m.MsgLabel.CreateLabelsRequest;
            Project p = FindProject(request.ProjectId);
            if (p == null) return Info(m, Unknown(request.ProjectId));
            var labels = new CreateLabelsResponse.Builder();
            foreach (PGuid id in request.GuidList)
            {
                p.LabelCounters.TryGetValue(request.Prefix, out int n);
                p.LabelCounters[request.Prefix] = ++n;
                labels.AddLabel(new Label.Builder { Guid = id, Name = request.Prefix + n.ToString().PadLeft(request.PadTo, '0') }.Build());
            }
            var reply = new Msg_Label.Builder { LabelMsgType = Msg_Label.Types.LabelMsgType.CreateLabelResponse, CreateLabelsResponse = labels.Build() };
            return Reply(m, MessageType.MSG_LABEL, b => b.MsgLabel = reply.Build());
        }
    }
}
