using System.Windows.Forms;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	/// <summary>
	/// A SoftMotion light drive (SML_DRIVE_CAN, SML_DRIVE_ETHERCAT): its drive id, movement type,
	/// period and ratio of technical units, with the online state of the axis below. The online
	/// watches run only while the page is shown.
	/// </summary>
	[AssociatedOnlineHelpTopic("elrevia.chm::/add_softmotionlight_dsp402_axis.htm")]
	internal class SoftMotionLightPage : SMParameterPage, IVisibleEditor
	{
		private OnlineControlSML m_ocSML;
		private bool m_bIsHidden;

		public SoftMotionLightPage(ISMDeviceContext smc)
			: base(smc, new uint[] { DeviceParameter.DRIVEID,
									 DeviceParameter.MOVEMENTTYPE,
									 DeviceParameter.POSITIONPERIOD,
									 DeviceParameter.RATIOTECHUNITSNUM,
									 DeviceParameter.RATIOTECHUNITSDENOM })
		{
			Name = "SoftMotionLightPage";
			m_ocSML = new OnlineControlSML();
			m_ocSML.Dock = DockStyle.Bottom;
			Controls.Add(m_ocSML);
			m_ocSML.Initialize(smc);
			m_bIsHidden = false;
			m_ocSML.ResumeWatches();
		}

		public bool IsHidden
		{
			get { return m_bIsHidden; }
			set
			{
				m_bIsHidden = value;
				if (m_bIsHidden)
					m_ocSML.SuspendWatches();
				else
					m_ocSML.ResumeWatches();
			}
		}

		public override string PageName
		{
			get { return Strings.SoftMotionLightPageName; }
		}

		public override string PageIdentifier
		{
			get { return "SML_Page"; }
		}
	}
}
