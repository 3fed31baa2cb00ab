/*
 * Builds the undoable edits of the library manager control. Each action keeps what it needs to
 * reverse itself and leaves the real changes to the control's Do* methods. Redo performs the edit
 * and records the previous state or the new item ids. Undo replays that record, and most Undo
 * methods throw if Redo has never run. The add methods take an item id and return one: the first
 * run passes -1, and later runs pass back the id recorded last time. Undo and Redo return the
 * affected item ids as a long array, or null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LibManObject;
 
namespace PELTELOR.ElreVia.LibManEditor
{
    /// <summary>
    /// Base for every action here. It holds the control that all Do* calls go through, reports an
    /// empty Description, and declines every merge.
    /// </summary>
    internal abstract class AbstractLibManAction : IUndoableAction
    {
        /// <summary>
        /// Every subclass constructor chains here, so Control is never null inside Undo or Redo.
        /// </summary>
        public AbstractLibManAction(LibManControl control)
        {
            if (control == null)
                throw new ArgumentNullException ("control");
            _control = control;
        }
        public LibManControl Control
        {
            get
            {
                return _control;
            }
        }
        public virtual string Description
        {
            get
            {
                return string.Empty;
            }
        }
        public abstract object Undo ();
        public abstract object Redo ();
        /// <summary>
        /// Returns false for any action passed in, so no action here combines with another.
        /// </summary>
        public virtual bool Merge (IUndoableAction action)
        {
            return false;
        }
        private LibManControl _control;
    }

    /// <summary>
    /// Adds managed libraries from parallel arrays: entry i pairs libraries[i] with namespaces[i].
    /// </summary>
    internal class AddManagedLibrariesAction : AbstractLibManAction
    {
        private string[] _libraries;
        private string[] _namespaces;
        /// <summary>
        /// Stays null until the first Redo, so Undo uses it to tell whether Redo has run.
        /// </summary>
        private long[] _itemIds;
        private bool _replaceByPlaceholdersIfPossible;

        public AddManagedLibrariesAction(LibManControl control, string[] libraries, string[] namespaces, bool replaceByPlaceholdersIfPossible) : base(control)
        {
            if (libraries == null)
                throw new ArgumentNullException ("libraries");
            if (namespaces == null)
                throw new ArgumentNullException ("namespaces");
            // Equal lengths keep index i valid in both arrays inside Redo's loop.
            if (libraries.Length != namespaces.Length)
                throw new ArgumentException ("Both arrays 'libraries' and 'namespaces' must have the same length");
            this._libraries = libraries;
            this._namespaces = namespaces;
            _replaceByPlaceholdersIfPossible = replaceByPlaceholdersIfPossible;
        }

        /// <summary>
        /// Deletes each id the last Redo stored. The array is kept, so a later Redo passes these
        /// same ids back to the add call.
        /// </summary>
        public override object Undo ()
        {
            if (_itemIds == null)
                throw new InvalidOperationException ("This action has never been redone.");

            foreach (long id in _itemIds)
                Control.DoDelete (id);

            return null;
        }

        public override object Redo ()
        {
            // On the first Redo every slot is set to -1, the value each add call receives for an
            // item it has not added yet.
            if (_itemIds == null)
            {
                // create item id array and fill it with invalid values. Each item will be added and we store its id here
                _itemIds = new long[_libraries.Length];
                for (int i = 0; i < _itemIds.Length; i++)
                    _itemIds[i] = -1;
            }

            // Each slot is overwritten with the id the control returns. With two libraries, the
            // first Redo passes -1 twice and keeps both returned ids, and the next Redo passes
            // those ids back. The three attribute flags are always false and no parameter values
            // are given.
            for (int i = 0; i < _libraries.Length; i++)
                _itemIds[i] = Control.DoAddManagedLibrary (_itemIds[i], _libraries[i], _namespaces[i], false, false, false, null, _replaceByPlaceholdersIfPossible);

            return _itemIds;
        }
    }

    /// <summary>
    /// Adds placeholder libraries. Entry i uses placeholderNames[i], defaultResolutions[i] and
    /// namespaces[i].
    /// </summary>
    internal class AddPlaceholderLibrariesAction : AbstractLibManAction
    {
        private string[] _placeholderNames;
        private string[] _defaultResolutions;
        private string[] _namespaces;
        private long[] _itemIds;

        public AddPlaceholderLibrariesAction(LibManControl control, string[] placeholderNames, string[] defaultResolutions, string[] namespaces) : base(control)
        {
            if (placeholderNames == null)
                throw new ArgumentNullException ("placeholderNames");
            if (defaultResolutions == null)
                throw new ArgumentNullException ("defaultResolutions");
            if (placeholderNames.Length != defaultResolutions.Length)
                throw new ArgumentException ("Both arrays 'placeholderNames' and 'defaultResolutions' must have the same length");
            // Both length checks compare against placeholderNames, so once they pass, all three
            // arrays share one length.
            if (placeholderNames.Length != namespaces.Length)
                throw new ArgumentException ("Both arrays 'placeholderNames' and 'namespaces' must have the same length");
            _placeholderNames = placeholderNames;
            _defaultResolutions = defaultResolutions;
            _namespaces = namespaces;
        }

        /// <summary>
        /// Works like the managed variant: it deletes every recorded id and keeps the array for the
        /// next Redo.
        /// </summary>
        public override object Undo ()
        {
            if (_itemIds == null)
                throw new InvalidOperationException ("This action has never been redone.");

            foreach (long id in _itemIds)
                Control.DoDelete (id);

            return null;
        }

        public override object Redo ()
        {
            if (_itemIds == null)
            {
                // create item id array and fill it with invalid values. Each item will be added and we store its id here
                _itemIds = new long[_placeholderNames.Length];
                for (int i = 0; i < _itemIds.Length; i++)
                    _itemIds[i] = -1;
            }

            // Each placeholder is added with Guid.Empty as its resolver and all three attribute
            // flags false.
            for (int i = 0; i < _placeholderNames.Length; i++)
                _itemIds[i] = Control.DoAddPlaceholderLibrary (_itemIds[i], _placeholderNames[i], _defaultResolutions[i], Guid.Empty, _namespaces[i], false, false, false);

            return _itemIds;
        }
    }

    /// <summary>
    /// Adds unmanaged libraries by path, and every path shares the one converter factory guid given
    /// to the constructor.
    /// </summary>
    internal class AddUnmanagedLibrariesAction : AbstractLibManAction
    {
        #region fields

        private string[] _paths;
        private Guid _projectConverterFactoryGuid;
        private long[] _itemIds;

        #endregion


        #region construction / destruction

        public AddUnmanagedLibrariesAction(LibManControl control, string[] paths, Guid projectConverterFactoryGuid) : base(control)
        {
            if (paths == null)
                throw new ArgumentNullException("paths");
            this._paths = paths;
            this._projectConverterFactoryGuid = projectConverterFactoryGuid;
        }

        #endregion


        #region implements IUndoableAction

        public override object Undo()
        {
            if (_itemIds == null)
                throw new InvalidOperationException ("This action has never been redone.");

            foreach (long id in this._itemIds)
                Control.DoDelete(id);

            return null;
        }

        public override object Redo()
        {
            if (_itemIds == null)
            {
                // create item id array and fill it with invalid values. Each item will be added and we store its id here
                _itemIds = new long[this._paths.Length];
                for (int i = 0; i < _itemIds.Length; i++) 
                    _itemIds[i] = -1;
            }

            // Each library gets a null namespace and false for all three flags. The slot keeps the
            // returned id, so repeated Redos reuse it.
            for (int i = 0; i < _paths.Length; i++)
                _itemIds[i] = Control.DoAddUnmanagedLibrary (_itemIds[i], _paths[i], _projectConverterFactoryGuid, null, false, false, false);

            return _itemIds;
        }

        #endregion
    }

    /// <summary>
    /// Sets an item's namespace and restores the one it replaced.
    /// </summary>
    internal class ChangeNamespaceAction : AbstractLibManAction
    {
        #region construction / destruction

        public ChangeNamespaceAction(LibManControl control, long nItemId, string stNamespace)
            : base(control)
        {
            this._nItemId = nItemId;
            this._stNewNamespace = stNamespace;
        }

        #endregion


        #region implements IUndoableAction

        /// <summary>
        /// Undo needs a Redo to have run first. An item that had no namespace gets an empty one
        /// back, as an item's namespace can't be set to null.
        /// </summary>
        public override object Undo()
        {
            if (!_bRedone)
                throw new InvalidOperationException("This action has never been redone.");

            Control.DoChangeNamespace(this._nItemId, this._stOldNamespace ?? string.Empty);
            return new long[] { this._nItemId };
        }

        public override object Redo()
        {
            // The value DoChangeNamespace returns is stored as the namespace to restore. Each Redo
            // overwrites it with whatever was current at that moment.
            _stOldNamespace = Control.DoChangeNamespace(this._nItemId, this._stNewNamespace);
            // A separate flag is needed because the stored old namespace may itself be null, so
            // null can't mark the "not yet redone" state.
            _bRedone = true;
            return new long[] { this._nItemId };
        }

        #endregion


        #region fields

        private long _nItemId;
        private string _stOldNamespace;
        private string _stNewNamespace;
        private bool _bRedone;

        #endregion
    }


    /// <summary>
    /// Swaps three visibility flags of one item. Each call writes the values it replaced into the
    /// opposite set of fields through the out parameters, so Undo and Redo keep alternating between
    /// the two states.
    /// </summary>
    internal class ChangeVisibilityAction : AbstractLibManAction
    {
        #region construction / destruction

        public ChangeVisibilityAction(LibManControl control, long nItemId, bool bHideWhenReferencedAsDependency, bool bPublishSymbolsInContainer, bool bQualifiedOnly) : base(control)
        {
            this._nItemId = nItemId;
            this._bNewHideWhenReferencedAsDependency = bHideWhenReferencedAsDependency;
            this._bNewPublishSymbolsInContainer = bPublishSymbolsInContainer;
            this._bNewQualifiedOnly = bQualifiedOnly;
        }

        #endregion


        #region implements IUndoableAction

        public override object Undo()
        {
            // Applies the Old values and captures the values now being replaced into the New
            // fields, so the next Redo reapplies exactly what Undo removed.
            Control.DoChangeVisibility(_nItemId, _bOldHideWhenReferencedAsDependency, _bOldPublishSymbolsInContainer, _bOldQualifiedOnly, out _bNewHideWhenReferencedAsDependency, out _bNewPublishSymbolsInContainer, out _bNewQualifiedOnly);
            return new long[] { this._nItemId };
        }

        public override object Redo()
        {
            // Mirrors Undo: it applies the New values and receives the replaced ones into the Old
            // fields.
            Control.DoChangeVisibility(_nItemId, _bNewHideWhenReferencedAsDependency, _bNewPublishSymbolsInContainer, _bNewQualifiedOnly, out _bOldHideWhenReferencedAsDependency, out _bOldPublishSymbolsInContainer, out _bOldQualifiedOnly);
            return new long[] { this._nItemId };
        }

        #endregion


        #region fields

        private long _nItemId;
        private bool _bOldHideWhenReferencedAsDependency;
        private bool _bNewHideWhenReferencedAsDependency;
        private bool _bOldPublishSymbolsInContainer;
        private bool _bNewPublishSymbolsInContainer;
        private bool _bOldQualifiedOnly;
        private bool _bNewQualifiedOnly;

        #endregion
    }

    /// <summary>
    /// Deletes items and keeps a snapshot of each so Undo can re-add it. After Redo only
    /// _removedLibraries is set, and after Undo only _itemIds is set, so the two calls have to
    /// alternate.
    /// </summary>
    internal class RemoveLibrariesAction : AbstractLibManAction
    {
        #region construction / destruction

        public RemoveLibrariesAction(LibManControl control, long[] itemIds) : base(control)
        {
            if (itemIds == null)
                throw new ArgumentNullException("itemIds");
            _itemIds = itemIds;
        }

        #endregion


        #region implements IUndoableAction

        /// <summary>
        /// Re-adds the snapshots in the order Redo saved them. The returned ids become the list the
        /// next Redo deletes, and the snapshots are then dropped.
        /// </summary>
        public override object Undo()
        {
            if (_removedLibraries == null)
                throw new InvalidOperationException("This action has never been redone.");

            _itemIds = new long[_removedLibraries.Length];
            for(int i=0; i<_removedLibraries.Length; i++)
                _itemIds[i] = _removedLibraries[i].ReAdd(Control);

            _removedLibraries = null;
            return _itemIds;
        }

        public override object Redo()
        {
            // _itemIds is null right after a Redo, so two Redos in a row throw here.
            if (_itemIds == null)
                throw new InvalidOperationException("This action has never been undone.");

            LList<AbstractRemovedLibrary> removed = new LList<AbstractRemovedLibrary>();

            for (int i = 0; i < _itemIds.Length; i++)
            {
                // DoDelete gives back the removed item. A null result is skipped, so that id gets
                // no snapshot and Undo restores fewer items than were listed.
                ILibManItem item = Control.DoDelete(_itemIds[i]);
                if (item != null)
                {
                    // get attributes
                    bool bHideWhenReferencedAsDependency = false;
                    bool bPublishSymbolsInContainer = true;
                    bool bQualifiedOnly = false;
                    if (item is IExtendedLibManItemAttributes)
                    {
                        bHideWhenReferencedAsDependency = ((IExtendedLibManItemAttributes)item).HideWhenReferencedAsDependency;
                        bPublishSymbolsInContainer = ((IExtendedLibManItemAttributes)item).PublishSymbolsInContainer;
                    }
                    if (item is IExtendedLibManItemAttributes4)
                    {
                        bQualifiedOnly = ((IExtendedLibManItemAttributes4)item).QualifiedOnly;
                    }
                    // get par. values
                    IDictionary<string, IExpression> parameterValues = null;
                    if (item is ILibManItem3)
                        parameterValues = ((ILibManItem3)item).GetParameterValues();

                    // save informations
                    if (item is IManagedLibManItem)
                        removed.Add(new RemovedManagedLibrary(item.Id, item.Name, item.Namespace, bHideWhenReferencedAsDependency, bPublishSymbolsInContainer, bQualifiedOnly, parameterValues));
                    else if (item is IUnmanagedLibManItem)
                        removed.Add(new RemovedUnmanagedLibrary(item.Id, ((IUnmanagedLibManItem)item).Path, Guid.Empty, item.Namespace, bHideWhenReferencedAsDependency, bPublishSymbolsInContainer, bQualifiedOnly));
                    else if (item is IConvertedLibManItem)
                        removed.Add(new RemovedUnmanagedLibrary(item.Id, ((IConvertedLibManItem)item).Path, ((IConvertedLibManItem)item).ProjectConverterFactoryGuid, item.Namespace, bHideWhenReferencedAsDependency, bPublishSymbolsInContainer, bQualifiedOnly));
                    else if (item is IPlaceholderLibManItem)
                    {
                        // A resolver guid is only read from items that also implement
                        // IPlaceholderLibManItem2; all others get Guid.Empty.
                        Guid resolverGuid = (item is IPlaceholderLibManItem2) ? ((IPlaceholderLibManItem2)item).ResolverGuid : Guid.Empty;
                        removed.Add(new RemovedPlaceholderLibrary(item.Id, item.Name, ((IPlaceholderLibManItem)item).DefaultResolution, resolverGuid, item.Namespace, bHideWhenReferencedAsDependency, bPublishSymbolsInContainer, bQualifiedOnly, parameterValues));
                    }
                    else
                        throw new InvalidOperationException ("Unknown library type.");
                }
            }

            // Switches state: the ids are cleared and the snapshots take their place, which is the
            // state Undo checks for.
            _itemIds = null;
            _removedLibraries = removed.ToArray();
            return null;
        }

        #endregion


        #region fields

        private long[] _itemIds;
        private AbstractRemovedLibrary[] _removedLibraries;

        #endregion


        #region inner classes
        /// <summary>
        /// Snapshot of one removed item: its id, namespace, three flags and optional parameter
        /// values. Each subclass adds its type-specific data and knows which add call restores it.
        /// </summary>
        private abstract class AbstractRemovedLibrary
        {
            protected long _nItemId;
            protected string _stNamespace;
            protected bool _bHideWhenReferencedAsDependency;
            protected bool _bPublishSymbolsInContainer;
            protected bool _bQualifiedOnly;
            protected IDictionary<string, IExpression> _parameterValues;

            public AbstractRemovedLibrary(long nItemId, string stNamespace, bool bHideWhenReferencedAsDependency, bool bPublishSymbolsInContainer, bool bQualifiedOnly, IDictionary<string, IExpression> parameterValues)
            {
                _nItemId = nItemId;
                _stNamespace = stNamespace;
                _bHideWhenReferencedAsDependency = bHideWhenReferencedAsDependency;
                _bPublishSymbolsInContainer = bPublishSymbolsInContainer;
                _parameterValues = parameterValues;
                _bQualifiedOnly = bQualifiedOnly;
            }

            /// <summary>
            /// Re-adds the item through the given control and returns the id the control assigns.
            /// </summary>
            public abstract long ReAdd(LibManControl control);
        }

        private class RemovedManagedLibrary : AbstractRemovedLibrary
        {
            private string _stLibrary;

            public RemovedManagedLibrary(long nItemId, string stLibrary, string stNamespace, bool bHideWhenReferencedAsDependency, bool bPublishSymbolsInContainer, bool bQualifiedOnly, IDictionary<string, IExpression> parameterValues)
                : base(nItemId, stNamespace, bHideWhenReferencedAsDependency, bPublishSymbolsInContainer, bQualifiedOnly, parameterValues)
            {
                this._stLibrary = stLibrary;
            }

            public override long ReAdd(LibManControl control)
            {
                if (control == null)
                    throw new ArgumentNullException("control");
                // Passes the saved id back and false as the last argument, so a restored managed
                // library uses exactly its saved name.
                return control.DoAddManagedLibrary(_nItemId, _stLibrary, _stNamespace, _bHideWhenReferencedAsDependency, _bPublishSymbolsInContainer, _bQualifiedOnly, _parameterValues, false);
            }
        }

        private class RemovedUnmanagedLibrary : AbstractRemovedLibrary
        {
            private string _stPath;
            private Guid _projectConverterFactoryGuid;

            public RemovedUnmanagedLibrary(long nItemId, string stPath, Guid projectConverterFactoryGuid, string stNamespace, bool bHideWhenReferencedAsDependency, bool bPublishSymbolsInContainer, bool bQualifiedOnly)
                : base(nItemId, stNamespace, bHideWhenReferencedAsDependency, bPublishSymbolsInContainer, bQualifiedOnly, null)
            {
                this._stPath = stPath;
                _projectConverterFactoryGuid = projectConverterFactoryGuid;
            }

            public override long ReAdd(LibManControl control)
            {
                if (control == null)
                    throw new ArgumentNullException("control");
                // The saved converter guid decides how the library is restored; for a plain
                // unmanaged item it is Guid.Empty.
                return control.DoAddUnmanagedLibrary(_nItemId, _stPath, _projectConverterFactoryGuid, _stNamespace, _bHideWhenReferencedAsDependency, _bPublishSymbolsInContainer, _bQualifiedOnly);
            }
        }

        private class RemovedPlaceholderLibrary : AbstractRemovedLibrary
        {
            public RemovedPlaceholderLibrary(long nItemId, string stPlaceholderName, string stDefaultResolution, Guid resolverGuid, string stNamespace, bool bHideWhenReferencedAsDependency, bool bPublishSymbolsInContainer, bool bQualifiedOnly, IDictionary<string, IExpression> parameterValues)
                : base(nItemId, stNamespace, bHideWhenReferencedAsDependency, bPublishSymbolsInContainer, bQualifiedOnly, parameterValues)
            {
                // TrimStart removes every leading '#', so "##Lib" is stored as "Lib" before it is
                // passed to DoAddPlaceholderLibrary.
                this._stPlaceholderName = stPlaceholderName.TrimStart(new char[]{'#'});
                _stDefaultResolution = stDefaultResolution;
                _resolverGuid = resolverGuid;
            }

            public override long ReAdd(LibManControl control)
            {
                if (control == null)
                    throw new ArgumentNullException("control");
                return control.DoAddPlaceholderLibrary(_nItemId, _stPlaceholderName, _stDefaultResolution, _resolverGuid, _stNamespace, _bHideWhenReferencedAsDependency, _bPublishSymbolsInContainer, _bQualifiedOnly);
            }

            private string _stPlaceholderName;
            private string _stDefaultResolution;
            private Guid _resolverGuid;
        }
        #endregion
    }

    /// <summary>
    /// Replaces a managed library by another name. Redo deletes the old item and adds the new one
    /// with the old item's namespace, flags and parameter values, and Undo does the reverse.
    /// </summary>
    internal class ReplaceManagedLibraryAction : AbstractLibManAction
    {
        #region construction / destruction

        public ReplaceManagedLibraryAction (LibManControl control, long nItemId, string stNewName) : base (control)
        {
            // Only the old item's id is known here. The new id stays -1 until the first Redo
            // stores the id the control returns.
            _nOldItemId = nItemId;
            this._stNewName = stNewName;
        }

        #endregion


        #region implements IUndoableAction

        public override object Undo()
        {
            // remove the new library...
            Control.DoDelete(this._nNewItemId); 
            // ... and re-add the old library
            _nOldItemId = Control.DoAddManagedLibrary(_nOldItemId, _stOldName, _stNamespace, _bHideWhenReferencedAsDependency, _bPublishSymbolsInContainer, _bQualifiedOnly, _parameterValues, false);
            return new long[] { _nOldItemId };
        }

        public override object Redo()
        {
            // first remove the old one...
            // obtain information...
            ILibManObject libManControl = Control.GetLibManObject (false);
            // Debug.Assert only acts in debug builds. In other builds the lookup result is used as
            // returned.
            System.Diagnostics.Debug.Assert (libManControl != null);
            ILibManItem item = libManControl.Find (_nOldItemId);
            System.Diagnostics.Debug.Assert (item != null);
            _stOldName = item.Name;
            _stNamespace = item.Namespace;
            if (item is IExtendedLibManItemAttributes)
            {
                _bHideWhenReferencedAsDependency = ((IExtendedLibManItemAttributes)item).HideWhenReferencedAsDependency;
                _bPublishSymbolsInContainer = ((IExtendedLibManItemAttributes)item).PublishSymbolsInContainer;
            }
            else
            {
                _bHideWhenReferencedAsDependency = false;
                _bPublishSymbolsInContainer = true;
            }
            // Without IExtendedLibManItemAttributes4, _bQualifiedOnly keeps its current value,
            // which is false on the first Redo.
            if (item is IExtendedLibManItemAttributes4)
            {
                _bQualifiedOnly = ((IExtendedLibManItemAttributes4)item).QualifiedOnly;
            }
            // Parameter values are read only while none are held, so later Redos reuse the
            // dictionary captured the first time.
            if (item is ILibManItem3 && _parameterValues == null)
                _parameterValues = ((ILibManItem3)item).GetParameterValues();

            Control.DoDelete(_nOldItemId);

            // ... then add the new one
            _nNewItemId = Control.DoAddManagedLibrary(_nNewItemId, _stNewName, _stNamespace, _bHideWhenReferencedAsDependency, _bPublishSymbolsInContainer, _bQualifiedOnly, _parameterValues, false);
            return new long[] { _nNewItemId };
        }

        #endregion


        #region fields

        private long _nOldItemId = -1;
        private long _nNewItemId = -1;
        private string _stOldName;
        private string _stNewName;
        private string _stNamespace;
        private bool _bHideWhenReferencedAsDependency;
        private bool _bPublishSymbolsInContainer;
        private bool _bQualifiedOnly;
        private Dictionary<string, IExpression> _parameterValues;

        #endregion
    }

    /// <summary>
    /// Sets a placeholder item's default resolution and restores the one it replaced, using the
    /// value each Do call returns.
    /// </summary>
    internal class ChangeDefaultResolutionAction : AbstractLibManAction
    {
        #region construction / destruction

        public ChangeDefaultResolutionAction(LibManControl control, long nItemId, string stDefaultResolution)
            : base(control)
        {
            this._nItemId = nItemId;
            this._stNewDefaultResolution = stDefaultResolution;
        }

        #endregion


        #region implements IUndoableAction

        public override object Undo()
        {
            // The resolution Undo replaces is stored as the new value, so the next Redo reapplies
            // it. Unlike the namespace action, Undo here has no guard, and before any Redo it
            // passes the null held in _stOldDefaultResolution.
            _stNewDefaultResolution = Control.DoChangeDefaultResolution(_nItemId, _stOldDefaultResolution);
            return new long[] { this._nItemId };
        }

        public override object Redo()
        {
            _stOldDefaultResolution = Control.DoChangeDefaultResolution(_nItemId, _stNewDefaultResolution);
            return new long[] { this._nItemId };
        }

        #endregion


        #region fields

        private long _nItemId;
        private string _stOldDefaultResolution;
        private string _stNewDefaultResolution;

        #endregion
    }
}
