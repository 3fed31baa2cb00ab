using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// The SFC editor's layout options (sizes of steps, actions, qualifiers and properties in grid units, the step
	/// time shown online) and which element properties are shown in the chart, by element class and
	/// attribute.
	/// </summary>
	internal static class OptionsHelper
	{
		public static readonly string SUB_KEY = "{A5B6F1B0-2F9C-4F65-8C7E-3D0E5C9B7A11}";

		private static readonly string STEP_WIDTH = "StepWidth";
		private static readonly string STEP_HEIGHT = "StepHeight";
		private static readonly string ACTION_WIDTH = "ActionWidth";
		private static readonly string QUALIFIER_WIDTH = "QualifierWidth";
		private static readonly string PROPERTY_WIDTH = "PropertyWidth";
		private static readonly string SHOW_ONLINE_STEP_TIME = "ShowOnlineStepTime";

		private static IOptionKey OptionKey
		{
			get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY); }
		}

		private static int GetInt(string stName, int nDefault)
		{
			IOptionKey key = OptionKey;
			return key.HasValue(stName, typeof(int)) && key[stName] != null ? (int)key[stName] : nDefault;
		}

		private static bool GetBool(string stName, bool bDefault)
		{
			IOptionKey key = OptionKey;
			return key.HasValue(stName, typeof(bool)) && key[stName] != null ? (bool)key[stName] : bDefault;
		}

		public static int StepWidth
		{
			get { return GetInt(STEP_WIDTH, 6); }
			set { OptionKey[STEP_WIDTH] = value; }
		}

		public static int StepHeight
		{
			get { return GetInt(STEP_HEIGHT, 1); }
			set { OptionKey[STEP_HEIGHT] = value; }
		}

		public static int ActionWidth
		{
			get { return GetInt(ACTION_WIDTH, 10); }
			set { OptionKey[ACTION_WIDTH] = value; }
		}

		public static int QualifierWidth
		{
			get { return GetInt(QUALIFIER_WIDTH, 2); }
			set { OptionKey[QUALIFIER_WIDTH] = value; }
		}

		public static int PropertyWidth
		{
			get { return GetInt(PROPERTY_WIDTH, 6); }
			set { OptionKey[PROPERTY_WIDTH] = value; }
		}

		public static bool ShowOnlineStepTime
		{
			get { return GetBool(SHOW_ONLINE_STEP_TIME, true); }
			set { OptionKey[SHOW_ONLINE_STEP_TIME] = value; }
		}

		private static string ShowPropertyKey(string stClass, Guid attributeGuid, string stWhat)
		{
			return "Show" + stWhat + "." + stClass + "." + attributeGuid.ToString("B");
		}

		/// <summary>
		/// Whether the chart shows the name of the attribute next to elements of the class; off
		/// unless set.
		/// </summary>
		public static bool GetShowPropertyName(string stClass, Guid attributeGuid)
		{
			return GetBool(ShowPropertyKey(stClass, attributeGuid, "Name"), false);
		}

		public static void SetShowPropertyName(string stClass, Guid attributeGuid, bool bShow)
		{
			OptionKey[ShowPropertyKey(stClass, attributeGuid, "Name")] = bShow;
		}

		/// <summary>
		/// Whether the chart shows the value of the attribute next to elements of the class; off
		/// unless set.
		/// </summary>
		public static bool GetShowPropertyValue(string stClass, Guid attributeGuid)
		{
			return GetBool(ShowPropertyKey(stClass, attributeGuid, "Value"), false);
		}

		public static void SetShowPropertyValue(string stClass, Guid attributeGuid, bool bShow)
		{
			OptionKey[ShowPropertyKey(stClass, attributeGuid, "Value")] = bShow;
		}
	}
}
