using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Undoable replacement of elements in a visualization, matched by Identification. Initialize
    /// must run before any other member is used.
    /// </summary>
    [TypeGuid("{84889670-B24E-47E5-ABF6-76AF2AFEDA47}")]
    public sealed class ElementReplacementAction : IElementReplacementAction, IUndoableAction
    {
        #region IElementReplacementAction Members

        /// <summary>
        /// Refer to <see cref="IElementReplacementAction.Initialize"/> for further information.
        /// </summary>
        public void Initialize(IMetaObject moVisu, ICollection<IVisualElem> collElemsToDelete, ICollection<IVisualElem> collElemsToInsert)
        {
            _moVisu = moVisu;
            _collElemsToDelete = collElemsToDelete;
            _collElemsToInsert = collElemsToInsert;
            // The clone is taken here, so Undo restores the state at Initialize time and drops any
            // change made between Initialize and Undo.
            _visualObject = Utilities.CloneVisualization((IVisualObject)moVisu.Object);

            // Used as a set of identifications to replace; the values stay null.
            _htElementIdentifications = new Dictionary<Guid, object>();

            foreach (IVisualElem toDelete in collElemsToDelete)
            {
                // A duplicate identification among the elements to delete throws
                // ArgumentException.
                _htElementIdentifications.Add(toDelete.Identification, null);
            }

            // Each element to insert must share its identification with an element to delete. A
            // deleted element without a partner is not removed by Redo.
            foreach (IVisualElem toInsert in collElemsToInsert)
            {
                if (!_htElementIdentifications.ContainsKey(toInsert.Identification))
                    throw new ArgumentException(string.Format("Identification of element {0} not found", toInsert.InstanceName));
            }
        }

        #endregion

        #region IUndoableAction Members

        /// <summary>
        /// Counts the identifications given to Initialize, not the swaps Redo actually made.
        /// </summary>
        public int CountReplacements
        {
            get { return _htElementIdentifications.Count; }
        }

        /// <summary>
        /// Refer to <see cref="IUndoableAction.Description"/> for further information.
        /// </summary>
        public string Description
        {
            get { return string.Format(Strings.ElementReplacementAction_Description, _moVisu.Name); }
        }

        /// <summary>
        /// Refer to <see cref="IUndoableAction.Undo"/> for further information.
        /// </summary>
        /// <remarks>
        /// The method <see cref="ElementReplacementAction.Undo"/> uses the meta-object to be modified as well
        /// as the previous saved clone (member <see cref="ElementReplacementAction._visualObject"/>) of the 
        /// visualization to replace the modified one back.
        /// </remarks>
        public object Undo()
        {
            IMetaObject moModifiable = null;
            try
            {
                // If a meta-object is already passed to ElementReplacementAction.Initialize, this metaObject is already modifiable, 
                // otherwise the meta-object has to be made modifiable.
                moModifiable = GetModifiableInstance();
                // If the meta-object is not IMetaObject2, nothing is restored, but the object is
                // still handed back below.
                IMetaObject2 metaObject2 = moModifiable as IMetaObject2;
                if (null != metaObject2)
                    metaObject2.ReplaceObject(_visualObject);
            }
            finally
            {
                // If the instance was not modifiable before, set it before releasing the meta-object.
                if ((null != moModifiable) && (!IsMetaObjectFromCallerAlreadyModifiable))
                {
                    // Remember to call SetObject, otherwise even if the 
                    // Undo functionality works only the object manager is aware of the state of the
                    // visualization before the modification - e.g. it doesn't mark the object as modified
                    // and so on..
                    SystemInstances.ObjectMgr.SetObject(moModifiable, true, null);
                }
            }
            // The returned value is always 0.
            return 0;
        }
        /// <summary>
        /// Refer to <see cref="IUndoableAction.Redo"/> for further information.
        /// </summary>
        /// <remarks>
        /// The method <see cref="ElementReplacementAction.Redo"/> uses the collection of elements to delete
        /// (member <see cref="ElementReplacementAction._collElemsToDelete"/>) and the collection of elements to insert
        /// (member <see cref="ElementReplacementAction._collElemsToInsert"/>). Therefore the collection of 
        /// visualization elements is walked through and for every element in the visualization to exchange
        /// it's identification is compared with all identifications of elements to insert - if one equals 
        /// the element in the visualization is replaced.
        /// </remarks>
        public object Redo()
        {
            IMetaObject moModifiable = null;
            try
            {
                // If a meta-object is already passed to ElementReplacementAction.Initialize, this metaObject is already modifiable, 
                // otherwise the meta-object has to be made modifiable.
                moModifiable = GetModifiableInstance();
                IVisualObject visualObject = (IVisualObject)moModifiable.Object;

                IVisualElemList visualization = visualObject.VisualElemList;

                // To avoid deletion during iteration...
                Dictionary<IVisualElem, int> htToReplace = new Dictionary<IVisualElem, int>();
                int iCountElements = visualization.Count;
                for (int i = 0; i < iCountElements; ++i)
                {
                    IVisualElem elemToReplace = visualization.GetVisualElem(i);

                    if (_htElementIdentifications.ContainsKey(elemToReplace.Identification))
                    {
                        htToReplace.Add(elemToReplace, i);                        
                    }
                }

                // Create hashtable with elements to insert
                Dictionary<Guid, IVisualElem> htElementsToInsert = new Dictionary<Guid, IVisualElem>();
                foreach (IVisualElem toInsert in _collElemsToInsert)
                {
                    // Duplicate identifications among the elements to insert throw here; the
                    // finally block still runs and stores any changes made so far.
                    htElementsToInsert.Add(toInsert.Identification, toInsert);
                }

                // Exchange elements
                foreach (KeyValuePair<IVisualElem, int> pair in htToReplace)
                {
                    IVisualElem visualElemToInsert = null;
                    if (htElementsToInsert.TryGetValue(pair.Key.Identification, out visualElemToInsert))
                    {
                        visualization.Remove(pair.Key);
                        visualization.Insert(pair.Value, visualElemToInsert);
                        // Removing consumed entries leaves only the elements that must be nested
                        // somewhere.
                        htElementsToInsert.Remove(pair.Key.Identification);
                    }
                }

                // Search for nested elements: either in simple nested elements 
                // or other member structure or inside tables
                if (0 < htElementsToInsert.Count)
                {
                    // Runs after the top-level swap, so newly inserted elements are searched as
                    // well.
                    foreach (IVisualElem element in visualization)
                    {
                        ProcessElement(element, htElementsToInsert);
                    }
                }

                Debug.Assert(0 == htElementsToInsert.Count, "Still remaining elements in hashtable htElementsToInsert");
            }
            finally
            {
                // If the instance was not modifiable before, set it before releasing the meta-object.
                if ((null != moModifiable) && (!IsMetaObjectFromCallerAlreadyModifiable))
                {
                    // Remember to call SetObject, otherwise even if the 
                    // Redo functionality works only the object manager is aware of the state of the
                    // visualization before the modification - e.g. it doesn't mark the object as modified
                    // and so on..
                    SystemInstances.ObjectMgr.SetObject(moModifiable, true, null);
                }
            }
            return 0;
        }

        /// <summary>
        /// Never merges with another action; each replacement stays its own undo step.
        /// </summary>
        public bool Merge(IUndoableAction action)
        {
            return false;
        }
        #endregion
        #region properties
        private bool IsMetaObjectFromCallerAlreadyModifiable
        {
            get
            {
                // Without a meta-object the instance counts as not modifiable.
                return (null != _moVisu) ? _moVisu.IsToModify : false;
            }
        }

        /// <summary>
        /// If the meta-object delivered while initialization all the operations are directly performed
        /// on the instance - because of that it has to be already modifiable. Otherwise the method 
        /// <see cref="ElementReplacementAction.GetModifiableInstance"/> fetches the modifiable instance
        /// from the current one.
        /// </summary>
        private IMetaObject GetModifiableInstance()
        {
            // When the caller's object is already modifiable, it is changed in place and not
            // handed back to the object manager.
            if (IsMetaObjectFromCallerAlreadyModifiable)
                return _moVisu;
            else
            {
                IMetaObject moModifiable = null;
                try
                {
                    // One retry on any exception; a second failure propagates to Undo or Redo.
                    moModifiable = SystemInstances.ObjectMgr.GetObjectToModify(_moVisu);
                }
                catch
                {
                    // If the first attempt fails, the modifiable instance is fetched once more.
                    moModifiable = SystemInstances.ObjectMgr.GetObjectToModify(_moVisu);
                }
                return moModifiable;
            }
        }
        #endregion
        #region private methods
        /// <summary>
        /// Determines if a <see cref="IVisualElem"/> has nested elements - if yes these elements are returned.
        /// </summary>
        private bool HasNestedElement(IVisualElem visualElem, out IVisualElem[] nestedElements)
        {                                          
            // Only IVisualElem5 exposes nested elements; a null array counts as none.
            nestedElements = null; IVisualElem5 visualElem5 = visualElem as IVisualElem5;
            if (null != visualElem5)
                nestedElements = visualElem5.NestedElements;
            return (null != nestedElements);
        }

        /// <summary>
        /// Determines if a <see cref="IVisualElem"/> has nested elements - if a nested element should be replaced 
        /// (exists in <paramref name="htElementsToInsert"/>) the nested element is replaced.
        /// </summary>
        private void ProcessElement(IVisualElem visualElem, Dictionary<Guid, IVisualElem> htElementsToInsert)
        {
            IVisualElem[] arrNestedElems = null;
            if (HasNestedElement(visualElem, out arrNestedElems))
            {
                for (int i = 0, iCount = arrNestedElems.Length; i < iCount; i++)
                {
                    // Depth first: the children of a nested element are handled before the element
                    // itself is checked.
                    ProcessElement(arrNestedElems[i], htElementsToInsert);
                    IVisualElem visualElemToInsert = null;
                    if (htElementsToInsert.TryGetValue(arrNestedElems[i].Identification, out visualElemToInsert))
                    {
                        arrNestedElems[i] = visualElemToInsert;
                        // The new element carries the same identification as the old one, so this
                        // removes the consumed key.
                        htElementsToInsert.Remove(arrNestedElems[i].Identification);
                    }
                }
            }
        }
        #endregion

        #region internals
        private ICollection<IVisualElem> _collElemsToDelete;
        private ICollection<IVisualElem> _collElemsToInsert;
        private IMetaObject _moVisu;
        private IVisualObject _visualObject;
        private Dictionary<Guid, object> _htElementIdentifications;
        #endregion
    }
}
