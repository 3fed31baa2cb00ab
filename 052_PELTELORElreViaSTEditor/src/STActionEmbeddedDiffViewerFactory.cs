/*
 * Builds the side-by-side comparison viewer for two versions of an ST action. It creates a
 * component action diff viewer and an IEC text diff viewer, gives both the same project handles,
 * object GUIDs, ignore flags and labels, and nests the text viewer inside the action viewer. The
 * type check matches the one used by the action editor factory.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.ActionEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.STEditor
{
    [TypeGuid("{86300A0D-8A73-40b6-8EAF-97BEE1767347}")]
    public class STActionEmbeddedDiffViewerFactory : IEmbeddedDiffViewerFactory
    {
        /// <summary>
        /// One provider instance is shared by every text diff viewer this factory creates.
        /// </summary>
        private static readonly ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new STActionTextDocumentProvider();

        #region IEmbeddedDiffViewerFactory Members

        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // For example, an action type with embedded types {ISTImplementationObject} is
            // accepted, while the same type with a null array is rejected before Length is read.
            return typeof(ActionObject.IActionObject).IsAssignableFrom(objectType) && embeddedObjectTypes != null &&
                embeddedObjectTypes.Length == 1 &&
                typeof(STObject.ISTImplementationObject).IsAssignableFrom(embeddedObjectTypes[0]);
        }

        public IEmbeddedDiffViewer Create(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel)
        {
            IActionEmbeddedDiffViewer embeddedViewer = ComponentManager.Singleton.CreateInstance(Common.GUID_ACTIONEMBEDDEDDIFFVIEWER) as IActionEmbeddedDiffViewer;
            Debug.Assert(embeddedViewer != null);

            IIECEmbeddedDiffViewer ecViewer = ComponentManager.Singleton.CreateInstance(Common.GUID_IECEMBEDDEDDIFFVIEWER) as IIECEmbeddedDiffViewer;
            Debug.Assert(ecViewer != null);

            // The text viewer gets the text document provider and is fully initialized before it
            // is passed to the outer viewer below.
            ecViewer.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, TEXT_DOCUMENT_PROVIDER);

            embeddedViewer.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, ecViewer);

            // The caller receives the outer action viewer, which holds the text viewer.
            return embeddedViewer;
        }

        #endregion
    }
}
