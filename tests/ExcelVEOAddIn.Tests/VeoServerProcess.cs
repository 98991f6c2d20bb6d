using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace ExcelVEOAddIn.Tests
{
    /// <summary>
    /// Runs the VEO server stand-in (VeoServer.exe, built beside the tests) with mono on a free loopback
    /// port, from a seed written for the test, and stops it at the end.
    /// </summary>
    public sealed class VeoServerProcess : IDisposable
    {
        public const string Account = "testfirm", Admin = "superuser", AdminPassword = "superuser-secret", Viewer = "bob", ViewerPassword = "bob-secret";
        public const string Team = "Commissioning", TowerName = "Test Tower", CampusName = "Test Campus";

        const string Seed = "account " + Account + "\n"
            + "user " + Admin + " " + AdminPassword + " admin superuser@testfirm.example\n"
            + "user " + Viewer + " " + ViewerPassword + " readonly\n"
            + "team " + Team + " " + Admin + " " + Viewer + "\n"
            + "project 0d1c6a52-5d0e-4d9b-8f31-6c3e2b9a7f10 " + TowerName + "\n"
            + "project 5e2a9c11-7b44-4c1f-a0d2-93f6e8b1c4d7 " + CampusName + "\n";

        readonly Process process;
        readonly string seedPath = Path.GetTempFileName();
        readonly StringBuilder log = new StringBuilder();

        /// <summary>"127.0.0.1:port", as the add-in's server setting holds it.</summary>
        public string HostAndPort { get; }

        public VeoServerProcess()
        {
            File.WriteAllText(seedPath, Seed);
            string dir = Path.GetDirectoryName(new Uri(typeof(VeoServerProcess).Assembly.CodeBase).LocalPath);
            process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "VeoServer.exe") + "\" --port 0 --seed \"" + seedPath + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            });
            var listening = new TaskCompletionSource<string>();
            process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); if (e.Data != null) listening.TrySetResult(e.Data); else listening.TrySetResult(""); };
            process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Match m = listening.Task.Wait(30000) ? Regex.Match(listening.Task.Result, @"listening on http://(127\.0\.0\.1:\d+)/") : Match.Empty;
            if (!m.Success) { Dispose(); throw new InvalidOperationException("VeoServer did not start:\n" + Log); }
            HostAndPort = m.Groups[1].Value;
        }

        public string Log { get { lock (log) return log.ToString(); } }

        /// <summary>Ends standard input, which stops the server; kills it if it does not stop.</summary>
        public void Dispose()
        {
            try
            {
                process.StandardInput.Close();
                if (!process.WaitForExit(10000)) process.Kill();
            }
            catch (InvalidOperationException) { }
            File.Delete(seedPath);
        }
    }

    /// <summary>
    /// Answers the modal dialogs that open while it is in use, in order, as a user would: each answer gets
    /// the newly shown dialog (it runs when the dialog's message loop goes idle).
    /// </summary>
    public sealed class DialogAnswers : IDisposable
    {
        readonly Queue<Action<Form>> answers;
        readonly HashSet<Form> answered = new HashSet<Form>();

        public DialogAnswers(params Action<Form>[] answers)
        {
            this.answers = new Queue<Action<Form>>(answers);
            Application.Idle += OnIdle;
        }

        public int Unused => answers.Count;

        void OnIdle(object sender, EventArgs e)
        {
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !answered.Contains(f));
            if (dialog == null || answers.Count == 0) return;
            answered.Add(dialog);
            answers.Dequeue()(dialog);
        }

        public void Dispose() => Application.Idle -= OnIdle;

        public static Action<Form> LogIn(string user, string account, string password) => form =>
        {
            var login = Assert.IsType<SharedUI_CSharp.LoginForm>(form);
            login.Username = user;
            login.Account = account;
            login.Password = password;
            login.DialogResult = DialogResult.OK;
        };

        /// <summary>
        /// Closes a message box, keeping its texts: the caption, its controls' texts and the text fields of its
        /// own class (Mono's message box paints its message from one).
        /// </summary>
        public static Action<Form> Close(List<string> texts) => form =>
        {
            IEnumerable<string> painted = form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(form));
            texts.Add(string.Join("\n", new[] { form.Text }.Concat(form.Controls.Cast<Control>().SelectMany(All).Select(c => c.Text)).Concat(painted)
                .Where(t => !string.IsNullOrEmpty(t))));
            form.DialogResult = DialogResult.OK;
            form.Close();
        };

        static IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));
    }
}
