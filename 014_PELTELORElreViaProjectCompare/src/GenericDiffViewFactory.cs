/*
 * Offers GenericDiffView for every object type, since AcceptsObjectType always returns true.
 * Create returns a view already initialized with the given projects, objects, flags and labels,
 * ready for UpdateContents.
 */
using System;

using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ProjectCompare
{
	/// <summary>
	/// Implements the IEmbeddedDiffViewerFactory interface for the <see cref="GenericDiffView"/>.
	/// </summary>
	[TypeGuid("{A09B03C2-B477-4f36-A580-B7A945440AB0}")]
	public class GenericDiffViewFactory : IEmbeddedDiffViewerFactory
	{
		/// <inheritdoc />
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			return true;
		}

		/// <inheritdoc />
		public IEmbeddedDiffViewer Create(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties,
										string stLeftLabel, string stRightLabel)
		{
			GenericDiffView diffViewer = new GenericDiffView();
			// Initialize must run before the viewer is handed out, because its model is created
			// there.
			diffViewer.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel);
			return diffViewer;
		}
	}
}
