/*
 * Holds the result of reading one monitored variable from a reply: the error code, the variable id
 * with its flag bits already masked off, and the value bytes. Both monitoring readers create it.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
    internal struct MonitoringReadResult
    {
        private MonitoringErrorCode m_code;
        private ushort m_usVarId;
        /// <summary>
        /// Can be null when a reader has no value bytes for an entry, for example an error entry in
        /// the new protocol.
        /// </summary>
        private byte[] m_value;

        public MonitoringReadResult(MonitoringErrorCode code, ushort usVarId, byte[] value)
        {
            this.m_code = code;
            this.m_usVarId = usVarId;
            this.m_value = value;
        }

        public MonitoringErrorCode Code
        {
            get
            {
                return this.m_code;
            }
        }

        public ushort VarId
        {
            get
            {
                return this.m_usVarId;
            }
        }

        public byte[] Value
        {
            get
            {
                return this.m_value;
            }
        }
    }
}
