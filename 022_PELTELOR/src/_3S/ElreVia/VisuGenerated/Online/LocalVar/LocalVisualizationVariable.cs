/*
 * Keeps a visualization-local value in memory. Reads return the stored object, state is always
 * Good, and Suspend, Resume, Release and Dispose do nothing. Initialize records an instance path
 * and seeds the value with a zero or empty value of a CLR type chosen from the TypeClass, together
 * with a compiled type. WriteValue replaces the stored object and raises Changed only when the new
 * object differs under object.Equals, and reference wrappers rely on this event to learn of
 * updates.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated.Online.LocalVar
{
    [TypeGuid("{D6BC57C4-08CE-4564-A14B-9E23C2C325C8}")]
    [System.Diagnostics.DebuggerDisplay("LocalVisualizationVariable: {_value}")]
    sealed class LocalVisualizationVariable : ILocalVisualizationVariable, IVisuOnlineVariable
    {
        /// <summary>
        /// Each entry has its own case in Initialize's switch, so adding a type here also needs a
        /// matching case there to get a typed default instead of the fallback.
        /// </summary>
        internal static readonly TypeClass[] SUPPORTED_TYPES = new[]{
            TypeClass.Bool, 
            TypeClass.STRING, 
            TypeClass.WSTRING,
            TypeClass.Byte, TypeClass.USint,
            TypeClass.Word, TypeClass.UInt, 
            TypeClass.DWord, TypeClass.UDInt,
            TypeClass.LWord, TypeClass.ULInt, 
            TypeClass.SInt, TypeClass.Int, TypeClass.DInt, TypeClass.LInt,
            TypeClass.Real, TypeClass.LReal, 
            TypeClass.Time, TypeClass.Date, TypeClass.DT, TypeClass.TOD, TypeClass.LTime};
        
        /// <summary>
        /// Leaves the path, type and value null until Initialize runs.
        /// </summary>
        public LocalVisualizationVariable()
        {
        }

        internal LocalVisualizationVariable(string stInstancePath, TypeClass typeClass)
        {
            this.Initialize(stInstancePath, typeClass);
        }

        public bool IsGood(IGlobalContext globalContext)
        {
            return (this.GetState(globalContext) == VarRefState.Good);
        }

        public VarRefState GetState(IGlobalContext globalContext)
        {
            return VarRefState.Good;
        }

        public object GetValue(IGlobalContext globalContext)
        {
            return _value;
        }

        /// <summary>
        /// Converts whatever object is currently stored, so after WriteValueAsString the result
        /// depends on how Utilities.ConvertToDouble treats a string.
        /// </summary>
        public double GetValueAsDouble(IGlobalContext globalContext)
        {
            object value = GetValue(globalContext);
            return Utilities.ConvertToDouble(value);
        }

        public string GetValueAsString(IGlobalContext globalContext)
        {
            var value = this.GetValue(globalContext);
            return System.Convert.ToString(value);
        }

        public bool Resume(IGlobalContext globalContext)
        {
            // NOP
            return true;
        }

        public void Release(IGlobalContext globalContext)
        {
            // NOP
        }

        public void Suspend(IGlobalContext globalContext)
        {
            // NOP
        }

        public void WriteValue(object obj, IGlobalContext globalContext)
        {
            // Equality is object.Equals on boxed values, so a change of CLR type counts as a
            // change. For example, writing (double)0 over the initial (float)0 raises Changed even
            // though both are zero, while writing the same boxed value again raises nothing.
            bool bChanged = !object.Equals(obj, this._value);
            // The value is stored as given, without conversion to the declared type, so the stored
            // CLR type follows the last writer.
            this._value = obj;
            if (bChanged)
                RaiseChanged();
        }

        /// <summary>
        /// The double is boxed as a double whatever the declared type, so after this call GetValue
        /// returns a double even for an INT variable.
        /// </summary>
        public void WriteValueAsDouble(double obj, IGlobalContext globalContext)
        {
            WriteValue(obj, globalContext);
        }

        /// <summary>
        /// Stores the string itself, not a parsed number.
        /// </summary>
        public void WriteValueAsString(string obj, IGlobalContext globalContext)
        {
            WriteValue(obj, globalContext);
        }

        /// <summary>
        /// Hashes the stored object directly, so a null stored value makes this throw
        /// NullReferenceException, and two values with equal hashes give the same checksum.
        /// </summary>
        public long GetChecksum(IGlobalContext globalContext)
        {
            return _value.GetHashCode();
        }

        public void Dispose()
        {
            // NOP
        }

        public ICompiledType Type
        {
            get { return _type; }
        }

        public IVisualElementIEC OwningElement
        {
            get { return null; }
        }

        public string InstancePath
        {
            get { return _stInstancePath; }
        }

        /// <summary>
        /// Sets the path, the default value and the type. It can run again on the same instance to
        /// re-seed it, and it raises no Changed event.
        /// </summary>
        public void Initialize(string stInstancePath, TypeClass typeClass)
        {
            if (stInstancePath == null)
                throw new ArgumentNullException("stInstancePath");

            _stInstancePath = stInstancePath;

            switch (typeClass)
            {
                case TypeClass.Bool:
                    _value = false;
                    _type = TypeUtilities.BoolType;
                    break;
                case TypeClass.STRING:
                    _value = String.Empty;
                    _type = TypeUtilities.StringType;
                    break;
                case TypeClass.WSTRING:
                    _value = String.Empty;
                    _type = TypeUtilities.WStringType;
                    break;
                // BYTE and USINT share a byte default and the USINT compiled type, so Type never
                // reports BYTE. WORD, DWORD and LWORD are folded into their unsigned integer types
                // in the same way below.
                case TypeClass.Byte:
                case TypeClass.USint:
                    _value = (byte)0;
                    _type = TypeUtilities.USintType;
                    break;
                case TypeClass.Word:
                case TypeClass.UInt:
                    _value = (UInt16)0;
                    _type = TypeUtilities.UIntType;
                    break;
                    
                case TypeClass.DWord:
                case TypeClass.UDInt:
                    _value = (UInt32)0;
                    _type = TypeUtilities.UDIntType;
                    break;

                case TypeClass.LWord:
                case TypeClass.ULInt:
                    _value = (UInt64)0;
                    _type = TypeUtilities.ULIntType;
                    break;

                case TypeClass.SInt:
                    _value = (SByte)0;
                    _type = TypeUtilities.SintType;
                    break;

                case TypeClass.Int:
                    _value = (Int16)0;
                    _type = TypeUtilities.IntType;
                    break;

                case TypeClass.DInt:
                    _value = (Int32)0;
                    _type = TypeUtilities.DIntType;
                    break;

                case TypeClass.LInt:
                    _value = (Int64)0;
                    _type = TypeUtilities.LIntType;
                    break;

                case TypeClass.Real:
                    _value = (float)0;
                    _type = TypeUtilities.RealType;
                    break;

                case TypeClass.LReal:
                    _value = (double)0;
                    _type = TypeUtilities.LRealType;
                    break;

                // All four time and date classes start as UInt32 zero and report the TOD compiled
                // type whatever class was requested. For example, TypeClass.Time gives Type equal
                // to TypeUtilities.TimeOfDayType, not TimeType.
                case TypeClass.Time:
                case TypeClass.Date:
                case TypeClass.TOD:
                case TypeClass.DT:
                    _value = UInt32.MinValue;
                    _type = TypeUtilities.TimeOfDayType;
                    break;

                case TypeClass.LTime:
                    _value = UInt64.MinValue;
                    _type = TypeUtilities.LTimeType;
                    break;

                // Unlisted classes get a fresh plain object and a null type. That object equals
                // only itself, so the first write of any other value raises Changed.
                default:
                    _value = new object();
                    _type = null;
                    break;
            }
        }

        /// <summary>
        /// Raised synchronously on the writing thread, with EventArgs.Empty as the argument.
        /// </summary>
        void RaiseChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        public event EventHandler Changed;

        object _value;
        ICompiledType _type;
        string _stInstancePath;
    }
}
