using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	/// <summary>
	/// The position controller of a drive controlled by the PLC (SM_DRIVE_POSCONTROL): gains,
	/// dead time, following error check and the output velocity range.
	/// </summary>
	[AssociatedOnlineHelpTopic("core_SoftMotion.chm::/device_softmotion_configuration.htm")]
	internal class PosControlPage : SMParameterPage
	{
		public PosControlPage(ISMDeviceContext smc)
			: base(smc, new uint[] { DeviceParameter.KP,
									 DeviceParameter.PARTVELOCITYCONTROL,
									 DeviceParameter.PARTVELOCITYPILOTCONTROL,
									 DeviceParameter.DEADTIME,
									 DeviceParameter.ENABLEFOLLOWINGERRORCHECK,
									 DeviceParameter.MAXFOLLOWINGERROR,
									 DeviceParameter.ENCODERBITWIDTH,
									 DeviceParameter.MAXIMUMOUTPUTVELOCITYINT,
									 DeviceParameter.MAXIMUMOUTPUTVELOCITYTU,
									 DeviceParameter.MINIMUMOUTPUTVELOCITYINT,
									 DeviceParameter.MINIMUMOUTPUTVELOCITYTU,
									 DeviceParameter.ZEROVELOCITYINT,
									 DeviceParameter.DIRECTIONINVERTED })
		{
			Name = "PosControlPage";
		}

		public override string PageName
		{
			get { return Strings.PosControlPageName; }
		}

		public override string PageIdentifier
		{
			get { return "SM_PosControlPage"; }
		}
	}
}
