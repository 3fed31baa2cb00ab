/*
 * Builds a tree of TypeNode objects that describes the variables of a root signature for
 * visualization, recursing through structures, arrays, pointers and aliases. BuildTree starts from
 * the root signature's variables, CreateTypeNodeByVar and CreateTypeNodeByType dispatch on the
 * type class, and the Create*Node methods build each node kind, calling back into them for child
 * elements. All nodes share the _ids table that is handed to every node constructor.
 * m_RecursiveAttrStack holds the recursive attributes of the enclosing declarations, pushed before
 * and popped after children are created, so nested nodes such as pointers can ask whether an
 * enclosing level was animated.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualElem
{
    public class TypeTreeGenerator
    {
        // This class is used when creating TypeTrees to ensure that recursive attributes are working correctly.
        // It keeps the recursive attributes of the enclosing declarations on a stack while nested types are created.
        private class RecursiveAttributeList
        {
            /// <summary>
            /// One stack entry: a recursive attribute name and the value it had on the declaration
            /// that pushed it.
            /// </summary>
            private class StackElem
            {
                public string   stAttr;
                public string   stValue;
                public StackElem(string stAttr, string stValue)
                {
                    this.stAttr = stAttr;
                    this.stValue = stValue;
                }
            }

            /// <summary>
            /// Non-generic stack of StackElem entries; the innermost enclosing declaration's
            /// attributes are on top.
            /// </summary>
            Stack _stack = new Stack();

            /// <summary>
            /// Attributes that RecursiveAttributes does not report as recursive are ignored, so
            /// only recursive ones ever reach the stack.
            /// </summary>
            public void PushAttributeIfRecursive(string stAttr, string stValue)
            {
                if(RecursiveAttributes.IsRecursive(stAttr))
                    _stack.Push(new StackElem(stAttr, stValue));
            }
            public int Count
            {
                get
                {
                    return _stack.Count;
                }
            }

            /// <summary>
            /// Must mirror a matching push in reverse order: the top entry is checked against
            /// stAttr, and an empty stack or a different attribute name on top throws
            /// InvalidOperationException instead of popping.
            /// </summary>
            public void PopAttributeIfRecursive(string stAttr, string stValue)
            {
                if(RecursiveAttributes.IsRecursive(stAttr))
                {
                    if(_stack.Count == 0)
                        throw new InvalidOperationException("stack empty");
                    StackElem sElem = (StackElem)_stack.Peek();
                    if(string.Compare(stAttr, sElem.stAttr, StringComparison.OrdinalIgnoreCase) != 0
                        || string.Compare(stAttr, sElem.stAttr, StringComparison.OrdinalIgnoreCase) != 0)
                            throw new InvalidOperationException("Attribute not pushed or wrong push");
                    _stack.Pop();
                }
            }

            /// <summary>
            /// Scans every stacked entry, not just the top, comparing names case-insensitively; a
            /// null stValue matches any stored value, otherwise the values must also match
            /// case-insensitively. A non-recursive attribute always gives false.
            /// </summary>
            public bool HasAttributeIfRecursive(string stAttr, string stValue)
            {
                if(!RecursiveAttributes.IsRecursive(stAttr))
                    return false;   // no recursive attribute, false is returned becaus no recursive attribute must be handled special
                foreach(StackElem sElem in _stack.ToArray())
                {
                    if(string.Compare(stAttr, sElem.stAttr, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if(stValue == null || string.Compare(stValue, sElem.stValue, StringComparison.OrdinalIgnoreCase) == 0)
                            return true;
                    }
                }
                return false;
            }

            public bool HasAttributeIfRecursive(string stAttr)
            {
                return HasAttributeIfRecursive(stAttr, null);
            }

            /// <summary>
            /// A null variable pushes nothing, so callers may pass the optional declaring variable
            /// directly.
            /// </summary>
            public void PushAttributesIfRecursive(IVariable var)
            {
                if(var != null)
                {
                    foreach(string stAttr in var.Attributes)
                    {
                        PushAttributeIfRecursive(stAttr, var.GetAttributeValue(stAttr));
                    }
                }
            }

            /// <summary>
            /// The attribute array is reversed before popping so that entries leave in the opposite
            /// order of PushAttributesIfRecursive; popping in the original order would make the
            /// top-of-stack check throw as soon as a declaration carries two recursive attributes.
            /// </summary>
            public void PopAttributesIfRecursive(IVariable var)
            {
                if(var != null)
                {
                    string[] attr = var.Attributes;
                    Array.Reverse(attr);
                    foreach(string stAttr in attr)
                    {
                        PopAttributeIfRecursive(stAttr, var.GetAttributeValue(stAttr));
                    }
                }
            }

            /// <summary>
            /// Unlike the IVariable overload there is no null check, so sign must not be null.
            /// </summary>
            public void PushAttributesIfRecursive(ISignature sign)
            {
                foreach(string stAttr in sign.Attributes)
                {
                    PushAttributeIfRecursive(stAttr, sign.GetAttributeValue(stAttr));
                }
            }

            /// <summary>
            /// Reverses the attribute order for the same reason as the IVariable overload.
            /// </summary>
            public void PopAttributesIfRecursive(ISignature sign)
            {
                string[] attr = sign.Attributes;
                Array.Reverse(attr);
                foreach(string stAttr in attr)
                {
                    PopAttributeIfRecursive(stAttr, sign.GetAttributeValue(stAttr));
                }
            }
        }

        // Members
        // member for recursive attributes
        RecursiveAttributeList      m_RecursiveAttrStack = new RecursiveAttributeList();

        /// <summary>
        /// Signature whose variables become the top-level nodes; BuildTree throws if it is null.
        /// </summary>
        private ISignature          m_SignRoot;
        /// <summary>
        /// Table shared with every node created by this generator; keys and values are short ids,
        /// and the constructor and BuildTree seed it before any node exists.
        /// </summary>
        private Hashtable           _ids = new Hashtable();
        public static short         INVALID_ID;
        // Methods
        // constructor

        public TypeTreeGenerator(ISignature sign)
        {
            // Seeding the table with INVALID_ID before any node is built means that id is already
            // in the table when nodes start receiving it.
            m_SignRoot = sign;
            this._ids[INVALID_ID] = INVALID_ID;
        }

        /// <summary>
        /// Returns one node per variable of the root signature, including variables of base
        /// signatures. The root nodes receive default root attributes, and then every node in the
        /// tree is marked as attribute-converted. The assert checks that every push on the
        /// recursive stack was matched by a pop.
        /// </summary>
        public TypeNode[] BuildTree()
        {
            if (m_SignRoot == null)
            {
                throw new InvalidOperationException("TypeTreeGenerator.BuildTree is only allowed if a root signature is set");
            }

            if (m_SignRoot.HasAttribute("ComplexInput"))
            {
                // With the ComplexInput attribute, ids 0 to 510 are entered in the shared table
                // before any node is built.
                for (short i = 0; i < 511; i++)
                {
                    this._ids[i] = i;
                }
            }

            TypeNode[] tn = CreateTypeNodesBySign(null, m_SignRoot, true);

            // attribute conversion done should be set in nodes created by sign
            AssignAttributeConvDone(tn);
            Debug.Assert(m_RecursiveAttrStack.Count == 0);
            return tn;
        }

        /// <summary>
        /// Marks every node reachable from the given roots; the TypeNode overload recurses into
        /// children by enumerating each node.
        /// </summary>
        private void AssignAttributeConvDone(TypeNode[] tree)
        {
            Debug.Assert(tree != null);
            foreach(TypeNode tn in tree)
                AssignAttributeConvDone(tn);
        }

        /// <summary>
        /// Depth-first: the node is flagged before its children, and enumerating a TypeNode yields
        /// its direct children.
        /// </summary>
        private void AssignAttributeConvDone(TypeNode tree)
        {
            tree._Attributes.AttributeConversionDone = true;
            foreach (TypeNode tn in tree)
                AssignAttributeConvDone(tn);
        }

        /// <summary>
        /// Resolves the named type to a signature in the given library and chooses the node kind in
        /// a fixed order: a variable with ComplexElementInitProvider and VariableValueType becomes
        /// a basic node of that value type; an INITONLY signature becomes a basic node; an ALIAS
        /// signature is resolved through its single variable; IVISUALISATION becomes a
        /// VisualizationNode; anything else becomes a StructuredTypeNode with one child per
        /// signature variable. A signature that cannot be found throws ArgumentException.
        /// </summary>
        private TypeNode CreateStructuredTypeNode(TypeNode parent, ITypeNodeType type, IVariable iVar, string stLibraryId)
        {
            ISignature sign = LanguageModelUtilities.FindSignature(type.Name, stLibraryId);
            if(sign == null)
                throw new ArgumentException("Invalid Type for StructuredTypeNode" + type.Name);
            // Without a declaring variable (array elements, pointer targets) the node name stays
            // empty and localization uses only the library id.
            string stVarName = string.Empty;
            LocalizationInfo localizationInfo = new LocalizationInfo(stLibraryId);
            if(iVar != null)
            {
                stVarName = iVar.OrgName;
                localizationInfo = LocalizationInfo.CreateFromVariable(stLibraryId, iVar);
            }
            TypeNodeType t;
            if (iVar != null && iVar.HasAttribute("ComplexElementInitProvider") && iVar.HasAttribute("VariableValueType")) // in this case, a Basic Type with value is created
            {
                t = TypeNodeType.FromKeyword(iVar.GetAttributeValue("VariableValueType"));
                return CreateBasicTypeNode(parent, t, iVar, stLibraryId);
            }
            if(sign.GetFlag(SignatureFlag.INITONLY))
            {
                return CreateBasicTypeNode(parent, type, iVar, stLibraryId);
            }
            if(sign.GetFlag(SignatureFlag.ALIAS))
            {
                return CreateAliasTypeNode(parent, iVar, sign, stVarName, stLibraryId);
            }
            if(sign.Name == "IVISUALISATION")
            {
                VisualizationNode vn = new VisualizationNode(parent, type, stVarName, this._ids);
                // Visualization nodes take only the signature's attributes and get no children
                // here.
                AddAttributes(sign, vn);
                return vn;
            }
            bool bAnimation = sign.HasAttribute("Animation");
            StructuredTypeNode stn = new StructuredTypeNode(parent, stVarName, bAnimation, type, this._ids, localizationInfo);
            
            // recursive attribute
            // attributes of signature must be pushed
            AddAttributes(sign, stn);

            // attributes of variable must be added after signature
            AddAttributes(iVar, stn);

            // Push recursive attributes
            m_RecursiveAttrStack.PushAttributesIfRecursive(sign);

            TypeNode[] tn = CreateTypeNodesBySign(stn, sign, false);

            Debug.Assert(tn != null);       // not an error but should not occur

            // Case-insensitive map from member name to initializer text. With UseInitValue and an
            // initializer such as (a := 5, b := TRUE), it holds a→"5" and b→"TRUE"; a member
            // assigned twice keeps the last text.
            Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            IStructureInitialization sInit = iVar != null ? iVar.Initial as IStructureInitialization : null;
            if(sInit != null && iVar.HasAttribute("UseInitValue"))
            {
                foreach(IAssignmentExpression ae in sInit.CompoInits)
                {
                    if(ae.LValue != null && ae.RValue != null)
                        dict[ae.LValue.ToString()] = ae.RValue.ToString();
                }
            }
            // Initial values are applied only to basic children whose name matches a key;
            // structured, array and pointer children are added unchanged. A value that
            // GetInitialValue cannot convert (null) leaves the child's value as it was.
            foreach(TypeNode tnChild in tn)
            {
                IBasicTypeNode bptnChild = tnChild as IBasicTypeNode;
                if(bptnChild != null)
                {
                    string stInit;
                    if(dict.TryGetValue(bptnChild.Name, out stInit) && stInit != null)
                    {
                        Debug.Assert(bptnChild.Type != null);
                        object objInit = GetInitialValue(stInit, bptnChild.Type.Class);
                        if(objInit != null)
                            bptnChild.Value = objInit;
                            // no need for UpdateValueForVisualization because we are here in CreateXYZ
                    }
                }
                stn.AddChild(tnChild);
            }
            m_RecursiveAttrStack.PopAttributesIfRecursive(sign);
            return stn;
        }

        /// <summary>
        /// Bounds come from the type's text form: everything after the first '[' is taken, the
        /// lower bound ends at the first '.', and the upper bound is the part before ']' after its
        /// last '.'. For a text such as ARRAY [1..10] OF INT this gives stLower "1" and stUpper
        /// "10", so children [1] through [10] are created. A bound that does not parse as an int
        /// rethrows after the debug assert.
        /// </summary>
        private TypeNode CreateArrayTypeNode(TypeNode parent, IType type, IVariable iVar, string stLibraryId)
        {
            string stVarName = string.Empty;
            LocalizationInfo localizationInfo = new LocalizationInfo(stLibraryId);
            if(iVar != null)
            {
                stVarName = iVar.OrgName;
                localizationInfo = LocalizationInfo.CreateFromVariable(stLibraryId, iVar);
            }
            // determine upper lower bound
            int iLower, iUpper;
            string stType = type.ToString();
            string stRemain = stType.Substring(stType.IndexOf("[") + 1);
            string stLower = stRemain.Substring(0,stRemain.IndexOf("."));
            string stUpper = stRemain.Substring(0, stRemain.IndexOf("]"));
            stUpper = stUpper.Substring(stUpper.LastIndexOf(".")+1);
            try
            {
                iLower = int.Parse(stLower.Trim());
                iUpper = int.Parse(stUpper.Trim());
            }
            catch
            {
                Debug.Assert(false, "Problems in parsing arraydeclaration for visualization");
                throw;
            }
            TypeNodeType ttnType = new TypeNodeType(type);
            ArrayTypeNode atn = new ArrayTypeNode(parent, stVarName, ttnType, _ids, localizationInfo);
            AddAttributes(iVar, atn);

            // The array variable's recursive attributes are in effect while the element nodes are
            // built, and are popped once all elements exist.
            m_RecursiveAttrStack.PushAttributesIfRecursive(iVar);

            atn.LowerBound = iLower;
            atn.UpperBound = iUpper;
            // Create child for each index
            for(int i = iLower; i <= iUpper; i++)
            {
                // Each element is built from the element type with no declaring variable, so it
                // gets the generated name "[i]" instead of a variable name.
                IArrayType arrayType = type as IArrayType;
                Debug.Assert(arrayType != null && arrayType.Base != null);
                TypeNode tnChild = CreateTypeNodeByType(atn, arrayType.Base, stLibraryId);
                tnChild.Name = "[" + i + "]";
                atn.AddChild(tnChild);
            }
            m_RecursiveAttrStack.PopAttributesIfRecursive(iVar);
            return atn;
        }

        /// <summary>
        /// Converts initializer text into the CLR value for a type class. Integer classes go
        /// through the IEC integer converter and are reparsed into the sized type, so an
        /// out-of-range value throws and yields null. REAL and LREAL use the real converter, BOOL
        /// and the string classes use their converters. USERDEF keeps the text after the last '.',
        /// so "Color.Red" becomes "Red". Any exception and any unlisted class give null.
        /// </summary>
        private object GetInitialValue(string stInitValue, TypeClass tc)
        {
            try
            {
                TypeClass typeclass = TypeClass.BOOL;
                IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                string stRHS = stInitValue.ToString();
                object oReturn = null;
                switch(tc)
                {
                    case TypeClass.BYTE:
                    case TypeClass.USINT:
                        conv.GetInteger(stRHS, out  oReturn, out typeclass);
                        return byte.Parse(oReturn.ToString());
                    case TypeClass.WORD:
                    case TypeClass.UINT:
                        conv.GetInteger(stRHS, out  oReturn, out typeclass);
                        return ushort.Parse(oReturn.ToString());
                    case TypeClass.DWORD:
                    case TypeClass.UDINT:
                        conv.GetInteger(stRHS, out  oReturn, out typeclass);
                        return uint.Parse(oReturn.ToString());
                    case TypeClass.LWORD:
                    case TypeClass.ULINT:
                        conv.GetInteger(stRHS, out  oReturn, out typeclass);
                        return ulong.Parse(oReturn.ToString());
                    case TypeClass.SINT:
                        conv.GetInteger(stRHS, out  oReturn, out typeclass);
                        return sbyte.Parse(oReturn.ToString());
                    case TypeClass.INT:
                        conv.GetInteger(stRHS, out  oReturn, out typeclass);
                        return short.Parse(oReturn.ToString());
                    case TypeClass.DINT:
                        conv.GetInteger(stRHS, out  oReturn, out typeclass);
                        return int.Parse(oReturn.ToString());
                    case TypeClass.LINT:
                        conv.GetInteger(stRHS, out  oReturn, out typeclass);
                        return long.Parse(oReturn.ToString());
                    case TypeClass.REAL:
                        conv.GetReal(stRHS, out  oReturn, out typeclass);
                        return float.Parse(oReturn.ToString());
                    case TypeClass.LREAL:
                    
                        conv.GetReal(stRHS, out  oReturn, out typeclass);
                        return double.Parse(oReturn.ToString());
                    
                    case TypeClass.BOOL:
                        return conv.GetBoolean(stRHS);
                    case TypeClass.USERDEF:
                        string [] stArr = stRHS.Split('.');
                        if(stArr.Length>0)
                            return stArr[stArr.Length-1];
                        break;
                    case TypeClass.STRING:
                        return conv.GetSingleByteString(stRHS);    
                    case TypeClass.WSTRING: 
                        return conv.GetDoubleByteString(stRHS);
                    default:
                        break;
                }
            }
            catch
            {
                
            }
            return null;
        }

        /// <summary>
        /// Basic nodes are leaves, so nothing is pushed on the recursive stack here.
        /// </summary>
        private TypeNode CreateBasicTypeNode(TypeNode parent, ITypeNodeType type, IVariable iVar, string stLibraryId)
        {
            string stVarName = iVar != null ? iVar.OrgName : string.Empty;
            object objInitValue = null;
            LocalizationInfo localizationInfo = new LocalizationInfo(stLibraryId);
            if(iVar != null)
            {
                // The initializer is read only when the variable carries UseInitValue; otherwise
                // the node keeps its default value.
                if (iVar.Initial != null && iVar.HasAttribute("UseInitValue"))
                {
                    objInitValue = GetInitialValue(iVar.Initial.ToString(), type.Class);
                }

                localizationInfo = LocalizationInfo.CreateFromVariable(stLibraryId, iVar);
            }

            bool bExpressionAllowed = ExpressionAllowed(parent, iVar);
            BasicTypeNode ttn = new BasicTypeNode(parent, stVarName, type, bExpressionAllowed, _ids, localizationInfo);

            // The initial value is stored only when expressions are not allowed for this node.
            if(objInitValue != null && !bExpressionAllowed)
                ttn.Value = objInitValue;   // no need for UpdateValueForVisualization because we are here in CreateXYZ
            AddAttributes(iVar, ttn);
 
            // no recursion here
            return ttn;
        }

        /// <summary>
        /// Expects a pointer to an array and builds a DynamicArrayNode typed by the array's element
        /// type. It dereferences iVar, so it is only reached when a declaring variable exists,
        /// which CreatePointerTypeNode guarantees.
        /// </summary>
        private TypeNode CreateDynamicArrayNode(TypeNode parent, IType type, IVariable iVar, LocalizationInfo localizationInfo)
        {
            IPointerType pt = (type as IPointerType);
            Debug.Assert(pt != null);
            IArrayType at = pt.Base as IArrayType;
            Debug.Assert(at != null);
            IType baseType = at.Base;
            Debug.Assert(baseType != null);
            TypeNodeType ttnType = new TypeNodeType(baseType);
            DynamicArrayNode dyn = new DynamicArrayNode(parent, ttnType, iVar.OrgName, _ids, localizationInfo);
            AddAttributes(iVar, dyn);
            return dyn;
        }

        /// <summary>
        /// Animation is true if an enclosing declaration pushed a recursive Animation attribute or
        /// the variable has Animation itself. When the parent node carries DynamicArray, a dynamic
        /// array node is returned instead of a pointer node.
        /// </summary>
        private TypeNode CreatePointerTypeNode(TypeNode parent, IType type, IVariable iVar, string stLibraryId)
        {
            string stVarName = string.Empty;
            bool bAnimation = InAnimation();
            bool bDynamicArray = false;
            LocalizationInfo localizationInfo = new LocalizationInfo(stLibraryId);
            if(iVar != null)
            {
                stVarName = iVar.OrgName;
                // recursive attribute check
                bAnimation = bAnimation || iVar.HasAttribute("Animation");
                bDynamicArray = parent != null && parent.Attributes.HasAttribute("DynamicArray");
                localizationInfo = LocalizationInfo.CreateFromVariable(stLibraryId, iVar);
            }
            if(bDynamicArray)
            {
                return CreateDynamicArrayNode(parent, type, iVar, localizationInfo);
            }
            IPointerType pt = type as IPointerType;
            Debug.Assert(pt != null && pt.Base != null);
            TypeNodeType ttnType = new TypeNodeType(type);
            PointerTypeNode ptn = new PointerTypeNode(parent, stVarName, ttnType, bAnimation, _ids, localizationInfo);
            AddAttributes(iVar, ptn);

            m_RecursiveAttrStack.PushAttributesIfRecursive(iVar);
            // DirectlyAssignable may arrive here through the variable's attributes copied just
            // above; in that case the pointer gets no child for its base type.
            if(!ptn.Attributes.HasAttribute("DirectlyAssignable"))
            {
                // only if nothing prevents creation of childnodes for pointer base type
                ptn.AddChild(CreateTypeNodeByType(ptn, pt.Base, stLibraryId));
            }
            m_RecursiveAttrStack.PopAttributesIfRecursive(iVar);

            return ptn;
        }

        /// <summary>
        /// The alias signature is expected to declare exactly one variable, and the node is built
        /// from that variable. DirectlyAssignable on the alias signature is passed on, so an
        /// aliased pointer can become a basic node. The node is then renamed to the declaring
        /// variable's name, and the declaring variable's localization and attributes are added on
        /// top.
        /// </summary>
        private TypeNode CreateAliasTypeNode(TypeNode parent, IVariable declaringVar, ISignature signAlias, string stVarName, string stLibraryId)
        {
            Debug.Assert(signAlias.All.Length == 1);
            IVariable var = signAlias.All[0];
            string[] attr = null;
            if(Array.IndexOf<string>(signAlias.Attributes, "DirectlyAssignable") != -1)
            {
                attr = new string[]{"DirectlyAssignable"};
            }
            TypeNode createdTypeNode = CreateTypeNodeByVar(parent, var, stLibraryId, attr);
            createdTypeNode.Name = stVarName;   // this is the name in Visu Description Attribute "Name" in local Variablesdeclaration
            // VISU_TYPESTRING aliases are retyped as plain strings and marked with Visu_TypeString
            // regardless of the underlying variable's type.
            if(signAlias.Name == "VISU_TYPESTRING")
            {
                createdTypeNode.Type = TypeNodeType.StringType;
                createdTypeNode._Attributes.AddAttribute("Visu_TypeString");
            }
            if(declaringVar != null)
            {
                LocalizationInfo localizationInfo = LocalizationInfo.CreateFromVariable(createdTypeNode.LibraryId, declaringVar);
                createdTypeNode.LocalizationInfo = localizationInfo;
                AddAttributes(declaringVar, createdTypeNode);
            }
            return createdTypeNode;
        }

        private void CheckForDynamicArray(TypeNode[] tns, ISignature sign)
        {
            // Only signatures marked DynamicArray with at least two created nodes are passed to
            // the shared check.
            if(sign.HasAttribute("DynamicArray") && tns.Length >= 2)
            {
                Utilities.CheckForDynamicArray(tns);
            }
        }

        /// <summary>
        /// Creates one node per variable of the signature, using the signature's LibraryPath as the
        /// library id for all of them. Null results are skipped, root attributes are added only
        /// when requested (BuildTree passes true, nested structures false), and the dynamic array
        /// check runs on the finished list.
        /// </summary>
        private TypeNode[] CreateTypeNodesBySign(TypeNode parent, ISignature sign, bool bAddRootAttributes)
        {
            IVariable[] vars = AllVariablesFromSignature(sign);
            Debug.Assert(vars != null);

            ArrayList al = new ArrayList();
            for(int i = 0; i < vars.Length; i++)
            {
                TypeNode tn = this.CreateTypeNodeByVar(parent, vars[i], sign.LibraryPath);
                if(tn != null)
                {
                    al.Add(tn);
                    if(bAddRootAttributes)
                        AddRootAttributes(tn);
                }
            }
            TypeNode[] tar = new TypeNode[al.Count];
            al.CopyTo(tar);
            CheckForDynamicArray(tar, sign);
            return tar;
        }

        /// <summary>
        /// Only USERDEF and basic type classes produce nodes here; POINTER and ARRAY return null.
        /// </summary>
        internal TypeNode CreateTypeNodeByTypeNodeType(TypeNode parent, ITypeNodeType type, string stLibraryId)
        {
            switch (type.Class)
            {
                case TypeClass.USERDEF: // structured type
                    return CreateStructuredTypeNode(parent, type, null, stLibraryId);

                case TypeClass.POINTER:
                    return null;
                case TypeClass.ARRAY:
                    return null;
                default:
                    return CreateBasicTypeNode(parent, type, null, stLibraryId);
            }
        }

        /// <summary>
        /// Used for array elements and pointer targets, so no variable name, initializer or
        /// variable attributes are available.
        /// </summary>
        internal TypeNode CreateTypeNodeByType(TypeNode parent, IType type, string stLibraryId)
        {
            switch (type.Class)
            {
                case TypeClass.USERDEF: // structured type
                    TypeNodeType t = new TypeNodeType(type);
                    return CreateStructuredTypeNode(parent, t, null, stLibraryId);

                case TypeClass.ARRAY:
                    return CreateArrayTypeNode(parent, type, null, stLibraryId);

                case TypeClass.POINTER:
                    return CreatePointerTypeNode(parent, type, null, stLibraryId);

                default:
                    TypeNodeType ttnt = new TypeNodeType(type);
                    return CreateBasicTypeNode(parent, ttnt, null, stLibraryId);
            }
        }

        internal TypeNode CreateTypeNodeByVar(TypeNode parent, IVariable var, string stLibraryId)
        {
            return CreateTypeNodeByVar(parent, var, stLibraryId, null);
        }

        /// <summary>
        /// Dispatches on the variable's type class. A pointer that is DirectlyAssignable, either on
        /// the variable or through additionalAttributes from an alias, becomes a basic node flagged
        /// DirectlyAssignable instead of a pointer node with a child.
        /// </summary>
        internal TypeNode CreateTypeNodeByVar(TypeNode parent, IVariable iVar, string stLibraryId, string[] additionalAttributes)
        {
            // get var type
            IType varType = iVar.Type;
            string stVarName = iVar.OrgName;

            TypeNode tn = null;
            switch (varType.Class)
            {
                case TypeClass.USERDEF: // structured type
                    TypeNodeType t = new TypeNodeType(varType);
                    tn = CreateStructuredTypeNode(parent, t, iVar, stLibraryId);
                    break;

                case TypeClass.POINTER:
                    if(iVar.HasAttribute("DirectlyAssignable") 
                        || additionalAttributes != null &&  Array.IndexOf<string>(additionalAttributes, "DirectlyAssignable") != -1)
                    {
                        tn = CreateBasicTypeNode(parent, new TypeNodeType(varType), iVar, stLibraryId);
                        tn._Attributes.AddAttribute("DirectlyAssignable");
                    }
                    else
                        tn = CreatePointerTypeNode(parent, varType, iVar, stLibraryId);
                    break;

                case TypeClass.ARRAY:
                    tn = CreateArrayTypeNode(parent, varType, iVar, stLibraryId);
                    break;

                default:
                    TypeNodeType ttt = new TypeNodeType(varType);
                    tn = CreateBasicTypeNode(parent, ttt, iVar, stLibraryId);
                    break;
            }
            return tn;
        }

        /// <summary>
        /// Depth-first search in pre-order: a child is checked before its own descendants and
        /// before later siblings, and the first node whose name matches exactly (case-sensitive) is
        /// returned, or null if none does.
        /// </summary>
        private TypeNode FindChildNodeByName(TypeNode parent, string stName)
        {
            foreach(TypeNode child in parent)
            {
                TypeNode found = null;
                if((child.Name != null) && (child.Name == stName))
                    found = child;
                if(found == null)
                    found = FindChildNodeByName(child, stName);
                if(found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// A variable allows expressions when it has Animation, or ExpressionAllowed with an empty
        /// value or "True" (case-insensitive). If the variable does not qualify, the parent node's
        /// attributes are checked the same way; with no parent the answer is false.
        /// </summary>
        private bool ExpressionAllowed(TypeNode tnparent, IVariable iVar)
        {
            if(iVar != null)
            {
                if((iVar.HasAttribute("Animation")) ||
                    ((iVar.HasAttribute("ExpressionAllowed")) && ((iVar.GetAttributeValue("ExpressionAllowed") == string.Empty) || ((String.Compare(iVar.GetAttributeValue("ExpressionAllowed"), "True", StringComparison.OrdinalIgnoreCase) == 0)))))
                    return true;
            }
            if(tnparent != null)
                return tnparent.Attributes.HasAttribute("Animation") ||
                    (tnparent.Attributes.HasAttribute("ExpressionAllowed") && ((tnparent.Attributes.GetAttributeValue("ExpressionAllowed") == string.Empty) || (String.Compare(tnparent.Attributes.GetAttributeValue("ExpressionAllowed"), "True", StringComparison.OrdinalIgnoreCase) == 0)));
            else
                return false;
            
        }

        /// <summary>
        /// True when any enclosing declaration on the recursive stack pushed Animation, whatever
        /// its value.
        /// </summary>
        private bool InAnimation()
        {
            return m_RecursiveAttrStack.HasAttributeIfRecursive("Animation");
        }

        /// <summary>
        /// Collects the variables to show: inputs for INPUT_CONFIG, all variables for FUNCTIONBLOCK
        /// and STRUCT, none for other POU types. Variables with Storable=False are dropped. For
        /// INPUT_CONFIG, non-input variables explicitly marked Storable=True are added as well.
        /// Base signature variables are appended after the signature's own ones, recursively.
        /// </summary>
        private IVariable[] AllVariablesFromSignature(ISignature sign)
        {
            Debug.Assert(sign != null);
            ArrayList alVars = new ArrayList();
            if (sign.POUType == Operator.INPUT_CONFIG)
            {
                alVars.AddRange(sign.Inputs);
            }
            else if (sign.POUType == Operator.FUNCTIONBLOCK || sign.POUType == Operator.STRUCT)
            {
                alVars.AddRange(sign.All);
            }

            ArrayList vars_result = new ArrayList();
            foreach (IVariable var in alVars)
            {
                if (!var.HasAttribute("Storable") || string.Compare(var.GetAttributeValue("Storable"), "False", StringComparison.OrdinalIgnoreCase) != 0)
                    vars_result.Add(var);
            }
            if (sign.POUType == Operator.INPUT_CONFIG)
            {
                // search also in the other variables for storable set vars
                IVariable[] vars = sign.All;
                foreach (IVariable v in vars)
                {
                    if (!v.GetFlag(VarFlag.INPUT) && v.HasAttribute("Storable") && string.Compare(v.GetAttributeValue("Storable"), "True", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        vars_result.Add(v);
                    }
                }
            }

            ISignature2 sign2 = sign as ISignature2;

            ILanguageModelManager4 lmm = SystemInstances.LanguageModelMgr as ILanguageModelManager4;

            // Base variables are looked up only when the signature has a base expression and the
            // language model manager supports ILanguageModelManager4; otherwise inheritance is
            // ignored.
            if (sign2 != null && sign2.BaseExpression != null && lmm != null)      // e.g. EXTENDS clause
            {
                ISignature2 signBase = lmm.GetBaseSignature(sign2);
                if (signBase != null)
                {
                    IVariable[] varsBase = AllVariablesFromSignature(signBase);
                    vars_result.AddRange(varsBase);
                }

            }

            IVariable[] ret = new IVariable[vars_result.Count];
            vars_result.CopyTo(ret);
            return ret;
        }

        /// <summary>
        /// Adds Editable, Storable, Visible and VisibleChildren with value "True" only where the
        /// node does not already have them, so values from its declarations take precedence.
        /// EndAddAttributes runs in finally so a failure cannot leave the batch open.
        /// </summary>
        private void AddRootAttributes(TypeNode tn)
        {
            try
            {
                tn._Attributes.BeginAddAttributes();
                if(tn._Attributes.HasAttribute("Editable"))
                {
                    // has attribute by initialization
                }
                else
                    tn._Attributes.AddAttribute("Editable", "True");
                if(tn._Attributes.HasAttribute("Storable"))
                {
                    // has attribute by initialization
                }
                else
                    tn._Attributes.AddAttribute("Storable", "True");
                if(tn._Attributes.HasAttribute("Visible"))
                {
                    // has attribute by initialization
                }
                else
                    tn._Attributes.AddAttribute("Visible", "True");
                if(tn._Attributes.HasAttribute("VisibleChildren"))
                {
                    // has attribute by initialization
                }
                else
                    tn._Attributes.AddAttribute("VisibleChildren", "True");
            }
            finally
            {
                tn._Attributes.EndAddAttributes();
            }
        }

        /// <summary>
        /// A null variable adds nothing. After copying every attribute and closing the batch, the
        /// node's CRC id is recomputed.
        /// </summary>
        private void AddAttributes(IVariable iVar, TypeNode tn)
        {
            Debug.Assert(tn != null);
            if(iVar != null)
            {
                try
                {
                    tn._Attributes.BeginAddAttributes();
                    string[] attr = iVar.Attributes;
                    foreach (string stAttr in attr)
                        tn._Attributes.AddAttribute(stAttr, iVar.GetAttributeValue(stAttr));
                }
                finally
                {
                    tn._Attributes.EndAddAttributes();
                }
                tn.UpdateCRCIdNumber();
            }
        }

        // same like method above for signature
        private void AddAttributes(ISignature sign, TypeNode tn)
        {
            Debug.Assert(tn != null);
            Debug.Assert(sign != null);
            try
            {
                tn._Attributes.BeginAddAttributes();
                foreach(string stAttr in sign.Attributes)
                    tn._Attributes.AddAttribute(stAttr, sign.GetAttributeValue(stAttr));
            }
            finally
            {
                tn._Attributes.EndAddAttributes();
            }
        }
    }
}
