/*
 * Carries the available loggers and the currently selected one for the LoggerNamesUpdated event,
 * raised through OnLoggerNamesUpdateHandler.
 */
using System;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    internal class LoggerUpdatedEventArgs : EventArgs
    {
        private LoggerInfo[] _loggers;
        private LoggerInfo _currentLogger;

        public LoggerUpdatedEventArgs(LoggerInfo[] loggers, LoggerInfo currentLogger)
        {
            _loggers = loggers;
            _currentLogger = currentLogger;
        }

        public LoggerInfo[] Loggers{ get{ return _loggers;} }
        public LoggerInfo CurrentLogger { get { return _currentLogger; } }
    }
}
