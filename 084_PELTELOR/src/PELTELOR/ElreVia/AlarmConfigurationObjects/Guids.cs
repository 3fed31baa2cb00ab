using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	/// <summary>
	/// GUIDs used in this project.
	/// </summary>
	internal abstract class Guids
	{	
		/// <summary>
		/// The GUID of the template that can be used to add a alarm config object to a project
		/// </summary>
		internal static readonly Guid ALARM_CLASS_OBJECT = new Guid("{B8B46F61-C7C1-4259-87E4-26FE674798F9}");
		/// <summary>
		/// The GUID of the template that can be used to add a alarm storage object to a project
		/// </summary>
		internal static readonly Guid ALARM_STORAGE_OBJECT = new Guid("{5BD56248-46FC-4108-BE33-ED01AD87D070}");
		/// <summary>
		/// Alarm class namespace GUID 
		/// </summary>
		internal static readonly Guid ALARM_CLASS_NAMESPACE = new Guid("{94A1CDAE-2696-4443-BFBA-F6ACACDE92C5}");
		/// <summary>
		/// Alarm class template namespace GUID 
		/// </summary>
		internal static readonly Guid ALARM_CLASS_TEMPLATE_NAMESPACE = new Guid("{5BB76618-5DA7-468C-8432-218C3C2DA1DB}");
		/// <summary>
		/// Alarm group namespace GUID 
		/// </summary>
		internal static readonly Guid ALARM_GROUP_NAMESPACE = new Guid("{D7F75B36-A2B7-4730-9997-1B64BF5646C4}");
		/// <summary>
		/// Alarm storage  namespace GUID 
		/// </summary>
		internal static readonly Guid ALARM_STORAGE_NAMESPACE = new Guid("{B3EA7B65-4401-4663-BA9E-5A5E87CF9FAB}");
		/// <summary>
		/// Alarm storage template namespace GUID 
		/// </summary>
		internal static readonly Guid ALARM_STORAGE_TEMPLATE_NAMESPACE = new Guid("{3B5E9C6C-5718-453A-89B3-31BC7B689F66}");
		/// <summary>
		/// GUID of the Folder object. To be used with IBoundIconHost.BindIcon.
		/// </summary>
		internal static readonly Guid FOLDER_OBJECT = new Guid("{738BEA1E-99BB-4f04-90BB-A7A567E74E3A}");

		/// <summary>
		/// Guid of the alarm column lookup table to be used together with the plc datamodel system
		/// </summary>
		internal static readonly Guid ALARM_COLUMN_LOOKUP = new Guid("{FDCE1223-B984-4551-AD46-105D30116832}");
		/// <summary>
		/// Guid of the alarm notification action column lookup table to be used together with the plc datamodel system
		/// </summary>
		internal static readonly Guid ALARM_NOTIFICATION_ACTION_COLUMN_LOOKUP = new Guid("{E7BE8F18-120D-4370-A6EA-F8D10E8AA4A3}");
		/// <summary>
		/// Guid of the display options column lookup table to be used together with the plc datamodel system
		/// </summary>
		internal static readonly Guid DISPLAY_OPTIONS_COLUMN_LOOKUP = new Guid("{78FEDBF2-B42F-4351-BB23-FA13E6FDB3A5}");
		/// <summary>
		/// Guid of the additional parameter structure column lookup table to be used together with the plc datamodel system
		/// </summary>
		internal static readonly Guid ADDITIONAL_PARAMETER_STRUCTURE_COLUMN_LOOKUP = new Guid("{9E4E9614-3019-4322-9C49-B4678825303B}");

		/// <summary>
		/// Guid of the TaskConfigUtilities object to be used with the object pool object mapping
		/// </summary>
		internal static readonly Guid TASK_CONFIG_UTILITIES = new Guid("{2E14C805-0529-4776-A96F-EC7446113CB4}");
		/// <summary>
		/// Guid of the ObjectManagerUtilities object to be used with the object pool object mapping
		/// </summary>
		internal static readonly Guid OBJECT_MANAGER_UTILITIES = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");

		/// <summary>
		/// Guid of the alarm table complex element delegate to be used with the context object mapping
		/// </summary>
		internal static readonly Guid ALARMTABLE_COMPLEX_ELEMENT_DELEGATE = new Guid("{7BCD4C55-FDB9-4143-8DC7-7E77FF1F8352}");
	}
}
