namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;
    using PELTELOR.ElreVia.Core.LanguageModel;

    /// <summary>
    /// This is the helper class to generate a function block which will be read in by visu manager. It contains
    /// the behaviour for online change handling of the visu application. It is only created for non visu mgmt visu apps.
    /// The visu elem application generator will simply insert this function block inside the application array.
    internal class VisuMemManHelper
    {
        /// <summary>
        /// Generates the language model snippet of the visu mem man fb.
        /// This snippet will be serialized to string and will be merged into the project.
        /// </summary>
        /// <param name="fbDesc">fb description</param>
        /// <param name="stPouName">pou name</param>
        /// <param name="iSizeInBytes">size in bytes</param>
        /// <returns>lm string</returns>
        public static String GenerateLanguageModelSnippet(GenericFbDescription fbDesc, String stPouName, Int32 iSizeInBytes, ILibraryIdentifiers idents)
        {
            // The base type and the memory manager instance name both come from idents, so it must
            // not be null.
            Debug.Assert(idents != null);
            string baseType = idents.LinearMemManInitForOnlineChange;
            // Must be set before AdaptFbToDescription, which renames the block to desc.FbName.
            fbDesc.FbName = stPouName;
            FbHelper fb = new FbHelper(stPouName, String.Format(" EXTENDS {0} ", baseType), true);
            // Integer division rounds down and the upper bound is inclusive, so the buffer always
            // covers the size; for example, 100 bytes gives ARRAY[0..26], 27 DWORDs or 108 bytes.
            fb.Declaration.AddVariable(Operator.None, String.Format("ARRAY[0..{0}] OF DWORD", (iSizeInBytes / 4) + 1), "MemBuff");
            MethodHelper method = new MethodHelper("FB_Init", "BOOL");
            method.Declaration.AddVariable(Operator.Input, "BOOL", "bInitRetains");
            method.Declaration.AddVariable(Operator.Input, "BOOL", "bInCopyCode");


            StatementList stats = new StatementList();
            // The manager is told the requested size, not the larger buffer size.
            stats.AddStatement(String.Format("g_LinearMemMan.Initialize(ADR(MemBuff), DINT_TO_DWORD({0}));", iSizeInBytes));

            // The memory manager instance is assigned only after Initialize has run on it.
            stats.AddStatement(String.Format("{0} := g_LinearMemMan;", idents.MemoryManagerInst));

            string stIfLibraryError = String.Format(
                    Strings.Error_LibVersionLessParam,
                    "3.0.2.1"
                );

            string stErrorResult = String.Format("{{IF NOT defined(pou:{1})}}\r\n\t{{error '{0}' show_compile}}\r\n{{END_IF}}\r\n", stIfLibraryError, baseType);
            stats.AddStatement(stErrorResult);

            method.Statements = stats;
            fb.AddMethod(method);

            GenericFbGenerator.AdaptFbToDescription(fb, fbDesc);

            StringWriter sw = new StringWriter();
            XmlWriter writer = null;
            try
            {
                writer = new XmlTextWriter(sw);
                LanguageModelGenerator gen = new LanguageModelGenerator(writer);
                fb.Generate(gen);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }

            return sw.ToString();
        }
    }
}
