/*
 * Stores raw byte values keyed by memory address, along with the small address and location value
 * types they use. ForceList files each ForceItem in one dictionary, under its PropertyAddressInfo
 * when it has one and otherwise under its AbsoluteAddressInfo. The dictionary's comparer matches
 * absolute addresses on area, offset and bit, but not on size. GetForceItem rebuilds a concrete
 * key from the interface it receives, and for absolute addresses it also tries a packed bit-number
 * key, re-filing a hit under the exact address. Reset empties the dictionary, marks the list
 * unknown and replaces the State token. DataLocation, CallStackEntry and EncryptionInfo only hold
 * their constructor values.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// Counter counts AddForceItem calls since the last Reset, and it is not changed when
    /// GetForceItem re-keys an entry.
    /// </summary>
    public class ForceList
    {
        #region variables

        bool _bUnknown;
        int _nCounter;    //Total # of forced variables

        /// <summary>
        /// Keys are AbsoluteAddressInfo or PropertyAddressInfo objects. The comparer makes two
        /// absolute keys that differ only in Size collide, while property keys still compare with
        /// their own Equals, which includes Size.
        /// </summary>
        LDictionary<object, ForceItem> _ldictForceItems = new LDictionary<object,ForceItem>(4, new AbsoluteAddressInfoComparer<object>() as IEqualityComparer<object>);
        /// <summary>
        /// Replaced by a new object on each Reset, so the reference held before a reset differs
        /// from the one after it.
        /// </summary>
        object _state = new object();
        #endregion // variables

        public void AddForceItem(ForceItem item)
        {
            // An item with a PropertyInfo is filed only under that key, so its AddressInfo is then
            // not a lookup key at all.
            if (null == item.PropertyInfo)
                _ldictForceItems.Add(item.AddressInfo, item);
            else
                _ldictForceItems.Add(item.PropertyInfo, item);
            // Incremented on every call, so it counts additions rather than distinct keys.
            _nCounter++;
        }

        public ForceItem GetForceItem(IAddressInfo addressInfo)
        {
            // Both branches copy the values into a new concrete key, because the comparer and the
            // keys' Equals only match AbsoluteAddressInfo or PropertyAddressInfo instances, not
            // other implementations of the interfaces.
            if (addressInfo is IAbsoluteAddressInfo)
            {
                IAbsoluteAddressInfo addr = addressInfo as IAbsoluteAddressInfo;
                if (addr == null) return null;
                AbsoluteAddressInfo adr = new AbsoluteAddressInfo(addr.Area, addr.Offset, addr.BitOffset, addr.Size);
                ForceItem fi = null;
                // An exact hit here matches on area, offset and bit, regardless of Size.
                _ldictForceItems.TryGetValue(adr, out fi);
                if (fi != null)
                    return fi;

                //search allocated bits of byte
                AbsoluteAddressInfo adrByte = new AbsoluteAddressInfo(addr.Area, addr.Offset * 8 + (int)addr.BitOffset, 255, 0);
                fi = null;
                // The second lookup uses a key whose offset is the bit number Offset*8+BitOffset,
                // with bit 255 and size 0. For Offset 3 and BitOffset 5 it looks for offset 29,
                // bit 255.
                _ldictForceItems.TryGetValue(adrByte, out fi);
                if (fi != null)
                {
                    // On a hit the entry is moved to the exact address. A new ForceItem with no
                    // PropertyInfo and the same RawValue array replaces the packed key, so the
                    // next lookup for this address succeeds on the first try.
                    ForceItem fiByte = new ForceItem(adr, null, fi.RawValue);
                    _ldictForceItems.Remove(adrByte);
                    // Removing any existing exact entry first keeps the Add below from meeting a
                    // key that is already present.
                    if (_ldictForceItems.ContainsKey(adr))
                        _ldictForceItems.Remove(adr); //should never be the case...
                    _ldictForceItems.Add(adr, fiByte);
                    return fiByte;
                }
            }
            else if(addressInfo is IPropertyAddressInfo)
            {
                IPropertyAddressInfo prop = addressInfo as IPropertyAddressInfo;
                if (prop == null) return null;
                // Size takes part in PropertyAddressInfo.Equals, so a lookup with a different Size
                // misses even when all offsets match.
                PropertyAddressInfo propInfo = new PropertyAddressInfo(prop.Size, prop.AreaProperty, prop.OffsetGet, prop.OffsetSet,
                    prop.AreaInstance, prop.OffsetInstance);
                ForceItem fi = null; 
                if (_ldictForceItems.TryGetValue(propInfo, out fi))
                    return fi;
            }
            // Reached when no key matched, or when the address is neither an absolute nor a
            // property address.
            return null;
        }

        /// <summary>
        /// Totally reset ForceList, i.e. remove all ForceItems.
        /// </summary>
        public void Reset()
        {
            _ldictForceItems.Clear();
            // IsUnknown stays true until a caller sets it otherwise; nothing in this class clears
            // it.
            IsUnknown = true;
            _nCounter = 0;
            _state = new object();
        }

        public bool IsUnknown
        {
            get { return _bUnknown; }
            set { _bUnknown = value; }
        }

        public object State
        {
            get { return _state; }
        }

        public int Counter
        {
            get { return _nCounter; }
        }

        /// <summary>
        /// Returns a new list filled in the dictionary's enumeration order. Changing the list does
        /// not affect the ForceList, but the ForceItem objects are shared.
        /// </summary>
        public LList<ForceItem> GetAllForceItems()
        {
            LList<ForceItem> list = new LList<ForceItem>();
            foreach (KeyValuePair<object, ForceItem> kvp in _ldictForceItems)
                list.Add(kvp.Value);
            return list;
        }

    }//class ForceList

    /// <summary>
    /// Equality ignores Size, so entries of different sizes at the same area, offset and bit count
    /// as one key. Any other object (such as a PropertyAddressInfo key) uses its own Equals and
    /// GetHashCode.
    /// </summary>
    class AbsoluteAddressInfoComparer<T> : IEqualityComparer, IEqualityComparer<object>
    {
        #region IEqualityComparer Members

        /// <summary>
        /// Starts from object.Equals, so nulls and non-absolute keys use their own Equals. The
        /// result is replaced by the size-free comparison only when both arguments are
        /// AbsoluteAddressInfo.
        /// </summary>
        public bool Equals(object x, object y)
        {
            bool bEqual = object.Equals(x, y);
            AbsoluteAddressInfo xx = x as AbsoluteAddressInfo;
            AbsoluteAddressInfo yy = y as AbsoluteAddressInfo;
            if (xx != null && yy != null)
            {
                bEqual = xx.Area == yy.Area && xx.BitOffset == yy.BitOffset && xx.Offset == yy.Offset;
            }
            return bEqual;
        }

        /// <summary>
        /// For an AbsoluteAddressInfo this gives the same value as the default branch,
        /// area^offset^bit, which already leaves Size out and so agrees with Equals above.
        /// </summary>
        public int GetHashCode(object obj)
        {
            int nHascode = obj == null ? 0 : obj.GetHashCode();
            AbsoluteAddressInfo aai = obj as AbsoluteAddressInfo;
            if (aai != null)
            {
                nHascode = aai.GetHashCode();
            }
            return nHascode;
        }

        #endregion
    }

    /// <summary>
    /// Record of a raw byte value and the address it belongs to. The array is stored and returned
    /// by reference.
    /// </summary>
    public class ForceItem
    {
        AbsoluteAddressInfo _addressInfo = null;  //address info
        PropertyAddressInfo _propInfo = null;   //property address info

        byte[] _rawValue;           //Value set

        public ForceItem(AbsoluteAddressInfo addressInfo, PropertyAddressInfo propInfo, byte[] rawValue)
        {
            _addressInfo = addressInfo;
            _propInfo = propInfo;
            _rawValue = rawValue;
        }

        public AbsoluteAddressInfo AddressInfo
        {
            get { return _addressInfo; }
        }

        public PropertyAddressInfo PropertyInfo
        {
            get { return _propInfo; }
        }

        public byte[] RawValue
        {
            get { return _rawValue; }
        }
    }//class ForceItem

    public class AbsoluteAddressInfo : IAbsoluteAddressInfo
    {
        int _nSize;
        int _nArea;			// memory area
        int _nOffset;			// offset
        byte _byBitOffset;     // only relevant for bitaddresses, else 255;

        public AbsoluteAddressInfo(int nArea, int nOffset, byte byBitOffset, int nSize)
        {
            _nArea = nArea;
            _nOffset = nOffset;
            _byBitOffset = byBitOffset;
            _nSize = nSize;
        }

        #region IAbsoluteAddressInfo Members



        public int Size
        {
            get { return _nSize; }
        }

        public int Area
        {
            get { return _nArea; }
        }

        public int Offset
        {
            get { return _nOffset; }
        }

        public byte BitOffset
        {
            get { return _byBitOffset; }
        }

        #endregion
        /// <summary>
        /// XOR of area, offset and bit leaves Size out, so keys the comparer treats as equal share
        /// a hash. Different addresses can collide: area 1, offset 1, bit 0 and area 0, offset 0,
        /// bit 0 both hash to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return _nArea ^ _nOffset ^ _byBitOffset;
        }

        public override bool Equals(object obj)
        {
            AbsoluteAddressInfo aai = obj as AbsoluteAddressInfo;
            if (aai == null) return false;

            // Unlike the dictionary comparer, this also requires equal Size.
            return aai._nArea == _nArea && aai._nOffset == _nOffset && aai._byBitOffset == _byBitOffset && aai._nSize == _nSize;
        }
    }

    /// <summary>
    /// Identifies a property by its area, its GET and SET offsets, and its instance's area and
    /// offset. The sole constructor always overwrites the -1 field defaults.
    /// </summary>
    public class PropertyAddressInfo
    {
        int _nSize = -1;  //size of type when property is of elementary basic type
        int _nAreaProperty = -1;  //area where to execute GET or SET offset
        int _nOffsetGet = -1;     //offset of GET FB that returns property value
        int _nOffsetSet = -1;     //offset of SET FB that takes new property value
        int _nAreaInstance = -1;  //area where FB instance resides
        int _nOffsetInstance = -1;  //offset of the FB instance

        public PropertyAddressInfo(int nSize, int nAreaProperty, int nOffsetGet, int nOffsetSet, int nAreaInstance, int nOffsetInstance)
        {
            _nSize = nSize;
            _nAreaProperty = nAreaProperty;
            _nOffsetGet = nOffsetGet;
            _nOffsetSet = nOffsetSet;
            _nAreaInstance = nAreaInstance;
            _nOffsetInstance = nOffsetInstance;
        }

        public int Size
        {
            get { return _nSize; }
        }

        public int AreaProperty
        {
            get { return _nAreaProperty; }
        }

        public int OffsetGet
        {
            get { return _nOffsetGet; }
        }

        public int OffsetSet
        {
            get { return _nOffsetSet; }
        }

        public int AreaInstance
        {
            get { return _nAreaInstance; }
        }

        public int OffsetInstance
        {
            get { return _nOffsetInstance; }
        }

        /// <summary>
        /// Size is left out of the hash but checked in Equals, so two keys differing only in Size
        /// hash alike yet compare unequal.
        /// </summary>
        public override int GetHashCode()
        {
            return _nAreaProperty ^ _nOffsetGet ^ _nOffsetSet ^ _nAreaInstance ^ _nOffsetInstance;
        }

        public override bool Equals(object obj)
        {
            PropertyAddressInfo pai = obj as PropertyAddressInfo;
            if (pai == null) return false;
            return _nSize == pai.Size && _nAreaProperty == pai.AreaProperty && _nOffsetGet == pai.OffsetGet && _nOffsetSet == pai.OffsetSet
                && _nAreaInstance == pai.AreaInstance && _nOffsetInstance == pai.OffsetInstance;
        }
    }

    /// <summary>
    /// Location made of an area and an offset, with no retain copy, no relative addressing and no
    /// bit number.
    /// </summary>
    public class DataLocation : IDataLocation
    {
        ushort _usArea;
        int _iOffset;

        public DataLocation(ushort usArea, int iOffset)
        {
            _usArea = usArea;
            _iOffset = iOffset;
        }

        #region IDataLocation Member

        /// <summary>
        /// always false for a datalocation. 
        /// </summary>
        public bool HasRetainLocation
        {
            get { return false; }
        }

        /// <summary>
        /// always 0 for a datalocatin
        /// </summary>
        public int OffsetRetain
        {
            get { return 0; }
        }

        /// <summary>
        /// Only another DataLocation can match. Any other IDataLocation implementation gives false,
        /// even with the same area and offset.
        /// </summary>
        public bool IsEqual(IDataLocation locIn)
        {
            DataLocation loc = locIn as DataLocation;
            if (loc == null) return false;
            return Area == loc.Area && Offset == loc.Offset;
        }

        public ushort AreaRetain
        {
            get { return 0xFFFF; }
        }

        /// <summary>
        /// always false for a datalocatin
        /// </summary>
        public bool IsRelativ
        {
            get { return false; }
        }

        /// <summary>
        /// always false for a datalocatin
        /// </summary>
        public bool IsBitLocation
        {
            get { return false; }
        }

        public ushort Area
        {
            get { return _usArea; }
        }

        public int Offset
        {
            get { return _iOffset; }
        }

        /// <summary>
        /// Fixed at 255, the same value AbsoluteAddressInfo uses when an address is not a bit
        /// address.
        /// </summary>
        public byte BitNr
        {
            get { return 255; }
        }

        #endregion
    }

    public class CallStackEntry : Core.Online.ICallStackEntry
    {
        IDataLocation _dlPOU;
        IDataLocation _dlInstance;

        /// <summary>
        /// Accepts only concrete DataLocation values but exposes them as IDataLocation.
        /// </summary>
        public CallStackEntry (DataLocation dlPOU, DataLocation dlInstance)
        {
            _dlPOU = dlPOU;
            _dlInstance = dlInstance;
        }

        #region ICallStackEntry Member

        public IDataLocation LocationPOU
        {
            get { return _dlPOU; }
        }

        public IDataLocation LocationInstance
        {
            get { return _dlInstance; }
        }

        #endregion
    }

    /// <summary>
    /// Holds the seven values exactly as given. The byte arrays are kept by reference, not copied.
    /// </summary>
    internal class EncryptionInfo
    {
        internal uint _FirmCode;
        internal uint _ProductCode;
        internal uint _CRC;
        internal uint _EncryptionCode;
        internal byte[] _EncryptedKey;
        internal byte[] _Key;
        internal byte[] _InitVector;

        internal EncryptionInfo(uint FirmCode, uint ProductCode, uint CRC, uint EncryptionCode, byte[] EncryptedKey, byte[] Key, byte[] InitVector)
        {
            _FirmCode = FirmCode;
            _ProductCode = ProductCode;
            _CRC = CRC;
            _EncryptionCode = EncryptionCode;
            _EncryptedKey = EncryptedKey;
            _Key = Key;
            _InitVector = InitVector;
        }
    }
}
