/*
 * Encodes address descriptions of monitored variables as tags in a node tree, for reading, writing
 * or forcing a value. A static registry picks a writer for each address-info object by its runtime
 * type. Writers for composite addresses (component, bit, dereference, array, extended property,
 * operator) first append their inner address through AddAddressInfo, which looks up the inner
 * writer again. That recursion goes on until a flat address such as an absolute, property or stack
 * address is reached. Inner addresses are always written as reads with a variable id; only the
 * outer writer gets raw data or force flags. IsSupported follows the same references to decide
 * ahead of time whether a whole tree can be encoded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// Registry that maps address-info runtime types to shared writer instances, filled once by the
    /// static constructor.
    /// </summary>
    [SuppressMessage( "Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors" )]
    static class AddressInfoWriterCollection
    {
        /// <summary>
        /// Keys are mostly interfaces, plus the class ParameterAddressInfo. Lookup tests each key
        /// with IsAssignableFrom, so an object that implements several registered types gets the
        /// writer of whichever matching key the enumeration reaches first.
        /// </summary>
        static AddressInfoWriterCollection()
        {
            s_dictItfType2Writer.Add( typeof( IAbsoluteAddressInfo ), new AbsoluteAddressInfoWriter() );
            s_dictItfType2Writer.Add( typeof( IPropertyAddressInfoExtended ), new ExtendedPropertyAddressInfoWriter() );
            s_dictItfType2Writer.Add( typeof( IPropertyAddressInfo ), new PropertyAddressInfoWriter() );
            s_dictItfType2Writer.Add( typeof( ICompoAddressInfo ), new CompoAddressInfoWriter() );
            s_dictItfType2Writer.Add( typeof( IBitAddressInfo ), new BitAddressInfoWriter() );
            s_dictItfType2Writer.Add( typeof( IDeRefAccessInfo2 ), new DeRefAddressInfoWriter() );
            s_dictItfType2Writer.Add( typeof( IStackRelativeAddressInfo ), new StackRelativeAddressInfoWriter() );
            s_dictItfType2Writer.Add( typeof( IArrayAccessAddressInfo2 ), new ArrayAccessAddressInfoWriter() );
            s_dictItfType2Writer.Add( typeof( IOperatorAddressInfo ), new OperatorAddressInfoWriter() );
            s_dictItfType2Writer.Add( typeof( ISignedConstantAddressInfo ), new SignedConstantAddressInfoWriter() );
            s_dictItfType2Writer.Add( typeof( IFunctionAddressInfo ), new FunctionAddressInfoWriter() );
            s_dictItfType2Writer.Add( typeof( ParameterAddressInfo ), new ParameterAddressInfoWriter() );
        }

        /// <summary>
        /// Returns null for a null argument or an unregistered type. Otherwise it returns the
        /// writer of the first registered type the object's runtime type is assignable to, and
        /// remembers the answer per concrete type.
        /// </summary>
        public static IAddressInfoWriter GetAddressInfoWriter( IAddressInfo addrInfo )
        {
            if( addrInfo == null )
            {
                return null;
            }

            IAddressInfoWriter writer;
            Type type = addrInfo.GetType();
            // A hit can also be a cached null, so an unregistered type is only searched once.
            if( s_dictType2Writer.TryGetValue( type, out writer ) )
            {
                //already in dictionary
                return writer;
            }
            //search dictionary
            foreach( KeyValuePair<Type, IAddressInfoWriter> pair in s_dictItfType2Writer )
            {
                // Matches when the runtime type implements the key interface or derives from the
                // key class.
                if( pair.Key.IsAssignableFrom( type ) )
                {
                    s_dictType2Writer.Add( type, pair.Value );
                    return pair.Value;
                }
            }
            // Caches the miss so later calls for this type return null without scanning the
            // registry again.
            s_dictType2Writer.Add( type, null );
            return null;
        }

        /// <summary>
        /// Registered writers keyed by interface or base type; read-only after the static
        /// constructor.
        /// </summary>
        static LDictionary<Type, IAddressInfoWriter> s_dictItfType2Writer = new LDictionary<Type, IAddressInfoWriter>();
        /// <summary>
        /// Lookup cache keyed by concrete runtime type; may hold null values for types with no
        /// writer.
        /// </summary>
        static LDictionary<Type, IAddressInfoWriter> s_dictType2Writer = new LDictionary<Type, IAddressInfoWriter>();
    }

    /// <summary>
    /// Shared defaults and recursion helpers for the concrete writers, which also implement
    /// IAddressInfoWriter.
    /// </summary>
    abstract class AddressInfoWriterBase
    {
        /// <summary>
        /// The default is the variable's own size; writers whose write targets a base address or an
        /// element override this.
        /// </summary>
        public virtual int GetNecessaryWriteSize( bool bByteSupport, IAddressInfo adrinfo )
        {
            return adrinfo.Size;
        }

        /// <summary>
        /// Recursive check. It fails if this writer needs complex monitoring and the target lacks
        /// it. It also fails if any referenced inner address has no writer or is itself
        /// unsupported.
        /// </summary>
        public virtual bool IsSupported( IAddressInfo addrInfo, bool bComplexMonitoringSupported )
        {
            if( ( false == bComplexMonitoringSupported )
                && this.RequiresComplexMonitoringSupport )
            {
                return false;
            }
            // A null array means there are no inner addresses to check. Array and operator writers
            // return null on purpose even though they do nest addresses.
            IAddressInfo[] referencedAdrInfos = this.GetReferencedAddressInfos( addrInfo );
            if( referencedAdrInfos == null )
            {
                return true;
            }
            foreach( IAddressInfo ai in referencedAdrInfos )
            {
                IAddressInfoWriter aiw = AddressInfoWriterCollection.GetAddressInfoWriter( ai );
                if( aiw == null )
                {
                    return false;
                }
                if( false == aiw.IsSupported( ai, bComplexMonitoringSupported ) )
                {
                    return false;
                }
            }
            return true;
        }

        public virtual bool RequiresComplexMonitoringSupport
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Only the absolute, property and extended property writers override this to true.
        /// </summary>
        public virtual bool CanForce
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Appends a nested address as a read, with no raw data and no force flags, under the given
        /// node. stErrorMsg carries the inner writer's message on failure.
        /// </summary>
        protected bool AddAddressInfo( IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int nVarId, out string stErrorMsg )
        {
            IAddressInfoWriter aiw = AddressInfoWriterCollection.GetAddressInfoWriter( addrInfo );
            if( aiw != null )
            {
                return aiw.WriteAddressInfo( tagList, bByteSupport, addrInfo, nVarId, null, null, out stErrorMsg );
            }
            // Reached when the lookup returned null, which happens both for a null argument and
            // for a type with no registered writer.
            if( addrInfo == null )
            {
                stErrorMsg = "AddressInfo is null";
            }
            else
            {
                stErrorMsg = "Unknown type of addressInfo '" + addrInfo.GetType().FullName;
            }
            return false;
        }

        /// <summary>
        /// Null means there are no inner addresses; composite writers override this so IsSupported
        /// recurses into their base.
        /// </summary>
        protected virtual IAddressInfo[] GetReferencedAddressInfos( IAddressInfo addrInfoOuter )
        {
            return null;
        }
    }

    /// <summary>
    /// Writes a flat area and offset address. A BitOffset of 255 selects whole-data handling; any
    /// other value selects a single-bit write.
    /// </summary>
    internal class AbsoluteAddressInfoWriter : AddressInfoWriterBase, IAddressInfoWriter
    {
        /// <summary>
        /// Read path: writes area, offset, byte size and variable id, and nVarId must have a value
        /// or Nullable.Value throws. Write path with BitOffset 255: writes the data length as
        /// ushort, then the data, padded with zeros. Write path with another bit offset: writes the
        /// offset already advanced by whole units, then the bit within the unit, the 0 or 1 value
        /// and two zero bytes.
        /// </summary>
        public bool WriteAddressInfo( IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int? nVarId, byte[] rawDataToWrite, ushort? usForceFlags, out string stErrorMsg )
        {
            IAbsoluteAddressInfo absAddrInfo = (IAbsoluteAddressInfo)addrInfo;
            // Only used by the read branch.
            int nByteSize = MonH.GetByteSize( absAddrInfo, bByteSupport );
            // Only a bit write uses the Write tag; a whole-data write with BitOffset 255 still
            // goes out under the Read tag.
            MonitoringTags tagCode = rawDataToWrite != null && absAddrInfo.BitOffset != 255 ? MonitoringTags.Write : MonitoringTags.Read;
            // Alignment depends on whether force flags are written. Align40 is used only when both
            // data and force flags are given.
            IDataNodeWriter parameterNode = tagList.AddDataTag( (int)tagCode, rawDataToWrite != null && usForceFlags.HasValue ? ContentAlignment.Align40 : ContentAlignment.Align42 );

            // Force flags, when present, come before the area, so the reader can tell the layout
            // from the tag alignment chosen above.
            if( usForceFlags != null )
            {
                //only in force-address info
                //force flags
                parameterNode.Write( usForceFlags.Value );
            }

            //area
            parameterNode.Write( (short)absAddrInfo.Area );
            //offset
            parameterNode.Write( rawDataToWrite != null && absAddrInfo.BitOffset != 255 ? absAddrInfo.Offset + absAddrInfo.BitOffset / ( bByteSupport ? 8 : 16 ) : absAddrInfo.Offset );

            //byte count or variable id
            if( rawDataToWrite != null && absAddrInfo.BitOffset == 255 )
            {
                // Whole-data write: a length prefix, then the raw bytes, then fill bytes to the
                // node's alignment.
                parameterNode.Write( (ushort)rawDataToWrite.Length );
                parameterNode.Write( rawDataToWrite );

                parameterNode.AlignWithFillByte( 0 );
            }
            else if( rawDataToWrite != null && absAddrInfo.BitOffset != 255 )
            {
                // Example with bByteSupport true, Offset 10 and BitOffset 19: the unit is 8 bits,
                // 19 / 8 = 2 and 19 % 8 = 3, so the offset written earlier is 12 and bit 3 is
                // written here. With 16-bit units the same input gives offset 11 and bit 3.
                int offset = absAddrInfo.Offset;
                int bitOffset = absAddrInfo.BitOffset;
                int n = bByteSupport ? 8 : 16;
                offset += bitOffset / n;
                bitOffset = bitOffset % n;

                // Any nonzero first byte counts as 1; rawDataToWrite must have at least one
                // element.
                byte dataToWrite = (byte)( rawDataToWrite[0] == 0 ? 0 : 1 );

                parameterNode.Write( (byte)bitOffset );
                parameterNode.Write( dataToWrite );
                // Pads the bit entry to a fixed width of four bytes.
                parameterNode.Write( (ushort)0 );
            }
            else
            {
                //bytesize
                parameterNode.Write( (short)nByteSize );
                //variable ID
                parameterNode.Write( (short)nVarId.Value );
            }
            stErrorMsg = "";
            return true;
        }

        public bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public override bool CanForce { get { return true; } }

        /// <summary>
        /// Returns Size for BitOffset 255. Otherwise a bit write always sends one unit: 1 byte with
        /// byte support, else 2.
        /// </summary>
        public override int GetNecessaryWriteSize( bool bByteSupport, IAddressInfo addrInfo )
        {
            IAbsoluteAddressInfo absAdrInfo = (IAbsoluteAddressInfo)addrInfo;
            if( absAdrInfo.BitOffset == 255 )
            {
                return addrInfo.Size;
            }

            //always write a complete byte or word (data type doesn't matter)
            return bByteSupport ? 1 : 2;
        }
    }

    /// <summary>
    /// Writes a property reached through an instance address and getter/setter virtual table
    /// offsets, wrapped in an ExtendedPouInstance complex tag.
    /// </summary>
    internal class ExtendedPropertyAddressInfoWriter : AddressInfoWriterBase, IAddressInfoWriter
    {
        public bool WriteAddressInfo( IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int? nVarId, byte[] rawDataToWrite, ushort? usForceFlags, out string stErrorMsg )
        {
            IPropertyAddressInfoExtended propAddrInfo = (IPropertyAddressInfoExtended)addrInfo;
            // A getter is required for any access, including writes.
            if( propAddrInfo.VFTableOffsetGet < 0 )
            {
                stErrorMsg = Strings.Err_ReadPropNoGet;
                return false;
            }
            // A setter is only checked when data is being written.
            if( rawDataToWrite != null && propAddrInfo.VFTableOffsetSet < 0 )
            {
                stErrorMsg = Strings.Err_WritePropNoSet;
                return false;
            }
            // Substitutes the fixed id 4711 when the caller gave none, so the nested instance read
            // always has an id.
            int newVarId = nVarId == null ? 4711 : nVarId.Value;
            IComplexNodeWriter complexParameterNode = tagList.AddComplexTag( (int)MonitoringTags.ExtendedPouInstance );

            // The instance address must come first inside the complex node, before the
            // ExtendedProperty data node.
            if( false == AddAddressInfo( complexParameterNode, bByteSupport, propAddrInfo.InfoInstance, newVarId, out stErrorMsg ) )
            {
                return false;
            }
            IDataNodeWriter parameterNode = complexParameterNode.AddDataTag( (int)MonitoringTags.ExtendedProperty, ContentAlignment.Align40 );

            //force flags
            parameterNode.Write( usForceFlags == null ? (ushort)0 : usForceFlags.Value );
            //Iface-flag
            if( propAddrInfo.InterfaceCall )
            {
                parameterNode.Write( (short)1 );
            }
            else
            {
                parameterNode.Write( (short)0 );
            }
            //size
            parameterNode.Write( (short)( (IAddressInfo)propAddrInfo ).Size );
            //res
            parameterNode.Write( (ushort)0 );
            //VFTab Getter Offset
            parameterNode.Write( propAddrInfo.VFTableOffsetGet );
            //VFTab Setter Offset
            parameterNode.Write( propAddrInfo.VFTableOffsetSet );

            // Unlike the flat property writer, no variable id is written on reads here.
            if( rawDataToWrite != null )
            {
                parameterNode.Write( rawDataToWrite );
                parameterNode.AlignWithFillByte( 0 );
            }
            stErrorMsg = "";
            return true;
        }

        public bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public override bool CanForce { get { return true; } }
    }

    /// <summary>
    /// Writes a property as one flat data tag: instance and property areas, the instance offset,
    /// getter and setter offsets, then the size.
    /// </summary>
    internal class PropertyAddressInfoWriter : AddressInfoWriterBase, IAddressInfoWriter
    {
        public bool WriteAddressInfo( IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int? nVarId, byte[] rawDataToWrite, ushort? usForceFlags, out string stErrorMsg )
        {
            IPropertyAddressInfo propAddrInfo = (IPropertyAddressInfo)addrInfo;
            // A negative getter offset rejects both reads and writes.
            if( propAddrInfo.OffsetGet < 0 )
            {
                stErrorMsg = Strings.Err_ReadPropNoGet;
                return false;
            }
            if( rawDataToWrite != null && propAddrInfo.OffsetSet < 0 )
            {
                stErrorMsg = Strings.Err_WritePropNoSet;
                return false;
            }
            // The force flags slot is always present; it is zero when no flags were given.
            IDataNodeWriter parameterNode = tagList.AddDataTag( (int)MonitoringTags.PropOffsetAddr, ContentAlignment.Align40 );

            //force flags
            parameterNode.Write( usForceFlags == null ? (ushort)0 : usForceFlags.Value );
            //area instance
            parameterNode.Write( (short)propAddrInfo.AreaInstance );
            //area property
            parameterNode.Write( (short)propAddrInfo.AreaProperty );
            //res
            parameterNode.Write( (ushort)0 );
            //Instance offset
            parameterNode.Write( propAddrInfo.OffsetInstance );
            //Get-Offset
            parameterNode.Write( propAddrInfo.OffsetGet );
            //Set-Offset
            parameterNode.Write( propAddrInfo.OffsetSet );
            //Size
            parameterNode.Write( (short)( (IAddressInfo)propAddrInfo ).Size );

            // When writing, the data takes the place of the variable id.
            if( rawDataToWrite != null )
            {
                parameterNode.Write( rawDataToWrite );
                parameterNode.AlignWithFillByte( 0 );
            }
            else
            {
                // Read path; nVarId must have a value here.
                parameterNode.Write( (short)nVarId.Value );
            }
            stErrorMsg = "";
            return true;
        }

        public bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public override bool CanForce { get { return true; } }
    }

    /// <summary>
    /// Writes a component access as a CrossReference complex tag: the base address first, then a
    /// Component node holding the component offset.
    /// </summary>
    internal class CompoAddressInfoWriter : AddressInfoWriterBase, IAddressInfoWriter
    {
        public bool WriteAddressInfo( IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int? nVarId, byte[] rawDataToWrite, ushort? usForceFlags, out string stErrorMsg )
        {
            ICompoAddressInfo compoAddrInfo = (ICompoAddressInfo)addrInfo;
            IComplexNodeWriter complexParameterNode = tagList.AddComplexTag( (int)MonitoringTags.CrossReference );

            // Fixed id for the nested base read when none was given.
            int newVarId = nVarId == null ? 4711 : nVarId.Value;
            if( false == AddAddressInfo( complexParameterNode, bByteSupport, compoAddrInfo.Base, newVarId, out stErrorMsg ) )
            {
                return false;
            }

            IDataNodeWriter parameterNode = complexParameterNode.AddDataTag( (int)MonitoringTags.Component, ContentAlignment.Align40 );

            //Outer component offset
            parameterNode.Write( compoAddrInfo.Offset );

            // Data to write follows the component offset inside the same node.
            if( rawDataToWrite != null )
            {
                parameterNode.Write( rawDataToWrite );
                parameterNode.AlignWithFillByte( 0 );
            }
            stErrorMsg = "";
            return true;
        }

        public bool CanWrite
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Delegates to the base address's writer, so the required size is the base's, not the
        /// component's own Size. This assumes the base has a registered writer, as IsSupported
        /// checks.
        /// </summary>
        public override int GetNecessaryWriteSize( bool bByteSupport, IAddressInfo adrinfo )
        {
            ICompoAddressInfo compoAdrInfo = (ICompoAddressInfo)adrinfo;
            IAddressInfoWriter writer = AddressInfoWriterCollection.GetAddressInfoWriter( compoAdrInfo.Base );
            return writer.GetNecessaryWriteSize( bByteSupport, compoAdrInfo.Base );
        }

        /// <summary>
        /// Lets IsSupported recurse into the base address.
        /// </summary>
        protected override IAddressInfo[] GetReferencedAddressInfos( IAddressInfo addrInfoOuter )
        {
            return new IAddressInfo[] { ( (ICompoAddressInfo)addrInfoOuter ).Base };
        }
    }

    /// <summary>
    /// Writes bit access on top of a base address.
    /// </summary>
    internal class BitAddressInfoWriter : AddressInfoWriterBase, IAddressInfoWriter
    {
        /// <summary>
        /// A read writes only the base address, directly into tagList, with no bit information. A
        /// write wraps the base and a Bitoffset node in a BitAccess complex tag.
        /// </summary>
        public bool WriteAddressInfo( IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int? nVarId, byte[] rawDataToWrite, ushort? usForceFlags, out string stErrorMsg )
        {
            IBitAddressInfo bitAddrInfo = (IBitAddressInfo)addrInfo;
            IComplexNodeWriter complexParameterNode = null;
            IComplexNodeWriter currentNode = tagList;

            int newVarId = nVarId == null ? 4711 : nVarId.Value;

            //if bit is to be written, we need an extra (complex) node which contains both the bit access
            //and the inner access to the variable
            if( rawDataToWrite != null )
            {
                complexParameterNode = tagList.AddComplexTag( (int)MonitoringTags.BitAccess );
                currentNode = complexParameterNode;
            }

            // currentNode is either tagList (read) or the BitAccess node (write), so the base ends
            // up in the right place.
            if( false == AddAddressInfo( currentNode, bByteSupport, bitAddrInfo.Base, newVarId, out stErrorMsg ) )
            {
                return false;
            }

            if( rawDataToWrite != null )
            {
                // Only added for writes, after the base address inside the BitAccess node.
                IDataNodeWriter parameterNode = complexParameterNode.AddDataTag( (int)MonitoringTags.Bitoffset, ContentAlignment.Align40 );

                parameterNode.Write( (short)bitAddrInfo.BitOffset );
                parameterNode.Write( rawDataToWrite );
                parameterNode.AlignWithFillByte( 0 );
            }
            stErrorMsg = "";
            return true;
        }

        public bool CanWrite
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Lets IsSupported recurse into the base address.
        /// </summary>
        protected override IAddressInfo[] GetReferencedAddressInfos( IAddressInfo addrInfoOuter )
        {
            return new IAddressInfo[] { ( (IBitAddressInfo)addrInfoOuter ).Base };
        }
    }

    /// <summary>
    /// Writes a pointer dereference as a Dereference complex tag: the pointer's base address, then
    /// the offset applied after dereferencing.
    /// </summary>
    internal class DeRefAddressInfoWriter : AddressInfoWriterBase, IAddressInfoWriter
    {
        public bool WriteAddressInfo( IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int? nVarId, byte[] rawDataToWrite, ushort? usForceFlags, out string stErrorMsg )
        {
            IDeRefAccessInfo2 drfAddrInfo = (IDeRefAccessInfo2)addrInfo;
            IComplexNodeWriter complexParameterNode = tagList.AddComplexTag( (int)MonitoringTags.Dereference );

            // Fixed id for the nested base read when none was given.
            int newVarId = nVarId == null ? 4711 : nVarId.Value;
            if( false == AddAddressInfo( complexParameterNode, bByteSupport, drfAddrInfo.Base, newVarId, out stErrorMsg ) )
            {
                return false;
            }

            //offset
            IDataNodeWriter parameterNode = complexParameterNode.AddDataTag( (int)MonitoringTags.Dereferoffset, ContentAlignment.Align40 );
            parameterNode.Write( drfAddrInfo.Offset );
            // Data to write follows the offset in the same node.
            if( rawDataToWrite != null )
            {
                parameterNode.Write( rawDataToWrite );
                parameterNode.AlignWithFillByte( 0 );
            }
            stErrorMsg = "";
            return true;
        }

        public bool CanWrite
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Uses the base address's writer for the size. The `as` cast yields null for a foreign
        /// type, and the next line then dereferences it.
        /// </summary>
        public override int GetNecessaryWriteSize( bool bByteSupport, IAddressInfo adrinfo )
        {
            IDeRefAccessInfo2 drfAdrInfo = adrinfo as IDeRefAccessInfo2;
            IAddressInfoWriter writer = AddressInfoWriterCollection.GetAddressInfoWriter( drfAdrInfo.Base );
            return writer.GetNecessaryWriteSize( bByteSupport, drfAdrInfo.Base );
        }

        /// <summary>
        /// Lets IsSupported recurse into the pointer's base address.
        /// </summary>
        protected override IAddressInfo[] GetReferencedAddressInfos( IAddressInfo addrInfoOuter )
        {
            return new IAddressInfo[] { ( (IDeRefAccessInfo2)addrInfoOuter ).Base };
        }
    }

    /// <summary>
    /// Writes a stack-based address as one flat data tag.
    /// </summary>
    internal class StackRelativeAddressInfoWriter : AddressInfoWriterBase, IAddressInfoWriter
    {
        public bool WriteAddressInfo( IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int? nVarId, byte[] rawDataToWrite, ushort? usForceFlags, out string stErrorMsg )
        {
            IStackRelativeAddressInfo srAddrInfo = (IStackRelativeAddressInfo)addrInfo;
            IDataNodeWriter parameterNode = null;
            IStackRelativeAddressInfo2 srAddrInfo2 = srAddrInfo as IStackRelativeAddressInfo2;
            // Picks the StackRelativeAddress tag only for the extended interface with
            // StackRelative set; every other object uses Stackaddress.
            if( null != srAddrInfo2 && srAddrInfo2.StackRelative )
            {
                parameterNode = tagList.AddDataTag( (int)MonitoringTags.StackRelativeAddress, ContentAlignment.Align40 );
            }
            else
            {
                parameterNode = tagList.AddDataTag( (int)MonitoringTags.Stackaddress, ContentAlignment.Align40 );
            }

            //area
            parameterNode.Write( (short)srAddrInfo.AreaCode );
            // size
            parameterNode.Write( (short)srAddrInfo.Size );
            //AreaOffsetCode
            parameterNode.Write( srAddrInfo.OffsetCode );
            //AreaSizeCode
            parameterNode.Write( srAddrInfo.SizeCode );
            //offset
            parameterNode.Write( srAddrInfo.Offset );

            //byte count or variable id
            if( rawDataToWrite != null )
            {
                // The data replaces the variable id and trailing offset, padded with zeros.
                parameterNode.Write( rawDataToWrite );

                parameterNode.AlignWithFillByte( 0 );
            }
            else
            {
                //variable Id
                parameterNode.Write( (short)nVarId.Value );
                //area byte offset
                parameterNode.Write( (short)0 );
            }
            stErrorMsg = "";
            return true;
        }

        public bool CanWrite
        {
            get
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Writes an indexed array element: the base address, the element size, and then a range and an
    /// index address for each dimension.
    /// </summary>
    internal class ArrayAccessAddressInfoWriter : AddressInfoWriterBase, IAddressInfoWriter
    {
        public bool WriteAddressInfo( IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int? nVarId, byte[] rawDataToWrite, ushort? usForceFlags, out string stErrorMsg )
        {
            IArrayAccessAddressInfo2 arrAdrInfo = (IArrayAccessAddressInfo2)addrInfo;
            // Each dimension needs exactly one index; a mismatch is rejected before anything is
            // appended.
            if( arrAdrInfo.Bounds.Length != arrAdrInfo.Indexes.Length )
            {
                stErrorMsg = "Invalid ArrayAccessAddressInfo: number of dimensions";
                return false;
            }

            int numDims = arrAdrInfo.Bounds.Length;
            IComplexNodeWriter complexParameterNode = tagList.AddComplexTag( (int)MonitoringTags.IndexOffsetAddress );
            int newVarId = nVarId == null ? 4711 : nVarId.Value;

            // The base address comes first inside the IndexOffsetAddress complex node.
            if( false == AddAddressInfo( complexParameterNode, bByteSupport, arrAdrInfo.Base, newVarId, out stErrorMsg ) )
            {
                return false;
            }

            //add base-element size to parameter node
            IDataNodeWriter baseSizeParameterNode = complexParameterNode.AddDataTag( (int)MonitoringTags.ElementSizeIndex, ContentAlignment.Align42 );
            // Dimension count and element size share one node; data to write is appended to it
            // too.
            baseSizeParameterNode.Write( (short)numDims );
            baseSizeParameterNode.Write( arrAdrInfo.BaseSize );

            if( rawDataToWrite != null )
            {
                baseSizeParameterNode.Write( rawDataToWrite );
                baseSizeParameterNode.AlignWithFillByte( 0 );
            }

            //write dimension info (lower/upper-bound)
            //reverse order (implying the different order of indexes)!!!
            for( int iDim = numDims - 1; iDim >= 0; iDim-- )
            {
                IDataNodeWriter rangeParameterNode = complexParameterNode.AddDataTag( (int)MonitoringTags.IndexOffsetInfoIndex, ContentAlignment.Align40 );
                rangeParameterNode.Write( (int)arrAdrInfo.Bounds[iDim].LowerBound );
                rangeParameterNode.Write( (int)arrAdrInfo.Bounds[iDim].UpperBound );

                IComplexNodeWriter indexParameterNode = complexParameterNode.AddComplexTag( (int)MonitoringTags.IndexOffsetInfoElement );
                // Each index is itself an address, such as a variable or a constant, and is
                // written as a read with the same id.
                if( false == AddAddressInfo( indexParameterNode, bByteSupport, arrAdrInfo.Indexes[iDim], newVarId, out stErrorMsg ) )
                {
                    return false;
                }
            }
            stErrorMsg = "";
            return true;
        }

        public bool CanWrite
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// A write covers one element, so the size is the element size.
        /// </summary>
        public override int GetNecessaryWriteSize( bool bByteSupport, IAddressInfo adrinfo )
        {
            IArrayAccessAddressInfo2 arrAdrInfo = (IArrayAccessAddressInfo2)adrinfo;
            return arrAdrInfo.BaseSize;
        }

        /// <summary>
        /// Array access cannot be encoded when complex monitoring is not supported.
        /// </summary>
        public override bool RequiresComplexMonitoringSupport
        {
            get
            {
                return true;
            }
        }

        protected override IAddressInfo[] GetReferencedAddressInfos( IAddressInfo addrInfoOuter )
        {
            //addresses of indexes are only valid in the code generated for the container pou
            //-> ignore, because monitoring should work properly, even if unsupported access is faked
            return null;
        }
    }

    /// <summary>
    /// Writes a computed value: an operator code followed by each operand's address, all in one
    /// CalculationAddress complex node.
    /// </summary>
    internal class OperatorAddressInfoWriter : AddressInfoWriterBase, IAddressInfoWriter
    {
        public bool WriteAddressInfo( IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int? nVarId, byte[] rawDataToWrite, ushort? usForceFlags, out string stErrorMsg )
        {
            IOperatorAddressInfo opAdrInfo = (IOperatorAddressInfo)addrInfo;

            //Operator (ushort)
            OperatorCodes opCode = OperatorMapping.GetOperatorCode( opAdrInfo.Operator );
            if( opCode == OperatorCodes.None )
            {
                stErrorMsg = string.Format( Strings.Err_UnsupportedOperator_1, opAdrInfo.Operator );
                return false;
            }

            IComplexNodeWriter complexParameterNode = tagList.AddComplexTag( (int)MonitoringTags.CalculationAddress );

            // The operator code node must come before the operands.
            IDataNodeWriter parameterNode = complexParameterNode.AddDataTag( (int)MonitoringTags.Calculation, ContentAlignment.Align42 );
            parameterNode.Write( (ushort)opCode );

            foreach( IAddressInfo operand in opAdrInfo.Operands )
            {
                // nVarId must have a value; the explicit conversion from int? throws otherwise.
                // Unlike the other writers, no fixed id is substituted here.
                if( false == AddAddressInfo( complexParameterNode, bByteSupport, operand, (int)nVarId, out stErrorMsg ) )
                {
                    return false;
                }
            }
            stErrorMsg = "";
            return true;
        }

        /// <summary>
        /// A calculated value cannot be written.
        /// </summary>
        public bool CanWrite
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Calculations cannot be encoded when complex monitoring is not supported.
        /// </summary>
        public override bool RequiresComplexMonitoringSupport
        {
            get
            {
                return true;
            }
        }

        protected override IAddressInfo[] GetReferencedAddressInfos( IAddressInfo addrInfoOuter )
        {
            //all operands are already contained in the operator => ignore
            return null;
        }
    }

    /// <summary>
    /// Writes a signed constant as a single Lorvara data node.
    /// </summary>
    internal class SignedConstantAddressInfoWriter : AddressInfoWriterBase, IAddressInfoWriter
    {
        /// <summary>
        /// Ignores raw data, the variable id and force flags. It writes the literal int 4 and then
        /// the value cast to int.
        /// </summary>
        public bool WriteAddressInfo( IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int? nVarId, byte[] rawDataToWrite, ushort? usForceFlags, out string stErrorMsg )
        {
            ISignedConstantAddressInfo lorvaraAdrInfo = (ISignedConstantAddressInfo)addrInfo;
            IDataNodeWriter parameterNode = tagList.AddDataTag( (int)MonitoringTags.Lorvara, ContentAlignment.Align40 );

            parameterNode.Write( 4 );
            parameterNode.Write( (int)lorvaraAdrInfo.Value );
            stErrorMsg = "";
            return true;
        }

        /// <summary>
        /// A constant cannot be written.
        /// </summary>
        public bool CanWrite
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Constants are only encodable when complex monitoring is supported.
        /// </summary>
        public override bool RequiresComplexMonitoringSupport
        {
            get
            {
                return true;
            }
        }

        protected override IAddressInfo[] GetReferencedAddressInfos( IAddressInfo addrInfoOuter )
        {
            return null;
        }
    }
}
