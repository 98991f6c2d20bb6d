// Stand-in for the maker's Messenger_CSharp library, client side: the link between the add-in and a
// VEO server. HTTP on the server's host:port, each message in its one encoding (ToByteArray/ParseFrom):
//   POST session            -> a new session id (text)
//   POST session/{id}/call  -> the message's reply as the response body (synchronous)
//   POST session/{id}/send  -> 202; replies and notices come later through receive
//   GET  session/{id}/receive -> long poll: 200 with the next message for the session, 204 when none came in time
//   DELETE session/{id}     -> ends the session
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using m6pb_cs;

namespace Messenger_CSharp
{
    /// <summary>Receives what arrives for a session: messages, or the exception that ended the link.</summary>
    public interface MessageHandler
    {
        void HandleMessage(System.Guid sessionId, Message message);
        void HandleException(System.Guid sessionId, Exception exception);
    }

    public class LoginException : Exception
    {
        public LoginException(string message) : base(message) { }
    }

    public class Messenger
    {
        /// <summary>How long the server may hold a receive request; the client waits a little longer.</summary>
        const int PollMilliseconds = 20000, RequestTimeoutMilliseconds = PollMilliseconds + 30000;

        sealed class Client
        {
            public Uri Uri;
            public System.Guid Session;
            public Thread Receiver;
            public volatile bool Receiving;
            public volatile HttpWebRequest Poll;
        }

        readonly MessageHandler handler;
        readonly Dispatcher dispatcher;
        readonly Dictionary<Uri, Client> clients = new Dictionary<Uri, Client>();

        /// <summary>The handler's calls run on the dispatcher's thread, or on the receiving thread when it is null.</summary>
        public Messenger(MessageHandler handler, Dispatcher dispatcher)
        {
            this.handler = handler;
            this.dispatcher = dispatcher;
        }

        /// <summary>Base64 of SHA-256 over the salt followed by the password's UTF-8 bytes.</summary>
        public static string ComputeSaltedHash(string password, byte[] salt)
        {
            byte[] pw = Encoding.UTF8.GetBytes(password ?? "");
            byte[] all = new byte[salt.Length + pw.Length];
            Buffer.BlockCopy(salt, 0, all, 0, salt.Length);
            Buffer.BlockCopy(pw, 0, all, salt.Length, pw.Length);
            using (var sha = SHA256.Create()) return Convert.ToBase64String(sha.ComputeHash(all));
        }

        /// <summary>Opens a session on the server at uri (replacing an earlier one there); receives at once if asked.</summary>
        public void StartClient(Uri uri, bool startReceiving)
        {
            StopClient(uri, true);
            byte[] id = Http("POST", new Uri(uri, "session"), new byte[0], out HttpStatusCode _);
            var client = new Client { Uri = uri, Session = new System.Guid(Encoding.UTF8.GetString(id).Trim()) };
            lock (clients) clients[uri] = client;
            if (startReceiving) StartClientReceiving(uri);
        }

        public System.Guid GetRemoteSessionId(Uri uri)
        {
            lock (clients) return clients.TryGetValue(uri, out Client c) ? c.Session : System.Guid.Empty;
        }

        /// <summary>Starts the thread that long-polls the session and hands each message to the handler.</summary>
        public void StartClientReceiving(Uri uri)
        {
            Client c = Find(uri);
            if (c.Receiving) return;
            c.Receiving = true;
            c.Receiver = new Thread(() => Receive(c)) { IsBackground = true, Name = "Messenger receive " + uri };
            c.Receiver.Start();
        }

        /// <summary>Stops receiving and ends the session on the server (a server that is gone is not an error here).</summary>
        public void StopClient(Uri uri, bool waitForReceiver)
        {
            Client c;
            lock (clients) { if (!clients.TryGetValue(uri, out c)) return; clients.Remove(uri); }
            c.Receiving = false;
            try { Http("DELETE", SessionUri(c, ""), null, out HttpStatusCode _); } catch (WebException) { }
            c.Poll?.Abort();
            if (waitForReceiver && c.Receiver != null && c.Receiver != Thread.CurrentThread) c.Receiver.Join(5000);
        }

        /// <summary>Sends without waiting for a reply; a failure ends the link and goes to the handler.</summary>
        public void SendMessage(System.Guid session, Message message)
        {
            Client c = Find(session);
            try { Http("POST", SessionUri(c, "/send"), message.ToByteArray(), out HttpStatusCode _); }
            catch (Exception e) when (e is WebException || e is IOException)
            {
                c.Receiving = false;
                Deliver(() => handler.HandleException(session, e));
            }
        }

        /// <summary>Sends and waits for the server's reply to this message (null if it had none). Throws WebException.</summary>
        public void SendSynchronousMessage(System.Guid session, Message message, ref Message response)
        {
            byte[] body = Http("POST", SessionUri(Find(session), "/call"), message.ToByteArray(), out HttpStatusCode status);
            response = status == HttpStatusCode.OK ? Message.ParseFrom(body) : null;
        }

        void Receive(Client c)
        {
            while (c.Receiving)
            {
                try
                {
                    byte[] body = Http("GET", SessionUri(c, "/receive?wait=" + PollMilliseconds), null, out HttpStatusCode status, r => c.Poll = r);
                    if (status == HttpStatusCode.OK && c.Receiving)
                    {
                        Message m = Message.ParseFrom(body);
                        Deliver(() => handler.HandleMessage(c.Session, m));
                    }
                }
                catch (Exception e)
                {
                    if (!c.Receiving) return;
                    c.Receiving = false;
                    Deliver(() => handler.HandleException(c.Session, e));
                }
            }
        }

        void Deliver(Action call)
        {
            if (dispatcher == null) call();
            else dispatcher.BeginInvoke(call);
        }

        Client Find(Uri uri)
        {
            lock (clients)
                if (clients.TryGetValue(uri, out Client c)) return c;
            throw new InvalidOperationException("no client started for " + uri);
        }

        Client Find(System.Guid session)
        {
            lock (clients)
                foreach (Client c in clients.Values)
                    if (c.Session == session) return c;
            throw new InvalidOperationException("no session " + session);
        }

        static Uri SessionUri(Client c, string rest) => new Uri(c.Uri, "session/" + c.Session + rest);

        /// <summary>One HTTP exchange, straight to the server (no proxy); returns the response body.</summary>
        static byte[] Http(string method, Uri uri, byte[] body, out HttpStatusCode status, Action<HttpWebRequest> started = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Proxy = null;
            request.Timeout = request.ReadWriteTimeout = RequestTimeoutMilliseconds;
            request.ServicePoint.ConnectionLimit = 64;
            started?.Invoke(request);
            if (body != null)
            {
                request.ContentType = "application/x-protobuf";
                request.ContentLength = body.Length;
                using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var result = new MemoryStream())
            {
                status = response.StatusCode;
                response.GetResponseStream().CopyTo(result);
                return result.ToArray();
            }
        }
    }
}
