/*
 * Creates one TimeRenderer at construction and returns that same instance for every guid, so every
 * cell it serves shares one formatter and one icon.
 */
namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Time
{
	using System;
	using PELTELOR.ElreVia.PropertyView;

	internal sealed class TimeRendererFactory : IPropertyViewRendererFactory
    {
        private TimeRenderer    _renderer;
        
        internal TimeRendererFactory(bool bMicroseconds)
        {
            _renderer = new TimeRenderer(bMicroseconds);
        }

        public IPropertyViewRenderer CreatePropertyViewRenderer(Guid guid)
        {
            return _renderer;
        }
	}
}
