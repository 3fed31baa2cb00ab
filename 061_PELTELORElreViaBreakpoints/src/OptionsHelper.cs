using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Components;
using System.Collections;

namespace PELTELOR.ElreVia.Breakpoints
{
	abstract class OptionsHelper
	{
		#region constants
		static readonly string BREAKPOINT_LIST = "BreakpointList";
		static readonly string SUB_KEY = "{4F76D0CF-5F2B-4f90-B443-B3FED105365A}";
		#endregion

		#region overrides

		/// <summary>
		/// Gets the path key that contains all our settings.
		/// </summary>
		static IOptionKey OptionKey
		{
			get
			{
				// The settings live under the current user's root. The sub key is created or
				// opened on every access.
				IOptionKey optionKeyProject = SystemInstances.OptionStorage.GetRootKey(OptionRoot.CurrentUser);
				return optionKeyProject.CreateSubKey(SUB_KEY);
			}
		}

		/// <summary>
		/// Gets or sets the list of breakpoints to store (and retrieve)
		/// </summary>
		public static ArrayList BreakpointList
		{
			get
			{
				// A missing value, or one that is not an ArrayList, yields a fresh empty list that
				// is not stored until assigned.
				if (OptionKey.HasValue(BREAKPOINT_LIST, typeof(ArrayList)))
				{
					return (ArrayList)OptionKey[BREAKPOINT_LIST];
				}
				return new ArrayList();
			}
			set
			{
				// Assigning replaces the whole stored list.
				OptionKey[BREAKPOINT_LIST] = value;
			}
		}
		#endregion

	}
}
