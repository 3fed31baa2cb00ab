// Part of the stand-in for the platform: the recipe manager and recipe definition objects (implemented by part 106).
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.RecipeManObject
{
    public interface IRecipeManObject : IObject
    {
    }

    public interface IRecipeManObject2 : IRecipeManObject
    {
        /// <summary>How the recipes are stored in files.</summary>
        IRecipeManagerStorageSettings StorageSettings { get; }
    }

    public interface IRecipeManObject3 : IRecipeManObject2
    {
        /// <summary>Whether the recipes are kept in the controller.</summary>
        bool RecipesInPlc { get; set; }
    }

    /// <summary>The format of recipe files.</summary>
    public enum RecipeManagerStorageType : uint
    {
        TextualFile,
        Binary
    }

    public interface IRecipeManagerStorageSettings
    {
        RecipeManagerStorageType StorageType { get; set; }
        string FileExtension { get; set; }
        string FilePath { get; set; }
        string TokenSeparator { get; set; }
        /// <summary>The columns of a textual file, separated by commas.</summary>
        string ColumnList { get; set; }
    }

    public interface IRecipeManagerStorageSettings2 : IRecipeManagerStorageSettings
    {
        bool AutoSaveRecipes { get; set; }
    }

    public interface IRecipeValue
    {
        TypeClass Type { get; set; }
        string Value { get; set; }
    }

    public interface IRecipe
    {
        string Name { get; set; }

        /// <summary>One value a variable of the definition, in the variables' order.</summary>
        IRecipeValue[] RecipeValues { get; }
    }

    public interface IRecipe2 : IRecipe
    {
        int Id { get; }
    }

    public interface IRecipeList : ICollection
    {
        IRecipe this[int iIndex] { get; }
        void Remove(IRecipe recipe);
        void Add(IRecipe recipe);
        int IndexOf(IRecipe recipe);
    }

    public interface IRecipeList2 : IRecipeList
    {
        void SetRecipeId(IRecipe recipe, int id);
        IRecipe2 GetRecipeById(int id);
        void Remove(int id);
        IRecipe2 InsertRecipeAt(IRecipe2 recipe, int iInsertIndex);
    }

    public interface IRecipeVariableBoundaries
    {
        string UpperBound { get; set; }
        string LowerBound { get; set; }
        TypeClass Type { get; set; }
    }

    public interface IRecipeVariable
    {
        string VariableName { get; set; }
        string Comment { get; set; }
        string Name { get; set; }
        TypeClass Type { get; }
        string TypeAsString { get; }
        IRecipeVariableBoundaries Boundaries { get; set; }
        IRecipeVariableBoundaries CreateBoundaries();
    }

    public interface IRecipeVariable2 : IRecipeVariable
    {
    }

    public interface IRecipeVariable3 : IRecipeVariable2
    {
        int Id { get; }
        Guid DefinitionObjectGuid { get; set; }
    }

    public class VariableAddedEventArgs : EventArgs
    {
        public VariableAddedEventArgs(IRecipeVariableList list, IRecipeVariable addedVar)
        {
            List = list;
            AddedVar = addedVar;
        }

        public IRecipeVariableList List { get; private set; }
        public IRecipeVariable AddedVar { get; private set; }
    }

    public class VariableInsertedEventArgs : EventArgs
    {
        public VariableInsertedEventArgs(IRecipeVariableList list, IRecipeVariable insertedVariable, int nInsertionIndex)
        {
            List = list;
            InsertedVariable = insertedVariable;
            InsertionIndex = nInsertionIndex;
        }

        public IRecipeVariableList List { get; private set; }
        public IRecipeVariable InsertedVariable { get; private set; }
        public int InsertionIndex { get; private set; }
    }

    public class VariableRemovedEventArgs : EventArgs
    {
        public VariableRemovedEventArgs(IRecipeVariableList list, IRecipeVariable removedVar, int nRemovedVarIndex)
        {
            List = list;
            RemovedVar = removedVar;
            RemovedVarIndex = nRemovedVarIndex;
        }

        public IRecipeVariableList List { get; private set; }
        public IRecipeVariable RemovedVar { get; private set; }
        public int RemovedVarIndex { get; private set; }
    }

    public delegate void VariableAddedEventHandler(object sender, VariableAddedEventArgs args);
    public delegate void VariableInsertedEventHandler(object sender, VariableInsertedEventArgs args);
    public delegate void VariableRemovedEventHandler(object sender, VariableRemovedEventArgs args);

    public interface IRecipeVariableList : ICollection
    {
        IRecipeVariable this[int iIndex] { get; }
        void Remove(IRecipeVariable var);
        int IndexOf(IRecipeVariable var);
        void Add(IRecipeVariable var);
        event VariableAddedEventHandler VariableAdded;
        event VariableInsertedEventHandler VariableInserted;
        event VariableRemovedEventHandler VariableRemoved;
    }

    public interface IRecipeVariableList2 : IRecipeVariableList
    {
        void SetVariableId(IRecipeVariable variable, int id);
        IRecipeVariable3 InsertVariableAt(IRecipeVariable var, int iInsertIndex);
        void Remove(int id);
        IRecipeVariable3 GetVariableById(int id);
    }

    public interface IRecipeDefinitionObject : IObject
    {
        IRecipeList Recipes { get; }

        IRecipeVariableList Variables { get; }

        ISourcePositionHelper SourcePositionHelper { get; }
    }

    /// <summary>What a position in a recipe definition's text stands for (the editor's positions).</summary>
    public enum VariablePositionInfo
    {
        Name,
        VariableName,
        DisplayName,
        Type,
        VariableType,
        MinValue,
        MaxValue,
        LowerLimit,
        UpperLimit
    }

    public interface ISourcePositionInfo
    {
        VariablePositionInfo VariableDetails { get; set; }
        int RecipeValueNumber { get; set; }
        IRecipeVariable Variable { get; set; }
        bool RecipeName { get; set; }
        IRecipe Recipe { get; set; }
    }

    /// <summary>Converts between the positions of a recipe definition and what they stand for.</summary>
    public interface ISourcePositionHelper
    {
        ISourcePositionInfo GetPositionInfo(long lPosition);
        long GetSourcePosition(ISourcePositionInfo info);
        ISourcePositionInfo CreateNewPositionInfo();
    }

    public interface IRecipeDefinitionObject2 : IRecipeDefinitionObject
    {

        IRecipe CreateRecipe(string stName);

        IRecipeVariable CreateVariable();

        IRecipeDefinitionOnlineAccess CreateOnlineAccess();

        IRecipeDefinitionFileAccess CreateFileAccess();
    }

    /// <summary>The editor of a recipe definition (no part holds it): it takes the values read into a recipe.</summary>
    public interface IRecipeDefinitionEditor
    {
        /// <summary>The values by variable id.</summary>
        void AssignRecipeValues(int nRecipeId, Dictionary<int, string> values);
    }

    /// <summary>Asked while a recipe is loaded from a file whose entries don't fit the definition.</summary>
    public interface IRecipeLoadingCallback
    {
        bool ContinueWhenVariablesMissing(IRecipeDefinitionObject recipeDefinition, IRecipe2 recipe, IEnumerable<IRecipeVariable3> missingVars);

        bool ContinueWhenUnknownEntries(IRecipeDefinitionObject recipeDefinition, IRecipe2 recipe, IEnumerable<string> unknownEntries);
    }

    /// <summary>Loads and saves the recipes of a definition in files.</summary>
    public interface IRecipeDefinitionFileAccess
    {
        /// <summary>The file that the user picks, or null.</summary>
        string AskForRecipeFile(bool bOpen, string stTitle, Guid gdStatePersistency);

        void LoadRecipe(string stRecipeName, string stRecipeFilePath, IRecipeDefinitionEditor optEditor, IRecipeLoadingCallback optCallback);

        void SaveRecipe(string stRecipeName, string stRecipeFilePath, int iTimeoutMs);
    }

    /// <summary>A variable of a recipe monitored on the controller.</summary>
    public interface IRecipeOnlineVariable : IDisposable
    {
        IOnlineVarRef OnlineVarRef { get; }
        IRecipeVariable3 RecipeVariable { get; }
        void SuspendMonitoring();
    }

    /// <summary>Reads and writes the recipes of a definition on the controller.</summary>
    public interface IRecipeDefinitionOnlineAccess : IDisposable
    {
        void ReadToRecipe(string stRecipe, int nTimeout, IRecipeDefinitionEditor optEditor);

        void WriteRecipe(string stRecipe, int nTimeout, bool bWait);

        IRecipeOnlineVariable GetOnlineVariable(int id);
    }
}
