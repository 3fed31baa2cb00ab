using System;
using Windows = System.Windows;
using System.Drawing;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;

using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.PropertyObject
{
	/// <summary>
	/// The common base for the implementation and interface accessor factories.
	/// </summary>
	public abstract class AbstractAccessorFactory: IObjectFactory2
	{
		/// <summary>
		/// Default text of the accessor interface.
		/// </summary>
		protected const string DefaultInterfaceText="VAR\r\nEND_VAR\r\n";
		/// <summary>
		/// Wizard page used by the platform for creating an object instance.
		/// </summary>
		protected PropertyWizardPage _wizardPage;
		/// <summary>
		/// Whether this is a get accessor.
		/// </summary>
		public abstract bool IsGet {get;}
		#region ISimplifiedObjectFactory Members
		/// <summary>
		/// Not used.
		/// </summary>
		/// <param name="nProjectHandle">Not used.</param>
		/// <param name="guidObject">Not used.</param>
		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
		}
		/// <summary>
		/// Not used.
		/// </summary>
		/// <param name="nProjectHandle">Not used.</param>
		/// <param name="guidObject">Not used.</param>
		public void ObjectCreated(int nProjectHandle, Guid guidObject, string[] stsBatchArguments)
		{
		}
		/// <summary>
		/// Creates the accessor object from the batch arguments.
		/// </summary>
		/// <param name="stBatchArguments">The batch arguments.</param>
		/// <returns>the new object</returns>
		public abstract IObject Create(string[] stBatchArguments);
		/// <summary>
		/// Returns the object name control of the wizard page.
		/// </summary>
		public Windows.Forms.Control ObjectNameControl
		{
			get
			{
				// Requires _wizardPage, which the ImplAccessorFactory or InterfaceAccessorFactory
				// constructor sets.
				return _wizardPage.ObjectNameControl;
			}
		}
		#endregion
		#region IObjectFactory Members
		/// <summary>
		/// Label for the object type which is created by the factory
		/// </summary>
		public abstract string Name {get;}
		/// <summary>
		/// An icon of the size 32x32 pixels used by tools that support large icons.
		/// </summary>
		public virtual Icon LargeIcon { get { return SmallIcon; } }
		/// <summary>
		/// Description of the object type which is created by the factory
		/// </summary>
		public string Description
		{
			get
			{
				// Get and set factories share this class. IsGet alone selects the description here
				// and the default instance name in ObjectBaseName.
				if (IsGet)
					return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GetAccessorDescription");
				else
					return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SetAccessorDescription");
			}
		}
		/// <summary>
		/// Guid of the namespace for the sub item names of a project.
		/// </summary>
		public Guid Namespace
		{
			// Accessors use Guid.Empty as their namespace, while properties use
			// PropertyObject.NamespaceGuid.
			get{return Guid.Empty;}
		}
		/// <summary>
		/// Creates a new instance of the object type which is created by the factory.
		/// </summary>
		/// <returns>the new instance</returns>
		public IObject Create()
		{
			// The arguments come from the page's current state. ImplAccessorFactory requires three
			// of them and InterfaceAccessorFactory two.
			return Create(CreateBatchArgumentsFromWizardPage(_wizardPage));
		}
		/// <summary>
		/// Base name for the object instances which will be created later by the factory. This name will be used for naming the instance by default.
		/// </summary>
		public string ObjectBaseName
		{
			get
			{
				// These match the "Get" and "Set" names that the property factories use when they
				// add accessors.
				if (IsGet)
					return "Get";
				else
					return "Set";
			}
		}
		/// <summary>
		/// Is object instance of object type accepted as parent
		/// </summary>
		/// <param name="parentObject">parent object to check</param>
		/// <returns>does this object factory accepts the given object as parent</returns>
		public abstract bool AcceptsParentObject(IObject parentObject);
		/// <summary>
		/// Builds the batch list from the wizard page controls.
		/// </summary>
		/// <param name="wizardPage">The wizard page.</param>
		/// <returns>The batch argument list.</returns>
		public abstract string[] CreateBatchArgumentsFromWizardPage(Windows.Forms.Control wizardPage);
		/// <summary>
		/// The type of the object which is created by that object factory.
		/// </summary>
		public abstract Type ObjectType {get;}
		/// <summary>
		/// The object types which are embedded in the object.
		/// </summary>
		public abstract Type[] EmbeddedObjectTypes {get;}
		/// <summary>
		/// An icon of the size 16x16 pixels used by tools that support small icons.
		/// </summary>
		public abstract Icon SmallIcon {get;}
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
			// The page is checked first, then the array, then the count; each failure throws
			// before the page is cast.
			if (wizardPage == null)
				throw new ArgumentNullException("wizardPage");
			if (stsArguments == null)
				throw new ArgumentNullException("stsArguments");
			// At least two entries are required, although only slot 2 is read below. Fewer entries
			// throw.
			if (stsArguments.Length < 2)
				throw new ArgumentException("too few arguments passed", "stsArguments");
			// Any control other than a PropertyWizardPage throws InvalidCastException here.
			PropertyWizardPage pageTyped = (PropertyWizardPage)wizardPage;

			// Is getter or setter filled ?
			if (stsArguments.Length >= 3)
			{
				// Only the language reaches the page; the interface text in slot 1 is not written
				// to it. A malformed guid throws FormatException.
				IImplementationObjectFactory implObjectFactory = (IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid(stsArguments[2]));
				ImplObjectFactoryEntry implObjFactEntry = new ImplObjectFactoryEntry(implObjectFactory);
				pageTyped.SelectLanguage(implObjFactEntry.TypeGuidString);
				
			}
		}
		#endregion
	}
}
