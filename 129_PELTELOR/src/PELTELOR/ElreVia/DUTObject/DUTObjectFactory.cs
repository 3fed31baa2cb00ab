/*
 * Creates data unit type objects from batch arguments whose first entry is the declaration text.
 * The wizard path turns the page's text into such arguments and then follows the same Create as
 * scripted creation. Both Create and AssignBatchArgumentsToWizardPage first pass the arguments
 * through CheckBatchArguments. GetWizardPage caches one page and swaps it for the other kind
 * whenever the feature setting no longer matches it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.DUTObject
{
	/// <summary>
	/// Adds data unit types. The wizard page gives the declaration text, which is the only batch
	/// argument: { "TYPE T :\nSTRUCT\nEND_STRUCT\nEND_TYPE\n" }.
	/// </summary>
	[TypeGuid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}")]
	public class DUTObjectFactory : IObjectFactory2
	{
		/// <summary>
		/// Holds whichever page kind was built last; GetWizardPage replaces it when the setting
		/// changes, so a page obtained earlier may no longer be the current one.
		/// </summary>
		private IDUTWizardPage _wizardPage;

		#region IObjectFactory Members

		public Guid Namespace
		{
			get { return DUTObject.NamespaceGuid; }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DUTObjectName"); }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DUTObjectDescription"); }
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DUTObject.Resources.DUTSmall.ico"); }
		}

		public Icon LargeIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DUTObject.Resources.DUTLarge.ico"); }
		}

		public Control WizardPage
		{
			get { return GetWizardPage().Control; }
		}

		public Control ObjectNameControl
		{
			get { return GetWizardPage().ObjectNameControl; }
		}

		public string ObjectBaseName
		{
			get { return "DUT"; }
		}

		public Type ObjectType
		{
			get { return typeof(DUTObject); }
		}

		public Type[] EmbeddedObjectTypes
		{
			get { return new Type[] { typeof(IVarDeclObject) }; }
		}

		public IObject Create()
		{
			// Reading the page through CreateBatchArgumentsFromWizardPage means interactive
			// creation gets the same argument checks and null handling as batch creation.
			return Create(CreateBatchArgumentsFromWizardPage(GetWizardPage().Control));
		}

		/// <summary>
		/// [0] the declaration text; null gives an empty declaration.
		/// </summary>
		public IObject Create(string[] stBatchArguments)
		{
			CheckBatchArguments(stBatchArguments);
			// The cast relies on the type registered under DUTObject.TypeGuid being DUTObject; the
			// following assert expects its interface to carry a text declaration document.
			DUTObject dutObject = (DUTObject)ComponentManager.Singleton.CreateInstance(DUTObject.TypeGuid);
			Debug.Assert(dutObject.Interface is ITextVarDeclObject);
			((ITextVarDeclObject)dutObject.Interface).TextDocument.Text = (stBatchArguments[0] != null ? stBatchArguments[0] : String.Empty);
			return dutObject;
		}

		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
		}

		public bool AcceptsParentObject(IObject parentObject)
		{
			return DUTObject.AcceptsParent(parentObject);
		}

		#endregion

		#region IObjectFactory2 Members

		public string[] CreateBatchArgumentsFromWizardPage(Control wizardPage)
		{
			if (wizardPage == null)
				throw new ArgumentNullException("wizardPage");
			// The control must implement IDUTWizardPage, which both page kinds built by
			// GetWizardPage do; any other control makes the cast throw.
			return new string[] { ((IDUTWizardPage)wizardPage).InterfaceText };
		}

		public void AssignBatchArgumentsToWizardPage(Control wizardPage, string[] stsArguments)
		{
			if (wizardPage == null)
				throw new ArgumentNullException("wizardPage");
			CheckBatchArguments(stsArguments);
			((IDUTWizardPage)wizardPage).FillFromInterfaceText(stsArguments[0] != null ? stsArguments[0] : String.Empty);
		}

		public void ObjectCreated(int nProjectHandle, Guid guidObject, string[] stsArguments)
		{
		}

		#endregion

		private void CheckBatchArguments(string[] stsArguments)
		{
			if (stsArguments == null)
				throw new ArgumentNullException("stsArguments");
			// Only index 0 is read, so extra arguments are ignored; an empty array reports one
			// expected argument against zero given.
			if (stsArguments.Length < 1)
				throw new Core.Commands.BatchTooFewArgumentsException(new string[0], stsArguments.Length, 1);
		}

		/// <summary>
		/// The page follows the feature setting on every call, as the POU factory's does: the full
		/// page with EXTENDS and union, or the simple one with extended programming features off.
		/// </summary>
		private IDUTWizardPage GetWizardPage()
		{
			if (SupportsExtendedProgrammingFeatures)
			{
				// The type test is false for null, so the first call builds a page; e.g. with the
				// setting on and then off, a cached DUTWizardPage fails the SimpleDUTWizardPage
				// test and is replaced.
				if (!(_wizardPage is DUTWizardPage))
					_wizardPage = new DUTWizardPage();
			}
			else
			{
				if (!(_wizardPage is SimpleDUTWizardPage))
					_wizardPage = new SimpleDUTWizardPage();
			}
			return _wizardPage;
		}

		/// <summary>
		/// On where no feature settings manager is registered or the setting is absent.
		/// </summary>
		private static bool SupportsExtendedProgrammingFeatures
		{
			get
			{
				// Checking availability first avoids requesting a system instance that is not
				// registered.
				if (!ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFeatureSettingsManager).FullName))
					return true;
				IFeatureSettingsManager fsm = (IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFeatureSettingsManager).FullName);
				return fsm.GetFeatureSettingValue("language-model", "support-extended-programming-features", true);
			}
		}
	}
}
