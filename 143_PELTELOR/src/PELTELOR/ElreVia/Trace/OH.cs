/*
 * Turns trace variable names into IEC identifiers, fetches the compiler version manager, and
 * creates online watches from variable paths resolved by the language model. UniqueIECIdentifier
 * and CreateWatch together supply the watch names and watches used for the values arrays in the
 * trace data source.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Helpers for IEC identifiers, the compiler version and online watches.
    /// </summary>
    internal static class OH
    {
        public static string UniqueIECIdentifier(string stVarName, uint uiBufferEntries, int iVariable)
        {
            // Appends the buffer size and variable index before sanitizing, so x with 500 entries
            // at index 0 becomes x_500_0.
            var stIdBase = ToIECIdentifier(stVarName
                                           + "_" + uiBufferEntries
                                           + "_" + iVariable
                                );
            return stIdBase;
        }

        /// <summary>
        /// Each character from the separator set becomes one underscore and a run of them
        /// collapses, e.g. a.[b] gives a_b_; other characters are kept, and an empty string gives
        /// an empty result.
        /// </summary>
        private static string ToIECIdentifier(string st)
        {
            string stSep = ".[]()%^,_";
            var sb = new StringBuilder(st.Length);
            bool fLast = false;
            foreach (char c in st)
            {
                if (stSep.IndexOf(c) != -1)
                {
                    // no two underscores in a row...
                    if (!fLast)
                    {
                        fLast = true;
                        sb.Append('_');
                    }
                }
                else
                {
                    sb.Append(c);
                    fLast = false;
                }
            }
            return sb.ToString();
        }

        public static ICompilerVersionManager CompilerVersionManager
        {
            get
            {
                // Fetched from the component manager by the interface's full name on every access.
                return (ICompilerVersionManager)Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName);
            }
        }

        public static Version CompilerVersionToUse
        {
            get
            {
                return CompilerVersionManager.CompilerVersionToUse();
            }
        }

        public static IOnlineVarRef CreateWatch(string stVarName)
        {
            var mgrLanguageModel = SystemInstances.LanguageModelMgr;
            var mgrOnline = SystemInstances.OnlineMgr;
            // The assert is checked in debug builds only.
            IVarRef vr = mgrLanguageModel.GetVarReference(stVarName);
            Debug.Assert(vr != null);
            var ovr = mgrOnline.CreateWatch(vr);
            return ovr;
        }
    }
}
