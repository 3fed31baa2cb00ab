/*
 * Creates one time editor at construction and hands out that same instance for every requested
 * guid, so every editor it serves shares one resolution setting.
 */
namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Time
{
    using System;
	using PELTELOR.ElreVia.PropertyView;

	internal sealed class TimeEditorFactory : IPropertyViewEditorFactory
    {
        private TimeTreeTableViewEditor _editor;

        public TimeEditorFactory(bool bMicroseconds)
        {
            _editor = new TimeTreeTableViewEditor(bMicroseconds);
        }

        public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
        {
            return _editor;
        }
    }
}
