// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), kept in memory: AutoFilter and
// its filters, sort fields, colour-scale conditional formats, charts kept as plain data (type, title,
// legend, series values, points, data labels), and the Xl* enums the add-in uses (Excel's values).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
  // ---------------- AutoFilter and sorting ----------------

  public class AutoFilter
  {
    readonly Worksheet ws;
    internal Rect Rect;
    internal AutoFilter(Worksheet ws, Rect rect)
    {
      this.ws = ws; Rect = rect;
      Filters = new Filters(Enumerable.Range(0, rect.Cols).Select(i => new Filter()).ToList());
      Sort = new Sort();
    }
    public Range Range { get { return new Range(ws, Rect); } }
    public Filters Filters { get; private set; }
    public Sort Sort { get; private set; }
  }

  public class Filters : IEnumerable
  {
    readonly List<Filter> list;
    internal Filters(List<Filter> list) { this.list = list; }
    public int Count { get { return list.Count; } }
    public Filter this[int Index] { get { return list[Index - 1]; } }
    public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
  }

  /// <summary>One column's criteria. Reading a criterion that is not set fails, as in Excel.</summary>
  public class Filter
  {
    object c1, c2;
    public bool On { get; private set; }
    public XlAutoFilterOperator Operator { get; private set; }
    public object Criteria1 { get { if (!On || c1 == null) throw XL.Fail("Unable to get the Criteria1 property"); return c1; } }
    public object Criteria2 { get { if (!On || c2 == null) throw XL.Fail("Unable to get the Criteria2 property"); return c2; } }

    internal void Define(object crit1, XlAutoFilterOperator op, object crit2)
    {
      c1 = XL.Missing(crit1) ? null : crit1; c2 = XL.Missing(crit2) ? null : crit2;
      On = c1 != null || c2 != null; Operator = op;
    }

    internal bool Matches(object value, string text)
    {
      bool m1 = c1 == null || One(c1, value, text);
      if (c2 == null) return m1;
      bool m2 = One(c2, value, text);
      return Operator == XlAutoFilterOperator.xlOr ? m1 || m2 : m1 && m2;
    }

    /// <summary>A criterion: a value list (any element), or "op operand" with = &lt;&gt; &gt; &gt;= &lt; &lt;= and wildcards.</summary>
    static bool One(object crit, object value, string text)
    {
      var list = crit as Array;
      if (list != null) return list.Cast<object>().Any(x => One(x, value, text));
      string c = Convert.ToString(crit, CultureInfo.InvariantCulture), op = "=", operand = c;
      foreach (var p in new[] { "<>", ">=", "<=", "=", ">", "<" })
        if (c.StartsWith(p)) { op = p; operand = c.Substring(p.Length); break; }
      if (operand.Length == 0) return op == "=" ? value == null : op == "<>" && value != null;
      double num;
      bool numeric = value is double && double.TryParse(operand, NumberStyles.Float, CultureInfo.InvariantCulture, out num);
      int cmp = numeric ? ((double)value).CompareTo(double.Parse(operand, NumberStyles.Float, CultureInfo.InvariantCulture))
        : string.Compare(text, operand, StringComparison.CurrentCultureIgnoreCase);
      switch (op)
      {
        case "=": return numeric ? cmp == 0 : XL.Wildcard(operand, true, false).IsMatch(text);
        case "<>": return numeric ? cmp != 0 : !XL.Wildcard(operand, true, false).IsMatch(text);
        case ">": return value != null && cmp > 0;
        case ">=": return value != null && cmp >= 0;
        case "<": return value != null && cmp < 0;
        default: return value != null && cmp <= 0;
      }
    }
  }

  public class Sort
  {
    internal Sort() { SortFields = new SortFields(); }
    public SortFields SortFields { get; private set; }
  }

  public class SortFields : IEnumerable
  {
    List<SortField> list = new List<SortField>();
    internal void Set(IEnumerable<SortField> fields) { list = fields.ToList(); }
    public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
  }

  public class SortField
  {
    internal SortField(Range key, XlSortOrder order, int priority) { Key = key; Order = order; Priority = priority; }
    public Range Key { get; private set; }
    public XlSortOrder Order { get; private set; }
    public int Priority { get; private set; }
  }

  // ---------------- conditional formats ----------------

  public class FormatConditions
  {
    readonly Range range;
    internal FormatConditions(Range range) { this.range = range; }

    /// <summary>A 3-colour scale over the range (lowest value, 50th percentile, highest), Excel's default colours (the add-in asks for 3).</summary>
    public object AddColorScale(int ColorScaleType)
    {
      // ColorScaleType is ignored, so a 2 still gives three criteria here, whereas Excel builds a
      // two-colour scale with two criteria for it.
      var scale = new ColorScale(range.Sheet, range.Rects, new[] { 7039480.0, 8711167.0, 8109667.0 });
      range.Sheet.Scales.Add(scale);
      return scale;
    }
  }

  public class ColorScale
  {
    readonly Worksheet ws;
    internal readonly Rect[] Rects;
    readonly List<ColorScaleCriterion> criteria;
    internal ColorScale(Worksheet ws, Rect[] rects, double[] colors)
    {
      this.ws = ws; Rects = rects;
      criteria = colors.Select(c => new ColorScaleCriterion(c)).ToList();
      ColorScaleCriteria = new ColorScaleCriteria(criteria);
    }
    public ColorScaleCriteria ColorScaleCriteria { get; private set; }

    /// <summary>The colour for a value: blended between the criteria colours by its place among the range's numbers.</summary>
    internal double ColorFor(double v)
    {
      var nums = Rects.SelectMany(a => Grid.KeysIn(ws.Grid.Values, a)).Select(k => ws.Grid.Values[k]).OfType<double>().OrderBy(x => x).ToList();
      var colors = criteria.Select(c => Convert.ToDouble(c.FormatColor.Color)).ToList();
      double lo = nums.First(), hi = nums.Last();
      if (hi == lo) return colors[0];
      double pos = (nums.Count - 1) * 0.5, mid = nums[(int)pos] + (pos % 1) * (nums[Math.Min((int)pos + 1, nums.Count - 1)] - nums[(int)pos]);
      return v <= mid ? XL.Blend(colors[0], colors[1], mid == lo ? 1 : (v - lo) / (mid - lo)) : XL.Blend(colors[1], colors[2], (v - mid) / (hi - mid));
    }
  }

  public class ColorScaleCriteria
  {
    readonly List<ColorScaleCriterion> list;
    internal ColorScaleCriteria(List<ColorScaleCriterion> list) { this.list = list; }
    public ColorScaleCriterion this[object Index] { get { return list[XL.Int(Index) - 1]; } }
  }

  public class ColorScaleCriterion
  {
    internal ColorScaleCriterion(double color) { FormatColor = new FormatColor { Color = color }; }
    public FormatColor FormatColor { get; private set; }
  }

  public class FormatColor
  {
    object color;
    public object Color { get { return color; } set { color = Convert.ToDouble(value); } }
  }

  // ---------------- charts ----------------

  public class ChartObjects : IEnumerable
  {
    readonly Worksheet ws;
    readonly List<ChartObject> list = new List<ChartObject>();
    internal ChartObjects(Worksheet ws) { this.ws = ws; }
    internal ChartObject this[object Index] { get { return list[XL.Int(Index) - 1]; } }
    public IEnumerator GetEnumerator() { return list.GetEnumerator(); }

    /// <summary>A new, empty embedded chart (its place and size are not kept).</summary>
    public ChartObject Add(double Left, double Top, double Width, double Height)
    {
      var o = new ChartObject { Chart = new Chart() };
      list.Add(o);
      return o;
    }
  }

  public class ChartObject
  {
    public Chart Chart { get; internal set; }
  }

  public class Chart
  {
    readonly List<Series> series = new List<Series>();
    readonly ChartTitle title = new ChartTitle();
    readonly Legend legend = new Legend();
    bool hasTitle;

    public XlChartType ChartType { get; set; } = XlChartType.xlColumnClustered;
    public bool HasLegend { get; set; } = true;
    public bool HasTitle { get { return hasTitle; } set { hasTitle = value; if (!value) title.Text = ""; } }
    public ChartTitle ChartTitle { get { if (!hasTitle) throw XL.Fail("This object has no title."); return title; } }
    public Legend Legend { get { if (!HasLegend) throw XL.Fail("This object has no legend."); return legend; } }

    /// <summary>
    /// Series from a block of cells, one per column (the add-in plots by columns, then gives series 1
    /// its own values and categories and the chart its title).
    /// </summary>
    public void SetSourceData(Range Source, object PlotBy = null)
    {
      // PlotBy is ignored, and every column always becomes a series, whereas Excel, given no
      // PlotBy, may plot by rows depending on the block's shape.
      var raw = Source.Value2;
      var data = raw as object[,] ?? new object[,] { { raw } };
      int lr = data.GetLowerBound(0), lc = data.GetLowerBound(1), points = data.GetLength(0);
      series.Clear();
      for (int c = 0; c < data.GetLength(1); c++)
        series.Add(new Series
        {
          Values = Enumerable.Range(0, points).Select(p => (object)(data[lr + p, lc + c] is double ? (double)data[lr + p, lc + c] : 0.0)).ToArray(),
          XValues = Enumerable.Range(1, points).Select(p => (object)p.ToString()).ToArray(),
        });
    }

    /// <summary>One of the chart's series.</summary>
    public object SeriesCollection(object Index = null)
    {
      // This always returns one series or fails, whereas Excel called without Index returns the
      // SeriesCollection object itself.
      int i = XL.Int(Index);
      if (i < 1 || i > series.Count) throw XL.Fail("Invalid series index");
      return series[i - 1];
    }

    /// <summary>Turns on data labels on every point of every series, showing the value (the add-in's Type).</summary>
    public void ApplyDataLabels(XlDataLabelsType Type = XlDataLabelsType.xlDataLabelsShowValue, object LegendKey = null, object AutoText = null,
      object HasLeaderLines = null, object ShowSeriesName = null, object ShowCategoryName = null, object ShowValue = null,
      object ShowPercentage = null, object ShowBubbleSize = null, object Separator = null)
    {
      // Every argument is ignored, and each label is set to show only its value, whereas in Excel,
      // Type chooses what the labels show (for example percentages) and the Show arguments
      // override it.
      foreach (var s in series) s.Label();
    }
  }

  public class ChartTitle
  {
    public string Text { get; set; } = "";
    public Font Font { get; } = new Font(new Fmt());
  }

  public class Legend
  {
    public XlLegendPosition Position { get; set; } = XlLegendPosition.xlLegendPositionRight;
  }

  public class Series
  {
    readonly List<Point> points = new List<Point>();
    List<DataLabel> labels;

    public object Values { get; set; }
    public object XValues { get; set; }

    /// <summary>The values as numbers (the cells' numbers, or the numbers the add-in set).</summary>
    internal List<double> Numbers()
    {
      var arr = Values as Array;
      return arr == null ? new List<double>() : arr.Cast<object>().Select(x => Convert.ToDouble(x)).ToList();
    }

    internal void Label()
    {
      labels = Numbers().Select((v, i) => new DataLabel(this, i) { ShowValue = true }).ToList();
    }

    /// <summary>The series' data labels (after ApplyDataLabels).</summary>
    public object DataLabels(object Index = null)
    {
      // Index is ignored and all the labels come back, whereas Excel given an Index returns just
      // that one DataLabel.
      if (labels == null) throw XL.Fail("Unable to get the DataLabels property of the Series class");
      return new DataLabels(labels);
    }

    /// <summary>One of the series' points (one per value).</summary>
    public object Points(object Index = null)
    {
      // This always returns one point or fails, whereas Excel called without Index returns the
      // Points collection.
      int n = Numbers().Count;
      while (points.Count < n) points.Add(new Point());
      int i = XL.Int(Index);
      if (i < 1 || i > n) throw XL.Fail("Invalid point index");
      return points[i - 1];
    }
  }

  public class Point
  {
    public Interior Interior { get; } = new Interior(new Fmt());
  }

  public class DataLabels : IEnumerable
  {
    readonly List<DataLabel> list;
    internal DataLabels(List<DataLabel> list) { this.list = list; }
    public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
  }

  /// <summary>A point's label; its Text shows the value and/or the percentage of the series total, joined by Separator.</summary>
  public class DataLabel
  {
    readonly Series series; readonly int index;
    internal DataLabel(Series series, int index) { this.series = series; this.index = index; }
    public XlDataLabelPosition Position { get; set; } = XlDataLabelPosition.xlLabelPositionBestFit;
    public object Separator { get; set; } = ", ";
    public object ShowValue { get; set; } = false;
    public object ShowPercentage { get; set; } = false;
    public Font Font { get; } = new Font(new Fmt());
    public string Text
    {
      get
      {
        var nums = series.Numbers();
        double v = index < nums.Count ? nums[index] : 0, sum = nums.Sum();
        var parts = new List<string>();
        if (Convert.ToBoolean(ShowValue)) parts.Add(XL.General(v));
        if (Convert.ToBoolean(ShowPercentage)) parts.Add((sum == 0 ? 0 : v / sum).ToString("0%", CultureInfo.InvariantCulture));
        return string.Join(Convert.ToString(Separator), parts);
      }
    }
  }

  // ---------------- enums (Excel's values) ----------------

  public enum XlAutoFilterOperator { xlAnd = 1, xlOr = 2, xlFilterValues = 7 }
  public enum XlBordersIndex { xlEdgeBottom = 9 }
  public enum XlCellType { xlCellTypeVisible = 12 }
  public enum XlChartType { xlColumnClustered = 51, xlPie = 5 }
  public enum XlDataLabelPosition { xlLabelPositionBestFit = 5 }
  public enum XlDataLabelsType { xlDataLabelsShowValue = 2 }
  public enum XlFindLookIn { xlValues = -4163 }
  public enum XlHAlign { xlHAlignCenter = -4108 }
  public enum XlInsertShiftDirection { xlShiftDown = -4121 }
  public enum XlLegendPosition { xlLegendPositionBottom = -4107, xlLegendPositionRight = -4152 }
  public enum XlLineStyle { xlContinuous = 1, xlDouble = -4119 }
  public enum XlLookAt { xlWhole = 1, xlPart = 2 }
  public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
  public enum XlRowCol { xlColumns = 2 }
  public enum XlSearchDirection { xlNext = 1, xlPrevious = 2 }
  public enum XlSearchOrder { xlByRows = 1, xlByColumns = 2 }
  public enum XlSortDataOption { xlSortNormal = 0 }
  public enum XlSortMethod { xlPinYin = 1 }
  public enum XlSortOrder { xlAscending = 1, xlDescending = 2 }
  public enum XlSortOrientation { xlSortRows = 2 }
  public enum XlVAlign { xlVAlignCenter = -4108 }
  public enum XlYesNoGuess { xlGuess = 0, xlNo = 2 }
}
