// Part of the stand-in for the platform: the compile context of an application, as the stand-in
// compiler's code generation leaves it. It is made from the application's precompile context (the
// signatures of its objects' declarations): a data area in which each variable of the programs and global
// variable lists (and, below them, of the function block instances and structures they hold) has an
// address, and a code area that holds the list of POUs (one byte a statement, so that a breakpoint
// position of a statement has its own code position); a program's (a function block's) code is that of its
// body (__MAIN, which gets a pointer to the instance; a function block's is its method). No machine code is made.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal class CompileContext : ICompileContext11
    {
        /// <summary>The content of the code made (its code area), as the device answers that of a download.</summary>
        public IApplicationContent GetApplicationContent()
        {
            System.IO.MemoryStream code = new System.IO.MemoryStream();
            foreach (CompiledPOU cpou in _compiledPOUs.OrderBy(c => c.CompiledCode.Location.Offset))
                cpou.CompiledCode.GetCode(new System.IO.BinaryWriter(code));
            return new ApplicationContent(code.ToArray());
        }

        internal const int CODE_AREA = 0;
        internal const int DATA_AREA = 1;
        /// <summary>The area of the pointers that the device fills at the download (init, exit, relocation).</summary>
        internal const int POINTER_AREA = 2;
        /// <summary>The long-term memory of the device (for the boot project), empty after the code generation.</summary>
        internal const int LONG_MEMORY_AREA = 3;
        internal const int LONG_MEMORY_START = 0x100000;
        internal const int LONG_MEMORY_SIZE = 0x10000;
        /// <summary>The area of the retain and persistent variables, whose values a warm reset keeps.</summary>
        internal const int RETAIN_AREA = 4;

        private static long s_lTimeStamp;

        private readonly PreCompileContext _precompileContext;
        private string _stFingerprint;
        private readonly Dictionary<string, DataSlot> _slots = new Dictionary<string, DataSlot>(StringComparer.OrdinalIgnoreCase);
        private readonly List<CompiledPOU> _compiledPOUs = new List<CompiledPOU>();
        private readonly Dictionary<int, Guid> _pouObjects = new Dictionary<int, Guid>();
        /// <summary>The signatures of the programs' and function blocks' bodies (__MAIN), whose code their compiled POU is.</summary>
        private readonly List<Signature> _bodies = new List<Signature>();
        private readonly PlainCodegenerator _codegenerator;
        private int _nDataSize;
        private int _nRetainSize;
        /// <summary>The area that the layout fills: the data area, the retain area for a retain variable (while _nDataSize is its size).</summary>
        private int _nArea = DATA_AREA;
        /// <summary>Where the structure whose members the layout places starts (0 outside one): a member is aligned from there.</summary>
        private int _nStructStart;
        /// <summary>The size that each instance of a function block takes (the layout of one from its start).</summary>
        private readonly Dictionary<ISignature, int> _blockSizes = new Dictionary<ISignature, int>();
        private int _nCodeSize;

        /// <summary>Where a variable of an instance path lies in the data area (the retain area).</summary>
        internal class DataSlot
        {
            internal string InstancePath;
            internal IVariable Variable;
            internal int Area = DATA_AREA;
            internal int Offset;
            internal int Size;
            /// <summary>The type of the slot: an array element's, the base type of an enumeration's or an alias's, else the variable's.</summary>
            internal IType Type;
            /// <summary>The text of the slot's initial value (its declaration's, the structure's or array's part of it, its type's).</summary>
            internal string Initial;
        }

        internal CompileContext(Guid applicationGuid)
        {
            ApplicationGuid = applicationGuid;
            _stFingerprint = Fingerprint(applicationGuid);
            _precompileContext = PreCompileContext.Build(applicationGuid);
            TimeStampContext = TimeStampPool = System.Threading.Interlocked.Increment(ref s_lTimeStamp);
            // A structure that EXTENDS another has the base's members first (133, 005, 122 find the base by its id).
            foreach (DeclaredSignature signature in _precompileContext.AllSignatures.OfType<DeclaredSignature>().Where(s => s.BaseExpression != null && s.DeclaredType is DeclaredStructType))
            {
                DeclaredSignature baseSignature = _precompileContext.DataType(signature.BaseExpression.ToString()) as DeclaredSignature;
                DeclaredStructType baseType = baseSignature?.DeclaredType as DeclaredStructType;
                for (DeclaredStructType type = baseType; type != null; type = type.Base)
                    baseType = type == signature.DeclaredType ? null : baseType;
                if (baseType != null)
                {
                    ((DeclaredStructType)signature.DeclaredType).Base = baseType;
                    signature.BaseSignatureId = baseSignature.Id;
                }
            }
            // A function block that EXTENDS another gives its base's id too (133 writes the base's variables first), where its bases don't lead back to it.
            foreach (DeclaredSignature signature in _precompileContext.AllSignatures.OfType<DeclaredSignature>().Where(s => s.BaseExpression != null && s.POUType == Operator.FUNCTION_BLOCK))
            {
                ISignature2 baseSignature = _precompileContext.DataType(signature.BaseExpression.ToString()) as ISignature2, next = baseSignature;
                for (int nDepth = 0; next != null && next != signature && nDepth < 8; nDepth++)
                    next = next.BaseExpression != null ? _precompileContext.DataType(next.BaseExpression.ToString()) as ISignature2 : null;
                if (next == null && baseSignature?.POUType == Operator.FUNCTION_BLOCK)
                    signature.BaseSignatureId = baseSignature.Id;
            }
            foreach (ISignature signature in _precompileContext.AllSignatures)
            {
                if (signature.POUType != Operator.PROGRAM && signature.POUType != Operator.VAR_GLOBAL)
                    continue;
                int nStart = _nDataSize;
                LayoutInstance(signature.OrgName, signature, 0);
                // A program's instance (which its body's __INSTANCEPOINTER points to): the data of its variables.
                if (signature.POUType == Operator.PROGRAM)
                    _slots[signature.OrgName] = new DataSlot { InstancePath = signature.OrgName, Offset = nStart, Size = _nDataSize - nStart,
                        Variable = new DeclaredVariable(signature.OrgName, new DeclaredUserdefType(new NameExpression(signature.OrgName)), null, null, null, new VarFlag[0]) };
            }
            // The variables of a global variable list (with their members, as 081's __MainTask.dwCycleCount) are reached by their own names too.
            foreach (ISignature signature in _precompileContext.AllSignatures.Where(s => s.POUType == Operator.VAR_GLOBAL))
            {
                foreach (KeyValuePair<string, DataSlot> slot in _slots.Where(p => p.Key.StartsWith(signature.OrgName + ".", StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    if (!_slots.ContainsKey(slot.Key.Substring(signature.OrgName.Length + 1)))
                        _slots[slot.Key.Substring(signature.OrgName.Length + 1)] = slot.Value;
                }
            }
            // Each compiled signature carries the CRC of its interface (its name, variables and their types) in the
            // attribute signature_crc, as the compiler gives it (the symbol configuration, part 133, reads it), apart from
            // the declaration's own attributes (the precompile context, which shares the signature, has none such).
            foreach (DeclaredSignature signature in _precompileContext.AllSignatures.OfType<DeclaredSignature>())
            {
                if (signature.HasAttribute(CompileAttributes.ATTRIBUTE_SIGNATURE_CRC))
                    continue;
                PELTELOR.ElreVia.Compression.Checksums.Crc32 crc = new PELTELOR.ElreVia.Compression.Checksums.Crc32();
                crc.Update(Encoding.UTF8.GetBytes(signature.OrgName + "(" + string.Join(";", signature.All.Select(v => v.OrgName + ":" + v.Type)) + ")"));
                signature.SignatureCrc = crc.Value.ToString();
            }
            // The compiler binds each user-defined type of a declaration (an array's element type too) to the signature it names;
            // a variable of an enumeration (an alias), or an array's element of one, is compiled as the base type, named as its type;
            // an alias of a user-defined type as the type it finally names (its signature, through an alias of an alias too),
            // under that type's name where it is a structure, as that array where it is one (as the alias's own variable is compiled, its element
            // bound: so all of them twice, the second time with each alias's variable compiled).
            foreach (IVariable variable in Enumerable.Range(0, 2).SelectMany(nPass => _precompileContext.AllSignatures.SelectMany(s => new[] { s }.Concat(_precompileContext.GetSubSignatures(s.ObjectGuid))).SelectMany(s => s.All)))
            {
                DeclaredUserdefType type = variable.Type as DeclaredUserdefType ?? (variable.Type as IArrayType)?.Base as DeclaredUserdefType;
                DeclaredSignature typeSignature = type != null ? TypeSignature(type) as DeclaredSignature : null;
                if (type != null)
                    type.SignatureId = typeSignature?.Id ?? -1;
                IType declared = typeSignature?.DeclaredType;
                DeclaredUserdefType named = type;
                for (int nDepth = 0; nDepth < 8 && (TypeSignature(declared) as DeclaredSignature)?.DeclaredType != null; nDepth++)
                    declared = (typeSignature = (DeclaredSignature)TypeSignature(named = (DeclaredUserdefType)declared)).DeclaredType;
                IExpression name = (declared is DeclaredStructType ? named : type)?.NameExpression;
                ICompiledType baseType = (declared is DeclaredEnumType ? ((DeclaredEnumType)declared).BaseType ?? new CompiledType(TypeClass.Int)
                    : (declared as ISubrangeType2)?.BaseType ?? declared) as ICompiledType;
                // A function block instance (an array's element of one) is of the size that the layout gives each instance of the block.
                int nBlockSize;
                if (typeSignature != null && _blockSizes.TryGetValue(typeSignature, out nBlockSize))
                    baseType = new DeclaredUserdefType(name) { SignatureId = typeSignature.Id, BlockSize = nBlockSize };
                ICompiledType compiled = baseType is IArrayType ? typeSignature.All[0].CompiledType : baseType != null ? new DeclaredUserdefType(name, typeSignature.Id, baseType) : null;
                if (baseType != null && variable is DeclaredVariable)
                    ((DeclaredVariable)variable).Compiled = type == variable.Type ? compiled : new DeclaredArrayType(((IArrayType)variable.Type).Dimensions, compiled);
                // A subrange declared directly (an array's element of one) is compiled as its base type, as an alias of one is.
                ISubrangeType2 subrange = variable.Type as ISubrangeType2 ?? (variable.Type as IArrayType)?.Base as ISubrangeType2;
                if (subrange != null && variable is DeclaredVariable)
                    ((DeclaredVariable)variable).Compiled = subrange == variable.Type ? (ICompiledType)subrange.BaseType : new DeclaredArrayType(((IArrayType)variable.Type).Dimensions, subrange.BaseType);
            }
            // A method (an action, a property) of a POU has the POU's signature as its parent.
            foreach (ISignature signature in _precompileContext.AllSignatures)
                foreach (DeclaredSignature sub in _precompileContext.GetSubSignatures(signature.ObjectGuid).OfType<DeclaredSignature>())
                    sub.ParentSignatureId = signature.Id;
            _codegenerator = new PlainCodegenerator();
            _codegenerator.Setup(TargetSettingsOf(applicationGuid));
            // A program's code (its body's, its actions' and methods') calls the instances of its own variables (known before the run, as the program's instance), and its own actions and methods for its instance.
            _codegenerator.InstanceSlot = (cpou, stInstance) =>
            {
                ISignature code = GetSignatureById(cpou.SignatureId), pou = code != null ? GetSignatureById(code.ParentSignatureId) : null;
                DataSlot slot;
                return pou != null && stInstance != null && _slots.TryGetValue((pou.OrgName + "." + stInstance).TrimEnd('.'), out slot) ? slot : null;
            };
            _codegenerator.StartGeneration();
            foreach (ISignature signature in _precompileContext.AllSignatures.SelectMany(s => new[] { s }.Concat(_precompileContext.GetSubSignatures(s.ObjectGuid))))
            {
                CompiledPOU cpou = _precompileContext.GetCompiledPOU(signature.ObjectGuid) as CompiledPOU;
                if (cpou == null || _pouObjects.ContainsValue(signature.ObjectGuid))
                    continue;
                // A program's (a function block's) code is that of its body (__MAIN, a function block's method),
                // called with a pointer to the instance at the start of its frame.
                if (signature.POUType == Operator.PROGRAM || signature.POUType == Operator.FUNCTION_BLOCK)
                {
                    Signature body = new Signature(DeclaredSignature.NewId(), "__MAIN", signature.POUType == Operator.PROGRAM ? Operator.PROGRAM : Operator.METHOD, 0, new Variable("__INSTANCEPOINTER", TypeClass.Pointer, 0)) { ObjectGuid = signature.ObjectGuid, ParentSignatureId = signature.Id };
                    _bodies.Add(body);
                    cpou = new CompiledPOU(body, null, cpou.Name) { BreakpointList = cpou.BreakpointList };
                }
                _codegenerator.Generate(cpou, false);
                cpou.TimeStamp = TimeStampContext;
                cpou.Checksum = signature is DeclaredSignature ? ((DeclaredSignature)signature).ModelChecksum : 0;
                cpou.Flags = CompiledPOUFlags.BodyExists;
                _compiledPOUs.Add(cpou);
                _pouObjects[cpou.SignatureId] = signature.ObjectGuid;
            }
            _codegenerator.EndGeneration();
            _nCodeSize = _codegenerator.CodeSize;
        }

        /// <summary>The target settings of the device above the application, null where there is none.</summary>
        internal static PELTELOR.ElreVia.Core.TargetSettings.ITargetSettings TargetSettingsOf(Guid applicationGuid)
        {
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                if (!objectManager.ExistsObject(project.Handle, applicationGuid))
                    continue;
                for (Guid guid = applicationGuid; guid != Guid.Empty; guid = objectManager.GetMetaObjectStub(project.Handle, guid).ParentObjectGuid)
                {
                    if (typeof(PELTELOR.ElreVia.DeviceObject.IDeviceObject).IsAssignableFrom(objectManager.GetMetaObjectStub(project.Handle, guid).ObjectType))
                        return SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(((PELTELOR.ElreVia.DeviceObject.IDeviceObject)objectManager.GetObjectToRead(project.Handle, guid).Object).DeviceIdentification);
                }
            }
            return null;
        }

        /// <summary>The language models of the objects that the application's code is made of, as text: a
        /// context is up to date while they are unchanged.</summary>
        internal static string Fingerprint(Guid applicationGuid)
        {
            StringBuilder text = new StringBuilder();
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                if (!objectManager.ExistsObject(project.Handle, applicationGuid))
                    continue;
                foreach (Guid objectGuid in objectManager.GetAllObjects(project.Handle))
                {
                    IMetaObjectStub mos = objectManager.GetMetaObjectStub(project.Handle, objectGuid);
                    if (mos == null || !typeof(ILanguageModelProvider).IsAssignableFrom(mos.ObjectType))
                        continue;
                    try
                    {
                        text.Append(((ILanguageModelProvider)objectManager.GetObjectToRead(project.Handle, objectGuid).Object).GetLanguageModel()).Append('\n');
                    }
                    catch (Exception)
                    {
                        // An object that can't give its language model adds nothing.
                    }
                }
            }
            return text.ToString();
        }

        /// <summary>Places the variables of the signature (an instance of it at the path) in the data area,
        /// each aligned to its size (at most 8); a variable of a function block or structure type is laid
        /// out member by member below its own path.</summary>
        private void LayoutInstance(string stPath, ISignature signature, int nDepth)
        {
            // A function block that EXTENDS another has the base's variables first.
            ISignature baseSignature = nDepth < 8 && (signature as ISignature2)?.BaseExpression != null ? _precompileContext.DataType(((ISignature2)signature).BaseExpression.ToString()) : null;
            if (baseSignature != null && baseSignature.POUType == Operator.FUNCTION_BLOCK)
                LayoutInstance(stPath, baseSignature, nDepth + 1);
            foreach (IVariable variable in signature.All)
            {
                if (variable.GetFlag(VarFlag.Temp) || variable.GetFlag(VarFlag.IN_OUT) || variable.GetFlag(VarFlag.IsConstant))
                    continue;
                // A retain or persistent variable (with its members) lies in the retain area.
                bool bRetain = _nArea == DATA_AREA && (variable.GetFlag(VarFlag.Retain) || variable.GetFlag(VarFlag.Persistent));
                int nStructStart = _nStructStart;
                if (bRetain)
                    SwapArea();
                _nStructStart = bRetain ? 0 : nStructStart;
                LayoutVariable(stPath + "." + variable.OrgName, variable, variable.Type, nDepth, variable.Initial?.ToString());
                _nStructStart = nStructStart;
                if (bRetain)
                    SwapArea();
                if (nDepth == 0 && variable is DeclaredVariable)
                    ((DeclaredVariable)variable).DataLocation = new DataLocation(_slots[stPath + "." + variable.OrgName].Area, _slots[stPath + "." + variable.OrgName].Offset, false);
            }
        }

        /// <summary>The layout goes on in the other area (the retain area, then the data area again).</summary>
        private void SwapArea()
        {
            _nArea = _nArea == DATA_AREA ? RETAIN_AREA : DATA_AREA;
            int nSize = _nDataSize;
            _nDataSize = _nRetainSize;
            _nRetainSize = nSize;
        }

        private void LayoutVariable(string stPath, IVariable variable, IType type, int nDepth, string stInitial)
        {
            // A subrange (INT(0..100)) is laid out as its base type.
            type = (type as ISubrangeType2)?.BaseType ?? type;
            DataSlot slot = new DataSlot { InstancePath = stPath, Variable = variable, Type = type, Initial = stInitial, Area = _nArea };
            ISignature typeSignature = nDepth < 8 ? TypeSignature(type) : null;
            // An array (of arrays) is aligned as its element.
            IType element = type;
            while (element is IArrayType)
                element = ((IArrayType)element).Base;
            int nAlign = Math.Min(8, Math.Max(1, ElementarySize((typeSignature as DeclaredSignature)?.DeclaredType as DeclaredEnumType ?? element)));
            _nDataSize = _nStructStart + (_nDataSize - _nStructStart + nAlign - 1) / nAlign * nAlign;
            slot.Offset = _nDataSize;
            _slots[stPath] = slot;
            DeclaredStructType structType = typeSignature != null ? ((DeclaredSignature)typeSignature).DeclaredType as DeclaredStructType : null;
            IArrayType arrayType = type as IArrayType;
            if (structType != null)
            {
                // A member takes its value from the structure's initialization "(x := 7)", else its declaration's; the members
                // lie as the structure's size counts them, from its start, wherever the structure lies (a union's all at its start).
                IStructureInitialization init = stInitial != null ? Parser(stInitial).ParseInitialization() as IStructureInitialization : null;
                int nStructStart = _nStructStart, nEnd = _nDataSize;
                _nStructStart = slot.Offset;
                foreach (DeclaredVariable member in structType.AllMembers)
                {
                    _nDataSize = structType.IsUnion ? slot.Offset : _nDataSize;
                    LayoutVariable(stPath + "." + member.OrgName, member, member.Type, nDepth + 1, init?.CompoInits.Where(a => string.Equals(a.LValue.ToString(), member.OrgName, StringComparison.OrdinalIgnoreCase))
                        .Select(a => a.RValue.ToString()).FirstOrDefault() ?? member.Initial?.ToString());
                    nEnd = Math.Max(nEnd, _nDataSize);
                }
                _nDataSize = nEnd;
                _nStructStart = nStructStart;
            }
            else if (typeSignature != null && typeSignature.POUType == Operator.FUNCTION_BLOCK)
            {
                // Every instance of a block has one layout, from its start, and takes the size of its type.
                int nStructStart = _nStructStart;
                _nStructStart = slot.Offset;
                LayoutInstance(stPath, typeSignature, nDepth + 1);
                _nStructStart = nStructStart;
                _blockSizes[typeSignature] = _nDataSize - slot.Offset;
            }
            else if (typeSignature != null && ((DeclaredSignature)typeSignature).DeclaredType is DeclaredEnumType)
            {
                // An enumeration's value is one of its base type (INT where it names none), its first one where none is given.
                DeclaredEnumType enumType = (DeclaredEnumType)((DeclaredSignature)typeSignature).DeclaredType;
                slot.Type = enumType.BaseType ?? new CompiledType(TypeClass.Int);
                slot.Initial = EnumValue(enumType, stInitial);
                _nDataSize += Math.Max(1, ElementarySize(enumType));
            }
            else if (typeSignature != null && ((DeclaredSignature)typeSignature).DeclaredType != null)
            {
                // An alias is laid out as its base type, with the alias's initial value where the variable gives none.
                LayoutVariable(stPath, variable, ((DeclaredSignature)typeSignature).DeclaredType, nDepth + 1, stInitial ?? typeSignature.All.FirstOrDefault()?.Initial?.ToString());
                return;
            }
            else if (arrayType != null && nDepth < 8 && (TypeSignature(arrayType.Base) != null || arrayType.Base is IArrayType || arrayType.Base is ISubrangeType2))
            {
                // An array of structures (function blocks, enumerations, aliases, arrays, subranges): each element laid out as its type,
                // with its value of the array's initialization "[a, b]"; the array starts where its first element is aligned, the others follow it.
                List<string> inits = stInitial != null ? Parser(stInitial).ParseArrayInitialization() : null;
                int i = 0, nStructStart = _nStructStart;
                foreach (string stIndex in Indexes(arrayType))
                {
                    LayoutVariable(stPath + "[" + stIndex + "]", variable, arrayType.Base, nDepth + 1, inits != null && i < inits.Count ? inits[i] : null);
                    if (i++ == 0)
                        slot.Offset = _slots[stPath + "[" + stIndex + "]"].Offset;
                    _nStructStart = _nDataSize;
                }
                _nStructStart = nStructStart;
            }
            else
                _nDataSize += Math.Max(1, ElementarySize(type));
            slot.Size = _nDataSize - slot.Offset;
        }

        /// <summary>The tasks' information that the device keeps (each _Implicit_Task_Info of the task configuration, as 146
        /// declares it): their count, then the data offsets of each one's wTaskStatus, dwCycleCount and dwIECCycleCount.</summary>
        internal byte[] TaskTable()
        {
            DataSlot[] infos = _slots.Values.Distinct().Where(s => s.Variable.Type != null && s.Variable.Type.ToString() == "_Implicit_Task_Info").ToArray();
            List<byte> table = new List<byte>(BitConverter.GetBytes(infos.Length));
            foreach (DataSlot info in infos)
                foreach (string stMember in new[] { "wTaskStatus", "dwCycleCount", "dwIECCycleCount" })
                    table.AddRange(BitConverter.GetBytes(_slots[info.InstancePath + "." + stMember].Offset));
            return table.ToArray();
        }

        /// <summary>The data area (the retain area) as a download sets it: each variable (a member of a structure or function block
        /// instance, an element of an array too) holds its initial value where that is a literal, the rest is zero.</summary>
        internal byte[] InitialData(int nArea)
        {
            byte[] data = new byte[nArea == RETAIN_AREA ? RetainSize : DataSize];
            ByteOrder byteOrder = _codegenerator.MotorolaByteOrder ? ByteOrder.BigEndian : ByteOrder.LittleEndian;
            foreach (DataSlot slot in _slots.Values.Where(s => s.Initial != null && s.Area == nArea).Distinct())
            {
                // An array of an elementary type takes the values of its initialization "[a, b]" one after another.
                IArrayType arrayType = slot.Type as IArrayType;
                IType type = arrayType != null ? arrayType.Base : slot.Type;
                List<string> values = arrayType != null ? Parser(slot.Initial).ParseArrayInitialization() ?? new List<string>() : new List<string> { slot.Initial };
                int nSize = arrayType != null ? ElementarySize(type) : slot.Size;
                for (int i = 0; i < values.Count && (i + 1) * nSize <= slot.Size; i++)
                {
                    try
                    {
                        byte[] raw = SystemInstances.LanguageModelMgr.ConvertToRaw(LiteralValue(values[i]), type, ApplicationGuid, byteOrder);
                        Array.Copy(raw, 0, data, slot.Offset + i * nSize, Math.Min(raw.Length, nSize));
                    }
                    catch (Exception)
                    {
                        // An initial value that is no literal of the slot's type (a constant's name, a structure's
                        // initialization) leaves the slot zero.
                    }
                }
            }
            return data;
        }

        private static object LiteralValue(string stLiteral)
        {
            object value = null;
            TypeClass typeClass = TypeClass.None;
            SystemInstances.LanguageModelMgr.GetConverterFromIEC().GetLiteralValue(stLiteral, ref value, ref typeClass);
            return value;
        }

        private static IecParser Parser(string stText)
        {
            return new IecParser(new IecScanner(stText, false, false, false, false));
        }

        /// <summary>The value of the enumeration's value that the text names ("Blue", "E_Color.Blue"; the first one where it
        /// is null): its initial value, else one more than the one before it (the first: 0); the text where it names none.</summary>
        private static string EnumValue(DeclaredEnumType enumType, string stValue)
        {
            try
            {
                long nValue = -1;
                for (int i = 0; i < enumType.Values.Length; i++)
                {
                    nValue = enumType.Members[i].Initial != null ? Convert.ToInt64(LiteralValue(enumType.Members[i].Initial.ToString())) : nValue + 1;
                    if (stValue == null || string.Equals(enumType.Values[i], stValue.Substring(stValue.LastIndexOf('.') + 1).Trim(), StringComparison.OrdinalIgnoreCase))
                        return nValue.ToString();
                }
            }
            catch (Exception)
            {
                // A value that is no literal: the text stays.
            }
            return stValue;
        }

        /// <summary>The indexes of the array's elements ("1,2" in two dimensions) in the order of their places (the last
        /// index counting first); none where a bound is no number.</summary>
        private static List<string> Indexes(IArrayType arrayType)
        {
            List<string> indexes = new List<string> { null };
            foreach (IArrayDimension dimension in arrayType.Dimensions)
            {
                bool bNoNumber = false;
                int nLower = dimension.LowerBorderInt(ref bNoNumber, null), nUpper = dimension.UpperBorderInt(ref bNoNumber, null);
                indexes = bNoNumber ? new List<string>() : indexes.SelectMany(s => Enumerable.Range(nLower, Math.Max(0, nUpper - nLower + 1)).Select(n => s == null ? n.ToString() : s + "," + n)).ToList();
            }
            return indexes;
        }

        /// <summary>The function block or data type (TYPE) that a user-defined type names, in the application or in a
        /// library (such as the step flags' IecSfc.SFCStepType), null for other types.</summary>
        private ISignature TypeSignature(IType type)
        {
            if (!(type is DeclaredUserdefType))
                return null;
            ISignature signature = _precompileContext.DataType(type.ToString());
            return signature != null && (signature.POUType == Operator.FUNCTION_BLOCK || IecParser.IsDataType(signature.POUType)) ? signature : null;
        }

        private static int ElementarySize(IType type)
        {
            ICompiledType compiledType = type as ICompiledType;
            if (compiledType == null)
                return 0;
            try
            {
                return compiledType.Size(null);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>The slot of the instance path (its components compared without case), null where the
        /// layout has none.</summary>
        internal DataSlot FindSlot(string stInstancePath)
        {
            DataSlot slot;
            string stPath = stInstancePath.Replace(" ", string.Empty);
            if (_slots.TryGetValue(stPath, out slot))
                return slot;
            // An element of an array of an elementary type with number bounds ("a[1,2]"): at its place in the array's slot.
            int nBracket = stPath.LastIndexOf('[');
            if (nBracket <= 0 || !stPath.EndsWith("]"))
                return null;
            DataSlot array = FindSlot(stPath.Substring(0, nBracket));
            IArrayType arrayType = array != null ? (array.Type ?? array.Variable.Type) as IArrayType : null;
            ICompiledType elementType = arrayType != null ? arrayType.Base as ICompiledType : null;
            string[] indexes = stPath.Substring(nBracket + 1, stPath.Length - nBracket - 2).Split(',');
            if (elementType == null || indexes.Length != arrayType.Dimensions.Length)
                return null;
            int nIndex = 0;
            for (int i = 0; i < indexes.Length; i++)
            {
                bool bNoNumber = false;
                int n, nLower = arrayType.Dimensions[i].LowerBorderInt(ref bNoNumber, null), nUpper = arrayType.Dimensions[i].UpperBorderInt(ref bNoNumber, null);
                if (bNoNumber || !int.TryParse(indexes[i], out n) || n < nLower || n > nUpper)
                    return null;
                nIndex = nIndex * (nUpper - nLower + 1) + n - nLower;
            }
            int nSize = ElementarySize(elementType);
            return new DataSlot { InstancePath = stPath, Variable = array.Variable, Area = array.Area, Offset = array.Offset + nIndex * nSize, Size = nSize, Type = elementType };
        }

        /// <summary>
        /// The variables of the instance (a program, or a function block instance below one) where they
        /// stand in the code of its POU: each name (an array's element with its index) in a line of the POU's
        /// body that is a variable of the instance or a global one, written where an assignment (:=) follows
        /// it, else read. Null where the path names no instance with code.
        /// </summary>
        internal IVarRef[] VarReferencesOf(string stInstance)
        {
            ISignature signature = GetSignature(stInstance);
            if (signature == null || signature.POUType != Operator.PROGRAM)
            {
                DataSlot instance = FindSlot(stInstance);
                signature = instance != null ? TypeSignature(instance.Variable.Type) : null;
            }
            // A method of a function block instance ("PLC_PRG.c.Bump"), an action of a program ("PLC_PRG.Act"): its code,
            // whose names are those of the instance.
            int nDot = stInstance.LastIndexOf('.');
            DataSlot owner = signature == null && nDot > 0 ? FindSlot(stInstance.Substring(0, nDot)) : null;
            ISignature block = owner != null ? TypeSignature(owner.Variable.Type) ?? GetSignature(owner.InstancePath) : null;
            if (block != null && (signature = GetSubSignatures(block.ObjectGuid).FirstOrDefault(m => (m.POUType == Operator.METHOD || m.POUType == Operator.ACTION) && string.Equals(m.OrgName, stInstance.Substring(nDot + 1), StringComparison.OrdinalIgnoreCase))) != null)
                stInstance = stInstance.Substring(0, nDot);
            if (signature == null)
                return null;
            List<IVarRef> varRefs = new List<IVarRef>();
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                if (!SystemInstances.ObjectMgr.ExistsObject(project.Handle, signature.ObjectGuid))
                    continue;
                System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                try
                {
                    document.LoadXml(((ILanguageModelProvider)SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, signature.ObjectGuid).Object).GetLanguageModel());
                }
                catch (Exception)
                {
                    return null;
                }
                foreach (System.Xml.XmlElement element in document.DocumentElement.ChildNodes.OfType<System.Xml.XmlElement>())
                {
                    if (element["body"] == null || System.Xml.XmlConvert.ToGuid(element.GetAttribute("id")) != signature.ObjectGuid)
                        continue;
                    string[] lines = System.Text.RegularExpressions.Regex.Split(element["body"].InnerText, @"\{p (\d+)\}");
                    // Split gives the text before the first marker, then each line's id and its text.
                    for (int i = 1; i + 1 < lines.Length; i += 2)
                    {
                        // No letters after a '#' are a name (E_Col#Red); an operator called by its word (MIN(x, 3)) is no read of a variable
                        // of that name, an instance's call with named inputs or none is (lt(IN := x), lt()).
                        foreach (System.Text.RegularExpressions.Match name in System.Text.RegularExpressions.Regex.Matches(lines[i + 1], @"(?<!#)\b[A-Za-z_]\w*(\.[A-Za-z_]\w*|\[\s*-?\d+(\s*,\s*-?\d+)*\s*\])*"))
                        {
                            DataSlot slot = FindSlot(stInstance + "." + name.Value) ?? FindSlot(name.Value);
                            if (slot == null || IecScanner.IsOperatorWord(name.Value) && System.Text.RegularExpressions.Regex.IsMatch(lines[i + 1].Substring(name.Index + name.Length), @"^\s*\((?!\s*(\)|\w+\s*(:=|=>)))"))
                                continue;
                            bool bWritten = lines[i + 1].Substring(name.Index + name.Length).TrimStart().StartsWith(":=");
                            varRefs.Add(new VarRef(ApplicationGuid, slot, new CodeSourcePosition(project.Handle, signature.ObjectGuid, long.Parse(lines[i]), (short)name.Index, (short)name.Length),
                                bWritten ? PELTELOR.ElreVia.Core.Online.VarRefFlag.IsWrittenAccess : PELTELOR.ElreVia.Core.Online.VarRefFlag.IsReadAccess));
                        }
                    }
                }
            }
            return varRefs.ToArray();
        }

        /// <summary>The name of the application object.</summary>
        internal string Name
        {
            get { return ((LanguageModelManager)SystemInstances.LanguageModelMgr).GetApplicationNameByGuid(ApplicationGuid, false); }
        }

        internal int DataSize
        {
            get { return Math.Max(_nDataSize, 1); }
        }

        internal int RetainSize
        {
            get { return Math.Max(_nRetainSize, 1); }
        }

        internal int CodeSize
        {
            get { return _nCodeSize; }
        }

        internal IEnumerable<CompiledPOU> CompiledPOUs
        {
            get { return _compiledPOUs; }
        }

        internal string FingerprintText
        {
            get { return _stFingerprint; }
        }

        /// <summary>Takes the application's language models anew once the context is in place: those made from it
        /// (the symbol configuration's, part 133) are then what a later check finds, and the context is up to date.</summary>
        internal void TakeFingerprint()
        {
            _stFingerprint = Fingerprint(ApplicationGuid);
        }

        public ICodegenerator Codegenerator
        {
            get { return _codegenerator; }
        }

        public Guid ApplicationGuid { get; private set; }

        public long TimeStampContext { get; private set; }

        public long TimeStampPool { get; private set; }

        public ISignature[] AllSignatures
        {
            get { return _precompileContext.AllSignatures; }
        }

        public ICompiledPOU GetCompiledPOU(Guid objectGuid)
        {
            return _compiledPOUs.FirstOrDefault(c => _pouObjects[c.SignatureId] == objectGuid);
        }

        /// <summary>The compiled POU of the signature (for a program that of its body).</summary>
        public ICompiledPOU GetCompiledPOUById(int nSignatureId)
        {
            return _compiledPOUs.FirstOrDefault(c => c.SignatureId == nSignatureId || (_bodies.Contains(c.Signature) && c.Signature.ParentSignatureId == nSignatureId));
        }

        public ISignature GetSignature(Guid objectGuid)
        {
            return _precompileContext.GetSignature(objectGuid);
        }

        public ISignature GetSignature(string stName)
        {
            return _precompileContext.GetSignature(stName);
        }

        public ISignature GetSignatureById(int nSignatureId)
        {
            return GetAllSignaturesFlatEx().FirstOrDefault(s => s.Id == nSignatureId) ?? _bodies.FirstOrDefault(s => s.Id == nSignatureId);
        }

        public ISignature[] GetSubSignatures(Guid objectGuid)
        {
            return _precompileContext.GetSubSignatures(objectGuid);
        }

        public ISignature[] GetAllSignaturesFlatEx()
        {
            return AllSignatures.SelectMany(s => new[] { s }.Concat(GetSubSignatures(s.ObjectGuid))).ToArray();
        }

        public IScope CreateGlobalIScope()
        {
            return new Scope(this);
        }

        public IScope CreateIScope(int nSignatureId)
        {
            return new Scope(this);
        }

        /// <summary>The names are looked up in the whole application.</summary>
        private class Scope : IScope
        {
            private readonly CompileContext _context;

            internal Scope(CompileContext context)
            {
                _context = context;
            }

            public ISignature[] FindSignature(string stName)
            {
                return _context._precompileContext.FindSignature(stName);
            }

            public ISignature this[int nSignatureId]
            {
                get { return _context.GetSignatureById(nSignatureId); }
            }

            /// <summary>As the conditional pragmas ask it of the application.</summary>
            public bool IsDefined(string stName)
            {
                foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                {
                    if (SystemInstances.ObjectMgr.ExistsObject(project.Handle, _context.ApplicationGuid))
                        return _context._precompileContext.IsDefined(stName, project.Handle, _context.ApplicationGuid);
                }
                return false;
            }
        }

        /// <summary>The instance paths below the element of the signature's instance (its members down to the
        /// elementary ones), relative to the element; null where it has none.</summary>
        public string[] SubElements(string stSignatureName, string stElement, out bool bActiveCompilerConfiguration)
        {
            bActiveCompilerConfiguration = true;
            string stPrefix = (stSignatureName + "." + stElement + ".").Replace(" ", string.Empty);
            string[] paths = _slots.Values.Where(s => s.InstancePath.StartsWith(stPrefix, StringComparison.OrdinalIgnoreCase))
                .Select(s => s.InstancePath.Substring(stPrefix.Length)).Distinct().ToArray();
            return paths.Length > 0 ? paths : null;
        }

        /// <summary>The paths of the signature's instances: a program and a global variable list are their own
        /// instance; a function block has an instance at each variable of its type.</summary>
        public string[] InstancePaths(ISignature signature, out IVariable[] variables, out ISignature[] signatures)
        {
            List<string> paths = new List<string>();
            List<IVariable> pathVariables = new List<IVariable>();
            List<ISignature> pathSignatures = new List<ISignature>();
            if (signature.POUType == Operator.PROGRAM || signature.POUType == Operator.VAR_GLOBAL)
            {
                paths.Add(signature.OrgName);
                pathVariables.Add(null);
                pathSignatures.Add(signature);
            }
            else
            {
                foreach (DataSlot slot in _slots.Values.Distinct())
                {
                    if (slot.Variable.Type is DeclaredUserdefType && string.Equals(slot.Variable.Type.ToString(), signature.OrgName, StringComparison.OrdinalIgnoreCase))
                    {
                        paths.Add(slot.InstancePath);
                        pathVariables.Add(slot.Variable);
                        pathSignatures.Add(signature);
                    }
                }
            }
            variables = pathVariables.ToArray();
            signatures = pathSignatures.ToArray();
            return paths.ToArray();
        }

        public ICompiledPOU GetPOUByCodePosition(int nArea, uint uiPosition)
        {
            if (nArea != CODE_AREA)
                return null;
            return _compiledPOUs.FirstOrDefault(c => uiPosition >= c.CompiledCode.Location.Offset && uiPosition < c.CompiledCode.Location.Offset + c.CompiledCode.CodeSize);
        }

        public IBreakpoint GetBreakpointByCodePosition(int nArea, uint uiPosition, ref ICompiledPOU pou)
        {
            return FindBreakpointByCodePosition(nArea, uiPosition, false, ref pou);
        }

        /// <summary>The breakpoint position at the code position (the nearest one before it where bNearest).</summary>
        public IBreakpoint FindBreakpointByCodePosition(int nArea, uint uiPosition, bool bNearest, ref ICompiledPOU pou)
        {
            ICompiledPOU found = GetPOUByCodePosition(nArea, uiPosition);
            if (found == null || found.BreakpointList == null)
                return null;
            pou = found;
            int nOffset = (int)uiPosition - found.CompiledCode.Location.Offset;
            IBreakpoint breakpoint = found.BreakpointList.GetByCodePosition(nOffset);
            for (int i = nOffset - 1; breakpoint == null && bNearest && i >= 0; i--)
                breakpoint = found.BreakpointList.GetByCodePosition(i);
            return breakpoint;
        }

        /// <summary>The program that the task (its CallTask__ POU) calls after the POU, else its first (that of the next cycle).</summary>
        public ICompiledPOU GetTaskSuccessor(ICompiledPOU cpou, ISignature sigTask)
        {
            ICompiledPOU task = sigTask != null ? GetCompiledPOUById(sigTask.Id) : null;
            int[] programs = task != null && task.BreakpointList != null ? task.BreakpointList.Cast<IBreakpoint>().SelectMany(bp => bp.StepInSuccessors).Select(call => call.SignatureId).ToArray() : new int[0];
            int nAt = cpou != null ? Array.FindIndex(programs, id => GetCompiledPOUById(id) == cpou) : -1;
            return programs.Length > 0 ? GetCompiledPOUById(programs[(nAt + 1) % programs.Length]) : null;
        }

        /// <summary>Up to date while the application's objects give the language models it was made from.</summary>
        public bool IsUpToDate(out bool bChanged)
        {
            bChanged = Fingerprint(ApplicationGuid) != _stFingerprint;
            return !bChanged;
        }

        public IMemoryManager GetMemoryManager(ushort usArea)
        {
            switch (usArea)
            {
                case CODE_AREA: return new MemoryManager(CodeSize);
                case DATA_AREA: return new MemoryManager(DataSize);
                case RETAIN_AREA: return new MemoryManager(RetainSize);
                case LONG_MEMORY_AREA: return new MemoryManager(LONG_MEMORY_SIZE, 0);
                default: return null;
            }
        }

        /// <summary>An area is allocated up to its end.</summary>
        private class MemoryManager : IMemoryManager
        {
            internal MemoryManager(int nSize)
            {
                Size = SizeAllocated = nSize;
            }

            internal MemoryManager(int nSize, int nSizeAllocated)
            {
                Size = nSize;
                SizeAllocated = nSizeAllocated;
            }

            public int Size { get; private set; }

            public int SizeAllocated { get; private set; }
        }

        /// <summary>The stand-in's applications use no libraries.</summary>
        public string GetLibraryNamespace(string stLibraryPath)
        {
            return string.Empty;
        }

        /// <summary>The stand-in declares no direct variables.</summary>
        public IDirectVariable FindDirectVariable(IAbsoluteAddressInfo address)
        {
            return null;
        }
    }
}
