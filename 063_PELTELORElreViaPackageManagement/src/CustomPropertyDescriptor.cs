/*
 * A property descriptor wraps another one and changes only how the property grid sees it: its
 * description, declared type, UITypeEditor and converter. Values are read, written, reset and
 * serialized through the wrapped descriptor, so the item itself stays as it is.
 * CustomArrayConverter shows an array as its element count in parentheses, while ArrayConverter
 * keeps the elements expandable.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// A property of an item as the designer's property grid shows it: the item's own property with
    /// another description, value editor or type converter.
    /// </summary>
    internal class CustomPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor _inner;
        private readonly string _stDescription;
        private readonly Type _propertyType;
        private readonly UITypeEditor _editor;
        private readonly TypeConverter _converter;

        public CustomPropertyDescriptor(PropertyDescriptor inner, string stDescription)
            : this(inner, stDescription, null)
        {
        }

        /// <summary>
        /// base(inner) copies the wrapped descriptor's name and attributes. The converter stays
        /// null here, so Converter falls back to the wrapped one.
        /// </summary>
        public CustomPropertyDescriptor(PropertyDescriptor inner, string stDescription, UITypeEditor editor)
            : base(inner)
        {
            _inner = inner;
            _stDescription = stDescription;
            _propertyType = inner.PropertyType;
            _editor = editor;
        }

        /// <summary>
        /// This form keeps the wrapped description but may report another property type, editor and
        /// converter. A null editor or converter falls back to the wrapped one.
        /// </summary>
        public CustomPropertyDescriptor(PropertyDescriptor inner, Type propertyType, UITypeEditor editor, TypeConverter converter)
            : base(inner)
        {
            _inner = inner;
            _stDescription = inner.Description;
            _propertyType = propertyType;
            _editor = editor;
            _converter = converter;
        }

        public override string Description
        {
            // A null description from the first two constructors shows the wrapped description.
            get { return _stDescription ?? _inner.Description; }
        }

        public override TypeConverter Converter
        {
            get { return _converter ?? _inner.Converter; }
        }

        public override object GetEditor(Type editorBaseType)
        {
            // The own editor answers only requests for a UITypeEditor; any other editor base type
            // goes to the wrapped descriptor.
            if (_editor != null && editorBaseType == typeof(UITypeEditor))
                return _editor;
            return _inner.GetEditor(editorBaseType);
        }

        public override Type ComponentType
        {
            get { return _inner.ComponentType; }
        }

        public override bool IsReadOnly
        {
            get { return _inner.IsReadOnly; }
        }

        public override Type PropertyType
        {
            // The grid picks editors and converters by this type, but GetValue and SetValue still
            // pass the wrapped property's values unchanged.
            get { return _propertyType; }
        }

        public override bool CanResetValue(object component)
        {
            return _inner.CanResetValue(component);
        }

        public override object GetValue(object component)
        {
            return _inner.GetValue(component);
        }

        public override void ResetValue(object component)
        {
            _inner.ResetValue(component);
        }

        public override void SetValue(object component, object value)
        {
            _inner.SetValue(component, value);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return _inner.ShouldSerializeValue(component);
        }
    }

    /// <summary>An array shown with the number of its elements, expandable to them.</summary>
    internal class CustomArrayConverter : ArrayConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // An array of three elements shows as "(3)"; other targets go to ArrayConverter.
            if (destinationType == typeof(string) && value is Array)
                return "(" + ((Array)value).Length + ")";
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
