/*
 * Reads a road screening configuration from XML and turns it into what the UI needs: the engine
 * workbook path, input cell definitions, output hazard definitions and a calculator type generated
 * from the workbook. The configuration is found either through a connection file
 * (ScreeningStrassenConn.xml, searched in the current directory and then next to the assembly)
 * that points to the XML, or by looking for ScreeningStrassen.xml in those same places. Every
 * public getter first calls VerifySource, which compares file timestamps, re-parses into a Data
 * object when something changed and drops all cached results. The cached lists and the calculator
 * are then rebuilt lazily from Data, opening the engine workbook to read description and unit
 * texts and to scan result columns. The output cells found there, together with the input engine
 * cells, are passed to Coder to produce the calculator type.
 */
using Privivan.ExcelBooster;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Privivan.Risiko.ScreeningStrassen.UI
{
    /// <summary>
    /// Holds one configuration source, the timestamps last seen for it and the objects derived from
    /// it; because every public getter revalidates first, a changed file on disk shows up on the
    /// next property access.
    /// </summary>
    public class Ddx
    {
        #region static

        /// <summary>
        /// Lazily created parameterless instance, so it locates its configuration through the
        /// connection-file and file-name search in VerifySource rather than through a fixed path.
        /// </summary>
        public static Ddx Default
        {
            get
            {
                if ( _default == null )
                {
                    _default = new Ddx( );
                }
                return _default;
            }
        }

        #endregion

        public Ddx( )
        {
        }

        /// <summary>
        /// With an explicit file, _connectionFile stays null and VerifySource skips the
        /// connection-file search, watching only this file's timestamp.
        /// </summary>
        public Ddx( string ddxFile )
        {
            _sourceFile = ddxFile;
        }

        #region ddxSource

        /// <summary>
        /// Null means the search has not run yet, "" means it ran and found no connection file, and
        /// any other value is the connection file's path.
        /// </summary>
        string _connectionFile = null;
        string _sourceFile = null;
        /// <summary>
        /// MinValue differs from any timestamp the file system reports, so the first VerifySource
        /// always reads the connection file and the source.
        /// </summary>
        DateTime _connectionTime = DateTime.MinValue;
        DateTime _sourceTime = DateTime.MinValue;

        #endregion

        #region public

        /// <summary>
        /// The calculator is built once per configuration and built again after it reloads.
        /// </summary>
        public BoostedBase RiskCalc
        {
            // VerifySource runs before the null check so that a reload, which sets _riskCalc to
            // null, leads to a fresh calculator here; building one opens the workbook and
            // generates a type.
            get
            {
                VerifySource( );
                if ( _riskCalc == null )
                {
                    _riskCalc = CreateRiskCalc( );
                }
                return _riskCalc;
            }
        }

        public string ResultFileTemplate
        {
            get
            {
                // Without a templatepath attribute on Output, results are written into a copy of
                // the engine workbook itself, i.e. the excelfilepath from Engine.
                VerifySource( );
                if ( _data._resultTemplatePath != null )
                {
                    return _data._resultTemplatePath;
                }
                else
                {
                    return _data._excelFilePath;
                }
            }
        }

        public string ResultDatasheet
        {
            get
            {
                // Falls back to the Input node's enginesheet when Output has no datasheet
                // attribute.
                VerifySource( );
                if ( _data._resultDatasheet != null )
                {
                    return _data._resultDatasheet;
                }
                else
                {
                    return _data._defaultSheet;
                }
            }
        }

        public IList<InputField> InputFields
        {
            get
            {
                // The list holds clones of the parsed fields with descriptions and units already
                // resolved, so the first access after a reload may open the engine workbook.
                VerifySource( );
                if ( _inputFields == null )
                {
                    _inputFields = CreateInputFields( );
                }
                return _inputFields;
            }
        }

        public IList<ElementField> ElementFields
        {
            get
            {
                // Built by filtering InputFields, so the elements here are the same instances as
                // in that list, not further copies.
                VerifySource( );
                if ( _elementFields == null )
                {
                    _elementFields = CreateElementFields( );
                }
                return _elementFields;
            }
        }

        public IList<ParameterField> ParameterFields
        {
            get
            {
                // Like ElementFields, a filtered view over the same InputFields instances.
                VerifySource( );
                if ( _parameterFields == null )
                {
                    _parameterFields = CreateParameterFields( );
                }
                return _parameterFields;
            }
        }

        public IList<GefaehrdungBasis> Gefaehrdungen
        {
            get
            {
                // The returned list is a new list per rebuild, but its elements are the parsed
                // objects in Data, shared with GetOutputFields, which stores Excel fields on them.
                VerifySource( );
                if ( _gefaehrdungen == null )
                {
                    _gefaehrdungen = CreateGefaehrdungen( );
                }
                return _gefaehrdungen;
            }
        }

        public double NormLength
        {
            get
            {
                // Stays 1 unless an input field with a lengthField attribute also carries
                // normLength.
                VerifySource( );
                return _data._normLength;
            }
        }

        #endregion

        #region private

        /// <summary>
        /// Raw values of the most recent parse; the fields below are all derived from it and are
        /// cleared together in VerifySource whenever it is replaced.
        /// </summary>
        private Data _data;
        Type _riskCalcType;
        BoostedBase _riskCalc;
        IList<InputField> _inputFields;
        IList<ElementField> _elementFields;
        IList<ParameterField> _parameterFields;
        IList<GefaehrdungBasis> _gefaehrdungen;

        /// <summary>
        /// Does not call VerifySource itself; it is only reached through RiskCalc, which has
        /// already revalidated the source.
        /// </summary>
        private Type RiskCalcType
        {
            get
            {
                if ( _riskCalcType == null )
                {
                    _riskCalcType = CreateRiskCalcType( );
                }
                return _riskCalcType;
            }
        }

        #endregion

        #region init

        /// <summary>
        /// Works independently of the cached configuration: it searches for the connection file
        /// again and returns candidates in order, first the Logging path named in that file (if
        /// any), then logging.config beside the assembly, which is added without checking that it
        /// exists, so the list always has at least one entry.
        /// </summary>
        public IList<string> LoggerConfigTryPaths( )
        {
            List<string> result = new List<string>( );
            string path;

            string internalSource = GetConnectionFile( );
            path = GetLogConfigSource( internalSource );
            if ( path != null )
            {
                result.Add( path );
            }

            string codeBase = Path.GetDirectoryName( Assembly.GetExecutingAssembly( ).Location );
            path = Path.Combine( codeBase, LOGGING_CONFIG );
            result.Add( path );

            return result;
        }

        /// <summary>
        /// Requires the Engine, Input and Output nodes with their mandatory attributes; a missing
        /// one makes SelectSingleNode return null or an attribute lookup fail and the read throws.
        /// </summary>
        private static Data GetData( string sourceFile )
        {
            _log.Debug( string.Format( "Reading Configuration from {0}", sourceFile ) );

            XmlNode node;
            XmlNodeList nodes;
            XmlAttribute attr;

            string fullpath = Path.GetFullPath( sourceFile );
            string directory = Path.GetDirectoryName( fullpath );

            XmlDocument doc = new XmlDocument( );
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load( sourceFile );

            Data data = new Data( );

            node = doc.SelectSingleNode( @"/Config/ScreeningStrassen/Engine" );
            // A relative excelfilepath is resolved against the configuration file's folder, not
            // the working directory: config in cfg/a.xml with "engine.xlsx" gives the full path of
            // cfg/engine.xlsx.
            data._excelFilePath = GetFullPath( directory, node.Attributes[@"excelfilepath"].Value );

            node = doc.SelectSingleNode( @"/Config/ScreeningStrassen/Input" );
            // enginesheet and enginecolumn are mandatory defaults used to complete short cell
            // addresses; descriptioncolumn and unitcolumn are optional.
            data._defaultSheet = node.Attributes[@"enginesheet"].Value;
            data._defaultColumn = node.Attributes[@"enginecolumn"].Value;
            attr = node.Attributes[@"descriptioncolumn"];
            if ( attr != null )
            {
                data._defaultDescriptionColumn = attr.Value;
            }
            attr = node.Attributes[@"unitcolumn"];
            if ( attr != null )
            {
                data._defaultUnitColumn = attr.Value;
            }

            // The defaults above must be read first because AddInputFields builds addresses from
            // them; parameter fields are added before element fields, so _inputFields lists all
            // parameters in document order followed by all elements.
            nodes = doc.SelectNodes( @"/Config/ScreeningStrassen/Input/ParameterField" );
            AddInputFields( data, nodes, false );

            nodes = doc.SelectNodes( @"/Config/ScreeningStrassen/Input/ElementField" );
            AddInputFields( data, nodes, true );

            node = doc.SelectSingleNode( @"/Config/ScreeningStrassen/Output" );
            attr = node.Attributes[@"templatepath"];
            if ( attr != null )
            {
                data._resultTemplatePath = GetFullPath( directory, attr.Value );
            }
            attr = node.Attributes[@"datasheet"];
            if ( attr != null )
            {
                data._resultDatasheet = attr.Value;
            }

            // When there are no Gefaehrdung nodes, data._gefaehrdungen stays null, which
            // CreateGefaehrdungen and GetOutputFields expect to be a list.
            nodes = doc.SelectNodes( @"/Config/ScreeningStrassen/Output/Gefaehrdung" );
            foreach ( XmlNode nodeGefaehrdung in nodes )
            {
                if ( data._gefaehrdungen == null )
                {
                    data._gefaehrdungen = new List<GefaehrdungBasis>( );
                }
                XmlNodeList nodesSumme = nodeGefaehrdung.SelectNodes( @"./Summe" );
                GefaehrdungBasis gefaehrdung;
                // No Summe child gives a GefaehrdungE read from the node's own attributes, exactly
                // one gives a GefaehrdungS built from its Summand names, and two or more abort the
                // whole load.
                if ( nodesSumme == null || nodesSumme.Count == 0 )
                {
                    gefaehrdung = CreateGefaehrdungE( nodeGefaehrdung );
                }
                else if ( nodesSumme.Count == 1 )
                {
                    XmlNode nodeSumme = nodesSumme[0];
                    gefaehrdung = CreateGefaehrdungS( nodeSumme );
                }
                else
                {
                    throw new InvalidOperationException( @"Too many 'Summand' nodes" );
                }
                // Applied for both kinds, so a GefaehrdungS also gets its name from the
                // Gefaehrdung node.
                attr = nodeGefaehrdung.Attributes[@"name"];
                if ( attr != null )
                {
                    gefaehrdung.Name = attr.Value;
                }
                // Each Result child needs both wStart and aStart; the pair is stored as a WAField
                // in Results in document order.
                foreach ( XmlNode nodeWA in nodeGefaehrdung.SelectNodes( @"./Result" ) )
                {
                    string wStart = nodeWA.Attributes[@"wStart"].Value;
                    string aStart = nodeWA.Attributes[@"aStart"].Value;
                    WAField wa = new WAField( wStart, aStart );
                    gefaehrdung.Results.Add( wa );
                }
                foreach ( XmlNode nodeDiagram in nodeGefaehrdung.SelectNodes( @"./Diagram" ) )
                {
                    // worksheet, title and serie are all mandatory on each Diagram child.
                    string worksheetName = nodeDiagram.Attributes[@"worksheet"].Value;
                    string diagramTitle = nodeDiagram.Attributes[@"title"].Value;
                    string seriesTitle = nodeDiagram.Attributes[@"serie"].Value;
                    Diagram diagram = new Diagram( worksheetName, diagramTitle, seriesTitle );
                    gefaehrdung.Diagrams.Add( diagram );
                }
                data._gefaehrdungen.Add( gefaehrdung );
            }

            _log.Debug( string.Format( "Configuration read from {0}", sourceFile ) );

            return data;
        }

        #endregion

        #region private

        /// <summary>
        /// Collects the name attribute of each Summand under the Summe node, in document order;
        /// such an entry has no columns of its own and is skipped when output cells are gathered.
        /// </summary>
        private static GefaehrdungS CreateGefaehrdungS( XmlNode nodeSumme )
        {
            GefaehrdungS result = new GefaehrdungS( );

            foreach ( XmlNode nodeSummand in nodeSumme.SelectNodes( @"./Summand" ) )
            {
                string name = nodeSummand.Attributes[@"name"].Value;
                result.Summanden.Add( name );
            }

            return result;
        }

        /// <summary>
        /// leitstoff and indikator are mandatory; aColumn is read only when wColumn is present and
        /// is then mandatory too.
        /// </summary>
        private static GefaehrdungBasis CreateGefaehrdungE( XmlNode nodeGefaehrdung )
        {
            XmlAttribute attr;

            string leitstoff = nodeGefaehrdung.Attributes[@"leitstoff"].Value;
            string indikator = nodeGefaehrdung.Attributes[@"indikator"].Value;

            GefaehrdungE gefaehrdung = new GefaehrdungE( leitstoff, indikator );

            attr = nodeGefaehrdung.Attributes[@"name"];
            if ( attr != null )
            {
                gefaehrdung.Name = attr.Value;
            }

            attr = nodeGefaehrdung.Attributes[@"wColumn"];
            if ( attr != null )
            {
                gefaehrdung.WColumn = attr.Value;
                gefaehrdung.AColumn = nodeGefaehrdung.Attributes[@"aColumn"].Value;
            }

            // Each WAField child adds one explicitly addressed pair of cells, appended later after
            // the column scan in InitWAFields.
            foreach ( XmlNode nodeWAField in nodeGefaehrdung.SelectNodes( @"./WAField" ) )
            {
                string wField = nodeWAField.Attributes[@"wField"].Value;
                string aField = nodeWAField.Attributes[@"aField"].Value;
                WAField waField = new WAField( wField, aField );
                gefaehrdung.WAFields.Add( waField );
            }

            return gefaehrdung;
        }

        /// <summary>
        /// Immutable pair of cell addresses, the first for the W value and the second for the A
        /// value; it is used for explicit WAField cells and for Result start cells alike.
        /// </summary>
        public class WAField
        {
            public WAField( string wField, string aField )
            {
                _wField = wField;
                _aField = aField;
            }

            readonly string _wField;
            readonly string _aField;

            public string WField
            {
                get
                {
                    return _wField;
                }
            }

            public string AField
            {
                get
                {
                    return _aField;
                }
            }
        }

        /// <summary>
        /// Plain holder for one parse; _normLength starts at 1 so a configuration without a
        /// normLength keeps that value.
        /// </summary>
        class Data
        {
            public double _normLength = 1;
            public string _excelFilePath;
            public string _defaultSheet;
            public string _defaultColumn;
            public string _defaultDescriptionColumn;
            public string _defaultUnitColumn;
            public string _resultTemplatePath;
            public string _resultDatasheet;
            public List<InputField> _inputFields;
            public List<GefaehrdungBasis> _gefaehrdungen;
        }

        #endregion

        #region data

        /// <summary>
        /// An input cell of the engine plus an optional description and unit, each given either as
        /// literal text or as a cell whose text is read from the workbook.
        /// </summary>
        public abstract class InputField
        {
            public InputField( string engineCell )
            {
                _engineCell = engineCell;
            }

            protected InputField( )
            {
            }

            /// <summary>
            /// Non-virtual entry point that delegates to the virtual CloneField, so a subclass
            /// copies its own fields while the base copies the shared ones.
            /// </summary>
            public InputField Clone( )
            {
                return CloneField( );
            }

            protected virtual InputField CloneField( )
            {
                // The true argument lets Activator use the protected parameterless constructors of
                // the subclasses; unit and unit cell are not copied here, and CreateInputFields
                // assigns the unit on the clone itself.
                InputField result = ( InputField )Activator.CreateInstance( this.GetType( ), true );
                result._engineCell = this._engineCell;
                result._description = this._description;
                result._descriptionCell = this._descriptionCell;
                result._isLengthField = this._isLengthField;
                return result;
            }

            public string EngineCell
            {
                get
                {
                    return _engineCell;
                }
            }

            public string Description
            {
                get
                {
                    return _description;
                }
                set
                {
                    _description = value;
                }
            }

            public string DescriptionCell
            {
                get
                {
                    return _descriptionCell;
                }
            }

            /// <summary>
            /// A non-empty cell clears any literal description, so the text will be read from the
            /// workbook unless a literal is assigned afterwards, as AddInputFields does when a
            /// description attribute is present.
            /// </summary>
            public void SetDescriptionCell( string cell )
            {
                _descriptionCell = cell;
                if ( !string.IsNullOrEmpty( cell ) )
                {
                    _description = null;
                }
            }

            public string Unit
            {
                get
                {
                    return _unit;
                }
                set
                {
                    _unit = value;
                }
            }

            public string UnitCell
            {
                get
                {
                    return _unitCell;
                }
            }

            /// <summary>
            /// Same rule as for the description: a non-empty unit cell clears the literal unit
            /// until one is set again.
            /// </summary>
            public void SetUnitCell( string cell )
            {
                _unitCell = cell;
                if ( !string.IsNullOrEmpty( cell ) )
                {
                    _unit = null;
                }
            }

            /// <summary>
            /// CreateInputFields rejects a configuration in which more than one field has this set.
            /// </summary>
            public bool IsLengthField
            {
                get
                {
                    return _isLengthField;
                }
                set
                {
                    _isLengthField = value;
                }
            }

            // Excel cell address must e fully qualified
            string _engineCell;
            string _description;
            string _descriptionCell;
            string _unit;
            string _unitCell;
            bool _isLengthField;
        }

        /// <summary>
        /// Input field for one row; the row is mandatory in the configuration and, without an
        /// enginecell attribute, the engine cell is the default sheet and column at that row.
        /// </summary>
        public class ElementField : InputField
        {
            public ElementField( string row, string engineCell )
                : base( engineCell )
            {
                _row = row;
            }

            protected ElementField( )
            {
            }

            /// <summary>
            /// Hides the base Clone only to return the derived type; the copy still goes through
            /// the virtual CloneField chain.
            /// </summary>
            public new ElementField Clone( )
            {
                return ( ElementField )CloneField( );
            }

            /// <summary>
            /// The base copy already creates an ElementField through Activator, so the cast holds;
            /// only the row is added here.
            /// </summary>
            protected override InputField CloneField( )
            {
                ElementField result = ( ElementField )base.CloneField( );
                result._row = this._row;
                return result;
            }

            public string Row
            {
                get
                {
                    return _row;
                }
            }

            string _row;
        }

        /// <summary>
        /// Input field whose row is optional; without one the engine cell must be given explicitly.
        /// </summary>
        public class ParameterField : InputField
        {
            public ParameterField( string engineCell )
                : base( engineCell )
            {
            }

            protected ParameterField( )
            {
            }

            public new ParameterField Clone( )
            {
                return ( ParameterField )CloneField( );
            }

            protected override InputField CloneField( )
            {
                return base.CloneField( );
            }
        }

        /// <summary>
        /// Common part of both hazard kinds: a name, result start cells and diagrams; both lists
        /// are created on first access, so callers never see null.
        /// </summary>
        public abstract class GefaehrdungBasis
        {
            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    _name = value;
                }
            }

            public List<WAField> Results
            {
                get
                {
                    if ( _results == null )
                    {
                        _results = new List<WAField>( );
                    }
                    return _results;
                }
            }

            public List<Diagram> Diagrams
            {
                get
                {
                    if ( _diagrams == null )
                    {
                        _diagrams = new List<Diagram>( );
                    }
                    return _diagrams;
                }
            }

            // data members

            string _name;
            List<WAField> _results;
            List<Diagram> _diagrams;
        }

        /// <summary>
        /// Hazard defined as a sum of other hazards, listed by name.
        /// </summary>
        public class GefaehrdungS : GefaehrdungBasis
        {
            // data members

            List<string> _summanden;

            /// <summary>
            /// Created on first access, so an empty Summe node still yields an empty, non-null
            /// list.
            /// </summary>
            public List<string> Summanden
            {
                get
                {
                    if ( _summanden == null )
                    {
                        _summanden = new List<string>( );
                    }
                    return _summanden;
                }
            }
        }

        /// <summary>
        /// Hazard tied to one leitstoff and indikator, whose result cells come from a scanned W/A
        /// column pair and from explicitly listed cell pairs.
        /// </summary>
        public class GefaehrdungE : GefaehrdungBasis
        {
            public GefaehrdungE( string leitstoff, string indikator )
            {
                _leitstoff = leitstoff;
                _indikator = indikator;
            }

            public string Leitstoff
            {
                get
                {
                    return _leitstoff;
                }
                set
                {
                    _leitstoff = value;
                }
            }

            public string Indikator
            {
                get
                {
                    return _indikator;
                }
                set
                {
                    _indikator = value;
                }
            }

            public string WColumn
            {
                get
                {
                    return _wColumn;
                }
                set
                {
                    _wColumn = value;
                }
            }

            public string AColumn
            {
                get
                {
                    return _aColumn;
                }
                set
                {
                    _aColumn = value;
                }
            }

            /// <summary>
            /// Null until InitWAFields has run for this object, which happens while the calculator
            /// type is built.
            /// </summary>
            public List<Field> ExcelFields
            {
                get
                {
                    return _excelFields;
                }
            }

            public List<WAField> WAFields
            {
                get
                {
                    if ( _waFields == null )
                    {
                        _waFields = new List<WAField>( );
                    }
                    return _waFields;
                }
            }

            /// <summary>
            /// Replaces the list rather than merging, so each type rebuild stores the cells found
            /// by its own scan.
            /// </summary>
            public void SetExcelFields( List<Field> excelFields )
            {
                _excelFields = excelFields;
            }

            // data members

            string _leitstoff;
            string _indikator;
            string _wColumn;
            string _aColumn;            // corrensponding to wColumn

            List<WAField> _waFields;

            // List<Field> for result columns and result rows
            List<Field> _excelFields;
        }

        #endregion

        #region init private

        /// <summary>
        /// Converts each node to an InputField and appends it to data._inputFields, creating that
        /// list on the first node; with no nodes the list stays as it was.
        /// </summary>
        private static void AddInputFields( Data data, XmlNodeList nodes, bool isElement )
        {
            foreach ( XmlNode node in nodes )
            {
                XmlAttribute attr;

                InputField inputField;
                string row;
                string engineCell;

                if ( data._inputFields == null )
                {
                    data._inputFields = new List<InputField>( );
                }
                if ( isElement )
                {
                    // Example: enginesheet "Input", enginecolumn "C", row "12" and no enginecell
                    // gives the engine cell "Input!C12".
                    row = node.Attributes[@"row"].Value;
                    attr = node.Attributes[@"enginecell"];
                    engineCell = GetFullCellName( attr, data._defaultSheet, data._defaultColumn, row );
                    inputField = new ElementField( row, engineCell );
                }
                else
                {
                    // A parameter may omit row; then enginecell is required, since GetFullCellName
                    // throws when both are missing.
                    row = null;
                    attr = node.Attributes[@"row"];
                    if ( attr != null )
                    {
                        row = attr.Value;
                    }
                    attr = node.Attributes[@"enginecell"];
                    engineCell = GetFullCellName( attr, data._defaultSheet, data._defaultColumn, row );
                    inputField = new ParameterField( engineCell );
                    // The row is recovered from the completed engine cell so that default
                    // description and unit columns can still be applied to this parameter.
                    if ( row == null )
                    {
                        Field f = Field.Create( data._defaultSheet, engineCell );
                        row = f.RowIndex.ToString( );
                    }
                }


                attr = node.Attributes[@"descriptioncell"];
                // With neither an explicit cell nor a row and a default column there is no way to
                // place the description, so none is set.
                if ( attr != null || ( row != null && data._defaultDescriptionColumn != null ) )
                {
                    // Example: descriptioncolumn "B" and row "12" with no descriptioncell gives
                    // "Input!B12"; a descriptioncell of "5" gives the default sheet and
                    // description column at row 5.
                    string cell = GetFullCellName( attr, data._defaultSheet, data._defaultDescriptionColumn, row );
                    inputField.SetDescriptionCell( cell );
                }

                // Read after the cell, so a literal description overrides the one the cell would
                // supply, because SetDescriptionCell clears the text only when it is called.
                attr = node.Attributes[@"description"];
                if ( attr != null )
                {
                    inputField.Description = attr.Value;
                }

                attr = node.Attributes[@"unitcell"];
                if ( attr != null || ( row != null && data._defaultUnitColumn != null ) )
                {
                    string cell = GetFullCellName( attr, data._defaultSheet, data._defaultUnitColumn, row );
                    inputField.SetUnitCell( cell );
                }

                // As with descriptions, a literal unit set here wins over the unit cell handled
                // just above.
                attr = node.Attributes[@"unit"];
                if ( attr != null )
                {
                    inputField.Unit = attr.Value;
                }

                attr = node.Attributes[@"lengthField"];
                if ( attr != null )
                {
                    // Any lengthField attribute, even "false", lets normLength override the shared
                    // value; the last such field wins. normLength is read with a decimal point.
                    inputField.IsLengthField = Boolean.Parse( attr.Value );
                    attr = node.Attributes[@"normLength"];
                    if ( attr != null )
                    {
                        data._normLength = double.Parse( attr.Value, System.Globalization.CultureInfo.InvariantCulture );
                    }
                }

                // The field is added even when neither a description nor a unit could be placed.
                data._inputFields.Add( inputField );
            }
        }

        /// <summary>
        /// A rooted path is returned as given; only relative ones are combined with the folder and
        /// normalized.
        /// </summary>
        static private string GetFullPath( string directory, string path )
        {
            if ( Path.IsPathRooted( path ) )
            {
                return path;
            }
            else
            {
                string result = Path.Combine( directory, path );
                result = Path.GetFullPath( result );
                return result;
            }
        }

        /// <summary>
        /// Accepts four forms: no attribute gives defaultSheet!defaultColumn+row, digits only ("7")
        /// give defaultSheet!defaultColumn7, text with "!" ("Out!D7") is taken as is, and anything
        /// else ("D7") gets the default sheet, giving "Input!D7".
        /// </summary>
        static private string GetFullCellName( XmlAttribute attr, string defaultSheet, string defaultColumn, string row )
        {
            string result;
            if ( attr == null )
            {
                // The default column may be null here, which yields an address like "Input!12".
                if ( row == null )
                    throw new ArgumentNullException( "row and attr = null" );
                result = string.Format( @"{0}!{1}{2}", defaultSheet, defaultColumn, row );
            }
            else
            {
                string s = attr.Value;
                int rowNumber;
                // Only a whole number counts as a bare row; "D7" fails to parse and is treated as
                // a cell inside the default sheet.
                bool onlyRow = Int32.TryParse( s, out rowNumber );
                if ( onlyRow )
                {
                    if ( string.IsNullOrEmpty( defaultSheet ) )
                        throw new ArgumentNullException( "defaultSheet" );
                    if ( string.IsNullOrEmpty( defaultColumn ) )
                        throw new ArgumentNullException( "defaultColumn" );
                    result = string.Format( @"{0}!{1}{2}", defaultSheet, defaultColumn, s );
                }
                else
                {
                    if ( s.Contains( @"!" ) )
                    {
                        result = s;
                    }
                    else
                    {
                        if ( string.IsNullOrEmpty( defaultSheet ) )
                            throw new ArgumentNullException( "defaultSheet" );
                        result = string.Format( "{0}!{1}", defaultSheet, s );
                    }
                }
            }
            return result;
        }

        #endregion

        #region private const

        private const string LOGGING_CONFIG = "logging.config";

        #endregion

        #region static private

        /// <summary>
        /// Named after the declaring type, which is found through reflection on the static
        /// initializer.
        /// </summary>
        private static Logger _log = Logger.GetLogger( System.Reflection.MethodBase.GetCurrentMethod( ).DeclaringType );
        private static Ddx _default;

        #endregion

        #region private methods

        /// <summary>
        /// Must run before any cached value is read: it resolves the source file, compares
        /// timestamps and, on a change, re-parses and clears every cache so the getters rebuild
        /// from the new data.
        /// </summary>
        private void VerifySource( )
        {
            // Runs the connection-file search only once for a parameterless instance; an instance
            // built with a file path never searches.
            if ( _connectionFile == null && _sourceFile == null )
            {
                _connectionFile = GetConnectionFile( );
            }
            // A changed connection file may point to a different XML, so the source is looked up
            // again and _sourceTime is reset to force a reload even if that file's timestamp
            // matches the one seen before.
            if ( !string.IsNullOrEmpty( _connectionFile ) &&
                System.IO.File.GetLastWriteTime( _connectionFile ) != _connectionTime )
            {
                _sourceFile = GetConfigSource( _connectionFile );
                _sourceTime = DateTime.MinValue;
                _connectionTime = System.IO.File.GetLastWriteTime( _connectionFile );
            }
            else if ( _connectionFile == "" )
            {
                // A parameterless instance without a connection file looks the source up again on
                // every call, in the current directory first and then next to the assembly.
                _sourceFile = GetConfigSource( null );
            }
            // The comparison is by inequality, so restoring an older copy of the file also
            // triggers a reload.
            if ( System.IO.File.GetLastWriteTime( _sourceFile ) != _sourceTime )
            {
                // The calculator, field lists and Gefaehrdungen built from the earlier
                // configuration are dropped with it.
                _data = GetData( _sourceFile );
                _sourceTime = System.IO.File.GetLastWriteTime( _sourceFile );
                _riskCalcType = null;
                _riskCalc = null;
                _inputFields = null;
                _elementFields = null;
                _parameterFields = null;
                _gefaehrdungen = null;
            }
        }

        /// <summary>
        /// The current directory is searched before the assembly's folder; the result is "" when
        /// neither has the connection file.
        /// </summary>
        private string GetConnectionFile( )
        {
            string result = DdxConnection( System.Environment.CurrentDirectory );
            if ( string.IsNullOrEmpty( result ) )
            {
                string codeBase;
                codeBase = System.Reflection.Assembly.GetExecutingAssembly( ).Location;
                result = DdxConnection( System.IO.Path.GetDirectoryName( codeBase ) );
            }
            return result;
        }

        /// <summary>
        /// Without a connection file it looks for ScreeningStrassen.xml in the current directory
        /// and then next to the assembly, returning null if neither exists; with one it takes the
        /// path attribute of /Config/ScreeningStrassen/Xml, resolved against the connection file's
        /// folder.
        /// </summary>
        private string GetConfigSource( string connectionFile )
        {
            string path;
            if ( string.IsNullOrEmpty( connectionFile ) )
            {
                path = @"ScreeningStrassen.xml";
                if ( System.IO.File.Exists( path ) )
                {
                    return System.IO.Path.GetFullPath( path );
                }
                string codeBase;
                codeBase = System.Reflection.Assembly.GetExecutingAssembly( ).Location;
                string directory = System.IO.Path.GetDirectoryName( codeBase );
                string result = System.IO.Path.Combine( directory, path );
                if ( System.IO.File.Exists( result ) )
                {
                    return System.IO.Path.GetFullPath( result );
                }
                return null;
            }
            else
            {
                XmlDocument doc = new XmlDocument( );
                doc.XmlResolver = null;
                doc.Load( connectionFile );
                string result = null;
                // The Xml node is mandatory in a connection file, while a missing path attribute
                // only makes the method return null.
                XmlAttribute attr = doc.SelectSingleNode( @"/Config/ScreeningStrassen/Xml" ).Attributes[@"path"];
                if ( attr != null )
                {
                    result = GetFullPath( Path.GetDirectoryName( connectionFile ), attr.Value );
                }
                return result;
            }
        }

        /// <summary>
        /// Each missing piece (no connection file, no Logging node, no path attribute) returns
        /// null, so the caller simply skips this candidate.
        /// </summary>
        private string GetLogConfigSource( string connectionFile )
        {
            if ( string.IsNullOrEmpty( connectionFile ) )
            {
                return null;
            }
            XmlDocument doc = new XmlDocument( );
            doc.XmlResolver = null;
            doc.Load( connectionFile );
            XmlNode node = doc.SelectSingleNode( @"/Config/Logging" );
            if ( node == null )
            {
                return null;
            }
            XmlAttribute attr;
            attr = node.Attributes[@"path"];
            if ( attr == null )
            {
                return null;
            }
            string result = GetFullPath( Path.GetDirectoryName( connectionFile ), attr.Value );
            return result;
        }

        /// <summary>
        /// Returns "" rather than null for a missing file, which VerifySource uses to tell
        /// "searched, nothing found" apart from "not searched yet".
        /// </summary>
        private string DdxConnection( string directory )
        {
            string result = System.IO.Path.Combine( directory, @"ScreeningStrassenConn.xml" );
            return ( System.IO.File.Exists( result ) ? result : "" );
        }

        /// <summary>
        /// The generated type must have a public parameterless constructor and derive from
        /// BoostedBase for the cast to hold.
        /// </summary>
        private BoostedBase CreateRiskCalc( )
        {
            Type type = RiskCalcType;
            BoostedBase result = ( BoostedBase )Activator.CreateInstance( type );
            return result;
        }

        /// <summary>
        /// Copies the parsed list so that callers adding or removing entries do not change Data,
        /// while the entries themselves stay shared.
        /// </summary>
        private List<GefaehrdungBasis> CreateGefaehrdungen( )
        {
            List<GefaehrdungBasis> result = new List<GefaehrdungBasis>( );
            result.AddRange( _data._gefaehrdungen );
            return result;
        }

        /// <summary>
        /// Opens the workbook at most once, and only if some field needs a text from a cell; the
        /// finally block closes it even when a read fails or the length check throws, and a throw
        /// leaves the cache null so the next access retries.
        /// </summary>
        private List<InputField> CreateInputFields( )
        {
            Workbook wb = null;
            List<InputField> result = new List<InputField>( _data._inputFields.Count );
            try
            {
                int nLengthFields = 0;
                foreach ( InputField ddxField in _data._inputFields )
                {
                    InputField resultField = ddxField.Clone( );
                    // Text is read from the workbook only when no literal was configured and a
                    // cell is known; otherwise the literal, possibly null, is copied.
                    if ( ddxField.Description == null && ddxField.DescriptionCell != null )
                    {
                        Field field = Field.Create( null, ddxField.DescriptionCell );
                        if ( wb == null )
                        {
                            wb = GetWorkbook( );
                        }
                        resultField.Description = wb.GetText( field );
                    }
                    else
                    {
                        resultField.Description = ddxField.Description;
                    }
                    if ( ddxField.Unit == null && ddxField.UnitCell != null )
                    {
                        Field field = Field.Create( null, ddxField.UnitCell );
                        if ( wb == null )
                        {
                            wb = GetWorkbook( );
                        }
                        resultField.Unit = wb.GetText( field );
                    }
                    else
                    {
                        resultField.Unit = ddxField.Unit;
                    }
                    if ( resultField.IsLengthField )
                    {
                        nLengthFields++;
                    }
                    result.Add( resultField );
                }
                // Checked only after all fields are processed, so the count covers parameters and
                // elements together; zero is allowed.
                if ( nLengthFields > 1 )
                {
                    throw new InvalidOperationException( "Expected 0 or 1 lengthField, got " + nLengthFields );
                }
            }
            finally
            {
                if ( wb != null )
                {
                    wb.Close( );
                }
            }
            return result;
        }

        private List<ElementField> CreateElementFields( )
        {
            List<ElementField> result = new List<ElementField>( );
            // Going through the property revalidates the source and builds the input list first if
            // needed, so the filtered list always matches the current configuration.
            IList<InputField> inputFields = this.InputFields;
            foreach ( InputField inputField in inputFields )
            {
                ElementField elementField = inputField as ElementField;
                if ( elementField != null )
                {
                    result.Add( elementField );
                }
            }
            return result;
        }

        private List<ParameterField> CreateParameterFields( )
        {
            List<ParameterField> result = new List<ParameterField>( );
            IList<InputField> inputFields = this.InputFields;
            foreach ( InputField inputField in inputFields )
            {
                ParameterField parameterField = inputField as ParameterField;
                if ( parameterField != null )
                {
                    result.Add( parameterField );
                }
            }
            return result;
        }

        /// <summary>
        /// Opens its own workbook for the scan and the code generation; InputFields may open and
        /// close a separate one before that if descriptions must be read, and this workbook is
        /// closed in the finally block even if Coder fails.
        /// </summary>
        private Type CreateRiskCalcType( )
        {
            Coder coder = new Coder( );
            Workbook wb = GetWorkbook( );
            try
            {
                // Input cells are passed in the order of InputFields, i.e. parameters first and
                // then elements, and output cells in configuration order.
                IList<Field> inputFields = GetInputFields( );
                IList<Field> outputFields = GetOutputFields( wb );
                Type result = coder.Create( wb, inputFields, outputFields );
                return result;
            }
            finally
            {
                wb.Close( );
            }
        }

        /// <summary>
        /// Each call opens a new workbook that the caller is responsible for closing.
        /// </summary>
        private Workbook GetWorkbook( )
        {
            Workbook result = new Workbook( );
            result.Open( Path.GetFullPath( _data._excelFilePath ) );
            return result;
        }

        /// <summary>
        /// Engine cells always carry a sheet name after GetFullCellName, so no default sheet is
        /// passed to Field.Create.
        /// </summary>
        private IList<Field> GetInputFields( )
        {
            IList<InputField> ddxInputFields = InputFields;
            List<Field> result = new List<Field>( ddxInputFields.Count );
            foreach ( InputField inputField in ddxInputFields )
            {
                Field field = Field.Create( null, inputField.EngineCell );
                result.Add( field );
            }
            return result;
        }

        /// <summary>
        /// Only GefaehrdungE entries contribute cells; any failure while scanning one is rethrown
        /// as InvalidDataException naming its leitstoff and indikator, with the original exception
        /// kept as the inner one.
        /// </summary>
        private IList<Field> GetOutputFields( Workbook wb )
        {
            List<Field> result = new List<Field>( );
            foreach ( GefaehrdungBasis gefaehrdungBasis in _data._gefaehrdungen )
            {
                GefaehrdungE ge = gefaehrdungBasis as GefaehrdungE;
                if ( ge == null )
                {
                    continue;
                }
                List<Field> fields;
                try
                {
                    fields = InitWAFields( ge, wb );
                }
                catch ( Exception inner )
                {
                    string message =
                        string.Format( "Konfigurationsfehler: WA-Felder für {0}, {1} konnten nicht initialisiert werden",
                        ge.Leitstoff, ge.Indikator );
                    throw new System.IO.InvalidDataException( message, inner );
                }
                result.AddRange( fields );
            }
            return result;
        }

        /// <summary>
        /// Collects W/A cell pairs, W before A, first from the configured columns and then from the
        /// explicit WAField list, and stores the result on the hazard as a side effect.
        /// </summary>
        private List<Field> InitWAFields( GefaehrdungE gefaehrdung, Workbook wb )
        {
            int sheetRowCount = 0;
            int sheetColumnCount = 0;
            List<Field> result = new List<Field>( );

            if ( !string.IsNullOrEmpty( gefaehrdung.WColumn ) )
            {
                // Fill all actual results
                Field firstW = Field.Create( null, gefaehrdung.WColumn + 1 );
                // The row count is taken from the W column's worksheet and applied to the A column
                // as well.
                wb.GetDimension( firstW.Worksheet, out sheetRowCount, out sheetColumnCount );

                // Example: WColumn "Res!B", AColumn "Res!C" and 40 used rows check B1/C1 through
                // B40/C40; a row is kept only when both values are numeric, so header or blank
                // rows are skipped.
                for ( int j = 1; j <= sheetRowCount; ++j )
                {
                    Field wj = Field.Create( null, gefaehrdung.WColumn + j );
                    Field aj = Field.Create( null, gefaehrdung.AColumn + j );
                    object wValue = wb.Value( wj );
                    if ( !IsDouble( wValue ) )
                    {
                        continue;
                    }
                    object aValue = wb.Value( aj );
                    if ( !IsDouble( aValue ) )
                    {
                        continue;
                    }
                    result.Add( wj );
                    result.Add( aj );
                }
            }

            // Add explicitly named additional result cells (not necesarily contiguous)
            foreach ( WAField waField in gefaehrdung.WAFields )
            {
                Field wField = Field.Create( null, waField.WField );
                Field aField = Field.Create( null, waField.AField );
                result.Add( wField );
                result.Add( aField );
            }

            gefaehrdung.SetExcelFields( result );
            return result;
        }

        /// <summary>
        /// Counts as numeric a boxed double or any value whose text parses as a double with the
        /// current culture, after ".E" is turned into "E": "1.E5" becomes "1E5" and passes, while
        /// null and "n/a" do not.
        /// </summary>
        private bool IsDouble( object value )
        {
            if ( value == null )
                return false;
            if ( value is double )
                return true;
            string s = value.ToString( ).Replace( ".E", @"E" );
            double tmp;
            if ( double.TryParse( s, out tmp ) )
                return true;

            return false;
        }

        #endregion
    }
}
