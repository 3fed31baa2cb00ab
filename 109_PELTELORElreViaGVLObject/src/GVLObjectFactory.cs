using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.GVLObject {
	/////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Factory class for NetVar GVLs, i.e. GVLs of type sender
	/// </summary>
	[TypeGuid("{E2F576A4-837B-4021-B589-038CB232960F}")]
	public class SenderGVLObjectFactory : IObjectFactory {
		#region IObjectFactory implementation

		/// <summary>
		/// Returns a <see cref="Control"/> usable for calculation of control label width.
		/// </summary>
		public Control ObjectNameControl {
			// The name control comes from the sender wizard page, so label widths are measured on
			// that page.
			get { return _wizardPage.ObjectNameControl; }
		}

		/// <summary>
		/// Returns large icon.
		/// </summary>
		public Icon LargeIcon {
			get { return SmallIcon; }
		}

		/// <summary>
		/// Returns description.
		/// </summary>
		public string Description {
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SenderGVLObjectDescription"); }
		}

		/// <summary>
		/// Returns the namespace guid of GVL objects.
		/// </summary>
		public Guid Namespace {
			get { return GVLObject.NamespaceGuid; }
		}


		/// <summary>
		/// Returns the base name.
		/// </summary>
		public string ObjectBaseName {
			get { return "NVL"; }
		}

		/// <summary>
		/// Creates a new GVL according to specified batch arguments.
		/// </summary>
		public IObject Create(string[] stBatchArguments) {
			return Create();
		}

		/// <summary>
		/// Creates a new network variable list.
		/// </summary>
		public IObject Create() {
			// Precondition: the created interface must be an ITextVarDeclObject. The assert only
			// checks this in debug builds; otherwise the 'as' yields null and setting the text
			// throws.
			GVLObject gvlObject = (GVLObject)ComponentManager.Singleton.CreateInstance(GVLObject.TypeGuid);
			//Set variable text
			Debug.Assert(gvlObject.Interface is VarDeclObject.ITextVarDeclObject);
			(gvlObject.Interface as VarDeclObject.ITextVarDeclObject).TextDocument.Text = "VAR_GLOBAL\r\nEND_VAR";
			//receive values from _wizardPage and reset page.
			gvlObject.NetVarProperties = _wizardPage.NetVarProperties;
			// The new object keeps the properties taken from the page. The page is then cleared so
			// a later creation does not reuse them.
			_wizardPage.NetVarProperties = null;
			return (IObject)gvlObject;
		}

		/// <summary>
		/// Called after an object has been successfully created.
		/// </summary>
		public void ObjectCreated(int nProjectHandle, System.Guid guidObject) {
			// Nothing to do here. Everything is done already in .Create() method.
		}

		#endregion

		#region IFactoryInfo implementation
		/// <summary>
		/// Returns the name.
		/// </summary>
		public string Name {
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SenderGVLObjectName"); }
		}
		/// <summary>
		/// Returns small icon.
		/// </summary>
		public Icon SmallIcon {
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.GVLObject.Resources.GVLNetVarSmall.ico"); }
		}
		#endregion

		#region IProvidesObjectWizardPages implementation
		/// <summary>
		/// Returns this GVL wizard page.
		/// </summary>
		public Control WizardPage {
			get { return _wizardPage; }
		}

		/// <summary>
		/// Allows to create GVL only below an IApplicationObject with IApplicationObject2.NetVarTargetSettings
		/// </summary>
		/// <param name="parentObject">parent object, which should support IApplicationObject.</param>
		public bool AcceptsParentObject(IObject parentObject) {
			// A null parent, or one without the application interface, can never hold a network
			// variable list.
			if (parentObject == null || !ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName)) {
				return false;
			}
			// get IApplication2 Interface
			IApplicationObject2 applicationObject2 = parentObject as IApplicationObject2;
			// Project does not support IApplicationObject2
			if (applicationObject2 == null) {
				return false;
			}
			// Get NetVarTargetSettings in order to determine NetVar protocol.
			INetVarTargetSetting2 netVarTargetSetting2 = applicationObject2.NetVarTargetSettings as INetVarTargetSetting2;
			// Targetsystem does not support NetVarTargetSettings
			if (netVarTargetSetting2 == null) {
				return false;
			}
			// A NetVar target needs to exist in order to make creation of NVL possible
			ArrayList arrProtocols = ((INetVarTargetSettings)netVarTargetSetting2).GetProtocolNames();
			// A null or empty protocol list means no network variable target exists, so creation
			// is refused.
			if (arrProtocols == null || arrProtocols.Count <= 0) {
				return false;
			}

			// Initialize with clean protocol
			_wizardPage.NetVarProperties = null;
			// Provide information about Application and NetVarTargetSettings to NetVarProperties in WizardPage.
			_wizardPage.Application = applicationObject2;
			_wizardPage.NetVarTargetSettings = netVarTargetSetting2;
			// The page is only prepared when every check passes. A rejected parent leaves the
			// page's earlier state as it was.
			return true;
		}

		#endregion

		#region IExtendedObjectFactory Members
		/// <summary>
		/// Return Object type.
		/// </summary>
		public Type ObjectType {
			get { return typeof(GVLObject); }
		}

		/// <summary>
		/// Active Netvar GVLs allow embedded TextDoc.
		/// </summary>
		public Type[] EmbeddedObjectTypes {
			get { return new Type[]{
				typeof(VarDeclObject.IVarDeclObject)
				   };
			}
		}
		#endregion

		#region Data members
		/// <summary>
		/// page for SenderGVLObjectFactory.
		/// </summary>
		private SenderGVLWizardPage _wizardPage = new SenderGVLWizardPage();
		#endregion
	}


	/////////////////////////////////////////////////////////////////////////////
	//Activates GVLPage
	/// <summary>
	/// Factory class for parameter lists
	/// </summary>
	[TypeGuid("{42382B61-214B-4a40-80D1-7EB83F04061B}")]
	public class ParameterGVLObjectFactory : IObjectFactory {
		#region IObjectFactory implementation

		/// <summary>
		/// Returns a <see cref="Control"/> usable for calculation of control label width.
		/// </summary>
		public Control ObjectNameControl {
			get { return _wizardPage.ObjectNameControl; }
		}

		/// <summary>
		/// Returns large icon.
		/// </summary>
		public Icon LargeIcon {
			get { return SmallIcon; }
		}

		/// <summary>
		/// Returns description.
		/// </summary>
		public string Description {
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ParameterGVLObjectDescription"); }
		}

		/// <summary>
		/// Returns the namespace guid of GVL objects.
		/// </summary>
		public Guid Namespace {
			get { return GVLObject.NamespaceGuid; }
		}

		/// <summary>
		/// Returns the base name.
		/// </summary>
		public string ObjectBaseName {
			get { return "Param"; }
		}

		/// <summary>
		/// Creates a new GVL according to specified batch arguments.
		/// </summary>
		public IObject Create(string[] stBatchArguments) {
			return Create();
		}

		/// <summary>
		/// Creates a new GVL.
		/// </summary>
		public IObject Create() {
			// Unlike the sender factory, nothing is taken from the wizard page. Only the parameter
			// flag and an empty VAR_GLOBAL CONSTANT block are set.
			GVLObject gvlObject = (GVLObject)ComponentManager.Singleton.CreateInstance(GVLObject.TypeGuid);
			//Parameter Gvl always a Parameter List.
			gvlObject.ParameterList = true;
			//Set variable text
			Debug.Assert(gvlObject.Interface is VarDeclObject.ITextVarDeclObject);
			(gvlObject.Interface as VarDeclObject.ITextVarDeclObject).TextDocument.Text = "VAR_GLOBAL CONSTANT\r\nEND_VAR";
			return (IObject)gvlObject;
		}

		/// <summary>
		/// Called after an object has been successfully created.
		/// </summary>
		/// <param name="nProjectHandle">Project handle of owning project.</param>
		/// <param name="guidObject">Guid of newly created object.</param>
		public void ObjectCreated(int nProjectHandle, System.Guid guidObject) {
			// nothing to do here
		}

		#endregion

		#region IFactoryInfo implementation
		/// <summary>
		/// Returns the name.
		/// </summary>
		public string Name {
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ParameterGVLObjectName"); }
		}
		/// <summary>
		/// Returns small icon.
		/// </summary>
		public Icon SmallIcon {
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.GVLObject.Resources.VarParameter.ico"); }
		}
		#endregion

		#region IProvidesObjectWizardPages implementation

		/// <summary>
		/// Returns this GVL wizard page.
		/// </summary>
		public Control WizardPage {
			get { return _wizardPage; }
		}

		/// <summary>
		/// Allows to create GVL only on root level or below an IApplicationObject in a library project.
		/// </summary>
		public bool AcceptsParentObject(IObject parentObject) {
			// Only one ParameterGVL and only in Library project or its Ancestors
			if (SystemInstances.Engine.Projects.PrimaryProject == null
				|| SystemInstances.Engine.Projects.PrimaryProject.Path == null
				|| Path.GetExtension(SystemInstances.Engine.Projects.PrimaryProject.Path) == null
				|| Path.GetExtension(SystemInstances.Engine.Projects.PrimaryProject.Path).ToLowerInvariant() != ".library") {
				// Only a primary project whose path ends in .library passes, compared
				// case-insensitively, so "X.LIBRARY" is accepted. A path without an extension
				// gives an empty extension and is rejected.
				return false;
			}
			// Every object of the primary project is scanned, not only those under the given
			// parent. One existing parameter list anywhere blocks a second one, and the cost grows
			// with the object count.
			int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			Guid[] allObjects = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
			foreach (Guid guidObject in allObjects) {
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
				// Only the stub's type is checked first, so only GVL objects are opened for
				// reading.
				if (typeof(IGVLObject3).IsAssignableFrom(mos.ObjectType)) {
					IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidObject);
					IGVLObject3 gvlObject = metaObject.Object as IGVLObject3;
					if (gvlObject.ParameterList) {
						return false;
					}
				}
			}
			// The shared placement rule runs last, after the library and uniqueness checks have
			// passed.
			return Common.AcceptsParentObject(parentObject);
		}

		#endregion

		#region IExtendedObjectFactory Members
		/// <summary>
		/// Return Object type.
		/// </summary>
		public Type ObjectType {
			get { return typeof(GVLObject); }
		}

		/// <summary>
		/// Parameter GVLs allow embedded TextDoc.
		/// </summary>
		public Type[] EmbeddedObjectTypes {
			get { return new Type[]{
				typeof(VarDeclObject.IVarDeclObject)
				   };
			}
		}
		#endregion

		#region Data members
		/// <summary>
		/// page for ParameterGVLObjectFactory.
		/// </summary>
		private GVLWizardPage _wizardPage = new GVLWizardPage();
		#endregion
	}

	/// <summary>
	/// Placement and name rules shared by the GVL factories and the wizard page.
	/// </summary>
	internal abstract class Common {

		/// <summary>
		/// Gvl objects allow any children
		/// </summary>
		public static bool AcceptsChildObject(Type childObjectType) {
			return true;
		}

		/// <summary>
		/// Gvl objects may only be contained by application object
		/// </summary>
		public static bool AcceptsParentObject(IObject parentObject) {
			// A null parent means root level and is accepted. The application check comes before
			// the PLC logic check, so an object implementing both is accepted. Any other parent is
			// rejected.
			if (parentObject != null) {
				if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName)) {
					return true;
				} else if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IPlcLogicObject).FullName)) {
					return false;
				}
			} else {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gvl objects may be parent of any other object
		/// </summary>
		public static int CheckRelationships(IObject parentObject, IObject[] childObjects) {
			// Returns 0 for root, application or PLC logic parents and -1 for anything else. The
			// child objects are never examined. Unlike AcceptsParentObject, a PLC logic parent
			// passes here.
			if (parentObject != null) {
				if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName)) {
					return 0;
				}
				if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IPlcLogicObject).FullName)) {
					return 0;
				}
			} else {
				return 0;
			}
			return -1;
		}


		/// <summary>
		/// Check name with identifier syntax.
		/// </summary>
		/// <param name="stName">name to check</param>
		/// <returns>true if the name is an identifier</returns>
		internal static bool CheckIdentifier(string stName) {
			// scan name as identifier. Don't allow keywords, empty name or project friendly name characters
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stName, true, true, true, true);
			Debug.Assert(scanner != null);
			IToken token;
			// Only a positive match count accepts the name; zero or less rejects it.
			return scanner.Match(TokenType.Identifier, true, out token) > 0;
		}
	}
}
