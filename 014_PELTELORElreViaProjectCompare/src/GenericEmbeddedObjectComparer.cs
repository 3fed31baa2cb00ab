using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ProjectCompare
{
	/// <summary>
	/// Compares two objects by their embedded objects only, each pair through the embedded object comparer that
	/// accepts its type (else by its stored values). The comparers of the objects made of embedded objects (POU,
	/// method, transition, interface, GVL, property) create it by its GUID and leave the comparison to it.
	/// </summary>
	[TypeGuid("{9EE72152-98C3-437b-81AD-FE91FCC3DD99}")]
	public class GenericEmbeddedObjectComparer : IObjectComparer
	{
		/// <summary>Picked by no type: only the comparers that create it use it.</summary>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			return false;
		}

		public bool CheckEquality(IObject leftObject, IObject rightObject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			if (leftObject == null || rightObject == null)
				return leftObject == null && rightObject == null;
			return GenericObjectComparer.ValuesEqual(leftObject.EmbeddedObjects, rightObject.EmbeddedObjects, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
		}
	}
}
