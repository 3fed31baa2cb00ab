/*
 * Builds the structured-text editor view for transition objects by linking a component transition
 * editor, an STEditor adapter and an IEC text editor before returning the component editor.
 * AcceptsObjectType accepts a transition whose only embedded object is an ST implementation. Name
 * and description are localized strings, and one icon serves both sizes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.TransitionEditor;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.STEditor
{
    [TypeGuid("{1ECD5773-907C-4994-83F3-4DB1C6D6301E}")]
    public class STTransitionEditorFactory : IModelessEditorViewFactory
    {
        /// <summary>
        /// One provider instance is passed to every text editor this factory creates.
        /// </summary>
        private static readonly ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new STTransitionTextDocumentProvider();

        public IEditorView Create()
        {
			ITransitionEditor editor = ComponentManager.Singleton.CreateInstance(Common.GUID_TRANSITIONEDITOR) as ITransitionEditor;
			Debug.Assert(editor != null);

            // Built before the text editor is initialized, because that call takes the adapter as
            // its owner. A null editor throws ArgumentNullException here.
            STEditor newEditor = new STEditor(editor);

            IIECTextEditor textEditor = ComponentManager.Singleton.CreateInstance(Common.GUID_IECTEXTEDITOR) as IIECTextEditor;
            Debug.Assert(textEditor != null);

            textEditor.Initialize(newEditor, SmallIcon, LargeIcon, TEXT_DOCUMENT_PROVIDER, MonitoringMode.AutoInstance, true);

            // Until this runs, the adapter's Reload, SetObject and Save throw
            // ApplicationException.
            newEditor.Initialize(textEditor);

            editor.Initialize(textEditor);

            // The caller receives the component transition editor, not the adapter.
            return editor;
        }

        /// <exclude/>
        public bool AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes)
        {
            // Exactly one embedded type is allowed: {ISTImplementationObject} passes, while a null
            // array or one with a variable declaration added fails.
            return typeof(TransitionObject.ITransitionObject).IsAssignableFrom(objectItfType) && embeddedObjectItfTypes != null &&
                embeddedObjectItfTypes.Length == 1 &&
                typeof(STObject.ISTImplementationObject).IsAssignableFrom(embeddedObjectItfTypes[0]);
        }

        /// <exclude/>
        public Icon LargeIcon
        {
            get
            {
                // Large and small icons are loaded from the same resource.
                return this.SmallIcon;
            }
        }

        /// <exclude/>
        public string Description
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "STTransitionEditorFactory_Description");
            }
        }

        /// <exclude/>
        public string Name
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "STTransitionEditorFactory_Name");
            }
        }

        /// <exclude/>
        public Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.STEditor.Resources.STTransitionSmall.ico");
            }
        }

        /// <exclude/>
        public static Guid TypeGuid
        {
            get
            {
                // The [0] index relies on this class carrying the TypeGuid attribute.
                return ((TypeGuidAttribute)typeof(STTransitionEditorFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }
    }
}
