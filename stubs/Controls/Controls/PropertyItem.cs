// Part of the stand-in for the platform: the property item of the property grid (PELTELOR.ElreVia.Controls.Controls),
// the base of the property view's items (part 046): a property's name, description, value, category, kind,
// access, bounds, its renderer and editor factories and a tag.
using System;
using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class PropertyItem : IPropertyItem, ICloneable
    {
        public PropertyItem()
        {
        }

        public PropertyItem(string stName, string stDescription, object dataObject, string category, PropertyViewType type,
            PropertyViewAccess access, string lowerBound, string upperBound, Guid rendererGuid, ITreeTableViewRendererFactory rendererFactory,
            Guid editorGuid, ITreeTableViewEditorFactory editorFactory, object tag)
        {
            Name = stName;
            Description = stDescription;
            DataObject = dataObject;
            Category = category;
            Type = type;
            Access = access;
            LowerBound = lowerBound;
            UpperBound = upperBound;
            RendererGuid = rendererGuid;
            RendererFactory = rendererFactory;
            EditorGuid = editorGuid;
            EditorFactory = editorFactory;
            Tag = tag;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public object DataObject { get; set; }
        public PropertyViewAccess Access { get; set; }
        public PropertyViewType Type { get; set; }
        public string LowerBound { get; set; }
        public string UpperBound { get; set; }
        public Guid RendererGuid { get; set; }
        public ITreeTableViewRendererFactory RendererFactory { get; set; }
        public Guid EditorGuid { get; set; }
        public ITreeTableViewEditorFactory EditorFactory { get; set; }
        public IPropertyObjectWrapper ObjectWrapper { get; set; }
        public object Tag { get; set; }

        /// <summary>The grid's kinds of a property are the view's Text, Variable (a declaration) and Enum.</summary>
        PropertyType IPropertyItem.Type
        {
            get { return Type == PropertyViewType.Enum ? PropertyType.Enum : Type == PropertyViewType.Variable ? PropertyType.Declaration : PropertyType.Text; }
            set { Type = value == PropertyType.Enum ? PropertyViewType.Enum : value == PropertyType.Declaration ? PropertyViewType.Variable : PropertyViewType.Text; }
        }

        PropertyAccess IPropertyItem.Access
        {
            get { return Access == PropertyViewAccess.ReadOnly ? PropertyAccess.ReadOnly : PropertyAccess.ReadWrite; }
            set { Access = value == PropertyAccess.ReadOnly ? PropertyViewAccess.ReadOnly : PropertyViewAccess.ReadWrite; }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
