using System;
using Windows = System.Windows;
using System.Reflection;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.GVLObject;

namespace PELTELOR.ElreVia.PropertyObject
{
	/// <summary>
	/// Common helpers for all property object factories
	/// </summary>
	internal abstract class Common
	{
		/// <summary>
		/// Is child object type accepted, i.e. is it an accessor
		/// </summary>
		public static bool AcceptsChildObject(Type childObjectType)
		{
			// A null type is never accepted.
			if (childObjectType != null)
			{
				// Both accessor kinds are accepted under any property. The get and set pairing is
				// checked in the accessor factories instead.
				if (typeof(IPropertyAccessorObject).IsAssignableFrom(childObjectType))
					return true;
				if (typeof(IInterfacePropertyAccessorObject).IsAssignableFrom(childObjectType))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Is object type accepted as parent
		/// </summary>
		/// <param name="parentObject">parent object to check</param>
		/// <param name="objectType">type of child object</param>
		/// <param name="bObjectIsAlreadyExisting">if true, the extended programming features are not checked</param>
		/// <returns>Is object type accepted as parent</returns>
		public static bool AcceptsParentObject(IObject parentObject, Type objectType, bool bObjectIsAlreadyExisting)
		{
			// Objects that already exist skip the feature check, so they remain valid while the
			// feature is off.
			if ( !bObjectIsAlreadyExisting && !SupportsExtendedProgrammingFeatures)
				return false;
			if (parentObject != null)
			{
				// Interface properties go under interfaces. Other properties go under program or
				// function block POUs, or under GVLs.
				if (typeof(IInterfacePropertyObject).IsAssignableFrom(objectType) && parentObject is IInterfaceObject)
					return true;
				if (typeof(IPropertyObject).IsAssignableFrom(objectType) && parentObject is IPOUObject)
					return IsProgramOrFunctionBlock(parentObject);
				if (typeof(IPropertyObject).IsAssignableFrom(objectType) && parentObject is IGVLObject)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Is children accepted by object type
		/// </summary>
		/// <param name="parentObject">parent object to check</param>
		/// <param name="childObjects">child objects to check</param>
		/// <param name="objectType">type of child object</param>
		/// <returns>the one-based index of the first child object for which <see cref="Common.AcceptsChildObject"/> returns false. 
		/// Relative to the objects collection passed as argument, not to the children of the object on which the method was called.
		/// If -1, the parent is wrong, if 0 all children are accepted.</returns>
		public static int CheckRelationships(IObject parentObject, IObject[] childObjects, Type objectType)
		{
			if (parentObject != null)
			{
				// Passes true, so the feature setting never causes a rejection here. A null parent
				// skips the parent check entirely.
				if (!AcceptsParentObject(parentObject, objectType, true))
					return -1;
			}
			if (childObjects != null)
			{
				// Example: children [accessor, accessor, other] returns 3. The index refers to
				// childObjects, not to the parent's own children.
				for (int i=0; i<childObjects.Length; i++)
				{
					if (!AcceptsChildObject(childObjects[i].GetType()))
						return i+1;
				}
			}
			return 0;
		}
		/// <summary>
		/// Checks if the given object is a program or a function block
		/// </summary>
		/// <param name="obj">the object to check</param>
		/// <returns>true if the declaration of the object is a program or a function block</returns>
		private static bool IsProgramOrFunctionBlock(IObject obj)
		{
			IPOUObject pou = obj as IPOUObject;
			if(obj == null)
				return false;
			bool isProgramOrFunctionBlock;

			// Requires the POU's Interface to implement ILanguageModelSnippetProvider; otherwise
			// the cast throws InvalidCastException.
			string snippet = ((ILanguageModelSnippetProvider)pou.Interface).GetDeclarationSnippet();
			if(snippet != null)
			{
				// A null snippet gives false without scanning.
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(snippet, false, false, false, false);  
				System.Diagnostics.Debug.Assert(scanner != null);
				Operator oper = default(Operator);
				IToken lt;
				// Only the first operator token decides; later tokens are never examined.
				while(scanner.GetNext(out lt) != TokenType.Eos)
				{
					if(lt.Type == TokenType.Operator)
					{
						oper = scanner.GetOperator(lt);
						break;
					}
				}
				// If no operator token occurs, the result depends on default(Operator).
				isProgramOrFunctionBlock = (oper == Operator.FunctionBlock || oper == Operator.Program);
			}
			else
				isProgramOrFunctionBlock = false;
			return isProgramOrFunctionBlock;
		}
		/// <summary>
		/// Instance of the compiler version manager
		/// </summary>
		public static ICompilerVersionManager CompilerVersionManager{get{return (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName);}}
		/// <summary>
		/// Gets the TypeGuid of a public object factory
		/// </summary>
		/// <param name="obj">object for which the guid is asked</param>
		/// <returns>typeguid</returns>
		public static System.Guid TypeGuidFromPublicObject(object obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");
			// Because inherit is false, only an attribute declared on the runtime type itself
			// counts; one on a base class is ignored.
			object[] objCollection = obj.GetType().GetCustomAttributes(typeof(TypeGuidAttribute), false);
			if (objCollection.Length == 0)
				throw new ArgumentException("obj is no public type because there is no typeguid attribute", "obj");
			TypeGuidAttribute attr = (TypeGuidAttribute)objCollection[0];
			return attr.Guid;
		}
		/// <summary>
		/// Gets whether extended programming features are supported.
		/// </summary>
		internal static bool SupportsExtendedProgrammingFeatures
		{
			get
			{
				IFeatureSettingsManager settings = FeatureSettingsMgr;
				// When no feature settings manager is registered, the extended features count as
				// supported.
				return settings == null || settings.GetFeatureSettingValue("language-model", "support-extended-programming-features", true);
			}
		}
		/// <summary>
		/// Returns the feature settings manager if exists.
		/// </summary>
		private static IFeatureSettingsManager FeatureSettingsMgr
		{
			get
			{
				// Availability is checked first, so a missing manager yields null.
				if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFeatureSettingsManager).FullName))
					return (IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFeatureSettingsManager).FullName);
				return null;
			}
		}
	}
}
