/*
 * Provides a panel that ignores the mouse wheel and focus-driven scrolling, and a trace
 * configuration utility that implements ITraceConfigurationUtilities by forwarding each call to
 * the helpers ConfH, CnfH, PaH or ColH. Apart from a float cast on ConvertFromIEC, each result and
 * out value is passed through as the helper returns it. The utility holds no fields, so its calls
 * share no state and need no order.
 */
#region using
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TraceObject;
#endregion

namespace PELTELOR.ElreVia.Trace
{
	public class NoMouseWheelPanel : Panel
	{
		System.ComponentModel.IContainer components;
		
		public NoMouseWheelPanel() { InitializeComponent(); }
		/// <summary>
		/// The empty override skips the base handling, so wheel events never scroll this panel's
		/// content.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e) { }
		/// <summary>
		/// Returning the current display origin keeps the scroll position where it is when a child
		/// control gets focus, instead of scrolling that child into view.
		/// </summary>
		protected override Point ScrollToControl(Control c) { return DisplayRectangle.Location; }
		protected override void Dispose( bool disposing ) { if( disposing ) { if( components != null ) components.Dispose(); } base.Dispose( disposing ); }
		
		#region Designer generated code
		void InitializeComponent()
		{
			SuspendLayout();
			Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((Byte)(0)));
			ResumeLayout(false);
		}
		#endregion
        }
		
	[TypeGuid("{0FAC7459-BBB2-4E42-9D8A-13D126A09D40}")]
	public class TraceConfigurationUtilities : ITraceConfigurationUtilities
	{
		public double BufferDurationMicros(uint uiSamples, uint uiEveryNth, ulong ulTaskCycleTimeMicros) { return ConfH.BufferDurationMicros(uiSamples, uiEveryNth, ulTaskCycleTimeMicros); }
		public string ConvertToIEC(object o, TypeClass tc) { return ConfH.ConvertToIEC(o, tc); }
		/// <summary>
		/// The cast narrows the helper's result to float, so callers receive only single precision.
		/// </summary>
		public float ConvertFromIEC(string stValue, out bool bError) { return (float)ConfH.ConvertFromIEC(stValue, out bError); }
		public uint RecRTSBufferSize(ulong ulTaskCycleTimeMicros, uint uiEveryNth, ulong ulRefreshDurationMicros, uint uiMaxVarSize, bool bTraceManager) { return ConfH.RecRTSBufferSize(ulTaskCycleTimeMicros, uiEveryNth, ulRefreshDurationMicros, uiMaxVarSize, bTraceManager); }
		public ulong TaskCycleTimeMicros(ITaskObject to) { return ConfH.TaskCycleTimeMicros(to); }
		public string LTimeToStr(double dT, double dTickDist) { return CnfH.LTimeToStr(dT, dTickDist); }
		public string TimeToStr(double dT, double dTickDist) { return CnfH.TimeToStr(dT, dTickDist); }
		public string ValueToStr(double dT, double dTickDist) { return CnfH.ValueToStr(dT, dTickDist); }
		public bool ParseDuration(string st_, bool bMicroSeconds, out double d) { return PaH.ParseDuration(st_, bMicroSeconds, out d); }
		public bool ParseIECToDouble(string stValue, out double d) { return PaH.ParseIECToDouble(stValue, out d); }
		public Color ChangeLuminance(Color col, double dFactor) { return ColH.ChangeLuminance(col, dFactor); }
	}
}
