// Stand-in for the maker's Messenger_CSharp library: NetworkManager, the add-in's connection to the VEO
// server on top of Messenger (login with the login dialog, requests, subscriptions, replies by message
// id), and NetworkManagerCallback, through which the messages that arrive reach the add-in on its
// dispatcher's thread.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Windows.Threading;
using m6pb_cs;
using Message = m6pb_cs.Message;
using MessageType = m6pb_cs.Message.Types.MessageType;

namespace Messenger_CSharp
{
    /// <summary>What the add-in does with the server's messages, and what the managers ask of it.</summary>
    public interface NetworkManagerCallback
    {
        void handleRecordQueryResponse(Msg_RecordQueryResponse rqr);
        void handleRecordTableListResponse(Msg_RecordTableListResponse rtlr);
        void HandleLibraryQueryResponse(LibraryQueryResponse lqr);
        void handleAccessMessage(Msg_Access accessMessage);
        void HandleGetRuidResponse(GetRuidResponse grr);
        System.Guid ActiveVEOProjectIdOrGroupId();
        System.Guid ActiveVEOProjectRevision();
        void UserHasBeenLoggedOut(bool forcedByServer);
        Dispatcher GetDispatcher();
        void ResetOnException(Uri rmUri, Exception e);
        void handlePublishResponse(Msg_PublishResponse pr);
        void HandlePublishProcessed(Msg_PublishProcessed pp);
        void handlePublishNotify(Msg_PublishNotify pn);
        void SendQuery(RecordQuery rq);
        void SendQuery(System.Guid projectId, RecordQuery rq, System.Guid requestId);
        bool CanUserWriteToProject();
    }

    public class NetworkManager : MessageHandler
    {
        /// <summary>The salt of the password hash the server checks.</summary>
        const string PasswordSalt = "Bonneville";

        public class ClientInfo
        {
            public ClientType.Types.ClientTypeEnum ClientType { get; set; }
            public int VersionMajor { get; set; }
            public int VersionMinor { get; set; }
            public int VersionBuild { get; set; }
        }

        readonly NetworkManagerCallback callback;
        readonly Messenger messenger;
        readonly Uri uri;   // null when hostAndPort is no address: logging in then fails with a message
        readonly Dictionary<System.Guid, Action<Message>> replyActions = new Dictionary<System.Guid, Action<Message>>();
        System.Guid session = System.Guid.Empty;

        /// <summary>hostAndPort: "host:port" (port 80 when left out), or a whole http URL.</summary>
        public NetworkManager(string hostAndPort, NetworkManagerCallback callback)
        {
            Hostname = hostAndPort;
            this.callback = callback;
            Uri.TryCreate(hostAndPort.Contains("://") ? hostAndPort : "http://" + hostAndPort + "/", UriKind.Absolute, out uri);
            messenger = new Messenger(this, null);
            ProjectList = new List<ProjectInfo>();
        }

        public string Hostname { get; private set; }
        public bool UserLoggedIn { get; private set; }
        public User User { get; private set; }
        public List<ProjectInfo> ProjectList { get; private set; }

        /// <summary>
        /// Shows the login dialog until the server accepts the user, at most three times; a refusal shows the
        /// server's message. Returns whether the user is logged in.
        /// </summary>
        public bool AuthenticateUser(ClientInfo clientInfo)
        {
            if (UserLoggedIn) return true;
            for (int attempt = 0; attempt < 3; attempt++)
            {
                using (var form = new SharedUI_CSharp.LoginForm())
                {
                    if (form.ShowDialog() != DialogResult.OK) return false;
                    Msg_LoginReply reply;
                    try
                    {
                        if (uri == null) throw new WebException("No valid server address is set.");
                        messenger.StartClient(uri, false);
                        session = messenger.GetRemoteSessionId(uri);
                        reply = Login(form.Username, form.Account, form.Password, clientInfo);
                    }
                    catch (WebException e)
                    {
                        MessageBox.Show("Could not connect to " + Hostname + ":\n" + e.Message, "VEO Login");
                        Disconnect();
                        return false;
                    }
                    if (reply != null && reply.Success)
                    {
                        User = new User.Builder
                        {
                            UserId = reply.UserId, FirmId = reply.FirmId, UserName = form.Username,
                            IsAdmin = reply.UserType == Msg_LoginReply.Types.UserType.ADMIN,
                            IsReadOnly = reply.UserType == Msg_LoginReply.Types.UserType.READONLY,
                        }.Build();
                        ProjectList = new List<ProjectInfo>(reply.ProjectInfoList);
                        UserLoggedIn = true;
                        form.StoreCredentials();
                        messenger.StartClientReceiving(uri);
                        return true;
                    }
                    Disconnect();
                    MessageBox.Show(reply == null ? "The server did not answer the login." : reply.ErrorMessage, "VEO Login");
                }
            }
            return false;
        }

        Msg_LoginReply Login(string userName, string account, string password, ClientInfo clientInfo)
        {
            var credentials = new UserCredentials.Builder
            {
                UserName = userName, AccountName = account,
                Password = Messenger.ComputeSaltedHash(password, Encoding.UTF8.GetBytes(PasswordSalt)),
                ClientVersionMajor = clientInfo.VersionMajor, ClientVersionMinor = clientInfo.VersionMinor, ClientVersionBuild = clientInfo.VersionBuild,
            };
            var login = new Msg_Login.Builder
            {
                UserCredentials = credentials.Build(),
                ClientType = new ClientType.Builder { ClientType_ = clientInfo.ClientType }.Build(),
            };
            var message = new Message.Builder { Type = MessageType.MSGLOGIN, MessageId = m6pb_cs.Guid.Convert(System.Guid.NewGuid()), MsgLogin = login.Build() };
            Message response = null;
            messenger.SendSynchronousMessage(session, message.Build(), ref response);
            return response != null && response.Type == MessageType.MSGLOGINREPLY ? response.MsgLoginReply : null;
        }

        /// <summary>The access list knows the user's e-mail address; the login reply does not.</summary>
        public void WorkaroundToSetCurrentUsersEmail(string email)
        {
            if (User == null) return;
            User.Builder b = User.ToBuilder();
            b.UserEmail = email;
            User = b.Build();
        }

        public void SendRecordTableListRequest(System.Guid projectId)
        {
            var request = new Msg_RecordTableListRequest.Builder { RequestId = NewId(), ProjectId = m6pb_cs.Guid.Convert(projectId) };
            SendMessage(new Message.Builder { Type = MessageType.MSG_T_RECORD_TABLE_LIST_REQUEST, MsgRecordTableListRequest = request.Build() });
        }

        /// <summary>After subscribing, the server tells this client when someone else publishes to the project.</summary>
        public void requestSubscribe(System.Guid projectId) => Subscribe(projectId, true);
        public void requestUnsubscribe(System.Guid projectId) => Subscribe(projectId, false);

        void Subscribe(System.Guid projectId, bool subscribe)
        {
            var request = new Msg_Subscribe.Builder { ProjectId = m6pb_cs.Guid.Convert(projectId), Subscribe = subscribe };
            SendMessage(new Message.Builder { Type = MessageType.MSG_SUBSCRIBE, MsgSubscribe = request.Build() });
        }

        public void SendQuery(System.Guid projectId, RecordQuery query, System.Guid requestId)
        {
            var request = new Msg_RecordQueryRequest.Builder { RequestId = m6pb_cs.Guid.Convert(requestId), ProjectId = m6pb_cs.Guid.Convert(projectId), RecordQuery = query };
            SendMessage(new Message.Builder { Type = MessageType.MSG_T_RECORD_QUERY_REQUEST, MsgRecordQueryRequest = request.Build() });
        }

        public void SendMessage(Message.Builder builder) => SendMessage(builder, null);

        /// <summary>
        /// Sends the message (giving it an id if it has none). The reply to it goes to onReply instead of the
        /// callback, on the dispatcher's thread. Not logged in: nothing is sent.
        /// </summary>
        public void SendMessage(Message.Builder builder, Action<Message> onReply)
        {
            if (!UserLoggedIn) return;
            if (m6pb_cs.Guid.Convert(builder.MessageId) == System.Guid.Empty) builder.MessageId = NewId();
            if (onReply != null) lock (replyActions) replyActions[m6pb_cs.Guid.Convert(builder.MessageId)] = onReply;
            messenger.SendMessage(session, builder.Build());
        }

        /// <summary>Logs out and ends the session. forcedByServer: the server already ended it; the callback is told.</summary>
        public void Stop(bool forcedByServer)
        {
            if (UserLoggedIn && !forcedByServer)
            {
                try
                {
                    Message response = null;
                    var logout = new Message.Builder { Type = MessageType.MSGLOGOUT, MessageId = NewId(), MsgLogout = Msg_Logout.DefaultInstance };
                    messenger.SendSynchronousMessage(session, logout.Build(), ref response);
                }
                catch (WebException) { }   // the server is gone: there is nothing to log out of
            }
            UserLoggedIn = false;
            Disconnect();
            if (forcedByServer) callback.UserHasBeenLoggedOut(true);
        }

        void Disconnect()
        {
            messenger.StopClient(uri, false);
            session = System.Guid.Empty;
            lock (replyActions) replyActions.Clear();
        }

        static m6pb_cs.Guid NewId() => m6pb_cs.Guid.Convert(System.Guid.NewGuid());

        /// <summary>From the receiving thread: the message is handled on the callback's dispatcher.</summary>
        public void HandleMessage(System.Guid sessionId, Message m)
        {
            if (sessionId != session) return;
            Action<Message> onReply = null;
            if (m.HasInReplyTo)
                lock (replyActions)
                {
                    System.Guid id = m6pb_cs.Guid.Convert(m.InReplyTo);
                    if (replyActions.TryGetValue(id, out onReply)) replyActions.Remove(id);
                }
            Action<Message> handle = onReply ?? Route;
            // A message still queued when the session ends (log out, stop) is dropped.
            callback.GetDispatcher().BeginInvoke((Action)(() => { if (sessionId == session) handle(m); }));
        }

        void Route(Message m)
        {
            switch (m.Type)
            {
                case MessageType.MSGRECORDQUERYRESPONSE: callback.handleRecordQueryResponse(m.MsgRecordQueryResponse); break;
                case MessageType.MSGRECORDTABLELISTRESPONSE: callback.handleRecordTableListResponse(m.MsgRecordTableListResponse); break;
                case MessageType.MSGACCESS: callback.handleAccessMessage(m.MsgAccess); break;
                case MessageType.MSGPUBLISHRESPONSE: callback.handlePublishResponse(m.MsgPublishResponse); break;
                case MessageType.MSG_PUBLISH_PROCESSED: callback.HandlePublishProcessed(m.MsgPublishProcessed); break;
                case MessageType.MSGPUBLISHNOTIFY: callback.handlePublishNotify(m.MsgPublishNotify); break;
                case MessageType.MSG_GET_RUID_RESPONSE: callback.HandleGetRuidResponse(m.MsgGetRuidResponse); break;
                case MessageType.MSGINFO: MessageBox.Show(m.MsgInfo.MessageStr, m.MsgInfo.TitleStr); break;
                case MessageType.MSGLOGOUT: if (UserLoggedIn) Stop(true); break;
            }
        }

        /// <summary>From the receiving thread: the link is lost; the add-in is told once, on its dispatcher.</summary>
        public void HandleException(System.Guid sessionId, Exception e)
        {
            if (sessionId != session || !UserLoggedIn) return;
            UserLoggedIn = false;
            callback.GetDispatcher().BeginInvoke((Action)(() => { Disconnect(); callback.ResetOnException(uri, e); }));
        }
    }
}
