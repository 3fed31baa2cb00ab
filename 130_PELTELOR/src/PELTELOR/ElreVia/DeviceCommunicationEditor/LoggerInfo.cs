/*
 * Holds one selectable logger: its identifier, the name shown to the user, and whether it is the
 * ElreVia logging.
 */
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    public class LoggerInfo
    {
        private string _stIdentifier;
        private string _stVisibleName;
        private bool _bIsElreviaLogging;

        public LoggerInfo(string stIdentifier, string stVisibleName, bool bIsElreviaLogging)
        {
            _stIdentifier = stIdentifier;
            _stVisibleName = stVisibleName;
            _bIsElreviaLogging = bIsElreviaLogging;
        }

        public bool IsElreViaLogging
        {
            get
            {
                return _bIsElreviaLogging;
            }
        }

        public string Identifier
        {
            get
            {
                return _stIdentifier;
            }
        }

        public string VisibleName
        {
            get
            {
                return _stVisibleName;
            }
        }

        /// <summary>
        /// Controls that display items through ToString show the visible name rather than the
        /// identifier.
        /// </summary>
        public override string ToString()
        {
            return VisibleName;
        }
    }
}
