/*
 * Generates the source text of methods for generated visualization classes and returns each method
 * as a string built with a StringBuilder. Each public generator writes a method header, opens the
 * body using the converter context's shared IIndentation, and pairs AddTry with AddCatch around
 * the generated statements. The tree-based generators add the try/catch only when a tree is given.
 * The setter, multiple-usage and animation generators flatten the type node tree through
 * GetBasicTypeNodesAndArrayTypeNodes, then emit one branch per node that looks up the node's CRC
 * id as a key in a runtime hashtable. The indentation object is shared mutable state, so every
 * increment must be matched by a decrement before a generator returns.
 */
namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter.VisualElem
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Text;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.IECCodeConverter;
	using PELTELOR.ElreVia.VisualElem;

	/// <summary>
	/// Every member is static, so the abstract class serves only as a holder for these generator
	/// helpers.
	/// </summary>
	internal abstract class GenericAccessGenerator
	{
		#region GenericExecute

		/// <summary>
		/// Generate the ExecuteGeneric method
		/// </summary>
		internal static string GetGenericExecuteMethod(IConverterContext converterContext, ISignature signature)
		{
			// The emitted ExecuteGeneric takes a method name and a hashtable of parameters. It
			// dispatches to the sub-signature whose EventSink2 attribute value matches that name,
			// then calls it with arguments read from the hashtable.
			StringBuilder sb = new StringBuilder();
			// The shared indentation goes up once at the body brace and once in AddTry. AddCatch
			// lowers it once, and the closing brace lowers it again, so it ends at the level it
			// started.
			IIndentation indentation = converterContext.Indent;

			// Method definition
			sb.AppendLine(string.Format("{0}public void {1}({2} stMethod, {3} htParameters, {4})",
				indentation.Indent,
				"ExecuteGeneric", converterContext.TargetLanguageSpecials.NativeStringType, converterContext.TargetLanguageSpecials.HashtableType, converterContext.Utilities.GetGlobalContextParameterDeclaration(converterContext, false)));
			
			// Method body
			sb.Append(indentation.Indent).AppendLine("{");
			indentation.IncrementIndentation();
			AddTry(sb, indentation);
			// The name is lowercased at runtime, and each EventSink2 value is lowercased with
			// ToLowerInvariant at generation time. Matching is therefore case-insensitive: a call
			// with "OnClick" reaches a handler whose attribute value is "onClick".
			sb.Append(indentation.Indent).AppendLine(string.Format("stMethod = stMethod.{0}();",converterContext.TargetLanguageSpecials.StringToLowerMethod));
			// Without sub-signatures the emitted try block holds only the lowercasing statement,
			// so the generated method dispatches nothing.
			if (signature.SubSignatures != null && signature.SubSignatures.Length > 0)
			{
				// The first emitted branch uses "if" and every later one uses "else if", so at
				// most one handler runs per call. Sub-signatures without EventSink2 emit nothing
				// and leave the keyword unchanged.
				string stFirstIf = "if";
				ISignature subsignature = null;
				for(int i = 0; i < signature.SubSignatures.Length; i++)
				{
					subsignature = signature.SubSignatures[i];
					if(subsignature.HasAttribute("EventSink2"))
					{
						sb.Append(indentation.Indent).AppendLine(string.Format("{0} (stMethod.{1}(\"{2}\"))", 
							stFirstIf, converterContext.TargetLanguageSpecials.StringEqualsMethod, subsignature.GetAttributeValue("EventSink2").ToLowerInvariant()));
						sb.Append(indentation.Indent).AppendLine("{");
						indentation.IncrementIndentation();
						// When AllInputs is null, the branch braces are emitted with nothing
						// inside, so a matching name runs no call.
						if(subsignature.AllInputs != null)
						{
							IDataType dataType = null;
							StringBuilder sbPars = new StringBuilder();
							int nParamNumber = 0;
							for (int j = 0; j < subsignature.AllInputs.Length; j++)
							{
								//ignore non user inputs
								if (!(subsignature.AllInputs[j].Name.StartsWith("__")))
								{
									// Inputs whose names begin with "__" are skipped and the rest
									// are numbered from 1 in declaration order. For example,
									// inputs __en, a and b produce param1 from key "a" and param2
									// from key "b".
									dataType = converterContext.DataTypeFactory.GetDataType(subsignature.AllInputs[j].Type);
									nParamNumber++;
									// Each parameter is read with the lowercased input name as the
									// hashtable key and cast to the input's generated type. A
									// missing key or a value of another type fails at runtime
									// inside the emitted try and reaches the emitted catch.
									sb.Append(indentation.Indent).AppendLine(string.Format("{0} param{1} = ({0})htParameters{2}\"{3}\"{4};", dataType.GetCode(converterContext), nParamNumber, converterContext.TargetLanguageSpecials.HashtableAccessPrefix, subsignature.AllInputs[j].Name.ToLowerInvariant(), converterContext.TargetLanguageSpecials.HashtableAccessSuffix));
									sbPars.Append(string.Format("param{0}, ", nParamNumber));
								}
							}
							// After a kept input sbPars still ends with ", "; the global context
							// argument appended here follows that separator in the emitted call.
							converterContext.Utilities.AddGlobalContextParameter((StringBuilder)sbPars, converterContext, false);
							// The call target is the sub-signature name normalized as a method
							// identifier. The argument list is the numbered params followed by the
							// global context argument.
							sb.Append(indentation.Indent).AppendLine(string.Format("{0}({1});", converterContext.IdentifierGenerator.GetNormalizedIdentifier(subsignature.Name, IdentifierType.Method),sbPars.ToString()));
						}
						indentation.DecrementIndentation();
						sb.Append(indentation.Indent).AppendLine("}");
						// Set only after a branch has actually been emitted, so a leading run of
						// non-EventSink2 sub-signatures does not produce an "else if" without a
						// preceding "if".
						stFirstIf = "else if";
					}
				}
			}
			// No extra message is passed, so the emitted catch only prints the stack trace.
			AddCatch(sb, indentation, converterContext, null);
			indentation.DecrementIndentation();
			sb.Append(indentation.Indent).AppendLine("}");
			
			return sb.ToString();
		}

		#endregion

		#region MultipleUsage

		/// <summary>
		/// CreateMultipleUsageInstance is called to cause all MultipleUsageElements to build up their complete TypeTree
		/// </summary>
		internal static string GetCreateMultipleUsageInstanceMethod(IConverterContext converterContext, ITypeNodeTree typeNodeTree, string stVirtualModifier, ISignature signature)
		{
			#region method modifier
			// Emits CreateMultipleUsageInstances(values, global context). stVirtualModifier is
			// placed between "public" and "void", so an empty string yields a plain public method.
			StringBuilder sb = new StringBuilder();
			IIndentation indentation = converterContext.Indent;

			// Method definition
			sb.AppendLine(string.Format("{0}public {1} void {2}({3} values, {4})",
				indentation.Indent,
				stVirtualModifier, "CreateMultipleUsageInstances", converterContext.TargetLanguageSpecials.HashtableType, converterContext.Utilities.GetGlobalContextParameterDeclaration(converterContext, false)));

			// Method body
			sb.Append(indentation.Indent).AppendLine("{");
			indentation.IncrementIndentation();

			// With a null tree the body stays empty and no try/catch is emitted.
			if (typeNodeTree != null)
			{
				// The DWORD data type is used only to render each node's CRC id as a key object
				// through GetObjectVariable, with an "L" suffix marking a long literal.
				IDataType dataType = converterContext.DataTypeFactory.GetDataType(TypeClass.DWord);
				// The key variable is declared before the try block, so it is in scope for the
				// whole generated body.
				sb.Append(indentation.Indent).AppendLine(string.Format("{0} key = null;", converterContext.TargetLanguageSpecials.ObjectType));
				AddTry(sb, indentation);
				// No variable declaration is passed, so only nodes from the tree are considered,
				// without input function block or child element list nodes.
				ITypeNode[] aryBasicTypeNodes = GetBasicTypeNodesAndArrayTypeNodes(converterContext, typeNodeTree, null);

				// Build Dictionary of all variables that are overridden in the Visualization
				// Key of Dictionary is the short name, Value of the Dictionary the user specified datatype (implict or explicitly assigned)
				// e.g.: Key=Var1, value=PELTELOR.ElreVia.Timebase
				Dictionary<string, string> htNodeNames = new Dictionary<string, string>();
				string key = null;
				string stTypeOfDataType = null;
				IDataType dt = null;
				IUtilities utilities = converterContext.Utilities;
				IUtilities2 utilities2 = utilities as IUtilities2;
				bool isExplicitOverride;

				// Maps each normalized variable name to the type code to construct. Variables come
				// from this signature first and then from its base signatures, and the ContainsKey
				// check keeps the first entry. A derived signature's type therefore wins over a
				// base signature's type for the same name.
				foreach (IVariable variable in GetAllSignatureVariables(signature, converterContext.CompileContext))
				{
					key = converterContext.IdentifierGenerator.GetNormalizedIdentifier(variable.OrgName, IdentifierType.TypeNode);
					isExplicitOverride = false;
					// When the utilities object also implements IUtilities2, the override check
					// and the type lookup receive the signature as well. Otherwise the older
					// two-argument overloads are used.
					if (utilities2 == null)
					{
						// old utilities
						if (utilities.IsExplicitlyOverridenDatatype(converterContext, variable))
						{
							isExplicitOverride = true;
							stTypeOfDataType = utilities.GetDataType(converterContext, variable);
						}
					}
					else
					{
						// IUtilities2
						if (utilities2.IsExplicitlyOverridenDatatype(converterContext, variable, signature))
						{
							isExplicitOverride = true;
							stTypeOfDataType = utilities2.GetDataType(converterContext, variable, signature);
						}
					}

					// Without an explicit override, the generated code of the variable's declared
					// data type is used as the type to construct.
					if (!isExplicitOverride)
					{
						dt = converterContext.DataTypeFactory.GetDataType(variable.Type);
						stTypeOfDataType = dt.GetCode(converterContext);
					}

					if (!htNodeNames.ContainsKey(key))
					{
						htNodeNames.Add(key, stTypeOfDataType);
					}
				}

				string stIIdentifierNodeName = null;
				string stIIdentifierType = null;
				// This global context argument text is passed to every emitted constructor call.
				string stTargetPlugin = converterContext.Utilities.GetGlobalContextParameter(converterContext, false);

				int i;
				for(i = 0; i <  aryBasicTypeNodes.Length; i++)
				{
					// Only nodes that belong to a multiple-usage node get a branch. Each branch
					// tests whether the runtime hashtable contains the node's CRC id, e.g. a node
					// with CRC id 4660 yields key text built from "4660L".
					if (TypeNodeUtilities.BelongsToMultipleUsageNode(aryBasicTypeNodes[i]))
					{
						sb.Append(indentation.Indent).AppendLine(string.Format("key = {0};",dataType.GetObjectVariable(converterContext, string.Format("{0}L", aryBasicTypeNodes[i].CRCIdNumber))));
						sb.Append(indentation.Indent).AppendLine(string.Format("if (values.{0}(key))", converterContext.TargetLanguageSpecials.HashtableContainsKeyMethod));
						sb.Append(indentation.Indent).AppendLine("{");
						indentation.IncrementIndentation();

						// A constructor call is emitted only when the node's root instance name is
						// a key of htNodeNames. Otherwise the emitted if-block has an empty body.
						stIIdentifierNodeName = TypeNodeUtilities.GetRootNodeInstanceName(converterContext, aryBasicTypeNodes[i]);
						stIIdentifierType = string.Empty;
						if (htNodeNames.ContainsKey(stIIdentifierNodeName))
						{
							stIIdentifierType = htNodeNames[stIIdentifierNodeName];
							sb.Append(indentation.Indent).AppendLine(string.Format("{0} = new {1}({2});", stIIdentifierNodeName, stIIdentifierType, stTargetPlugin));
						}
						
						indentation.DecrementIndentation();
						sb.Append(indentation.Indent).AppendLine("}");
					}
				}
				AddCatch(sb, indentation, converterContext, null);
			}
			indentation.DecrementIndentation();
			sb.Append(indentation.Indent).AppendLine("}");
			
			return sb.ToString();
			#endregion
		}

		/// <summary>
		/// Collects the variables of a signature and of its whole base chain. It follows
		/// BaseSignatureId until it reaches -1 or GetSignatureById returns null, and adds the
		/// derived signature's variables before those of its bases.
		/// </summary>
		private static IEnumerable<IVariable> GetAllSignatureVariables(ISignature signature, ICompileContext comcon)
		{
			Debug.Assert(signature != null, "sign != null");
			Debug.Assert(comcon != null, "comcon != null");
			System.Collections.Generic.List<IVariable> col = new System.Collections.Generic.List<IVariable>();
			while (signature != null)
			{
				col.AddRange(signature.All);
				if (-1 == signature.BaseSignatureId)
					signature = null;
				else
					signature = comcon.GetSignatureById(signature.BaseSignatureId);
			}
			return col;
		}

		#endregion

		#region Animation

		/// <summary>
		/// CreateAnimationInstance is called to cause all AnimationElements to build up their complete TypeTree. For this purpose they must be replaced by specifically generated classes
		/// </summary>
		internal static string GetCreateAnimationInstanceMethod(IConverterContext converterContext, ITypeNodeTree typeNodeTree, string stVirtualModifier, ISignature signature)
		{
			#region method modifier
			// Emits CreateAnimationInstances(values, global context). Its structure matches the
			// multiple-usage generator, but the type to create comes from a PointerVarCollection
			// rather than from the signature's variable overrides.
			StringBuilder sb = new StringBuilder();
			IIndentation indentation = converterContext.Indent;

			// Method definition
			sb.AppendLine(string.Format("{0}public {1} void {2}({3} values, {4})",
				indentation.Indent,
				stVirtualModifier, "CreateAnimationInstances", converterContext.TargetLanguageSpecials.HashtableType, converterContext.Utilities.GetGlobalContextParameterDeclaration(converterContext, false)));

			// Method body
			sb.Append(indentation.Indent).AppendLine("{");
			indentation.IncrementIndentation();

			if (typeNodeTree != null)
			{
				IDataType dataType = converterContext.DataTypeFactory.GetDataType(TypeClass.DWord);
				sb.Append(indentation.Indent).AppendLine(string.Format("{0} key = null;", converterContext.TargetLanguageSpecials.ObjectType));
				AddTry(sb, indentation);
				ITypeNode[] aryBasicTypeNodes = GetBasicTypeNodesAndArrayTypeNodes(converterContext, typeNodeTree, null);
				
				string stIIdentifierType = null;

				//build up collection of all pointers
				PointerVarCollection pointers = new PointerVarCollection(signature, converterContext, "Animation");
				string param = converterContext.Utilities.GetGlobalContextParameter(converterContext, false);
		
				for(int i = 0; i <  aryBasicTypeNodes.Length; i++)
				{
					if (TypeNodeUtilities.BelongsToAnimationNode(aryBasicTypeNodes[i]))
					{
						sb.Append(indentation.Indent).AppendLine(string.Format("key = {0};",dataType.GetObjectVariable(converterContext, string.Format("{0}L", aryBasicTypeNodes[i].CRCIdNumber))));
						sb.Append(indentation.Indent).AppendLine(string.Format("if (values.{0}(key))", converterContext.TargetLanguageSpecials.HashtableContainsKeyMethod));
						sb.Append(indentation.Indent).AppendLine("{");
						indentation.IncrementIndentation();

						// Each animation node's parent instance is created only if it is still
						// null at runtime. Several nodes sharing one parent therefore create it
						// once, and an instance that already exists is not replaced.
						string parent = TypeNodeUtilities.GetAnimationParentNodeInstanceName(converterContext, aryBasicTypeNodes[i]);
						sb.Append(indentation.Indent).AppendLine(string.Format("if (null == {0})", parent));
						sb.Append(indentation.Indent).AppendLine("{");
						indentation.IncrementIndentation();

						stIIdentifierType = string.Empty;
						// If no type is known for the parent, the emitted null check has an empty
						// body.
						if(pointers.TryGetType(parent, out stIIdentifierType))
						{
							sb.Append(indentation.Indent).AppendLine(string.Format("{0} = new {1}({2});", parent, stIIdentifierType, param));
						}

						indentation.DecrementIndentation();
						sb.Append(indentation.Indent).AppendLine("}");

						indentation.DecrementIndentation();
						sb.Append(indentation.Indent).AppendLine("}");
					}
				}
				AddCatch(sb, indentation, converterContext, null);
			}
			indentation.DecrementIndentation();
			sb.Append(indentation.Indent).AppendLine("}");
			
			return sb.ToString();
			#endregion
		}
		
		#endregion

		#region SetterMethod
		
		/// <summary>
		/// Determines if the given node is an enum node
		/// </summary>
		private static bool IsEnumTypeNode(IBasicTypeNode node)
		{
			Debug.Assert(node != null);

			// An IBasicTypeNode3 counts as an enum when it carries EnumInfo. Any other basic node
			// counts as one when its EnumValues array is non-empty.
			IBasicTypeNode3 node2 = node as IBasicTypeNode3;
			if(node2 != null)
			{
				return (node2.EnumInfo != null);
			}
			else
			{
				return (node.EnumValues.Length != 0);
			}
		}

		/// <summary>
		/// This method "asks" every individual TypeNode for a value of the VisuElemConfiguration and sets it into the corresponding TypeNode, and returns this information as string.
		/// </summary>
		internal static string GetSetterMethod(IConverterContext converterContext, ITypeNodeTree typeNodeTree, string stVirtualModifier, IVariableDeclaration variableDeclaration, string stLibraryPath)
		{
			#region method modifier
			// Emits SetValuesGeneric(values), which has no global context parameter. For each
			// collected node it builds an expression casting the runtime "value" to the node's
			// type, then emits a guarded assignment keyed by the node's CRC id.
			StringBuilder sb = new StringBuilder();
			IIndentation indentation = converterContext.Indent;

			// Method definition
			sb.AppendLine(string.Format("{0}public {1} void {2}({3} values)",
				indentation.Indent,
				stVirtualModifier, "SetValuesGeneric", converterContext.TargetLanguageSpecials.HashtableType));

			// Method body
			sb.Append(indentation.Indent).AppendLine("{");
			indentation.IncrementIndentation();

			if (typeNodeTree != null)
			{
				IDataType dataType = converterContext.DataTypeFactory.GetDataType(TypeClass.DWord);
				sb.Append(indentation.Indent).AppendLine(string.Format("{0} key = null;", converterContext.TargetLanguageSpecials.ObjectType));
				// Both key and value are declared outside the try block because the catch message
				// built below prints them.
				sb.Append(indentation.Indent).AppendLine(string.Format("{0} value = null;", converterContext.TargetLanguageSpecials.ObjectType));
				AddTry(sb, indentation);
				// The variable declaration is passed here, so nodes for the input function block
				// and the child element list are appended after the tree nodes.
				ITypeNode[] aryBasicTypeNodes = GetBasicTypeNodesAndArrayTypeNodes(converterContext, typeNodeTree, variableDeclaration);
				IDataType tempDataType = null;
				string stMappingAssignment = null;
				IArray arrayDataType = null;
				for(int i = 0; i <  aryBasicTypeNodes.Length; i++)
				{
					// Nodes marked TypeAssignDest or SizeAssignDest get no setter branch at all.
					if (!aryBasicTypeNodes[i].Attributes.HasAttribute("TypeAssignDest") &&
						!aryBasicTypeNodes[i].Attributes.HasAttribute("SizeAssignDest"))
					{
						// The first attempt is the generic cast of the node's type class. The
						// chain below runs only when that cast comes back null or empty.
						tempDataType = converterContext.DataTypeFactory.GetDataType(aryBasicTypeNodes[i].Type.Class);
						// setter for IComplexElementCall
						if (aryBasicTypeNodes[i].Attributes.HasAttribute("visucodeconversion_complexelement_initprovider"))
						{
							// Nodes marked as complex element init providers are cast to the fully
							// qualified IComplexElementCall interface instead of their own type.
							stMappingAssignment = string.Format("({0})value", converterContext.Utilities.GetFullyQualified(converterContext, "PELTELOR.ElreVia.VisuGenerated", "IComplexElementCall"));
						}
						else
						{
							stMappingAssignment = tempDataType.GetObjectCast(converterContext, new TypeNodeTypeInformation(aryBasicTypeNodes[i], stLibraryPath), "value");
						}

						if (String.IsNullOrEmpty(stMappingAssignment))
						{
							//LocalVarTypeNode taken as a basic node in this case
							if (aryBasicTypeNodes[i] is TypeNode.LocalVarTypeNode)
							{
								TypeNode.LocalVarTypeNode lvTypeNode = (TypeNode.LocalVarTypeNode)aryBasicTypeNodes[i];
								stMappingAssignment = lvTypeNode.GetObjectCast("value");
							}
							else if (aryBasicTypeNodes[i].Type.Class == TypeClass.Userdef && aryBasicTypeNodes[i] is IBasicTypeNode)
							{
								IBasicTypeNode btn = (IBasicTypeNode)aryBasicTypeNodes[i];
								if (IsEnumTypeNode(btn))
								{
									stMappingAssignment = HandleEnum(converterContext, btn, stLibraryPath);
								}
							}
							else if (aryBasicTypeNodes[i].Type.Class == TypeClass.Pointer)
							{
								// Pointer nodes go through the array helper, which handles type
								// names of the form "POINTER TO X".
								stMappingAssignment = GetArrayAssignmentExpression(converterContext, aryBasicTypeNodes[i], stLibraryPath);
							}
							else if (aryBasicTypeNodes[i] is IDynamicArrayNode && 
								aryBasicTypeNodes[i].Type.Class == TypeClass.Userdef)
							{
								// For a user-defined dynamic array, the uppercased type name
								// itself becomes the array's base type.
								arrayDataType = (IArray)converterContext.DataTypeFactory.GetDataType(TypeClass.Array);
								arrayDataType.BaseType = aryBasicTypeNodes[i].Type.Name.ToUpperInvariant();
								stMappingAssignment = arrayDataType.GetObjectCast(converterContext, new TypeNodeTypeInformation(aryBasicTypeNodes[i], stLibraryPath), "value");
							}
							else if (aryBasicTypeNodes[i] is IArrayTypeNode)
							{
								stMappingAssignment = GetArrayAssignmentExpression(converterContext, aryBasicTypeNodes[i], stLibraryPath);
							}
							else if (aryBasicTypeNodes[i] is IStructuredTypeNode)
							{
								IConverterContext3 cc3 = converterContext as IConverterContext3;
								if (cc3 == null)
								{
									//generic element instances are not supported without IConverterContext3
									converterContext.AddError(Strings.NoConverterContext3AttachedElementInstances_Error, ErrorId.Unspecified);
								}
								else
								{
									string name = aryBasicTypeNodes[i].Type.Name;
									// The type name is split on dots. "T" is looked up through the
									// current library path, "Lib.T" is looked up as library "Lib"
									// and type "T", and three or more parts report an error and
									// leave no expression.
									string[] splName = name.Split(new char[] { '.' });
									string fullQualifiedName = null;
									switch (splName.Length)
									{
										case 1:
											//don't know the library of the type. search all availible libraries (also
											// current libray will be found ..)
											fullQualifiedName = cc3.GetFullyQualifiedName(stLibraryPath, name);
											break;
										case 2:
											//typeName contains library
											fullQualifiedName = cc3.GetFullyQualifiedName(splName[0], splName[1]);
											break;
										default:
											//variable does not follow common patterns
											string errmessage = string.Format(Strings.TooComplexNamespace_Error, name);
											converterContext.AddError(errmessage, ErrorId.Unspecified);
											break;
									}
									if (fullQualifiedName != null)
									{
										stMappingAssignment = string.Format("({0})value",fullQualifiedName);
									}
								}
							}
						}
					
						// The key, hashtable test and value read are emitted for every kept node,
						// even when no assignment expression could be built.
						sb.Append(indentation.Indent).AppendLine(string.Format("key = {0};",dataType.GetObjectVariable(converterContext, string.Format("{0}L", aryBasicTypeNodes[i].CRCIdNumber))));
						sb.Append(indentation.Indent).AppendLine(string.Format("if (values.{0}(key))", converterContext.TargetLanguageSpecials.HashtableContainsKeyMethod));
						sb.Append(indentation.Indent).AppendLine("{");
						indentation.IncrementIndentation();

						sb.Append(indentation.Indent).AppendLine(string.Format("value = values{0}key{1};", converterContext.TargetLanguageSpecials.HashtableAccessPrefix, converterContext.TargetLanguageSpecials.HashtableAccessSuffix));
						// Only the indentation is written here. The statement itself is appended
						// by whichever branch below applies.
						sb.Append(indentation.Indent);

						//identifiy VisualElement or TypeNode that has the string target attribute
						ITypeNode stringTargetNode = aryBasicTypeNodes[i];
						// Walks up from the node toward the root until a node carrying the string
						// target attribute is found, or until the root is reached.
						while(!stringTargetNode.Attributes.HasAttribute("visucodeconversion_genericsetter_stringtarget") && stringTargetNode.Parent != null)
						{
							stringTargetNode = stringTargetNode.Parent;
						}
						// A string target takes precedence over any mapping expression computed
						// above, and the value is always written as a native string.
						if(stringTargetNode.Attributes.HasAttribute("visucodeconversion_genericsetter_stringtarget"))
						{
							string stNonQualifiedFullPath = TypeNodeUtilities.GetBasicTypeNodePath(converterContext,aryBasicTypeNodes[i]);
							string[] splitedPath = stNonQualifiedFullPath.Split(new char[] { '.' });
							// The node's path is reused with only its last component swapped. For
							// example, path "elem.text" with target attribute "stText" becomes
							// "elem." followed by the normalized form of stText.
							if (splitedPath != null && splitedPath.Length > 0)
							{
								//replace last path component with the target variable specified in the attribute
								string newNameOfTargetVariable = stringTargetNode.Attributes.GetAttributeValue("visucodeconversion_genericsetter_stringtarget");
								newNameOfTargetVariable = converterContext.IdentifierGenerator.GetNormalizedIdentifier(newNameOfTargetVariable, IdentifierType.TypeNode);
								splitedPath[splitedPath.Length - 1] = newNameOfTargetVariable;
								stNonQualifiedFullPath = string.Join(".", splitedPath);
							}
							sb.AppendLine(string.Format("{0} = ({1})value;", stNonQualifiedFullPath, converterContext.TargetLanguageSpecials.NativeStringType));
							//special treatment for visucodeconversion_genericsetter_visualelement
							if(stringTargetNode.Attributes.HasAttribute("visucodeconversion_genericsetter_visualelement"))
							{
								string newNameOfTargetVisualElem =  stringTargetNode.Attributes.GetAttributeValue("visucodeconversion_genericsetter_visualelement");
								newNameOfTargetVisualElem = converterContext.IdentifierGenerator.GetNormalizedIdentifier(newNameOfTargetVisualElem, IdentifierType.TypeNode);
								splitedPath[splitedPath.Length - 1] = newNameOfTargetVisualElem;
								stNonQualifiedFullPath = string.Join(".", splitedPath);
								sb.Append(indentation.Indent).AppendLine(string.Format("{0} = this;", stNonQualifiedFullPath));
							}
							//special treatment for visucodeconversion_genericsetter_initializedflag
							if (stringTargetNode.Attributes.HasAttribute("visucodeconversion_genericsetter_initializedflag"))
							{
								string newNameOfInitializedFlag = stringTargetNode.Attributes.GetAttributeValue("visucodeconversion_genericsetter_initializedflag");
								newNameOfInitializedFlag = converterContext.IdentifierGenerator.GetNormalizedIdentifier(newNameOfInitializedFlag, IdentifierType.TypeNode);
								splitedPath[splitedPath.Length - 1] = newNameOfInitializedFlag;
								stNonQualifiedFullPath = string.Join(".", splitedPath);
								sb.Append(indentation.Indent).AppendLine(string.Format("{0} = false;", stNonQualifiedFullPath));
							}
						}
						else
						{
							if (string.IsNullOrEmpty(stMappingAssignment))
							{
								sb.AppendLine(string.Format("// TODO {0}", aryBasicTypeNodes[i].CompletePath));
							}
							else
							{
								sb.AppendLine(string.Format("{0} = {1};", TypeNodeUtilities.GetBasicTypeNodePath(converterContext, aryBasicTypeNodes[i]), stMappingAssignment));
							}
						}
						
						indentation.DecrementIndentation();
						sb.Append(indentation.Indent).AppendLine("}");
					}
				}
				// This is target-language expression text, not a literal. At runtime it
				// concatenates the failing key and value into the message printed by the catch.
				string stMessage= "\"Invalid assignment: id = \" + key + \", value = \" + value";
				AddCatch(sb, indentation, converterContext, stMessage);
			}
			indentation.DecrementIndentation();
			sb.Append(indentation.Indent).AppendLine("}");
			
			return sb.ToString();
			#endregion
		}

		/// <summary>
		/// Handle all array types and call the codeconverter with the appropriate information 
		/// </summary>
		private static string GetArrayAssignmentExpression(IConverterContext converterContext, ITypeNode basicTypeNode, string stLibraryPath)
		{
			// Picks a cast by the shape of the type name. Only the "ARRAY" test uppercases the
			// name first, while the pointer test uses a case-sensitive prefix. A name matching
			// none of the three cases returns null.
			int rangeIndicator = 0;
			string stMappingAssignment = null;
			string stArrayDecl = null;
			string stBaseType = null;
			IArray arrayDataType = null;
			if (basicTypeNode.Type.Name.ToUpperInvariant().IndexOf("ARRAY") >= 0)
			{ //array declaration case
				// For "ARRAY [0..9] OF INT" the text after " OF " gives the base type "INT".
				rangeIndicator = basicTypeNode.Type.Name.ToUpperInvariant().IndexOf(" OF ");
				stBaseType = basicTypeNode.Type.Name.Substring(rangeIndicator + " OF ".Length).ToUpperInvariant();
				arrayDataType = (IArray)converterContext.DataTypeFactory.GetDataType(TypeClass.Array);
				arrayDataType.BaseType = stBaseType;
				stMappingAssignment = arrayDataType.GetObjectCast(converterContext, new TypeNodeTypeInformation(
					basicTypeNode, stLibraryPath), "value");
			}
			else if (basicTypeNode.Attributes.HasAttribute("ieccodeconversion_array"))
			{ //a range dummy
				// Nodes flagged as ieccodeconversion_array take their base type from the text
				// after " TO ".
				rangeIndicator = basicTypeNode.Type.Name.ToUpperInvariant().IndexOf(" TO ");
				stBaseType = basicTypeNode.Type.Name.Substring(rangeIndicator + " TO ".Length).ToUpperInvariant();
				arrayDataType = (IArray)converterContext.DataTypeFactory.GetDataType(TypeClass.Array);
				arrayDataType.BaseType = stBaseType;
				stMappingAssignment = arrayDataType.GetObjectCast(converterContext, new TypeNodeTypeInformation(
					basicTypeNode, stLibraryPath), "value");
			}
			else if (basicTypeNode.Type.Name.StartsWith("POINTER TO "))
			{
				// "POINTER TO FB_X" yields the referenced type "FB_X", uppercased before it is
				// matched against signature names.
				string stReferencedType = basicTypeNode.Type.Name.Substring("POINTER TO ".Length).ToUpperInvariant();
				stMappingAssignment = HandlePointer(converterContext, basicTypeNode, stReferencedType, stLibraryPath);
			}
			return stMappingAssignment;
		}

		/// <summary>
		/// Flattens a subtree depth-first in pre-order into the list. Basic, array and dynamic
		/// array nodes are leaves: they are added unless marked omit_conversion, and a string
		/// target attribute cancels that omission. Other nodes are traversed under the same rule.
		/// </summary>
		private static void AddBasicTypeNodesAndArrayTypeNodes(ITypeNode typeNode, 
			List<ITypeNode> basicTypeNodesAndArrayTypeNodes, Dictionary<string,string> htAttachedElementInstances)
		{
			if (typeNode is IBasicTypeNode || typeNode is IArrayTypeNode || typeNode is IDynamicArrayNode)
			{
				if (!typeNode.Attributes.HasAttribute("ieccodeconversion_omit_conversion") ||
					typeNode.Attributes.HasAttribute("visucodeconversion_genericsetter_stringtarget"))
				{
					basicTypeNodesAndArrayTypeNodes.Add(typeNode);
				}
				//do not call GetChild on basic node. However GetChild is valid
				//for array nodes and dynamic arry nodes (#5234)
				return;
			}
			//handle attached element instances (#5071)
			else
			{
				string stAttachedInstanceType = null;
				// A structured node whose complete path was recorded as an attached element
				// instance is added itself. Its children are still visited below.
				if(typeNode is IStructuredTypeNode && 
					htAttachedElementInstances.TryGetValue(typeNode.CompletePath, out stAttachedInstanceType))
				{
					basicTypeNodesAndArrayTypeNodes.Add(typeNode);
				}

				// Support for structured types that are mapped to a pointers
				if ((typeNode is IStructuredTypeNode) && (typeNode.ChildCount == 0))
				{
					if ( (typeNode.Parent != null) && (typeNode.Parent is IPointerTypeNode))
					{
						//the parent is the polymorphic one. We take this one
						basicTypeNodesAndArrayTypeNodes.Add(typeNode.Parent);
					}
				}

				if (!typeNode.Attributes.HasAttribute("ieccodeconversion_omit_conversion") ||
					typeNode.Attributes.HasAttribute("visucodeconversion_genericsetter_stringtarget"))
				{
					for (int i = 0; i < typeNode.ChildCount; i++)
					{
						AddBasicTypeNodesAndArrayTypeNodes(typeNode.GetChild(i), basicTypeNodesAndArrayTypeNodes, htAttachedElementInstances);
					}
				}
			}
		}
		
		// Collects all AttachedElementInstances of the whole node tree in the dictionary
		private static void CollectAttachedElementInstances(ITypeNode typeNode, Dictionary<string,string> htAttachedElementInstances)
		{
			// Records attached element instances found on basic nodes carrying both attributes.
			// The key is the node's complete path with the last part replaced, so "a.b.c" with
			// AttachedInstanceVariable "inst" gives "a.b.inst", mapped to the AttachedInstanceType
			// value. Dictionary.Add throws on a duplicate key.
			if (typeNode is IBasicTypeNode)
			{
				if (typeNode.Attributes.HasAttribute("AttachedInstanceType") && 
					typeNode.Attributes.HasAttribute("AttachedInstanceVariable"))
				{
					//NodeType must be replaced, because key must be the propergated completpath, and not the resolved attribute value
					string stName = typeNode.Attributes.GetAttributeValue("AttachedInstanceVariable");
					string stKey = typeNode.CompletePath;
					string[] stVals = stKey.Split(new Char[] { '.' });
					stVals[stVals.Length - 1] = stName;
					stKey = string.Join(".", stVals);
					string stValue = typeNode.Attributes.GetAttributeValue("AttachedInstanceType");
					htAttachedElementInstances.Add(stKey, stValue);
				}
			}
			else
			{
				// Every non-basic node is searched through all of its children, so instances
				// anywhere in the tree are found.
				int cnt = typeNode.ChildCount;
				for (int i=0; i < cnt; i++)
				{
					ITypeNode child=typeNode.GetChild(i);
					CollectAttachedElementInstances(child, htAttachedElementInstances);
				}
			}
		}

		/// <summary>
		/// Extract all the basic type nodes
		/// </summary>
		private static ITypeNode[] GetBasicTypeNodesAndArrayTypeNodes(IConverterContext converterContext, ITypeNodeTree typeNodeTree, IVariableDeclaration variableDeclaration)
		{
			// Runs two passes over the tree. All attached instance paths must be known before
			// flattening, because a structured node is added only if its path was recorded by a
			// node elsewhere in the tree.
			List<ITypeNode> basicTypeNodes = new List<ITypeNode>();
			if (typeNodeTree != null)
			{
				//get the attachedelementinstances first
				Dictionary<string, string> htAttachedElementInstances = new Dictionary<string, string>();
				foreach (ITypeNode typeNode1 in typeNodeTree.TypeNodes)
				{
					CollectAttachedElementInstances(typeNode1, htAttachedElementInstances);
				}
				foreach (ITypeNode typeNode in typeNodeTree.TypeNodes)
				{
					AddBasicTypeNodesAndArrayTypeNodes(typeNode, basicTypeNodes, htAttachedElementInstances);
				}
			}
			// The nodes from the variable declaration are appended after all tree nodes, so their
			// setter branches come last in the generated method.
			if (variableDeclaration != null)
			{
				AddInputFunctionBlock(converterContext, basicTypeNodes, variableDeclaration);
				AddChildElementsListFunctionBlock(converterContext, basicTypeNodes, variableDeclaration);
			}
			ITypeNode[] retval = new ITypeNode[basicTypeNodes.Count];
			basicTypeNodes.CopyTo(retval);
			return retval;
		}

		/// <summary>
		/// Search for the first variable in the given variable declaration that has the named attribute set
		/// </summary>
		/// <returns>the found <see cref="IVar"/> instance or <c>null</c></returns>
		private static IVar FindVariable(IVariableDeclaration variableDeclaration, string stAttribute)
		{
			// Linear scan that stops at the first variable whose Var carries the attribute.
			// Entries with a null Var are skipped, and "searching" becomes true once a match is
			// found.
			IVar returnValue = null;
			if ((variableDeclaration != null) && (variableDeclaration.Variables != null))
			{
				List<IVar> variables = variableDeclaration.Variables;
				int nIndex = 0;
				bool searching = false;
				while (!searching && nIndex < variables.Count)
				{
					if (variables[nIndex].Var != null &&
						variables[nIndex].Var.HasAttribute(stAttribute))
					{
						searching = true;
						returnValue = variables[nIndex];
					}
					else
					{
						nIndex++;
					}
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Retrieves the first variable that is an input function block and adds a type node for it
		/// to the list that is passed along
		/// </summary>
		private static void AddInputFunctionBlock(IConverterContext converterContext, List<ITypeNode> list, IVariableDeclaration variableDeclaration)
		{
			// Only the first variable marked Input gets a node. That node is a PointerVarTypeNode
			// typed through its LocalVarTypeNode base.
			IVar iVar = FindVariable(variableDeclaration, "Input");
			if (iVar != null)
			{
				VisualElemRepository.VisuCodeConverter.VisualElem.TypeNode.LocalVarTypeNode itn = new VisualElemRepository.VisuCodeConverter.VisualElem.TypeNode.PointerVarTypeNode(converterContext, iVar, 9223372036854775793L);
				list.Add(itn);
			}
		}

		/// <summary>
		/// Retrieves the first variable that is 'ChildElementsList' and adds the all structure elements
		/// of this variable to the list that is passed along
		/// </summary>
		private static void AddChildElementsListFunctionBlock(IConverterContext converterContext, List<ITypeNode> list, IVariableDeclaration variableDeclaration)
		{
			// Each component of the ChildElementsList struct that carries a CRC id attribute
			// becomes its own node. A non-struct type reports an error and adds nothing.
			IVar iVar = FindVariable(variableDeclaration, "ChildElementsList");
			if (iVar != null)
			{
				string stName = iVar.Var.Name;
				IDataType dt = converterContext.DataTypeFactory.GetDataType(iVar.Var.Type);
				if (dt is IStruct)
				{
					IStruct structure = (IStruct)dt;
					IVariable[] components = structure.GetStructureComponents(converterContext);

					VisualElemRepository.VisuCodeConverter.VisualElem.TypeNode.StructureComponentVarTypeNode varTypeNode = null;
					string stCRCIdNumber = "0";
					for (int i = 0; i < components.Length; i++)
					{
						if(components[i].HasAttribute("visucodeconversion_typenodecrcid"))
						{
							stCRCIdNumber = components[i].GetAttributeValue("visucodeconversion_typenodecrcid");
							// The attribute value is parsed as hexadecimal, so "1A2B" gives 6699.
							// Text that is not valid hex makes long.Parse throw a FormatException.
							long crcIdLong = long.Parse(stCRCIdNumber, System.Globalization.NumberStyles.HexNumber);
							string stTypeName = converterContext.IdentifierGenerator.GetNormalizedIdentifier(components[i].OrgName, IdentifierType.TypeNode);
							varTypeNode = new VisualElemRepository.VisuCodeConverter.VisualElem.TypeNode.StructureComponentVarTypeNode(converterContext, stName, components[i], crcIdLong);
							list.Add(varTypeNode);
						}
						else
						{
							// A component without the CRC id attribute is reported and skipped,
							// while the remaining components are still added.
							converterContext.AddError(string.Format(Strings.MissingCrcIdAttribute_Error, components[i].OrgName, iVar.Var.Type, "visucodeconversion_typenodecrcid"), ErrorId.MissingCrcIdAttribute);
						}
					}
				}
				else
				{
					converterContext.AddError(string.Format(Strings.InvalidChildElementsListAttribute_Error, stName, "ChildElementsList"), ErrorId.InvalidChildElementsListAttribute);
				}
			}
		}

		/// <summary>
		/// Takes the basic Type and retrieves all enum descriptions delivered in the POUs.
		/// </summary>
		private static string HandleEnum(IConverterContext converterContext, IBasicTypeNode basicTypeNode, string stLibraryPath)
		{
			string stMappingAssignment = string.Empty;
			bool isEnum = false;
			
			// Looks for a signature whose original name equals the enum type name, ignoring case.
			// The data type of that signature's first local is taken as the cast type.
			ISignature[] signatures = converterContext.CompileContext.AllSignatures;
			int i = 0;
			
			string enumTypeName = basicTypeNode.Type.Name.ToUpperInvariant();
			IDataType dataType = null;
			
			// we only have an enumInfo with type PROGRAM, FUNCTION, VAR_GLOBAL, VAR_CONFIG when
			// there are constants defined in this unit. So, when the EnumInfo is NULL, please go on and 
			// check the enum type declared for the corresponding basic node.
			while (!isEnum && i < signatures.Length)
			{
				if (enumTypeName.Equals(signatures[i].OrgName.ToUpperInvariant()))
				{
					isEnum = true;
					dataType = converterContext.DataTypeFactory.GetDataType(signatures[i].Locals[0].Type);	
				}
				else
				{
					i++;
				}
			}

			if (!isEnum)
			{
				//BasicTypeNode of an enum, but there is no matching signature in CompileContext,
				//cast to INT variable: Fallback Solution
				dataType = converterContext.DataTypeFactory.GetDataType(TypeClass.Int);
			}

			stMappingAssignment = dataType.GetObjectCast(converterContext, new TypeNodeTypeInformation(
				basicTypeNode, stLibraryPath), "value");
			
			return stMappingAssignment;
		}

		/// <summary>
		/// If an execution datatype is a pointer. Use the corresponding type to call the correct writevalue (this this)
		/// </summary>
		private static string HandlePointer(IConverterContext converterContext, ITypeNode typeNode, string stReferencedType, string stLibraryPath)
		{
			string stMappingAssignment = string.Empty;
            IECCodeConverter.IPou pou = null;
			bool popufound = false;

			ISignature[] signatures = converterContext.CompileContext.AllSignatures;
			int i = 0;

            while (!popufound && i < signatures.Length)
            {
                if (stReferencedType.Equals(signatures[i].OrgName.ToUpperInvariant()))
                {
                    popufound = true;
                    pou = converterContext.PouFactory.GetPou(signatures[i], converterContext);
                    stMappingAssignment = pou.GetObjectCast(converterContext, new TypeNodeTypeInformation(
                        typeNode, stLibraryPath), "value");
                }
                else
                {
                    i++;
                }
            }
			return stMappingAssignment;
		}
		#endregion

		#region Exception Handling

		/// <summary>
		/// Adds a try header to the given sringbuilder instance
		/// </summary>
		private static void AddTry(StringBuilder sb, IIndentation indentation)
		{
			// Leaves indentation one level deeper for the try body. It must be followed by
			// AddCatch, which closes this brace at the outer level.
			sb.Append(indentation.Indent).AppendLine("try");
			sb.Append(indentation.Indent).AppendLine("{");
			indentation.IncrementIndentation();
		}

		/// <summary>
		/// Adds a catch part to the given stringbuilder instance using the optional information
		/// </summary>
		private static void AddCatch(StringBuilder sb, IIndentation indentation, IConverterContext converterContext, string stOptionalInformation)
		{
			// Closes the try body at the level AddTry started from, then writes a catch block with
			// the exception type from TargetLanguageSpecials. The block holds the optional console
			// message and a stack trace print. Its net effect on indentation is one decrement,
			// which undoes AddTry.
			indentation.DecrementIndentation();
			sb.Append(indentation.Indent).AppendLine("}");
			sb.Append(indentation.Indent).AppendLine(string.Format("catch ({0})", converterContext.TargetLanguageSpecials.CatchException));
			sb.Append(indentation.Indent).AppendLine("{");
			indentation.IncrementIndentation();
			//Insert optional information
			if (!string.IsNullOrEmpty(stOptionalInformation))
			{
				sb.Append(indentation.Indent);
				sb.AppendLine(string.Format("{0}({1});", converterContext.TargetLanguageSpecials.ConsoleWriteLine, stOptionalInformation));
			}
			sb.Append(indentation.Indent).AppendLine(string.Format("{0};", converterContext.TargetLanguageSpecials.PrintStacktrace));
			indentation.DecrementIndentation();
			sb.Append(indentation.Indent).AppendLine("}");
		}

		#endregion
	}
}
