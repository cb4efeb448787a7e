using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Privivan.Tests
{
  /// <summary>
  /// Answers the modal dialogs the main window opens, as a user would: a file dialog gets the next path
  /// and its Open or Save button, a message box is noted (caption and text) and gets the next
  /// button text. Works from a timer, so it answers inside the dialog's own message loop.
  /// </summary>
  internal class Dialoge : IDisposable
  {
    private readonly Timer _timer = new Timer();
    public readonly Queue<string> Pfade = new Queue<string>();
    public readonly Queue<string> Knoepfe = new Queue<string>();
    public readonly List<string> Meldungen = new List<string>();

    public Dialoge()
    {
      _timer.Interval = 200;
      _timer.Tick += Beantworte;
      _timer.Start();
    }

    private void Beantworte(object sender, EventArgs e)
    {
      foreach (Form form in Application.OpenForms)
      {
        if (form is Privivan.Risiko.ScreeningStrassen.UI.WdgScreening || !form.Visible)
        {
          continue;
        }
        Button datei = Knopf(form, "Open") ?? Knopf(form, "Save");
        if (datei != null)
        {
          form.ActiveControl.Text = Pfade.Dequeue();
          datei.PerformClick();
          return;
        }
        var text = new List<string> { form.Text };
        foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
          if (field.FieldType == typeof(string))
          {
            text.Add((string)field.GetValue(form));
          }
        }
        Meldungen.Add(string.Join("|", text));
        Knopf(form, Knoepfe.Count > 0 ? Knoepfe.Dequeue() : "OK").PerformClick();
        return;
      }
    }

    private static Button Knopf(Control control, string text)
    {
      foreach (Control child in control.Controls)
      {
        Button button = child as Button;
        if (button != null && button.Text == text)
        {
          return button;
        }
        button = Knopf(child, text);
        if (button != null)
        {
          return button;
        }
      }
      return null;
    }

    public void Dispose()
    {
      _timer.Dispose();
    }
  }
}
