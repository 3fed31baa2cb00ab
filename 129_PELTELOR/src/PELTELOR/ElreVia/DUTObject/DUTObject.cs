/*
 * A data unit type object that keeps its whole declaration in one embedded declaration object,
 * created through the component manager. Renames, position texts and content lookups are passed on
 * to that declaration. Static checks validate identifiers, identifier lists and type texts with
 * the language model scanner and parser. The object accepts no children, only an application or no
 * parent, and writes its language model as an XML data-type element.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.DUTObject
{
	/// <summary>
	/// Data unit type (structure, enumeration, alias, union). Its whole text, "TYPE ... END_TYPE",
	/// is the embedded declaration object.
	/// </summary>
	[TypeGuid("{2DB5746D-D284-4425-9F7F-2663A34B0EBC}")]
	[StorageVersion("3.3.0.0")]
	public class DUTObject : GenericObject2, IDUTObject, IObject, ILanguageModelProvider
	{
		private static readonly Guid GUID_VARDECLOBJECT = new Guid("{A9ED5B7E-75C5-4651-AF16-D2C27E98CB94}");
		private static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");

		private IMetaObject _metaObject;
		private IVarDeclObject _interface;
		private LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();

		public DUTObject()
		{
			// The declaration object is created from its type guid and assigned through the
			// Interface setter, so its owner is set from the start.
			this.Interface = (IVarDeclObject)ComponentManager.Singleton.CreateInstance(GUID_VARDECLOBJECT);
		}

		#region Properties

		public IMetaObject MetaObject
		{
			get { return _metaObject; }
			set { _metaObject = value; }
		}

		/// <summary>
		/// The declaration of the type.
		/// </summary>
		[DefaultSerialization("Interface")]
		[DefaultDuplication(DuplicationMethod.Move)]
		[StorageVersion("3.3.0.0")]
		public IVarDeclObject Interface
		{
			get { return _interface; }
			set
			{
				_interface = value;
				// Every assigned declaration, including one restored by serialization, gets this
				// object as its owner; assigning null throws here.
				_interface.OwnerObject = this;
			}
		}

		public IEmbeddedObject[] EmbeddedObjects
		{
			// Returns a new one-element array on each read; the declaration is the only embedded
			// object.
			get { return new IEmbeddedObject[] { _interface }; }
		}

		/// <summary>
		/// Types share the namespace of the POUs, so a type can't take the name of a POU.
		/// </summary>
		public Guid Namespace
		{
			get { return NamespaceGuid; }
		}

		public static Guid NamespaceGuid
		{
			get { return GUID_POUNAMESPACE; }
		}

		public static Guid TypeGuid
		{
			// Reads the guid from this class's own TypeGuid attribute by reflection on every call.
			get { return ((TypeGuidAttribute)typeof(DUTObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; }
		}

		[DefaultSerialization("UniqueIdGenerator")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		[StorageVersion("3.3.0.0")]
		private string UniqueIdGeneratorString
		{
			// The generator's state is kept as a string, so it is stored with the object and
			// copied along on duplication.
			get { return _idGen.StoreToString(); }
			set { _idGen.RestoreFromString(value); }
		}

		public IUniqueIdGenerator UniqueIdGenerator
		{
			get { return _idGen; }
		}

		public bool CanRename
		{
			get { return true; }
		}

		#endregion

		#region Checks

		public bool CheckName(string stName)
		{
			return CheckIdentifier(stName);
		}

		public static bool CheckIdentifier(string stText)
		{
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText, true, true, true, true);
			Debug.Assert(scanner != null);

			IToken token;
			// A positive return from Match counts as an identifier; zero or less counts as none.
			return scanner.Match(TokenType.Identifier, true, out token) > 0;
		}

		/// <summary>
		/// A comma separated list of identifiers (the base types of a structure).
		/// </summary>
		public static bool CheckIdentifierList(string stText)
		{
			Debug.Assert(stText != null);

			// Each part is trimmed before the check, so "A, B" is checked as A and B. An empty
			// part, as in "A,,B" or after a trailing comma, is checked as an empty text.
			foreach (string stPart in stText.Split(','))
			{
				if (!CheckIdentifier(stPart.Trim()))
					return false;
			}
			return true;
		}

		/// <summary>
		/// True where the whole text is one data type (INT, ARRAY [0..9] OF T, a type's name, ...).
		/// </summary>
		public static bool CheckType(string stText)
		{
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText, false, false, false, false);
			Debug.Assert(scanner != null);

			IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
			if (parser.ParseTypeDeclaration() == null)
				return false;

			IToken token = null;
			// A parsed type is not enough: the next token must be the end of the text, so any text
			// left after the type makes the check fail.
			return scanner.GetNext(ref token) == TokenType.EOF;
		}

		#endregion

		#region Relationships

		public bool AcceptsChildObject(Type childObjectType)
		{
			return false;
		}

		/// <summary>
		/// A type stands at the top level (the POUs view) or under an application.
		/// </summary>
		public bool AcceptsParentObject(IObject parentObject)
		{
			return AcceptsParent(parentObject);
		}

		internal static bool AcceptsParent(IObject parentObject)
		{
			// A null parent stands for the top level.
			return parentObject == null || parentObject is IApplicationObject;
		}

		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			// Returns -1 when the parent is rejected, 1 when there are children (which a type
			// never accepts), and 0 otherwise.
			if (!AcceptsParentObject(parentObject))
				return -1;
			if (childObjects != null && childObjects.Length > 0)
				return 1;
			return 0;
		}

		#endregion

		public void HandleRenamed()
		{
			if (_interface != null)
				_interface.HandleRenamed();
		}

		public string GetPositionText(long nPosition)
		{
			return (_interface != null) ? _interface.GetPositionText(nPosition) : null;
		}

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			return (_interface != null) ? _interface.GetContentString(ref nPosition, ref nLength, bWord) : null;
		}

		#region ILanguageModelProvider Members

		/// <summary>
		/// The type's declaration as a data-type element, with the application that the type is in.
		/// </summary>
		public string GetLanguageModel()
		{
			if (_metaObject == null)
				throw new InvalidOperationException("This object does not belong to a meta object.");

			StringWriter sw = new StringWriter();
			XmlTextWriter xtw = new XmlTextWriter(sw);
			xtw.WriteStartElement("language-model");
			// application-id is written only when the direct parent is an application. A type at
			// the top level carries none.
			if (_metaObject.ParentObjectGuid != Guid.Empty)
			{
				IMetaObjectStub parentStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
				if (parentStub != null && typeof(IApplicationObject).IsAssignableFrom(parentStub.ObjectType))
					xtw.WriteAttributeString("application-id", parentStub.ObjectGuid.ToString());
			}
			IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
			// Only objects in a library project get a library-id.
			if (project != null && project.Library)
				xtw.WriteAttributeString("library-id", project.Id);

			xtw.WriteStartElement("data-type");
			xtw.WriteAttributeString("id", XmlConvert.ToString(_metaObject.ObjectGuid));
			xtw.WriteAttributeString("name", _metaObject.Name);
			// Without a declaration snippet, the data-type element has no interface child but
			// still carries the id and name.
			string stDeclaration = _interface.GetDeclarationSnippet();
			if (stDeclaration != null)
				xtw.WriteElementString("interface", stDeclaration);
			xtw.WriteEndElement();

			xtw.WriteEndElement();
			// Closing the writer flushes it, so the StringWriter holds the complete XML before it
			// is read.
			xtw.Close();
			return sw.ToString();
		}

		#endregion
	}
}
