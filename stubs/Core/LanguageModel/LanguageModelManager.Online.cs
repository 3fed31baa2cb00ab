// Part of the stand-in for the platform: what the online manager asks of the compiler. The stand-in's
// code generation lays an application out in a compile context (CompileContext: variables at addresses of
// a data area, the POUs listed in a code area, no machine code), from which it gives download infos,
// download ids and variable references; it converts the values of elementary types to and from the bytes
// of a device.
using System;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        /// <summary>The compile context of each application's last code generation.</summary>
        private readonly System.Collections.Generic.Dictionary<Guid, CompileContext> _compileContexts = new System.Collections.Generic.Dictionary<Guid, CompileContext>();
        /// <summary>The compile context of each application's last download (its reference context).</summary>
        private readonly System.Collections.Generic.Dictionary<Guid, CompileContext> _referenceContexts = new System.Collections.Generic.Dictionary<Guid, CompileContext>();
        private bool _bGeneratingCode;

        /// <summary>The variable of the instance path in the application whose name comes before it in the path
        /// ("Device.Application.PLC_PRG.x"), or in the only application generated where the path names none.</summary>
        public IVarRef GetVarReference(string stInstancePath)
        {
            if (string.IsNullOrEmpty(stInstancePath))
                return null;
            string[] parts = stInstancePath.Split('.');
            foreach (CompileContext context in _compileContexts.Values)
            {
                for (int i = 1; i < parts.Length; i++)
                {
                    if (string.Equals(parts[i - 1].Trim(), context.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        CompileContext.DataSlot slot = context.FindSlot(string.Join(".", parts, i, parts.Length - i));
                        if (slot != null)
                            return new VarRef(context.ApplicationGuid, slot);
                    }
                }
            }
            return _compileContexts.Count == 1 ? GetVarReference(System.Linq.Enumerable.First(_compileContexts.Keys), stInstancePath) : null;
        }

        /// <summary>The variable of the expression (an instance path, after the device and application names
        /// where it has them) in the layout of the application's last code generation; null where it names
        /// none or no code was generated.</summary>
        public IVarRef GetVarReference(Guid applicationGuid, string stInstancePath)
        {
            CompileContext context;
            if (string.IsNullOrEmpty(stInstancePath) || !_compileContexts.TryGetValue(applicationGuid, out context))
                return null;
            string[] parts = stInstancePath.Trim().Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                CompileContext.DataSlot slot = context.FindSlot(string.Join(".", parts, i, parts.Length - i));
                if (slot != null)
                    return new VarRef(applicationGuid, slot);
            }
            return null;
        }

        /// <summary>Compiles the application (the build's checks and messages) and, without errors, lays it
        /// out in a new compile context.</summary>
        public bool GenerateCode(Guid applicationGuid, bool bOnlineChange, bool bDownloadOnly)
        {
            _bGeneratingCode = true;
            try
            {
                return Compile(applicationGuid) && _compileContexts.ContainsKey(applicationGuid);
            }
            finally
            {
                _bGeneratingCode = false;
            }
        }

        /// <summary>The code and data ids of the last code generation's download info.</summary>
        public void GetDownloadIds(Guid applicationGuid, ref Guid guidData, ref Guid guidCode)
        {
            IDownloadInfo info = GetDownloadInfo(applicationGuid, false, false);
            if (info == null)
                return;
            guidData = info.DataId;
            guidCode = info.CodeId;
        }

        public IDownloadInfo GetDownloadInfo(Guid applicationGuid, bool bOnlineChange, bool bDownloadOnly)
        {
            CompileContext context;
            return _compileContexts.TryGetValue(applicationGuid, out context) ? new DownloadInfo(context, bOnlineChange) : null;
        }

        public bool IsUpToDate(Guid applicationGuid, out bool bChanged)
        {
            CompileContext context;
            if (_compileContexts.TryGetValue(applicationGuid, out context))
                return context.IsUpToDate(out bChanged);
            bChanged = true;
            return false;
        }

        /// <summary>The code generated last is now on the device: its context becomes the reference context.</summary>
        public void UpdateDownloadContext(Guid applicationGuid)
        {
            CompileContext context;
            if (_compileContexts.TryGetValue(applicationGuid, out context))
                _referenceContexts[applicationGuid] = context;
        }

        public void UpdateDownloadContext(Guid applicationGuid, bool bOnlineChange)
        {
            UpdateDownloadContext(applicationGuid);
        }

        public void UpdateDownloadContextSynchWriteContext(Guid applicationGuid)
        {
            UpdateDownloadContext(applicationGuid);
        }

        /// <summary>The boot project made offline is that of the last code generation.</summary>
        public IDownloadInfo GetOfflineBootProjectInfo(Guid applicationGuid)
        {
            return GetDownloadInfo(applicationGuid, false, false);
        }

        public IDownloadInfo GetOnlineBootProjectInfo(Guid applicationGuid)
        {
            return null;
        }

        public bool GenerateCodeForSystemApp(Guid applicationGuid, string stLibraryId)
        {
            return false;
        }

        public void CreateBootDuplicate(Guid applicationGuid)
        {
        }

        public IApplicationContent BuildApplicationContentFromUpload(byte[] content)
        {
            return BuildApplicationContentFromUpload(content, false);
        }

        public bool CanConvertRaw(byte[] raw, IType type, Guid applicationGuid, ByteOrder byteOrder)
        {
            int nSize = RawSize(type);
            return raw != null && nSize > 0 && raw.Length >= nSize;
        }

        public object ConvertRaw(byte[] raw, IType type, Guid applicationGuid, ByteOrder byteOrder)
        {
            if (!CanConvertRaw(raw, type, applicationGuid, byteOrder))
                throw new ArgumentException("The bytes are no value of the type.");
            TypeClass tc = ((ICompiledType)type).Class;
            if (tc == TypeClass.String || tc == TypeClass.WString)
            {
                string stRaw = Chars(tc, byteOrder).GetString(raw, 0, raw.Length / RawSize(type) * RawSize(type));
                int nEnd = stRaw.IndexOf('\0');
                return nEnd < 0 ? stRaw : stRaw.Substring(0, nEnd);
            }
            byte[] bytes = new byte[RawSize(type)];
            Array.Copy(raw, bytes, bytes.Length);
            if ((byteOrder == ByteOrder.BigEndian) == BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            switch (tc)
            {
                case TypeClass.Bool: return bytes[0] != 0;
                case TypeClass.Byte: case TypeClass.USInt: return bytes[0];
                case TypeClass.SInt: return (sbyte)bytes[0];
                case TypeClass.Word: case TypeClass.UInt: return BitConverter.ToUInt16(bytes, 0);
                case TypeClass.Int: return BitConverter.ToInt16(bytes, 0);
                case TypeClass.DWord: case TypeClass.UDInt: case TypeClass.Time: case TypeClass.Date: case TypeClass.TimeOfDay: case TypeClass.DateAndTime: return BitConverter.ToUInt32(bytes, 0);
                case TypeClass.DInt: return BitConverter.ToInt32(bytes, 0);
                case TypeClass.LWord: case TypeClass.ULInt: case TypeClass.LTime: return BitConverter.ToUInt64(bytes, 0);
                case TypeClass.LInt: return BitConverter.ToInt64(bytes, 0);
                case TypeClass.Real: return BitConverter.ToSingle(bytes, 0);
                default: return BitConverter.ToDouble(bytes, 0);
            }
        }

        public byte[] ConvertToRaw(object value, IType type, Guid applicationGuid, ByteOrder byteOrder)
        {
            ICompiledType compiledType = type as ICompiledType;
            if (compiledType == null || RawSize(type) <= 0)
                throw new ArgumentException("The type has no bytes of its own.");
            byte[] bytes;
            switch (compiledType.Class)
            {
                case TypeClass.String: case TypeClass.WString:
                    // A STRING(n) (WSTRING(n)) keeps at most n characters before its terminator.
                    string stValue = Convert.ToString(value);
                    int nLength = compiledType.Size(null) / RawSize(type) - 1;
                    return Chars(compiledType.Class, byteOrder).GetBytes((nLength >= 0 && stValue.Length > nLength ? stValue.Substring(0, nLength) : stValue) + "\0");
                case TypeClass.Bool: bytes = new byte[] { Convert.ToBoolean(value) ? (byte)1 : (byte)0 }; break;
                case TypeClass.Byte: case TypeClass.USInt: bytes = new byte[] { Convert.ToByte(value) }; break;
                case TypeClass.SInt: bytes = new byte[] { (byte)Convert.ToSByte(value) }; break;
                case TypeClass.Word: case TypeClass.UInt: bytes = BitConverter.GetBytes(Convert.ToUInt16(value)); break;
                case TypeClass.Int: bytes = BitConverter.GetBytes(Convert.ToInt16(value)); break;
                case TypeClass.DWord: case TypeClass.UDInt: case TypeClass.Time: case TypeClass.Date: case TypeClass.TimeOfDay: case TypeClass.DateAndTime: bytes = BitConverter.GetBytes(Convert.ToUInt32(value)); break;
                case TypeClass.DInt: bytes = BitConverter.GetBytes(Convert.ToInt32(value)); break;
                case TypeClass.LWord: case TypeClass.ULInt: case TypeClass.LTime: bytes = BitConverter.GetBytes(Convert.ToUInt64(value)); break;
                case TypeClass.LInt: bytes = BitConverter.GetBytes(Convert.ToInt64(value)); break;
                case TypeClass.Real: bytes = BitConverter.GetBytes(Convert.ToSingle(value)); break;
                default: bytes = BitConverter.GetBytes(Convert.ToDouble(value)); break;
            }
            if ((byteOrder == ByteOrder.BigEndian) == BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>A STRING's characters (one byte each) or a WSTRING's (two bytes each, in the byte order).</summary>
        private static Encoding Chars(TypeClass tc, ByteOrder byteOrder)
        {
            return tc == TypeClass.String ? Encoding.ASCII : byteOrder == ByteOrder.BigEndian ? Encoding.BigEndianUnicode : Encoding.Unicode;
        }

        /// <summary>The bytes of a value of the elementary type (TIME, TOD: its milliseconds; DATE, DT: seconds
        /// since 1970; LTIME: nanoseconds), of a string's character, 0 for other types.</summary>
        private static int RawSize(IType type)
        {
            ICompiledType compiledType = type as ICompiledType;
            if (compiledType == null)
                return 0;
            switch (compiledType.Class)
            {
                case TypeClass.Bool: case TypeClass.Byte: case TypeClass.SInt: case TypeClass.USInt: return 1;
                case TypeClass.Word: case TypeClass.Int: case TypeClass.UInt: return 2;
                case TypeClass.DWord: case TypeClass.DInt: case TypeClass.UDInt: case TypeClass.Real: case TypeClass.Time:
                case TypeClass.Date: case TypeClass.TimeOfDay: case TypeClass.DateAndTime: return 4;
                case TypeClass.LWord: case TypeClass.LInt: case TypeClass.ULInt: case TypeClass.LReal: case TypeClass.LTime: return 8;
                case TypeClass.String: return 1;
                case TypeClass.WString: return 2;
                default: return 0;
            }
        }
    }
}
