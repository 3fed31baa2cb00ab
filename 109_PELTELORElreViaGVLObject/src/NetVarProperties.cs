/*
 * Holds the network-transmission settings for a variable list: the protocol name, list identifier,
 * packing, checksum and acknowledge flags, the three transmission modes with their interval,
 * minimum gap and event variable, and per-protocol parameter values. Parameter values live in a
 * table keyed by protocol name, and each entry is an inner name-to-value table. The Parameter
 * setter, GetParameterValue, Export and ToString all look up that table through the current
 * ProtocolName, so the protocol must be set first. Import and Export carry the settings to and
 * from an XML NetvarSettings element. HasEqualSettings compares two instances, and ToString
 * renders the settings as comment lines.
 */
using System;
using System.Collections;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.GVLObject
{
	/// <summary>
	/// a class that saves the networking parameters for variables that shall be transmitted over network
	/// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{8F15AD89-8DD4-4cde-8CE8-E2F84059ACB3}")]
    public class NetVarProperties : GenericObject2, INetVarProperties3, INetVarProperties2, INetVarProperties, ICloneable
	{
        /// <summary>
        /// Also the key that selects the active inner table in _htProtocolParamValues. Changing it
        /// does not clear the tables of other protocols, so switching back to an earlier protocol
        /// brings its stored parameter values back.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("ProtocolName")]
        [StorageVersion("3.3.0.0")]
        public string ProtocolName
        {
            get { return _stProtocol; }
            set { _stProtocol = value; }
        }

        /// <summary>
        /// Compared by HasEqualSettings but neither imported nor exported as XML.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("TaskName")]
        [StorageVersion("3.3.0.0")]
        public string TaskName
        {
            get { return _stTaskName; }
            set { _stTaskName = value; }
        }

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("ListIdentifier")]
        [StorageVersion("3.3.0.0")]
        public string ListIdentifier
        {
            get { return _stListIdentifier; }
            set { _stListIdentifier = value; }
        }

        /// <summary>
        /// Written to and read from XML under the element name "Pack", not "PackVariables".
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("PackVariables")]
        [StorageVersion("3.3.0.0")]
        public bool PackVariables
        {
            get { return _bPackVariables; }
            set { _bPackVariables = value; }
        }

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("Checksum")]
        [StorageVersion("3.3.0.0")]
        public bool Checksum
        {
            get { return _bChecksum; }
            set { _bChecksum = value; }
        }

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("Acknowledge")]
        [StorageVersion("3.3.0.0")]
        public bool Acknowledge
        {
            get { return _bAcknowledge; }
            set { _bAcknowledge = value; }
        }

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("TransmitCyclic")]
        [StorageVersion("3.3.0.0")]
        public bool TransmitCyclic
        {
            get { return _bTransmitCyclic; }
            set { _bTransmitCyclic = value; }
        }

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("TransmitOnChange")]
        [StorageVersion("3.3.0.0")]
        public bool TransmitOnChange
        {
            get { return _bTransmitOnChange; }
            set { _bTransmitOnChange = value; }
        }

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("TransmitOnEvent")]
        [StorageVersion("3.3.0.0")]
        public bool TransmitOnEvent
        {
            get { return _bTransmitOnEvent; }
            set { _bTransmitOnEvent = value; }
        }

        /// <summary>
        /// Used by ToString only while TransmitCyclic is true. It is stored and compared as text,
        /// without any parsing.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("Interval")]
        [StorageVersion("3.3.0.0")]
        public string Interval
        {
            get { return _stInterval; }
            set { _stInterval = value; }
        }

        /// <summary>
        /// Serialized in XML as "MinGap". ToString shows it only while TransmitOnChange is true.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("MinimumGap")]
        [StorageVersion("3.3.0.0")]
        public string MinimumGap
        {
            get { return _stMinimumGap; }
            set { _stMinimumGap = value; }
        }

        /// <summary>
        /// ToString lists it only while TransmitOnEvent is true.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("EventVariable")]
        [StorageVersion("3.3.0.0")]
        public string EventVariable
        {
            get { return _stEventVariable; }
            set { _stEventVariable = value; }
        }

        /// <summary>
        /// Kept outside both the XML export and the equality check.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("ImportFileName")]
        [StorageVersion("3.3.0.0")]
        public string ImportFileName
        {
            get { return _stImportFileName; }
            set { _stImportFileName = value; }
        }

        /// <summary>
        /// Not part of the XML. Import and CreateGuids overwrite it with a fresh Guid, so an
        /// imported instance always gets a value different from Guid.Empty.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("GuidTaskStartSlot")]
        [StorageVersion("3.3.0.0")]
        public Guid guidTaskStartSlot
        {
            get { return _guidTaskStartSlot; }
            set { _guidTaskStartSlot = value; }
        }

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("GuidTaskEndSlot")]
        [StorageVersion("3.3.0.0")]
        public Guid guidTaskEndSlot
        {
            get { return _guidTaskEndSlot; }
            set { _guidTaskEndSlot = value; }
        }

        /// <summary>
        /// Maps each protocol name to a Hashtable of parameter name to value. Tables of protocols
        /// that are not currently selected are kept, and the field is persisted and copied along
        /// with the other settings.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("ProtocolParameterValues")]
        [StorageVersion("3.3.0.0")]
        private Hashtable _htProtocolParamValues = new Hashtable();

	    /// <summary>
	    /// Write-only. It replaces every stored parameter of the current protocol with the given
	    /// set and creates the inner table on first use.
	    /// </summary>
	    public PELTELOR.ElreVia.ApplicationObject.INetVarParameter[] Parameter
	    {
            set
            {
                // With no protocol selected there is no key to store under, so the given
                // parameters are dropped.
                if( _stProtocol != String.Empty )
                {
                    Hashtable htParamsInProtocol = null;
                    if( _htProtocolParamValues.ContainsKey( _stProtocol ) )
                        htParamsInProtocol = _htProtocolParamValues[ _stProtocol ] as Hashtable;
                    else
                    {
                        // Registering the new table right away means the loop below fills the same
                        // instance that later lookups find.
                        htParamsInProtocol = new Hashtable();
                        _htProtocolParamValues.Add( _stProtocol, htParamsInProtocol );
                    }

                    // Liste im Hashtable löschen
                    htParamsInProtocol.Clear();
                    // aktuelle Parameter wieder eintragen
                    foreach( INetVarParameter param in value )
                        htParamsInProtocol.Add( param.Name, param.Value );
                }

            }
	    }

	    /// <summary>
	    /// Reports whether the current protocol has a stored value for the named parameter. It
	    /// returns false with stValue left as String.Empty when no protocol is set, when the
	    /// protocol has no table, or when the name is not in it.
	    /// </summary>
	    public bool GetParameterValue( string stParameterName, out string stValue )
	    {
            stValue = String.Empty;
            if( _stProtocol != String.Empty && _htProtocolParamValues.ContainsKey( _stProtocol ) )
            {
                Hashtable htParamsInProtocol = _htProtocolParamValues[ _stProtocol ] as Hashtable;
                if( htParamsInProtocol.Contains( stParameterName ) )
                {
                    stValue = htParamsInProtocol[ stParameterName ] as string;
                    return true;
                }
            }
            
            return false;
	    }

        /// <summary>
        /// True only when a protocol is chosen and at least one transmission mode is on. For
        /// example, a protocol "P" with only TransmitOnEvent set gives true, while the same
        /// protocol with all three modes off gives false.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return ( _stProtocol != String.Empty && ( _bTransmitCyclic || _bTransmitOnChange || _bTransmitOnEvent ) );
            }
        }

        /// <summary>
        /// Reads the children of xmlRoot and applies every NetvarSettings element it finds. Unknown
        /// element names are skipped at both levels. Fields without a matching element keep their
        /// current values.
        /// </summary>
        public bool Import( XmlNode xmlRoot )
        {
            foreach( XmlNode xmlNodeNetVarProps in xmlRoot.ChildNodes )
            {
                switch( xmlNodeNetVarProps.Name )
                {
                    case XML_NETVARSETTINGS:
                        // The Protocol attribute is read before the child elements on purpose: it
                        // sets _stProtocol, which the ProtocolSettings case uses as its key.
                        foreach( XmlAttribute xmlAttr in xmlNodeNetVarProps.Attributes )
                        {
                            if( xmlAttr.Name == XML_PROTOCOL )
                                ProtocolName = xmlAttr.Value;
                        }

                        foreach( XmlNode xmlNodeTask in xmlNodeNetVarProps.ChildNodes )
                        {
                            switch( xmlNodeTask.Name )
                            {
                                case XML_LISTIDENTIFIER:
                                    ListIdentifier = xmlNodeTask.InnerText;
                                    break;
                                case XML_PACKVARIABLES:
                                    // Boolean.Parse accepts only "True" or "False", ignoring case
                                    // and surrounding white space, and throws FormatException on
                                    // any other text. This matches the bool.ToString output that
                                    // Export writes.
                                    PackVariables = Boolean.Parse( xmlNodeTask.InnerText );
                                    break;
                                case XML_CHECKSUM:
                                    Checksum = Boolean.Parse( xmlNodeTask.InnerText );
                                    break;
                                case XML_ACKNOWLEDGE:
                                    Acknowledge = Boolean.Parse( xmlNodeTask.InnerText );
                                    break;
                                case XML_CYCLICTRANSMISSION:
                                    TransmitCyclic = Boolean.Parse( xmlNodeTask.InnerText );
                                    break;
                                case XML_TRANSMISSIONONCHANGE:
                                    TransmitOnChange = Boolean.Parse( xmlNodeTask.InnerText );
                                    break;
                                case XML_TRANSMISSIONONEVENT:
                                    TransmitOnEvent = Boolean.Parse( xmlNodeTask.InnerText );
                                    break;
                                case XML_INTERVAL:
                                    Interval = xmlNodeTask.InnerText;
                                    break;
                                case XML_MINIMUMGAP:
                                    MinimumGap = xmlNodeTask.InnerText;
                                    break;
                                case XML_EVENTVARIABLE:
                                    EventVariable = xmlNodeTask.InnerText;
                                    break;
                                case XML_PROTOCOLSETTINGS:
                                    Hashtable htParameterSettings = new Hashtable();
                                    // Hashtable.Add throws if the current protocol already has a
                                    // table, so this case expects an instance without stored
                                    // parameters for that protocol and only one ProtocolSettings
                                    // element.
                                    _htProtocolParamValues.Add( _stProtocol, htParameterSettings );
                                    foreach( XmlNode xmlNodeProtocol in xmlNodeTask.ChildNodes )
                                    {
                                        if( xmlNodeProtocol.Name == XML_PROTOCOLSETTING )
                                        {
                                            string stParamName = String.Empty, stParamValue = String.Empty;
                                            // Only the Name and Value attributes matter. If one is
                                            // absent, its variable keeps its String.Empty start
                                            // value.
                                            foreach( XmlAttribute xmlAttr in xmlNodeProtocol.Attributes )
                                            {
                                                if( xmlAttr.Name == XML_NAME )
                                                    stParamName = xmlAttr.Value;
                                                if( xmlAttr.Name == XML_VALUE )
                                                    stParamValue = xmlAttr.Value;
                                            }

                                            // When a parameter name repeats, the first value read
                                            // is kept and later ones are ignored.
                                            if( !htParameterSettings.Contains( stParamName ) )
                                                htParameterSettings[ stParamName ] = stParamValue;
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                }
            }

            // eindeutige GUIDs für Tasks erzeugen
            guidTaskStartSlot = Guid.NewGuid();
            guidTaskEndSlot = Guid.NewGuid();

            return true;
        }

        /// <summary>
        /// Appends one NetvarSettings element to xmlNodeParent. It carries the protocol as an
        /// attribute and one child element per setting, in the order Import understands. It leaves
        /// out TaskName, ImportFileName and the two task GUIDs, and it always returns true.
        /// </summary>
        public bool Export( XmlDocument xmlDocument, XmlNode xmlNodeParent )
        {
            XmlNode xmlNodeNetVarProps = xmlDocument.CreateElement( XML_NETVARSETTINGS );
            XmlAttribute xmlAttribute = xmlDocument.CreateAttribute( XML_PROTOCOL );
            xmlAttribute.Value = _stProtocol;
            xmlNodeNetVarProps.Attributes.Append( xmlAttribute );
            // The element is attached to the parent before its children are added. The children
            // are appended to the same node object, so the finished tree is the same either way.
            xmlNodeParent.AppendChild( xmlNodeNetVarProps );

            XmlNode xmlNode;
            xmlNode = xmlDocument.CreateElement( XML_LISTIDENTIFIER );
            xmlNode.InnerText = _stListIdentifier;
            xmlNodeNetVarProps.AppendChild( xmlNode );

            xmlNode = xmlDocument.CreateElement( XML_PACKVARIABLES );
            xmlNode.InnerText = _bPackVariables.ToString();
            xmlNodeNetVarProps.AppendChild( xmlNode );

            xmlNode = xmlDocument.CreateElement( XML_CHECKSUM );
            xmlNode.InnerText = _bChecksum.ToString();
            xmlNodeNetVarProps.AppendChild( xmlNode );

            xmlNode = xmlDocument.CreateElement( XML_ACKNOWLEDGE );
            xmlNode.InnerText = _bAcknowledge.ToString();
            xmlNodeNetVarProps.AppendChild( xmlNode );

            xmlNode = xmlDocument.CreateElement( XML_CYCLICTRANSMISSION );
            xmlNode.InnerText = _bTransmitCyclic.ToString();
            xmlNodeNetVarProps.AppendChild( xmlNode );

            xmlNode = xmlDocument.CreateElement( XML_TRANSMISSIONONCHANGE );
            xmlNode.InnerText = _bTransmitOnChange.ToString();
            xmlNodeNetVarProps.AppendChild( xmlNode );

            xmlNode = xmlDocument.CreateElement( XML_TRANSMISSIONONEVENT );
            xmlNode.InnerText = _bTransmitOnEvent.ToString();
            xmlNodeNetVarProps.AppendChild( xmlNode );

            xmlNode = xmlDocument.CreateElement( XML_INTERVAL );
            xmlNode.InnerText = _stInterval;
            xmlNodeNetVarProps.AppendChild( xmlNode );

            xmlNode = xmlDocument.CreateElement( XML_MINIMUMGAP );
            xmlNode.InnerText = _stMinimumGap;
            xmlNodeNetVarProps.AppendChild( xmlNode );

            xmlNode = xmlDocument.CreateElement( XML_EVENTVARIABLE );
            xmlNode.InnerText = _stEventVariable;
            xmlNodeNetVarProps.AppendChild( xmlNode );

            // Only the current protocol's parameters are written. Tables stored for other
            // protocols are not exported and so are lost in an Export/Import round trip.
            if( !String.IsNullOrEmpty( _stProtocol ) )
            {
                Hashtable htParamsInProtocol = null;
                if( _htProtocolParamValues.ContainsKey( _stProtocol ) )
                    htParamsInProtocol = _htProtocolParamValues[ _stProtocol ] as Hashtable;

                // An empty or missing table produces no ProtocolSettings element at all, which
                // Import handles by leaving the table absent.
                if( htParamsInProtocol != null && htParamsInProtocol.Count > 0 )
                {
                    XmlNode xmlNodeVarCfg = xmlDocument.CreateElement( XML_PROTOCOLSETTINGS );
                    xmlNodeNetVarProps.AppendChild( xmlNodeVarCfg );

                    // Hashtable enumeration order is not defined, so the order of the
                    // ProtocolSetting elements may vary between exports of equal data.
                    foreach( string stNameValue in htParamsInProtocol.Keys )
                    {
                        xmlNode = xmlDocument.CreateElement( XML_PROTOCOLSETTING );

                        xmlAttribute = xmlDocument.CreateAttribute( XML_NAME );
                        xmlAttribute.Value = stNameValue;
                        xmlNode.Attributes.Append( xmlAttribute );

                        xmlAttribute = xmlDocument.CreateAttribute( XML_VALUE );
                        xmlAttribute.Value = htParamsInProtocol[ stNameValue ] as string;
                        xmlNode.Attributes.Append( xmlAttribute );

                        xmlNodeVarCfg.AppendChild( xmlNode );
                    }
                }
            }


            return true;
        }

        /// <summary>
        /// looks if the other instance has the same setting values then 'this'
        /// </summary>
        /// <param name="nwProps">the other instance</param>
        /// <returns>true, if all properties are equal</returns>
        public bool HasEqualSettings( INetVarProperties nwProps )
        {
            // Compares strings without regard to case through ToUpperInvariant, so "T#50MS" equals
            // "T#50ms". Every compared string on both sides must be non-null. The task GUIDs,
            // ImportFileName and the protocol parameter values are not part of the comparison.
            if( _stProtocol.ToUpperInvariant() == nwProps.ProtocolName.ToUpperInvariant()
                && _stTaskName.ToUpperInvariant() == nwProps.TaskName.ToUpperInvariant()
                && _stListIdentifier.ToUpperInvariant() == nwProps.ListIdentifier.ToUpperInvariant()
                && _bPackVariables == nwProps.PackVariables
                && _bChecksum == nwProps.Checksum
                && _bAcknowledge == nwProps.Acknowledge
                && _bTransmitCyclic == nwProps.TransmitCyclic
                && _bTransmitOnChange == nwProps.TransmitOnChange
                && _bTransmitOnEvent == nwProps.TransmitOnEvent
                && _stInterval.ToUpperInvariant() == nwProps.Interval.ToUpperInvariant()
                && _stMinimumGap.ToUpperInvariant() == nwProps.MinimumGap.ToUpperInvariant()
                && _stEventVariable.ToUpperInvariant() == nwProps.EventVariable.ToUpperInvariant()
            )
                return true;

            return false;
        }

        /// <summary>
        /// creates unique GUIDs for task start and task end slot
        /// </summary>
        public void CreateGuids()
        {
            // Sets the backing fields directly. Import reaches the same result through the
            // property setters.
            _guidTaskStartSlot = Guid.NewGuid();
            _guidTaskEndSlot = Guid.NewGuid();
        }

        /// <summary>
        /// string representation for commenting
        /// </summary>
        /// <returns>string representation of class' properties</returns>
        public override string ToString()
        {
            // Each entry begins with "\r\n//", so the text can be placed into source as a block of
            // line comments, and it starts with a line break rather than ending with one. Labels
            // are looked up in the resources, while values are appended as they are.
            string stRet = string.Empty;
            stRet += "\r\n//" + I18N( XML_LISTIDENTIFIER ) + ": " + this.ListIdentifier;
            stRet += "\r\n//" + I18N( "PackVariables" ) + ": " + this.PackVariables.ToString();
            stRet += "\r\n//" + I18N( "TransmitChecksum" ) + ": " + this.Checksum.ToString();
            stRet += "\r\n//" + I18N( "Acknowledgement" ) + ": " + this.Acknowledge.ToString();
            // A mode's detail value is shown only while that mode is active. For example, with
            // only TransmitCyclic set, a line with the Interval appears and the MinimumGap and
            // EventVariable lines are omitted.
            if( TransmitCyclic )
                stRet += "\r\n//" + I18N( "CyclicTransmission" ) + ": " + this.Interval;
            if( TransmitOnChange )
                stRet += "\r\n//" + I18N( "TransmitOnChange" ) + ": " + this.MinimumGap;
            if( TransmitOnEvent )
                stRet += "\r\n//" + I18N( "TransmitOnEvent" ) + ": " + this.EventVariable;

            // Parameters come from the current protocol's table, in Hashtable order, with the
            // names shown as they are and not translated.
            Hashtable htParamsInProtocol = null;
            if( _htProtocolParamValues.ContainsKey( _stProtocol ) )
                htParamsInProtocol = _htProtocolParamValues[ _stProtocol ] as Hashtable;

            if( htParamsInProtocol != null )
            {
                foreach( string stName in htParamsInProtocol.Keys )
                    stRet += "\r\n//" + stName + ": " + htParamsInProtocol[ stName ];
            }

            return stRet;
        }

        private string I18N( string st )
        {
            return SystemInstances.Engine.ResourceManager.GetString( typeof( Strings ), st );
        }

		#region Definitions
        /// <summary>
        /// Element and attribute names shared by Import and Export. Renaming one breaks reading of
        /// XML written with the old name.
        /// </summary>
        private const string XML_NETVARSETTINGS = "NetvarSettings";
        private const string XML_PROTOCOLSETTINGS = "ProtocolSettings";
		private const string XML_PROTOCOLSETTING = "ProtocolSetting";
		private const string XML_PROTOCOL = "Protocol";
		private const string XML_LISTIDENTIFIER = "ListIdentifier";
		private const string XML_PACKVARIABLES = "Pack";
		private const string XML_CHECKSUM = "Checksum";
		private const string XML_ACKNOWLEDGE = "Acknowledge";
		private const string XML_CYCLICTRANSMISSION = "CyclicTransmission";
		private const string XML_TRANSMISSIONONCHANGE = "TransmissionOnChange";
		private const string XML_TRANSMISSIONONEVENT = "TransmissionOnEvent";
		private const string XML_INTERVAL = "Interval";
		private const string XML_MINIMUMGAP = "MinGap";
		private const string XML_EVENTVARIABLE = "EventVariable";
        private const string XML_NAME = "Name";
        private const string XML_VALUE = "Value";

		#endregion

        #region private members
        private bool _bChecksum = false;
        private bool _bAcknowledge = false;
        private bool _bTransmitCyclic = false;
        private bool _bTransmitOnChange = false;
        private bool _bTransmitOnEvent = false;
        private string _stProtocol = String.Empty;
        private string _stTaskName = String.Empty;
        /// <summary>
        /// Start values that stay in place until a setter or Import replaces them, and Export
        /// writes them out unchanged.
        /// </summary>
        private string _stListIdentifier = "1";
        private bool _bPackVariables = true;
        private string _stInterval = "T#50ms";
        private string _stMinimumGap = "T#20ms";
        private string _stEventVariable = String.Empty;
        private string _stImportFileName = String.Empty;
        private  Guid _guidTaskStartSlot = Guid.Empty;
        private Guid _guidTaskEndSlot = Guid.Empty;
        #endregion

        /// <summary>
        /// Created once when the type is initialized, so SystemInstances.LanguageModelMgr must be
        /// available before the class is first used.
        /// </summary>
        private static IScanner s_scanner = SystemInstances.LanguageModelMgr.CreateScanner
            (
			"",	// preprocessor name
			false,	// scan block comments
			false,	// scan inline comments
			false,	// scan pragma
			false	// recognize regions
        );
        
        /// <summary>
        /// The "as" cast leaves s_parser null when the created parser does not implement IParser3.
        /// </summary>
        private static IParser3 s_parser = SystemInstances.LanguageModelMgr.CreateParser( s_scanner ) as IParser3;
	}
}
