/*
 * Compares interface objects by passing the equality check to a generic embedded-object comparer
 * created once, when this type is first used. The whitespace, comment and property options go
 * through unchanged.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectCompare;
using System;

namespace PELTELOR.ElreVia.InterfaceObject
{
	/// <summary>
	/// <see cref="IObjectComparer"/> for  an IInterfaceObject
	/// </summary>
	[TypeGuid("{0C95D627-63A8-423d-9394-25655C6E3C01}")]
	public class InterfaceObjectComparer : IObjectComparer
	{
		#region GenericEmbeddedObjectComparer
		private static readonly Guid GUID_GENERICEMBEDDEDOBJECTCOMPARER = new Guid("{9EE72152-98C3-437b-81AD-FE91FCC3DD99}");
		private static readonly IObjectComparer GENERICEMBEDDEDOBJECTCOMPARER = (IObjectComparer)ComponentManager.Singleton.CreateInstance(GUID_GENERICEMBEDDEDOBJECTCOMPARER);
		#endregion
	
		/// <summary>
		/// Accepts any type assignable to IInterfaceObject and gives false for null.
		/// embeddedObjectTypes is not consulted.
		/// </summary>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			return objectType != null
				&& typeof(IInterfaceObject).IsAssignableFrom(objectType);
		}

		public bool CheckEquality(IObject leftObject, IObject rightObject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			return GENERICEMBEDDEDOBJECTCOMPARER.CheckEquality(leftObject, rightObject, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
		}
	}
}
