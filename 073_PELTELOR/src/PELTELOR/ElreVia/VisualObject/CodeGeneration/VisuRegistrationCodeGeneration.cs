/*
 * Generates language-model XML for a function block that registers visualizations with the visu
 * manager, plus a global variable list that holds one instance of that block. The constructor
 * checks the FB description and stores the visus, extra type names and init or exit code snippets.
 * LanguageModelEntry then declares one instance per visu and emits FB_Init, FB_Reinit and FB_Exit.
 * It adapts the block to the description and writes the block and the GVL into one XML string. The
 * FB, instance and GVL names either take fixed common names or are built from the first visu's POU
 * name.
 */
using System.Collections.Generic; // List
using System.IO; // StringWriter
using System.Xml; // XmlWriter
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel; // Operator
using PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    public class VisuRegistrationCodeGeneration
    {
        const string InstantiationGVL = "__VisuInitInstantiation_Gvl";
        const string InstantiationFB  = "__VisuInitInstantiation_Fb";
        const string InstantiationInstance = "__VisuInitInstantiation_Instance";

        private GenericFbDescription _fbdesc;
        private System.Guid _gdGvl;
        private List<VisuRegistrationObject> _visusToRegister = new List<VisuRegistrationObject>();
        private string[] _stsTypes = new string[1];
        private string[] _stsInitCodes = new string[1];
        private string[] _stsExitCodes = new string[1];

        long _lProfileCompatibilityId;

        string _stMsgGuidPragma;
        bool _bStartvisu;
        bool _bWithNotExistingError;
        bool _bBeforDownload;

        ILibraryIdentifiers _idents;

        bool _bUseCommonRegistrationPou;

        /// <summary>
        /// Single-visu form. The chained constructor first sets the common-name flag and FbName.
        /// This body then clears the flag and assigns FbName again, because FbName depends on that
        /// flag and would otherwise keep the common name.
        /// </summary>
        public VisuRegistrationCodeGeneration(GenericFbDescription desc, System.Guid gdGvl, VisuRegistrationObject visuObject, string stMsgGuidPragma, bool bStartvisu, ILibraryIdentifiers idents, long lProfileCompatibilityId)
            :this(desc, gdGvl, new List<VisuRegistrationObject>(new VisuRegistrationObject[]{visuObject}), stMsgGuidPragma, bStartvisu, null, null, null, false, idents, lProfileCompatibilityId)
        {
            _bUseCommonRegistrationPou = false;
            _fbdesc.FbName = FbName;
        }

        public VisuRegistrationCodeGeneration(GenericFbDescription desc, System.Guid gdGvl, List<VisuRegistrationObject> visusToRegister, string stMsgGuidPragma, bool bFirstStartvisu, string[] stsTypes, string[] stsInitCodes, string[] stsExitCodes, bool bBeforDownload, ILibraryIdentifiers idents, long lProfileCompatibilityId)
        {
            if(desc.FbGuid == System.Guid.Empty || desc.Methods["FB_Init"] == null || desc.Methods["FB_Exit"] == null)
                throw new System.ArgumentException("desc");

            if((System.Guid)desc.Methods["FB_Init"] == System.Guid.Empty || (System.Guid)desc.Methods["FB_Exit"] == System.Guid.Empty)
                throw new System.ArgumentException("desc");

            if(gdGvl == System.Guid.Empty)
                throw new System.ArgumentException("gdGvl");

            if(visusToRegister == null)
                throw new System.ArgumentNullException("stsVisuTypenames");

            if(stMsgGuidPragma == null)
                throw new System.ArgumentNullException("stMsgGuidPragma");

            _bUseCommonRegistrationPou = true;

            _lProfileCompatibilityId = lProfileCompatibilityId;

            System.Diagnostics.Debug.Assert(idents != null, "idents != null");

            _gdGvl = gdGvl;
            // An empty list, or a first entry with an empty POU name, leaves nothing to register
            // and turns off the start visu. The FB, instance and GVL names then fall back to the
            // first stsTypes entry.
            if(visusToRegister.Count == 0 || visusToRegister[0].PouName.Length == 0)
            { // for empty list (no VisuMgr) and empty text(!) (user-plugin bug) 
                _visusToRegister = new List<VisuRegistrationObject>();
                _bStartvisu = false;
            }
            else
            {
                _visusToRegister = visusToRegister;
                _bStartvisu = bFirstStartvisu;
            }
            _stsTypes = stsTypes;
            _stsInitCodes = stsInitCodes;
            _stsExitCodes = stsExitCodes;
            _stMsgGuidPragma = stMsgGuidPragma;
            _fbdesc = desc;
            _fbdesc.FbName = FbName;
            _bBeforDownload = bBeforDownload;
            _idents = idents;
        }

        /// <summary>
        /// Always returns LinkAlways. When generating before download it adds Generated, and on
        /// compiler V3.4 or later it also adds SuperGlobal. The result is passed to the GVL writer.
        /// </summary>
        private VisuSignatureFlag DetermineSignatureFlags()
        {
            VisuSignatureFlag eFlags = VisuSignatureFlag.LinkAlways;
            if(_bBeforDownload)
            {
                eFlags |= VisuSignatureFlag.Generated;
                if(CompilerVersions.GE_V34)
                    eFlags |= VisuSignatureFlag.SuperGlobal;
            }
            return eFlags;
        }

        /// <summary>
        /// Each read rebuilds the whole block from the current fields. Declarations come first,
        /// then FB_Init, FB_Reinit and FB_Exit, then adaptation to the description. The block is
        /// written before the GVL in the same XML document.
        /// </summary>
        public string LanguageModelEntry
        {
            get
            {
                FbHelper fb = new FbHelper(FbName, true);
                AddGeneratedAttributesIfNeeded(fb.Attributes);

                DeclareVisuInstances(fb);

                GenerateFBInit(fb);
                GenerateFBReinit(fb);
                GenerateFBExit(fb);

                GenericFbGenerator.AdaptFbToDescription(fb, _fbdesc);

                DeclarationHelper gvl = new DeclarationHelper(true);
                // The GVL declares a single variable, named by InstanceName, whose type is the
                // generated FB.
                gvl.AddVariable(Operator.Variable, FbName, InstanceName);

                StringWriter sw = new StringWriter();
                XmlWriter writer = null;
                try
                {
                    writer = new XmlTextWriter(sw);

                    LanguageModelGenerator lg = new LanguageModelGenerator(writer);
                    lg.MessageGuidPragma = _stMsgGuidPragma;

                    fb.Generate(lg);
                    TextualLanguageModelUtils.WriteGlobalVarList(writer, _gdGvl, GvlName, gvl, _stMsgGuidPragma, string.Empty, DetermineSignatureFlags());
                }
                finally
                {
                    if(writer != null)
                        writer.Close();
                }

                return sw.ToString();
            }
        }

        /// <summary>
        /// Each visu becomes a member instance whose type is its POU name. At most one
        /// dialogManager variable is declared, and only once some visu has a usage other than none;
        /// the init and exit code uses it for dialogs.
        /// </summary>
        private void DeclareVisuInstances(FbHelper fb)
        {
            bool bAddDialogManager = false;

            foreach(VisuRegistrationObject visobj in _visusToRegister)
            {
                fb.Declaration.AddVariable(Operator.Comma, visobj.PouName, visobj.InstanceName);
                
                // The bAddDialogManager flag keeps the interface variable from being declared
                // twice when several visus have a usage.
                if(!bAddDialogManager && visobj.Usage != VisualUsageType.none)
                {
                    fb.Declaration.AddVariable(Operator.Comma, _idents.Interfaces.IDialogManager, "dialogManager");
                    bAddDialogManager = true;
                }
            }
        }

        private void GenerateFBExit(FbHelper fb)
        {
            MethodHelper fbExit = new MethodHelper("FB_Exit", "BOOL", true);
            AddGeneratedAttributesIfNeeded(fbExit.Attributes);
            fbExit.Declaration.AddVariable(Operator.Comma, "BOOL", "bInCopyCode");

            StatementList sl = new StatementList();

            sl.AddStatement("{implicit on}");

            foreach(VisuRegistrationObject visobj in _visusToRegister)
            {
                if(visobj.Usage == VisualUsageType.dialog ||
                    visobj.Usage == VisualUsageType.icondialog)
                {
                    sl.AddStatement(string.Format("dialogManager := {0}.GetDialogManager();", _idents.VisuManagerInst));
                    sl.AddStatement(string.Format("dialogManager.UnregisterDialog({0});", visobj.InstanceName));
                }
                else
                    sl.AddStatement(string.Format("{1}.UnregisterVisu({0});", visobj.InstanceName, _idents.VisuManagerInst));
            }
            if(_stsExitCodes != null)
            {
                foreach(string code in _stsExitCodes)
                    sl.AddStatement(code);
            }

            sl.AddStatement("{implicit off}");

            fbExit.Statements = sl;
            fb.AddMethod(fbExit);
        }

        /// <summary>
        /// FB_Reinit only re-runs the init snippets. It does not register the visus again.
        /// </summary>
        private void GenerateFBReinit(FbHelper fb)
        {
            MethodHelper fbReinit = new MethodHelper("FB_Reinit", "BOOL", true);
            AddGeneratedAttributesIfNeeded(fbReinit.Attributes);
            fbReinit.Declaration.AddVariable(Operator.Comma, "BOOL", "bInCopyCode");

            StatementList sl = new StatementList();

            sl.AddStatement("{implicit on}");

            if(_stsInitCodes != null)
            {
                foreach(string code in _stsInitCodes)
                    sl.AddStatement(code);
            }

            sl.AddStatement("{implicit off}");

            fbReinit.Statements = sl;
            fb.AddMethod(fbReinit);
        }

        private void GenerateFBInit(FbHelper fb)
        {
            MethodHelper fbInit = new MethodHelper("FB_Init", "BOOL", true);
            AddGeneratedAttributesIfNeeded(fbInit.Attributes);
            fbInit.Declaration.AddVariable(Operator.Comma, "BOOL", "bInitRetains");
            fbInit.Declaration.AddVariable(Operator.Comma, "BOOL", "bInCopyCode");

            StatementList sl = new StatementList();
            if(IncludeNotExistingError)
                sl.AddStatement(NotExistingError());

            sl.AddStatement("{implicit on}");

            string visuManager = _idents.VisuManagerInst;
            foreach(VisuRegistrationObject visobj in _visusToRegister)
            {
                if(visobj.Usage == VisualUsageType.dialog ||
                   visobj.Usage == VisualUsageType.icondialog)
                {
                    sl.AddStatement(string.Format("dialogManager := {0}.GetDialogManager();", visuManager));
                    sl.AddStatement(string.Format("dialogManager.RegisterDialog({0});", visobj.InstanceName));
                }
                else
                    sl.AddStatement(string.Format("{1}.RegisterVisu({0});", visobj.InstanceName, visuManager));

                // The textual helper may return null or empty, for example when no check applies;
                // only non-empty code is added.
                string stCode = TextualLanguageModelUtils.GetProfileCompatibilityError(visobj.PouName, _lProfileCompatibilityId);
                if(!string.IsNullOrEmpty(stCode))
                    sl.AddStatement(stCode);
            }
            if(_bStartvisu)
                sl.AddStatement(string.Format("{1}.SetStartVisu({0});", _visusToRegister[0].InstanceName, visuManager));

            if(_stsInitCodes != null)
            {
                foreach(string code in _stsInitCodes)
                    sl.AddStatement(code);
            }
            sl.AddStatement("{implicit off}");

            fbInit.Statements = sl;
            fb.AddMethod(fbInit);
        }

        public bool IncludeNotExistingError
        {
            get { return _bWithNotExistingError; }
            set { _bWithNotExistingError = value; }
        }

        /// <summary>
        /// Marks a block or method as generated only when the code is generated before download.
        /// The POU-flag attribute is added only on compiler V3.3 or later.
        /// </summary>
        private void AddGeneratedAttributesIfNeeded(AttributeCollection attributes)
        {
            System.Diagnostics.Debug.Assert(attributes != null);

            if(_bBeforDownload)
            {
                attributes.Add(string.Format("{0}", CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG),
                               string.Format("{0}", 256L));
                if(CompilerVersions.GE_V33)
                    attributes.Add(string.Format("{0}", CompileAttributes.ATTRIBUTE_POU_FLAG),
                                   string.Format("{0}", 32L));
            }
        }

        private string NotExistingError()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(200);

            foreach (VisuRegistrationObject visobj in _visusToRegister)
            {
                sb.AppendFormat("{{IF NOT defined(pou:{0})}}\r\n", visobj.PouName);
                string sterrmsg = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VisualizationNotAvailable_Error"), Common.GetVisuName(visobj.PouName));
                sb.AppendFormat("{{error '{0}' show_compile}}\r\n", sterrmsg);
                sb.Append("{END_IF}\r\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Fixed common names apply only on compiler V3.4 or later and only when the list
        /// constructor was used.
        /// </summary>
        bool UseCommonRegistrationNames
        {
            get { return CompilerVersions.GE_V34 && _bUseCommonRegistrationPou; }
        }

        string FbName
        {
            get
            {
                if(UseCommonRegistrationNames)
                    return InstantiationFB;
                // Otherwise the name comes from the first visu's POU name with dots escaped, so
                // "App.Main" gives "__VisuInitApp_Main". With no visus it comes from the first
                // stsTypes entry.
                return "__VisuInit" + Escaped(_visusToRegister.Count > 0 ? _visusToRegister[0].PouName : _stsTypes[0]);
            }
        }

        string InstanceName
        {
            get
            {
                if(UseCommonRegistrationNames)
                    return InstantiationInstance;
                return "__VisuInitInstance" + Escaped(_visusToRegister.Count > 0 ? _visusToRegister[0].PouName : _stsTypes[0]);
            }
        }

        string GvlName
        {
            get
            {
                if(UseCommonRegistrationNames)
                    return InstantiationGVL;
                return "__VisuInitGvl" + Escaped(_visusToRegister.Count > 0 ? _visusToRegister[0].PouName : _stsTypes[0]);
            }
        }

        /// <summary>
        /// Turns dots into underscores so the derived identifiers stay single names, for example
        /// "A.B" becomes "A_B".
        /// </summary>
        private static string Escaped(string st)
        {
            return st.Replace('.', '_');
        }
    }
}
