using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Collections;
using PELTELOR.ElreVia.Core.Objects;
using static PELTELOR.ElreVia.Core.SystemInstances;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// Only static helpers that look up types and signatures across compile contexts in a fixed
    /// precedence order.
    /// </summary>
    public abstract class LanguageModelUtilities
    {
        /// <summary>
        /// Gets a value indicating whether the given TypeClass corresponds to a simple type (e.g. not structure, function block, array, pointer, reference).
        /// </summary>
        /// <param name="tc">Type class to check.</param>
        /// <returns>True, if given type class is a simple type.</returns>
        public static bool IsSimpleType(TypeClass tc)
        {            
            // Only the elementary types listed return true; any other type class gives false.
            switch (tc)
            {
                case TypeClass.Bit:
                case TypeClass.Bool:
                case TypeClass.Byte:
                case TypeClass.DateAndTime:
                case TypeClass.Date:
                case TypeClass.Real:
                case TypeClass.String:
                case TypeClass.Time:
                case TypeClass.WString:
                case TypeClass.ULInt:
                case TypeClass.UInt:
                case TypeClass.Int:
                case TypeClass.LInt:
                case TypeClass.LReal:
                case TypeClass.LWord:
                case TypeClass.TimeOfDay:
                case TypeClass.DInt:
                case TypeClass.DWord:
                case TypeClass.UDInt:
                case TypeClass.SInt:
                case TypeClass.USInt:
                case TypeClass.Word:
                    return true;                
            }
            return false;
        }

        /// <summary>
        /// Gets the variable type of variable with given expression. The variable can be in an application or in an library.
        /// </summary>
        /// <param name="guidApp">The gd app in which the expression should be available.</param>
        /// <param name="stExpression">The st expression.</param>
        public static IType GetVariableType(Guid guidApp, string stExpression)
        {
            // Contexts are searched in precedence order, so an identifier in the application hides
            // one of the same name in its parent, the generic context or a library.
            IPreCompileContext[] aryCompileContexts = GetVariableAccessComCons(guidApp);

            foreach (IPreCompileContext compileContext in aryCompileContexts)
            {
                // Entries can be null because the generic context is added without a null check.
                if (compileContext == null)
                {
                    continue;
                }
                // The first identifier info that carries a type wins; infos without a type are
                // skipped. Returns null when no context knows the expression.
                IIdentifierInfo[] arrInfo = compileContext.GetIdentifierInfo(Guid.Empty, stExpression);
                if (arrInfo != null && arrInfo.Length > 0)
                {
                    foreach (IIdentifierInfo iInfo in arrInfo)
                    {
                        if (iInfo.Type != null)
                        {
                            return iInfo.Type;
                        }
                    }
                }
            }
            return null;
        }

         /// <summary>
        /// Finds the Signature by using the prependet Compilecontext
        /// </summary>
        /// <param name="stSign">the name of the Signature</param>
        /// <param name="guidApp">The guid of the actual application</param>
        /// <returns>the Signatur if it exists</returns>
        public static ISignature FindSignatureInCorrectOrder(Guid guidApp, string stSign)
        {
            // The first match in context order is returned, so an application signature takes
            // precedence over a library signature of the same name.
            IPreCompileContext[] aryCompileContexts = GetVariableAccessComCons(guidApp);

            foreach (IPreCompileContext compileContext in aryCompileContexts)
            {
                if (compileContext == null)
                {
                    continue;
                }
                ISignature sign = compileContext.GetSignature(stSign);
                if (sign != null)
                {
                    return sign;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the LogOutput if the model contains a LogAdd-Function
        /// </summary>
        /// <param name="stObj">Name of the calling function</param>
        /// <param name="stMessage">Message of the FB</param>
        /// <param name="iInfoId">Info id for logging</param>
        /// <returns>stCode</returns>
        public static string GetOptionalLogOutput(string stObj, string stMessage, int iInfoId)
        {
            string stCode = string.Format(
                "{{IF defined(pou:LogAdd) AND defined(DO_RECIPELOG)}}\r\n" +
                "LogAdd(LOG_STD_LOGGER, '{0}', LOG_INFO, 0, {1}, '{2}');\r\n" +
                "{{END_IF}}\r\n", stObj, iInfoId, stMessage);
            return stCode;
        }

        /// <summary>
        /// Gets the optional log output.
        /// </summary>
        /// <param name="stObj">The st obj.</param>
        /// <param name="stMessage">The st message.</param>
        /// <returns>LogText</returns>
        public static string GetOptionalLogOutput(string stObj, string stMessage)
        {
            // The info id defaults to 0.
            return GetOptionalLogOutput(stObj, stMessage, 0);
        }

        /// <summary>
        /// Gets the variable access compile contexts in correct order. First the precompile context for the current application is returned if there is one, after that the General variables context, then the libraries.
        /// </summary>
        /// <param name="guidApp">current application guid</param>
        /// <returns>IPreCompileContext array</returns>
        private static IPreCompileContext[] GetVariableAccessComCons(Guid guidApp)
        {
            // Resulting order: application, its parent, generic context, then the matching library
            // contexts.
            ArrayList alCompileContext = new ArrayList();

            Guid guidParentId = Guid.Empty;
            // With an empty guid, only the generic context and the global library contexts are
            // collected.
            if (guidApp != Guid.Empty)
            {
                IPreCompileContext applicationContext = LanguageModelMgr.GetPrecompileContext(guidApp);
                if (applicationContext != null)
                {
                    alCompileContext.Add(applicationContext);
                }

                //after that the parent object if there is one
                IMetaObjectStub app = ObjectMgr.GetMetaObjectStub(Engine.Projects.PrimaryProject.Handle, guidApp);
                // The parent guid also decides which further application's library contexts are
                // included.
                guidParentId = app.ParentObjectGuid;
                if (guidParentId != Guid.Empty)
                {
                    IPreCompileContext parentContext = LanguageModelMgr.GetPrecompileContext(guidParentId);
                    if (parentContext != null)
                    {
                        alCompileContext.Add(parentContext);
                    }
                }
            }

            //then the generic context
            alCompileContext.Add(LanguageModelMgr.GetPrecompileContext(Guid.Empty));

            //then the libraries contexts
            IPreCompileContext[] libraryContexts = LanguageModelMgr.LibraryContexts;
            foreach (IPreCompileContext context in libraryContexts)
            {
                // A library context is kept if it is global, bound to this application, or bound
                // to its parent. Library contexts of other applications are left out.
                if (context.ApplicationGuid == Guid.Empty 
                    || context.ApplicationGuid == guidApp
                    || (guidParentId != Guid.Empty && context.ApplicationGuid == guidParentId))
                {
                    alCompileContext.Add(context);
                }
            }

            //convert to array
            IPreCompileContext[] aryCompileContexts = new IPreCompileContext[alCompileContext.Count];
            alCompileContext.CopyTo(aryCompileContexts);
            return aryCompileContexts;
        }
    }
}
