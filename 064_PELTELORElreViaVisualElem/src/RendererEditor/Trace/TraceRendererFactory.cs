/*
 * Builds one TraceRenderer up front and returns that same instance for every requested guid, so
 * all trace cells share its icon.
 */
using System;

using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Trace
{
    internal sealed class TraceRendererFactory : IPropertyViewRendererFactory
    {
        private TraceRenderer _renderer;

        internal TraceRendererFactory()
        {
            _renderer = new TraceRenderer();
        }

        public IPropertyViewRenderer CreatePropertyViewRenderer(Guid guid)
        {
            return _renderer;
        }
    }
}
