/*
 * Converts language-model types into visu notation, qualifying each library type with its
 * namespace. Pointer, array and reference types recurse into their base type and splice the
 * derived base name into their own text. User-defined types, and enumerations while
 * V33_1_40_ACTIVE holds, look up their signature in the scope and prefix the namespace found in
 * the cache. Every other case, and any lookup that fails, falls back to the type's ToString text.
 * The scope, both application GUIDs and the cache come from the constructor and do not change
 * afterwards.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject
{
    internal class TypeDeriver
    {
        /// <summary>Initializes a new instance of the TypeDeriver class.</summary>
        /// <exception cref="ArgumentNullException">walkInfo == null</exception>
        public TypeDeriver(WalkCompileContextInfo walkInfo)
        {
            if (walkInfo == null)
            {
                throw new ArgumentNullException("walkInfo");
            }
            _scope = walkInfo.Scope;
            _gdApplicationDataServer = walkInfo.ApplicationDataserver;
            _gdApplicationSource = walkInfo.CompileContext.ApplicationGuid;
            _nsCache = walkInfo.NamespacesCache;
        }

        /// <summary>Deriving the visu type of a type.</summary>
        /// <param name="type">[notnull]</param>
        /// <returns>type in visu notation (like "library.library.type").</returns>
        /// <exception cref="ArgumentNullException">type == null</exception>
        internal string DeriveType(IType type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            switch (type.Class)
            {
                case TypeClass.Pointer://  IPointerType
                    return DeriveType((IPointerType)type);
                case TypeClass.Array://  IArrayType
                    return DeriveType((IArrayType)type);
                case TypeClass.Reference:
                    return DeriveType((IReferenceType)type);
                case TypeClass.Enumeration:
                    // When the flag is off, break reaches the ToString fallback below, so the
                    // enumeration stays unqualified.
                    if ( CompilerVersions.V33_1_40_ACTIVE ) return DeriveType((IEnumType)type); break;
                case TypeClass.UserDefined:
                    return DeriveType((IUserdefType)type);
            }
            return type.ToString();
        }

        /// <summary>Deriving the visu type of a signature.</summary>
        /// <param name="signature">[notnull]</param>
        /// <returns>type in visu notation (like "library.library.type").</returns>
        /// <exception cref="ArgumentNullException">signature == null</exception>
        internal string DeriveType(ISignature signature)
        {
            if (signature == null)
            {
                throw new ArgumentNullException("signature");
            }
            // Without a library path, or without a namespace for it, the bare signature name is
            // returned.
            if (String.IsNullOrEmpty(signature.LibraryPath))
            {
                return signature.Name;
            }
            string stNamespace = GetNamespaceFromLibraryPath(signature.LibraryPath);
            if (stNamespace == null)
            {
                return signature.Name;
            }
            return String.Format("{0}.{1}", stNamespace, signature.Name);
        }

        private string DeriveType(IPointerType pt)
        {
            return DeriveTypeWithBase(pt, pt.Base);
        }

        private string DeriveType(IArrayType at)
        {
            return DeriveTypeWithBase(at, at.Base);
        }

        private string DeriveType(IReferenceType rt)
        {
            return DeriveTypeWithBase(rt, rt.Base);
        }
        
        private string DeriveType(IUserdefType udt)
        {
            return DeriveTypeBySignatureId(udt, udt.SignatureId);
        }

        /// <summary>Deriving the visu type by signature id.</summary>
        /// <param name="type">base type</param>
        /// <param name="iSignatureId">signature</param>
        /// <returns>string</returns>
        private string DeriveTypeBySignatureId(IType type, int iSignatureId)
        {
            // A missing signature or one without a library path keeps the type's own text.
            ISignature signature = _scope[iSignatureId];
            if (signature == null || String.IsNullOrEmpty(signature.LibraryPath))
            {
                return type.ToString();
            }
            string stNamespace = GetNamespaceFromLibraryPath(signature.LibraryPath);
            if (stNamespace == null)
            {
                return type.ToString();
            }
            return String.Format("{0}.{1}", stNamespace, signature.Name);
        }

        private string DeriveType(IEnumType enumType)
        {
            // Only enumerations that implement IEnumType2 carry a signature id; others keep their
            // plain text.
            IEnumType2 et2 = enumType as IEnumType2;
            if (et2 == null)
            {
                return enumType.ToString();
            }
            else
            {
                return DeriveTypeBySignatureId(enumType, et2.SignatureId);
            }
        }

        /// <summary>Deriving the visu type of a first one (with base) with the second one (the base) which shall be replaced.</summary>
        /// <param name="typeMain">main type</param>
        /// <param name="typeBase">[mayNull] type which shall be replaced</param>
        /// <returns>type in visu notation (like "library.library.type").</returns>
        private string DeriveTypeWithBase(IType typeMain, IType typeBase)
        {
            // If typeMain's text were "POINTER TO T" and T derived to "Lib.T", the result would be
            // "POINTER TO Lib.T". Because DeriveType recurses, nested pointers and arrays are
            // qualified from the innermost base outward.
            string stDerived = typeMain.ToString();

            // if no sub type -> result can be directly derived
            if (typeBase == null)
            {
                return stDerived;
            }

            // derive the base type
            string stBase = typeBase.ToString();
            string stBaseDerived = DeriveType(typeBase);

            return TokenSaveReplace(stDerived, stBase, stBaseDerived);
        }

        /// <summary>
        /// Replaces only whole-identifier occurrences, scanning backward from the end. Replacing
        /// "T" in "A TO T" changes only the last "T", because the T in "TO" is followed by an
        /// identifier character. After each hit the scan continues left of it, so inserted
        /// replacement text is never scanned again. An empty stValue skips the loop.
        /// </summary>
        private string TokenSaveReplace(string stValue, string stToReplace, string stReplacement)
        {
            System.Diagnostics.Debug.Assert(stValue != null);
            System.Diagnostics.Debug.Assert(stToReplace != null);
            System.Diagnostics.Debug.Assert(stReplacement != null);
            int nIndex = stValue.Length - 1;
            int nFound;
            while (nIndex >= 0 && (nFound = stValue.LastIndexOf(stToReplace, nIndex)) != -1)
            {
                // The match must start the string or follow a non-identifier character.
                if (nFound == 0 || !IsIdentifierChar(stValue[nFound - 1]))
                {
                    // The match must end the string or be followed by a non-identifier character.
                    if (nFound + stToReplace.Length == stValue.Length || !IsIdentifierChar(stValue[nFound + stToReplace.Length]))
                    {
                        stValue = stValue.Remove(nFound, stToReplace.Length);
                        stValue = stValue.Insert(nFound, stReplacement);
                    }
                }
                nIndex = nFound - 1;
            }
            return stValue;
        }

        /// <summary>
        /// Tries the data-server application first; from 3.4.1 on it then tries the source
        /// application. Returns null if neither has a namespace for the path.
        /// </summary>
        private string GetNamespaceFromLibraryPath(string stLibraryPath)
        {
            string stNamespace = _nsCache.GetNamespace(_gdApplicationDataServer, stLibraryPath);
            if (stNamespace == null && CompilerVersions.GE_V34_1)
            {
                stNamespace = _nsCache.GetNamespace(_gdApplicationSource, stLibraryPath);
            }
            return stNamespace;
        }

        /// <summary>
        /// Letters and digits include non-ASCII ones, since char.IsLetterOrDigit is Unicode-aware.
        /// </summary>
        private static bool IsIdentifierChar(char c)
        {
            return (char.IsLetterOrDigit(c) || (c == '_'));
        }

        private IScope _scope;
        private Guid _gdApplicationDataServer;
        private Guid _gdApplicationSource;
        private INamespacesCache _nsCache;
    }
}
