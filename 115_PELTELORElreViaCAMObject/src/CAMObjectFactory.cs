using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CAMObject {
	/// <summary>
	/// Offers "CAM" where a loaded ICAMObjectPermission allows it (CAMObjectPermissionSM: under an
	/// application of a motion device). The wizard page holds the name.
	/// </summary>
	[TypeGuid("{9EA20181-797F-4230-BF5B-53D2E2B7932E}")]
	public class CAMObjectFactory : IObjectFactory {
		private CAMWizardPage _wizardPage;

		public string Name {
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CAMObjectName"); }
		}

		public string Description {
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CAMObjectDescription"); }
		}

		public Icon SmallIcon {
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.CAMObject.Resources.CAMObjectSmall.ico"); }
		}

		public Icon LargeIcon {
			get { return SmallIcon; }
		}

		public Guid Namespace {
			get { return CAMObject.GUID_POUNAMESPACE; }
		}

		public Type ObjectType {
			get { return typeof(CAMObject); }
		}

		public Type[] EmbeddedObjectTypes {
			get { return new Type[0]; }
		}

		public string ObjectBaseName {
			get { return "CAM"; }
		}

		/// <summary>A new page on every call; the name is read from the last one.</summary>
		public Control WizardPage {
			get {
				_wizardPage = new CAMWizardPage();
				return _wizardPage;
			}
		}

		public Control ObjectNameControl {
			get {
				if (_wizardPage == null)
					_wizardPage = new CAMWizardPage();
				return _wizardPage.NameControl;
			}
		}

		public bool AcceptsParentObject(IObject parentObject) {
			return Common.AcceptsParentObject(parentObject);
		}

		public IObject Create() {
			return new CAMObject();
		}

		public IObject Create(params string[] stBatchArguments) {
			return Create();
		}

		public void ObjectCreated(int nProjectHandle, Guid objectGuid) {
		}
	}
}
