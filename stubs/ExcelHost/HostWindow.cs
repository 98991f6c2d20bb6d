// Stand-in for Excel's window: the add-in's ribbon tabs as WinForms controls wired to the ribbon
// events, the active worksheet as a grid (an edit writes the cell, a selection selects the range,
// both raising Excel's events; cells drawn in their fill and font colours), one tab per sheet, the
// visible task panes at the side and the status bar. Right-click menus: the grid's Delete (the
// selected rows) and Fill Colour..., the sheet tabs' Insert and Rename.... It redraws from the
// object model on a timer, so added and deleted sheets show up.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    public class HostWindow : Form
    {
        readonly HostSession session;
        readonly TabControl ribbon = new TabControl { Dock = DockStyle.Top, Height = 150 };
        readonly DataGridView grid = new SheetGrid { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersWidth = 50 };
        readonly TabControl sheets = new TabControl { Dock = DockStyle.Bottom, Height = 24 };
        readonly FlowLayoutPanel panes = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 320, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
        readonly StatusStrip status = new StatusStrip();
        readonly ToolStripStatusLabel statusText = new ToolStripStatusLabel();
        /// <summary>
        /// The window redraws from the object model on this timer whatever ScreenUpdating says,
        /// while Excel stops repainting while ScreenUpdating is false; a change made in code here
        /// shows up within about 400 milliseconds.
        /// </summary>
        readonly Timer refresh = new Timer { Interval = 400 };
        bool ribbonChanged = true, drawing;
        string shownSheets = "", shownPanes;

        /// <summary>
        /// Only rows 1 to 200 and columns A to AN are shown and edited, where Excel's grid runs to
        /// 1,048,576 rows and 16,384 columns; cells outside this block stay in the object model but
        /// never appear.
        /// </summary>
        const int Rows = 200, Columns = 40;

        public HostWindow(HostSession session)
        {
            this.session = session;
            Text = "Excel (stand-in)";
            Size = new Size(1200, 800);
            status.Items.Add(statusText);
            Controls.Add(grid);
            Controls.Add(panes);
            Controls.Add(sheets);
            Controls.Add(ribbon);
            Controls.Add(status);
            for (int c = 1; c <= Columns; c++) grid.Columns.Add("C" + c, ColumnName(c));
            grid.Rows.Add(Rows);
            for (int r = 0; r < Rows; r++) grid.Rows[r].HeaderCell.Value = (r + 1).ToString();
            grid.CellEndEdit += (s, e) => Sheet.Cells[e.RowIndex + 1, e.ColumnIndex + 1].Value2 = grid[e.ColumnIndex, e.RowIndex].Value;
            grid.SelectionChanged += (s, e) => SelectInSheet();
            grid.CellDoubleClick += (s, e) => { SelectInSheet(); session.Application.DoubleClick(); };
            sheets.SelectedIndexChanged += (s, e) => { if (!drawing && sheets.SelectedTab != null) ((Excel.Worksheet)sheets.SelectedTab.Tag).Activate(); };
            grid.ContextMenuStrip = new ContextMenuStrip();
            // Delete removes the entire rows of the selection at once, while Excel's Delete... on
            // cells first asks whether to shift cells up or left or to delete whole rows or
            // columns.
            grid.ContextMenuStrip.Items.Add("Delete", null, (s, e) => OnSelection(range => range.EntireRow.Delete()));
            grid.ContextMenuStrip.Items.Add("Fill Colour...", null, (s, e) =>
            {
                using (var dialog = new ColorDialog())
                    if (dialog.ShowDialog(this) == DialogResult.OK) OnSelection(range => range.Interior.Color = ColorTranslator.ToOle(dialog.Color));
            });
            sheets.ContextMenuStrip = new ContextMenuStrip();
            // The tab menu offers only Insert and Rename, where Excel also has Delete, Move or
            // Copy and Tab Color; Insert adds a blank worksheet at once, while Excel's Insert...
            // opens a dialog to choose what kind of sheet to add.
            sheets.ContextMenuStrip.Items.Add("Insert", null, (s, e) => session.Application.ActiveWorkbook.Worksheets.Add());
            sheets.ContextMenuStrip.Items.Add("Rename...", null, (s, e) => RenameSheet());
            // As in Excel, a right-click on a sheet's tab makes it the active sheet first.
            sheets.MouseDown += (s, e) =>
            {
                for (int i = 0; e.Button == MouseButtons.Right && i < sheets.TabCount; i++)
                    if (sheets.GetTabRect(i).Contains(e.Location)) sheets.SelectedIndex = i;
            };
            foreach (OfficeRibbon r in session.AddIn.RibbonObjects) Watch(r);
            refresh.Tick += (s, e) => Redraw();
            refresh.Start();
            session.Application.Hwnd = Handle.ToInt32();
            FormClosed += (s, e) => session.Stop();
            Redraw();
        }

        Excel.Worksheet Sheet { get { return session.Application.ActiveSheet; } }

        static string ColumnName(int c) { return c <= 26 ? ((char)('A' + c - 1)).ToString() : ColumnName((c - 1) / 26) + ColumnName((c - 1) % 26 + 1); }

        /// <summary>Any change to the ribbon's controls or collections redraws the ribbon.</summary>
        void Watch(object o)
        {
            var rc = o as RibbonComponent;
            if (rc != null) rc.PropertyChanged += (s, e) => ribbonChanged = true;
            foreach (var coll in Children(o))
                coll.CollectionChanged += (s, e) => { ribbonChanged = true; foreach (object n in e.NewItems ?? new object[0]) Watch(n); };
            foreach (var child in Children(o).SelectMany(c => ((System.Collections.IEnumerable)c).Cast<object>())) Watch(child);
        }

        static IEnumerable<System.Collections.Specialized.INotifyCollectionChanged> Children(object o)
        {
            if (o is OfficeRibbon) yield return ((OfficeRibbon)o).Tabs;
            if (o is RibbonTab) yield return ((RibbonTab)o).Groups;
            if (o is RibbonGroup) yield return ((RibbonGroup)o).Items;
            if (o is RibbonMenu) yield return ((RibbonMenu)o).Items;
            if (o is RibbonDropDown) yield return ((RibbonDropDown)o).Items;
        }

        void Redraw()
        {
            drawing = true;
            try
            {
                if (ribbonChanged) { ribbonChanged = false; DrawRibbon(); }
                DrawSheets();
                DrawGrid();
                DrawPanes();
                // The status strip is always shown, even when DisplayStatusBar is false, which
                // hides Excel's status bar.
                statusText.Text = session.Application.StatusBar is string ? (string)session.Application.StatusBar : "Ready";
            }
            finally { drawing = false; }
        }

        void DrawRibbon()
        {
            var tabs = session.AddIn.RibbonObjects.SelectMany(r => r.Tabs).Where(t => t.Visible).ToList();
            string selected = ribbon.SelectedTab == null ? null : ribbon.SelectedTab.Text;
            ribbon.TabPages.Clear();
            foreach (RibbonTab tab in tabs)
            {
                var page = new TabPage(tab.Label);
                var row = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };
                foreach (RibbonGroup group in tab.Groups.Where(g => g.Visible))
                {
                    var box = new GroupBox { Text = group.Label, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
                    // Side by side columns of at most 100 pixels (Mono sizes a wrapping panel, and a group box around a docked one, wrongly).
                    var items = new FlowLayoutPanel { Location = new Point(3, 16), AutoSize = true, WrapContents = false };
                    FlowLayoutPanel column = null;
                    foreach (Control c in group.Items.Where(i => i.Visible).Select(ControlFor))
                    {
                        if (column == null || column.PreferredSize.Height + c.PreferredSize.Height + c.Margin.Vertical > 100)
                            items.Controls.Add(column = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false });
                        column.Controls.Add(c);
                    }
                    box.Controls.Add(items);
                    row.Controls.Add(box);
                }
                page.Controls.Add(row);
                ribbon.TabPages.Add(page);
                if (tab.Label == selected) ribbon.SelectedTab = page;
            }
        }

        Control ControlFor(RibbonControl item)
        {
            if (item is RibbonButton)
            {
                var b = new Button { Text = item.Label, AutoSize = true, Enabled = item.Enabled };
                b.Click += (s, e) => ((RibbonButton)item).PerformClick();
                return b;
            }
            if (item is RibbonCheckBox || item is RibbonToggleButton)
            {
                bool isChecked = item is RibbonCheckBox ? ((RibbonCheckBox)item).Checked : ((RibbonToggleButton)item).Checked;
                var c = new CheckBox { Text = item.Label, AutoSize = true, Enabled = item.Enabled, AutoCheck = false, Checked = isChecked };
                c.Click += (s, e) => { if (item is RibbonCheckBox) ((RibbonCheckBox)item).PerformClick(); else ((RibbonToggleButton)item).PerformClick(); };
                return c;
            }
            if (item is RibbonDropDown)
            {
                var dd = (RibbonDropDown)item;
                var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200, Enabled = item.Enabled };
                foreach (RibbonDropDownItem i in dd.Items) combo.Items.Add(i.Label ?? "");
                combo.SelectedIndex = dd.SelectedItemIndex < dd.Items.Count ? dd.SelectedItemIndex : -1;
                combo.SelectionChangeCommitted += (s, e) => dd.PerformSelectionChanged(combo.SelectedIndex);
                var panel = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
                panel.Controls.Add(new Label { Text = item.Label, AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
                panel.Controls.Add(combo);
                return panel;
            }
            if (item is RibbonEditBox)
            {
                var eb = (RibbonEditBox)item;
                var text = new TextBox { Text = eb.Text, Width = 130, Enabled = item.Enabled };
                text.Leave += (s, e) => { if (text.Text != eb.Text) eb.PerformTextChanged(text.Text); };
                text.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) eb.PerformTextChanged(text.Text); };
                var panel = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
                panel.Controls.Add(new Label { Text = item.Label, AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
                panel.Controls.Add(text);
                return panel;
            }
            if (item is RibbonMenu)
            {
                var menu = (RibbonMenu)item;
                var b = new Button { Text = item.Label + " \u25BE", AutoSize = true, Enabled = item.Enabled };
                b.Click += (s, e) =>
                {
                    var strip = new ContextMenuStrip();
                    // Only button items in a menu respond to a click; other controls inside a
                    // ribbon menu, such as check boxes, toggle buttons or nested menus, are listed
                    // but do nothing, whereas Office runs them.
                    foreach (RibbonControl sub in menu.Items.Where(i => i.Visible))
                    {
                        var mi = new ToolStripMenuItem(sub.Label) { Enabled = sub.Enabled };
                        var button = sub as RibbonButton;
                        if (button != null) mi.Click += (s2, e2) => button.PerformClick();
                        strip.Items.Add(mi);
                    }
                    if (strip.Items.Count == 0) strip.Items.Add(new ToolStripMenuItem("(empty)") { Enabled = false });
                    strip.Show(b, new Point(0, b.Height));
                };
                return b;
            }
            // Any other ribbon control, such as a gallery, split button or box, is drawn as a
            // plain text label that does nothing.
            return new Label { Text = item.Label, AutoSize = true };
        }

        void DrawSheets()
        {
            var list = session.Application.ActiveWorkbook.Worksheets.Cast<Excel.Worksheet>().ToList();
            string key = string.Join("|", list.Select(w => w.Name)) + "#" + Sheet.Name;
            if (key == shownSheets) return;
            shownSheets = key;
            sheets.TabPages.Clear();
            foreach (Excel.Worksheet ws in list)
            {
                var page = new TabPage(ws.Name) { Tag = ws };
                sheets.TabPages.Add(page);
                if (ws == Sheet) sheets.SelectedTab = page;
            }
        }

        void DrawGrid()
        {
            if (grid.IsCurrentCellInEditMode) return;
            Excel.Worksheet ws = Sheet;
            for (int r = 1; r <= Rows; r++)
                for (int c = 1; c <= Columns; c++)
                {
                    object text = ((Excel.Range)ws.Cells[r, c]).Text;
                    string value = text == null ? "" : text.ToString();
                    if (!value.Equals(grid[c - 1, r - 1].Value as string ?? "")) grid[c - 1, r - 1].Value = value;
                    // Only bold is copied from the cell's font; italic, underline, size and font
                    // name, which Excel would draw, are not shown.
                    bool bold = true.Equals(((Excel.Range)ws.Cells[r, c]).Font.Bold);
                    if (bold != (grid[c - 1, r - 1].Style.Font != null)) grid[c - 1, r - 1].Style.Font = bold ? new Font(grid.Font, FontStyle.Bold) : null;
                    Color back = OleColor(((Excel.Range)ws.Cells[r, c]).Interior.Color, 16777215), fore = OleColor(((Excel.Range)ws.Cells[r, c]).Font.Color, 0);
                    if (grid[c - 1, r - 1].Style.BackColor != back) grid[c - 1, r - 1].Style.BackColor = back;
                    if (grid[c - 1, r - 1].Style.ForeColor != fore) grid[c - 1, r - 1].Style.ForeColor = fore;
                }
        }

        /// <summary>An Excel colour (BGR) as the grid's colour; Excel's default (white fill, black font) as the grid's own.</summary>
        static Color OleColor(object value, int excelDefault)
        {
            int ole = value is double ? (int)(double)value : excelDefault;
            return ole == excelDefault ? Color.Empty : ColorTranslator.FromOle(ole);
        }

        /// <summary>The active sheet's new name, typed in a small input box; a name Excel refuses is said so.</summary>
        void RenameSheet()
        {
            var name = new TextBox { Text = Sheet.Name, Dock = DockStyle.Top };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            using (var box = new Form { Text = "Rename Sheet", ClientSize = new Size(280, 60), AcceptButton = ok, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            {
                box.Controls.Add(name);
                box.Controls.Add(ok);
                if (box.ShowDialog(this) != DialogResult.OK) return;
                // The name is typed in a small dialog rather than on the tab itself as in Excel; a
                // name the sheet refuses shows the thrown message.
                try { Sheet.Name = name.Text; }
                catch (Exception e) { MessageBox.Show(this, e.Message, "Rename Sheet"); }
            }
        }

        /// <summary>An action on the grid's selection as the sheet's selection.</summary>
        void OnSelection(Action<Excel.Range> action)
        {
            SelectInSheet();
            // Excel drops what an add-in's event handler throws; the action stands.
            try { action((Excel.Range)session.Application.Selection); }
            catch (Exception) { }
        }

        void DrawPanes()
        {
            var visible = session.AddIn.TaskPanes.Where(p => p.Visible).ToList();
            string key = string.Join("|", visible.Select(p => p.Title));
            if (key == shownPanes) return;
            shownPanes = key;
            panes.Controls.Clear();
            panes.Visible = visible.Count > 0;
            foreach (var pane in visible)
            {
                // Every visible task pane is stacked in one column on the right under its title,
                // while Excel docks a custom task pane on the side its DockPosition gives or lets
                // it float.
                panes.Controls.Add(new Label { Text = pane.Title, AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
                pane.Control.Width = panes.Width - 25;
                panes.Controls.Add(pane.Control);
            }
        }

        /// <summary>A right-click in the selection keeps it for the right-click menu, as in Excel (Mono's grid would select the one cell).</summary>
        class SheetGrid : DataGridView
        {
            protected override void OnMouseDown(MouseEventArgs e)
            {
                HitTestInfo hit = HitTest(e.X, e.Y);
                bool inSelection = hit.RowIndex >= 0 && (hit.ColumnIndex < 0 ? Rows[hit.RowIndex].Selected : this[hit.ColumnIndex, hit.RowIndex].Selected);
                if (e.Button != MouseButtons.Right || !inSelection) base.OnMouseDown(e);
            }
        }

        /// <summary>The grid's selection as the sheet's selection: SheetSelectionChange.</summary>
        void SelectInSheet()
        {
            if (drawing || grid.SelectedCells.Count == 0) return;
            var cells = grid.SelectedCells.Cast<DataGridViewCell>().ToList();
            int c1 = cells.Min(c => c.ColumnIndex) + 1, c2 = cells.Max(c => c.ColumnIndex) + 1;
            // One area per block of adjacent selected rows, spanning the selected columns, as Excel keeps rows picked apart.
            var rows = cells.Select(c => c.RowIndex + 1).Distinct().OrderBy(r => r).ToList();
            var areas = rows.Where((r, i) => i == 0 || rows[i - 1] != r - 1)
                .Select(r1 => ColumnName(c1) + r1 + ":" + ColumnName(c2) + Enumerable.Range(r1, rows.Count).TakeWhile(rows.Contains).Last());
            Excel.Worksheet ws = Sheet;
            // Excel drops what an add-in's event handler throws; the selection stands.
            try { ws.get_Range(string.Join(",", areas)).Select(); }
            catch (Exception) { }
        }
    }
}
