/*
 * One entry of a switchable conversion: a referenced conversion name, a switch condition and an
 * entry id. Each field is persisted under its own serialization key through the attributes on the
 * base object. The parameterless constructor leaves the name and condition null and the id at -1.
 * The other constructor sets all three.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable
{
    [TypeGuid("{9DA0AC87-C8DD-4BAE-BE9C-9A21B95EFD8F}")]
    [StorageVersion("3.5.4.0")]
    public class SwitchableTypeBaseObject : GenericObject2, ISwitchableTypeEntry
    {
        #region Ctor
        public SwitchableTypeBaseObject()
        {

        }
        // Set the properties.
        public SwitchableTypeBaseObject(string RefConvName, string SwitchCondVal, Int32 index)
        {
            Initialize(RefConvName, SwitchCondVal, index);
        }
        #endregion Ctor
        /// <summary>
        /// Shared by the parameterized constructor. It returns this so the call can be chained.
        /// </summary>
        private SwitchableTypeBaseObject Initialize(string RefConvName, string SwitchCondVal, Int32 index)
        {
            _RefConversionName = RefConvName;
            _SwitchConditionValue = SwitchCondVal;
            _EntryId = index;
            return this;
        }
        #region ------ Members ------
        [StorageVersion("3.5.4.0"), DefaultSerialization("RefConversionName"), DefaultDuplication(DuplicationMethod.Attach)]
        private string _RefConversionName;
        [StorageVersion("3.5.4.0"), DefaultSerialization("SwitchConditionValue"), DefaultDuplication(DuplicationMethod.Attach)]
        private string _SwitchConditionValue;
        [StorageVersion("3.5.4.0"), DefaultSerialization("EntryId"), DefaultDuplication(DuplicationMethod.Attach)]
        private int _EntryId = -1;
        #endregion Members
        #region ------ Properties ------
        /// <summary>
        /// Retrieves the Unique Index
        /// </summary>
        public int EntryId
        {
            get { return _EntryId; }
            set { _EntryId = value; }
        }
        /// <summary>
        /// Retrieve Conversion Name.
        /// </summary>
        public string RefConversionName
        {
            get { return _RefConversionName; }
            // An empty string is ignored and the old name is kept. Null is not equal to
            // string.Empty, so null is accepted and clears the name.
            set { if (value != string.Empty) _RefConversionName = value; }
        }
        /// <summary>
        /// Retrieve Switch Condition.
        /// </summary>
        public string SwitchConditionValue
        {
            get { return _SwitchConditionValue; }
            set
            {
                 // Unlike the name, the condition also accepts empty strings.
                 // ResetConditionValuesInObjectAndControl uses this to clear conditions.
                 _SwitchConditionValue = value;
            }
        }
        #endregion Properties
    }
}
