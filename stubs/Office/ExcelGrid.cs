// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), kept in memory: the cell store
// of a worksheet (values and formats), A1 references, value conversion and number formatting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
  /// <summary>A rectangle of cells, 1-based and inclusive.</summary>
  internal struct Rect
  {
    public int R1, C1, R2, C2;
    public Rect(int r1, int c1, int r2, int c2)
    {
      R1 = Math.Min(r1, r2); R2 = Math.Max(r1, r2); C1 = Math.Min(c1, c2); C2 = Math.Max(c1, c2);
      if (R1 < 1 || C1 < 1 || R2 > XL.MaxRows || C2 > XL.MaxCols) throw XL.Fail("Cell reference out of the sheet");
    }
    public int Rows { get { return R2 - R1 + 1; } }
    public int Cols { get { return C2 - C1 + 1; } }
    public long Cells { get { return (long)Rows * Cols; } }
    public bool FullRows { get { return C1 == 1 && C2 == XL.MaxCols; } }
    public bool FullCols { get { return R1 == 1 && R2 == XL.MaxRows; } }
    public bool Has(int r, int c) { return r >= R1 && r <= R2 && c >= C1 && c <= C2; }
  }

  /// <summary>Format holder: a range's cells, or a chart part's own settings.</summary>
  internal interface IFormat { object Get(string prop); void Set(string prop, object value); }

  internal sealed class Fmt : IFormat
  {
    readonly Dictionary<string, object> props = new Dictionary<string, object>();
    public object Get(string prop) { object v; return props.TryGetValue(prop, out v) ? v : XL.Default(prop); }
    public void Set(string prop, object value) { props[prop] = XL.Normalize(prop, value); }
  }

  /// <summary>
  /// A worksheet's cells. Values by cell; formats by cell, whole row (col 0), whole column (row 0)
  /// or whole sheet (0,0), each setting stamped so the latest one that covers a cell wins.
  /// Row and column properties (height, width, hidden) live on the row and column keys.
  /// </summary>
  internal sealed class Grid
  {
    internal struct Stamp { public long Seq; public object Value; }
    internal readonly Dictionary<long, object> Values = new Dictionary<long, object>();
    internal readonly Dictionary<long, Dictionary<string, Stamp>> Formats = new Dictionary<long, Dictionary<string, Stamp>>();
    long seq;

    internal static long Key(int r, int c) { return ((long)r << 20) | (long)c; }
    internal static int RowOf(long k) { return (int)(k >> 20); }
    internal static int ColOf(long k) { return (int)(k & 0xFFFFF); }

    internal object Get(int r, int c) { lock (this) { object v; return Values.TryGetValue(Key(r, c), out v) ? v : null; } }
    internal void Put(int r, int c, object v) { lock (this) { if (v == null) Values.Remove(Key(r, c)); else Values[Key(r, c)] = v; } }

    /// <summary>Keys of a dictionary inside a rectangle, found the cheaper way.</summary>
    internal static List<long> KeysIn<T>(Dictionary<long, T> d, Rect a)
    {
      var keys = new List<long>();
      if (a.Cells <= d.Count)
      {
        for (int r = a.R1; r <= a.R2; r++)
          for (int c = a.C1; c <= a.C2; c++) if (d.ContainsKey(Key(r, c))) keys.Add(Key(r, c));
      }
      else foreach (long k in d.Keys) if (a.Has(RowOf(k), ColOf(k))) keys.Add(k);
      return keys;
    }

    internal void ClearValues(Rect a) { lock (this) foreach (long k in KeysIn(Values, a)) Values.Remove(k); }

    internal object Format(int r, int c, string prop)
    {
      lock (this)
      {
        Stamp best = default(Stamp);
        foreach (long k in new[] { Key(r, c), Key(r, 0), Key(0, c), Key(0, 0) })
        {
          Dictionary<string, Stamp> d; Stamp s;
          if (!Formats.TryGetValue(k, out d)) continue;
          if (d.TryGetValue(prop, out s) && s.Seq > best.Seq) best = s;
          if (d.TryGetValue("*", out s) && s.Seq > best.Seq) best = s;
        }
        return best.Value ?? XL.Default(prop);
      }
    }

    void Stamp1(long key, string prop, object v, long s)
    {
      Dictionary<string, Stamp> d;
      if (!Formats.TryGetValue(key, out d)) Formats[key] = d = new Dictionary<string, Stamp>();
      d[prop] = new Stamp { Seq = s, Value = v };
    }

    /// <summary>Sets a format on a rectangle: whole sheet, whole columns or rows, or cell by cell.</summary>
    internal void SetFormat(Rect a, string prop, object v)
    {
      lock (this)
      {
        long s = ++seq;
        if (a.FullRows && a.FullCols) Stamp1(Key(0, 0), prop, v, s);
        else if (a.FullCols) for (int c = a.C1; c <= a.C2; c++) Stamp1(Key(0, c), prop, v, s);
        else if (a.FullRows) for (int r = a.R1; r <= a.R2; r++) Stamp1(Key(r, 0), prop, v, s);
        else for (int r = a.R1; r <= a.R2; r++) for (int c = a.C1; c <= a.C2; c++) Stamp1(Key(r, c), prop, v, s);
      }
    }

    /// <summary>ClearFormats: drops the cells' own formats; covers row/column/sheet formats if any.</summary>
    internal void ClearFormats(Rect a)
    {
      lock (this)
      {
        bool coarse = false;
        foreach (long k in KeysIn(Formats, a)) Formats.Remove(k);
        foreach (var kv in Formats)
        {
          int r = RowOf(kv.Key), c = ColOf(kv.Key);
          if (kv.Value.Keys.Any(p => !XL.IsLineProp(p)) && (r == 0 || (r >= a.R1 && r <= a.R2)) && (c == 0 || (c >= a.C1 && c <= a.C2))) { coarse = true; break; }
        }
        if (coarse) SetFormat(a, "*", null);
      }
    }

    /// <summary>Row or column property (RowHeight, ColumnWidth, Hidden) on a row key (r,0) or column key (0,c).</summary>
    internal object Line(int r, int c, string prop)
    {
      lock (this)
      {
        Dictionary<string, Stamp> d; Stamp s;
        return Formats.TryGetValue(Key(r, c), out d) && d.TryGetValue(prop, out s) ? s.Value : XL.Default(prop);
      }
    }
    internal void SetLine(int r, int c, string prop, object v) { lock (this) Stamp1(Key(r, c), prop, v, ++seq); }

    /// <summary>
    /// Moves cells along rows (rows=true) or columns from position at by n (n &lt; 0 deletes -n lines
    /// first), only within the band lo..hi of the other direction; whole-line entries move when the band
    /// is the whole width.
    /// </summary>
    internal void Shift(bool rows, int at, int n, int lo, int hi)
    {
      lock (this) { ShiftDict(Values, rows, at, n, lo, hi); ShiftDict(Formats, rows, at, n, lo, hi); }
    }

    static void ShiftDict<T>(Dictionary<long, T> d, bool rows, int at, int n, int lo, int hi)
    {
      int max = rows ? XL.MaxRows : XL.MaxCols, width = rows ? XL.MaxCols : XL.MaxRows;
      var moved = new List<KeyValuePair<long, T>>();
      foreach (var kv in d.ToList())
      {
        int r = RowOf(kv.Key), c = ColOf(kv.Key), p = rows ? r : c, q = rows ? c : r;
        bool inBand = q == 0 ? lo == 1 && hi == width : q >= lo && q <= hi;
        if (p == 0 || !inBand || p < at) continue;
        d.Remove(kv.Key);
        if (n < 0 && p < at - n) continue;
        int np = p + n;
        if (np >= 1 && np <= max) moved.Add(new KeyValuePair<long, T>(rows ? Key(np, c) : Key(r, np), kv.Value));
      }
      foreach (var kv in moved) d[kv.Key] = kv.Value;
    }

    /// <summary>The cells holding a value or a format of their own, or null on an empty sheet.</summary>
    internal Rect? Used()
    {
      lock (this)
      {
        int r1 = int.MaxValue, c1 = int.MaxValue, r2 = 0, c2 = 0;
        Action<long> take = k => { int r = RowOf(k), c = ColOf(k); r1 = Math.Min(r1, r); r2 = Math.Max(r2, r); c1 = Math.Min(c1, c); c2 = Math.Max(c2, c); };
        foreach (long k in Values.Keys) take(k);
        foreach (var kv in Formats)
          if (RowOf(kv.Key) > 0 && ColOf(kv.Key) > 0 && kv.Value.Keys.Any(p => p != "*")) take(kv.Key);
        return r2 == 0 ? (Rect?)null : new Rect(r1, c1, r2, c2);
      }
    }
  }

  /// <summary>Helpers: references, conversions and Excel's display of values.</summary>
  internal static class XL
  {
    internal const int MaxRows = 1048576, MaxCols = 16384;
    internal const int ErrNA = -2146826246;   // #N/A, as a cell error reads back through interop
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    internal static bool Missing(object o) { return o == null || o is System.Reflection.Missing; }
    internal static COMException Fail(string what) { return new COMException(what, unchecked((int)0x800A03EC)); }
    internal static int Int(object o) { return o is string ? int.Parse((string)o, Inv) : Convert.ToInt32(o, Inv); }
    internal static bool Bool(object o, bool dflt) { return Missing(o) ? dflt : Convert.ToBoolean(o, Inv); }

    /// <summary>A column given as a number or as letters ("A", "AB").</summary>
    internal static int Col(object o)
    {
      var s = o as string;
      if (s == null || s.All(char.IsDigit)) return Int(o);
      int c = 0;
      foreach (char ch in s.ToUpperInvariant()) c = c * 26 + ch - 'A' + 1;
      return c;
    }

    internal static string ColName(int c)
    {
      var sb = new StringBuilder();
      for (; c > 0; c = (c - 1) / 26) sb.Insert(0, (char)('A' + (c - 1) % 26));
      return sb.ToString();
    }

    static readonly Regex RefRx = new Regex(@"^\$?([A-Za-z]{0,3})\$?(\d*)$");

    /// <summary>Parses "A1", "$A$1:B2", "A:C", "3:5" into a rectangle.</summary>
    internal static Rect ParseRef(string s)
    {
      var parts = s.Trim().Split(':');
      if (parts.Length > 2) throw Fail("Bad reference " + s);
      var ends = parts.Select(p => RefRx.Match(p.Trim())).ToArray();
      if (ends.Any(m => !m.Success || m.Groups[1].Length + m.Groups[2].Length == 0)) throw Fail("Bad reference " + s);
      Func<Match, int, int> col = (m, d) => m.Groups[1].Length > 0 ? Col(m.Groups[1].Value) : d;
      Func<Match, int, int> row = (m, d) => m.Groups[2].Length > 0 ? int.Parse(m.Groups[2].Value, Inv) : d;
      var a = ends[0]; var b = ends[ends.Length - 1];
      return new Rect(row(a, 1), col(a, 1), row(b, MaxRows), col(b, MaxCols));
    }

    /// <summary>The address of a rectangle ("$A$1:$B$2", "$A:$A", "$3:$3"; R1C1 with r1c1).</summary>
    internal static string Address(Rect a, bool rowAbs, bool colAbs, bool r1c1)
    {
      string rp = rowAbs ? "$" : "", cp = colAbs ? "$" : "";
      if (r1c1)
      {
        if (a.FullCols && !a.FullRows) return a.C1 == a.C2 ? "C" + a.C1 : "C" + a.C1 + ":C" + a.C2;
        if (a.FullRows && !a.FullCols) return a.R1 == a.R2 ? "R" + a.R1 : "R" + a.R1 + ":R" + a.R2;
        string s1 = "R" + a.R1 + "C" + a.C1;
        return a.Cells == 1 ? s1 : s1 + ":R" + a.R2 + "C" + a.C2;
      }
      if (a.FullCols && !a.FullRows) return cp + ColName(a.C1) + ":" + cp + ColName(a.C2);
      if (a.FullRows && !a.FullCols) return rp + a.R1 + ":" + rp + a.R2;
      string one = cp + ColName(a.C1) + rp + a.R1;
      return a.Cells == 1 ? one : one + ":" + cp + ColName(a.C2) + rp + a.R2;
    }

    static readonly Regex NumberRx = new Regex(@"^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$");

    /// <summary>
    /// A value as Excel stores it: numbers and dates as double, "" as empty, and text typed into a
    /// cell not formatted as text ("@") read as a number or TRUE/FALSE when it is one ('x keeps x as text).
    /// </summary>
    internal static object ToCell(object v, bool textFormat)
    {
      if (Missing(v) || v is DBNull) return null;
      var s = v as string;
      if (s != null)
      {
        if (s.Length == 0) return null;
        if (textFormat) return s;
        if (s[0] == '\'') return s.Length > 1 ? s.Substring(1) : null;
        if (NumberRx.IsMatch(s)) return double.Parse(s, NumberStyles.Float, Inv);
        if (s.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
        if (s.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false;
        return s;
      }
      if (v is bool || v is double) return v;
      if (v is DateTime) return ((DateTime)v).ToOADate();
      if (v is char) return v.ToString();
      if (v is Enum) return (double)Convert.ToInt64(v, Inv);
      if (v is IConvertible && v.GetType().IsPrimitive || v is decimal) return Convert.ToDouble(v, Inv);
      throw new ArgumentException("Excel cannot hold a value of type " + v.GetType().Name);
    }

    /// <summary>Excel's "General" display of a number (up to 11 characters).</summary>
    internal static string General(double d)
    {
      if (d == Math.Floor(d) && Math.Abs(d) < 1e11) return d.ToString("0", Inv);
      string s = d.ToString("G10", Inv);
      return s.Contains("E") ? d.ToString("0.#####E+00", Inv) : s;
    }

    /// <summary>A cell's value as shown, under its number format.</summary>
    internal static string Display(object v, string fmt)
    {
      if (v == null) return "";
      if (v is bool) return (bool)v ? "TRUE" : "FALSE";
      if (v is int) return (int)v == ErrNA ? "#N/A" : "#VALUE!";
      if (!(v is double)) return v.ToString();
      double d = (double)v;
      if (string.IsNullOrEmpty(fmt) || fmt == "General" || fmt == "@") return General(d);
      try
      {
        string date = DateFormat(fmt);
        if (date != null) return DateTime.FromOADate(d).ToString(date, Inv);
        return d.ToString(fmt.Replace("\"", "'"), Inv);
      }
      catch (Exception) { return General(d); }
    }

    static readonly Regex DateTokenRx = new Regex("\"[^\"]*\"|AM/PM|A/P|y+|m+|d+|h+|s+|.", RegexOptions.IgnoreCase);

    /// <summary>Excel date/time format to .NET's, or null when the format is not a date format.</summary>
    internal static string DateFormat(string fmt)
    {
      var tokens = DateTokenRx.Matches(fmt).Cast<Match>().Select(m => m.Value).ToList();
      if (!tokens.Any(t => "ymdhs".IndexOf(char.ToLowerInvariant(t[0])) >= 0 && t.Length > 0 && char.IsLetter(t[0]))) return null;
      bool ampm = tokens.Any(t => t.StartsWith("AM/", StringComparison.OrdinalIgnoreCase) || t.StartsWith("A/", StringComparison.OrdinalIgnoreCase));
      var sb = new StringBuilder();
      for (int i = 0; i < tokens.Count; i++)
      {
        string t = tokens[i], l = t.ToLowerInvariant();
        if (l[0] == 'm' && l.All(ch => ch == 'm'))
        {
          bool minutes = l.Length <= 2 && (tokens.Take(i).Reverse().FirstOrDefault(x => char.IsLetter(x[0]) && x.Length > 0)?.ToLowerInvariant().StartsWith("h") == true
            || tokens.Skip(i + 1).FirstOrDefault(x => char.IsLetter(x[0]))?.ToLowerInvariant().StartsWith("s") == true);
          sb.Append(minutes ? l : t.ToUpperInvariant());
        }
        else if (l[0] == 'y' || l[0] == 'd' || l[0] == 's') sb.Append(l[0] == 'y' && l.Length <= 2 ? "yy" : l);
        else if (l[0] == 'h') sb.Append(ampm ? l : l.ToUpperInvariant());
        else if (l == "am/pm" || l == "a/p") sb.Append("tt");
        else if (t[0] == '"') sb.Append("'" + t.Trim('"') + "'");
        else if (char.IsLetterOrDigit(t[0])) sb.Append(t);
        else sb.Append('\\').Append(t);
      }
      return sb.ToString();
    }

    internal static bool IsLineProp(string p) { return p == "RowHeight" || p == "ColumnWidth" || p == "Hidden"; }

    internal static object Default(string prop)
    {
      switch (prop)
      {
        case "Interior.Color": return 16777215.0;
        case "Font.Color": return 0.0;
        case "Font.Bold": case "WrapText": case "Hidden": return false;
        case "Font.Size": return 11.0;
        case "NumberFormat": return "General";
        case "HorizontalAlignment": return 1;        // xlGeneral
        case "VerticalAlignment": return -4107;      // xlBottom
        case "Orientation": return -4128;            // xlHorizontal
        case "RowHeight": return 15.0;
        case "ColumnWidth": return 8.43;
        default: return prop.StartsWith("Border") ? (object)(-4142) : null;   // xlLineStyleNone
      }
    }

    /// <summary>A format setting as Excel reads it back: colours and sizes as double, flags as bool, enums as int.</summary>
    internal static object Normalize(string prop, object v)
    {
      if (v == null || v is string) return v;
      if (prop.EndsWith("Color") || prop.EndsWith("Size") || prop == "RowHeight" || prop == "ColumnWidth") return Convert.ToDouble(v, Inv);
      if (prop.EndsWith("Bold") || prop == "WrapText" || prop == "Hidden") return Convert.ToBoolean(v, Inv);
      if (v is Enum || v is IConvertible && v.GetType().IsPrimitive && !(v is bool)) return Convert.ToInt32(v, Inv);
      return v;
    }

    /// <summary>Excel's sort order: numbers, text, logicals, errors; blanks always last.</summary>
    internal static int Compare(object a, object b, bool descending)
    {
      if (a == null || b == null) return a == null ? (b == null ? 0 : 1) : -1;
      Func<object, int> rank = v => v is double ? 0 : v is string ? 1 : v is bool ? 2 : 3;
      int ra = rank(a), rb = rank(b), cmp;
      if (ra != rb) cmp = ra.CompareTo(rb);
      else if (a is string) cmp = string.Compare((string)a, (string)b, StringComparison.CurrentCultureIgnoreCase);
      else cmp = ((IComparable)a).CompareTo(b);
      return descending ? -cmp : cmp;
    }

    /// <summary>Wildcard pattern (* ? ~) as a regex, whole or part of the text.</summary>
    internal static Regex Wildcard(string pattern, bool whole, bool matchCase)
    {
      var sb = new StringBuilder();
      for (int i = 0; i < pattern.Length; i++)
      {
        char ch = pattern[i];
        if (ch == '~' && i + 1 < pattern.Length) sb.Append(Regex.Escape(pattern[++i].ToString()));
        else if (ch == '*') sb.Append(".*");
        else if (ch == '?') sb.Append('.');
        else sb.Append(Regex.Escape(ch.ToString()));
      }
      string rx = whole ? "^" + sb + "$" : sb.ToString();
      return new Regex(rx, RegexOptions.Singleline | (matchCase ? RegexOptions.None : RegexOptions.IgnoreCase));
    }

    /// <summary>An OLE colour (R + G*256 + B*65536) between two others, t in 0..1.</summary>
    internal static double Blend(double from, double to, double t)
    {
      int a = (int)from, b = (int)to, result = 0;
      for (int shift = 0; shift <= 16; shift += 8)
      {
        int ca = (a >> shift) & 255, cb = (b >> shift) & 255;
        result |= (int)Math.Round(ca + (cb - ca) * t) << shift;
      }
      return result;
    }
  }
}
