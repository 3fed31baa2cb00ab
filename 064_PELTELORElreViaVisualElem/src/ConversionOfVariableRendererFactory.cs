/*
 * Hands out one ConversionOfVariableRenderer, created in the constructor, for every request; the
 * guid argument is ignored, so all callers share the same renderer instance.
 */
using System;

using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem
{
    internal sealed class ConversionOfVariableRendererFactory : IPropertyViewRendererFactory
    {
        private ConversionOfVariableRenderer _renderer;

        internal ConversionOfVariableRendererFactory()
        {
            this._renderer = new ConversionOfVariableRenderer();
        }

        #region IPropertyViewRendererFactory Members

        public IPropertyViewRenderer CreatePropertyViewRenderer(Guid guid)
        {
            return this._renderer;
        }

        #endregion
    }
}
