/*
 * Holds one ObjectRenderer built with the given icon and returns it for every renderer request,
 * whatever the guid.
 */
using System;
using PELTELOR.ElreVia.PropertyView;
using System.Drawing;
using PELTELOR.ElreVia.VisualElem.RendererEditor.Object;
using System.Windows.Forms;
using static PELTELOR.ElreVia.Core.SystemInstances;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Object
{
    /// <summary>
    /// The factory that creates the <see cref="ObjectRenderer"/>.
    /// </summary>
    internal sealed class ObjectRendererFactory : IPropertyViewRendererFactory
    {
        private ObjectRenderer _renderer = null;

        internal ObjectRendererFactory(Icon icon)
        {
            _renderer = new ObjectRenderer(icon);
        }

        #region IPropertyViewRendererFactory Members
        /// <summary>
        /// The guid is ignored; the same renderer instance is returned each time.
        /// </summary>
        public IPropertyViewRenderer CreatePropertyViewRenderer(Guid guid)
        {
            return _renderer;
        }
        #endregion
    }
}
