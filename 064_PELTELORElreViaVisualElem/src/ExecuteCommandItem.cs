/*
 * Holds one configured command (a command name and two parameter strings) and turns it into IEC
 * structured-text snippets and variable declarations. The nested helper keeps three static lookup
 * tables, filled once in its static constructor, that map each supported command name to a code
 * generator and to two kinds of declaration generator; the item's public methods only forward to
 * it. Program-style commands assign the parameters to two string variables and pass their
 * addresses to the command manager's ExecuteByTag call. Recipe commands do the same inside
 * preprocessor guards that report a missing tag or recipe manager. When declaration data is
 * supplied, the generators look up the variable names declared for this exact item instance by
 * GenerateDeclarationSnippet2.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
    /// Provides all data to represents settings to start an program on the runtime system.
	/// </summary>
    [TypeGuid("{B4BECA4D-99BA-4988-8C0E-EFC5C73CC20A}")]
	[StorageVersion("3.3.0.0")] 
    public class ExecuteCommandItem : GenericObject2
	{
		public ExecuteCommandItem()
		{
		}

        /// <summary>
        /// Joins command and both parameters with commas; e.g. ExecuteClientProgram, 'prog' and an
        /// empty Parameter2 give "ExecuteClientProgram, 'prog', ".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}", _stCommand, _stParameter1, _stParameter2);
        }

        #region Public Properties

        /// <summary>
        /// Key into the helper's handler tables; an unregistered name produces no code and no
        /// declarations. Persisted under the name Command.
        /// </summary>
        [DefaultSerialization("Command")]
        [DefaultDuplication(DuplicationMethod.Simple)]
        [StorageVersion("3.3.0.0")] 
        private string _stCommand = string.Empty;
        public string Command
        {
            get { return _stCommand; }
            set { _stCommand = value; }
        }

        /// <summary>
        /// First argument, persisted under the name Value. It is written into the generated
        /// assignment as it stands (apart from the quoting adjustment for programs), so it must
        /// already be valid ST text such as a quoted literal or a variable name.
        /// </summary>
        [DefaultSerialization("Value")]
        [DefaultDuplication(DuplicationMethod.Simple)]
        [StorageVersion("3.3.0.0")] 
        private string _stParameter1 = string.Empty;
        public string Parameter1
        {
            get { return _stParameter1; }
            set { _stParameter1 = value; }
        }

        /// <summary>
        /// Second argument, persisted under the name Value2 and written into the generated code
        /// like Parameter1.
        /// </summary>
        [DefaultSerialization("Value2")]
        [DefaultDuplication(DuplicationMethod.Simple)]
        [StorageVersion("3.3.0.0")] 
        private string _stParameter2 = string.Empty;
        public string Parameter2
        {
            get { return _stParameter2; }
            set { _stParameter2 = value; }
        }

        #endregion

        #region Public Methods

        public string GenerateSTCode(int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
        {
            return CodeGenerationHelper.GenerateCode(this, iItemIndex, lBasePosition, data);
        }

        /// <summary>
        /// Passes -1 as base position. The registered text declaration generators return fixed text
        /// and do not use item, index or position.
        /// </summary>
        public string GenerateDeclarationSnippet(int iItemIndex)
        {
            return CodeGenerationHelper.GenerateDeclaration(this, iItemIndex, -1);
        }

        /// <summary>
        /// Returns two STRING(255) variables and one parameter structure, all tagged with this
        /// instance, which GenerateSTCode later finds through data.DeclaredVariables. Returns an
        /// empty array for an unregistered command.
        /// </summary>
        public IVariableToDeclare[] GenerateDeclarationSnippet2(int iItemIndex)
        {
            return CodeGenerationHelper.GenerateDeclaration2(this, iItemIndex, -1);
        }

        /// <summary>
        /// A deserialized item whose command is exactly ExecuteProgram (case-sensitive check) is
        /// renamed to ExecuteClientProgram, and its first parameter is wrapped in single quotes,
        /// e.g. prog.exe becomes 'prog.exe', so the assignment gets a string literal. Parameter2 is
        /// left unchanged.
        /// </summary>
        public override void AfterDeserialize()
        {
            if (_stCommand == "ExecuteProgram")
            {
                _stCommand = "ExecuteClientProgram";
                _stParameter1 = string.Format("'{0}'", _stParameter1);
            }
        }


        #endregion

        #region Nested types

        /// <summary>
		/// Provides methods to generate ST code for "ExecuteCommand" items
		/// </summary>
		internal abstract class CodeGenerationHelper
		{
            /// <summary>
            /// Code generator signature: item, its index, the base source position and optional
            /// declaration data in, ST text out.
            /// </summary>
            public delegate string GenerateExecuteCommand(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data);

            public delegate string GenerateDeclarationDelegate(ExecuteCommandItem item, int iItemIndex, long lBasePosition);

            /// <summary>
            /// Structured declaration generator signature; it receives only the item, so index and
            /// position cannot influence the result.
            /// </summary>
            public delegate IVariableToDeclare[] GenerateDeclaration2Delegate(ExecuteCommandItem item);

            /// <summary>
            /// for each index in configured commands the source positions are modulated with this mask
            /// </summary>
            private const long ExecuteCommand_ItemIndexMask = 60;

            /// <summary>
            /// to indentify variable and parameter in source position
            /// </summary>
            private const long ExecuteCommand_ParametersMask = 3;

            /// <summary>
            /// to indentify variable in source position: string variable of parameter1
            /// </summary>
            private const byte ExecuteCommand_Param1 = 0;

            /// <summary>
            /// to indentify variable in source position: string variable of parameter2
            /// </summary>
            private const byte ExecuteCommand_Param2 = 1;

            /// <summary>
            /// Maps command name to code generator without regard to letter case;
            /// GenerateDeclaration also consults it to decide whether a command is known.
            /// </summary>
            private static CaseInsensitiveHashtable s_htEntries = new CaseInsensitiveHashtable();
            /// <summary>
            /// Maps command name to text declaration generator without regard to letter case.
            /// </summary>
            private static CaseInsensitiveHashtable s_htDeclarationEntries = new CaseInsensitiveHashtable();

            /// <summary>
            /// Registers 13 commands. ExecuteClientProgram, ExecutePlcProgram and Print go through
            /// GenerateExecuteProgram, the other ten through GenerateRecipeCommand, and every
            /// command shares GenerateCommandDecls. A command missing here is silently ignored by
            /// all three lookups.
            /// </summary>
            static CodeGenerationHelper()
            {
                AddDelegates
                    ("ExecuteClientProgram",
                     GenerateExecuteClientProgram,
                     GenerateExecuteClientProgramDeclaration,
                     GenerateCommandDecls);

                AddDelegates
                    ("ExecutePlcProgram",
                     GenerateExecutePLCProgram,
                     GenerateExecutePLCProgramDeclaration,
                     GenerateCommandDecls);

                AddDelegates
                    ("SelectRecipeDefinition",
                     GenerateSelectRecipeDefinition,
                     GenerateSelectRecipeDefinitionDeclaration,
                     GenerateCommandDecls);

                AddDelegates
                    ("SelectRecipe",
                     GenerateSelectRecipe,
                     GenerateSelectRecipeDeclaration,
                     GenerateCommandDecls);

                AddDelegates
                    ("ReadRecipe",
                     GenerateReadRecipe,
                     GenerateReadRecipeDeclaration,
                     GenerateCommandDecls);

                AddDelegates
                    ("WriteRecipe",
                     GenerateWriteRecipe,
                     GenerateWriteRecipeDeclaration,
                     GenerateCommandDecls);

                AddDelegates
                    ("LoadRecipe",
                     GenerateLoadRecipe,
                     GenerateLoadRecipeDeclaration,
                     GenerateCommandDecls);

                AddDelegates
                    ("SaveRecipe",
                     GenerateSaveRecipe,
                     GenerateSaveRecipeDeclaration,
                     GenerateCommandDecls);

                AddDelegates
                    ("CreateRecipe",
                     GenerateCreateRecipe,
                     GenerateCreateRecipeDeclaration,
                     GenerateCommandDecls);

                AddDelegates
                    ("DeleteRecipe",
                     GenerateDeleteRecipe,
                     GenerateDeleteRecipeDeclaration,
                     GenerateCommandDecls);

                AddDelegates
                    ("SaveRecipeAs",
                     GenerateSaveRecipeAs,
                     GenerateSaveRecipeAsDeclaration,
                     GenerateCommandDecls);

                AddDelegates
                    ("LoadRecipeFrom",
                     GenerateLoadRecipeFrom,
                     GenerateLoadRecipeFromDeclaration,
                     GenerateCommandDecls);

                AddDelegates
                    ("Print",
                     GeneratePrintCommand,
                     GeneratePrintCommandDeclaration,
                     GenerateCommandDecls);
            }

            /// <summary>
            /// Although declared after the static constructor, this field is initialized before
            /// that constructor's body runs, since C# executes static field initializers first. It
            /// uses the default, case-sensitive string comparer.
            /// </summary>
            private static Dictionary<string, GenerateDeclaration2Delegate> s_dictDeclarationEntriesNew = new Dictionary<string, GenerateDeclaration2Delegate>();
            /// <summary>
            /// Stores each non-null delegate under stKey, overwriting any earlier registration with
            /// the same key. A null delegate leaves its table unchanged, and a null key throws.
            /// </summary>
            private static void AddDelegates(string stKey, GenerateExecuteCommand cmd, GenerateDeclarationDelegate declOld, GenerateDeclaration2Delegate declNew)
            {
                if (stKey == null)
                {
                    throw new System.ArgumentNullException("stKey");
                }

                if (cmd != null)
                {
                    s_htEntries[stKey] = cmd;
                }
                if (declOld != null)
                {
                    s_htDeclarationEntries[stKey] = declOld;
                }
                if (declNew != null)
                {
                    s_dictDeclarationEntriesNew[stKey] = declNew;
                }
            }

            /// <summary>
            /// Unknown commands yield an empty string rather than an error.
            /// </summary>
            public static string GenerateCode(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                if (s_htEntries.ContainsKey(item._stCommand))
                {
                    GenerateExecuteCommand handler = (GenerateExecuteCommand)s_htEntries[item._stCommand];
                    return handler(item, iItemIndex, lBasePosition, data);
                }
                return String.Empty;
            }

            /// <summary>
            /// Returns an empty string for a command not in the code table; index and position are
            /// passed through.
            /// </summary>
            public static string GenerateDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                if (s_htEntries.ContainsKey(item._stCommand))
                {
                    GenerateDeclarationDelegate handler = (GenerateDeclarationDelegate)s_htDeclarationEntries[item._stCommand];
                    return handler(item, iItemIndex, lBasePosition);
                }
                return String.Empty;
            }

            /// <summary>
            /// Index and position are not forwarded. Returns an empty array rather than null for an
            /// unknown command, so callers need no null check.
            /// </summary>
            public static IVariableToDeclare[] GenerateDeclaration2(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                if (s_dictDeclarationEntriesNew.ContainsKey(item._stCommand))
                {
                    GenerateDeclaration2Delegate handler = s_dictDeclarationEntriesNew[item._stCommand]; 
                    return handler(item);
                }
                return new IVariableToDeclare[0];
            }

            /// <summary>
            /// Shared program generator with the client execution tag.
            /// </summary>
            private static string GenerateExecuteClientProgram(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return GenerateExecuteProgram(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.ExecuteApplicationOnClient, data);
            }

            private static string GenerateExecuteClientProgramDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                return GenerateExecuteProgramDeclsObsolete();
            }

            private static string GenerateExecutePLCProgram(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.3.0.0"))
                {
                    return GenerateExecuteProgram(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.ExecuteApplicationOnPlc, data);
                }
                else
                {
                    return GenerateExecuteProgram(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.ExecuteApplicationOnClient, data);
                }
            }

            private static string GenerateExecutePLCProgramDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                return GenerateExecuteProgramDeclsObsolete();
            }

            /// <summary>
            /// Each recipe wrapper from here on picks its own input tag and calls
            /// GenerateRecipeCommand. Its declaration partner returns the fixed recipe declaration
            /// text.
            /// </summary>
            private static string GenerateSelectRecipeDefinition(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return GenerateRecipeCommand(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.SelectRecipeDefinition, data);
            }

            private static string GenerateSelectRecipeDefinitionDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                return GenerateRecipeCommandDeclsObsolete();
            }

            private static string GenerateSelectRecipe(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return GenerateRecipeCommand(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.SelectRecipe, data);
            }

            private static string GenerateSelectRecipeDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                return GenerateRecipeCommandDeclsObsolete();
            }

            private static string GenerateReadRecipe(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return GenerateRecipeCommand(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.ReadRecipe, data);
            }

            private static string GenerateReadRecipeDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                return GenerateRecipeCommandDeclsObsolete();
            }

            private static string GenerateWriteRecipe(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return GenerateRecipeCommand(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.WriteRecipe, data);
            }

            private static string GenerateWriteRecipeDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                return GenerateRecipeCommandDeclsObsolete();
            }

            private static string GenerateLoadRecipe(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return GenerateRecipeCommand(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.LoadRecipe, data);
            }

            private static string GenerateLoadRecipeDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                return GenerateRecipeCommandDeclsObsolete();
            }

            private static string GenerateSaveRecipe(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return GenerateRecipeCommand(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.SaveRecipe, data);
            }

            private static string GenerateSaveRecipeDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                return GenerateRecipeCommandDeclsObsolete();
            }

            private static string GenerateCreateRecipe(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return GenerateRecipeCommand(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.CreateRecipe, data);
            }

            private static string GenerateCreateRecipeDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                return GenerateRecipeCommandDeclsObsolete();
            }

            private static string GenerateDeleteRecipe(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return GenerateRecipeCommand(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.DeleteRecipe, data);
            }

            private static string GenerateDeleteRecipeDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                return GenerateRecipeCommandDeclsObsolete();
            }

            private static string GenerateSaveRecipeAs(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return GenerateRecipeCommand(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.SaveRecipeAs, data);
            }

            private static string GenerateSaveRecipeAsDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                return GenerateRecipeCommandDeclsObsolete();
            }

            private static string GenerateLoadRecipeFrom(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return GenerateRecipeCommand(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.LoadRecipeFrom, data);
            }

            private static string GenerateLoadRecipeFromDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                return GenerateRecipeCommandDeclsObsolete();
            }

            /// <summary>
            /// Reuses the program generator with the print tag. GenerateExecuteProgram recognizes
            /// this tag by its VISU_ITC_TAG_PRINTCOMMAND suffix and writes no missing-program
            /// warning for it.
            /// </summary>
            private static string GeneratePrintCommand(ExecuteCommandItem item, int iItemIndex, long lBasePosition, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return GenerateExecuteProgram(item, iItemIndex, lBasePosition, ids.InputTagIdentifiers.Print, data);
            }

            private static string GeneratePrintCommandDeclaration(ExecuteCommandItem item, int iItemIndex, long lBasePosition)
            {
                return GenerateExecuteProgramDeclsObsolete();
            }


            private static string GenerateExecuteProgram(ExecuteCommandItem item, int iItemIndex, long lBasePosition, string stTag, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                StringBuilder sbSnippets = new StringBuilder(500);
                // Empty when lBasePosition is -1.
                sbSnippets.Append(GetSourcePosition(lBasePosition, iItemIndex, ExecuteCommand_Param1));

                //There are two variable to be used : stProg and stArguments
                string stStrVar1 = "stProg";
                // These fallback names equal those in GenerateExecuteProgramDeclsObsolete, so
                // output produced without data fits that text declaration.
                string stStructVar1 = "parameters";
                string stStrVar2 = "stArguments";
                string stClientData = "pClientData";
                if (data != null)
                {
                    // Precondition: data.DeclaredVariables contains the entries
                    // GenerateCommandDecls created for this same instance. Debug.Assert only runs
                    // in debug builds; otherwise a missing entry throws at the VariableNames
                    // access below.
                    IVariableToDeclare hVar = FindStringVariables(data.DeclaredVariables, item);
                    IVariableToDeclare hVar2 = FindParametersVariable(data.DeclaredVariables, item);
                    System.Diagnostics.Debug.Assert(hVar != null);
                    System.Diagnostics.Debug.Assert(hVar.Count == 2);
                    System.Diagnostics.Debug.Assert(hVar2 != null);
                    System.Diagnostics.Debug.Assert(hVar2.Count == 1);

                    // Name 0 receives Parameter1 and name 1 receives Parameter2.
                    stStrVar1 = hVar.VariableNames[0];
                    stStrVar2 = hVar.VariableNames[1];
                    stStructVar1 = hVar2.VariableNames[0];
                    stClientData = data.SpecialVariables.ClientDataVariable;
                }

                //write the first line (ProgName := Prog1;)
                if (item.Parameter1 == null || item.Parameter1.Length == 0)
                {
                    //warning no prog configured?
                    if (!stTag.EndsWith("VISU_ITC_TAG_PRINTCOMMAND")) //No warnings for the print command.
                    {
                        sbSnippets.AppendFormat("{{warning '{0}'}}\r\n", Strings.NoProgramConfigured_Warning);
                    }
                }
                else
                {
                    string parameter = item.Parameter1;
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 3, 0, 0) && parameter.Contains(" ") && parameter.StartsWith("'") && parameter.EndsWith("'") &&
                        !parameter.StartsWith("'\"") && !parameter.EndsWith("\"'"))
                    {
                        //The "smart" IEC compiler removes single quote marks of the string that starts with '" and ends with "'. So add double quote marks additionally.
                        parameter = parameter.Insert(1, "\"");
                        // Length is read after the first insert, so the double quote lands just
                        // before the closing single quote.
                        parameter = parameter.Insert(parameter.Length - 1, "\"");
                    }
                    // E.g. stProg := 'prog';
                    sbSnippets.AppendFormat("{0} := {1};\r\n", stStrVar1, parameter);
                }

                //write the second line (Args := '-w3';)
                sbSnippets.Append(GetSourcePosition(lBasePosition, iItemIndex, ExecuteCommand_Param2));
                // An empty Parameter2 writes nothing, but the address of the second variable is
                // still passed below.
                if (item.Parameter2 != null && item.Parameter2.Length > 0)
                {
                    //no warning in this case => optional parameter
                    string parameter = item.Parameter2;
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 3, 0, 0) && parameter.Contains(" ") && parameter.StartsWith("'") && parameter.EndsWith("'") &&
                        !parameter.StartsWith("'\"") && !parameter.EndsWith("\"'"))
                    {
                        //The "smart" IEC compiler removes single quote marks of the string that starts with '" and ends with "'. So add double quote marks additionally.
                        parameter = parameter.Insert(1, "\"");
                        parameter = parameter.Insert(parameter.Length - 1, "\"");
                    }
                    sbSnippets.AppendFormat("{0} := {1};\r\n", stStrVar2, parameter); 
                }

                // {4} is the parameter structure and {5} the command manager instance. dwParam1
                // and dwParam2 receive the addresses of the two string variables, not their
                // contents.
                sbSnippets.AppendFormat(
                    "{4}.pClientData := {0};\r\n{4}.dwParam1 := ADR({1});\r\n{4}.dwParam2 := ADR({2});\r\n{5}.ExecuteByTag({3}, {4});",
                    stClientData, stStrVar1, stStrVar2, stTag, stStructVar1, ids.InternCommandManagerInst);

                return sbSnippets.ToString();
            }

            /// <summary>
            /// Fixed names matching the fallbacks in GenerateExecuteProgram; each string holds up
            /// to 255 characters.
            /// </summary>
            private static string GenerateExecuteProgramDeclsObsolete()
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return String.Format("stProg : STRING(255);\r\nstArguments : STRING(255);\r\nparameters : {0};", ids.Visu_InternCommandParameters);
            }

            /// <summary>
            /// Same flow as GenerateExecuteProgram, wrapped in a preprocessor block. If no variable
            /// named by stTag is defined, compilation fails with an error naming the command;
            /// otherwise the assignments and the ExecuteByTag call are compiled. Parameters are
            /// written as they stand, without the double-quote adjustment used for programs.
            /// </summary>
            private static string GenerateRecipeCommand(ExecuteCommandItem item, int iItemIndex, long lBasePosition, string stTag, IInputCodeGenerationData2 data)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);

                StringBuilder sbSnippets = new StringBuilder(500);

                //Write preprocessor command to check if the RecipeManager exists. If not, write an error.
                string errorText = string.Format(Strings.ExecuteCommand_TagNotSupported_ErrorPattern, item.Command); //i.e. "Command 'ExecuteClientProgram' is not supported by this version of ElreVia."
                // stTag serves both as the preprocessor variable name and as the ExecuteByTag
                // argument.
                sbSnippets.AppendFormat("{{IF NOT defined(variable:{0})}}\r\n", stTag);
                sbSnippets.AppendFormat("{{error '{0}' show_compile}}\r\n", errorText);
                sbSnippets.AppendLine("{ELSE}");

                sbSnippets.Append(GetSourcePosition(lBasePosition, iItemIndex, ExecuteCommand_Param1));

                // When CompilerVersions.GE_34_1 is set, also warns at compile time if
                // g_RecipeManager is undefined. This sits inside the ELSE branch, so it is only
                // reached when the tag exists.
                if (CompilerVersions.GE_34_1)
                {
                    sbSnippets.AppendLine("{IF NOT defined(variable:g_RecipeManager)}");
                    sbSnippets.AppendLine(string.Format("{{warning '{0}' show_compile}}", Strings.NoRecipesInPlc_Warning));
                    sbSnippets.AppendLine("{END_IF}");
                }

                //There are two variable to be used : stRecipeDefinition and stRecipe
                string stStrVar1 = "stRecipeDefinition";
                // These fallback names equal those in GenerateRecipeCommandDeclsObsolete.
                string stStrVar2 = "stRecipe";
                string stStructVar1 = "parameters";
                string stClientData = "pClientData";
                // Same precondition as in GenerateExecuteProgram: the declarations for this
                // instance must be present when data is given.
                if (data != null)
                {
                    IVariableToDeclare hVar = FindStringVariables(data.DeclaredVariables, item);
                    IVariableToDeclare hVar2 = FindParametersVariable(data.DeclaredVariables, item);
                    System.Diagnostics.Debug.Assert(hVar != null);
                    System.Diagnostics.Debug.Assert(hVar.Count == 2);
                    System.Diagnostics.Debug.Assert(hVar2 != null);
                    System.Diagnostics.Debug.Assert(hVar2.Count == 1);

                    stStrVar1 = hVar.VariableNames[0];
                    stStrVar2 = hVar.VariableNames[1];
                    stStructVar1 = hVar2.VariableNames[0];
                    stClientData = data.SpecialVariables.ClientDataVariable;
                }

                //write the first line (RecipeDefinition := Rec1;)
                bool isWarning = false;
                // LoadRecipe, SaveRecipe, LoadRecipeFrom and SaveRecipeAs may leave the recipe
                // definition empty without a warning; the other six registered recipe commands
                // warn.
                if (!stTag.Equals(ids.InputTagIdentifiers.LoadRecipe) &&
                     !stTag.Equals(ids.InputTagIdentifiers.SaveRecipe) &&
                     !stTag.Equals(ids.InputTagIdentifiers.LoadRecipeFrom) &&
                     !stTag.Equals(ids.InputTagIdentifiers.SaveRecipeAs))
                {
                    isWarning = true;
                }
                if (item.Parameter1 == null || item.Parameter1.Length == 0)
                {
                    if (isWarning)
                    {
                        //warning no recipe definition configured
                        sbSnippets.AppendFormat("{{warning '{0}'}}\r\n", Strings.NoRecipeDefinitionConfigured_Warning);
                    }
                }
                else
                {
                    // Written as it stands, e.g. stRecipeDefinition := 'Def1';
                    sbSnippets.AppendFormat("{0} := {1};\r\n", stStrVar1, item.Parameter1);
                }

                //write the second line (Arguments := 'Hello World';)
                sbSnippets.Append(GetSourcePosition(lBasePosition, iItemIndex, ExecuteCommand_Param2));
                bool isWarning2 = false;
                // Only SelectRecipe warns about an empty recipe name; for every other recipe tag
                // Parameter2 is optional.
                if (stTag.Equals(ids.InputTagIdentifiers.SelectRecipe))
                {
                    isWarning2 = true;
                }

                if (item.Parameter2 == null || item.Parameter2.Length == 0)
                {
                    //warning no recipe configured
                    if (isWarning2)
                    {
                        sbSnippets.AppendFormat("{{warning '{0}'}}\r\n", Strings.NoRecipeConfigured_Warning);
                    }
                }
                else
                {
                    sbSnippets.AppendFormat("{0} := {1};\r\n", stStrVar2, item.Parameter2);
                }

                // Unlike the program variant, this ends with a line break, so the closing END_IF
                // starts on its own line.
                sbSnippets.AppendFormat(
                    "{4}.pClientData := {0};\r\n{4}.dwParam1 := ADR({1});\r\n{4}.dwParam2 := ADR({2});\r\n{5}.ExecuteByTag({3}, {4});\r\n",
                    stClientData, stStrVar1, stStrVar2, stTag, stStructVar1, ids.InternCommandManagerInst);

                //write the endif (for the preprocessor condition that the recipe manager exists).
                sbSnippets.AppendLine("{END_IF}");

                return sbSnippets.ToString();
            }

            /// <summary>
            /// Fixed names matching the fallbacks in GenerateRecipeCommand.
            /// </summary>
            private static string GenerateRecipeCommandDeclsObsolete()
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                return String.Format("stRecipeDefinition : STRING(255);\r\nstRecipe : STRING(255);\r\nparameters : {0};", ids.Visu_InternCommandParameters);
            }

            /// <summary>
            /// Returns the first InputVariableToDeclare whose Tag is this very item (reference
            /// equality, so an equal copy does not match) and whose type is STRING(255), ignoring
            /// case; other IVariableToDeclare kinds are skipped. Returns null if nothing matches.
            /// </summary>
            private static IVariableToDeclare FindStringVariables(IVariableToDeclare[] allVars, ExecuteCommandItem item)
            {
                foreach (IVariableToDeclare hVar in allVars)
                {
                    if (hVar is InputVariableToDeclare)
                    {
                        InputVariableToDeclare hInputVar = (InputVariableToDeclare)hVar;
                        if (Object.ReferenceEquals(hInputVar.Tag, item) &&
                            String.Compare(hInputVar.Type, "STRING(255)", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return hVar;
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Same search as FindStringVariables, but for the parameter structure type from the
            /// library identifiers.
            /// </summary>
            private static IVariableToDeclare FindParametersVariable(IVariableToDeclare[] allVars, ExecuteCommandItem item)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                foreach (IVariableToDeclare hVar in allVars)
                {
                    if (hVar is InputVariableToDeclare)
                    {
                        InputVariableToDeclare hInputVar = (InputVariableToDeclare)hVar;
                        if (Object.ReferenceEquals(hInputVar.Tag, item) &&
                            String.Compare(hInputVar.Type, ids.Visu_InternCommandParameters, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return hVar;
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Creates the declarations the generators look up later: one STRING(255) entry and one
            /// parameter-structure entry, both tagged with item so the Find methods can match them
            /// by reference.
            /// </summary>
            private static IVariableToDeclare[] GenerateCommandDecls(ExecuteCommandItem item)
            {
                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(ids != null);
                IVariableToDeclare[] result = new IVariableToDeclare[2];
                // The second argument is 2 here and 1 below, the same numbers the generators
                // assert as hVar.Count and hVar2.Count.
                InputVariableToDeclare var = new InputVariableToDeclare("STRING(255)", 2);
                var.Tag = item;
                result[0] = var;
                result[1] = new InputVariableToDeclare(ids.Visu_InternCommandParameters, 1);
                ((InputVariableToDeclare)result[1]).Tag = item;

                return result;
            }

            private static string GetSourcePosition(long lBasePosition, int iItemIndex, byte btSpecificData)
            {
                if (lBasePosition == -1)
                {
                    return string.Empty;
                }

                // Shift binds tighter than &, and & tighter than |, so the index is masked after
                // shifting; indices 0 to 15 get distinct bit patterns.
                return string.Format("{{p {0}}}", lBasePosition | (Math.Min(iItemIndex, 16) << 2 & ExecuteCommand_ItemIndexMask) | (3 & btSpecificData));
            }
        }

        #endregion
    }
}
