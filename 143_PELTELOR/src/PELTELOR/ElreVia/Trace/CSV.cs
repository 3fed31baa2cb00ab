/*
 * Parses a semicolon-separated trace export into an ITraceRecord, its trace variables and one
 * Measurements object per variable. Characters come from EnumFromStream or any other char sequence
 * and pass through CSVReader, which turns them into value, end-of-line and end-of-input tokens.
 * CSVParserContext then gives one token of lookahead and counts lines. The typed Read helpers each
 * consume one key;value line and check that its key is the expected one. Load runs the header, the
 * record settings and the variable blocks in that fixed order. Helpers store any problem in the
 * shared context and callers test ctx.Failed after each step, so parsing stops and Load returns
 * false with a message that carries the line number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
	internal static class CSV
	{
		/// <summary>
		/// Nothing is read here; the StreamReader is only wrapped. The file is read when the result
		/// is enumerated, and the caller must dispose the returned object to close it.
		/// </summary>
		public static EnumFromStream OpenFile(string stFilename, Encoding enc)
		{
			return new EnumFromStream(new StreamReader(stFilename, enc));
		}
		/// <summary>
		/// Every out parameter is assigned before parsing starts, so callers get defined objects
		/// even when false is returned. On failure, record and ms keep whatever was added before
		/// the failing step.
		/// </summary>
		public static bool Load(IEnumerable<char> input, out List<Measurements> ms, out ITraceSettings settings, out ITraceRecord record, out string stErrorMsg)
		{
			ms = new List<Measurements>();
			settings = CreateTraceSettings();
			record = CreateTraceRecord();
			stErrorMsg = "";

			// Tokens are produced lazily, one at a time, as the context pulls them.
			CSVReader reader = new CSVReader(';', input);
			CSVParserContext ctx = new CSVParserContext(reader);
			ReadHeader(ctx);
			if (ctx.Failed) { stErrorMsg = ctx.ErrorMsg; return false; }
			
			ReadRecordConfig(ctx, record);
			if (ctx.Failed) { stErrorMsg = ctx.ErrorMsg; return false; }

			ReadVariables(ctx, record, ms);
			if (ctx.Failed) { stErrorMsg = ctx.ErrorMsg; return false; }
			
			return true;
		}

		/// <summary>
		/// The first line must have exactly two fields, which after trimming read "[key]" and
		/// "[value]". The next line must be the "Version" key with a hex value.
		/// </summary>
		static Version ReadHeader(CSVParserContext ctx)
		{
			IList<string> hdr = ReadLine(ctx);
			if (!LineEqualsTr(hdr, "[key]", "[value]"))
			{
				ctx.Error(Strings.CSV_InvalidHeader);
				return new Version(0,0,0,0);
			}
			
			uint uiVersion = ReadUIntHex(ctx, "Version");
			if (ctx.Failed) { return new Version(0,0,0,0); }
			
			// Each byte of the 32-bit value becomes one version part, high byte first: 0x03050100
			// gives 3.5.1.0.
			return new Version((int)((uiVersion & 0xff000000) >> 24), (int)((uiVersion & 0x00ff0000) >> 16), (int)((uiVersion & 0x0000ff00) >> 8), (int)(uiVersion & 0x000000ff));
		}

		/// <summary>
		/// Reads the record keys in a fixed order into locals and writes to record only after all
		/// of them have been read and validated, so a read or range error leaves the record
		/// untouched. Only the ITraceRecord3 check can fail after fields have been set.
		/// </summary>
		static void ReadRecordConfig(CSVParserContext ctx, ITraceRecord record)
		{
			string stName = ReadString(ctx, "Name");
			if (ctx.Failed) { return; }
			string stApp = ReadString(ctx, "ApplicationName");
			if (ctx.Failed) { return; }
			// The key must be present in sequence, but its value is discarded.
			ReadString(ctx, "ApplicationDataGuid");
			if (ctx.Failed) { return; }
			string stIecTask = ReadString(ctx, "IecTaskName");
			if (ctx.Failed) { return; }
			string stComment = ReadComment(ctx);
			if (ctx.Failed) { return; }
			uint uiTriggerFlags = ReadUInt(ctx, "Trigger.Flags");
			if (ctx.Failed) { return; }
			// Only bits 0x1 and 0x4 may be set; a value such as 2 or 8 is rejected.
			const uint TF_VALIDBITS = 5;
			if ((uiTriggerFlags & ~TF_VALIDBITS) != 0) { ctx.Error(Strings.CSV_InvalidTriggerFlags); return; }
			string stTriggerVariable = "";
			string stTriggerLevel = "";
			uint uiTriggerEdge = 0;
			uint uiTriggerPosition = 0;
			uint uiTriggerUpdatesAfterTrigger = 0;
			uint? triggerDate = null;
			ulong? triggerTimestamp = null;
			uint? triggerState = null;
			ulong? ulTraceStartTimestamp = null;
			// The trigger keys are present only when bit 0x1 is set; otherwise the defaults above
			// are kept. Date, Timestamp, State and StartTime are optional, but when present they
			// must come in this order, because each optional read looks only at the next line.
			if ((uiTriggerFlags & 1) != 0) {
				uiTriggerEdge = ReadUInt(ctx, "Trigger.Edge");
				if (ctx.Failed) { return; }
				if (uiTriggerEdge != 0 && uiTriggerEdge != 1 && uiTriggerEdge != 2 && uiTriggerEdge != 3) { ctx.Error(Strings.CSV_InvalidTriggerEdge); return; }
				uiTriggerPosition = ReadUInt(ctx, "Trigger.Position");
				if (ctx.Failed) { return; }
				if (uiTriggerPosition > 100) { ctx.Error(Strings.CSV_InvalidTriggerPosition); return; }
				uiTriggerUpdatesAfterTrigger = ReadUInt(ctx, "Trigger.UpdatesAfterTrigger");
				if (ctx.Failed) { return; }
				stTriggerVariable = ReadString(ctx, "Trigger.Variable.Name");
				if (ctx.Failed) { return; }
				// Drops any further lines whose key starts with this prefix, such as extra trigger
				// variable details, without checking them.
				SkipKeysStartWith(ctx, "Trigger.Variable");
				stTriggerLevel = ReadString(ctx, "Trigger.Level");
				if (ctx.Failed) { return; }
				triggerDate = ReadUIntOpt(ctx, "Trigger.Date");
				if (ctx.Failed) { return; }
				triggerTimestamp = ReadULongOpt(ctx, "Trigger.Timestamp");
				if (ctx.Failed) { return; }
				triggerState = ReadFlagOpt(ctx, "Trigger.State", typeof(TriggerState));
				if (ctx.Failed) { return; }
				ulTraceStartTimestamp = ReadULongOpt(ctx, "StartTime");
				if (ctx.Failed) { return; }
			}
			string stCondition = ReadString(ctx, "Condition.Name");
			if (ctx.Failed) { return; }
			// As with the trigger variable, the lines following Condition.Name that start with
			// "Condition" are skipped.
			SkipKeysStartWith(ctx, "Condition");
			uint uiEveryNCycles = ReadUInt(ctx, "EveryNCycles");
			if (ctx.Failed) { return; }
			if (uiEveryNCycles == 0) { ctx.Error(Strings.CSV_InvalidNCycles); return; }
			uint uiBufferEntries = ReadUInt(ctx, "BufferEntries");
			if (ctx.Failed) { return; }
			if (uiBufferEntries == 0) { ctx.Error(Strings.CSV_InvalidBufferEntries); return; }
			// The value must be a combination of PacketFlags members; see FlagDefined.
			uint uiPacketFlags = ReadFlag(ctx, "Flags", typeof(PacketFlags));
			if (ctx.Failed) { return; }

			// Ok, everything read, now init "record":
			record.stPacketName = stName.Trim();
			record.stApplicationName = stApp.Trim();
			record.stTaskName = stIecTask.Trim();
			record.stComment = stComment;
			record.tfTriggerFlags = (TriggerFlags)uiTriggerFlags;
			record.stTriggerVariable = stTriggerVariable.Trim();
			record.stTriggerLevel = stTriggerLevel.Trim();
			record.teTriggerEdge = (TriggerEdge)(byte)uiTriggerEdge;
			if (ulTraceStartTimestamp != null) { record.tmsStatus.ulTraceStartTimeStamp = ulTraceStartTimestamp.Value; }
			if (triggerDate != null) {
				// The stored date counts seconds from the Unix epoch in UTC. TimeSpan ticks are
				// 100 ns, so seconds are multiplied by 10,000,000; a value of 60 adds one minute.
				DateTime triggerStartDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				triggerStartDate = triggerStartDate.Add(new TimeSpan((long)triggerDate.Value*1000*1000*10));
				record.tmsStatus.dtTriggerStartDate = triggerStartDate; 
			}
			if (triggerTimestamp != null) { record.tmsStatus.ulTriggerTimeStamp = triggerTimestamp.Value; }
			if (triggerState != null) { record.tmsStatus.tsTriggerState = (TriggerState)triggerState.Value; }
			record.stCondition = stCondition.Trim();
			record.uiEveryNCycles = uiEveryNCycles;
			record.uiBufferEntries = uiBufferEntries;
			record.pfPacketFlags = (PacketFlags)uiPacketFlags;
			// The post-trigger sample count can be stored only through ITraceRecord3, so a record
			// without it is reported as an error.
			ITraceRecord3 tr3 = record as ITraceRecord3;
			if (tr3 == null) { ctx.Error(Strings.CSV_OnlineManagerTooOld); return; }
			// With bit 0x4 the count is taken as given. Otherwise it is the trigger position
			// percentage of the buffer, rounded up: 33 % of 10 entries gives (330 + 99) / 100 = 4.
			if (((uint)record.tfTriggerFlags & 4) != 0)
				tr3.uiPostTriggerSamples = uiTriggerUpdatesAfterTrigger;
			else
			{
				ulong product = (ulong)uiTriggerPosition * uiBufferEntries;
				tr3.uiPostTriggerSamples = (uint)((product + 99) / 100);
			}
		}

		/// <summary>
		/// Reads variable blocks until the next token is the end-of-input token. Block m uses the
		/// key prefix "m." ("0.", "1.", ...). The measurements and the variable are added together
		/// only after both parts parse, so ms and the variables added here stay in step.
		/// </summary>
		static void ReadVariables(CSVParserContext ctx, ITraceRecord record, List<Measurements> ms)
		{
			int m = 0;
			while (!ctx.EOI && ctx.Peek().Type != CSVToken.EType.EOI)
			{
				ITraceVariable tv = ReadVariableConfig(ctx, m);
				if (ctx.Failed) { return; }
				Measurements measurements = ReadVariableMeasurements(ctx, tv, m);
				if (ctx.Failed) { return; }
				ms.Add(measurements);
				record.VariableList.Add(tv);
				m++;
			}
		}

		/// <summary>
		/// Reads the idx.-prefixed settings of one variable in a fixed order. Address lines are
		/// skipped and Size is read and discarded. The unsigned values are cast to int and the
		/// limits are narrowed to float when copied to the new variable.
		/// </summary>
		static ITraceVariable ReadVariableConfig(CSVParserContext ctx, int idx)
		{
			string pfx = idx.ToString() + ".";
			string stName = ReadString(ctx, pfx + "Variable");
			if (ctx.Failed) { return null; }
			SkipKeysStartWith(ctx, pfx + "Address");	// Don't know what to do with this.
			uint tc = ReadUInt(ctx, pfx + "Class");
			if (ctx.Failed) { return null; }
			ReadString(ctx, pfx + "Size");				// From type, don't care in MLI
			if (ctx.Failed) { return null; }
			uint clrGraph = ReadUInt(ctx, pfx + "GraphColor");
			if (ctx.Failed) { return null; }
			uint iGraphType = ReadUInt(ctx, pfx + "GraphType");
			if (ctx.Failed) { return null; }
			uint clrMinWarn = ReadUInt(ctx, pfx + "MinWarningColor");
			if (ctx.Failed) { return null; }
			uint clrMaxWarn = ReadUInt(ctx, pfx + "MaxWarningColor");
			if (ctx.Failed) { return null; }
			double dCriticalLowerLimit = ReadDouble(ctx, pfx + "CriticalLowerLimit");
			if (ctx.Failed) { return null; }
			double dCriticalUpperLimit = ReadDouble(ctx, pfx + "CriticalUpperLimit");
			if (ctx.Failed) { return null; }
			bool bActivateMinWarning = ReadBool(ctx, pfx + "ActivateMinWarning");
			if (ctx.Failed) { return null; }
			bool bActivateMaxWarning = ReadBool(ctx, pfx + "ActivateMaxWarning");
			if (ctx.Failed) { return null; }
			uint yaxis = ReadUInt(ctx, pfx + "YAxis");
			if (ctx.Failed) { return null; }

			ITraceVariable2 tv = CreateTraceVariable();
			tv.stVariableName = stName.Trim();
			tv.nGraphColor = (int)clrGraph;
			tv.nGraphType = (int)iGraphType;
			tv.nMinColor = (int)clrMinWarn;
			tv.nMaxColor = (int)clrMaxWarn;
			tv.fMinWarningArea = (float)dCriticalLowerLimit;
			tv.fMaxWarningArea = (float)dCriticalUpperLimit;
			tv.bActivateMinWarning = bActivateMinWarning;
			tv.bActivateMaxWarning = bActivateMaxWarning;
			tv.nYAxis = (int)yaxis;
			// The type class set here later decides how each sample value of this variable is
			// parsed.
			tv.tmiVariableInfo.tcTypeClass = (TypeClass)tc;
			return tv;
		}

		/// <summary>
		/// An "idx.Data" line opens the sample list. Each following line whose first field is empty
		/// is one sample. The first line with a non-empty first field, normally the next variable's
		/// first key, or the end-of-input token, ends the list.
		/// </summary>
		static Measurements ReadVariableMeasurements(CSVParserContext ctx, ITraceVariable tv, int idx)
		{
			string pfx = idx.ToString() + ".";
			ReadString(ctx, pfx + "Data");
			if (ctx.Failed) { return null; }

			List<uint> tss = new List<uint>();
			List<object> us = new List<object>();
			while (!ctx.EOI && ctx.Peek().Type == CSVToken.EType.VAL && ctx.Peek().Value == "")
			{
				Pair<uint, object> m = ReadMasurement(ctx, tv.tmiVariableInfo.tcTypeClass);
				if (ctx.Failed) { return null; }
				tss.Add(m.first);
				us.Add(m.second);
			}
			Measurements measurements = new Measurements();
			// Samples keep file order. When there are no sample lines, both arrays have length
			// zero.
			measurements.timestamps = new uint[tss.Count];
			tss.CopyTo(measurements.timestamps);
			measurements.values = new object[us.Count];
			us.CopyTo(measurements.values);
			return measurements;
		}

		/// <summary>
		/// A sample line must have exactly three fields, ";timestamp;value". The timestamp is an
		/// invariant-culture uint, and the value is parsed by TraceSample.ParseValue as the CLR
		/// type of the variable's type class; a null result counts as a parse error.
		/// </summary>
		static Pair<uint, object> ReadMasurement(CSVParserContext ctx, TypeClass tc)
		{
			IList<string> line = ReadLine(ctx);
			if (line.Count != 3 || line[0] != "") { ctx.Error(Strings.CSV_InvalidVariableData); return PairH.Create<uint,object>(0,null); }

			uint timestamp;
			if (!uint.TryParse(line[1].Trim(), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out timestamp)) { ctx.Error(Strings.CSV_InvalidTimestamp); return PairH.Create<uint,object>(0,null); }

			Type sampleType = TypeFromTypeClass(tc);
			if (sampleType == null) { ctx.Error(Strings.CSV_InvalidTypeClass); return PairH.Create<uint,object>(0,null); }
			
			object sampleValue = TraceSample.ParseValue(line[2].Trim(), sampleType);
			if (sampleValue == null) { ctx.Error(Strings.CSV_InvalidMeasurement); return PairH.Create<uint,object>(0,null); }
			
			return PairH.Create(timestamp, sampleValue);
		}

		/// <summary>
		/// Maps a type class to the CLR type its samples are parsed as. Pairs such as T_BYTE and
		/// T_USINT share one type. Any other class returns null, which the caller reports as an
		/// invalid type class.
		/// </summary>
		static Type TypeFromTypeClass(TypeClass tc)
		{
			switch (tc)
			{
				case TypeClass.T_BOOL: return typeof(bool);
				case TypeClass.T_BYTE:
				case TypeClass.T_USINT: return typeof(byte);
				case TypeClass.T_SINT: return typeof(sbyte);
				case TypeClass.T_INT: return typeof(short);
				case TypeClass.T_WORD:
				case TypeClass.T_UINT: return typeof(ushort);
				case TypeClass.T_DINT: return typeof(int);
				case TypeClass.T_DWORD:
				case TypeClass.T_UDINT: return typeof(uint);
				case TypeClass.T_LINT: return typeof(long);
				case TypeClass.T_ULINT: return typeof(ulong);
				case TypeClass.T_REAL: return typeof(float);
				case TypeClass.T_LREAL: return typeof(double);
				default: return null;
			}
		}

		/// <summary>
		/// Field counts must match exactly, and each field is trimmed before comparison with the
		/// expected text.
		/// </summary>
		static bool LineEqualsTr(IList<string> line, params string[] values)
		{
			if (line.Count != values.Length) { return false; }
			for (int i = 0; i != line.Count; i++) { if (line[i].Trim() != values[i]) { return false; } }
			return true;
		}

		static uint ReadFlag(CSVParserContext ctx, string stKey, Type enumType)
		{
			uint ret = ReadUInt(ctx, stKey);
			if (ctx.Failed) { return 0; }
			if (!FlagDefined(enumType, ret)) { ctx.Error(string.Format(Strings.CSV_InvalidFlag_3, enumType, stKey, ret)); return 0; }
			return ret;
		}

		/// <summary>
		/// A missing key yields null with no error. A present key that fails the flag check records
		/// an error and returns 0, so callers must test ctx.Failed and not rely on the return
		/// value.
		/// </summary>
		static uint? ReadFlagOpt(CSVParserContext ctx, string stKey, Type enumType)
		{
			uint? value = ReadUIntOpt(ctx, stKey);
			if (value == null || ctx.Failed) { return null; }
			if (!FlagDefined(enumType, value.Value)) { ctx.Error(string.Format(Strings.CSV_InvalidFlag_3, enumType, stKey, value.Value)); return 0; }
			return value;
		}

		/// <summary>
		/// Builds the union of all enum values. The value passes if it has no bits outside that
		/// union, and it may be 0 only when the enum has a zero member. With members {0, 1, 2}, 3
		/// and 0 pass while 4 fails.
		/// </summary>
		static bool FlagDefined(Type enumType, ulong ulVal)
		{
			ulong aggr = 0;
			bool bZero = false;
			foreach (object val in Enum.GetValues(enumType))
			{
				ulong mask = Convert.ToUInt64(val);
				aggr |= mask;
				bZero = bZero || mask == 0;
			}
			return ((ulVal & aggr) == ulVal) && ((bZero || ulVal != 0));
		}

		/// <summary>
		/// NumberStyles.Integer allows surrounding white space and a sign, so " 5 " parses while
		/// "-1" and "1.0" fail. The invariant culture keeps results independent of the user's
		/// locale.
		/// </summary>
		static uint ReadUInt(CSVParserContext ctx, string stKey)
		{
			uint ret = 0;
			string stValue = ReadString(ctx, stKey);
			if (ctx.Failed) { return 0; }
			if (!uint.TryParse(stValue, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out ret)) { ctx.Error(string.Format(Strings.CSV_InvalidUInt_2, stKey, stValue)); return 0; }
			return ret;
		}

		/// <summary>
		/// Returns null without any error when the next line carries another key; that line is left
		/// for the next reader.
		/// </summary>
		static uint? ReadUIntOpt(CSVParserContext ctx, string stKey)
		{
			uint ret = 0;
			string stValue = ReadStringOpt(ctx, stKey);
			if (stValue == null) { return null; }
			if (!uint.TryParse(stValue, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out ret)) { ctx.Error(string.Format(Strings.CSV_InvalidUInt_2, stKey, stValue)); return 0; }
			return ret;
		}

		static ulong? ReadULongOpt(CSVParserContext ctx, string stKey)
		{
			ulong ret = 0;
			string stValue = ReadStringOpt(ctx, stKey);
			if (stValue == null) { return null; }
			if (!ulong.TryParse(stValue, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out ret)) { ctx.Error(string.Format(Strings.CSV_InvalidULong_2, stKey, stValue)); return 0; }
			return ret;
		}

		/// <summary>
		/// The value must start with 0x or 0X, and the rest is parsed as hex: "0x1F" gives 31.
		/// </summary>
		static uint ReadUIntHex(CSVParserContext ctx, string stKey)
		{
			uint ret = 0;
			string stValue = ReadString(ctx, stKey);
			if (ctx.Failed) { return 0; }
			string sTrim = stValue.Trim();
			if (!sTrim.StartsWith("0x") && !sTrim.StartsWith("0X")) { ctx.Error(string.Format(Strings.CSV_InvalidHex_2, stKey, stValue)); return 0; }
			if (!uint.TryParse(sTrim.Substring(2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out ret)) { ctx.Error(string.Format(Strings.CSV_InvalidHex_2, stKey, stValue)); return 0; }
			return ret;
		}

		/// <summary>
		/// Only "0" or "1" are accepted, as false and true; anything else is an error.
		/// </summary>
		static bool ReadBool(CSVParserContext ctx, string stKey)
		{
			uint ret = 0;
			string stValue = ReadString(ctx, stKey);
			if (ctx.Failed) { return false; }
			if (!uint.TryParse(stValue, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out ret) || (ret != 0 && ret != 1)) { ctx.Error(string.Format(Strings.CSV_InvalidBool_2, stKey, stValue)); return false; }
			return ret == 1;
		}

		/// <summary>
		/// Parsed with the invariant culture, so the decimal separator is always '.', and exponents
		/// such as 1e3 are accepted.
		/// </summary>
		static double ReadDouble(CSVParserContext ctx, string stKey)
		{
			double ret = 0;
			string stValue = ReadString(ctx, stKey);
			if (ctx.Failed) { return 0; }
			if (!double.TryParse(stValue, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out ret)) { ctx.Error(string.Format(Strings.CSV_InvalidDouble_2, stKey, stValue)); return 0; }
			return ret;
		}

		/// <summary>
		/// Keys are compared untrimmed here, unlike in ReadString, so a key with leading spaces is
		/// not skipped.
		/// </summary>
		static void SkipKeysStartWith(CSVParserContext ctx, string stPrefix)
		{
			while (!ctx.EOI && ctx.Peek().Type == CSVToken.EType.VAL && ctx.Peek().Value.StartsWith(stPrefix))
			{
				ReadLine(ctx);
			}
		}

		static string ReadComment(CSVParserContext ctx)
		{
			return ReadString(ctx, "Comment");
		}

		/// <summary>
		/// Only peeks. The key is consumed through ReadString, with the same checks, only when it
		/// matches.
		/// </summary>
		static string ReadStringOpt(CSVParserContext ctx, string stKey)
		{
			if (ctx.EOI) { return null; }
			CSVToken tk = ctx.Peek();
			if (tk.Type != CSVToken.EType.VAL || tk.Value.Trim() != stKey) { return null; }
			return ReadString(ctx, stKey);
		}

		/// <summary>
		/// Expects one line of exactly key;value. After the value it consumes one more token, which
		/// must be the line end or end of input: "Name;A" passes, "Name;A;B" fails. The value is
		/// returned untrimmed, so callers trim where needed.
		/// </summary>
		static string ReadString(CSVParserContext ctx, string stKey)
		{
			if (ctx.EOI) { ctx.Error(string.Format(Strings.CSV_UnexpectedEOI_1, stKey)); return null; }
			CSVToken tkKey = ctx.Read();
			if (tkKey.Type != CSVToken.EType.VAL || tkKey.Value.Trim() != stKey) { ctx.Error(string.Format(Strings.CSV_UnexpectedInputExpectedKey_1, stKey)); return null; }

			if (ctx.EOI) { ctx.Error(string.Format(Strings.CSV_UnexpectedEOI_1, stKey)); return null; }
			CSVToken tkVal = ctx.Read();
			if (tkVal.Type != CSVToken.EType.VAL) { ctx.Error(string.Format(Strings.CSV_UnexpectedInputExpectedValue_1, stKey)); return null; }

			if (!ctx.EOI && ctx.Read().Type == CSVToken.EType.VAL) { ctx.Error(string.Format(Strings.CSV_UnexpectedInputExpectedEOL_1, stKey)); return null; }
			return tkVal.Value;
		}

		/// <summary>
		/// Collects fields up to the next EOL or EOI token and consumes that token as well. It
		/// never records an error; callers check the field count.
		/// </summary>
		static IList<string> ReadLine(CSVParserContext ctx)
		{
			List<string> line = new List<string>();
			while (!ctx.EOI && ctx.Peek().Type == CSVToken.EType.VAL)
			{
				line.Add(ctx.Read().Value);
			}
			if (!ctx.EOI) { ctx.Read(); }
			return line;
		}

		/// <summary>
		/// Type identifiers passed to ConfH.CreateInst by the factory methods below.
		/// </summary>
		static readonly Guid TRACE_SETTINGS_GUID = new Guid("{8AAAEE37-D2E1-4e99-B58F-ACD4F8BF698F}");
		static readonly Guid TRACE_RECORD_GUID = new Guid("{988743CB-81F4-49a7-8A04-2490E2AB1C5E}");
		static readonly Guid TRACE_VARIABLE_GUID = new Guid("{B6A18D24-A045-4a81-A2AC-7044C6F553C0}");
		static readonly Guid TRACE_MGR_INFO_GUID = new Guid("{D76BB3DD-C9FD-4ad7-9F75-9D9AC6387A89}");

		static ITraceSettings CreateTraceSettings() { return CreateInst<ITraceSettings>(TRACE_SETTINGS_GUID); }
		static ITraceRecord2 CreateTraceRecord() { return CreateInst<ITraceRecord2>(TRACE_RECORD_GUID); }
		static ITraceMgrInfo CreateTraceMgrInfo() { return CreateInst<ITraceMgrInfo>(TRACE_MGR_INFO_GUID); }
		static ITraceVariable2 CreateTraceVariable() { return CreateInst<ITraceVariable2>(TRACE_VARIABLE_GUID); }

		static T CreateInst<T>(Guid gdType) { return ConfH.CreateInst<T>(gdType); }
	}


	/// <summary>
	/// Wraps the token stream with one token of lookahead, a line counter for messages and the
	/// latest error message.
	/// </summary>
	internal class CSVParserContext
	{
		IEnumerator<CSVToken> m_e;
		List<CSVToken> m_peekFifo;
		string m_stErrorMsg;
		int m_iLine;
		public CSVParserContext(IEnumerable<CSVToken> e)
		{
			m_e = e.GetEnumerator();
			m_peekFifo = new List<CSVToken>();
			m_stErrorMsg = null;
			m_iLine = 0;
			// Fills the lookahead at once, so Peek works before the first Read.
			Advance();
		}
		void Advance()
		{
			if (m_e.MoveNext()) { m_peekFifo.Add(m_e.Current); }
		}
		/// <summary>
		/// CSVReader ends with an explicit EOI token, so this becomes true only after that token
		/// has itself been read.
		/// </summary>
		public bool EOI
		{
			get { return m_peekFifo.Count == 0; }
		}
		public CSVToken Read()
		{
			CSVToken tk = Peek();
			// Counting EOL tokens as they are consumed gives the zero-based line of the next
			// token.
			if (tk.Type == CSVToken.EType.EOL) { m_iLine++; }
			m_peekFifo.RemoveAt(0);
			Advance();
			return tk;
		}
		public CSVToken Peek()
		{
			// Callers test EOI first; peeking past the end throws.
			if (EOI) { throw new InvalidOperationException(); }
			return m_peekFifo[0];
		}
		public bool Failed
		{
			get { return m_stErrorMsg != null; }
		}
		/// <summary>
		/// A null message is ignored, and a later call replaces an earlier message. The line number
		/// is shown one-based.
		/// </summary>
		public void Error(string stErrorMsg)
		{
			if (stErrorMsg != null) { m_stErrorMsg = string.Format(Strings.CSV_ErrorMsg_2, m_iLine + 1, stErrorMsg); }
		}
		public string ErrorMsg
		{
			get { return m_stErrorMsg; }
		}
	}
	/// <summary>
	/// Presents a StreamReader as a char sequence and owns that reader, which Dispose closes.
	/// </summary>
	internal class EnumFromStream : IEnumerable<char>, IDisposable
	{
		System.IO.StreamReader m_sr = null;
		public EnumFromStream(System.IO.StreamReader sr)
		{
			if (sr == null) { throw new ArgumentNullException("EnumFromStreamTextReader"); }
			m_sr = sr;
		}
		public void Dispose()
		{
			m_sr.Dispose();
		}
		public IEnumerator<char> GetEnumerator()
		{
			// A second enumeration rewinds a seekable stream and discards buffered text so that
			// reading restarts from the start. A non-seekable stream that has already been read
			// cannot be enumerated again.
			if (m_sr.BaseStream.Position != 0)
			{
				if (m_sr.BaseStream.CanSeek) { m_sr.BaseStream.Position = 0; m_sr.DiscardBufferedData(); }
				else { throw new InvalidOperationException("The stream cannot be reset"); }
			}
			// Reads one decoded char at a time until Read returns -1 at the end of the stream.
			int ic = m_sr.Read();
			while (ic != -1)
			{
				yield return (char)ic;
				ic = m_sr.Read();
			}
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator(); 
		}
	}
}
