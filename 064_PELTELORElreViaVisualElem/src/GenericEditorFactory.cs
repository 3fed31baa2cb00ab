using System;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Factory to create an editor instance by the GUID of the corresponding typeclass
    /// </summary>
    public class GenericEditorFactory : IPropertyViewEditorFactory
    {
        public GenericEditorFactory() { }
        #region IPropertyViewEditorFactory Members
        /// <summary>
        /// The guid must name a component that implements IPropertyViewEditor. Otherwise the cast
        /// throws InvalidCastException.
        /// </summary>
        public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
        { return (IPropertyViewEditor)ComponentManager.Singleton.CreateInstance(guid); }

        #endregion
    }
}
