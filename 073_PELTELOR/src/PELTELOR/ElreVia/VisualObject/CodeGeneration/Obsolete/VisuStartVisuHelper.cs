namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Text;
    using PELTELOR.ElreVia.Core.LanguageModel;

    /// <summary>
    /// This is the helper class to generate a function block which will be read in by visu manager. It contains
    /// the behaviour for online change handling of the visu application. It is only created for non visu mgmt visu apps.
    /// The visu elem application generator will simply insert this function block inside the application array.
    internal class VisuStartVisuHelper
    {
        /// <summary>
        /// Generates the language model snippet with the error messages. Will be inserted into the project.
        /// </summary>
        /// <param name="startVisu">startVisu pou name</param>
        /// <returns>lm xml snippet</returns>
        public static string GenerateLanguageModelForErrorMessages(string startVisu, string msgGuid, ILibraryIdentifiers idents, int projectHandle, Guid gdApplication)
        {
            // Produces only the compile-time checks, without the SetStartVisu call.
            return GenerateLanguageModelSnippet(startVisu, msgGuid, idents, projectHandle, gdApplication, true);
        }


        /// <summary>
        /// Generates the FB which sets the SetStartVisu();
        /// </summary>
        /// <param name="fbDesc">the fb description</param>
        /// <param name="stPouName">fb name</param>
        /// <param name="stStartVisu">startvisu name</param>
        /// <returns>lm string</returns>
        public static String GenerateLanguageModelSnippet(GenericFbDescription fbDesc, String stPouName, String stStartVisu, string stMessageGuid, ILibraryIdentifiers idents, int nProjectHandle, Guid gdApplication)
        {
            fbDesc.FbName = stPouName;
            // The block gets only FB_Init; its body comes from the private overload with the
            // SetStartVisu call included.
            FbHelper fb = new FbHelper(stPouName, " ", true);
            MethodHelper method = new MethodHelper("FB_Init", "BOOL");
            method.Declaration.AddVariable(Operator.Input, "BOOL", "bInitRetains");
            method.Declaration.AddVariable(Operator.Input, "BOOL", "bInCopyCode");
            StatementList stats = new StatementList();

            string stSnippet = GenerateLanguageModelSnippet(stStartVisu, stMessageGuid, idents, nProjectHandle, gdApplication, false);
            // Null means nothing to report, so FB_Init is left empty.
            if (stSnippet != null)
            {
                stats.AddStatement(stSnippet);
            }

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

        private static string GenerateLanguageModelSnippet(string stStartVisu, string stMessageGuid, ILibraryIdentifiers idents, int projectHandle, Guid gdApplication, bool onlyCompileMessages)
        {
            // get the top elem name;
            string[] arr = stStartVisu.Split(new char[] { '.' });
            // An empty start name, or one ending in a dot, leaves this empty and takes the
            // no-start-visu branch.
            string stLastElem = arr[arr.Length - 1];
            if (stLastElem.Length > 0)
            {
                // for debug and visu ok actions
                StringBuilder sbDbgSetStartVisu = new StringBuilder(300);
                string stFirstPart;
                string stVisuInstName;
                if (CompilerVersions.GE_V34)
                {
                    sbDbgSetStartVisu.AppendLine("{implicit on}");
                    stVisuInstName = VisuInstanceNameBuilder.BuildInstanceNameWithPrefix(projectHandle, gdApplication, stStartVisu);
                }
                else
                {
                    // For start name "A.B" this gives "__VisuInitInstanceB" with the extension,
                    // then ".instB" with the extension again.
                    stFirstPart = "__VisuInitInstance" + stLastElem + Common.VISU_FB_EXTENSION;
                    stVisuInstName = stFirstPart + ".inst" + arr[arr.Length - 1] + Common.VISU_FB_EXTENSION;
                }
                string stTypeCheckError;
                if (CompilerVersions.GE_V34)
                {                    
                    stTypeCheckError = String.Format(Strings.StartVisuNotExistingPattern, stStartVisu);
                    // Opens an outer IF on the visualization type existing; its END_IF is added
                    // after the inner block, so both conditions must stay in step.
                    sbDbgSetStartVisu.AppendFormat("{{IF NOT defined(pou:{0})}}\r\n{1}{{p {2}}}{{error '{3}' show_compile}}\r\n{{ELSE}}", Common.GetVisuTypename(stStartVisu), stMessageGuid, 1, stTypeCheckError);
                }
                string stStartVisuNotInitialized = string.Format(Strings.StartVisuNotInstantiated, stStartVisu);
                sbDbgSetStartVisu.AppendFormat("{{IF NOT defined(variable:{0})}}\r\n{1}{{p {2}}}{{error '{3}' show_compile}}\r\n", stVisuInstName, stMessageGuid, 1, stStartVisuNotInitialized);
                if (!onlyCompileMessages)
                {
                    sbDbgSetStartVisu.AppendFormat("{{ELSE}}\r\n{{implicit on}}{1}.SetStartVisu({0});\r\n{{implicit off}}", stVisuInstName, idents.VisuManagerInst);
                }
                // Closes the inner instance check, then the outer type check, then implicit mode,
                // in that order.
                sbDbgSetStartVisu.Append("{END_IF}\r\n");
                if (CompilerVersions.GE_V34)
                {
                    sbDbgSetStartVisu.Append("{END_IF}");
                }
                if (CompilerVersions.GE_V34)
                {
                    sbDbgSetStartVisu.AppendLine("{implicit off}");
                }
                return sbDbgSetStartVisu.ToString();
            }
            else
            {
                // start visu may be NO_PICTURE_ARBITRARY. asInstance is now obsolete. Show Info in compile message window
                if (CompilerVersions.GE_V35)
                {
                    string stStartVisuArbitaryAllowed = String.Format("\r\n{0}\r\n{{p {1}}}{{warning '{2}' show_compile}}\r\n", stMessageGuid, 1, Utilities.NoStartVisuDisplayArbitrary);
                    return stStartVisuArbitaryAllowed;
                }
            }

            return null;
        }
    }
}
