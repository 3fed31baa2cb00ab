namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    /// <summary>
    /// contains complex PLC tags as constants
    /// </summary>
    abstract class ComplexTag
    {
        /// <summary>
        /// Every request tag in this class has the value 129 and every response tag has the value
        /// 1, so a tag value on its own does not tell these operations apart.
        /// </summary>
        public const ushort TAG_GET_INT_VALUE = 129;
        public const ushort TAG_GET_INT_RESPONSE = 1;
        public const ushort TAG_SET_INT_VALUE = 129;
        public const ushort TAG_SET_INT_RESPONSE = 1;
        public const ushort TAG_GET_STRING_VALUE = 129;
        public const ushort TAG_GET_STRING_RESPONSE = 1;
        public const ushort TAG_SET_STRING_VALUE = 129;
        public const ushort TAG_SET_STRING_RESPONSE = 1;
        public const ushort TAG_REMOVE_KEY = 129;
        public const ushort TAG_REMOVE_KEY_RESPONSE = 1;
    }

    /// <summary>
    /// contains data tags as constants
    /// </summary>
    abstract class DataTag
    {
        /// <summary>
        /// Data tags 16 to 19 are distinct from each other, so component, key and the int or string
        /// value can appear together in one telegram.
        /// </summary>
        public const ushort TAG_COMPONENT = 16;
        public const ushort TAG_KEY = 17;
        public const ushort TAG_INT_VALUE = 18;
        public const ushort TAG_STRING_VALUE = 19;
    }

    abstract class CMPCodeMeterDataTag
    {
        /// <summary>
        /// Values repeat in this class: TAG_FILE_NAME shares 1 with TAG_DONGLE_HANDLE, and
        /// TAG_DONGLE_HANDLE_ACTIVATE shares 2 with TAG_NUMBER_OF_FIRMCODES.
        /// </summary>
        public const ushort TAG_DONGLE_HANDLE = 1;	
        public const ushort TAG_NUMBER_OF_FIRMCODES = 2;	
        public const ushort TAG_FIRMCODE = 3;	
        public const ushort TAG_FILE_NAME = 1;	
        public const ushort TAG_DONGLE_HANDLE_ACTIVATE = 2;	
    }

    abstract class ErrorCode
	{
		/// <summary>
		/// Zero is the only success code. Codes 7 to 9 are not assigned, and the 0x0300 group holds
		/// the telegram-level errors.
		/// </summary>
		public const ushort ERR_OK = 0;								// kein Fehler
		public const ushort ERR_FAILED = 1;							// Request Failed
		public const ushort ERR_PARAMETER = 2;						// ungültiger Parameter
		public const ushort ERR_NOTINITIALIZED = 3;					// Schnittstelle wurde nicht initialisiert
		public const ushort ERR_VERSION = 4;						// falsche Version
		public const ushort ERR_TIMEOUT = 5;						// Zeitüberschreitung beim Warten
		public const ushort ERR_NOBUFFER = 6;						// nicht genügend Pufferspeicher vorhanden
		public const ushort ERR_PENDING = 10;						// Anforderung noch nicht beantwortet
		public const ushort ERR_NUMPENDING = 11;					// maximale Anzahl von 'Requests' wäre überschritten
		public const ushort ERR_NOTIMPLEMENTED = 12;				// Funktion noch nicht implementiert oder nicht erlaubt
		public const ushort ERR_INVALIDID = 13;						// ungültige Id (Task-, Object-, User- ...)
		public const ushort ERR_OVERFLOW = 14;						// Überlauf (Buffer, Stack ...) bzw. Byte-Order falsch
		public const ushort ERR_BUFFERSIZE = 15;					// Pufferüberlauf oder Byteorder stimmt nicht
		public const ushort ERR_NO_OBJECT = 16;						// Objekt existiert nicht
		public const ushort ERR_NOMEMORY = 17;						// nicht genügend Speicher vorhanden
		public const ushort ERR_DUPLICATE = 18;						// doppelter Aufruf oder Object bereits vorhanden
		public const ushort ERR_MEMORY_OVERWRITE = 19;				// Speicherbereich wird überschrieben bzw. ist bereits belegt
		public const ushort ERR_INVALID_HANDLE = 20;				// Handle ungültig
		public const ushort ERR_END_OF_OBJECT = 21;					// Objekt-Ende erreicht, d.h. es wurden alle Objekte abgearbeitet
		public const ushort ERR_NO_CHANGE = 22;						// für Vendor/User spezifische Funktionsaufrufe auf INT Variablen (TRUE, wenn sich Wert auf +/-1 geändert hat)
		public const ushort ERR_L7_TAG_MISSING = 0x0300;			// Tag wird im Telegram benötigt, ist jedoch nicht vorhanden
		public const ushort ERR_L7_UNKNOWNCMDGROUP = 0x0301;		// unbekannte Kommandogruppe
		public const ushort ERR_L7_UNKNOWNCMD = 0x0302;				// unbekanntes Kommando
		public const ushort ERR_GENERIC = 0xFF7F;					// general known or unknown error code
	};
}
