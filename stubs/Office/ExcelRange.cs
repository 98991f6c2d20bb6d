// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), kept in memory: Range (one or
// more rectangles of a worksheet's cells, seen as cells, rows or columns), Areas and the cell formats.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
  public class Range : IEnumerable, IFormat
  {
    internal readonly Worksheet Sheet;
    internal readonly int Mode;   // 0 cells, 1 rows, 2 columns: what Count, the indexer and foreach walk over
    Rect[] rects;
    int seen;                     // the sheet's inserts and deletes this range has followed

    internal Range(Worksheet sheet, Rect[] rects, int mode = 0) { Sheet = sheet; this.rects = rects; Mode = mode; seen = sheet.Moves.Count; }
    internal Range(Worksheet sheet, Rect rect, int mode = 0) : this(sheet, new[] { rect }, mode) { }

    /// <summary>The rectangles, moved along with cells inserted or deleted since (as Excel's ranges do).</summary>
    internal Rect[] Rects
    {
      get
      {
        var moves = Sheet.Moves;
        if (seen == moves.Count) return rects;
        var list = rects.ToList();
        for (; seen < moves.Count; seen++)
          for (int i = list.Count - 1; i >= 0; i--) { var a = list[i]; if (moves[seen].Apply(ref a)) list[i] = a; else list.RemoveAt(i); }
        if (list.Count == 0) throw XL.Fail("The range's cells have been deleted");
        return rects = list.ToArray();
      }
    }
    Rect First { get { return Rects[0]; } }
    Grid G { get { return Sheet.Grid; } }
    Range Cell(int r, int c) { return new Range(Sheet, new Rect(r, c, r, c)); }
    Range With(int mode) { return new Range(Sheet, Rects, mode); }
    internal IEnumerable<Tuple<int, int>> CellsOf(Rect a)
    {
      for (int r = a.R1; r <= a.R2; r++) for (int c = a.C1; c <= a.C2; c++) yield return Tuple.Create(r, c);
    }

    /// <summary>Item(i): the i-th row, column or cell (row by row) of the first area.</summary>
    public dynamic this[object RowIndex] { get { return At(RowIndex, null); } }
    /// <summary>Item(r, c): the cell at (r, c) counted from the range's top left; a missing row gives the column.</summary>
    public dynamic this[object RowIndex, object ColumnIndex] { get { return At(RowIndex, ColumnIndex); } }

    Range At(object row, object col)
    {
      var f = First;
      if (XL.Missing(col))
      {
        if (Mode == 1) { int r = f.R1 + XL.Int(row) - 1; return new Range(Sheet, new Rect(r, f.C1, r, f.C2), 1); }
        if (Mode == 2) { int c = f.C1 + XL.Col(row) - 1; return new Range(Sheet, new Rect(f.R1, c, f.R2, c), 2); }
        int i = XL.Int(row) - 1;
        return Cell(f.R1 + i / f.Cols, f.C1 + i % f.Cols);
      }
      if (XL.Missing(row)) { int c = f.C1 + XL.Col(col) - 1; return new Range(Sheet, new Rect(1, c, XL.MaxRows, c), 2); }
      return Cell(f.R1 + XL.Int(row) - 1, f.C1 + XL.Col(col) - 1);
    }

    public Range Cells { get { return With(0); } }
    public Range Rows { get { return With(1); } }
    public Range Columns { get { return With(2); } }
    public Range EntireRow { get { return new Range(Sheet, Rects.Select(a => new Rect(a.R1, 1, a.R2, XL.MaxCols)).ToArray(), 1); } }
    public Range EntireColumn { get { return new Range(Sheet, Rects.Select(a => new Rect(1, a.C1, XL.MaxRows, a.C2)).ToArray(), 2); } }
    public Areas Areas { get { return new Areas(this); } }
    public int Row { get { return First.R1; } }
    public int Column { get { return First.C1; } }

    /// <summary>Cells in all areas; rows or columns of the first area.</summary>
    public int Count
    {
      get
      {
        if (Mode == 1) return First.Rows;
        if (Mode == 2) return First.Cols;
        long n = Rects.Sum(a => a.Cells);
        if (n > int.MaxValue) throw XL.Fail("Count overflows; use CountLarge");
        return (int)n;
      }
    }

    public IEnumerator GetEnumerator()
    {
      foreach (var a in Rects)
      {
        if (Mode == 1) for (int r = a.R1; r <= a.R2; r++) yield return new Range(Sheet, new Rect(r, a.C1, r, a.C2), 1);
        else if (Mode == 2) for (int c = a.C1; c <= a.C2; c++) yield return new Range(Sheet, new Rect(a.R1, c, a.R2, c), 2);
        else foreach (var rc in CellsOf(a)) yield return Cell(rc.Item1, rc.Item2);
      }
    }

    public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, object ReferenceStyle = null, object External = null, object RelativeTo = null)
    {
      bool r1c1 = !XL.Missing(ReferenceStyle) && XL.Int(ReferenceStyle) == (int)XlReferenceStyle.xlR1C1;
      return string.Join(",", Rects.Select(a => XL.Address(a, XL.Bool(RowAbsolute, true), XL.Bool(ColumnAbsolute, true), r1c1)));
    }

    // ---- values ----

    /// <summary>A single cell's value, or a 1-based object[,] of the first area; Excel's types (double, string, bool).</summary>
    public object Value2 { get { return Read(); } set { Write(value); } }

    /// <summary>Range.Value with a data type argument, as the PIA exposes it for setting.</summary>
    public void set_Value(object RangeValueDataType = null, object value = null) { Write(value); }

    object Read()
    {
      var f = First;
      if (f.Cells == 1) return G.Get(f.R1, f.C1);
      var arr = (object[,])Array.CreateInstance(typeof(object), new[] { f.Rows, f.Cols }, new[] { 1, 1 });
      lock (G) foreach (long k in Grid.KeysIn(G.Values, f)) arr[Grid.RowOf(k) - f.R1 + 1, Grid.ColOf(k) - f.C1 + 1] = G.Values[k];
      return arr;
    }

    void Write(object v)
    {
      var arr = v as Array;
      foreach (var a in Rects)
      {
        if (arr == null && XL.Missing(v)) { G.ClearValues(a); continue; }
        if (arr != null && arr.Length == 0) continue;
        int rows = arr == null ? 1 : arr.Rank == 2 ? arr.GetLength(0) : 1, cols = arr == null ? 1 : arr.Rank == 2 ? arr.GetLength(1) : arr.Length;
        int lr = arr == null ? 0 : arr.GetLowerBound(0), lc = arr == null ? 0 : arr.GetLowerBound(arr.Rank - 1);
        if (arr == null && a.Cells > 100000) throw XL.Fail("Too many cells to fill");
        foreach (var rc in CellsOf(a))
        {
          int i = rc.Item1 - a.R1, j = rc.Item2 - a.C1;
          if (rows == 1) i = 0;
          if (cols == 1) j = 0;
          if (i >= rows || j >= cols) { G.Put(rc.Item1, rc.Item2, XL.ErrNA); continue; }   // Excel pads with #N/A
          object x = arr == null ? v : arr.Rank == 2 ? arr.GetValue(lr + i, lc + j) : arr.GetValue(lc + j);
          G.Put(rc.Item1, rc.Item2, XL.ToCell(x, "@".Equals(G.Format(rc.Item1, rc.Item2, "NumberFormat"))));
        }
      }
      Sheet.Changed(this);
    }

    /// <summary>The shown text of a cell (or of all cells when they show the same; else null).</summary>
    public object Text
    {
      get
      {
        string first = null;
        foreach (var a in Rects)
          foreach (var rc in CellsOf(a))
          {
            string t = XL.Display(G.Get(rc.Item1, rc.Item2), G.Format(rc.Item1, rc.Item2, "NumberFormat") as string);
            if (first == null) first = t; else if (first != t) return null;
          }
        return first;
      }
    }

    public object Clear() { foreach (var a in Rects) { G.ClearValues(a); G.ClearFormats(a); } Sheet.Changed(this); return true; }
    public object ClearFormats() { foreach (var a in Rects) G.ClearFormats(a); return true; }

    // ---- formats ----

    object IFormat.Get(string prop) { return Common(r => c => G.Format(r, c, prop)); }
    void IFormat.Set(string prop, object value) { var v = XL.Normalize(prop, value); foreach (var a in Rects) G.SetFormat(a, prop, v); }

    static readonly object Mixed = new object();

    /// <summary>
    /// The value all cells share, or null when they differ. A cell's format depends only on the
    /// entries for it, its row, its column and the sheet, so rows and columns without entries of
    /// their own are tried once each.
    /// </summary>
    internal object Common(Func<int, Func<int, object>> at)
    {
      object found = Mixed;
      lock (G)
        foreach (var a in Rects)
        {
          var rows = new SortedSet<int>(); var cols = new SortedSet<int>();
          foreach (long k in G.Formats.Keys)
          {
            int r = Grid.RowOf(k), c = Grid.ColOf(k);
            if (r >= a.R1 && r <= a.R2 && (c == 0 || c >= a.C1 && c <= a.C2)) rows.Add(r);
            if (c >= a.C1 && c <= a.C2 && (r == 0 || r >= a.R1 && r <= a.R2)) cols.Add(c);
          }
          if (rows.Count < a.Rows) { int r = a.R1; while (rows.Contains(r)) r++; rows.Add(r); }
          if (cols.Count < a.Cols) { int c = a.C1; while (cols.Contains(c)) c++; cols.Add(c); }
          foreach (int r in rows)
            foreach (int c in cols)
            {
              object v = at(r)(c);
              if (found == Mixed) found = v; else if (!Equals(found, v)) return null;
            }
        }
      return found == Mixed ? null : found;
    }

    IFormat F { get { return this; } }
    public Interior Interior { get { return new Interior(this); } }
    public Font Font { get { return new Font(this); } }
    public Borders Borders { get { return new Borders(this); } }
    public DisplayFormat DisplayFormat { get { return new DisplayFormat(this); } }
    public FormatConditions FormatConditions { get { return new FormatConditions(this); } }
    public object NumberFormat { get { return F.Get("NumberFormat"); } set { F.Set("NumberFormat", value); } }
    public object WrapText { get { return F.Get("WrapText"); } set { F.Set("WrapText", value); } }
    public object HorizontalAlignment { get { return F.Get("HorizontalAlignment"); } set { F.Set("HorizontalAlignment", value); } }
    public object VerticalAlignment { get { return F.Get("VerticalAlignment"); } set { F.Set("VerticalAlignment", value); } }
    public object Orientation { get { return F.Get("Orientation"); } set { F.Set("Orientation", value); } }

    /// <summary>The sub-range an edge border belongs to (left column, top row, bottom row, right column).</summary>
    internal Range Edge(int index)
    {
      return new Range(Sheet, Rects.Select(a => index == 7 ? new Rect(a.R1, a.C1, a.R2, a.C1) : index == 8 ? new Rect(a.R1, a.C1, a.R1, a.C2)
        : index == 9 ? new Rect(a.R2, a.C1, a.R2, a.C2) : index == 10 ? new Rect(a.R1, a.C2, a.R2, a.C2) : a).ToArray());
    }

    public object RowHeight
    {
      get { return Common(r => c => G.Line(r, 0, "RowHeight")); }
      set { foreach (var a in Rects) for (int r = a.R1; r <= a.R2; r++) G.SetLine(r, 0, "RowHeight", XL.Normalize("RowHeight", value)); }
    }

    public object ColumnWidth
    {
      get { return Common(r => c => G.Line(0, c, "ColumnWidth")); }
      set { foreach (var a in Rects) for (int c = a.C1; c <= a.C2; c++) G.SetLine(0, c, "ColumnWidth", XL.Normalize("ColumnWidth", value)); }
    }

    /// <summary>Fits columns (a columns range) to their longest shown line, or rows (a rows range) to their lines.</summary>
    public object AutoFit()
    {
      if (Mode == 0) throw XL.Fail("AutoFit method of Range class failed");
      lock (G)
        foreach (var a in Rects)
        {
          var best = new Dictionary<int, double>();
          foreach (long k in Grid.KeysIn(G.Values, a))
          {
            int r = Grid.RowOf(k), c = Grid.ColOf(k), line = Mode == 1 ? r : c;
            string[] lines = XL.Display(G.Values[k], G.Format(r, c, "NumberFormat") as string).Split('\n');
            int longest = lines.Max(l => l.Length);
            bool turned = !Equals(G.Format(r, c, "Orientation"), -4128) && !Equals(G.Format(r, c, "Orientation"), 0);
            double size = Mode == 2 ? (turned ? 2.0 : Math.Min(255, longest + 1.0)) : turned ? longest * 5.25 + 6 : 15.0 * lines.Length;
            double old; best[line] = best.TryGetValue(line, out old) ? Math.Max(old, size) : size;
          }
          foreach (var kv in best) if (Mode == 1) G.SetLine(kv.Key, 0, "RowHeight", kv.Value); else G.SetLine(0, kv.Key, "ColumnWidth", kv.Value);
        }
      return true;
    }

    // ---- structure ----

    /// <summary>Inserts cells above the range (the add-in asks for xlShiftDown); whole columns for a columns range.</summary>
    public object Insert(object Shift = null, object CopyOrigin = null) { Move(+1); return true; }

    /// <summary>Deletes the cells, shifting the rest up (the callers delete whole rows); whole columns for a columns range.</summary>
    public object Delete(object Shift = null) { Move(-1); return true; }

    void Move(int sign)
    {
      var before = Rects;
      foreach (var a in before.OrderByDescending(x => x.R1).ThenByDescending(x => x.C1))
      {
        bool down = a.FullRows || !a.FullCols;
        var m = down ? new LineMove(true, a.R1, sign * a.Rows, a.C1, a.C2) : new LineMove(false, a.C1, sign * a.Cols, a.R1, a.R2);
        G.Shift(m.Rows, m.At, m.N, m.Lo, m.Hi);
        Sheet.Moved(m);
      }
      Sheet.Changed(new Range(Sheet, before, Mode));
    }

    // ---- selection ----

    /// <summary>Selects the range on the active sheet and raises SheetSelectionChange, as a user's selection does.</summary>
    public object Select()
    {
      if (!Sheet.IsActive) throw XL.Fail("Select method of Range class failed");
      Sheet.Selection = With(0); Sheet.ActiveCellAt = Cell(Row, Column);
      Sheet.Parent.RaiseSelectionChange(Sheet, this);
      return true;
    }

    // ---- search, special cells, sort, filter ----

    /// <summary>
    /// Searches the shown values for What (wildcards * ? ~), after the top left cell (which is looked
    /// at last; the add-in passes no After), by rows or columns, forwards or backwards, wrapping around. LookIn,
    /// LookAt and SearchOrder are remembered between calls as in Excel. Null when nothing matches.
    /// </summary>
    public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null,
      XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
    {
      var app = Sheet.Application;
      if (!XL.Missing(LookAt)) app.FindLookAt = (XlLookAt)XL.Int(LookAt);
      if (!XL.Missing(SearchOrder)) app.FindOrder = (XlSearchOrder)XL.Int(SearchOrder);
      bool byRows = app.FindOrder == XlSearchOrder.xlByRows, back = SearchDirection == XlSearchDirection.xlPrevious;
      string what = What is double ? XL.General((double)What) : What is DateTime ? ((DateTime)What).ToShortDateString() : Convert.ToString(What);
      var rx = XL.Wildcard(what, app.FindLookAt == XlLookAt.xlWhole, XL.Bool(MatchCase, false));
      Func<int, int, long> order = (r, c) => byRows ? ((long)r << 20) + c : ((long)c << 21) + r;
      long start = order(Row, Column);
      var hits = new List<Tuple<long, int, int>>();
      lock (G)
        foreach (var a in Rects)
          foreach (long k in Grid.KeysIn(G.Values, a))
          {
            int r = Grid.RowOf(k), c = Grid.ColOf(k);
            if (rx.IsMatch(XL.Display(G.Values[k], G.Format(r, c, "NumberFormat") as string))) hits.Add(Tuple.Create(order(r, c), r, c));
          }
      if (hits.Count == 0) return null;
      var sorted = hits.OrderBy(h => h.Item1).ToList();
      var hit = back ? sorted.LastOrDefault(h => h.Item1 < start) ?? sorted.Last() : sorted.FirstOrDefault(h => h.Item1 > start) ?? sorted.First();
      return Cell(hit.Item2, hit.Item3);
    }

    /// <summary>
    /// xlCellTypeVisible: the range's cells in rows not hidden, limited to the used range (a single
    /// cell means the whole used range), as one area per run of visible rows.
    /// </summary>
    public Range SpecialCells(XlCellType Type, object Value = null)
    {
      if (Type != XlCellType.xlCellTypeVisible) throw XL.Fail("Only visible cells are kept by this stand-in");
      var used = Sheet.UsedRect;
      var src = First.Cells == 1 && Rects.Length == 1 ? new[] { used } : Rects;
      var result = new List<Rect>();
      foreach (var a in src)
      {
        int r2 = Math.Min(a.R2, used.R2), c2 = Math.Min(a.C2, used.C2);
        if (a.C1 > c2) continue;
        for (int r = a.R1; r <= r2; r++)
        {
          if (Sheet.Hidden(r)) continue;
          int end = r;
          while (end < r2 && !Sheet.Hidden(end + 1)) end++;
          result.Add(new Rect(r, a.C1, end, c2));
          r = end;
        }
      }
      if (result.Count == 0) throw XL.Fail("No cells were found.");
      return new Range(Sheet, result.ToArray());
    }

    /// <summary>
    /// Sorts the rows of the first area (within the used rows) by up to three key columns, values and
    /// cell formats moving together; blanks last. With a header (xlGuess on the sheet's AutoFilter range
    /// or a bold text first row) the first row stays.
    /// </summary>
    public object Sort(object Key1 = null, XlSortOrder Order1 = XlSortOrder.xlAscending, object Key2 = null, object Type = null,
      XlSortOrder Order2 = XlSortOrder.xlAscending, object Key3 = null, XlSortOrder Order3 = XlSortOrder.xlAscending,
      XlYesNoGuess Header = XlYesNoGuess.xlNo, object OrderCustom = null, object MatchCase = null,
      XlSortOrientation Orientation = XlSortOrientation.xlSortRows, XlSortMethod SortMethod = XlSortMethod.xlPinYin,
      XlSortDataOption DataOption1 = XlSortDataOption.xlSortNormal, XlSortDataOption DataOption2 = XlSortDataOption.xlSortNormal,
      XlSortDataOption DataOption3 = XlSortDataOption.xlSortNormal)
    {
      var f = First;
      var keys = new[] { Tuple.Create(Key1, Order1), Tuple.Create(Key2, Order2), Tuple.Create(Key3, Order3) }
        .Where(k => !XL.Missing(k.Item1))
        .Select(k => Tuple.Create(k.Item1 is Range ? ((Range)k.Item1).Column : k.Item1 is string ? XL.ParseRef((string)k.Item1).C1 : f.C1 + XL.Int(k.Item1) - 1, k.Item2 == XlSortOrder.xlDescending))
        .ToList();
      if (keys.Count == 0) throw XL.Fail("Sort method of Range class failed");
      var af = Sheet.Filter;
      bool header = Header == XlYesNoGuess.xlGuess &&
        (af != null && af.Rect.R1 == f.R1 || keys.All(k => G.Get(f.R1, k.Item1) is string && true.Equals(G.Format(f.R1, k.Item1, "Font.Bold"))));
      var used = Sheet.UsedRect;
      int top = header ? f.R1 + 1 : f.R1, bottom = Math.Min(f.R2, used.R2), right = Math.Max(keys.Max(k => k.Item1), Math.Min(f.C2, used.C2)), width = right - f.C1 + 1;
      lock (G)
      {
        var rows = new List<Tuple<int, object[], object[]>>();
        for (int r = top; r <= bottom; r++)
        {
          var vals = new object[width]; var fmts = new object[width];
          for (int c = f.C1; c <= right; c++)
          {
            Dictionary<string, Grid.Stamp> d; long k = Grid.Key(r, c);
            vals[c - f.C1] = G.Get(r, c);
            fmts[c - f.C1] = G.Formats.TryGetValue(k, out d) ? d : null;
          }
          rows.Add(Tuple.Create(r, vals, fmts));
        }
        var sorted = rows.OrderBy(x => x, Comparer<Tuple<int, object[], object[]>>.Create((x, y) =>
        {
          foreach (var k in keys) { int cmp = XL.Compare(x.Item2[k.Item1 - f.C1], y.Item2[k.Item1 - f.C1], k.Item2); if (cmp != 0) return cmp; }
          return x.Item1.CompareTo(y.Item1);
        })).ToList();
        for (int i = 0; i < sorted.Count; i++)
          for (int c = f.C1; c <= right; c++)
          {
            long k = Grid.Key(top + i, c);
            G.Put(top + i, c, sorted[i].Item2[c - f.C1]);
            var fm = (Dictionary<string, Grid.Stamp>)sorted[i].Item3[c - f.C1];
            if (fm == null) G.Formats.Remove(k); else G.Formats[k] = fm;
          }
      }
      if (af != null && af.Rect.Equals(f))
        af.Sort.SortFields.Set(keys.Select((k, i) => new SortField(new Range(Sheet, new Rect(f.R1, k.Item1, f.R2, k.Item1)), k.Item2 ? XlSortOrder.xlDescending : XlSortOrder.xlAscending, i + 1)));
      Sheet.Changed(this);
      return true;
    }

    /// <summary>
    /// Sets up the sheet's AutoFilter on this range (a single row: down its current region) and filters
    /// column Field by Criteria1/Criteria2 ("=x", "&lt;&gt;x", "&gt;5", "*part*", a value list with
    /// xlFilterValues); no criteria shows that column again.
    /// </summary>
    public object AutoFilter(object Field = null, object Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd, object Criteria2 = null, object VisibleDropDown = null)
    {
      var af = Sheet.Filter;
      if (af == null)
      {
        var f = First; var reg = Sheet.Region(f.R1, f.C1);
        Sheet.Filter = af = new AutoFilter(Sheet, f.Rows > 1 ? f : new Rect(f.R1, Math.Min(f.C1, reg.C1), Math.Max(f.R2, reg.R2), Math.Max(f.C2, reg.C2)));
      }
      int i = XL.Int(Field);
      if (i < 1 || i > af.Filters.Count) throw XL.Fail("AutoFilter method of Range class failed");
      af.Filters[i].Define(Criteria1, Operator, Criteria2);
      Sheet.ApplyFilter();
      return true;
    }
  }

  /// <summary>Lines inserted (N &gt; 0) or deleted at At, across the band Lo..Hi of the other direction.</summary>
  internal struct LineMove
  {
    public readonly bool Rows; public readonly int At, N, Lo, Hi;
    public LineMove(bool rows, int at, int n, int lo, int hi) { Rows = rows; At = at; N = n; Lo = lo; Hi = hi; }

    /// <summary>Moves a rectangle as Excel moves a reference; false when all its lines were deleted.</summary>
    public bool Apply(ref Rect a)
    {
      int lo = Rows ? a.C1 : a.R1, hi = Rows ? a.C2 : a.R2, p1 = Rows ? a.R1 : a.C1, p2 = Rows ? a.R2 : a.C2, max = Rows ? XL.MaxRows : XL.MaxCols;
      if (lo < Lo || hi > Hi || p1 == 1 && p2 == max) return true;
      if (N > 0) { if (p1 >= At) p1 += N; if (p2 >= At) p2 = Math.Min(max, p2 + N); if (p1 > max) return false; }
      else
      {
        int end = At - N - 1;
        if (p1 >= At && p2 <= end) return false;
        p1 = p1 < At ? p1 : p1 > end ? p1 + N : At;
        p2 = p2 < At ? p2 : p2 > end ? p2 + N : At - 1;
      }
      a = Rows ? new Rect(p1, a.C1, p2, a.C2) : new Rect(a.R1, p1, a.R2, p2);
      return true;
    }
  }

  public class Areas : IEnumerable
  {
    readonly Range range;
    internal Areas(Range range) { this.range = range; }
    public int Count { get { return range.Rects.Length; } }
    public Range this[int Index] { get { return new Range(range.Sheet, range.Rects[Index - 1]); } }
    public IEnumerator GetEnumerator() { return range.Rects.Select(a => new Range(range.Sheet, a)).GetEnumerator(); }
  }

  public class Interior
  {
    readonly IFormat f;
    internal Interior(IFormat f) { this.f = f; }
    public object Color { get { return f.Get("Interior.Color"); } set { f.Set("Interior.Color", value); } }
  }

  public class Font
  {
    readonly IFormat f;
    internal Font(IFormat f) { this.f = f; }
    public object Bold { get { return f.Get("Font.Bold"); } set { f.Set("Font.Bold", value); } }
    public object Color { get { return f.Get("Font.Color"); } set { f.Set("Font.Color", value); } }
    public object Size { get { return f.Get("Font.Size"); } set { f.Set("Font.Size", value); } }
  }

  /// <summary>The four edges of every cell (LineStyle), or one edge of the range (Item).</summary>
  public class Borders
  {
    readonly Range range;
    static readonly int[] Edges = { 7, 8, 9, 10 };
    internal Borders(Range range) { this.range = range; }
    [IndexerName("_Default")]
    public Border this[XlBordersIndex Index] { get { return get_Item(Index); } }
    public Border get_Item(XlBordersIndex Index) { return new Border(range.Edge((int)Index), (int)Index); }
    public object LineStyle
    {
      get { var s = Edges.Select(e => ((IFormat)range).Get("Border" + e)).Distinct().ToList(); return s.Count == 1 ? s[0] : null; }
      set { foreach (int e in Edges) ((IFormat)range).Set("Border" + e, value); }
    }
  }

  public class Border
  {
    readonly IFormat f; readonly int index;
    internal Border(IFormat f, int index) { this.f = f; this.index = index; }
    public object LineStyle { get { return f.Get("Border" + index); } set { f.Set("Border" + index, value); } }
  }

  /// <summary>Formats as shown: the fill of a colour scale over the cell's value, else the cell's own fill.</summary>
  public class DisplayFormat : IFormat
  {
    readonly Range range;
    internal DisplayFormat(Range range) { this.range = range; }
    public Interior Interior { get { return new Interior(this); } }
    object IFormat.Get(string prop)
    {
      if (prop != "Interior.Color") return ((IFormat)range).Get(prop);
      object first = null;
      foreach (var a in range.Rects)
        foreach (var rc in range.CellsOf(a))
        {
          object v = range.Sheet.ScaleColor(rc.Item1, rc.Item2) ?? range.Sheet.Grid.Format(rc.Item1, rc.Item2, prop);
          if (first == null) first = v; else if (!Equals(first, v)) return null;
        }
      return first;
    }
    void IFormat.Set(string prop, object value) { throw XL.Fail("DisplayFormat is read-only"); }
  }
}
