using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    /// <summary>
    /// ToKnown where it is in the Converting List by Source Position.
    /// </summary>
    [TypeGuid("{9CCBF4BD-6CE7-4329-B758-DE2319B02385}")]
	public class UnitConversionPosition : IUnitConversionSourcePosition
    {
        /// <summary>
        /// Mask of all the relatives,excl conversion Id. Mask: Relativ of conversion Type and Conditin.
        /// </summary>
        public const long Const_Mask = 263882790666240;
        /// <summary>
        /// Mask of conversion Type.
        /// </summary>
        public const long Const_Type = 17592186044416;
        /// <summary>
        /// Mask of conversion Condition.
        /// </summary>
        public const long Const_Condition = 35184372088832;
        /// <summary>
        /// Mask of CONVERSIONID in the general <see cref="Position"></see>.
        /// </summary>
        public static long CONVERSIONMASK = 0xfffffff0000;
        /// <summary>
        /// Mask of INFOENTRY in the <see cref="Position"></see>. the Value = 0x000000000000ffff;.
        /// </summary>
        public static long INFOMASK = 0xffff;

        #region variable
        /// <summary>
        /// General information;
        /// </summary>
        long _lPositionId;
        #endregion variable

        /// <summary>
        /// Constructor, Put Information nothing in the general Position
        /// </summary>
        public UnitConversionPosition() { }

        /// <summary>
        /// Constructor, Puts a given value in the general postion <paramref name="lPositionId"/>
        /// </summary>
        /// <param name="lPositionId">Given value, which will be puted in the position id</param>
        public UnitConversionPosition(long lPositionId)
        {
            _lPositionId = lPositionId;
        }
        /// <summary>
        /// Puts the conversion type and the conversion index in the general position
        /// </summary>
        /// <param name="ConversionId">the Index of the conversion in the list of container </param>
        /// <param name="TypeInfo">Type information which can be transfered to source position</param>
        /// <returns> General information</returns>
        public long SetConversionTypePos(int ConversionId, int TypeInfo)
        {
            // Layout: bits 0-15 hold the info (INFOMASK), bits 16-43 the conversion id
            // (CONVERSIONMASK, 28 bits), and bits 44-47 the flags (Const_Mask). Const_Type is bit
            // 44 and Const_Condition is bit 45. Fields are ORed in without clearing, so old id or
            // info bits stay set.
            _lPositionId |= ((ConversionId & (UnitConversionPosition.CONVERSIONMASK >> 16)) << 16);
            // 0xffff
            _lPositionId |= TypeInfo & UnitConversionPosition.INFOMASK;
            // Example: id 3 and info 5 on a zero position give 0x30005. The type flag then makes
            // it 0x100000030005, which is 17592186241029.
            ConversionType = true;
            return _lPositionId;
        }

        /// <summary>
        /// Puts the conversion condition and the conversion index in the general position
        /// </summary>
        /// <param name="ConversionId">the conversion index in the list of container </param>
        /// <param name="ConditionInfo">condition information which can be transfered to source position</param>
        /// <returns> General information</returns>
        public long SetConditionSettingPos(int ConversionId, int ConditionInfo)
        {
            _lPositionId |= ((ConversionId & (UnitConversionPosition.CONVERSIONMASK >> 16)) << 16);
            // 0xffff
            _lPositionId |= (ConditionInfo & UnitConversionPosition.INFOMASK);
            // This clears the type flag, since both flags live in Const_Mask. A position is marked
            // as type or as condition, never both.
            ConditionSetting = true;
            return _lPositionId;
        }

        /// <summary>
        ///  Gets or Sets general information, in which Informatin of conversion, conditon and conversion index
        ///  is contained in.
        /// </summary>
        public long Position
        {
            get { return _lPositionId; }
            set { _lPositionId = value; }
        }

        /// <summary>
        ///  Gets or Sets the conversion Index
        /// </summary>
        public int ConversionId
        {
            get
            {
                // At most 28 bits come back, so the result is never negative. A negative id stored
                // earlier wraps around, so -1 reads back as 268435455.
                return (int)((_lPositionId & UnitConversionPosition.CONVERSIONMASK) >> 16);
            }
            set
            {
                // Clears the existing id bits first, so the new id replaces the old one.
                _lPositionId &= ~UnitConversionPosition.CONVERSIONMASK;
                _lPositionId |= ((value & (UnitConversionPosition.CONVERSIONMASK >> 16)) << 16);
            }
        }

        /// <summary>
        /// Gets or Sets condition and type information
        /// </summary>
        public int InfoEntry
        {
            // 0xffff
            get
            {
                return ((int)(_lPositionId & UnitConversionPosition.INFOMASK));
            }
            set
            {
                // Behaves the same way as the ConversionId setter: only the low 16 bits are used,
                // and earlier info bits are cleared first.
                _lPositionId &= ~UnitConversionPosition.INFOMASK;
                _lPositionId |= (value & UnitConversionPosition.INFOMASK);
            }
        }

        /// <summary>
        /// Gets or Sets, if it is type
        /// </summary>
        public bool ConversionType
        {
            get
            {
                return IsGeneralPositionSet(UnitConversionPosition.Const_Type);
            }
            set
            {
                SetGeneralPosition(UnitConversionPosition.Const_Type, value);
            }
        }

        /// <summary>
        /// Gets or Sets, if it is Condition
        /// </summary>
        public bool ConditionSetting
        {
            get
            {
                return IsGeneralPositionSet(UnitConversionPosition.Const_Condition);
            }
            set
            {
                SetGeneralPosition(UnitConversionPosition.Const_Condition, value);
            }
        }

        /// <summary>
        ///  Compare Type Postion or Condition Postion
        /// </summary>
        /// <param name="lValPos">either Const_Type or Const_Condition</param>
        /// <returns>true, if the given position is set</returns>
        private bool IsGeneralPositionSet(long lValPos)
        {
            // True only if the four flag bits equal exactly this flag.
            return ((_lPositionId & UnitConversionPosition.Const_Mask) == lValPos);
        }

        /// <summary>
        /// Set Type or Condtion Position
        /// </summary>
        /// <param name="lValPos">Type or Condition Prosition</param>
        /// <param name="bSet">set true</param>
        private void SetGeneralPosition(long lValPos, bool bSet)
        {
            // All four flag bits are cleared first, so assigning false to either flag also clears
            // the other.
            _lPositionId &= ~UnitConversionPosition.Const_Mask;
            if (bSet)
                _lPositionId |= (lValPos & UnitConversionPosition.Const_Mask);
        }
    }
}
