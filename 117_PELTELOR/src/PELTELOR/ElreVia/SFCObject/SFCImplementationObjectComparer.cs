/*
 * Plugs SFC comparison into embedded-object comparison. It accepts any type assignable to
 * ISFCImplementationObject, and it compares two such objects by handing their Root elements to
 * SFCElementsComparer with the same ignore options.
 */
#region using

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Objects;

#endregion

namespace PELTELOR.ElreVia.SFCObject
{
	[TypeGuid("{7F9293F3-E1F9-462c-B343-66A1802EED88}")]
	public class SFCImplementationObjectComparer : IEmbeddedObjectComparer
	{
		#region IEmbeddedObjectComparer methods

		public bool AcceptsObjectType(System.Type embeddedObjectType)
		{
			// A null type is rejected before IsAssignableFrom is called.
			return embeddedObjectType != null && typeof(ISFCImplementationObject).IsAssignableFrom(embeddedObjectType);
		}

		public bool CheckEquality(IEmbeddedObject leftEmbeddedObject,
                                  IEmbeddedObject rightEmbeddedObject,
                                  bool bIgnoreWhitespace,
                                  bool bIgnoreComments,
                                  bool bIgnoreProperties)
		{
			// The casts throw for objects of another type, while nulls pass through to the checks
			// below.
			ISFCImplementationObject leftImplObj = (ISFCImplementationObject)leftEmbeddedObject;
			ISFCImplementationObject rightImplObj = (ISFCImplementationObject)rightEmbeddedObject;

			// Two missing objects count as equal, and exactly one missing object makes them
			// unequal.
			if (leftImplObj == null && rightImplObj == null)
			{
				return true;
			}

			if (leftImplObj == null && rightImplObj != null
				|| leftImplObj != null && rightImplObj == null)
			{
				return false;
			}

			IDiffComparer diffComparer = new SFCElementsComparer();
			return diffComparer.Equals(leftImplObj.Root, rightImplObj.Root, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
		}

		#endregion
	}
}
