/*
 * Builds the structured-text editor view for property accessor objects. Create links a component
 * accessor editor, an STEditor adapter and an IEC text editor, and returns the component editor.
 * AcceptsObjectType requires an accessor that embeds a variable declaration followed by an ST
 * implementation. The name and description are read under the "STPropertyEditorFactory_" resource
 * keys, and one icon serves both sizes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.PropertyEditor;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.STEditor
{
    [TypeGuid("{f8cec5ba-df4b-47c9-bf62-6f3692abd2e0}")]
    public class STPropertyAccessorEditorFactory : IModelessEditorViewFactory
    {
        /// <summary>
        /// A single accessor text document provider is shared by every text editor this factory
        /// creates.
        /// </summary>
        private static readonly ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new AccessorTextDocumentProvider();

        public IEditorView Create()
        {
			IPropertyAccessorEditor editor = ComponentManager.Singleton.CreateInstance(Common.GUID_PROPERTYACCESSOREDITOR) as IPropertyAccessorEditor;
			Debug.Assert(editor != null);

            // The adapter must exist before textEditor.Initialize, which takes it as its owner. In
            // release builds, where the assert is gone, a null editor surfaces here as
            // ArgumentNullException.
            STEditor newEditor = new STEditor(editor);

            IIECTextEditor textEditor = ComponentManager.Singleton.CreateInstance(Common.GUID_IECTEXTEDITOR) as IIECTextEditor;
            Debug.Assert(textEditor != null);

            textEditor.Initialize(newEditor, SmallIcon, LargeIcon, TEXT_DOCUMENT_PROVIDER, MonitoringMode.AutoInstance, true);

            // After this call, the adapter's Reload, SetObject and Save reach the text editor
            // instead of throwing ApplicationException.
            newEditor.Initialize(textEditor);

            editor.Initialize(textEditor);

            // The returned view is the component accessor editor.
            return editor;
        }

        /// <exclude/>
        public bool AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes)
        {
            // For example, {IVarDeclObject, ISTImplementationObject} is accepted, while the
            // reversed order or a single entry is not. A null array fails before Length is read.
            return typeof(PropertyObject.IPropertyAccessorObject).IsAssignableFrom(objectItfType) && embeddedObjectItfTypes != null &&
                embeddedObjectItfTypes.Length == 2 && typeof(VarDeclObject.IVarDeclObject).IsAssignableFrom(embeddedObjectItfTypes[0]) &&
                typeof(STObject.ISTImplementationObject).IsAssignableFrom(embeddedObjectItfTypes[1]);
        }

        /// <exclude/>
        public Icon LargeIcon
        {
            get
            {
                // Both sizes come from the same icon resource.
                return this.SmallIcon;
            }
        }

        /// <exclude/>
        public string Description
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "STPropertyEditorFactory_Description");
            }
        }

        /// <exclude/>
        public string Name
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "STPropertyEditorFactory_Name");
            }
        }

        /// <exclude/>
        public Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.STEditor.Resources.STPropertyAccessorSmall.ico");
            }
        }

        /// <exclude/>
        public static Guid TypeGuid
        {
            get
            {
                // Index 0 relies on the TypeGuid attribute applied to this class.
                return ((TypeGuidAttribute)typeof(STPropertyAccessorEditorFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }
    }
}
