// Stand-in for the maker's SharedUI_CSharp library: the small WinForms dialogs the add-in shows
// (login, project selection, message box with a "don't show again" box, cache directory chooser,
// HTML message box). Real dialogs; a test answers them like a user through the open form.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using M6Geometry.Persistence;

namespace SharedUI_CSharp
{
    /// <summary>A dialog laid out top to bottom with a row of buttons at the bottom.</summary>
    public class SimpleDialog : Form
    {
        protected readonly FlowLayoutPanel body = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true, Padding = new Padding(8) };
        protected readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };

        public SimpleDialog(string title)
        {
            Text = title; StartPosition = FormStartPosition.CenterParent; Size = new Size(420, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog; MinimizeBox = MaximizeBox = false;
            Controls.Add(body); Controls.Add(buttons);
        }

        protected Button AddButton(string text, DialogResult result)
        {
            var b = new Button { Text = text, DialogResult = result, AutoSize = true };
            buttons.Controls.Add(b);
            if (result == DialogResult.OK || result == DialogResult.Yes) AcceptButton = AcceptButton ?? b;
            if (result == DialogResult.Cancel) CancelButton = b;
            return b;
        }

        protected TextBox AddField(string label, bool password = false)
        {
            body.Controls.Add(new Label { Text = label, AutoSize = true });
            var t = new TextBox { Width = 360, UseSystemPasswordChar = password };
            body.Controls.Add(t);
            return t;
        }
    }

    public class LoginForm : SimpleDialog
    {
        const string RegistryKeyName = "Software\\VEO\\Excel Plugin\\Login";
        readonly TextBox textUser, textAccount, textPassword;
        readonly PersistenceManager pm;

        public LoginForm() : base("VEO Login")
        {
            textUser = AddField("User name"); textAccount = AddField("Account"); textPassword = AddField("Password", true);
            AddButton("Cancel", DialogResult.Cancel); AddButton("Log in", DialogResult.OK);
            textUser.Text = VeoGeneral.VeoUtil.ReadRegistryKeyHKCU(RegistryKeyName, "User") ?? "";
            textAccount.Text = VeoGeneral.VeoUtil.ReadRegistryKeyHKCU(RegistryKeyName, "Account") ?? "";
        }

        /// <summary>Logs in against a local persistence manager instead of the server.</summary>
        public LoginForm(PersistenceManager pm) : this() { this.pm = pm; }

        public string Username { get { return textUser.Text.Trim(); } set { textUser.Text = value; } }
        public string Account { get { return textAccount.Text.Trim(); } set { textAccount.Text = value; } }
        public string Password { get { return textPassword.Text; } set { textPassword.Text = value; } }

        /// <summary>The local user the entered name belongs to, once the dialog was confirmed; else null.</summary>
        public User User
        {
            get
            {
                if (pm == null || DialogResult != DialogResult.OK || Username.Length == 0) return null;
                var user = new User();
                user.FromProtoBuf(m6pb_cs.User.CreateBuilder().SetUserName(Username).SetUserId(m6pb_cs.Guid.Convert(Guid.NewGuid())).Build());
                return user;
            }
        }

        /// <summary>Remembers user and account (never the password) for the next login.</summary>
        public void StoreCredentials()
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RegistryKeyName))
            {
                k.SetValue("User", Username);
                k.SetValue("Account", Account);
            }
        }
    }

    public class ProjectSelectionDialog : SimpleDialog
    {
        readonly ListBox list = new ListBox { Width = 380, Height = 150 };
        List<m6pb_cs.ProjectInfo> projects = new List<m6pb_cs.ProjectInfo>();

        public ProjectSelectionDialog(bool hideCancelButton = false) : base("Select a VEO Project")
        {
            body.Controls.Add(list);
            if (!hideCancelButton) AddButton("Cancel", DialogResult.Cancel);
            AddButton("OK", DialogResult.OK);
            list.DoubleClick += (s, e) => { if (list.SelectedIndex >= 0) { DialogResult = DialogResult.OK; } };
        }

        public void PopulateProjectList(List<m6pb_cs.ProjectInfo> projectList)
        {
            projects = new List<m6pb_cs.ProjectInfo>(projectList ?? new List<m6pb_cs.ProjectInfo>());
            list.Items.Clear();
            foreach (var p in projects) list.Items.Add(p.ProjectName);
            if (projects.Count > 0) list.SelectedIndex = 0;
        }

        public m6pb_cs.ProjectInfo GetSelectedProject()
        {
            return list.SelectedIndex >= 0 ? projects[list.SelectedIndex] : null;
        }

        /// <summary>Selects the project with this name, as a click in the list would.</summary>
        public void SelectProject(string name) { list.SelectedIndex = projects.FindIndex(p => p.ProjectName == name); }
    }

    public class MessageBoxWithCheckbox : SimpleDialog
    {
        readonly CheckBox check = new CheckBox { Text = "Don't show this again", AutoSize = true };

        /// <summary>A notice with an OK button and the check box.</summary>
        public MessageBoxWithCheckbox(string message) : this(message, "VEO Excel Plugin", new[] { "OK" }, new[] { DialogResult.OK }, true) { }

        /// <summary>Two choices: the first answers Yes, the second No.</summary>
        public MessageBoxWithCheckbox(string message, string title, string yesText, string noText, bool showCheckbox = true)
            : this(message, title, new[] { yesText, noText }, new[] { DialogResult.Yes, DialogResult.No }, showCheckbox) { }

        /// <summary>Three choices: the first answers No, the second Yes, the third Cancel.</summary>
        public MessageBoxWithCheckbox(string message, string title, string noText, string yesText, string cancelText, bool showCheckbox)
            : this(message, title, new[] { noText, yesText, cancelText }, new[] { DialogResult.No, DialogResult.Yes, DialogResult.Cancel }, showCheckbox) { }

        MessageBoxWithCheckbox(string message, string title, string[] texts, DialogResult[] results, bool showCheckbox) : base(title)
        {
            body.Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new Size(380, 0) });
            if (showCheckbox) body.Controls.Add(check);
            for (int i = texts.Length - 1; i >= 0; i--) AddButton(texts[i], results[i]);
        }

        public bool IsChecked { get { return check.Checked; } set { check.Checked = value; } }

        /// <summary>Gives every button the width of the widest one.</summary>
        public void ResizeButtons()
        {
            int w = buttons.Controls.Cast<Control>().Max(c => c.PreferredSize.Width);
            foreach (Control c in buttons.Controls) { c.AutoSize = false; c.Width = w; }
        }
    }

    public class CacheDirSelectorForm : SimpleDialog
    {
        readonly ListBox list = new ListBox { Width = 380, Height = 150 };

        public CacheDirSelectorForm() : base("Select a VEO cache directory")
        {
            body.Controls.Add(list);
            AddButton("OK", DialogResult.OK);
        }

        /// <summary>The folders under the local application data's VEO folder that hold a cache ("*.db" files).</summary>
        public static List<string> GetValidVEOCacheDirectories()
        {
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VEO");
            if (!Directory.Exists(root)) return new List<string>();
            return Directory.GetDirectories(root).Where(d => Directory.GetFiles(d, "*.db").Length > 0).ToList();
        }

        public void SetCacheDirNames(List<string> names)
        {
            list.Items.Clear();
            foreach (string n in names) list.Items.Add(n);
            if (names.Count > 0) list.SelectedIndex = 0;
        }

        public string SelectedCacheDirectoryName { get { return list.SelectedItem as string; } }
    }

    public static class HTMLMessageBox
    {
        /// <summary>Shows the HTML's text (tags dropped) in a modal dialog.</summary>
        public static DialogResult Show(string html, string title)
        {
            string text = System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html ?? "", "<br\\s*/?>|</p>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", ""));
            using (var d = new SimpleDialog(title))
            {
                d.Controls.Add(new TextBox { Text = text.Replace("\n", Environment.NewLine), Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical });
                d.Controls[0].BringToFront();
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                d.Controls.Add(ok); d.AcceptButton = ok;
                return d.ShowDialog();
            }
        }
    }
}
