/*
 * Moves recipe values between a recipe definition and files on disk. The constructor caches the
 * storage settings of the parent recipe manager, and these settings choose a binary or textual
 * reader or writer for each load and save. LoadRecipe reads entries from the file and maps them to
 * variable IDs either by position or by variable name and name, then assigns them through an
 * editor or directly. SaveRecipe writes every variable into memory first and creates the file only
 * after all values were written. AskForRecipeFile shows an open or save dialog filtered to the
 * configured extension.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Collections;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.RecipeManObject
{
	public class RecipeDefinitionFileAccess : IRecipeDefinitionFileAccess
	{
		
		public RecipeDefinitionFileAccess(IRecipeDefinitionObject recipeDefinition)
		{
			System.Diagnostics.Debug.Assert(recipeDefinition != null);
			_recipeDefinition = recipeDefinition;
			// The settings are read once here, and every later reader, writer and dialog of this
			// instance uses this reference.
			FillStorageSettings(recipeDefinition.MetaObject);
		}

		private void FillStorageSettings(IMetaObject metaObject)
		{
			// The recipe definition's parent object must be a recipe manager implementing
			// IRecipeManObject2, otherwise the cast throws and construction fails.
			IMetaObject metaRecipeManObj = SystemInstances.ObjectMgr.GetObjectToRead(metaObject.ProjectHandle, metaObject.ParentObjectGuid);
			IRecipeManObject2 recipeMan = (IRecipeManObject2)metaRecipeManObj.Object;
			_storageSettings = recipeMan.StorageSettings;
		}
		
		private IRecipeManagerStorageSettings _storageSettings;
		private IRecipeDefinitionObject _recipeDefinition;

		String Extension
		{
			get
			{
				// A new helper is built on each access, so the extension always reflects the
				// current contents of the cached settings object.
				StorageSettingsHelper storageHelper = new StorageSettingsHelper(_storageSettings);
				return storageHelper.FileExtension;
			}
		}
		
		private IRecipeStreamWriter CreateWriter()
		{
			Guid appGuid = Common.GetApplicationGuid(_recipeDefinition.MetaObject.ProjectHandle, _recipeDefinition.MetaObject.ObjectGuid);
			// Only the binary writer takes the application GUID; every other storage type falls
			// through to the textual writer, which gets the settings and the definition instead.
			if (_storageSettings.StorageType == RecipeManagerStorageType.Binary)
			{
				return new BinaryRecipeStreamWriter(appGuid);
			}
			else
			{
				return new TextualRecipeStreamWriter(_storageSettings, _recipeDefinition, appGuid);
			}
		}
		
		private IRecipeStreamReader CreateReader()
		{
			// Every storage type other than Binary is read as text.
			if (_storageSettings.StorageType == RecipeManagerStorageType.Binary)
			{
				return new BinaryRecipeStreamReader(Common.GetApplicationGuid(_recipeDefinition.MetaObject.ProjectHandle, _recipeDefinition.MetaObject.ObjectGuid));
			}
			else
			{
				return new TextualRecipeStreamReader(_storageSettings);
			}
		}


		public string AskForRecipeFile(bool bOpen, String stTitle, Guid gdStatePersistency)
		{
			System.Diagnostics.Debug.Assert(_storageSettings != null);

			FileDialog fileDialog;
            if (bOpen)
				fileDialog = new OpenFileDialog();
			else
				fileDialog = new SaveFileDialog();

			fileDialog.DefaultExt = Extension;

			// The configured extension is formatted into the recipe-files filter, and the
			// all-files filter is appended as a second choice.
			String stFilter = String.Format(Strings.RecipeFiles_Filter, Extension);
			stFilter += "|" + Strings.AllFiles_Filter;
			fileDialog.Filter = stFilter;
			fileDialog.Title = stTitle;

			// Dialog state is restored under the given GUID and stored again only after OK, so a
			// canceled dialog leaves the saved state unchanged.
			FileDialogHelper.RestoreState(fileDialog, gdStatePersistency);
			// Returns null when the user cancels, so callers must check the result before loading
			// or saving.
			if (fileDialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
			{
				FileDialogHelper.StoreState(fileDialog, gdStatePersistency);
				return fileDialog.FileName;
			}
			else
				return null;
		}

		public void LoadRecipe(string stRecipeName, String stRecipeFilePath, IRecipeDefinitionEditor optEditor, IRecipeLoadingCallback optCallback)
		{
			RecipeDefinitionAccessHelper recipeDefAccessor;
			IRecipe2 recipe;
			// Throws before any file is opened if either argument is null or the recipe name is
			// not found in this definition.
			CheckArguments(stRecipeName, stRecipeFilePath, out recipeDefAccessor, out recipe);
			
			System.Diagnostics.Debug.Assert(recipeDefAccessor != null);
			System.Diagnostics.Debug.Assert(recipe != null);

			// ensure that we have a callback
			if (optCallback == null)
			{
				// Without a caller callback, the message-service callback decides whether loading
				// goes on when variables are missing or entries are unknown.
				optCallback = new MessageServiceLoadCallback();
			}

			try
			{
				
				// Opens read-only; a missing or locked file raises an IOException that is reported
				// below with the recipe name and path.
				using (FileStream fs = new FileStream(stRecipeFilePath, FileMode.Open, FileAccess.Read))
				{
					IRecipeStreamReader reader = CreateReader();
					reader.Initialize(fs);
					ICollection<RecipeLoadedEntry> entries = reader.ReadEntries();

					Dictionary<int, string> dictVarId2Value;
					// Ordered readers map entries to variables by position, so the counts must
					// match exactly; for example 5 entries against 6 variables aborts before any
					// value is assigned.
					if (reader.OrderIsRelevant)
					{
						if (entries.Count != _recipeDefinition.Variables.Count)
						{ // has to have the same number of entries, otherwise abort
							throw new RecipesFileException(String.Format(Strings.InvalidRecipesFile_EntryNumberDifferent_Error, entries.Count, _recipeDefinition.Variables.Count));
						}
						dictVarId2Value = GetRecipeValuesOrdered(entries);
					}
					else
					{ 
						// find recipe values by name
						dictVarId2Value = GetRecipeValuesUnordered(entries, recipe, optCallback);
					}

					if (optEditor != null)
					{
						optEditor.AssignRecipeValues(recipe.Id, dictVarId2Value);
					}
					else
					{
						AssignRecipeValuesWithoutEditor(recipe, dictVarId2Value);
					}

				}
			}
			catch (IOException ioe)
			{
				String stMessage = String.Format(Strings.LoadingRecipeFailed_Error, stRecipeName, stRecipeFilePath) + ioe.Message;
				throw new RecipesFileException(stMessage, ioe);
			}
			catch (Exception rfe)
			{
				// RecipesFileException and cancellation pass through unchanged so their own
				// message or cancel meaning survives; any other exception from reading or
				// assigning is wrapped as an invalid file format.
				if (rfe is RecipeOperationCanceledException || rfe is RecipesFileException)
					throw;
				throw new RecipesFileException(Strings.InvalidFileFormat_Error, rfe);
			}
		}

		/// <summary>
		/// Matches each definition variable to a loaded entry, first by variable name ignoring
		/// case, then by name with case. A matched entry must agree on name and comment when the
		/// file supplied them and must carry a non-empty value. Unmatched variables and unmatched
		/// entries are collected and offered to the callback, which can cancel the load. Example:
		/// an entry with variable name app.x matches the variable APP.X.
		/// </summary>
		private Dictionary<int,String> GetRecipeValuesUnordered(ICollection<RecipeLoadedEntry> entries, IRecipe2 recipe, IRecipeLoadingCallback callback)
		{
			System.Diagnostics.Debug.Assert(entries != null);
			System.Diagnostics.Debug.Assert(recipe != null);
			System.Diagnostics.Debug.Assert(callback != null);
			
			Dictionary<String, RecipeLoadedEntry> dictVarNameToEntry = new Dictionary<string, RecipeLoadedEntry>(StringComparer.OrdinalIgnoreCase);
			Dictionary<String, RecipeLoadedEntry> dictNameToEntry = new Dictionary<string, RecipeLoadedEntry>();
			Dictionary<RecipeLoadedEntry, bool> dictUsedEntries = new Dictionary<RecipeLoadedEntry, bool>();
			Dictionary<int, String> dictVarId2Value = new Dictionary<int, string>();

			foreach (RecipeLoadedEntry entry in entries)
			{
				// When two entries share a variable name or a name, the later one replaces the
				// earlier; the earlier can then only match through its other key, and otherwise it
				// ends up reported as unknown.
				if (!String.IsNullOrEmpty(entry.VariableName))
					dictVarNameToEntry[entry.VariableName] = entry;
				if (entry.NameAssigned && !String.IsNullOrEmpty(entry.Name))
					dictNameToEntry[entry.Name] = entry;
			}

			List<IRecipeVariable3> missingVariables = new List<IRecipeVariable3>();

			foreach (IRecipeVariable3 recipeVariable in this._recipeDefinition.Variables)
			{
				RecipeLoadedEntry entryForVar = null;

				// Find the entry in the loaded recipe belonging to this recipe variable.
				// Use the variable name or the name to find it.
				if (!String.IsNullOrEmpty(recipeVariable.VariableName))
					dictVarNameToEntry.TryGetValue(recipeVariable.VariableName, out entryForVar);
				
				// The name is consulted only when the variable-name lookup found nothing.
				if (entryForVar == null && !String.IsNullOrEmpty(recipeVariable.Name))
					dictNameToEntry.TryGetValue(recipeVariable.Name, out entryForVar);


				if (entryForVar != null)
				{// FOUND an entry: Maybe compare the names

					// Name and comment are checked only if the file set them; null and empty count
					// as equal, and any other difference, including case, aborts the load.
					if (entryForVar.NameAssigned && !StringsEqualTreatNullAndEmptyAsTheSame(entryForVar.Name, recipeVariable.Name))
					{
						throw new RecipesFileException(String.Format(Strings.LoadedNameDiffers, entryForVar.Name, recipeVariable.Name, recipeVariable.VariableName));
					}

					if (entryForVar.CommentAssigned && !StringsEqualTreatNullAndEmptyAsTheSame(entryForVar.Comment, recipeVariable.Comment))
					{
						throw new RecipesFileException(String.Format(Strings.LoadedCommentDiffers, entryForVar.Comment, recipeVariable.Comment, recipeVariable.VariableName));
					}

					// A matched entry with an empty value aborts the load; Value itself is never
					// null because its setter rejects null.
					if (String.IsNullOrEmpty(entryForVar.Value))
					{
						throw new RecipesFileException(String.Format(Strings.LoadedValueMissing, recipeVariable.VariableName));
					}

					// Entries are tracked by reference, since RecipeLoadedEntry does not override
					// equality.
					dictUsedEntries[entryForVar] = true;
					dictVarId2Value.Add(recipeVariable.Id, entryForVar.Value);
				}
				else
				{
					missingVariables.Add(recipeVariable);
				}
			}

			// find unused entries
			List<String> unknownEntries = new List<string>();
			foreach (RecipeLoadedEntry entry in entries)
			{
				Boolean bUsed;
				// An entry that matched no variable is reported by its variable name, or by its
				// name when it has no variable name.
				if (!dictUsedEntries.TryGetValue(entry, out bUsed) || (!bUsed))
				{ // not found or not used
					if (!String.IsNullOrEmpty(entry.VariableName))
						unknownEntries.Add(entry.VariableName);
					else
						unknownEntries.Add(entry.Name);
				}
			}
			
			// Missing variables are offered to the callback before unknown entries; refusing
			// either throws RecipeOperationCanceledException, which LoadRecipe rethrows unchanged.
			if (missingVariables.Count > 0 && !callback.ContinueWhenVariablesMissing(this._recipeDefinition, recipe, missingVariables))
			{
				throw new RecipeOperationCanceledException();
			}
			if (unknownEntries.Count > 0 && !callback.ContinueWhenUnknownEntries(this._recipeDefinition, recipe, unknownEntries))
			{
				throw new RecipeOperationCanceledException();
			}

			return dictVarId2Value;

		}

		/// <summary>
		/// Returns true when both strings are null or empty, otherwise compares them ordinally and
		/// with case, so null equals empty but "A" differs from "a".
		/// </summary>
		private static bool StringsEqualTreatNullAndEmptyAsTheSame(String st1, String st2)
		{
			if (String.IsNullOrEmpty(st1) && String.IsNullOrEmpty(st2))
			{
				return true;
			}
			return st1 == st2;
		}

		private void AssignRecipeValuesWithoutEditor(IRecipe2 recipe, Dictionary<int, String> dictVarId2Value)
		{
			try
			{
				RecipeDefinitionAccessHelper recipeDefAccessor = new RecipeDefinitionAccessHelper(_recipeDefinition);
				recipeDefAccessor.AssignRecipeValuesWithoutEditor(recipe, dictVarId2Value);
				
			}
			catch (Exception e)
			{
				// Any failure during direct assignment becomes a RecipesFileException with the
				// same message, so LoadRecipe passes it on without wrapping it again.
				throw new RecipesFileException(e.Message, e);
			}
		}

		/// <summary>
		/// Pairs the i-th entry with the i-th definition variable and relies on LoadRecipe having
		/// checked that both counts are equal. Each entry's type must equal its variable's type;
		/// for example a mismatch on the third entry is reported with index 2.
		/// </summary>
		private Dictionary<int, string> GetRecipeValuesOrdered(ICollection<RecipeLoadedEntry> orderedEntries)
		{
			Dictionary<int, String> retVal = new Dictionary<int, string>();
			int iIndex = 0;
			foreach (RecipeLoadedEntry entry in orderedEntries)
			{
				// has to have the same type as the target variable
				IRecipeVariable3 recipeVariable = (IRecipeVariable3)this._recipeDefinition.Variables[iIndex];
				if (recipeVariable.Type != entry.TypeClass)
				{
					throw new RecipesFileException(String.Format(Strings.InvalidRecipesFile_TypeMissmatch_Error, iIndex, entry.TypeClass, recipeVariable.Type));
				}
				
				retVal.Add(recipeVariable.Id, entry.Value);

				iIndex++;
			}
			return retVal;
		}
		
		public void SaveRecipe(String stRecipeName, string stRecipeFilePath, int iTimeoutMs)
		{
			RecipeDefinitionAccessHelper recipeDefAccessor;
			IRecipe2 recipe;
			CheckArguments(stRecipeName, stRecipeFilePath, out recipeDefAccessor, out recipe);
			System.Diagnostics.Debug.Assert(recipeDefAccessor != null);
			System.Diagnostics.Debug.Assert(recipe != null);
			
			try{
				
				// Writing into memory first means a failing variable never creates or truncates
				// the target file.
				MemoryStream ms = new MemoryStream();
				IRecipeStreamWriter writer = CreateWriter();
				writer.Initalize(ms, iTimeoutMs);

				Exception valueException = null;
				// Every variable is attempted even after a failure, so each failing variable gets
				// its own error message; only the last exception is rethrown afterwards.
				for(int iIndex = 0; iIndex < (int)this._recipeDefinition.Variables.Count; iIndex++)
				{
					try
					{
						writer.WriteRecipeVariable(this._recipeDefinition.Variables[iIndex], recipe, iIndex);
					}
					catch (Exception e)
					{
						valueException = e;
						var message = string.Format(Strings.SavingValueFailed, this._recipeDefinition.Variables[iIndex].VariableName, e.Message);
						Common.AddRecipeVariableMessage(Severity.Error, this._recipeDefinition.MetaObject.ProjectHandle, this._recipeDefinition.MetaObject.ObjectGuid, this._recipeDefinition.Variables[iIndex], message);
					}
				}

				if (valueException != null)
					throw valueException;

				// Finish is reached only when all variables were written without error.
				writer.Finish();

				// Rebuilding the stream from its bytes gives a stream positioned at offset 0, so
				// CopyStream reads the whole content wherever writing left the position.
				ms = new MemoryStream(ms.ToArray());
				// FileMode.Create replaces any existing file with the new content.
				using (FileStream fs = new FileStream(stRecipeFilePath, FileMode.Create))
				{
					CopyStream(ms, fs);
				}
			}
			catch (IOException ioe)
			{
				// Only I/O errors are wrapped with the recipe name and path; value errors and all
				// other exceptions propagate as thrown.
				String stMessage = String.Format(Strings.SavingRecipeFailed_Error, stRecipeName, stRecipeFilePath) + ioe.Message;
				throw new RecipesFileException(stMessage, ioe);
			}
		}

		/// <summary>
		/// A single 4096-byte buffer that every copy reuses.
		/// </summary>
		private static byte[] s_Buffer = new byte[4096];
		internal static void CopyStream(Stream sourceStream, Stream destStream)
		{
			System.Diagnostics.Debug.Assert(sourceStream != null);
			System.Diagnostics.Debug.Assert(destStream != null);
			
			int iRead;
			// Copies until Read returns 0 at the end of the source, writing exactly the number of
			// bytes read in each round.
			while ((iRead = sourceStream.Read(s_Buffer, 0, s_Buffer.Length))>0)
			{
				destStream.Write(s_Buffer, 0, iRead);
			}
		}
				
		private void CheckArguments(String stRecipe, String stFilePath, out RecipeDefinitionAccessHelper recipeDefAccess, out IRecipe2 recipe)
		{
			if (stRecipe == null)
				throw new ArgumentNullException("stRecipe");
			if (stFilePath == null)
				throw new ArgumentNullException("stFilePath");

			recipeDefAccess = new RecipeDefinitionAccessHelper(_recipeDefinition);
			recipe = recipeDefAccess.FindRecipeByName(stRecipe);
			if (recipe == null)
				throw new RecipesFileException(String.Format(Strings.RecipeNotFound_Error, stRecipe));
		}
	}
	
}
