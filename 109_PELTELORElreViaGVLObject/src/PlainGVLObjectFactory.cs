/*
 * Creates plain global variable lists. Create makes a GVLObject through the component manager by
 * its type guid and seeds the embedded text declaration with an empty VAR_GLOBAL block. Name,
 * description and icon come from the engine's resource manager. The wizard page and its name
 * control come from one GVLWizardPage made with the factory.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.GVLObject {
	/////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Factory class for plain global variable lists
	/// </summary>
	[TypeGuid("{5B8AA524-6574-48c0-B33E-215C0DABB02D}")]
	public class GVLObjectFactory : IObjectFactory {
		#region IObjectFactory implementation

		public Control ObjectNameControl {
			// The name control belongs to the wizard page held by this factory, so
			// ObjectNameControl and WizardPage refer to the same page.
			get { return _wizardPage.ObjectNameControl; }
		}

		public Icon LargeIcon {
			// There is no separate large icon; the small one is reused.
			get { return SmallIcon; }
		}

		public string Description {
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GVLObjectDescription"); }
		}

		public Guid Namespace {
			get { return GVLObject.NamespaceGuid; }
		}

		public string ObjectBaseName {
			get { return "GVL"; }
		}

		public IObject Create(string[] stBatchArguments) {
			// Batch arguments have no effect; the result is the same as Create().
			return Create();
		}

		/// <summary>
		/// Creates a new global variable list with an empty VAR_GLOBAL block.
		/// </summary>
		public IObject Create() {
			// Creating the instance by TypeGuid runs the GVLObject constructor, which creates the
			// embedded declaration object.
			GVLObject gvlObject = (GVLObject)ComponentManager.Singleton.CreateInstance(GVLObject.TypeGuid);
			// The embedded object must be a text declaration object; the assert checks this only
			// in debug builds.
			Debug.Assert(gvlObject.Interface is VarDeclObject.ITextVarDeclObject);
			(gvlObject.Interface as VarDeclObject.ITextVarDeclObject).TextDocument.Text = "VAR_GLOBAL\r\nEND_VAR";
			return (IObject)gvlObject;
		}

		public void ObjectCreated(int nProjectHandle, System.Guid guidObject) {
		}

		#endregion

		#region IFactoryInfo implementation
		public string Name {
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GVLObjectName"); }
		}

		public Icon SmallIcon {
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.GVLObject.Resources.GVLSmall.ico"); }
		}
		#endregion

		#region IProvidesObjectWizardPages implementation
		public Control WizardPage {
			get { return _wizardPage; }
		}

		public bool AcceptsParentObject(IObject parentObject) {
			return Common.AcceptsParentObject(parentObject);
		}
		#endregion

		#region IExtendedObjectFactory Members
		public Type ObjectType {
			get { return typeof(GVLObject); }
		}

		public Type[] EmbeddedObjectTypes {
			get { return new Type[]{ typeof(VarDeclObject.IVarDeclObject) }; }
		}
		#endregion

		/// <summary>
		/// Created once per factory and shown for every object the factory creates.
		/// </summary>
		private GVLWizardPage _wizardPage = new GVLWizardPage();
	}
}
