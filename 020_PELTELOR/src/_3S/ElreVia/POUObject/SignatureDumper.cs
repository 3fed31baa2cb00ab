using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using System;
using System.Text;

namespace PELTELOR.ElreVia.POUObject
{
    class SignatureDumper
    {


        /// <summary>
        /// Builds the text recursively: a two-dimensional array of pointers becomes ARRAY
        /// [0..9,1..3] OF POINTER TO INT. precomLib is handed down the recursion but never read
        /// here.
        /// </summary>
        public static string GetTypeText(IType type, IPrecompileScope3 scope, IPreCompileContext2 precomLib, string stLibraryNamespace)
        {
            switch (type.Class)
            {
                case TypeClass._ARRAY:
                    // The as-casts rely on Class matching the interface; a mismatch gives null,
                    // and the next member access throws.
                    IArrayType arrType = type as IArrayType;
                    IArrayDimension[] dims = arrType.Dimensions;
                    StringBuilder sbArrReturn = new StringBuilder();
                    sbArrReturn.Append("ARRAY [");
                    for (int i = 0; i < dims.Length; i++)
                    {
                        sbArrReturn.AppendFormat("{0}..{1}", dims[i].LowerBorder.ToString(), dims[i].UpperBorder.ToString());
                        // A comma goes only between dimensions, so three dimensions give two
                        // commas.
                        if (i < dims.Length - 1)
                        {
                            sbArrReturn.AppendFormat(",");
                        }
                    }
                    sbArrReturn.Append("] OF ");
                    sbArrReturn.Append(GetTypeText(arrType.Base, scope, precomLib, stLibraryNamespace));
                    return sbArrReturn.ToString();
                case TypeClass._POINTER:
                    IPointerType ptype = type as IPointerType;
                    return "POINTER TO " + GetTypeText(ptype.Base, scope, precomLib, stLibraryNamespace);
                case TypeClass._USERDEFINED:
                    IUserdefType2 utype = type as IUserdefType2;
                    string retType = type.ToString();
                    // With a scope, a namespace found by the global lookup wins; failing that,
                    // stLibraryNamespace is used; if both are empty, or there is no scope, the
                    // ToString text stays.
                    if (scope != null)
                    {
                        string nsName;
                        ISignature sig = scope.FindSignatureGlobal(utype.NameExpression, out nsName);
                        if (nsName != null && nsName != string.Empty)
                        {
                            retType = nsName + "." + sig.OrgName;
                        }
                        else
                        {
                            if (stLibraryNamespace != null && stLibraryNamespace != string.Empty)
                            {
                                retType = stLibraryNamespace + "." + sig.OrgName;
                            }
                        }

                    }
                    return retType;
                case TypeClass._REFERENCE:
                    return "REFERENCE TO " + GetTypeText((type as IReferenceType).Base, scope, precomLib, stLibraryNamespace);
            }

            // Any other class, such as an elementary type, falls back to its ToString text.
            return type.ToString();
        }

        public static string Dump(ISignature2 sign, IPreCompileContext2 comconLib,
            string stLibraryNamespace)
        {
            StringBuilder sb = new StringBuilder();
            // The scanner is used only to turn Operator values into keyword text.
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner("", false, false, false, false);
            IPrecompileScope3  scope = null;
            if (comconLib != null)
            {
                // If comconLib is null, or the created scope is not an IPrecompileScope3, scope
                // stays null and user-defined types keep their plain text.
                scope = comconLib.CreatePrecompileScope(Guid.Empty) as IPrecompileScope3;
            }
            foreach (string att in sign.Attributes)
            {
                string attValue = sign.GetAttributeValue(att);
                sb.Append("{");
                if (String.IsNullOrEmpty(attValue))
                    sb.AppendFormat("attribute '{0}'", att);
                else
                    sb.AppendFormat("attribute '{0}' := '{1}'", att, attValue);
                sb.Append("}\r\n");
            }
            // The documentation comment is preferred, and the plain comment is used only when it
            // is null or empty.
            string comment = sign.GetAttributeValue(CompileAttributes.ATTRIBUTE_DOCUCOMMENT);
            if (string.IsNullOrEmpty(comment))
            {
                comment = sign.GetAttributeValue(CompileAttributes.ATTRIBUTE_COMMENT);
            }
            if (!string.IsNullOrEmpty(comment))
            {
                sb.Append("(*" + comment + "*)");
                sb.Append("\r\n");
            }
            sb.AppendFormat("{0} {1}", scanner.GetOperatorText(sign.POUType), sign.OrgName);

            // For functions and actions, the variable named after the signature carries the return
            // type; if no such variable exists, no return type is written.
            if ((sign.POUType == Operator.POU_FUNCTION) || (sign.POUType == Operator.POU_ACTION))
            {
                IVariable v = sign[sign.Name];
                if (v != null)
                {
                    sb.Append(" : " + GetTypeText(v.Type, scope, comconLib, stLibraryNamespace));
                    if ((v.Comment != null) && (v.Comment != string.Empty))
                    {
                        sb.Append(" (*" + v.Comment + "*)");
                    }
                }
            }
            sb.Append("\r\n");
            IVariable[] vars = sign.All;
            Operator curSection = Operator.UNKNOWN;
            // Sections follow variable order: a kind change closes the open section with the end
            // keyword and opens a new one, so input, output, input yields three sections.
            foreach (IVariable varTmp_loopVariable in vars)
            {
                IVariable2 varTmp = (IVariable2)varTmp_loopVariable;
                // The return variable of a function or action is skipped because the header
                // already shows it; for other POU types, a variable with the signature's name is
                // listed normally.
                if ((varTmp.Name != sign.Name) || ((sign.POUType != Operator.POU_FUNCTION) && (sign.POUType != Operator.POU_ACTION)))
                {
                    Operator section = Operator.UNKNOWN;
                    // Flags are tested in the order input, output, in-out, so a variable with
                    // several flags lands in the first matching section.
                    if (varTmp.GetFlag(VarFlag.INPUT))
                    {
                        section = Operator.POUVAR_INPUT;
                    }
                    else if (varTmp.GetFlag(VarFlag.OUTPUT))
                    {
                        section = Operator.POUVAR_OUTPUT;
                    }
                    else if (varTmp.GetFlag(VarFlag.IN_OUT))
                    {
                        section = Operator.POUVAR_IN_OUT;
                    }
                    // Only input, output and in-out variables are written; other kinds are skipped.
                    if (section == Operator.UNKNOWN)
                    {
                        continue;
                    }

                    if (section != curSection)
                    {
                        if (curSection != Operator.UNKNOWN)
                        {
                            sb.Append(scanner.GetOperatorText(Operator.POUVAR_END) + "\r\n");
                        }
                        sb.Append(scanner.GetOperatorText(section) +"\r\n");
                    }
                    if ((varTmp.Comment != null) && (varTmp.Comment != string.Empty))
                    {
                        sb.AppendLine("\t(*" + varTmp.Comment + "*)");
                    }
                    // The initial value is written through its ToString text, giving for example x
                    // : INT := 5;.
                    if (varTmp.Initial != null)
                    {
                        sb.AppendFormat("\t{0}\t: {1} := {2};\r\n", varTmp.OrgName, GetTypeText(varTmp.Type, scope, comconLib, stLibraryNamespace), varTmp.Initial);
                    }
                    else
                    {
                        sb.AppendFormat("\t{0}\t: {1};\r\n", varTmp.OrgName, GetTypeText(varTmp.Type, scope, comconLib, stLibraryNamespace));
                    }
                    curSection = section;
                }
            }
            // This closes the last open section; if no variable qualified, neither section headers
            // nor an end keyword are written.
            if (curSection != Operator.UNKNOWN)
            {
                sb.Append(scanner.GetOperatorText(Operator.POUVAR_END) + "\r\n");
            }
            return sb.ToString();
        }
    }
}
