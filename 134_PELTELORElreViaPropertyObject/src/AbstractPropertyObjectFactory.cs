using System;
using Windows = System.Windows;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.PropertyObject
{
	/// <summary>
	/// The common base for the implementation and interface property object factories.
	/// </summary>
	public abstract class AbstractPropertyObjectFactory: IObjectFactory2, IObjectFactory
	{
		/// <summary>
		/// Wizard page used by the platform for creating an object instance.
		/// </summary>
		protected PropertyWizardPage _wizardPage;
		/// <summary>
		/// Called after the property object was created.
		/// </summary>
		/// <param name="nProjectHandle">handle of project in which the property object was created</param>
		/// <param name="guidObject">guid of property object</param>
		/// <param name="stsBatchArguments">the batch arguments</param>
		public abstract void ObjectCreated(int nProjectHandle, Guid guidObject, string[] stsBatchArguments);
		/// <summary>
		/// Label for the object type which is created by the factory
		/// </summary>
		public abstract string Name {get;}
		/// <summary>
		/// Is object instance of object type accepted as parent
		/// </summary>
		/// <param name="parentObject">parent object to check</param>
		/// <returns>does this object factory accepts the given object as parent</returns>
		public abstract bool AcceptsParentObject(IObject parentObject);
		/// <summary>
		/// Get the batch arguments to create a property object with the settings specified in the wizard page.
		/// </summary>
		/// <param name="wizardPage">The wizard page specifying the property object.</param>
		/// <returns>The batch arguments</returns>
		public abstract string[] CreateBatchArgumentsFromWizardPage(Windows.Forms.Control wizardPage);
		/// <summary>
		/// Necessary batch arguments
		/// </summary>
		protected abstract int NecessaryBatchArguments {get;}

		/// <summary>
		/// Returns the object name control of the wizard page.
		/// </summary>
		public Windows.Forms.Control ObjectNameControl
		{
			// Requires _wizardPage to be set first; each shown subclass assigns it in its
			// constructor.
			get
			{
				return _wizardPage.ObjectNameControl;
			}
		}
		/// <summary>
		/// An icon used by tools that support large icons.
		/// </summary>
		public Icon LargeIcon
		{
			get
			{
				// Loads the same small icon resource that SmallIcon uses.
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.PropertyObject.Resources.PropertySmall.ico");
			}
		}
		/// <summary>
		/// Description of the object type which is created by the factory
		/// </summary>
		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyObjectDescription");
			}
		}
		/// <summary>
		/// Guid of the namespace for the sub item names.
		/// </summary>
		public Guid Namespace
		{
			// All properties share PropertyObject.NamespaceGuid for their sub item names, while
			// the accessor factories return Guid.Empty.
			get{return PropertyObject.NamespaceGuid;}
		}
		/// <summary>
		/// Called after the property object was created, with the batch arguments of the wizard page.
		/// </summary>
		/// <param name="nProjectHandle">handle of project in which the property object was created</param>
		/// <param name="guidObject">guid of property object</param>
		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
			// In the wizard path the batch arguments are rebuilt from the page's current state, so
			// the accessors follow whatever the page shows at this moment.
			ObjectCreated(nProjectHandle, guidObject, CreateBatchArgumentsFromWizardPage(_wizardPage));
		}
		/// <summary>
		/// Creates a property object from the batch arguments.
		/// </summary>
		/// <param name="stBatchArguments">The second argument is the text of the interface.</param>
		/// <returns>the new object</returns>
		public IObject Create(string[] stBatchArguments)
		{
			// After this there are at least NecessaryBatchArguments entries (2 or 3), so index 1
			// is in range.
			CheckBatchArguments(stBatchArguments);
			// A null interface text is written as an empty text, never as null.
			string stInterfaceText = stBatchArguments[1] != null ? stBatchArguments[1] : string.Empty;

			// Slot 0 and a language guid in slot 2 are not used here; the accessors are added
			// later in ObjectCreated.
			PropertyObject result = (PropertyObject)ComponentManager.Singleton.CreateInstance(PropertyObject.TypeGuid);
			// This check runs in debug builds only; in other builds a non-text interface makes the
			// cast below throw InvalidCastException.
			System.Diagnostics.Debug.Assert(result.Interface is ITextVarDeclObject);
			((ITextVarDeclObject)result.Interface).TextDocument.Text = stInterfaceText;
			return result;
		}
		/// <summary>
		/// Creates a new instance of the object type which is created by the factory.
		/// </summary>
		/// <returns>the new instance</returns>
		public IObject Create()
		{
			// Create() and ObjectCreated(int, Guid) both read the page, so the property and its
			// accessors see the same values unless the page changes between the two calls.
			return Create(CreateBatchArgumentsFromWizardPage(_wizardPage));
		}
		/// <summary>
		/// Base name for the object instances which will be created by the factory.
		/// </summary>
		public string ObjectBaseName
		{
			get{return "Prop";}
		}
		/// <summary>
		/// The type of the object which is created by that object factory.
		/// </summary>
		public Type ObjectType
		{
			get{return typeof(PropertyObject);}
		}
		/// <summary>
		/// The object types which are embedded in the object.
		/// </summary>
		public Type[] EmbeddedObjectTypes
		{
			get
			{
				// Only a declaration is embedded; the property itself carries no implementation.
				return new Type[] {typeof(IVarDeclObject)};
			}
		}
		/// <summary>
		/// An icon used by tools that support small icons.
		/// </summary>
		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.PropertyObject.Resources.PropertySmall.ico");
			}
		}
		/// <summary>
		/// Returns the wizard page to clients that may use it.
		/// </summary>
		public Windows.Forms.Control WizardPage
		{
			get{return _wizardPage;}
		}
		/// <summary>
		/// Assigns the batch arguments to the child controls of a wizard page to let it display the correct data.
		/// </summary>
		/// <param name="wizardPage">the wizard page</param>
		/// <param name="stsArguments">the arguments to assign</param>
		public void AssignBatchArgumentsToWizardPage(Windows.Forms.Control wizardPage, string[] stsArguments)
		{
			if (wizardPage == null)
				throw new ArgumentNullException("wizardPage");
			// Same minimum argument count as Create.
			CheckBatchArguments(stsArguments);
			PropertyWizardPage pageTyped = (PropertyWizardPage)wizardPage;

			// A language is selected only when a third argument exists. Interface properties pass
			// two, so their page keeps its current language. new Guid throws FormatException if
			// slot 2 is not a guid string.
			if (stsArguments.Length >= 3)
			{
				IImplementationObjectFactory implObjectFactory = (IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid(stsArguments[2]));
				ImplObjectFactoryEntry implObjFactEntry = new ImplObjectFactoryEntry(implObjectFactory);
				pageTyped.SelectLanguage(implObjFactEntry.TypeGuidString);
			}
			string stInterfaceText = stsArguments[1] != null ? stsArguments[1] : string.Empty;
			pageTyped.FillFromInterfaceText(stInterfaceText);
		}
		/// <summary>
		/// Checks that enough batch arguments are passed.
		/// </summary>
		/// <param name="stsArguments">the batch arguments</param>
		protected void CheckBatchArguments(string[] stsArguments)
		{
			// A null array throws ArgumentNullException. Fewer than NecessaryBatchArguments
			// entries throws BatchTooFewArgumentsException with the actual and required counts,
			// for example 2 given and 3 required.
			if (stsArguments == null)
				throw new ArgumentNullException("stsArguments");
			if (stsArguments.Length < NecessaryBatchArguments)
				throw new BatchTooFewArgumentsException(new string[0], stsArguments.Length, NecessaryBatchArguments);
		}
	}
}
