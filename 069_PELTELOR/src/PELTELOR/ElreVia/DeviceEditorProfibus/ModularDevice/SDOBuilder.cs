/*
 * Uses reflection to turn objects whose public fields carry SubindexAttribute into a packed
 * little-endian byte block, and back again. The block starts with a UInt16 field count, then holds
 * each value in ascending subindex order. A byte takes one byte, a UInt16 two, a UInt32 four and a
 * byte array its full length. CreateSDO wraps that block in a complete-access octet-string SDO,
 * and CreateSdoData yields the same bytes straight from the fields. LoadData reads a block back
 * into an existing object whose arrays already have their final lengths.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PELTELOR.ElreVia.DeviceEditorProfibus.Data;
using PELTELOR.ElreVia.EthercatModularDevice;
using System.IO;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice
{
    // ----- Non-Public Classes ---------

    class SDOBuilder
    {
        #region SDO Creation
        /// <summary>
        /// Builds the elements first because CreateData and GetBitSize both depend on them. For a
        /// DPBusParameterSet, the 24 elements take 59 bytes; adding the 2-byte count gives 61 bytes
        /// and a BitSize of 488.
        /// </summary>
        internal static SDO CreateSDO(uint index, Object data, string name)
        {
            SDO sdo = new SDO(index, 0);
            sdo.Entries = CreateSdoElements(data);
            sdo.Data = CreateData(sdo.Entries.Values);
            sdo.IsCompleteAccess = true;
            sdo.Type = EthercatType.OCTET_STRING;
            sdo.BitSize = GetBitSize(sdo);
            sdo.Name = name;
            return sdo;
        }
        /// <summary>
        /// Returns one element per subindex with its name, value and byte offset. A field whose
        /// type is not byte, UInt16, UInt32 or an array throws, as does a null field value. When a
        /// subindex repeats, only the last field seen is kept.
        /// </summary>
        internal static SortedDictionary<int, DataObjectElement> CreateSdoElements(Object obj)
        {
            Type type = obj.GetType();
            SortedDictionary<int, DataObjectElement> subindexData = new SortedDictionary<int, DataObjectElement>();

            // Offsets start at 2 because the block begins with the UInt16 count.
            int offset = 2;
            Dictionary<int, int> sizes = new Dictionary<int, int>();
            foreach (System.Reflection.FieldInfo info in type.GetFields())
            {
                foreach (Attribute attr in info.GetCustomAttributes(true))
                {
                    SubindexAttribute si = attr as SubindexAttribute;
                    if (si != null)
                    {
                        Object value = info.GetValue(obj);
                        DataObjectElement dataObj = new DataObjectElement(si.SubIndex, info.Name, value);
                        dataObj.byteOffset = offset;
                        subindexData[(int)si.SubIndex] = dataObj;

                        EthercatType etype = GetType(value.GetType());

                        int size = 0;
                        switch (etype)
                        {
                            case EthercatType.UNSIGNED8: size = 1; break;
                            case EthercatType.UNSIGNED16: size = 2; break;
                            case EthercatType.UNSIGNED32: size = 4; break;
                            case EthercatType.OCTET_STRING:
                                {
                                    byte[] data = (byte[])value;
                                    size = data.Length;
                                } break;
                            default: throw new Exception("Unsupported dataytpe!");
                        }
                        offset += size;
                        sizes[(int)si.SubIndex] = size;
                    }

                }
            }

            // Type.GetFields returns fields in no guaranteed order, so offsets from the first pass
            // may follow field order; this pass redoes them in sorted subindex order. For
            // DPBusParameterSet, subindex 1 sits at 2, subindex 2 at 3, subindex 3 at 4, subindex
            // 4 at 6 and subindex 8 at 12.
            offset = 2;
            foreach (DataObjectElement element in subindexData.Values)
            {
                element.byteOffset = offset;
                offset += sizes[element.subIndex];
            }

            return subindexData;
        }

        /// <summary>
        /// Reverses CreateData for an existing object, overwriting each subindexed field in
        /// subindex order. BinaryReader throws at end of stream for a numeric field, while
        /// ReadBytes returns fewer bytes when the data runs short.
        /// </summary>
        internal static void LoadData(Object obj, byte[] data)
        {
            Type type = obj.GetType();
            SortedDictionary<int, System.Reflection.FieldInfo> subindexData = new SortedDictionary<int, System.Reflection.FieldInfo>();

            foreach (System.Reflection.FieldInfo info in type.GetFields())
            {
                foreach (Attribute attr in info.GetCustomAttributes(true))
                {
                    SubindexAttribute si = attr as SubindexAttribute;
                    if (si != null)
                    {
                        subindexData[(int)si.SubIndex] = info;
                    }
                }
            }
            MemoryStream s = new MemoryStream(data);
            BinaryReader reader = new BinaryReader(s);
            // Skips the count prefix, which is not checked against the number of fields.
            reader.ReadUInt16();

            foreach (System.Reflection.FieldInfo info in subindexData.Values)
            {
                EthercatType etype = GetType(info.FieldType);

                object value = null;
                switch (etype)
                {
                    case EthercatType.UNSIGNED8: value = reader.ReadByte(); break;
                    case EthercatType.UNSIGNED16: value = reader.ReadUInt16(); break;
                    case EthercatType.UNSIGNED32: value = reader.ReadUInt32(); break;
                    case EthercatType.OCTET_STRING:
                        {
                            Object oldValue = info.GetValue(obj);
                            byte[] oldData = (byte[])oldValue;
                            // The field's current array length decides how many bytes are
                            // consumed. Arrays must therefore be sized before loading, or every
                            // later field is read from the wrong offset.
                            value = reader.ReadBytes(oldData.Length);
                        } break;
                    default: throw new Exception("Unsupported dataytpe!");
                }
                info.SetValue(obj, value);
            }

        }
        /// <summary>
        /// Writes the element count followed by each value, relying on the elements arriving in
        /// subindex order as the values of a SortedDictionary do. BinaryWriter writes numbers
        /// little-endian, so a UInt16 of 0x1234 becomes 34 12.
        /// </summary>
        internal static byte[] CreateData(ICollection<DataObjectElement> elements)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((UInt16)elements.Count);
            foreach (DataObjectElement dataObj in elements)
            {
                EthercatType etype = GetType(dataObj.value.GetType());
                switch (etype)
                {
                    case EthercatType.UNSIGNED8:
                        {
                            writer.Write((byte)dataObj.value);
                        } break;
                    case EthercatType.UNSIGNED16:
                        {
                            writer.Write((UInt16)dataObj.value);
                        } break;
                    case EthercatType.UNSIGNED32:
                        {
                            writer.Write((UInt32)dataObj.value);
                        } break;
                    case EthercatType.OCTET_STRING:
                        {
                            byte[] data = (byte[])dataObj.value;
                            writer.Write(data);
                        } break;
                    default: throw new Exception("Unsupported dataytpe!");
                }
            }
            writer.Flush();
            byte[] bytes = stream.ToArray();
            return bytes;
        }
        #endregion

        /// <summary>
        /// Produces the same block as CreateData over CreateSdoElements, but reads values straight
        /// from the fields. It picks each type from the declared field type rather than the runtime
        /// value.
        /// </summary>
        internal static byte[] CreateSdoData(object obj)
        {
            SortedDictionary<int, System.Reflection.FieldInfo> subindexField = new SortedDictionary<int, System.Reflection.FieldInfo>();
            Type type = obj.GetType();
            Dictionary<int, DataObject> subindexData = new Dictionary<int, DataObject>();
            foreach (System.Reflection.FieldInfo info in type.GetFields())
            {
                foreach (Attribute attr in info.GetCustomAttributes(true))
                {
                    SubindexAttribute si = attr as SubindexAttribute;
                    if (si != null)
                    {
                        Object value = info.GetValue(obj);
                        subindexField[(int)si.SubIndex] = info;
                        DataObject dataObj = new DataObject(obj, info, si);
                        subindexData[(int)si.SubIndex] = dataObj;
                        
                    }
                }
            }
            DataObject[] dataObjs = new List<DataObject>(subindexData.Values).ToArray();
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // The count is the number of distinct subindexes, matching the number of values
            // written below.
            writer.Write((UInt16)subindexField.Count);
            foreach (KeyValuePair<int, System.Reflection.FieldInfo> kv in subindexField)
            {
                System.Reflection.FieldInfo info = kv.Value;

                object value = info.GetValue(obj);
                EthercatType etype = GetType(info.FieldType);
                switch (etype)
                {
                    case EthercatType.UNSIGNED8:
                        {
                            writer.Write((byte)value);
                        } break;
                    case EthercatType.UNSIGNED16:
                        {
                            writer.Write((UInt16)value);
                        } break;
                    case EthercatType.UNSIGNED32:
                        {
                            writer.Write((UInt32)value);
                        } break;
                    case EthercatType.OCTET_STRING:
                        {
                            byte[] data = (byte[])value;
                            writer.Write(data);
                        } break;
                    default: throw new Exception("Unsupported dataytpe!");
                }
            }

            writer.Flush();
            byte[] bytes = stream.ToArray();
            return bytes;
        }

        /// <summary>
        /// Maps any array type to OCTET_STRING, and byte, UInt16 and UInt32 to their unsigned
        /// types; every other type throws.
        /// </summary>
        private static EthercatType GetType(Type type)
        {
            if (type.IsArray) return EthercatType.OCTET_STRING;
            else if (type == typeof(byte)) return EthercatType.UNSIGNED8;
            else if (type == typeof(UInt16)) return EthercatType.UNSIGNED16;
            else if (type == typeof(UInt32)) return EthercatType.UNSIGNED32;
            else throw new Exception("Unsupported dataytpe!");
        }

        /// <summary>
        /// For an octet string the bit size is eight times the data length, e.g. 61 bytes give 488.
        /// Other types use their fixed width.
        /// </summary>
        internal static uint GetBitSize(ISDO sdo)
        {
            if (sdo.Type == EthercatType.OCTET_STRING)
            {
                byte[] data = (byte[])sdo.Data;

                return (uint)data.Length * 8;
            }
            return GetBitSize(sdo.Type);
        }

        /// <summary>
        /// Only the three unsigned widths are known; any other type throws.
        /// </summary>
        private static uint GetBitSize(EthercatType ethercatType)
        {
            switch (ethercatType)
            {
                case EthercatType.UNSIGNED8: return 8;
                case EthercatType.UNSIGNED16: return 16;
                case EthercatType.UNSIGNED32: return 32;
                default: throw new Exception("Unkomw dataytew");
            }
        }

    }
}
