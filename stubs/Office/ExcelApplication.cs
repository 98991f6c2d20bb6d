// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), kept in memory: Application,
// Workbooks, Workbook, Sheets, Worksheet, Window, custom properties, sheet tabs, and the Application
// and Workbook events, raised when Excel raises them (unless EnableEvents is false).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using XRange = Microsoft.Office.Interop.Excel.Range;

namespace Microsoft.Office.Interop.Excel
{
  public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);
  public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
  public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
  public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
  public delegate void AppEvents_SheetChangeEventHandler(object Sh, XRange Target);
  public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, XRange Target);
  public delegate void AppEvents_SheetBeforeDoubleClickEventHandler(object Sh, XRange Target, ref bool Cancel);
  public delegate void AppEvents_SheetActivateEventHandler(object Sh);
  public delegate void AppEvents_SheetDeactivateEventHandler(object Sh);
  public delegate void WorkbookEvents_SheetChangeEventHandler(object Sh, XRange Target);
  public delegate void WorkbookEvents_SheetSelectionChangeEventHandler(object Sh, XRange Target);
  public delegate void WorkbookEvents_SheetBeforeDoubleClickEventHandler(object Sh, XRange Target, ref bool Cancel);
  public delegate void WorkbookEvents_SheetActivateEventHandler(object Sh);
  public delegate void WorkbookEvents_SheetDeactivateEventHandler(object Sh);

  public interface AppEvents_Event
  {
    event AppEvents_NewWorkbookEventHandler NewWorkbook;
    event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
    event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
    event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
    event AppEvents_SheetChangeEventHandler SheetChange;
    event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
    event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
    event AppEvents_SheetActivateEventHandler SheetActivate;
    event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
  }

  public interface WorkbookEvents_Event
  {
    event WorkbookEvents_SheetChangeEventHandler SheetChange;
    event WorkbookEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
    event WorkbookEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
    event WorkbookEvents_SheetActivateEventHandler SheetActivate;
    event WorkbookEvents_SheetDeactivateEventHandler SheetDeactivate;
  }

  /// <summary>Excel itself. A host creates one, adds a workbook and hands it to the add-in.</summary>
  public class Application : AppEvents_Event
  {
    internal readonly List<Workbook> Books = new List<Workbook>();
    internal Workbook Active;
    internal int BookCounter;
    internal XlLookAt FindLookAt = XlLookAt.xlPart;            // Find's settings persist between calls
    internal XlSearchOrder FindOrder = XlSearchOrder.xlByRows;
    object statusBar = false;

    public Application() { Workbooks = new Workbooks(this); }

    public Workbooks Workbooks { get; private set; }
    public Workbook ActiveWorkbook { get { return Active; } }
    public dynamic ActiveSheet { get { return Active == null ? null : Active.Active; } }
    public Window ActiveWindow { get { return Active == null ? null : Active.Window; } }
    public XRange ActiveCell { get { return Active == null ? null : Active.Active.ActiveCellAt; } }
    public dynamic Selection { get { return Active == null ? null : Active.Active.Selection; } }
    public bool DisplayAlerts { get; set; } = true;
    public bool DisplayStatusBar { get; set; } = true;
    public bool EnableEvents { get; set; } = true;
    public bool ScreenUpdating { get; set; } = true;
    public int SheetsInNewWorkbook { get; set; } = 3;
    /// <summary>The status bar text, or false for Excel's own message.</summary>
    public object StatusBar { get { return statusBar; } set { statusBar = value is bool || value == null ? (object)false : value.ToString(); } }
    /// <summary>Excel's main window handle; a host showing a window sets it.</summary>
    public int Hwnd { get; set; }

    /// <summary>Host hook, as Application.DoubleClick: a double click on the active cell raises SheetBeforeDoubleClick.</summary>
    public void DoubleClick()
    {
      if (Active == null) return;
      // The cancel flag is not looked at afterwards; nothing follows the handlers, while Excel
      // goes on to edit the cell unless a handler cancels.
      bool cancel = false;
      Active.RaiseDoubleClick(Active.Active, Active.Active.ActiveCellAt, ref cancel);
    }

    public event AppEvents_NewWorkbookEventHandler NewWorkbook;
    public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
    public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
    public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
    public event AppEvents_SheetChangeEventHandler SheetChange;
    public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
    public event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
    public event AppEvents_SheetActivateEventHandler SheetActivate;
    public event AppEvents_SheetDeactivateEventHandler SheetDeactivate;

    internal void OnNewWorkbook(Workbook wb) { var h = NewWorkbook; if (EnableEvents && h != null) h(wb); }
    internal void OnWorkbookOpen(Workbook wb) { var h = WorkbookOpen; if (EnableEvents && h != null) h(wb); }
    internal void OnBeforeClose(Workbook wb, ref bool cancel) { var h = WorkbookBeforeClose; if (EnableEvents && h != null) h(wb, ref cancel); }
    /// <summary>
    /// SaveAsUI is always false here, since no Save As dialog exists; Excel passes true when it is
    /// about to show one.
    /// </summary>
    internal void OnBeforeSave(Workbook wb, ref bool cancel) { var h = WorkbookBeforeSave; if (EnableEvents && h != null) h(wb, false, ref cancel); }
    internal void OnSheetChange(Worksheet ws, XRange target) { var h = SheetChange; if (h != null) h(ws, target); }
    internal void OnSelectionChange(Worksheet ws, XRange target) { var h = SheetSelectionChange; if (h != null) h(ws, target); }
    internal void OnDoubleClick(Worksheet ws, XRange target, ref bool cancel) { var h = SheetBeforeDoubleClick; if (h != null) h(ws, target, ref cancel); }
    internal void OnSheetActivate(Worksheet ws) { var h = SheetActivate; if (h != null) h(ws); }
    internal void OnSheetDeactivate(Worksheet ws) { var h = SheetDeactivate; if (h != null) h(ws); }
  }

  public class Workbooks
  {
    readonly Application app;
    internal Workbooks(Application app) { this.app = app; }
    public int Count { get { return app.Books.Count; } }

    /// <summary>A new workbook "BookN" with SheetsInNewWorkbook sheets; it becomes active and NewWorkbook is raised.</summary>
    public Workbook Add(object Template = null)
    {
      // Template is ignored, so every new workbook gets SheetsInNewWorkbook blank worksheets,
      // where Excel would base the workbook on the given template file or sheet type.
      var wb = new Workbook(app, "Book" + ++app.BookCounter);
      for (int i = 1; i <= app.SheetsInNewWorkbook; i++) wb.List.Add(new Worksheet(wb, "Sheet" + i));
      wb.Active = wb.List[0];
      app.Books.Add(wb); app.Active = wb;
      app.OnNewWorkbook(wb);
      return wb;
    }

    /// <summary>Host hook, as Workbooks.Open for a CSV file: its rows on one sheet named after the file; WorkbookOpen is raised.</summary>
    public Workbook Open(string Filename)
    {
      string name = Path.GetFileNameWithoutExtension(Filename);
      var wb = new Workbook(app, Path.GetFileName(Filename));
      var ws = new Worksheet(wb, name.Length > 31 ? name.Substring(0, 31) : name);
      wb.List.Add(ws); wb.Active = ws;
      int r = 0;
      // Every file is read as comma-separated lines whatever its extension, while Excel chooses
      // how to read a file by its format; each line fills one row from column A.
      foreach (string line in File.ReadAllLines(Filename))
      {
        r++; int c = 0;
        foreach (string field in SplitCsv(line)) ws.Grid.Put(r, ++c, XL.ToCell(field, false));
      }
      app.Books.Add(wb); app.Active = wb;
      app.OnWorkbookOpen(wb);
      return wb;
    }

    static IEnumerable<string> SplitCsv(string line)
    {
      var field = new System.Text.StringBuilder(); bool quoted = false;
      for (int i = 0; i < line.Length; i++)
      {
        char ch = line[i];
        if (quoted && ch == '"' && i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); i++; }
        else if (ch == '"') quoted = !quoted;
        else if (ch == ',' && !quoted) { yield return field.ToString(); field.Clear(); }
        else field.Append(ch);
      }
      yield return field.ToString();
    }
  }

  public class Workbook : WorkbookEvents_Event
  {
    internal readonly List<Worksheet> List = new List<Worksheet>();
    internal Worksheet Active;
    internal readonly Window Window;

    internal Workbook(Application app, string name) { Application = app; Name = name; Window = new Window(this); Worksheets = new Sheets(this); }

    public Application Application { get; private set; }
    public string Name { get; private set; }
    public Sheets Worksheets { get; private set; }
    public dynamic ActiveSheet { get { return Active; } }
    public Windows Windows { get { return new Windows(Window); } }

    /// <summary>
    /// Only the active workbook changes; no WorkbookActivate or WorkbookDeactivate event is raised,
    /// as Excel would.
    /// </summary>
    public void Activate() { Application.Active = this; }

    /// <summary>Host hook, as Workbook.Close: raises WorkbookBeforeClose; unless cancelled the workbook goes.</summary>
    public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
    {
      // SaveChanges, Filename and RouteWorkbook are ignored: nothing is saved and the user is
      // never asked, whereas Excel may save or, with DisplayAlerts true, prompt about unsaved
      // changes.
      bool cancel = false;
      Application.OnBeforeClose(this, ref cancel);
      if (cancel) return;
      Application.Books.Remove(this);
      if (Application.Active == this) Application.Active = Application.Books.LastOrDefault();
    }

    /// <summary>Host hook, as Workbook.Save: raises WorkbookBeforeSave (nothing is written).</summary>
    public void Save() { bool cancel = false; Application.OnBeforeSave(this, ref cancel); }

    public event WorkbookEvents_SheetChangeEventHandler SheetChange;
    public event WorkbookEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
    public event WorkbookEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
    public event WorkbookEvents_SheetActivateEventHandler SheetActivate;
    public event WorkbookEvents_SheetDeactivateEventHandler SheetDeactivate;

    // Workbook handlers first, then the application's, as Excel does.
    internal void RaiseChange(Worksheet ws, XRange target)
    {
      if (!Application.EnableEvents) return;
      var h = SheetChange; if (h != null) h(ws, target);
      Application.OnSheetChange(ws, target);
    }
    internal void RaiseSelectionChange(Worksheet ws, XRange target)
    {
      if (!Application.EnableEvents) return;
      var h = SheetSelectionChange; if (h != null) h(ws, target);
      Application.OnSelectionChange(ws, target);
    }
    internal void RaiseDoubleClick(Worksheet ws, XRange target, ref bool cancel)
    {
      if (!Application.EnableEvents) return;
      var h = SheetBeforeDoubleClick; if (h != null) h(ws, target, ref cancel);
      Application.OnDoubleClick(ws, target, ref cancel);
    }

    /// <summary>Makes ws the active sheet: SheetDeactivate for the old one, then SheetActivate.</summary>
    internal void Switch(Worksheet ws, bool deactivateOld = true)
    {
      if (deactivateOld && Active != null) RaiseDeactivate(Active);
      Active = ws;
      if (!Application.EnableEvents) return;
      var a = SheetActivate; if (a != null) a(ws);
      Application.OnSheetActivate(ws);
    }
    internal void RaiseDeactivate(Worksheet ws)
    {
      if (!Application.EnableEvents) return;
      var d = SheetDeactivate; if (d != null) d(ws);
      Application.OnSheetDeactivate(ws);
    }
  }

  /// <summary>A workbook's worksheets, by 1-based position or by name.</summary>
  public class Sheets : IEnumerable
  {
    readonly Workbook wb;
    internal Sheets(Workbook wb) { this.wb = wb; }
    public int Count { get { return wb.List.Count; } }
    [IndexerName("_Default")]
    public dynamic this[object Index] { get { return get_Item(Index); } }
    public dynamic get_Item(object Index)
    {
      var name = Index as string;
      var ws = name != null ? wb.List.FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
        : XL.Int(Index) >= 1 && XL.Int(Index) <= wb.List.Count ? wb.List[XL.Int(Index) - 1] : null;
      if (ws == null) throw XL.Fail("Invalid index: " + Index);
      return ws;
    }
    public IEnumerator GetEnumerator() { return wb.List.ToList().GetEnumerator(); }

    /// <summary>New sheet(s) before Before, after After, or before the active sheet; the last one becomes active.</summary>
    public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
    {
      // Type is ignored, so only worksheets are added, where Excel can also add chart sheets
      // through it.
      int at = !XL.Missing(Before) ? wb.List.IndexOf((Worksheet)Before) : !XL.Missing(After) ? wb.List.IndexOf((Worksheet)After) + 1 : wb.List.IndexOf(wb.Active);
      Worksheet ws = null;
      for (int i = 0; i < (XL.Missing(Count) ? 1 : XL.Int(Count)); i++)
      {
        int n = 1;
        while (wb.List.Any(s => s.Name.Equals("Sheet" + n, StringComparison.OrdinalIgnoreCase))) n++;
        ws = new Worksheet(wb, "Sheet" + n);
        wb.List.Insert(Math.Max(0, at++), ws);
      }
      wb.Application.Active = wb;
      wb.Switch(ws);
      return ws;
    }
  }

  public interface _Worksheet
  {
    void Activate();
    void Delete();
    XRange Cells { get; }
    XRange UsedRange { get; }
  }

  public class Worksheet : _Worksheet
  {
    internal readonly Grid Grid = new Grid();
    internal XRange Selection, ActiveCellAt;
    internal AutoFilter Filter;
    internal readonly List<ColorScale> Scales = new List<ColorScale>();
    string name;

    internal Worksheet(Workbook wb, string name)
    {
      Parent = wb; this.name = name;
      Selection = ActiveCellAt = new XRange(this, new Rect(1, 1, 1, 1));
      CustomProperties = new CustomProperties(); Tab = new Tab(); Charts = new ChartObjects(this);
      Range = new RangeAccessor(this);
    }

    public Application Application { get { return Parent.Application; } }
    internal Workbook Parent { get; private set; }
    internal bool IsActive { get { return Application.Active == Parent && Parent.Active == this; } }

    /// <summary>Unique in the workbook (any case), 1 to 31 characters, none of : \ / ? * [ ].</summary>
    public string Name
    {
      get { return name; }
      set
      {
        if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(@":\/?*[]".ToCharArray()) >= 0)
          throw XL.Fail("The sheet name is not valid: it must have 1 to 31 characters and none of : \\ / ? * [ ].");
        if (Parent.List.Any(s => s != this && s.name.Equals(value, StringComparison.OrdinalIgnoreCase)))
          throw XL.Fail("Cannot rename a sheet to the same name as another sheet, a referenced object library or a workbook referenced by Visual Basic.");
        name = value;
      }
    }

    public XRange Cells { get { return new XRange(this, new Rect(1, 1, XL.MaxRows, XL.MaxCols)); } }
    public XRange Rows { get { return new XRange(this, new Rect(1, 1, XL.MaxRows, XL.MaxCols), 1); } }
    public XRange UsedRange { get { return new XRange(this, UsedRect); } }
    internal Rect UsedRect { get { return Grid.Used() ?? new Rect(1, 1, 1, 1); } }

    /// <summary>ws.Range["A1"], ws.Range["A1", "B2"], ws.Range[cell1, cell2], as the PIA's indexed property.</summary>
    public RangeAccessor Range { get; private set; }
    public sealed class RangeAccessor
    {
      readonly Worksheet ws;
      internal RangeAccessor(Worksheet ws) { this.ws = ws; }
      public XRange this[object Cell1] { get { return ws.get_Range(Cell1); } }
      public XRange this[object Cell1, object Cell2] { get { return ws.get_Range(Cell1, Cell2); } }
    }

    /// <summary>A range from an address ("A1", "A1:B2", "A:A", "A1,C3") or a range; with Cell2, the rectangle spanning both.</summary>
    public XRange get_Range(object Cell1, object Cell2 = null)
    {
      var a = Resolve(Cell1);
      if (XL.Missing(Cell2)) return new XRange(this, a);
      var b = Resolve(Cell2);
      return new XRange(this, new Rect(Math.Min(a[0].R1, b[0].R1), Math.Min(a[0].C1, b[0].C1), Math.Max(a[0].R2, b[0].R2), Math.Max(a[0].C2, b[0].C2)));
    }

    Rect[] Resolve(object cell)
    {
      var r = cell as XRange;
      if (r != null) { if (r.Sheet != this) throw XL.Fail("Range of another sheet"); return r.Rects; }
      var s = cell as string;
      if (s == null) throw XL.Fail("Method 'Range' of object '_Worksheet' failed");
      return s.Split(',').Select(XL.ParseRef).ToArray();
    }

    public CustomProperties CustomProperties { get; private set; }
    public Tab Tab { get; private set; }
    internal readonly ChartObjects Charts;

    /// <summary>The sheet's charts, or (with an index) one of them.</summary>
    public object ChartObjects(object Index = null) { return XL.Missing(Index) ? (object)Charts : Charts[Index]; }

    public void Activate()
    {
      Parent.Activate();
      if (Parent.Active != this) Parent.Switch(this);
    }

    /// <summary>Removes the sheet (not the last one). Deleting the active sheet deactivates it and activates its neighbour.</summary>
    public void Delete()
    {
      var list = Parent.List;
      if (!list.Contains(this)) throw XL.Fail("Object has been deleted");
      // The sheet is removed without asking, whereas Excel with DisplayAlerts true asks before
      // deleting a sheet that holds data.
      if (list.Count == 1) throw XL.Fail("A workbook must contain at least one visible worksheet.");
      int i = list.IndexOf(this);
      bool active = Parent.Active == this;
      if (active) Parent.RaiseDeactivate(this);
      list.RemoveAt(i);
      if (active) Parent.Switch(list[Math.Min(i, list.Count - 1)], false);
    }

    // ---- filter ----

    /// <summary>The sheet's AutoFilter, or null when it has none.</summary>
    public AutoFilter AutoFilter { get { return Filter; } }

    /// <summary>Whether the AutoFilter drop-downs are shown; setting false removes the AutoFilter and shows all rows.</summary>
    public bool AutoFilterMode
    {
      get { return Filter != null; }
      set
      {
        if (value) { if (Filter == null) throw XL.Fail("Unable to set the AutoFilterMode property"); return; }
        if (Filter == null) return;
        for (int r = Filter.Rect.R1; r <= Filter.Rect.R2; r++) if (Hidden(r)) Grid.SetLine(r, 0, "Hidden", false);
        Filter = null;
      }
    }

    /// <summary>Whether a filter criterion is in force.</summary>
    public bool FilterMode { get { return Filter != null && Filter.Filters.Cast<Filter>().Any(f => f.On); } }

    internal bool Hidden(int r) { return true.Equals(Grid.Line(r, 0, "Hidden")); }

    /// <summary>Hides the AutoFilter range's rows (below its header) that fail a column's criteria.</summary>
    internal void ApplyFilter()
    {
      var a = Filter.Rect;
      var on = Filter.Filters.Cast<Filter>().Select((f, i) => Tuple.Create(f, a.C1 + i)).Where(t => t.Item1.On).ToList();
      for (int r = a.R1 + 1; r <= a.R2; r++)
      {
        bool show = on.All(t => t.Item1.Matches(Grid.Get(r, t.Item2), XL.Display(Grid.Get(r, t.Item2), Grid.Format(r, t.Item2, "NumberFormat") as string)));
        if (show == Hidden(r)) Grid.SetLine(r, 0, "Hidden", !show);
      }
    }

    /// <summary>The current region: the block of filled cells around (r, c), bounded by empty rows and columns.</summary>
    internal Rect Region(int r, int c)
    {
      var a = new Rect(r, c, r, c);
      for (bool grew = true; grew;)
      {
        grew = false;
        Func<int, int, int, int, bool> any = (r1, c1, r2, c2) =>
        {
          if (r1 < 1 || r2 > XL.MaxRows || c2 < 1 || c1 > XL.MaxCols) return false;   // the line looked at is off the sheet
          for (int i = r1; i <= r2; i++) for (int j = Math.Max(1, c1); j <= Math.Min(XL.MaxCols, c2); j++) if (Grid.Get(i, j) != null) return true;
          return false;
        };
        if (any(a.R1 - 1, a.C1 - 1, a.R1 - 1, a.C2 + 1)) { a.R1--; grew = true; }
        if (any(a.R2 + 1, a.C1 - 1, a.R2 + 1, a.C2 + 1)) { a.R2++; grew = true; }
        if (any(a.R1, a.C1 - 1, a.R2, a.C1 - 1)) { a.C1--; grew = true; }
        if (any(a.R1, a.C2 + 1, a.R2, a.C2 + 1)) { a.C2++; grew = true; }
      }
      return a;
    }

    /// <summary>The colour a colour scale (the latest that covers the cell) gives a numeric cell, else null.</summary>
    internal object ScaleColor(int r, int c)
    {
      var v = Grid.Get(r, c);
      var scale = Scales.LastOrDefault(s => s.Rects.Any(a => a.Has(r, c)));
      return v is double && scale != null ? (object)scale.ColorFor((double)v) : null;
    }

    // ---- change notifications from ranges ----

    internal void Changed(XRange target) { Parent.RaiseChange(this, target); }

    /// <summary>Inserted or deleted lines, which ranges and the AutoFilter range follow.</summary>
    internal readonly List<LineMove> Moves = new List<LineMove>();
    internal void Moved(LineMove m)
    {
      Rect[] selection = Selection.Rects, active = ActiveCellAt.Rects;   // the selection keeps its address
      Moves.Add(m);
      Selection = new XRange(this, selection); ActiveCellAt = new XRange(this, active);
      if (Filter != null && !m.Apply(ref Filter.Rect)) Filter = null;
    }
  }

  public class Window
  {
    readonly Workbook wb;
    bool split, freeze;
    int splitRow, splitColumn;
    object caption;
    internal Window(Workbook wb) { this.wb = wb; }
    public object Caption { get { return caption ?? wb.Name; } set { caption = value; } }
    public bool FreezePanes { get { return freeze; } set { freeze = value; if (!value) { split = false; splitRow = splitColumn = 0; } } }
    public bool Split { get { return split; } set { split = value; if (!value) { freeze = false; splitRow = splitColumn = 0; } } }
    public int SplitRow { get { return splitRow; } set { splitRow = value; split = splitRow > 0 || splitColumn > 0; } }
    public int SplitColumn { get { return splitColumn; } set { splitColumn = value; split = splitRow > 0 || splitColumn > 0; } }
  }

  public class Windows
  {
    readonly Window window;
    internal Windows(Window window) { this.window = window; }
    /// <summary>
    /// Each workbook has exactly one window here, so only index 1 is accepted; Excel lets a
    /// workbook have several windows, numbered from 1.
    /// </summary>
    public Window this[object Index] { get { if (XL.Int(Index) != 1) throw XL.Fail("Invalid window index"); return window; } }
  }

  public class CustomProperties
  {
    readonly List<CustomProperty> list = new List<CustomProperty>();
    public int Count { get { return list.Count; } }
    public CustomProperty this[object Index]
    {
      get { return Index is string ? list.First(p => p.Name == (string)Index) : list[XL.Int(Index) - 1]; }
    }
    public CustomProperty Add(string Name, object Value) { var p = new CustomProperty(Name, Value); list.Add(p); return p; }
  }

  public class CustomProperty
  {
    internal CustomProperty(string name, object value) { Name = name; Value = value; }
    public string Name { get; set; }
    public object Value { get; set; }
  }

  public class Tab
  {
    object color = false;
    /// <summary>The tab colour (OLE), or false for none.</summary>
    public object Color { get { return color; } set { color = value is bool || value == null ? (object)false : Convert.ToDouble(value); } }
  }
}
