using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// The smart coding options (the ones the IEC text editor reads): automatic declaration and
	/// IntelliSense, both on unless set off.
	/// </summary>
	internal static class SmartCodingOptionsHelper
	{
		private static readonly string SUB_KEY = "{24F0D403-55B9-41af-A07F-8C46BDAEEF8E}";

		private static bool GetBool(string stName)
		{
			IOptionKey key = SystemInstances.OptionStorage.GetRootKey(OptionRoot.Machine).CreateSubKey(SUB_KEY);
			return !key.HasValue(stName, typeof(bool)) || (bool)key[stName];
		}

		public static bool EnableAutoDeclare
		{
			get { return GetBool("EnableAutoDeclare"); }
		}

		public static bool EnableIntelliSense
		{
			get { return GetBool("EnableIntelliSense"); }
		}
	}
}
