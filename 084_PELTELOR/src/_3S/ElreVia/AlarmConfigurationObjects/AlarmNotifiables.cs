using System;
using static PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration.Utils;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Messages;
using System.Collections.Generic;
using System.Text;
using Res = PELTELOR.ElreVia.AlarmConfigurationObjects.Strings;


namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    /// <summary>
    /// Notifiable to call a function block.
    /// </summary>
    [TypeGuid("{9EE2FB53-BA71-45d8-B2AD-EDFD743D1513}")]
    [StorageVersion("3.4.3.0")]
    internal sealed class CallNotifiable : AbstractNotifiable, ICallNotifiable
    {
        #region Fields
        /// <summary>
        /// A hashtable with type classes which are supported as function block argument types by the AlarmManager.
        /// </summary>
        private static Hashtable s_SupportedTypes = new Hashtable();
        /// <summary>
        /// The function block instance to call e.g. "foo.bar".
        /// </summary>
        [DefaultSerialization("FunctionblockInstance")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.4.3.0")]
        private string _stFunctionblockInstance = null;
        /// <summary>
        /// The arguments to pass to the function block.
        /// </summary>
        [DefaultSerialization("StructureComponentAssignments")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageVersion("3.4.3.0")]
        private ArrayList _structureComponentAssignments = new ArrayList();
        /// <summary>
        /// A complete naming path to a structure type variable which is used as a 'container' (buffer)
        /// for additional parameters.
        /// </summary>
        [DefaultSerialization("AdditionalParameterStructure")]
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private string _stAdditionalParameterStructure = null;


        #endregion

        /// <summary>
        /// Fills the set of argument type classes the alarm manager accepts. Only key presence
        /// matters, so every value is null. Hashtable.Add throws on a duplicate key, so listing a
        /// type class twice makes the type initializer fail and CallNotifiable unusable.
        /// </summary>
        static CallNotifiable()
        {
            s_SupportedTypes.Add(TypeClass.BOOL, null);
            s_SupportedTypes.Add(TypeClass.BYTE, null);
            s_SupportedTypes.Add(TypeClass.WORD, null);
            s_SupportedTypes.Add(TypeClass.DWORD, null);
            s_SupportedTypes.Add(TypeClass.LWORD, null);
            s_SupportedTypes.Add(TypeClass.SINT, null);
            s_SupportedTypes.Add(TypeClass.INT, null);
            s_SupportedTypes.Add(TypeClass.DINT, null);
            s_SupportedTypes.Add(TypeClass.LINT, null);
            s_SupportedTypes.Add(TypeClass.USINT, null);
            s_SupportedTypes.Add(TypeClass.UINT, null);
            s_SupportedTypes.Add(TypeClass.UDINT, null);
            s_SupportedTypes.Add(TypeClass.ULINT, null);
            s_SupportedTypes.Add(TypeClass.REAL, null);
            s_SupportedTypes.Add(TypeClass.LREAL, null);
            s_SupportedTypes.Add(TypeClass.DATE, null);
            s_SupportedTypes.Add(TypeClass.TOD, null);
            s_SupportedTypes.Add(TypeClass.DT, null);
            s_SupportedTypes.Add(TypeClass.TIME, null);
            s_SupportedTypes.Add(TypeClass.STRING, null);
            s_SupportedTypes.Add(TypeClass.WSTRING, null);
            s_SupportedTypes.Add(TypeClass.POINTER, null);
            s_SupportedTypes.Add(TypeClass.ENUM, null);
            s_SupportedTypes.Add(TypeClass.XSTRUCT, null);
        }


        #region Properties
        /// <summary>
        /// The name of this notifiable.
        /// </summary>
        public string Name
        {
            get { return Res.CallNotifiable_Name; }
        }

        /// <summary>
        /// Summary text for this notifiable, which is the function block instance path itself.
        /// </summary>
        public string Details
        {
            get
            {
                // An unset instance is reported as an incomplete configuration rather than shown
                // as an empty string.
                if (String.IsNullOrEmpty(_stFunctionblockInstance))
                    throw new IncompleteConfigurationException(this);
                else
                    return _stFunctionblockInstance;
            }
        }
        
        /// <summary>
        /// The function block instance to call e.g. "foo.bar".
        /// </summary>
        public string FunctionblockInstance
        {
            get { return _stFunctionblockInstance; }
            set { _stFunctionblockInstance = value; }
        }
        /// <summary>
        /// A complete naming path to a structure type variable which is used as a 'container' (buffer)
        /// for additional parameters.
        /// </summary>
        public string AdditionalParameterStructure
        {
            get { return _stAdditionalParameterStructure; }
            set { _stAdditionalParameterStructure = value; }
        }
        /// <summary>
        /// The arguments to pass to the function block.
        /// </summary>
        public IStructureComponentAssignment[] StructureComponents
        {
            get
            {
                // Builds a new array on every call, but the assignment objects inside are shared
                // with this notifiable. Changing an element's RValue therefore changes the stored
                // configuration, as Replace relies on.
                IStructureComponentAssignment[] components = null;
                if (null != _structureComponentAssignments)
                {
                    components = new IStructureComponentAssignment[_structureComponentAssignments.Count];
                    for (int i = 0; i < _structureComponentAssignments.Count; i++)
                        components[i] = (IStructureComponentAssignment)_structureComponentAssignments[i];
                }
                return components;
            }
            set
            {
                // Clears before adding, so assigning null leaves an empty list rather than a null
                // field. Assigning the array returned by the getter is possible because that array
                // is a separate copy.
                _structureComponentAssignments.Clear();
                if (null != value)
                    _structureComponentAssignments.AddRange(value);
            }
        }
        /// <summary>
        /// This method checks whether the alarm manager supports the specified type as a function block argument type.
        /// </summary>
        /// <param name="type">the type to check</param>
        /// <returns>true, if the type is supported; otherwise false</returns>
        public bool IsSupportedType(TypeClass type)
        {
            // Only type classes registered in the static constructor count as supported.
            return s_SupportedTypes.ContainsKey(type);
        }
        /// <summary>
        /// Creates an array of StructureComponentAssignments from an array of signature components.
        /// </summary>
        /// <param name="signature">the signature of a function block POU</param>
        /// <returns>an array of StructureComponentAssignment-objects</returns>
        public IStructureComponentAssignment[] CreateStructureComponentAssignments(ISignature signature)
        {
            int nItems = 0;
            // Only function block POUs are accepted. Any other POU type throws InvalidPOUException
            // before the result array is allocated.
            if (Operator.FUNCTION_BLOCK == signature.POUType)
            {
                nItems = signature.All.Length;
            }
            else
            {
                throw new InvalidPOUException(signature);
            }
            // One assignment per entry of signature.All, in the same order.
            IStructureComponentAssignment[] result = new IStructureComponentAssignment[nItems];
            for (int i = 0; i < nItems; i++)
            {
                // Each assignment takes the entry's original name as LValue and starts with an
                // empty RValue. Empty RValues are skipped by search and are not carried over by
                // UpdateAdditionalParameterStructure.
                StructureComponentAssignment assingnment = new StructureComponentAssignment();
                result[i] = assingnment;
                assingnment.LValue = signature.All[i].OrgName;
                assingnment.RValue = String.Empty;
                // Entries without a type keep the assignment's default Type.
                if (null != signature.All[i].Type)
                    assingnment.Type = signature.All[i].Type.Class;
                // Mandatory is true only when the entry carries the AlarmManagerMandatoryParameter
                // attribute.
                assingnment.Mandatory = signature.All[i].HasAttribute("AlarmManagerMandatoryParameter");
            }
            return result;
        }


        /// <summary>
        /// Returns a new notifieable object instance.
        /// </summary>
        public IAlarmNotifiable NewInstance
        {
            get { return new CallNotifiable(); }
        }

        /// <summary>
        /// To be used from <see cref="PELTELOR.ElreVia.Core.Objects.ISearchable.GetSearchableTextBlocks(EditorPosition, int)"/>.
        /// This implementation constructs an array out of accessible string-properties.
        /// </summary>
        /// <param name="position">the position of the line which owns the specified editor position in relation to the entire textual actuation item</param>
        /// <param name="iIndex">an integer value which is added to the editor position of each searchable object (declaration, or instruction)</param>
        /// <returns>an array with the content of all accessible string properties</returns>
        public SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition, int iIndex)
        {
            List<SearchableTextBlock> blocks = new List<SearchableTextBlock>();
            // The function block instance block must be added before the loop below, because the
            // loop overwrites tablePosition. It is the only block that receives the caller's
            // position unchanged.
            if (false == String.IsNullOrEmpty(_stFunctionblockInstance))
            {
                AlarmConfigurationChildObject.AddSearchableTextBlock(blocks, _stFunctionblockInstance, EditorPosition.TABLE_CALLNOTIFIABLE_FUNCTIONBLOCKINSTANCE, tablePosition);
            }
            if (null != _structureComponentAssignments && 0 < _structureComponentAssignments.Count)
            {
                for (int i = 0; i < _structureComponentAssignments.Count; i++)
                {
                    IStructureComponentAssignment assignment = (IStructureComponentAssignment)_structureComponentAssignments[i];
                    // Only non-empty RValues produce a block. The row index i is still the index
                    // into the full list, so positions stay aligned with GetContentString and
                    // Replace.
                    if (false == String.IsNullOrEmpty(assignment.RValue))
                    {
                        int column = AdditionalParameterStructureColumnLookup.GetColumnIndex(AdditionalParameterStructureProperty.RValue);
                        // Encodes row i and the RValue column into a position. GetContentString
                        // and Replace decode the same encoding with DetermineEditorPosition.
                        tablePosition = CodeGeneration.Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.AdditionalParameterStructure, i, (byte)column);
                        AlarmConfigurationChildObject.AddSearchableTextBlock(blocks, assignment.RValue, (EditorPosition)iIndex, tablePosition);
                    }
                }
            }
            return blocks.ToArray();
        }
        /// <summary>
        /// To be used from <see cref="PELTELOR.ElreVia.Core.Objects.ICarretEditable.GetContentString(EditorPosition)"/>.
        /// This implementation returns the value of an accessible string property.
        /// </summary>
        /// <param name="position">a value out of the <see cref="EditorPosition"/> enum</param>
        /// <returns>the value of the string property</returns>
        public string GetContentString(EditorPosition position)
        {
            // Positions this notifiable does not own yield String.Empty. An unset function block
            // instance yields null.
            string stValue = String.Empty;
            if (EditorPosition.TABLE_CALLNOTIFIABLE_FUNCTIONBLOCKINSTANCE == position)
            {
                stValue = _stFunctionblockInstance;
            }
            else
            {
                EmbeddedSubelement element;
                int iOffset;
                byte bColumn;
                // Decodes the position back into subelement, row and column. Only the RValue
                // column of an existing row of the additional parameter structure is readable; any
                // other combination falls through to String.Empty.
                if (CodeGeneration.Utils.EditorPositionCalculator.DetermineEditorPosition(position, out element, out iOffset, out bColumn)
                    && EmbeddedSubelement.AdditionalParameterStructure == element
                    && null != _structureComponentAssignments && 0 <= iOffset && iOffset < _structureComponentAssignments.Count
                    && AdditionalParameterStructureProperty.RValue == AdditionalParameterStructureColumnLookup.GetProperty(bColumn))
                {
                    IStructureComponentAssignment assignment = (IStructureComponentAssignment)_structureComponentAssignments[iOffset];
                    stValue = assignment.RValue;
                }
            }
            return stValue;
        }
        /// <summary>
        /// To be used from <see cref="PELTELOR.ElreVia.Core.Objects.ICarretEditable.Replace(EditorPosition, short, int, String)"/>.
        /// This implementation modifies the value of an accessible string property.
        /// </summary>
        /// <param name="position">a value out of the <see cref="EditorPosition"/> enum</param>
        /// <param name="nPositionOffset">an offset within the content of the addressed property</param>
        /// <param name="nLength">a value, indicating how many characters shall be deleted before inserting the replacement string</param>
        /// <param name="stReplacement">the string to insert</param>
        /// <returns>always null</returns>
        public IMessage Replace(EditorPosition position, short nPositionOffset, int nLength, string stReplacement)
        {
            if (EditorPosition.TABLE_CALLNOTIFIABLE_FUNCTIONBLOCKINSTANCE == position)
            {
                // Edits the stored instance path in place through the ref argument.
                AlarmCommon.Replace(ref _stFunctionblockInstance, nPositionOffset, nLength, stReplacement);
            }
            else
            {
                EmbeddedSubelement element;
                int iOffset;
                byte bColumn;
                // Same guard as in GetContentString. Positions that fail it are ignored and
                // nothing changes.
                if (CodeGeneration.Utils.EditorPositionCalculator.DetermineEditorPosition(position, out element, out iOffset, out bColumn)
                    && EmbeddedSubelement.AdditionalParameterStructure == element
                    && null != _structureComponentAssignments && 0 <= iOffset && iOffset < _structureComponentAssignments.Count
                    && AdditionalParameterStructureProperty.RValue == AdditionalParameterStructureColumnLookup.GetProperty(bColumn))
                {
                    IStructureComponentAssignment assignment = (IStructureComponentAssignment)_structureComponentAssignments[iOffset];
                    // A property cannot be passed by ref, so the RValue is copied to a local,
                    // edited, and written back to the shared assignment object.
                    string stRValue = assignment.RValue;
                    AlarmCommon.Replace(ref stRValue, nPositionOffset, nLength, stReplacement);
                    assignment.RValue = stRValue;
                }
            }
            return null;
        }

        /// <summary>
        /// Tells, whether the function block uses the configured AdditionalParameterStructure.
        /// </summary>
        /// <param name="signature">the signature of the POU</param>
        /// <returns>true, if the function block uses the configured AdditionalParameterStructure; otherwise, false</returns>
        internal bool UsesAdditionalParameterStructure(ISignature signature)
        {
            // An empty configured structure never matches any signature.
            if (String.IsNullOrEmpty(_stAdditionalParameterStructure))
                return false;
            // Compares the signature's original name with the configured value, ignoring case.
            return signature.OrgName.Equals(_stAdditionalParameterStructure, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// This method updates the structure component assignments
        /// from the new signature. It preserves the assigned values
        /// of components which exist in both signatures.
        /// </summary>
        /// <param name="oldSignature">the old signature</param>
        /// <param name="newSignature">the new signature</param>
        internal void UpdateAdditionalParameterStructure(ISignature oldSignature, ISignature newSignature)
        {
            // remember old assignments
            Dictionary<string, string> oldValues = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
            // Remembers only non-empty RValues, keyed by LValue ignoring case. LValues must be
            // unique ignoring case, since Dictionary.Add throws on a duplicate key.
            IStructureComponentAssignment[] assignments = this.StructureComponents;
            if (null != assignments && 0 < assignments.Length)
            {
                for (int i = 0; i < assignments.Length; i++)
                {
                    if (false == String.IsNullOrEmpty(assignments[i].RValue))
                    {
                        oldValues.Add(assignments[i].LValue, assignments[i].RValue);
                    }
                }
            }
            // create new assignments and restore old values where possible
            assignments = this.CreateStructureComponentAssignments(newSignature);
            // New assignments come from newSignature only, so components that disappeared are
            // dropped. Matching is case-insensitive. Example: old a := "x", b := "y"; new
            // signature with components A and c gives A := "x" and c := "", and b is gone.
            if (null != assignments && 0 < assignments.Length)
            {
                for (int i = 0; i < assignments.Length; i++)
                {
                    string stRValue = null;
                    if (oldValues.TryGetValue(assignments[i].LValue, out stRValue))
                    {
                        assignments[i].RValue = stRValue;
                    }
                }
            }
            // Replaces the whole list through the setter, which clears the old entries first.
            this.StructureComponents = assignments;
        }
        /// <summary>
        /// Tells if this notifiable supports the given IExpression.
        /// </summary>
        /// <param name="expression">the expression to check</param>
        /// <returns>True if the expression is a component access expression.</returns>
        public bool IsSupportedExpression(IExpression expression)
        {
            // Only component access expressions, such as "foo.bar", qualify as a function block
            // instance.
            return null != expression as ICompoAccessExpression;
        }
        /// <summary>
        /// Tries to breakdown the given value into object values of the corresponding class.
        /// </summary>
        /// <param name="stDetail">The string to analyze.</param>
        /// <returns>True if the given value could be derived.</returns>
        public bool DeriveConfiguration(string stDetail)
        {
            // Parses stDetail as a single expression. Anything other than a component access
            // expression returns false and leaves the current instance unchanged.
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stDetail, false, false, false, false);
            IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
            IExpression expression = parser.ParseExpression();
            ICompoAccessExpression notifiable = expression as ICompoAccessExpression;
            bool result = null != notifiable;
            if (result)
            {
                // Stores the original text, not a reformatted rendering of the parsed expression.
                _stFunctionblockInstance = stDetail;
            }
            return result;
        }
        #endregion
    }


    /// <summary>
    /// This class represents a notifiable to execute an external executable.
    /// </summary>
    [TypeGuid("{084D18AD-0BBB-4941-AC36-893CB95A791E}")]
    [StorageVersion("3.4.3.0")]
    internal sealed class ExecuteNotifiable : AbstractNotifiable, IExecuteNotifiable
    {
        #region Fields
        /// <summary>
        /// The full path of the executable file.
        /// </summary>
        [DefaultSerialization("Executable")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.4.3.0")]
        private string _stExecutable = null;
        /// <summary>
        /// The parameters to pass to the executable.
        /// </summary>
        [DefaultSerialization("Parameters")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageVersion("3.4.3.0")]
        private string[] _stParameters;
        #endregion


        #region Properties
        /// <summary>
        /// The name of this notifiable.
        /// </summary>
        public string Name
        {
            get { return Res.ExecuteNotifiable_Name; }
        }
        /// <summary>
        /// The notifiables details, as a string.
        /// </summary>
        public string Details
        {
            get
            {
                // Without an executable the configuration counts as incomplete, whatever the
                // parameters hold.
                if (String.IsNullOrEmpty(_stExecutable))
                    throw new IncompleteConfigurationException(this);
                // The executable is followed by each parameter, separated by single spaces.
                // Example: "tool.exe" with parameters { "-a", "b" } gives "tool.exe -a b".
                StringBuilder details = new StringBuilder();
                details.Append(_stExecutable);
                if (null != _stParameters && 0 < _stParameters.Length)
                {
                    for (int i = 0; i < _stParameters.Length; i++)
                        details.Append(" ").Append(_stParameters[i]);
                }
                return details.ToString();
            }
        }
        /// <summary>
        /// The full path of the executable file.
        /// </summary>
        public string Executable
        {
            get { return _stExecutable; }
            set { _stExecutable = value; }
        }
        /// <summary>
        /// The parameters to pass to the executable.
        /// </summary>
        public string[] Parameters
        {
            get { return _stParameters; }
            set { _stParameters = value; }
        }
        /// <summary>
        /// Returns a new notifieable object instance.
        /// </summary>
        public IAlarmNotifiable NewInstance
        {
            get { return new ExecuteNotifiable(); }
        }

        /// <summary>
        /// To be used from <see cref="PELTELOR.ElreVia.Core.Objects.ISearchable.GetSearchableTextBlocks(EditorPosition, int)"/>.
        /// This implementation constructs an array out of accessible string-properties.
        /// </summary>
        /// <param name="position">the position of the line which owns the specified editor position in relation to the entire textual actuation item</param>
        /// <param name="iIndex">an integer value which is added to the editor position of each searchable object (declaration, or instruction)</param>
        /// <returns>an array with the content of all accessible string properties</returns>
        public SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition, int iIndex)
        {
            List<SearchableTextBlock> blocks = new List<SearchableTextBlock>();
            if (false == String.IsNullOrEmpty(_stExecutable))
            {
                AlarmConfigurationChildObject.AddSearchableTextBlock(blocks, _stExecutable, EditorPosition.TABLE_EXECUTENOTIFIABLE_EXECUTABLE, tablePosition);
            }
            if (null != _stParameters && 0 < _stParameters.Length)
            {
                // Parameters are searched as one space-joined block, so search offsets refer to
                // that joined text. This is the same text GetContentString and Replace work on.
                string stParameters = String.Join(" ", _stParameters);
                AlarmConfigurationChildObject.AddSearchableTextBlock(blocks, stParameters, EditorPosition.TABLE_EXECUTENOTIFIABLE_PARAMETERS, tablePosition);
            }
            return blocks.ToArray();
        }
        /// <summary>
        /// To be used from <see cref="PELTELOR.ElreVia.Core.Objects.ICarretEditable.GetContentString(EditorPosition)"/>.
        /// This implementation returns the value of an accessible string property.
        /// </summary>
        /// <param name="position">a value out of the <see cref="EditorPosition"/> enum</param>
        /// <returns>the value of the string property</returns>
        public string GetContentString(EditorPosition position)
        {
            string stValue = String.Empty;
            switch (position)
            {
                case EditorPosition.TABLE_EXECUTENOTIFIABLE_EXECUTABLE:
                    stValue = _stExecutable;
                    break;
                case EditorPosition.TABLE_EXECUTENOTIFIABLE_PARAMETERS:
                    stValue = String.Join(" ", _stParameters ?? new string[0]);
                    break;
            }
            return stValue;
        }
        /// <summary>
        /// To be used from <see cref="PELTELOR.ElreVia.Core.Objects.ICarretEditable.Replace(EditorPosition, short, int, String)"/>.
        /// This implementation modifies the value of an accessible string property.
        /// </summary>
        /// <param name="position">a value out of the <see cref="EditorPosition"/> enum</param>
        /// <param name="nPositionOffset">an offset within the content of the addressed property</param>
        /// <param name="nLength">a value, indicating how many characters shall be deleted before inserting the replacement string</param>
        /// <param name="stReplacement">the string to insert</param>
        /// <returns>always null</returns>
        public IMessage Replace(EditorPosition position, short nPositionOffset, int nLength, string stReplacement)
        {
            switch (position)
            {
                case EditorPosition.TABLE_EXECUTENOTIFIABLE_EXECUTABLE:
                    AlarmCommon.Replace(ref _stExecutable, nPositionOffset, nLength, stReplacement);
                    break;
                case EditorPosition.TABLE_EXECUTENOTIFIABLE_PARAMETERS:
                    // The parameters are edited as one space-joined string.
                    string stParameters = String.Join(" ", _stParameters ?? new string[0]);
                    AlarmCommon.Replace(ref stParameters, nPositionOffset, nLength, stReplacement);
                    // The edited text is split back at every single space, so a parameter that
                    // contains a space comes back as two.
                    _stParameters = stParameters.Split(new char[]{' '});
                    break;
            }
            return null;
        }

        /// <summary>
        /// Tells whether this notifiable supports the given IExpression.
        /// </summary>
        /// <param name="expression">the expression to check</param>
        /// <returns>Always True.</returns>
        public bool IsSupportedExpression(IExpression expression)
        {
            // Any expression is accepted, because the detail is taken as command text and is not
            // parsed.
            return true;
        }
        /// <summary>
        /// Tries to breakdown the given value into object values of the corresponding class.
        /// </summary>
        /// <param name="stDetail">The string to analyze.</param>
        /// <returns>True if the given value could be derived.</returns>
        public bool DeriveConfiguration(string stDetail)
        {
            // Parameters are reset first, so a previous parameter list never survives a new
            // derivation.
            _stParameters = null;
            if (String.IsNullOrEmpty(stDetail))
            {
                // An empty detail yields an empty executable and no parameters.
                _stExecutable = String.Empty;
            }
            else
            {
                // Runs of spaces are dropped. The first token becomes the executable and the rest
                // become parameters. Example: "tool.exe  -a b" gives Executable "tool.exe" and
                // Parameters { "-a", "b" }.
                string[] p = stDetail.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                _stExecutable = p[0];
                if (1 < p.Length)
                {
                    _stParameters = new string[p.Length - 1];
                    for (int i = 1; i < p.Length; i++)
                        _stParameters[i - 1] = p[i];
                }
            }
            // Derivation is reported as successful in every case that reaches this point.
            return true;
        }
        #endregion
    }


    /// <summary>
    /// This class represents a notifiable to send a message.
    /// </summary>
    [TypeGuid("{848EF233-9252-4489-B50F-08932A4C2912}")]
    [StorageVersion("3.4.3.0")]
    internal sealed class MessageNotifiable : AbstractNotifiable, IMessageNotifiable
    {
        #region Fields
        /// <summary>
        /// The message to send.
        /// </summary>
        [DefaultSerialization("Message")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.4.3.0")]
        private string _stMessage = null;
        #endregion


        #region Properties
        /// <summary>
        /// The name of this notifiable.
        /// </summary>
        public string Name
        {
            get { return Res.MessageNotifiable_Name; }
        }
        /// <summary>
        /// The notifiables' details, as a string.
        /// </summary>
        public string Details
        {
            get
            {
                // An empty message counts as an incomplete configuration.
                if (String.IsNullOrEmpty(_stMessage))
                    throw new IncompleteConfigurationException(this);
                else
                    return _stMessage;
            }
        }
        /// <summary>
        /// The message to send.
        /// </summary>
        public string Message
        {
            get { return _stMessage; }
            set { _stMessage = value; }
        }
        /// <summary>
        /// Returns a new notifieable object instance.
        /// </summary>
        public IAlarmNotifiable NewInstance
        {
            get { return new MessageNotifiable(); }
        }

        /// <summary>
        /// To be used from <see cref="PELTELOR.ElreVia.Core.Objects.ISearchable.GetSearchableTextBlocks(EditorPosition, int)"/>.
        /// This implementation constructs an array out of accessible string-properties.
        /// </summary>
        /// <param name="position">the position of the line which owns the specified editor position in relation to the entire textual actuation item</param>
        /// <param name="iIndex">an integer value which is added to the editor position of each searchable object (declaration, or instruction)</param>
        /// <returns>an array with the content of all accessible string properties</returns>
        public SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition, int iIndex)
        {
            List<SearchableTextBlock> blocks = new List<SearchableTextBlock>();
            if (false == String.IsNullOrEmpty(_stMessage))
            {
                AlarmConfigurationChildObject.AddSearchableTextBlock(blocks, _stMessage, EditorPosition.TABLE_MESSAGENOTIFIABLE_MESSAGE, tablePosition);
            }
            return blocks.ToArray();
        }
        /// <summary>
        /// To be used from <see cref="PELTELOR.ElreVia.Core.Objects.ICarretEditable.GetContentString(EditorPosition)"/>.
        /// This implementation returns the value of an accessible string property.
        /// </summary>
        /// <param name="position">a value out of the <see cref="EditorPosition"/> enum</param>
        /// <returns>the value of the string property</returns>
        public string GetContentString(EditorPosition position)
        {
            string stValue = String.Empty;
            // Only the message position is served; any other position yields String.Empty.
            if (EditorPosition.TABLE_MESSAGENOTIFIABLE_MESSAGE == position)
            {
                stValue = _stMessage;
            }
            return stValue;
        }
        /// <summary>
        /// To be used from <see cref="PELTELOR.ElreVia.Core.Objects.ICarretEditable.Replace(EditorPosition, short, int, String)"/>.
        /// This implementation modifies the value of an accessible string property.
        /// </summary>
        /// <param name="position">a value out of the <see cref="EditorPosition"/> enum</param>
        /// <param name="nPositionOffset">an offset within the content of the addressed property</param>
        /// <param name="nLength">a value, indicating how many characters shall be deleted before inserting the replacement string</param>
        /// <param name="stReplacement">the string to insert</param>
        /// <returns>always null</returns>
        public IMessage Replace(EditorPosition position, short nPositionOffset, int nLength, string stReplacement)
        {
            if (EditorPosition.TABLE_MESSAGENOTIFIABLE_MESSAGE == position)
            {
                // Positions other than the message are ignored and nothing changes.
                AlarmCommon.Replace(ref _stMessage, nPositionOffset, nLength, stReplacement);
            }
            return null;
        }
        #endregion
    }


    /// <summary>
    /// This class represents a notifiable to assign a variable.
    /// </summary>
    [TypeGuid("{B14E0A8D-1F21-4955-8506-D610D48C8878}")]
    [StorageVersion("3.4.3.0")]
    internal sealed class VariableNotifiable : AbstractNotifiable, IVariableNotifiable
    {
        #region Fields
        /// <summary>
        /// The variable to be assigned a value
        /// </summary>
        [DefaultSerialization("LValue")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.4.3.0")]
        private string _stLValue = null;
        /// <summary>
        /// The value to be assigned to the variable.
        /// </summary>
        [DefaultSerialization("RValue")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.4.3.0")]
        private string _stRValue = null;
        #endregion


        #region Properties
        /// <summary>
        /// The name of this notifiable.
        /// </summary>
        public string Name
        {
            get { return Res.VariableNotifiable_Name; }
        }
        /// <summary>
        /// Summary text of the assignment, in the form "lvalue := rvalue".
        /// </summary>
        public string Details
        {
            get
            {
                // Both sides are required. Example: LValue "x" and RValue "5" give "x := 5".
                if (String.IsNullOrEmpty(_stLValue) || String.IsNullOrEmpty(_stRValue))
                    throw new IncompleteConfigurationException(this);
                StringBuilder details = new StringBuilder();
                if (false == String.IsNullOrEmpty(_stLValue))
                    details.Append(_stLValue).Append(" ");
                details.Append(":=");
                if (false == String.IsNullOrEmpty(_stRValue))
                    details.Append(" ").Append(_stRValue);
                return details.ToString();
            }
        }
        /// <summary>
        /// The variable to be assigned a value
        /// </summary>
        public string LValue
        {
            get { return _stLValue; }
            set { _stLValue = value; }
        }
        /// <summary>
        /// The value to be assigned to the variable.
        /// </summary>
        public string RValue
        {
            get { return _stRValue; }
            set { _stRValue = value; }
        }
        /// <summary>
        /// Returns a new notifieable object instance.
        /// </summary>
        public IAlarmNotifiable NewInstance
        {
            get { return new VariableNotifiable(); }
        }

        /// <summary>
        /// To be used from <see cref="PELTELOR.ElreVia.Core.Objects.ISearchable.GetSearchableTextBlocks(EditorPosition, int)"/>.
        /// This implementation constructs an array out of accessible string-properties.
        /// </summary>
        /// <param name="position">the position of the line which owns the specified editor position in relation to the entire textual actuation item</param>
        /// <param name="iIndex">an integer value which is added to the editor position of each searchable object (declaration, or instruction)</param>
        /// <returns>an array with the content of all accessible string properties</returns>
        public SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition, int iIndex)
        {
            List<SearchableTextBlock> blocks = new List<SearchableTextBlock>();
            if (false == String.IsNullOrEmpty(_stLValue))
            {
                AlarmConfigurationChildObject.AddSearchableTextBlock(blocks, _stLValue, EditorPosition.TABLE_VARIABLENOTIFIABLE_LVALUE, tablePosition);
            }
            if (false == String.IsNullOrEmpty(_stRValue))
            {
                AlarmConfigurationChildObject.AddSearchableTextBlock(blocks, _stRValue, EditorPosition.TABLE_VARIABLENOTIFIABLE_RVALUE, tablePosition);
            }
            return blocks.ToArray();
        }
        /// <summary>
        /// To be used from <see cref="PELTELOR.ElreVia.Core.Objects.ICarretEditable.GetContentString(EditorPosition)"/>.
        /// This implementation returns the value of an accessible string property.
        /// </summary>
        /// <param name="position">a value out of the <see cref="EditorPosition"/> enum</param>
        /// <returns>the value of the string property</returns>
        public string GetContentString(EditorPosition position)
        {
            string stValue = String.Empty;
            switch (position)
            {
                case EditorPosition.TABLE_VARIABLENOTIFIABLE_LVALUE:
                    stValue = _stLValue;
                    break;
                case EditorPosition.TABLE_VARIABLENOTIFIABLE_RVALUE:
                    stValue = _stRValue;
                    break;
            }
            return stValue;
        }
        /// <summary>
        /// To be used from <see cref="PELTELOR.ElreVia.Core.Objects.ICarretEditable.Replace(EditorPosition, short, int, String)"/>.
        /// This implementation modifies the value of an accessible string property.
        /// </summary>
        /// <param name="position">a value out of the <see cref="EditorPosition"/> enum</param>
        /// <param name="nPositionOffset">an offset within the content of the addressed property</param>
        /// <param name="nLength">a value, indicating how many characters shall be deleted before inserting the replacement string</param>
        /// <param name="stReplacement">the string to insert</param>
        /// <returns>always null</returns>
        public IMessage Replace(EditorPosition position, short nPositionOffset, int nLength, string stReplacement)
        {
            switch (position)
            {
                case EditorPosition.TABLE_VARIABLENOTIFIABLE_LVALUE:
                    AlarmCommon.Replace(ref _stLValue, nPositionOffset, nLength, stReplacement);
                    break;
                case EditorPosition.TABLE_VARIABLENOTIFIABLE_RVALUE:
                    AlarmCommon.Replace(ref _stRValue, nPositionOffset, nLength, stReplacement);
                    break;
            }
            return null;
        }
        /// <summary>
        /// Tells if this notifiable supports the given IExpression.
        /// </summary>
        /// <param name="expression">the expression to check</param>
        /// <returns>True if the expression is an assignment expression.</returns>
        public bool IsSupportedExpression(IExpression expression)
        {
            // Only assignment expressions can be split into the LValue and RValue pair.
            return null != expression as IAssignmentExpression;
        }
        /// <summary>
        /// Tries to breakdown the given value into object values of the corresponding class.
        /// </summary>
        /// <param name="stDetail">The string to analyze.</param>
        /// <returns>True if the given value could be derived.</returns>
        public bool DeriveConfiguration(string stDetail)
        {
            // Parses stDetail as one expression. A non-assignment returns false and leaves both
            // sides unchanged.
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stDetail, false, false, false, false);
            IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
            IExpression expression = parser.ParseExpression();
            IAssignmentExpression notifiable = expression as IAssignmentExpression;
            bool result = null != notifiable;
            if (result)
            {
                // Both sides are stored as the ToString of the parsed expressions, not as
                // substrings of stDetail.
                _stLValue = notifiable.LValue.ToString();
                _stRValue = notifiable.RValue.ToString();
            }
            return result;
        }
        #endregion
    }

}
