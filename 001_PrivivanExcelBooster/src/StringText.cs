/*
 * Splits text while keeping double-quoted runs intact. The constructor stores each quoted run,
 * quotes included, and replaces it with a lone '"' in a parsed copy. Each Split overload splits
 * that copy, and Replace then puts the stored runs back in order. For x,"a,b",y, a split on ','
 * gives x, "a,b" and y rather than four parts.
 */
using System.Collections.Generic;
using System;
using System.Text;

namespace Privivan.ExcelBooster {

  public class StringText {
    private readonly string _full;
    private readonly string _parsed;
    private readonly List<string> _strings;

    public StringText(string value) {
      _full = value;
      StringBuilder parsed = new StringBuilder();
      _strings = new List<string>();
      int len = value.Length;
      for (int i = 0; i < len; i++) {
        // An opening quote with no closing one throws. A doubled quote inside a run closes it and
        // opens a new one, and both runs are later restored side by side.
        if (value[i] == '"') {
          int start = i;
          i++;
          while (true) {
            if (i >= len) {
              throw new InvalidOperationException("Unbalance \" near " + value.Substring(start));
            }
            if (value[i] == '"') {
              break;
            }
            i++;
          }
          string subString = value.Substring(start, i - start + 1);
          _strings.Add(subString);
          parsed.Append('"');
        } else {
          parsed.Append(value[i]);
        }
      }
      _parsed = parsed.ToString();
    }

    public override string ToString() {
      return _full;
    }

    public List<string> Split(params char[] separator) {
      string[] split = _parsed.Split(separator);
      return Replace(split);
    }

    public List<string> Split(char[] separator, int count) {
      string[] split = _parsed.Split(separator, count);
      return Replace(split);
    }

    public List<string> Split(char[] separator, StringSplitOptions options) {
      string[] split = _parsed.Split(separator, options);
      return Replace(split);
    }

    public List<string> Split(char[] separator, Int32 count, StringSplitOptions options) {
      string[] split = _parsed.Split(separator, count, options);
      return Replace(split);
    }

    public List<string> Split(string[] separator, int count, StringSplitOptions options) {
      string[] split = _parsed.Split(separator, count, options);
      return Replace(split);
    }

    public List<string> Split(string[] separator, StringSplitOptions options) {
      string[] split = _parsed.Split(separator, options);
      return Replace(split);
    }

    private List<string> Replace(string[] split) {
      List<string> result = new List<string>();
      int nextString = 0;
      foreach (var s in split) {
        // Parts without a quote marker, including null or empty ones, pass through unchanged.
        if (string.IsNullOrEmpty(s) || !s.Contains("\"")) {
          result.Add(s);
          continue;
        }
        string[] parts = s.Split('"');
        StringBuilder realPart = new StringBuilder(parts[0]);
        int nParts = parts.Length;
        for (int nextPart = 1; nextPart < nParts; nextPart++) {
          // nextString runs across all parts, because markers appear in the parsed text in the
          // same order as the stored runs.
          realPart.Append(_strings[nextString]);
          realPart.Append(parts[nextPart]);
          nextString++;
        }
        result.Add(realPart.ToString());
      }
      return result;
    }
  }
}
