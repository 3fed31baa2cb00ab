using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using VG = PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ConvertedIECCode;
using System.Diagnostics;
using System.Xml;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// External visu library content: ChangeLanguage input action for a specific event.
    /// </summary>
    [TypeGuid("{0B465B1A-56F7-4156-AF53-EE076758CD13}")]
    [StorageVersion("3.3.0.0")]
    public class ChangeLanguageInputAction : GenericObject2, IValidatableInputAction, IInputActionHasDeclaration, IInputActionHasDeclaration2, IFindReplace, IIntegratedVisuInputAction, IInputAction2, IInputAction3, IInputActionHasDeclaration3, IInputAction4
    {
        /// <summary>
        /// Null character.
        /// </summary>
        private static readonly string NULL_CHAR = new String(new char[] { '\0' });

        /// <summary>
        /// Name of the language
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Structural)]
        [DefaultSerialization("ChangeLanguage")]
        [StorageVersion("3.3.0.0")]
        private string _stLanguage;

        /// <summary>
        /// Language
        /// </summary>
        public string Language
        {
            get
            {
                return _stLanguage;
            }
        }

        /// <summary>
        /// Returns the description of this action.
        /// </summary>
        /// <returns>Description of this action.</returns>
        public override string ToString()
        {
            return _stLanguage;
        }

        /// <summary>
        /// Generates the snippet of ST code that is executed on this event.
        /// </summary>
        /// <param name="data">Context data for code generation. </param>
        /// <returns>Code snippet or <c>null</c> if the code could not be generated.</returns>
        public string GenerateSTCode(IInputCodeGenerationData data)
        {
            ILibraryIdentifiers li = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
            Debug.Assert(li != null);
            bool gt3_3_1_0orHigher = CompilerVersions.GE_3_3_1_0;

            // These defaults apply when the data does not implement IInputCodeGenerationData2. The
            // pointer name matches the one in GenerateDeclarationSnippet.
            string clientDataPointerVariable = "pClientDataTemp";
            string owningElementInstanceVariable = "m_OwningElement";
            StringBuilder code = new StringBuilder(250);

            if (data is IInputCodeGenerationData2)
            {
                IInputCodeGenerationData2 d = (IInputCodeGenerationData2)data;
                if (gt3_3_1_0orHigher)
                {
                    clientDataPointerVariable = d.SpecialVariables.ClientDataVariable;
                }
                else
                {
                    // Older compilers pass exactly one declared variable: the pointer requested in
                    // GetVariablesToDeclare.
                    Debug.Assert(d.DeclaredVariables.Length == 1);
                    Debug.Assert(d.DeclaredVariables[0].Count == 1);
                    clientDataPointerVariable = d.DeclaredVariables[0].VariableNames[0];
                    owningElementInstanceVariable = d.SpecialVariables.OwningElementVariable;
                }
            }

            if (!gt3_3_1_0orHigher)
            {
                code.AppendLine(String.Format("{0} := {1}.GetClientData();", clientDataPointerVariable, owningElementInstanceVariable));
            }
            // The assignment and repaint run only when the language changes. For the language de
            // the condition reads IF pClientDataTemp^.GlobalData.CurrentLanguage <> 'de' THEN.
            code.AppendLine(String.Format("IF {0}^.GlobalData.CurrentLanguage <> '{1}' THEN", clientDataPointerVariable, this.Language));
            code.AppendLine(String.Format("\t{0}^.GlobalData.CurrentLanguage := '{1}';", clientDataPointerVariable, this.Language));
            if ((Version)CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 2, 0, 4))
            {
                code.AppendLine(String.Format("{1}(ADR({0}^.Flags), {2}.FullRepaint);", clientDataPointerVariable, li.Visu_FctSetByteFlag, li.Visu_StateFlags));
            }
            else
            {
                code.AppendLine(String.Format("{1}({0});", clientDataPointerVariable, li.Visu_FctInvalidateAll));
            }
            code.AppendLine("END_IF");
            return code.ToString();
        }



        #region IValidatableInputAction Members

        /// <summary>
        /// Validates the content of the control.
        /// </summary>
        /// <param name="control">Input control, not null.</param>
        /// <param name="stMessage">Validation messages.</param>
        /// <param name="failedControl">Returns the failed control, not null if false is returned. </param>
        /// <returns>True if validated successfully, otherwise false.</returns>
        public bool Validate(Control control, ref string stMessage, ref Control failedControl)
        {
            // Any text is accepted, including an empty one.
            return true;
        }

        /// <summary>
        /// Saves the vaules contained in the control into the input action.
        /// </summary>
        /// <param name="control">Control that can write the vaules to the object.</param>
        public void Save(Control control)
        {
            // Only the control created by the factory can be saved from or loaded into.
            if (control == null)
                throw new ArgumentNullException("control");

            if (!(control is ChangeLanguageInputActionControl))
                throw new ArgumentException("control");

            ChangeLanguageInputActionControl pcntrl = (ChangeLanguageInputActionControl)control;

            _stLanguage = pcntrl.Language;
        }

        /// <summary>
        /// Loads the vaules contained in the input action into the control.
        /// </summary>
        /// <param name="control">Control that can read the vaules from the object.</param>
        /// <param name="elem">The element to which the input action belongs (Optional: For example, element declaration variables may be read).</param>
        public void Load(Control control, IVisualElem elem)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (!(control is ChangeLanguageInputActionControl))
                throw new ArgumentException("control");

            ChangeLanguageInputActionControl pcntrl = (ChangeLanguageInputActionControl)control;

            pcntrl.Language = _stLanguage;
        }

        #endregion

        #region IFindReplace Member

        /// <summary>
        /// Returns all text blocks that should be searched in to find/replace values"
        /// </summary>
        /// <returns>An array of text blocks to be searched in to find/replace values</returns>
        public SearchableTextBlock[] GetSearchableTextBlocks()
        {
            SearchableTextBlock[] ret = new SearchableTextBlock[1];
            ret[0] = new SearchableTextBlock();
            ret[0].Text = _stLanguage;
            ret[0].PositionIds = new long[2] { -1, 0 };
            ret[0].PositionOffsets = new int[2];
            return ret;
        }


        /// <summary>
        /// Replaces the text at the specified location with the replacement value. 
        /// </summary>
        /// <param name="nPosition">Position of the text to be replaced.</param>
        /// <param name="nLength">Length of the text to be replaced.</param>
        /// <param name="stReplacement">Replacement text.</param>
        public void Replace(long nPosition, int nLength, string stReplacement)
        {
            long nId;
            Int16 nOffset;
            PELTELOR.ElreVia.Utilities.PositionHelper.SplitPosition(nPosition, out nId, out nOffset);
            string str = _stLanguage;
            // Replacing length 2 at offset 0 of "de" with "en" gives "en". An offset or length
            // outside the text makes Remove throw ArgumentOutOfRangeException.
            str = str.Remove((int)nOffset, nLength);
            str = str.Insert((int)nOffset, stReplacement);
            _stLanguage = str;
        }
        #endregion

        #region IInputActionHasDeclaration Members

        /// <summary>
        /// Generates the code snippet for variable declaration that the input action needs.
        /// </summary>
        /// <param name="elem">The element to which the input action belongs (Optional: For example, element declaration variables may be obtained).</param>
        /// <returns>ST variable declaration code.</returns>
        public string GenerateDeclarationSnippet(IVisualElem elem)
        {
            ILibraryIdentifiers li = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
            Debug.Assert(li != null);
            // The variable name must match the default pointer name used in GenerateSTCode.
            return String.Format("pClientDataTemp: POINTER TO {0};\r\n", li.VisuStructClientData);
        }

        /// <summary>
        /// Gets the variables that the input action requires for declaration.
        /// </summary>
        /// <param name="elem">The element to which the input action belongs (Optional: For example, element declaration variables may be obtained).</param>
        /// <returns>A list of empty strings if he input action does not require additional variables, not null.</returns>
        public IVariableToDeclare[] GetVariablesToDeclare(IVisualElem elem)
        {
            if (CompilerVersions.GE_3_3_1_0)
                return new IVariableToDeclare[0];

            ILibraryIdentifiers li = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
            Debug.Assert(li != null);
            return new IVariableToDeclare[] { new InputVariableToDeclare(String.Format("POINTER TO {0}", li.VisuStructClientData)) };
        }

        #endregion


        #region IIntegratedVisuInputAction Members

        public void Initialize(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
        {
        }

		public IIntegratedVisuInputActionAvailability Available
		{
			get { return IIntegratedVisuInputActionAvailability.Always; }
		}

		public string Message
		{
			get { return String.Empty; }
		}

		public IInputVariable[] GetVariables(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
        {
            // This action needs no input variables and returns null rather than an empty array.
            return null;
        }

		public bool FinalCheckHasErrors(IInputVariable[] variables, IVariablePreprocessor variablePreprocessor)
        {
            return false;
        }

		public void Execute(IIntegratedVisuInputActionExecuteArguments arguments, IInputVariable[] variables, IVariablePreprocessor variablePreprocessor, IIntegratedVisuOnlineManager onlineManager)
        {
            // The language is compared and stored with a terminating NUL character, so "de"
            // becomes "de\0". A null language throws here.
            string stLang = _stLanguage;

            if (!stLang.EndsWith(NULL_CHAR, StringComparison.Ordinal))
                stLang += NULL_CHAR;

            IVisuStructGlobalClientData globaldata = arguments.ClientData.Get_globaldata();
            // When the language is already current, nothing is written and no repaint is
            // requested, the same as the IF in the generated code.
            if (!stLang.Equals(globaldata.Get_currentlanguage()))
            {
                globaldata.Set_currentlanguage(stLang);
                IGlobalContext context = arguments.GeneratedVisualizationInstance.GlobalContext;
                if (context is IVisuGlobalContextProxy)
                {
                    IVisuGlobalContextProxy ctx = (IVisuGlobalContextProxy)context;
                    // The flags are copied into a wrapper, updated by the flag function through
                    // that wrapper, and then written back to the client data.
                    short statusflags = arguments.ClientData.Get_flags();
                    ShortWrapper statusflagsw = new ShortWrapper(statusflags);
                    ctx.Visu_FctSetByteFlag(statusflagsw, (short)arguments.EnumValueLookup.GetEnumValue("Visu_StateFlags", "FullRepaint"), context);
                    statusflags = statusflagsw.value;
                    arguments.ClientData.Set_flags(statusflags);

                    return;
                }

                // The new language has already been stored at this point and is not reverted when
                // this throws.
                throw new IntegratedVisuInputActionException("Global context parameter is no IGlobalContextProxy");
            }
        }

        #endregion


        #region IInputAction2 Members

        public void Load(Control control, int nProjectHandle, Guid gdOwningObject, IVisualElem elem)
        {
            // The project handle and owning object are ignored.
            this.Load(control, elem);
        }

        public string LocalizedName
        {
            get { return Strings.ChangeLanguageInput_Name; }
        }

        #endregion

        #region IInputAction3 Members

        public bool RequiresElementInstance
        {
            get { return false; }
        }

        #endregion

        #region IInputActionHasDeclaration3 Members

        public IVariableToDeclare[] GetVariablesToDeclare(int nProjectHandle, Guid gdOwningObject, IVisualElem optionalElem)
        {
            return this.GetVariablesToDeclare(optionalElem);
        }

        #endregion

        #region IInputAction4 Members

        public ICollection<string> AppendConfigurationXmlSnippet(IVisualElem visualElem, IWebVisualizationXmlGenerator xmlGenerator, XmlTextWriter xmlwriter)
        {
            // The language is written as a Language element. Returning null adds no further
            // entries.
            xmlwriter.WriteElementString("Language", _stLanguage);
            return null;
        }

        public IEnumerable<IInputCodeSnippet> STSnippets
        {
            // No ST snippets are exposed, and SetSnippetValue always returns false.
            get { return new IInputCodeSnippet[0]; }
        }

        public bool SetSnippetValue(string stSnippet, byte btTag)
        {
            return false;
        }

        #endregion
    }
}
