/*
 * Builds a trace record's configuration as key/value text and appends it to a caller's
 * StringBuilder, one "key; value" line per setting, each ended by CRLF. SaveSymbolicConfig writes,
 * in order, the header keys, the trigger block, the condition block, the packet settings, and then
 * one block per signal. Variable types are resolved through the supplied DetermineTypeT delegate.
 * A failed lookup does not stop the output; its message is added to a shared error builder, which
 * becomes the return value. All numbers are formatted with the invariant culture.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Write the trace configuration in symbolic standard format
	/// </summary>
	internal static class WriteCSV
	{

		/// <summary>
		/// Write the complete trace recording in symbolic standard format to <see cref="StringBuilder" />
		/// </summary>
		/// <param name="sb">stream to write to</param>
		/// <param name="stApplicationName">application name</param>
		/// <param name="stPacketName">packet name</param>
		/// <param name="tr">trace</param>
		/// <param name="detType">function to determine variable type</param>
		/// <returns>non-empty string containing error message; empty string on success</returns>
		static public string SaveSymbolicConfig(StringBuilder sb,
			string stApplicationName, string stPacketName,
			TraceRec tr, DetermineTypeT detType)
		{
			// Gathers one formatted message per failed variable lookup, so an empty result means
			// every lookup succeeded.
			StringBuilder sbError = new StringBuilder();
			WriteLine(sb, "[key]", "[value]");
			WriteLine(sb, "Version", "0x03050000");
			WriteLine(sb, "Name", stPacketName);
			WriteLine(sb, "ApplicationName", stApplicationName);
			WriteLine(sb, "ApplicationDataGuid", Guid.Empty.ToString("D", NumberFormatInfo.InvariantInfo));
			WriteLine(sb, "IecTaskName", tr.TaskName);
			ITraceMgrPacket3 tmp = tr.Record;
			WriteLine(sb, "Comment", tmp.stComment);

			WriteTrigger(sb, tr, detType, sbError);

			WriteCondition(sb, tr, detType, sbError);

			WriteLine(sb, "EveryNCycles", UintToDecStr(tmp.uiEveryNCycles));
			WriteLine(sb, "BufferEntries", UintToDecStr(tmp.uiBufferEntries));
			WriteLine(sb, "Flags", UintToDecStr((uint)Helper.GetPacketFlags(tr)));

			// Signals are numbered from 0 in enumeration order, and the number becomes their key
			// prefix; for example, the third signal writes "2.Variable".
			UInt32 i = 0;
			foreach (TraceSignal ts in tr.Signals)
			{
				WriteSignal(sb, i, ts, detType, sbError);
				i++;
			}

			return sbError.ToString();
		}

		static private void WriteSignal(StringBuilder sb, UInt32 uidx, TraceSignal ts,
			DetermineTypeT detType, StringBuilder sbError)
		{
			string stPrefix = UintToDecStr(uidx);
			WriteLine(sb, stPrefix + ".Variable", ts.VariableName);

			// The variable prefix and the address prefix differ here, giving keys such as
			// "0.Address.AddrFlags" next to "0.Class" and "0.Size".
			string stError = WriteVariable(sb, stPrefix, stPrefix + ".Address", ts.VariableName, detType);
			if (stError != "")
			{
				sbError.AppendFormat(Strings.Err_In_Trace_Var_1, stError);
			}

			// An unchecked cast keeps the bit pattern of a signed value rather than throwing; for
			// example, -1 is written as 4294967295.
			WriteLine(sb, stPrefix + ".GraphColor", (unchecked((uint)ts.nGraphColor)));
			WriteLine(sb, stPrefix + ".GraphType", (unchecked((uint)ts.nGraphType)));
			WriteLine(sb, stPrefix + ".MinWarningColor", (unchecked((uint)ts.nMinColor)));
			WriteLine(sb, stPrefix + ".MaxWarningColor", (unchecked((uint)ts.nMaxColor)));
			WriteLine(sb, stPrefix + ".CriticalLowerLimit", FloatToDecStr(ts.fMinWarningArea));
			WriteLine(sb, stPrefix + ".CriticalUpperLimit", FloatToDecStr(ts.fMaxWarningArea));
			WriteLine(sb, stPrefix + ".ActivateMinWarning", BoolTo10(ts.bActivateMinWarning));
			WriteLine(sb, stPrefix + ".ActivateMaxWarning", BoolTo10(ts.bActivateMaxWarning));

			WriteLine(sb, stPrefix + ".YAxis", "0");
			WriteLine(sb, stPrefix + ".Data", "");
		}

		static private void WriteTrigger(StringBuilder sb, TraceRec tr, DetermineTypeT detType, StringBuilder sbError)
		{
			ITraceMgrPacket3 tmp = tr.Record;
			TriggerFlags grfTrigger = Helper.GetTriggerFlags(tr);
			WriteLine(sb, "Trigger.Flags", (uint)grfTrigger);
			// Only bit 0 of the trigger flags decides whether the trigger detail keys follow;
			// otherwise only Trigger.Flags is written.
			if (((uint)grfTrigger & 1u) != 0) // edge trigger bit
			{
				WriteLine(sb, "Trigger.Edge", (uint)tr.TriggerEdge);
				WriteLine(sb, "Trigger.Position", (uint)0);
				WriteLine(sb, "Trigger.UpdatesAfterTrigger", tmp.uiPostTriggerSamples);
				WriteLine(sb, "Trigger.Variable.Name", tr.TriggerVariable);

				// The same prefix is used for both, so the keys become Trigger.Variable.AddrFlags,
				// Trigger.Variable.Class and Trigger.Variable.Size.
				string stError = WriteVariable(sb, "Trigger.Variable", "Trigger.Variable", tr.TriggerVariable, detType);
				if (stError != "")
				{
					sbError.AppendFormat(Strings.Err_In_Trigger_Var_1, stError);
				}

				WriteLine(sb, "Trigger.Level", tr.TriggerLevel);
			}
		}

		static private void WriteCondition(StringBuilder sb, TraceRec tr, DetermineTypeT detType, StringBuilder sbError)
		{
			WriteLine(sb, "Condition.Name", tr.Condition);

			string stError = WriteVariable(sb, "Condition", "Condition", tr.Condition, detType);
			if (stError != "")
			{
				sbError.AppendFormat(Strings.Err_In_Condition_Var_1, stError);
			}
		}

		static private string WriteVariable(StringBuilder sb, string stVarPrefix, string stAddrPrefix, string stName, 
			DetermineTypeT detType)
		{
			// A blank or whitespace-only name writes zeroed flags, class and size, and counts as
			// success. The name must not be null, because Trim is called on it.
			if (stName.Trim() == "")
			{
				WriteLine(sb, stAddrPrefix + ".AddrFlags", "0x00000000");
				WriteLine(sb, stVarPrefix + ".Class", (uint)(0));
				WriteLine(sb, stVarPrefix + ".Size", (uint)0);
				return "";
			}

			// AddrFlags is written before the type lookup, so when the lookup fails the address
			// line is present but the Class and Size lines are left out.
			WriteSymbolicAddress(sb, stAddrPrefix);

			// The delegate reports failure by returning a null type, with the error text in the
			// second element.
			PELTELOR.ElreVia.Utilities.Pair<PELTELOR.ElreVia.Core.LanguageModel.IType, string> pr = detType(stName);
			if (pr.first == null)
			{
				return pr.second;  // error
			}

			WriteLine(sb, stVarPrefix + ".Class", (uint)pr.first.Class);
			WriteLine(sb, stVarPrefix + ".Size", Helper.GetTypeSize(pr.first));
			return ""; // success
		}

		static private void WriteSymbolicAddress(StringBuilder sb, string stPrefix)
		{
			WriteLine(sb, stPrefix + ".AddrFlags", "0x00000101");
		}

		static private string UintToDecStr(UInt32 ui)
		{
			return ui.ToString(NumberFormatInfo.InvariantInfo);
		}

		static private string FloatToDecStr(float f)
		{
			// The "R" format produces text that parses back to the same float value.
			return f.ToString("R", NumberFormatInfo.InvariantInfo);
		}

		static private string BoolTo10(bool b)
		{
			return (b) ? "1" : "0";
		}

		static private void WriteLine(StringBuilder sb, string stKey, UInt32 uiValue)
		{
			WriteLine(sb, stKey, UintToDecStr(uiValue));
		}

		static private void WriteLine(StringBuilder sb, string stKey, string stValue)
		{
			// Key and value are appended verbatim, with no quoting or escaping.
			sb.AppendFormat("{0}; {1}\r\n", stKey, stValue);
		}
	}
}
