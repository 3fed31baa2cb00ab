/*
 * Wraps device parameters and their nested data elements as script objects that read from the live
 * model and write through a writable copy. ScriptBaseDataElement keeps only an identifier and
 * resolves the current IDataElement through the abstract DataElement property. A
 * ScriptDeviceParameter finds it by id in its parent set, and a ScriptDataElement finds it by
 * identifier inside its parent element, so every lookup walks up the chain to the parameter set.
 * Writes take the same path: each level wraps the action so that, inside the set's writable copy,
 * it reaches the matching parameter and then the sub-element. Online reads and writes connect to
 * the device found through the owning parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ScriptEngine;

using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;


namespace PELTELOR.ElreVia.ScriptDriverDeviceObject
{
    public abstract class ScriptBaseDataElement : IEquatable<ScriptBaseDataElement>, IEquatable<IScriptDataElement>
    {
        /// <summary>
        /// Captured once at construction. Later lookups, equality and hashing use this string
        /// rather than a held IDataElement.
        /// </summary>
        private readonly string _identifier;

        /// <summary>
        /// Resolved on every access, so each read sees what the owner currently holds.
        /// </summary>
        protected internal abstract IDataElement DataElement { get; }

        /// <summary>
        /// Implementations find this element again inside the writable copy and run the action on
        /// it.
        /// </summary>
        protected internal abstract void PerformWithWriteableCopy(Action<IDataElement> action);

        public abstract Object parent { get; }

        public abstract IScriptDeviceParameter parameter { get; }

        protected ScriptBaseDataElement(IDataElement element)
        {
            _identifier = element.Identifier;
        }

        /// <summary>
        /// Flag order decides the wrapper: sub-elements take precedence, then enumeration (split on
        /// range), then range alone, and otherwise a plain value. Example: an element that has
        /// sub-elements and is also an enumeration becomes a ScriptCompoundDataElement.
        /// </summary>
        private static ScriptDataElement Create(ScriptBaseDataElement parentElement, IDataElement element)
        {
            if (element.HasSubElements)
            {
                return new ScriptCompoundDataElement(parentElement, element);
            }

            if (element.IsEnumeration)
            {
                if (element.IsRangeType)
                {
                    return new ScriptRangeEnumDataElement(parentElement, element);
                }
                else
                {
                    return new ScriptEnumDataElement(parentElement, element);
                }
            }

            if (element.IsRangeType)
            {
                return new ScriptRangeDataElement(parentElement, element);
            }

            return new ScriptValueDataElement(parentElement, element);
        }

        private ScriptDataElement Create(IDataElement iElement)
        {
            return Create(this, iElement);
        }

        public String identifier { get { return _identifier; } }

        public String visible_name { get { return DataElement.VisibleName; } }
        public String description { get { return DataElement.Description; } }
        public String unit { get { return DataElement.Unit; } }
        public Int64 bit_size { get { return DataElement.GetBitSize(); } }
        public String user_comment
        {
            get { return DataElement.UserComment; }
            set
            {
                // The model element is not changed in place; the new comment is applied through
                // the writable-copy chain.
                PerformWithWriteableCopy(element => element.UserComment = value);
            }
        }

        public bool has_sub_elements { get { return DataElement.HasSubElements; } }
        public bool is_range_type { get { return DataElement.IsRangeType; } }
        public bool is_enumeration { get { return DataElement.IsEnumeration; } }
        /// <summary>
        /// The union and watch flags exist only on extended interfaces; an element that lacks the
        /// interface reports false instead of throwing.
        /// </summary>
        public bool is_union { get { IDataElement5 element5 = DataElement as IDataElement5; return element5 != null && element5.IsUnion; } }
        public bool can_access_online { get { IDataElement2 element2 = DataElement as IDataElement2; return element2 != null && element2.CanWatch; } }

        #region IScriptCompoundDataElement

        /* Default Prop "Item"*/
        ///<summary> Direct access to named sub element at index </summary>
        public virtual IScriptDataElement this[String stIdentifier]
        {
            get
            {
                // The sub-element is looked up by identifier on the current element, and its
                // wrapper gets this object as parent.
                IDataElement subElement = DataElement[stIdentifier];
                return Create(subElement);
            }
        }

        /// <summary> Search sub element with given Identifier. </summary>
        /// <returns>
        /// true if element was found
        /// </returns>
        public bool contains(String stIdentifier)
        {
            // Only direct sub-elements are searched, by identifier string.
            return DataElement.SubElements.Contains(stIdentifier);
        }

        /// <summary> Search sub element with given Identifier. </summary>
        /// <returns>
        /// true if element was found
        /// </returns>
        public bool contains(IScriptDataElement sub_element)
        {
            // Matches on identifier alone, so an element with the same identifier counts even if
            // it belongs to another parent.
            return DataElement.SubElements.Contains(sub_element.identifier);
        }

        /// <summary> Search sub element with given Identifier. </summary>
        /// <returns>
        /// true if element was found
        /// </returns>
        public bool __contains__(String stIdentifier)
        {
            return contains(stIdentifier);
        }

        /// <summary> Search sub element equal to the given element.</summary>
        /// <returns>
        /// true if element was found
        /// </returns>
        public bool __contains__(IScriptDataElement sub_element)
        {
            return contains(sub_element);
        }
        #endregion

        #region IScriptList<IScriptDataElement>

        public bool Contains(IScriptDataElement item)
        {
            return contains(item);
        }

        public int IndexOf(IScriptDataElement item)
        {
            if (item == null)
            {
                // A null item is reported as absent rather than dereferenced.
                return -1;
            }
            // DataElement is resolved once, so the whole scan runs against one element.
            IDataElement iElement = DataElement;
            for (int i = 0; i < iElement.SubElements.Count; i++)
            {
                // Linear scan of the direct sub-elements; the first identifier match gives the
                // index.
                if (iElement.SubElements[i].Identifier == item.identifier)
                {
                    return i;
                }
            }
            return -1;
        }

        public void Insert(int index, IScriptDataElement item)
        {
            Common.READONLY.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            Common.READONLY.RemoveAt(index);
        }

        /// <summary> Direct access to element at index </summary>
        public IScriptDataElement this[int index]
        {
            get {
                IDataElement subElement = DataElement.SubElements[index];
                // Same wrapping as the string indexer, with this element as parent.
                return Create(this, subElement);
            }
            set { Common.READONLY[index] = value; }
        }

        public void Add(IScriptDataElement item)
        {
            Common.READONLY.Add(item);
        }

        public void Clear()
        {
            Common.READONLY.Clear();
        }

        public void CopyTo(IScriptDataElement[] array, int arrayIndex)
        {
            IDataElementCollection iElementCollection = DataElement.SubElements;
            // Checks room for every sub-element before writing. Example: arrayIndex 2, Count 4,
            // Length 5 gives 6 > 5, which throws.
            if (arrayIndex + iElementCollection.Count > array.Length)
            {
                throw new IndexOutOfRangeException(String.Format("arrayIndex={0} + Count={1} > array.Length={2}", arrayIndex, iElementCollection.Count, array.Length));
            }

            foreach (IDataElement iElement in iElementCollection)
            {
                array[arrayIndex] = Create(iElement);
                arrayIndex++;
            }
        }

        public int Count { get { return DataElement.SubElements.Count; } }
        /// <summary>
        /// Insert, RemoveAt, Add, Clear, Remove and the index setter all route to Common.READONLY.
        /// </summary>
        public bool IsReadOnly { get { return true; } }

        public bool Remove(IScriptDataElement item)
        {
            return Common.READONLY.Remove(item);
        }

        #endregion

        #region IEnumerable

        public IEnumerator<IScriptDataElement> GetEnumerator()
        {
            // New wrappers are built on each enumeration; OfType skips entries that are not
            // IDataElement.
            return DataElement.SubElements.OfType<IDataElement>().Select(Create).GetEnumerator();
        }

        #endregion

        #region IScriptValueDataElement
        ///<summary> Reads the value online </summary>
        ///<param name="nTimeOut">Time out value in ms</param>
        ///<returns>The online value as an IEC literal string</returns>
        public string read_online_value(int nTimeOut)
        {
            // Online access needs the IDataElement8 interface and CanWatch; this is checked before
            // anything connects.
            IDataElement8 element = DataElement as IDataElement8;
            if (element == null || !element.CanWatch)
                throw new InvalidOperationException("Online access not possible!");

            // The device is found through the owning parameter; for nested elements, parameter
            // walks up to the top-level parameter.
            IScriptObject parent = parameter.get_device_object().BaseObject;
            // Only elements of the primary project may go online, matched by project handle.
            if (SystemInstances.Engine.Projects.PrimaryProject == null || SystemInstances.Engine.Projects.PrimaryProject.Handle != parent.handle)
                throw new InvalidOperationException("Online access only in primary project!");

            IOnlineVarRef varref = null;
            IOnlineDevice3 onlineDevice = null;
            try
            {
                varref = element.CreateWatch(true);
                
                onlineDevice = (IOnlineDevice3) SystemInstances.OnlineMgr.GetOnlineDevice(parent.guid);
                // Connects with this object as the key; the finally block disconnects with the
                // same key.
                onlineDevice.SharedConnect(this);
                varref.ResumeMonitoring();
                // Monitoring is resumed only while waiting, with nTimeOut milliseconds as the
                // bound, for the watch to leave Disconnected and Error. It is suspended again
                // before the value is read.
                Common.WaitForCondition(() => varref.State != VarRefState.Disconnected && varref.State != VarRefState.Error, nTimeOut);
                varref.SuspendMonitoring();

                TypeClass tc = varref.Expression.Type.Class;
                // The raw value becomes IEC literal text according to the expression's type class.
                String stLiteral = Common.ConverterToIec.GetLiteralText(varref.Value, tc);

                return stLiteral;
            }
            finally
            {
                // Runs on both success and exception: it disconnects only if a device was obtained
                // and releases only if a watch was created.
                if (onlineDevice != null)
                    onlineDevice.SharedDisconnect(this);
                if(varref!=null)
                    varref.Release();
            }
        }

        ///<summary> Writes the given value to the data element online </summary>
        ///<param name="valueToWrite">the IEC literal string to write</param>
        public void write_online_value(string valueToWrite)
        {
            IDataElement8 element = DataElement as IDataElement8;
            if (element == null || !element.CanWatch)
                throw new InvalidOperationException("Online access not possible!");

            IScriptObject parent = this.parameter.get_device_object().BaseObject;
            if (SystemInstances.Engine.Projects.PrimaryProject == null || 
                    SystemInstances.Engine.Projects.PrimaryProject.Handle != parent.handle)
                throw new InvalidOperationException("Online access only in primary project!");
            
            Object result = null;
            TypeClass cResultType = default(TypeClass);
            //convert string to value and type
            Common.ConverterFromIec.GetLiteralValue(valueToWrite, ref result, ref cResultType);

            IOnlineVarRef varref = null;
            IOnlineDevice3 onlineDevice = null;

            try
            {
                //create a write watch - then set the value
                varref = element.CreateWatch(true);
                
                // The value is staged on the watch first and sent only by WriteVariables after
                // connecting.
                varref.PreparedValue = result;

                //connect to online device
                onlineDevice = (IOnlineDevice3) SystemInstances.OnlineMgr.GetOnlineDevice(parent.guid);
                onlineDevice.SharedConnect(this);
                //write value
                onlineDevice.WriteVariables(new IOnlineVarRef[] { varref });
            }
            finally
            {
                // Same cleanup as in read_online_value, in the same order.
                if (onlineDevice != null)
                    onlineDevice.SharedDisconnect(this);
                if (varref != null)
                    varref.Release();
            }
            
        }
        #endregion

        #region IScriptDataElement

        public String default_value { get { return DataElement.DefaultValue; } }
        public String value
        {
            get
            {
                return DataElement.Value;
            }
            set
            {
                // The new text is applied through the writable-copy chain.
                PerformWithWriteableCopy(element => element.Value = value);
            }
        }

        public String base_type { get { return DataElement.BaseType; } }

        public IScriptEnumerationValue enum_value
        {
            get {
                IDataElement iElement = DataElement;
                // Reads the current text through the value property; the cast that follows expects
                // an enumeration element.
                string value = this.value; //IEC String for the more generic method
                IEnumerationDataElement iEnumElement = (IEnumerationDataElement) iElement;
                int index;
                // Resolves the text to an entry and its index; the returned object carries the
                // entry, the index and the text read.
                IEnumerationValue iEnumValue = iEnumElement.GetEnumerationValue(value, out index);
                //it's safe to pass newly created objects to multiple ScriptEnumerationValues, as they are immutable
                return new ScriptEnumerationValue(this, index, iEnumValue, value);
            }
            set
            {
                IDataElement iElement = DataElement;
                IEnumerationDataElement iEnumElement = (IEnumerationDataElement) iElement;
                int index;
                // The caller's text is resolved to an entry, and the element is then given the
                // text that GetValueForEnumeration returns for that entry.
                IEnumerationValue iEnumValue = iEnumElement.GetEnumerationValue(value.value, out index);
                string stValue = iEnumElement.GetValueForEnumeration(iEnumValue);
                this.value = stValue;
            }
        }
        ///<summary> Reads the enumeration value from online</summary>
        ///<param name="nTimeout">Time out value in ms</param>
        ///<returns>The online value as an IEC literal string</returns>
        public IScriptEnumerationValue read_online_enum_value(int nTimeout)
        {
            // Reuses read_online_value, including its checks and cleanup, and then maps the
            // literal to an entry.
            String stResult = read_online_value(nTimeout);
            IEnumerationDataElement element = (IEnumerationDataElement)DataElement;
            int index;
            IEnumerationValue enumValue = element.GetEnumerationValue(stResult, out index);
            return new ScriptEnumerationValue(this, index, enumValue, stResult);
        }
        ///<summary> Writes the given enumeration value to the data element online </summary>
        ///<param name="valueToWrite">the enumeration value to write</param>
        public void write_online_value(IScriptEnumerationValue valueToWrite)
        {
            // Sends the entry's text through the string overload, so the same checks apply.
            write_online_value(valueToWrite.value);
        }
        /// <summary>
        /// Lists all enumeration values allowed
        /// </summary>
        public IEnumerable<IScriptEnumerationValue> allowed_values
        {
            get
            {
                // Runs lazily: the cast and the lookups happen when enumeration starts, not when
                // the property is read.
                IEnumerationDataElement enumElement= (IEnumerationDataElement) DataElement;
                IEnumerationValue[] values = enumElement.EnumerationValues;
                for (int i = 0; i < values.Length; i++)
                {
                    IEnumerationValue value = values[i];
                    // The index i is the entry's position in EnumerationValues.
                    yield return new ScriptEnumerationValue(this, i, value, enumElement.GetValueForEnumeration(value));
                }
            }
        }

        /// <summary>Value index</summary>
        public int value_index
        {
            get
            {
                IEnumerationDataElement iEnumElement = (IEnumerationDataElement) DataElement;
                return iEnumElement.GetValueEnumerationIndex();
            }
            set
            {
                IEnumerationDataElement iEnumElement = (IEnumerationDataElement) DataElement;
                // The value is used as a position in EnumerationValues; the resulting text is
                // written through the value setter.
                IEnumerationValue iEnumValue = iEnumElement.EnumerationValues[value];
                string stValue = iEnumElement.GetValueForEnumeration(iEnumValue);
                this.value = stValue;
            }
        }

        public String min_value { get { return DataElement.MinValue; } }
        public String max_value { get { return DataElement.MaxValue; } }

        #endregion

        #region Equality

        public bool Equals(ScriptBaseDataElement other)
        {
            // Defers to the interface overload; a null other gives false there.
            return Equals(other as IScriptDataElement);
        }

        public virtual bool Equals(IScriptDataElement other)
        {
            if (other == null)
            {
                return false;
            }

            // Requires the same concrete wrapper type, identifier and parent. Parent equality
            // recurses up to the parameter set, which compares containers. Example: two nested
            // elements with identifier A under different parents are not equal.
            return GetType().Equals(other.GetType()) && identifier == other.identifier && parent.Equals(other.parent);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IScriptDataElement);
        }

        public override int GetHashCode()
        {
            // Uses the identifier only, so equal wrappers hash equally; elements with equal
            // identifiers under different parents only share a hash.
            return _identifier.GetHashCode();
        }

        #endregion
    }

    public abstract class ScriptDeviceParameter : ScriptBaseDataElement, IScriptDeviceParameter
    {
        /// <summary>
        /// The id used to find this parameter again on every access and inside writable copies.
        /// </summary>
        private readonly long _ownId;
        private readonly ScriptDeviceParameterSet _parentSet;

        protected ScriptDeviceParameter(ScriptDeviceParameterSet parentSet, IParameter parameter) : base(parameter)
        {
            _parentSet = parentSet;
            _ownId = parameter.Id;
        }

        /// <summary>
        /// Uses the same flag order as ScriptBaseDataElement.Create, but produces device-parameter
        /// wrappers with the set as parent.
        /// </summary>
        internal static ScriptDeviceParameter Create(ScriptDeviceParameterSet parentSet, IParameter parameter)
        {
            if (parameter.HasSubElements)
            {
                return new ScriptCompoundDeviceParameter(parentSet, parameter);
            }

            if (parameter.IsEnumeration)
            {
                if (parameter.IsRangeType)
                {
                    return new ScriptRangeEnumDeviceParameter(parentSet, parameter);
                }
                else
                {
                    return new ScriptEnumDeviceParameter(parentSet, parameter);
                }
            }

            if (parameter.IsRangeType)
            {
                return new ScriptRangeDeviceParameter(parentSet, parameter);
            }

            return new ScriptValueDeviceParameter(parentSet, parameter);
        }

        private IParameter Parameter
        {
            get
            {
                // The parameter is looked up by id in the set's current contents each time.
                return (IParameter) _parentSet.ParameterSet.GetParameter(_ownId);
            }
        }

        #region ScriptBaseDataElement

        protected internal override IDataElement DataElement
        {
            get
            {
                return Parameter;
            }
        }

        protected internal override void PerformWithWriteableCopy(Action<IDataElement> action)
        {
            // Inside the writable copy, the action is applied to the parameter with the same id.
            _parentSet.PerformWithWriteableCopy(parameterSet => action(parameterSet.GetParameter(_ownId)));
        }

        public override Object parent
        {
            get
            {
                return _parentSet;
            }
        }

        /// <summary>
        /// A parameter is its own owning parameter; nested elements walk up to this point.
        /// </summary>
        public override IScriptDeviceParameter parameter { get { return this; } }

        #endregion

        #region IScriptDeviceParameter

        public long id
        {
            get
            {
                return _ownId;
            }
        }

        public String name
        {
            get
            {
                return Parameter.VisibleName;
            }
        }

        /// <summary>
        /// The argument false asks for the offline rights and true for the online rights.
        /// </summary>
        public AccessRight offline_access_rights { get { return Parameter.GetAccessRight(false); } }

        public AccessRight online_access_rights { get { return Parameter.GetAccessRight(true); } }

        public bool downloaded_with_ioconfig { get { return Parameter.Download; } }

        public ChannelType channel_type { get { return Parameter.ChannelType; } }

        public DiagType diagnostic_type { 
            get
            {
                // This getter and the later iec_type and param_type getters cast to extended
                // parameter interfaces.
                return ((IParameter2) Parameter).DiagType; 
            } 
        }

        public string type_string
        {
            get
            {
                return Parameter.GetTypeString();
            }
        }

        public string section
        {
            get
            {
                return Common.MakeSectionString(Parameter.Section);
            }
        }

        public String iec_type
        {
            get
            {
                return ((IParameter6)Parameter).IecType;
            }
        }

        public String param_type
        {
            get
            {
                return ((IParameter10)Parameter).ParamType;
            }
        }

        /// <summary> Returns the device object, this parameter set belongs to </summary>
        public IExtendedObject<IScriptObject> get_device_object()
        {
            return _parentSet.get_device_object();
        }
        #endregion
    }


    /// <summary>
    /// Reuses the sub-element list members of ScriptBaseDataElement and adds only the non-generic
    /// enumerator, which forwards to the generic one.
    /// </summary>
    public class ScriptCompoundDeviceParameter : ScriptDeviceParameter, IScriptCompoundDataElement
    {
        internal ScriptCompoundDeviceParameter(ScriptDeviceParameterSet parentSet, IParameter parameter) : base(parentSet, parameter)
        {
        }

        #region IEnumerable<T>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }


    /// <summary>
    /// Adds no members; it relies on what ScriptBaseDataElement implements, as do the enumeration
    /// and range variants below.
    /// </summary>
    public class ScriptValueDeviceParameter : ScriptDeviceParameter, IScriptValueDataElement
    {
        internal ScriptValueDeviceParameter(ScriptDeviceParameterSet parentSet, IParameter parameter) : base(parentSet, parameter)
        {
        }
    }


    public class ScriptEnumDeviceParameter : ScriptDeviceParameter, IScriptEnumerationDataElement
    {
        internal ScriptEnumDeviceParameter(ScriptDeviceParameterSet parentSet, IParameter parameter) : base(parentSet, parameter)
        {
        }
    }


    public class ScriptRangeDeviceParameter : ScriptDeviceParameter, IScriptRangeDataElement
    {
        internal ScriptRangeDeviceParameter(ScriptDeviceParameterSet parentSet, IParameter parameter) : base(parentSet, parameter)
        {
        }
    }


    public class ScriptRangeEnumDeviceParameter : ScriptDeviceParameter, IScriptRangeDataElement, IScriptEnumerationDataElement
    {
        internal ScriptRangeEnumDeviceParameter(ScriptDeviceParameterSet parentSet, IParameter parameter) : base(parentSet, parameter)
        {
        }
    }


    /// <summary>
    /// Wraps an element nested below a parameter or below another nested element.
    /// </summary>
    public abstract class ScriptDataElement : ScriptBaseDataElement, IScriptDataElement
    {
        private readonly ScriptBaseDataElement _parentElement;

        protected ScriptDataElement(ScriptBaseDataElement parentElement, IDataElement element) : base(element)
        {
            _parentElement = parentElement;
        }

        #region ScriptBaseDataElement

        protected internal override IDataElement DataElement
        {
            get
            {
                // Re-resolved on each access by looking up this identifier in the parent's current
                // element.
                return _parentElement.DataElement[identifier];
            }
        }

        protected internal override void PerformWithWriteableCopy(Action<IDataElement> action)
        {
            // Nests the action one level: once the parent's writable copy is reached, the action
            // runs on that copy's sub-element with this identifier, repeating up to the parameter.
            _parentElement.PerformWithWriteableCopy(parentElement => action(parentElement[identifier]));
        }

        public override Object parent
        {
            get
            {
                return _parentElement;
            }
        }

        public override IScriptDeviceParameter parameter { get { return _parentElement.parameter; } }

        #endregion
    }
}
