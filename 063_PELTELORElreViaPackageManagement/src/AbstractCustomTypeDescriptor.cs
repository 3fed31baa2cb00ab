/*
 * Provides an ICustomTypeDescriptor whose property list comes from the subclass, while every other
 * query falls back to the standard TypeDescriptor answers. Both GetProperties overloads route to
 * the abstract GetCustomProperties, and the parameterless one passes an empty attribute filter.
 * Passing true as noCustomTypeDesc in the fallbacks makes TypeDescriptor ignore this descriptor,
 * which would otherwise call back into these same methods.
 */
using System;
using System.ComponentModel;

namespace PELTELOR.ElreVia.PackageManagement
{
    #region AbstractCustomTypeDescription

    [Serializable]
    abstract class AbstractCustomTypeDescriptor : ICustomTypeDescriptor
    {
        /// <summary>
        /// Subclasses build the full property collection here; when called from this class the
        /// attributes filter is never null.
        /// </summary>
        protected abstract System.ComponentModel.PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes);

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Reports this object as the owner of every property, whichever descriptor is asked
            // about.
            return this;
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return GetCustomProperties(new Attribute[0]);
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetCustomProperties(attributes);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }
    }

    #endregion
}
