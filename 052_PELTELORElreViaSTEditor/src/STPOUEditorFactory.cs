/*
 * Builds the structured-text editor view for POU objects. Create links a component POU editor, an
 * STEditor adapter and an IEC text editor so that each holds the others, then returns the
 * component editor. AcceptsObjectType requires a POU object embedding a variable declaration and
 * then an ST implementation. Name, Description and the icons come from the engine's resource
 * manager, with one icon serving both sizes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.POUEditor;

namespace PELTELOR.ElreVia.STEditor
{
    [TypeGuid("{C090110A-8624-4118-97BD-42EEB3D75BB4}")]
    public class STPOUEditorFactory : IModelessEditorViewFactory
    {
        /// <summary>
        /// One provider instance is used by every text editor this factory creates.
        /// </summary>
        private static readonly ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new STPOUTextDocumentProvider();

        #region IEditorViewFactory Members

        /// <exclude/>
        public bool AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes)
        {
            // For example, {IVarDeclObject, ISTImplementationObject} passes, while
            // {ISTImplementationObject} alone fails the Length == 2 test. A null array is rejected
            // before Length is read.
            return typeof(POUObject.IPOUObject).IsAssignableFrom(objectItfType) && embeddedObjectItfTypes != null &&
                embeddedObjectItfTypes.Length == 2 && typeof(VarDeclObject.IVarDeclObject).IsAssignableFrom(embeddedObjectItfTypes[0]) &&
                typeof(STObject.ISTImplementationObject).IsAssignableFrom(embeddedObjectItfTypes[1]);
        }

        /// <exclude/>
        public Icon LargeIcon
        {
            get
            {
                // Large and small icons share one resource.
                return this.SmallIcon;
            }
        }

        /// <exclude/>
        public string Description
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "STPOUEditorFactory_Description");
            }
        }

        /// <exclude/>
        public IEditorView Create()
        {
            IPOUEditor editor = ComponentManager.Singleton.CreateInstance(Common.GUID_POUEDITOR) as IPOUEditor;
            Debug.Assert(editor != null);

            // Created before the text editor is initialized, since that call takes the adapter as
            // its owner.
            STEditor newEditor = new STEditor(editor);

            IIECTextEditor textEditor = ComponentManager.Singleton.CreateInstance(Common.GUID_IECTEXTEDITOR) as IIECTextEditor;
            Debug.Assert(textEditor != null);

            textEditor.Initialize(newEditor, SmallIcon, LargeIcon, TEXT_DOCUMENT_PROVIDER, MonitoringMode.AutoInstance, true);

            // Only after this call can the adapter forward Reload, SetObject and Save; before it,
            // they throw ApplicationException.
            newEditor.Initialize(textEditor);

            editor.Initialize(textEditor);

            // The component POU editor is the view returned to the caller.
            return editor;
        }

        /// <exclude/>
        public string Name
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "STPOUEditorFactory_Name");
            }
        }

        /// <exclude/>
        public Icon SmallIcon
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.STEditor.Resources.STPOUSmall.ico");
            }
        }

        #endregion

        /// <exclude/>
        public static Guid TypeGuid
        {
            get
            {
                // Reads the GUID from this class's own TypeGuid attribute; index 0 exists because
                // the attribute is applied above.
                return ((TypeGuidAttribute)typeof(STPOUEditorFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }
    }
}
