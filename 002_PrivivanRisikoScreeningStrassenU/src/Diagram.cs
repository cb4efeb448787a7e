namespace Privivan.Risiko.ScreeningStrassen.UI
{
    /// <summary>
    /// A series of a chart in the result workbook: worksheet, chart title and series name.
    /// </summary>
    public class Diagram
    {
        public Diagram( string worksheet, string title, string serie )
        {
            _worksheet = worksheet;
            _title = title;
            _serie = serie;
        }

        readonly string _worksheet;
        readonly string _title;
        readonly string _serie;

        public string Worksheet
        {
            get
            {
                return _worksheet;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
        }

        public string Serie
        {
            get
            {
                return _serie;
            }
        }
    }
}
