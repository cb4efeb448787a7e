using System;
using log4net;

namespace Privivan.Risiko.ScreeningStrassen.UI
{
    /// <summary>
    /// Hands the program's log messages on to log4net.
    /// </summary>
    public class Logger
    {
        public static Logger GetLogger( Type type )
        {
            return new Logger( LogManager.GetLogger( type ) );
        }

        private Logger( ILog log )
        {
            _log = log;
        }

        readonly ILog _log;

        public void Debug( string message )
        {
            _log.Debug( message );
        }
    }
}
