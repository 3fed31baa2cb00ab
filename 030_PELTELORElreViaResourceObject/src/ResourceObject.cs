using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ResourceObject
{
	[TypeGuid("{1C347513-F7D1-407b-9DF7-28F32B0E6DE7}")]
	[StorageVersion("3.3.0.0")]
	public class ResourceObject : GenericObject2, DeviceObject.IResourceObject
	{
		private static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");
		
		public IMetaObject MetaObject
		{
			get
			{
				return _metaObject;
			}
			// The notice appears at most once per instance, guarded by bMessageShown, and only
			// when the meta object's project handle equals the primary project's handle; a null
			// value or a missing primary project only stores the value.
			set
			{
				_metaObject = value;
				IProject project = SystemInstances.Engine.Projects.PrimaryProject;
				if( _metaObject != null && !bMessageShown && project != null && _metaObject.ProjectHandle == project.Handle )
				{
					SystemInstances.Engine.MessageService.Information(ResourceObsoleteMessage );
					bMessageShown = true;
				}
			}
		}
		public int TargetId
		{
			get
			{
				return _targetId;
			}
			set
			{
                _targetId = value;

			}
		}
		/// <summary>
		/// Always null, so this object never exposes embedded objects.
		/// </summary>
		public IEmbeddedObject[] EmbeddedObjects
		{
			get
			{
				return null;
			}
		}
		/// <summary>
		/// The network path of the device containing the resource.
		/// </summary>
		public string DeviceAddress
		{
			get
			{
				return _stDeviceAddress;
			}
		}
		/// <summary>
		/// The name of the gateway used to transfer the resource.
		/// </summary>
		public string GatewayName
		{
			get
			{
				return _stGatewayName;
			}
		}
		public bool PromptAtLogin
		{
			get
			{
				return _bPromptAtLogin;
			}
			set
			{
				_bPromptAtLogin = value;
			}
		}
		/// <summary>
		/// Each persisted field has duplication set to None, so copies of the object do not carry
		/// the network path, login flag or target id over.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.None)]
		[DefaultSerialization("GatewayName")]
		[StorageVersion("3.3.0.0")]
		string _stGatewayName;
		[DefaultDuplication(DuplicationMethod.None)]
		[DefaultSerialization("DeviceAddress")]
		[StorageVersion("3.3.0.0")]
		string _stDeviceAddress;
		[DefaultDuplication(DuplicationMethod.None)]
		[DefaultSerialization("PromptAtLogin")]
		[StorageVersion("3.3.0.0")]
		bool _bPromptAtLogin;
		[DefaultDuplication(DuplicationMethod.None)]
        [StorageVersion("3.3.0.0")]
		[DefaultSerialization("TargetId")]
		int _targetId;
        /// <summary>
        /// Not marked for serialization, so after a reload the obsolete notice can appear again on
        /// the next MetaObject assignment.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.None)]
        bool bMessageShown;
		IMetaObject _metaObject;

		/// <summary>
		/// Both arguments are checked before either field is written, so a null argument leaves the
		/// stored path unchanged.
		/// </summary>
		public void SetNetworkPath( string stGatewayName, string stDeviceAddress )
		{
			if( stGatewayName == null )
				throw new ArgumentNullException( "stGatewayName" );
			if( stDeviceAddress == null )
				throw new ArgumentNullException( "stDeviceAddress" );

			_stGatewayName = stGatewayName;
			_stDeviceAddress = stDeviceAddress;
		}
		#region IObject Members

		public Guid Namespace
		{
			get
			{
				return NamespaceGuid;
			}
		}

		public static Guid NamespaceGuid
		{
			get
			{
				return GUID_POUNAMESPACE;
			}
		}

		public static Guid TypeGuid
		{
			get
			{
				// Reads the TypeGuid attribute declared on the class through reflection; it takes
				// the first match, so the attribute must stay on ResourceObject.
				return ((TypeGuidAttribute)typeof(ResourceObject).GetCustomAttributes(typeof(TypeGuidAttribute),false)[0]).Guid;
			}
		}

		public bool CanRename
		{
			get
			{
				return true;
			}
		}

		public bool CheckName(string stName)
		{
			return CheckIdentifier(stName);
		}
		/// <summary>
		/// Builds a scanner over the text through the shared language model manager and asks for an
		/// exact identifier match; a positive match length means the whole string is a valid
		/// identifier. Also used by the wizard page to check names.
		/// </summary>
		public static bool CheckIdentifier(string stText)
		{
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(
                stText,
				/*lookahead*/true, 
				/*identifier_lexemes*/true, 
				/*token_lexemes*/false, 
				/*inhibit_check*/true
				);
			Debug.Assert( scanner != null );
			IToken dummy;
			return scanner.Match( TokenType.Identifier,/*exact*/true, out dummy ) > 0;
		}	
        public void HandleRenamed()
        {
        }

        #endregion	
			
		#region ILanguageModelPositionProvider Members

		public string GetPositionText(long nPosition)
		{
			return null;
		}

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			return null;
		}

		#endregion
        #region IGenericObject Members

        public bool AcceptsChildObject(Type objectType)
        {
            return Common.AcceptsChildObject(objectType);
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            return Common.AcceptsParentObject(parentObject);
        }

        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return Common.CheckRelationships(parentObject, childObjects);
        }

        #endregion
		#region IUniqueIdProvider Members

		public PELTELOR.ElreVia.Core.Objects.IUniqueIdGenerator UniqueIdGenerator
		{
			get
			{
				return null;
			}
		}

		#endregion
		#region ILanguageModelProvider Members

		public string GetLanguageModel()
		{
			// A meta object is needed for its project handle, guid and name; without one the call
			// throws rather than returning an empty model.
			if(_metaObject == null)
				throw new System.InvalidOperationException("This object does not belong to a meta object.");

			IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
			Debug.Assert(project != null);

			if (project.Library)
				return System.String.Empty;
			
			string stInterface = "VAR_GLOBAL\r\n   {error '" + ResourceObsoleteMessage + "'}\r\n   DUMMY_IN_RESOURCE:INT; (* without this line the error is not shown... *)\r\n  END_VAR";

			// Produces language-model, holding global-interface with id and name attributes, which
			// holds an interface element with the text above; the two end calls close
			// global-interface and then language-model, and Close flushes the writer before the
			// text is read.
			StringWriter w = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(w);
			writer.WriteStartElement("language-model");
			writer.WriteAttributeString("plclogic-id", _metaObject.ObjectGuid.ToString());
			writer.WriteStartElement("global-interface");
			writer.WriteAttributeString("id", XmlConvert.ToString(_metaObject.ObjectGuid));
			writer.WriteAttributeString("name", _metaObject.Name);
			writer.WriteElementString("interface", stInterface);
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.Close();
			return w.ToString();
		}

		#endregion

        #region IOnlineApplicationObject Members

        /// <summary>
        /// Falls back to Guid.Empty while no meta object is assigned.
        /// </summary>
        public Guid ApplicationGuid
        {
            get 
            {
                if(_metaObject != null)
					return _metaObject.ObjectGuid;
				return Guid.Empty;
            }
        }

        public Guid ParentApplicationGuid
        {
            get
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Same value as ApplicationGuid, the meta object's guid.
        /// </summary>
        public Guid DeviceGuid
        {
            get
            {
                return ApplicationGuid;
            }
        }

        /// <summary>
        /// Reads the meta object directly, so a meta object must be assigned before this is called.
        /// </summary>
        public string Name
        {
            get 
            {
                return _metaObject.Name;
            }
        }

        #endregion
        public string ResourceObsoleteMessage
        {
            get
            {
                string stMessage = "Ihr Projekt enthält das Resource Objekt <{0}>. "
                    + "Diese Objekte werden nicht mehr unterstützt. "
                    + "Fügen Sie stattdessen mittels \"Add Object\" ein Device ein und kopieren "
                    + "Sie alle Objekte unterhalb Ihres Resource Objekts auf den "
                    + "PlcLogic Knoten des neuen Device Objekts. "
                    + "Löschen Sie anschliessend das Resource Objekt, damit diese Meldung verschwindet.";

                // Substitutes the meta object's name for {0}; like Name, this needs a meta object
                // to be assigned.
                return string.Format(stMessage, this._metaObject.Name);
            }
        }
	}
	
}
