using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer
{
    /// <summary>
    /// Represents a parameter group.
    /// </summary>
    public class ParameterGroup
	{
		/// <summary>the PGN</summary>
		protected PGN _PGN = new PGN();
		/// <summary>Name of the PG.</summary>
		protected string _sName = string.Empty;
		/// <summary>Description of the PG.</summary>
		protected string _sDescription = string.Empty;
		/// <summary>The PG length.</summary>
		protected ushort _usLength;
		/// <summary>Priority of the PG.</summary>
		protected byte _byPriority;
		/// <summary>The signals list.</summary>
		protected List<Signal> _SignalList;

        /// <summary>	
        /// Represents which kind of a PG.
        /// </summary>
        public enum PGType
        {
            /// <summary>
            /// Not stored on the group; Type derives it on every read.
            /// </summary>
            BROADCAST,
            P2P
        }

        /// <summary>
        /// 18 bit, Parameter Group Number is a 3-byte label that each J1939 data (message) carries with it.
        /// Derived from bit PF bit 24 to 25 and 8 bit from PF.
        /// </summary>
        public virtual uint uiPGN
        {
            get
            {
                return _PGN.uiPGN;
            }
            set
            {
                _PGN.uiPGN = value;
            }
        }
        /// <summary>
        /// Name of the PG.
        /// </summary>
        public virtual string sName
        {
            get
            {
                // Text members start as empty strings, not null. The DAOs overwrite them from the
                // database row.
                return _sName;
            }
            set
            {
                _sName = value;
            }
        }
        /// <summary>
        /// Description of the PG.
        /// </summary>
        public virtual string sDescription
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
        /// <summary>
        /// Length of the PG.
        /// </summary>
        public virtual ushort usLength
        {
            get
            {
                return _usLength;
            }
            set
            {
                _usLength = value;
            }
        }
        /// <summary>
        /// Priority of the PG.
        /// </summary>
        public virtual byte byPriority
        {
            get
            {
                return _byPriority;
            }
            set
            {
                _byPriority = value;
            }
        }
        /// <summary>
        /// The signals list.
        /// </summary>
        public virtual List<Signal> SignalList
        {
            get
            {
                // Null until LoadSignalRelations or a caller assigns a list.
                return _SignalList;
            }
            set
            {
                _SignalList = value;
            }
        }
        
        /// <summary>
        /// 1 bit, to provide additional page for PGN and to extent PGN.
        /// </summary>
        public byte Datapage
        {
			get
			{
                // Bit 16 of the PGN. For example, PGN 0x1FEF1 gives 1 and PGN 0xFEF1 gives 0.
                return (byte)((this.uiPGN >> 16) & 0x1);
			}
        }
        /// <summary>
        /// Represents which kind of PG.
        /// </summary>
		public PGType Type
		{
			get
			{
				// PDU format values up to 0xEF (239) give P2P, and values from 0xF0 (240) upward
				// give BROADCAST. This follows the J1939 split between destination-specific and
				// broadcast groups.
				if(this._PGN.PDUFormat <= 0xEF)
					return PGType.P2P;
				else
					return PGType.BROADCAST;
			}
		}
	}

    /// <summary>
    /// Represents a parameter group signal.
    /// </summary>
    public class Signal
	{
		/// <summary>the SPN</summary>
		protected uint _uiSPN;
		/// <summary>Name of the signal.</summary>
		protected string _sName = string.Empty;
		/// <summary>Description of the signal.</summary>
		protected string _sDescription = string.Empty;
		/// <summary>Unit of the signal.</summary>
		protected string _sUnit = string.Empty;
		/// <summary>the signal byte order.</summary>
		protected bool _bBigEndian;
		/// <summary>the signal length.</summary>
		protected ushort _usBitSize;
		/// <summary>The signal data type.</summary>
		protected J1939Datatype _eDatatype;
		/// <summary>the signal min value.</summary>
		protected double _dMin;
		/// <summary>the signal max value.</summary>
		protected double _dMax;
		/// <summary>the signal scaling factor.</summary>
		protected double _dScaling;
		/// <summary>the signal offset.</summary>
		protected double _dOffset;
		/// <summary>the signals link.</summary>
		protected PGLink _Link;

        /// <summary>
        /// Suspect Parameter Number of the signal.
        /// </summary>
        public virtual uint uiSPN
        {
            get
            {
                return _uiSPN;
            }
            set
            {
                _uiSPN = value;
            }
        }
        /// <summary>
        /// Name of the signal.
        /// </summary>
        public virtual string sName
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
        /// <summary>
        /// Description of the signal.
        /// </summary>
        public virtual string sDescription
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
        /// <summary>
        /// Unit of the signal.
        /// </summary>
        public virtual string sUnit
        {
            get
            {
                return _sUnit;
            }
            set
            {
                _sUnit = value;
            }
        }
        /// <summary>
        /// Signal byte order.
        /// TRUE = Big Endian(Bit 0 is MSB).
        /// FLASE = Little Endian (Bit 0 is LSB).
        /// </summary>
        public virtual bool bBigEndian
        {
            get
            {
                return _bBigEndian;
            }
            set
            {
                _bBigEndian = value;
            }
        }
        /// <summary>
        /// Length of a signal.
        /// </summary>
        public virtual ushort usBitSize
        {
            get
            {
                return _usBitSize;
            }
            set
            {
                _usBitSize = value;
            }
        }
        /// <summary>
        /// Signal data type.
        /// </summary>
        public virtual J1939Datatype eDatatype
        {
            get
            {
                // Values from the catalogue are a byte cast to the enum. A number with no matching
                // member is kept as it is, without any check.
                return _eDatatype;
            }
            set
            {
                _eDatatype = value;
            }
        }
        /// <summary>
        /// Signal min value.
        /// </summary>
        public virtual double dMin
        {
            get
            {
                return _dMin;
            }
            set
            {
                _dMin = value;
            }
        }
        /// <summary>
        /// Signal max value.
        /// </summary>
        public virtual double dMax
        {
            get
            {
                return _dMax;
            }
            set
            {
                _dMax = value;
            }
        }
        /// <summary>
        /// Signal scaling factor.
        /// </summary>
        public virtual double dScaling
        {
            get
            {
                return _dScaling;
            }
            set
            {
                _dScaling = value;
            }
        }
        /// <summary>
        /// Signal offset.
        /// </summary>
        public virtual double dOffset
        {
            get
            {
                return _dOffset;
            }
            set
            {
                _dOffset = value;
            }
        }
        /// <summary>
        ///  Signals PG link.
        /// </summary>
        public virtual PGLink Link
        {
            get
            {
                // Null by default. FindSignalsByPGN sets it to the queried PGN and the signal's
                // bit position in that group.
                return _Link;
            }
            set
            {
                _Link = value;
            }        
        }

        /// <summary>
        /// Represents a signal link.
        /// </summary>
        public class PGLink
        {
            /// <summary>the PGN</summary>
            public uint uiPGN;
            /// <summary>the signal bit position</summary>
            public ushort usBitPos;
        }		
	}
}
