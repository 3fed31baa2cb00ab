/*
 * Keeps a declaration object whose text mirrors a variable list taken either from a referenced GVL
 * in the same project or from an XML file, and exposes that text to the language model,
 * find/replace and a generic XML function interface. Setting SenderGVLGuid records the reference
 * and calls UpdateInterface, which either copies the GVL's declaration text or runs Import, and
 * both paths end in SetText, which puts a header naming the source and protocol above the text.
 * Import reads the file only when its last-write ticks differ from the stored timestamp, and
 * writes the new text and properties through an editable copy of the object. Static handlers on
 * the object manager re-assign the reference of each list that points at a modified or renamed
 * GVL, and reset the timestamp of file-linked lists so their next Import rereads the file.
 * MetaObject must be set before SenderGVLGuid, UpdateInterface or Import can do their work.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Collections.Generic;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.GVLObject;

namespace PELTELOR.ElreVia.NVLObject
{
	[TypeGuid("{722BC402-E00B-490a-8138-0A7D01B3426E}")]
	[StorageVersion("3.3.0.0")]
	public class NVLObject : GenericObject2, INVLObject3, ILanguageModelProviderWithDependencies,
		IFindReplace2, IGenericInterfaceExtensionProvider
	{
		#region Member declarations
		// XML element names
		const string XML_GVL = "GVL";
		const string XML_NAME = "Name";
		const string XML_DECLARATIONS = "Declarations";
		const string XML_NETVARSETTINGS = "NetvarSettings";
		const string XML_PROTOCOL = "Protocol";

		/// <summary>
		/// Object guid of the referenced sender GVL, where Guid.Empty means no reference;
		/// UpdateInterface and SetText read it directly, while SenderGVLGuid also reports Empty
		/// once the object can no longer be read.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("ReferenceGuidGVL")]
		[StorageVersion("3.3.0.0")]
		Guid _referenceGuidGVL;

		/// <summary>
		/// Full name of the sender GVL, taken when the reference is set; SetText shows it with a
		/// NotAvailable suffix when no guid is held.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("SenderGVLName")]
		[StorageVersion("3.3.0.0")]
		string _stSenderGVL;

		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("TaskName")]
		string _stTaskName;

		[DefaultSerialization("GuidTaskSlot")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		Guid _guidTaskSlot;

		/// <summary>
		/// Path read by Import when _bImportFromFile is set; SetText and the FileNotImported
		/// message also show it.
		/// </summary>
		[DefaultSerialization("ImportFileName")]
		[StorageVersion("3.4.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		string _stImportFileName;

		/// <summary>
		/// Last-write time in ticks of the import file at the last import; DateTime.MinValue.Ticks,
		/// set by the constructor and by OnObjectModified, keeps Import from treating the file as
		/// unchanged.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("ImportFileTimestamp")]
		[StorageVersion("3.4.0.0")]
		long _lImportFileTimestamp;

		/// <summary>
		/// Properties parsed from the import file; NetVarProperties returns them in file mode, and
		/// each Import replaces them while carrying over their start and end task slot guids.
		/// </summary>
		[StorageVersion("3.4.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("ImportNetVarProperties")]
		INetVarProperties _ImportedNetVarProperties;

		/// <summary>
		/// Selects the text source: true for the import file, false for the referenced GVL.
		/// </summary>
		[DefaultSerialization("ImportFromFile")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.4.0.0")]		
		bool _bImportFromFile;

		/// <summary>
		/// Embedded declaration object holding the list's text; editing, find/replace and the
		/// language model all go through it.
		/// </summary>
		IVarDeclObject _interface;		
		IMetaObject _metaObject;
		LocalUniqueIdGenerator _idGen;
		IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;
		/// <summary>
		/// Warning placed in front of the declaration snippet by GetLanguageModel; it is empty when
		/// the last UpdateFileLink import succeeded.
		/// </summary>
		string _stLinkedFileMessage;

		/// <summary>
		/// Component type ids passed to ComponentManager.CreateInstance, plus the namespace guid
		/// returned by NamespaceGuid.
		/// </summary>
		private static readonly Guid GUID_VARDECLOBJECT = new Guid("{A9ED5B7E-75C5-4651-AF16-D2C27E98CB94}");
		private static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");
		private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
		private static readonly Guid GUID_NETVARPROPERTIES = new Guid("{8F15AD89-8DD4-4cde-8CE8-E2F84059ACB3}");
		#endregion

		#region Constructor and Factory Init
		/// <summary>
		/// Starts with no reference, no task slot and no import file, and with the timestamp at
		/// DateTime.MinValue.Ticks so the first Import does not take the unchanged-file shortcut.
		/// Assigning through the Interface property also makes this object the owner of the new
		/// declaration object.
		/// </summary>
		public NVLObject()
		{
			_referenceGuidGVL = Guid.Empty;
			_stSenderGVL = string.Empty;
			_stTaskName = string.Empty;
			_guidTaskSlot = Guid.Empty;
			_stImportFileName = string.Empty;
			_lImportFileTimestamp = DateTime.MinValue.Ticks;
			_idGen = new LocalUniqueIdGenerator();
			_stLinkedFileMessage = string.Empty;

			Interface = (IVarDeclObject) ComponentManager.Singleton.CreateInstance(GUID_VARDECLOBJECT);
			// A failed creation is swallowed and leaves the field null, so RaiseEvent,
			// AttachToEvent and DetachFromEvent then throw NotImplementedException instead of
			// forwarding.
			try
			{
				_baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider) ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
			}
			catch
			{
				// GenericInterfaceExtensionProvider not available
			}
		}

		/// <summary>
		/// Hooks the object manager's modified and renamed events once for the type. If the manager
		/// does not exist yet, it waits on SystemInstanceCreated, whose handler registers the same
		/// two handlers and then unsubscribes itself.
		/// </summary>
		static NVLObject()
		{			
			// Register events as soon as the ObjectMgr is available
			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName))
			{
				// already available: register
				PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectModified);
				PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.ObjectRenamed += new ObjectRenamedEventHandler(OnObjectRenamed);
			}
			else
			{
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(InstanceFactory_SystemInstanceCreated);
			}
		}

		static void InstanceFactory_SystemInstanceCreated(object sender, EventArgs e)
		{
			// SystemInstanceCreated fires for every system instance, so the handler checks for the
			// object manager each time and stays attached until the manager appears.
			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName))
			{
				// object manager available: remove inits and register
				PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectModified);
				PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.ObjectRenamed += new ObjectRenamedEventHandler(OnObjectRenamed);
				// A new delegate to the same static method compares equal to the one added
				// earlier, so this removes that subscription.
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(InstanceFactory_SystemInstanceCreated);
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
			set
			{
				// The value must not be null, because OwnerObject is set on it right away.
				_interface = value;
				// Tell interface object about owner
				_interface.OwnerObject = this;
			}
		}

		public Guid guidTaskSlot
		{
			get { return _guidTaskSlot; }
			set { _guidTaskSlot = value; }
		}

		public Guid SenderGVLGuid
		{
			get
			{
				// Resolves the stored guid each time and reports Guid.Empty when the object can't
				// be read or the lookup throws, so ReferenceChanged treats a deleted GVL as no
				// reference; the stored field itself is not cleared.
				Guid guidLocalValue = _referenceGuidGVL;
				if (guidLocalValue != Guid.Empty)
				{
					try
					{
						IMetaObject target = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, guidLocalValue);
						if (target == null)
							guidLocalValue = Guid.Empty;
					}
					catch
					{
						guidLocalValue = Guid.Empty;
					}
				}
				return guidLocalValue;
			}
			set
			{
				// Ignored while no meta object is attached, because both the full-name lookup and
				// UpdateInterface need its project handle.
				if (_metaObject != null)
				{
					_referenceGuidGVL = value;
					if (_referenceGuidGVL != Guid.Empty)
						_stSenderGVL = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetFullName(_metaObject.ProjectHandle, value);
					else
						_stSenderGVL = string.Empty;

					// Rebuilds the text from the new reference; with Guid.Empty this writes the
					// header over an empty VAR_GLOBAL block, and in file mode it reruns the import
					// instead.
					UpdateInterface();
				}
			}
		}

		/// <summary>
		/// Only stores the path and the mode; the file is not read until UpdateInterface or
		/// UpdateFileLink calls Import.
		/// </summary>
		public void SetImportFromFile(string stFileName, bool bImportFromFile)
		{
			_stImportFileName = stFileName;
			_bImportFromFile = bImportFromFile;
		}

		public string GetImportFromFile(out bool bImportFromFile)
		{
			bImportFromFile = _bImportFromFile;
			return _stImportFileName;
		}

		public long ImportFileTimeStamp
		{
			get { return _lImportFileTimestamp; }
			set { _lImportFileTimestamp = value; }
		}

		public string SenderGVLName
		{
			get { return _stSenderGVL; }
		}

		public string TaskName
		{
			get { return _stTaskName; }
			set { _stTaskName = value; }
		}

		public INetVarProperties NetVarProperties
		{
			get
			{
				// In file mode the stored imported instance is returned, after its TaskName is
				// overwritten with this object's, so the stored properties themselves change.
				if (_bImportFromFile)
				{
					if (_ImportedNetVarProperties != null)
						_ImportedNetVarProperties.TaskName = TaskName;
					return _ImportedNetVarProperties;
				}
				// In reference mode a clone of the GVL's properties is built; a missing target, a
				// target that isn't a GVL, or any exception gives null.
				try
				{
					IMetaObject target = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _referenceGuidGVL);
					if (target == null)
						return null;
					IGVLObject2 gvl = target.Object as IGVLObject2;
					if (gvl == null)
						return null;

					// Return a clone so that the GVL does not get modified
					INetVarProperties properties = (INetVarProperties)((ICloneable)gvl.NetVarProperties).Clone();
					properties.TaskName = TaskName;
					return properties;
				}
				catch
				{
					return null;
				}
			}

			// The value is stored even in reference mode, where the getter ignores it.
			set
			{
				_ImportedNetVarProperties = value;
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Replaces the task slot guid with a newly generated one.
		/// </summary>
		public void CreateGuids()
		{
			_guidTaskSlot = Guid.NewGuid();
		}
		#endregion

		#region INVLObject3 Members

		public IVarDeclObject VarDeclObject
		{
			get { return Interface; }
		}
		#endregion

		#region IOObject Members

		public bool CanRename
		{
			get { return true; }
		}

		#endregion

		#region IHasNamespace Members

		public Guid Namespace
		{
			get { return NVLObject.NamespaceGuid; }
		}

		public static Guid NamespaceGuid
		{
			get { return GUID_POUNAMESPACE; }
		}

		public static Guid TypeGuid
		{
			// The class carries a single TypeGuid attribute, so element 0 of the lookup is that
			// attribute.
			get { return ((TypeGuidAttribute)typeof(NVLObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; }
		}
		#endregion

		#region IEditable Members
		/// <summary>
		/// Both editing helpers forward to the declaration object and return null when there is
		/// none.
		/// </summary>
		public string GetPositionText(long nPosition)
		{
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

		/// <summary>
		/// Lists the parent only when it is an application object; no parent, a parent stub that
		/// can't be found, or any other parent type gives an empty array.
		/// </summary>
		public Guid[] ObjectsToUpdate
		{
			get
			{				
				if(_metaObject.ParentObjectGuid != Guid.Empty)
				{
					IMetaObjectStub parent = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
					if (parent == null || parent.ObjectGuid == Guid.Empty || !typeof(IApplicationObject).IsAssignableFrom(parent.ObjectType))
						return new Guid[] {};
					return new Guid[] { _metaObject.ParentObjectGuid };
				}
				return new Guid[] {};
			}
		}
		#endregion

		#region ILanguageModelProvider Members
		/// <summary>
		/// Builds an XML string: a language-model element carrying application-id or plclogic-id,
		/// depending on the parent's type, and library-id for library projects, around a
		/// global-interface element with this object's id and name and the embedded object's
		/// declaration and implementation snippets as interface and body.
		/// </summary>
		public string GetLanguageModel()
		{
			if(_metaObject == null)
				throw new System.InvalidOperationException("This object does not belong to a meta object.");

			Guid guidApplicationId = Guid.Empty;
			Guid guidPlcLogicId = Guid.Empty;

			// At most one of the two parent ids gets set; a parent of any other type leaves both
			// empty, and neither attribute is written.
			if (_metaObject.ParentObjectGuid != Guid.Empty)
			{
				IMetaObject meta = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
				Debug.Assert(meta != null);
				if (meta.Object is IApplicationObject)
					guidApplicationId = meta.ObjectGuid;
				else if (meta.Object is IPlcLogicObject)
					guidPlcLogicId = meta.ObjectGuid;
			}

			// generate xml
			StringWriter sw = new StringWriter();
			XmlTextWriter xtw = new XmlTextWriter(sw);
			xtw.WriteStartElement("language-model");
			if (guidApplicationId != Guid.Empty)
				xtw.WriteAttributeString("application-id", guidApplicationId.ToString());
			if (guidPlcLogicId != Guid.Empty)
				xtw.WriteAttributeString("plclogic-id", guidPlcLogicId.ToString());
			IProject project = PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
			Debug.Assert(project != null);
			if (project.Library)
				xtw.WriteAttributeString("library-id", project.Id);
			xtw.WriteStartElement("global-interface");
			xtw.WriteAttributeString("id", XmlConvert.ToString(_metaObject.ObjectGuid));
			xtw.WriteAttributeString("name", _metaObject.Name);
			string stDecl = ((ILanguageModelSnippetProvider)Interface).GetDeclarationSnippet();
			string stBody = ((ILanguageModelSnippetProvider)Interface).GetImplementationSnippet();

			if (stDecl != null)
			{
				// A pending file-link warning goes in front of the declaration as a {warning
				// '...'} line, so a failed import shows the FileNotImported text there, followed
				// by the last imported declaration.
				if (_stLinkedFileMessage != string.Empty)
				{
					stDecl = stDecl.Insert(0, "\r\n{warning '" + _stLinkedFileMessage + "'}\r\n");
				}

				xtw.WriteElementString("interface", stDecl);
			}
			if (stBody != null)
				xtw.WriteElementString("body", stBody);

			xtw.WriteEndElement();
			xtw.WriteEndElement();
			// Closing flushes the writer so that the StringWriter holds the finished document
			// before ToString.
			xtw.Close();
			return sw.ToString();
		}
		#endregion

		#region Import from file
		/// <summary>
		/// Verifies if the linked file is still up to date, imports the new content and updates the language model if required.
		/// </summary>
		public void UpdateFileLink()
		{	
			if (!_bImportFromFile)
				return;

			string stMessage = string.Empty;
			// Import returns true both for an unchanged file and for a successful reimport, so a
			// message is only produced for a missing file, an unusable format or an exception.
			if (!Import())
			{
				stMessage = string.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileNotImported"), _stImportFileName);
			}

			// The language model is published again only when the message changes, for example
			// from empty to FileNotImported on the first failure and back to empty after the next
			// success; repeated failures with the same file name publish nothing.
			if (stMessage != _stLinkedFileMessage)
			{
				_stLinkedFileMessage = stMessage;
				PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.PutLanguageModel(this, true);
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

		/// <summary>
		/// The declaration object is the only embedded object.
		/// </summary>
		public IEmbeddedObject[] EmbeddedObjects
		{
			get { return new IEmbeddedObject[] { _interface }; }			
		}


		public IUniqueIdGenerator UniqueIdGenerator
		{
			get { return _idGen; }
		}
		#endregion

		#region IFindReplace Members

		/// <summary>
		/// Returns null when the declaration object does not support find/replace.
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			IFindReplace findReplace = _interface as IFindReplace;
			if (findReplace == null)
				return null;
			return findReplace.GetSearchableTextBlocks();
		}

		#endregion

		#region IFindReplace2 Members

		/// <summary>
		/// Prefers a direct IFindReplace2 call on the declaration object; failing that, if it
		/// offers the generic GetSearchableTextBlocks function, it sends an XML request and parses
		/// the reply. With neither available, or with no declaration object, the result is null.
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
		{
			SearchableTextBlock[] result = null;
			if (_interface != null && _interface is IFindReplace2)
			{
				result = ((IFindReplace2)_interface).GetSearchableTextBlocks(nPosition, nLength);
			}
			else if (_interface != null && _interface is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)_interface).IsFunctionAvailable("GetSearchableTextBlocks"))
			{

				// The request has the shape CallFunction in this class reads: an Input root with
				// nPosition and nLength text children, e.g. position 120 and length 5 become
				// <nPosition>120</nPosition><nLength>5</nLength>.
				XmlDocument inputDoc = new XmlDocument();
				inputDoc.AppendChild(inputDoc.CreateElement("Input"));
				inputDoc.DocumentElement.AppendChild(inputDoc.CreateElement("nPosition"));
				inputDoc.DocumentElement["nPosition"].InnerText = nPosition.ToString();
				inputDoc.DocumentElement.AppendChild(inputDoc.CreateElement("nLength"));
				inputDoc.DocumentElement["nLength"].InnerText = nLength.ToString();

				XmlDocument outputDoc = ((IGenericInterfaceExtensionProvider)_interface).CallFunction("GetSearchableTextBlocks", inputDoc);

				List<SearchableTextBlock> searchableTextBlocks = new List<SearchableTextBlock>();

				// Only element children named SearchableTextBlock become blocks; text, comments
				// and other elements are skipped.
				foreach (XmlNode searchableTextBlockNode in outputDoc.DocumentElement.ChildNodes)
				{
					if (!(searchableTextBlockNode is XmlElement))
						continue;
					if (searchableTextBlockNode.Name != "SearchableTextBlock")
						continue;

					SearchableTextBlock searchableTextBlock = new SearchableTextBlock();

					// A missing Text element leaves Text null.
					searchableTextBlock.Text = ((XmlElement)searchableTextBlockNode)["Text"] != null ? ((XmlElement)searchableTextBlockNode)["Text"].InnerText : null;
					if (((XmlElement)searchableTextBlockNode)["PositionIds"] != null)
					{
						List<long> tmpPositionIds = new List<long>();
						foreach (XmlNode userNode in ((XmlElement)searchableTextBlockNode)["PositionIds"].ChildNodes)
						{
							if (!(userNode is XmlElement))
								continue;
							if (userNode.Name != "PositionId")
								continue;

							long tmpValue = 0;
							// Ids that don't parse as long are dropped, so the array can be
							// shorter than the number of PositionId elements, and a missing
							// PositionIds container gives null rather than an empty array; offsets
							// below follow the same rule.
							if (long.TryParse(((XmlElement)userNode).InnerText, out tmpValue))
							{
								tmpPositionIds.Add(tmpValue);
							}
						}
						searchableTextBlock.PositionIds = tmpPositionIds.ToArray();
					}
					else
						searchableTextBlock.PositionIds = null;

					if (((XmlElement)searchableTextBlockNode)["PositionOffsets"] != null)
					{
						List<int> tmpPositionOffsets = new List<int>();
						foreach (XmlNode scopeNode in ((XmlElement)searchableTextBlockNode)["PositionOffsets"].ChildNodes)
						{
							if (!(scopeNode is XmlElement))
								continue;
							if (scopeNode.Name != "PositionOffset")
								continue;

							int tmpValue = 0;
							if (int.TryParse(((XmlElement)scopeNode).InnerText, out tmpValue))
							{
								tmpPositionOffsets.Add(tmpValue);
							}
						}
						searchableTextBlock.PositionOffsets = tmpPositionOffsets.ToArray();
					}
					else
						searchableTextBlock.PositionOffsets = null;

					searchableTextBlocks.Add(searchableTextBlock);
				}

				result = searchableTextBlocks.ToArray();
			}

			return result;
		}
		#endregion

		#region IFindReplace Members

		/// <summary>
		/// Does nothing when the declaration object does not support find/replace.
		/// </summary>
		public void Replace(long nPosition, int nLength, string stReplacement)
		{
			IFindReplace findReplace = _interface as IFindReplace;
			if (findReplace == null)
				return;
			findReplace.Replace(nPosition, nLength, stReplacement);
		}
		#endregion

		#region IGenericInterfaceExtensionProvider Members

		/// <summary>
		/// The three event methods only forward to the optional base provider and throw
		/// NotImplementedException when it could not be created.
		/// </summary>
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

		/// <summary>
		/// GetSearchableTextBlocks is the only function offered, and the name must match exactly,
		/// case included.
		/// </summary>
		public bool IsFunctionAvailable(string stFunction)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");

			string function = stFunction;
			switch (function)
			{
				case "GetSearchableTextBlocks":
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns an Output document in every case; an unknown function name leaves it empty
		/// instead of throwing.
		/// </summary>
		public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");
			if (functionData == null)
				throw new ArgumentNullException("functionData");

			XmlDocument returnValue = new XmlDocument();
			returnValue.AppendChild(returnValue.CreateElement("Output"));

			string function = stFunction;
			switch (function)
			{
				case "GetSearchableTextBlocks":
					{
						// Both input elements must be present and hold numbers, otherwise the
						// element access or Parse throws to the caller.
						long nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
						int nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);
						SearchableTextBlock[] searchableTextBlocks = GetSearchableTextBlocks(nPosition, nLength);
						// Writes the reverse of the parsing in GetSearchableTextBlocks and omits
						// null Text and null arrays, so after a round trip nulls stay null and
						// empty arrays stay empty.
						if (searchableTextBlocks != null)
						{
							foreach (SearchableTextBlock searchableTextBlock in searchableTextBlocks)
							{
								XmlElement searchableTextBlockElement = returnValue.CreateElement("SearchableTextBlock");
								returnValue.DocumentElement.AppendChild(searchableTextBlockElement);

								if (searchableTextBlock.Text != null)
								{
									XmlElement textElement = returnValue.CreateElement("Text");
									searchableTextBlockElement.AppendChild(textElement);
									textElement.InnerText = searchableTextBlock.Text;
								}
								if (searchableTextBlock.PositionIds != null)
								{
									XmlElement usersElement = returnValue.CreateElement("PositionIds");
									searchableTextBlockElement.AppendChild(usersElement);
									foreach (long user in searchableTextBlock.PositionIds)
									{
										XmlElement userElement = returnValue.CreateElement("PositionId");
										usersElement.AppendChild(userElement);
										userElement.InnerText = user.ToString();
									}
								}
								if (searchableTextBlock.PositionOffsets != null)
								{
									XmlElement scopesElement = returnValue.CreateElement("PositionOffsets");
									searchableTextBlockElement.AppendChild(scopesElement);
									foreach (int scope in searchableTextBlock.PositionOffsets)
									{
										XmlElement scopeElement = returnValue.CreateElement("PositionOffset");
										scopesElement.AppendChild(scopeElement);
										scopeElement.InnerText = scope.ToString();
									}
								}
							}
						}
					}
					break;
			}

			return returnValue;
		}

		#endregion

		#region Event Handlings
		/// <summary>
		/// Since GVLs can be referenced, this method checks if the modified object has NVLs that reference it.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PELTELOR.ElreVia.Core.Objects.ObjectModifiedEventArgs"/> instance containing the event data.</param>
		static void OnObjectModified(Object sender, ObjectModifiedEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");
			// Runs for every modified object; ReferenceChanged returns at once unless the object
			// is a GVL.
			ReferenceChanged(e.ProjectHandle, e.ObjectGuid);	

			IMetaObjectStub metaStub = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);

			// Check if the modified object is an NVL object
			if (typeof(INVLObject).IsAssignableFrom(metaStub.ObjectType))
			{
				if (e.Editor != null && typeof(INVLObject).IsAssignableFrom(e.Editor.GetType()))
					// Change came from a save and shouldn't be resaved
					return;

				IMetaObject targetMeta = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);
				INVLObject3 target = targetMeta.Object as INVLObject3;
				bool bImportFromFile;
				target.GetImportFromFile(out bImportFromFile);
				// For a file-linked list, an editable copy gets its timestamp reset to
				// DateTime.MinValue.Ticks and is stored back, so the next Import rereads the file
				// instead of returning early.
				if (bImportFromFile)
				{
					targetMeta = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToModify(targetMeta);
					target = targetMeta.Object as INVLObject3;
					target.ImportFileTimeStamp = DateTime.MinValue.Ticks;
					PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.SetObject(targetMeta, true, target);
				}
			}
		}

		/// <summary>
		/// A rename changes the GVL's full name, so lists that reference it are refreshed the same
		/// way as after a modification.
		/// </summary>
		static void OnObjectRenamed(Object sender, ObjectRenamedEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");
			ReferenceChanged(e.ProjectHandle, e.ObjectGuid);
		}

		/// <summary>
		/// Scans every object in the project for lists whose resolved SenderGVLGuid equals the
		/// changed GVL and assigns that same guid again on an editable copy; the setter fetches the
		/// full name again and rebuilds the text, and SetObject stores the result. A GVL with null
		/// NetVarProperties is left alone.
		/// </summary>
		static void ReferenceChanged(int nProjectHandle, Guid ObjectGuid)
		{
			IMetaObjectStub metaStub = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, ObjectGuid);
			if (typeof(IGVLObject2).IsAssignableFrom(metaStub.ObjectType))
			{
				IMetaObject targetMeta = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, ObjectGuid);
				IGVLObject2 GVL = (IGVLObject2)targetMeta.Object;
				if (GVL.NetVarProperties == null)
					return;

				Guid[] allObjects = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
				foreach (Guid guidObject in allObjects)
				{
					IMetaObjectStub metaStubLocal = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
					if (typeof(INVLObject).IsAssignableFrom(metaStubLocal.ObjectType))
					{
						IMetaObject nvlMetaObj = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidObject);
						NVLObject nvlObj = (NVLObject)nvlMetaObj.Object;

						// SenderGVLGuid is Empty for references that no longer resolve, so the
						// first check skips those lists before the guid comparison.
						if (nvlObj.SenderGVLGuid != Guid.Empty && targetMeta.ObjectGuid == nvlObj.SenderGVLGuid)
						{
							nvlMetaObj = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, nvlMetaObj.ObjectGuid);
							nvlObj = nvlMetaObj.Object as NVLObject;
							nvlObj.SenderGVLGuid = targetMeta.ObjectGuid;
							PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.SetObject(nvlMetaObj, true, nvlObj);
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks parent links upward from guidParent and returns the first object that is a device;
		/// null results when an ancestor can't be read or the top is reached without finding one.
		/// </summary>
		public static IDeviceObject FindDeviceObject(int nProjectHandle, Guid guidParent)
		{
			// Search for DeviceObject
			while (guidParent != Guid.Empty)
			{
				IMetaObject meta = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidParent);
				if (meta == null)
					return null;
				if (meta.Object is IDeviceObject)
					return meta.Object as IDeviceObject;

				guidParent = meta.ParentObjectGuid;
			}
			return null;
		}
		#endregion
		
		/// <summary>
		/// In reference mode, each failure to resolve the GVL writes the header over an empty
		/// VAR_GLOBAL block, and success copies the GVL's declaration text verbatim under this
		/// list's header. In file mode, the text is replaced by the FileNotImported message only
		/// when the file is missing or Import fails, because a successful Import has already
		/// written the text.
		/// </summary>
		public void UpdateInterface()
		{
			if (!_bImportFromFile)
			{
				if (_referenceGuidGVL == Guid.Empty)
				{
					SetText(string.Empty);
					return;
				}

				IMetaObject gvlMeta = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _referenceGuidGVL);
				if (gvlMeta == null)
				{
					SetText(string.Empty);
					return;
				}

				IGVLObject2 Gvl = gvlMeta.Object as IGVLObject2;
				if (Gvl == null)
				{
					SetText(string.Empty);
					return;
				}

				IVarDeclObject gvlInterface = Gvl.Interface;
				// The GVL's declaration object must be text based, otherwise this cast throws.
				SetText(((ITextVarDeclObject)gvlInterface).TextDocument.Text);
			}
			else
			{
				if (!File.Exists(_stImportFileName) || !Import())
					SetText(string.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileNotImported"), _stImportFileName));
			}
		}

		/// <summary>
		/// Returns true without reading when the file's last-write ticks equal the stored
		/// timestamp. Otherwise it needs an application object as parent, a root GVL element with
		/// non-empty Declarations, and a NetvarSettings child the application can accept; any other
		/// outcome or exception returns false and leaves the object unchanged unless the write
		/// below has already happened.
		/// </summary>
		private bool Import()
		{
			long lLastWriteTime;
			IApplicationObject3 ApplicationObject;
			IMetaObject ApplicationMeta;
			XmlDocument XmlImportDoc;
			XmlNode GvlRootNode;
			INetVarProperties3 NetVarProperties;
			string stGVLText;
			INetVarTargetSettings NetVarTargets;
			NVLObject newNVLObject;
			bool bEdit;

			try
			{
				if (File.Exists(_stImportFileName) == false)
					return false;

				lLastWriteTime = File.GetLastWriteTime(_stImportFileName).Ticks;

				if (_lImportFileTimestamp == lLastWriteTime)
					return true;

				ApplicationMeta = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
				if (ApplicationMeta == null)
					return false;
				// The parent must be an application, because the net variable target settings are
				// read from it.
				if (!typeof(IApplicationObject).IsAssignableFrom(ApplicationMeta.Object.GetType()))
					return false;
				ApplicationObject = ApplicationMeta.Object as IApplicationObject3;

				// Load File
				XmlImportDoc = new XmlDocument();
				// With no resolver set, the document does not fetch any external resources the
				// file refers to while it loads.
				XmlImportDoc.XmlResolver = null;
				XmlImportDoc.Load(_stImportFileName);
				if (XmlImportDoc.HasChildNodes == false)
					return false;

				//check if root node exists
				GvlRootNode = null;
				// Only top-level element nodes are searched for the root, so a declaration or
				// comments before it are passed over.
				foreach (XmlNode n in XmlImportDoc.ChildNodes)
				{
					if (n.NodeType == XmlNodeType.Element && n.Name == XML_GVL)
					{
						GvlRootNode = n;
						break;
					}
				}
				if (GvlRootNode == null)
					return false;

				NetVarProperties = null;

				stGVLText = string.Empty;

				// Read Global var list and NetVarSettings if available
				foreach (XmlNode GVLChild in GvlRootNode.ChildNodes)
				{
					if (GVLChild.Name == XML_DECLARATIONS)
					{
						stGVLText = GVLChild.InnerText;
					}
					else if (GVLChild.Name == XML_NETVARSETTINGS)
					{
						NetVarTargets = ApplicationObject.NetVarTargetSettings;
						if (NetVarTargets == null)
							return false;

						NetVarProperties = (INetVarProperties3)ComponentManager.Singleton.CreateInstance(GUID_NETVARPROPERTIES);
						if (NetVarProperties == null)
							return false;			

						// import start/end task slot
						if (!NetVarProperties.Import(GvlRootNode))
							return false;										

						//transfer start/end guids
						if (_ImportedNetVarProperties != null)
						{
							NetVarProperties.guidTaskStartSlot = _ImportedNetVarProperties.guidTaskStartSlot;
							NetVarProperties.guidTaskEndSlot = _ImportedNetVarProperties.guidTaskEndSlot;
						}						
					}
				}
				if (NetVarProperties == null || string.IsNullOrEmpty(stGVLText))
					return false;

				// try to save changes to local object
				newNVLObject = null;
				bEdit = false;
				// An object already opened for modification is changed in place, and its holder
				// stores it; otherwise an editable copy is fetched and stored with SetObject
				// below.
				if (_metaObject.IsToModify)
				{
					// in edit mode: simply edit
					newNVLObject = _metaObject.Object as NVLObject;
				}
				else
				{
					bEdit = true;
					newNVLObject = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToModify(_metaObject).Object as NVLObject;
				}
				if (newNVLObject == null)
					return false;
				newNVLObject.NetVarProperties = NetVarProperties;

				newNVLObject.SetText(stGVLText);
				// Storing the file's write time makes the next call with an unchanged file take
				// the early return.
				newNVLObject.ImportFileTimeStamp = File.GetLastWriteTime(_stImportFileName).Ticks;

				if (bEdit)
				{
					PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.SetObject(newNVLObject.MetaObject, true, this);
				}
			}
			catch
			{
				return false;
			}
			return true;						
		}

		/// <summary>
		/// Builds the header from the NVLComment resource, formatted with the sender description
		/// and protocol name, and writes header, a blank line and st into the declaration object;
		/// an empty st gets a bare VAR_GLOBAL and END_VAR block instead.
		/// </summary>
		private void SetText(string st)
		{
			string stSenderGVL = string.Empty;
			string stProtocol = string.Empty;
			try
			{
				if (!_bImportFromFile)
				{
					if (_referenceGuidGVL != Guid.Empty)
					{
						IMetaObject SenderGVLMeta = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _referenceGuidGVL);
						// If the referenced GVL can't be read, the method returns and the current
						// text stays as it is.
						if (SenderGVLMeta == null)
							return;
						IGVLObject2 SenderGVL = SenderGVLMeta.Object as IGVLObject2;
						if (SenderGVL == null)
							return;

						stSenderGVL = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetFullName(SenderGVLMeta.ProjectHandle, SenderGVLMeta.ObjectGuid);
						stProtocol = SenderGVL.NetVarProperties.ProtocolName;
					}
					else
					{
						// Without a reference, the last known name is shown with the NotAvailable
						// text in parentheses after it, and the protocol is shown as NotAvailable.
						stSenderGVL = _stSenderGVL;
						stSenderGVL += "(";
						stSenderGVL += PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NotAvailable");
						stSenderGVL += ")";
						stProtocol = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NotAvailable");
					}
				}
				else
				{
					// In file mode, the sender is described by the ImportedFromFile resource
					// formatted with the import path, and the protocol comes from the imported
					// properties.
					stSenderGVL = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportedFromFile");
					stSenderGVL = string.Format(stSenderGVL, _stImportFileName);
					stProtocol = _ImportedNetVarProperties.ProtocolName;
				}
			}
			catch
			{
				// Any failure, such as null imported or GVL properties, sets both the sender and
				// the protocol to the NotAvailable text, so a header is still written.
				stSenderGVL = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NotAvailable");
				stProtocol = stSenderGVL;
			}

			// now create the interface
			string stComment = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NVLComment");
			stComment = string.Format(stComment, stSenderGVL, stProtocol);

			if (st == string.Empty)
				((ITextVarDeclObject)Interface).TextDocument.Text = stComment + "\r\n\r\nVAR_GLOBAL\r\nEND_VAR";
			else
				((ITextVarDeclObject)Interface).TextDocument.Text = stComment + "\r\n\r\n" + st;
		}
		

	}
}
