/*
 * Collects named boolean, string and DINT settings and generates a function block that extends the
 * settings-manager base. For each non-empty setting kind, the block gets a Get…Value method that
 * looks up a key and returns the stored value or a caller-supplied default. Each kind is held in a
 * sorted dictionary keyed by setting name, so a repeated key replaces the earlier value and the IF
 * branches follow key order. FB_Init assigns the block itself to the settings interface, and
 * FB_Reinit repeats that by calling FB_Init.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    class VisuSettingsHelper
    {
        public const string GetDintMethod    = "GetDintValue";
        public const string GetBoolMethod    = "GetBoolValue";
        public const string GetStringMethod  = "GetStringValue";

        private SortedDictionary<string, StringEntry> _boolSettings   = new SortedDictionary<string, StringEntry>();
        private SortedDictionary<string, StringEntry> _stringSettings = new SortedDictionary<string, StringEntry>();
        private SortedDictionary<string, StringEntry> _dintSettings   = new SortedDictionary<string, StringEntry>();

        public VisuSettingsHelper()
        {}

        /// <summary>
        /// Sets the description's FB name to the POU name, builds the block and returns the
        /// generated XML. The settings added so far decide which getter methods appear.
        /// </summary>
        public string GenerateLanguageModelSnippet(GenericFbDescription fbDesc, string stPouName, ILibraryIdentifiers idents)
        {
            System.Diagnostics.Debug.Assert(idents != null);
            fbDesc.FbName = stPouName;
            FbHelper fb = new FbHelper(stPouName, " EXTENDS " + idents.Visu_FbSettingsMgr_Base, true);

            // A getter is generated only for a kind that has entries. An empty table would leave
            // the ELSE branch with no preceding IF.
            if(!Fun.IsEmpty<KeyValuePair<string, StringEntry>>(BoolSettingsEnumeration))
            {
                MethodHelper m = GenerateMethod(GetBoolMethod,   "bDefault", "BOOL",   BoolSettingsEnumeration);
                fb.AddMethod(m);
            }
            if(!Fun.IsEmpty(StringSettingsEnumeration))
            {
                MethodHelper m = GenerateMethod(GetStringMethod,  "stDefault", "STRING", StringSettingsEnumeration);
                fb.AddMethod(m);
            }
            if(!Fun.IsEmpty(DintSettingsEnumeration))
            {
                MethodHelper m = GenerateMethod(GetDintMethod,    "diDefault", "DINT",  DintSettingsEnumeration);
                fb.AddMethod(m);
            }

            {
                MethodHelper m = new MethodHelper("FB_Init", "BOOL");
                m.Declaration.AddVariable(Operator.Comma, "BOOL", "bInitRetains");
                m.Declaration.AddVariable(Operator.Comma, "BOOL", "bInCopyCode");
                StatementList sl = new StatementList();
                // Publishes the instance through the interface variable named by idents. FB_Reinit
                // calls FB_Init with FALSE, FALSE to do the same again after an online change.
                sl.AddStatement(string.Format("{0} := THIS^;", idents.VisuSettingsItf));
                m.Statements = sl;
                fb.AddMethod(m);
            }
            {
                MethodHelper m = new MethodHelper("FB_Reinit", "BOOL");
                StatementList sl = new StatementList();
                sl.AddStatement("FB_Init(FALSE, FALSE);");
                m.Statements = sl;
                fb.AddMethod(m);
            }

            GenericFbGenerator.AdaptFbToDescription(fb, fbDesc);

            StringWriter sw = new StringWriter();
            XmlWriter writer = null;

            try
            {
                writer = new XmlTextWriter(sw);
                LanguageModelGenerator lg = new LanguageModelGenerator(writer);
                fb.Generate(lg);
            }
            finally
            {
                if(writer != null)
                    writer.Close();
            }

            return sw.ToString();
        }

        /// <summary>
        /// Stores TRUE or FALSE unquoted. An empty or null key throws.
        /// </summary>
        public void AddBooleanSetting(string stKey, bool bValue)
        {
            if(stKey == null)
                throw new System.ArgumentNullException("stKey");
            if(stKey.Length == 0)
                throw new System.ArgumentException("stKey");
            DoAddBoolSetting(stKey, new StringEntry(bValue ? "TRUE" : "FALSE", false, false));
        }

        public void AddStringSetting(string stKey, string stValue)
        {
            AddStringSetting(stKey, stValue, false, false);
        }

        public void AddStringExpressionSetting(string stKey, string stExpression, bool bImplicit)
        {
            AddStringSetting(stKey, stExpression, true, bImplicit);
        }

        /// <summary>
        /// Keys and values must be non-empty. Plain strings are stored with quotes and escaped;
        /// expressions are stored raw.
        /// </summary>
        private void AddStringSetting(string stKey, string stValue, bool bExpression, bool bImplicit)
        {
            if(stKey == null)
                throw new System.ArgumentNullException("stKey");
            if(stKey.Length == 0)
                throw new System.ArgumentException("stKey");
            if(stValue == null)
                throw new System.ArgumentNullException("stValue");
            if(stValue.Length == 0)
                throw new System.ArgumentException("stValue");
            DoAddStringSetting(stKey, new StringEntry(stValue, !bExpression, bImplicit));
        }

        public void AddDintSetting(string stKey, int iValue)
        {
            if(stKey == null)
                throw new System.ArgumentNullException("stKey");
            if(stKey.Length == 0)
                throw new System.ArgumentException("stKey");
            DoAddDintSetting(stKey, new StringEntry(iValue.ToString(), false, false));
        }

        /// <summary>
        /// Builds one method that takes stKey and a default value and assigns the result to the
        /// method name. With bool entries A=TRUE and B=FALSE it produces: IF stKey = 'A' THEN
        /// GetBoolValue :=  TRUE ; ELSIF stKey = 'B' THEN … ELSE GetBoolValue := bDefault; END_IF.
        /// The value is padded with spaces because of the unquoted ToString.
        /// </summary>
        private MethodHelper GenerateMethod(string stMethod, string stDefault, string stReturnType, IEnumerable<KeyValuePair<string, StringEntry>> data)
        {
            System.Diagnostics.Debug.Assert(data != null, "data != null");

            StringBuilder sb = new StringBuilder();
            MethodHelper m = new MethodHelper(stMethod, stReturnType);
            m.Declaration.AddVariable(Operator.Comma, "STRING", "stKey");
            m.Declaration.AddVariable(Operator.Comma, stReturnType, stDefault);

            bool bFirst = true;
            foreach(KeyValuePair<string, StringEntry> kvp in data)
            {
                // The first entry opens the chain with IF and every later one continues it with
                // ELSIF.
                string sif = bFirst ? "IF" : "ELSIF";
                sb.AppendLine(string.Format("{0} stKey = '{1}' THEN", sif, kvp.Key));
                string stValue = kvp.Value.ToString();

                if(kvp.Value.Implicit)
                    sb.AppendLine("{implicit on}");

                sb.AppendLine(string.Format("\t{0} := {1};", stMethod, stValue));

                if(kvp.Value.Implicit)
                    sb.AppendLine("{implicit off}");

                bFirst = false;
            }
            sb.AppendLine("ELSE");
            sb.AppendLine(string.Format("\t{0} := {1};", stMethod, stDefault));
            sb.AppendLine("END_IF");

            StatementList sl = new StatementList();
            sl.AddStatement(sb.ToString());
            m.Statements = sl;

            return m;
        }

        /// <summary>
        /// The getters and the Do… methods are virtual, so a derived class can supply or store
        /// entries elsewhere than the three dictionaries.
        /// </summary>
        protected virtual IEnumerable<KeyValuePair<string, StringEntry> > BoolSettingsEnumeration
        {
            get { return _boolSettings; }
        }

        protected virtual IEnumerable<KeyValuePair<string, StringEntry> > DintSettingsEnumeration
        {
            get { return _dintSettings; }
        }

        protected virtual IEnumerable<KeyValuePair<string, StringEntry> > StringSettingsEnumeration
        {
            get { return _stringSettings; }
        }

        protected virtual void DoAddBoolSetting(string key, StringEntry entry)
        {
            _boolSettings[key]   = entry;
        }

        protected virtual void DoAddDintSetting(string key, StringEntry entry)
        {
            _dintSettings[key]   = entry;
        }

        protected virtual void DoAddStringSetting(string key, StringEntry entry)
        {
            _stringSettings[key] = entry;
        }

        protected class StringEntry
        {
            string _stValue;
            bool _useQuotes;
            bool _bImplicit;

            public StringEntry(string stValue, bool useQuotes, bool bImplicit)
            {
                System.Diagnostics.Debug.Assert(stValue != null);
                _stValue = stValue;
                _useQuotes = useQuotes;
                _bImplicit = bImplicit;
            }

            public bool Implicit
            {
                get { return _bImplicit; }
            }

            /// <summary>
            /// Quoted values escape $ as $$ and ' as $', so it's $5 becomes 'it$'s $$5'. Unquoted
            /// values are padded with a space on each side.
            /// </summary>
            public override string ToString()
            {
                char c = _useQuotes ? '\'' : ' ';
                string stValue = _useQuotes ? _stValue.Replace("$", "$$").Replace("'", "$'") : _stValue;
                return  string.Format("{0}{1}{0}", c, stValue);
            }
        }
    }
}
