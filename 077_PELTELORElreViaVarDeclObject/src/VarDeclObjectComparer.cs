/*
 * Checks two ITextVarDeclObject embedded objects for equality by comparing their TextDocument.Text
 * strings. The comparison is delegated to a shared IIECTextComparer, created by GUID through
 * ComponentManager.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.VarDeclObject
{
	[TypeGuid("{D727F50A-0C1E-4740-AB48-A08DCB75186F}")]
	public class VarDeclObjectComparer : IEmbeddedObjectComparer
	{
		#region IEmbeddedObjectComparer Members

		public bool AcceptsObjectType(Type embeddedObjectType)
		{
			// A null type is rejected, and any type assignable to ITextVarDeclObject is accepted.
			return embeddedObjectType != null
				&& typeof(ITextVarDeclObject).IsAssignableFrom(embeddedObjectType);
		}

		private static readonly Guid GUID_IECTEXTCOMPARER =
			new Guid("{0DE75C6C-57AC-4718-806D-B36009CA45DE}");

		/// <summary>
		/// Created once when the class is first initialized and shared by all comparer instances.
		/// </summary>
		private static readonly IIECTextComparer IECTEXTCOMPARER =
			(IIECTextComparer)ComponentManager.Singleton.CreateInstance(
			GUID_IECTEXTCOMPARER);

		public bool CheckEquality(IEmbeddedObject leftEmbeddedObject,
			IEmbeddedObject rightEmbeddedObject,
			bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			// The casts throw InvalidCastException for objects that do not implement
			// ITextVarDeclObject, so callers should check AcceptsObjectType first.
			String stLeft = ((ITextVarDeclObject)leftEmbeddedObject).TextDocument.Text;
			String stRight = ((ITextVarDeclObject)rightEmbeddedObject).TextDocument.Text;
			return IECTEXTCOMPARER.CheckEquality(stLeft, stRight,
				bIgnoreWhitespace, bIgnoreComments);
		}
		#endregion
	}

}
