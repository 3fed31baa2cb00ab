using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// Concrete implementation of IAddressInfo, to be stored together with the signature preserving the address for which it was created.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{C098CE52-EFE1-4A85-B74C-E28453A51E9A}")]
    public class SerializableAddressInfo : GenericObject2, IAddressInfo
    {
        /// <summary>
        /// The size of the addressed area.
        /// </summary>
        [DefaultSerialization("Size")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.3.0.0")]
        protected int _iSize;

        /// <summary>
        /// Default ctor
        /// </summary>
        public SerializableAddressInfo()
        {
        }

        /// <summary>
        /// The ctor.
        /// </summary>
        /// <param name="addrInfo">The address info.</param>
        public SerializableAddressInfo(IAddressInfo addrInfo)
        {
            if (addrInfo == null)
            {
                throw new System.ArgumentNullException("addrInfo");
            }
            // Only the size is stored here; derived classes copy their own fields.
            this._iSize = addrInfo.Size;
        }

        /// <summary>
        /// <see cref="M:System.Object.Equals(System.Object)"/>
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>The comparison result.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Called on a base instance, any derived instance with the same size compares equal.
            // The derived overrides additionally require their own type.
            if (!(obj is SerializableAddressInfo))
            {
                return false;
            }
            SerializableAddressInfo rhs = (SerializableAddressInfo)obj;
            return (_iSize == rhs._iSize);
        }

        /// <summary>
        /// <see cref="IAddressInfo"/>
        /// </summary>
        public int Size
        {
            get
            {
                return _iSize;
            }
        }

        /// <summary>
        /// <see cref="M:System.Object.GetHashCode(System.Object)"/>
        /// </summary>
        /// <returns>hashcode of the object</returns>
        public override int GetHashCode()
        {
            // Hashes the size only, matching the size-only Equals.
            return _iSize.GetHashCode();
        }
    }

    /// <summary>
    /// A specialized class of SerializableAddressInfo
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{59BD1640-555A-47DC-A57C-7F4B18BF0594}")]
    public class SerializableAbsoluteAddressInfo : SerializableAddressInfo, IAbsoluteAddressInfo
    {

        /// <summary>
        /// The area.
        /// </summary>
        [DefaultSerialization("Area")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.3.0.0")]
        private int _iArea;

        /// <summary>
        /// The offset of the base address.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Offset")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private int _iOffset;

        /// <summary>
        /// The offset of the bit address.
        /// </summary>
        [DefaultSerialization("BitOffset")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.3.0.0")]
        private byte _btBitOffset;

        /// <summary>
        /// Default ctor
        /// </summary>
        public SerializableAbsoluteAddressInfo()
        {

        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="addrInfo">The addrinfo this object is built uppon.</param>
        public SerializableAbsoluteAddressInfo(IAddressInfo addrInfo)
            : base(addrInfo)
        {
            // This overload is chosen when the static type is IAddressInfo, so the runtime type is
            // checked here. The base ctor has already run and rejected null.
            if (addrInfo == null) throw new ArgumentNullException("addrInfo");
            if (!(addrInfo is IAbsoluteAddressInfo))
                throw new ArgumentException("IAbsoluteAddressInfo required!");
            Initialize((IAbsoluteAddressInfo)addrInfo);
        }

        /// <summary>
        /// OR ... 
        /// </summary>
        /// <param name="addrInfo">The addrinfo this object is built uppon.</param>
        public SerializableAbsoluteAddressInfo(IAbsoluteAddressInfo addrInfo)
            : base(addrInfo)
        {
            // The static type already guarantees an absolute info, so no type check is needed.
            if (addrInfo == null) throw new ArgumentNullException("addrInfo");
            Initialize(addrInfo);
        }

        /// <summary>
        /// A bit of the value at the given address.
        /// </summary>
        internal SerializableAbsoluteAddressInfo(IAbsoluteAddressInfo addrInfo, byte btBitOffset)
            : this(addrInfo)
        {
            _btBitOffset = btBitOffset;
        }

        /// <summary>
        /// The size comes from the base ctor; area, offset and bit offset are copied here.
        /// </summary>
        private void Initialize(IAbsoluteAddressInfo addrInfo)
        {
            System.Diagnostics.Debug.Assert(addrInfo != null);
            _iArea = addrInfo.Area;
            _iOffset = addrInfo.Offset;
            _btBitOffset = addrInfo.BitOffset;
        }

        /// <summary>
        /// The bit offset to the data to be accessed. Use with caution! Only valid when <see cref="P:ITypeReplacerResult.IsBitAccess"/> or <see cref="P:ITypeReplacerResult.IsBitPointerAccess"/> return true.
        /// </summary>
        public byte BitOffset
        {
            get { return _btBitOffset; }
        }

        /// <summary>
        /// The area of memory which contains the address. Valid for areatypes: MW, M and B.
        /// </summary>
        public int Area
        {
            get { return _iArea; }
        }

        /// <summary>
        /// The offset of the address in its memory area. Use with caution! Only valid when ITypeReplacerResult.TypeCode is TypeCode.SByte or TypeCode.Byte or Typecode.Int16 or TypeCode.UInt16.
        /// </summary>
        public int Offset
        {
            get { return _iOffset; }
        }

        /// <summary>
        /// <see cref="M:System.Object.Equals(System.Object)"/>
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>The comparison result.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is SerializableAbsoluteAddressInfo))
            {
                return false;
            }
            SerializableAbsoluteAddressInfo rhs = (SerializableAbsoluteAddressInfo)obj;
            // Size, area, bit offset and offset must all match. The type test means a plain or
            // property info never equals an absolute one from this side.
            return base.Equals(obj)
                && (_iArea == rhs._iArea)
                && (_btBitOffset == rhs._btBitOffset)
                && (_iOffset == rhs._iOffset);
        }

        /// <summary>
        /// <see cref="M:System.Object.GetHashCode(System.Object)"/>
        /// </summary>
        /// <returns>hashcode of the object</returns>
        public override int GetHashCode()
        {
            // XOR of the fields: area 2 with offset 5 and area 5 with offset 2 give the same hash.
            // Equals still tells them apart.
            return base.GetHashCode()
                ^ _iArea.GetHashCode()
                ^ _iOffset.GetHashCode()
                ^ _btBitOffset.GetHashCode();
        }
    }

    /// <summary>
    /// SerializablePropertyAddressInfo
    /// </summary>
    [TypeGuid("{38CF70C0-A2B7-4cf3-94D5-B8FA050273C1}")]
    [StorageVersion("3.4.1.0")]
    public class SerializablePropertyAddressInfo : SerializableAddressInfo, IPropertyAddressInfo
    {
        /// <summary>
        /// The area property
        /// </summary>
        [StorageVersion("3.4.1.0")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [DefaultSerialization("AreaProp")]
        int _areaProperty;

        /// <summary>
        /// the offset get
        /// </summary>
        [StorageVersion("3.4.1.0")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [DefaultSerialization("OffsetGet")]
        int _offsetGet;

        /// <summary>
        /// the offset set
        /// </summary>
        [StorageVersion("3.4.1.0")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [DefaultSerialization("OffsetSet")]
        int _offsetSet;

        /// <summary>
        /// the area instance
        /// </summary>
        [StorageVersion("3.4.1.0")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [DefaultSerialization("AreaInst")]
        int _areaInst;

        /// <summary>
        /// the offset instance
        /// </summary>
        [StorageVersion("3.4.1.0")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [DefaultSerialization("OffsetInst")]
        int _offsetInst;

        /// <summary>
        /// Default constructor
        /// </summary>
        public SerializablePropertyAddressInfo()
        {
        }

        /// <summary>
        /// No watch of its own: the online manager reads the property through its get method.
        /// </summary>
        public PELTELOR.ElreVia.Core.Online.IOnlineVarRef VarRefProxy
        {
            get { return null; }
        }

        /// <summary>
        /// the real ctor
        /// </summary>
        /// <param name="addressInfo">the address info to serialize</param>
        public SerializablePropertyAddressInfo(IPropertyAddressInfo addressInfo) : base(addressInfo)
        {
            // The base ctor runs first and has already rejected null.
            if (addressInfo == null) throw new ArgumentNullException("addressInfo");

            // All five property fields are copied; the size comes from the base.
            this._areaInst = addressInfo.AreaInstance;
            this._areaProperty = addressInfo.AreaProperty;
            this._offsetGet = addressInfo.OffsetGet;
            this._offsetInst = addressInfo.OffsetInstance;
            this._offsetSet = addressInfo.OffsetSet;
        }

        /// <summary>
        /// The memory area number of the variable containing the return value <see cref="P:DataSourceObject.IPropertyAddressInfo.OffsetInstance"/> or -1.
        /// </summary>
        public int AreaProperty
        {
            get { return _areaProperty; }
        }

        /// <summary>
        /// Memory Offset to address for get function or property. <see cref="P:DataSourceObject.IPropertyAddressInfo.AreaProperty"/>
        /// </summary>
        public int OffsetGet
        {
            get { return _offsetGet; }
        }

        /// <summary>
        /// Memory Offset to address for set function or property if it was generated.
        /// </summary>
        public int OffsetSet
        {
            get { return _offsetSet; }
        }

        /// <summary>
        /// Area of the varable containing the return value. This is the source for a assigning operation. <see cref="P:DataSourceObject.IPropertyAddressInfo.OffsetInstance"/>
        /// </summary>
        public int AreaInstance
        {
            get { return _areaInst; }
        }


        /// <summary>
        /// Can be used for providing an check of operation for variables in structures. 
        ///  Use GetAbsoluteAddressInfo to get the memory address.
        /// </summary>
        public int OffsetInstance
        {
            get { return _offsetInst; }
        }

        /// <summary>
        /// <see cref="M:System.Object.Equals(System.Object)"/>
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>The comparison result.</returns>
        public override bool Equals(object obj)
        {
            SerializablePropertyAddressInfo rhs = obj as SerializablePropertyAddressInfo;
            if (rhs == null) return false;

            // Equal only when size and all five property fields match.
            return base.Equals(obj)
                && rhs._areaInst == _areaInst
                && rhs._areaProperty == _areaProperty
                && rhs._offsetGet == _offsetGet
                && rhs._offsetInst == _offsetInst
                && rhs._offsetSet == _offsetSet;
        }


        /// <summary>
        /// <see cref="M:System.Object.GetHashCode(System.Object)"/>
        /// </summary>
        /// <returns>hashcode of the object</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ _areaInst.GetHashCode()
                ^ _areaProperty.GetHashCode()
                ^ _offsetGet.GetHashCode()
                ^ _offsetInst.GetHashCode()
                ^ _offsetSet.GetHashCode();
        }
    }

    /// <summary>
    /// Concrete implementation of IUseSizeOfAddressInfo, to be stored together with the signature preserving the address for which it was created.
    /// </summary>
    [TypeGuid("{3E95CA73-F542-4202-963E-493B465B472C}")]
    [StorageVersion("3.3.0.0")]
    public class SerializableUseSizeofAddressInfo : SerializableAddressInfo, IUseSizeofAddressInfo
    {
        /// <summary>
        /// The default ctor.
        /// </summary>
        public SerializableUseSizeofAddressInfo()
        {
        }
    }

    /// <summary>
    /// A specialized class of SerializableAddressInfo
    /// </summary>
    [StorageVersion("3.5.1.0")]
    [TypeGuid("{87C610A6-49FE-44A5-B577-F6D3E3B721CF}")]
    public class SerializableConstAddressInfo : SerializableAddressInfo
    {
        /// <summary>
        /// The constant value
        /// </summary>
        [DefaultSerialization("ConstValue")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.5.1.0")]
        string _value;

        /// <summary>
        /// Default ctor
        /// </summary>
        public SerializableConstAddressInfo()
        {
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="constValue">constant value</param>
        public SerializableConstAddressInfo(string constValue)
        {
            // A constant addresses no memory area, so its size is fixed at 0 and equality rests on
            // the value string.
            if (constValue == null) throw new ArgumentNullException("constValue");
            _value = constValue;
            _iSize = 0;
        }

        /// <summary>
        /// Gets the value of the constant address
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
        }

        /// <summary>
        /// <see cref="M:System.Object.GetHashCode(System.Object)"/>
        /// </summary>
        /// <returns>hashcode of the object</returns>
        public override int GetHashCode()
        {
            // Combines the size hash with the value's hash, matching Equals.
            return base.GetHashCode() ^ _value.GetHashCode();
        }

        /// <summary>
        /// <see cref="M:System.Object.Equals(System.Object)"/>
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>The comparison result.</returns>
        public override bool Equals(object obj)
        {
            SerializableConstAddressInfo rhs = obj as SerializableConstAddressInfo;
            if (rhs == null) return false;
            // Both must be constants, and the strings are compared ordinally with ==.
            return
                base.Equals(obj) && rhs._value == this._value;
        }
    }
}
