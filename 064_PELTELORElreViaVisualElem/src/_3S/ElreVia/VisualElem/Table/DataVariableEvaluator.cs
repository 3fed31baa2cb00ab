using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem.Table.TableModel;
using PELTELOR.ElreVia.Controls;


namespace PELTELOR.ElreVia.VisualElem.Table
{
    /// <summary>
    /// This class determines the types of variables used by a visualization
    /// and provides table data providers for them.
    /// </summary>
    internal sealed class DataVariableEvaluator
    {
        /// <summary>
        /// Created on first access through Instance.
        /// </summary>
        private static DataVariableEvaluator _instance;

        static DataVariableEvaluator()
        { }

        /// <summary>
        /// Private, so Instance is the only way to obtain an object.
        /// </summary>
        private DataVariableEvaluator()
        { }


        /// <summary>
        /// Returns the only existing instance of this class
        /// </summary>
        internal static DataVariableEvaluator Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataVariableEvaluator();
                }
                return _instance;
            }
        }


        /// <summary>
        /// Returns the expression info of a variable in the given language model context of the application.
        /// </summary>
        /// <param name="sVariable">Variable name</param>
        /// <param name="guidLanguageModelContext">guid of the local context in the custom object</param>
        /// <param name="guidAppl">guid of the application</param>
        /// <returns>expression info of a variable</returns>
        private IExpressionInfo GetVariableExpressionInfo(string sVariable, Guid guidLanguageModelContext, Guid guidAppl)
        {
            string[] sExpressionParts = sVariable.Split(new char[] { '.' });
            string stRootVariable = sExpressionParts[0];

            // The whole dotted expression, not only its root, is resolved in the local context
            // given by guidLanguageModelContext, within the precompile context of the application.
            IPreCompileContext ilmCpx = SystemInstances.LanguageModelMgr.GetPrecompileContext(guidAppl);

            //Searching for local variables 
            IExpressionInfo info = ilmCpx.GetExpressionInfo(guidLanguageModelContext, sVariable);
            return info;
        }


        /// <summary>
        /// Returns the declaration information of a variable
        /// </summary>
        /// <param name="sVariable">The variable name to look for</param>
        /// <param name="context">The visualization context</param>
        /// <returns></returns>
        internal string GetVariableDeclarationInfo(string sVariable, VisualizationContext context)
        {
            IExpressionInfo info = GetVariableExpressionInfo(sVariable, context.LanguageModelContextGuid, context.ApplicationGuid);
            string sVariableDeclaration = string.Empty;

            IType typeOfVariable = null;
            string sRefTo = string.Empty;
            // Lookup order: local or context variable first, then a visu parameter by exact name,
            // then a member of a structured visu parameter. If none of them yields a type, the
            // result is an empty string.
            if (info.Type == null)
            { // couldn't find variable in local variables
                typeOfVariable = DetermineVisuParameter(sVariable, context);
                if (typeOfVariable == null)
                {//variable is no visu parameter, check if variable is part of a visu parameter structure
                    typeOfVariable = DetermineVisuParameterComponent(sVariable, context);
                }
                else
                {//visu parameter type is reference
                    // Only a direct visu parameter match gets this prefix. For example, a
                    // parameter declared as INT gives "REFERENCE TO INT". A member found inside a
                    // parameter structure is reported with its plain type.
                    sRefTo = "REFERENCE TO ";
                }
            }
            else
            {
                typeOfVariable = info.Type;
            }

            if (typeOfVariable != null)
            {
                sVariableDeclaration = sRefTo + typeOfVariable.ToString();
            }
            return sVariableDeclaration;
        }


        /// <summary>
        /// Function to get a reference to the table data provider
        /// This provider provides access to a model for using it with the IECDataGrid
        /// </summary>
        /// <param name="sVariable">Expression tied to the variable</param>
        /// <param name="context">Visu context</param>
        /// <returns>A table data provider</returns>
        internal ITableModel Evaluate(string sVariable, VisualizationContext context)
        {
            IExpressionInfo info = GetVariableExpressionInfo(sVariable, context.LanguageModelContextGuid, context.ApplicationGuid);
            ITableDataProvider tableDataProvider = null;

            IType typeOfVariable = null;
            // Same lookup order as GetVariableDeclarationInfo, without the reference prefix. If no
            // type is found, null is returned and the factory is not called.
            if (info.Type == null)
            { // couldn't find variable in local variables
                typeOfVariable = DetermineVisuParameter(sVariable, context);
                if (typeOfVariable == null)
                {//variable is no visu parameter, check if variable is part of a visu parameter structure
                    typeOfVariable = DetermineVisuParameterComponent(sVariable, context);
                }
            }
            else
            {
                typeOfVariable = info.Type;
            }

            if (typeOfVariable != null)
            {
                tableDataProvider = TableDataProviderFactory.Instance.getTableDataProvider(typeOfVariable, context, sVariable);
            }
            return tableDataProvider;
        }


        /// <summary>
        /// Return the visu parameter type for a given variable.
        /// </summary>
        /// <param name="sVariable">name of the variable, case insensitive</param>
        /// <param name="context">visu context</param>
        /// <returns></returns>
        IType DetermineVisuParameter(string sVariable, VisualizationContext context)
        {
            IType typeOfVariable = null;
            // try to get infos fot the edited object in case of typed visu where the visu FB is editable
            IMetaObject moEditedObject = SystemInstances.ObjectMgr.GetObjectToRead(context.VisualizationProjectHandle, context.VisualizationObjectGuid);
            IVisualObject visuObject = (IVisualObject)moEditedObject.Object;

            IVisualInterfaceService interfaceService = (IVisualInterfaceService)ComponentManager.Singleton.CreateInstance(Guids.VisualInterfaceService);
            interfaceService.Initialize(visuObject);
            // Only the parameter declarations of the visualization interface are searched.
            IVisualInterfaceVariable[] aVariables = interfaceService.GetVariables(GetVariablesRequest.Parameters);

            bool bVariableFound = false;
            int nSearchIndex = 0;
            if (aVariables != null && aVariables.Length > 0)
            {
                // The comparison is case-insensitive through invariant upper case. The first
                // matching parameter wins.
                string upperCaseSearchVariable = sVariable.ToUpperInvariant();
                while (!bVariableFound && nSearchIndex < aVariables.Length)
                {
                    if (upperCaseSearchVariable.Equals(aVariables[nSearchIndex].Name.ToUpperInvariant()))
                    {
                        bVariableFound = true;
                    }
                    else
                    {
                        nSearchIndex++;
                    }
                }
            }

            if (bVariableFound)
            {
                // The interface stores the parameter type as declaration text, so it is scanned
                // and parsed into an IType here.
                IScanner varScanner = SystemInstances.LanguageModelMgr.CreateScanner(aVariables[nSearchIndex].Type, false, false, false, false);
                IParser varParser = SystemInstances.LanguageModelMgr.CreateParser(varScanner);
                typeOfVariable = varParser.ParseTypeDeclaration();
            }
            return typeOfVariable;
        }


        /// <summary>
        /// Returns the type of a local variable if it is part of a structured visu parameter
        /// </summary>
        /// <param name="sVariable">name of the variable to look for</param>
        /// <param name="context">visu context</param>
        /// <returns></returns>
        private IType DetermineVisuParameterComponent(string sVariable, VisualizationContext context)
        {
            IType typeOfVariable = null;
            // Only the first dot splits. "p.x" gives parameter "p" and member "X", and everything
            // after the first dot is treated as one member name. With no dot, or a leading dot,
            // the result is null.
            int nPos = sVariable.IndexOf('.');
            if (nPos > 0)
            {
                string sLocalVar = sVariable.Substring(nPos + 1).ToUpperInvariant();
                sVariable = sVariable.Substring(0, nPos);
                IType typeOfVisuFB = DetermineVisuParameter(sVariable, context);
                // Signatures are looked up by the type name of the parameter, using the empty
                // application guid.
                IPreCompileContext ilmCpx = SystemInstances.LanguageModelMgr.GetPrecompileContext(System.Guid.Empty);
                ISignature[] aSignatures = null;
                if (typeOfVisuFB != null)
                {
                    aSignatures = ilmCpx.FindSignature(typeOfVisuFB.ToString());
                }

                // Only the first signature is used. Members are searched in the order Locals,
                // Inputs, Outputs, InOuts, and the first hit wins.
                if (aSignatures != null && aSignatures.Length > 0)
                {
                    IVariable[] aLocals = aSignatures[0].Locals;
                    IVariable localVariable = SearchVariable(aSignatures[0].Locals, sLocalVar);
                    if (localVariable == null)
                    {
                        localVariable = SearchVariable(aSignatures[0].Inputs, sLocalVar);
                    }

                    if (localVariable == null)
                    {
                        localVariable = SearchVariable(aSignatures[0].Outputs, sLocalVar);
                    }

                    if (localVariable == null)
                    {
                        localVariable = SearchVariable(aSignatures[0].InOuts, sLocalVar);
                    }

                    if (localVariable != null)
                    {
                        typeOfVariable = localVariable.Type;
                    }
                }
            }
            return typeOfVariable;
        }


        /// <summary>
        /// stVariableName must already be upper case (invariant), because only the candidate names
        /// are upper-cased here. Returns null for a null or empty array.
        /// </summary>
        private IVariable SearchVariable(IVariable[] variables, string stVariableName)
        {
            IVariable localVariable = null;
            if (variables != null && variables.Length > 0)
            {
                bool bFound = false;
                int i = 0;
                while (!bFound && i < variables.Length)
                {
                    if (variables[i].Name.ToUpperInvariant().Equals(stVariableName))
                    {
                        bFound = true;
                        localVariable = variables[i];
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            return localVariable;
        }
    }
}
