/*
  * @brief This file contains the strings and icons of the script engine (Resources.resx).
  */

using System.Drawing;
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.ScriptEngine
{
    /// <summary>
    /// Looks up the script engine's localized strings and icons by key. It uses one ResourceManager
    /// over this assembly's embedded resources, created on first use. Every property fetches its
    /// value anew on each read, using the Culture set here, so nothing but the manager itself is
    /// cached.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Null until the ResourceManager getter first runs; after that it holds the one manager
        /// that every property below reads through.
        /// </summary>
        private static ResourceManager s_resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The manager is built on the first read and reused afterwards. The base name must
                // equal the embedded resource's qualified name, otherwise lookups fail with a
                // MissingManifestResourceException rather than returning null.
                if (s_resourceManager == null)
                    s_resourceManager = new ResourceManager("PELTELOR.ElreVia.ScriptEngine.Resources", typeof(Resources).Assembly);
                return s_resourceManager;
            }
        }

        /// <summary>
        /// Left null by default, so ResourceManager falls back to the current UI culture. Setting
        /// it switches every string and icon lookup below at once.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Each string property passes its own name as the key. A key absent from the resources
        /// gives null rather than an exception, so callers formatting or showing the text get null.
        /// </summary>
        internal static string AccessToModuleX0NotPermitted
        {
            get { return ResourceManager.GetString("AccessToModuleX0NotPermitted", Culture); }
        }

        internal static string CommandCategoryDescription
        {
            get { return ResourceManager.GetString("CommandCategoryDescription", Culture); }
        }

        internal static string CommandCategoryText
        {
            get { return ResourceManager.GetString("CommandCategoryText", Culture); }
        }

        internal static string EnableScriptTracingDescription
        {
            get { return ResourceManager.GetString("EnableScriptTracingDescription", Culture); }
        }

        internal static string EnableScriptTracingName
        {
            get { return ResourceManager.GetString("EnableScriptTracingName", Culture); }
        }

        internal static string EncodingConflictBOMandPEP
        {
            get { return ResourceManager.GetString("EncodingConflictBOMandPEP", Culture); }
        }

        internal static string ExecuteScriptFileDescription
        {
            get { return ResourceManager.GetString("ExecuteScriptFileDescription", Culture); }
        }

        internal static string ExecuteScriptFileDialogFilter
        {
            get { return ResourceManager.GetString("ExecuteScriptFileDialogFilter", Culture); }
        }

        internal static string ExecuteScriptFileDialogTitle
        {
            get { return ResourceManager.GetString("ExecuteScriptFileDialogTitle", Culture); }
        }

        internal static string ExecuteScriptFileName
        {
            get { return ResourceManager.GetString("ExecuteScriptFileName", Culture); }
        }

        internal static string ExecutingScript
        {
            get { return ResourceManager.GetString("ExecutingScript", Culture); }
        }

        internal static string OldPrintStatementWarning
        {
            get { return ResourceManager.GetString("OldPrintStatementWarning", Culture); }
        }

        internal static string ScriptCommandExceptionMessage
        {
            get { return ResourceManager.GetString("ScriptCommandExceptionMessage", Culture); }
        }

        internal static string ScriptCommandSyntaxErrorMessage
        {
            get { return ResourceManager.GetString("ScriptCommandSyntaxErrorMessage", Culture); }
        }

        internal static string ScriptFinished
        {
            get { return ResourceManager.GetString("ScriptFinished", Culture); }
        }

        internal static string ScriptMessageCategory_Name
        {
            get { return ResourceManager.GetString("ScriptMessageCategory_Name", Culture); }
        }

        internal static string ScriptRunCausedException
        {
            get { return ResourceManager.GetString("ScriptRunCausedException", Culture); }
        }

        /// <summary>
        /// ScriptTraceHandler passes this to String.Format with the file, line number and trimmed
        /// code line in that order, so its placeholders {0}, {1} and {2} must keep that meaning.
        /// </summary>
        internal static string TraceLine
        {
            get { return ResourceManager.GetString("TraceLine", Culture); }
        }

        /// <summary>
        /// Icons are read with GetObject and then cast. A missing key yields null, while a resource
        /// stored under this key as another type throws InvalidCastException on every read.
        /// </summary>
        internal static Icon ScriptLarge
        {
            get { return (Icon)ResourceManager.GetObject("ScriptLarge", Culture); }
        }

        internal static Icon ScriptMessageCategory
        {
            get { return (Icon)ResourceManager.GetObject("ScriptMessageCategory", Culture); }
        }

        internal static Icon ScriptSmall
        {
            get { return (Icon)ResourceManager.GetObject("ScriptSmall", Culture); }
        }

        internal static Icon TraceLarge
        {
            get { return (Icon)ResourceManager.GetObject("TraceLarge", Culture); }
        }

        internal static Icon TraceSmall
        {
            get { return (Icon)ResourceManager.GetObject("TraceSmall", Culture); }
        }
    }
}
