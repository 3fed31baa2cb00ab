/*
 * Reads a line-oriented device description from a stream and turns it into typed tables that the
 * rest of the editor queries through the internal accessors. Import wraps the stream in a
 * GsdScanner and pulls lowercased keywords from NextParameter. It hands each keyword to
 * ImportDefinition, which either stores a single value in _htProperties or a baud-rate table, or
 * calls a block importer that reads lines up to its end keyword through GetNextParameter. Every
 * GsdException is turned into a message by AddError and parsing resumes on the next line, so one
 * bad entry does not stop the import. Accessors return defaults until Import has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    class GsdFile
    {
        #region Data members
        /// <summary>
        /// Reference given to modules that declare no reference number. It counts down from -1, so
        /// such modules get -1, -2, -3 in file order and stay distinct from each other.
        /// </summary>
        private long _lNextModuleRef = -1;
        /// <summary>
        /// Language code derived once in the constructor from the last letter of the file
        /// extension. It is "" both for the default language and when the extension is not
        /// recognised.
        /// </summary>
        private string _stCulture = "";
        private string _stFileName;
        private ErrorLog _errorLog;
        /// <summary>
        /// Import wraps this stream in a StreamReader that it never disposes, so closing the stream
        /// is left to the code that created it.
        /// </summary>
        private Stream _stream;
        /// <summary>
        /// Created by Import. All import methods receive the scanner as a parameter and advance it,
        /// so they work in turn on one shared read position.
        /// </summary>
        private GsdScanner scanner;
        /// <summary>
        /// Keyed by the UInt16 reference number read in ImportExtUserPrmData. That method rejects a
        /// second block with an existing key, so the first definition of a reference wins.
        /// </summary>
        private Dictionary<UInt16, ExtUserPrmData> _extUserPrmData = new Dictionary<UInt16, ExtUserPrmData>();
        /// <summary>
        /// Plain, F_ and X_ lists are filled by the keywords without prefix, with "f_" and with
        /// "x_" respectively. Entries keep file order because ImportExtUserPrmDataConst and
        /// ImportExtUserPrmDataRef only append.
        /// </summary>
        private System.Collections.Generic.List<ExtUserPrmDataConst> _alExtUserPrmDataConst = new System.Collections.Generic.List<ExtUserPrmDataConst>();
        private System.Collections.Generic.List<ExtUserPrmDataRef> _alExtUserPrmDataRef = new System.Collections.Generic.List<ExtUserPrmDataRef>();
        private System.Collections.Generic.List<ExtUserPrmDataConst> _alFExtUserPrmDataConst = new System.Collections.Generic.List<ExtUserPrmDataConst>();
        private System.Collections.Generic.List<ExtUserPrmDataRef> _alFExtUserPrmDataRef = new System.Collections.Generic.List<ExtUserPrmDataRef>();
        private System.Collections.Generic.List<ExtUserPrmDataConst> _alXExtUserPrmDataConst = new System.Collections.Generic.List<ExtUserPrmDataConst>();
        private System.Collections.Generic.List<ExtUserPrmDataRef> _alXExtUserPrmDataRef = new System.Collections.Generic.List<ExtUserPrmDataRef>();
        /// <summary>
        /// Holds BaudrateType values in the order their *_supp lines with value 1 appear.
        /// DefaultBaudrate takes the first entry, and a repeated keyword adds the same rate twice.
        /// </summary>
        private System.Collections.ArrayList _alSupportedBaudrates = new System.Collections.ArrayList();
        /// <summary>
        /// Maps a lowercased keyword to its boxed value: Int64 for numbers, bool for flags, string
        /// for text and slave family, byte[] for octet strings. The typed getters cast blindly, so
        /// reading a key with the wrong getter fails with an InvalidCastException; a later line
        /// with the same keyword overwrites the earlier value.
        /// </summary>
        private Dictionary<string, object> _htProperties = new Dictionary<string, object>();
        /// <summary>
        /// PrmText blocks keyed by their reference number. A later block with the same number
        /// replaces the earlier one.
        /// </summary>
        private Dictionary<UInt16, PrmText> _htPrmTexts = new Dictionary<UInt16, PrmText>();
        /// <summary>
        /// Each of these five tables maps a BaudrateType to a boxed Int64 from ReadNumberProperty.
        /// The Get* methods rely on that when they unbox.
        /// </summary>
        private System.Collections.Hashtable _htMaxTsdr = new System.Collections.Hashtable(12);
        private System.Collections.Hashtable _htTrdy = new System.Collections.Hashtable(12);
        private System.Collections.Hashtable _htTqui = new System.Collections.Hashtable(12);
        private System.Collections.Hashtable _htTset = new System.Collections.Hashtable(12);
        private System.Collections.Hashtable _htTsdi = new System.Collections.Hashtable(12);

        /// <summary>
        /// One DiagBit per bit number. It merges the on/off text and help strings that arrive on
        /// separate unit_diag_* lines.
        /// </summary>
        internal Dictionary<ushort, DiagBit> _htDiagBits = new Dictionary<ushort, DiagBit>();
        internal List<DiagArea> _alDiagAreas = new List<DiagArea>();
        private System.Collections.Generic.List<SubsysDirIndex> _alSubsysDirIndex = new System.Collections.Generic.List<SubsysDirIndex>();

        /// <summary>
        /// Set only by the dpv1_slave keyword. IsDPV1Slave consults it only for files whose
        /// gsd_revision is 3 or higher.
        /// </summary>
        private bool _bDPV1Slave;
        /// <summary>
        /// Modules in file order. ImportModule sets each module's Index to its position in this
        /// list.
        /// </summary>
        private System.Collections.Generic.List<Module> _alModules = new System.Collections.Generic.List<Module>();
        /// <summary>
        /// Values read from the *_supp alarm keywords. _alarmSupportDefined records which of those
        /// keywords appeared at all, so an explicit 0 can be told apart from an absent line.
        /// </summary>
        private AlarmStatus _alarmSupport = new AlarmStatus();
        private AlarmStatus _alarmSupportDefined = new AlarmStatus();
        /// <summary>
        /// Filled from the *_required alarm keywords. Presence is not tracked for these, because
        /// CheckAlarmProperty gets a throwaway AlarmStatus as its second target.
        /// </summary>
        private AlarmStatus _alarmRequirement = new AlarmStatus();
        internal ChannelDiag _channelDiag = new ChannelDiag();
        internal Dictionary<byte, UnitDiagType> _unitDiagTypes = new Dictionary<byte, UnitDiagType>();
        /// <summary>
        /// Stays null until a jokerblock_type block completes; each later block replaces the
        /// earlier one.
        /// </summary>
        private JokerBlock _jokerBlock;
        /// <summary>
        /// Starts empty, so Slots returns whatever an empty definition yields. ImportSlotDefinition
        /// replaces it only after reaching the block's end keyword.
        /// </summary>
        private SlotDefinition _slotDefinition = new SlotDefinition();

	/// <summary>
	/// Optional message sink. When it is set, AddError writes converter messages here instead of
	/// using _errorLog.
	/// </summary>
	private PELTELOR.ElreVia.DeviceObject.IDeviceDescriptionConverterMessages _devdescConverterMessages;
	
	public PELTELOR.ElreVia.DeviceObject.IDeviceDescriptionConverterMessages DevdescConverterMessages
	{
		get { return _devdescConverterMessages; }
		set { _devdescConverterMessages = value; }
	}
		
        #endregion





        #region Construction / Destruction

        /// <summary>
        /// Keeps the stream without reading it; reading starts only in Import. GetCulture runs here
        /// and may call AddError. DevdescConverterMessages cannot be set yet at that point, so a
        /// language error from the constructor goes to errorLog, or nowhere if errorLog is null.
        /// </summary>
        internal GsdFile(Stream stream, string stFile, ErrorLog errorLog)
        {
            _stream = stream;
            _stFileName = stFile;
            _errorLog = errorLog;
            _stCulture = GetCulture(stFile);
            // Fills the static baud-rate list on first construction. Later constructions find it
            // non-empty and leave it alone.
            InitBaudrates();
        }
        #endregion

        /// <summary>
        /// Single pass over the file. Each keyword yielded by the iterator is passed to
        /// ImportDefinition, which consumes the rest of that line or of the whole block. The
        /// iterator's next step then starts at the following line.
        /// </summary>
        internal void Import()
        {
            StreamReader reader = new StreamReader(_stream);
            scanner = new GsdScanner(reader);

            // NextParameter is lazy. The scanner moves under it between iterations as
            // ImportDefinition reads values, so the two must take turns on the same scanner in
            // this order.
            foreach (String keyword in NextParameter(scanner))
            {
                ImportDefinition(keyword, scanner);
            }

        }

        #region Parser
        /// <summary>
        /// Yields keywords lowercased with the invariant culture and interned, so file keywords
        /// match the lowercase case labels whatever their case. Blank lines are passed over. A line
        /// that starts with anything else is reported and skipped. At end of file the sequence just
        /// ends, unlike GetNextParameter, which throws.
        /// </summary>
        internal IEnumerable<String> NextParameter(GsdScanner scanner)
        {
            // Runs on the first MoveNext. If the scanner is mid-line, the leftover text is
            // reported and dropped so tokenising starts cleanly at a line start.
            if (!scanner.StartOfLine)
            {
                AddError(scanner.CreateErrorNoLineStart());
                scanner.SkipLine();
            }

            while( !scanner.EndOfFile )
            {
                // The token read here is the first token of a line, because every branch either
                // consumes to the end of line or skips the line.
                GsdToken token = scanner.NextToken(true);

                switch( token.TokenType )
                {
                    case GsdTokenType.Keyword:
                        {
		                    string keyword = token.String.ToLower(System.Globalization.CultureInfo.InvariantCulture);
		                    keyword = string.Intern(keyword); 
		                    yield return keyword;
		                    break;
                        }
                    case GsdTokenType.EndOfLine:
                        {
		                    break;
                        }
                    default:
                        // Anything other than a keyword at line start, such as a stray number or
                        // symbol, is logged with the current line number and the whole line is
                        // discarded.
                        AddError(CreateErrorInvalidLine(scanner));
		                scanner.SkipLine();
		                break;
                }

            }
        }
        #endregion Parser
        #region Accessor methods for GSD contents

        internal string FileName
        {
            get
            {
                return _stFileName;
            }
        }
        internal string Culture
        {
            get
            {
                return _stCulture;
            }
        }
        internal long RevisionNumber
        {
            get
            {
                return GetLongProperty("revision_number", 0);
            }
        }

        internal string Revision
        {
            get
            {
                return GetStringProperty("revision", "");
            }
        }

        internal string SWRelease
        {
            get
            {
                return GetStringProperty("software_release", "");
            }
        }

        internal string HWRelease
        {
            get
            {
                return GetStringProperty("hardware_release", "");
            }
        }

        internal long IdentNumber
        {
            get
            {
                return GetLongProperty("ident_number", 0);
            }
        }

        internal long StationType
        {
            get
            {
                return GetLongProperty("station_type", 0);
            }
        }

        internal string ModelName
        {
            get
            {
                return GetStringProperty("model_name", "");
            }
        }

        internal string DeviceImage
        {
            get
            {
                return GetStringProperty("bitmap_device", "");
            }
        }

		/// <summary>
		/// Joins the description file's directory, a backslash, the bitmap name and ".dib". For
		/// example, FileName "C:\gsd\dev.gse" with Bitmap_Device "DEV1" gives "C:\gsd\DEV1.dib".
		/// With no bitmap_device entry the empty default is returned unchanged.
		/// </summary>
		internal string DeviceImagePath
		{
			get
			{
				string result = DeviceImage;
				if( result != null && result.Length > 0 )
				{
                    // Path.GetDirectoryName of a bare file name such as "dev.gse" is "", which
                    // yields "\DEV1.dib" in that case.
                    StringBuilder strBuilder = new StringBuilder(Path.GetDirectoryName(FileName));
                    strBuilder.Append("\\");
                    strBuilder.Append(result);
                    strBuilder.Append(".dib");
                    result = strBuilder.ToString();
				}
				return result;
			}
		}

        internal string OrderNumber
        {
            get
            {
                return GetStringProperty("ordernumber", "");
            }
        }

        internal string VendorName
        {
            get
            {
                return GetStringProperty("vendor_name", "");
            }
        }

        /// <summary>
        /// Returns only the part before the first '@' of the stored slave family text. For example,
        /// "3@A@B" gives "3"; without a slave_family entry the default "0" comes back.
        /// </summary>
        internal string SlaveType
        {
            get
            {
                string result = GetStringProperty("slave_family", "0");
                string[] formattedResult = result.Split('@');
                return formattedResult[0];
            }
        }

        internal byte GsdRevision
        {
            get
            {
                // Keeps only the low 8 bits of the stored number. For example, 5 stays 5, while
                // 260 would give 4.
                return ((byte)(GetLongProperty("gsd_revision", 0) & 0xFF));
            }
        }
        /// <summary>
        /// For revision 3 and above, the answer is the dpv1_slave flag, which is false when absent.
        /// For older files it is bit 7 of the first User_Prm_Data byte. For example, 0x80 gives
        /// true, 0x7F gives false, and no user_prm_data at all gives false.
        /// </summary>
        internal bool IsDPV1Slave
        {
            get
            {
				long lRevision = GetLongProperty("gsd_revision", 0);
				if(lRevision>=3)
				{
					return _bDPV1Slave;
				}
				else
				{
					if(UserPrmData.Length>0)
					{
						byte firstUserPrmDataByte = UserPrmData[0];
						int bit7 = ((firstUserPrmDataByte >> 7)&0x1);
						return bit7==1;
					}
					
					return false;
				}
            }
        }
        internal bool IsModularStation
        {
            get
            {
                return GetBoolProperty("modular_station", false);
            }
        }

        internal byte[] UserPrmData
        {
            get
            {
                // The default is a fresh empty array on each call when user_prm_data is missing.
                // When present, the stored array itself is returned.
                return ((byte[])GetProperty("user_prm_data", new byte[0]));
            }
        }
        internal long MaxUserPrmDataLen
        {
            get
            {
                return GetLongProperty("max_user_prm_data_len", 0);
            }
        }
        internal long MaxDiagLen
        {
            get
            {
                // Falls back to 6 when max_diag_data_len is absent. HasMaxDiagLen tells a real 6
                // from this default.
                return GetLongProperty("max_diag_data_len", 6);
            }
        }
        internal bool HasMaxDiagLen
        {
            get
            {
                return HasProperty("max_diag_data_len");
            }
        }
        internal long MaxAlarmLen
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// Adds 4 to a base length. The base is c1_max_data_len (default 240) for DPV1 slaves and
        /// always 240 otherwise. For example, a DPV1 slave with c1_max_data_len = 100 gives 104,
        /// and a non-DPV1 slave gives 244.
        /// </summary>
        internal long MaxChannelDataLength
        {
            get
            {
                // maximum channel data length result from specifiction
                // ensure availability for C1 others no other channel
                // diagnostics service possible 
                long cMaxChannelLength = IsDPV1Slave ? GetLongProperty("c1_max_data_len", 240) : 240;
                cMaxChannelLength = cMaxChannelLength + 4;
				return cMaxChannelLength;
            }
        }

        internal long DiagUpdDelay
        {
            get
            {
                return GetLongProperty("diag_update_delay", 0);
            }
        }
        internal long AlarmMode
        {
            get
            {
                return 0;
            }
        }
        internal long C1Timeout
        {
            get
            {
                return GetLongProperty("c1_response_timeout", 0);
            }
        }
        internal bool ExtraAlarmSAP
        {
            get
            {
                return GetBoolProperty("extra_alarm_sap_supp", false);
            }
        }
        internal bool Dpv1DataTypes
        {
            get
            {
                return GetBoolProperty("dpv1_data_types", false);
            }
        }
        internal bool WatchDogBase1ms
        {
            get
            {
                return GetBoolProperty("wd_base_1ms_supp", false);
            }
        }
        internal bool IsochronModeRequired
        {
            get
            {
                return GetBoolProperty("isochron_mode_required", false);
            }
        }
        internal bool PrmCmd
        {
            get
            {
                return GetBoolProperty("prmcmd_supp", false);
            }
        }
        internal bool PrmStructure
        {
            get
            {
                return GetBoolProperty("prm_block_structure_supp", false);
            }
        }
        internal bool CheckCfgMode
        {
            get
            {
                return GetBoolProperty("check_cfg_mode", false);
            }
        }
        internal AlarmStatus AlarmSupport
        {
            get
            {
                return _alarmSupport;
            }
        }
        internal AlarmStatus AlarmSupportDefined
        {
            get
            {
                return _alarmSupportDefined;
            }
        }
        internal bool PublisherEnable
        {
            get
            {
                return GetBoolProperty("publisher_supp", false);
            }
        }
        internal bool FailSafe
        {
            get
            {
                return GetBoolProperty("fail_safe", false);
            }
        }
        internal bool FailSafeRequired
        {
            get
            {
                return GetBoolProperty("fail_safe_required", false);
            }
        }
        internal bool IsSyncModeSupported
        {
            get
            {
                return GetBoolProperty("sync_mode_supp", false);
            }
        }
        internal bool IsFreezeModeSupported
        {
            get
            {
                return GetBoolProperty("freeze_mode_supp", false);
            }
        }
        internal int MaxSlavesSupported
        {
            get
            {
                // -1 when max_slaves_supp is absent. The stored Int64 is narrowed to int.
                return (int)GetLongProperty("max_slaves_supp", -1);
            }
        }
        /// <summary>
        /// Non-modular stations always get 0. For a modular station the value comes from
        /// max_module. A missing value, or one below 1, throws GsdException instead of returning,
        /// so callers of this property must be ready to catch it.
        /// </summary>
        internal int MaxModules
        {
            get
            {
                int result = 0;
                if(IsModularStation)
                {
                    result = (int)GetLongProperty("max_module", -1);
                    if(result<1)
                    {
                        throw new GsdException("A modular station has to define the max. number of modules");
                    }
                }
                return result;
            }
        }
        internal int MinPollTimeout
        {
            get
            {
                return (int)GetLongProperty("min_poll_timeout", -1);
            }
        }
        #endregion

        #region PrmText
        /// <summary>
        /// Looks up a PrmText block by reference number and returns null when no block with that
        /// number was read.
        /// </summary>
        internal PrmText GetPrmText(UInt16 usReferenceNumber)
        {
            PrmText result;
            if(_htPrmTexts.TryGetValue(usReferenceNumber, out result))
            {
                return result;
            }

            return null;
        }

        #endregion PrmText

        #region Ext User Prm Data

        /// <summary>
        /// Checks if any kind of extended parameterization data is supported
        /// </summary>
        /// <returns>true if any kind of extended parameterization data is supported otherwise false</returns>
        internal bool HasExtUserPrmData { get { return ExtUserPrmData.Count != 0 || ExtUserPrmDataConst.Count != 0 || ExtUserPrmDataRef.Count != 0 || MaxUserPrmDataLen != 0 || F_ExtUserPrmDataConst.Count != 0 || F_ExtUserPrmDataRef.Count != 0; } }
        internal System.Collections.Generic.List<ExtUserPrmDataConst> ExtUserPrmDataConst { get { return _alExtUserPrmDataConst; } }
        internal System.Collections.Generic.List<ExtUserPrmDataRef> ExtUserPrmDataRef { get { return _alExtUserPrmDataRef; } }
        internal System.Collections.Generic.List<ExtUserPrmDataConst> F_ExtUserPrmDataConst { get { return _alFExtUserPrmDataConst; } }
        internal System.Collections.Generic.List<ExtUserPrmDataRef> F_ExtUserPrmDataRef { get { return _alFExtUserPrmDataRef; } }
        /// <summary>
        /// 0 when no f_paramdesccrc line was read at station level. Module-level CRCs are stored on
        /// the Module instead.
        /// </summary>
        internal Int64 F_ParamDescCrc { get { return (GetLongProperty("f_paramdesccrc", 0));} }
        internal Dictionary<UInt16, ExtUserPrmData> ExtUserPrmData { get { return _extUserPrmData; } }
        /// <summary>
        /// Built from the most recently completed SlotDefinition block, or from the empty default.
        /// </summary>
        internal Slot[] Slots { get { return _slotDefinition.GetSlots(); } }

        #endregion
        #region Modules
        internal System.Collections.Generic.List<Module> Modules { get { return _alModules; } }
        #endregion

        #region Baudrate
        /// <summary>
        /// Exposes the live list rather than a copy. Changes made through it change DefaultBaudrate
        /// too.
        /// </summary>
        internal System.Collections.IList SupportedBaudrates { get { return _alSupportedBaudrates; } }

        /// <summary>
        /// Static and shared by every instance. InitBaudrates fills it with all eleven known rates
        /// the first time it finds it empty.
        /// </summary>
        static private System.Collections.ArrayList s_alBaudrates = new System.Collections.ArrayList();
        /// <summary>
        /// Calls InitBaudrates so the list is filled even if no GsdFile has been constructed yet.
        /// </summary>
        static internal System.Collections.IList Baudrates
        {
            get
            {
                InitBaudrates();
                return s_alBaudrates;
            }
        }

        /// <summary>
        /// The first supported rate in file order, not the slowest or fastest. For example, if
        /// 12M_supp = 1 comes before 9.6_supp = 1, the result is m12_0. It is Invalid when no rate
        /// was marked supported.
        /// </summary>
        internal BaudrateType DefaultBaudrate
        {
            get
            {
                if (_alSupportedBaudrates.Count > 0)
                {
                    return (BaudrateType)_alSupportedBaudrates[0];
                }
                return BaudrateType.Invalid;
            }
        }

        /// <summary>
        /// Returns -1 when no maxtsdr line for this rate was read. The value is unboxed as Int64,
        /// matching what ReadNumberProperty stored, and then narrowed to int.
        /// </summary>
        internal Int32 GetMaxTsdr(BaudrateType baudrate)
        {
            if (_htMaxTsdr.ContainsKey(baudrate))
            {
                return (int)((Int64)_htMaxTsdr[baudrate]);
            }
            return -1;
        }

        /// <summary>
        /// Same lookup scheme as GetMaxTsdr, for values that the default branch of ImportDefinition
        /// collects from trdy_&lt;rate&gt; keywords. The tqui_, tset_ and tsdi_ getters below work
        /// the same way.
        /// </summary>
        internal Int32 GetTrdy(BaudrateType baudrate)
        {
            if (_htTrdy.ContainsKey(baudrate))
            {
                return (int)((Int64)_htTrdy[baudrate]);
            }
            return -1;
        }

        internal Int32 GetTqui(BaudrateType baudrate)
        {
            if (_htTqui.ContainsKey(baudrate))
            {
                return (int)((Int64)_htTqui[baudrate]);
            }
            return -1;
        }

        internal Int32 GetTset(BaudrateType baudrate)
        {
            if (_htTset.ContainsKey(baudrate))
            {
                return (int)((Int64)_htTset[baudrate]);
            }
            return -1;
        }

        internal Int32 GetTsdi(BaudrateType baudrate)
        {
            if (_htTsdi.ContainsKey(baudrate))
            {
                return (int)((Int64)_htTsdi[baudrate]);
            }
            return -1;
        }
        #endregion

        /// <summary>
        /// Lists the rates in ascending speed. The Count check makes every call after the first a
        /// no-op, so the list never holds duplicates from repeated calls.
        /// </summary>
        private static void InitBaudrates()
        {
            if (s_alBaudrates.Count <= 0)
            {
                s_alBaudrates.Add(BaudrateType.k009_6);
                s_alBaudrates.Add(BaudrateType.k019_2);
                s_alBaudrates.Add(BaudrateType.k031_25);
                s_alBaudrates.Add(BaudrateType.k045_45);
                s_alBaudrates.Add(BaudrateType.k093_75);
                s_alBaudrates.Add(BaudrateType.k187_5);
                s_alBaudrates.Add(BaudrateType.k500_0);
                s_alBaudrates.Add(BaudrateType.m01_5);
                s_alBaudrates.Add(BaudrateType.m03_0);
                s_alBaudrates.Add(BaudrateType.m06_0);
                s_alBaudrates.Add(BaudrateType.m12_0);
            }
        }
        /// <summary>
        /// The cast requires the stored object to be an Int64. A value stored as bool or string,
        /// for example through the wrong keyword type, throws InvalidCastException here.
        /// </summary>
        internal Int64 GetLongProperty(string stName, Int64 lDefault)
        {
            return (Int64)GetProperty(stName, lDefault);
        }
        private string GetStringProperty(string stName, string stDefault)
        {
            return (string) GetProperty(stName, stDefault);
        }
        internal bool GetBoolProperty(string stName, bool bDefault)
        {
            return (bool)GetProperty(stName, bDefault);
        }
        /// <summary>
        /// Returns the stored boxed value, or oDefault when the keyword never appeared. The value
        /// comes back as-is, so its type is whatever the matching Read* helper produced.
        /// </summary>
        internal object GetProperty(string stName, object oDefault)
        {
            object result;
            if(_htProperties.TryGetValue(stName, out result))
            {
                return result;
            }
            return oDefault;
        }

        internal bool HasProperty(string stName)
        {
            return _htProperties.ContainsKey(stName);
        }

        /// <summary>
        /// Returns the scanner's current line with everything from the first ';' removed and then
        /// trimmed. For example, "Unsigned8 1 0-3 ; note" gives "Unsigned8 1 0-3". A ';' in the
        /// very first position is not treated as a cut point because of the i &gt; 0 test.
        /// </summary>
        private string GetEffectiveLine(GsdScanner scanner)
        {
            string st = scanner.LineContent;
            int i = st.IndexOf(';');
            if (i > 0)
            {
                st = st.Substring(0, i);
            }
            return st.Trim();
        }
                
        /// <summary>
        /// Works like NextParameter but returns a single keyword, for use inside blocks. Reaching
        /// end of file throws the exception built by CreateErrorEOF, so a block importer notices an
        /// unclosed block instead of looping.
        /// </summary>
        private string GetNextParameter(GsdScanner scanner)
        {

			// Leftover text on the current line is reported and skipped. For example, an unknown
			// keyword whose value was never read triggers this on the next call.
			if( !scanner.StartOfLine )
			{
				AddError(scanner.CreateErrorNoLineStart()); 
				scanner.SkipLine();
			}

            while( !scanner.EndOfFile )
            {
                GsdToken token = scanner.NextToken(true);
                switch( token.TokenType )
                {
                    case GsdTokenType.Keyword:
                        {
		                    string keyword = token.String.ToLower(System.Globalization.CultureInfo.InvariantCulture);
		                    keyword = string.Intern(keyword); 
		                    return keyword;
                        }
                    case GsdTokenType.EndOfLine:
                        {
		                    break;
                        }
                    default:
                        {
		                    AddError(CreateErrorInvalidLine(scanner));
		                    scanner.SkipLine();
		                    break;
                        }
                }
            }
			// Only reached when the file ends before any further keyword. CreateErrorEOF only
			// builds the exception; the throw happens here.
			throw CreateErrorEOF(scanner,string.Empty);		
        }
        /// <summary>
        /// Dispatches one top-level keyword. Simple keywords read "= value" and store it under the
        /// keyword; block keywords call their importer. A GsdException from any of them is logged,
        /// and the rest of the line is skipped so the next keyword starts on a fresh line.
        /// </summary>
        private void ImportDefinition(string stKeyword, GsdScanner scanner)
        {
            BaudrateType baudrate;

            try
            {
		        switch(stKeyword)
		        {
		            case "prmtext":
		                ImportPrmText(scanner);
		                break;
		            case "extuserprmdata":
		                ImportExtUserPrmData(scanner);
		                break;
		            case "gsd_revision":
		                // Indexer assignment, so a repeated keyword keeps only its last value.
		                _htProperties[stKeyword] = ReadNumberProperty(scanner);
		                break;
		            case "vendor_name":
		                _htProperties[stKeyword] = ReadStringProperty(scanner);
		                break;
		            case "model_name":
		                _htProperties[stKeyword] = ReadStringProperty(scanner);
		                break;
		            case "revision":
		                _htProperties[stKeyword] = ReadStringProperty(scanner);
		                break;
		            case "revision_number":
		                _htProperties[stKeyword] = ReadNumberProperty(scanner);
		                break;
		            case "ident_number":
		                _htProperties[stKeyword] = ReadNumberProperty(scanner);
		                break;
		            case "protocol_ident":
		                _htProperties[stKeyword] = ReadNumberProperty(scanner);
		                break;
		            case "station_type":
		                _htProperties[stKeyword] = ReadNumberProperty(scanner);
		                break;
		            case "fms_supp":
		                _htProperties[stKeyword] = ReadBooleanProperty(scanner);
		                break;
		            case "hardware_release":
		                _htProperties[stKeyword] = ReadStringProperty(scanner);
		                break;
		            case "software_release":
		                _htProperties[stKeyword] = ReadStringProperty(scanner);
		                break;
		            case "info_text":
		                _htProperties[stKeyword] = ReadStringProperty(scanner);
		                break;

		            // Only a value of 1 adds the rate. 0 adds nothing, and any other number throws
		            // from ReadBooleanProperty and is logged.
		            case "9.6_supp":
		                if (ReadBooleanProperty(scanner))
		                {
		                    _alSupportedBaudrates.Add(BaudrateType.k009_6);
		                }
		                break;
		            case "19.2_supp":
		                if (ReadBooleanProperty(scanner))
		                {
		                    _alSupportedBaudrates.Add(BaudrateType.k019_2);
		                }
		                break;
		            case "31.25_supp":
		                if (ReadBooleanProperty(scanner))
		                {
		                    _alSupportedBaudrates.Add(BaudrateType.k031_25);
		                }
		                break;
		            case "45.45_supp":
		                if (ReadBooleanProperty(scanner))
		                {
		                    _alSupportedBaudrates.Add(BaudrateType.k045_45);
		                }
		                break;
		            case "93.75_supp":
		                if (ReadBooleanProperty(scanner))
		                {
		                    _alSupportedBaudrates.Add(BaudrateType.k093_75);
		                }
		                break;
		            case "187.5_supp":
		                if (ReadBooleanProperty(scanner))
		                {
		                    _alSupportedBaudrates.Add(BaudrateType.k187_5);
		                }
		                break;
		            case "500_supp":
		                if (ReadBooleanProperty(scanner))
		                {
		                    _alSupportedBaudrates.Add(BaudrateType.k500_0);
		                }
		                break;
		            case "1.5m_supp":
		                if (ReadBooleanProperty(scanner))
		                {
		                    _alSupportedBaudrates.Add(BaudrateType.m01_5);
		                }
		                break;
		            case "3m_supp":
		                if (ReadBooleanProperty(scanner))
		                {
		                    _alSupportedBaudrates.Add(BaudrateType.m03_0);
		                }
		                break;
		            case "6m_supp":
		                if (ReadBooleanProperty(scanner))
		                {
		                    _alSupportedBaudrates.Add(BaudrateType.m06_0);
		                }
		                break;
		            case "12m_supp":
		                if (ReadBooleanProperty(scanner))
		                {
		                    _alSupportedBaudrates.Add(BaudrateType.m12_0);
		                }
		                break;
                    // maxtsdr keywords are matched one rate at a time in this switch. The other
                    // timing tables are resolved through CheckBaudrateProperty in the default
                    // branch.
                    case "maxtsdr_9.6":
                        _htMaxTsdr[BaudrateType.k009_6] = ReadNumberProperty(scanner);
                        break;
                    case "maxtsdr_19.2":
                        _htMaxTsdr[BaudrateType.k019_2] = ReadNumberProperty(scanner);
                        break;
                    case "maxtsdr_31.25":
                        _htMaxTsdr[BaudrateType.k031_25] = ReadNumberProperty(scanner);
                        break;
                    case "maxtsdr_45.45":
                        _htMaxTsdr[BaudrateType.k045_45] = ReadNumberProperty(scanner);
                        break;
                    case "maxtsdr_93.75":
                        _htMaxTsdr[BaudrateType.k093_75] = ReadNumberProperty(scanner);
                        break;
                    case "maxtsdr_187.5":
                        _htMaxTsdr[BaudrateType.k187_5] = ReadNumberProperty(scanner);
                        break;
                    case "maxtsdr_500":
                        _htMaxTsdr[BaudrateType.k500_0] = ReadNumberProperty(scanner);
                        break;
                    case "maxtsdr_1.5m":
                        _htMaxTsdr[BaudrateType.m01_5] = ReadNumberProperty(scanner);
                        break;
                    case "maxtsdr_3m":
                        _htMaxTsdr[BaudrateType.m03_0] = ReadNumberProperty(scanner);
                        break;
                    case "maxtsdr_6m":
                        _htMaxTsdr[BaudrateType.m06_0] = ReadNumberProperty(scanner);
                        break;
                    case "maxtsdr_12m":
                        _htMaxTsdr[BaudrateType.m12_0] = ReadNumberProperty(scanner);
                        break;

                    case "redundancy":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "repeater_ctrl_sig":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "24v_pins":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "implementation_type":
                        _htProperties[stKeyword] = ReadStringProperty(scanner);
                        break;
                    case "bitmap_device":
                        _htProperties[stKeyword] = ReadStringProperty(scanner);
                        break;
                    case "bitmap_diag":
                        _htProperties[stKeyword] = ReadStringProperty(scanner);
                        break;
                    case "bitmap_sf":
                        _htProperties[stKeyword] = ReadStringProperty(scanner);
                        break;
                    case "ordernumber":
                        _htProperties[stKeyword] = ReadStringProperty(scanner);
                        break;

                    case "master_freeze_mode_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "master_sync_mode_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "master_fail_safe_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;

                    case "download_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "upload_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "act_para_brct_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "act_param_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "max_mps_length":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "max_lsdu_mm":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "max_lsdu_ms":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "min_poll_timeout":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "las_len":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "max_slaves_supp":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "max_master_input_len":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "max_master_output_len":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "max_master_data_len":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "dpv1_master":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "dpv1_conformance_class":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "c1_master_read_write_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "master_dpv1_alarm_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;

                    case "master_diagnostic_alarm_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "master_process_alarm_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "master_pull_plug_alarm_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "master_status_alarm_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "master_update_alarm_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "master_manufacturer_specific_alarm_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "master_extra_alarm_sap_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "master_alarm_sequence_mode":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "master_alarm_type_mode_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "x_master_prm_sap_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "dxb_master_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "isochron_mode_synchronised":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "freeze_mode_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "sync_mode_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "auto_baud_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "set_slave_add_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "user_prm_data_len":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "user_prm_data":
                        _htProperties[stKeyword] = ReadOctetStringProperty(scanner);
                        break;
                    case "min_slave_intervall":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "modular_station":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "max_module":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "max_input_len":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "max_output_len":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "max_data_len":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "fail_safe":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "fail_safe_required":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "diag_update_delay":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "max_diag_data_len":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;

                    case "modul_offset":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "max_user_prm_data_len":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "slave_family":
                        // The slave family is kept as the concatenated token text, for example
                        // "3@A@B". SlaveType later cuts it at the first '@'.
                        _htProperties[stKeyword] = ReadSlaveFamilyProperty(scanner);
                        break;
                    case "prm_block_structure_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "prm_block_structure_req":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "jokerblock_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "jokerblock_type":
                        // Not stored in _htProperties. ImportJokerBlock builds _jokerBlock from
                        // the whole block.
                        ImportJokerBlock(scanner);
                        break;
                    case "prmcmd_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;

                    case "slave_max_switch_over_time":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "slave_redundancy_supp":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "ident_maintenance_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "time_sync_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "dpv1_slave":
                        // Stored both in the field read by IsDPV1Slave and in the dictionary, so
                        // GetBoolProperty("dpv1_slave") also works.
                        _bDPV1Slave = ReadBooleanProperty(scanner);
                        _htProperties[stKeyword] = _bDPV1Slave;
                        break;
                    case "c1_read_write_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "c2_read_write_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "c1_max_data_len":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "c2_max_data_len":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "c1_response_timeout":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "c2_response_timeout":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "c1_read_write_required":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "c2_read_write_required":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "c2_max_count_channels":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "max_initiate_pdu_length":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "extra_alarm_sap_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "alarm_sequence_mode_count":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "alarm_type_mode_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "dpv1_data_types":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "wd_base_1ms_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "check_cfg_mode":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;

                    // The two flags choose the target string on the shared DiagBit: help or text,
                    // and the set or not-set state.
                    case "unit_diag_bit":
                        ImportDiagBit(scanner, _htDiagBits, false, true);
                        break;
                    case "unit_diag_not_bit":
                        ImportDiagBit(scanner, _htDiagBits, false, false);
                        break;
                    case "unit_diag_bit_help":
                        ImportDiagBit(scanner, _htDiagBits, true, true);
                        break;
                    case "unit_diag_not_bit_help":
                        ImportDiagBit(scanner, _htDiagBits, true, false);
                        break;
                    case "unit_diag_area":
                        ImportUnitDiagArea(scanner, _alDiagAreas);
                        break;

                    case "channel_diag":
                        ImportChannelDiag(scanner, _channelDiag, false);
                        break;
                    case "channel_diag_help":
                        ImportChannelDiag(scanner, _channelDiag, true);
                        break;

                    // Keyed by the type byte, so a later UnitDiagType block with the same type
                    // replaces the earlier one.
                    case "unitdiagtype":
                        UnitDiagType udt = ImportUnitDiagType(scanner);
                        _unitDiagTypes[udt.type] = udt;
                        break;

                    case "ext_user_prm_data_const":
                        ImportExtUserPrmDataConst(scanner, _alExtUserPrmDataConst);
                        break;
                    case "ext_user_prm_data_ref":
                        ImportExtUserPrmDataRef(scanner, _alExtUserPrmDataRef);
                        break;

                    case "x_prm_sap_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "x_max_user_prm_data_len":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "x_ext_user_prm_data_ref":
                        // x_ and f_ variants reuse the same readers with different target lists.
                        ImportExtUserPrmDataRef(scanner, _alXExtUserPrmDataRef);
                        break;
                    case "x_ext_user_prm_data_const":
                        ImportExtUserPrmDataConst(scanner, _alXExtUserPrmDataConst);
                        break;
                    case "x_prm_block_structure_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;

                    case "f_ext_user_prm_data_ref":
                        ImportExtUserPrmDataRef(scanner, _alFExtUserPrmDataRef);
                        break;
                    case "f_ext_user_prm_data_const":
                        ImportExtUserPrmDataConst(scanner, _alFExtUserPrmDataConst);
                        break;
                    case "f_paramdesccrc":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;

                    case "module":
						// ImportModule expects "= name config" on this line and then reads up to
						// EndModule.
						ImportModule(scanner);
                        break;
                    case "slotdefinition":
                        ImportSlotDefinition(scanner);
                        break;
                    case "physical_interface":
                        ImportPhysicalInterfaceDefinition(scanner);
                        break;
                    case "subsys_dir_index":
                        ImportSubsysDirIndex(scanner);
                        break;
                    case "isochron_mode_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "isochron_mode_required":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "t_pll_w_max":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "tbase_dp":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "tdp_min":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "tdp_max":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "tbase_io":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "ti_min":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "to_min":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "publisher_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "subscriber_supp":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    case "dxb_max_link_count":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "dxb_max_data_length":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "dxb_subscribertable_block_location":
                        _htProperties[stKeyword] = ReadNumberProperty(scanner);
                        break;
                    case "fixpresetmodules":
                        _htProperties[stKeyword] = ReadBooleanProperty(scanner);
                        break;
                    default:
		                // Prefix keywords are tried in order. For example, "trdy_1.5m" maps to
		                // m01_5 and stores into _htTrdy, and "tsdi_12m" reaches the fourth test.
		                if (CheckBaudrateProperty(stKeyword, "trdy_", out baudrate))
		                {
		                    _htTrdy[baudrate] = ReadNumberProperty(scanner);
		                    break;
		                }
		                if (CheckBaudrateProperty(stKeyword, "tqui_", out baudrate))
		                {
		                    _htTqui[baudrate] = ReadNumberProperty(scanner);
		                    break;
		                }
		                if (CheckBaudrateProperty(stKeyword, "tset_", out baudrate))
		                {
		                    _htTset[baudrate] = ReadNumberProperty(scanner);
		                    break;
		                }
		                if (CheckBaudrateProperty(stKeyword, "tsdi_", out baudrate))
		                {
		                    _htTsdi[baudrate] = ReadNumberProperty(scanner);
		                    break;
		                }
		                // For example, "diagnostic_alarm_supp" has "_supp" stripped and sets the
		                // diagnostic flag in _alarmSupport. It also marks that flag as defined.
		                if (CheckAlarmProperty(scanner, stKeyword, "_supp", _alarmSupport, _alarmSupportDefined))
		                {
		                    break;
		                }
		                // The definedness target is a fresh AlarmStatus that is dropped right
		                // after the call.
		                if (CheckAlarmProperty(scanner, stKeyword, "_required", _alarmRequirement, new AlarmStatus()))
		                {
		                    break;
		                }

		                // Keywords that no rule recognises are skipped silently, without an error
		                // message. The check keeps SkipLine from discarding a following line when
		                // the scanner already sits at a line start.
		                if (!scanner.StartOfLine)
		                {
		                    scanner.SkipLine();
		                }
		                break;
                }

            }
            catch(GsdException ex)
            {
                // The error is recorded, and the rest of the offending line is dropped so the
                // Import loop resumes at a line start.
                AddError(ex);
                if(!scanner.StartOfLine)
                {
                    scanner.SkipLine();
                }
            }
        }

        /// <summary>
        /// Reads "(index) = subsystem", for example "Subsys_Dir_Index(2) = 7", and appends it to
        /// the station-level list.
        /// </summary>
        private void ImportSubsysDirIndex(GsdScanner scanner)
        {
            SubsysDirIndex subdir = new SubsysDirIndex();
            scanner.ReadSymbol(true, "(");
            subdir.lTypeofIndex = scanner.ReadNumber(true);
            scanner.ReadSymbol(true, ")");
            subdir.lTypeofSubsys = ReadNumberProperty(scanner);
            _alSubsysDirIndex.Add(subdir);
        }
        /// <summary>
        /// Reads the interface type from "= n" and then the lines up to end_physical_interface.
        /// Each inner line must be transmission_delay_&lt;rate&gt; or reaction_delay_&lt;rate&gt;.
        /// Any other inner keyword is reported for that line only, and reading continues inside the
        /// block.
        /// </summary>
        private void ImportPhysicalInterfaceDefinition(GsdScanner scanner)
        {
            PhysicalInterface phys = new PhysicalInterface();
            string keyword = "";
            string stEndBlock = "end_physical_interface";
            BaudrateType baudrate;
            try
            {
                phys.lInterfaceType = ReadNumberProperty(scanner);

                for(keyword = GetNextParameter(scanner);
                    !keyword.Equals(stEndBlock);
                    keyword = GetNextParameter(scanner))
                {
                    try
                    {
                        if (CheckBaudrateProperty(keyword, "transmission_delay_", out baudrate))
                        {
                            phys.htTransmissionDelay[baudrate] = ReadNumberProperty(scanner);
                            continue;
                        }
                        if (CheckBaudrateProperty(keyword, "reaction_delay_", out baudrate))
                        {
                            phys.htReactionDelay[baudrate] = ReadNumberProperty(scanner);
                            continue;
                        }
                        // Throwing into the catch just below logs the keyword and skips its line,
                        // without leaving the block.
                        throw scanner.CreateErrorUnknownKeyword(keyword);
                    }
                    catch(GsdException ex)
                    {
                        AddError(ex);
                        if(!scanner.StartOfLine)
                        {
                            scanner.SkipLine();
                        }
                    }
                }
                // Consumes the rest of the end_physical_interface line.
                scanner.ReadEndOfLine(true);
            }
            catch(GsdException ex)
            {
                AddError(ex);
                if( !scanner.StartOfLine )
                {
                    scanner.SkipLine();
                }

                // Resync after a failure outside the inner loop. It reads a keyword and skips its
                // line until the end keyword shows up. If the failure came after the end keyword
                // was already seen, the loop does not run.
                while(!keyword.Equals(stEndBlock))
                {
                    keyword = GetNextParameter(scanner);
                    scanner.SkipLine();
                }

            }
        }
        /// <summary>
        /// Parses "Slot(n) = "name" default [min-max | v1,v2,...]" lines until EndSlotDefinition.
        /// Lines with keywords other than "slot" are passed over without a message. Errors in one
        /// Slot line are logged and do not stop the block.
        /// </summary>
        private void ImportSlotDefinition(GsdScanner scanner)
        {
            string stEndBlock = "endslotdefinition";
            string keyword = "";
            SlotDefinition def = new SlotDefinition();
            try
            {
                // The SlotDefinition keyword line itself must carry nothing else.
                scanner.ReadEndOfLine(true);
                for (keyword = GetNextParameter(scanner);
                    !keyword.Equals(stEndBlock);
                    keyword = GetNextParameter(scanner))
                {

                    try
                    {
                        if (keyword.Equals("slot"))
                        {
                            Slot slot = new Slot();

                            scanner.ReadSymbol(true, "(");
                            slot.lNumber = scanner.ReadNumber(true);
                            scanner.ReadSymbol(true, ")");
                            scanner.ReadSymbol(true, "=");
                            slot.stSlotName = scanner.ReadVisibleString(true);
                            // The default module number is read with one retry when the first read
                            // fails with INVALID_LINE_N. A failure with any other error id leaves
                            // lDefaultModule at its initial value and parsing goes on.
                            try
                            {
                                slot.lDefaultModule = scanner.ReadNumber(true);
                            }
                            catch (GsdException ex)
                            {
                                if (ex.ErrorID == GsdErrorID.INVALID_LINE_N)
                                {
                                    slot.lDefaultModule = scanner.ReadNumber(true);
                                }
                            }
                            // End of line after the default module means no allowed-module list,
                            // so lMin, lMax and lValues stay unset.
                            scanner.SkipWhitespace();
                            if (scanner.EndOfLine)
                            {
                                scanner.SkipLine();
                            }
                            else
                            {
                                // The first number is either the lower bound or the first list
                                // value. For example, "1-4" sets lMin 1 and lMax 4, while "2,3,5"
                                // sets lValues {2, 3, 5}.
                                long lMin = scanner.ReadNumber(true);
                                GsdToken token = scanner.NextToken(true,true);
                                if (token.String.Equals("-"))
                                {
                                    slot.lMin = lMin;
                                    slot.lMax = scanner.ReadNumber(true);
                                    token = scanner.NextToken(true);
                                }
                                else
                                {
                                    System.Collections.ArrayList alValues = new System.Collections.ArrayList();
                                    alValues.Add(lMin);
                                    // Each ',' is followed by one more number. The loop ends at
                                    // the first token that is not a comma, which must be the end
                                    // of line.
                                    while (token.String.Equals(","))
                                    {
                                        alValues.Add(scanner.ReadNumber(true));
                                        token = scanner.NextToken(true);
                                    }
                                    Int64[] lValues = new Int64[alValues.Count];
                                    alValues.CopyTo(lValues);
                                    slot.lValues = lValues;
                                }
                                // Anything left after the range or list makes the whole Slot line
                                // invalid, and that slot is not added.
                                if (token.TokenType != GsdTokenType.EndOfLine)
                                {
                                    throw new GsdException(GsdErrorID.INVALID_LINE_N, scanner.CurrentLine);
                                }

                            }
                            def.AddSlot(slot);
                        }
                    }
                    catch (GsdException ex)
                    {
                        AddError(ex);
                        if (!scanner.StartOfLine)
                        {
                            scanner.SkipLine();
                        }
                    }
                }

                // Replaces the station's slot definition only once the end keyword is reached.
                // This happens even when individual Slot lines failed, so those slots are missing.
                _slotDefinition = def;
                // Consumes the rest of the EndSlotDefinition line.
                scanner.ReadEndOfLine(true);
            }
            catch(GsdException ex)
            {
                AddError(ex);
                if( !scanner.StartOfLine )
                {
                    scanner.SkipLine();
                }

                // Resync loop. It reads keywords and skips their lines until EndSlotDefinition,
                // which leaves _slotDefinition unchanged.
                while(!keyword.Equals(stEndBlock))
                {
                    keyword = GetNextParameter(scanner);
                    scanner.SkipLine();
                }

            }
        }

        /// <summary>
        /// Reads "Module = "name" octets" and an optional line holding only a reference number,
        /// then attributes up to EndModule. The module is appended only when the block is read to
        /// its end. Errors in single attribute lines are logged without dropping the module.
        /// </summary>
        private void ImportModule(GsdScanner scanner)
        {
            string stName;
            byte[] osConfig;
            long lRef = -1;

			Module module = null;
            string keyword;
            string stEndBlock = "endmodule";

            try
            {
                // read mandatory elements as name and config
                scanner.ReadSymbol(true, "=");
                stName = scanner.ReadVisibleString(true);
                osConfig = scanner.ReadOctetString();
                scanner.ReadEndOfLine(true);

                // module object with mandatory elements
                module = new Module(stName, osConfig);
                // The line after the header may consist of a bare number. ParseNumber tests the
                // keyword token for that, and if it succeeds the number becomes the module
                // reference.
                keyword = GetNextParameter(scanner);
                bool bOptionalReferenceRead = false;
                // read optional module reference
                if (scanner.ParseNumber(keyword, out lRef))
                {
                    scanner.ReadEndOfLine(true);
                    keyword = GetNextParameter(scanner);
                    module.Reference = lRef;
                    bOptionalReferenceRead = true;
                }

                // read all attributes till the end keyword
                while (!keyword.Equals(stEndBlock))
                {
                    try
                    {
                        switch (keyword)
                        {
                            case "info_text":
                                // Module attributes go into the module's own property store, not
                                // into _htProperties.
                                module.SetProperty(keyword, ReadStringProperty(scanner));
                                break;
                            case "channel_diag":
                                ImportChannelDiag(scanner, module.ChannelDiag, false);
                                break;
                            case "channel_diag_help":
                                ImportChannelDiag(scanner, module.ChannelDiag, true);
                                break;
                            case "ext_user_prm_data_const":
                                ImportExtUserPrmDataConst(scanner, module.ExtUserPrmDataConst);
                                break;
                            case "ext_user_prm_data_ref":
                                ImportExtUserPrmDataRef(scanner, module.ExtUserPrmDataRef);
                                break;
                            case "x_ext_user_prm_data_const":
                                ImportExtUserPrmDataConst(scanner, module.X_ExtUserPrmDataConst);
                                break;
                            case "x_ext_user_prm_data_ref":
                                ImportExtUserPrmDataRef(scanner, module.X_ExtUserPrmDataRef);
                                break;
                            case "f_ext_user_prm_data_const":
                                ImportExtUserPrmDataConst(scanner, module.F_ExtUserPrmDataConst);
                                break;
                            case "f_ext_user_prm_data_ref":
                                ImportExtUserPrmDataRef(scanner, module.F_ExtUserPrmDataRef);
                                break;
                            case "ext_module_prm_data_len":
                                module.SetProperty(keyword, ReadNumberProperty(scanner));
                                break;
                            case "x_ext_module_prm_data_len":
                                module.SetProperty(keyword, ReadNumberProperty(scanner));
                                break;
                            case "f_paramdesccrc":
                                module.F_ParamDescCrc = ReadNumberProperty(scanner);
                                break;
                            case "f_io_structuredesccrc":
                                module.F_IO_StructureDescCRC = (uint)ReadNumberProperty(scanner);
                                break;
                            case "f_io_structuredescversion":
                                module.F_IO_StructureDescVersion = (uint)ReadNumberProperty(scanner);
                                break;
                            case "f_ext_module_prm_data_len":
                                module.F_ParamDataLen = ReadNumberProperty(scanner);
                                break;
                            case "data_area_beg":
                                // ImportDataArea reads up to data_area_end and attaches the area
                                // to this module.
                                ImportDataArea(scanner, module);
                                break;
                            case "ident_maintenance_supp":
                                module.SetProperty(keyword, ReadBooleanProperty(scanner));
                                break;
                            case "c1_read_write_supp":
                                module.SetProperty(keyword, ReadBooleanProperty(scanner));
                                break;
                            case "c1_read_write_required":
                                module.SetProperty(keyword, ReadBooleanProperty(scanner));
                                break;
                            case "subsys_module_dir_index":
                                ImportSubsysModuleDirIndex(scanner, module);
                                break;
                            case "preset":
                                module.SetProperty(keyword, ReadBooleanProperty(scanner));
                                break;
                            case "iparameterfile":
                                module.SetProperty(keyword, ReadStringProperty(scanner));
                                break;
                            case "iparameterversion":
                                module.SetProperty(keyword, ReadNumberProperty(scanner));
                                break;
                            default:
                                if (CheckAlarmProperty(scanner, keyword, "_supp", module.AlarmSupport, module.AlarmSupportDefined))
                                {
                                    break;
                                }
                                if (CheckAlarmProperty(scanner, keyword, "_required", module.AlarmRequired, new AlarmStatus()))
                                {
                                    break;
                                }

                                // optional reference number should be read first
                                if (!bOptionalReferenceRead && scanner.ParseNumber(keyword, out lRef))
                                {
                                    // read till end of line();
                                    scanner.ReadEndOfLine(true);
                                    module.Reference = lRef;
                                    bOptionalReferenceRead = true;
                                    break;
                                }

                                // Unknown attributes are reported and their line skipped, and the
                                // module keeps being read.
                                AddError(scanner.CreateErrorUnknownKeyword(keyword));
                                scanner.SkipLine();
                                break;
                        }
                    }
                    catch (GsdException ex)
                    {
                        AddError(ex);
                        if (!scanner.StartOfLine)
                        {
                            scanner.SkipLine();
                        }
                    }

                    // read next keyword
                    keyword = GetNextParameter(scanner);
                }
                // Consumes the rest of the EndModule line.
                scanner.SkipLine();

                // Index is set before Add so that it equals the list position. For example, the
                // third module read gets Index 2.
                module.Index = _alModules.Count;
                _alModules.Add(module);
                // Modules without a number take the next negative reference. For example, modules
                // A (none), B (7) and C (none) get -1, 7 and -2.
                if (!bOptionalReferenceRead)
                {
                    module.Reference = _lNextModuleRef;
                    _lNextModuleRef--;
                }
            }

            catch (GsdEndOfFileException ex)
            {
                // End of file inside a module: the error is recorded and nothing is added. The
                // outer Import loop then sees no further keywords.
                AddError(ex);
            }
            catch (GsdEndOfBlockException ex)
            {
                AddError(ex);
                if (!scanner.StartOfLine)
                {
                    scanner.SkipLine();
                }
            }
            catch (GsdException ex)
            {
				AddError(ex);
				if( !scanner.StartOfLine )
				{
					scanner.SkipLine();
				}
				do
				{
					keyword = GetNextParameter(scanner);
				}
				while( !keyword.Equals(stEndBlock) );
				scanner.SkipLine();
            }



        }

        /// <summary>
        /// Returns true only when the keyword ends with stPostFix and the rest names one of six
        /// alarm kinds. In that case the value is read into alarm, and the same flag in def is set
        /// to mark that it was given. On false nothing is read, so the caller can try other
        /// interpretations of the same line.
        /// </summary>
        private bool CheckAlarmProperty(GsdScanner scanner,string stKeyword,string stPostFix, AlarmStatus alarm, AlarmStatus def)
        {
            if( !stKeyword.EndsWith(stPostFix))
            {
                return false;
            }
            // For example, "pull_plug_alarm_required" with "_required" leaves "pull_plug_alarm".
            stKeyword = stKeyword.Substring(0,stKeyword.Length-stPostFix.Length);
            if(stKeyword.Equals("diagnostic_alarm"))
            {
                alarm.bDiagnostic = ReadBooleanProperty(scanner);
                // def records presence, not the value. "Diagnostic_Alarm_supp = 0" still marks the
                // diagnostic flag as defined.
                def.bDiagnostic = true;
            }
            else if(stKeyword.Equals("process_alarm"))
            {
                alarm.bProcess = ReadBooleanProperty(scanner);
                def.bProcess = true;
            }
            else if(stKeyword.Equals("pull_plug_alarm"))
            {
                alarm.bPullPlug = ReadBooleanProperty(scanner);
                def.bPullPlug = true;
            }
            else if(stKeyword.Equals("status_alarm"))
            {
                alarm.bStatus = ReadBooleanProperty(scanner);
                def.bStatus = true;
            }
            else if(stKeyword.Equals("update_alarm"))
            {
                alarm.bUpdate = ReadBooleanProperty(scanner);
                def.bUpdate = true;
            }
            else if(stKeyword.Equals("manufacturer_specific_alarm"))
            {
                alarm.bManufacturerSpecific = ReadBooleanProperty(scanner);
                def.bManufacturerSpecific = true;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the lines of one data area up to data_area_end. An unknown keyword is reported,
        /// its line skipped, and the method returns at once. The remaining area lines, including
        /// data_area_end, are then read by ImportModule's loop. In that case the area is not
        /// attached here.
        /// </summary>
        private void ImportDataArea(GsdScanner scanner, Module module)
        {
            string stEndBlock = "data_area_end";
            string keyword;
            DataArea dataArea = new DataArea();

            scanner.ReadEndOfLine(true);
            for (keyword = GetNextParameter(scanner); !keyword.Equals(stEndBlock); keyword = GetNextParameter(scanner))
            {
                try
                {
                    if (keyword.Equals("area_name"))
                    {
                        dataArea.stName = ReadStringProperty(scanner);
                    }
                    else if (keyword.Equals("related_cfg_identifier"))
                    {
                        dataArea.lRelatedConfigIdentifier = ReadNumberProperty(scanner);
                    }
                    else if (keyword.Equals("io_direction"))
                    {
                        dataArea.bIoDirection = ReadBooleanProperty(scanner);
                    }
                    else if (keyword.Equals("length"))
                    {
                        dataArea.lLength = ReadNumberProperty(scanner);
                    }
                    else if (keyword.Equals("consistency"))
                    {
                        dataArea.lConsistency = ReadNumberProperty(scanner);
                    }
                    else if (keyword.Equals("publisher_allowed"))
                    {
                        dataArea.bPublisherAllowed = ReadBooleanProperty(scanner);
                    }
                    else if (keyword.Equals("dp_master_allowed"))
                    {
                        dataArea.bDpMasterAllowed = ReadBooleanProperty(scanner);
                    }
                    else if (keyword.Equals("data_type"))
                    {
                        // data_type may repeat; each occurrence is appended in file order.
                        dataArea.alDataTypes.Add(ReadNumberProperty(scanner));
                    }
                    else
                    {
                        AddError(scanner.CreateErrorUnknownKeyword(keyword));
                        if (!scanner.StartOfLine)
                        {
                            scanner.SkipLine();
                        }
                        return;
                    }
                }
                catch (GsdException ex)
                {
                    AddError(ex);
                    if (!scanner.StartOfLine)
                    {
                        scanner.SkipLine();
                    }
                }
            }

            // Consumes the rest of the data_area_end line.
            scanner.ReadEndOfLine(true);
        }

        /// <summary>
        /// Same "(index) = subsystem" syntax as ImportSubsysDirIndex, but the entry is stored on
        /// the module.
        /// </summary>
        private void ImportSubsysModuleDirIndex(GsdScanner scanner, Module module)
        {
            SubsysDirIndex subsysDirIndex = new SubsysDirIndex();

            scanner.ReadSymbol(true, "(");
            subsysDirIndex.lTypeofIndex = scanner.ReadNumber(true);
            scanner.ReadSymbol(true, ")");
            subsysDirIndex.lTypeofSubsys = ReadNumberProperty(scanner);

            module.AddSubsysDirIndex(subsysDirIndex);
        }

        /// <summary>
        /// Reads "ExtUserPrmData = ref "name"", one value-definition line, optional Prm_Text_Ref,
        /// Changeable and Visible lines, and EndExtUserPrmData. The reference must lie in 0..65535
        /// because it becomes a UInt16 key. The entry is stored only after the whole block has been
        /// read.
        /// </summary>
        private void ImportExtUserPrmData(GsdScanner scanner)
        {
            ExtUserPrmData prmData = null;
            string keyword = "";
            try
            {
                scanner.ReadSymbol(true, "=");
                Int64 lReference = scanner.ReadNumber(true);
                string stName = scanner.ReadVisibleString(true);
                // For example, 70000 or -1 throws a numeric-range error. The outer catch then
                // skips the block up to its end keyword.
                if (lReference < 0 || lReference > 65535)
                {
                    GsdNumericRangeException e = scanner.CreateErrorNumericRange(lReference, 0, 65535);
                    throw e;

                }
                scanner.ReadEndOfLine(true);
                prmData = new ExtUserPrmData((UInt16)lReference, stName);

                // Throws GsdEndOfBlockException when the block ends before any value line. The
                // handler below logs it and nothing is stored.
                ReadExtUserPrmDataValues(scanner, prmData);

                while(true)
                {
                    try
                    {
                        keyword = GetNextParameter(scanner);
                        if (keyword.Equals("prm_text_ref"))
                        {
                            scanner.ReadSymbol(true, "=");
                            prmData.TextRef = scanner.ReadNumber(true);
                            scanner.ReadEndOfLine(true);
                        }
                        else if (keyword.Equals("changeable"))
                        {
                            scanner.ReadSymbol(true, "=");
                            prmData.Changeable = scanner.ReadBoolean(true);
                            scanner.ReadEndOfLine(true);
                        }
                        else if (keyword.Equals("visible"))
                        {
                            scanner.ReadSymbol(true, "=");
                            prmData.Visible = scanner.ReadBoolean(true);
                            scanner.ReadEndOfLine(true);
                        }
                        else if (keyword.Equals("endextuserprmdata"))
                        {
                            scanner.ReadEndOfLine(true);
                            break;
                        }
                        else
                        {
                            throw scanner.CreateErrorUnknownKeyword(keyword);
                        }
                    }
                    catch(GsdEndOfFileException)
                    {
                        throw;
                    }
                    catch(GsdException ex)
                    {
                        AddError(ex);
                        if(!scanner.StartOfLine)
                        {
                            scanner.SkipLine();
                        }
                    }    
                }
                // The duplicate check comes after the whole block has been read, so the block is
                // fully consumed. keyword already equals the end keyword, so the resync loop in
                // the catch below does not run and the first definition stays in place.
                if(_extUserPrmData.ContainsKey(prmData.ReferenceNumber))
                {
                    throw new GsdException(GsdErrorID.DUPLICATE_DATAREF_N, scanner.CurrentLine);
                }
                _extUserPrmData[prmData.ReferenceNumber] = prmData;
            }
            catch(GsdEndOfBlockException ex)
            {
                AddError(ex);
                if(!scanner.StartOfLine)
                {
                    scanner.SkipLine();
                }
            }
            catch(GsdEndOfFileException ex)
            {
                AddError(CreateErrorEOF(scanner,"PrmText"));
            }
            catch(GsdException ex)
            {
                AddError(ex);
                if( !scanner.StartOfLine )
                {
                    scanner.SkipLine();
                }
                // Resync: read a keyword and skip its line until EndExtUserPrmData. keyword starts
                // as "", so at least one line is examined.
                while( !keyword.Equals("endextuserprmdata") )
                {
                    keyword = GetNextParameter(scanner);
                    scanner.SkipLine();
                }
            }
        }

        /// <summary>
        /// Reads "Jokerblock_Type = fill code" and then Jokerblock_Slot and Jokerblock_Location
        /// lines up to end_jokerblock_type. Each item keeps file order, with the flag true for a
        /// location and false for a slot.
        /// </summary>
        private void ImportJokerBlock(GsdScanner scanner)
        {
            string stEndBlock = "end_jokerblock_type";
            string keyword;

            try
            {
                System.Collections.ArrayList alSlots = new System.Collections.ArrayList();

                scanner.ReadSymbol(true, "=");
                Int64 lFill_Code = scanner.ReadNumber(true);
                scanner.ReadEndOfLine(true);
                while (true)
                {
                    try
                    {
                        keyword = GetNextParameter(scanner);
                        if(keyword.Equals("jokerblock_slot"))
                        {
                            alSlots.Add(new JokerBlockItem(false,ReadNumberProperty(scanner)));
                        }
                        else if(keyword.Equals("jokerblock_location"))
                        {
                            alSlots.Add(new JokerBlockItem(true, ReadNumberProperty(scanner)));
                        }
                        else if (keyword.Equals(stEndBlock))
                        {
                            break;
                        }
                        else
                        {
                            throw scanner.CreateErrorUnknownKeyword(keyword);
                        }
                    }
                    catch (GsdEndOfFileException)
                    {
                        throw;
                    }
                    catch (GsdException ex)
                    {
                        AddError(ex);
                        if (!scanner.StartOfLine)
                        {
                            scanner.SkipLine();
                        }
                    }

                }
                // Consumes the rest of the end line.
                scanner.SkipLine();

                // Built only when the end keyword was reached; it replaces any earlier joker
                // block.
                _jokerBlock = new JokerBlock(lFill_Code, alSlots);
            }
            catch(GsdEndOfFileException ex)
            {
                AddError(CreateErrorEOF(scanner,"Jokerblock_Type"));
            }
            catch(GsdException ex)
            {
                AddError(ex);
                if( !scanner.StartOfLine )
                    scanner.SkipLine();
                // Skips keyword lines until end_jokerblock_type. The do-while examines at least
                // one line.
                do
                {
                    keyword = GetNextParameter(scanner);
                    scanner.SkipLine();
                }
                while( !keyword.Equals(stEndBlock) );
            }
        }

        /// <summary>
        /// Reads "PrmText = ref" and then "Text(value) = "string"" lines up to EndPrmText. If the
        /// header is out of range or malformed, prmText stays null. All Text lines up to EndPrmText
        /// are then consumed without being stored, so the block is still skipped cleanly.
        /// </summary>
        private void ImportPrmText(GsdScanner scanner)
        {
            string keyword;
            Int64 lRef;
            PrmText prmText = null;

            try
            {
                try
                {
                    scanner.ReadSymbol(true, "=");
                    lRef = scanner.ReadNumber(true);
                    if (lRef < 0 || lRef > 65535)
                    {
                        // For example, "PrmText = 70000" is reported here, and the whole block is
                        // then read and discarded.
                        AddError(scanner.CreateErrorNumericRange(lRef, 0, 65535));
                    }
                    else
                    {
                        scanner.ReadEndOfLine(true);
                        prmText = new PrmText((UInt16)lRef);
                    }
                }
                catch (GsdException ex)
                {
                    AddError(ex);
                    scanner.SkipLine();
                }

                while (true)
                {
                    try
                    {

                        keyword = GetNextParameter(scanner);
                        if (keyword == null)
                        {
                            throw new GsdEndOfFileException();
                        }
                        if (keyword.Equals("endprmtext"))
                        {
                            // Consumes the rest of the EndPrmText line.
                            scanner.SkipLine();
                            break;
                        }
                        if (prmText != null)
                        {
                            if (keyword.Equals("text"))
                            {
                                scanner.ReadSymbol(true, "(");
                                lRef = scanner.ReadNumber(true);
                                scanner.ReadSymbol(true, ")");
                                scanner.ReadSymbol(true, "=");
                                string s = scanner.ReadVisibleString(true);
                                scanner.ReadEndOfLine(true);
                                // Each Text line adds one value/label pair, for example Text(1) =
                                // "On" adds 1 → "On".
                                prmText.AddText(lRef, s);
                            }
                            else
                            {
                                AddError(scanner.CreateErrorUnknownKeyword(keyword));
                                scanner.SkipLine();
                            }
                        }
                    }
                    catch (GsdEndOfFileException)
                    {
                        throw;
                    }
                    catch (GsdException ex)
                    {
                        AddError(ex);
                        scanner.SkipLine();
                    }
                }
                if (prmText != null)
                {
                    // Indexer assignment, so a later block with the same reference replaces the
                    // earlier one.
                    _htPrmTexts[prmText.ReferenceNumber] = prmText;
                }
            }
            catch (GsdEndOfFileException ex)
            {
                AddError(CreateErrorEOF(scanner,"PrmText"));
            }
        }

        /// <summary>
        /// Reads "(bit) = "text"". The bit number is masked to 16 bits; for example, 65537 becomes
        /// 1. The DiagBit is created on first mention, so the text, not-text and help lines for bit
        /// 3 all fill the same entry.
        /// </summary>
        private void ImportDiagBit(GsdScanner scanner, Dictionary<UInt16, DiagBit> htDiagBit, bool bHelp, bool bSet)
        {
            scanner.ReadSymbol(true, "(");
            UInt16 usBit = (UInt16)(scanner.ReadNumber(true) & 0xFFFF);
            scanner.ReadSymbol(true, ")");
            scanner.ReadSymbol(true, "=");
            string stValue = scanner.ReadVisibleString(true);
            scanner.ReadEndOfLine(true);
            DiagBit bit;
            if(!htDiagBit.TryGetValue(usBit,out bit))
            {
                bit = new DiagBit(usBit);
                htDiagBit[usBit] = bit;
            }
            if(bHelp)
            {
                if(bSet)
                {
                    bit.stHelpOn = stValue;
                }
                else
                {
                    bit.stHelpOff = stValue;
                }
            }
            else
            {
                if(bSet)
                {
                    bit.stTextOn = stValue;
                }
                else
                {
                    bit.stTextOff = stValue;
                }
            }
        }

        /// <summary>
        /// Reads "= min-max" and then Value(n) and Value_Help(n) lines up to unit_diag_area_end. A
        /// header error propagates to ImportDefinition's handler. A bad inner line is logged and
        /// the area keeps being read.
        /// </summary>
        private void ImportUnitDiagArea(GsdScanner scanner, List<DiagArea> alAreas)
        {
            scanner.ReadSymbol(true, "=");
            UInt16 usMin = (UInt16)(scanner.ReadNumber(true) & 0xFFFF);
            scanner.ReadSymbol(true, "-");
            UInt16 usMax = (UInt16)(scanner.ReadNumber(true) & 0xFFFF);
            scanner.ReadEndOfLine(true);
            DiagArea area = new DiagArea(usMin,usMax);
            while(true)
            {
                try
                {
                    string keyword = GetNextParameter(scanner);
                    if(keyword.Equals("value") || keyword.Equals("value_help"))
                    {
                        scanner.ReadSymbol(true, "(");
                        UInt16 usValue = (UInt16)(scanner.ReadNumber(true) & 0xFFFF);
                        scanner.ReadSymbol(true, ")");
                        scanner.ReadSymbol(true, "=");
                        if(keyword.Equals("value"))
                        {
                            area.SetText(usValue,scanner.ReadVisibleString(true));
                        }
                        else
                        {
                            area.SetHelp(usValue, scanner.ReadVisibleString(true));
                        }
                        scanner.ReadEndOfLine(true);
                    }
                    else if(keyword.Equals("unit_diag_area_end"))
                    {
                        scanner.ReadEndOfLine(true);
                        break;
                    }
                    else
                    {
                        // Any other keyword inside the area is reported as an invalid line and
                        // skipped. The area is not closed.
                        throw CreateErrorInvalidLine(scanner);
                    }
                }
                catch(GsdEndOfFileException)
                {
                    throw;
                }
                catch(GsdException ex)
                {
                    AddError(ex);
                    if(!scanner.StartOfLine)
                    {
                        scanner.SkipLine();
                    }
                }
            }
            // Appended only after the end keyword, so areas keep file order.
            alAreas.Add(area);
        }

        /// <summary>
        /// Reads "(value) = "text"" into the value or help table of the given ChannelDiag. The
        /// Int64 is cast to UInt32, and a repeated value overwrites the earlier text.
        /// </summary>
        private void ImportChannelDiag(GsdScanner scanner, ChannelDiag diag, bool bHelp)
        {
            scanner.ReadSymbol(true, "(");
            UInt32 ulValue = (UInt32)scanner.ReadNumber(true);
            scanner.ReadSymbol(true, ")");
            scanner.ReadSymbol(true, "=");
            string stText = scanner.ReadVisibleString(true);
            if(bHelp)
            {
                diag._htValueHelp[ulValue] = stText;
            }
            else
            {
                diag._htValueText[ulValue] = stText;
            }
            scanner.ReadEndOfLine(true);
        }

        /// <summary>
        /// Reads "= type", masked to one byte (for example 258 becomes 2), and then x_unit_diag_*
        /// lines up to endunitdiagtype. A keyword outside the switch leaves its line unread. The
        /// next GetNextParameter call therefore reports a no-line-start error and skips that line.
        /// </summary>
        private UnitDiagType ImportUnitDiagType(GsdScanner scanner)
        {
            UnitDiagType type = new UnitDiagType();
            scanner.ReadSymbol(true, "=");
            type.type = (byte)(scanner.ReadNumber(true) & 0xFF);
            scanner.ReadEndOfLine(true);

            while(true)
            {
                try
                {
                    string keyword = GetNextParameter(scanner);
                    switch(keyword)
                    {
                        case "x_unit_diag_area":
                            ImportXUnitDiagArea(scanner,type.diagAreas);
                            break;
                        case "x_unit_diag_bit":
                            ImportDiagBit(scanner,type.diagBits,false,true);
                            break;
                        case "x_unit_diag_not_bit":
                            ImportDiagBit(scanner, type.diagBits, false, false);
                            break;
                        case "x_unit_diag_bit_help":
                            ImportDiagBit(scanner, type.diagBits, true, true);
                            break;
                        case "x_unit_diag_not_bit_help":
                            ImportDiagBit(scanner, type.diagBits, true, false);
                            break;
                        case "endunitdiagtype":
                            scanner.ReadEndOfLine(true);
                            return type;
                    }
                }
                catch(GsdEndOfFileException)
                {
                    throw;
                }
                catch(GsdException ex)
                {
                    AddError(ex);
                    if(!scanner.StartOfLine)
                    {
                        scanner.SkipLine();
                    }
                }
            }
        }

        /// <summary>
        /// Same as ImportUnitDiagArea but with the x_value, x_value_help and x_unit_diag_area_end
        /// keywords used inside UnitDiagType blocks.
        /// </summary>
        private void ImportXUnitDiagArea(GsdScanner scanner, List<DiagArea> alAreas)
        {
            scanner.ReadSymbol(true, "=");
            UInt16 usMin = (UInt16)(scanner.ReadNumber(true) & 0xFFFF);
            scanner.ReadSymbol(true, "-");
            UInt16 usMax = (UInt16)(scanner.ReadNumber(true) & 0xFFFF);
            scanner.ReadEndOfLine(true);
            DiagArea area = new DiagArea(usMin, usMax);
            while (true)
            {
                try
                {
                    string keyword = GetNextParameter(scanner);
                    if (keyword.Equals("x_value") || keyword.Equals("x_value_help"))
                    {
                        scanner.ReadSymbol(true, "(");
                        UInt16 usValue = (UInt16)(scanner.ReadNumber(true) & 0xFFFF);
                        scanner.ReadSymbol(true, ")");
                        scanner.ReadSymbol(true, "=");
                        if (keyword.Equals("x_value"))
                        {
                            area.SetText(usValue, scanner.ReadVisibleString(true));
                        }
                        else
                        {
                            area.SetHelp(usValue, scanner.ReadVisibleString(true));
                        }
                        scanner.ReadEndOfLine(true);
                    }
                    else if (keyword.Equals("x_unit_diag_area_end"))
                    {
                        scanner.ReadEndOfLine(true);
                        break;
                    }
                    else
                    {
                        throw CreateErrorInvalidLine(scanner);
                    }
                }
                catch (GsdEndOfFileException)
                {
                    throw;
                }
                catch (GsdException ex)
                {
                    AddError(ex);
                    if (!scanner.StartOfLine)
                    {
                        scanner.SkipLine();
                    }
                }
            }
            alAreas.Add(area);
        }

        /// <summary>
        /// Reads "(offset) = octet string", for example "(0) = 0x00,0x01", and appends one constant
        /// entry to the given list.
        /// </summary>
        private void ImportExtUserPrmDataConst(GsdScanner scanner, List<ExtUserPrmDataConst> al)
        {
            scanner.ReadSymbol(true, "(");
            Int64 lOffset = scanner.ReadNumber(true);
            scanner.ReadSymbol(true, ")");
            byte[] stConstData = ReadOctetStringProperty(scanner);
            ExtUserPrmDataConst item = new ExtUserPrmDataConst(lOffset);
            item.data = stConstData;
            al.Add(item);
        }

        /// <summary>
        /// Reads "(offset) = reference number" and appends an entry that points to an
        /// ExtUserPrmData by its reference.
        /// </summary>
        private void ImportExtUserPrmDataRef(GsdScanner scanner, List<ExtUserPrmDataRef> al)
        {
            scanner.ReadSymbol(true, "(");
            Int64 lOffset = scanner.ReadNumber(true);
            scanner.ReadSymbol(true, ")");
            Int64 lRef = ReadNumberProperty(scanner);
            ExtUserPrmDataRef item = new ExtUserPrmDataRef(lOffset);
            item.lRefNumber = lRef;
            al.Add(item);
        }

        /// <summary>
        /// Parses "DataType default [min-max | v1,v2,...]". For example, "Unsigned8 1 0-3" gives
        /// default 1 and Range(0, 3); "Unsigned8 2 1,2,4" gives Values {1, 2, 4}; "Bit(3) 0" gives
        /// Values {0}. An immediate EndExtUserPrmData throws GsdEndOfBlockException.
        /// </summary>
        private void ReadExtUserPrmDataValues(GsdScanner scanner, ExtUserPrmData prmData)
        {
            string keyword = GetNextParameter(scanner);
            if (keyword.Equals("endextuserprmdata"))
            {
                throw new GsdEndOfBlockException("ExtUserPrmData", scanner.CurrentLine);
            }

            // Captured before the value tokens are consumed, so ValueRange holds the raw line text
            // without its trailing comment.
            prmData.ValueRange = GetEffectiveLine(scanner);
            prmData.DataType = ConvertDataTypeName(keyword,scanner);
            // ConvertDataTypeName returns null for unknown type names. The name is then reported
            // as an unknown keyword.
            if(prmData.DataType == null)
                throw scanner.CreateErrorUnknownKeyword(keyword);
            
            prmData.Default = scanner.ReadNumber(true);
            scanner.SkipWhitespace();
            if (scanner.EndOfLine)
            {
                // With only a default given, the default is the single allowed value.
                prmData.Values = new Int64[] { prmData.Default };
                scanner.ReadEndOfLine(true);
            }
            else
            {
                Int64 lMinOrFirst = scanner.ReadNumber(true);
                scanner.SkipWhitespace();
                // When the file ends right after the first number, that number becomes the only
                // allowed value.
                if (scanner.EndOfFile)
                {  
                    prmData.Values = new Int64[] { lMinOrFirst };
                    scanner.ReadEndOfLine(true);
                }
                else
                {
                    GsdToken nextToken = scanner.NextToken(true, true);

                    // A '-' after the first number makes it a min-max range.
                    if (nextToken.String.Equals("-"))
                    {
                        Int64 lMax = scanner.ReadNumber(true);
                        scanner.ReadEndOfLine(true);
                        prmData.Range = new Range(lMinOrFirst,lMax);
                    }
                    else
                    {
                        System.Collections.Generic.List<Int64> alValues = new System.Collections.Generic.List<Int64>();
                        alValues.Add(lMinOrFirst);
                        // Each ',' adds one more value. The first token that is not a comma must
                        // be the end of line.
                        while (nextToken.String.Equals(","))
                        {
                            alValues.Add(scanner.ReadNumber(true));
                            nextToken = scanner.NextToken(true, true);
                        }
                        if (nextToken.TokenType != GsdTokenType.EndOfLine)
                        {
                            throw new GsdException(GsdErrorID.INVALID_LINE_N, scanner.CurrentLine);
                        }
                        prmData.Values = alValues.ToArray();
                    }
                }
            }


        }

        /// <summary>
        /// The property readers below all expect "= value" followed by the end of the line. Any
        /// deviation throws a GsdException that the calling importer logs.
        /// </summary>
        private string ReadStringProperty(GsdScanner scanner)
        {
            scanner.ReadSymbol(true, "=");
            string st =  scanner.ReadVisibleString(true);
            scanner.ReadEndOfLine(true);
            return st;
        }
        private Int64 ReadNumberProperty(GsdScanner scanner)
        {
            scanner.ReadSymbol(true, "=");
            Int64 l = scanner.ReadNumber(true);
            scanner.ReadEndOfLine(true);
            return l;
        }
        private byte[] ReadOctetStringProperty(GsdScanner scanner)
        {
            scanner.ReadSymbol(true, "=");
            byte[] result = scanner.ReadOctetString();
            scanner.ReadEndOfLine(true);
            return result;
        }
        /// <summary>
        /// Accepts only 0 or 1. For example, "= 2" throws NUMBER_OUTOFRANGE_N with the current
        /// line.
        /// </summary>
        private bool ReadBooleanProperty(GsdScanner scanner)
        {
            Int64 l = ReadNumberProperty(scanner);
            switch (l)
            {
                case 0: return false;
                case 1: return true;
                default: throw new GsdException(GsdErrorID.NUMBER_OUTOFRANGE_N,scanner.CurrentLine);
            }
        }
        /// <summary>
        /// Builds the slave family text from a leading number and optional '@'-prefixed parts,
        /// concatenated without whitespace. For example, "3@A@B" stays "3@A@B". "3 A" fails because
        /// a part comes before any '@', and a fourth '@' also fails.
        /// </summary>
        private string ReadSlaveFamilyProperty(GsdScanner scanner)
        {
            StringBuilder p = new StringBuilder();

            scanner.ReadSymbol(true, "=");
            // read first part
            p.Append(scanner.ReadNumber(true));
            // read second part if defined
            int sign = 0;
            GsdToken token = scanner.NextToken(false);
            // When the number is followed directly by the end of line, the next token must also be
            // an end of line or the line is invalid.
            if( token.TokenType == GsdTokenType.EndOfLine)
            {
                token =  scanner.NextToken(false);
                // additional tokens after the device family are invalid
                if(token.TokenType != GsdTokenType.EndOfLine)
                {
                    throw CreateErrorInvalidLine(scanner);                
                }
            }
            else
            {
                // if token is not the end of line the slave family is defined via additional properties
                while( token.TokenType != GsdTokenType.EndOfLine)
                {
                 
                    if(token.String.Equals("@"))
                    {
                        sign ++;
                        // more than three @ signs are invalid
                        if(sign > 3)
                        {
                            throw CreateErrorInvalidLine(scanner);
                        }
                    }
                    else
                    {
                        // before read @ first element without @ sign before must be defined
                        if(sign == 0)
                        {
                            throw CreateErrorInvalidLine(scanner);
                        }
                    }
                    p.Append(token.String);
                    token = scanner.NextToken(false);
                }
            }
        
            return p.ToString();
        }
        /// <summary>
        /// Maps the text after stPrefix to a BaudrateType. For example, "tqui_93.75" gives k093_75.
        /// Returns false, with baudrate Invalid, when the prefix does not match or the rate text is
        /// not one of the eleven spellings, for example "tqui_100".
        /// </summary>
        private bool CheckBaudrateProperty(string stKeyword, string stPrefix, out BaudrateType baudrate)
        {
            baudrate = BaudrateType.Invalid;
            if(!stKeyword.StartsWith(stPrefix))
            {
                return false;
            }
            string stBaud = stKeyword.Substring(stPrefix.Length);
            if( stBaud.Equals("9.6") )
            {
                baudrate = BaudrateType.k009_6;
            }
            else if( stBaud.Equals("19.2") )
            {
                baudrate = BaudrateType.k019_2;
            }
            else if( stBaud.Equals("31.25") )
            {
                baudrate = BaudrateType.k031_25;
            }
            else if( stBaud.Equals("45.45") )
            {
                baudrate = BaudrateType.k045_45;
            }
            else if( stBaud.Equals("93.75") )
            {
                baudrate = BaudrateType.k093_75;
            }
            else if( stBaud.Equals("187.5") )
            {
                baudrate = BaudrateType.k187_5;
            }
            else if( stBaud.Equals("500") )
            {
                baudrate = BaudrateType.k500_0;
            }
            else if( stBaud.Equals("1.5m") )
            {
                baudrate = BaudrateType.m01_5;
            }
            else if( stBaud.Equals("3m") )
            {
                baudrate = BaudrateType.m03_0;
            }
            else if( stBaud.Equals("6m") )
            {
                baudrate = BaudrateType.m06_0;
            }
            else if( stBaud.Equals("12m") )
            {
                baudrate = BaudrateType.m12_0;
            }
            else
            {
                return false;
            }
            return true;
        }

        private string GetCulture(string stFileName)
        {	//Language of Gsd. Attention: Only de|en|fr|it|pt|es is supported.
            // Only the last character of the extension decides the language. For example,
            // "dev.gse" gives "en", "dev.gsg" gives "de", and "dev.gsd" gives "".
            string gsd_culture = System.IO.Path.GetExtension(stFileName);
            // A file name without an extension is reported and treated as the default language "".
            if(gsd_culture.Length==0) 
            {
                AddError(CreateErrorUnknownLanguage(gsd_culture));
                return "";
            }

            char ch = gsd_culture[gsd_culture.Length - 1];
            ch = char.ToLower(ch, System.Globalization.CultureInfo.InvariantCulture);
            switch (ch)
            {
                case 'd':
                    return "";
                case 'e':
                    return "en";
                case 'f':
                    return "fr";
                case 'g':
                    return "de";
                case 'i':
                    return "it";
                case 'p':
                    return "pt";
                case 's':
                    return "es";
                default:
                    AddError(CreateErrorUnknownLanguage(gsd_culture));
                    return "";
            }
        }

        /// <summary>
        /// Maps a type keyword to a DataType with a name, a byte size and a signedness flag. For
        /// example, "unsigned16" gives ("UINT", 2, unsigned). Bit and BitArea also read their
        /// parentheses from the scanner: "Bit(3)" gives DataType(3, 3) and "BitArea(0-3)" gives
        /// DataType(0, 3). Unknown names return null without consuming anything.
        /// </summary>
        internal DataType ConvertDataTypeName(string stGsdType, GsdScanner scanner)
        {
            stGsdType = stGsdType.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            switch (stGsdType)
            {
                case "unsigned8":
                    return new DataType("USINT", 1, false);
                case "unsigned16":
                    return new DataType("UINT", 2, false);
                case "unsigned32":
                    return new DataType("UDINT", 4, false);
                case "signed8":
                    return new DataType("SINT", 1, true);
                case "signed16":
                    return new DataType("INT", 2, true);
                case "signed32":
                    return new DataType("DINT", 4, true);
                case "bit":
                    scanner.ReadSymbol(true, "(");
                    int nBit = (int)scanner.ReadNumber(true);
                    scanner.ReadSymbol(true, ")");
                    return new DataType(nBit, nBit);
                case "bitarea":
                    scanner.ReadSymbol(true, "(");
                    int nStartBit = (int)scanner.ReadNumber(true);
                    scanner.ReadSymbol(true, "-");
                    int nEndBit = (int)scanner.ReadNumber(true);
                    scanner.ReadSymbol(true, ")");
                    return new DataType(nStartBit, nEndBit);

            }
            return null;
        }

        protected void AddError(GsdException ex)
        {
			if( DevdescConverterMessages != null )
			{
				string sMessage = string.Empty;
				if( ex.LineNr > -1 )
				{
					sMessage = string.Format("Line {0}: {1}", ex.LineNr, ex.Message);
				} else {
					sMessage = string.Format("{0}",ex.Message);
				}
                PELTELOR.ElreVia.DeviceObject.ConverterMessage msg = new PELTELOR.ElreVia.DeviceObject.ConverterMessage(PELTELOR.ElreVia.DeviceObject.DeviceDescriptionMessageSeverity.ERROR, sMessage, string.Empty);
				DevdescConverterMessages.Messages.Add(msg);
			} 
			else 
				if( _errorLog != null )
				{
					_errorLog.AddError( this, ex );
				}
        }

        /// <summary>
        /// Builds but does not throw the exception. With a block name the message reads, for
        /// example, "Unexpected EOF, block "PrmText" not closed"; without one the parameterless
        /// constructor is used.
        /// </summary>
        private GsdEndOfFileException CreateErrorEOF(GsdScanner scanner, string currentBlock)
        {
        	if(string.IsNullOrEmpty(currentBlock))
        	{
				return new GsdEndOfFileException();
        	}
        	else
        	{
				return new GsdEndOfFileException(string.Format("Unexpected EOF, block \"{0}\" not closed",currentBlock));
        	}
        }

        /// <summary>
        /// Takes the line number from the scanner so the message points at the line being read.
        /// </summary>
        private GsdException CreateErrorInvalidLine(GsdScanner scanner)
        {
            return scanner.CreateErrorInvalidLine(scanner.CurrentLine);
        }
        /// <summary>
        /// These helpers only build exceptions with a fixed message. Throwing or logging is up to
        /// the caller.
        /// </summary>
        internal GsdException CreateErrorMissingKeyword(string keyword)
        {
            GsdException exception = new GsdException("Missing Keyword " + keyword);

            return exception;
        }

        internal GsdException CreateErrorInvalidValue(string keyword, string value)
        {
            GsdException exception = new GsdException("Invalid value " + keyword + " = " + value);

            return exception;
        }

        private GsdException CreateErrorUnknownLanguage(string stExtension)
        {
            GsdException exception = new GsdException("Unknown language : " + stExtension);

            return exception;
        }
    }
}
