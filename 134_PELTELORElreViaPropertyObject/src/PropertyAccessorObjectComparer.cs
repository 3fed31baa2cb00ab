/*
 * Lets the project-compare framework handle property accessor objects. It accepts non-null types
 * assignable to either accessor interface, ignores the embedded types, and delegates every
 * equality check with all ignore flags to a generic embedded-object comparer.
 */
using System;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.PropertyObject
{
	[TypeGuid("{17117834-A5B8-48c3-895C-3E528D6712D1}")]
	public class PropertyAccessorObjectComparer : IObjectComparer
	{
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			return objectType != null && (
				typeof(IPropertyAccessorObject).IsAssignableFrom(objectType)
				|| typeof(IInterfacePropertyAccessorObject).IsAssignableFrom(objectType));
		}

		public bool CheckEquality(IObject leftObject, IObject rightObject, bool bIgnoreWhitespace, bool bIgnoreComments,
			bool bIgnoreProperties)
		{
			return GENERICEMBEDDEDOBJECTCOMPARER.CheckEquality(leftObject, rightObject,
				bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
		}

		private static readonly Guid GUID_GENERICEMBEDDEDOBJECTCOMPARER = new System.Guid("{9EE72152-98C3-437b-81AD-FE91FCC3DD99}");
		/// <summary>
		/// Resolved by GUID in the static initializer, so the component manager is asked once and
		/// all instances share the comparer.
		/// </summary>
		private static readonly IObjectComparer GENERICEMBEDDEDOBJECTCOMPARER = (IObjectComparer)ComponentManager.Singleton.CreateInstance(GUID_GENERICEMBEDDEDOBJECTCOMPARER);
	}
}
