using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    [TypeGuid("{96DB6EF0-7924-4c65-912F-5CFFCECFA56E}")]
    public class ArrayDefinitionElementInitialization : IComplexElementInitializationProvider
    {
        #region IComplexElementInitializationProvider Members

        /// <summary>
        /// initData becomes the array variable name only when it is a string; otherwise
        /// _stVariableName keeps its empty default. The library identifiers are resolved from
        /// moVisu here, so every Generate call depends on this having run.
        /// </summary>
        public void Initialize(IMetaObject moVisu, IVisualElem elem, object initData, string stFbName, bool bImplicit)
        {
            Debug.Assert(moVisu != null);
            Debug.Assert(elem != null);
            Debug.Assert(stFbName != null);
            _stFbName = stFbName;
            _visuElem = elem;
            if(initData != null && initData is string)
                _stVariableName = (string)initData;

            _identifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers(moVisu);
        }
        /// <summary>
        /// Method for initializing a FB with all generated common declarations
        /// </summary>
        public string GenerateInitFbDeclaration()
        {
            string stInternalInit = string.Format(
                "{{implicit}}FUNCTION_BLOCK {0} EXTENDS {2} IMPLEMENTS {3}\r\n" +
                "VAR\r\n" +
                "    {1}\r\n" +
                "END_VAR\r\n",
                _stFbName,
                string.Empty,
                _identifiers.Visu_FbComplexElementCallBase,
                _identifiers.Interfaces.IComplexElementCall);

            return stInternalInit;
        }
        /// <summary>
        /// Method for declaring a internal init method for initializing user structures
        /// </summary>
        public string GenerateInitFbInitializeDeclaration(string stMethodName, bool bImplicit)
        {
            // These locals are the ones the generated body uses: pHistogram and pClientData
            // receive the element pointers, bUnregister and sVariable drive the activation loop,
            // and i is the loop counter.
            string stAdditionallyVariables =
                string.Format(
                "METHOD {0} : BOOL\r\n" +
                "\r\n" +
                "VAR_INPUT\r\n" +
                "      pVisElement : POINTER TO BYTE;\r\n" +
                "      parentVis : {1};\r\n" +
                "      dwFlags : DWORD;\r\n" +
                "END_VAR\r\n" +
                "VAR\r\n" +
                "    pHistogram : POINTER TO VisuFbHistogram;\r\n" +
                "    pClientData : POINTER TO {2};\r\n" +
                "    bUnregister : BOOL;\r\n" +
                "    sVariable : STRING;\r\n" +
                "    i : INT;\r\n" +
                "END_VAR\r\n",
                stMethodName,
                _identifiers.Interfaces.IVisualization,
                _identifiers.VisuStructClientData);

            return stAdditionallyVariables;
        }
        /// <summary>
        /// Method for generating a internal init method for initializing user structures
        /// </summary>
        public string GenerateInitFbInitializeImplementation(string stMethodName, bool bImplicit)
        {
            StringBuilder stArrClInit = new StringBuilder();

            // Without an IVisualElem5 the builder stays empty and only the pointer setup is
            // returned. _stVariableName is never null after Initialize, so an empty name still
            // enters this block.
            if (_visuElem is IVisualElem5 && _stVariableName != null)
            {
                IVisualElem5 elem5 = (IVisualElem5)_visuElem;

                stArrClInit.AppendLine("CASE dwFlags OF");

                stArrClInit.Append((int)ArrayComplexElementCallConstants.INITIALIZE).AppendLine(":");
                stArrClInit.AppendLine("{implicit on}\r\n");
                
                // bErrorFree turns false at the first missing member and stays false, so later
                // members are then not read and keep their defaults of 0, 0 and TypeClass.Int.
                bool bErrorFree = true;
                int iStartIndex = 0;

                int iEndIndex = 0;

                TypeClass TecHeBytVarType = TypeClass.Int;
                IVisualElemMember vemMember;
                vemMember = elem5.GetVisualElemMember("m_DataArrayType.iStartIndex");
                bErrorFree = bErrorFree && (vemMember != null);
                if (bErrorFree)
                    iStartIndex = (int)vemMember.Value;

                stArrClInit.AppendLine(string.Format("pHistogram^.m_DataArrayType.iStartIndex := {0};", iStartIndex));

                vemMember = elem5.GetVisualElemMember("m_DataArrayType.iEndIndex");
                bErrorFree = bErrorFree && (vemMember != null);
                if (bErrorFree)
                    iEndIndex = (int)vemMember.Value;

                stArrClInit.AppendLine(string.Format("pHistogram^.m_DataArrayType.iEndIndex := {0};", iEndIndex));

                // An empty variable name gives a null pointer; otherwise the address of the named
                // variable is stored.
                if(string.IsNullOrEmpty(_stVariableName))
                    stArrClInit.AppendLine(string.Format("pHistogram^.m_DataArrayType.pVar := 0;", _stVariableName));
                else
                    stArrClInit.AppendLine(string.Format("pHistogram^.m_DataArrayType.pVar := ADR({0});", _stVariableName));

                vemMember = elem5.GetVisualElemMember("m_DataArrayType.dwVarType");
                bErrorFree = bErrorFree && (vemMember != null);
                if (bErrorFree)
                    TecHeBytVarType = (TypeClass)vemMember.Value;

				// With CompilerVersions.GE_V35_2 set, the result of the type lookup function is
				// wrapped in INT_TO_DWORD; either way its argument is the numeric TypeClass value.
				if (CompilerVersions.GE_V35_2)
					stArrClInit.AppendLine(string.Format("pHistogram^.m_DataArrayType.dwVarType := INT_TO_DWORD({0}({1}));", _identifiers.Visu_FctGetVisuType, (int)TecHeBytVarType));
				else
					stArrClInit.AppendLine(string.Format("pHistogram^.m_DataArrayType.dwVarType := {0}({1});", _identifiers.Visu_FctGetVisuType, (int)TecHeBytVarType));

				stArrClInit.AppendLine("{implicit off}\r\n");

                // REGISTER and UNREGISTER share one branch, written as 1,2:; bUnregister is set
                // only for 2, so the same loop either registers or unregisters.
                stArrClInit.Append((int)ArrayComplexElementCallConstants.REGISTER).Append(",").Append((int)ArrayComplexElementCallConstants.UNREGISTER).AppendLine(":");

                stArrClInit.AppendLine(string.Format("IF dwFlags = {0} THEN", (int)ArrayComplexElementCallConstants.UNREGISTER));
                stArrClInit.AppendLine("bUnregister := TRUE;");
                stArrClInit.AppendLine("END_IF");

                // With no variable name the shared branch only sets bUnregister and activates
                // nothing.
                if (!string.IsNullOrEmpty(_stVariableName))
                {
                    vemMember = elem5.GetVisualElemMember("m_ArraySubRange.bSubRange");

                    bool bArrSubRange = false;
                    if (vemMember != null)
                        bArrSubRange = (bool)vemMember.Value;

                    // A set sub-range flag replaces the full array bounds by the sub-range bounds;
                    // each bound is accepted as Int16 or Int32 and falls back to 0 for a missing
                    // member or any other value type. Example: bounds 0 and 9 give FOR i := 0 TO 9
                    // DO.
                    if (bArrSubRange)
                    {
                        vemMember = elem5.GetVisualElemMember("m_ArraySubRange.iStartIndex");

                        int iIndex1 = 0;
                        if (vemMember != null && vemMember.Value is Int16)
                            iIndex1 = (Int16)vemMember.Value;
                        else if (vemMember != null && vemMember.Value is Int32)
                            iIndex1 = (Int32)vemMember.Value;

                        vemMember = elem5.GetVisualElemMember("m_ArraySubRange.iEndIndex");

                        int iIndex2 = 0;
                        if (vemMember != null && vemMember.Value is Int16)
                            iIndex2 = (Int16)vemMember.Value;
                        else if (vemMember != null && vemMember.Value is Int32)
                            iIndex2 = (Int32)vemMember.Value;

                        stArrClInit.AppendLine(string.Format("FOR i := {0} TO {1} DO", iIndex1, iIndex2));
                    }
                    else
                    {
                        stArrClInit.AppendLine(string.Format("FOR i := {0} TO {1} DO", iStartIndex, iEndIndex));
                    }

                    // Each iteration builds an element path: for a variable named arr and i = 3,
                    // sVariable becomes arr[3] and is passed with bUnregister to the data-server
                    // activation function.
                    stArrClInit.AppendLine(string.Format("sVariable := '{0}[';", _stVariableName));
                    stArrClInit.AppendLine(string.Format("sVariable := {0}(sVariable, INT_TO_STRING(i));", _identifiers.StandardConcat));
                    stArrClInit.AppendLine(string.Format("sVariable := {0}(sVariable, ']');", _identifiers.StandardConcat));
                    stArrClInit.AppendLine(string.Format("{0}(ADR(sVariable), bUnregister);", _identifiers.Visu_FctActivateDataServerVar));
                    stArrClInit.AppendLine("END_FOR");
                }

                stArrClInit.AppendLine("END_CASE");

                vemMember = elem5.GetVisualElemMember("m_DataArrayTypeAsString");
                if (vemMember != null && vemMember.Value is string && !string.IsNullOrEmpty(_stVariableName))
                {
                    string stErrorMessage = string.Format(Strings.TableArrayTypeMismatch_Error, _stVariableName, _visuElem.InstanceName);
                    stArrClInit.AppendFormat("{{assert(hastype(variable:{0}, {1}), '{2}')}}", _stVariableName, (string)vemMember.Value, stErrorMessage);
                }

                if (!bErrorFree)
                    _lstCompileErrors.Add(string.Format(Strings.HistogramOnlyOneDimArrays_Error, elem5.ElementName));

                // Only the listed integer, bit-string and floating-point classes pass; any other
                // adds HistogramWrongBaseType_Error. A missing dwVarType keeps TypeClass.Int,
                // which passes here but was already reported above.
                switch (TecHeBytVarType)
                {
                    case TypeClass.Byte:
                    case TypeClass.Word:
                    case TypeClass.DWord:
                    case TypeClass.LWord:
                    case TypeClass.SInt:
                    case TypeClass.USInt:
                    case TypeClass.Int:
                    case TypeClass.UInt:
                    case TypeClass.DInt:
                    case TypeClass.UDInt:
                    case TypeClass.Real:
                    case TypeClass.LReal:
                    case TypeClass.LInt:
                    case TypeClass.ULInt:
                        break;

                    default:
                        _lstCompileErrors.Add(string.Format(Strings.HistogramWrongBaseType_Error, elem5.ElementName));
                        break;
                }
            }

            StringBuilder stResult = new StringBuilder();

            if (_lstCompileErrors.Count > 0)
            {
                foreach (string stError in _lstCompileErrors)
                {
                    stResult.AppendFormat("{{error '{0}' show_compile}}", stError);
                }
                return stResult.ToString();
            }
            else
            {
                // The body first takes pVisElement as the histogram pointer and reads its client
                // data, then appends the CASE text built above.
                return string.Format(
                    "\r\npHistogram := pVisElement;\r\n" +
                    "pClientData := pHistogram^.GetClientData();\r\n" +
                    "{0}\r\n",
                    stArrClInit);
            }

        }

        /// <summary>
        /// Error texts gathered by GenerateInitFbInitializeImplementation; a non-empty list makes
        /// it return these errors instead of code.
        /// </summary>
        List<string> _lstCompileErrors = new List<string>();

        #endregion

        #region Members

        /// <summary>
        /// Name given to the generated FUNCTION_BLOCK.
        /// </summary>
        private string _stFbName;
        /// <summary>
        /// Element whose members supply the bounds and type; only an IVisualElem5 is read.
        /// </summary>
        private IVisualElem _visuElem;
        private ILibraryIdentifiers _identifiers;
        /// <summary>
        /// Empty until Initialize receives a string; emptiness decides between a null pointer and
        /// ADR of the variable, and whether the loop and the type assert are generated.
        /// </summary>
        private string _stVariableName = string.Empty;

        #endregion
    }

    /// <summary>
    /// Konstanten für die Methode Init im ArrayComplexElementCall_Textual
    /// </summary>
    public sealed class ArrayComplexElementCallConstants
    {
        /// <summary>
        /// Fall 'INITIALIZE' innerhalb eines CASE Konstrukts
        /// </summary>
        public const int INITIALIZE = 0;
        /// <summary>
        /// Fall 'REGISTER' innerhalb eines CASE Konstrukts
        /// </summary>
        public const int REGISTER = 1;
        /// <summary>
        /// Fall 'UNREGISTER' innerhalb eines CASE Konstrukts
        /// </summary>
        public const int UNREGISTER = 2;

        /// <summary>
        /// The private constructor keeps this holder of CASE label constants from being
        /// instantiated outside the class.
        /// </summary>
        private ArrayComplexElementCallConstants() { }
    }
}
