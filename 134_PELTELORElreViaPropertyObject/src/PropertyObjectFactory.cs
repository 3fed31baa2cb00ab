using System;
using Windows = System.Windows;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.GVLObject;

namespace PELTELOR.ElreVia.PropertyObject
{
	/// <summary>
	/// Factory for property objects.
	/// </summary>
	[TypeGuid("{60a0a79c-2599-4f02-8d16-43fb48c0a702}")]
	public class PropertyObjectFactory: AbstractPropertyObjectFactory
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyObjectFactory()
		{
			// The flags differ from the (false, false) pair that InterfacePropertyObjectFactory
			// passes.
			_wizardPage = new PropertyWizardPage(true, false);
		}
		/// <summary>
		/// Creates and adds the get accessor and the set accessor
		/// </summary>
		/// <param name="nProjectHandle">handle of project in which the property object was created</param>
		/// <param name="guidObject">guid of property object</param>
		public override void ObjectCreated(int nProjectHandle, Guid guidObject, string[] stsArguments)
		{
			// Ensures that slot 2, the guid of the implementation language factory, exists before
			// it is parsed below.
			CheckBatchArguments(stsArguments);

			PropertyAccessorObject getAccessor = (PropertyAccessorObject)ComponentManager.Singleton.CreateInstance(PropertyAccessorObject.TypeGuid);
			getAccessor.IsGetAccessor = true;
			PropertyAccessorObject setAccessor = (PropertyAccessorObject)ComponentManager.Singleton.CreateInstance(PropertyAccessorObject.TypeGuid);
			setAccessor.IsGetAccessor = false;
			// A malformed guid in slot 2 throws FormatException here, before any accessor has been
			// added.
			IImplementationObjectFactory  implObjectFactory  = (IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid(stsArguments[2]));
			// Each accessor gets its own implementation from a separate Create call. If Create
			// returns null, that accessor keeps no implementation and its default declaration.
			IImplementationObject impl = implObjectFactory.Create();
			if (impl != null)
			{
				// Accessor declarations start as an empty VAR block; the property's interface text
				// from slot 1 is not copied into them.
				getAccessor.Implementation = impl;
				(getAccessor.Interface as ITextVarDeclObject).TextDocument.Text = "VAR\r\nEND_VAR\r\n";
			}

			impl = implObjectFactory.Create();
			if (impl != null)
			{
				setAccessor.Implementation = impl;
				(setAccessor.Interface as ITextVarDeclObject).TextDocument.Text = "VAR\r\nEND_VAR\r\n";
			}

			try
			{
				// Set goes in before Get. If the first call throws, the second is skipped.
				SystemInstances.ObjectMgr.AddObject(nProjectHandle, guidObject, Guid.NewGuid(), setAccessor, "Set", -1);
				SystemInstances.ObjectMgr.AddObject(nProjectHandle, guidObject, Guid.NewGuid(), getAccessor, "Get", -1);
			}
			catch (Exception e)
			{
				// Only the exception message reaches the user, and the property keeps whatever
				// accessors were already added.
				SystemInstances.Engine.MessageService.Error(e.Message);
			}
		}
		/// <summary>
		/// Checks whether the given object is accepted as parent.
		/// </summary>
		/// <param name="parentObject">parent object to check</param>
		/// <returns>True, if the parent object is either a POU or GVL, False if the parent is another type</returns>
		public override bool AcceptsParentObject(IObject parentObject)
		{
			// While the feature is switched off, no new property can be added.
			if (!Common.SupportsExtendedProgrammingFeatures)
				return false;
			if (parentObject != null)
			{
				// Any POU passes here, with a GVL as the second choice. The program or function
				// block test exists only in Common.AcceptsParentObject.
				bool bAccepts = ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IPOUObject).FullName);
				if (!bAccepts)
					bAccepts = ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IGVLObject).FullName);
				return bAccepts;
			}
			else
				return false;

		}
		/// <summary>
		/// Get the batch arguments to create a property object with the settings specified in the wizard page.
		/// </summary>
		/// <param name="wizardPage">The wizard page specifying the property object.</param>
		/// <returns>The batch arguments</returns>
		public override string[] CreateBatchArgumentsFromWizardPage (Windows.Forms.Control wizardPage)
		{
			if (wizardPage == null)
				throw new ArgumentNullException("wizardPage");
			PropertyWizardPage pageTyped = (PropertyWizardPage)wizardPage;

			//1. Create the command string
			string[] stsResult = new string[3];
			stsResult[0] = Guid.Empty.ToString();
			stsResult[1] = pageTyped.InterfaceText;
			// Throws ArgumentException if the runtime type of the page's language factory has no
			// TypeGuid attribute of its own.
			stsResult[2] = Common.TypeGuidFromPublicObject(pageTyped.ImplementationObjectFactory).ToString();
			return stsResult;
		}
		/// <summary>
		/// Necessary batch arguments
		/// </summary>
		protected override int NecessaryBatchArguments
		{
			get
			{
				return 3;//object name + interface text + implementation language object
			}
		}
		/// <summary>
		/// Name of the object type which is created by the factory
		/// </summary>
		public override string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyObjectNameImpl");
			}
		}
	}
}
