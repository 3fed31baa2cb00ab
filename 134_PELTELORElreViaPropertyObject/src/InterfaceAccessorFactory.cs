using System;
using Windows = System.Windows;
using System.Drawing;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.PropertyObject
{
	/// <summary>
	/// Abstraction of the accessor factories which create interface accessors.
	/// </summary>
	public abstract class InterfaceAccessorFactory : AbstractAccessorFactory
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public InterfaceAccessorFactory()
		{
			_wizardPage = new PropertyWizardPage(false, true);
		}
		#region AbstractAccessorFactory Members implementation
		/// <summary>
		/// Type of the object which will be created by the factory.
		/// </summary>
		public override Type ObjectType
		{
			get{return typeof(InterfacePropertyAccessorObject);}
		}
		/// <summary>
		/// The types of the objects which will be created by the object created during creation of an instance of InterfacePropertyGet/Set.
		/// </summary>
		public override Type[] EmbeddedObjectTypes
		{
			get
			{
				// Interface accessors embed only a declaration and never an implementation.
				return new Type[] {typeof(IVarDeclObject)};
			}
		}
		/// <summary>
		/// Icon of object type which is created by the factory. 
		/// </summary>
		public override Icon SmallIcon
		{
			get{return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.PropertyObject.Resources.PropertySmall.ico");}
		}
		/// <summary>
		/// Creates a object of the type which is created by the factory. 
		/// </summary>
		/// <param name="stBatchArguments">
		/// The first argument (stBatchArguments[0]) of string is the name of the object which will be created,
		/// the second argument (stBatchArguments[1]) is the text of the interface.</param>
		/// <returns>the new object</returns>
		public override IObject Create(string[] stBatchArguments)
		{
			// Two arguments are required: name and declaration text.
			if (stBatchArguments.Length < 2)
				throw new BatchTooFewArgumentsException(new string[0], stBatchArguments.Length, 2);
			// A null declaration text becomes an empty text.
			string stInterfaceText = stBatchArguments[1] != null ? stBatchArguments[1] : string.Empty;

			InterfacePropertyAccessorObject result = (InterfacePropertyAccessorObject)ComponentManager.Singleton.CreateInstance(InterfacePropertyAccessorObject.TypeGuid);
			// No implementation object is created; the accessor holds only its declaration.
			if (IsGet)
				result.IsGetAccessor = true;
			else
				result.IsGetAccessor = false;

			(result.Interface as ITextVarDeclObject).TextDocument.Text = stInterfaceText;
			return result;
		}
		/// <summary>
		/// Checks if this object factory creates object types which can live inside the given parent object type.
		/// </summary>
		/// <param name="parentObject">the parent object</param>
		/// <returns>true if the object can live inside parent object</returns>
		public override bool AcceptsParentObject(IObject parentObject)
		{
			if (parentObject != null)
			{
				if (!ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IPropertyObject).FullName))
					return false;

				// The pairing is checked only when exactly one child exists, and that child must
				// be an interface accessor of the other kind. With no children, either kind
				// passes.
				Guid[] guidChildren = parentObject.MetaObject.SubObjectGuids;
				if (guidChildren.Length > 1)
					return false;
				if (guidChildren.Length == 1)
				{
					IMetaObjectStub metaStub = SystemInstances.ObjectMgr.GetMetaObjectStub(parentObject.MetaObject.ProjectHandle, guidChildren[0]);
					if (metaStub == null) 
						return false;
					if (!ReflectionHelper.CheckImplementsInterface(metaStub.ObjectType, typeof(IInterfacePropertyAccessorObject).FullName))
						return false;

					// The stub type is checked before the object is loaded, so only interface
					// accessors are read.
					IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(parentObject.MetaObject.ProjectHandle, guidChildren[0]);
					IInterfacePropertyAccessorObject accessor = metaObj.Object as IInterfacePropertyAccessorObject;
					if (accessor == null || accessor.IsGetAccessor == IsGet)
						return false;
				}
				
				// The property must itself have a parent, and that parent must be an interface. A
				// property without a parent is rejected.
				Guid guidParent = parentObject.MetaObject.ParentObjectGuid;
				if (guidParent != Guid.Empty)
				{
					IMetaObjectStub metaStub = SystemInstances.ObjectMgr.GetMetaObjectStub(parentObject.MetaObject.ProjectHandle, guidParent);
					if (metaStub == null) 
						return false;
					if (!ReflectionHelper.CheckImplementsInterface(metaStub.ObjectType, typeof(IInterfaceObject).FullName))
						return false;
					return true;
				}
				return false;
			}
			return false;
		}
		/// <summary>
		/// Builds the batch list from the wizard page controls.
		/// </summary>
		/// <param name="wizardPage">The wizard page.</param>
		/// <returns>The batch argument list.</returns>
		public override string[] CreateBatchArgumentsFromWizardPage(Windows.Forms.Control wizardPage)
		{
			if (wizardPage == null)
				throw new ArgumentNullException("wizardPage");
			PropertyWizardPage pageTyped = (PropertyWizardPage)wizardPage;

			//1. Create the command string
			string[] stsResult = new string[2];
			// Slot 0 holds the text of Guid.Empty; Create never reads slot 0.
			stsResult[0] = Guid.Empty.ToString();
			// The page's interface text is not read, so wizard-created interface accessors always
			// start with DefaultInterfaceText.
			stsResult[1] = DefaultInterfaceText;
			return stsResult;
		}
		#endregion
	}
	/// <summary>
	/// Implementation get accessor factory
	/// </summary>
	[TypeGuid("{1f5a3429-d3f1-4aaf-b546-4ce655c6cee9}")]
	public class GetAccessorFactory: ImplAccessorFactory
	{
		/// <inheritdoc/>
		public override bool IsGet
		{
			// The four concrete factories differ only in IsGet, Name and their TypeGuid.
			// Common.TypeGuidFromPublicObject reads that TypeGuid from the exact runtime type.
			get {return true;}
		}
		/// <inheritdoc/>
		public override string Name
		{
			get{return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GetAccessorNameImpl");}
		}
	}
	/// <summary>
	/// Implementation set accessor factory
	/// </summary>
	[TypeGuid("{295d4b01-0a66-4d5c-8b17-65a8fcf91232}")]
	public class SetAccessorFactory: ImplAccessorFactory
	{
		/// <inheritdoc/>
		public override bool IsGet
		{
			get {return false;}
		}
		/// <inheritdoc/>
		public override string Name
		{
			get{return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SetAccessorNameImpl");}
		}
	}
	/// <summary>
	/// Interface get accessor factory
	/// </summary>
	[TypeGuid("{33c4d24f-f480-4adf-b2a3-2b15caac27ad}")]
	public class InterfaceGetAccessorFactory: InterfaceAccessorFactory
	{
		/// <inheritdoc/>
		public override bool IsGet
		{
			get {return true;}
		}
		/// <inheritdoc/>
		public override string Name
		{
			get{return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GetAccessorNameItf");}
		}
	}
	/// <summary>
	/// Interface set accessor factory
	/// </summary>
	[TypeGuid("{be50948b-63c1-4483-abde-d8b0c0dc0b13}")]
	public class InterfaceSetAccessorFactory: InterfaceAccessorFactory
	{
		/// <inheritdoc/>
		public override bool IsGet
		{
			get {return false;}
		}
		/// <inheritdoc/>
		public override string Name
		{
			get{return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SetAccessorNameItf");}
		}
	}

}
