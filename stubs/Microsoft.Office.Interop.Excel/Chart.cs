// Stands in for Excel's interop (Microsoft.Office.Interop.Excel): the charts of an .xlsx sheet as
// NPOI keeps them; the series of scatter charts are read and pointed at new ranges.
using System;
using System.Collections.Generic;
using NPOI.OpenXmlFormats.Dml.Chart;
using NPOI.XSSF.UserModel;

namespace Microsoft.Office.Interop.Excel {
  public class ChartObjects {
    private readonly List<XSSFChart> _charts;

    internal ChartObjects(List<XSSFChart> charts) {
      _charts = charts;
    }

    public int Count {
      get {
        return _charts.Count;
      }
    }

    /// <summary>
    /// 1-based.
    /// </summary>
    public ChartObject Item(int index) {
      return new ChartObject(new Chart(_charts[index - 1]));
    }
  }

  public class ChartObject {
    private readonly Chart _chart;

    internal ChartObject(Chart chart) {
      _chart = chart;
    }

    public Chart Chart {
      get {
        return _chart;
      }
    }
  }

  public class Chart {
    private readonly XSSFChart _chart;

    internal Chart(XSSFChart chart) {
      _chart = chart;
    }

    /// <summary>
    /// Null for a chart without a title.
    /// </summary>
    public ChartTitle ChartTitle {
      get {
        XSSFRichTextString title = _chart.Title;
        return title == null ? null : new ChartTitle(title.String);
      }
    }

    public object SeriesCollection(object index) {
      var series = new List<Series>();
      foreach (CT_ScatterChart scatter in _chart.GetCTChart().plotArea.scatterChart) {
        foreach (CT_ScatterSer ser in scatter.ser) {
          series.Add(new Series(ser));
        }
      }
      return new SeriesCollection(series);
    }
  }

  public class ChartTitle {
    private readonly string _text;

    internal ChartTitle(string text) {
      _text = text;
    }

    public string Text {
      get {
        return _text;
      }
    }
  }

  public class SeriesCollection {
    private readonly List<Series> _series;

    internal SeriesCollection(List<Series> series) {
      _series = series;
    }

    public int Count {
      get {
        return _series.Count;
      }
    }

    /// <summary>
    /// 1-based.
    /// </summary>
    public Series Item(int index) {
      return _series[index - 1];
    }
  }

  public class Series {
    private readonly CT_ScatterSer _ser;

    internal Series(CT_ScatterSer ser) {
      _ser = ser;
    }

    public string Name {
      get {
        CT_SerTx tx = _ser.tx;
        if (tx.strRef != null) {
          return tx.strRef.strCache.pt[0].v;
        }
        return tx.v;
      }
    }

    /// <summary>
    /// =SERIES(name;x range;y range;order). Writing it points the x and y values at the ranges
    /// given; their cached values are dropped, so the chart reads the cells when it is opened.
    /// </summary>
    public string Formula {
      get {
        string name = _ser.tx.strRef != null ? _ser.tx.strRef.f : "\"" + _ser.tx.v + "\"";
        return string.Format("=SERIES({0};{1};{2};{3})", name, _ser.xVal.numRef.f, _ser.yVal.numRef.f, _ser.order.val);
      }
      set {
        string[] parts = value.Substring(0, value.Length - 1).Split(';');
        int n = parts.Length;
        if (n < 4) {
          throw new ArgumentException("Cannot interpret " + value);
        }
        _ser.xVal.numRef.f = parts[n - 3];
        _ser.xVal.numRef.numCache = null;
        _ser.yVal.numRef.f = parts[n - 2];
        _ser.yVal.numRef.numCache = null;
      }
    }
  }
}
