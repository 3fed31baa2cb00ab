using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PropertyObject
{
	/// <summary>
	/// Abstraction of the accessor factories which create implementation accessors.
	/// </summary>
	public abstract class ImplAccessorFactory : AbstractAccessorFactory
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ImplAccessorFactory()
		{
			_wizardPage = new PropertyWizardPage(true, true);
		}

		#region AbstractAccessorFactory Members implementation
		/// <summary>
		/// Type of the object which will be created by the factory.
		/// </summary>
		public override Type ObjectType
		{
			get
			{
				return typeof(PropertyAccessorObject);
			}
		}
		/// <summary>
		/// The types of the objects which will be created by the object created during creation of an instance of PropertyGet/Set.
		/// </summary>
		public override Type[] EmbeddedObjectTypes
		{
			get
			{
				// Besides the declaration, implementation accessors embed an implementation;
				// interface accessors embed only the declaration.
				return new Type[] {typeof(IVarDeclObject), typeof(IImplementationObject)};
			}
		}
		/// <summary>
		/// Icon of object type which is created by the factory. 
		/// </summary>
		public override Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.PropertyObject.Resources.PropertySmall.ico");
			}
		}
		/// <summary>
		/// Creates a object of the type which is created by the factory. 
		/// </summary>
		/// <param name="stBatchArguments">
		/// The first argument (stBatchArguments[0]) of string is the name of the object which will be created
		/// The second argument (stBatchArguments[1]) is the text of the variable declaration objects which belongs to the object
		/// The third argument (stBatchArguments[2]) is the type guid of the implementation language factory object which should be used.
		/// </param>
		/// <returns>the new object</returns>
		public override IObject Create(string[] stBatchArguments)
		{
			// Three arguments are required: name, declaration text and the guid of the language
			// factory.
			if (stBatchArguments.Length < 3)
				throw new BatchTooFewArgumentsException(new string[0], stBatchArguments.Length, 3);
			// A null declaration text becomes an empty text.
			string stInterfaceText = stBatchArguments[1] != null ? stBatchArguments[1] : string.Empty;

			// A malformed guid in slot 2 throws FormatException before the accessor is created.
			IImplementationObjectFactory implObjectFactory = (IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid(stBatchArguments[2]));
			PropertyAccessorObject result = (PropertyAccessorObject)ComponentManager.Singleton.CreateInstance(PropertyAccessorObject.TypeGuid);

			if (IsGet)
				result.IsGetAccessor = true;
			else
				result.IsGetAccessor = false;

			// If there is no factory or it yields no implementation, the accessor is returned
			// without an implementation and the slot 1 text is not applied.
			if (implObjectFactory != null)
			{
				IImplementationObject impl = implObjectFactory.Create();
				if (impl != null)
				{
					result.Implementation = impl;
					(result.Interface as ITextVarDeclObject).TextDocument.Text = stInterfaceText;
				}
			}
			return result;
		}
		/// <summary>
		/// Checks if this object factory creates object types which can live inside the given parent object type.
		/// </summary>
		/// <param name="parentObject">the parent object</param>
		/// <returns>true if the object can live inside parent object</returns>
		public override bool AcceptsParentObject(IObject parentObject)
		{
			// The parent must be a property; a null parent is rejected.
			if (parentObject != null)
			{
				if (!ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IPropertyObject).FullName))
					return false;
				
				// The pairing is checked only when exactly one child exists, and that child must
				// be an accessor of the other kind. Example: a property that holds only Get
				// accepts SetAccessorFactory and rejects GetAccessorFactory. With no children,
				// either kind passes.
				Guid[] guidChildren = parentObject.MetaObject.SubObjectGuids;
				if (guidChildren.Length > 1)
					return false;
				if (guidChildren.Length == 1)
				{
					IMetaObjectStub metaStub = SystemInstances.ObjectMgr.GetMetaObjectStub(parentObject.MetaObject.ProjectHandle, guidChildren[0]);
					if (metaStub == null) 
						return false;
					if (!ReflectionHelper.CheckImplementsInterface(metaStub.ObjectType, typeof(IPropertyAccessorObject).FullName))
						return false;
					
				
					// The stub type is checked before the object is loaded, so only accessor
					// objects are read.
					IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(parentObject.MetaObject.ProjectHandle, guidChildren[0]);
					IPropertyAccessorObject accessor = metaObj.Object as IPropertyAccessorObject;
					if (accessor == null || accessor.IsGetAccessor == IsGet)
						return false;
				}
				
				// The property must itself have a parent, and that parent must be a POU. A
				// property without a parent, or one under any other type, is rejected.
				Guid guidParent = parentObject.MetaObject.ParentObjectGuid;
				if (guidParent != Guid.Empty)
				{
					IMetaObjectStub metaStub = SystemInstances.ObjectMgr.GetMetaObjectStub(parentObject.MetaObject.ProjectHandle, guidParent);
					if (metaStub == null) 
						return false;
					if (!ReflectionHelper.CheckImplementsInterface(metaStub.ObjectType, typeof(IPOUObject).FullName))
						return false;
					return true;
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Slot 0 holds the text of Guid.Empty, slot 1 the page's interface text and slot 2 the
		/// TypeGuid of the selected language factory. Create reads slots 1 and 2.
		/// </summary>
		public override string[] CreateBatchArgumentsFromWizardPage(Control wizardPage)
		{
			if (wizardPage == null)
				throw new ArgumentNullException("wizardPage");
			PropertyWizardPage pageTyped = (PropertyWizardPage) wizardPage;

			//1. Create the command string
			string[] stsResult = new string[3];
			stsResult[0] = Guid.Empty.ToString();
			stsResult[1] = pageTyped.InterfaceText;
			stsResult[2] = Common.TypeGuidFromPublicObject(pageTyped.ImplementationObjectFactory).ToString();
			return stsResult;
		}

		#endregion
	}
}
