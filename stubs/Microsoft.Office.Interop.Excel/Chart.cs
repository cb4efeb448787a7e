// Stands in for Excel's interop (Microsoft.Office.Interop.Excel): the charts of an .xlsx sheet as
// NPOI keeps them; the series of scatter charts are read and pointed at new ranges.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NPOI.OpenXmlFormats.Dml.Chart;
using NPOI.XSSF.UserModel;

namespace Microsoft.Office.Interop.Excel {
  /// <summary>
  /// A collection counted from 1, as Excel's are.
  /// </summary>
  public abstract class OneBased<T> {
    private readonly List<T> _items;

    internal OneBased(List<T> items) {
      _items = items;
    }

    public int Count {
      get {
        return _items.Count;
      }
    }

    public T Item(int index) {
      return _items[index - 1];
    }
  }

  public class ChartObjects : OneBased<ChartObject> {
    internal ChartObjects(List<ChartObject> charts) : base(charts) {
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

    public bool HasTitle {
      get {
        return _chart.Title != null;
      }
    }

    /// <summary>
    /// Fails for a chart without a title, as Excel's does.
    /// </summary>
    public ChartTitle ChartTitle {
      get {
        XSSFRichTextString title = _chart.Title;
        if (title == null) {
          throw new COMException("The chart has no title");
        }
        return new ChartTitle(title.String);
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

  public class SeriesCollection : OneBased<Series> {
    internal SeriesCollection(List<Series> series) : base(series) {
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
    /// =SERIES(name,x range,y range,order), as Excel gives it. Writing it points the x and y values
    /// at the ranges given; their cached values are dropped, so the chart reads the cells when it is
    /// opened.
    /// </summary>
    public string Formula {
      get {
        string name = _ser.tx.strRef != null ? _ser.tx.strRef.f : "\"" + _ser.tx.v + "\"";
        return string.Format("=SERIES({0},{1},{2},{3})", name, _ser.xVal.numRef.f, _ser.yVal.numRef.f, _ser.order.val);
      }
      set {
        string[] parts = value.Substring(0, value.Length - 1).Split(',');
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
