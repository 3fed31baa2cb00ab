/*
 * Defines the data server project object and the factory that creates it. DataServerObject limits
 * which parents and children it accepts, and stores a local unique-id generator and a set of
 * language-model GUIDs with the object. It produces its language model either as XML text or, when
 * the compiler version gate and the builder type allow, as a structured model built through the
 * CodeGeneration classes. Every generating path needs MetaObject set first, because the
 * application GUID and the project are resolved from it. When a new object is created, the factory
 * inserts the data server library and registers a task, using an older task updater when the first
 * attempt throws.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Resources;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfigUtilities;

using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.DataSourceObject {
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{1C0B4213-A24D-4f8e-B72F-4F9D0FC0BBBC}")]
	public class DataServerObject : GenericObject2, 
	   IDataServerObject, 
	   ILanguageModelProvider,
	   IStructuredLanguageModelProvider {
		/// <summary>
		/// The container this object lives in, assigned through MetaObject and read by
		/// ApplicationGuid and every language-model path.
		/// </summary>
		IMetaObject _metaObject;

		#region Properties
		/// <summary>
		/// Resolves the owning application from the project handle and object GUID. It throws
		/// InvalidOperationException both when no meta object is attached and when the lookup
		/// yields Guid.Empty, so the textual generators wrap it in try/catch to get a soft failure.
		/// </summary>
		private Guid ApplicationGuid {
			get {
				if (_metaObject == null)
					throw new InvalidOperationException("This object does not belong to a meta object.");
				Guid guidApplication = Common.GetApplicationGuid(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
				if (guidApplication == Guid.Empty)
					throw new InvalidOperationException("DataSource.ApplicationGuid, Application not found");
				return guidApplication;
			}
		}
		#endregion Properties
		#region Construction and destruction
		public DataServerObject() : base() {
		}
		#endregion Construction and destruction
		#region Status and Misc

		public int CheckRelationships(IObject parentObject, IObject[] childObjects) {
			return Common.CheckRelationShipDataServer(parentObject, childObjects);
		}

		/// <summary>
		/// Renaming is refused; CheckName accepts any name, and HandleRenamed does nothing.
		/// </summary>
		public bool CanRename { get { return false; } }


		/// <summary>
		/// Only child types assignable to IDataSourceObject are accepted, whether they are
		/// interfaces or concrete classes.
		/// </summary>
		public bool AcceptsChildObject(Type childObjectType) {
			return typeof(IDataSourceObject).IsAssignableFrom(childObjectType);
		}

		public Guid Namespace { get { return Guid.Empty; } }

		public void HandleRenamed() { }

		public string GetPositionText (long nPosition) { return null; }

		public IMetaObject MetaObject {
			get { return _metaObject; }
			set { _metaObject = value; }
		}

		public bool CheckName (string stName) { return true;}
		/// <summary>
		/// Creates a scanner over stText and returns true when Match reports an identifier token
		/// with a result above zero.
		/// </summary>
		public static bool CheckIdentifier (string stText) {
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner (stText, true, true,true,true);
			Debug.Assert(scanner != null);
			IToken tok;
			return (scanner.Match(TokenType.Identifier, true, out tok) > 0);
		}

		public IEmbeddedObject[] EmbeddedObjects { get { return null; } }

		public IUniqueIdGenerator UniqueIdGenerator { get { return _idGen; } }

		/// <summary>
		/// Persisted under the name UniqueIdGenerator as a string. Reading serializes _idGen's
		/// state, and writing restores that state into the existing _idGen. The property is marked
		/// for deep duplication.
		/// </summary>
		[DefaultSerialization("UniqueIdGenerator")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication( DuplicationMethod.Deep)]
		string UniqueIdGeneratorString { 
			get { return _idGen.StoreToString (); } 
			set { _idGen.RestoreFromString (value); } 
		}
		/// <summary>
		/// Must be constructed at declaration, because the setter above restores into this instance
		/// instead of replacing it.
		/// </summary>
		LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();
		#endregion Status and Misc

		#region ILanguageModelProvider Members

		/// <summary>
		/// Supplies the fixed entry names that LanguageModelGuidHelper keeps GUIDs for, all drawn
		/// from Names. One entry is derived: CallInitializationFb_InitMethod_GuidName yields
		/// "__DS_CallInit_Fb" + "_" + "FB_Init" = "__DS_CallInit_Fb_FB_Init".
		/// </summary>
		class DataServerLMMEntryProvider: ILanguageModelGuidEntryProvider {
			public string[] EntryNames {
				get{
					return new string[]{
						DataServerObject.Names.InitFb,
						DataServerObject.Names.InitFbMyInit,
						DataServerObject.Names.InitFbFrameManager,
						DataServerObject.Names.CallInitializationFb,
						DataServerObject.Names.CallInitializationGvl,
						DataServerObject.Names.CallInitializationFb_InitMethod_GuidName,
						DataServerObject.Names.ActivateDataServerVar
					};
				}
			}
		}
		#endregion
		#region ILanguageModelProvider Members

		public string GetContentString (ref long nPosition, ref int nLength, bool bWord) { return null; }

		public bool AcceptsParentObject (IObject parentObject) {
			return Common.AcceptsParentObjectDataServer (parentObject, true);
		}

		/// <summary>
		/// Does nothing without a meta object. When the version gate passes and the event args
		/// carry an ILanguageModelBuilder3, the late structured model is generated into a container
		/// and appended to StructuredLanguageModelList. Otherwise, including when e is only the
		/// base args type, the XML text path runs. In the structured path, ApplicationGuid is read
		/// without a catch, so a missing application throws here.
		/// </summary>
		internal void AddLateLanguageModel (AddLanguageModelEventArgs e) {
			if(_metaObject == null) return;

			AddLanguageModelEventArgs2 e2 = e as AddLanguageModelEventArgs2;
			ILanguageModelBuilder3 lmb = null;
			if (e2 != null) {
				lmb = e2.LanguageModelBuilder as ILanguageModelBuilder3;
			}

			// lmb can be non-null only when e2 was non-null, and the Add on e2 below relies on
			// that.
			if (CompilerVersions.GE_V35_1 && lmb != null) {
				CodeGeneration.LanguageModelContainer container = new CodeGeneration.LanguageModelContainer(
				lmb,
				this.ApplicationGuid,
				_metaObject.ObjectGuid,
				_metaObject.ProjectHandle);
				
				CodeGeneration.DataserverLanguageModelLate dslmLate = new CodeGeneration.DataserverLanguageModelLate(
					this,
					container);
				dslmLate.Generate();

				e2.StructuredLanguageModelList.Add(container.Result);
			}else{
				AddLateLanguageModel_Textual(e);
			}
		}

		/// <summary>
		/// Leaves Guid.Empty when the application lookup throws, and contributes output only when
		/// the resolved GUID equals e.ApplicationGuid.
		/// </summary>
		private void AddLateLanguageModel_Textual( AddLanguageModelEventArgs e) {
			Guid guidApplication = Guid.Empty;
			try{
				guidApplication = this.ApplicationGuid;
			}catch{}
			if(guidApplication != e.ApplicationGuid) return;
			
			// Writes one language-model element with application-id, object-id and, for library
			// projects, library-id attributes. The late textual generator then writes the content
			// inside it, and the element is closed before the text is added to the list.
			TextWriter stringWriter = new StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			xmlTextWriter.WriteStartElement("language-model");
			xmlTextWriter.WriteAttributeString("application-id", guidApplication.ToString());
			xmlTextWriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
			IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
			Debug.Assert(proj != null);
			if (proj.Library){
				xmlTextWriter.WriteAttributeString("library-id", proj.Id);
			}
			Obsolete.DataServerLateLanguageModel_Textual classGenerationLate = new Obsolete.DataServerLateLanguageModel_Textual(this, xmlTextWriter);
			classGenerationLate.Generate();

			xmlTextWriter.WriteEndElement();
			xmlTextWriter.Close();
			e.LanguageModelList.AddLanguageModel(stringWriter.ToString());
		}

		/// <summary>
		/// Persisted as LMGuids and duplicated shallowly; the helper is seeded with the entry
		/// provider so it holds GUIDs for exactly the names listed there.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("LMGuids")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		LanguageModelGuidHelper _lmGuids = new LanguageModelGuidHelper (new DataServerLMMEntryProvider());

		public LanguageModelGuidHelper LanguageModelGuids {
			get { return _lmGuids;}
		}

		/// <summary>
		/// A missing meta object throws, but a failed application lookup returns an empty string
		/// instead. The output uses the same language-model wrapper as
		/// AddLateLanguageModel_Textual, filled by the non-late generator.
		/// </summary>
		public string GetLanguageModel() {
			if (_metaObject == null)
				throw new InvalidOperationException("This object does not belong to a meta object.");

			Guid guidApplication = Guid.Empty;
			try{
				guidApplication = this.ApplicationGuid;
			}catch{
				return string.Empty;
			}
			TextWriter stringWriter = new StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			xmlTextWriter.WriteStartElement("language-model");
			xmlTextWriter.WriteAttributeString("application-id", guidApplication.ToString());
			xmlTextWriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
			IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
			Debug.Assert(proj != null);
			if(proj.Library){ //is library
				xmlTextWriter.WriteAttributeString("library-id", proj.Id);
			}
			Obsolete.DataServerLanguageModel_Textual classGeneration = new PELTELOR.ElreVia.DataSourceObject.Obsolete.DataServerLanguageModel_Textual(this, xmlTextWriter);
			classGeneration.Generate();

			xmlTextWriter.WriteEndElement();
			xmlTextWriter.Close();
			// The text is read only after Close has flushed the end element into the StringWriter.
			string result = stringWriter.ToString();

			return result;
		}
		
		#endregion
		
		#region IStructuredLanguageModelProvider Members
		/// <summary>
		/// A null builder throws ArgumentNullException. Below the version gate, or when the builder
		/// is not ILanguageModelBuilder3, the method returns null. Because the meta-object check
		/// comes after that gate, a detached object returns null on the old path and throws on the
		/// new one.
		/// </summary>
		public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmbuilder) {
			if(lmbuilder == null)
				throw new ArgumentNullException("lmbuilder");
			
			ILanguageModelBuilder3 lmb = lmbuilder as ILanguageModelBuilder3;
			if(CompilerVersions.GE_V35_1 && lmb != null) {
				if (_metaObject == null)
					throw new InvalidOperationException("This object does not belong to a meta object.");
				
				CodeGeneration.LanguageModelContainer lm = new CodeGeneration.LanguageModelContainer(
					lmb,
					this.ApplicationGuid,
					_metaObject.ObjectGuid,
					_metaObject.ProjectHandle);

				CodeGeneration.DataserverLanguageModel dslm = new  CodeGeneration.DataserverLanguageModel(this, lm);
				dslm.Generate();
				
				return lm.Result;
			}else{
				return null;
			}
		}
		
		#endregion

		/// <summary>
		/// Fixed identifiers shared by the generators and the GUID entry list. Changing one changes
		/// the entry names handed to LanguageModelGuidHelper, whose GUIDs are persisted under
		/// LMGuids.
		/// </summary>
		internal static class Names {
			public const string GVL = "GVL_DataServer";
			public const string GVLDataServerIntern = "__GVL_DataServer";
			public const string InitFb = "__DataServerInit";
			public const string InitFbInit = "FB_Init";
			public const string InitFbReinit  = "FB_Reinit";
			public const string InitFbMyInit  = "Initialize";
			public const string DataServerFrameManagerFB = "DataServer_FBFrameManager";
			public const string InitFbFrameManager = "__DataServerInitFrameManager";
			public const string StructFrameRegistrationData = "DataServer_StructFrameRegistrationData";
			public const string StructReplacementInfo = "Data_Server.Dataserver_Interfaces.DataServer_StructReplacementInfo";
			public const string DSInitProgram = "__DS_Init_PRG";

			public const string ActivateDataServerVar = "Visu_FctActivateDataServerVar";

			public const string CallInitializationFb = "__DS_CallInit_Fb";
			public const string CallInitializationGvl = "__DS_CallInit_Gvl";
			public static string CallInitializationFb_InitMethod_GuidName{get{return CallInitializationFb + "_" + InitFbInit;}}


		}
	}
	
	
	
	[TypeGuid("{DB30C58B-E0EC-4695-A283-200CFDFC465C}")]
	public class DataServerObjectFactory : IObjectFactory {
		/// <summary>
		/// Type GUID handed to ComponentManager to create the task configuration utilities
		/// component.
		/// </summary>
		static readonly Guid TASK_CONFIG_UTILITIES = new Guid("{2E14C805-0529-4776-A96F-EC7446113CB4}");
		/// <summary>
		/// First inserts the data server library into the application that owns the new object. It
		/// then registers a task through the utilities component. If creating, casting,
		/// initializing or adding throws, Obsolete.TaskUpdater adds the same task with the same
		/// arguments, even when the first attempt failed after Initialize had already run.
		/// </summary>
		public void ObjectCreated(int nProjectHandle, Guid guidObject) {
			LibraryUtility.TryToInsertDataServerLibrary (nProjectHandle, Common.GetApplicationGuid(nProjectHandle, guidObject));

			try {
				ITaskConfigUtilities u = (ITaskConfigUtilities)ComponentManager.Singleton.CreateInstance (TASK_CONFIG_UTILITIES);
				u.Initialize (nProjectHandle, guidObject);
				u.AddTask("DataServer_PRG", "DataServerTask", "dataserver", 50, false);
			} catch {
				Obsolete.TaskUpdater updater = new Obsolete.TaskUpdater (nProjectHandle, guidObject);
				updater.AddTask("DataServer_PRG", "DataServerTask", "dataserver", 50, false);
			}
		}
		/// <summary>
		/// One page is created per factory instance and reused, so every WizardPage and
		/// ObjectNameControl read returns the same controls.
		/// </summary>
		private DataServerConfigWizardPage _wizard = new DataServerConfigWizardPage();
		public Control ObjectNameControl { get { return _wizard.NameControl;} }
		public System.Drawing.Icon LargeIcon { get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.DataSourceObject.Resources.DataServerLarge.ico"); } }
		public string Description { get { return SystemInstances.Engine.ResourceManager.GetString( typeof(Strings), "DataServerObject_Description"); } }
		public Guid Namespace { get { return Guid.Empty; } }
		public IObject Create(string[] stBatchArguments) { return Create(); }
		public IObject Create () { return new DataServerObject(); }
		public string ObjectBaseName { get { return "DataServer";} }
		public Type ObjectType { get { return typeof (DataServerObject); } }
		public string Name { get { return SystemInstances.Engine.ResourceManager.GetString( typeof(Strings), "DataServer_Name"); } }
		public Type[] EmbeddedObjectTypes { get { return null; } }
		public System.Drawing.Icon SmallIcon { get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.DataSourceObject.Resources.DataServerSmall.ico"); } }
		public Control WizardPage { get { return _wizard; } }

		/// <summary>
		/// A null parent is refused before the shared check runs. This call passes false to the
		/// helper where DataServerObject.AcceptsParentObject passes true.
		/// </summary>
		public bool AcceptsParentObject (IObject parentObject) {
			if (parentObject == null) return false;
			return Common.AcceptsParentObjectDataServer (parentObject, false);
		}
	}
}
