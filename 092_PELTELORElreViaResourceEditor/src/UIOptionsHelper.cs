/*
 * Persists the resource editor and gateway window sizes plus the active tab in the user option
 * store under a fixed subkey. Sizes are stored as invariant-culture strings through the Size type
 * converter, and the tab as an int. Each getter returns Size.Empty or 0 when the value is missing
 * or of another type.
 */
using System.ComponentModel;
using System.Drawing;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.ResourceEditor
{
	internal abstract class UIOptionsHelper
	{
		#region public static members (properties)
		
		public static Size ResourceEditorSize
		{
			get
			{
				// Converting with the invariant culture in both directions makes a saved size read
				// back the same under any user locale.
				if(OptionKey.HasValue(RESOURCE_EDITOR_SIZE, typeof(string)))
					return (Size) SIZE_CONVERTER.ConvertFromInvariantString((string) OptionKey[RESOURCE_EDITOR_SIZE]);

				return Size.Empty;
			}
			set
			{
				OptionKey[RESOURCE_EDITOR_SIZE] = SIZE_CONVERTER.ConvertToInvariantString(value);
			}
		}

		public static int ResourceEditorActiveTab
		{
			get
			{
				if(OptionKey.HasValue(RESOURCE_EDITOR_ACTIVE_TAB, typeof(int)))
					return (int) OptionKey[RESOURCE_EDITOR_ACTIVE_TAB];

				return 0;
			}
			set
			{
				OptionKey[RESOURCE_EDITOR_ACTIVE_TAB] = value;
			}
		}

		public static Size GatewaySize
		{
			get
			{
				if(OptionKey.HasValue(GATEWAY_SIZE, typeof(string)))
					return (Size) SIZE_CONVERTER.ConvertFromInvariantString((string) OptionKey[GATEWAY_SIZE]);

				return Size.Empty;
			}
			set
			{
				OptionKey[GATEWAY_SIZE] = SIZE_CONVERTER.ConvertToInvariantString(value);
			}
		}
		
		#endregion

		#region private static members
		private static readonly string RESOURCE_EDITOR_SIZE  = "ResourceEditorSize";
		private static readonly string RESOURCE_EDITOR_ACTIVE_TAB  = "ResourceEditorActiveTab";
		private static readonly string GATEWAY_SIZE = "GatewaySize";			
		#endregion
		#region private properties
		private static readonly string SUB_KEY = "{7317CCB9-0F5F-4100-A108-9C6B2BE560B4}";
		private static readonly TypeConverter SIZE_CONVERTER = TypeDescriptor.GetConverter(typeof(Size));
		
		#endregion
        private static IOptionKey OptionKey
		{
			get
			{
				// Each access opens the subkey on the user root again through CreateSubKey.
				return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY);
			}
		}
	
	}
}
