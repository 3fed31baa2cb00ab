using System;
using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// TargetManager Helper
	/// </summary>
    internal static class TMH
    {
        /// <summary>
        /// convert an IEC literal into a raw byte array
        /// </summary>
        /// <param name="stIEC">the literal in IEC</param>
        /// <param name="tc">what type should the literal be converted to</param>
        /// <param name="gdApp">the guid of the application being converted</param>
        /// <returns>the converted value or null if conversion fails for any reason</returns>
        public static byte[]? ConvertLiteralToRaw(string? stIEC, TypeClass tc, Guid gdApp)
        {
            // The assert only fires in debug builds; a null literal reaches the converter in
            // release builds.
            Debug.Assert(!(stIEC is null));

            IType t = GetTypeFromClass(tc);

            if (t is null)
            {
                return null;
            }

            object? value = null;
            ILanguageModelManager lmm = SystemInstances.LanguageModelMgr;
            IConverterFromIEC converter = lmm.GetConverterFromIEC();
            Debug.Assert(!(converter is null));

            // The type class reported by the converter is discarded; the target type always comes
            // from tc.
            TypeClass _ = default;

            // A literal that does not parse is not an error. The raw text is kept as the value,
            // and ResolveConstant later looks it up as the name of a constant or enum constant.
            try
            {
                converter.GetLiteralValue(stIEC, ref value, ref _);
            }
            catch (FormatException)
            {
                value = stIEC;	// unresolved constant or enum constant
            }
            catch (InvalidCastException)
            {
                value = stIEC;	// unresolved constant or enum constant
            }
            catch (OverflowException)
            {
                // internal error converting literal
                // produce a <null> best effort instead of an exception
                return null;
            }

            Debug.Assert(!(value is null));

            // The result is null if the byte order is unknown or the conversion throws.
            return ConvertValueToRaw(value, t, gdApp);
        }
        /// <summary>
        /// return the guid of an application named stApplicationName (not case sensitive).
        /// </summary>
        /// <returns>Guid.Empty or the unique guid or an arbitrary guid if more than one is found (should not happen)</returns>
        public static Guid GetApplicationGuid(Guid gdDevObj, string? stApplicationName)
        {
            // Must find the guid of the application by its mame. The names are the only
            // thing that the generated C programs uses do identify these things.
            IObjectManager xO = SystemInstances.ObjectMgr;
            IProject prj = SystemInstances.Engine.Projects.PrimaryProject;
            // An unknown device or no open project gives Guid.Empty.
            if (!(prj is null) && xO.ExistsObject(prj.Handle, gdDevObj))
            {
                // The device itself is enumerated too. When names repeat, the first match in
                // traversal order wins.
                foreach (var metd1 in AllDescendants(prj.Handle, gdDevObj))
                {
                    // find application with this name
                    if (typeof(IApplicationObject).IsAssignableFrom(metd1.ObjectType)
                        && string.Compare(metd1.Name, stApplicationName, StringComparison.InvariantCultureIgnoreCase) == 0
                    )
                    {
                        return metd1.ObjectGuid;
                    }
                }
            }

            return Guid.Empty;
        }
        /// <summary>
        /// all descendants of a project object
        /// </summary>
        private static IEnumerable<IMetaObjectStub> AllDescendants(int nProjHandle, Guid gdRoot)
        {
            return new EnuDescs(nProjHandle, gdRoot);
        }
        /// <summary>
        /// IEC type for class
        /// </summary>
        public static ICompiledType GetTypeFromClass(TypeClass tc)
        {
            string? stType = string.Empty;
            // These two enum names differ from the IEC keywords. All other TypeClass names are
            // used as the IEC type name unchanged.
            switch (tc)
            {
                case TypeClass.DateAndTime:
                    stType = "DATE_AND_TIME";
                    break;
                case TypeClass.TimeOfDay:
                    stType = "TIME_OF_DAY";
                    break;
                default:
                    stType = tc.ToString();
                    break;
            }
            ILanguageModelManager lmm = SystemInstances.LanguageModelMgr;
            IScanner scan = lmm.CreateScanner(stType, false, false, false, false);
            IParser parser = lmm.CreateParser(scan);

            // The result can be null if the name does not parse as a type, and ConvertLiteralToRaw
            // checks for that.
            return parser.ParseTypeDeclaration();
        }
        /// <summary>
        /// Determines the byte order of the target to which an application will be or has
        /// been downloaded.
        /// </summary>
        /// <param name="gdApp">the application guid (may be Constants.ALL_OBJECTS_GUID)</param>
        /// <param name="lmm2">The language model manager interface</param>
        /// <returns>the desired byte order or null if unknown</returns>
        public static ByteOrder? GetTargetByteOrder(Guid gdApp, ILanguageModelManager2 lmm2)
        {
            // Resolving constant initial values means using an IPrecompileScope. These
            // must be retrieved from an (pre)compilation context associated with the
            // device on which is application is instantiated.
            ICodegenerator? cg = null;
            // An existing compile context already has a code generator. Only when it is missing is
            // a fresh one built from the device that owns the application.
            var compileContext = lmm2.GetReferenceContextIfAvailable(gdApp);
            if (compileContext is null || compileContext.Codegenerator is null)
            {
                IProject prj = SystemInstances.Engine.Projects.PrimaryProject;

                if (!(prj is null) && Exists<IApplicationObject>(prj.Handle, gdApp))
                {
                    var gdDevice = GetDeviceGuid(prj.Handle, gdApp);
                    if (gdDevice != Guid.Empty)
                    {
                        cg = CreateCodegenerator(gdDevice, false);
                    }
                }
            }
            else
            {
                cg = compileContext.Codegenerator;
            }

            if (cg is not null)
            {
                // The generator's flag maps directly: true means Motorola (big-endian) order,
                // false means Intel order.
                return cg.MotorolaByteOrder ? ByteOrder.MotorolaByteOrder : ByteOrder.IntelByteOrder;
            }

            return null;
        }
        public static ByteOrder? GetTargetByteOrder(Guid gdDevice)
        {
            // Guid.Empty yields null here instead of reaching CreateCodegenerator, which would
            // throw.
            if (gdDevice != Guid.Empty)
            {
                ICodegenerator? cg = CreateCodegenerator(gdDevice, false);
                if (cg is not null)
                {
                    return cg.MotorolaByteOrder ? ByteOrder.MotorolaByteOrder : ByteOrder.IntelByteOrder;
                }
            }
            return null;
        }
        public static ICodegenerator? CreateCodegenerator(Guid gdDevice, bool bSimulation)
        {
            // see ResourceVersion2015, PELTELOR.CdS.Resources_Base.iec
            Guid gdSimCodegen = new Guid("{C746DD9C-011F-4ab9-A555-EB14C69F50CF}");

            Debug.Assert(gdDevice != Guid.Empty);

            var prj = SystemInstances.Engine.Projects.PrimaryProject;
            // This check sits outside the try block, so an empty or unknown device reaches the
            // caller as ArgumentException instead of falling back to simulation.
            if (gdDevice == Guid.Empty || prj is null || !Exists<IDeviceObject>(prj.Handle, gdDevice))
            {
                throw new ArgumentException("CreateCodegenerator");
            }

            try
            {
                if (bSimulation)
                {
                    // Simulation always uses the fixed simulation generator, whatever the target
                    // settings say.
                    return CreateInst<ICodegenerator>(gdSimCodegen);
                }

                // project device or plc browser connection with running runtime
																var ts = GetTargetSettings(gdDevice);
                if (ts is null)
                {
                    // A device without target settings also gets the simulation generator.
                    return CreateInst<ICodegenerator>(gdSimCodegen);
                }

                // If the key is absent, the simulation generator guid is the default.
                string stCodegeneratorGuid = ts.GetStringValue("codegenerator\\codegenerator-guid", gdSimCodegen.ToString());
																var guidGenericCodegenerator = new Guid(stCodegeneratorGuid);
                var generator = CreateInst<ICodegenerator>(guidGenericCodegenerator);
                generator.Setup(ts);
                return generator;
            }
            catch
            {
                // A malformed guid string, a failed instantiation or a failed Setup all fall back
                // to the simulation generator.
                return CreateInst<ICodegenerator>(gdSimCodegen);
            }
        }
        /// <summary>
        /// the Guid  of the device associated with an application
        /// </summary>
        private static Guid GetDeviceGuid(int nProj, Guid gdObj)
        {
            var objMgrE = SystemInstances.ObjectMgr;

            // find topmost container
            IMetaObjectStub mogr = objMgrE.GetMetaObjectStub(nProj, gdObj);
            // The device is expected to be the topmost container, so the walk goes all the way to
            // the root.
            while (mogr.ParentObjectGuid != Guid.Empty)
            {
                mogr = objMgrE.GetMetaObjectStub(nProj, mogr.ParentObjectGuid);
            }

            // If the root is not a device, Guid.Empty is returned and callers create no code
            // generator.
            if (!typeof(IDeviceObject).IsAssignableFrom(mogr.ObjectType))
            {
                // should never happen
                return Guid.Empty;
            }

            return mogr.ObjectGuid;
        }
        /// <summary>
        /// whether the meta object with gd exists and is derived from T
        /// </summary>
        private static bool Exists<T>(int nProj, Guid gdObj)
        {
            var objMgr = SystemInstances.ObjectMgr;
            if (objMgr.ExistsObject(nProj, gdObj))
            {
                var mos = objMgr.GetMetaObjectStub(nProj, gdObj);
                return typeof(T).IsAssignableFrom(mos.ObjectType);
            }
            return false;
        }
        /// <summary>
        /// retrieve a certain type of object for reading. The object must exist of course and it is responsibility of the caller to release the object
        /// </summary>
        private static T GetObjToRead<T>(int nProj, Guid gdObj)
        {
            var objMgr = SystemInstances.ObjectMgr;

            return (T)objMgr.GetObjectToRead(nProj, gdObj).Object;
        }
        /// <summary>
        /// instantiate an object from its guid. The object should not have the sigleton flag.
        /// </summary>
        private static T CreateInst<T>(Guid gd)
        {
            return (T)ComponentManager.Singleton.CreateInstance(gd);
        }
        /// <summary>
        /// a value of any data type can be converted to raw with ILanguageModelManager.ConvertToRaw()
        /// </summary>
        public static byte[]? ConvertValueToRaw(object value, IType t, Guid gdApp)
        {
            // since all enum to raw conversion functions use IPrecompileScope this always is a valid approach
            ILanguageModelManager2 lmm2 = (ILanguageModelManager2)(object)SystemInstances.LanguageModelMgr;

            var byteOrder = GetTargetByteOrder(gdApp, lmm2);
            if (byteOrder is null)
            {
                return null;
            }

            try
            {
                object objc = ResolveConstant(value, t, gdApp, lmm2);
                return lmm2.ConvertToRaw(objc, t, Guid.Empty, byteOrder.Value);
            }
            catch (Exception)
            {
                // must not happen for literals; may happen for misc. expressions
            }
            return null;
        }
        /// <summary>
        /// name constant and enum constant may need resolution
        /// </summary>
        private static object ResolveConstant(object v, IType t, Guid gdApp, ILanguageModelManager2 lmm2)
        {
            // Values the converter already parsed into a non-string type need no lookup.
            if (!(v is string)) return v;

            // get name token
            IPreCompileContext pc = lmm2.GetPrecompileContext(gdApp);
            if (pc is null) return v;

            string stV = (string)v;
            IPrecompileScope pcs = pc.CreatePrecompileScope(Guid.Empty);
            if (pcs is null)
            {
                return v;
            }

            IScanner scan = lmm2.CreateScanner(stV, false, false, false, false);
            IParser2 parser = (IParser2)lmm2.CreateParser(scan);
            IExpression? expr = parser.ParseExpression();
            if (expr is null)
            {
                return v;
            }

            IExpression eNamed;
            if (expr is ICompoAccessExpression)
            {
                // For a qualified access such as an enum type followed by its member, only the
                // right-hand member name is looked up in the scope.
                eNamed = ((ICompoAccessExpression)expr).Right;
            }
            else
            {
                eNamed = expr;
            }

            // see whether it is a constant
            IVariable varOrConst;
            ISignature? sig;
            IPrecompileScope? scopeOfDeclaration;
            // Both constants and variables with an initial value qualify. Anything else, or a name
            // that is not found, leaves the string unchanged.
            if (!pcs.FindDeclaration(eNamed.ToString(), out varOrConst, out sig, out scopeOfDeclaration)
                || varOrConst is null
                || (!varOrConst.HasFlag(VarFlag.IsConstant) && !varOrConst.HasFlag(VarFlag.IsValueInited)))
            {
                return v;
            }

            // does the (constant) variable have an initial value?
            if (varOrConst.Initial is null && sig.GetFlag(SignatureFlag.IsEnum))
            {
                // get implicit value for ENUM constant without explicit value
                return GetImplicitEnumValue(sig, varOrConst);
            }
            else if (varOrConst.Initial is null)
            {
                // constants (no enums) must have initializer
                return v;
            }
            else if (!varOrConst.Initial.IsLiteral)
            {
                return v;
            }

            // resolve the initial literal
            ILiteralValue lv = varOrConst.Initial.Literal(null);

            // get the value out of the literal
            if (GetLiteralValue(lv, out object value))
            {
                return value;
            }
            return v;
        }
        private static bool GetLiteralValue(ILiteralValue litval, out object? v)
        {
            v = null;
            switch (litval.KindOf)
            {
                case KindOfLiteral.Boolean:
                    v = litval.Bool;
                    return true;
                case KindOfLiteral.DecimalLiteral:
                    v = litval.SignedLong;
                    return true;
                case KindOfLiteral.HexLiteral:
                    v = litval.UnsignedLong;
                    return true;
                case KindOfLiteral.RealLiteral:
                    v = litval.Float;
                    return true;
                case KindOfLiteral.StringLiteral:
                    v = litval.String;
                    return true;
                default:
                    break;
            }
            return false;
        }
        // cf. Microsoft C# Language Specification 14.3.3 Enumeration Constants
        private static object GetImplicitEnumValue(ISignature sig, IVariable var)
        {
            if (sig is null || var is null)
            {
                throw new ArgumentNullException("GetImplicitEnumValue");
            }
            // Only enum members without an explicit initializer have an implicit value.
            if (!sig.GetFlag(SignatureFlag.IsEnum) || var.Initial is not null)
            {
                throw new ArgumentException("GetImplicitEnumValue");
            }

            // find enum index
            var constants = sig.Constant;
            int iFound = -1;
            // The loop stops at the first match. Interface == compares references, so var must be
            // the same object held in sig.Constant.
            for (int i = 0; iFound == -1 && i != constants.Length; i++)
            {
                if (constants[i] == var)
                {
                    iFound = i;
                }
            }
            if (iFound == -1)
            {
                throw new ArgumentException("GetImplicitEnumValue");
            }

            return GetImplicitEnumValue(constants, iFound);
        }
        private static object GetImplicitEnumValue(IVariable[] constants, int idx)
        {
            Debug.Assert(!(constants is null));
            Debug.Assert(0 <= idx && idx < constants.Length);
            Debug.Assert(constants[idx].Initial is null);

            // Example: for A, B := 5, C, D the implicit values are A = 0, C = 6, D = 7. Each
            // constant is one more than its predecessor, and the first is 0 when it has no
            // initializer.
            if (idx == 0)
            {
                // The associated constant value for the first enum-constant-declaration is 0
                return 0L;
            }

            IVariable prev = constants[idx - 1];
            object v;
            if (prev.Initial is null)
            {
                // if the declaration of the constant does not have explicit calues, the constant index in the list is used
                v = GetImplicitEnumValue(constants, idx - 1);
            }
            else if (prev.Initial.IsLiteral)
            {
                // By default, the underlying type of each enumeration element is int.
                // If the constant-expression yield a value in the range of int, 
                // an explicit initializer cannot be of any other type

                // resolve literal
                ILiteralValue lv = prev.Initial.Literal(null);

                // get the value out of the literal
                if (!GetLiteralValue(lv, out v))
                {
                    throw new Exception("Invalid literal type");
                }
            }
            else
            {
                throw new Exception("Not a literal");
            }
            // Boolean, real and string predecessors fall through to the exception below.
            if (v is long)
            {
                // checked makes an increment past long.MaxValue or ulong.MaxValue throw
                // OverflowException. ConvertValueToRaw's catch-all turns that into null.
                return checked(1L + (long)v);
            }
            if (v is ulong)
            {
                return checked(1UL + (ulong)v);
            }

            throw new Exception("non-integral enum constant");
        }
        public static ITargetSettings GetTargetSettings(Guid gdDevice)
        {
            IProject prj = SystemInstances.Engine.Projects.PrimaryProject;
            Debug.Assert(!(prj is null) && gdDevice != Guid.Empty);

            // The device must exist, because the cast and DeviceIdentification are used without a
            // check.
            var dev = GetObjToRead<IDeviceObject>(prj.Handle, gdDevice);
            var lst = SystemInstances.TargetSettingsMgr.Settings;
            return lst.GetTargetSettingsById(dev.DeviceIdentification);
        }
        public static Version GetRuntimeIdentification(Guid gdDevice)
        {
            Version rti = null!;
            var ts = GetTargetSettings(gdDevice);
            if (ts is not null)
            {
                string s = ts.GetStringValue("runtime_identification\\version", "1.0.0.0");
                try
                {
                    rti = new Version(s);
                }
                catch
                {
                    rti = new Version(1, 0, 0, 0);
                }
            }
            else
            {
                rti = new Version(1, 0, 0, 0);
            }
            return rti;
        }
        /// <summary>
        /// enumerable for depth-first enumeration of meta objects
        /// </summary>
        private class EnuDescs : IEnumerable<IMetaObjectStub>
        {
            private int m_nProjHandle;
            private Guid m_gdRoot;

            public EnuDescs(int nProjHandle, Guid gdRoot)
            {
                m_nProjHandle = nProjHandle;
                m_gdRoot = gdRoot;
            }

            public IEnumerator<IMetaObjectStub> GetEnumerator()
            {
                // Depth-first traversal uses an explicit stack. Sub-objects are pushed in order,
                // so the last one is visited first.
                LStack<Guid> stack = new LStack<Guid>();
                stack.Push(m_gdRoot);
                IObjectManager xO = SystemInstances.ObjectMgr;
                while (stack.Count > 0)
                {
                    Guid gd = stack.Pop();
                    // Guids that no longer exist are skipped silently, along with their subtrees.
                    if (xO.ExistsObject(m_nProjHandle, gd))
                    {
                        var metd1 = xO.GetMetaObjectStub(m_nProjHandle, gd);
                        // Enumeration is lazy: the object manager is queried while the caller
                        // iterates, not when EnuDescs is constructed.
                        yield return metd1;
                        foreach (var gdSub in
                            metd1.SubObjectGuids
                        ) stack.Push(gdSub);
                    }
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }

    }
}
