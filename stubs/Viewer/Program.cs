// Stand-in for the local 3D viewer (another program, a renderer) that the add-in drives over HTTP through
// M6Geometry.Utility.ExternalRequestHelper: a console program on 127.0.0.1 and localhost holding a scene of
// objects (id, tags) read from a scene file, a current selection, the last visual report's colours and the
// alarms, answering the requests listed at the top of stubs/VEO/M6Geometry/Utility.cs in that plain format.
//   mono Viewer.exe --port N [--scene FILE]    (port 0: any free port; the scene defaults to scene.txt beside it)
// It prints one line when it listens and one line for each request it answers. Its standard input stands in
// for the user's clicks in the viewer: "select [ID...]" sets the selection (no id: none), "show" prints the
// scene. It stops on Ctrl-C or at the end of standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Viewer
{
    sealed class SceneObject
    {
        public Guid Id;
        public readonly Dictionary<string, string> Tags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Color = "", Alarm = "";
        public bool Has(string name, string value) => Tags.TryGetValue(name, out string v) && v == value;
        public override string ToString() => Id + (Color.Length > 0 ? " colour " + Color : "") + (Alarm.Length > 0 ? " ALARM " + Alarm : "")
            + string.Concat(Tags.Select(t => "\n    " + t.Key + " = " + t.Value));
    }

    /// <summary>The scene and the selection; every request and input line is answered from them under one lock.</summary>
    sealed class Scene
    {
        readonly List<SceneObject> objects = new List<SceneObject>();
        List<SceneObject> selection = new List<SceneObject>();
        string report = "";

        /// <summary>One object a line: "GUID&lt;TAB&gt;NAME=VALUE&lt;TAB&gt;..."; '#' starts a comment line.</summary>
        public static Scene Load(string path)
        {
            var scene = new Scene();
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                string[] cells = line.Split('\t');
                var o = new SceneObject { Id = Guid.Parse(cells[0]) };
                foreach (string tag in cells.Skip(1).Where(c => c.Contains("=")))
                    o.Tags[tag.Substring(0, tag.IndexOf('=')).Trim()] = tag.Substring(tag.IndexOf('=') + 1).Trim();
                scene.objects.Add(o);
            }
            return scene;
        }

        static KeyValuePair<string, string> Tag(string line)
        {
            int tab = line.IndexOf('\t');
            return tab < 0 ? new KeyValuePair<string, string>(line, "") : new KeyValuePair<string, string>(line.Substring(0, tab), line.Substring(tab + 1));
        }

        List<SceneObject> WithTag(KeyValuePair<string, string> tag) => objects.Where(o => o.Has(tag.Key, tag.Value)).ToList();

        List<SceneObject> WithIds(IEnumerable<string> ids)
        {
            var wanted = new HashSet<Guid>(ids.Select(s => Guid.TryParse(s.Trim(), out Guid g) ? g : Guid.Empty));
            return objects.Where(o => wanted.Contains(o.Id)).ToList();
        }

        static string Count(int n) => n + (n == 1 ? " OBJECT" : " OBJECTS");

        /// <summary>A request: its status and reply body, computed from the scene.</summary>
        public KeyValuePair<int, string> Answer(string command, Func<string, string> query, List<string> items)
        {
            lock (this)
            {
                List<SceneObject> found;
                KeyValuePair<string, string> tag = Tag(items.FirstOrDefault() ?? "");
                string frame = query("autoFrame") == "true" ? " (FRAMED)" : "";
                switch (command)
                {
                    case "selectTag":
                        if ((found = WithTag(tag)).Count == 0) return Fail(404, "TAG NOT FOUND: " + tag.Key + "=" + tag.Value);
                        selection = found;
                        return Ok("SELECTED " + Count(found.Count) + frame);
                    case "selectVeoIdList":
                        if ((found = WithIds(items)).Count == 0) return Fail(404, "OBJECTS NOT FOUND");
                        selection = found;
                        return Ok("SELECTED " + Count(found.Count) + frame);
                    case "tagSelected":
                        if (selection.Count == 0) return Fail(409, "NO OBJECTS SELECTED");
                        foreach (SceneObject o in selection) foreach (string item in items) o.Tags[Tag(item).Key] = Tag(item).Value;
                        return Ok("TAGGED " + Count(selection.Count) + " WITH " + items.Count + " TAG(S)");
                    case "batchAutoTag":
                        if ((found = WithTag(tag)).Count == 0) return Fail(404, "UNIQUE ID TAG NOT FOUND:" + tag.Value);
                        foreach (SceneObject o in found) foreach (string item in items.Skip(1)) o.Tags[Tag(item).Key] = Tag(item).Value;
                        return Ok("TAGGED " + Count(found.Count) + " WITH " + tag.Key + "=" + tag.Value + frame);
                    case "numObjectsForTag":
                        if (!objects.Any(o => o.Tags.ContainsKey(tag.Key))) return Fail(404, "TAG NOT FOUND: " + tag.Key);
                        return Ok("NUM TAGS: " + WithTag(tag).Count);
                    case "getSelectedTags":
                        return Ok(selection.Count == 0 ? "NO OBJECTS SELECTED" : string.Join("\n", selection.SelectMany(o => o.Tags).Select(t => t.Key + "\t" + t.Value).Distinct()));
                    case "getSelectedVeoId":
                        return Ok(selection.Count == 0 ? "NO OBJECTS SELECTED" : string.Join("\n", selection.Select(o => o.Id)));
                    case "applyVisualReport":
                        string idTag = query("idColumn");
                        var coloured = new List<string>();
                        foreach (SceneObject o in objects) o.Color = "";
                        foreach (KeyValuePair<string, string> colorId in items.Select(Tag))
                            foreach (SceneObject o in objects.Where(o => o.Has(idTag, colorId.Value)))
                                coloured.Add(colorId.Value + " " + (o.Color = colorId.Key));
                        if (coloured.Count == 0) return Fail(404, "NO OBJECTS FOR " + idTag);
                        report = query("reportName");
                        return Ok("VISUAL REPORT '" + report + "' BY " + idTag + ": " + string.Join(", ", coloured));
                    case "alarm":
                        if ((found = WithIds(new[] { query("veoId") })).Count == 0) return Fail(404, "OBJECT NOT FOUND: " + query("veoId"));
                        found[0].Alarm = string.Join("; ", items);
                        return Ok("ALARM ON " + found[0].Id + ": " + found[0].Alarm);
                    case "alarmReturnToNormal":
                        found = WithIds(items).Where(o => o.Alarm.Length > 0).ToList();
                        foreach (SceneObject o in found) o.Alarm = "";
                        return Ok("RETURNED " + Count(found.Count) + " TO NORMAL");
                    default:
                        return Fail(404, "UNKNOWN REQUEST: " + command);
                }
            }
        }

        static KeyValuePair<int, string> Ok(string body) => new KeyValuePair<int, string>(200, body);
        static KeyValuePair<int, string> Fail(int status, string body) => new KeyValuePair<int, string>(status, body);

        /// <summary>A line of standard input: a click in the viewer ("select ID...") or "show".</summary>
        public string Input(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            lock (this)
            {
                if (words.Length > 0 && words[0] == "select")
                {
                    selection = WithIds(words.Skip(1));
                    return "selection: " + Count(selection.Count) + string.Concat(selection.Select(o => " " + o.Id));
                }
                if (words.Length == 1 && words[0] == "show")
                    return "report '" + report + "'\n" + string.Join("\n", objects.Select(o => (selection.Contains(o) ? "* " : "  ") + o));
                return words.Length == 0 ? "" : "input: 'select [ID...]' or 'show'";
            }
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            int port = -1;
            string scenePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scene.txt");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port)) i++;
                else if (args[i] == "--scene" && i + 1 < args.Length) scenePath = args[++i];
                else { port = -1; break; }
            }
            if (port < 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: Viewer.exe --port N [--scene FILE]   (N = 0: any free port)");
                return 2;
            }
            Scene scene = Scene.Load(scenePath);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() =>
            {
                for (string line; (line = Console.In.ReadLine()) != null;) Print(scene.Input(line));
                stop.Set();
            }) { IsBackground = true }.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }   // the listener was closed
                    new Thread(() => Serve(context, scene)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            Print("Viewer listening on http://127.0.0.1:" + port + "/");

            stop.WaitOne();
            listener.Close();
            Print("Viewer stopped");
            return 0;
        }

        static void Print(string text)
        {
            if (text.Length == 0) return;
            lock (typeof(Program)) { Console.WriteLine(text); Console.Out.Flush(); }
        }

        /// <summary>One request: GET (no items) or POST (UTF-8 lines) to /command?clientId=...; the reply is UTF-8 text.</summary>
        static void Serve(HttpListenerContext context, Scene scene)
        {
            HttpListenerRequest request = context.Request;
            string command = request.Url.AbsolutePath.Trim('/');
            var items = new List<string>();
            if (request.HasEntityBody)
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    items.AddRange(reader.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0));
            KeyValuePair<int, string> answer = scene.Answer(command, name => request.QueryString[name] ?? "", items);
            Print(command + " " + answer.Key + " " + answer.Value.Replace("\n", " | "));
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(answer.Value);
                context.Response.StatusCode = answer.Key;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception) { }   // the client went away
        }
    }
}
