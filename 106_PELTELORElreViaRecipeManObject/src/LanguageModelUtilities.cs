/*
 * Static helpers for the language model: classifying type classes, resolving the type of a
 * variable expression, finding a signature, and building optional log calls as source text. Type
 * and signature lookups share GetVariableAccessComCons, which returns precompile contexts in a
 * fixed order: the application, its parent application, the global context, then matching library
 * contexts. Lookups stop at the first context that yields a result, so an identifier known to the
 * application hides one of the same name in a library.
 */
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// Declared abstract and holds only static members, so it is not instantiated.
    /// </summary>
    public abstract class LanguageModelUtilities
    {
        /// <summary>
        /// Elementary types, including bit, string and the time and date classes, count as simple;
        /// any other class returns false.
        /// </summary>
        public static bool IsSimpleType(TypeClass tc)
        {
            switch (tc)
            {
                case TypeClass.Bool:
                case TypeClass.Bit:
                case TypeClass.Byte:
                case TypeClass.Word:
                case TypeClass.DWord:
                case TypeClass.LWord:
                case TypeClass.SInt:
                case TypeClass.Int:
                case TypeClass.DInt:
                case TypeClass.LInt:
                case TypeClass.USInt:
                case TypeClass.UInt:
                case TypeClass.UDInt:
                case TypeClass.ULInt:
                case TypeClass.Real:
                case TypeClass.LReal:
                case TypeClass.String:
                case TypeClass.WString:
                case TypeClass.Time:
                case TypeClass.Date:
                case TypeClass.DateAndTime:
                case TypeClass.TimeOfDay:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Only the twelve integer classes qualify; Bool, Bit, the real types and all others return
        /// false.
        /// </summary>
        public static bool IsNumericIntegralType(TypeClass tc)
        {
            switch (tc)
            {
                case TypeClass.Byte:
                case TypeClass.Word:
                case TypeClass.DWord:
                case TypeClass.LWord:
                case TypeClass.SInt:
                case TypeClass.Int:
                case TypeClass.DInt:
                case TypeClass.LInt:
                case TypeClass.USInt:
                case TypeClass.UInt:
                case TypeClass.UDInt:
                case TypeClass.ULInt:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Takes the first identifier info with a non-null type from the first context that yields
        /// one; enums and aliases resolved by GetEnumOrAliasBaseDataType return their base type
        /// instead. Returns null when no context knows the expression.
        /// </summary>
        public static IType GetVariableType(System.Guid guidObject, System.Guid guidApp, string stExpression)
        {
            IPreCompileContext[] pccs = GetVariableAccessComCons(guidApp);
            foreach (IPreCompileContext pi in pccs)
            {
                if (pi != null)
                {
                    IIdentifierInfo[] ii = pi.GetIdentifierInfo(System.Guid.Empty, stExpression);
                    if (ii != null && ii.Length > 0)
                    {
                        foreach (IIdentifierInfo iIdentifierInfo in ii)
                        {
                            if (iIdentifierInfo.Type != null)
                            {
                                IType baseType;
                                if (GetEnumOrAliasBaseDataType(pi, iIdentifierInfo.Type, out baseType))
                                {
                                    return baseType;
                                }
                                return iIdentifierInfo.Type;
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Only types of class Enum are looked up again by their string form, and the first info
        /// whose signature has members decides. For an enumeration the base type of the first
        /// member's original type is returned, for an alias the first member's type; otherwise
        /// baseType is null, false is returned and the caller keeps the type unchanged.
        /// </summary>
        private static bool GetEnumOrAliasBaseDataType(IPreCompileContext pcc, IType type, out IType baseType)
        {
            System.Diagnostics.Debug.Assert(type != null, "type != null");
            if (type.Class == TypeClass.Enum)
            {
                IIdentifierInfo[] ii = pcc.GetIdentifierInfo(System.Guid.Empty, type.ToString());
                if (ii != null && ii.Length > 0)
                {
                    foreach (IIdentifierInfo iIdentifierInfo in ii)
                    {
                        if (iIdentifierInfo.Signature != null && iIdentifierInfo.Signature.All.Length > 0)
                        {
                            if (iIdentifierInfo.Signature.GetFlag(SignatureFlag.TypeEnumeration))
                            {
                                baseType = iIdentifierInfo.Signature.All[0].OriginalType.BaseType;
                                return true;
                            }
                            if (iIdentifierInfo.Signature.GetFlag(SignatureFlag.TypeAlias))
                            {
                                baseType = iIdentifierInfo.Signature.All[0].Type;
                                return true;
                            }

                        }
                    }
                }
            }
            baseType = null;
            return false;
        }

        /// <summary>
        /// Sucht in den bekannten Compile-Kontexten nach dem gegebenen Signaturstring. Es werden die auf dieser statischen
        /// Klasse angebotenen Funktionen verwendet, um die Aplikationen zu durchsuchen.
        /// </summary>
        /// <param name="guidApp">Globale Kennung des Applikationsobjekts.</param>
        /// <param name="stSign">Signatur-String des zu findenden Objekts</param>
        /// <returns>Die Signatur oder null, falls sie nicht gefunden werden konnte.</returns>
        public static ISignature FindSignatureInCorrectOrder(System.Guid guidApp, string stSign)
        {
            // Same context order as GetVariableType; the first non-null signature wins.
            IPreCompileContext[] pccs = GetVariableAccessComCons(guidApp);
            foreach (IPreCompileContext pcc in pccs)
            {
                if (pcc != null)
                {
                    ISignature gottenSign = pcc.GetSignature(stSign);
                    if (gottenSign != null)
                    {
                        return gottenSign;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Erzeugt einen Ausdruck, der einen Logger-Aufruf enthält und dazu führt, dass der
        /// Text in das Logbuch des Onlinesystems geschrieben wird.
        /// Verhindert, dass der Logger-Aufruf auch dann ausgewertet wird, wenn keine Logger-Bausteine
        /// unterstützt werden.
        /// </summary>
        /// <param name="stObj">Objekt, von dem die Meldung stammt.</param>
        /// <param name="stMessage">Nachricht, die protokoliert werden soll.</param>
        /// <param name="iInfoId">InfoID, die an LogAdd übergeben wird.</param>
        public static string GetOptionalLogOutput(string stObj, string stMessage, int iInfoId)
        {
            // Example: ("Rec1", "Saved", 5) gives {IF defined(pou:LogAdd) AND
            // defined(DO_RECIPELOG)}, then LogAdd(LOG_STD_LOGGER, 'Rec1', LOG_INFO, 0, 5,
            // 'Saved'); and {END_IF}, each on its own CRLF-ended line; doubled braces in the
            // format are literal braces.
            return string.Format(
"{{IF defined(pou:LogAdd) AND defined(DO_RECIPELOG)}}\r\nLogAdd(LOG_STD_LOGGER, '{0}', LOG_INFO, 0, {1}, '{2}');\r\n{{END_IF}}\r\n",
                                 stObj, iInfoId, stMessage);
        }
        /// <summary>
        /// siehe <see cref="GetOptionalLogOutput(string,string,int)"/>.
        /// </summary>
        public static string GetOptionalLogOutput(string stObj, string stMessage)
        {
            // Passes InfoId 0.
            return GetOptionalLogOutput(stObj, stMessage, 0);
        }
        /// <summary>
        /// Order matters: callers return at the first hit, so earlier contexts take precedence.
        /// </summary>
        private static IPreCompileContext[] GetVariableAccessComCons(System.Guid guidApp)
        {
            System.Collections.ArrayList pccs = new System.Collections.ArrayList();

            System.Guid guidParentApp = System.Guid.Empty;
            // With an empty application guid, only the global context and the library contexts
            // bound to no application are collected.
            if (guidApp != System.Guid.Empty)
            {
                IPreCompileContext pcc = SystemInstances.LanguageModelMgr.GetPrecompileContext(guidApp);
                if (pcc != null)
                {
                    pccs.Add(pcc);
                }
                // The application is looked up in the primary project, so a primary project must
                // be open when guidApp is not empty.
                IMetaObjectStub moStub = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, guidApp);
                guidParentApp = moStub.ParentObjectGuid;
                if (guidParentApp != System.Guid.Empty)
                {
                    pcc = SystemInstances.LanguageModelMgr.GetPrecompileContext(guidParentApp);
                    if (pcc != null)
                    {
                        pccs.Add(pcc);
                    }
                }
            }

            // Added without a null check, unlike the application contexts; both callers skip null
            // entries.
            pccs.Add(SystemInstances.LanguageModelMgr.GetPrecompileContext(System.Guid.Empty));

            IPreCompileContext[] pccList = SystemInstances.LanguageModelMgr.LibraryContexts;
            foreach (IPreCompileContext pi in pccList)
            {
                // A library context is taken if it is global or belongs to the application or to
                // its parent.
                if (pi.ApplicationGuid == System.Guid.Empty ||
                   pi.ApplicationGuid == guidApp ||
                    (guidParentApp != System.Guid.Empty && pi.ApplicationGuid == guidParentApp))
                {
                    pccs.Add(pi);
                }
            }

            IPreCompileContext[] pccsRet = new IPreCompileContext[pccs.Count];
            pccs.CopyTo(pccsRet);
            return pccsRet;
        }
    }
}
