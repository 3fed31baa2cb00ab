/*
 * Reads and writes the communication editor's saved settings through the engine's option storage,
 * each under a fixed value name. Most values live under one sub key of the user root, tickets
 * under the same sub key of the machine root, and the classic page flag under a second user sub
 * key. Each getter checks for a value of the expected type and otherwise returns a default.
 * Reading UseClassicComPage can set IsFirstTime, so that flag only means something after that
 * read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using System.ComponentModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	abstract class OptionsHelper
	{
		private static readonly string RESOURCE_EDITOR_SIZE = "ResourceEditorSize";
		private static readonly string RESOURCE_EDITOR_ACTIVE_TAB = "ResourceEditorActiveTab";
		private static readonly string GATEWAY_SIZE = "GatewaySize";
		private static readonly string LAST_ACTIVE_DEVICE_NAME = "LastActiveDeviceName";
		private static readonly string LAST_ACTIVE_DEVICE_ADDRESS = "LastActiveDeviceAddress";
		private static readonly string COMMUNICATION_FAVORITES = "CommunicationFavorites";
		private static readonly string FILTER_BY_TARGET_ID = "FilterByTargetID";
		private static readonly string TICKET_STORAGE = "TicketStorage";
		private static readonly string SUB_KEY = "{7317CCB9-0F5F-4100-A108-9C6B2BE560B4}";
		/// <summary>
		/// Created in the static constructor; turns a Size into an invariant string and back, so
		/// stored sizes don't depend on the current culture.
		/// </summary>
		private static readonly TypeConverter SIZE_CONVERTER;
		
		private static readonly string SUB_KEY_DEVICE_EDITOR = "{5F370A46-A40D-41dd-9B9E-8094E2158F4C}";
		private static readonly string USE_CLASSIC_COM_PAGE = "UseClassicComPageMode";
		/// <summary>
		/// Set to true by the UseClassicComPage getter when neither a stored nor an OEM value is
		/// found; only the IsFirstTime setter turns it back to false.
		/// </summary>
		private static bool _bIsFirstTime = false;
		
		
		/// <summary>Gets the name of the last active device</summary>
		public static string LastActiveDeviceName
		{
			get
			{
				if (OptionKeyUser.HasValue(LAST_ACTIVE_DEVICE_NAME, typeof(string)))
					return (string) OptionKeyUser[LAST_ACTIVE_DEVICE_NAME];
				
				return string.Empty;
			}
			set{ OptionKeyUser[LAST_ACTIVE_DEVICE_NAME] = value; }
		}
		
		/// <summary>Gets the address of the last active device</summary>
		public static string LastActiveDeviceAddress
		{
			get
			{
				if (OptionKeyUser.HasValue(LAST_ACTIVE_DEVICE_ADDRESS, typeof(string)))
					return (string) OptionKeyUser[LAST_ACTIVE_DEVICE_ADDRESS];
				
				return string.Empty;
			}
			set{ OptionKeyUser[LAST_ACTIVE_DEVICE_ADDRESS] = value; }
		}
		
		static OptionsHelper()
		{
			// Runs before any static member is used, so the size properties can rely on the
			// converter being ready.
			SIZE_CONVERTER = TypeDescriptor.GetConverter(typeof(Size));
		}
		
		public static Size ResourceEditorSize
		{
			get
			{
				// The size is stored as a string; with no stored string the result is Size.Empty,
				// a size of 0 by 0.
				if (OptionKeyUser.HasValue(RESOURCE_EDITOR_SIZE, typeof(string)))
					return (Size) SIZE_CONVERTER.ConvertFromInvariantString((string) OptionKeyUser[RESOURCE_EDITOR_SIZE]);
				return Size.Empty;
			}
			set{ OptionKeyUser[RESOURCE_EDITOR_SIZE] = SIZE_CONVERTER.ConvertToInvariantString(value); }
		}
		
		public static int ResourceEditorActiveTab
		{
			get
			{
				if (OptionKeyUser.HasValue(RESOURCE_EDITOR_ACTIVE_TAB, typeof(int)))
					return (int) OptionKeyUser[RESOURCE_EDITOR_ACTIVE_TAB];
				
				return 0;
			}
			set{ OptionKeyUser[RESOURCE_EDITOR_ACTIVE_TAB] = value; }
		}
		
		public static bool FilterByTargetID
		{
			get
			{
				if (OptionKeyUser.HasValue(FILTER_BY_TARGET_ID, typeof(bool)))
					return (bool) OptionKeyUser[FILTER_BY_TARGET_ID];
				
				// With no stored flag, filtering by target ID is on by default.
				return true;
			}
			set{ OptionKeyUser[FILTER_BY_TARGET_ID] = value; }
		}
		
		public static Size GatewaySize
		{
			get
			{
				if (OptionKeyUser.HasValue(GATEWAY_SIZE, typeof(string)))
					return (Size) SIZE_CONVERTER.ConvertFromInvariantString((string) OptionKeyUser[GATEWAY_SIZE]);
				return Size.Empty;
			}
			set{ OptionKeyUser[GATEWAY_SIZE] = SIZE_CONVERTER.ConvertToInvariantString(value); }
		}
		
		public static IList<ISingleLicenseStoreTicket> TicketStorage
		{
			get
			{
				// Tickets are kept under the machine root rather than the user root, as an
				// ArrayList of ticket objects.
				if (OptionKeyMachine.HasValue(TICKET_STORAGE, typeof(ArrayList)))
					return ((ArrayList) OptionKeyMachine[TICKET_STORAGE]).ToList<ISingleLicenseStoreTicket>();

				// The fallback list is new and not stored, so adding to it saves nothing until it
				// is assigned back through the setter.
				return new LList<ISingleLicenseStoreTicket>();
			}
			set{
				// Assigning null is ignored and leaves any stored tickets in place; otherwise the
				// tickets are copied into a fresh ArrayList that replaces the stored one.
				if (value != null)
				{
					ArrayList list = new ArrayList();
					foreach (ISingleLicenseStoreTicket ticket in value)
					{
						list.Add(ticket);
					}
					OptionKeyMachine[TICKET_STORAGE] = list;
				}
			}
		}
		
		static IOptionKey OptionKeyUser
		{
			// Fetched anew from option storage on every access rather than cached.
			get{ return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY); }
		}
		static IOptionKey OptionKeyMachine
		{
			get{ return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Machine).CreateSubKey(SUB_KEY); }
		}
		
		public static string CommunicationFavorites
		{
			get
			{
				if (OptionKeyUser.HasValue(COMMUNICATION_FAVORITES, typeof(string)))
					return (string) OptionKeyUser[COMMUNICATION_FAVORITES];
				
				return string.Empty;
			}
			set{ OptionKeyUser[COMMUNICATION_FAVORITES] = value; }
		}
		
		/// <summary>
		/// Gets if this page mode is used first time (no saved settings on this machine)
		/// </summary>
		internal static bool IsFirstTime
		{
			get { return _bIsFirstTime;}
			set { _bIsFirstTime = value;}
		}
		
		public static bool UseClassicComPage
		{
			get
			{
				// A value the user saved wins over the OEM customization.
				if (OptionKeyDeviceEditor.HasValue(USE_CLASSIC_COM_PAGE, typeof(bool)))
					return (bool)OptionKeyDeviceEditor[USE_CLASSIC_COM_PAGE];

				bool bUseClassicComPage = false;
				object oValue;
				// An OEM value that is missing, null or not a bool falls back to false and marks
				// this as the first time.
				if (IsOemValueAvailable("DeviceEditor", "UseClassicComPage", out oValue) && oValue is bool)
					bUseClassicComPage = (bool)oValue;
				else
					_bIsFirstTime = true;
				
				return bUseClassicComPage;
			}
			set{ OptionKeyDeviceEditor[USE_CLASSIC_COM_PAGE] = value; }
		}
		
		static IOptionKey OptionKeyDeviceEditor
		{
			get{ return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY_DEVICE_EDITOR); }
		}

		static bool IsOemValueAvailable(string stSection, string stKey, out object value)
		{
			value = null;
			// OEM customization is only reachable when the engine implements IEngine3; otherwise
			// nothing is available and value stays null.
			if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue(stSection, stKey))
			{
				value =((IEngine3)SystemInstances.Engine).OEMCustomization.GetValue(stSection, stKey);
				// A section and key that exist but hold null still count as unavailable.
				return value != null;
			}
			return false;
		}
	}
}
