/*
 * Collects GSD keyword strings as public compile-time constants, so other code can name a keyword
 * by identifier instead of repeating the literal. Every value is lowercase and uses only letters,
 * digits, '_' and '.'. These are all characters that GsdScanner.IsNameChar accepts, so
 * GetKeywordToken can read each value as one Keyword token. Because the constants are public
 * const, their values are embedded into any compiled code that uses them, so changing a value
 * means rebuilding that code. Being constants, they can also serve as switch case labels.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// Known parameter names
	/// </summary>
	public class GsdParameterNames
	{
		#region string constants for parameter names

		/// <summary>
		/// The value of ENDPRMTEXT is this value with "end" in front. EXTUSERPRMDATA pairs with
		/// ENDEXTUSERPRMDATA near the end of the class in the same way, so a change to one keyword
		/// of a pair should be checked against the other.
		/// </summary>
		public const string PRMTEXT = "prmtext";
		public const string ENDPRMTEXT = "endprmtext";
		public const string EXTUSERPRMDATA = "extuserprmdata";

		/// <summary>
		/// Most identifiers here are the uppercase form of their value. Keeping that mapping when
		/// adding a key lets a reader find the string from the name.
		/// </summary>
		public const string GSD_REVISION = "gsd_revision";
		public const string VENDOR_NAME = "vendor_name";
		public const string MODEL_NAME = "model_name";
		public const string REVISION = "revision";
		public const string REVISION_NUMBER = "revision_number";
		public const string IDENT_NUMBER = "ident_number";
		public const string PROTOCOL_IDENT = "protocol_ident";
		public const string STATION_TYPE = "station_type";
		public const string FMS_SUPP = "fms_supp";
		public const string HARDWARE_RELEASE = "hardware_release";
		public const string SOFTWARE_RELEASE = "software_release";
		public const string INFO_TEXT = "info_text";

		/// <summary>
		/// A C# identifier cannot contain '.', so these names use '_' where the value has a dot and
		/// write the trailing letter in upper case; for example, MAXTSDR_1_5M holds "maxtsdr_1.5m".
		/// The scanner treats '.' as a name character, so the whole value arrives as a single
		/// Keyword token and is not split at the dot.
		/// </summary>
		public const string MAXTSDR_9_6 = "maxtsdr_9.6";
		public const string MAXTSDR_19_2 = "maxtsdr_19.2";
		public const string MAXTSDR_31_25 = "maxtsdr_31.25";
		public const string MAXTSDR_45_45 = "maxtsdr_45.45";
		public const string MAXTSDR_93_75 = "maxtsdr_93.75";
		public const string MAXTSDR_187_5 = "maxtsdr_187.5";
		public const string MAXTSDR_500 = "maxtsdr_500";
		public const string MAXTSDR_1_5M = "maxtsdr_1.5m";
		public const string MAXTSDR_3M = "maxtsdr_3m";
		public const string MAXTSDR_6M = "maxtsdr_6m";
		public const string MAXTSDR_12M = "maxtsdr_12m";
		public const string REDUNDANCY = "redundancy";
		public const string REPEATER_CTRL_SIG = "repeater_ctrl_sig";

		public const string IMPLEMENTATION_TYPE = "implementation_type";

		public const string BITMAP_DEVICE = "bitmap_device";
		public const string BITMAP_DIAG = "bitmap_diag";
		public const string BITMAP_SF = "bitmap_sf";

		/// <summary>
		/// Unlike its identifier, this value has no underscore. It is "ordernumber", so text built
		/// from the identifier's spelling would not equal it.
		/// </summary>
		public const string ORDER_NUMBER = "ordernumber";
		/// <summary>
		/// Several master_ keys here have slave-side counterparts further down with different
		/// strings. Examples are MASTER_FREEZE_MODE_SUPP and FREEZE_MODE_SUPP, or
		/// MASTER_EXTRA_ALARM_SAP_SUPP and EXTRA_ALARM_SAP_SUPP, so each string needs its own
		/// handling.
		/// </summary>
		public const string MASTER_FREEZE_MODE_SUPP = "master_freeze_mode_supp";
		public const string MASTER_SYNC_MODE_SUPP = "master_sync_mode_supp";
		public const string MASTER_FAIL_SAFE_SUPP = "master_fail_safe_supp";
		public const string DOWNLOAD_SUPP = "download_supp";
		public const string UPLOAD_SUPP = "upload_supp";
		public const string ACT_PARA_BRCT_SUPP = "act_para_brct_supp";
		public const string ACT_PARAM_SUPP = "act_param_supp";
		public const string MAX_MPS_LENGTH = "max_mps_length";
		public const string MAX_LSDU_MM = "max_lsdu_mm";
		public const string MAX_LSDU_MS = "max_lsdu_ms";
		public const string MIN_POLL_TIMEOUT = "min_poll_timeout";
		public const string LAS_LEN = "las_len";
		public const string MAX_SLAVES_SUPP = "max_slaves_supp";
		public const string MAX_MASTER_INPUT_LEN = "max_master_input_len";
		public const string MAX_MASTER_OUTPUT_LEN = "max_master_output_len";
		public const string MAX_MASTER_DATA_LEN = "max_master_data_len";
		public const string DPV1_MASTER = "dpv1_master";
		public const string DPV1_CONFORMANCE_CLASS = "dpv1_conformance_class";
		/// <summary>
		/// Here "master" sits after the c1_ prefix, not at the start. This is unlike the other
		/// master keys, and the value differs from C1_READ_WRITE_SUPP further down.
		/// </summary>
		public const string C1_MASTER_READ_WRITE_SUPP = "c1_master_read_write_supp";
		public const string MASTER_DPV1_ALARM_SUPP = "master_dpv1_alarm_supp";
		public const string MASTER_DIAGNOSTIC_ALARM_SUPP = "master_diagnostic_alarm_supp";
		public const string MASTER_PROCESS_ALARM_SUPP = "master_process_alarm_supp";
		public const string MASTER_PULL_PLUG_ALARM_SUPP = "master_pull_plug_alarm_supp";
		public const string MASTER_STATUS_ALARM_SUPP = "master_status_alarm_supp";
		public const string MASTER_UPDATE_ALARM_SUPP = "master_update_alarm_supp";
		public const string MASTER_MANUFACTURER_SPECIFIC_ALARM_SUPP = "master_manufacturer_specific_alarm_supp";
		public const string MASTER_EXTRA_ALARM_SAP_SUPP = "master_extra_alarm_sap_supp";
		public const string MASTER_ALARM_SEQUENCE_MODE = "master_alarm_sequence_mode";
		public const string MASTER_ALARM_TYPE_MODE_SUPP = "master_alarm_type_mode_supp";
		public const string X_MASTER_PRM_SAP_SUPP = "x_master_prm_sap_supp";
		public const string DXB_MASTER_SUPP = "dxb_master_supp";

		/// <summary>
		/// The other keys that share the "isochron_mode_" prefix, ISOCHRON_MODE_SUPP and
		/// ISOCHRON_MODE_REQUIRED, are declared further down.
		/// </summary>
		public const string ISOCHRON_MODE_SYNCHRONISED = "isochron_mode_synchronised";

		public const string FREEZE_MODE_SUPP = "freeze_mode_supp";
		public const string SYNC_MODE_SUPP = "sync_mode_supp";
		public const string AUTO_BAUD_SUPP = "auto_baud_supp";
		public const string SET_SLAVE_ADD_SUPP = "set_slave_add_supp";
		/// <summary>
		/// BIT is a prefix of BITAREA. A prefix comparison would confuse the two, but
		/// GetKeywordToken reads name characters up to the first non-name character, so the two
		/// arrive as different whole tokens. The same holds for UNIT_DIAG_BIT and
		/// UNIT_DIAG_BIT_HELP, and for VALUE and VALUE_HELP.
		/// </summary>
		public const string UNSIGNED8 = "unsigned8";
		public const string UNSIGNED16 = "unsigned16";
		public const string UNSIGNED32 = "unsigned32";
		public const string SIGNED8 = "signed8";
		public const string SIGNED16 = "signed16";
		public const string SIGNED32 = "signed32";
		public const string BIT = "bit";
		public const string BITAREA = "bitarea";
		public const string USER_PRM_DATA_LEN = "user_prm_data_len";
		public const string USER_PRM_DATA = "user_prm_data";
		/// <summary>
		/// Both the identifier and the value spell "intervall" with a double l. The string is used
		/// as written, so changing its spelling changes which keyword text it equals.
		/// </summary>
		public const string MIN_SLAVE_INTERVALL = "min_slave_intervall";
		public const string MODULAR_STATION = "modular_station";
		public const string MAX_MODULE = "max_module";
		public const string MAX_INPUT_LEN = "max_input_len";
		public const string MAX_OUTPUT_LEN = "max_output_len";
		public const string MAX_DATA_LEN = "max_data_len";
		public const string FAIL_SAFE = "fail_safe";
		public const string FAIL_SAFE_REQUIRED = "fail_safe_required";
		public const string DIAG_UPDATE_DELAY = "diag_update_delay";
		public const string MAX_DIAG_DATA_LEN = "max_diag_data_len";
		/// <summary>
		/// Uses "modul_" as its prefix, while MODULE further down is "module". The two strings
		/// share no whole-token match.
		/// </summary>
		public const string MODUL_OFFSET = "modul_offset";
		public const string MAX_USER_PRM_DATA_LEN = "max_user_prm_data_len";
		public const string SLAVE_FAMILY = "slave_family";
		public const string PRM_BLOCK_STRUCTURE_SUPP = "prm_block_structure_supp";
		public const string PRM_BLOCK_STRUCTURE_REQ = "prm_block_structure_req";
		public const string JOKERBLOCK_SUPP = "jokerblock_supp";
		public const string JOKERBLOCK_TYPE = "jokerblock_type";
		public const string PRMCMD_SUPP = "prmcmd_supp";
		public const string SLAVE_MAX_SWITCH_OVER_TIME = "slave_max_switch_over_time";
		public const string SLAVE_REDUNDANCY_SUPP = "slave_redundancy_supp";
		public const string IDENT_MAINTENANCE_SUPP = "ident_maintenance_supp";
		public const string TIME_SYNC_SUPP = "time_sync_supp";
		/// <summary>
		/// The C1_ and C2_ keys come in matched pairs: read_write_supp, max_data_len,
		/// response_timeout and read_write_required. C2_MAX_COUNT_CHANNELS has no C1_ counterpart.
		/// </summary>
		public const string DPV1_SLAVE = "dpv1_slave";
		public const string C1_READ_WRITE_SUPP = "c1_read_write_supp";
		public const string C2_READ_WRITE_SUPP = "c2_read_write_supp";
		public const string C1_MAX_DATA_LEN = "c1_max_data_len";
		public const string C2_MAX_DATA_LEN = "c2_max_data_len";
		public const string C1_RESPONSE_TIMEOUT = "c1_response_timeout";
		public const string C2_RESPONSE_TIMEOUT = "c2_response_timeout";
		public const string C1_READ_WRITE_REQUIRED = "c1_read_write_required";
		public const string C2_READ_WRITE_REQUIRED = "c2_read_write_required";
		public const string C2_MAX_COUNT_CHANNELS = "c2_max_count_channels";
		public const string MAX_INITIATE_PDU_LENGTH = "max_initiate_pdu_length";
		public const string EXTRA_ALARM_SAP_SUPP = "extra_alarm_sap_supp";
		public const string ALARM_SEQUENCE_MODE_COUNT = "alarm_sequence_mode_count";
		public const string ALARM_TYPE_MODE_SUPP = "alarm_type_mode_supp";
		public const string DPV1_DATA_TYPES = "dpv1_data_types";
		public const string WD_BASE_1MS_SUPP = "wd_base_1ms_supp";
		public const string CHECK_CFG_MODE = "check_cfg_mode";
		/// <summary>
		/// Each UNIT_DIAG_ key, and VALUE with VALUE_HELP, has an "x_" twin starting at
		/// X_UNIT_DIAG_BIT. The area keys mark their end by adding "_end" to the area string.
		/// CHANNEL_DIAG and CHANNEL_DIAG_HELP have no "x_" twin.
		/// </summary>
		public const string UNIT_DIAG_BIT = "unit_diag_bit";
		public const string UNIT_DIAG_NOT_BIT = "unit_diag_not_bit";
		public const string UNIT_DIAG_BIT_HELP = "unit_diag_bit_help";
		public const string UNIT_DIAG_NOT_BIT_HELP = "unit_diag_not_bit_help";
		public const string UNIT_DIAG_AREA = "unit_diag_area";
		public const string UNIT_DIAG_AREA_END = "unit_diag_area_end";
		public const string VALUE = "value";
		public const string VALUE_HELP = "value_help";
		public const string CHANNEL_DIAG = "channel_diag";
		public const string CHANNEL_DIAG_HELP = "channel_diag_help";

		/// <summary>
		/// These two identifiers are in mixed case, as are F_IO_StructureDescCRC and
		/// F_IO_StructureDescVersion. Their values are still all lowercase, and EndUnitDiagType's
		/// value is "end" followed by UnitDiagType's value.
		/// </summary>
		public const string UnitDiagType = "unitdiagtype";
		public const string EndUnitDiagType = "endunitdiagtype";
		public const string X_UNIT_DIAG_BIT = "x_unit_diag_bit";
		public const string X_UNIT_DIAG_NOT_BIT = "x_unit_diag_not_bit";
		public const string X_UNIT_DIAG_BIT_HELP = "x_unit_diag_bit_help";
		public const string X_UNIT_DIAG_NOT_BIT_HELP = "x_unit_diag_not_bit_help";
		public const string X_UNIT_DIAG_AREA = "x_unit_diag_area";
		public const string X_UNIT_DIAG_AREA_END = "x_unit_diag_area_end";
		public const string X_VALUE = "x_value";
		public const string X_VALUE_HELP = "x_value_help";
		/// <summary>
		/// The ext_user_prm_data const/ref pair appears in three forms: plain, with "x_" and with
		/// "f_". The "f_" form is declared at F_EXT_USER_PRM_DATA_CONST. These are separate
		/// strings, and none of them equals EXTUSERPRMDATA, which has no underscores.
		/// </summary>
		public const string EXT_USER_PRM_DATA_CONST = "ext_user_prm_data_const";
		public const string EXT_USER_PRM_DATA_REF = "ext_user_prm_data_ref";
		public const string X_PRM_SAP_SUPP = "x_prm_sap_supp";
		public const string X_MAX_USER_PRM_DATA_LEN = "x_max_user_prm_data_len";
		public const string X_EXT_USER_PRM_DATA_REF = "x_ext_user_prm_data_ref";
		public const string X_EXT_USER_PRM_DATA_CONST = "x_ext_user_prm_data_const";
		public const string X_PRM_BLOCK_STRUCTURE_SUPP = "x_prm_block_structure_supp";
		public const string MODULE = "module";
		public const string SLOTDEFINITION = "slotdefinition";
		public const string PHYSICAL_INTERFACE = "physical_interface";
		public const string SUBSYS_DIR_INDEX = "subsys_dir_index";

		public const string ISOCHRON_MODE_SUPP = "isochron_mode_supp";
		public const string ISOCHRON_MODE_REQUIRED = "isochron_mode_required";

		public const string T_PLL_W_MAX = "t_pll_w_max";

		public const string TBASE_DP = "tbase_dp";
		public const string TDP_MIN = "tdp_min";
		public const string TDP_MAX = "tdp_max";
		public const string TBASE_IO = "tbase_io";
		public const string TI_MIN = "ti_min";
		public const string TO_MIN = "to_min";

		/// <summary>
		/// The DXB_ keys here are separate strings from DXB_MASTER_SUPP above. PUBLISHER_SUPP and
		/// PUBLISHER_ALLOWED are also different keys despite the shared prefix.
		/// </summary>
		public const string PUBLISHER_SUPP = "publisher_supp";
		public const string SUBSCRIBER_SUPP = "subscriber_supp";
		public const string DXB_MAX_LINK_COUNT = "dxb_max_link_count";
		public const string DXB_MAX_DATA_LENGTH = "dxb_max_data_length";
		public const string DXB_SUBSCRIBERTABLE_BLOCK_LOCATION = "dxb_subscribertable_block_location";
		public const string F_EXT_USER_PRM_DATA_CONST = "f_ext_user_prm_data_const";
		public const string F_EXT_USER_PRM_DATA_REF = "f_ext_user_prm_data_ref";
		/// <summary>
		/// The "x_" and "f_" forms of this key follow at X_EXT_MODULE_PRM_DATA_LEN and
		/// F_EXT_MODULE_PRM_DATA_LEN.
		/// </summary>
		public const string EXT_MODULE_PRM_DATA_LEN = "ext_module_prm_data_len";
		public const string X_EXT_MODULE_PRM_DATA_LEN = "x_ext_module_prm_data_len";
		public const string F_PARAMDESCCRC = "f_paramdesccrc";
		public const string F_IO_StructureDescCRC = "f_io_structuredesccrc";
		public const string F_IO_StructureDescVersion = "f_io_structuredescversion";
		public const string F_EXT_MODULE_PRM_DATA_LEN = "f_ext_module_prm_data_len";
		/// <summary>
		/// Uses the suffix "_beg", whereas the diag area start keys above have no suffix and only
		/// their end keys carry "_end".
		/// </summary>
		public const string DATA_AREA_BEG = "data_area_beg";
		public const string SUBSYS_MODULE_DIR_INDEX = "subsys_module_dir_index";
		/// <summary>
		/// These alarm keys have no prefix or suffix. They differ from the MASTER_..._ALARM_SUPP
		/// strings above; for example, "process_alarm" is not "master_process_alarm_supp".
		/// </summary>
		public const string DIAGNOSTIC_ALARM = "diagnostic_alarm";
		public const string PROCESS_ALARM = "process_alarm";
		public const string PULL_PLUG_ALARM = "pull_plug_alarm";
		public const string STATUS_ALARM = "status_alarm";
		public const string UPDATE_ALARM = "update_alarm";
		public const string MANUFACTURER_SPECIFIC_ALARM = "manufacturer_specific_alarm";
		public const string AREA_NAME = "area_name";
		public const string RELATED_CFG_IDENTIFIER = "related_cfg_identifier";
		public const string IO_DIRECTION = "io_direction";
		public const string LENGTH = "length";
		public const string CONSISTENCY = "consistency";
		public const string PUBLISHER_ALLOWED = "publisher_allowed";
		public const string DP_MASTER_ALLOWED = "dp_master_allowed";
		public const string DATA_TYPE = "data_type";
		public const string PRM_TEXT_REF = "prm_text_ref";
		public const string CHANGEABLE = "changeable";
		public const string VISIBLE = "visible";
		/// <summary>
		/// Closes the pair opened by EXTUSERPRMDATA. Like that key, its value has no underscores.
		/// </summary>
		public const string ENDEXTUSERPRMDATA = "endextuserprmdata";
		/// <summary>
		/// These join JOKERBLOCK_SUPP and JOKERBLOCK_TYPE declared earlier. All four share the
		/// "jokerblock_" prefix and are distinct keys.
		/// </summary>
		public const string JOKERBLOCK_SLOT = "jokerblock_slot";
		public const string JOKERBLOCK_LOCATION = "jokerblock_location";
		/// <summary>
		/// "text" also ends "prmtext" and "info_text". Only a comparison of whole tokens keeps it
		/// apart from those keys.
		/// </summary>
		public const string TEXT = "text";

		#endregion
	}
}
