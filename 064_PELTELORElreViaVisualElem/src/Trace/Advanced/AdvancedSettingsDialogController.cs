/*
 * Handles the advanced trace settings for the dialog. It works on a copy of the trace packet, so
 * edits reach the caller's packet only when SaveChanges copies them back. Initialize must be
 * called once, after construction and before CycleStepChanged. It sends the step list before the
 * selected step, and it computes the time-axis duration in microseconds. MeasurementCycleChanged
 * reuses that duration each time the cycle step changes, to recompute the buffer size and the time
 * between samples.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.VisualElem.Trace.Advanced
{
    internal sealed class AdvancedSettingsDialogController : IAdvancedSettingsDialogViewListener
    {
        internal AdvancedSettingsDialogController(IAdvancedSettingsDialogModelListener advancedSettingsDialogModelListener, UInt64? ulTaskCycleTimeMicros, ITraceMgrPacket traceMgrPacket)
        {
            _advancedSettingsDialogModelListener = advancedSettingsDialogModelListener;
            m_ulTaskCycleTimeMicros = ulTaskCycleTimeMicros;
            _traceMgrPacketOriginal = traceMgrPacket;
            _traceMgrPacketWorkingCopy = Objects.TraceMgrPacket.CreateInstance();
            
            // All later edits change only the working copy; the original packet is left as it was
            // until SaveChanges.
            TraceConfigDialogController.CopyTo(_traceMgrPacketOriginal, _traceMgrPacketWorkingCopy);
        }

        // called by the model's constructor
        public void Initialize()
        {
            // The list of steps is sent before the current step, because ShowCycleStep searches
            // the items already in the combo box.
            _advancedSettingsDialogModelListener.ShowBufferSize(_traceMgrPacketWorkingCopy.BufferPerVariable);
            _advancedSettingsDialogModelListener.ShowCycleSteps(s_CycleSteps);
			_advancedSettingsDialogModelListener.ShowCycleStep(_traceMgrPacketWorkingCopy.EveryNCycles);

            //get the time axis range in microseconds
            IAxisSettings acTimeConfig = _traceMgrPacketWorkingCopy.Appearance.TimeAxis;
            // Flag bit 0x20 chooses between a microsecond and a millisecond time base.
            bool bMicroSeconds = 0 != ((int)_traceMgrPacketWorkingCopy.PacketFlags & PacketFlagMicroSeconds);
            // Stored for MeasurementCycleChanged, which needs it on every step change; it is
            // always in microseconds whatever the flag says.
            m_ulTimeAxisDurationMicros = Common.Utils.GetTimeAxisRange(acTimeConfig, bMicroSeconds);

			//calculate and display its string description
            string stTimeAxisDuration = null;

            if (0 != ((int)_traceMgrPacketWorkingCopy.PacketFlags & PacketFlagMicroSeconds))
            {
                stTimeAxisDuration = Common.Utils.TraceConfigurationUtilities.LTimeToStr(m_ulTimeAxisDurationMicros, 1);
            }
            else
            {
                // Integer division turns microseconds into whole milliseconds, e.g. 2,500,999
                // becomes 2500 before formatting.
                stTimeAxisDuration = Common.Utils.TraceConfigurationUtilities.TimeToStr(m_ulTimeAxisDurationMicros / 1000, 1);
            }

            _advancedSettingsDialogModelListener.ShowTimeAxisRangeDescription(
                string.Format(Strings.TraceTimeAxisRangeDescription, stTimeAxisDuration));

            _advancedSettingsDialogModelListener.ShowBufferDuration(stTimeAxisDuration);

			//calculate and display samples frequency, buffer size, buffer duration
			MeasurementCycleChanged();
		}

        // called by the OK button handler
        public void SaveChanges()
        {
            TraceConfigDialogController.CopyTo(_traceMgrPacketWorkingCopy, _traceMgrPacketOriginal);
        }

        public void CycleStepChanged(uint uiCycleStep)
        {
            // The new step is written to the working copy first, because MeasurementCycleChanged
            // reads EveryNCycles from it.
            _traceMgrPacketWorkingCopy.EveryNCycles = uiCycleStep;
			MeasurementCycleChanged();
        }

        #region Accumulators
        private static String MillisToStr(double dTMillis)
        {
            return PELTELOR.ElreVia.VisualElem.Trace.Common.Utils.TraceConfigurationUtilities.TimeToStr(dTMillis, 1);
        }

		private void MeasurementCycleChanged()
        {
			UInt64? ulBufferSize = Common.Utils.CalculateBufferSize(m_ulTimeAxisDurationMicros,
																	m_ulTaskCycleTimeMicros,
																    _traceMgrPacketWorkingCopy.EveryNCycles,
																    _traceMgrPacketWorkingCopy);

			// When no size can be calculated, the text box keeps the value shown before.
			if (ulBufferSize.HasValue)
			{
				_advancedSettingsDialogModelListener.ShowBufferSize((uint)ulBufferSize.Value);
			}

            String stTimeBetweenSamples = String.Empty;
			if (m_ulTaskCycleTimeMicros.HasValue)
			{
				// Example: a 1000 µs task cycle sampled every 5 cycles gives 5000 / 1000.0 = 5.0
				// ms.
				double dTBetweenSamples = m_ulTaskCycleTimeMicros.Value * _traceMgrPacketWorkingCopy.EveryNCycles / 1000.0; //microsec to millisec, thats what's needed later
				stTimeBetweenSamples = MillisToStr(dTBetweenSamples);
			}
            // When the task cycle time is unknown, the empty string clears the label.
            _advancedSettingsDialogModelListener.ShowTimeBetweenSamples(stTimeBetweenSamples);
        }
        #endregion

        #region Private Fields

        private const int PacketFlagMicroSeconds = 0x20;

        //_advancedSettingsDialogModelListener: initialized in its constructor.
		private IAdvancedSettingsDialogModelListener _advancedSettingsDialogModelListener;

        private ITraceMgrPacket _traceMgrPacketOriginal;
        private ITraceMgrPacket _traceMgrPacketWorkingCopy;

        // from outside
        // len unit: microseconds
        private UInt64 m_ulTimeAxisDurationMicros;
        /// <summary>
        /// Null means the task cycle time is unknown; the buffer-size calculation still receives
        /// it, and no sample interval is shown.
        /// </summary>
        private readonly UInt64? m_ulTaskCycleTimeMicros;

        /// <summary>
        /// The steps offered in the combo box. A stored value outside this list is shown as the
        /// first entry, 1.
        /// </summary>
        static uint[] s_CycleSteps = new uint[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 20, 100, 200, 500, 1000 };

        #endregion
    }
}
