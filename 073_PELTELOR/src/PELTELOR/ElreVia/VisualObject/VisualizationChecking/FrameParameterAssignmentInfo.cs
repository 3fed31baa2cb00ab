/*
 * Pairs a value string with a short node id and a long CRC id, set once in the constructor and
 * exposed read-only.
 */
namespace PELTELOR.ElreVia.VisualObject.VisualizationChecking
{
	internal class FrameParameterAssignmentInfo
	{
		private string _stValue;
		private short _sTypeNodeId;
		private long _lTypeNodeCRCId;

		public FrameParameterAssignmentInfo(string stValue, short sNodeId, long lCRCId)
		{
			// Checked only in debug builds; release builds store null or empty values as given.
			System.Diagnostics.Debug.Assert(!string.IsNullOrEmpty(stValue), "!string.IsNullOrEmpty(stValue)");
			_stValue = stValue;
			_sTypeNodeId = sNodeId;
			_lTypeNodeCRCId = lCRCId;
		}

		public string Value { get { return _stValue; } }
		public long TypeNodeCRCId { get { return _lTypeNodeCRCId; } }
		public short TypeNodeId { get { return _sTypeNodeId; } }
	}
}
