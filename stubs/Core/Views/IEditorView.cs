// Part of the stand-in for the platform: a view that edits one object (IEditorView) and its
// factory, and the property pages of an object (IPropertiesEditorView), which the properties
// dialog creates for every object type they accept.
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IEditorView : IView, IEditor, IEditorPositionComparer
    {
        /// <summary>The editor of the view's object (mostly the view itself).</summary>
        IEditor Editor { get; }

        /// <summary>Selects the text at the (combined) position.</summary>
        void Select(long nPosition, int nLength);

        /// <summary>Marks the text at the position (find results); the tag names the marks for UnmarkAll.</summary>
        void Mark(long nPosition, int nLength, object tag);

        void UnmarkAll(object tag);

        /// <summary>The selection as a (combined) position and length; position -1: nothing selected.</summary>
        void GetSelection(out long nPosition, out int nLength);
    }

    public interface IEditorViewFactory
    {
        string Name { get; }
        string Description { get; }
        Icon SmallIcon { get; }
        Icon LargeIcon { get; }
        /// <summary>Whether the view edits objects of the type (with editors of the embedded types).</summary>
        bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes);
    }

    /// <summary>A property page; it is no editor view (the pages of the parts give no Select).</summary>
    public interface IPropertiesEditorView : IEditor
    {
        Control Control { get; }

        /// <summary>The editor (the properties dialog) that holds the object of the page.</summary>
        void Initialize(IEditor editor);
    }

    public interface IPropertiesEditorViewFactory : IEditorViewFactory
    {
        IPropertiesEditorView Create(IMetaObjectStub mos);
    }
}
