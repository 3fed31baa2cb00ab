using System;
using System.Globalization;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	/// <summary>
	/// Reads and writes the parameters of a parameter set as numbers, booleans and texts. The
	/// values are IEC literals (1000, 16#3E8, TRUE). A Get of a missing parameter throws, a GetDef
	/// returns the default instead.
	/// </summary>
	public class ParamAccessor
	{
		private readonly IParameterSet m_ps;

		public ParamAccessor(IParameterSet ps)
		{
			m_ps = ps;
		}

		public bool Contains(long lParameterId)
		{
			return m_ps.GetParameter(lParameterId) != null;
		}

		private IParameter Get(long lParameterId)
		{
			IParameter par = m_ps.GetParameter(lParameterId);
			if (par == null)
				throw new ArgumentException("The parameter " + lParameterId + " does not exist.");
			return par;
		}

		public string GetText(long lParameterId)
		{
			return Get(lParameterId).Value;
		}

		public string GetTextDef(long lParameterId, string stDefault)
		{
			return Contains(lParameterId) ? GetText(lParameterId) : stDefault;
		}

		public long GetLong(long lParameterId)
		{
			return ToLong(GetText(lParameterId));
		}

		public long GetLongDef(long lParameterId, long lDefault)
		{
			return Contains(lParameterId) ? GetLong(lParameterId) : lDefault;
		}

		public bool GetBoolDef(long lParameterId, bool bDefault)
		{
			return Contains(lParameterId) ? ToBool(GetText(lParameterId)) : bDefault;
		}

		public void SetText(long lParameterId, string stValue)
		{
			Get(lParameterId).Value = stValue;
		}

		public void SetLong(long lParameterId, long lValue)
		{
			SetText(lParameterId, FromLong(lValue));
		}

		public void SetBool(long lParameterId, bool bValue)
		{
			SetText(lParameterId, bValue ? "TRUE" : "FALSE");
		}

		/// <summary>
		/// The value of an IEC integer literal; a text that is none throws a FormatException.
		/// </summary>
		public static long ToLong(string stValue)
		{
			object oValue = null;
			TypeClass typeClass = TypeClass.None;
			SystemInstances.LanguageModelMgr.GetConverterFromIEC().GetInteger(stValue.Trim(), ref oValue, ref typeClass);
			return Convert.ToInt64(oValue, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// TRUE and FALSE in any case; a number is true when it is not 0.
		/// </summary>
		public static bool ToBool(string stValue)
		{
			string st = (stValue ?? "").Trim();
			if (string.Equals(st, "TRUE", StringComparison.OrdinalIgnoreCase))
				return true;
			if (string.Equals(st, "FALSE", StringComparison.OrdinalIgnoreCase))
				return false;
			return ToLong(st) != 0;
		}

		public static string FromLong(long lValue)
		{
			return lValue.ToString(CultureInfo.InvariantCulture);
		}
	}
}
