using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Xml;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.ConvertedIECCode;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// A control for the configuration of the CloseDialogAction
    /// </summary>
    public class InputCloseDialogControl : UserControl, IInputActionControl
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public InputCloseDialogControl()
        {
            InitializeComponent();
            // The localized text is a semicolon-separated list. Its order defines the combo
            // entries, and the first entry is the default.
            string stResults = Strings.InputDialog_Result;
            string[] astResults = stResults.Split(';');
            _cbResult.Items.AddRange(astResults);
            _cbResult.SelectedIndex = 0;

            // The list may be empty. Then nothing is selected and Dialog returns an empty string.
            string[] dialogs = Utilities.GetAllDialogs(DialogSearchType.AllDialogs);
            if (dialogs.Length > 0)
            {
                _cbDialog.Items.AddRange(dialogs);
                _cbDialog.SelectedIndex = 0;
            }
        }
        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Adjust the initial size and location of the control.
        /// </summary>
        /// <param name="nodeBounds"></param>
        /// <param name="viewBounds"></param>
        public void InitializeBounds(Rectangle nodeBounds, Rectangle viewBounds)
        {
            // Just offset the location a little bit
            Location = new Point(20, 30);
            // Make the size somewhat bigger
            Size = new Size(Size.Width + 20, Size.Height + 20);
            // Center the panel inside
            _pnConfiguration.Location = new Point(_pnConfiguration.Location.X + 10, _pnConfiguration.Location.Y + 10);


            BorderStyle = BorderStyle.FixedSingle;
        }

        /// <summary>
        /// Set the offset of the given control relative to this one. The lower word will contain the horizontal 
        /// offset in pixels, and the higher word the vertical.
        /// </summary>
        /// <param name="lPositionOffset"></param>
        /// <param name="control"></param>
        public void SetPositionOffset(long lPositionOffset, Control control)
        {
        }

        /// <summary>
        /// Get the offset of the given control relative to this one. The lower word will contain the horizontal 
        /// offset in pixels, and the higher word the vertical.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public long GetPositionOffset(Control control)
        {
            // The offset is always (0, 0), whichever control is passed.
            return ControlPositionHelper.CombinePosition((short)0, (short)0);
        }
        #endregion // Methods

        #region Properties

        /// <summary>
        /// The selected dialog
        /// </summary>
        public string Dialog
        {
            get
            {
                if (_cbDialog.SelectedItem != null)
                {
                    return _cbDialog.SelectedItem.ToString();
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                // Matching is exact and case-sensitive. If nothing matches, the previous selection
                // stays. If there are duplicates, the last match wins.
                string stDialog = value == null ? string.Empty : value.ToString();
                for (int i = 0; i < _cbDialog.Items.Count; i++)
                {
                    if (_cbDialog.Items[i].ToString().Equals(stDialog))
                    {
                        _cbDialog.SelectedIndex = i;
                    }
                }
            }
        }

        /// <summary>
        /// The selected dialog result
        /// </summary>
        public string Result
        {
            get
            {
                return _cbResult.SelectedItem.ToString();
            }
            set
            {
                // Same matching rule as Dialog: exact, case-sensitive, previous selection kept
                // when nothing matches.
                string stResult = value == null ? string.Empty : value.ToString();
                for (int i = 0; i < _cbResult.Items.Count; i++)
                {
                    if (_cbResult.Items[i].ToString().Equals(stResult))
                    {
                        _cbResult.SelectedIndex = i;
                    }
                }
            }
        }
        #endregion // Properties



        #region Windows Form Designer-generated code

        /// <summary>
        /// Initialisiert die Komponenten
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputCloseDialogControl));
            this._pnConfiguration = new System.Windows.Forms.Panel();
            this._lbResult = new System.Windows.Forms.Label();
            this._cbResult = new System.Windows.Forms.ComboBox();
            this._lbDialog = new System.Windows.Forms.Label();
            this._cbDialog = new System.Windows.Forms.ComboBox();
            this._pnConfiguration.SuspendLayout();
            this.SuspendLayout();
            // 
            // _pnConfiguration
            // 
            this._pnConfiguration.Controls.Add(this._lbResult);
            this._pnConfiguration.Controls.Add(this._cbResult);
            this._pnConfiguration.Controls.Add(this._lbDialog);
            this._pnConfiguration.Controls.Add(this._cbDialog);
            resources.ApplyResources(this._pnConfiguration, "_pnConfiguration");
            this._pnConfiguration.Name = "_pnConfiguration";
            // 
            // _lbResult
            // 
            resources.ApplyResources(this._lbResult, "_lbResult");
            this._lbResult.Name = "_lbResult";
            // 
            // _cbResult
            // 
            this._cbResult.FormattingEnabled = true;
            resources.ApplyResources(this._cbResult, "_cbResult");
            this._cbResult.Name = "_cbResult";
            // 
            // _lbDialog
            // 
            resources.ApplyResources(this._lbDialog, "_lbDialog");
            this._lbDialog.Name = "_lbDialog";
            // 
            // _cbDialog
            // 
            this._cbDialog.FormattingEnabled = true;
            resources.ApplyResources(this._cbDialog, "_cbDialog");
            this._cbDialog.Name = "_cbDialog";
            // 
            // InputCloseDialogControl
            // 
            this.Controls.Add(this._pnConfiguration);
            this.Name = "InputCloseDialogControl";
            resources.ApplyResources(this, "$this");
            this._pnConfiguration.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private Panel _pnConfiguration;
        private ComboBox _cbDialog;
        private Label _lbResult;
        private ComboBox _cbResult;
        private Label _lbDialog;

        #endregion // Windows Form Designer-generated code
    }


    /// <summary>
    /// An input action to close a dialog
    /// </summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{5D84B30D-2B79-4065-9DE4-596597FC09B4}")]
    [StorageVersion("3.3.0.0")]
    public class InputCloseDialogAction : GenericObject2, IInputAction, IInputActionReferencesVisualizations, IInputActionHasDeclaration, IInputActionHasDeclaration2, IFindReplace,
                                            IIntegratedVisuInputAction, IInputAction2, IInputActionHasDeclaration3, IInputAction3, IInputAction4
    {
        #region Fields

        /// <summary>
        /// Default ST names, used when the generation data supplies no declared variable names.
        /// </summary>
        private const string DIALOGMANAGER = "dialogManager";
        private const string DIALOG = "dialog";
        private const string DIALOG_INST = "pDialog";
        private const string EDIT_RESULT = "nEditResult";
        private const short RESULT_OK = 0;

        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Dialog")]
        private string _stDialogOld;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Dialog33")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private string _stDialog;

        [DefaultSerialization("NumpadKeypad")]
        [StorageVersion("3.3.2.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private bool _bPad;

        [DefaultSerialization("NumpadKeypadSet")]
        [StorageVersion("3.3.2.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private bool _bPadSet;

        /// <summary>
        /// Not serialized. It is set only when the control is loaded.
        /// </summary>
        private Guid _gdOwningObject;

        /// <summary>
        /// Holds the name of a dialog result enumerator. It is inserted literally into generated
        /// code and looked up by name at runtime. The default is "OK".
        /// </summary>
        [DefaultSerialization("Result")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private string _stResult = "OK";
        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public InputCloseDialogAction() : base()
        {}
        #endregion // Constructors


        #region Overrides

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("Close Dialog : {0}, Result : {1}", _stDialog, _stResult);
        }


        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
            // Runs after base deserialization, so both serialized fields are already filled when
            // the old reference is converted.
            InputUtilities.ConvertOldReferencesDuringLoad(_stDialogOld, ref _stDialog);
        }


        #endregion // Overrides

        #region Methods

        /// <summary>
        /// Generates IEC code to close the configured dialog.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string GenerateSTCode(IInputCodeGenerationData data)
        {
            // A null or empty dialog produces only a compile warning instead of code.
            string stDialog = CompilerVersionDependentDialog;
            if (stDialog != null && stDialog.Length > 0)
            {
                ILibraryIdentifiers libIdentifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                Debug.Assert(libIdentifiers != null);

                string stDialogManager = DIALOGMANAGER;
                string stDialogVar = DIALOG;
                string stDialogInst = DIALOG_INST;
                string stEditResult = EDIT_RESULT;
                string stClientDataVar = "pClientData";
                // When data2 is available, the names come from DeclaredVariables. Their order must
                // match GetVariablesToDeclare: dialog pointer, INT edit result, dialog manager,
                // dialog. The assert checks for exactly four entries.
                if (data is IInputCodeGenerationData2)
                {
                    IInputCodeGenerationData2 data2 = (IInputCodeGenerationData2)data;
                    Debug.Assert(data2.DeclaredVariables.Length == 4);
                    stClientDataVar = data2.SpecialVariables.ClientDataVariable;
                    stDialogInst = data2.DeclaredVariables[0].VariableNames[0];
                    stEditResult = data2.DeclaredVariables[1].VariableNames[0];
                    stDialogManager = data2.DeclaredVariables[2].VariableNames[0];
                    stDialogVar = data2.DeclaredVariables[3].VariableNames[0];
                }

                bool bNewLib = false;
                IInputCodeGenerationData4 data4 = data as IInputCodeGenerationData4;
                if (data4 != null)
                {
                    // Language model major version 1 or higher selects the newer library calls.
                    // Client data is then passed to WriteInputString and the library's
                    // EditBoxSuccess constant is used.
                    bNewLib = data4.MajorLanguageModelVersion >= 1;
                }

                StringBuilder codeBuilder = new StringBuilder(1500);
                // The generated code is a compile-time conditional. The real code is emitted only
                // if the library version identifier is defined. Otherwise a compile error names
                // VisuElems.library 3.1.2.0.
                codeBuilder.AppendLine(string.Format("{{IF defined(variable:{0})}}", libIdentifiers.VersionIdentifiers.VisuElemBase_3_1_2_0));
                codeBuilder.AppendLine(GenerateSTRecentLibrarySetInputCode(stClientDataVar, stDialogInst, stEditResult, stDialogManager, stDialogVar, bNewLib));
                codeBuilder.AppendLine("{ELSE}");
                string stLibVersion = string.Format(Strings.OldLibraryVersionWithVersion_Pattern, "VisuElems.library", "3.1.2.0");
                codeBuilder.AppendLine(string.Format("{{error '{0}' show_compile}}", stLibVersion));
                codeBuilder.AppendLine("{END_IF}");
                return codeBuilder.ToString();
            }
            else
            {
                string stWarning = Strings.NoDialogConfigured;
                return string.Format("{{warning '{0}' show_compile}}", stWarning);
            }
        }


        /// <summary>
        /// Fill the control with the settings of the Action
        /// </summary>
        /// <param name="control"></param>
        /// <param name="elem"></param>
        public void Load(Control control, IVisualElem elem)
        {
            if (elem == null)
                throw new ArgumentNullException("elem", "Argument must not be null for a call to Load(Control, IVisualElem)");
            Load(control, SystemInstances.Engine.Projects.PrimaryProject.Handle, elem.OwningObjectGuid, elem);
        }


        /// <summary>
        /// Write the settings of the control to this action
        /// </summary>
        /// <param name="control"></param>
        public void Save(Control control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (!(control is InputCloseDialogControl))
                throw new ArgumentException("control");

            InputCloseDialogControl ctrlCloseDlg = (InputCloseDialogControl)control;
            _stDialog = ctrlCloseDlg.Dialog;
            _stResult = ctrlCloseDlg.Result;

            // Save always sets _bPadSet, so the pad status is not recomputed after this. It
            // reflects the numpad/keypad list as it was at save time.
            _bPad = false;
            _bPadSet = true;
            string[] pads = Utilities.GetAllDialogs(DialogSearchType.OnlyNumpadsKeypads);
            foreach (string stPad in pads)
            {
                if (stPad.Equals(_stDialog))
                {
                    _bPad = true;
                }
            }
            // From here on only _stDialog carries the selection.
            _stDialogOld = null;
        }

        #region IFindReplace

        /// <summary>
        /// Get a list of all searchable texts.
        /// </summary>
        /// <returns></returns>
        public SearchableTextBlock[] GetSearchableTextBlocks()
        {
            SearchableTextBlock[] asbl = new SearchableTextBlock[1];
            // Init array's members
            asbl[0] = new SearchableTextBlock();

            // we are ignoring the old serialized Dialog Paramater, because we will transform it automatically later into the new one.
            asbl[0].Text = this._stDialog;
            // A single text block. Replace uses only the character part of the combined position.
            asbl[0].PositionIds = new long[2] { -1, 0 };
            asbl[0].PositionOffsets = new int[2] { 0, 0 };
            return asbl;
        }


        /// <summary>
        /// Replace the text
        /// </summary>
        /// <param name="nPosition"></param>
        /// <param name="nLength"></param>
        /// <param name="stReplacement"></param>
        public void Replace(long nPosition, int nLength, string stReplacement)
        {
            long lObjectID;
            short nCharPosition;
            PositionHelper.SplitPosition((long)nPosition, out lObjectID, out nCharPosition);
            string stText = _stDialog;

            // nCharPosition and nLength must lie within _stDialog, or string.Remove throws. For
            // example, "Dlg1" at position 3 with length 1 and replacement "2" gives "Dlg2".
            stText = stText.Remove(nCharPosition, nLength);
            stText = stText.Insert(nCharPosition, stReplacement);
            _stDialog = stText;
        }
        #endregion // Search

        
        #region Generation of 3.3.3 ELREVIA code

        /// <summary>
        /// Generates the code that sets the dialog result, writes the input of a pad and closes the dialog
        /// </summary>
        /// <param name="stClientDataVar">the ST variable name for fnDatastruct</param>
        /// <param name="stDialogInst">ST variable name of dialog instance</param>
        /// <param name="stEditResult">ST variable name of intiialization result</param>
        /// <param name="stDialogManager">ST variable name of dialog manager</param>
        /// <param name="stDialog">ST variable name of dialog</param>
        /// <param name="bNewLib">newly available since VisuElemstools.library v3.1.2.0</param>
        /// <returns></returns>
        private string GenerateSTRecentLibrarySetInputCode(string stClientDataVar, string stDialogInst, string stEditResult,
            string stDialogManager, string stDialog, bool bNewLib)
        {
            StringBuilder builder = new StringBuilder(1200);

            string stDialogName = CompilerVersionDependentDialog;
            // A null dialog yields an empty string.
            if (stDialogName != null)
            {
                ILibraryIdentifiers libIdentifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                Debug.Assert(libIdentifiers != null);

                bool bPad = _bPad;
                // Objects stored without the flag get their pad status looked up from the current
                // dialog list.
                if (!_bPadSet)
                {
                    //we don't have information whether dialog is numpad or keypad, we must look.
                    bPad = false;
                    string[] asNumPads = Utilities.GetAllDialogs(DialogSearchType.OnlyNumpadsKeypads);
                    foreach(string stIterPad in asNumPads)
                    {
                        if (stIterPad.Equals(stDialogName))
                        {
                            bPad = true;
                        }
                    }
                }

                builder.AppendLine(string.Format("{0} := {1}.GetDialogManager();", stDialogManager, libIdentifiers.VisuManagerItf));
                builder.AppendLine(string.Format("{0} := {1}.GetDialog('{2}');", stDialog, stDialogManager, stDialogName));
                // GetDialog yields 0 when no dialog of that name exists. Every branch below closes
                // this IF.
                builder.AppendLine(string.Format("IF {0} <> 0 THEN", stDialog));
                // _stResult is inserted as an enumerator name. For example, "OK" emits
                // SetResult(<dialog result type>.OK).
                builder.AppendLine(string.Format("{0}.SetResult({2}.{1});", stDialog, _stResult, libIdentifiers.Visu_DialogResult));
                // Only OK on a pad writes the edited string back to the variable. The comparison
                // with "OK" is exact and case-sensitive.
                if (bPad && _stResult.Equals("OK"))
                {
                    builder.AppendLine(string.Format("{0} := {1}.GetInstance();", stDialogInst, stDialog));
                    string stClientDataUsageParameter = string.Empty;
                    if (bNewLib)
                    {
                        stClientDataUsageParameter = ", " + stClientDataVar;
                    }
                    // With the default names this emits "nEditResult :=
                    // pClientData^.Inputdata.EditboxInput.WriteInputString(pDialog^.stVariableValue);".
                    // With bNewLib, ", pClientData" is added before the closing parenthesis.
                    builder.AppendLine(string.Format("{0} := {1}^.Inputdata.EditboxInput.WriteInputString({2}^.stVariableValue{3});",
                        stEditResult, stClientDataVar, stDialogInst, stClientDataUsageParameter));
                    builder.AppendLine(string.Format("{0}^.PaintBuffer.AddEditControlResponse({1});", stClientDataVar, stEditResult));

                    string stEditboxSuccess;
                    if (bNewLib)
                    {
                        stEditboxSuccess = libIdentifiers.EditBoxSuccess;
                    }
                    else
                    {
                        stEditboxSuccess = string.Format("{0}^.Inputdata.EditboxInput.EDITBOX_SUCCESS", stClientDataVar);
                    }
                    // The dialog is closed only when the write succeeded. Otherwise it stays open
                    // with its input kept.
                    builder.AppendLine(string.Format("IF {0} = {1} THEN", stEditResult, stEditboxSuccess));
                    builder.AppendLine(string.Format("{0}^.Inputdata.EditboxInput.ResetInput();", stClientDataVar, _stResult));
                    builder.AppendLine(string.Format("{0}.CloseDialog({1}, {2});", stDialogManager, stDialog, stClientDataVar));
                    // For the dialog named "Numpad" on compiler 3.5.4 or later, a failed write
                    // reports a min/max input error instead.
                    if (stDialogName.Equals("Numpad") && CompilerVersions.GE_V35_4)
                    { //min/max error message handling
                        builder.AppendLine("ELSE");
                        builder.AppendLine(string.Format("{0}^.Inputdata.EditboxInput.SetMinMaxInputError({1});", stClientDataVar, stEditResult));
                    }
                    // The first END_IF closes the success check, the second closes the check that
                    // the dialog was found.
                    builder.AppendLine("END_IF\r\nEND_IF");
                    return builder.ToString();
                }
                else
                {
                    //since version ElreVia V3.3.0.20, the dialog is closed by a single OK action or Cancel actionn
                    if (bPad && Common.CompilerVersionManager.CompilerVersionToUse() >= (new Version(3, 3, 0, 20)))
                    {
                        builder.AppendLine(string.Format("{0}^.Inputdata.EditboxInput.ResetInput();", stClientDataVar, _stResult));
                    }
                    // This END_IF closes the check that the dialog was found.
                    builder.AppendLine(string.Format("{0}.CloseDialog({1}, {2});\r\nEND_IF", stDialogManager, stDialog, stClientDataVar));
                    return builder.ToString();
                }
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion Generation of 3.3.3 ELREVIA code

        #endregion // Methods

        #region Properties

        private string CompilerVersionDependentDialog
        {
            get
            {
                if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version(3, 3, 0, 0))
                {
                    return _stDialogOld;
                }
                else
                {
                    if (_stDialog == null && _stDialogOld != null)
                    {
                        return _stDialogOld;
                    }
                }
                return _stDialog;
            }
        }
        #endregion // Properties



        #region Declaration Snippet

        /// <summary>
        /// Generates a snippet which must of declared
        /// </summary>
        public string GenerateDeclarationSnippet(IVisualElem elem)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns the declarations needed to execute this action.
        /// </summary>
        /// <returns></returns>
		public IVariableToDeclare[] GetVariablesToDeclare(IVisualElem elem)
        {
            ILibraryIdentifiers libIdentifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
            Debug.Assert(libIdentifiers != null);
            string stDialogName = CompilerVersionDependentDialog;
            // The order of these entries defines the indices GenerateSTCode reads back. Without a
            // dialog the pointer becomes POINTER TO DWORD. Otherwise it is the dialog name plus
            // VISU_FB_EXTENSION.
            return new IVariableToDeclare[]
            {
                new InputVariableToDeclare( string.Format("POINTER TO {0}", string.IsNullOrEmpty(stDialogName) ? "DWORD" : stDialogName + Constants.VISU_FB_EXTENSION) ),
                new InputVariableToDeclare( "INT" )
                , new InputVariableToDeclare(libIdentifiers.IDialogManager)
                , new InputVariableToDeclare(libIdentifiers.IVisualisationDialog)
            };
        }


        /// <summary>
        /// Names of visus referenced by this action
        /// </summary>
        public string[] ReferencedVisuNames
        {
            get
            {
                string stDialogName = CompilerVersionDependentDialog;
                if (stDialogName != null && stDialogName.Length != 0)
                {
                    return new string[] {stDialogName};
                }
                else
                {
                    return new string[0];
                }
            }
        }


        /// <summary>
        /// Exact, case-sensitive comparison against every numpad and keypad name.
        /// </summary>
        private bool IsPad()
        {
            bool bPad = false;
            string stDialog = CompilerVersionDependentDialog;
            string[] pads = Utilities.GetAllDialogs(DialogSearchType.OnlyNumpadsKeypads);
            foreach (string stPad in pads)
            {
                if (stPad.Equals(stDialog))
                {
                    bPad = true;
                }
            }
            return bPad;
        }
        #endregion//Declaration Snippet


        #region IInputAction2

        /// <summary>
        /// Initialize this instance prior to accessing any of the other member functions.
        /// Note that this might be called again with other arguments in case the global application has changed.
        /// </summary>
        /// <param name="visualElem"></param>
        /// <param name="variablePreprocessor"></param>
        /// <param name="guidApplication">guid of current application</param>
        public void Initialize(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
        {
            // _bPadSet is not set here, so the lookup repeats on every Initialize until Save
            // stores the flag.
            if (!_bPadSet)
            { //we don't have information whether dialog is numpad or keypad, we must look.
                _bPad = IsPad();
            }
        }


        /// <summary>
        /// Get the availiability of this action on the current target
        /// </summary>
        public IIntegratedVisuInputActionAvailability Available
        {
            get { return IIntegratedVisuInputActionAvailability.Available; }
        }


        /// <summary>
        /// If Available retruns something else than IIntegratedVisuInputActionAvailability.Available, this property contains
        /// a message containing information about why the action isn't available.
        /// If Available is IIntegratedVisuInputActionAvailability.Available, an empty string is returned.
        /// </summary>
        public string Message
        {
            get { return string.Empty; }
        }
        #endregion // IInputAction2


        #region IIntegratedVisuInputAction

        /// <summary>
        /// Get all variables this action wants to access using runtime read/write. Runtime read/write may not be enabled
        /// at runtime - in this case all values are null.
        /// Note that the returned variable references must be valid (the scoping part of the variable reference
        /// has to be one of the OwningObjectSpecifications the action has been initialized with) and may not contain array indices.
        /// </summary>
        public IInputVariable[] GetVariables(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
        {
            //only pad with editboxinput support the local variable access
            if (_bPad)
            {
                return new IInputVariable[]
                {
                    new InputVariable("stVariableValue", InputVariableType.StdLengthStringType, variablePreprocessor)
                };
            }
            return null;
        }


        /// <summary>
        /// Check if there are any final errors concerning the variables. This method is called after ExecuteFirstPass() has been
        /// called.
        /// </summary>
        public bool FinalCheckHasErrors(IInputVariable[] variables, IVariablePreprocessor variablePreprocessor)
        {
            return false;
        }

        /// <summary>
        /// Execute the action
        /// </summary>
        public void Execute(IIntegratedVisuInputActionExecuteArguments arguments, IInputVariable[] variables, IVariablePreprocessor variablePreprocessor, IIntegratedVisuOnlineManager onlineManager)
        {
            string stError = null;

            IGlobalContext ctx = arguments.GeneratedVisualizationInstance.GlobalContext;
            IDialogManagerBase dlgMan = arguments.GeneratedVisualizationInstance.VisuManager.GetDialogManagerBase(ctx);

            IVisualisationDialogIEC dlgToClose = dlgMan.GetDialog(_stDialog, ctx);
            if (dlgToClose != null)
            {
                bool bClose = true;
                // The result name is mapped to the VISU_DIALOGRESULT enum value. Only a boxed
                // short is accepted, and any other type is reported as an error.
                object value = arguments.EnumValueLookup.GetEnumValue("VISU_DIALOGRESULT", _stResult);
                if (value == null)
                {
                    stError = string.Format(Strings.EnumValueLookupFailed_Error, "VISU_DIALOGRESULT", _stResult);
                }
                else if (value is short)
                {
                    short nResult = (short)value;
                    dlgToClose.SetResult(nResult, ctx);
                    // Pad handling needs exactly the one variable requested in GetVariables.
                    if (_bPad && variables.Length == 1)
                    {//check result, input to variable, deny closing of dlg, reset input etc.
                        IVisu_EditboxInput edInput = arguments.ClientData.Get_inputdata().Get_editboxinput();
                        if (nResult == 1 && variables[0].OnlineVarRef.Value != null)
                        {//0 is dialog result close, 1 is dialog result ok
                            // nResult is reused for the write result, where 0 means success. A
                            // non-zero value keeps the dialog open.
                            nResult = edInput.WriteInputString(variables[0].OnlineVarRef.Value.ToString(), arguments.ClientData, ctx);
                            if (nResult != 0)//no Initialization_Success, close dialog not possible or desired
                            { //keep the dialog open, this is the case e.g. for min/max error or if old compiler version limits are reached
                                bClose = false;
                            }
                        }
                        if (bClose)
                        {
                            // Input is reset only when the dialog will close, so a rejected entry
                            // stays available for correction.
                            edInput.ResetInput(ctx);
                        }
                    }
                }
                else
                {
                    stError = string.Format(Strings.InvalidResultType_Error, value.GetType());
                }

                // The dialog is also closed when the result lookup failed or had the wrong type,
                // because bClose stays true in those branches. The exception is raised only
                // afterwards.
                if (bClose)
                {
                    dlgMan.CloseDialog(dlgToClose, arguments.ClientData, ctx);
                }
            }
            else
            {
                stError = string.Format(Strings.DialogToCloseNotFound_Error, _stDialog);
            }

            if (stError != null)
            {
                throw new IntegratedVisuInputActionException(stError);
            }
        }
        #endregion // IIntegratedVisuInputAction

        #region IInputActionControl2

        /// <summary>
        /// Load the control from an IInputAction2
        /// </summary>
        public void Load(Control control, int nProjectHandle, Guid gdOwningObject, IVisualElem elem)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (!(control is InputCloseDialogControl))
                throw new ArgumentException("control");

            InputCloseDialogControl ctrlLoopedRegisterRead = (InputCloseDialogControl)control;
            _gdOwningObject = gdOwningObject;
            ctrlLoopedRegisterRead.Dialog = _stDialog;
            ctrlLoopedRegisterRead.Result = _stResult;
        }
        #endregion // IInputActionControl2

        #region IInputActionDescription

        ///<summary>
        /// The localized name of this action
        ///</summary>
        public string LocalizedName
        {
            get
            {
                return Strings.InputCloseDialog_Name;
            }
        }


        /// <summary>
        /// Whether this Action requires an optional element instance.
        /// </summary>
        public bool RequiresElementInstance
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Returns the declarations needed to execute this action.
        /// </summary>
        /// <returns></returns>
        public IVariableToDeclare[] GetVariablesToDeclare(int nProjectHandle, Guid gdOwningObject, IVisualElem optionalElem)
        {
            return GetVariablesToDeclare(optionalElem);
        }
        #endregion // IInputActionDescription

        #region IWebGuestInputAction

        /// <summary>
        /// Append an XML snippet that correctly describes the action for the web client.
        /// </summary>
        public ICollection<string> AppendConfigurationXmlSnippet(IVisualElem visualElem, IWebVisualizationXmlGenerator xmlGenerator, XmlTextWriter xmlwriter)
        {
            xmlwriter.WriteElementString("Dialog", this._stDialog);
            xmlwriter.WriteElementString("Result", this._stResult);
            // Web clients always receive a Pad element, computed on demand when the flag was never
            // stored.
            if (_bPadSet)
            {
                xmlwriter.WriteElementString("Pad", XmlConvert.ToString(this._bPad));
            }
            else
            {
                xmlwriter.WriteElementString("Pad", XmlConvert.ToString(IsPad()));
            }
            return null;
        }

        /// <summary>
        /// ST code snippets of this input actions, if any.
        /// </summary>
        public IEnumerable<IInputCodeSnippet> STSnippets
        {
            get 
            {
                return new IInputCodeSnippet[0];
            }
        }


        /// <summary>
        /// Sets a value for an ST snippet, if one available.
        /// </summary>
        /// <param name="stSnippet">set this code snippet</param>
        /// <param name="btTag">value that was got with GetSnippetValue</param>
        /// <returns>true if the value can be used</returns>
        public bool SetSnippetValue(string stSnippet, byte btTag)
        {
            return false;
        }
        #endregion IWebGuestInputAction
    }


    /// <summary>
    /// Factory to create instances of the above IInputAction, IInputActionControl and IActionFactory to the VisualElements plugin.
    /// </summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{712169A9-4CFD-40d0-9247-938889F997D4}")]
    public class InputCloseDialogActionFactory : IInputActionFactory2
    {
        /// <summary>
        /// Whether the action is available.
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="stEvent"></param>
        /// <returns></returns>
        public bool IsAvailable(IVisualElem elem, string stEvent)//obsolete
        {
            return true;
        }


        /// <summary>
        /// A large icon for display in Menus or similar.
        /// </summary>
        public Icon LargeIcon
        {
            // Both icon sizes use the same small icon resource.
            get { return SmallIcon; }
        }


        /// <summary>
        /// Description for this Type
        /// </summary>
        public string Description
        {
            get { return Strings.InputCloseDialog_Description; }
        }


        /// <summary>
        /// Display this Type's Name in the PlaceActionObjectDialog
        /// </summary>
        public string Name
        {
            get { return Strings.InputCloseDialog_Name; }
        }


        /// <summary>
        /// Create the control to display and configure the action if inserted by drag&drop
        /// </summary>
        /// <returns>An instance of the Control for this action.</returns>
        public Control CreateControl()
        {
            return new InputCloseDialogControl();
        }


        /// <summary>
        /// Create an instance of the action itself.
        /// </summary>
        /// <returns>An instance of IInputAction</returns>
        public IInputAction CreateInputAction()
        {
            return new InputCloseDialogAction();
        }


        /// <summary>
        /// A small icon for display in Menus or similar.
        /// </summary>
        public Icon SmallIcon
        {
            get { return Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualElem.Resources.ExecuteSmall.ico"); }
        }


        /// <summary>
        /// Optional category, if several actions should be displayed in distinct groups in the dialog.
        /// </summary>
        public string Category
        {
            get { return string.Empty; }
        }


        /// <summary>
        /// Whether the action is available.
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="condition"></param>
        /// <param name="stEvent"></param>
        /// <returns></returns>
        public bool IsAvailable(IVisualElem elem, InputActionCondition condition, string stEvent)//new input action
        {
            return true;
        }


        /// <summary>
        /// The Type of the action this factory is to create.
        /// </summary>
        /// <returns></returns>
        public Type GetActionType()
        {
            return typeof(InputCloseDialogAction);
        }
    }
}
