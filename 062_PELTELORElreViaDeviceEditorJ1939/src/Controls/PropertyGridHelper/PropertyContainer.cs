/*
 * Exposes a keyed set of properties defined at runtime to a property grid through
 * ICustomTypeDescriptor, so the grid edits dictionary entries instead of members of a class.
 * PropertyContainer stores CustomProperty objects by Key. On Add it subscribes to each entry's
 * change event and re-raises it as its own, so one handler sees edits to any entry. When the grid
 * asks for properties, the container wraps each visible entry in a CustomPropertyDescriptor, which
 * routes reads and writes to the entry's Value and presents numeric data types as text.
 * GenericCustomProperty adds an optional clamping range, and StringCustomProperty adds drop-down
 * choices through ComboBoxConverter or a multi-line editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace PELTELOR.ElreVia.DeviceEditorJ1939.Controls.PropertyGridHelper
{
    /// <summary>
    /// Carries the property whose Value was just assigned; the same args object passes from the
    /// property's event through the container's event unchanged.
    /// </summary>
    public class PropertyValueChangedArgs : EventArgs
    {
        public CustomProperty ChangedProperty;
        public PropertyValueChangedArgs(CustomProperty Property)
        {
            ChangedProperty = Property;
        }
    }

    public class PropertyContainer : Dictionary<uint, CustomProperty>, ICustomTypeDescriptor
    {
        public event PropertyValueChangedHandler PropertyValueChanged;

        protected virtual void OnPropertyValueChanged(PropertyValueChangedArgs e)
        {
            if (PropertyValueChanged != null)
                PropertyValueChanged(this, e);
        }

        /// <summary>
        /// Hides Dictionary.Add with a one-argument overload keyed by Property.Key. The
        /// two-argument call below goes to the base dictionary, which throws on a duplicate key
        /// before the handler is attached, so a rejected property is never subscribed. Adding
        /// through a Dictionary-typed reference bypasses this method and its subscription.
        /// </summary>
        public new void Add(CustomProperty Property)
        {
            this.Add(Property.Key, Property);
            Property.PropertyValueChanged += new PropertyValueChangedHandler(Property_PropertyValueChanged);
        }

        /// <summary>
        /// Forwards a property's notification, so container subscribers receive the same args with
        /// the container as sender.
        /// </summary>
        void Property_PropertyValueChanged(object sender, PropertyValueChangedArgs e)
        {
            OnPropertyValueChanged(e);
        }

        /// <summary>
        /// Detaches the change handler before removing the entry; an absent key returns false
        /// without touching the dictionary. Like Add, this hides the base member, so it runs only
        /// when called through a PropertyContainer reference.
        /// </summary>
        public new bool Remove(uint uiKey)
        {
            CustomProperty _CustomProperty = null;
            this.TryGetValue(uiKey, out _CustomProperty);
            if (_CustomProperty != null)
            {
                // A newly built delegate still unsubscribes, because delegate equality compares
                // target and method.
                _CustomProperty.PropertyValueChanged -= new PropertyValueChangedHandler(Property_PropertyValueChanged);
                return base.Remove(uiKey);
            }
            else
                return false;
        }

        #region ICustomTypeDescriptor Members

        /// <summary>
        /// These descriptor members defer to default TypeDescriptor behaviour; passing true
        /// bypasses this custom descriptor, so the calls do not re-enter this class.
        /// </summary>
        public String GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public String GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// Builds one descriptor per entry whose IsVisible is set, in the dictionary's enumeration
        /// order. Hidden entries stay stored and keep raising change events but do not appear in
        /// the grid. The attribute argument does not filter entries; it only becomes each
        /// descriptor's attribute set.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            List<PropertyDescriptor> _Descriptors = new List<PropertyDescriptor>();
            CustomProperty _ResultProperty = null;

            foreach (CustomProperty _Property in this.Values)
            {
                if (_Property.IsVisible)
                {
                    // Copied out of the loop variable because a foreach iteration variable cannot
                    // be passed by ref.
                    _ResultProperty = _Property;
                    _Descriptors.Add(new CustomPropertyDescriptor(ref _ResultProperty, attributes));
                }
            }

            return new PropertyDescriptorCollection(_Descriptors.ToArray());
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        /// <summary>
        /// Each descriptor reads and writes its own CustomProperty and ignores the component
        /// argument, so the container is returned as owner for any descriptor.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion
    }

    /// <summary>
    /// Bridges one CustomProperty to the grid. Numeric data types are shown as strings: GetValue
    /// formats them and SetValue parses them back, so the grid's text box edits the number.
    /// </summary>
    public class CustomPropertyDescriptor : PropertyDescriptor
    {
        private CustomProperty _Property;

        /// <summary>
        /// The descriptor's Name is fixed from the property's Name at construction, while
        /// DisplayName below reads Name on each access, so a later rename changes only the label.
        /// </summary>
        public CustomPropertyDescriptor(ref CustomProperty Property, Attribute[] attrs)
            : base(Property.Name, attrs)
        {
            _Property = Property;
        }

        public CustomProperty Property
        {
            get
            {
                return _Property;
            }
        }

        /// <summary>
        /// A converter supplied by the property wins over the one the base class derives from
        /// PropertyType; for numeric types that derived converter is the string converter, since
        /// PropertyType reports string.
        /// </summary>
        public override TypeConverter Converter
        {
            get
            {
                if (_Property.CustomConverter != null)
                    return _Property.CustomConverter;
                else
                    return base.Converter;
            }
        }

        /// <summary>
        /// StringCustomProperty uses this path to supply its multi-line editor; otherwise the
        /// default editor for the type applies.
        /// </summary>
        public override object GetEditor(Type editorBaseType)
        {
            if (_Property.CustomEditor != null)
                return _Property.CustomEditor;
            else
                return base.GetEditor(editorBaseType);
        }

        /// <summary>
        /// Reset is unsupported, and ResetValue below does nothing.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <summary>
        /// No component type is reported, since values live in the CustomProperty rather than on a
        /// component.
        /// </summary>
        public override Type ComponentType
        {
            get { return null; }
        }

        /// <summary>
        /// Example: a Double of 1.5 becomes "1.5" under a culture with a decimal point and "1,5"
        /// under one with a decimal comma; SetValue accepts both forms.
        /// </summary>
        public override object GetValue(object component)
        {
            if (Helper.IsNumericType(_Property.DataType))
            {
                return _Property.Value.ToString();
            }
            else
                return _Property.Value;
        }

        public override string Description
        {
            get
            {
                return _Property.Description;
            }
        }

        public override string Category
        {
            get
            {
                return _Property.Category;
            }
        }

        public override string DisplayName
        {
            get
            {
                return _Property.Name;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return _Property.IsReadOnly;
            }
        }

        public override void ResetValue(object component)
        {
            return;
        }

        /// <summary>
        /// Returning false makes the grid draw every value in regular rather than bold type, as if
        /// none differed from a default.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        /// <summary>
        /// Numeric input arrives as the string the grid edited. For floating types every comma
        /// becomes a point before invariant parsing, so "1,5" and "1.5" both give 1.5; integer
        /// types get no replacement. Any cast or parse failure is swallowed, leaving Value
        /// unchanged and raising no change event. Non-numeric values are assigned as given.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            if (Helper.IsNumericType(_Property.DataType))
            {
                try
                {
                    string strVal = (string)value;

                    if (Helper.IsFloatingType(_Property.DataType))
                        strVal = strVal.Replace(',', '.');
                    object oVal = TypeDescriptor.GetConverter(_Property.DataType).ConvertFromInvariantString(strVal);
                    // Goes through the Value setter, so GenericCustomProperty clamping and the
                    // change event both apply.
                    _Property.Value = oVal;
                }
                catch
                {
                }
            }
            else
            {
                _Property.Value = value;
            }
        }

        /// <summary>
        /// Numeric data types report string here so the grid edits them as text; this must match
        /// GetValue and SetValue, which pass strings for exactly the same types.
        /// </summary>
        public override Type PropertyType
        {
            get 
            {
                if (Helper.IsNumericType(_Property.DataType))
                    return typeof(string);
                else
                    return _Property.DataType;
            }
        }
    }

    /// <summary>
    /// Base for grid entries: holds key, display texts, visibility, read-only flag, data type and
    /// value, and raises PropertyValueChanged when Value is assigned. Subclasses decide the
    /// converter and editor.
    /// </summary>
    public abstract class CustomProperty
    {
        public event PropertyValueChangedHandler PropertyValueChanged;
        protected virtual void OnPropertyValueChanged(PropertyValueChangedArgs e)
        {
            if (PropertyValueChanged != null)
                PropertyValueChanged(this, e);
        }
        /// <summary>
        /// Has no public setter; subclass constructors fill it, and PropertyContainer uses it as
        /// the dictionary key.
        /// </summary>
        protected uint _uiKey;
        public uint Key
        {
            get { return _uiKey; }
        }
        protected bool _bReadOnly;
        public bool IsReadOnly
        {
            get { return _bReadOnly; }
            set { _bReadOnly = value; }
        }


        protected string _sName = string.Empty;
        protected string _sCategory = string.Empty;
        protected string _sDescription = string.Empty;
        protected object _objValue;
        /// <summary>
        /// Entries start visible; hidden ones are skipped by PropertyContainer.GetProperties.
        /// </summary>
        protected bool _bVisible = true;

        /// <summary>
        /// Decides whether the descriptor edits the value as text and is the target type for
        /// GenericCustomProperty.SetRange.
        /// </summary>
        protected Type _type;

        public string Name
        {
            get
            {
                return _sName;
            }
            set
            {
                _sName = value;
            }
        }

        public string Description
        {
            get
            {
                return _sDescription;
            }
            set
            {
                _sDescription = value;
            }
        }

        public string Category
        {
            get
            {
                return _sCategory;
            }
            set
            {
                _sCategory = value;
            }
        }

        public bool IsVisible
        {
            get
            {
                return _bVisible;
            }
            set
            {
                _bVisible = value;
            }
        }

        public Type DataType
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        
        /// <summary>
        /// Raises the change event on every assignment, even when the new value equals the old one.
        /// Subclass constructors write _objValue directly, so an initial value raises nothing.
        /// </summary>
        public virtual object Value
        {
            get
            {
                return _objValue;
            }
            set
            {
                _objValue = value;
                OnPropertyValueChanged(new PropertyValueChangedArgs(this));
            }
        }

        public abstract TypeConverter CustomConverter
        {
            get;
        }

        public abstract object CustomEditor
        {
            get;
        }

    }

    /// <summary>
    /// Property of any data type with an optional inclusive range and a converter and editor
    /// supplied by the caller.
    /// </summary>
    public class GenericCustomProperty : CustomProperty
    {
        object _objMin;
        object _objMax;

        public GenericCustomProperty(uint uiKey, string sName, string sDescription, string sCategory, object value, System.Type type)
        {
            _uiKey = uiKey;
            _sName = sName;
            _sDescription = sDescription;
            _sCategory = sCategory;
            _type = type;
            _objValue = value;
        }

        /// <summary>
        /// Clamps instead of rejecting. With a range of 0 to 100, assigning 150 stores 100 and
        /// assigning -5 stores 0, and the event fires either way. A null bound is not checked, and
        /// a value that is not IComparable, null included, is stored unchecked. CompareTo generally
        /// needs the value and bound to share a type; SetRange and the descriptor's parsing to
        /// DataType provide that.
        /// </summary>
        public override object Value
        {
            get
            {
                return _objValue;
            }
            set
            {
                System.IComparable iCompMin;
                System.IComparable iCompMax;
                System.IComparable iCompValue = null;
                iCompMin = _objMin as System.IComparable;
                iCompMax = _objMax as System.IComparable;
                iCompValue = value as System.IComparable;
                if (iCompValue != null)
                {
                    if (iCompMin != null && iCompValue.CompareTo(iCompMin) < 0)
                    {
                        _objValue = iCompMin;
                        OnPropertyValueChanged(new PropertyValueChangedArgs(this));
                        return;
                    }
                    if (iCompMax != null && iCompValue.CompareTo(iCompMax) > 0)
                    {
                        _objValue = iCompMax;
                        OnPropertyValueChanged(new PropertyValueChangedArgs(this));
                        return;
                    }
                }
                _objValue = value;
                OnPropertyValueChanged(new PropertyValueChangedArgs(this));
            }
        }

        /// <summary>
        /// Converts each non-null bound to DataType through IConvertible before storing; for
        /// example, int 255 becomes a byte when DataType is byte. If either conversion fails, or a
        /// bound is not IConvertible, false is returned and both previous bounds stay. The current
        /// value is not re-clamped; the range applies from the next assignment.
        /// </summary>
        public bool SetRange(
            object min,
            object max
            )
        {
            if (min != null && TypeDescriptor.GetReflectionType(min) != DataType)
            {
                try
                {
                    System.IConvertible cnvVal = min as System.IConvertible;
                    min = cnvVal.ToType(DataType, null);
                }
                catch
                {
                    return false;
                }
            }
            if (max != null && TypeDescriptor.GetReflectionType(max) != DataType)
            {
                try
                {
                    System.IConvertible cnvVal = max as System.IConvertible;
                    max = cnvVal.ToType(DataType, null);
                }
                catch
                {
                    return false;
                }
            }
            _objMin = min;
            _objMax = max;
            return true;
        }

        System.ComponentModel.TypeConverter _converter;
        public override TypeConverter CustomConverter
        {
            get
            {
                return _converter;
            }
        }

        /// <summary>
        /// A null converter lets the descriptor fall back to its default converter.
        /// </summary>
        public void SetCustomConverter(System.ComponentModel.TypeConverter converter)
        {
            _converter = converter;
        }

        object _editor;
        public override object CustomEditor
        {
            get
            {
                return _editor;
            }
        }

        public void SetCustomEditor(object editor)
        {
            _editor = editor;
        }
    }

    /// <summary>
    /// Text property that can offer a list of choices, optionally restricted to them, or a
    /// multi-line editor.
    /// </summary>
    public class StringCustomProperty : CustomProperty
    {
        public StringCustomProperty(uint uiKey, string sName, string sDescription, string sCategory, string value)
        {
            _uiKey = uiKey;
            _sName = sName;
            _sDescription = sDescription;
            _sCategory = sCategory;
            _type = typeof(string);
            _objValue = value;
        }

        string[] _aValues;
        bool _bDropDown;

        /// <summary>
        /// Turns the list off but keeps the stored choices, and restores free typing, so
        /// restricting input again needs a new SetDropDownStyle call.
        /// </summary>
        public void DisableDropDownStyle()
        {
            _bDropDown = false;
            _bFreeEdit = true;
        }

        /// <summary>
        /// With bFreeEdit false the grid accepts only values from the list.
        /// </summary>
        public void SetDropDownStyle(string[] values, bool bFreeEdit)
        {
            _bDropDown = true;
            _aValues = values;
            _bFreeEdit = bFreeEdit;
        }

        public bool bDropDownStyle
        {
            get
            {
                return _bDropDown;
            }
        }

        object _CustomEditor;

        /// <summary>
        /// Backed by the editor instance itself: true creates a multi-line editor, and false drops
        /// it so the default editor returns.
        /// </summary>
        public bool MultLineEditor
        {
            get
            {
                return (_CustomEditor == null) ? false : true;
            }
            set
            {
                if (value == true)
                {
                    _CustomEditor = new System.ComponentModel.Design.MultilineStringEditor();
                }
                else
                {
                    _CustomEditor = null;
                }
            }
        }
        bool _bFreeEdit = true;

        public bool bFreeEdit
        {
            get
            {
                return _bFreeEdit;
            }
        }

        public string[] astPossibleValues
        {
            get
            {
                return _aValues;
            }
        }

        /// <summary>
        /// Builds a new converter on each read, so changes from SetDropDownStyle or
        /// DisableDropDownStyle apply at the next query. Returning null when the list is off makes
        /// the descriptor use its default converter.
        /// </summary>
        public override TypeConverter CustomConverter
        {
            get 
            {
                if (bDropDownStyle == true)
                {
                    ComboBoxConverter converter = new ComboBoxConverter(_aValues);
                    converter.FreeEdit = _bFreeEdit;
                    return converter;
                }
                else
                {
                    return null;
                }
            }
        }

        public override object CustomEditor
        {
            get
            {
                return _CustomEditor;
            }
        }
    }

    public static class Helper
    {
        /// <summary>
        /// Decides which data types the descriptor edits as text. Char, Boolean, String and
        /// DateTime count as non-numeric, as do nullable numerics, whose type code is Object. An
        /// enum reports its underlying integer type code, so it counts as numeric.
        /// </summary>
        public static bool IsNumericType(Type type)
        {
            TypeCode tc = Type.GetTypeCode(type);
            switch (tc)
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The numeric types whose text may hold a decimal separator; only these get commas turned
        /// into points before parsing.
        /// </summary>
        public static bool IsFloatingType(Type type)
        {
            TypeCode tc = Type.GetTypeCode(type);
            switch (tc)
            {
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;

                default:
                    return false;
            }
        }

    }

    /// <summary>
    /// String converter that hands the grid a fixed list of standard values for its drop-down.
    /// </summary>
    public class ComboBoxConverter: StringConverter
    {
        bool _bFreeEdit;
        string[] _astValues;

        public ComboBoxConverter(
            string[] astValues)
        {
            _astValues = astValues;
        }

        public bool FreeEdit
        {
            get
            {
                return _bFreeEdit;
            }
            set
            {
                _bFreeEdit = value;
            }
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        /// <summary>
        /// Exclusive when free editing is off, so the grid then shows a list that cannot be typed
        /// into. StringCustomProperty sets FreeEdit right after construction.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return !_bFreeEdit;
        }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new TypeConverter.StandardValuesCollection(_astValues);
        }
    }

}
