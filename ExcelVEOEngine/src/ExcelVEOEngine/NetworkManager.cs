/*
 * Connects the Excel engine to a remote server through a Messenger, performs the login handshake,
 * forwards server messages to a VEOMessageHandler and logs out on shutdown. AuthenticateUser must
 * succeed before SendMessage is useful, because it starts the client, obtains rmSessionId and runs
 * Login, which may move rmUri to a redirect address. Incoming messages and connection exceptions
 * arrive on the messenger thread and are posted through handler.Dispatcher so that handleMessage
 * and handleException run on the UI thread. The methods share rmUri, rmSessionId, userLoggedIn and
 * exceptionHandled, and Stop relies on the first three to decide whether to send a logout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Net;

using log4net;

using Messenger_CSharp;
using m6pb_cs;

using std = global::System.Collections.Generic;
using Message = m6pb_cs.Message;
using Guid = System.Guid;
namespace ExcelVEOEngine
{
    class NetworkManager : MessageHandler
    {
        /// <summary>
        /// Receives the decoded server messages and exception notices, and supplies the Dispatcher
        /// used to reach the UI thread.
        /// </summary>
        private VEOMessageHandler handler;
        private Messenger_CSharp.Messenger messenger;
        /// <summary>
        /// Stays Guid.Empty until a client is started, and Stop uses that value to tell that no
        /// connection was made.
        /// </summary>
        private Guid rmSessionId;

        public Uri rmUri;   // made public so it can be read in Globals.cs
        private int rmPort;

        private User user;
        private string account;
        private bool userLoggedIn;
        List<ProjectInfo> projectList = new List<ProjectInfo>();
        /// <summary>
        /// Set once a connection loss has been reported on the UI thread, and cleared at the start
        /// of each AuthenticateUser, so each login session reports at most one loss through this
        /// path.
        /// </summary>
        bool exceptionHandled;
        private string _hostname = "rm-1dev.example";
        internal string Hostname
        {
            get
            {
                return _hostname;
            }
            set
            {
                _hostname = value;
                if (_hostname.IndexOf(':') > 0)
                {
                    var host = _hostname.Substring(0, _hostname.IndexOf(':'));
                    var port = _hostname.Substring(_hostname.IndexOf(':') + 1);
                    var portnum = Convert.ToInt32(port);
                    rmUri = new UriBuilder("http", host, portnum).Uri;
                }
                else
                {
                    rmUri = new UriBuilder("http", _hostname, rmPort).Uri;
                }
            }
        }
        
        public NetworkManager(VEOMessageHandler h)
        {
            this.handler = h;
            this.userLoggedIn = false;
            this.messenger = new Messenger(this, null); // probably OK to make the handle message directly go to the Excel plug-in
            // rmPort must be set before rmUri is built, because the URI takes its port from it;
            // reading Hostname here uses the field default and does not run the setter.
            this.rmPort = 80;
            this.rmUri = new UriBuilder("http", this.Hostname, this.rmPort).Uri;
            this.rmSessionId = System.Guid.Empty;
        }

        public User User { get { return user; } }
        public string Account { get { return account; } }
        public bool UserLoggedIn { get { return userLoggedIn; } }

        public std.List<ProjectInfo> ProjectList { get { return projectList; } }

        public void SendMessage(m6pb_cs.Message.Builder mb)
        {
            // Sends on whatever rmSessionId is current, so before AuthenticateUser this is the
            // empty session.
            messenger.SendMessage(rmSessionId, mb.Build());
        }

        public void HandleMessage(Guid sessionId, m6pb_cs.Message m)
        {
            // Implements Messenger_CSharp.MessageHandler.HandleMessage); delegate call from the messenger thread to the UI thread by the dispatcher.               
            handler.Dispatcher.BeginInvoke(new handleMessageOnUIThreadDelegate(handleMessage), new Object[] { m });
        }

        private delegate void handleMessageOnUIThreadDelegate(m6pb_cs.Message m);
        private void handleMessage(m6pb_cs.Message m)
        {
            // Only info, record-table-list, record-query, publish-notify and publish-response
            // messages go further; every other type ends here without effect.
            switch (m.Type)
            {
                case Message.Types.MessageType.MSGINFO:
                    Msg_Info mi = m.MsgInfo;
                    handleMsgInfo(mi);
                    break;
                case Message.Types.MessageType.MSGDIAGNOSTIC:
                    Msg_Diagnostic md = m.MsgDiagnostic;
                    break;
                case Message.Types.MessageType.MSGACK:
                    Msg_Ack ma = m.MsgAck;
                    break;
                default:
                    break;
                case Message.Types.MessageType.MSGRECORDTABLELISTRESPONSE:
                    m6pb_cs.Msg_RecordTableListResponse rtlr = m.MsgRecordTableListResponse;
                    handler.HandleRecordTableListResponse(rtlr);
                    break;
                case Message.Types.MessageType.MSGRECORDQUERYRESPONSE:
                    m6pb_cs.Msg_RecordQueryResponse rqr = m.MsgRecordQueryResponse;
                    handler.HandleRecordQueryResponse(rqr);
                    break;
                case Message.Types.MessageType.MSGACCESS:
                    m6pb_cs.Msg_Access mAcc = m.MsgAccess;
                    break;
                case Message.Types.MessageType.MSGTRANSFER:
                    Msg_Transfer msg_xfer = m.MsgTransfer;
                    break;
                case Message.Types.MessageType.MSGPUBLISHNOTIFY:
                    m6pb_cs.Msg_PublishNotify pn = m.MsgPublishNotify;
                    handler.HandlePublishNotify(pn);
                    break;
                case Message.Types.MessageType.MSGPUBLISHRESPONSE:
                    m6pb_cs.Msg_PublishResponse msg_pr = m.MsgPublishResponse;
                    handler.HandlePublishResponse(msg_pr);
                    break;
            }
        }

        private delegate void handleExceptionOnUIThreadDelegate(Guid sessionId, Exception e);
        private object exceptionLock = new object();
        public void HandleException(Guid sessionId, Exception e)
        {
            // The lock serialises exception reports from the messenger thread; the login flag is
            // cleared immediately so callers see the lost connection even before the UI-thread
            // handler runs.
            lock (exceptionLock)
            {
                if (userLoggedIn)
                {
                    userLoggedIn = false;
                }
                if (!exceptionHandled)
                {
                    handler.Dispatcher.BeginInvoke(new handleExceptionOnUIThreadDelegate(handleException), new Object[] { sessionId, e });
                }   
            }
        }

        private void handleException(Guid sessionId, Exception e)
        {
            // Runs on the UI thread: stops the client, shows the error with its stack trace, then
            // lets the handler react, and only afterwards sets exceptionHandled.
            messenger.StopClient(rmUri, false);
            MessageBox.Show(String.Concat("Lost connection to ", rmUri, ":\n", e.Message, "\n", e.StackTrace));
            userLoggedIn = false;
            handler.HandleException();

            exceptionHandled = true;
        }

        /// <summary>
        /// One logger shared by all instances, named after NetworkManager through reflection.
        /// </summary>
        private static readonly log4net.ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region client
        public bool AuthenticateUser()
        {
            // Clearing this flag lets a connection loss after this login be reported again.
            exceptionHandled = false;
            SharedUI_CSharp.LoginForm f = new SharedUI_CSharp.LoginForm();

            int r = 0;
            // r counts only failed logins: failures at r = 0, 1 and 2 bring it to 3 and end the
            // loop. A dialog result other than OK or Cancel shows the form again without counting.
            while (r < 3)
            {
                DialogResult d = f.ShowDialog();
                if (d == DialogResult.OK)
                {
                    try
                    {
                        // The client is started and a session obtained on every OK attempt, before
                        // credentials are checked; a WebException here ends the whole attempt
                        // rather than counting as a failed try.
                        messenger.StartClient(rmUri, false);
                        rmSessionId = messenger.GetRemoteSessionId(rmUri);
                    }
                    catch (WebException e)
                    {
                        MessageBox.Show("WebException occured on trying to connect to " + Hostname + ":\n" +
                            e.Message);
                        logger.Error("WebException on trying to connect. Aborting...");
                        this.userLoggedIn = false;
                        return false;
                    }

                    string errorStr = String.Empty;
                    bool res = Login(f.Username, f.Account, f.Password);
                    if (res)
                    {
                        this.account = f.Account;
                        this.userLoggedIn = true;
                        // Credentials are stored only after the server accepted them.
                        f.StoreCredentials();
                        return (res);
                    }
                    else
                    {
                        this.userLoggedIn = false;
                        logger.Error(String.Concat("Login failed ", r, " with error: ", errorStr));
                        r++;
                    }
                }
                else if (d == DialogResult.Cancel)
                {
                    logger.Error("User cancelled login form");
                    this.userLoggedIn = false;
                    return false;
                }
            }
            logger.Error("Login failed three times in a row. Aborting...");
            this.userLoggedIn = false;
            return false;
        }

        public bool Login(string username, string account, string password)
        {
            // Cleared first so the User property is null whenever this login fails.
            this.user = null;
            UserCredentials.Builder b = UserCredentials.CreateBuilder();
            b.UserName = username;
            b.AccountName = account;
            // Only the salted hash of the password is put into the credentials.
            String saltedHash = Messenger.ComputeSaltedHash(password, Encoding.UTF8.GetBytes("Bonneville"));
            b.Password = saltedHash;

            // need to avoid using BaseReferenceIdentificationObject.GetVersionString() because of project dependencies
            string verStr = VeoGeneral.VeoUtil.ReadRegistryKeyHKCU("Software\\MITAREL\\VEO Excel 2013 Plugin", "Version");

            if (string.IsNullOrEmpty(verStr))
            {
                // Used only when the first registry key gives null or an empty string.
                verStr = VeoGeneral.VeoUtil.ReadRegistryKeyHKCU("Software\\MITAREL\\Wow6432Node\\VEO Excel 2013 Plugin", "Version");
            }
            
            int[] ver;
            try
            {
                // A version such as "2.3.45" yields major 2, minor 3, build 45. A null string,
                // fewer than three parts or a non-numeric part throws, and the catch then reports
                // version 1.10.0.
                ver = VeoGeneral.VeoUtil.ParseStringArrayToIntArray(verStr.Split(new char[] { '.' }));
                b.ClientVersionMajor = ver[0];
                b.ClientVersionMinor = ver[1];
                b.ClientVersionBuild = ver[2];
            }
            catch(Exception)
            {
                b.ClientVersionMajor = 1;
                b.ClientVersionMinor = 10;
                b.ClientVersionBuild = 0;
            }
           
            UserCredentials uc = b.Build();
            return Login(uc);
        }

        public bool Login(UserCredentials userCredentials)
        {    
            // Login is the descriptive name, but a better choice would be RMHandshake.
            // After the TCP connection is established, the client needs to send this Login message to let the RM know
            // the type of client (Web, Windows thick client etc.) and version of client to help handle version incompatibilities
            // properly.

            Msg_Login.Builder builderLogin = Msg_Login.CreateBuilder();
              
            builderLogin.UserCredentials = userCredentials;

            ClientType.Builder b = global::m6pb_cs.ClientType.CreateBuilder();
            b.SetClientType_(ClientType.Types.ClientTypeEnum.EXCEL);        // set to the enum for Excel
            
            builderLogin.ClientType = b.Build();

            m6pb_cs.Message.Builder resultMsg = m6pb_cs.Message.CreateBuilder();
            resultMsg.Type = Message.Types.MessageType.MSGLOGIN;
            resultMsg.MessageId = m6pb_cs.Guid.Convert(global::System.Guid.Empty);              // anyone with an empty GUID has permission to send a login message
            resultMsg.MsgLogin = builderLogin.Build();

            global::m6pb_cs.Message response = null;
            // Blocks until the reply arrives; a null reply or one of another type is treated as a
            // failed login without any message to the user.
            messenger.SendSynchronousMessage(rmSessionId, resultMsg.Build(), ref response);
            if (response != null && response.Type == Message.Types.MessageType.MSGLOGINREPLY)    // if a response came back from Login
            {
                Msg_LoginReply lr = response.MsgLoginReply;

                if (lr.Success == true)                  // login succesful
                {
                    String redirectUrl = lr.HasRedirectUrl ? lr.RedirectUrl : null;
                    // A non-empty redirect makes the client stop, switch rmUri to the new address,
                    // start there with a new session id and repeat the handshake with the same
                    // credentials; this repeats for as long as servers keep redirecting.
                    if (redirectUrl != null && !redirectUrl.Equals(""))
                    {
                        messenger.StopClient(rmUri, false);
                        this.rmUri = new Uri(redirectUrl);
                        messenger.StartClient(rmUri, false);
                        rmSessionId = messenger.GetRemoteSessionId(rmUri);
                        return (Login(userCredentials));
                    }
                    else
                    {
                        // Called only on the success path that has no redirect, after the
                        // handshake has completed.
                        messenger.StartClientReceiving(rmUri);

                        User.Builder userBuilder = User.CreateBuilder();
                        userBuilder.UserId = lr.UserId;
                        userBuilder.FirmId = lr.FirmId;
                        // ADMIN sets IsAdmin and READONLY sets IsReadOnly; any other user type
                        // leaves both unset.
                        if (lr.UserType == Msg_LoginReply.Types.UserType.ADMIN)
                        {
                            userBuilder.IsAdmin = true;
                        }
                        else if (lr.UserType == Msg_LoginReply.Types.UserType.READONLY)
                        {
                            userBuilder.IsReadOnly = true;
                        }
                        userBuilder.UserName = userCredentials.UserName;

                        this.user = userBuilder.Build();
                        // Copies the reply's project list into a new list, replacing the previous
                        // one.
                        this.projectList = new List<m6pb_cs.ProjectInfo>(lr.ProjectInfoList);

                        if (lr.HasAccountInfoHtml)
                        {
                            SharedUI_CSharp.HTMLMessageBox.Show(lr.AccountInfoHtml, "Login Information");
                        }

                        return true;
                    }
                }
                else
                {
                    // HTML account information is preferred; the plain error message is shown only
                    // when no HTML is present, and with neither the login fails silently.
                    if (lr.HasAccountInfoHtml)
                    {
                        SharedUI_CSharp.HTMLMessageBox.Show(lr.AccountInfoHtml, "Login Failed");
                    }                    
                    else if (lr.HasErrorMessage)
                    {
                        MessageBox.Show(lr.ErrorMessage);
                    }
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public void Stop()
        {
            // With no session ever obtained, neither a logout is sent nor the client stopped.
            if (Guid.Empty.Equals(rmSessionId))
                return;                                     // we weren't logged in anyway, so don't bother sending a logout message to the RM
            if (userLoggedIn)                               // if not connected don't send a logout message
            {
                global::m6pb_cs.Msg_Logout.Builder mb = m6pb_cs.Msg_Logout.CreateBuilder();
                m6pb_cs.Message.Builder resultMsg = m6pb_cs.Message.CreateBuilder();
                resultMsg.Type = Message.Types.MessageType.MSGLOGOUT;
                resultMsg.MessageId = m6pb_cs.Guid.Convert(System.Guid.NewGuid());
                resultMsg.MsgLogout = mb.Build();
                Message response = null;
                // The logout reply is waited for but not examined.
                messenger.SendSynchronousMessage(rmSessionId, resultMsg.Build(), ref response);
            }
            if (messenger != null)
            {
                try
                {
                    messenger.StopClient(rmUri, false);
                }
                catch (WebException e)
                {
                    MessageBox.Show("WebException occured on trying to disconnect from " + Hostname + ":\n" +
                        e.Message + "\nYour server connection may be lost. Please try another server.");
                }
                finally
                {
                    // Runs even when stopping throws, so the manager always ends up logged out.
                    userLoggedIn = false;
                }
            }
        }

        private void handleMsgInfo(Msg_Info mi)
        {
            MessageBox.Show(mi.MessageStr, mi.TitleStr);
        }

        internal void ResetOnServerChange()
        {
            // Only clears the login flag; the client, rmUri and rmSessionId are left as they were.
            this.userLoggedIn = false;
        }
        #endregion
    }
}
