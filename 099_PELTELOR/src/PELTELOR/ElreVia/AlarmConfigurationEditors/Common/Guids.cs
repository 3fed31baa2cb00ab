using System;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{
	/// <summary>
	/// defines component GUIDs needed by plugin AlarmConfigurationEditors
	/// </summary>
    internal static class Guids
    {
		#region publicly usable GUIDS

        /// <summary>
        /// Identifiers looked up through ComponentManager. Each value must match the registered
        /// component exactly, because changing one breaks its lookup.
        /// </summary>
        internal static readonly Guid EDIT_UNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
        internal static readonly Guid EDIT_REDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
        internal static readonly Guid EDIT_DELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
        internal static readonly Guid EDIT_COPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
        internal static readonly Guid EDIT_CUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
        internal static readonly Guid EDIT_PASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
        internal static readonly Guid EDIT_SELECT_ALL = new Guid("{1C36CA5E-E26D-4edc-9AB7-C7D87690C328}");

        // undo manager component
        internal static readonly Guid UNDO_MANAGER = new Guid("{80B00ACE-B8B1-454a-83F8-F96F29308EC6}");

		// Alarm Configuration: AlarmNotifications / "alarms"
		internal static readonly Guid ALARM_NOTIFIABLE_FACTORY = new Guid("{9A525753-9044-4495-96C0-D18F11279AE1}");
		// Alarm Configuration: AlarmNotifications / "actions" 
		internal static readonly Guid ALARM_NOTIFICATION_FACTORY = new Guid("{A8EA5042-02A0-4953-8709-91E7BF1B297E}");
		// Alarm Configuration: AlarmStates / "alarmstates" and its "alarmstatetransitions" 
		internal static readonly Guid ALARM_STATEGRAPH_FACTORY = new Guid("{C36504B4-199A-4042-B83A-0B400253C98A}");
		
		// new (ElreVia 3) IEC Text editor
        internal static readonly Guid SINGLE_LINE_IEC_TEX_EDITOR = new Guid("{CAA263F7-7301-49c4-8777-36D1300AFBB5}");

		
        // input assistant service providing UI callback
        internal static readonly Guid INPUT_ASSISTANT_SERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");

        // intellisense builder
        internal static readonly Guid INTELLISENSE_BUILDER = new Guid("{DA319510-D724-48b0-8081-EEF7095DF53D}");

        #region alarm editors

		/// <summary>
		/// component for storing/retrieving the settings defined in properties dialog TabPage 'Alarm table'
		/// </summary>
        internal static readonly Guid DISPLAY_OPTIONS = new Guid("{74597755-018F-4257-A457-2C597F62CF72}");

		/// <summary>
		/// handles Nullable<Color> (i.e. being or not being set)
		/// </summary>
        internal static readonly Guid NULLABLE_COLOR = new Guid("{84255286-54EC-4629-81D9-97CE65442B29}");

		// for editing of ImagePool items
        internal static readonly Guid IMAGE_POOL_ITEM_EDITOR = new Guid("{A9848E75-E58C-4755-84B1-F669BAE221D1}");
		// for layouting of ImagePool items
        internal static readonly Guid IMAGE_POOL_ITEM_RENDERER = new Guid("{6513193D-388D-4581-8DAC-35AE89FDDDE9}");

		// some helper component for instantiating string representations of alarm states and transitions
        internal static readonly Guid OBSERVATION_TYPE_FACTORY = new Guid("{BD753D0C-3C05-4556-B207-52F8328ABD82}");
        internal static readonly Guid ALARM = new Guid("{24DB3D30-991E-4330-9002-3D2815BBA445}");
        
		// component for displaying ImagePool items
		internal static readonly Guid IMAGE_POOL_SEARCHER = new Guid("{9FA073FA-1519-4c3e-9695-624712FC4C88}");



        internal static readonly Guid STRUCTURE_COMPONENT_ASSIGNMENT = new Guid("{38C7A059-8D24-4913-ADDD-2907D6EFBE6F}");

        internal static readonly Guid TEXTLIST_ROW = new Guid("{53DA1BE7-AD25-47c3-B0E8-E26286DAD2E0}");

        // Alarm Config Data Storage Editor
        internal static readonly Guid COUNT_RECORDS_LIMIT = new Guid("{09113B45-ACB8-4910-8ACD-1982334B8CE4}");
        internal static readonly Guid STORAGE_SIZE_LIMIT = new Guid("{64BF5F12-0BF6-4934-8BE1-BC454DB759EB}");
        internal static readonly Guid NO_LIMIT = new Guid("{928B4C89-EF73-4200-A9A5-3C2743CEB8B1}");

        /// <summary>
        /// Resolved lazily by Utils.EditorPositionCalculator.
        /// </summary>
        internal static readonly Guid EDITOR_POSITION_CALCULATOR = new Guid("{F6838BCD-CAE1-4578-823F-8CE0B12BD9C2}");

        #endregion


        /// <summary>
        /// Resolved lazily by Utils.ObjectManagerUtilities.
        /// </summary>
        internal static readonly Guid OBJECT_MANAGER_UTILITIES = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");

        // binary archive writer/reader => Common
        internal static readonly Guid BINARY_ARCHIVE_WRITER = new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");
        internal static readonly Guid BINARY_ARCHIVE_READER = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");

        internal static readonly Guid CALL_NOTIFIABLE = new Guid("{9EE2FB53-BA71-45d8-B2AD-EDFD743D1513}");

		/// <summary>
		/// This component renders a compound of text and image for displaying in an IntelliSense list.
		/// </summary>
        internal static readonly Guid INTELLISENSE_ITEM_RENDERER = new Guid("{A8BF1E39-68C9-4ed2-98A5-712F9CEB0A2E}");

        internal static readonly Guid EDITOBJECT = new Guid("{42F6ACB9-BD6E-42e7-94BB-6E2A03973B83}");
        /// <summary>
        /// These entries are only declared here; any lookups by them happen outside these files.
        /// </summary>
        internal static readonly Guid VARIABLES = new Guid("{F769CD81-01CE-4a23-B68F-9DA743F87FD5}");
        internal static readonly Guid POUS = new Guid("{D21A3FC9-711A-4446-BC4F-AFDB13D4D084}");
        internal static readonly Guid ST_IMPLEMENTATION_KEYWORD = new Guid("{8CE8AE5C-8702-49e1-B826-77E806A95C31}");
        internal static readonly Guid CONVERSIONS = new Guid("{8B56A3E9-657D-4547-831F-FD3F143D9031}");

		#endregion
    }
}
