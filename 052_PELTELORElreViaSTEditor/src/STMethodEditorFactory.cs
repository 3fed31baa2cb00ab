/*
 * Builds the structured-text editor view for method objects by linking a component method editor,
 * an STEditor adapter and an IEC text editor, then returns the component editor. AcceptsObjectType
 * accepts only method objects that embed a variable declaration followed by an ST implementation,
 * in that order. The other properties return localized strings and a single icon used for both
 * sizes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.MethodEditor;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.STEditor
{
    [TypeGuid("{5E45E233-9A5B-4a16-BAED-3F44A770577E}")]
    public class STMethodEditorFactory : IModelessEditorViewFactory
    {
        /// <summary>
        /// This provider is created once and shared by all text editors from this factory.
        /// </summary>
        private static readonly ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new STMethodTextDocumentProvider();

        public IEditorView Create()
        {
			IMethodEditor editor = ComponentManager.Singleton.CreateInstance(Common.GUID_METHODEDITOR) as IMethodEditor;
			Debug.Assert(editor != null);

            // The adapter is built first because textEditor.Initialize below needs it as its
            // owner. A null editor makes this constructor throw ArgumentNullException.
            STEditor newEditor = new STEditor(editor);

            IIECTextEditor textEditor = ComponentManager.Singleton.CreateInstance(Common.GUID_IECTEXTEDITOR) as IIECTextEditor;
            Debug.Assert(textEditor != null);

            textEditor.Initialize(newEditor, SmallIcon, LargeIcon, TEXT_DOCUMENT_PROVIDER, MonitoringMode.AutoInstance, true);

            // This closes the link from the adapter back to the text editor; the adapter's Reload,
            // SetObject and Save throw until this has run.
            newEditor.Initialize(textEditor);

            editor.Initialize(textEditor);

            // The result is the component editor; the adapter is reachable only through the text
            // editor's owner reference.
            return editor;
        }

        /// <exclude/>
        public bool AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes)
        {
            // Order matters: {IVarDeclObject, ISTImplementationObject} is accepted, but the same
            // two types swapped, a single entry, or a null array give false.
            return typeof(MethodObject.IPOUMethodObject).IsAssignableFrom(objectItfType) && embeddedObjectItfTypes != null &&
                embeddedObjectItfTypes.Length == 2 && typeof(VarDeclObject.IVarDeclObject).IsAssignableFrom(embeddedObjectItfTypes[0]) &&
                typeof(STObject.ISTImplementationObject).IsAssignableFrom(embeddedObjectItfTypes[1]);
        }

        /// <exclude/>
        public Icon LargeIcon
        {
            get
            {
                // Each call loads the small-icon resource again.
                return this.SmallIcon;
            }
        }

        /// <exclude/>
        public string Description
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "STMethodEditorFactory_Description");
            }
        }

        /// <exclude/>
        public string Name
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "STMethodEditorFactory_Name");
            }
        }

        /// <exclude/>
        public Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.STEditor.Resources.STMethodSmall.ico");
            }
        }

        /// <exclude/>
        public static Guid TypeGuid
        {
            get
            {
                // The [0] index relies on this class carrying its TypeGuid attribute.
                return ((TypeGuidAttribute)typeof(STMethodEditorFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }
    }
}
