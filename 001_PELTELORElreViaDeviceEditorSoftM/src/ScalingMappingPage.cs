/*
 * Provides a WinForms editor page for a SoftMotion device that shows one of two scaling panels and
 * a mapping panel, plus an adapter class and tables of constants. ScalingMappingPage builds its
 * child controls in InitializeComponent, gives each one a connector getter or a SoftMotionService
 * in the constructor, and ReadParams then copies connector values into them. SoftMotionService
 * forwards mapping calls to the shared StaticSoftMotionEditor, always passing the connector it
 * holds. DeviceParameter holds the ids the page passes to GetParameter, and it can reduce a
 * fraction by its greatest common divisor. The _bUpdatingData flag stops ReadParams and the
 * data-changed handler from doing their work while either one is already running.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	[AssociatedOnlineHelpTopic(@"core_SoftMotion.chm::/device_softmotion_configuration.htm")]
	internal class ScalingMappingPage : UserControl, ISMEditorPage
	{
		private System.Windows.Forms.GroupBox gbScaling;
		private System.Windows.Forms.GroupBox gbMapping;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Device context that supplies connectors; reading paths request GetConnector(false),
		/// while the data-changed handler and RequestWritableConnector request GetConnector(true).
		/// </summary>
		private ISMDeviceContext m_smc = null;
		/// <summary>
		/// Guard flag, set for the duration of ReadParams or _ehDataChanged; while it is true, both
		/// methods return without doing anything.
		/// </summary>
		private bool _bUpdatingData = false;
		/// <summary>
		/// This panel and m_scalingSettingsDrive share gbScaling, and ReadParams makes exactly one
		/// of them visible and enabled.
		/// </summary>
		private ScalingSettings_Full m_scalingSettingsFull;
		private ScalingSettings_ScalingInDrive m_scalingSettingsDrive;
		private MappingControl m_mappingControl;

		public ScalingMappingPage(ISMDeviceContext smc)
		{
			InitializeComponent();

			m_smc = smc;
			// Must follow InitializeComponent, because the child controls are created there and
			// would still be null before it runs.
			m_scalingSettingsFull.Initialize(new GetConnectorT(m_smc.GetConnector));
			m_scalingSettingsDrive.Initialize(new GetConnectorT(m_smc.GetConnector));
			// The service captures the read connector once, here at construction; it swaps in
			// another connector only if RequestWritableConnector is called.
			m_mappingControl.Initialize(new SoftMotionService(SMEditorS, m_smc));
		}

		/* S. ScalingMappingPage::AllNeededParamsPresent */
		public bool AllNeededParamsPresent()
		{
			IConnector con = m_smc.GetConnector(false);
			// The && chain stops at the first missing id, so the result is false with no connector
			// or if any of the seven scaling and direction ids is absent; SCALINGSETTINGSINDRIVE
			// is not required, and ReadParams treats its absence as false.
			bool bAllParamsPresent = con != null &&
				con.HostParameterSet.GetParameter((long)DeviceParameter.SCALINGINCS) != null &&
				con.HostParameterSet.GetParameter((long)DeviceParameter.SCALINGMOTORTURNS1) != null &&
				con.HostParameterSet.GetParameter((long)DeviceParameter.SCALINGMOTORTURNS2) != null &&
				con.HostParameterSet.GetParameter((long)DeviceParameter.SCALINGGEAROUTPUT1) != null &&
				con.HostParameterSet.GetParameter((long)DeviceParameter.SCALINGGEAROUTPUT2) != null &&
				con.HostParameterSet.GetParameter((long)DeviceParameter.SCALINGUNITS) != null &&
				con.HostParameterSet.GetParameter((long)DeviceParameter.INVERTDIRECTION) != null;

			return bAllParamsPresent;
		}
		/* E. ScalingMappingPage::AllNeededParamsPresent */

		#region dispose
		protected override void Dispose(bool disposing)
		{
			// The container is disposed only on an explicit Dispose, not during finalization.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Layout is suspended on all three containers while children are added and resources
		/// applied, then resumed without forcing an immediate layout pass.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScalingMappingPage));
			this.gbScaling = new System.Windows.Forms.GroupBox();
			this.m_scalingSettingsFull = new ScalingSettings_Full();
			this.m_scalingSettingsDrive = new ScalingSettings_ScalingInDrive();
			this.gbMapping = new System.Windows.Forms.GroupBox();
			this.m_mappingControl = new MappingControl();
			this.gbScaling.SuspendLayout();
			this.gbMapping.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbScaling
			// 
			this.gbScaling.Controls.Add(this.m_scalingSettingsFull);
			this.gbScaling.Controls.Add(this.m_scalingSettingsDrive);
			resources.ApplyResources(this.gbScaling, "gbScaling");
			this.gbScaling.Name = "gbScaling";
			this.gbScaling.TabStop = false;
			// 
			// m_scalingSettingsFull
			// 
			resources.ApplyResources(this.m_scalingSettingsFull, "m_scalingSettingsFull");
			this.m_scalingSettingsFull.Name = "m_scalingSettingsFull";
			// 
			// m_scalingSettingsDrive
			// 
			resources.ApplyResources(this.m_scalingSettingsDrive, "m_scalingSettingsDrive");
			this.m_scalingSettingsDrive.Name = "m_scalingSettingsDrive";
			// 
			// gbMapping
			// 
			resources.ApplyResources(this.gbMapping, "gbMapping");
			this.gbMapping.Controls.Add(this.m_mappingControl);
			this.gbMapping.Name = "gbMapping";
			this.gbMapping.TabStop = false;
			// 
			// m_mappingControl
			// 
			resources.ApplyResources(this.m_mappingControl, "m_mappingControl");
			this.m_mappingControl.MinimumSize = new System.Drawing.Size(330, 200);
			this.m_mappingControl.Name = "m_mappingControl";
			// 
			// ScalingMappingPage
			// 
			this.Controls.Add(this.gbMapping);
			this.Controls.Add(this.gbScaling);
			this.Name = "ScalingMappingPage";
			resources.ApplyResources(this, "$this");
			this.gbScaling.ResumeLayout(false);
			this.gbMapping.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region read / write params
		/* S. ScalingMappingPage::ReadParams */
		public void ReadParams()
		{
			IConnector con = m_smc.GetConnector(false);
			// Returns without effect when another update is in progress or no connector is
			// available.
			if (_bUpdatingData == false && con != null)
			{
				_bUpdatingData = true;

				IParameter param = con.HostParameterSet.GetParameter((long)DeviceParameter.SCALINGSETTINGSINDRIVE);
				// A missing SCALINGSETTINGSINDRIVE parameter counts as false, so the full scaling
				// panel is shown.
				bool bInDrive = (param != null) ? ParamAccessor.ToBool(param.Value) : false;

				// For example, a true flag shows and enables the drive panel and hides and
				// disables the full panel; a false flag does the reverse.
				m_scalingSettingsDrive.Visible = bInDrive;
				m_scalingSettingsDrive.Enabled = bInDrive;
				m_scalingSettingsFull.Visible = !bInDrive;
				m_scalingSettingsFull.Enabled = !bInDrive;

				// Only the visible panel reads its parameters, so the hidden one keeps whatever
				// values it held before.
				if (bInDrive)
				{
					m_scalingSettingsDrive.ReadParams();
				}
				else
				{
					m_scalingSettingsFull.ReadParams();
				}

				m_mappingControl.ReadParams();
				// The mapping group is hidden when the mapping control reports no mappings after
				// reading.
				gbMapping.Visible = m_mappingControl.HasMappings();

				_bUpdatingData = false;
			}
		}
		/* E. ScalingMappingPage::ReadParams */
		#endregion

		#region UI Event Handling
		private void _ehDataChanged(object sender, EventArgs e)
		{
			// Uses the same guard as ReadParams, so a change raised while parameters are being
			// read does not re-enter this handler.
			if (_bUpdatingData == false)
			{
				_bUpdatingData = true;

				// Asks for the connector with true rather than false, and updates mapping
				// visibility only when one is returned.
				IConnector con = m_smc.GetConnector(true);
				if (con != null)
					gbMapping.Visible = m_mappingControl.HasMappings();

				_bUpdatingData = false;
			}
		}
		#endregion

		public static StaticSoftMotionEditor SMEditorS
		{
			// Looks up the instance by interface name on every access; the cast throws
			// InvalidCastException if the returned object is not a StaticSoftMotionEditor.
			get { return ((StaticSoftMotionEditor)(PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton
				.InstanceFactory.GetSystemInstance(@"PELTELOR.ElreVia.DeviceEditorSoftMotion.IStaticSoftMotionEditor2"))); }
		}

		#region ISMEditorPage Member

		/* S. ScalingMappingPage::BeforeLogout */
		public void BeforeLogout()
		{
		}
		/* E. ScalingMappingPage::BeforeLogout */

		/* S. ScalingMappingPage::AfterLogin */
		public void AfterLogin()
		{
		}
		/* E. ScalingMappingPage::AfterLogin */

		/* S. ScalingMappingPage::BeforeLogin */
		public void BeforeLogin()
		{
		}
		/* E. ScalingMappingPage::BeforeLogin */

		#endregion

		#region IEditorPage Member

		/* S. ScalingMappingPage::Control */
		public System.Windows.Forms.Control Control
		{
			get
			{
				// The page itself is the control the editor hosts.
				return this;
			}
		}
		/* E. ScalingMappingPage::Control */

		/* S. ScalingMappingPage::Icon */
		public System.Drawing.Icon Icon
		{
			get
			{
				// The page supplies no icon.
				return null;
			}
		}
		/* E. ScalingMappingPage::Icon */

		/* S. ScalingMappingPage::PageName */
		public string PageName
		{
			get
			{
				return Strings.ScalingMappingPageName;
			}
		}
		/* E. ScalingMappingPage::PageName */

		/* S. ScalingMappingPage::PageIdentifier */
		public string PageIdentifier
		{
			get
			{
				// Fixed key for this page, independent of the localized PageName.
				return "SM_ScalingMapping";
			}
		}
		/* E. ScalingMappingPage::PageIdentifier */

		#endregion
	}

	/// <summary>
	/// Adapter that binds the static editor to one device context, so MappingControl can call the
	/// mapping operations without passing a connector.
	/// </summary>
	internal class SoftMotionService : ISoftMotionService
	{
		public SoftMotionService(StaticSoftMotionEditor ssme, ISMDeviceContext smc)
		{
			m_ssme = ssme;
			m_smc = smc;

			// The connector is fetched once at construction; all later forwarding calls use this
			// cached value until RequestWritableConnector replaces it.
			m_con = m_smc.GetConnector(false);
		}

		public void RequestWritableConnector()
		{
			m_con = m_smc.GetConnector(true);
		}

		public IConnector Connector
		{
			get { return (m_con); }
		}

		public int SetMappingTable(string sTableName, uint uiParamBase, System.Windows.Forms.DataGridView dgv)
		{
			// Returns the editor's result unchanged.
			return (m_ssme.SetMappingTable(m_con, sTableName, uiParamBase, dgv));
		}

		public void UpdateMappingTable(System.Windows.Forms.DataGridView dgvInputs, System.Windows.Forms.DataGridView dgvOutputs, ref int iNumberInputs, ref int iNumberOutputs)
		{
			// The counts are passed by ref, so any changes the editor makes to them reach the
			// caller.
			m_ssme.UpdateMappingTable(m_con, dgvInputs, dgvOutputs, ref iNumberInputs, ref iNumberOutputs);
		}

		public void ReadParamsFromMappingTable(int iNumberParams, uint uiParamBase, System.Windows.Forms.DataGridView dgv)
		{
			m_ssme.ReadParamsFromMappingTable(m_con, iNumberParams, uiParamBase, dgv);
		}

		public void ReadMappingParamsFromConfig(int iNumberParams, uint uiParamBase, System.Windows.Forms.DataGridView dgv)
		{
			m_ssme.ReadMappingParamsFromConfig(m_con, iNumberParams, uiParamBase, dgv);
		}

		public void DoAutoMapping()
		{
			// Unlike the connector, the editor frame and the device are fetched fresh on each
			// call.
			m_ssme.DoAutoMapping(m_smc.GetConnectorEditorFrame(), m_con, m_smc.GetDevice(false));
		}

		private StaticSoftMotionEditor m_ssme = null;
		private IConnector m_con = null;
		private ISMDeviceContext m_smc = null;
	}

	/// <summary>
	/// Named numeric and string constants.
	/// </summary>
	public static class SMConstants
	{
		public static readonly int SM_PLC_TYPE = 0x1006;

		public static readonly int SM_DRIVE_GENERAL = 0x400;
		public static readonly int SM_DRIVE_POSCONTROL = 0x401;
		public static readonly int SM_DRIVE_CAN = 0x402;
		public static readonly int SM_DRIVE_ETHERCAT = 0x403;
		public static readonly int SM_DRIVE_SERCOSIII = 0x404;
		public static readonly int SM_DRIVE_SPECIFIC = 0x405;

		public static readonly int SM_ENCODER = 0x480;
		public static readonly int SM_ENCODER_FIX = 0x481;
		public static readonly int SM_ENCODER_CAN = 0x482;
		public static readonly int SM_ENCODER_ETHERCAT = 0x483;

		public static readonly int SML_DRIVE_CAN = 0x4A0;
		public static readonly int SML_DRIVE_ETHERCAT = 0x4A1;

		public static readonly int SM_DRIVE_LOGIC = 0x4E0;
		public static readonly int SML_DRIVE_DS402_GENERIC = 0x4FE;
		public static readonly int SM_DRIVE_DS402_GENERIC = 0x4FF;

		// for CAN devices
		public static readonly uint CAN_REMOTE_DEVICE = 0x012;
		/// <summary>
		/// Holds the same text as ETC_PARAMETER_ENTRY_INDEX; the SubIndex constants likewise match
		/// each other.
		/// </summary>
		public static readonly string CAN_PARAMETER_ENTRY_INDEX = @"Index";
		public static readonly string CAN_PARAMETER_ENTRY_SUBINDEX = @"SubIndex";

		// for CAN MappingDialog
		public static readonly uint CAN_PDORECEIVE_MAPPING_START_ADDRESS = 0x11600010;
		public static readonly uint CAN_PDOTRANSMIT_MAPPING_START_ADDRESS = 0x11A00010;
		public static readonly uint CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PARAM = 0x10;
		public static readonly uint CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO = 0x1000;

		// for ETC devices
		public static readonly uint ETC_SLAVE_TYPE = 0x41;
		public static readonly uint ETC_RXPDO_ENTRIES = 0x70000000;
		public static readonly uint ETC_TXPDO_ENTRIES = 0x70050000;
		public static readonly uint ETC_RXPDO_INFOENTRIES = 0x70100000;
		public static readonly uint ETC_TXPDO_INFOENTRIES = 0x70150000;
		public static readonly uint ETX_RXPDO_INCREMENT = 0x100;
		public static readonly uint ETC_MAPNUMBEROFOUTPUTS = 0x01000000;
		public static readonly uint ETC_OUT = 0x01000001;
		public static readonly uint ETC_MAPNUMBEROFINPUTS = 0x02000000;
		public static readonly uint ETC_INP = 0x02000001;
		public static readonly string ETC_PARAMETER_PDO_NUMBEROFENTRIES = @"NumberofEntries";
		public static readonly string ETC_PARAMETER_PDO_SM = @"Sm";
		public static readonly string ETC_PARAMETER_ENTRY_INDEX = @"Index";
		public static readonly string ETC_PARAMETER_ENTRY_SUBINDEX = @"SubIndex";
		public static readonly string ETC_PARAMETER_ENTRY_SIZE = @"Size";

		public static readonly string HIDDENONLINECONFIGAPPLICATION = @"HiddenOnlineConfigModeApp";
	}

	/// <summary>
	/// Parameter ids; ScalingMappingPage casts them to long for HostParameterSet.GetParameter.
	/// </summary>
	public static class DeviceParameter
	{
		public static readonly uint DRIVEID = 0x3FD;
		public static readonly uint VIRTUAL = 0x410;
		public static readonly uint RATIOTECHUNITSDENOM = 0x41B;
		public static readonly uint RATIOTECHUNITSNUM = 0x41C;
		public static readonly uint MOVEMENTTYPE = 0x424;
		public static readonly uint POSITIONPERIOD = 0x425;
		public static readonly uint RAMPTYPE = 0x426;
		public static readonly uint RAMPJERK = 0x478;
		public static readonly uint SWLIMITPOSITIVE = 0x4B0;
		public static readonly uint SWLIMITNEGATIVE = 0x4B1;
		public static readonly uint SWLIMITENABLE = 0x4B5;
		public static readonly uint SWMAXVELOCITY = 0x459;
		public static readonly uint SWMAXACCELERATION = 0x463;
		public static readonly uint SWMAXDECELERATION = 0x46D;
		public static readonly uint SWLIMITDECELERATION = 0x4B3;
		public static readonly uint MODULODONEBYDRIVE = 0x4DA;
		public static readonly uint MAXDISTANCE = 0x4E2;
		public static readonly uint ECHECKPOSITIONLAG = 0x4B7;
		public static readonly uint MAXPOSITIONLAG = 0x4B8;
		public static readonly uint MASTERVALUEREFERENCE = 0x7DA;
		public static readonly uint FILTERDEPTHPOS = 0x7E4;
		public static readonly uint FILTERDEPTHVEL = 0x7E5;
		public static readonly uint TIMESHIFT = 0x7E6;
		public static readonly uint COMM_INCH_DISTANCE = 0xBB8;
		public static readonly uint COMM_INCH_VELOCITY = 0xBB9;
		public static readonly uint COMM_INCH_ACCELERATION = 0xBBA;
		public static readonly uint COMM_INCH_DECELERATION = 0xBBB;
		public static readonly uint COMM_INCH_JERK = 0xBBC;
		public static readonly uint COMM_MCRP_PARAM = 0xBBD;
		public static readonly uint COMM_MCWP_VALUE = 0xBBE;
		/// <summary>
		/// This id and the next six are the set that AllNeededParamsPresent requires.
		/// </summary>
		public static readonly uint SCALINGINCS = 0x1388;
		public static readonly uint SCALINGMOTORTURNS1 = 0x1389;
		public static readonly uint SCALINGMOTORTURNS2 = 0x138A;
		public static readonly uint SCALINGGEAROUTPUT1 = 0x138B;
		public static readonly uint SCALINGGEAROUTPUT2 = 0x138C;
		public static readonly uint SCALINGUNITS = 0x138D;
		public static readonly uint INVERTDIRECTION = 0x138E;
		/// <summary>
		/// Same values as SCALINGMOTORTURNS1 and SCALINGMOTORTURNS2, so lookups under either pair
		/// of names reach the same parameters.
		/// </summary>
		public static readonly uint SCALINGENCODERTURNS1 = 0x1389;
		public static readonly uint SCALINGENCODERTURNS2 = 0x138A;
		public static readonly uint SCALINGSETTINGSINDRIVE = 0x1392;
		public static readonly uint NUMBEROFOUTPUTSTANDARDMAPPINGS = 0x1F40;
		public static readonly uint NUMBEROFINPUTSTANDARDMAPPINGS = 0x2134;
		public static readonly uint AUTOMATICMAPPING = 0x2327;
		public static readonly uint ENCODERBITWIDTH = 0x2710;
		public static readonly uint MAXIMUMOUTPUTVELOCITYINT = 0x2774;
		public static readonly uint MAXIMUMOUTPUTVELOCITYTU = 0x2775;
		public static readonly uint MINIMUMOUTPUTVELOCITYINT = 0x2776;
		public static readonly uint MINIMUMOUTPUTVELOCITYTU = 0x2777;
		public static readonly uint ZEROVELOCITYINT = 0x2778;
		public static readonly uint DIRECTIONINVERTED = 0x2779;
		public static readonly uint KP = 0x27D8;
		public static readonly uint PARTVELOCITYCONTROL = 0x27D9;
		public static readonly uint MAXFOLLOWINGERROR = 0x27DA;
		public static readonly uint ENABLEFOLLOWINGERRORCHECK = 0x27DB;
		public static readonly uint PARTVELOCITYPILOTCONTROL = 0x27DC;
		public static readonly uint DEADTIME = 0x27DD;

		/// <summary>
		/// Euclid's algorithm on absolute values; for example, (12, 18) goes (18 mod 12 = 6, v =
		/// 12), then (12 mod 6 = 0, v = 6) and returns 6. With one input zero it returns the
		/// other's absolute value, and (0, 0) returns 0.
		/// </summary>
		private static long GreatestCommonDivisor(long u, long v)
		{
			long t = 0;
			// Math.Abs throws OverflowException for long.MinValue, so that input cannot reach the
			// loop.
			u = System.Math.Abs(u);
			v = System.Math.Abs(v);
			while (u > 0)
			{
				t = u;
				u = v % u;
				v = t;
			}
			return v;
		}

		/* Make the fraction u/v a proper fraction  */
		public static void MakeProperFraction(long lInU, long lInV, out long lOutU, out long lOutV)
		{
			long gcd = GreatestCommonDivisor(lInU, lInV);
			// Negating the divisor makes both outputs positive, e.g. -6/-4 with gcd 2 becomes 3/2.
			// With only one negative input the sign stays where it was, e.g. 6/-4 becomes 3/-2.
			if(lInU < 0 && lInV < 0)
			{
				// Both nominator and denominator are negative
				// -> Make the value positive
				gcd = -gcd;
			}
			// The divisor is zero only when both inputs are zero; in that case the inputs are
			// copied through, avoiding a DivideByZeroException. For example, 0/5 has gcd 5 and
			// yields 0/1.
			if (gcd != 0)
			{
				lOutU = lInU / gcd;
				lOutV = lInV / gcd;
			}
			else
			{
				lOutU = lInU;
				lOutV = lInV;
			}
		}
	}
}
