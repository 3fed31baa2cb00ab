/*
 * Writes a recipe as UTF-8 text, one line per variable. Each line holds the configured columns
 * joined by the token separator and ends in CRLF. Empty values are replaced by the literal text of
 * their type's default before masking, and a Name or Comment that contains the separator is
 * rejected so the line can be split again on reading. Min and Max bounds that begin with an
 * identifier are resolved through a MinMaxValuesTable that is built once, on the first bound that
 * needs it. When the application is logged in, that table reads the configured min/max variables
 * online; otherwise bounds are written unchanged. Initalize must precede WriteRecipeVariable, and
 * Finish closes the output.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;

using PELTELOR.ElreVia.RecipeManObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

using System.Diagnostics;

namespace PELTELOR.ElreVia.RecipeManObject
{
    public class TextualRecipeStreamWriter : IRecipeStreamWriter
    {
        public TextualRecipeStreamWriter(IRecipeManagerStorageSettings storageSettings, IRecipeDefinitionObject recipeDef, Guid gdApplication)
        {
            _storageHelper = new StorageSettingsHelper(storageSettings);
            // The same converter renders default values and online min/max values as literal text.
            _converter = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.HexOtherwiseOriginal);

            _recipeDefinition = recipeDef;
            _gdApplication = gdApplication;
        }


        #region IRecipeStreamWriter Members

        public void Initalize(Stream strDestination, int iTimeoutMs)
        {
            Debug.Assert(strDestination != null);
            if (strDestination == null)
                throw new ArgumentNullException("strDestination");

            _sw = new StreamWriter(strDestination, System.Text.UTF8Encoding.UTF8);
            // The timeout is only stored here and is handed to the online MinMaxValuesTable.
            _iTimeoutMs = iTimeoutMs;
        }

        public void Finish()
        {
            Debug.Assert(_sw != null, "_sw != null");
            // Closing the StreamWriter flushes buffered text and closes the destination stream.
            _sw.Close();
        }

        public void WriteRecipeVariable(IRecipeVariable var, IRecipe2 recipe, int nVarIndex)
        {
            Debug.Assert(_sw != null, "_sw != null");

            // The separator goes before every field except the first. Columns VariableName and
            // Value with ":=" give a line such as "Var1:=5".
            bool bFirst = true;
            foreach (StorageColumn column in _storageHelper.Columns)
            {
                if (!bFirst)
                    _sw.Write(_storageHelper.TokenSeparator);
                bFirst = false;

                switch (column)
                {
                    case StorageColumn.VariableName:
                        _sw.Write(var.VariableName);
                        break;
                    case StorageColumn.Value:
                        string stValue = recipe.RecipeValues[nVarIndex].Value;
                        // An empty or null value is replaced by the literal text of a default init
                        // value.
                        if (string.IsNullOrEmpty(stValue))
                        {
                            // special treatment of strings and function blocks:
                            if (var.Type == TypeClass.ClassElementaryData)
                            {
                                // For elementary data, the variable's declared type is looked up
                                // in the application, and its class supplies the default when it
                                // is a simple type. When the lookup fails or the type is not
                                // simple, the variable's own type class is used.
                                IType type = LanguageModelUtilities.GetVariableType(Guid.Empty, _gdApplication, var.VariableName);
                                if (type != null && LanguageModelUtilities.IsSimpleType(type.Class))
                                {
                                    stValue = _converter.GetLiteralText(TypeUtilities.GetDefaultInitValue(type.Class), type.Class);
                                }
                                else
                                {
                                    stValue = _converter.GetLiteralText(TypeUtilities.GetDefaultInitValue(var.Type), var.Type);
                                }
                            }
                            else
                            {
                                stValue = _converter.GetLiteralText(TypeUtilities.GetDefaultInitValue(var.Type), var.Type);
                            }
                        }
                        // Tabs, form feeds and inner quotes are masked, while $N and $R already in
                        // the text are kept as single escapes. The reader's UnmaskString reverses
                        // this.
                        stValue = StringMaskHelper.MaskString(stValue, false);
                        _sw.Write(stValue);
                        break;
                    case StorageColumn.Type:
                        _sw.Write(var.TypeAsString);
                        break;
                    case StorageColumn.Name:
                        // A separator inside the name would split the line into extra fields on
                        // reading, so it throws instead. A null name leaves an empty field.
                        if (var.Name != null && var.Name.Contains(_storageHelper.TokenSeparator))
                            throw new RecipesFileException(string.Format(Strings.MustNotContainSeparator, Strings.Name, var.VariableName, _storageHelper.TokenSeparator));
                        _sw.Write(var.Name);
                        break;
                    case StorageColumn.Comment:
                        string stComment = null;
                        // Only IRecipeVariable2 carries a comment. For other variables an empty
                        // field is written so the following columns keep their positions.
                        IRecipeVariable2 var2 = var as IRecipeVariable2;
                        if (var2 != null)
                        {
                            if (var2.Comment != null && var2.Comment.Contains(_storageHelper.TokenSeparator))
                                throw new RecipesFileException(string.Format(Strings.MustNotContainSeparator, Strings.Comment, var.VariableName, _storageHelper.TokenSeparator));
                            stComment = var2.Comment;
                        }
                        _sw.Write(stComment);
                        break;
                    case StorageColumn.Min:
                        // Missing boundaries give an empty field. A bound that starts with an
                        // identifier is replaced by its value read online, while a literal such as
                        // "100" is written as it is.
                        string stBound = var.Boundaries != null ? var.Boundaries.LowerBound : null;
                        if (CouldBeVariable(stBound))
                            stBound = GetOnlineValueIfNecessary(stBound);

                        _sw.Write(stBound);
                        break;
                    case StorageColumn.Max:
                        // Max is handled exactly like Min, using the upper bound.
                        string stBound2 = var.Boundaries != null ? var.Boundaries.UpperBound : null;
                        if (CouldBeVariable(stBound2))
                            stBound2 = GetOnlineValueIfNecessary(stBound2);

                        _sw.Write(stBound2);
                        break;
                }
            }

            // CRLF is written explicitly rather than through the platform newline; the reader's
            // ReadLine accepts it.
            _sw.Write("\r\n");
        }

        /// <summary>
        /// Builds the min/max table on the first call, then looks up the whole bound text without
        /// regard to case.
        /// </summary>
        private string GetOnlineValueIfNecessary(string stBound)
        {
            AssureMinMaxValuesAvailable();
            Debug.Assert(_minMaxTable != null, "_minMaxTable != null");

            return _minMaxTable.GetValue(stBound, _converter);
        }

        /// <summary>
        /// The table is built once per writer, so the login state is checked only on the first
        /// bound that needs resolving. The offline table returns bounds unchanged.
        /// </summary>
        private void AssureMinMaxValuesAvailable()
        {
            if (_minMaxTable != null)
                return;

            IOnlineApplication app = SystemInstances.OnlineMgr.GetApplication(_gdApplication);
            if (app == null || !app.IsLoggedIn)
                _minMaxTable = new MinMaxValuesTable(); // create "offline" version
            else
                _minMaxTable = new MinMaxValuesTable(_recipeDefinition, _iTimeoutMs);
        }


        /// <summary>
        /// Only the first token is examined, so both "MaxSpeed" and "MaxSpeed + 1" count as
        /// variables and are looked up as whole strings. Empty or null text is never a variable.
        /// </summary>
        private bool CouldBeVariable(string stToTest)
        {
            if (string.IsNullOrEmpty(stToTest))
                return false;

            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stToTest, false, false, false, false);
            IToken token;
            if (scanner.GetNext(out token) == TokenType.Identifier)
                return true;

            return false;
        }

        #endregion

        #region nested type

        /// <summary>
        /// Maps min/max expressions, ignoring case, to the value and type class read from the
        /// controller. The parameterless constructor gives an offline table that holds nothing and
        /// returns every bound unchanged.
        /// </summary>
        class MinMaxValuesTable
        {
            private bool _bOffline;

            /// <summary>
            /// Entries are keyed by expression text, so several variables that use the same
            /// expression share one entry, and the last read value wins.
            /// </summary>
            private Dictionary<string, KeyValuePair<object, TypeClass>> _dictOnlineValues = new Dictionary<string, KeyValuePair<object, TypeClass>>(StringComparer.OrdinalIgnoreCase);

            public MinMaxValuesTable()
            {
                _bOffline = true; // we're intentionally running offline
            }

            /// <summary>
            /// Before anything is read, every online min/max variable is checked and any fatal
            /// error throws. Then all min/max variables are read in one synchronous call, and the
            /// configured ones of each recipe variable are added. The access object is disposed
            /// when the block ends.
            /// </summary>
            public MinMaxValuesTable(IRecipeDefinitionObject recipeDefinition, int iTimeoutMs)
            {
                _bOffline = false;


                using (RecipeDefinitionOnlineAccess access = new RecipeDefinitionOnlineAccess(recipeDefinition))
                {
                    // first check for fatal errors
                    foreach (RecipeOnlineVariable onlineVar in access.AllOnlineVariables)
                    {
                        CheckVariableForError(onlineVar.MinMaxVariables.MinOnlineVar, Strings.Minimum);
                        CheckVariableForError(onlineVar.MinMaxVariables.MaxOnlineVar, Strings.Maximum);
                    }

                    // The read results are keyed by the online variable objects that AddVariable
                    // looks up.
                    Dictionary<MinMaxOnlineVariable, object> values = access.SyncReadAllMinMaxVariables();

                    foreach (IRecipeVariable3 variable in recipeDefinition.Variables)
                    {
                        RecipeOnlineVariable onlineVar = (RecipeOnlineVariable)access.GetOnlineVariable(variable.Id);
                        Debug.Assert(onlineVar != null);
                        AddVariables(onlineVar.MinMaxVariables, values);
                    }
                }
            }

            private void AddVariables(MinMaxOnlineVariables vars, Dictionary<MinMaxOnlineVariable, object> minmaxvalues)
            {
                Debug.Assert(vars != null, "vars != null");

                AddVariable(vars.MinOnlineVar, minmaxvalues, Strings.Minimum);

                AddVariable(vars.MaxOnlineVar, minmaxvalues, Strings.Maximum);
            }


            /// <summary>
            /// The localized word "minimum" or "maximum" is formatted into the error text; a
            /// non-null result from CheckForFatalError aborts saving.
            /// </summary>
            private void CheckVariableForError(MinMaxOnlineVariable var, string stMinMaxTextLocalized)
            {
                Debug.Assert(var != null, "var != null");
                string stError = var.CheckForFatalError(string.Format(Strings.SaveRecipeFailed_InvalidMinMaxVar_Error, stMinMaxTextLocalized));
                if (stError != null)
                    throw new RecipesFileException(stError);
            }

            /// <summary>
            /// Unconfigured min/max variables are skipped. A configured one that is missing from
            /// the read results throws, because its bound could not be written.
            /// </summary>
            private void AddVariable(MinMaxOnlineVariable var, Dictionary<MinMaxOnlineVariable, object> minmaxvalues, string stMinMaxTextLocalized)
            {
                Debug.Assert(var != null, "var != null");
                if (var.Configured)
                {
                    object value;
                    if (!minmaxvalues.TryGetValue(var, out value))
                        throw new RecipesFileException(string.Format(Strings.MinMaxVariableNotMonitoredCorrectly, stMinMaxTextLocalized, var.Expression));

                    _dictOnlineValues[var.Expression] = new KeyValuePair<object, TypeClass>(value, var.TypeClass);
                }
            }

            /// <summary>
            /// Offline tables and empty bounds return the bound text as it is. Online, a known
            /// expression is rendered through the converter from its read value and type class, and
            /// an unknown one throws.
            /// </summary>
            public string GetValue(string stBound, IConverterToIEC converter)
            {
                if (String.IsNullOrEmpty(stBound) || _bOffline)
                    return stBound;

                KeyValuePair<object, TypeClass> value;
                if (_dictOnlineValues.TryGetValue(stBound, out value))
                    return converter.GetLiteralText(value.Key, value.Value);

                throw new RecipesFileException(string.Format("Value for {0} missing", stBound));
            }

        }

        #endregion

        private StreamWriter _sw;

        private StorageSettingsHelper _storageHelper;
        private IConverterToIEC _converter;

        /// <summary>
        /// Null until the first Min or Max bound that starts with an identifier needs resolving.
        /// </summary>
        MinMaxValuesTable _minMaxTable;

        private Guid _gdApplication;
        private IRecipeDefinitionObject _recipeDefinition;

        private int _iTimeoutMs;
    }
}
