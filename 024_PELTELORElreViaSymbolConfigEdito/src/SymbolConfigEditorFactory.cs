/*
 * Registers the symbol configuration editor as a modeless editor view: it supplies the name,
 * description and icons, builds a new editor on each Create call, and accepts only object types
 * assignable to ISymbolConfigObject.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.SymbolConfigObject;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{
    [TypeGuid("{5FFE1E38-5739-43c4-A309-108A1A1DC4BF}")]
    public class SymbolConfigEditorFactory : IModelessEditorViewFactory
    {
        #region IModelessEditorViewFactory Members

        public IEditorView Create()
        {
            return new SymbolConfigEditor();
        }

        public string Name
        {
            get { return Strings.SymbolConfigEditor_Name; }
        }

        public string Description
        {
            get { return Strings.SymbolConfigEditor_Description; }
        }

        public Icon SmallIcon
        {
            get { return CommonIcons.SmallSymbolConfigIcon; }
        }

        public Icon LargeIcon
        {
            get { return CommonIcons.LargeSymbolConfigIcon; }
        }

        /// <summary>
        /// The embedded object types are not consulted; any class or interface assignable to
        /// ISymbolConfigObject is accepted, and every other type is rejected.
        /// </summary>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            return typeof(ISymbolConfigObject).IsAssignableFrom(objectType);
        }

        #endregion
    }
}
