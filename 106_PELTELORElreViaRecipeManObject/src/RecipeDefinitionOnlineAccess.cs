/*
 * Reads and writes the current values of a recipe's variables in a running application. The
 * constructor resolves the project handle, the recipe-definition guid and the application guid,
 * then builds a map from variable id to online variable. WriteRecipe looks up the recipe by name,
 * may ask the user for confirmation, checks and reads the min/max boundary variables, converts
 * each recipe text value to a typed literal, clamps it, and writes the batch, halving it when the
 * buffer overflows. ReadToRecipe monitors all variables, waits until they are Ok, turns their
 * values into IEC literal text and stores them in the recipe; if that fails it retries on
 * recursively halved subsets. Monitoring is resumed only around reads and is always suspended
 * again in finally blocks, and after Dispose the public members throw ObjectDisposedException.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.RecipeManObject
{
	public class RecipeDefinitionOnlineAccess : IRecipeDefinitionOnlineAccess, IDisposable
	{
		/// <summary>
		/// Polling time for each round of the halving fallbacks (per-subset reads and min/max
		/// reads). It applies no matter what timeout the caller passed.
		/// </summary>
		const int POLLING_VARIABLEVALUES_TIMEOUT = 1000;

		Guid _gdApplication;
		bool _bDisposed;
		int _nProjectHandle;
		Guid _gdRecipeDefinition;
		/// <summary>
		/// Keyed by IRecipeVariable3.Id. It is filled once in the constructor and cleared in
		/// Dispose, and every other member iterates it.
		/// </summary>
		Dictionary<int, RecipeOnlineVariable> _dictId2OnlineVar = new Dictionary<int, RecipeOnlineVariable>();

		/// <summary>
		/// Throws ArgumentNullException for a null definition. The handle and guid are stored
		/// before Fill because the application guid is derived from them, and Fill passes this
		/// instance to every online variable.
		/// </summary>
		public RecipeDefinitionOnlineAccess(IRecipeDefinitionObject recipeDefinition)
		{
			if (recipeDefinition == null)
			{
				throw new ArgumentNullException("recipeDefinition");
			}

			_nProjectHandle = recipeDefinition.MetaObject.ProjectHandle;
			_gdRecipeDefinition = recipeDefinition.MetaObject.ObjectGuid;
			_gdApplication = Common.GetApplicationGuid(_nProjectHandle, _gdRecipeDefinition);

			Fill(recipeDefinition);
		}

		void Fill(IRecipeDefinitionObject recipeDefinition)
		{
			System.Diagnostics.Debug.Assert(recipeDefinition != null);

			foreach (IRecipeVariable baseVar in recipeDefinition.Variables)
			{
				// Variables that do not implement IRecipeVariable3 get no online counterpart, so
				// GetOnlineVariable returns null for their ids and reads and writes skip them.
				IRecipeVariable3 var = baseVar as IRecipeVariable3;
				if (var != null)
				{
					// Uses the indexer rather than Add, so a repeated id replaces the earlier
					// entry instead of throwing.
					_dictId2OnlineVar[var.Id] = new RecipeOnlineVariable(var, this);
				}
			}
		}

		/// <summary>
		/// Stops monitoring on every variable. ReadAllVariablesToRecipe calls it in a finally block
		/// to undo Resume.
		/// </summary>
		void Suspend()
		{
			CheckDisposedState();

			foreach (RecipeOnlineVariable var in _dictId2OnlineVar.Values)
			{
				var.SuspendMonitoring();
			}
		}

		void Resume()
		{
			CheckDisposedState();

			foreach (RecipeOnlineVariable var in _dictId2OnlineVar.Values)
			{
				var.ResumeMonitoring();
			}
		}

		/// <summary>
		/// Returns the dictionary's live value view, which is empty after Dispose.
		/// </summary>
		internal ICollection<RecipeOnlineVariable> AllOnlineVariables
		{
			get { return _dictId2OnlineVar.Values; }
		}

		#region IRecipeDefinitionOnlineAccess Members

		/// <summary>
		/// An unknown id gives null rather than an exception.
		/// </summary>
		public IRecipeOnlineVariable GetOnlineVariable(int id)
		{
			CheckDisposedState();

			RecipeOnlineVariable var;
			_dictId2OnlineVar.TryGetValue(id, out var);
			return var;
		}

		/// <summary>
		/// The steps run in this order: argument and disposal checks, recipe lookup in the stored
		/// definition, optional confirmation, boundary checks, boundary read, then prepare and
		/// write. Declining the prompt throws RecipeOperationCanceledException before anything is
		/// read or written.
		/// </summary>
		public void WriteRecipe(string stRecipeName, int iTimeoutMs, bool bIgnoreSecureOnlineMode)
		{
			if (stRecipeName == null)
			{
				throw new ArgumentNullException("stRecipeName");
			}
			CheckDisposedState();

			RecipeDefinitionAccessHelper recipeDefAccess = new RecipeDefinitionAccessHelper(_nProjectHandle, _gdRecipeDefinition);
			IRecipe2 recipe = recipeDefAccess.FindRecipeByName(stRecipeName);
			if (recipe == null)
			{
				throw new RecipesOnlineException(string.Format(Strings.RecipeNotFound_Error, stRecipeName));
			}

			if (!bIgnoreSecureOnlineMode)
			{
				SecureOnlineModeHelper secureOnlineMode = new SecureOnlineModeHelper(_nProjectHandle, _gdApplication);
				if (!secureOnlineMode.PromptWriteRecipeIfNecessary(recipe.Name))
				{
					throw new RecipeOperationCanceledException();
				}
			}

			IOnlineApplication onlApp = SystemInstances.OnlineMgr.GetApplication(_gdApplication);

			#region Check min/max variables
			// Fails fast on a broken boundary expression before any online value is read.
			CheckMinMaxVariables(stRecipeName);
			// The boundaries are read once here, and that snapshot is used to clamp every variable
			// in this write.
			Dictionary<MinMaxOnlineVariable, object> minmaxvalues = SyncReadAllMinMaxVariables();
			#endregion

			WriteRecipeVariables(onlApp, minmaxvalues, recipeDefAccess, recipe);
		}

		/// <summary>
		/// Polls until each variable that has configured bounds reports them as Good, or until the
		/// timeout runs out.
		/// </summary>
		internal void WaitUntilMinMaxGood(int iTimeoutMs)
		{
			WaitUntilGood(iTimeoutMs, AreMinMaxVariablesGood);
		}

		/// <summary>
		/// Only variables with an online reference are checked. The maximum is tested only when the
		/// minimum passes, so at most one error is raised, and its text names the recipe and the
		/// localized side.
		/// </summary>
		void CheckMinMaxVariables(string stRecipeName)
		{
			foreach (RecipeOnlineVariable onlVar in _dictId2OnlineVar.Values)
			{
				if (onlVar.OnlineVarRef != null)
				{
					string stError;
					string far = string.Format(Strings.WriteRecipeFailed_InvalidMinMaxVar_Error, stRecipeName, Strings.Minimum);
					stError = onlVar.MinMaxVariables.MinOnlineVar.CheckForFatalError(far);
					if (stError == null)
					{
						far = string.Format(Strings.WriteRecipeFailed_InvalidMinMaxVar_Error, stRecipeName, Strings.Maximum);
						stError = onlVar.MinMaxVariables.MaxOnlineVar.CheckForFatalError(far);
					}
					if (stError != null)
					{
						throw new RecipesOnlineException(stError);
					}
				}
			}
		}

		/// <summary>
		/// Keeps the order and puts the first Count/2 items in half1. For example, 5 items split
		/// into 2 and 3, and 1 item splits into 0 and 1.
		/// </summary>
		void SplitListIntoHalfs<T>(List<T> arg, out List<T> half1, out List<T> half2)
		{
			half1 = new List<T>();
			half2 = new List<T>();
			int i = 0;
			foreach (T t in arg)
			{
				if (i++ < arg.Count / 2)
				{
					half1.Add(t);
				}
				else
				{
					half2.Add(t);
				}
			}
		}

		/// <summary>
		/// Tries the whole batch in one call. On EndOfBufferException it splits the batch and
		/// recurses. For example, 10 refs split into 5 and 5, and an overflowing 5 splits into 2
		/// and 3. A single ref that still overflows rethrows. Halves that were already written stay
		/// written if a later half fails.
		/// </summary>
		void DoWriteRecipeVariables(IOnlineApplication onlApp, List<IOnlineVarRef> vars)
		{
			try
			{
				onlApp.WriteVariables(vars.ToArray());
			}
			catch (EndOfBufferException)
			{
				if (vars.Count < 2)
				{
					throw;
				}
				List<IOnlineVarRef> varsHalf1;
				List<IOnlineVarRef> varsHalf2;
				SplitListIntoHalfs(vars, out varsHalf1, out varsHalf2);

				DoWriteRecipeVariables(onlApp, varsHalf1);
				DoWriteRecipeVariables(onlApp, varsHalf2);
			}
		}

		/// <summary>
		/// Debug-only asserts; release builds rely on WriteRecipe having checked the recipe.
		/// </summary>
		void WriteRecipeVariables(IOnlineApplication onlApp, Dictionary<MinMaxOnlineVariable, object> minmaxvalues, RecipeDefinitionAccessHelper recipeDefAccess, IRecipe2 recipe)
		{
			System.Diagnostics.Debug.Assert(onlApp != null);
			System.Diagnostics.Debug.Assert(recipeDefAccess != null);
			System.Diagnostics.Debug.Assert(recipe != null);

			List<IOnlineVarRef> onlVarRefs = PrepareOnlineVarRefsForWriting(minmaxvalues, recipeDefAccess, recipe);

			DoWriteRecipeVariables(onlApp, onlVarRefs);

			GC.Collect();
		}

		/// <summary>
		/// For each variable with an online reference, finds its column in the definition by id and
		/// reads that cell of the recipe. An id with no column throws before the try, so it is not
		/// logged per variable. Conversion, clamping and assignment failures are logged as an error
		/// on the variable and rethrown with a prefixed message, which also wraps the inner
		/// RecipesOnlineExceptions.
		/// </summary>
		List<IOnlineVarRef> PrepareOnlineVarRefsForWriting(Dictionary<MinMaxOnlineVariable, object> minmaxvalues, RecipeDefinitionAccessHelper recipeDefAccess, IRecipe2 recipe)
		{
			System.Diagnostics.Debug.Assert(recipeDefAccess != null);
			System.Diagnostics.Debug.Assert(recipe != null);

			List<IOnlineVarRef> onlVarRefs = new List<IOnlineVarRef>();
			foreach (RecipeOnlineVariable onlineVar in _dictId2OnlineVar.Values)
			{
				if (onlineVar.OnlineVarRef != null)
				{
					int i = recipeDefAccess.GetVariableIndexById(onlineVar.RecipeVariable.Id);
					if (i < 0)
					{
						throw new RecipesOnlineException(Strings.VariableNotFound_Error);
					}

					try
					{
						IRecipeValue rv = recipe.RecipeValues[i];

						// An empty cell means the variable is left out of the batch, so its value
						// in the application is not changed.
						if (string.IsNullOrEmpty(rv.Value))
						{
							continue;
						}

						object valToWrite = GetPreparationValue(rv.Value, onlineVar.RecipeVariable.Type);
						LimitValueUsingBoundaries(ref valToWrite, minmaxvalues, onlineVar);

						try
						{
							// A PreparedValue that the reference rejects is reported with the
							// value and the variable's type text.
							onlineVar.OnlineVarRef.PreparedValue = valToWrite;
						}
						catch
						{
							throw new RecipesOnlineException(string.Format(Strings.InvalidValue_Error, valToWrite, onlineVar.RecipeVariable.TypeAsString));
						}
						onlVarRefs.Add(onlineVar.OnlineVarRef);
					}
					catch (Exception ex)
					{
						string message = Strings.WriteRecipeFailed_Preparing_Error + ex.Message;
						Common.AddRecipeVariableMessage(Severity.Error,
							_nProjectHandle,
							_gdRecipeDefinition,
							onlineVar.RecipeVariable,
							message);
						throw new RecipesOnlineException(message, ex);
					}
				}
			}

			return onlVarRefs;
		}

		/// <summary>
		/// Returns null for an unconfigured bound. It throws when the bound is configured but has
		/// no read value, which happens when SyncReadMinMaxVariables dropped it after it would not
		/// reach Good.
		/// </summary>
		object GetMinMaxValue(MinMaxOnlineVariable var, Dictionary<MinMaxOnlineVariable, object> minmaxvalues, string stMinMaxTextLocalized)
		{
			if (!var.Configured)
			{
				return null;
			}

			object minmaxvalue;
			if (!minmaxvalues.TryGetValue(var, out minmaxvalue))
			{
				throw new RecipesOnlineException(string.Format(Strings.MinMaxVariableNotMonitoredCorrectly, stMinMaxTextLocalized, var.Expression));
			}

			return minmaxvalue;
		}

		/// <summary>
		/// Raises the value to the minimum, then lowers it to the maximum. For example, 150 with
		/// min 0 and max 100 gives Max(150,0)=150, then Min(150,100)=100. With min 10 and max 5,
		/// the value 7 becomes 10 and then 5, so the maximum wins and a warning is stored. After
		/// either step the value is boxed as the comparer's type, such as Int64 or double, even
		/// when it was not changed.
		/// </summary>
		void LimitValueUsingBoundaries(ref object valToWrite, Dictionary<MinMaxOnlineVariable, object> minmaxvalues, RecipeOnlineVariable onlineVar)
		{
			if (valToWrite == null) return;

			object objMin = GetMinMaxValue(onlineVar.MinMaxVariables.MinOnlineVar, minmaxvalues, Strings.Minimum);
			object objMax = GetMinMaxValue(onlineVar.MinMaxVariables.MaxOnlineVar, minmaxvalues, Strings.Maximum);

			if ((objMax != null) || (objMin != null))
			{
				// The comparer throws for type classes that are not boolean, real, string or
				// integer, and the outer catch in PrepareOnlineVarRefsForWriting logs that as a
				// preparation error.
				TypeSafeComparer comparer = new TypeSafeComparer(onlineVar.RecipeVariable.Type);
				if (objMin != null)
				{
					try
					{
						valToWrite = comparer.Max(valToWrite, objMin);
					}
					catch
					{
						throw new RecipesOnlineException(string.Format(Strings.InvalidValue_Error, objMin, onlineVar.RecipeVariable.TypeAsString));
					}
				}
				if (objMax != null)
				{
					try
					{
						valToWrite = comparer.Min(valToWrite, objMax);
					}
					catch
					{
						throw new RecipesOnlineException(string.Format(Strings.InvalidValue_Error, objMax, onlineVar.RecipeVariable.TypeAsString));
					}
				}
				// The limits are compared only for the warning; the clamped value is kept either
				// way.
				if ((objMin != null) && (objMax != null))
				{
					if (!comparer.GE(objMax, objMin))
					{
						SystemInstances.MessageStorage.AddMessage((IMessageCategory)ComponentManager.Singleton.CreateInstance(RecipeMessageCategory), new RecipeMessage(Severity.Warning,
							string.Format(Strings.InvalidLimits_Error, onlineVar.RecipeVariable.VariableName)));
					}
				}
			}
		}

		/// <summary>
		/// Turns a recipe cell into a typed value by making it an IEC literal and parsing it.
		/// STRING text gets single quotes and WSTRING text gets double quotes where they are
		/// missing, so abc becomes 'abc' and "abc" respectively, while 'abc' is kept as it is. The
		/// literal type that the converter reports is discarded.
		/// </summary>
		object GetPreparationValue(string stValue, TypeClass tc)
		{
			if (stValue == null)
			{
				return null;
			}

			switch (tc)
			{
				case TypeClass.String:
					// The check trims, but the quote is added to the untrimmed text, so " abc"
					// becomes "' abc'".
					if (!stValue.Trim().StartsWith("'"))
					{
						stValue = "'" + stValue;
					}
					if (!stValue.Trim().EndsWith("'"))
					{
						stValue = stValue + "'";
					}
					break;
				case TypeClass.WString:
					if (!stValue.Trim().StartsWith("\""))
					{
						stValue = "\"" + stValue;
					}
					if (!stValue.Trim().EndsWith("\""))
					{
						stValue = stValue + "\"";
					}
					break;
			}
			stValue = StringMaskHelper.MaskString(stValue, true);

			IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			System.Diagnostics.Debug.Assert(conv != null);

			object objResult = null;
			TypeClass tcLiteral = default(TypeClass);
			conv.GetLiteralValue(stValue, ref objResult, ref tcLiteral);

			return objResult;
		}

		/// <summary>
		/// When optEditor is an IEditor holding a recipe definition, the recipe is looked up in the
		/// editor's copy; otherwise the stored project object is used. A full read is tried first,
		/// and any RecipesOnlineException from it, including one from assigning the values, starts
		/// the halving fallback.
		/// </summary>
		public void ReadToRecipe(string stRecipeName, int iTimeoutMs, IRecipeDefinitionEditor optEditor)
		{
			if (stRecipeName == null)
			{
				throw new ArgumentNullException("stRecipeName");
			}
			CheckDisposedState();

			RecipeDefinitionAccessHelper recipeDefAccess = null;
			IEditor editor = optEditor as IEditor;
			if (editor != null)
			{
				IRecipeDefinitionObject recDefFromEditor = editor.GetObjectToRead().Object as IRecipeDefinitionObject;
				if (recDefFromEditor != null)
				{
					recipeDefAccess = new RecipeDefinitionAccessHelper(recDefFromEditor);
				}
			}
			if (recipeDefAccess == null)
			{
				recipeDefAccess = new RecipeDefinitionAccessHelper(_nProjectHandle, _gdRecipeDefinition);
			}
			IRecipe2 recipe = recipeDefAccess.FindRecipeByName(stRecipeName);
			if (recipe == null)
			{
				throw new RecipesOnlineException(string.Format(Strings.RecipeNotFound_Error, stRecipeName));
			}

			// Shared by both attempts so that a failed read for a variable is logged only once.
			LHashSet<int> mentionedErrorIds = new LHashSet<int>();

			try
			{
				ReadAllVariablesToRecipe(iTimeoutMs, optEditor, recipe, mentionedErrorIds);
			}
			catch (RecipesOnlineException)
			{
				ReadToRecipeInMultipleCyclesByReducingRecursively(recipe, optEditor, mentionedErrorIds);
			}
		}

		/// <summary>
		/// Same split as SplitListIntoHalfs, following the dictionary's enumeration order.
		/// </summary>
		static void SplitDictionaryIntoSimilarHalfs<T, U>(Dictionary<T, U> arg, out Dictionary<T, U> half1, out Dictionary<T, U> half2)
		{
			half1 = new Dictionary<T, U>();
			half2 = new Dictionary<T, U>();
			int i = 0;
			foreach (KeyValuePair<T, U> kvp in arg)
			{
				if (i++ < arg.Count / 2)
				{
					half1.Add(kvp.Key, kvp.Value);
				}
				else
				{
					half2.Add(kvp.Key, kvp.Value);
				}
			}
		}

		/// <summary>
		/// Monitors only this subset, waits the fixed polling time and reads it. A variable that is
		/// not Ok aborts the whole read with a message naming it when the subset holds one
		/// variable. In a larger subset it raises the internal signal so that the caller splits
		/// again. Results are added to the shared table, where Add throws on a repeated id, and the
		/// subset's monitoring is suspended in finally.
		/// </summary>
		void DoReadValuesToResultTable(Dictionary<int, string> id2valueAlreadyRead, Dictionary<int, RecipeOnlineVariable> id2var, string recipeName, LHashSet<int> mentionedErrorIds)
		{
			try
			{
				foreach (RecipeOnlineVariable v in id2var.Values)
				{
					v.ResumeMonitoring();
				}

				WaitUntilGood(POLLING_VARIABLEVALUES_TIMEOUT, IsVariableGood);
				OnlineVarRefProblemDelegate onlineVarRefProblem = delegate(int id, RecipeOnlineVariable var)
				{
					if (id2var.Count == 1)
					{
						throw new RecipesOnlineException(string.Format(Strings.RecipeNotRead_Error, recipeName) + GetVariableOnlineErrorMessage(var));
					}
					else
					{
						throw new RecipesMonitoringProblemException();
					}
				};
				OnlineVarRefProblemDelegate nongoodStateDelegate = onlineVarRefProblem;
				Dictionary<int, string> vars = GetRecipeOnlineValues(
					_gdApplication,
					id2var,
					null, // optInvalidExpressionDelegate,
					nongoodStateDelegate,
					mentionedErrorIds
					);
				foreach (KeyValuePair<int, string> kvp in vars)
				{
					id2valueAlreadyRead.Add(kvp.Key, kvp.Value);
				}
			}
			finally
			{
				foreach (RecipeOnlineVariable v in id2var.Values)
				{
					v.SuspendMonitoring();
				}
			}
		}

		/// <summary>
		/// Returns at once for an empty subset; otherwise tries the subset and splits it further
		/// only on the internal monitoring signal.
		/// </summary>
		void DoReadInMultipleCyclesByReducingRecursively(Dictionary<int, string> id2valueAlreadyRead, Dictionary<int, RecipeOnlineVariable> id2var, string recipeName, LHashSet<int> mentionedErrorIds)
		{
			if (id2var.Count == 0)
			{
				return;
			}

			try
			{
				DoReadValuesToResultTable(id2valueAlreadyRead, id2var, recipeName, mentionedErrorIds);
			}
			catch (RecipesMonitoringProblemException)
			{
				ReadInMultipleCyclesByReducingRecursively(id2valueAlreadyRead, id2var, recipeName, mentionedErrorIds);
			}
		}

		/// <summary>
		/// For example, with 8 variables and one stuck: the set splits 4/4, the failing half splits
		/// 2/2 and then 1/1, and the single stuck variable raises a RecipesOnlineException naming
		/// it. The other halves add their values on the way.
		/// </summary>
		void ReadInMultipleCyclesByReducingRecursively(Dictionary<int, string> id2valueAlreadyRead, Dictionary<int, RecipeOnlineVariable> id2var, string recipeName, LHashSet<int> mentionedErrorIds)
		{
			Dictionary<int, RecipeOnlineVariable> half1;
			Dictionary<int, RecipeOnlineVariable> half2;
			SplitDictionaryIntoSimilarHalfs(id2var, out half1, out half2);

			DoReadInMultipleCyclesByReducingRecursively(id2valueAlreadyRead, half1, recipeName, mentionedErrorIds);
			DoReadInMultipleCyclesByReducingRecursively(id2valueAlreadyRead, half2, recipeName, mentionedErrorIds);
		}

		/// <summary>
		/// Copies the map so that splitting never touches the field. Values are assigned to the
		/// recipe only after every subset has been read.
		/// </summary>
		void ReadToRecipeInMultipleCyclesByReducingRecursively(IRecipe2 recipe, IRecipeDefinitionEditor optEditor, LHashSet<int> mentionedErrorIds)
		{
			Dictionary<int, string> id2valueAlreadyRead = new Dictionary<int, string>();
			Dictionary<int, RecipeOnlineVariable> id2var = new Dictionary<int, RecipeOnlineVariable>(_dictId2OnlineVar);

			ReadInMultipleCyclesByReducingRecursively(id2valueAlreadyRead, id2var, recipe.Name, mentionedErrorIds);

			if (optEditor != null)
			{
				optEditor.AssignRecipeValues(recipe.Id, id2valueAlreadyRead);
			}
			else
			{
				AssignRecipeValuesWithoutEditor(recipe, id2valueAlreadyRead);
			}
		}

		/// <summary>
		/// Monitors all variables and waits up to the caller's timeout. The first variable found
		/// not Ok throws a RecipesOnlineException, which sends ReadToRecipe into the fallback.
		/// Monitoring is suspended in finally even when assigning fails.
		/// </summary>
		void ReadAllVariablesToRecipe(int iTimeoutMs, IRecipeDefinitionEditor optEditor, IRecipe2 recipe, LHashSet<int> mentionedErrorIds)
		{
			Dictionary<int, string> id2valueRead;
			try
			{
				Resume();

				WaitUntilGood(iTimeoutMs, IsVariableGood);

				OnlineVarRefProblemDelegate onlineVarRefProblem = delegate(int id, RecipeOnlineVariable var)
				{
					throw new RecipesOnlineException(string.Format(Strings.RecipeNotRead_Error, recipe.Name) + GetVariableOnlineErrorMessage(var));
				};
				id2valueRead = GetRecipeOnlineValues(
					_gdApplication,
					_dictId2OnlineVar,
					null, // optInvalidExpressionDelegate,
					onlineVarRefProblem,
					mentionedErrorIds
					);
				System.Diagnostics.Debug.Assert(id2valueRead != null);

				if (optEditor != null)
				{
					optEditor.AssignRecipeValues(recipe.Id, id2valueRead);
				}
				else
				{
					AssignRecipeValuesWithoutEditor(recipe, id2valueRead);
				}
			}
			finally
			{
				Suspend();
			}
		}

		/// <summary>
		/// Wraps any failure as RecipesOnlineException, keeping its message, so callers only have
		/// to catch that one type.
		/// </summary>
		void AssignRecipeValuesWithoutEditor(IRecipe2 recipe, Dictionary<int, string> dictVarId2Value)
		{
			try
			{
				RecipeDefinitionAccessHelper recipeDefAccess = new RecipeDefinitionAccessHelper(_nProjectHandle, _gdRecipeDefinition);
				recipeDefAccess.AssignRecipeValuesWithoutEditor(recipe, dictVarId2Value);
			}
			catch (Exception ex)
			{
				throw new RecipesOnlineException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Variables without a reference or with TypeClass.None are skipped. The optional delegate
		/// for them is null at every call here. A state that is not Ok goes to
		/// nongoodStateDelegate, and both callers' delegates throw. Conversion errors do not stop
		/// the loop: each id is logged once through mentionedErrorIds, and the last error is
		/// rethrown after all variables have been tried.
		/// </summary>
		Dictionary<int, string> GetRecipeOnlineValues(
			Guid appGuid,
			Dictionary<int, RecipeOnlineVariable> id2vars,
			OnlineVarRefProblemDelegate optInvalidExpressionDelegate,
			OnlineVarRefProblemDelegate nongoodStateDelegate,
			LHashSet<int> mentionedErrorIds
			)
		{
			System.Diagnostics.Debug.Assert(id2vars != null, "id2vars != null");
			System.Diagnostics.Debug.Assert(nongoodStateDelegate != null, "nongoodStateDelegate != null");

			Dictionary<int, string> allvalues = new Dictionary<int, string>();

			IConverterToIEC conv = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Decimal);

			Exception exception = null;

			foreach (KeyValuePair<int, RecipeOnlineVariable> kv in id2vars)
			{
				RecipeOnlineVariable var = kv.Value;
				if ((var.OnlineVarRef == null)
					||
					(var.RecipeVariable.Type == TypeClass.None))
				{
					if (optInvalidExpressionDelegate != null)
					{
						optInvalidExpressionDelegate(kv.Key, var);
					}
					continue;
				}

				if (var.OnlineVarRef.State != VarRefState.Ok)
				{
					nongoodStateDelegate(kv.Key, var);
					continue;
				}

				try
				{
					// Keyed by RecipeVariable.Id, which matches kv.Key because Fill builds the map
					// from the same id.
					allvalues.Add(var.RecipeVariable.Id, RetrieveSingleOnlineValue(appGuid, conv, var));
				}
				catch (Exception ex)
				{
					if (!mentionedErrorIds.Contains(kv.Key))
					{
						mentionedErrorIds.Add(kv.Key);

						string message = string.Format(Strings.ReadingValueFailed, var.RecipeVariable.VariableName, ex.Message);
						Common.AddRecipeVariableMessage(Severity.Error,
							_nProjectHandle,
							_gdRecipeDefinition,
							var.RecipeVariable,
							message);
					}

					exception = ex;
				}
			}

			if (exception != null)
			{
				throw exception;
			}

			return allvalues;
		}

		/// <summary>
		/// When the value arrives as a string but the recipe type is integral, the raw bytes are
		/// converted to the watch expression's base type with Intel byte order, so a number is
		/// stored instead of that text. Every failure on that path throws the same fixed message.
		/// All other values become IEC literal text through the converter.
		/// </summary>
		static string RetrieveSingleOnlineValue(Guid appGuid, IConverterToIEC conv, RecipeOnlineVariable var)
		{
			System.Diagnostics.Debug.Assert(conv != null, "conv != null");
			System.Diagnostics.Debug.Assert(var != null, "var != null");

			string stResultValue = string.Empty;
			if (var.OnlineVarRef.Value is string && LanguageModelUtilities.IsNumericIntegralType(var.RecipeVariable.Type))
			{
				IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference(appGuid, var.RecipeVariable.VariableName);
				if (varRef != null && !varRef.GetFlag(VarRefFlag.ErrorInExpression) && SystemInstances.LanguageModelMgr.CanConvertRaw(var.OnlineVarRef.RawValue, varRef.WatchExpression.Type.BaseType, appGuid, ByteOrder.Intel))
				{
					object arg = SystemInstances.LanguageModelMgr.ConvertRaw(var.OnlineVarRef.RawValue, varRef.WatchExpression.Type.BaseType, appGuid, ByteOrder.Intel);
					if (arg != null)
					{
						stResultValue = arg.ToString();
					}
					else
					{
						throw new RecipesOnlineException("Error reading enum value");
					}
				}
				else
				{
					throw new RecipesOnlineException("Error reading enum value");
				}
			}
			else
			{
				stResultValue = conv.GetLiteralText(var.OnlineVarRef.Value, var.RecipeVariable.Type);
			}

			return stResultValue;
		}

		/// <summary>
		/// Can be called more than once; only the first call disposes the online variables and sets
		/// the flag.
		/// </summary>
		public void Dispose()
		{
			if (!_bDisposed)
			{
				foreach (RecipeOnlineVariable var in _dictId2OnlineVar.Values)
				{
					var.Dispose();
				}
				_dictId2OnlineVar.Clear();

				_bDisposed = true;
			}
		}

		#endregion

		/// <summary>
		/// Builds the text that is appended to read errors. A null state message becomes "???".
		/// </summary>
		static string GetVariableOnlineErrorMessage(RecipeOnlineVariable var)
		{
			System.Diagnostics.Debug.Assert(var != null, "var != null");
			System.Diagnostics.Debug.Assert(var.OnlineVarRef != null, "var.OnlineVarRef != null");

			string stOnlineState = var.OnlineVarRef.GetStateMessage();
			if (stOnlineState == null)
			{
				stOnlineState = "???";
			}

			return string.Format(Strings.VariableNotMonitoredCorrectly_Error, var.RecipeVariable.VariableName, stOnlineState);
		}

		/// <summary>
		/// Called at the start of every public operation and of Suspend and Resume.
		/// </summary>
		void CheckDisposedState()
		{
			if (_bDisposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
		}

		/// <summary>
		/// Internal signal that a subset must be split further. SyncReadMinMaxVariables and
		/// DoReadInMultipleCyclesByReducingRecursively catch it.
		/// </summary>
		class RecipesMonitoringProblemException : Exception
		{
			public RecipesMonitoringProblemException()
			{ }
		}

		/// <summary>
		/// Variables without a reference are ignored; all others must be in state Ok.
		/// </summary>
		void IsVariableGood(RecipeOnlineVariable var, out bool bGood, out bool bIgnore)
		{
			System.Diagnostics.Debug.Assert(var != null);

			if (var.OnlineVarRef == null)
			{
				bIgnore = true;
				bGood = false;
				return;
			}

			bIgnore = false;
			bGood = (var.OnlineVarRef.State == VarRefState.Ok);
		}

		/// <summary>
		/// Counts a variable as good only when each of its configured bounds is Good. Variables
		/// without a reference or without bounds are ignored.
		/// </summary>
		void AreMinMaxVariablesGood(RecipeOnlineVariable var, out bool bGood, out bool bIgnore)
		{
			System.Diagnostics.Debug.Assert(var != null);

			// NOTE: PERSONALIZATION -> direct modification of OnlineVarRef not allowed -> so we won't
			// get notified if an invalid boundary variable has been specified,
			// -> this is the reason why variables are ignored if OnlineVarRef == null  !!!

			if (var.OnlineVarRef == null)
			{
				bIgnore = true;
				bGood = true;
				return;
			}

			if (var.MinMaxVariables.MaxOnlineVar.Configured
				|| var.MinMaxVariables.MinOnlineVar.Configured)
			{
				bIgnore = false;
				bGood = true;
				if (var.MinMaxVariables.MaxOnlineVar.Configured)
				{
					bGood = bGood && (var.MinMaxVariables.MaxOnlineVar.State == VarRefState.Good);
				}
				if (var.MinMaxVariables.MinOnlineVar.Configured)
				{
					bGood = bGood && (var.MinMaxVariables.MinOnlineVar.State == VarRefState.Good);
				}
			}
			else
			{ // no min/max vars
				bIgnore = true;
				bGood = true;
			}
		}

		delegate void IsGoodVariableDelegate(RecipeOnlineVariable var, out bool bGood, out bool bIgnore);
		/// <summary>
		/// Polls about every 50 ms until no variable is both not ignored and not good, or until the
		/// timeout. A timeout returns silently, and callers find the bad states afterwards. A
		/// timeout of 1000 gives roughly 20 rounds, and a timeout of 0 or less returns at once.
		/// allVarsIgnored really means that no variable blocked the wait.
		/// </summary>
		void WaitUntilGood(int iTimeoutMilliSeconds, IsGoodVariableDelegate callback)
		{
			System.Diagnostics.Debug.Assert(callback != null);

			DateTime startTime = DateTime.UtcNow;
			while ((DateTime.UtcNow - startTime) < new TimeSpan(0, 0, 0, 0, iTimeoutMilliSeconds))
			{
				bool allVarsIgnored = true;
				foreach (RecipeOnlineVariable var in _dictId2OnlineVar.Values)
				{
					// NOTE: PERSONALIZATION -> direct modification of OnlineVarRef not allowed -> so we won't
					// get notified if an invalid recipe variable has been specified,
					// -> this is the reason why variables are ignored if OnlineVarRef == null  !!!

					bool bGood;
					bool bIgnore;
					callback(var, out bGood, out bIgnore);
					if (!bIgnore && !bGood)
					{
						allVarsIgnored = false;
						break;
					}
				}
				if (allVarsIgnored)
				{
					return;
				}

				ActiveWait(50);
			}
		}

		/// <summary>
		/// Spins while processing the Windows Forms message queue, so the UI thread keeps handling
		/// messages during the wait.
		/// </summary>
		void ActiveWait(int iMilliSeconds)
		{
			DateTime t = DateTime.UtcNow;
			while ((DateTime.UtcNow - t) < new TimeSpan(0, 0, 0, 0, iMilliSeconds))
			{
				System.Windows.Forms.Application.DoEvents();
			}
		}

		delegate void OnlineVarRefProblemDelegate(int id, RecipeOnlineVariable var);
		
		/// <summary>
		/// Used to create, through ComponentManager, the message category for the boundary warning.
		/// </summary>
		public static readonly Guid RecipeMessageCategory = new Guid("{0FC9339B-5796-42DD-A6D5-DD19B1D88A20}");

		internal Guid ApplicationGuid
		{
			get { return _gdApplication; }
		}

		#region Sync variable access

		/// <summary>
		/// One entry per recipe variable, including those without bounds. Unconfigured bounds are
		/// skipped when checking and storing.
		/// </summary>
		List<MinMaxOnlineVariables> GetAllMinMaxVariables()
		{
			List<MinMaxOnlineVariables> rv = new List<MinMaxOnlineVariables>();
			foreach (RecipeOnlineVariable var in _dictId2OnlineVar.Values)
			{
				rv.Add(var.MinMaxVariables);
			}
			return rv;
		}

		/// <summary>
		/// Raises the split signal if any configured bound in the subset is not Good.
		/// </summary>
		void CheckMinMaxGood(List<MinMaxOnlineVariables> vars)
		{
			foreach (MinMaxOnlineVariables var in vars)
			{
				// already resumed (in SyncDoReadMinMaxVariables)
				if (var.MinOnlineVar.Configured)
				{
					if (var.MinOnlineVar.State != VarRefState.Good)
					{
						throw new RecipesMonitoringProblemException();
					}
				}

				// already resumed (in SyncDoReadMinMaxVariables)
				if (var.MaxOnlineVar.Configured)
				{
					if (var.MaxOnlineVar.State != VarRefState.Good)
					{
						throw new RecipesMonitoringProblemException();
					}
				}
			}
		}

		/// <summary>
		/// Stores nothing unless every configured bound in the subset is Good, because
		/// CheckMinMaxGood throws before the store loop. A failed subset therefore adds no entries
		/// and a retry cannot hit a duplicate key.
		/// </summary>
		void SyncDoReadMinMaxVariables(List<MinMaxOnlineVariables> vars, Dictionary<MinMaxOnlineVariable, object> results)
		{
			if (vars.Count == 0)
			{
				return;
			}

			#region Finally handling
			try
			{
				foreach (MinMaxOnlineVariables var in vars)
				{
					var.ResumeMonitoring();
				}
				#endregion

				WaitUntilMinMaxGood(POLLING_VARIABLEVALUES_TIMEOUT);
				CheckMinMaxGood(vars);

				#region Store to results
				foreach (MinMaxOnlineVariables var in vars)
				{
					if (var.MinOnlineVar.Configured)
					{
						results.Add(var.MinOnlineVar, var.MinOnlineVar.Value);
					}
					if (var.MaxOnlineVar.Configured)
					{
						results.Add(var.MaxOnlineVar, var.MaxOnlineVar.Value);
					}
				}
				#endregion

				#region Finally handling
			}
			finally
			{
				foreach (MinMaxOnlineVariables var in vars)
				{
					var.SuspendMonitoring();
				}
			}
			#endregion
		}

		/// <summary>
		/// Splits on the signal. A single entry that still fails is dropped without error, so only
		/// its configured bounds are missing from results, and GetMinMaxValue later throws for them
		/// when clamping.
		/// </summary>
		void SyncReadMinMaxVariables(List<MinMaxOnlineVariables> vars, Dictionary<MinMaxOnlineVariable, object> results)
		{
			try
			{
				SyncDoReadMinMaxVariables(vars, results);
			}
			catch (RecipesMonitoringProblemException)
			{
				if (vars.Count == 1)
				{
					return;
				}

				List<MinMaxOnlineVariables> half1;
				List<MinMaxOnlineVariables> half2;
				SplitListIntoHalfs(vars, out half1, out half2);

				SyncReadMinMaxVariables(half1, results);
				SyncReadMinMaxVariables(half2, results);
			}
		}

		/// <summary>
		/// A fresh result table for every write, so earlier boundary values are never reused.
		/// </summary>
		internal Dictionary<MinMaxOnlineVariable, object> SyncReadAllMinMaxVariables()
		{
			Dictionary<MinMaxOnlineVariable, object> minmaxResults = new Dictionary<MinMaxOnlineVariable, object>();
			SyncReadMinMaxVariables(GetAllMinMaxVariables(), minmaxResults);
			return minmaxResults;
		}

		#endregion

		/// <summary>
		/// Picks one comparison kind per type class, then compares boxed values after converting
		/// them to bool, Int64, UInt64, double or string. Signed is tested before plain integer, so
		/// signed types use Int64. Convert.ToUInt64 throws on negative input, so a min of -5 on an
		/// unsigned variable ends up as an invalid-value error.
		/// </summary>
		class TypeSafeComparer
		{
			enum ComparisonType
			{
				Boolean,
				String,
				SignedInteger,
				UnsignedInteger,
				Real,
			}

			/// <summary>
			/// Fetched lazily on the first construction and shared by all instances.
			/// </summary>
			static ITypeInfo s_TypeInfo;
			ComparisonType _comparisonType;

			public TypeSafeComparer(TypeClass tc)
			{
				{ // cache
					if (s_TypeInfo == null)
					{
						ILanguageModelManager3 lmm = (ILanguageModelManager3)SystemInstances.LanguageModelMgr;
						s_TypeInfo = lmm.TypeInfo;
						System.Diagnostics.Debug.Assert(s_TypeInfo != null);
					}
				}
				if (s_TypeInfo.IsBoolean(tc))
				{
					_comparisonType = ComparisonType.Boolean;
				}
				else if (s_TypeInfo.IsReal(tc))
				{
					_comparisonType = ComparisonType.Real;
				}
				else if (s_TypeInfo.IsString(tc))
				{
					_comparisonType = ComparisonType.String;
				}
				else if (s_TypeInfo.IsSigned(tc))
				{
					_comparisonType = ComparisonType.SignedInteger;
				}
				else if (s_TypeInfo.IsInteger(tc))
				{
					_comparisonType = ComparisonType.UnsignedInteger;
				}
				else
				{
					throw new RecipesOnlineException("Unexpected type");
				}
			}

			public object Min(object value1, object value2)
			{
				System.Diagnostics.Debug.Assert(value1 != null);
				System.Diagnostics.Debug.Assert(value2 != null);

				switch (_comparisonType)
				{
					// With false ordered below true, the minimum is an AND.
					case ComparisonType.Boolean:
						{
							bool b1 = (bool)value1;
							bool b2 = (bool)value2;
							return b1 && b2;
						}
					case ComparisonType.SignedInteger:
						{
							Int64 i1 = Convert.ToInt64(value1);
							Int64 i2 = Convert.ToInt64(value2);
							return Math.Min(i1, i2);
						}
					case ComparisonType.UnsignedInteger:
						{
							UInt64 i1 = Convert.ToUInt64(value1);
							UInt64 i2 = Convert.ToUInt64(value2);
							return Math.Min(i1, i2);
						}
					case ComparisonType.Real:
						{
							double d1 = Convert.ToDouble(value1);
							double d2 = Convert.ToDouble(value2);
							return Math.Min(d1, d2);
						}
					// string.Compare uses the current culture's ordering.
					case ComparisonType.String:
						{
							string s1 = value1.ToString();
							string s2 = value2.ToString();
							if (string.Compare(s1, s2) < 0)
							{
								return s1;
							}
							return s2;
						}
					default:
						{
							throw new RecipesOnlineException("Unexpected type");
						}
				}
			}

			public object Max(object value1, object value2)
			{
				System.Diagnostics.Debug.Assert(value1 != null);
				System.Diagnostics.Debug.Assert(value2 != null);

				switch (_comparisonType)
				{
					// The maximum of two booleans is an OR.
					case ComparisonType.Boolean:
						{
							bool b1 = (bool)value1;
							bool b2 = (bool)value2;
							return b1 || b2;
						}
					case ComparisonType.SignedInteger:
						{
							Int64 i1 = Convert.ToInt64(value1);
							Int64 i2 = Convert.ToInt64(value2);
							return Math.Max(i1, i2);
						}
					case ComparisonType.UnsignedInteger:
						{
							UInt64 i1 = Convert.ToUInt64(value1);
							UInt64 i2 = Convert.ToUInt64(value2);
							return Math.Max(i1, i2);
						}
					case ComparisonType.Real:
						{
							double d1 = Convert.ToDouble(value1);
							double d2 = Convert.ToDouble(value2);
							return Math.Max(d1, d2);
						}
					case ComparisonType.String:
						{
							string s1 = value1.ToString();
							string s2 = value2.ToString();
							if (string.Compare(s1, s2) < 0)
							{
								return s2;
							}
							return s1;
						}
					default:
						{
							throw new RecipesOnlineException("Unexpected type");
						}
				}
			}

			public bool GE(object value1, object value2)
			{
				System.Diagnostics.Debug.Assert(value1 != null);
				System.Diagnostics.Debug.Assert(value2 != null);

				switch (_comparisonType)
				{
					// The result is false only when value1 is false and value2 is true.
					case ComparisonType.Boolean:
						{
							bool b1 = (bool)value1;
							bool b2 = (bool)value2;
							return b1 || !b2;
						}
					case ComparisonType.SignedInteger:
						{
							Int64 i1 = Convert.ToInt64(value1);
							Int64 i2 = Convert.ToInt64(value2);
							return i1 >= i2;
						}
					case ComparisonType.UnsignedInteger:
						{
							UInt64 i1 = Convert.ToUInt64(value1);
							UInt64 i2 = Convert.ToUInt64(value2);
							return i1 >= i2;
						}
					case ComparisonType.Real:
						{
							double d1 = Convert.ToDouble(value1);
							double d2 = Convert.ToDouble(value2);
							return d1 >= d2;
						}
					case ComparisonType.String:
						{
							string s1 = value1.ToString();
							string s2 = value2.ToString();
							if (string.Compare(s1, s2) < 0)
							{
								return false;
							}
							return true;
						}
					default:
						{
							throw new RecipesOnlineException("Unexpected type");
						}
				}
			}
		}
	}
}
