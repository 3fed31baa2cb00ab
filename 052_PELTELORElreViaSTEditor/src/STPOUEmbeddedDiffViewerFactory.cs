/*
 * Builds the comparison viewer for two versions of an ST POU. A component POU diff viewer and an
 * IEC text diff viewer are created and given identical project handles, GUIDs, ignore flags and
 * labels. The text viewer, configured with the POU text document provider, is then nested inside
 * the POU viewer. The accepted object shape matches the POU editor factory: a variable declaration
 * followed by an ST implementation.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.POUEditor;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.STEditor
{
    [TypeGuid("{6D8F78CF-DF17-48b6-9047-2FEDA1F2D5C7}")]
    public class STPOUEmbeddedDiffViewerFactory : IEmbeddedDiffViewerFactory
    {
        /// <summary>
        /// One provider instance is shared across all diff viewers this factory creates.
        /// </summary>
        private static readonly ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new STPOUTextDocumentProvider();

        #region IEmbeddedDiffViewerFactory Members

        /// <exclude/>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // The two embedded types must appear in this order; a null array, one entry or a
            // swapped pair yields false.
            return typeof(POUObject.IPOUObject).IsAssignableFrom(objectType) && embeddedObjectTypes != null &&
                embeddedObjectTypes.Length == 2 && typeof(VarDeclObject.IVarDeclObject).IsAssignableFrom(embeddedObjectTypes[0]) &&
                typeof(STObject.ISTImplementationObject).IsAssignableFrom(embeddedObjectTypes[1]);
        }

        /// <exclude/>
        public IEmbeddedDiffViewer Create(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel)
        {
            IPOUEmbeddedDiffViewer embeddedViewer = ComponentManager.Singleton.CreateInstance(Common.GUID_POUEMBEDDEDDIFFVIEWER) as IPOUEmbeddedDiffViewer;
            Debug.Assert(embeddedViewer != null);

            IIECEmbeddedDiffViewer ecViewer = ComponentManager.Singleton.CreateInstance(Common.GUID_IECEMBEDDEDDIFFVIEWER) as IIECEmbeddedDiffViewer;
            Debug.Assert(ecViewer != null);

            // The text viewer is initialized before the outer viewer receives it.
            ecViewer.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, TEXT_DOCUMENT_PROVIDER);

            // The outer viewer takes the same comparison arguments plus the already configured
            // text viewer.
            embeddedViewer.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, ecViewer);

            // The caller receives the POU viewer, which wraps the text viewer.
            return embeddedViewer;
        }

        #endregion
    }
}
