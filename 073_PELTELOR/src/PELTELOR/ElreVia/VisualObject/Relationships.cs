using System;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualObject
{
	
	/// <summary>
	/// The check for it being a visual element should only happen on creation
	/// </summary>
	internal abstract class Relationships
	{
		public static bool AcceptsChildObject(Type childObjectType)
		{
			return true; // every object may contain visual objects. The visual manager will decide later, whether to use them this way.
		}
		public static bool AcceptsParentObject(IObject parentObject)
		{
			if(parentObject == null)
				return true; // is called with null as parent just to specify this object type.
			return (parentObject != null && ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName));
		}
		/// <summary>
		/// Checks for the relationships.
		/// </summary>
		public static int CheckRelationships(IObject parentObject, IObject[] childObjects, Type objectType)
		{
			// Returns 0 only for a visual object type under an application parent. A null parent
			// or any other type gives -1.
			if(parentObject != null && ReflectionHelper.CheckImplementsInterface(objectType, typeof(IVisualObject).FullName))
			{
				// here we can check relationships between objects
				if(!ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName))
					return -1;
				return 0;
			}
			return -1;
		}
	}
}
