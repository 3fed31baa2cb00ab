/*
 * Builds the structured-text editor view for action objects by wiring three parts together: a
 * component action editor, an STEditor adapter around it, and an IEC text editor. Create links the
 * parts in a fixed order so that each holds the references it needs before the view is returned.
 * AcceptsObjectType limits the factory to action objects whose only embedded object is an ST
 * implementation. The remaining properties supply the localized name and description and the icon.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.ActionEditor;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.STEditor
{
    [TypeGuid("{4A5A6239-D146-4962-A6F8-47285E083FDB}")]
    public class STActionEditorFactory : IModelessEditorViewFactory
    {
        /// <summary>
        /// A single provider instance, created once for this type, is passed to every text editor
        /// this factory creates.
        /// </summary>
        private static readonly ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new STActionTextDocumentProvider();

        public IEditorView Create()
        {
			IActionEditor editor = ComponentManager.Singleton.CreateInstance(Common.GUID_ACTIONEDITOR) as IActionEditor;
			Debug.Assert(editor != null);

            // The adapter must exist before the text editor is initialized, because the text
            // editor takes it as its owner. A null editor here throws ArgumentNullException, which
            // is also how a failed cast shows up in release builds, where the Debug.Assert is
            // compiled out.
            STEditor newEditor = new STEditor(editor);

            IIECTextEditor textEditor = ComponentManager.Singleton.CreateInstance(Common.GUID_IECTEXTEDITOR) as IIECTextEditor;
            Debug.Assert(textEditor != null);

            textEditor.Initialize(newEditor, SmallIcon, LargeIcon, TEXT_DOCUMENT_PROVIDER, MonitoringMode.AutoInstance, true);

            // Until this call, the adapter's Reload, SetObject and Save throw
            // ApplicationException.
            newEditor.Initialize(textEditor);

            editor.Initialize(textEditor);

            // The view handed back is the component editor, not the STEditor adapter.
            return editor;
       }

        /// <exclude/>
        public bool AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes)
        {
            // Exactly one embedded type is required, so a null, empty or two-entry array gives
            // false. Short-circuit evaluation checks for null before Length is read.
            return typeof(ActionObject.IActionObject).IsAssignableFrom(objectItfType) && embeddedObjectItfTypes != null &&
                embeddedObjectItfTypes.Length == 1 &&
                typeof(STObject.ISTImplementationObject).IsAssignableFrom(embeddedObjectItfTypes[0]);
        }

        /// <exclude/>
        public Icon LargeIcon
        {
            get
            {
                // Both icon sizes come from the same resource.
                return this.SmallIcon;
            }
        }

        /// <exclude/>
        public string Description
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "STActionEditorFactory_Description");
            }
        }

        /// <exclude/>
        public string Name
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "STActionEditorFactory_Name");
            }
        }

        /// <exclude/>
        public Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.STEditor.Resources.STActionSmall.ico");
            }
        }

        /// <exclude/>
        public static Guid TypeGuid
        {
            get
            {
                // Index 0 exists because this class carries the TypeGuid attribute.
                return ((TypeGuidAttribute)typeof(STActionEditorFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }
    }
}
