/*
 * Base for alarm stubs that holds ID, group name and state, with getters that ignore their context
 * argument.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisuInterfaceExtensions.AlarmTable;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable.MetaObjectStubs {
	internal abstract class AbstractAlarmMetaObjectStub {
		protected long _uiID;

		protected string _stAlarmGroup;
		protected short _sState;
		#region IAlarmStubMetaObjectStub
		public void SetState(short sState) {
			_sState = sState;
		}
		public long GetID(IGlobalContext globalcontext) {
			return _uiID;
		}
		public string GetAlarmGroup(IGlobalContext globalcontext) {
			return _stAlarmGroup;
		}
		public short GetState(IGlobalContext globalcontext) {
			return _sState;
		}
		#endregion

		/// <summary>
		/// Feeds a 64-bit value into the visu checksum as two 32-bit halves, low half first; for
		/// 0x100000002 it adds 2, then 1.
		/// </summary>
		protected long AddChecksum(long lValue, long lChecksum, IVisuGlobalContextProxy2 visuGlobalContextProxy2, IGlobalContext globalcontext) {
			lChecksum = visuGlobalContextProxy2.VisuFctAddChecksum(lChecksum, (lValue & (0xffffffff)), globalcontext);
			lChecksum = visuGlobalContextProxy2.VisuFctAddChecksum(lChecksum, (lValue >> 32) & (0xffffffff), globalcontext);
			return lChecksum;
		}
	}
}
