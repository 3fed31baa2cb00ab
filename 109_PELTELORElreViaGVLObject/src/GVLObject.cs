/*
 * Implements a global variable list object in the project tree. Its declaration text lives in an
 * embedded declaration object made through the component manager, and the list adds network
 * variable settings, parameter-list and subsequent flags, and a file link. GetLanguageModel turns
 * the embedded object's snippets and those flags into an XML language model, tagged with the
 * parent application or PLC logic object and the library id. UpdateFileLink syncs the text with a
 * linked file; when its error message changes it stores the message and pushes a new language
 * model, where the message shows as a warning attribute. Editing, find/replace and generic
 * interface calls are passed on to the embedded object or to an optional extension provider.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.PlcLogicObject;

namespace PELTELOR.ElreVia.GVLObject
{
	/// <summary>
	/// A global variable list: its declarations are held by an embedded declaration object. It may
	/// carry network variable settings (sender list), be a parameter list, and be linked to a file.
	/// </summary>
	[TypeGuid("{FFBFA93A-B94D-45fc-A329-229860183B1D}")]
	[StorageVersion("3.3.0.0")]
	public class GVLObject : GenericObject2, IGVLObject3, ILanguageModelProviderWithDependencies,
		IFindReplace2, IGenericInterfaceExtensionProvider
	{
		#region Member declarations
		/// <summary>
		/// The setter keeps only NetVarProperties instances, so any other INetVarProperties
		/// implementation is stored as null.
		/// </summary>
		[DefaultSerialization("NetVarProperties")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.3.0.0")]
		NetVarProperties _netVarProperties;

		/// <summary>
		/// When true, GetLanguageModel puts {attribute 'parameterlist'} in front of the
		/// declaration.
		/// </summary>
		[DefaultSerialization("ParameterList")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.3.0.0")]
		bool _bParameterList;

		/// <summary>
		/// When true, GetLanguageModel puts {attribute 'subsequent'} in front of the declaration.
		/// </summary>
		[DefaultSerialization("AddAttributeSubsequent")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.3.0.0")]
		bool _bAddAttributeSubsequent;

		/// <summary>
		/// The embedded declaration object; it holds the list's text and is the only entry of
		/// EmbeddedObjects.
		/// </summary>
		IVarDeclObject _interface;
		IMetaObject _metaObject;
		LocalUniqueIdGenerator _idGen;
		/// <summary>
		/// Null when the component could not be created; the event methods then throw
		/// NotImplementedException and IsFunctionAvailable returns false.
		/// </summary>
		IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;
		/// <summary>
		/// Error text of the last UpdateFileLink run, empty when it succeeded; GetLanguageModel
		/// writes it as a warning attribute.
		/// </summary>
		string _stLinkedFileMessage;

		private static readonly Guid GUID_VARDECLOBJECT = new Guid("{A9ED5B7E-75C5-4651-AF16-D2C27E98CB94}");
		private static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");
		private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
		#endregion

		#region Constructor
		public GVLObject()
		{
			_idGen = new LocalUniqueIdGenerator();
			_stLinkedFileMessage = string.Empty;
			// Goes through the Interface setter so the embedded object's OwnerObject points back
			// to this list from the start.
			Interface = (IVarDeclObject) ComponentManager.Singleton.CreateInstance(GUID_VARDECLOBJECT);
			try
			{
				// A failure here is swallowed: the list works without the provider, and only the
				// forwarding methods below are affected.
				_baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider) ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
			}
			catch
			{
				// GenericInterfaceExtensionProvider not available
			}
		}
		#endregion

		#region Properties
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Interface")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		public IVarDeclObject Interface
		{
			get { return _interface; }
			// The value must not be null: OwnerObject is set on it right away, tying the embedded
			// object to this list.
			set
			{
				_interface = value;
				_interface.OwnerObject = this;
			}
		}

		public IVarDeclObject VarDeclObject
		{
			get { return Interface; }
		}

		/// <summary>The network variable settings of a sender list, null for any other list.</summary>
		public INetVarProperties NetVarProperties
		{
			get { return _netVarProperties; }
			// A value of another INetVarProperties type becomes null through the as cast.
			set { _netVarProperties = value as NetVarProperties; }
		}

		/// <summary>
		/// Each new set of properties gets its own start and end slot GUIDs.
		/// </summary>
		public INetVarProperties CreateNetVarProperties()
		{
			NetVarProperties nv = new NetVarProperties();
			nv.CreateGuids();
			return nv;
		}

		public bool ParameterList
		{
			get { return _bParameterList; }
			set { _bParameterList = value; }
		}

		public bool AddAttributeSubsequent
		{
			get { return _bAddAttributeSubsequent; }
			set { _bAddAttributeSubsequent = value; }
		}

		public bool CanRename
		{
			get { return true; }
		}

		public Guid Namespace
		{
			get { return GVLObject.NamespaceGuid; }
		}

		public static Guid NamespaceGuid
		{
			get { return GUID_POUNAMESPACE; }
		}

		public static Guid TypeGuid
		{
			// Reads the TypeGuid attribute of the class, so the factory's CreateInstance call and
			// this attribute always agree.
			get { return ((TypeGuidAttribute)typeof(GVLObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; }
		}
		#endregion

		#region IEditable Members
		public string GetPositionText(long nPosition)
		{
			// Without an embedded object there is no text, so null is returned instead of a
			// position.
			if (_interface == null)
				return null;
			return _interface.GetPositionText(nPosition);
		}

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			if (_interface == null)
				return null;
			return _interface.GetContentString(ref nPosition, ref nLength, bWord);
		}
		#endregion

		#region IObject Members
		public IMetaObject MetaObject
		{
			get { return _metaObject; }
			set { _metaObject = value; }
		}

		public bool CheckName(string stName)
		{
			return Common.CheckIdentifier(stName);
		}

		public void HandleRenamed()
		{
		}

		public Guid[] ObjectsToUpdate
		{
			get
			{
				// The parent application is updated as well: it builds the network variable code of a sender list.
				if (_metaObject != null && _metaObject.ParentObjectGuid != Guid.Empty)
				{
					// Only the stub is read, which is enough to check the parent's type without
					// loading the parent object.
					IMetaObjectStub parent = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
					if (parent != null && typeof(IApplicationObject).IsAssignableFrom(parent.ObjectType))
						return new Guid[] { _metaObject.ParentObjectGuid };
				}
				// An empty array, not null, when there is no parent or the parent is not an
				// application.
				return new Guid[] {};
			}
		}
		#endregion

		#region ILanguageModelProvider Members
		public string GetLanguageModel()
		{
			// The meta object supplies the project handle, object guid and name that the model
			// needs.
			if (_metaObject == null)
				throw new System.InvalidOperationException("This object does not belong to a meta object.");

			Guid guidApplicationId = Guid.Empty;
			Guid guidPlcLogicId = Guid.Empty;
			// A list with no parent gets neither the application-id nor the plclogic-id attribute.
			if (_metaObject.ParentObjectGuid != Guid.Empty)
			{
				IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
				Debug.Assert(meta != null);
				// The parent's type decides the attribute: an application gives application-id, a
				// PLC logic object gives plclogic-id, any other parent gives neither.
				if (meta.Object is IApplicationObject)
					guidApplicationId = meta.ObjectGuid;
				else if (meta.Object is IPlcLogicObject)
					guidPlcLogicId = meta.ObjectGuid;
			}

			StringWriter sw = new StringWriter();
			XmlTextWriter xtw = new XmlTextWriter(sw);
			xtw.WriteStartElement("language-model");
			if (guidApplicationId != Guid.Empty)
				xtw.WriteAttributeString("application-id", guidApplicationId.ToString());
			if (guidPlcLogicId != Guid.Empty)
				xtw.WriteAttributeString("plclogic-id", guidPlcLogicId.ToString());
			IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
			// library-id is written only when the owning project is a library.
			if (project != null && project.Library)
				xtw.WriteAttributeString("library-id", project.Id);
			xtw.WriteStartElement("global-interface");
			xtw.WriteAttributeString("id", XmlConvert.ToString(_metaObject.ObjectGuid));
			xtw.WriteAttributeString("name", _metaObject.Name);
			// Interface must implement ILanguageModelSnippetProvider, or the cast throws
			// InvalidCastException.
			string stDecl = ((ILanguageModelSnippetProvider)Interface).GetDeclarationSnippet();
			string stBody = ((ILanguageModelSnippetProvider)Interface).GetImplementationSnippet();
			if (stDecl != null)
			{
				string stAttributes = string.Empty;
				if (_bParameterList)
					stAttributes += "{attribute 'parameterlist'}\r\n";
				if (_bAddAttributeSubsequent)
					stAttributes += "{attribute 'subsequent'}\r\n";
				// The message had its single quotes replaced in UpdateFileLink, because here it
				// sits inside '...'.
				if (_stLinkedFileMessage != string.Empty)
					stAttributes += "{warning '" + _stLinkedFileMessage + "'}\r\n";
				// Example: with ParameterList set and message x, the declaration becomes
				// "\r\n{attribute 'parameterlist'}\r\n{warning 'x'}\r\n" followed by the original
				// text.
				if (stAttributes != string.Empty)
					stDecl = stDecl.Insert(0, "\r\n" + stAttributes);
				xtw.WriteElementString("interface", stDecl);
			}
			if (stBody != null)
				xtw.WriteElementString("body", stBody);
			// Closes global-interface, then language-model.
			xtw.WriteEndElement();
			xtw.WriteEndElement();
			xtw.Close();
			return sw.ToString();
		}
		#endregion

		#region File link
		/// <summary>
		/// Follows the file link of the list before a compile: writes the declaration to the file, or
		/// reads it from the file where that is newer than the last read.
		/// </summary>
		public void UpdateFileLink()
		{
			if (_metaObject == null)
				return;
			// With no link or a blank file name nothing happens, and the previous message stays as
			// it was.
			IFileLink link = _metaObject.GetProperty(FileLink.Guid) as IFileLink;
			if (link == null || link.FileName == null || link.FileName.Trim() == string.Empty)
				return;

			string stMessage = string.Empty;
			try
			{
				if (link.Linkage == LinkType.WriteBeforeCompile)
				{
					// The current text is written to the file as UTF-8 on every call, with no
					// timestamp check.
					File.WriteAllText(link.FileName, ((ITextVarDeclObject)Interface).TextDocument.Text, Encoding.UTF8);
				}
				else if (link.Linkage == LinkType.ReadBeforeCompile)
				{
					// The timestamp is read before the existence check because GetLastWriteTimeUtc
					// does not throw for a missing file; the check after it turns that case into
					// an error message.
					long lTimestamp = File.GetLastWriteTimeUtc(link.FileName).Ticks;
					if (!File.Exists(link.FileName))
						throw new FileNotFoundException(link.FileName);
					// Any difference from the timestamp stored at the last read, even an older
					// file, triggers a reread.
					if (lTimestamp != link.TimeStamp)
					{
						// This instance is a read copy, so the new text goes through a copy
						// checked out for modification.
						IMetaObject moModify = SystemInstances.ObjectMgr.GetObjectToModify(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
						try
						{
							((ITextVarDeclObject)((GVLObject)moModify.Object).Interface).TextDocument.Text = File.ReadAllText(link.FileName);
							IFileLink linkModify = moModify.GetProperty(FileLink.Guid) as IFileLink;
							if (linkModify != null)
								linkModify.TimeStamp = lTimestamp;
						}
						finally
						{
							// Runs in finally so the checked-out object is always handed back,
							// even when reading the file throws.
							SystemInstances.ObjectMgr.SetObject(moModify, true, null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Single quotes become double quotes because the message ends up inside {warning
				// '...'}.
				stMessage = ex.Message.Replace("'", "\"");
			}

			// The model is rebuilt only when the message changes: an error shows up once, and a
			// success after an error clears the warning.
			if (stMessage != _stLinkedFileMessage)
			{
				_stLinkedFileMessage = stMessage;
				SystemInstances.LanguageModelMgr.PutLanguageModel(this, true);
			}
		}
		#endregion

		#region IArchivable Members
		public bool AcceptsChildObject(Type childObjectType)
		{
			return Common.AcceptsChildObject(childObjectType);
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

		#region IEmbeddedObjectsHolder Members
		public IEmbeddedObject[] EmbeddedObjects
		{
			// Only the declaration object is embedded; a null _interface still gives a one-element
			// array.
			get { return new IEmbeddedObject[] { _interface }; }
		}

		public IUniqueIdGenerator UniqueIdGenerator
		{
			get { return _idGen; }
		}
		#endregion

		#region IFindReplace Members
		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			// Find and replace go to the embedded object when it supports the interface; otherwise
			// null is returned, and Replace does nothing.
			IFindReplace findReplace = _interface as IFindReplace;
			if (findReplace == null)
				return null;
			return findReplace.GetSearchableTextBlocks();
		}

		public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
		{
			IFindReplace2 findReplace = _interface as IFindReplace2;
			if (findReplace == null)
				return null;
			return findReplace.GetSearchableTextBlocks(nPosition, nLength);
		}

		public void Replace(long nPosition, int nLength, string stReplacement)
		{
			IFindReplace findReplace = _interface as IFindReplace;
			if (findReplace == null)
				return;
			findReplace.Replace(nPosition, nLength, stReplacement);
		}
		#endregion

		#region IGenericInterfaceExtensionProvider Members
		public void RaiseEvent(string stEvent, XmlDocument eventData)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
			else
				throw new NotImplementedException();
		}

		public void AttachToEvent(string stEvent, GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
			else
				throw new NotImplementedException();
		}

		public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
			else
				throw new NotImplementedException();
		}

		public bool IsFunctionAvailable(string stFunction)
		{
			// Returns false instead of throwing when no provider was created.
			return _baseGenericInterfaceExtensionProvider != null && _baseGenericInterfaceExtensionProvider.IsFunctionAvailable(stFunction);
		}

		public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				return _baseGenericInterfaceExtensionProvider.CallFunction(stFunction, functionData);
			throw new NotImplementedException();
		}
		#endregion
	}
}
