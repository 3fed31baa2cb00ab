/*
 * Compares two implementation objects by handing their TextDocument text to a shared text comparer
 * component, which can ignore whitespace and comments. Only types implementing
 * ISTImplementationObject are accepted, and CheckEquality casts both arguments on that basis.
 */
using System;

using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.STObject
{
	[TypeGuid("{716FC3D6-4085-45d8-872B-F93DEF35E972}")]
	public class STImplementationObjectComparer : IEmbeddedObjectComparer
	{
		private static readonly Guid GUID_IECTEXTCOMPARER = new Guid("{0DE75C6C-57AC-4718-806D-B36009CA45DE}");
		private static readonly IIECTextComparer IECTEXTCOMPARER = (IIECTextComparer)ComponentManager.Singleton.CreateInstance(GUID_IECTEXTCOMPARER);

		public bool AcceptsObjectType(Type embeddedObjectType)
		{
			return embeddedObjectType != null && typeof(ISTImplementationObject).IsAssignableFrom(embeddedObjectType);
                }

		public bool CheckEquality(IEmbeddedObject leftEmbeddedObject, IEmbeddedObject rightEmbeddedObject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			string stLeft = ((ISTImplementationObject)leftEmbeddedObject).TextDocument.Text;
			string stRight = ((ISTImplementationObject)rightEmbeddedObject).TextDocument.Text;
			// bIgnoreProperties has no effect here, because only the text is compared.
			return IECTEXTCOMPARER.CheckEquality(stLeft, stRight, bIgnoreWhitespace, bIgnoreComments);
        }
    }
}
