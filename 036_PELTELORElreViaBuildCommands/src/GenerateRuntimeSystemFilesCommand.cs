/*
 * Turns the POU signatures of the precompile context into two text files for a runtime system
 * component. The M4 interface has one parameter struct and one DEF_API line per function, function
 * block or program; the C file has an empty function of the same name for each. From the UI,
 * CreateBatchArguments collects the options into key=value strings, and ExecuteBatch parses them,
 * clears the message category and writes each selected file. Write reports success or failure as a
 * message instead of throwing, so a failure on one file does not stop the other.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.BuildCommands
{
    /// <summary>
    /// Generates the runtime system files of the primary (library) project: an M4 interface file
    /// "NameItf.m4" and a C stub file "Name.c" with an entry for each function, function block and
    /// program of its pool. Arguments, as the script driver passes them: "Path=DIRECTORY",
    /// "Name=NAME", "M4=True|False", "C=True|False". From the menu, GenerateRtsFilesDialog asks for
    /// them. Each written file is reported in the GenerateFilesMessageCategory.
    /// </summary>
    [TypeGuid("{5EC8443B-9818-42dd-A488-C56CEAA16835}")]
    [AssociatedOnlineHelpTopic("core.BuildCommands.Build.chm::/generate_runtime_system_files.htm")]
    public class GenerateRuntimeSystemFilesCommand : IStandardCommand
    {
        /// <summary>
        /// This is the command path under which the batch driver dispatches to ExecuteBatch.
        /// Argument errors report it as well.
        /// </summary>
        static readonly string[] BATCH_COMMAND = { "project", "generateruntimesystemfiles" };

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        /// <summary>
        /// Asks for the folder and the kinds of file; null when the dialog is cancelled.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            // The primary project's file name without its extension becomes Name: a project file
            // Util.library gives Util, and so UtilItf.m4 and Util.c. The project's folder is the
            // dialog's starting directory.
            string stPath = SystemInstances.Engine.Projects.PrimaryProject.Path;
            using (GenerateRtsFilesDialog dialog = new GenerateRtsFilesDialog())
            {
                dialog.Initialize(Path.GetDirectoryName(stPath), true, false);
                if (dialog.ShowDialog(SystemInstances.FrameForm) != System.Windows.Forms.DialogResult.OK)
                    return null;
                // The bools are concatenated in their ToString form, True or False, which
                // bool.Parse in ExecuteBatch reads back.
                return new string[] { "Path=" + dialog.Directory, "Name=" + Path.GetFileNameWithoutExtension(stPath), "M4=" + dialog.GenerateM4, "C=" + dialog.GenerateC };
            }
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GenerateRuntimeSystemFiles_Description"); }
        }

        public string Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GenerateRuntimeSystemFiles_Name"); }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }

        public bool Enabled
        {
            get { return SystemInstances.Engine.Projects.PrimaryProject != null; }
        }

        public Guid Category
        {
            get { return BuildCommandCategory.Guid; }
        }

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            string stDirectory = null, stName = null;
            bool bM4 = false, bC = false;
            for (int i = 0; i < arguments.Length; i++)
            {
                // Splits at the first equals sign only, so Path=a=b keeps a=b as the path. An
                // argument with no equals sign becomes a key with an empty value: M4 alone then
                // fails in bool.Parse with a FormatException. Any key other than the four throws,
                // naming that argument's index. A repeated key keeps its last value.
                int nEquals = arguments[i].IndexOf('=');
                string stKey = nEquals < 0 ? arguments[i] : arguments[i].Substring(0, nEquals);
                string stValue = nEquals < 0 ? string.Empty : arguments[i].Substring(nEquals + 1);
                switch (stKey)
                {
                    case "Path": stDirectory = stValue; break;
                    case "Name": stName = stValue; break;
                    case "M4": bM4 = bool.Parse(stValue); break;
                    case "C": bC = bool.Parse(stValue); break;
                    default: throw new BatchWrongArgumentTypeException(BATCH_COMMAND, i, "Path=|Name=|M4=|C=");
                }
            }
            // M4 and C default to false, so only Path and Name are required. With neither flag
            // set, the messages are still cleared but no file is written.
            if (string.IsNullOrEmpty(stDirectory) || string.IsNullOrEmpty(stName))
                throw new BatchWrongArgumentTypeException(BATCH_COMMAND, 0, "Path=DIRECTORY Name=NAME");

            IMessageCategory category = new GenerateFilesMessageCategory();
            // Clearing first leaves only this run's reports in the category.
            SystemInstances.MessageStorage.ClearMessages(category);
            // The precompile context fetched for Guid.Empty supplies the signatures. All of them
            // are passed on, and the file builders keep only the POUs.
            ISignature[] signatures = SystemInstances.LanguageModelMgr.GetPrecompileContext(Guid.Empty).AllSignatures;
            if (bM4)
                Write(category, Path.Combine(stDirectory, stName + "Itf.m4"), M4File(stName, signatures));
            if (bC)
                Write(category, Path.Combine(stDirectory, stName + ".c"), CFile(stName, signatures));
        }

        private static void Write(IMessageCategory category, string stFile, string stContent)
        {
            try
            {
                // Creates the target folder and any missing parent folders first; a folder that
                // already exists is not an error. Any exception from here on, including one from a
                // malformed path, becomes an error message carrying the exception text, and the
                // method returns normally.
                Directory.CreateDirectory(Path.GetDirectoryName(stFile));
                File.WriteAllText(stFile, stContent);
                SystemInstances.MessageStorage.AddMessage(category, new BuildMessage(string.Format(CheckLibraryCompatibility.I18N("FileGenerated"), stFile), Severity.Info));
            }
            catch (Exception e)
            {
                SystemInstances.MessageStorage.AddMessage(category, new BuildMessage(string.Format(CheckLibraryCompatibility.I18N("FileNotGenerated"), stFile, e.Message), Severity.Error));
            }
        }

        private static bool IsPOU(ISignature signature)
        {
            // Only these three POU types get a struct, an API line and a C stub; every other
            // signature is skipped.
            return signature.POUType == Operator.FUNCTION || signature.POUType == Operator.FUNCTION_BLOCK || signature.POUType == Operator.PROGRAM;
        }

        /// <summary>For each POU the structure of its parameters and its DEF_API line.</summary>
        private static string M4File(string stName, ISignature[] signatures)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("/* Interface of library '{0}': generated file, do not modify. */\n\n", stName);
            sb.AppendFormat("SET_INTERFACE_NAME(`{0}')\n\n", stName);
            foreach (ISignature signature in signatures)
            {
                if (!IsPOU(signature))
                    continue;
                // The same lowercased name is used in the struct, in the API line and, through
                // CFile, in the C function, so these names match. A POU named Scale becomes
                // scale_struct and scale.
                string stPOU = signature.OrgName.ToLowerInvariant();
                sb.AppendFormat("typedef struct tag{0}_struct\n{{\n", stPOU);
                AppendVariables(sb, signature.Inputs, "VAR_INPUT");
                AppendVariables(sb, signature.Outputs, "VAR_OUTPUT");
                AppendVariables(sb, signature.InOuts, "VAR_IN_OUT");
                // Doubled braces in the format strings produce literal braces.
                sb.AppendFormat("}} {0}_struct;\n\n", stPOU);
                sb.AppendFormat("DEF_API(`void',`CDECL',`{0}',`({0}_struct *p)',1,0,0)\n\n", stPOU);
            }
            return sb.ToString();
        }

        private static void AppendVariables(StringBuilder sb, IVariable[] variables, string stKind)
        {
            // Each variable becomes one struct member, with the type's ToString uppercased after
            // RTS_IEC_: an input rIn whose type prints as real is written as RTS_IEC_REAL rIn,
            // followed by a VAR_INPUT comment. A variable with no type is written as BYTE. Members
            // appear as inputs, then outputs, then in-outs, in the order of the calls above.
            foreach (IVariable variable in variables)
                sb.AppendFormat("\tRTS_IEC_{0} {1};\t/* {2} */\n", variable.Type == null ? "BYTE" : variable.Type.ToString().ToUpperInvariant(), variable.OrgName, stKind);
        }

        /// <summary>An empty function for each POU, to be filled with its implementation.</summary>
        private static string CFile(string stName, ISignature[] signatures)
        {
            StringBuilder sb = new StringBuilder();
            // Each stub takes a pointer to the struct type named in the M4 file and uses the same
            // lowercased name. The two files therefore agree when both are generated from the same
            // signatures in one run.
            sb.AppendFormat("/* Implementation of library '{0}' */\n#include \"{0}Itf.h\"\n\n", stName);
            foreach (ISignature signature in signatures)
            {
                if (IsPOU(signature))
                    sb.AppendFormat("void CDECL CDECL_EXT {0}({0}_struct *p)\n{{\n}}\n\n", signature.OrgName.ToLowerInvariant());
            }
            return sb.ToString();
        }
    }
}
