/*
 * Models the variables a recipe stores and the ordered list that holds them. A RecipeVariable
 * keeps a variable name, and each time that name changes it looks up the type through the language
 * model. It stores the resulting type class and display string, and pushes a changed class to its
 * boundaries and to TypeChanged listeners. RecipeVariableList keeps the variables in order and
 * caches variable-to-index and id-to-index maps, which every change clears. After each change it
 * raises added, inserted or removed events, so subscribed RecipeList objects can shift recipe
 * values at the same indexes.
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
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using System.Collections;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.LibManObject;
using System.Xml.Serialization;
#endregion

namespace PELTELOR.ElreVia.RecipeManObject
{
	/// <summary>
	/// Represents a variable to store in a recipe
	/// </summary>
	[TypeGuid("{53EB36D9-3360-453B-901E-CA88BD8F0CBA}"), StorageVersion("3.3.0.0")]
	public class RecipeVariable : GenericObject2, IRecipeVariable3
	{
        #region fields
		/// <summary>
		/// Unique within one RecipeVariableList when set through SetVariableId or InsertVariableAt.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.IDeepCloneable), DefaultSerialization("Id"), StorageVersion("3.3.0.0")]
		private int _iId;
		[DefaultDuplication(DuplicationMethod.IDeepCloneable), DefaultSerialization("VarName")]
		[StorageVersion("3.3.0.0")]
		private string _stVarname = string.Empty;
		/// <summary>
		/// Starts as T_UNKNOWN; after construction only OnVariableChanged changes it.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.IDeepCloneable),
		DefaultSerialization("VarType"), StorageVersion("3.3.0.0")]
		private TypeClass _tcType = TypeClass.T_UNKNOWN;
		/// <summary>
		/// Display form of the resolved type, or the InvalidType text when the name does not
		/// resolve to a simple type.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.IDeepCloneable),
		DefaultSerialization("VarTypeAsString"), StorageVersion("3.3.0.0")]
		private string _stType = InvalidType;
		/// <summary>
		/// Null until a caller assigns one through Boundaries; CreateBoundaries does not set it.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.IDeepCloneable),
		DefaultSerialization("Boundaries"), StorageVersion("3.3.0.0")]
		private RecipeVariableBoundaries _boundaries;
		[DefaultDuplication(DuplicationMethod.IDeepCloneable), DefaultSerialization("Name"), StorageVersion("3.3.0.0")]
		private string _stName = string.Empty;
		[DefaultDuplication(DuplicationMethod.IDeepCloneable),
		DefaultSerialization("Comment"), StorageVersion("3.3.0.0")]
		private string _stComment = string.Empty;
		/// <summary>
		/// Guid of the definition object used to resolve the variable's type. It carries no
		/// serialization attributes; InsertVariableAt sets it on the inserted copy.
		/// </summary>
		private Guid _defObjGuid = Guid.Empty; 
	    #endregion

        #region ctor
        /// <summary>
        /// The long id is narrowed to int; name and type stay at their defaults until VariableName
        /// is set.
        /// </summary>
        public RecipeVariable(long lId)
		{
			_iId = (int)lId;
		}
        public RecipeVariable()
        {
        }
        #endregion

        #region internalImpl
        public Guid DefinitionObjectGuid
        {
            // The type lookup in OnVariableChanged uses the guid held when the name is set, so
            // changing the guid later does not resolve the type again.
            set { _defObjGuid = value; }
            get { return _defObjGuid; }
        }
        public int Id
        {
            get { return _iId; }
            // SetVariableId checks uniqueness before writing through this internal setter.
            internal set { _iId = value; }
        }

        internal static string InvalidType
        {
            // Builds the localized invalid-type text wrapped in angle brackets.
            get { return string.Format("<{0}>", Strings.InvalidType); }
        }
        /// <summary>
        /// Raised by OnTypeChanged after the boundaries have been updated.
        /// </summary>
        internal event EventHandler TypeChanged;
	    #endregion

        #region IRecipeVariable

        #region properties
        public string Comment
        {
            set { _stComment = value; }
            get { return _stComment; }
        }

        public string VariableName
		{
            get { return _stVarname; }
            // Assigning the same name again only stores it. A different name, compared by string
            // value, triggers a new type lookup. The lookup runs after the field is updated
            // because OnVariableChanged reads _stVarname.
            set
            {
                bool bChanged = false;
                if (value != _stVarname)
                    bChanged = true;
                
                _stVarname = value;
                
                if (bChanged)
                    OnVariableChanged();
            }
        }
        /// <summary>
        /// Returns new boundaries typed with the current type class but does not store them. Assign
        /// the result to Boundaries to keep it and have it follow later type changes.
        /// </summary>
        public IRecipeVariableBoundaries CreateBoundaries()
        {
            return new RecipeVariableBoundaries(_tcType);
        }
        #endregion

        #endregion

        #region IRecipeVariable2

	    #region properties

        public string Name
		{
            set{_stName = value;}
            get { return _stName; }
        }
        /// <summary>
        /// Read-only; it changes only when VariableName changes.
        /// </summary>
        public TypeClass Type
        {
            get { return _tcType; }
        }
        public string TypeAsString
        {
            get { return _stType; }
        }
                       
        public IRecipeVariableBoundaries Boundaries
        {
            get { return _boundaries; }
            // Anything that is not a RecipeVariableBoundaries throws ArgumentException, and null
            // does too, because the is test fails for null.
            set
            {
                if (!(value is RecipeVariableBoundaries))
                    throw new ArgumentException("wrong type of variableboundaries");
                _boundaries = value as RecipeVariableBoundaries;
            }
        }

       #endregion

       #region private impl

        /// <summary>
        /// Brings the stored boundaries' type in line with the variable's type before notifying
        /// listeners, so handlers already see the updated boundaries.
        /// </summary>
        private void OnTypeChanged()
        {
            if (_boundaries != null)
                _boundaries.Type = _tcType;
            if (TypeChanged != null)
                TypeChanged(this,new EventArgs());
        }

        private void OnVariableChanged()
        {
            // Resolves the named variable's type using the definition object guid and the
            // application guid that Common derives from the primary project's handle and that
            // definition guid.
            IType type = LanguageModelUtilities.GetVariableType(_defObjGuid, Common.GetApplicationGuid(SystemInstances.Engine.Projects.PrimaryProject.Handle, _defObjGuid), _stVarname);
            bool bTypeChange = false;
            // Only simple types are accepted; a missing type or any other class falls through to
            // the invalid branch.
            if (type != null && LanguageModelUtilities.IsSimpleType(type.Class))
            {
                _stType = type.ToString();
                //some "special" type names
                if (String.Compare(_stType, "Time_Of_Day", StringComparison.OrdinalIgnoreCase) == 0)
                    _stType = "TOD";
                if (String.Compare(_stType, "Date_And_Time", StringComparison.OrdinalIgnoreCase) == 0)
                    _stType = "DT";
                
                // Example: if the name resolves to the same class as before, only the display
                // string is refreshed; a move from T_UNKNOWN to a simple class marks a type
                // change.
                if (_tcType != type.Class)
                    bTypeChange = true;
                _tcType =type.Class;
            }
            else
            {
                // An unresolved name yields the invalid display string and T_UNKNOWN. A change is
                // flagged only if the class was not already unknown.
                _stType = InvalidType;
                if (_tcType != TypeClass.T_UNKNOWN)
                    bTypeChange = true;
                _tcType = TypeClass.T_UNKNOWN;
            }
            // OnTypeChanged runs once, after both fields hold their final values.
            if (bTypeChange)
                OnTypeChanged();
        }

       #endregion
       #endregion
	}

    #region with undo/redo

    [StorageVersion("3.3.0.0"), TypeGuid("{97841042-FF4F-47B5-923E-538F1387DF5A}")]
    public class RecipeVariableList : GenericObject2,IRecipeVariableList2
    {
        #region ctor
        public RecipeVariableList()
        {
        }

        #endregion

        #region properties
        /// <summary>
        /// Variables in list order; index i here corresponds to value i in every recipe attached to
        /// this list.
        /// </summary>
        [DefaultSerialization("Variables"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.IDeepCloneable)]
        private ArrayList _alBase = new ArrayList();

        /// <summary>
        /// Lazily built maps from variable and from id to an index. Null means stale, and
        /// FillCaches rebuilds both maps together on the next lookup.
        /// </summary>
        private Dictionary<IRecipeVariable,int> _cacheVar2Index;
        private Dictionary<int,int> _cacheId2Index;

        private RecipeDefinitionObject _parentObject;
        /// <summary>
        /// Supplies new ids and the definition guid for InsertVariableAt.
        /// </summary>
        internal RecipeDefinitionObject ParentObject
        {
            get { return _parentObject; }
            set { _parentObject = value; }
        }


	    #endregion

		#region IRecipeVariableList Members

		/// <summary>
		/// Returns the IRecipeVariable at the requested position
		/// </summary>
		public IRecipeVariable this[int iIndex]
		{
			get { return (IRecipeVariable)_alBase[iIndex]; }
		}

		/// <summary>
		/// Removes a variable from the list
		/// </summary>
		public void Remove(IRecipeVariable var)
		{
            // An absent variable throws ArgumentOutOfRangeException, unlike Remove(int), which
            // ignores unknown ids.
            int iIndex = IndexOf(var);
            if (iIndex == -1)
                throw new ArgumentOutOfRangeException("var");
            RemoveVariableAtIndex(iIndex);
		}

		/// <summary>
		/// Return the index of a variable
		/// </summary>
		public int IndexOf(IRecipeVariable var)
		{
            if (var == null)
                throw new ArgumentNullException("var");
            // Rebuilds both caches if an earlier change cleared them.
            if (_cacheVar2Index == null)
                FillCaches();
            int iIndex;
            // The lookup uses the variable's own Equals and GetHashCode, as a Dictionary with the
            // default comparer does.
            if (_cacheVar2Index.TryGetValue(var,out iIndex))
                return iIndex;
            return -1; 
		}

		/// <summary>
		/// Adds a variable to the list
		/// </summary>
		public void Add(IRecipeVariable var)
		{
			// The caches are cleared before the event is raised, so handlers that look up indexes
			// see the new list. A subscribed RecipeList then appends an empty value to each
			// recipe.
			_alBase.Add(var);
            InvalidateCaches();
            RaiseVariableAdded(var);
        }
        #endregion

        #region events

        public event VariableAddedEventHandler VariableAdded;

        public event VariableInsertedEventHandler VariableInserted;

        /// <summary>
        /// Event fired after a variable is removed from the list
        /// </summary>
        public event VariableRemovedEventHandler VariableRemoved;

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

        #region private implementation
        private void RaiseVariableAdded(IRecipeVariable varAdded)
        {
            // The event is raised only when a handler is attached; the args carry this list and
            // the added variable.
            if(VariableAdded!=null)
            {
                VariableAddedEventArgs args = new VariableAddedEventArgs(this, varAdded);
                VariableAdded(this,args);
            }
        }
        private void RaiseVariableRemoved(IRecipeVariable varRemoved, int iIndex)
        {
            if (VariableRemoved != null)
            {
                VariableRemovedEventArgs args = new VariableRemovedEventArgs(this, varRemoved, iIndex);
                VariableRemoved(this, args);
            }
        }

        private void RaiseVariableInserted(IRecipeVariable varInserted, int iInsertionIndex)
        {
            if (VariableInserted != null)
            {
                VariableInsertedEventArgs args = new VariableInsertedEventArgs(this, varInserted, iInsertionIndex);
                VariableInserted(this, args);
            }
        }

        /// <summary>
        /// Returns -1 for an id that no IRecipeVariable3 in the list carries.
        /// </summary>
        private int FindIndexById(int id)
        {
            if (_cacheId2Index == null)
                FillCaches();
            int iIndex;
            if (_cacheId2Index.TryGetValue(id,out iIndex))
                return iIndex;
            return -1;
        }

        private  void RemoveVariableAtIndex(int iIndex)
        {
            // The variable is read before removal, so the event can report it together with its
            // former index. Handlers use that index to drop the matching recipe value.
            IRecipeVariable var = this[iIndex];
            _alBase.RemoveAt(iIndex);
            InvalidateCaches();
            RaiseVariableRemoved(var, iIndex);
        }
        /// <summary>
        /// Walks the list once and fills both maps; if the same variable or id occurs twice, the
        /// later index overwrites the earlier one. Example: a with id 5 at 0 and b with id 7 at 1
        /// give {a:0, b:1} and {5:0, 7:1}.
        /// </summary>
        private void FillCaches()
        {
            _cacheVar2Index = new Dictionary<IRecipeVariable, int>(_alBase.Count);
            _cacheId2Index = new Dictionary<int, int>(_alBase.Count);
            for(int i=0;i<_alBase.Count;++i)
            {
                IRecipeVariable var = (IRecipeVariable)_alBase[i];
                IRecipeVariable3 varEx = var as IRecipeVariable3;
                _cacheVar2Index[var] = i;
                // Variables that do not implement IRecipeVariable3 have no id and appear only in
                // the variable map.
                if (varEx!=null)
                    _cacheId2Index[varEx.Id] = i;
            }
        }
        private void InvalidateCaches()
        {
            _cacheId2Index = null;
            _cacheVar2Index = null;
        }
        #endregion

        #region IRecipeVariableList2
        /// <summary>
        /// Checks in order: null, class, an id held by another variable, and membership in this
        /// list. It then writes the id and clears the caches, because the id map is keyed by the
        /// old id.
        /// </summary>
        public void SetVariableId(IRecipeVariable variable, int id)
        {
            if (variable == null)
                throw new ArgumentNullException("variable");
            RecipeVariable var = variable as RecipeVariable;
            if (var==null)
                throw new ArgumentException("variable");
            int iIndex = FindIndexById(id);
            if (iIndex >= 0 && _alBase[iIndex] != variable)
                throw new InvalidOperationException("Cannot reuse a id");

            if (_alBase.IndexOf(variable) < 0)
                throw new InvalidOperationException("Cannot modify the id of a variable from another IRecipeVariableList");
            var.Id = id;
            InvalidateCaches();
        }
        /// <summary>
        /// Inserts a clone, not the passed variable. The copy gets the next id and this definition
        /// object's guid, and the caches are cleared. VariableInserted then carries the insertion
        /// index, where each subscribed RecipeList inserts an empty value. Callers must use the
        /// returned variable.
        /// </summary>
        public IRecipeVariable3 InsertVariableAt(IRecipeVariable var, int iInsertIndex)
        {
            Debug.Assert(_parentObject != null);
            if (var == null)
                throw new ArgumentNullException("var");
            RecipeVariable newVar = (RecipeVariable)((RecipeVariable)var).Clone();
            newVar.Id = (int)_parentObject.NextId();
            newVar.DefinitionObjectGuid = _parentObject.MetaObject.ObjectGuid;
            _alBase.Insert(iInsertIndex, newVar);
            InvalidateCaches();
            RaiseVariableInserted(newVar, iInsertIndex);
            return newVar;
        }

        /// <summary>
        /// An unknown id is ignored; a found id is removed with the same event that
        /// Remove(variable) raises.
        /// </summary>
        public void Remove(int id)
        {
            int iIndex = FindIndexById(id);
            if (iIndex >= 0)
                RemoveVariableAtIndex(iIndex);
        }

        /// <summary>
        /// Returns null when no variable has the id.
        /// </summary>
        public IRecipeVariable3 GetVariableById(int id)
        {
            int iIndex = FindIndexById(id);
            if (iIndex >= 0)
                return (IRecipeVariable3)_alBase[iIndex];
            return null;
        }
	    #endregion
    }
    #endregion
}
