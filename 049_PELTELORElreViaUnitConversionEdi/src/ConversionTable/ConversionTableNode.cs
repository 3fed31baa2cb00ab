/*
 * Represents one row of a flat conversion table. It wraps a unit conversion and exposes five
 * columns to the tree table view: name, type, setting, condition and condition value. Edits are
 * written back into the conversion and reported through the owning model's Raise methods. Icons,
 * type names and conversion types are looked up through the model's parent editor using the stored
 * type index. The row separately remembers the last language value and the last variable value, so
 * switching the condition away and back restores the earlier value.
 */
using System;
using System.Drawing;

using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTable
{
    public class ConversionTableNode : ITreeTableNode
    {
        #region private fields
        private ConversionTableModel _model;

        /// <summary>
        /// A fresh conversion is created here. Constructors that take a conversion replace it in
        /// Initialize, so only the model-only constructor keeps this instance.
        /// </summary>
        private IUnitConversionBase _conversion =
                       (IUnitConversionBase)ComponentManager.Singleton.CreateInstance(Guids.UnitConversionBaseObject);
        /// <summary>
        /// Stays -1 until a type index is supplied or the type column is edited. GetValue passes it
        /// to the editor's icon and type-name lookups.
        /// </summary>
        private Int32 _IndexType = -1;
        /// <summary>
        /// Remembered condition values, one per condition kind. SetCurrentConditionSettingValue
        /// fills them and GetCurrentConditionSettingValue reads them back.
        /// </summary>
        private String _CondLanguage = String.Empty;
        private String _CondVariable = String.Empty;
        #endregion

        #region Conctructor
        public ConversionTableNode(ConversionTableModel model, IUnitConversionBase Conversion)
        {
            // -1 means no type index is known for this conversion.
            this.Initialize(model, Conversion, -1);
        }

        public ConversionTableNode(ConversionTableModel model, IUnitConversionBase Conversion, Int32 TypeIndex)
        {
            this.Initialize(model, Conversion, TypeIndex);
        }

        private ConversionTableNode Initialize(ConversionTableModel model, IUnitConversionBase Conversion, Int32 TypeIndex)
        {
            this._model = model;
            this._conversion = Conversion;
            this._IndexType = TypeIndex;

            // Seeds the remembered value for the conversion's current condition. Conditions other
            // than Language and Variable leave both remembered values empty.
            if (_conversion.ConversionCondition == ConversionCondition.Language)
                this._CondLanguage = _conversion.ConditionValue;
            else if (_conversion.ConversionCondition == ConversionCondition.Variable)
                this._CondVariable = _conversion.ConditionValue; 

            return this;
        }

        /// <summary>
        /// Uses the conversion created by the field initializer instead of an external one, so its
        /// name decides whether IsEmpty reports the row as blank.
        /// </summary>
        public ConversionTableNode(ConversionTableModel model)
        {
            this._model = model;
        }
        #endregion

        #region Public Methods
        public IUnitConversionBase Conversion
        {
            get
            {
                // Callers get a clone, so changing the returned object does not alter this row.
                // The setter, by contrast, stores the given reference as is.
                IUnitConversionBase conversion = (IUnitConversionBase)this._conversion.Clone();
                return conversion;
            }
            set
            {
                this._conversion = value;
            }
        }

        /// <summary>
        /// index of the type
        /// </summary>
        public Int32 IndexType
        {
            get { return this._IndexType; }
            set { this._IndexType = value; }
        }

        #endregion

        #region ITreeTableNode Members

        public Int32 ChildCount
        {
            get { return 0; }
        }

        public Boolean HasChildren
        {
            get { return false; }
        }

        public ITreeTableNode Parent
        {
            // Every row hangs directly under the model's sentinel; rows never have children.
            get { return _model.Sentinel; }
        }

        public ITreeTableNode GetChild(Int32 nIndex)
        {
            return null;
        }

        public Int32 GetIndex(ITreeTableNode node)
        {
            // The position is looked up among the sentinel's children rather than this row's own
            // (always empty) children.
            return _model.Sentinel.GetIndex(node);
        }

        public Object GetValue(Int32 nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case 0:
                    if (String.IsNullOrEmpty(this._conversion.ConversionName))
                        return String.Empty;
                    else
                        return this._conversion.ConversionName;

                case 1:
                    // A row with no name, or no type, shows an empty icon item. Otherwise the icon
                    // and type name are fetched by _IndexType, and the index is carried as the
                    // item's value so the combo can select it.
                    if (String.IsNullOrEmpty(this._conversion.ConversionName) || this._conversion.ConversionType == null)
                        return new IconComboBoxItem(null, null, null);
                    else
                        {
                            Icon ico = this._model.ParentEditor.GetIconByIndex(_IndexType);
                            String stType = this._model.ParentEditor.GetTypeNameByIndex(_IndexType);
                            return new IconComboBoxItem(stType, ico, this._IndexType);
                        }

                case 2:
                    if (String.IsNullOrEmpty(this._conversion.ConversionSetting))
                        return String.Empty;
                    else
                        return this._conversion.ConversionSetting; 

                case 3:
                    // An unnamed row shows -1 in the condition combo. A named row shows the enum's
                    // integer value.
                    if (String.IsNullOrEmpty(this._conversion.ConversionName))
                        return -1;
                    else
                        return (Int32)this._conversion.ConversionCondition;

                case 4:
                    if (String.IsNullOrEmpty(this._conversion.ConditionValue))
                        return string.Empty;
                    else
                        return this._conversion.ConditionValue;

                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        /// <summary>
        /// Setting and condition value are read-only in the grid, but SetValue still accepts them
        /// for programmatic updates.
        /// </summary>
        public Boolean IsEditable(Int32 nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case 0:
                case 1:
                case 3:
                    return true;

                case 2:
                case 4:
                    return false;

                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public void SetValue(Int32 nColumnIndex, Object value)
        {
            switch (nColumnIndex)
            {
                case 0:
                    if (value == null)
                        throw new ArgumentNullException("value");
                    String newName = (String)value;
                    // Emptiness is captured before ValidName runs and before the name is
                    // reassigned.
                    Boolean notempty = !IsEmpty;
                    if (ValidName(newName) == false)
                        return;

                    // Blank row plus valid name raises an added event. Named row plus empty name
                    // raises a deleted event but leaves the stored name unchanged. Otherwise it is
                    // a rename. Example: a row named "Length" edited to "Len" raises a changed
                    // event with old name "Length".
                    if (notempty == false)
                    {
                        this._conversion.ConversionName = newName;
                        this._model.RaiseConversionAdded(this);
                    }
                    else if (String.IsNullOrEmpty(newName))
                    {
                        this._model.RaiseConversionDeleted(this);
                    }
                    else
                    {
                        String oldConvName = this._conversion.ConversionName;
                        this._conversion.ConversionName = newName;
                        // The old name is passed along so listeners can find the conversion under
                        // its previous name.
                        this._model.RaiseConversionChanged(this, oldConvName);
                    }

                    break;

                case 1:
                    if (value == null)
                        return;
                    this._IndexType = (Int32)value;
                    IConversionType oldType = this._conversion.ConversionType;
                    // The combo value is an index, which the editor resolves to a conversion type
                    // object.
                    this._conversion.ConversionType = this._model.ParentEditor.GetConversionTypeByIndex(_IndexType);
                    // This is a reference comparison of type objects. Only a real change resets
                    // the setting to the new type's default info and clears the condition value
                    // for types that use a condition setting.
                    if (oldType != this._conversion.ConversionType)
                    {
                        if (this._conversion.ConversionType is IConversionTypeUsesConditionSetting)
                            this._conversion.ConditionValue = String.Empty;
                        this._conversion.ConversionSetting = this._conversion.ConversionType.TypeSettingsInfo();
                        this._model.RaiseConversionChanged(this, String.Empty);
                    }
                    break;

                case 2:
                    this._conversion.ConversionSetting = (String)value;
                    // Only the view is refreshed; no conversion-changed event is raised.
                    this._model.RaiseChangedForView(this);
                    break;

                case 3:
                    if (value == null)
                        throw new ArgumentNullException("value");
                    ConversionCondition oldCondition = this._conversion.ConversionCondition;
                    Int32 conditionFromCombobox = (Int32)value;
                    // The combo yields an Int32, which is narrowed through ushort before the enum
                    // cast.
                    this._conversion.ConversionCondition = (ConversionCondition)(ushort)conditionFromCombobox;
                    if (oldCondition != this._conversion.ConversionCondition)
                    {
                        // Restores the value last remembered for the new condition, or an empty
                        // string for conditions other than Language and Variable.
                        this._conversion.ConditionValue = GetCurrentConditionSettingValue(this._conversion.ConversionCondition);
                        this._model.RaiseConversionChanged(this, String.Empty);
                    }

                    break;

                case 4:
                    this._conversion.ConditionValue = (String)value;
                    // Remembers the value under the current condition so a later condition switch
                    // can bring it back.
                    this.SetCurrentConditionSettingValue(this._conversion);
                    this._model.RaiseChangedForView(this);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }


        public void SwapChildren(Int32 nIndex1, Int32 nIndex2)
        {
        }
        #endregion

        #region Other Public Methods
        public Boolean IsEmpty
        {
            get
            {
                return String.IsNullOrEmpty(this._conversion.ConversionName);
            }
        }
        #endregion

        #region private functions
        /// <summary>
        /// Returns false for a no-op: an unnamed row set to empty, or an unchanged name. A change
        /// of case only is allowed. Any other name is rejected if a conversion in the editor's
        /// object already has it, ignoring case. Example: "Length" to "length" gives true; "Mass"
        /// when "mass" exists gives false.
        /// </summary>
        private Boolean ValidName(String NewName)
        {
            String oldname = _conversion.ConversionName;

            if (oldname == null && String.IsNullOrEmpty(NewName))
            {
                return false;
            }

            if (oldname != null && oldname.Equals(NewName))
            {
                return false;
            }

            if (oldname != null && oldname.Equals(NewName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            IUnitConversionObject ConversionObject = this._model.ParentEditor.GetConversionObject(false);
            if (ConversionObject.ConversionList != null)
            {
                foreach (IUnitConversionBase conversion in ConversionObject.ConversionList)
                {
                    if (conversion.ConversionName.Equals(NewName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #region update helpers

        internal void Update(IUnitConversionBase conversion, Int32 iTypeIndex)
        {
            // The row keeps a clone of the incoming conversion, not the caller's object.
            this._conversion = (IUnitConversionBase)conversion.Clone();
            this._IndexType = iTypeIndex;
            // The condition value is read from the passed conversion, which has the same values as
            // the clone just stored.
            this.SetCurrentConditionSettingValue(conversion);
            this._model.RaiseChangedForView(this);
        }

        internal void UpdateConversionName(String ConvName)
        {
            this._conversion.ConversionName = ConvName;
            this._model.RaiseChangedForView(this);
        }

        internal void UpdateConversionSetting(String setting)
        {
            this._conversion.ConversionSetting = setting;
            this._model.RaiseChangedForView(this);
        }

        internal String GetCurrentConditionSettingValue(ConversionCondition condition)
        {
            // Returns the remembered value for Language or Variable, and an empty string for any
            // other condition.
            if (condition == ConversionCondition.Language)
                return this._CondLanguage;
            else if (condition == ConversionCondition.Variable)
                return this._CondVariable;

            return String.Empty;
        }

        internal void SetCurrentConditionSettingValue(IUnitConversionBase condition)
        {
            if (condition.ConversionCondition == ConversionCondition.Language)
                this._CondLanguage = condition.ConditionValue;
            else if (condition.ConversionCondition == ConversionCondition.Variable)
                this._CondVariable = condition.ConditionValue;
        }
        #endregion
        #endregion
    }
}
