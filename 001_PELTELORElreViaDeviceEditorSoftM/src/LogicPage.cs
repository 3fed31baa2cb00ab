using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	/// <summary>
	/// A logical axis (SM_DRIVE_LOGIC), which has no drive: its movement type, period, software
	/// limits and maximum velocity, acceleration and deceleration.
	/// </summary>
	[AssociatedOnlineHelpTopic("core_SoftMotion.chm::/device_softmotion_configuration.htm")]
	internal class LogicPage : SMParameterPage
	{
		public LogicPage(ISMDeviceContext smc)
			: base(smc, new uint[] { DeviceParameter.MOVEMENTTYPE,
									 DeviceParameter.POSITIONPERIOD,
									 DeviceParameter.SWLIMITENABLE,
									 DeviceParameter.SWLIMITNEGATIVE,
									 DeviceParameter.SWLIMITPOSITIVE,
									 DeviceParameter.SWMAXVELOCITY,
									 DeviceParameter.SWMAXACCELERATION,
									 DeviceParameter.SWMAXDECELERATION })
		{
			Name = "LogicPage";
		}

		public override string PageName
		{
			get { return Strings.LogicPageName; }
		}

		public override string PageIdentifier
		{
			get { return "SM_LogicPage"; }
		}
	}
}
