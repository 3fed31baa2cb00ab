/*
 * Builds type descriptor nodes for symbol configuration and generates IEC declaration and
 * init-code text for them. AddTypeNodes walks a compiled type recursively (array element types,
 * struct members, reference base types), registers one node per generated name in a shared
 * dictionary and list, and computes the node sizes. AddDeclarations and AddInitcode then write
 * declarations and assignments for each node into a string builder, reading the sizes that
 * AddTypeNodes stored, so AddTypeNodes has to run first. The library version is held in a static
 * field that every constructor call and SetLibVersion overwrite, so all nodes and the static
 * GetVariableName share the last version set.
 */
namespace PELTELOR.ElreVia.SymbolConfigObject
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Messages;
	using PELTELOR.ElreVia.Utilities;

	using PELTELOR.ElreVia.LanguageModelUtilities;

	public class SymbolTypeNode
	{
		/// <summary>
		/// Joins the parts of generated names; GetVariableName also puts it in place of every
		/// character that is not a letter or digit.
		/// </summary>
		private static readonly string NAME_SEPARATOR = "_";

		/// <summary>
		/// Library version thresholds; the generated code gains features such as bit offsets,
		/// properties and references only when _libVersion is at least the matching value.
		/// </summary>
		private static Version s_version3220 = new Version("3.2.2.0");
		private static Version s_version32230 = new Version("3.2.2.30");
		private static Version s_version3300 = new Version("3.3.0.0");
		private static Version s_version33010 = new Version("3.3.0.10");
		private static Version s_version33020 = new Version("3.3.0.20");
		private static Version s_version33120 = new Version("3.3.1.20");
		private static Version s_version33140 = new Version("3.3.1.40");
		private static Version s_version3420 = new Version("3.4.2.0");
		private static Version s_version35350 = new Version("3.5.3.50");

		#region fields
		/// <summary>
		/// Static and shared by every node, because GetVariableName is static and must read it
		/// without an instance.
		/// </summary>
		private static Version _libVersion;
		/// <summary>
		/// Compiled type this node describes; null marks a plain bit or a placeholder node whose
		/// names and type strings are set explicitly.
		/// </summary>
		private ICompiledType _type;
		/// <summary>
		/// Byte size computed by AddTypeNodes and read by DetermineSize, Size and the init code, so
		/// it stays 0 until AddTypeNodes runs.
		/// </summary>
		private int _size;
		private int _nativesize;
		private int _swapsize;
		private int _bitoffset;
		/// <summary>
		/// The _st fields are explicit overrides; when set, the matching property returns them
		/// instead of deriving a value from _type.
		/// </summary>
		private string _stTypeClass;
		private string _stIecTypeClass;
		private string _stVariableName;
		private string _stTypeId;
		/// <summary>
		/// Member variable this node was created for; it supplies direct addresses, bit numbers and
		/// property checks, and may be null.
		/// </summary>
		private IVariable2 _variable;
        private string _fatherName;
        private IScope _scope;
		#endregion

		#region c'tor
        public SymbolTypeNode(Version libVersion, IScope scope)
        {
            _libVersion = libVersion;

            if (_libVersion == null)
                _libVersion = new Version("3.2.2.0");
            _scope = scope;
        }
		#endregion
		#region public properties
		public ICompiledType Type
		{
			get{ return _type; }
			set{ _type = value; }
		}

		public IVariable2 Variable
		{
			set{ _variable = value; }
		}

		/// <summary>
		/// Null when no variable is set or its address is not a direct address.
		/// </summary>
		public IDirectVariable DirectVariable
		{
			get
			{
				if(_variable == null)
					return null;

				return _variable.Address as IDirectVariable;
			}
		}

		/// <summary>
		/// Returns the explicit name if one was set; otherwise derives it from the type and
		/// variable each time it is read.
		/// </summary>
		public string VariableName
		{
			get
			{
				if (_stVariableName != null)
					return _stVariableName;

				return GetVariableName(_type, _variable, _scope);
			}
			set { _stVariableName = value; }
		}

		/// <summary>
		/// Prefixes the node name with the __Symbols namespace used by every assignment in the init
		/// code.
		/// </summary>
		public string QualifiedVariableName
		{
			get { return "__Symbols." + this.VariableName; }
		}

		public int Size
		{
			get{ return _size; }
		}

		public int NativeSize
		{
			get{ return _nativesize; }
		}

		public int SwapSize
		{
			get{ return _swapsize; }
		}

		/// <summary>
		/// Takes the bit position within a byte from the last address component, so a last
		/// component of 13 gives 13 % 8 = 5; a DT_BIT type overrides that with the variable's
		/// data-location bit number, which needs _variable to be set.
		/// </summary>
		public int BitOffset
		{
			get 
			{
				IDirectVariable dirVar= this.DirectVariable;
				if (dirVar != null)
				{
					_bitoffset = dirVar.Components[dirVar.Components.Length-1] % 8;
				}
				if(this._type != null && this._type.Class == TypeClass.DT_BIT)
					_bitoffset = this._variable.DataLocation.BitNr;
				return _bitoffset;
			}
			set
			{
				_bitoffset = value;
			}
		}

		/// <summary>
		/// Falls back to "Bit" when there is no type; otherwise looks up the enum field by value
		/// through reflection.
		/// </summary>
		public string TypeClassString
		{
			get
			{
				if (_stTypeClass != null)
					return _stTypeClass;
				if (_type == null)
					return "Bit";
				// The name declared first for the class (ToString() may give any of its aliases).
				return Array.Find(typeof(TypeClass).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static), f => f.GetValue(null).Equals(_type.Class)).Name;
			}
			set
			{
				_stTypeClass = value;
			}
		}

		public string GetTypeIecString(IScope scope)
		{
			if (_stIecTypeClass != null)
				return _stIecTypeClass;
			if (_type == null)
				return "BIT";
			if(_type.Class==TypeClass.Array)
				return GetArrayType(_type, scope);
			
			if (_libVersion >= s_version35350 && _type.Class == TypeClass.DT_REFERENCE)
			{
                string stBaseType = _type.BaseType.ToString();
				return "REFERENCE TO " + stBaseType;
			}

			else
			{
                return _type.ToString();
			}
		}

		public string TypeIecString
		{
            set { _stIecTypeClass = value; }
		}

		public string VariableType
		{
			get
			{
				return GetVariableType(_type);
			}
		}

		/// <summary>
		/// Maps a type class to the name of a runtime TypeClass constant; any class not listed
		/// throws InvalidOperationException.
		/// </summary>
		private string GetIecTypeClass(TypeClass tc)
		{
			string stIecTypeClass;
			switch(tc)
			{
				case TypeClass.DT_BIT:
					stIecTypeClass= "TYPE_BIT";
					break;
				case TypeClass.DT_BOOL:
					stIecTypeClass= "TYPE_BOOL";
					break;
				case TypeClass.DT_BYTE:
				case TypeClass.DT_WORD:
				case TypeClass.DT_DWORD:
				case TypeClass.DT_LWORD:
				case TypeClass.DT_SINT:
				case TypeClass.DT_INT:
				case TypeClass.DT_DINT:
				case TypeClass.DT_LINT:
				case TypeClass.DT_USINT:
				case TypeClass.DT_UINT:
				case TypeClass.DT_UDINT:
				case TypeClass.DT_ULINT: 
				case TypeClass.DT_REAL:  
				case TypeClass.DT_LREAL: 
				case TypeClass.DT_TIME:
				case TypeClass.DT_DATE:
                case TypeClass.DT_LTIME:
				case TypeClass.DT_STRING:
				case TypeClass.DT_WSTRING:
					// The DT_ prefix of the enum name is dropped, so DT_INT yields TYPE_INT.
					stIecTypeClass= "TYPE_" + tc.ToString().Substring(3).ToUpperInvariant();
					break;
				// These classes carry the class of the node's own base type; the recursion reads
				// _type.BaseType rather than a base of tc.
				case TypeClass.DT_ARRAY_LENGTH:
				case TypeClass.EtherCAT_Address:
					stIecTypeClass= GetIecTypeClass(_type.BaseType.Class);
					break;
				case TypeClass.DT_DATE_AND_TIME:
					stIecTypeClass= "TYPE_DATEANDTIME";
					break;
				case TypeClass.DT_TOD:
					stIecTypeClass= "TYPE_TIMEOFDAY";
					break;
				case TypeClass.DT_STRUCT:
					stIecTypeClass= "TYPE_USERDEF";
					break;
				case TypeClass.DT_REFERENCE:
					if(_libVersion>=s_version35350)
						stIecTypeClass= "TYPE_REFERENCE";
					else
						stIecTypeClass= "TYPE_POINTER";
					break;
				case TypeClass.DT_POINTER:
					stIecTypeClass="TYPE_POINTER";
					break;
				case TypeClass.Array:
					stIecTypeClass="TYPE_ARRAY";
					break;
				default:
					throw new InvalidOperationException("Invalid type class");
			}
			return stIecTypeClass;
		}
		/// <summary>
		/// Always returns the full qualified constant name; a set override is only the last part,
		/// for example "TYPE_REFERENCE".
		/// </summary>
		public string TypeId
		{
			get
			{
				if (_stTypeId != null)
					return "IecVarAccessLibrary.IBaseLibrary.TypeClass." + _stTypeId;
				
				string stIecTypeClass;
				if(_type==null)
					stIecTypeClass= "TYPE_BIT";
				else
					stIecTypeClass= GetIecTypeClass(_type.Class);
				
				return "IecVarAccessLibrary.IBaseLibrary.TypeClass." + stIecTypeClass;
			}
			set{ _stTypeId = value; }
		}
		#endregion

		/// <summary>
		/// Returns the size stored by AddTypeNodes or an earlier init-code pass; the scope argument
		/// is not used.
		/// </summary>
		public int DetermineSize(IScope scope)
		{
            return Size;
		}

		/// <summary>
		/// Bit, bool, string, array and struct need no byte swap and give 0, WSTRING swaps in
		/// 2-byte units, and every other class swaps its whole size. Requires _type to be set.
		/// </summary>
		public int DetermineSwapSize(IScope scope)
		{
			switch(_type.Class)
			{
				case TypeClass.DT_BIT:
				case TypeClass.DT_BOOL:
				case TypeClass.DT_STRING:
				case TypeClass.Array:
				case TypeClass.DT_STRUCT:
					return 0;
				case TypeClass.DT_WSTRING:
					return 2;
				default:
					return DetermineSize(scope);
			}
		}

		/// <summary>
		/// Recurses into the base signature first, so inherited members are listed before the
		/// signature's own members; the recursion ends when the scope yields null for the base id.
		/// </summary>
		public void GetAllVariables(LList<IVariable> variables, ISignature sign, IScope scope)
		{
			ISignature baseSign = scope[sign.BaseSignatureId];
			if(baseSign != null)
				this.GetAllVariables(variables, baseSign, scope);
			foreach (IVariable var in sign.All)
			{
				variables.Add(var);
			}
		}

        /// <summary>
        /// Convenience overload that passes no list for global property nodes.
        /// </summary>
        public void AddTypeNodes(ICompileContext comcon, IScope scope, SymbolConfigSignatureTable signsTable, LList<ISymbolConfigSignature> selectionTypeSignatures, LDictionary<string, SymbolTypeNode> dictTypes, LList<SymbolTypeNode> types, LDictionary<string, SymbolPathEntry> toplevelVars2Entry, bool bVarStaticAllowed, ref bool bObjectModified)
        {
            AddTypeNodes(comcon, scope, signsTable, selectionTypeSignatures, dictTypes, types, toplevelVars2Entry, null, bVarStaticAllowed, ref bObjectModified);
        }

        /// <summary>
        /// Convenience overload whose maximum element size result is thrown away.
        /// </summary>
        public void AddTypeNodes(ICompileContext comcon, IScope scope, SymbolConfigSignatureTable signsTable, LList<ISymbolConfigSignature> selectionTypeSignatures, LDictionary<string, SymbolTypeNode> dictTypes, LList<SymbolTypeNode> types, LDictionary<string, SymbolPathEntry> toplevelVars2Entry, LList<SymbolTypeNode> typesGlobalProperties, bool bVarStaticAllowed, ref bool bObjectModified)
        {
            int max = 0;
            AddTypeNodes(comcon, scope, signsTable, selectionTypeSignatures, dictTypes, types, toplevelVars2Entry, typesGlobalProperties, bVarStaticAllowed, ref bObjectModified, ref max);
        }

        /// <summary>
        /// Fills dictTypes and types with a node for every type reachable from this one, keyed by
        /// generated name so each name is added once, and sets _size. maxGlobalElementSize is
        /// raised to the largest element size seen, and bObjectModified is passed on to the
        /// symbolic access checks. A null type adds nothing.
        /// </summary>
        public void AddTypeNodes(ICompileContext comcon, IScope scope, SymbolConfigSignatureTable signsTable, LList<ISymbolConfigSignature> selectionTypeSignatures, LDictionary<string, SymbolTypeNode> dictTypes, LList<SymbolTypeNode> types, LDictionary<string, SymbolPathEntry> toplevelVars2Entry, LList<SymbolTypeNode> typesGlobalProperties, bool bVarStaticAllowed, ref bool bObjectModified, ref int maxGlobalElementSize)
        {
            if (_type == null)
                return;

            switch(_type.Class)
            {
				// A reference node takes the size of the referenced type.
				case TypeClass.DT_REFERENCE:
					// base type
					ICompiledType refType = ((IReferenceType)_type).Base as ICompiledType;
					_size = refType.Size(scope);
					break;
                case TypeClass.Array:
                    {
						// base type
						ICompiledType baseType = ((IArrayType)_type).Base as ICompiledType;
						// The element type's generated name is the dictionary key; the same
						// element type used by several arrays gets one node.
						string name = GetVariableName(baseType, _variable, scope);
                        if (!dictTypes.ContainsKey(name))
                        {
                            SymbolTypeNode node = new SymbolTypeNode(_libVersion, scope);
							node.Type= baseType;

                            // base type
                            node.AddTypeNodes(comcon, scope, signsTable, selectionTypeSignatures, dictTypes, types, toplevelVars2Entry, typesGlobalProperties, bVarStaticAllowed, ref bObjectModified, ref maxGlobalElementSize);

                            // Checked again because the recursive call may already have added a
                            // node under the same name.
                            if (!dictTypes.ContainsKey(name))
                            {
                                dictTypes.Add(name, node);
                                types.Add(node);
                            }
                        }
                        _size = _type.Size(scope);
                        break;
                    }
                case TypeClass.DT_STRUCT:
                    // Struct members come from the signature that the scope returns for the type's
                    // signature id.
                    int signId = ((IUserdefType)_type).SignatureId;
                    ISignature2 sign = (ISignature2)scope[signId];

                    LList<IVariable> variables = new LList<IVariable>();
                    _size = _type.Size(scope);

                    // A signature with the Reference flag gets a placeholder node without a type
                    // or variable, whose name, class, IEC string and type id are all set
                    // explicitly; its members are not walked.
                    if (sign.GetFlag(SignatureFlag.Reference))
                    {
                        string stName = GetVariableName(Type, _variable, _scope);
                        if (!dictTypes.ContainsKey(stName))
                        {
                            SymbolTypeNode newnode = new SymbolTypeNode(_libVersion, _scope);
                            newnode.Type = null;
                            newnode.Variable = null;
                            newnode.VariableName = stName;
                            newnode.TypeClassString = "Reference";
                            newnode.TypeIecString = Type.ToString();
                            if (_libVersion >= SymbolTypeNode.s_version33120)
                                newnode.TypeId = "TYPE_REFERENCE";
                            else
                                newnode.TypeId = "TYPE_POINTER";

                            if (!dictTypes.ContainsKey(stName))
                            {
                                dictTypes.Add(stName, newnode);
                                types.Add(newnode);
                            }
                        }
                    }
                    else
                    {
						// determine native alignment
						int nMaxNativeSize= 0;
						int nVariableNativeSize= 0;
						GetAllVariables(variables, sign, scope);
						SymbolAccess access;
                        foreach (IVariable2 var in variables)
                        {
                            // Only members with symbolic access are walked; the access level comes
                            // back in access for the path entries below.
                            if (SymbolConfigObject.IsDataTypeVariableWithSymbolicAccess(comcon, sign, var, signsTable, out access, ref bObjectModified))
                            {
                                if (bObjectModified)
                                    SymbolConfigObject.GetChangedSignature(sign, var, signsTable, selectionTypeSignatures);

                                string name = "";
                                try
                                {
                                    name = GetVariableName(var.CompiledType, var, scope);
                                }
                                catch (Exception ex)
                                {
                                    // A failure to name a member becomes a message prefixed with
                                    // signature and member name, and the member is skipped.
                                    // Severity is Info when the exception text equals the
                                    // localized no-property-attributes text, otherwise Error.
                                    string stMessage = string.Format("{0}.{1}: {2}", sign.NameExpression.ToString(), var.OrgName, ex.Message);
                                    IMessageCategory cat = SymbolConfigObject.CompilerMessageCategory;
                                    if (cat == null)
                                        cat = SymbolConfigObject.MessageCategory;
                                    
                                    Severity sev = Severity.Error;
                                    
                                    string stRelatedText;
                                    stRelatedText = string.Format(Strings.GetString("SymbolConfig.Error.NoPopertyAttributes"));
                                    if (ex.Message == stRelatedText)
                                        sev = Severity.Info;

                                    IMessage msg = new SymbolconfigurationMessage(stMessage, Guid.Empty, sev);
                                    PELTELOR.ElreVia.Core.SystemInstances.MessageStorage.AddMessage(cat, msg);
                                    continue;
                                }

                                SymbolTypeNode node = null;
                                // An empty name or a name already in the dictionary creates no
                                // node; the member's size then comes from its compiled type in the
                                // else branch.
                                if (name != "" && !dictTypes.ContainsKey(name))
                                {
                                    node = new SymbolTypeNode(_libVersion, scope);
                                    node.Type = var.CompiledType;
                                    node.Variable = var;
									
                                    // base type
                                    node.AddTypeNodes(comcon, scope, signsTable, selectionTypeSignatures, dictTypes, types, toplevelVars2Entry, typesGlobalProperties, true, ref bObjectModified, ref nMaxNativeSize);
									nVariableNativeSize= node._size;

                                    if (!dictTypes.ContainsKey(name))
                                    {
                                        dictTypes.Add(name, node);
                                        types.Add(node);
                                    }
                                    else
                                        node = null;
                                    if (_libVersion >= SymbolTypeNode.s_version35350 && var.Type.Class == TypeClass.DT_REFERENCE)
                                    {
                                        name = GetVariableName(var.CompiledType.BaseType, var, scope);
                                        // always create additional TD for base type of pointer:
                                        // need a TD with name T_REF_VAR for compatibility with .CLD
                                        // and another one (same childtypes) with name T_REF_BASETYPE if property is added to T_REF_BASETYPE type
                                        if (!dictTypes.ContainsKey(name) || var.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
                                        {
                                            node = new SymbolTypeNode(_libVersion, scope);
                                            node.Type = var.CompiledType.BaseType;
                                            node.Variable = var;
                                            // see comment above
                                            node.AddTypeNodes(comcon, scope, signsTable, selectionTypeSignatures, dictTypes, types, toplevelVars2Entry, typesGlobalProperties, true, ref bObjectModified, ref nMaxNativeSize);
                                            if (!dictTypes.ContainsKey(name))
                                            {
                                                dictTypes.Add(name, node);
                                                types.Add(node);
                                            }
                                            else if (typesGlobalProperties != null)
                                                typesGlobalProperties.Add(node);

                                            // When the base type is larger than the reference
                                            // element, the struct size grows by the difference.
                                            // Example: base 12 and element 8 at offset 4 (4 % 8 =
                                            // 4) give an extra 4, plus 4 % 4 = 0, so _size grows
                                            // by 4.
                                            int nSizeBase = var.CompiledType.BaseType.Size(scope);
                                            int nSizeElem = var.CompiledType.Size(scope);
                                            int nDataloc = var.DataLocation.Offset % nSizeElem;
                                            if (nSizeBase > nSizeElem)
                                            {
                                                // type is actually bigger when property exists
                                                int nElemExtraSize = nSizeBase - nSizeElem;
                                                if (nDataloc > 0)
                                                    _size += nElemExtraSize + (nElemExtraSize % nDataloc);
                                                else
                                                    _size += nElemExtraSize;
                                            }
                                        }
                                    }
                                }
                                else
                                    nVariableNativeSize = var.CompiledType.Size(scope);

                                // Only sizes of at most 8 count as a native alignment candidate.
                                if (nVariableNativeSize <= 8 && nVariableNativeSize > nMaxNativeSize)
									nMaxNativeSize= nVariableNativeSize;

								if (nMaxNativeSize > maxGlobalElementSize)
									maxGlobalElementSize= nMaxNativeSize;

                                // Global external members get no child type walk; they are
                                // recorded as path entries under the signature name instead.
                                if (var.HasFlag(VarFlag.GlobalExternal))
                                {
                                    // If such members are not allowed here, the node added for
                                    // this member is removed from both collections before the
                                    // exception, so no half-registered entry remains.
                                    if (!bVarStaticAllowed)
                                    {
                                        // cleanup in case of exception
                                        if (node != null)
                                        {
                                            dictTypes.Remove(name);
                                            types.Remove(node);
                                        }
                                        throw new Exception();
                                    }

                                    SymbolPathEntry parent;
                                    // Reuses the entry stored under the signature name only if it
                                    // is a SignaturePathEntry; otherwise a new one with a
                                    // case-insensitive member dictionary replaces it.
                                    if (!toplevelVars2Entry.TryGetValue(sign.OrgName, out parent) || !(parent is SignaturePathEntry))
                                    {
                                        SignaturePathEntry spe = new SignaturePathEntry(_libVersion);
                                        spe.Name = sign.OrgName;
                                        spe.Content = new LDictionary<string, SymbolPathEntry>(StringComparer.OrdinalIgnoreCase);
                                        toplevelVars2Entry[spe.Name] = spe;
                                        parent = spe;
                                    }

                                    VariablePathEntry vpe = new VariablePathEntry(_libVersion);
                                    vpe.Name = var.OrgName;
                                    vpe.Content = var;
                                    vpe.ModifiedNamespace = FatherName + "." + _variable;
                                    vpe.Access = access;
                                    vpe.Father = parent;
                                    ((LDictionary<string, SymbolPathEntry>)parent.Content)[vpe.Name] = vpe;

                                    // do not recurse on subchildren, class variables internally
                                    // are objects, not structs
                                    continue;
                                }
                            }
                        }

						// correct data type size alignment for old versions
						if (nMaxNativeSize > 0)
						{
							// Adds the difference in remainders modulo the largest native size.
							// Example: _size 10, type size 12, largest size 4 give 10 % 4 = 2 and
							// 12 % 4 = 0, so _size becomes 12.
							int nOldAlignment= _size % nMaxNativeSize;
							int nNewAlignment= _type.Size(scope) % nMaxNativeSize;
							if (nOldAlignment != nNewAlignment)
							{
								this._size+= Math.Abs(nOldAlignment - nNewAlignment);
							}
						}
                    }
                    break;
                // Simple types take their own size, and that size also raises
                // maxGlobalElementSize.
                default:
                    _size= _type.Size(scope);
					if (_size > maxGlobalElementSize)
						maxGlobalElementSize= _size;
					break;
            }
        }

		/// <summary>
		/// Writes declaration lines for this node into sb. With bAppendType and a non-empty name it
		/// declares the node variable itself; a struct also gets component arrays and a non-struct
		/// property leaf gets a property info entry.
		/// </summary>
		public void AddDeclarations(ICompileContext comcon, LStringBuilder sb, IScope scope, SymbolConfigSignatureTable datatypeSignsTable, bool bAppendType)
		{
			if (bAppendType && this.VariableName != "")
				sb.AppendFormat("\t{0} : {1};\n", this.VariableName, this.VariableType);

			if (_type != null &&
				_type.Class == TypeClass.DT_STRUCT)
			{
				int signId = ((IUserdefType)_type).SignatureId;
				ISignature2 sign = (ISignature2)scope[signId];

				LList<IVariable> variables = new LList<IVariable>();
				this.GetAllVariables(variables, sign, scope);
				// Both counts size the arrays declared below, so they must match the elements that
				// the init code fills.
				int validCount = 0;
				int validPropertyCount = 0;
                SymbolAccess dummyAccess;
				foreach (IVariable2 var in variables)
				{
                    if (SymbolConfigObject.IsDataTypeVariableWithSymbolicAccess(comcon, sign, var, datatypeSignsTable, out dummyAccess))
					{
						try
						{
							if (SymbolConfigObject.IsPropertyVariable(var))
								validPropertyCount++;
							validCount++;
						}
						catch (Exception)
						{
						}
					}
				}

				// A struct without accessible members gets no component arrays. Example: name T_S
				// with 3 members declares T_S_Components : ARRAY[0..2] OF the leaf type.
				if (validCount > 0)
				{
					if (_libVersion < s_version3220)
						sb.AppendFormat("\t{0}{3}Components : ARRAY[0..{1}] OF {2};\n", this.VariableName, validCount - 1,
								SymbolPathEntry.LEAFTYPE, SymbolTypeNode.NAME_SEPARATOR);
					else
						sb.AppendFormat("\t{0}{3}Components : ARRAY[0..{1}] OF {2};\n", this.VariableName, validCount - 1,
							SymbolPathEntry.SORTEDLEAFTYPE, SymbolTypeNode.NAME_SEPARATOR);
					sb.AppendFormat("\t{0}{3}ComponentsPtr : ARRAY[0..{1}] OF POINTER TO {2};\n", this.VariableName, validCount - 1,
						SymbolPathEntry.LEAFTYPEBASE, SymbolTypeNode.NAME_SEPARATOR);

					if (_libVersion >= s_version33010 && validPropertyCount >0)
					{
						sb.AppendFormat("\t{0}{3}PropertyInfo : ARRAY[0..{1}] OF {2};\n", this.VariableName, validPropertyCount - 1,
									SymbolPathEntry.PROPERTYINFO, SymbolTypeNode.NAME_SEPARATOR);
					}
				   
				}
			}
			else
			{
				try
				{
					if(_libVersion >= s_version33010 &&	SymbolConfigObject.IsPropertyVariable(this._variable))
					{
						// The name joins node name, father name and variable name with the
						// separator and is upper-cased as a whole line.
						string stLeaftype = string.Format("{0}{1}{2}{1}{3}{4}PROPERTYINFO : {5};\n",
							this.VariableName, SymbolTypeNode.NAME_SEPARATOR, this.FatherName, this._variable.Name, NAME_SEPARATOR, SymbolPathEntry.PROPERTYINFO);
						sb.AppendFormat("\t{0}", stLeaftype.ToUpper());
					}
				}
				catch(Exception)
				{
				}
			}
        }

        public string FatherName
        {
            get { return _fatherName; }
            set { _fatherName = value; }
        }

		/// <summary>
		/// Writes init assignments for this node's descriptor into sb and updates _size,
		/// _nativesize and _swapsize. The sizes written come from values that AddTypeNodes stored,
		/// so that must run first.
		/// </summary>
		public void AddInitcode(ICompileContext comcon, LStringBuilder sb, IScope scope, SymbolConfigSignatureTable datatypeSignsTable)
		{
			bool error = false;
			string name = this.QualifiedVariableName;

			// A null type is either a direct bit address or a placeholder reference node; both
			// return early.
			if (_type == null)
			{
				sb.AppendFormat("\t{0}._typeClass := {1};\n", name, this.TypeId);
				if (this.DirectVariable != null)
				{
					sb.AppendFormat("\t{0}._dwSize := {1};\n", name, 1);
					sb.AppendFormat("\t{0}._dwSwapSize := {1};\n", name, 0);
					if (_libVersion >= s_version33010 || (_libVersion >= s_version32230 && _libVersion < s_version3300))
					{
						sb.AppendFormat("\t{0}._byBitOffset := {1};\n", name, this.BitOffset);
					}
					_size= 1;
					_nativesize= 1;
					_swapsize= 0;
				}
                else
                {
                    if (_libVersion >= s_version33120)
                    {
                        sb.AppendFormat("\t{0}._typeClass := IecVarAccessLibrary.IBaseLibrary.TypeClass.TYPE_NONE;\n", name);
                    }
                    sb.AppendFormat("\t{0}._dwSize := {1};\n", name, 4);
                    sb.AppendFormat("\t{0}._dwSwapSize := {1};\n", name, 4);
                    _size= 4;
					_nativesize= 4;
					_swapsize= 4;
                        
                }
				return;
			}

			switch (_type.Class)
			{
				// The emitted size uses the stored size, and the node size is set to 1 only
				// afterwards, so the order of these lines matters.
				case TypeClass.DT_BIT:
					sb.AppendFormat("\t{0}._typeClass := {1};\n", name, this.TypeId);
					sb.AppendFormat("\t{0}._dwSize := {1};\n", name, this.DetermineSize(scope));
					sb.AppendFormat("\t{0}._dwSwapSize := {1};\n", name, this.DetermineSwapSize(scope));
					if (_libVersion >= s_version33010 || (_libVersion >= s_version32230 && _libVersion < s_version3300))
					{
						sb.AppendFormat("\t{0}._byBitOffset := {1};\n", name, this.BitOffset);
					}
					_size = 1;
					_nativesize = 1;
					_swapsize = this.DetermineSwapSize(scope);
					break;
				case TypeClass.DT_BOOL:
					// A BOOL mapped to a direct address without a size is handled like a bit,
					// including the bit offset; other BOOLs take the plain path.
					if (this.DirectVariable != null && this.DirectVariable.Size == DirectVariableSize.Undefined)
					{
						sb.AppendFormat("\t{0}._typeClass := {1};\n", name, this.TypeId);
						sb.AppendFormat("\t{0}._dwSize := {1};\n", name, this.DetermineSize(scope));
						sb.AppendFormat("\t{0}._dwSwapSize := {1};\n", name, this.DetermineSwapSize(scope));
						if (_libVersion >= s_version33010 || (_libVersion >= s_version32230 && _libVersion < s_version3300))
						{
							sb.AppendFormat("\t{0}._byBitOffset := {1};\n", name, this.BitOffset);
						}
						_size = 1;
						_nativesize = 1;
						_swapsize = this.DetermineSwapSize(scope);
					}
					else
					{
						sb.AppendFormat("\t{0}._typeClass := {1};\n", name, this.TypeId);
						sb.AppendFormat("\t{0}._dwSize := {1};\n", name, this.DetermineSize(scope));
						sb.AppendFormat("\t{0}._dwSwapSize := {1};\n", name, this.DetermineSwapSize(scope));
						_size = this.DetermineSize(scope);
						_nativesize = this.DetermineSize(scope);
						_swapsize = this.DetermineSwapSize(scope);
					}
					break;
				case TypeClass.Array:
					IArrayType arrayType = _type as IArrayType;
					IArrayDimension[] dimensions = arrayType.Dimensions;
					// The base descriptor is referenced by the element type's generated name,
					// which AddTypeNodes registered as a node.
					sb.AppendFormat("\t{0}._IBaseTypeDesc := {1};\n", name, GetVariableName(arrayType.Base as ICompiledType, _variable, _scope));
					sb.AppendFormat("\t{0}._dwNativeSize := {1};\n", name, this.DetermineSize(scope));
					sb.AppendFormat("\t{0}._iDimensions := {1};\n", name, dimensions.Length);
					// Element count is the product of all dimension lengths; bounds [1..3] and
					// [0..4] give 3 * 5 = 15. The error flag set by the bound lookups is not
					// checked.
					int arraySize = 1;
					for (int i = 0; i < dimensions.Length; i++)
					{
						int lowerBorder = dimensions[i].LowerBorderInt(ref error, scope);
						int upperBorder = dimensions[i].UpperBorderInt(ref error, scope);

						sb.AppendFormat("\t{0}._Dimension[{1}].MinRange := {2};\n", name, i, lowerBorder);
						sb.AppendFormat("\t{0}._Dimension[{1}].MaxRange := {2};\n", name, i, upperBorder);
						arraySize *= upperBorder - lowerBorder + 1;
					}
					// The byte size is computed at run time from the base descriptor's GetSize
					// rather than written as a constant.
					sb.AppendFormat("\t{0}._dwSize := {0}._IBaseTypeDesc.GetSize()*{1};\n", name, arraySize);
					_size = this.DetermineSize(scope);
					_nativesize = this.DetermineSize(scope);
					_swapsize = this.DetermineSwapSize(scope);
					break;
				case TypeClass.DT_STRUCT:
					int signId = ((IUserdefType)_type).SignatureId;
					ISignature2 sign = (ISignature2)scope[signId];

					LList<IVariable> variables = new LList<IVariable>();
					this.GetAllVariables(variables, sign, scope);
					int validCount = 0;
					int leafTypeSize = 0;
					int validPropertyCount = 0;

					// Each accepted member fills slot validCount of the components array and of
					// the pointer array, so the slots stay consecutive.
					string stLeaftype = name + NAME_SEPARATOR + "Components";
					string stLeaftypeArray = stLeaftype + "ptr";

                    SymbolAccess access;
					foreach (IVariable2 var in variables)
					{
                        if (SymbolConfigObject.IsDataTypeVariableWithSymbolicAccess(comcon, sign, var, datatypeSignsTable, out access))
						{
							// Members with the VariableAndFieldinitdecl, TaskInfo or Const flags
							// get no entry.
							if(!var.GetFlag(VarFlag.VariableAndFieldinitdecl) && !var.GetFlag(VarFlag.TaskInfo) &&!var.GetFlag(VarFlag.Const))
							{
								try
								{
									// Its result is not used; an exception from the call skips the
									// member through the outer catch.
									SymbolConfigObject.IsPropertyVariable(var);

									if (var.GetFlag(VarFlag.GlobalExternal))
									{
										if (_libVersion < s_version3420)
											continue;
									
										sb.AppendFormat("\t{0}[{1}]._pAddress := ADR({2}ITF[{3}]);\n", stLeaftype, validCount,
											SymbolConfigObject.NAME_PREFIX + _type.ToString(), validPropertyCount);
										sb.AppendFormat("\t{0}[{1}]._accessRights := {2:d};\n", stLeaftype, validCount, access);

										sb.AppendFormat("\t{0}[{1}] := ADR({2}[{1}]);\n", stLeaftypeArray, validCount, stLeaftype);
										leafTypeSize+= var.CompiledType.Size(scope);
										validCount++;
										validPropertyCount++;
									}
									else
									{
										sb.AppendFormat("\t{0}[{1}]._Father := 0;\n", stLeaftype, validCount);
										sb.AppendFormat("\t{0}[{1}]._pstName := ADR('{2}');\n", stLeaftype, validCount, var.OrgName);
										try {
											// If no descriptor name can be generated, the catch
											// below skips the member, and validCount is not raised
											// for it.
											string type = "__Symbols." + GetVariableName(var.CompiledType, var, scope);
											sb.AppendFormat("\t{0}[{1}]._ITypeDesc := {2};\n", stLeaftype, validCount, type);
											if (SymbolConfigObject.IsPropertyVariable(var) == true)
											{
												if (_libVersion >= s_version33020)
												{
													sb.AppendFormat("\t{0}[{1}]._pAddress := ADR({2}[{3}]);\n", stLeaftype, validCount,
														this.QualifiedVariableName + NAME_SEPARATOR + "PropertyInfo", validPropertyCount);

													{
														string[] stPropPous = comcon.InstancePaths(sign, out IVariable[] variableInstances, out ISignature[] signaturesInstances);

															sb.AppendFormat("\t{{IF defined(variable:{0})}}\n", stPropPous[0] + ".__get" + var.OrgName);
															sb.AppendFormat("\t\t{0}[{1}].ppfGet := ADR({2}.__get{3});\n", this.QualifiedVariableName + NAME_SEPARATOR + "PropertyInfo", validPropertyCount, stPropPous[0], var.OrgName);
															sb.AppendLine("\t{END_IF}");
															sb.AppendFormat("\t{{IF defined(variable:{0})}}\n", stPropPous[0] + ".__set" + var.OrgName);
															sb.AppendFormat("\t\t{0}[{1}].ppfSet := ADR({2}.__set{3});\n", this.QualifiedVariableName + NAME_SEPARATOR + "PropertyInfo", validPropertyCount, stPropPous[0], var.OrgName);
															sb.AppendLine("\t{END_IF}");
															validPropertyCount++;
													}
												}
												else
												{
													//leaf is property and runtime doesn't support new property feature
													string stErrormsgProperty = string.Format(Strings.GetString("SymbolConfig.Error.PropertyNotSupported"), ((IVariable)this._variable).OrgName + "." + ((IVariable)var).OrgName);
													appendError(sb, stErrormsgProperty);
												}
											}
											else
											{
												// For plain members the address field holds the byte
												// offset of the member within the struct.
												sb.AppendFormat("\t{0}[{1}]._pAddress := {2};\n", stLeaftype, validCount, var.DataLocation.Offset);
											}
											sb.AppendFormat("\t{0}[{1}]._accessRights := {2:d};\n", stLeaftype, validCount, access);

											sb.AppendFormat("\t{0}[{1}] := ADR({2}[{1}]);\n", stLeaftypeArray, validCount, stLeaftype);
											validCount++;
										} catch (Exception) { /* could not find _ITypeDescr */ }
									}
								}
								catch (Exception) { /* is not a available property */ }
							}
						}
					}

					// The struct descriptor is filled only if some component was written; both the
					// size and native size come from the size that AddTypeNodes computed.
					if (validCount > 0)
					{
						sb.AppendFormat("\t{0}._dwSize := {1};\n", name, this.Size);
						sb.AppendFormat("\t{0}._dwNativeSize := {1};\n", name, this.Size);
						sb.AppendFormat("\t{0}._iComponents := {1};\n", name, validCount);
						sb.AppendFormat("\t{0}._Components := ADR({0}{1}ComponentsPtr);\n", name, NAME_SEPARATOR);
						_nativesize = _size;
						_swapsize = this.DetermineSwapSize(scope);
					}
					break;
				case TypeClass.DT_REFERENCE:
					sb.AppendFormat("\t{0}._typeClass := {1};\n", name, this.TypeId);
					if (_libVersion >= s_version33120)
						sb.AppendFormat("\t{0}._typeFlags := IecVarAccessLibrary.SymbolicVarsBase.TypeFlags.TYPEFLAG_REFERENCE;\n", name);
					if (_libVersion >= s_version35350)
					{
						sb.AppendFormat("\t{0}._IBaseTypeDesc := {1};\n", name, GetVariableName(_type.BaseType, _variable, scope));
						sb.AppendFormat("\t{0}._dwSize := {1};\n", name, this.DetermineSize(scope));
						sb.AppendFormat("\t{0}._dwSwapSize := {1};\n", name, this.DetermineSwapSize(scope));
					}
					else
					{
						sb.AppendFormat("\t{0}._dwSize := {1};\n", name, this.DetermineSize(scope));
						sb.AppendFormat("\t{0}._dwSwapSize := {1};\n", name, this.DetermineSwapSize(scope));
						_size = this.DetermineSize(scope);
						_nativesize = this.DetermineSize(scope);
						_swapsize = this.DetermineSwapSize(scope);
					}
						break;
                case TypeClass.EtherCAT_Address:
					sb.AppendFormat("\t{0}._typeClass := {1};\n", name, this.TypeId);
					sb.AppendFormat("\t{0}._dwSize := {1};\n", name, this.DetermineSize(scope));
					sb.AppendFormat("\t{0}._dwSwapSize := {1};\n", name, this.DetermineSwapSize(scope));
					_size = this.DetermineSize(scope);
					_nativesize = this.DetermineSize(scope);
					_swapsize = this.DetermineSwapSize(scope);
					break;
                default:
					sb.AppendFormat("\t{0}._typeClass := {1};\n", name, this.TypeId);
					sb.AppendFormat("\t{0}._dwSize := {1};\n", name, this.DetermineSize(scope));
					sb.AppendFormat("\t{0}._dwSwapSize := {1};\n", name, this.DetermineSwapSize(scope));
					_size = this.DetermineSize(scope);
					_nativesize = this.DetermineSize(scope);
					_swapsize = this.DetermineSwapSize(scope);
					break;
			}
			return;
		}

		public Version LibVersion
		{ 
			get { return _libVersion; }
		}
		
		void appendError(LStringBuilder sb, string stErrorText)
		{
			sb.AppendLine(string.Format("{{error '{0}' show_compile}}", stErrorText));
		}
		/// <summary>
		/// Overwrites the version shared by every node and by GetVariableName.
		/// </summary>
		public static void SetLibVersion(Version libVersion)
		{
			_libVersion= libVersion;
		}
		#region private static helper methods

		/// <summary>
		/// Builds an IEC array declaration and writes "null" for a missing bound; bounds [1..3] and
		/// [0..4] give "ARRAY [1..3, 0..4] OF " plus the element type string.
		/// </summary>
		private static string GetArrayType(ICompiledType type, IScope scope)
		{
			bool error = false;
			IArrayType arrayType= type as IArrayType;
			string declaration = "ARRAY [";
			bool first = true;
			foreach (IArrayDimension dim in arrayType.Dimensions)
			{
				if (!first)
					declaration += ", ";
				if (dim.LowerBorder == null)
					declaration += "null";
				else
					declaration += dim.LowerBorderInt(ref error, scope);
				declaration += "..";
				if (dim.UpperBorder == null)
					declaration += "null";
				else
					declaration += dim.UpperBorderInt(ref error, scope);
				first = false;
			}
			declaration += "] OF " + type.BaseType;

			return declaration;
		}
		/// <summary>
		/// Derives a node name "T_" plus a type string, checked in order: direct bit address,
		/// DT_BIT, property, reference, array, then the type string itself. Reads the static
		/// _libVersion, so the result depends on the last version set.
		/// </summary>
		public static string GetVariableName(ICompiledType type, IVariable variable, IScope scope)
		{

			IDirectVariable address = null;
			if(variable!=null)
				address= variable.Address as IDirectVariable;
            LStringBuilder name = new LStringBuilder();
            name.Append("T" + NAME_SEPARATOR);
            string typeString;
			// Address example: "%IX4.5" gives "BIT%IX4.5"; the text between "%" and the last dot
			// is replaced by "X", which gives "BIT%X.5".
			if (address != null && address.Size == DirectVariableSize.Undefined &&
				(_libVersion >= s_version33010 || (_libVersion >= s_version32230 && _libVersion < s_version3300)))
			{
				// new: generate IDirectVariables _only_ if extended mapping info is available
				typeString = "BIT" + address.ToString();
				// replace e.g. "BIT%IX4.5" by "BIT%X.5"
				int startIndex = typeString.IndexOf("%") + 1;
				int lastDot = typeString.LastIndexOf(".");
				typeString = typeString.Remove(startIndex, lastDot - startIndex);
				typeString = typeString.Insert(startIndex, "X");
			}
            else if(type.Class == TypeClass.DT_BIT &&
				(_libVersion >= s_version33010 || (_libVersion >= s_version32230 && _libVersion < s_version3300)))
			{
				// new: generate IDirectVariables _only_ if extended mapping info is available
				typeString= "BIT%X." + variable.DataLocation.BitNr;
			}
			else if (_libVersion >= s_version33010 && variable!= null && SymbolConfigObject.IsPropertyVariable(variable) == true)
				typeString= type.ToString() + NAME_SEPARATOR + "PROPERTY";
			else if (_libVersion >= s_version35350 && type.Class == TypeClass.DT_REFERENCE)
				typeString= type.ToString() + NAME_SEPARATOR + "REF";
			else if (type.Class == TypeClass.Array)
				typeString= GetArrayType(type, scope);
			else
				// default behaviour: just use plain typeClass/size/...
				typeString= type.ToString();

			// Letters and digits are copied and every other character becomes the separator:
			// "BIT%X.5" gives "T_BIT_X_5", and "ARRAY [1..3] OF INT" gives
			// "T_ARRAY__1__3__OF_INT".
			for (int i = 0; i < typeString.Length; ++i)
			{
				if (char.IsLetterOrDigit(typeString[i]))
					name.Append(typeString[i]);
				else if (NAME_SEPARATOR == "__" || NAME_SEPARATOR == "_")
					name.Append(NAME_SEPARATOR);
			}

			return name.ToString();
		}
        #endregion
        public string GetVariableType(ICompiledType type)
        {
			// With no type, a direct address in the supported version range gets the bit
			// descriptor and anything else the simple one.
			if (type == null)
			{
				if(_libVersion >= s_version33010 || (_libVersion >= s_version32230 && _libVersion < s_version3300))
				{
					// new: use override for Bit variables
					if(this.DirectVariable!=null)
						return "IecVarAccessLibrary.SymbolicVarsBase.TypeDesc_Simple_Bit";
				}
				return "IecVarAccessLibrary.SymbolicVarsBase.TypeDesc_Simple";
			}
			switch (type.Class)
			{
				case TypeClass.Array:
					return "IecVarAccessLibrary.SymbolicVarsBase.TypeDesc_Array";

				case TypeClass.DT_STRUCT:
					return "IecVarAccessLibrary.SymbolicVarsBase.TypeDesc_Struct";

				case TypeClass.DT_BIT:
					if(_libVersion >= s_version33010 || (_libVersion >= s_version32230 && _libVersion < s_version3300))
						return "IecVarAccessLibrary.SymbolicVarsBase.TypeDesc_Simple_Bit";
					goto default;
				
				case TypeClass.DT_BOOL:
					if(this.DirectVariable!=null && this.DirectVariable.Size == DirectVariableSize.Undefined && (_libVersion >= s_version33010 || (_libVersion >= s_version32230 && _libVersion < s_version3300)))
						return "IecVarAccessLibrary.SymbolicVarsBase.TypeDesc_Simple_Bit";
					goto default;

				case TypeClass.DT_REFERENCE:
					if (_libVersion >= s_version35350)
						return "IecVarAccessLibrary.SymbolicVarsBase.TypeDesc_Reference";
					goto default;
					
				default:
					if (_libVersion >= s_version33010 && _variable != null && SymbolConfigObject.IsPropertyVariable(_variable) == true)
						return "IecVarAccessLibrary.SymbolicVarsBase.TypeDesc_Property";
					return "IecVarAccessLibrary.SymbolicVarsBase.TypeDesc_Simple";
			}    
        }
    }
}
