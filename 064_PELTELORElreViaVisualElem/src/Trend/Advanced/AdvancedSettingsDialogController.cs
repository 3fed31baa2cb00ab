/*
 * Controller for the advanced trace settings dialog. It edits a fresh packet filled from the
 * caller's packet, applies each edit to that copy, and copies it back to the original only in
 * SaveChanges, so closing without saving leaves the original unchanged. It implements the view
 * listener interfaces of both the Trend and the Trace namespaces.
 */
namespace PELTELOR.ElreVia.VisualElem.Trend.Advanced
{
    using PELTELOR.ElreVia.VisualElem.Trace.Common;

    internal sealed class AdvancedSettingsDialogController : IAdvancedSettingsDialogViewListener, PELTELOR.ElreVia.VisualElem.Trace.Advanced.IAdvancedSettingsDialogViewListener
    {
        internal AdvancedSettingsDialogController(IAdvancedSettingsDialogModelListener advancedSettingsDialogModelListener, ulong? ulTaskCycleTimeMicros, ITraceMgrPacket traceMgrPacket)
        {
            this._advancedSettingsDialogModelListener = advancedSettingsDialogModelListener;
            this._traceMgrPacketOriginal = traceMgrPacket;
            this._traceMgrPacketWorkingCopy = PELTELOR.ElreVia.VisualElem.Trace.Objects.TraceMgrPacket.CreateInstance();
            PELTELOR.ElreVia.VisualElem.Trace.TraceConfigDialogController.CopyTo(this._traceMgrPacketOriginal, this._traceMgrPacketWorkingCopy);
        }

        /// <summary>
        /// Only acts on packets that implement ITraceMgrPacket2. Empty or unparsable text becomes
        /// 0, because TryParse leaves 0 on failure. A value of 0 is stored and triggers a warning,
        /// while any other value clears it. For example, "abc" stores 0 with a warning, and "250"
        /// stores 250 with no warning.
        /// </summary>
        public void AdditionalRuntimeBufferForNMillisecondsChanged(string stMilliseconds)
        {
            ITraceMgrPacket2 _traceMgrPacketWorkingCopy = this._traceMgrPacketWorkingCopy as ITraceMgrPacket2;
            if (_traceMgrPacketWorkingCopy != null)
            {
                uint result = 0;
                if (!string.IsNullOrEmpty(stMilliseconds))
                {
                    uint.TryParse(stMilliseconds, out result);
                }
                _traceMgrPacketWorkingCopy.AdditionalRuntimeBufferForNMilliseconds = result;
                EditorPosition additionalRuntimeBufferForNMilliseconds = EditorPosition.AdditionalRuntimeBufferForNMilliseconds;
                string stErrorMsg = string.Empty;
                if (result == 0)
                {
                    stErrorMsg = Strings.NoAdditionalRuntimeBufferForNMilliseconds_Warning;
                }
                this._advancedSettingsDialogModelListener.ShowError(additionalRuntimeBufferForNMilliseconds, stErrorMsg);
            }
        }

        public void CycleStepChanged(uint uiCycleStep)
        {
            this._traceMgrPacketWorkingCopy.EveryNCycles = uiCycleStep;
        }

        /// <summary>
        /// The list is sent before the selection so ShowCycleStep can find the stored value among
        /// the items.
        /// </summary>
        public void Initialize()
        {
            this._advancedSettingsDialogModelListener.ShowCycleSteps(s_CycleSteps);
            this._advancedSettingsDialogModelListener.ShowCycleStep(this._traceMgrPacketWorkingCopy.EveryNCycles);
            ITraceMgrPacket2 _traceMgrPacketWorkingCopy = this._traceMgrPacketWorkingCopy as ITraceMgrPacket2;
            if (_traceMgrPacketWorkingCopy != null)
            {
                this._advancedSettingsDialogModelListener.ShowAdditionalRuntimeBufferForNMilliseconds(_traceMgrPacketWorkingCopy.AdditionalRuntimeBufferForNMilliseconds);
            }
        }

        /// <summary>
        /// Writes every edit back to the caller's packet at once.
        /// </summary>
        public void SaveChanges()
        {
            PELTELOR.ElreVia.VisualElem.Trace.TraceConfigDialogController.CopyTo(this._traceMgrPacketWorkingCopy, this._traceMgrPacketOriginal);
        }

        private IAdvancedSettingsDialogModelListener _advancedSettingsDialogModelListener;
        /// <summary>
        /// Twenty choices, shown in this order; a stored value outside this list is displayed as
        /// the first entry.
        /// </summary>
        private static uint[] s_CycleSteps = new uint[] { 
            1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 20,
            100, 200, 500, 0x3e8
         };
        private ITraceMgrPacket _traceMgrPacketOriginal;
        private ITraceMgrPacket _traceMgrPacketWorkingCopy;
    }
}
