/*
 * Keeps recipes and their value lists in step with a shared variable list. A Recipe holds one
 * RecipeValue per variable, in the same order as the variables, and hands them out as a cached
 * array. A RecipeList owns the recipes and subscribes to a RecipeVariableList's added, inserted
 * and removed events. It replays each of those changes on every recipe, so value i keeps belonging
 * to variable i. New recipe ids come from the parent definition object's NextId, and SetRecipeId
 * refuses an id already held by another recipe in the same list.
 */
#region Imports

using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Controls;
using System.Diagnostics;
using PELTELOR.ElreVia.DeviceObject;
using System.Collections;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Xml.Serialization;

#endregion

namespace PELTELOR.ElreVia.RecipeManObject
{
	/// <summary>
	/// Represents a recipe
	/// </summary>
    [TypeGuid("{53080C72-C79F-4271-9865-791F591DCEF8}"), StorageVersion("3.3.0.0")]
    public class Recipe : GenericObject2, IRecipe2
	{
        #region fields

		[DefaultDuplication(DuplicationMethod.IDeepCloneable),
		DefaultSerialization("Name"), StorageVersion("3.3.0.0")]
		private string _stName;
		[DefaultDuplication(DuplicationMethod.IDeepCloneable),
		DefaultSerialization("Id"), StorageVersion("3.3.0.0")]
		private int _iId;
		/// <summary>
		/// One value per variable, at that variable's index. Entries are RecipeValue objects that
		/// CreateValue makes empty and that VariableAdded and VariableRemoved shift.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.IDeepCloneable),
		DefaultSerialization("Values"), StorageVersion("3.3.0.0")]
		private ArrayList _alValues = new ArrayList();

		/// <summary>
		/// Snapshot of _alValues handed out by RecipeValues. It carries no serialization or
		/// duplication attributes. Every method that changes _alValues sets it to null, so the next
		/// read rebuilds it.
		/// </summary>
		private IRecipeValue[] _cachedArray;
	    #endregion

        #region ctor
        /// <summary>
        /// Builds a recipe with one empty value per variable currently in variableList, in list
        /// order; the long id is narrowed to int.
        /// </summary>
        internal Recipe(string stName, IRecipeVariableList variableList,long lId)
        {
            _stName = stName;
            _iId = (int)lId;
            CreateRecipeValues(variableList);
        }
        public Recipe()
        {
        }
        #endregion

        #region privateImpl
        /// <summary>
        /// Appends rather than replaces, so it expects _alValues to be empty, as it is right after
        /// construction. A null variableList is caught only by the debug assertion.
        /// </summary>
        private void CreateRecipeValues(IRecipeVariableList variableList)
        {
            Debug.Assert(variableList != null);
            _cachedArray = null;
            foreach (IRecipeVariable var in variableList)
            {
                _alValues.Add(CreateValue(var));
            }
        }
        /// <summary>
        /// Drops the value at the removed variable's index. Later values shift down by one,
        /// matching the shifted variable indexes. An index outside the list throws from
        /// ArrayList.RemoveAt.
        /// </summary>
        internal void VariableRemoved(int iIndex)
        {
            _cachedArray = null;
            _alValues.RemoveAt(iIndex);
        }
        /// <summary>
        /// Inserts an empty value at the variable's position; iInsertionIndex may equal the current
        /// count to append, as OnVariableAdded does.
        /// </summary>
        internal void VariableAdded(int iInsertionIndex, IRecipeVariable variable)
        {
            _cachedArray = null;
            _alValues.Insert(iInsertionIndex, CreateValue(variable));
        }
        private RecipeValue CreateValue(IRecipeVariable var)
        {
            // New values start as an empty string with the variable's current type class, so Value
            // is never null from the start.
            return new RecipeValue() {Type=var.Type,Value=string.Empty};
        }
        #endregion

        #region internalImpl
        public int Id
        {
            get { return _iId; }
            // Only this assembly can change the id; RecipeList.SetRecipeId and InsertRecipeAt are
            // the paths that assign it.
            internal set { _iId = value; }
        }
        #endregion

        #region IRecipe
        public string Name
        {
            get { return _stName; }
            set
            {
                // Null names are rejected; empty names pass.
                if (value == null)
                    throw new ArgumentNullException("value");
                
                _stName = value;
            }
        }

        /// <summary>
        /// Returns the same array instance on every read until _alValues changes, so all callers
        /// share it. Writing into the array does not change _alValues.
        /// </summary>
        public IRecipeValue[] RecipeValues
        {
            get
            {
                // Example: with three values and no cache, a new three-element array is filled in
                // order; a second read returns that same array without copying.
                if (_cachedArray == null)
                {
                    _cachedArray = new IRecipeValue[_alValues.Count];
                    _alValues.CopyTo(_cachedArray);
                }

                return _cachedArray;
            }
        }
	    #endregion
	}

    [TypeGuid("{361612E3-B6F9-4397-98A8-756875B9E479}"), StorageVersion("3.3.0.0")]
    public class RecipeList : GenericObject2,IRecipeList2
    {
        #region fields
        /// <summary>
        /// Recipes in list order. The id lookups cast each element to Recipe, so everything added
        /// here is expected to be a Recipe.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.IDeepCloneable), DefaultSerialization("Recipes"), StorageVersion("3.3.0.0")]
        private ArrayList _alBase = new ArrayList();
        
        /// <summary>
        /// The list whose events this RecipeList currently listens to; only AttachToVariableList
        /// sets it.
        /// </summary>
        private RecipeVariableList _variableList;

        /// <summary>
        /// Source of fresh ids for InsertRecipeAt, which asserts that it is set.
        /// </summary>
        private RecipeDefinitionObject _parentObject;
        internal RecipeDefinitionObject ParentObject
        {
            get { return _parentObject; }
            set { _parentObject = value; }
        }
	    #endregion

        #region ctor
        public RecipeList()
        {
        }

	    #endregion

        #region internalImpl
        /// <summary>
        /// Moves the subscriptions to variableList. Handlers on a different, previously attached
        /// list are removed first, so changes there no longer reach these recipes. The three
        /// handlers are then added on the new list.
        /// </summary>
        internal void AttachToVariableList(RecipeVariableList variableList)
        {
            if (variableList == null)
                throw new ArgumentNullException("variableList");
            if (variableList != _variableList && _variableList!=null)
            {
                _variableList.VariableAdded -= new VariableAddedEventHandler(OnVariableAdded);
                _variableList.VariableInserted -= new VariableInsertedEventHandler(OnVariableInserted);
                _variableList.VariableRemoved -= new VariableRemovedEventHandler(OnVariableRemoved);
            }
            _variableList = variableList;
            variableList.VariableAdded += new VariableAddedEventHandler(OnVariableAdded);
            variableList.VariableInserted += new VariableInsertedEventHandler(OnVariableInserted);
            variableList.VariableRemoved += new VariableRemovedEventHandler(OnVariableRemoved);
        }
        #endregion

        #region privateImpl
        /// <summary>
        /// Removes the value at the removed variable's index from every recipe, so value order
        /// keeps matching variable order.
        /// </summary>
        private void OnVariableRemoved(object sender, VariableRemovedEventArgs args)
        {
            foreach (Recipe r in _alBase)
            {
                r.VariableRemoved(args.RemovedVarIndex);
            }
        }

        /// <summary>
        /// Inserts an empty value in every recipe, at the same index where the variable was
        /// inserted.
        /// </summary>
        private void OnVariableInserted(object sender, VariableInsertedEventArgs args)
        {
            foreach (Recipe r in _alBase)
            {
                r.VariableAdded(args.InsertionIndex,args.InsertedVariable);
            }
        }

        private  void OnVariableAdded(object sender, VariableAddedEventArgs args)
        {
            foreach (Recipe r in _alBase)
            {
                // Appends at the end: a recipe holding 4 values gets the new value at index 4, the
                // position Add gave the variable. Reading RecipeValues here rebuilds the cache
                // just before VariableAdded clears it again.
                r.VariableAdded(r.RecipeValues.Length, args.AddedVar);
            }
        }
        #endregion

        #region IRecipeList Members

        public IRecipe this[int iIndex]
        {
            get { return (IRecipe)_alBase[iIndex]; }
        }

        /// <summary>
        /// Unlike Remove(int), an unknown recipe is an error here, reported as
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Remove(IRecipe recipe)
        {
            int iIndex = _alBase.IndexOf(recipe);
            if (iIndex == -1)
                throw new ArgumentOutOfRangeException("recipe");
            _alBase.RemoveAt(iIndex);
        }

        /// <summary>
        /// No id is assigned and no duplicate or type check is made; InsertRecipeAt is the path
        /// that gives a new recipe an id.
        /// </summary>
        public void Add(IRecipe recipe)
        {
            _alBase.Add(recipe);
        }

        public int IndexOf(IRecipe recipe)
        {
            return _alBase.IndexOf(recipe);
        }

	    #endregion

        #region ICollection Members

        public bool IsSynchronized
        {
            get { return _alBase.IsSynchronized; }
        }

        public int Count
        {
            get { return _alBase.Count; }
        }

        public void CopyTo(Array array, int index)
        {
            _alBase.CopyTo(array,index);
        }

        public object SyncRoot
        {
            get { return _alBase.SyncRoot; }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return _alBase.GetEnumerator();
        }

        #endregion

        #region IRecipeList2 Members

        /// <summary>
        /// Checks run in this order: null, wrong class, id held by a different recipe, recipe not
        /// in this list; only then is the id written. Giving a recipe the id it already has passes,
        /// because the found index points at the recipe itself. Example: with recipes holding ids 1
        /// and 2, asking for id 2 on the first throws, while id 3 succeeds.
        /// </summary>
        public void SetRecipeId(IRecipe recipe, int id)
        {
            if (recipe == null)
                throw new ArgumentNullException("recipe");
            if (!(recipe is Recipe))
                throw new ArgumentException("recipe");
            int index = FindIndexById(id);
            if (index>=0 && _alBase[index]!=recipe)
                throw new InvalidOperationException("Cannot reuse a id");

            if (_alBase.IndexOf(recipe) < 0)
                throw new InvalidOperationException("Cannot modify the id of a recipe from another IRecipeList");

            ((Recipe)recipe).Id = id;
        }

        /// <summary>
        /// Returns null when no recipe has the id.
        /// </summary>
        public IRecipe2 GetRecipeById(int id)
        {
            int iIndex = FindIndexById(id);
            if (iIndex >= 0)
                return (IRecipe2)_alBase[iIndex];
            return null;
        }

        /// <summary>
        /// An unknown id is ignored without error.
        /// </summary>
        public void Remove(int id)
        {
            int iIndex = FindIndexById(id);
            if (iIndex>=0)
                _alBase.RemoveAt(iIndex);
        }

        /// <summary>
        /// Adds a copy, not the passed object. The clone gets the next id from the parent
        /// definition object and is placed at iInsertIndex, so callers must use the returned recipe
        /// from then on.
        /// </summary>
        public IRecipe2 InsertRecipeAt(IRecipe2 recipe, int iInsertIndex)
        {
            Debug.Assert(_parentObject != null);
            if (recipe == null)
                throw new ArgumentNullException("recipe");
            Recipe newRecipe = (Recipe)((Recipe)recipe).Clone();
            newRecipe.Id = (int)_parentObject.NextId();
            _alBase.Insert(iInsertIndex, newRecipe);
            return newRecipe;
        }

        /// <summary>
        /// Linear scan that returns the first match, or -1; unlike RecipeVariableList, there is no
        /// id cache here.
        /// </summary>
        private int FindIndexById(int id)
        {
            int nCount = Count;
            for (int i = 0; i < nCount; ++i)
            {
                if (((Recipe)_alBase[i]).Id == id)
                    return i;
            }
            return -1;
        }

        #endregion
    }
}
