/*
 * Persists the GUID of the chosen object factory in the user option root under a fixed subkey,
 * returning Guid.Empty when no Guid value is stored.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.ObjectCommands
{
	internal abstract class OptionsHelper
	{
		private static readonly string SELECTED_OBJECT_FACTORY = "SelectedObjectFactory";

		public static Guid SelectedObjectFactory
		{
			get
			{
				if (OptionKey.HasValue(SELECTED_OBJECT_FACTORY, typeof(Guid)))
				{
					return (Guid)OptionKey[SELECTED_OBJECT_FACTORY];
				} 
				else
				{
					return Guid.Empty;
				}
			}
			set
			{
				OptionKey["SelectedObjectFactory"] = value;
			}
		}

		/// <summary>
		/// The subkey is requested anew through CreateSubKey on every read and write.
		/// </summary>
		private static IOptionKey OptionKey
		{
			get
			{
				IOptionKey rootKey = SystemInstances.OptionStorage.GetRootKey(OptionRoot.User);
				return rootKey.CreateSubKey(SUB_KEY);
			}
		}

		private static readonly string SUB_KEY = "{B5D3A6E1-A7D6-44a0-8217-13E2C236B3B3}";
	}
}
