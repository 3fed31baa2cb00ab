using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    /// <summary>
    /// Base class for UnitConversionObejcts
    /// </summary>
	[TypeGuid("{67A80FE1-F960-4052-B2D1-B59286C6FEE8}")]
	[StorageVersion("3.5.4.0")]
    internal class UnitConversionBaseObjects : GenericObject2, IUnitConversionBase
    {

        /// <summary>
        /// Default Constructure
        /// </summary>
        public UnitConversionBaseObjects() { }

        /// <summary>
        /// More Constructors
        /// </summary>
        /// <param name="id"> The Identification given ID will not be checked</param>
        /// <param name="name"> name of the container</param>
        /// <param name="type">unit type of the source</param>
        /// <param name="setting"> the definition of conversion</param>
        /// <param name="condition"> the condition, under which the conversion will be executed</param>
        /// <param name="conditionvalue"> the value of the condition parameter <paramref name="condition"/> </param>
        public UnitConversionBaseObjects(ushort id, string name, IConversionType type, string setting, ConversionCondition condition, string conditionvalue)
        {
            // The id arrives as a ushort, so objects built here get ids 0 to 65535, while
            // ConversionId itself accepts any int. The name is assigned directly, so this
            // constructor stores an empty name even though the ConversionName setter rejects one.
            _Id             = id;
            _ConversionName = name;
            _ConversionType = type;
            _ConversionSetting = setting;
            _ConversionCondition = condition;
            _ConditionValue = conditionvalue;
        }

        /// <summary>
        /// The Identification of the conversion.
        /// </summary>
		[StorageVersion("3.5.4.0")]
		[DefaultSerialization(nameof(ConversionId))]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private int _Id;
		/// <summary>
		/// Each DefaultSerialization name comes from nameof, so renaming a property changes the
		/// name under which its field is serialized.
		/// </summary>
		public int ConversionId
		{
			get	{ return _Id; }
			set	{ _Id = value; }
		}

        /// <summary>
        /// <see cref="IUnitConversionObject.ConversionName"/> 
        /// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization(nameof(ConversionName))]
		[StorageVersion("3.5.4.0")]
		private string _ConversionName;
		public string ConversionName
		{
			get	{ return _ConversionName; }
			set
			{
				// An empty string is ignored and the old name is kept. Null is not String.Empty,
				// so null is stored.
				if (value != String.Empty)
					_ConversionName = value;
			}
		}

        /// <summary>
        /// <see cref="IUnitConversionObject.ConvesiointType"/>
        /// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.4.0")]
		[DefaultSerialization(nameof(ConversionType))]
		private IConversionType _ConversionType;
		public IConversionType ConversionType
		{
			get	{ return _ConversionType; }
			set	{ _ConversionType = value; }
		}

        /// <summary>
        /// <see cref="IUnitConversionObject.ConvesiointSetting"/>
        /// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization(nameof(ConversionSetting))]
		[StorageVersion("3.5.4.0")]
		private string _ConversionSetting;
        /// <summary>
        /// Virtual, so a subclass may change how the setting is read or stored. The constructor
        /// writes the field directly and bypasses any override.
        /// </summary>
        public virtual string ConversionSetting
        {
            get { return _ConversionSetting; }
            set { _ConversionSetting = value; }
        }

        /// <summary>
        /// <see cref="IUnitConversionObject.ConversionCondition"/>
        /// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization(nameof(ConversionCondition))]
		[StorageVersion("3.5.4.0")]
		private ConversionCondition _ConversionCondition;
		public ConversionCondition ConversionCondition
		{
			get	{ return _ConversionCondition; }
			set	{ _ConversionCondition = value; }
		}

        /// <summary>
        ///  <see cref="IUnitConversionObject.ConditionValue"/>
        /// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization(nameof(ConditionValue))]
		[StorageVersion("3.5.4.0")]
		private string _ConditionValue;
		public string ConditionValue
		{
			get	{ return _ConditionValue; }
			set	{ _ConditionValue = value; }
		}

        /// <summary>
        /// <see cref="IUnitConversionObject.ConversionFBGuid"/>
        /// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.4.0")]
		[DefaultSerialization(nameof(ConversionFBGuid))]
		private Guid _ConversionFBGuid;
		/// <summary>
		/// Until set, this guid and the two method guids are Guid.Empty, because no constructor
		/// fills them.
		/// </summary>
		public Guid ConversionFBGuid
		{
			get	{ return _ConversionFBGuid; }
			set	{ _ConversionFBGuid = value; }
		}

        /// <summary>
        /// <see cref="IUnitConversionObject.MethodConvertGuid"/>
        /// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.4.0")]
		[DefaultSerialization(nameof(MethodConvertGuid))]
		private Guid _MethodConvertGuid;
		public Guid MethodConvertGuid
		{
			get	{ return _MethodConvertGuid; }
			set	{ _MethodConvertGuid = value; }
		}

        /// <summary>
        ///  <see cref="IUnitConversionObject.MethodReverseGuid"/>
        /// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization(nameof(MethodReverseGuid))]
		[StorageVersion("3.5.4.0")]
		private Guid _MethodReverseGuid;
		public Guid MethodReverseGuid
		{
			get	{ return _MethodReverseGuid; }
			set	{ _MethodReverseGuid = value; }
		}

    }
}
