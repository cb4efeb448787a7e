/*
 * Starts the screening application: it enables visual styles, hooks a handler for exceptions
 * thrown on the UI thread, configures log4net from the first existing candidate file, then runs
 * WdgScreening as the main form. The handler shows the whole exception chain in a message box.
 */
using System;
using System.Windows.Forms;

namespace Privivan.Risiko.ScreeningStrassen.UI
{
  static class Program
  {
    #region Methods
    /// <summary>
    /// Startpunkt für die Screening-Anwendung.
    /// </summary>
    [STAThread]
    private static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      // Registered before Application.Run, so exceptions escaping form event handlers reach this
      // dialog rather than the default Windows Forms one.
      Application.ThreadException += Application_ThreadException;
      // Logging takes the first configuration file that exists among Ddx's candidates.
      foreach (string path in Ddx.Default.LoggerConfigTryPaths())
      {
        if (System.IO.File.Exists(path))
        {
          log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(path));
          break;
        }
      }
      Application.Run(new WdgScreening());
    }
    #endregion

    #region Event-Handling
    /// <summary>
    /// "Unhandled Exception"-Eventhandler (anstelle von AppDomain.CurrentDomain.UnhandledException)
    /// </summary>
    /// <param name="sender"><see cref="object"/></param>
    /// <param name="e"><see cref="System.Threading.ThreadExceptionEventArgs"/></param>
    private static void Application_ThreadException(object sender,
        System.Threading.ThreadExceptionEventArgs e)
    {
      var ex = e.Exception;
      var sb = new System.Text.StringBuilder();
      // Each exception is inserted at the front, so the innermost ends up first: for outer A with
      // inner B the text becomes "msgB, traceB, blank line, traceA".
      while (ex != null)
      {
        // The outermost exception adds only its stack trace here, because its message heads the
        // dialog text below.
        var haveMsg = sb.Length > 0;

        if (haveMsg)
        {
          sb.Insert(0, Environment.NewLine);
          sb.Insert(0, Environment.NewLine);
        }

        sb.Insert(0, ex.StackTrace);

        if (haveMsg)
        {
          sb.Insert(0, Environment.NewLine);
          sb.Insert(0, ex.Message);
        }

        ex = ex.InnerException;
      }

      // The dialog title is passed through WdgScreening.Translate.
      MessageBox.Show(
          e.Exception.Message + Environment.NewLine + Environment.NewLine + sb,
          WdgScreening.Translate("Fehler"),
          MessageBoxButtons.OK,
          MessageBoxIcon.Hand);
    }
    #endregion
  }
}
