using System;
using Windows = System.Windows;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.InterfaceObject;

namespace PELTELOR.ElreVia.PropertyObject
{
	/// <summary>
	/// Factory for interface properties.
	/// </summary>
	[TypeGuid("{6f3f0bf8-38de-4ed8-81f4-7129e604770d}")]
	public class InterfacePropertyObjectFactory: AbstractPropertyObjectFactory
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public InterfacePropertyObjectFactory()
		{
			// The flags differ from the (true, false) pair that PropertyObjectFactory passes.
			_wizardPage = new PropertyWizardPage(false, false);
		}
		/// <summary>
		/// Creates and adds the get accessor and the set accessor
		/// </summary>
		/// <param name="nProjectHandle">handle of the project containing the property object</param>
		/// <param name="guidObject">guid of property object</param>
		/// <param name="stBatchArguments">Not used.</param>
		public override void ObjectCreated(int nProjectHandle, Guid guidObject, string[] stBatchArguments)
		{
			// Interface accessors carry only a declaration and no language, so stBatchArguments is
			// not read here.
			InterfacePropertyAccessorObject getAccessor = (InterfacePropertyAccessorObject) ComponentManager.Singleton.CreateInstance(InterfacePropertyAccessorObject.TypeGuid);
			getAccessor.IsGetAccessor = true;
			InterfacePropertyAccessorObject setAccessor = (InterfacePropertyAccessorObject) ComponentManager.Singleton.CreateInstance(InterfacePropertyAccessorObject.TypeGuid);
			setAccessor.IsGetAccessor = false;
			try
			{
				// Set is added before Get, each under the property with a fresh guid and -1 as the
				// last argument. Both calls share one try, so if adding Set throws, Get is not
				// added.
				SystemInstances.ObjectMgr.AddObject(nProjectHandle, guidObject, Guid.NewGuid(), setAccessor, "Set", -1);
				SystemInstances.ObjectMgr.AddObject(nProjectHandle, guidObject, Guid.NewGuid(), getAccessor, "Get", -1);
			}
			catch (Exception e)
			{
				// The exception is reported only as a debug assertion. Outside debug builds the
				// method returns normally, and the property may have no accessors.
				System.Diagnostics.Debug.Assert(false, e.ToString());
			}
		}
		/// <summary>
		/// The parent object has to implement the public interface IInterfaceObject.
		/// </summary>
		/// <param name="parentObject">parent object to check</param>
		/// <returns>true if parentObject is not null and implements <see cref="InterfaceObject.IInterfaceObject"/></returns>
		public override bool AcceptsParentObject(IObject parentObject)
		{
			// While the feature is switched off, no new interface property can be added under any
			// parent.
			if (!Common.SupportsExtendedProgrammingFeatures)
				return false;
			// The parent is matched by the interface's full name through ReflectionHelper, not by
			// a direct type test.
			return parentObject != null && ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IInterfaceObject).FullName);
		}
		/// <summary>
		/// Get the batch arguments to create a property object with the settings specified in the wizard page.
		/// </summary>
		/// <param name="wizardPage">The wizard page specifying the property object.</param>
		/// <returns>The batch arguments</returns>
		public override string[] CreateBatchArgumentsFromWizardPage(Windows.Forms.Control wizardPage)
		{
			if (wizardPage == null)
				throw new ArgumentNullException("wizardPage");
			PropertyWizardPage pageTyped = (PropertyWizardPage) wizardPage;

			//1. Create the command string
			string[] stsResult = new string[2];
			// Slot 0 holds the text of Guid.Empty; Create never reads slot 0.
			stsResult[0] = Guid.Empty.ToString();
			stsResult[1] = pageTyped.InterfaceText;
			return stsResult;
		}

		/// <summary>
		/// Necessary batch arguments
		/// </summary>
		protected override int NecessaryBatchArguments
		{
			get
			{
				return 2;//object name + interface text
			}
		}
		/// <summary>
		/// Name of the object type which is created by the factory
		/// </summary>
		public override string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyObjectNameItf");
			}
		}
	}
}
