// Stand-in for the VEO record server: a console program that serves the add-in's Messenger_CSharp client
// over HTTP on 127.0.0.1 (the routes are listed in stubs/VEO/Messenger/Messenger.cs), each message in the
// one m6pb_cs encoding. This file: the command line, the seed file and the HTTP side.
//   mono VeoServer.exe --port N [--seed FILE]    (port 0: any free port; the seed defaults to seed.txt beside it)
// It prints one line when it listens and stops on Ctrl-C or at the end of standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Google.ProtocolBuffers;
using Message = m6pb_cs.Message;
using RecordMetadata = m6pb_cs.RecordMetadata;

namespace VeoServer
{
    /// <summary>
    /// The seed file: one account, its users, teams and projects, one per line ('#' starts a comment):
    ///   account NAME
    ///   user NAME PASSWORD admin|readonly [EMAIL]
    ///   team NAME USER...
    ///   project GUID NAME...
    ///   table PROJECT-GUID RECORD-TYPE-NAME   (an empty table of a record class of stubs/VEO, as if another client had published it)
    /// </summary>
    sealed class Seed
    {
        public sealed class User { public string Name, Password, Email; public bool Admin; public Guid Id; }
        public sealed class Team { public string Name; public List<string> Members; }
        public sealed class Project { public Guid Id; public string Name; public readonly List<RecordMetadata> Tables = new List<RecordMetadata>(); }

        public string Account = "";
        public Guid AccountId;
        public readonly List<User> Users = new List<User>();
        public readonly List<Team> Teams = new List<Team>();
        public readonly List<Project> Projects = new List<Project>();

        public static Seed Load(string path)
        {
            var seed = new Seed();
            int lineNo = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                lineNo++;
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                string rest = w.Length > 2 ? string.Join(" ", w.Skip(2)) : "";
                if (w[0] == "account" && w.Length == 2) seed.Account = w[1];
                else if (w[0] == "user" && (w.Length == 4 || w.Length == 5) && (w[3] == "admin" || w[3] == "readonly"))
                    seed.Users.Add(new User { Name = w[1], Password = w[2], Admin = w[3] == "admin", Email = w.Length == 5 ? w[4] : "" });
                else if (w[0] == "team" && w.Length >= 3) seed.Teams.Add(new Team { Name = w[1], Members = w.Skip(2).ToList() });
                else if (w[0] == "project" && w.Length >= 3 && Guid.TryParse(w[1], out Guid id)) seed.Projects.Add(new Project { Id = id, Name = rest });
                else if (w[0] == "table" && w.Length == 3 && Guid.TryParse(w[1], out Guid projectId)
                    && seed.Projects.FirstOrDefault(p => p.Id == projectId) is Project project
                    && typeof(M6Geometry.ObjectProperties.Record).Assembly.GetType("ExcelVEOAddIn." + w[2])?.GetField("RecordMetadata")?.GetValue(null) is RecordMetadata rmd)
                    project.Tables.Add(rmd);
                else throw new FormatException(path + ":" + lineNo + ": cannot read '" + line + "'");
            }
            seed.AccountId = NameGuid("account/" + seed.Account);
            foreach (User u in seed.Users) u.Id = NameGuid(seed.Account + "/" + u.Name);
            foreach (Team t in seed.Teams)
                foreach (string m in t.Members)
                    if (seed.FindUser(m) == null) throw new FormatException(path + ": team " + t.Name + " names unknown user " + m);
            return seed;
        }

        public User FindUser(string name) => Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>A Guid that stays the same for the same name, so ids survive a restart.</summary>
        public static Guid NameGuid(string name)
        {
            using (var md5 = MD5.Create()) return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            int port = -1;
            string seedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.txt");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port)) i++;
                else if (args[i] == "--seed" && i + 1 < args.Length) seedPath = args[++i];
                else { port = -1; break; }
            }
            if (port < 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: VeoServer.exe --port N [--seed FILE]   (N = 0: any free port)");
                return 2;
            }
            var server = new Server(Seed.Load(seedPath));
            if (port == 0) port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            new Thread(() => Accept(listener, server)) { IsBackground = true }.Start();
            Console.WriteLine("VeoServer listening on http://127.0.0.1:" + port + "/ (account " + server.Seed.Account + ", "
                + server.Seed.Users.Count + " users, " + server.Seed.Projects.Count + " projects)");
            Console.Out.Flush();

            stop.WaitOne();
            server.CloseAllSessions();
            listener.Close();
            Console.WriteLine("VeoServer stopped");
            return 0;
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static void Accept(HttpListener listener, Server server)
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }   // the listener was closed
                new Thread(() => Serve(context, server)) { IsBackground = true }.Start();
            }
        }

        /// <summary>One request (a long poll may wait here for its message).</summary>
        static void Serve(HttpListenerContext context, Server server)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
                string method = request.HttpMethod, action = path.Length == 3 ? path[2] : "";
                Session session = path.Length >= 2 && path[0] == "session" ? server.FindSession(path[1]) : null;
                if (path.Length == 1 && path[0] == "session" && method == "POST")
                    Reply(response, 200, Encoding.UTF8.GetBytes(server.OpenSession().Id.ToString()));
                else if (session == null)
                    Reply(response, 404, Encoding.UTF8.GetBytes("no such session or route"));
                else if (path.Length == 2 && method == "DELETE")
                {
                    server.CloseSession(session);
                    Reply(response, 200, null);
                }
                else if (action == "call" && method == "POST")
                {
                    Message reply = server.Call(session, Message.ParseFrom(ReadBody(request)));
                    Reply(response, reply == null ? 204 : 200, reply?.ToByteArray());
                }
                else if (action == "send" && method == "POST")
                {
                    server.Send(session, Message.ParseFrom(ReadBody(request)));
                    Reply(response, 202, null);
                }
                else if (action == "receive" && method == "GET")
                {
                    int.TryParse(request.QueryString["wait"], out int wait);
                    Message next = session.Take(Math.Min(Math.Max(wait, 0), 60000));
                    Reply(response, next != null ? 200 : session.Closed ? 410 : 204, next?.ToByteArray());
                }
                else Reply(response, 404, Encoding.UTF8.GetBytes("no such route"));
            }
            catch (InvalidProtocolBufferException e) { Reply(response, 400, Encoding.UTF8.GetBytes(e.Message)); }
            catch (Exception e)
            {
                Console.Error.WriteLine("VeoServer: " + request.HttpMethod + " " + request.Url.AbsolutePath + ": " + e);
                Reply(response, 500, Encoding.UTF8.GetBytes(e.Message));
            }
        }

        static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var s = new MemoryStream()) { request.InputStream.CopyTo(s); return s.ToArray(); }
        }

        static void Reply(HttpListenerResponse response, int status, byte[] body)
        {
            try
            {
                response.StatusCode = status;
                response.ContentType = "application/x-protobuf";
                response.ContentLength64 = body?.Length ?? 0;
                if (body != null) response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception) { }   // the client went away
        }
    }
}
