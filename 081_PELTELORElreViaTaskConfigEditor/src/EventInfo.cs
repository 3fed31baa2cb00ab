using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskConfigEditor
{
    /// <summary>
    /// Wrapper class for System event interface
    /// </summary>
    class EventInfo
    {
        private ISysEvent _sysevent;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="sysevent">The system event</param>
        public EventInfo(ISysEvent sysevent)
        {
            // Holds the reference as given; SystemEvent returns that same instance.
            _sysevent = sysevent;
        }

        /// <summary>
        /// the system event
        /// </summary>
        public ISysEvent SystemEvent
        {
            get{ return _sysevent; }
        }

        /// <summary>
        /// override the ToString function to get the name of the system event
        /// </summary>
        /// <returns>return the system event name as its eventual text</returns>
        public override string ToString()
        {
            // The event combobox displays this text, so events are listed by Eventname.
            return _sysevent.Eventname;
        }
    }
}
