/*
 * Lets the project-compare framework handle property objects: non-null types assignable to
 * IPropertyObject are accepted, and equality is delegated with all ignore flags to a shared
 * generic embedded-object comparer.
 */
using System;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.PropertyObject
{
	[TypeGuid("{0EFC3C40-23F9-4d94-B1A4-494AD1110DBC}")]
	public class PropertyObjectComparer : IObjectComparer
	{
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			return objectType != null && typeof(IPropertyObject).IsAssignableFrom(objectType);
		}

		public bool CheckEquality(IObject leftObject, IObject rightObject, bool bIgnoreWhitespace, bool bIgnoreComments,
			bool bIgnoreProperties)
		{
			return GENERICEMBEDDEDOBJECTCOMPARER.CheckEquality(leftObject, rightObject,
				bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
		}

		private static readonly Guid GUID_GENERICEMBEDDEDOBJECTCOMPARER = new System.Guid("{9EE72152-98C3-437b-81AD-FE91FCC3DD99}");
		/// <summary>
		/// Resolved by GUID once, when the type is first initialized.
		/// </summary>
		private static readonly IObjectComparer GENERICEMBEDDEDOBJECTCOMPARER = (IObjectComparer)ComponentManager.Singleton.CreateInstance(GUID_GENERICEMBEDDEDOBJECTCOMPARER);

	}
}
