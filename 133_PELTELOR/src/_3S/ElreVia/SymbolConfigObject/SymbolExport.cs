/*
 * Writes a symbol configuration XML file that describes exported types and symbol nodes. The
 * constructor creates the file, opens the root element and writes the complete header, leaving the
 * root open. Callers can then add the type list through AddTypes (or OpenTypeList, AddType and
 * CloseTypeList) and the node list through OpenNodeList, AddNode and CloseNode calls, and
 * CloseNodeList. They finish with Close, which ends the root and closes the writer. Every method
 * writes through the one shared XmlWriter, so the nesting of the output depends on callers
 * matching each open call with its close.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using System.Windows.Forms;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
	/// <summary>
	/// Holds all data for the symbol export
	/// </summary>
	public class SymbolExport
	{
		#region Members
		/// <summary>
		/// The single writer shared by all methods; it stays inside the root element from the
		/// constructor until Close.
		/// </summary>
		private XmlWriter  _xmlwriterExport;
		/// <summary>
		/// Full output path, built once in the constructor from the directory, project, device and
		/// application names.
		/// </summary>
		private string _stFile = "";
		private string _stDirectory = "";
		private string _stProject = "";
		private string _stDevice = "";
		private string _stApplication = "";
		private uint _typesExported = 0;
		/// <summary>
		/// Export settings; AddNode reads GenerateAddressInfo from them and, when they also
		/// implement ISymbolConfigObject5, whether comments are exported.
		/// </summary>
		private SymbolConfigObject _symbolconfig;
        private static Version s_version35350 = new Version("3.5.3.50");

        #endregion

		#region Constructor
		public SymbolExport(string stDirectory, string stProject, string stDevice, string stApplication, SymbolConfigObject symbolconfig, Version libVersion)
		{
			_stDirectory = stDirectory;
			_stProject = stProject;
			_stDevice = stDevice;
			_stApplication = stApplication;
            // The parts are joined with a backslash and dots, e.g. directory "out", project "P",
            // device "D" and application "A" give "out\P.D.A.xml".
            _stFile = _stDirectory + @"\" + _stProject + "." + _stDevice + "." + _stApplication + @".xml";

			_symbolconfig = symbolconfig;
			XmlWriterSettings settings  = new XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = Encoding.UTF8;
			// XmlWriter.Create with a path creates the file or overwrites an existing one and
			// keeps it open until Close; output is indented UTF-8.
			_xmlwriterExport = XmlWriter.Create(_stFile, settings);
			// The root element stays open until Close, so everything written later nests inside
			// it.
			_xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_SYMBOLCONFIGURATION, "http://schemas.vendor.example/schemas/Symbolconfiguration.xsd");
			_xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_HEADER);
			_xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_HEADER_VERSION);

			// we allways write the lastest version of the XML-File
			string lastVersionSymbolConfiguration = "3.5.3.50";
			// The header version is this fixed string, written both as the Version text and as the
			// SymbolConfigObject version attribute, whatever the constructor arguments are.
			_xmlwriterExport.WriteString(lastVersionSymbolConfiguration);
			
			_xmlwriterExport.WriteEndElement();
			_xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_HEADER_SYMBOLCONFIGOBJECT);
			// we allways write the lastest version of the XML-File
			_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_HEADER_SYMBOLCONFIGOBJECT_VERSION,
				                                  lastVersionSymbolConfiguration);
			_xmlwriterExport.WriteEndElement();
			_xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_HEADER_PROJECTINFO);
			_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_HEADER_PROJECTINFO_NAME, _stProject);
			_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_HEADER_PROJECTINFO_DEVICENAME, _stDevice);
			_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_HEADER_PROJECTINFO_APPNAME, _stApplication);
			_xmlwriterExport.WriteEndElement();
			// Ends the Header element; only the root remains open.
			_xmlwriterExport.WriteEndElement();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Closes the Xml-file 
		/// </summary>
		public void Close()
		{
			// Ends the root element; if a list or node element opened since is still open, this
			// ends that element instead of the root.
			_xmlwriterExport.WriteEndElement();
			// Flushes and releases the file; the writer cannot be used after this.
			_xmlwriterExport.Close();
		}

		/// <summary>
		/// Adds all Dimensions of an array. Comes after the basetype information and before UserDef types. 
		/// </summary>
		/// <param name="array">interface to the top level type</param>
		/// <param name="scope">type annotation scope </param>
		void AddArrayDim(IArrayType array, IScope scope) 
		{
			// Writes one ArrayDim element per dimension, in the order of Dimensions, carrying the
			// integer borders, e.g. a dimension 1..10 gives minrange "1" and maxrange "10".
			IArrayDimension[] arrDim = array.Dimensions;
			bool lconst = false;
			for (int i = 0; i < arrDim.Length; i++)
			{
                int lowerBorderInt = arrDim[i].LowerBorderInt(ref lconst, scope);
                int upperBorderInt = arrDim[i].UpperBorderInt(ref lconst, scope);

				_xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_TYPE_ARRAYDIM);
				_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_ARRAYDIM_MINRANGE,
					lowerBorderInt.ToString());
				_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_ARRAYDIM_MAXRANGE,
					upperBorderInt.ToString());
				_xmlwriterExport.WriteEndElement();
			}
		}

		/// <summary>
		/// Adds all Elements of an Userdefined Type. Comes after the basetype information and before UserDef types. 
		/// </summary>
		/// <param name="comcon">compiler context</param>
		/// <param name="type">interface to the top level type</param>
		/// <param name="scope">type annotation scope </param>
		void AddUserDefElement(ICompileContext comcon, IUserdefType type, IScope scope, SymbolConfigSignatureTable datatypesSignsTable)
		{
            // The members come from the type's signature, looked up in the scope by the type's
            // signature id and cast to ISignature2.
            int userdefTypeSignatureID = type.SignatureId;
			ISignature2 udTypeSignature = (ISignature2)scope[userdefTypeSignatureID];
			LList<IVariable> variables = new LList<IVariable>();
			// Inherited variables are collected before the type's own, so elements are written
			// base-first.
			GetAllVariables(variables, udTypeSignature, scope);

			// Offset state: iOffset is the last written byte offset, iLastSize that element's size
			// and equalLvlElement a copy of iOffset after each write; only elements that have a
			// DataLocation change them.
			int iOffset = 0;
			int iLastSize = 0;
			int equalLvlElement = 0; // different user types cans start at same byte address (union)

			foreach (IVariable2 variable in variables)
			{
                SymbolAccess notUsed;

                // Members without symbolic access are skipped; they write nothing and leave the
                // offset state unchanged.
                if (SymbolConfigObject.IsDataTypeVariableWithSymbolicAccess(comcon, udTypeSignature, variable, datatypesSignsTable, out notUsed) == false)
                    continue;

                {
                    // Only whether this call throws matters, because its result is discarded; a
                    // throwing variable is skipped before any element is started, so no
                    // half-written element remains.
                    try
                    {
                        // tool's properties and elrevia 2 variables would throw exception
                        SymbolConfigObject.IsPropertyVariable(variable); 
                    }
                    catch
                    {
                        continue;
                    }

                    _xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_TYPE_USERDEF_ELEMENT);

                    // If naming the type throws, the exception is swallowed and the element is
                    // written without a type attribute.
                    try
                    {
                        // For a reference, the type attribute names the referenced base type,
                        // which matches AddType writing no entry for reference types.
                        if (variable.CompiledType.Class == TypeClass.Reference)
                        {
                            _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE,
                                SymbolTypeNode.GetVariableName(variable.CompiledType.BaseType, variable, scope));
                        }
                        else
                        {
                            _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE,
                                SymbolTypeNode.GetVariableName(variable.CompiledType, variable, scope));
                        }
                    }
                    catch (System.Exception)
                    { // experimental not ship version exception
                    }                    
                    _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_IECNAME, 
                        variable.OrgName);

                    if (variable.DataLocation != null)
                    {
                        // Trace: a first element at offset 0 with size 4 is written at 0; a next
                        // one also at offset 0 is below 0 + 4, so it is written at 0 + 4 = 4; a
                        // later one at offset 8 is not below 4 + 4 and is written at 8. Each
                        // written offset therefore is at least the previous written offset plus
                        // its size.
                        if (variable.DataLocation.Offset < iLastSize + iOffset)
                        {
                            iOffset = equalLvlElement + iLastSize; // not the first element anymore
                        }
                        else
                        {
                            iOffset = variable.DataLocation.Offset;
                        }

                        _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_BYTE_OFFSET,
                            iOffset.ToString());
                        // A reference counts with its own size (a pointer), not that of its data.
                        iLastSize = variable.CompiledType.Size(scope);

                        equalLvlElement = iOffset;
                    }

                    _xmlwriterExport.WriteEndElement();
                }
			}
		}

		/// <summary>
		/// Add all types from the list.
		/// </summary>
		/// <param name="comcon">compiler context</param>
		/// <param name="types">available types</param>
		/// <param name="datatypesSignsTable">signature IDs of variables of the os datatypes (copied from intern 'ProcessFromFunctionDeclaration')</param>
		public void AddTypes(ICompileContext comcon, LList<SymbolTypeNode> types, IScope scope, SymbolConfigSignatureTable datatypesSignsTable)
		{
			// Wraps the entries of all nodes in one TypeList element; nodes whose type is a
			// reference add no entry inside it.
			OpenTypeList();
			foreach	(SymbolTypeNode node in types)
			{
				AddType(comcon, node, scope, datatypesSignsTable);
			}
			CloseTypeList();
		}


		/// <summary>
		/// One entry into type list.
		/// </summary>
		/// <param name="comcon">compiler context</param>
		/// <param name="typeNode">forwarded component node</param>
		/// <param name="datatypesSignsTable">signature IDs of variables of the os datatypes (copied from intern 'ProcessFromFunctionDeclaration')</param>
		public void AddType(ICompileContext comcon, SymbolTypeNode typeNode, IScope scope, SymbolConfigSignatureTable datatypesSignsTable)
		{
			// Writes one complete, closed type element for the node; a node with no compiled type
			// becomes a TypeSimple that uses the node's own size and swap size.
			if (typeNode.Type == null)
			{
				_xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_TYPE_SIMPLE);
			}
			else
			{
				switch (typeNode.Type.Class)
				{
					case TypeClass.Array:
						//<TypeArray name=..., size=...>
						_xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_TYPE_ARRAY);
						break;
					case TypeClass.Userdef:
						//<TypeUserDef name=..., size=...>
						_xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_TYPE_USERDEF);
						break;
                    case TypeClass.Reference:
                        // Returns before anything is written, so no element is opened and nothing
                        // needs closing.
                        return; // not shown on IEC-Task
					default:
						//<TypeSimple name=..., size=...>
						_xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_TYPE_SIMPLE);
						break;
				}
			}

			_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_NAME, typeNode.VariableName);


            if (typeNode.Type == null)
            {
                _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_SIZE,
                    typeNode.Size.ToString());
            }
            else if ((typeNode.LibVersion >= s_version35350) && (typeNode.Type.Class == TypeClass.Reference))
            {
                _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_SIZE,
                    typeNode.Type.Size(scope).ToString()); // reference always hold a pointer to the data
            }
            else
            {
                _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_SIZE,
                    typeNode.Size.ToString());
            }


			// Arrays and user-defined types get a nativesize attribute instead of swapsize; all
			// other types, including those with no compiled type, get swapsize.
			if (typeNode.Type == null)
			{
				_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_SWAPSIZE, 
					typeNode.SwapSize.ToString());
			}
			else
			{
				switch (typeNode.Type.Class)
				{
					case TypeClass.Array:
						_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_NATIVESIZE,
							typeNode.NativeSize.ToString());
						break;
					case TypeClass.Userdef:
                        _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_NATIVESIZE,
                            typeNode.NativeSize.ToString());                       
						break;
					case TypeClass.Reference:
                        if ((typeNode.LibVersion >= s_version35350) && (typeNode.Type.Class == TypeClass.Reference))
                        {
                            _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_SWAPSIZE,
                                typeNode.Type.Size(scope).ToString()); // reference always hold a pointer to the data  
                        }
                        else
                        {
                            _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_SWAPSIZE,            
                                typeNode.SwapSize.ToString());
                        }  
						break;
					default:
						_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_SWAPSIZE,
							typeNode.SwapSize.ToString());
						break;
				}
			}

			_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_CLASS, 
				typeNode.TypeClassString);

			// use always the type name and not the alias name, comment the last type from the chain
			_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_IECNAME, 
				typeNode.GetTypeIecString(scope));

			// These branches come last because XmlWriter accepts no attributes once child elements
			// are written, so the array basetype attribute must come before the ArrayDim children.
			if (typeNode.Type != null)
			{
				switch (typeNode.Type.Class)
				{
					case TypeClass.Array:
						IArrayType array = typeNode.Type as IArrayType;
						ICompiledType arrBaseType = typeNode.Type.BaseType;
						_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_ARRAY_BASETYPE, 
							SymbolTypeNode.GetVariableName(arrBaseType, null, scope));
						AddArrayDim(array, scope);
						break;
					case TypeClass.Userdef:
						//...<UserDefElements>...
						AddUserDefElement(comcon, typeNode.Type as IUserdefType, scope, datatypesSignsTable);
						break;
					case TypeClass.Reference:                       
                        if (typeNode.LibVersion >= s_version35350)
                        {
                            ICompiledType refBaseType = typeNode.Type.BaseType;
                            _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_ARRAY_BASETYPE,
                                SymbolTypeNode.GetVariableName(refBaseType, null, scope));    
                        } 
                        break;
					default:
						// fill in inline infos
                        if (typeNode.DirectVariable != null &&
                            typeNode.DirectVariable.Size == DirectVariableSize.Bit)
						{
							// The bit offset is written only for types bound to a direct variable
							// of bit size.
							_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE_BITOFFSET,
								typeNode.BitOffset.ToString());
						}
						break;
				}
			}
			// Ends the type element opened at the start; references never reach this point because
			// they returned early.
			_xmlwriterExport.WriteEndElement();
			_typesExported += 1;
		}

		/// <summary>
		/// one exit from type list.
		/// </summary>
		public void CloseType() 
		{
			// Ends whichever element is currently open; AddType already ends its own element, so
			// this call does not pair with it.
			_xmlwriterExport.WriteEndElement();
		}

		public void OpenTypeList() 
		{
			// Must be matched by CloseTypeList; AddTypes makes both calls.
			_xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_TYPE_LIST);
		}

		public void CloseTypeList() 
		{
			_xmlwriterExport.WriteEndElement();
		}

		/// <summary>
		/// add pathEntry info, in relation to the signature.
		/// </summary>
		/// <param name="pathEntry">symbol path entry</param>
		/// <param name="scope">type annotation scope</param>
		public bool AddNode(SymbolPathEntry pathEntry, IScope scope)
		{
            // Returns false without writing anything when the entry's variable fails the property
            // check. Otherwise it returns true and leaves a Node element open, which the caller
            // must end with CloseNode; a false result needs no CloseNode.
            IVariable2 var = null;
            if (pathEntry is VariablePathEntry)
            {
                var = (pathEntry as VariablePathEntry).Content as IVariable2;
                try
                {
                    // tool's properties and elrevia 2 variables would throw exception
                    SymbolConfigObject.IsPropertyVariable(var); 
                }
                catch
                {
                    return false;
                }
            }

			_xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_NODE);
			_xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_NODE_NAME, pathEntry.Name);

            // Entries that are not variables get only a name attribute and no comment.
            if (!(pathEntry is VariablePathEntry))
            {
                return true;
            }

            try
            {
                // Reference variables are typed by their base type, in line with AddType writing
                // no entry for reference types.
                if (var.CompiledType.Class == TypeClass.Reference)
                {
                    _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE,
                        SymbolTypeNode.GetVariableName(var.CompiledType.BaseType, var, scope));
                }
                else
                {
                    _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_TYPE,
                        SymbolTypeNode.GetVariableName(var.CompiledType, var, scope));
                }

                _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_NODE_ACCESS,
                    ((SymbolAccess)pathEntry.Access).ToString());
                // The memory area and offset are written only when the settings ask for address
                // information and the variable has a data location.
                if (_symbolconfig.GenerateAddressInfo && var.DataLocation != null)
                {
                    _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_NODE_AREA,
                        var.DataLocation.Area.ToString());
                    _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_NODE_OFFSET,
                        var.DataLocation.Offset.ToString());
                }

                IDirectVariable dirvariable = var.Address as IDirectVariable;
                if (dirvariable != null)
                {
                    string stDirectAddr = "";
                    // Builds an IEC-style direct address from a location prefix, a size letter
                    // taken from the type class and the dot-separated components, e.g. an output
                    // Word with components 2 and 3 gives "%QW2.3"; a location other than the three
                    // listed leaves the prefix empty.
                    switch (dirvariable.Location)
                    {
                        case DirectVariableLocation.InputVar: stDirectAddr = "%I";
                            break;
                        case DirectVariableLocation.OutputVar: stDirectAddr = "%Q";
                            break;
                        case DirectVariableLocation.MemoryVar: stDirectAddr = "%M";
                            break;
                    }
                    switch (var.CompiledType.Class)
                    {
                        case TypeClass.Bool:
                        case TypeClass.Bit:
                            stDirectAddr += 'X';
                            break;
                        case TypeClass.Byte:
                            stDirectAddr += 'B';
                            break;
                        case TypeClass.Word:
                        case TypeClass.Int:
                        case TypeClass.UInt:
                            stDirectAddr += 'W';
                            break;
                        case TypeClass.DWord:
                        case TypeClass.DInt:
                        case TypeClass.UDInt:
                            stDirectAddr += 'D';
                            break;
                        // Any other type class is given the byte letter.
                        default: stDirectAddr += 'B'; // native
                            break;
                    }
                    for (int i = 0; i < dirvariable.Components.Length; ++i)
                    {
                        int comp = dirvariable.Components[i];
                        if (i > 0)
                            stDirectAddr += '.';
                        stDirectAddr += comp;
                    }

                    _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_NODE_DIRECTADDRESS,
                        stDirectAddr);
                }

            }
            catch (System.Exception)
            { // experimental not ship version exception
                // If any step above throws, the access attribute is written here; attributes
                // written before the failure stay on the node.
                _xmlwriterExport.WriteAttributeString(SymbolicXmlConstants.ATTR_NODE_ACCESS,
                    ((SymbolAccess)pathEntry.Access).ToString());
            }

			// A comment is exported only when the settings implement ISymbolConfigObject5 with
			// ExportCommentsInXML set and the variable has a non-null comment; the Comment child
			// comes after all attributes, as XmlWriter requires.
			ISymbolConfigObject5 symbconf = _symbolconfig as ISymbolConfigObject5;
			if (symbconf != null && symbconf.ExportCommentsInXML && var != null && var.Comment != null)
			{

                _xmlwriterExport.WriteElementString(SymbolicXmlConstants.TAG_NODE_COMMENT, 
					var.Comment);
			}
            return true;
		}

		/// <summary>
		/// end node element.
		/// </summary>
		public void CloseNode()
		{
			// Ends the Node element left open by an AddNode call that returned true; after a false
			// result it would end the enclosing element instead.
			_xmlwriterExport.WriteEndElement();
		}

		/// <summary>
		/// start node list.
		/// </summary>
		public void OpenNodeList() 
		{
			// Must be matched by CloseNodeList after the last node is closed.
			_xmlwriterExport.WriteStartElement(SymbolicXmlConstants.TAG_NODE_LIST);
		}

		/// <summary>
		/// end node list.
		/// </summary>
		public void CloseNodeList() 
		{
			_xmlwriterExport.WriteEndElement();
		}

		/// <summary>
		/// Recursive collector of signs and variables
		/// </summary>
		/// <param name="variables">stores all variables</param>
		public void GetAllVariables(LList<IVariable> variables, ISignature sign, IScope scope)
		{
			// Recurses into the base signature first, so variables are appended base-most first,
			// e.g. when B derives from A, A's variables come before B's; the recursion ends once
			// the scope yields null for the base id.
			ISignature baseSign = scope[sign.BaseSignatureId];
			if(baseSign != null)
			{
				GetAllVariables(variables, baseSign, scope);
			}
			IVariable[] allVariables = sign.All;
			foreach (IVariable variable in allVariables)
			{
				// Appends without any check for duplicates.
				variables.Add(variable);
			}

		}
		#endregion
	}
}
