/*
 * Tests Ddx, which reads the ScreeningStrassen XML configuration: the engine workbook, input
 * fields built from engine rows, and output settings such as the result template, the data sheet
 * and the Gefaehrdungen. The constructor switches the process's working folder to the test folder
 * so that Ddx finds the configuration written there by Konfiguration. Dispose restores the working
 * folder and the culture. Konfiguration always points the Engine element at Engine.xlsx beside the
 * program assembly, so descriptions and units read from cells come from that workbook.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Privivan.Risiko.ScreeningStrassen.UI;
using Xunit;

namespace Privivan.Tests
{
  /// <summary>
  /// Ddx reads the configuration found first in the working folder, which these tests set.
  /// </summary>
  public class DdxTests : IDisposable
  {
    /// <summary>
    /// The folder of the assembly that holds Ddx. The tests expect the engine workbook,
    /// logging.config and any connection file there.
    /// </summary>
    private static readonly string Programmordner = Path.GetDirectoryName(typeof(Ddx).Assembly.Location);
    private readonly string _ordner = Mappen.Ordner();
    /// <summary>
    /// Both values are captured at construction so that Dispose can undo changes to state shared by
    /// the whole process.
    /// </summary>
    private readonly string _arbeitsordner = Environment.CurrentDirectory;
    private readonly CultureInfo _kultur = CultureInfo.CurrentCulture;

    public DdxTests()
    {
      Environment.CurrentDirectory = _ordner;
    }

    public void Dispose()
    {
      Environment.CurrentDirectory = _arbeitsordner;
      CultureInfo.CurrentCulture = _kultur;
    }

    /// <summary>
    /// Writes a configuration over the shipped engine workbook.
    /// </summary>
    private string Konfiguration(string datei, string input, string output)
    {
      string pfad = Path.Combine(_ordner, datei);
      // The Format slots are {0} the engine path, {1} the Input element and {2} the Output
      // element. WriteAllText replaces any earlier file of the same name.
      File.WriteAllText(pfad, string.Format(
        "<Config><ScreeningStrassen><Engine excelfilepath=\"{0}\" />{1}{2}</ScreeningStrassen></Config>",
        Path.Combine(Programmordner, "Engine.xlsx"), input, output));
      return pfad;
    }

    /// <summary>
    /// A minimal configuration whose only variable part is the Output data sheet, used to tell
    /// which file Ddx actually read.
    /// </summary>
    private string Konfiguration(string datasheet)
    {
      return Konfiguration("ScreeningStrassen.xml", "<Input enginesheet=\"Engine\" enginecolumn=\"C\" />",
        "<Output datasheet=\"" + datasheet + "\" />");
    }

    [Fact]
    public void Felder_aus_Standardzellen_benannten_Zellen_und_Angaben()
    {
      // Under de-DE, normLength="2.5" must still read as 2.5, so the value cannot depend on the
      // current culture.
      CultureInfo.CurrentCulture = new CultureInfo("de-DE");
      Konfiguration("ScreeningStrassen.xml",
        "<Input enginesheet=\"Engine\" enginecolumn=\"C\" descriptioncolumn=\"A\" unitcolumn=\"B\">" +
        "<ParameterField enginecell=\"Engine!C3\" />" +
        "<ElementField row=\"5\" lengthField=\"true\" normLength=\"2.5\" />" +
        "<ElementField row=\"6\" enginecell=\"D6\" description=\"Verkehr\" unitcell=\"L2\" />" +
        "<ElementField row=\"7\" enginecell=\"12\" descriptioncell=\"Engine!L3\" unit=\"%\" />" +
        "</Input>",
        "<Output />");
      var ddx = new Ddx();

      var felder = new List<string>();
      foreach (Ddx.InputField feld in ddx.InputFields)
      {
        felder.Add(feld.GetType().Name + " " + feld.EngineCell + " " + feld.Description + " " + feld.Unit + " " + feld.IsLengthField);
      }
      // Row 5 with enginecolumn C gives Engine!C5. Enginecell D6, given without a sheet, takes the
      // engine sheet. Enginecell 12, a bare number, is a row in column C, Engine!C12. Description
      // and unit come from columns A and B of the row unless they are given directly or through
      // descriptioncell and unitcell.
      Assert.Equal(new[]
      {
        "ParameterField Engine!C3 Unfallrate 1/Fzkm False",
        "ElementField Engine!C5 Länge km True",
        "ElementField Engine!D6 Verkehr Autobahn False",
        "ElementField Engine!C12 Hauptstrasse % False",
      }, felder);
      // Row keeps the configured row number as text, so it is 7 even for the field whose cell is
      // C12.
      Assert.Equal(new[] { "5", "6", "7" }, ((List<Ddx.ElementField>)ddx.ElementFields).ConvertAll(f => f.Row));
      Assert.Single(ddx.ParameterFields);
      // NormLength is taken from the normLength attribute of the length field.
      Assert.Equal(2.5, ddx.NormLength);
      // without an Output template and data sheet the engine's serve
      Assert.Equal(Path.Combine(Programmordner, "Engine.xlsx"), ddx.ResultFileTemplate);
      Assert.Equal("Engine", ddx.ResultDatasheet);

      // without description and unit columns a field that names no such cell has neither
      Konfiguration("ScreeningStrassen.xml",
        "<Input enginesheet=\"Engine\" enginecolumn=\"C\"><ElementField row=\"5\" /></Input>", "<Output />");
      // That ElementField is the only input field.
      Ddx.InputField ohne = new Ddx().InputFields[0];
      Assert.Null(ohne.Description);
      Assert.Null(ohne.Unit);
    }

    [Fact]
    public void Hoechstens_ein_Laengenfeld()
    {
      Konfiguration("ScreeningStrassen.xml",
        "<Input enginesheet=\"Engine\" enginecolumn=\"C\" descriptioncolumn=\"A\" unitcolumn=\"B\">" +
        "<ElementField row=\"5\" lengthField=\"true\" />" +
        "<ElementField row=\"6\" lengthField=\"true\" />" +
        "<ElementField row=\"7\" lengthField=\"false\" normLength=\"5\" />" +
        "</Input>",
        "<Output />");
      var ddx = new Ddx();

      // NormLength is read even though two fields claim lengthField, and even from a field whose
      // lengthField is false. The count is checked only when InputFields is read.
      Assert.Equal(5.0, ddx.NormLength);
      var ex = Assert.Throws<InvalidOperationException>(() => ddx.InputFields);
      Assert.Equal("Expected 0 or 1 lengthField, got 2", ex.Message);
    }

    [Fact]
    public void Gefaehrdungen_einzeln_und_als_Summe()
    {
      string input = "<Input enginesheet=\"Engine\" enginecolumn=\"C\" />";
      Konfiguration("ScreeningStrassen.xml", input,
        "<Output templatepath=\"Vorlage.xlsx\">" +
        "<Gefaehrdung name=\"B\" leitstoff=\"Benzin\" indikator=\"Todesopfer\" wColumn=\"Engine!F\" aColumn=\"Engine!G\">" +
        "<WAField wField=\"Engine!F20\" aField=\"Engine!G20\" />" +
        "<Result wStart=\"Resultat!F21\" aStart=\"Resultat!G21\" />" +
        "<Diagram worksheet=\"Resultat\" title=\"W/A\" serie=\"Benzin\" /></Gefaehrdung>" +
        "<Gefaehrdung name=\"T\"><Summe><Summand name=\"B\" /><Summand name=\"C\" /></Summe></Gefaehrdung>" +
        "</Output>");
      var ddx = new Ddx();

      // The relative templatepath resolves against the folder of the configuration file, which is
      // the test folder here.
      Assert.Equal(Path.Combine(_ordner, "Vorlage.xlsx"), ddx.ResultFileTemplate);
      // A Gefaehrdung carrying attributes and W/A elements becomes a GefaehrdungE.
      var einzeln = (Ddx.GefaehrdungE)ddx.Gefaehrdungen[0];
      Assert.Equal("B Benzin Todesopfer Engine!F Engine!G", string.Join(" ", einzeln.Name, einzeln.Leitstoff, einzeln.Indikator, einzeln.WColumn, einzeln.AColumn));
      Assert.Equal("Engine!G20", einzeln.WAFields[0].AField);
      Assert.Equal("Resultat!F21", einzeln.Results[0].WField);
      Assert.Equal("W/A Benzin", einzeln.Diagrams[0].Title + " " + einzeln.Diagrams[0].Serie);
      // A Gefaehrdung holding a Summe becomes a GefaehrdungS that lists its Summand names in
      // order.
      var summe = (Ddx.GefaehrdungS)ddx.Gefaehrdungen[1];
      Assert.Equal("T", summe.Name);
      Assert.Equal(new[] { "B", "C" }, summe.Summanden);

      Konfiguration("ScreeningStrassen.xml", input,
        "<Output><Gefaehrdung><Summe><Summand name=\"B\" /></Summe><Summe /></Gefaehrdung></Output>");
      // This Gefaehrdung, which has no name and two Summe elements, is rejected when Gefaehrdungen
      // is read, not in the constructor.
      Assert.Throws<InvalidOperationException>(() => new Ddx().Gefaehrdungen);
    }

    [Fact]
    public void Konfiguration_im_Arbeitsordner_neben_dem_Programm_oder_ueber_die_Verbindung()
    {
      Assert.Equal("Resultat", new Ddx().ResultDatasheet);
      Assert.Equal(new[] { Path.Combine(Programmordner, "logging.config") }, new Ddx().LoggerConfigTryPaths());

      // A ScreeningStrassen.xml in the working folder takes precedence over the one beside the
      // program.
      Konfiguration("Arbeitsordner");
      Assert.Equal("Arbeitsordner", new Ddx().ResultDatasheet);

      string verbunden = Konfiguration("Verbunden.xml", "<Input enginesheet=\"Engine\" enginecolumn=\"C\" />", "<Output datasheet=\"Verbunden\" />");
      // A path passed to the constructor is read directly.
      Assert.Equal("Verbunden", new Ddx(verbunden).ResultDatasheet);

      // relative paths in a connection file beside the program count from there
      string verbindung = Path.Combine(Programmordner, "ScreeningStrassenConn.xml");
      string daneben = Path.Combine(Programmordner, "Daneben.xml");
      File.Copy(verbunden, daneben);
      // The connection file's Xml path names the configuration and its Logging path names the log
      // configuration. Both are relative here and resolve against the program folder.
      File.WriteAllText(verbindung,
        "<Config><ScreeningStrassen><Xml path=\"Daneben.xml\" /></ScreeningStrassen><Logging path=\"log.config\" /></Config>");
      // The finally block removes both files from the program folder, which outlives this test and
      // would otherwise redirect every later Ddx.
      try
      {
        Assert.Equal("Verbunden", new Ddx().ResultDatasheet);
        Assert.Equal(Path.Combine(Programmordner, "log.config"), new Ddx().LoggerConfigTryPaths()[0]);
      }
      finally
      {
        File.Delete(verbindung);
        File.Delete(daneben);
      }

      // A connection file in the working folder, holding absolute paths, is followed as well.
      string logging = Path.Combine(_ordner, "log.config");
      File.WriteAllText(Path.Combine(_ordner, "ScreeningStrassenConn.xml"), string.Format(
        "<Config><ScreeningStrassen><Xml path=\"{0}\" /></ScreeningStrassen><Logging path=\"{1}\" /></Config>", verbunden, logging));
      Assert.Equal("Verbunden", new Ddx().ResultDatasheet);
      Assert.Equal(logging, new Ddx().LoggerConfigTryPaths()[0]);
    }

    [Fact]
    public void Konfiguration_wird_nach_einer_Aenderung_neu_gelesen()
    {
      string pfad = Konfiguration("Erst");
      var ddx = new Ddx();
      Assert.Equal("Erst", ddx.ResultDatasheet);

      Konfiguration("Dann");
      // The last write time is moved a minute ahead so that it surely differs from the first
      // write. Ddx then reads the file again on the next property access.
      File.SetLastWriteTime(pfad, DateTime.Now.AddMinutes(1));
      Assert.Equal("Dann", ddx.ResultDatasheet);
    }
  }
}
