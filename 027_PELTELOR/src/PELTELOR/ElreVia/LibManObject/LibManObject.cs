using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManObject
{
	using PELTELOR.ElreVia.Compression;
	
	/// <summary>
	/// Central object for managing libraries in a logical project.
	/// </summary>
	[TypeGuid("{ADB5CB65-8E1D-4a00-B70A-375EA27582F3}"),StorageVersion("3.3.0.0")]
	public class LibManObject : GenericObject2, ILibManObject7, ILibManObject6, ILibManObject5, ILibManObject4, ILibManObject3, ILibManObject2, ILibManObject,
		IEnumerable, ILanguageModelProvider2, ILanguageModelProvider, IPlaceholderRedirection, IDisposable, IHasLocalizedDisplayName,
		IMergeableObject, IObject2, IObject, IGenericObject, IArchivable, ICloneable, IComparable, IStructuredLanguageModelProvider
	{
        #region Data

        /// <summary>
        /// List of library items.
        /// </summary>
        [
        DefaultSerialization("Items"),
        DefaultDuplication(DuplicationMethod.Deeply),
        StorageSaveAsNonGenericCollection(),
        StorageVersion("3.3.0.0")
        ]
        LList<ILibManItem> _items = new LList<ILibManItem>();

        /// <summary>
        /// Maps placeholder names to their redirected resolutions.
        /// </summary>
        [
        DefaultSerialization("PlaceholderRedirectionTable"),
        DefaultDuplication(DuplicationMethod.Deeply),
        StorageSaveAsNonGenericCollection(),
        StorageVersion("3.4.1.0")
        ]
        LDictionary<string, string> _placeholderRedirectionTable = new LDictionary<string, string>();

        /// <summary>
        /// Dictionary returning a library item for a given unique item id.
        /// </summary>
        LDictionary<long, ILibManItem> _idToItem;

        /// <summary>
        /// Meta object of this library manager.
        /// </summary>
        IMetaObject _metaObject;

        /// <summary>
        /// True if object has been disposed.
        /// </summary>
        bool _bDisposed;

        #region Event Handler Data

        /// <summary>
        /// Callback delegate encapsulating LibManObject.ItemAdded event handlers.
        /// </summary>
        WeakMulticastDelegate _ehItemAdded;

        /// <summary>
        /// Callback delegate encapsulating LibManObject.ItemRemoved event handlers.
        /// </summary>
        WeakMulticastDelegate _ehItemRemoved;

        /// <summary>
        /// Callback delegate encapsulating LibManObject.ItemChanged event handlers.
        /// </summary>
        WeakMulticastDelegate _ehItemChanged;

        /// <summary>
        /// Callback delegate encapsulating LibManObject.ItemContentChanged event handlers.
        /// </summary>
        WeakMulticastDelegate _ehItemContentChanged;

        #endregion

        #endregion

        #region Construction

		#region ILibManObject Members

        /// <summary>
        /// Creates a managed library item.
        /// </summary>
        /// <param name="managedLibrary">Managed library to create item for.</param>
        /// <returns>New managed library item Instance</returns>
        public ILibManItem CreateManagedLibManItem(IManagedLibrary managedLibrary)
        {
            // The item is created with the display name of the library. A null library throws
            // NullReferenceException.
            return new ManagedLibManItem(Common.CreateItemId(), managedLibrary.DisplayName);
        }

        /// <summary>
        /// Creates an unmanaged library item.
        /// </summary>
        /// <param name="stPath">Library file path.</param>
        /// <returns>New unmanaged library item Instance</returns>
        public ILibManItem CreateUnmanagedLibManItem(string stPath)
        {
            return new UnmanagedLibManItem(Common.CreateItemId(), stPath);
        }

        /// <summary>
        /// Creates a library item for a project that has been converted on-the-fly.
        /// </summary>
        /// <param name="stPath">Original project path.</param>
        /// <param name="projectConverterFactoryGuid">Guid of project converter factory.</param>
        /// <returns>New converted library item Instance</returns>
        public ILibManItem CreateConvertedLibManItem(string stPath, Guid projectConverterFactoryGuid)
        {
            return new ConvertedLibManItem(Common.CreateItemId(), stPath, projectConverterFactoryGuid);
        }

        /// <summary>
        /// Creates a managed library item.
        /// </summary>
        /// <param name="stName">Name of managed library to create item for.</param>
        /// <param name="nItemId">id to use or -1 if new id should be created</param>
        /// <returns>New managed library item Instance</returns>
        public ILibManItem CreateManagedLibManItem(string stName, long nItemId)
        {
            // Only -1 asks for a fresh id. Any other value, including other negative values, is
            // used as given.
            if (nItemId == -1)
                nItemId = Common.CreateItemId();
            return new ManagedLibManItem(nItemId, stName);
        }

        /// <summary>
        /// Creates an unmanaged library item.
        /// </summary>
        /// <param name="stPath">Library file path.</param>
        /// <param name="nItemId">id to use or -1 if new id should be created</param>
        /// <returns>New unmanaged library item Instance</returns>
        public ILibManItem CreateUnmanagedLibManItem(string stPath, long nItemId)
        {
            if (nItemId == -1)
                nItemId = Common.CreateItemId();
            return new UnmanagedLibManItem(nItemId, stPath);
        }

        /// <summary>
        /// Creates a library item for a project that has been converted on-the-fly.
        /// </summary>
        /// <param name="stPath">Original project path.</param>
        /// <param name="projectConverterFactoryGuid">Guid of project converter factory.</param>
        /// <param name="nItemId">id to use or -1 if new id should be created</param>
        /// <returns>New converted library item Instance</returns>
        public ILibManItem CreateConvertedLibManItem(string stPath, Guid projectConverterFactoryGuid, long nItemId)
        {
            if (nItemId == -1)
                nItemId = Common.CreateItemId();
            return new ConvertedLibManItem(nItemId, stPath, projectConverterFactoryGuid);
        }

        /// <summary>
        /// Creates a placeholder item from its name and default resolution. Passing -1 as the id
        /// requests a fresh one.
        /// </summary>
        public ILibManItem CreatePlaceholderLibManItem(string stPlaceholderName, string stDefaultResolution, long nItemId)
        {
            if (nItemId == -1)
                nItemId = Common.CreateItemId();
            return new PlaceholderLibManItem(nItemId, stPlaceholderName, stDefaultResolution);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// See <see cref="IDisposable.Dispose()">IDisposable.Dispose</see>.
        /// </summary>
        public void Dispose()
		{
			//
			// Do not make this method virtual!
			// A derived class should not be allowed
			// to override this method.
			//
			Dispose(true);

			// Take yourself off the Finalization queue
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);

            // The flag is set only after Clear has released every item. The collection walks test
            // it after each item and stop once it is set.
            _bDisposed = true;
		}

		#endregion

		#region Dispose(bool bDisposing)

        /// <summary>
        /// This method may be called to release resources used by this instance.
        /// </summary>
        /// <param name="bDisposing">If true, this methosd was called by an explicit
        /// call to the Dispose method. If false, this method is being called by the
        /// garbage collector.</param>
		private void Dispose(bool bDisposing)
		{
			// release all library items
			Clear();
		}

		#endregion

        #endregion

        #region ILibManObject Members

        /// <summary>
        /// Amount of library manager items in the collection.
        /// </summary>
        public int Count
        {
            // Counts only direct items, not the indirect dependencies that Find can return.
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets the library item at the specified index.
        /// </summary>
        /// <param name="nIndex">Index of item to return.</param>
        /// <value>Item at the specified index.</value>
        public ILibManItem this[int nIndex]
        {
            get { return _items[nIndex]; }
        }

        /// <summary>
        /// Finds the specified library manager item by id.
        /// </summary>
        /// <param name="nItemId">Id of library manager item to be found.</param>
        /// <value>Item with the specified id or null if it cannot be found.</value>
        public ILibManItem Find(long nItemId)
        {
            ILibraryResolutionContext ctx = CreateResolutionContext();

            // The id table is built lazily and thrown away (set to null) by Add, Insert, every
            // Remove variant and any item ContentChanged event. It holds indirectly referenced
            // dependencies as well, so Find can return an item that is not in the direct list and
            // that IndexOf, Count and the indexer never see.
            if (_idToItem == null)
            {
                LDictionary<long, ILibManItem> dictTmp = new LDictionary<long, ILibManItem>();

                // build up the table with all items, including those indirectly referenced
                CollectAllItemsById(ctx, dictTmp);

                // recreate the ID => Item lookup table
                _idToItem = new LDictionary<long, ILibManItem>();

                foreach (ILibManItem item in dictTmp.Values)
                {
                    _idToItem[item.Id] = item;
                }
            }

            ILibManItem libmanItem;
            _idToItem.TryGetValue(nItemId, out libmanItem);

            //check as well the possibility that an unknown item has been requested. So 
            //the table with dependencies needs to rebuild in case there are changes!
            if (libmanItem == null)
            {
                // An id that is not in the table forces a second full walk, because loaded
                // dependencies can change without raising an event that clears the table. So a
                // lookup for an unknown id always costs a complete dependency walk, and two walks
                // when the table was null to begin with.
                _idToItem = new LDictionary<long, ILibManItem>();

                LDictionary<long, ILibManItem> dictTmp = new LDictionary<long, ILibManItem>();

                // build up the table with all items, including those indirectly referenced
                CollectAllItemsById(ctx, dictTmp);

                // recreate the ID => Item lookup table
                foreach (ILibManItem item in dictTmp.Values)
                {
                    _idToItem[item.Id] = item;
                }

                _idToItem.TryGetValue(nItemId, out libmanItem);
            }

            return libmanItem;
        }

        /// <summary>
        /// Indicates whether the library item with the specified id is present in this library manager.
        /// </summary>
        /// <param name="nItemId">Id of library manager item to be checked.</param>
        /// <returns>True if library manager item is present.</returns>
        public bool Contains(long nItemId)
        {
            // Also true for indirectly referenced items, unlike Contains(ILibManItem), which
            // checks only the direct list.
            return Find(nItemId) != null;
        }

        /// <summary>
        /// Indicates whether the library item with the specified id is present in this library manager.
        /// </summary>
        /// <param name="item">Item to be checked.</param>
        /// <returns>True if library manager item is present.</returns>
        public bool Contains(ILibManItem item)
        {
            return _items.Contains(item);
        }

        /// <summary>
        /// Returns the index of the library item with the specified id.
        /// </summary>
        /// <param name="nItemId">Id to return index for.</param>
        /// <returns>Index of the item or -1 if it is not present.</returns>
        public int IndexOf(long nItemId)
        {
            // Searches only the direct list.
            for (int n = 0; n < _items.Count; ++n)
                if (_items[n].Id == nItemId)
                    return n;
            return -1;
        }

        /// <summary>
        /// Returns the index of the library item with the specified name.
        /// </summary>
        /// <param name="stName">Name to find.</param>
        /// <returns>Index of the item or -1 if it is not present.</returns>
        public int IndexOf(string stName)
        {
            // Uses the same case-insensitive invariant comparison as the duplicate check in Add
            // and Insert.
            for (int n = 0; n < _items.Count; ++n)
                if (String.Compare(_items[n].Name, stName, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return n;
            return -1;
        }

        /// <summary>
        /// Returns the index of the specified library item.
        /// </summary>
        /// <param name="item">Item to return index for.</param>
        /// <returns>Index of the item or -1 if it is not present.</returns>
        public int IndexOf(ILibManItem item)
        {
            return _items.IndexOf(item);
        }

        /// <summary>
        /// Adds the specified item to the list of managed libraries.
        /// </summary>
        /// <param name="item">Library manager item to add.</param>
        /// <returns>Index of the item after the operation.</returns>
        public int Add(ILibManItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // Names must be unique in the direct list, compared case-insensitively with the
            // invariant culture. If the name is already taken, nothing is added, attached or
            // raised, and the index of the existing item is returned. The rejected item is not
            // released here.
            int nIndex = IndexOf(item.Name);
            if (nIndex < 0)
            {
                // The count is read before the add, so it equals the index the new item gets.
                nIndex = _items.Count;
                _items.Add(item);
                _idToItem = null;

                // The item is attached before ItemAdded is raised, so handlers see an item that
                // already reports changes and carries the root project handle.
                AttachItem(item, false);

                OnItemAdded(new LibManItemEventArgs(item));
            }
            return nIndex;
        }

        /// <summary>
        /// Inserts the specified item at the specified index.
        /// </summary>
        /// <param name="nIndex">Index to insert item at.</param>
        /// <param name="item">Item to insert.</param>
        public void Insert(int nIndex, ILibManItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // Same name rule as Add. A duplicate is skipped without any signal to the caller.
            if (IndexOf(item.Name) < 0)
            {
                _items.Insert(nIndex, item);
                _idToItem = null;

                AttachItem(item, false);

                OnItemAdded(new LibManItemEventArgs(item));
            }
        }

        /// <summary>
        /// Removes the library item with the specified id.
        /// </summary>
        /// <param name="nItemId">Id of item to be removed.</param>
        public void Remove(long nItemId)
        {
            // The scan runs from the end and stops at the first match, so at most one item is
            // removed even if several share the id.
            for (int n = _items.Count - 1; n >= 0; --n)
            {
                ILibManItem item = _items[n];

                if (item.Id == nItemId)
                {
                    // Order: detach, remove from the list, clear the id table, raise ItemRemoved,
                    // release. Handlers therefore get an item that has not yet been released.
                    DetachItem(item);
                    _items.RemoveAt(n);
                    _idToItem = null;

                    OnItemRemoved(new LibManItemEventArgs(item));
                    item.Release();
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the specified item from the library manager.
        /// </summary>
        /// <param name="item">Item to be removed.</param>
        public void Remove(ILibManItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            DetachItem(item);
            _items.Remove(item);
            _idToItem = null;

            OnItemRemoved(new LibManItemEventArgs(item));
            item.Release();
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="nIndex">Index of item to remove.</param>
        public void RemoveAt(int nIndex)
        {
            ILibManItem item = _items[nIndex];
            DetachItem(item);
            _items.RemoveAt(nIndex);
            _idToItem = null;

            OnItemRemoved(new LibManItemEventArgs(item));
            item.Release();
        }

        /// <summary>
        /// Removes all library items.
        /// </summary>
        public void Clear()
        {
            // Items are removed from the front one at a time, so each one gets its own detach,
            // ItemRemoved event and Release. An empty list does nothing.
            while (Count > 0)
                RemoveAt(0);
        }

        /// <summary>
        /// Returns all library manager items in this object.
        /// </summary>
        /// <param name="bRecurse">If true, indirectly referenced library manager items are returned as well.</param>
        /// <returns>Array of all library manager items.</returns>
        public ILibManItem[] GetAllLibraries(bool bRecurse)
        {
            // With recursion, items are keyed by resolved library, so two items for the same
            // library appear once, and the order follows the dictionary rather than the direct
            // list. Without recursion, the result is a fresh copy of the direct list in list
            // order, and changing the array does not change the list.
            if (bRecurse)
            {
                // This is potentially a very inefficient operation. Use with
                // caution and avoid this method where possible.

                ILibraryResolutionContext ctx = CreateResolutionContext();
                LDictionary<string, ILibManItem> dictTmp = new LDictionary<string, ILibManItem>();

                CollectAllItems(ctx, dictTmp);

                ILibManItem[] result = new ILibManItem[dictTmp.Count];
                dictTmp.Values.CopyTo(result, 0);

                return result;
            }
            else
            {
                ILibManItem[] result = new ILibManItem[_items.Count];
                _items.CopyTo(result);
                return result;
            }
        }

        #endregion

		#region IGenericObject Members

        /// <summary>
        /// Called after <see cref="IObject2.Deserialize">IObject2.Deserialize</see> returns.
        /// </summary>
        public override void AfterDeserialize()
        {
            // handle items

            base.AfterDeserialize();

            // Deserialized items arrive without event subscriptions or root project stamps.
            // Attaching with bOwnerOnly set to false wires both.
            foreach (ILibManItem item in _items)
            {
                AttachItem(item, false);
            }
        }

        /// <summary>
        /// Called after <see cref="ICloneable.Clone">ICloneable.Clone</see> returns.
        /// </summary>
        public override void AfterClone()
        {
            // handle items

            base.AfterClone();

            // The id table came along with the clone and still holds the source's items, so Find
            // would hand out items that this clone does not save: it is rebuilt from the clone's own.
            _idToItem = null;

            // Deep duplication produces new item instances, and these need their own subscriptions
            // to this clone.
            foreach (ILibManItem item in _items)
            {
                AttachItem(item, false);
            }
        }

        #endregion

        #region IObject Members

        /// <summary>
        /// Creates a merger for the merging process.
        /// </summary>
        /// <param name="obj">To be compared or merged object.</param>
        /// <returns>A merger or null if the object cannot be merged with this object.</returns>
        public IObjectMerger CreateMerger(IObject obj)
        {
            ILibManObject libmanobj = obj as ILibManObject;

            if (libmanobj != null)
            {
                // A merger is returned for any ILibManObject, not only for this class.
                return new LibManObjectMerger();
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Event Emitters

        /// <summary>
        /// Emits the LibManObject.ItemAdded event.
        /// </summary>
        /// <param name="e">Event information.</param>
        protected virtual void OnItemAdded(LibManItemEventArgs e)
        {
            if (_ehItemAdded != null)
                _ehItemAdded.Invoke(new object[] { this, e });
        }

        /// <summary>
        /// Emits the LibManObject.ItemRemoved event.
        /// </summary>
        /// <param name="e">Event information.</param>
        protected virtual void OnItemRemoved(LibManItemEventArgs e)
        {
            if (_ehItemRemoved != null)
                _ehItemRemoved.Invoke(new object[] { this, e });
        }

        /// <summary>
        /// Emits the LibManObject.ItemChanged event.
        /// </summary>
        /// <param name="e">Event information.</param>
        protected virtual void OnItemChanged(LibManItemEventArgs e)
        {
            if (_ehItemChanged != null)
                _ehItemChanged.Invoke(new object[] { this, e });
        }
        
        /// <summary>
        /// Emits the LibManObject.ItemContentChanged event.
        /// </summary>
        /// <param name="e">Event information.</param>
        protected virtual void OnItemContentChanged(LibManItemEventArgs e)
        {
            if (_ehItemContentChanged != null)
                _ehItemContentChanged.Invoke(new object[] { this, e });
        }

        #endregion

        #region Event Handler Management

        /// <summary>
        /// The ItemAdded event is raised when an item is added to the LibManObject.
        /// </summary>
        public event LibManItemEventHandler ItemAdded
        {
            add { _ehItemAdded = WeakMulticastDelegate.CombineUnique(_ehItemAdded, value); }
            remove { _ehItemAdded = WeakMulticastDelegate.Remove(_ehItemAdded, value); }
        }

        /// <summary>
        /// The ItemRemoved event is raised when an item is removed from the LibManObject.
        /// </summary>
        public event LibManItemEventHandler ItemRemoved
        {
            add { _ehItemRemoved = WeakMulticastDelegate.CombineUnique(_ehItemRemoved, value); }
            remove { _ehItemRemoved = WeakMulticastDelegate.Remove(_ehItemRemoved, value); }
        }

        /// <summary>
        /// The ItemChanged event is raised when an item's attributes changed.
        /// </summary>
        public event LibManItemEventHandler ItemChanged
        {
            add { _ehItemChanged = WeakMulticastDelegate.CombineUnique(_ehItemChanged, value); }
            remove { _ehItemChanged = WeakMulticastDelegate.Remove(_ehItemChanged, value); }
        }

        /// <summary>
        /// The ItemContentChanged event is raised when an item's content changed.
        /// </summary>
        public event LibManItemEventHandler ItemContentChanged
        {
            add { _ehItemContentChanged = WeakMulticastDelegate.CombineUnique(_ehItemContentChanged, value); }
            remove { _ehItemContentChanged = WeakMulticastDelegate.Remove(_ehItemContentChanged, value); }
        }

        #endregion
        #region "IExchangeObject Members"

        /// <summary>
        /// Checks if a division of the specified object to the indicated children
        /// is possible.
        /// </summary>
        /// <param name="parentObject">Object to check for exchanging or null if this object is a top-level object.</param>
        /// <param name="childObjects">Objects to check for exchanging.</param>
        /// <returns>A (non-negative) number of the amount of divisions or -1 if it is not possible.</returns>
        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            // Throws NullReferenceException while the object has no meta object.
            return Common.CheckRelationships(_metaObject.ProjectHandle, parentObject, childObjects);
        }

        /// <summary>
        /// Indicates whether the object can be renamed.
        /// </summary>
        public bool CanRename { get { return false; } }

        /// <summary>
        /// Checks if the passed type of child object is allowed for the device object.
        /// </summary>
        /// <param name="childObjectType">Type of object to be checked.</param>
        /// <returns>true when the type of child object is allowed.</returns>
        public bool AcceptsChildObject(Type childObjectType)
        {
            return Common.AcceptsChildObject(childObjectType);
        }

        /// <summary>
        /// Returns the namespace of the object; can never be changed.
        /// </summary>
        public Guid Namespace { get { return Guid.Empty; } }

        /// <summary>
        /// Called, when the object was successfully renamed.
        /// </summary>
        public void HandleRenamed()
        {
        }

        #endregion
        #region "IObject Members"

        /// <summary>
        /// Converts representational data to textual cooridinates.
        /// </summary>
        /// <param name="nPosition">Position in an object (character count).</param>
        /// <returns>Textual representation.</returns>
        public string GetPositionText(long nPosition)
        {
            return null;
        }

        /// <summary>
        /// The get/set property of the MetaObject where the object is contained.
        /// </summary>
        public IMetaObject MetaObject
        {
            get { return _metaObject; }
            set
            {
                // A null meta object is accepted. AttachItem then skips the stamping, so items
                // keep their previous root handle and guid.
                _metaObject = value;

                foreach (ILibManItem item in _items)
                    AttachItem(item, true);
            }
        }

        /// <summary>
        /// Checks whether the passed name is a valid name for renaming the object.
        /// </summary>
        public bool CheckName(string stName)
        {
            return true;
        }

        /// <summary>
        /// Currently not used.
        /// </summary>
        public IEmbeddedObject[] EmbeddedObjects
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Unused.
        /// </summary>
        public IUniqueIdGenerator UniqueIdGenerator
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Unused.
        /// </summary>
        public String GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return null;
        }

        /// <summary>
        /// Checks if the passed object is allowed as the parent object of this object's type.
        /// </summary>
        /// <param name="parentObject">Parent object object to be checked.</param>
        /// <returns>True, if the object is allowed as the parent object.</returns>
        public bool AcceptsParentObject(IObject parentObject)
        {
            int nHandle = -1;

            // The handle comes from the parent's meta object if there is one, otherwise from the
            // primary project. With neither, the handle stays at -1 and any parent is accepted.
            if (parentObject != null &&
                parentObject.MetaObject != null)
            {
                nHandle = parentObject.MetaObject.ProjectHandle;
            }
            else if (SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                nHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            }

            // A negative handle means no project could be found, and in that case any parent is
            // accepted.
            return nHandle < 0 || Common.AcceptsParentObject(nHandle, parentObject);
        }

        /// <summary>
        /// Checks whether the object is allowed as a top-level object in the given project.
        /// </summary>
        /// <param name="nProjectHandle">Handle of the project to check for.</param>
        public bool AcceptsTopLevel(int nProjectHandle)
        {
            return Common.AcceptsParentObject(nProjectHandle, null);
        }

        #region Serialization Handling

        /// <summary>
        /// Sets a serializable value on this instance
        /// </summary>
        /// <param name="stValueName">Value name</param>
        /// <param name="value">Object value</param>
        public override void SetSerializableValue(string stValueName, object value)
        {
            SetSerializableValue(stValueName, value, (IArchiveReporter) null);
        }

        /// <summary>
        /// Sets a serializable value on this instance, and report any changes
        /// </summary>
        /// <param name="stValueName">Value name</param>
        /// <param name="value">Object value</param>
        /// <param name="reporter">Archive reporter or null</param>
        public override void SetSerializableValue(string stValueName, object value, IArchiveReporter reporter)
        {
            // The LibraryList value is not stored. Each library in it becomes an unmanaged item,
            // keyed by path, and goes through Add, so duplicate names are dropped and ItemAdded
            // fires for each one added.
            if (stValueName == "LibraryList" && value != null && value is LibraryList)
            {
                LibraryList lstLibraries = (LibraryList)value;
            
                foreach (ILibraryObject objLibrary in lstLibraries) 
                {
                    ILibManItem libmanItem = CreateUnmanagedLibManItem(objLibrary.LibraryPath);
                    this.Add(libmanItem);
                }
            }
            else
            {
                // Every other value name goes to the base class unchanged.
                base.SetSerializableValue(stValueName, value, reporter);
            }
        }
        #endregion

        #endregion
        #region "private Helper Methods"

        /// <summary>
        /// Gathers library manager item information.
        /// </summary>
        /// <param name="libmanItem">Item to get information from.</param>
        /// <param name="bPublishSymbols">Is set to true if symbols should be
        /// publically available because it is embedded in a container.</param>
        /// <param name="bLinkAllContent">Is set to true if all content is to be linked.</param>
        private void GetLibManItemInfo(ILibManItem libmanItem, ILibraryResolutionContext ctx, out bool bPublishSymbols, out bool bLinkAllContent, out bool bSystemLibrary, out bool bQualifiedOnly, out Dictionary<string, IExpression> parameters)
        {
            // All flags default to false, so attributes that an item does not implement are
            // reported as false.
            bPublishSymbols = false;
            bLinkAllContent = false;
            bQualifiedOnly = false;
            bSystemLibrary = false;

            // publish symbols in container
            if (libmanItem is IExtendedLibManItemAttributes)
            {
                bPublishSymbols = ((IExtendedLibManItemAttributes)libmanItem).PublishSymbolsInContainer;
            }

            // link all content
            if ((libmanItem is AbstractLibManItem))
            {
                bLinkAllContent = ((AbstractLibManItem)libmanItem).LinkAllContent;
            }

            // qualified access only
            if (libmanItem is IExtendedLibManItemAttributes4)
            {
                bQualifiedOnly = ((IExtendedLibManItemAttributes4)libmanItem).QualifiedOnly;
            }

            // system library
            if (libmanItem is IExtendedLibManItemAttributes2)
            {
                IExtendedLibManItemAttributes2 extendedAttributes = (libmanItem as IExtendedLibManItemAttributes2);
                bSystemLibrary = extendedAttributes.SystemLibrary;
            }

            // get parameter values
            if (libmanItem is ILibManItem4)
            {
                // The variant that takes the resolution context is tried first. Items that
                // implement neither interface report null parameters, not an empty dictionary.
                parameters = ((ILibManItem4)libmanItem).GetParameterValues(ctx);
            }
            else if (libmanItem is ILibManItem3)
            {
                parameters = ((ILibManItem3)libmanItem).GetParameterValues();
            }
            else
            {
                parameters = null;
            }
        }

        /// <summary>
        /// Gathers placeholder item information.
        /// </summary>
        /// <param name="placeholder">Placeholder item to get information from.</param>
        private void GetPlaceholderInfo(IPlaceholderLibManItem placeholder, ILibraryResolutionContext ctx, out string stName, out string stDefaultLibraryId, out string stNamespace, out System.Guid guidResolver,
            out bool bPublishSymbols, out bool bLinkAllContent, out bool bSystemLibrary, out bool bQualifiedOnly, out Dictionary<string, IExpression> parameters)
        {
            stName = placeholder.PlaceholderName;
            // Placeholders that do not implement IPlaceholderLibManItem2 fall back to
            // PlaceholderResolution.TypeGuid as resolver.
            if (placeholder is IPlaceholderLibManItem2)
                guidResolver = ((IPlaceholderLibManItem2)placeholder).ResolverGuid;
            else
                guidResolver = PlaceholderResolution.TypeGuid;
            stNamespace = placeholder.Namespace;
            stDefaultLibraryId = placeholder.DefaultResolution;
            
            GetLibManItemInfo(placeholder, ctx, out bPublishSymbols, out bLinkAllContent, out bSystemLibrary, out bQualifiedOnly, out parameters);
        }
        #endregion
        #region "ILanguageModelProvider"
        /// <summary>
        /// Returns the ILanguageModel describing the libraries.
        /// </summary>
        /// <param name="lmbuilder">The language model builder to use (Framework v4.0)</param>
        /// <returns>An instance of a language model, or null if the object does not provide a language model for the given project.</returns>
        public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmbuilder)
        {
            // before 3.5.3.0, libman objects do not provide language model information
            if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version(3, 5, 3, 0))
                return null;

            // Both language model methods need the meta object to find the project, the parent
            // object and the list id.
            if (_metaObject == null)
                throw new InvalidOperationException("This object does not belong to a meta object.");

            System.Guid plclogicID = System.Guid.Empty;
            System.Guid applicationID = System.Guid.Empty;

            IMetaObjectStub metaParent;

            // get the id of the plclogic/application object
            if (_metaObject.ParentObjectGuid != System.Guid.Empty)
            {
                // Only a PLC logic parent or an application parent sets an id. Any other parent
                // type leaves both ids empty.
                metaParent = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);

                System.Diagnostics.Debug.Assert(metaParent != null);

                if (typeof(IPlcLogicObject).IsAssignableFrom(metaParent.ObjectType))
                {
                    plclogicID = metaParent.ObjectGuid;
                }
                else if (typeof(IApplicationObject).IsAssignableFrom(metaParent.ObjectType))
                {
                    applicationID = metaParent.ObjectGuid;
                }
            }

            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
            System.Diagnostics.Debug.Assert(project != null);

            // The project id is passed only when the project is itself a library. Otherwise the
            // builder gets an empty string.
            string projectID = string.Empty;
            if (project.Library)
                projectID = project.Id;

            ILanguageModel theModel = lmbuilder.CreateLanguageModel(
                                                    applicationID, plclogicID,
                                                    _metaObject.ObjectGuid, projectID);

            ILMLibraryList theList = lmbuilder.CreateLibraryList(_metaObject.ObjectGuid);
            theModel.LMLibraryList = theList;

            // Only the direct items become entries here. Indirect dependencies are not listed.
            ILibManItem[] roots = this.GetAllLibraries(false);
            ILibraryResolutionContext resolutionContext = CreateResolutionContext();

            foreach (ILibManItem root in roots)
            {
                // The simulation link flag stays false for both placeholder branches. Only the
                // library branch reads it from the managed library.
                bool bSimulationLink = false;
                bool bSystem = false;
                bool bQualifiedOnly = false;
                // An exception in one root skips that root only. The remaining roots are still
                // processed.
                try
                {
                    if (root is IPlaceholderLibManItem)
                    {
                        string stName, stDefaultLibraryId, stNamespace;
                        System.Guid guidResolver;
                        bool bPublishSymbols, bLinkAll; Dictionary<string, IExpression> parameters;
                        IPlaceholderLibManItem placeholder = root as IPlaceholderLibManItem;

                        GetPlaceholderInfo(placeholder, resolutionContext,
                                           out stName, out stDefaultLibraryId, out stNamespace, out guidResolver, 
                                           out bPublishSymbols, out bLinkAll, out bSystem, out bQualifiedOnly, out parameters);

                        ILMPlaceholderInfo aux = lmbuilder.CreateLibraryPlaceholder(
                            stName, stDefaultLibraryId, stNamespace, bPublishSymbols, bLinkAll, bSimulationLink, guidResolver);

                        // A non-null but empty parameter dictionary still produces an empty table
                        // here, unlike the XML output, which then writes no parameter-list.
                        if (parameters != null)
                        {
                            ILibParameterTable table2write = lmbuilder.CreateLibraryParameterTable();
                            foreach (string parameter in parameters.Keys)
                            {
                                table2write.AddParameter(parameter, parameters[parameter].ToString());
                            }
                            aux.ParamTable = table2write;
                        }

                        if (aux.PlaceholderInfo is ILibraryPlaceholder2)
                        {
                            (aux.PlaceholderInfo as ILibraryPlaceholder2).QualifiedOnlyLocal = bQualifiedOnly;
                        }

                        theList.AddPlaceholderInfo(aux);
                    }
                    // for compatibility with older profiles translate old libman based resolution to placeholders automatically
                    else if (Common.TreatManagedLibManItemsAsPlaceholders && root is IManagedLibManItem)
                    {
                        string stName, stDefaultLibraryId, stNamespace;
                        System.Guid guidResolver;
                        bool bPublishSymbols, bLinkAll; Dictionary<string, IExpression> parameters;

                        stName = root.Name;
                        // A name containing a wildcard is replaced by the display name of the
                        // library it currently resolves to. If no library matches, the wildcard
                        // name is kept as it is.
                        if (stName.Contains("*"))
                        {
                            IManagedLibraryRepository repository;
                            IManagedLibrary library = ManagedLibraryManager.Singleton.FindLibrary(resolutionContext, stName, out repository);
                            if (library != null)
                            {
                                // resolve wildcards for the dependency group "logical name"
                                stName = library.DisplayName;
                            }
                        }
                        stDefaultLibraryId = stName;
                        stNamespace = root.Namespace;
                        guidResolver = MappingResolution.TypeGuid;

                        GetLibManItemInfo(root, resolutionContext, out bPublishSymbols, out bLinkAll, out bSystem, out bQualifiedOnly, out parameters);

                        ILMPlaceholderInfo aux = lmbuilder.CreateLibraryPlaceholder(stName, stDefaultLibraryId, 
                                                                                    stNamespace, bPublishSymbols, bLinkAll,
                                                                                    bSimulationLink, guidResolver);

                        if (parameters != null)
                        {
                            ILibParameterTable table2write = lmbuilder.CreateLibraryParameterTable();
                            foreach (string parameter in parameters.Keys)
                            {
                                table2write.AddParameter(parameter, parameters[parameter].ToString());
                            }
                            aux.ParamTable = table2write;
                        }

                        theList.AddPlaceholderInfo(aux);
                    }
                    else
                    {
                        // load from IRI without using optional service
                        if (root is ILibManItem4)
                        {
                            // TryLoad reports failure as a return value. A failed root is left out
                            // of the model instead of aborting the whole list.
                            Exception error = ((ILibManItem4)root).TryLoad(resolutionContext);
                            if (error != null)
                            {
                                // swallow exception, to avoid failure of library writing even if IRI service
                                // doesn't return ILibraryResolution service
                                continue;
                            }
                        }
                        else if (root is ILibManItem2)
                        {
                            Exception error = ((ILibManItem2)root).TryLoad();
                            if (error != null)
                            {
                                // swallow exception, to avoid failure of library writing even if IRI service
                                // doesn't return ILibraryResolution service
                                continue;
                            }
                        }
                        else
                        {
                            // Items without TryLoad may throw here; the outer catch then skips the
                            // root.
                            root.Load();
                        }

                        // we are not guaranteed that there actually is a library linked;
                        // if not, we have to generate all the required information based
                        // on the item itself
                        string stName;
                        string stDefaultNamespace = null;
                        bSimulationLink = false;
                        bool bSystemApplication = false;
                        bool bQualifiedAccessOnly = false;

                        if (root is IManagedLibManItem)
                        {
                            // A null managed library makes the next line throw, and the root is
                            // then skipped by the outer catch.
                            IManagedLibrary library = (root is IManagedLibManItem2) ? ((IManagedLibManItem2)root).GetManagedLibrary(resolutionContext)
                                                                                      : ((IManagedLibManItem)root).ManagedLibrary;

                            stName = library.DisplayName;
                            stDefaultNamespace = Common.GetDefaultNamespace(library);

                            // A project info flag counts only if it holds a boxed bool that is
                            // true. Values of any other type are ignored.
                            if (library.ProjectInfo.ContainsValue("LinkInSimulation"))
                            {
                                object o = library.ProjectInfo.GetValue("LinkInSimulation"); 
                                if (o is bool && ((bool)o) == true)
                                {
                                    bSimulationLink = true;
                                }
                            }

                            if (library.ProjectInfo.ContainsValue("SystemApplicationLibrary"))
                            {
                                object o = library.ProjectInfo.GetValue("SystemApplicationLibrary"); 
                                if (o is bool && ((bool)o) == true)
                                {
                                    bSystemApplication = true;
                                }
                            }

                            if (library.ProjectInfo.ContainsValue("LanguageModelAttribute"))
                            {
                                object o = library.ProjectInfo.GetValue("LanguageModelAttribute");
                                if (o is string)
                                {
                                    string value = o as string;

                                    // The attribute value is compared with ==, which is an
                                    // ordinal, case-sensitive comparison.
                                    if (value == CompileAttributes.ATTRIBUTE_QUALIFIED_ACCESS_ONLY)
                                        bQualifiedAccessOnly = true;
                                }
                            }
                        }
                        else
                        {
                            stName = root.Name;
                        }

                        bool bPublishSymbols, bLinkAll; Dictionary<string, IExpression> parameters;
                        // In this method, bSystem holds the item's SystemLibrary attribute. The
                        // library's SystemApplicationLibrary value goes to bSystemApplication
                        // instead.
                        GetLibManItemInfo(root, resolutionContext, out bPublishSymbols, out bLinkAll, out bSystem, out bQualifiedOnly, out parameters);

                        // The library id is the name in lower case with the invariant culture, for
                        // example "MyLib" becomes "mylib". Names that differ only in case
                        // therefore give the same id.
                        ILMLibraryInfo aux2 = lmbuilder.CreateLibInfo(stName.ToLowerInvariant(),
                            stDefaultNamespace, root.Namespace, bSystem, bPublishSymbols, bLinkAll, bSimulationLink, bQualifiedAccessOnly);

                        theList.AddLibraryInfo(aux2);

                        // QualifiedOnlyLocal carries the item's own QualifiedOnly attribute. The
                        // library's qualified-access-only value is passed separately to
                        // CreateLibInfo.
                        if (aux2 is ILMLibraryInfo2)
                        {
                            (aux2 as ILMLibraryInfo2).QualifiedOnlyLocal = bQualifiedOnly;
                        }

                        // SystemApplication is assigned only when it is true, so otherwise the
                        // builder's default applies.
                        if (bSystemApplication)
                            aux2.SystemApplication = bSystemApplication;
                        if (parameters != null)
                        {
                            ILibParameterTable table2write = lmbuilder.CreateLibraryParameterTable();
                            foreach (string parameter in parameters.Keys)
                            {
                                table2write.AddParameter(parameter, parameters[parameter].ToString());
                            }
                            aux2.ParamTable = table2write;
                        }
                    }
                }
                catch
                {
                    // invalid library references are skipped
                }
            }

            // update target device and or all framework profiles
            Common.LibraryLoader.UpdateLibrariesPerApplication(resolutionContext, this);

            // UpdateLibrariesPerApplication runs once after every root, including roots that were
            // skipped.
            return theModel;
        }
        
        /// <summary>
        /// Returns the language model of all library manager dependencies as XML.
        /// </summary>
        /// <returns>The XML representation of the language model.</returns>
        public string GetLanguageModel()
        {
            if (_metaObject == null)
                throw new InvalidOperationException("This object does not belong to a meta object.");

            Guid plclogicID = System.Guid.Empty;
            Guid applicationID = System.Guid.Empty;

            // get the id of the plclogic/application object
            if (_metaObject.ParentObjectGuid != System.Guid.Empty)
            {
                IMetaObjectStub metaParent = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                System.Diagnostics.Debug.Assert(metaParent != null);

                if (typeof(IPlcLogicObject).IsAssignableFrom(metaParent.ObjectType))
                {
                    plclogicID = metaParent.ObjectGuid;
                }
                else if (typeof(IApplicationObject).IsAssignableFrom(metaParent.ObjectType))
                {
                    applicationID = metaParent.ObjectGuid;
                }
            }

            ILibManItem[] roots = this.GetAllLibraries(false);

            StringWriter writer = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(writer);

            // Layout: language-model, then library-list, then one placeholder or library element
            // per direct item, each with an optional parameter-list of parameter elements.
            xmlWriter.WriteStartElement("language-model");

            // write id of owning plclogic/application object
            if (plclogicID != System.Guid.Empty)
            {
                xmlWriter.WriteAttributeString("plclogic-id", plclogicID.ToString());
            }
            if (applicationID != System.Guid.Empty)
            {
                xmlWriter.WriteAttributeString("application-id", applicationID.ToString());
            }
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
            System.Diagnostics.Debug.Assert(project != null);
            // library-id is written only when the project is itself a library.
            if (project.Library)
            {
                xmlWriter.WriteAttributeString("library-id", project.Id);
            }

            xmlWriter.WriteStartElement("library-list");

            // id attribute
            xmlWriter.WriteAttributeString("id", this._metaObject.ObjectGuid.ToString());
            
            ILibraryResolutionContext resolutionContext = CreateResolutionContext();

            foreach (ILibManItem root in roots)
            {
                try
                {
                    if (root is IPlaceholderLibManItem)
                    {
                        IPlaceholderLibManItem placeholder = root as IPlaceholderLibManItem;

                        xmlWriter.WriteStartElement("placeholder");

                        // write name attribute
                        xmlWriter.WriteAttributeString("name", placeholder.PlaceholderName);

                        // write "resolution id"
                        if (root is IPlaceholderLibManItem2)
                        {
                            xmlWriter.WriteAttributeString("library_resolution_id",
                                XmlConvert.ToString(((IPlaceholderLibManItem2)root).ResolverGuid));
                        }
                        else            // fallback for old version of the items
                        {
                            xmlWriter.WriteAttributeString("library_resolution_id",
                            XmlConvert.ToString(PlaceholderResolution.TypeGuid));
                        }

                        // write namespace attribute
                        xmlWriter.WriteAttributeString("namespace", root.Namespace);

                        xmlWriter.WriteAttributeString("default-library", placeholder.DefaultResolution);

                        // publish symbols in container
                        if (root is IExtendedLibManItemAttributes)
                            xmlWriter.WriteAttributeString("publish-symbols-in-container", ((IExtendedLibManItemAttributes)root).PublishSymbolsInContainer ? "true" : "false");

                        // link all content
                        if ((root is AbstractLibManItem))
                            xmlWriter.WriteAttributeString("link-all-content", ((AbstractLibManItem)root).LinkAllContent ? "true" : "false");

                        // system library
                        if (root is IExtendedLibManItemAttributes2)
                        {
                            IExtendedLibManItemAttributes2 extendedAttributes = (root as IExtendedLibManItemAttributes2);
                            if (extendedAttributes.SystemLibrary)
                                xmlWriter.WriteAttributeString("system-library", "true");
                        }

                        // get parameters as key value pairs
                        Dictionary<string, IExpression> parameters;
                        if (root is ILibManItem4)
                        {
                            parameters = ((ILibManItem4)root).GetParameterValues(resolutionContext);
                        }
                        else if (root is ILibManItem3)
                        {
                            parameters = ((ILibManItem3)root).GetParameterValues();
                        }
                        else
                        {
                            parameters = null;
                        }

                        // write parameter list if there are parameters
                        if ((parameters != null) && (parameters.Count > 0))
                        {
                            xmlWriter.WriteStartElement("parameter-list");

                            foreach (string parameter in parameters.Keys)
                            {
                                xmlWriter.WriteStartElement("parameter");

                                xmlWriter.WriteAttributeString("name", parameter);
                                xmlWriter.WriteAttributeString("value", parameters[parameter].ToString());

                                xmlWriter.WriteEndElement();
                            }

                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();
                    }
                    // for compatibility with old projects translate old libman based resolution to placeholders automatically
                    else if (Common.TreatManagedLibManItemsAsPlaceholders && root is IManagedLibManItem)
                    {
                        string stName;

                        stName = root.Name;
                        if (stName.Contains("*"))
                        {
                            IManagedLibraryRepository aux;
                            IManagedLibrary library = ManagedLibraryManager.Singleton.FindLibrary(resolutionContext, stName, out aux);
                            if (library != null)
                            {
                                // resolve wildcards for the dependency group "logical name"
                                stName = library.DisplayName;
                            }
                        }

                        xmlWriter.WriteStartElement("placeholder");

                        // write name, library_resolution_id, namespace and default-library attributes
                        xmlWriter.WriteAttributeString("name", stName);
                        xmlWriter.WriteAttributeString("library_resolution_id",
                            XmlConvert.ToString(MappingResolution.TypeGuid));
                        xmlWriter.WriteAttributeString("namespace", root.Namespace);
                        // For mapped managed items the default library is the placeholder name
                        // itself.
                        xmlWriter.WriteAttributeString("default-library", stName);
                        // publish symbols in container
                        if (root is IExtendedLibManItemAttributes)
                            xmlWriter.WriteAttributeString("publish-symbols-in-container", ((IExtendedLibManItemAttributes)root).PublishSymbolsInContainer ? "true" : "false");

                        // link all content
                        if ((root is AbstractLibManItem))
                            xmlWriter.WriteAttributeString("link-all-content", ((AbstractLibManItem)root).LinkAllContent ? "true" : "false");

                        // system library
                        if (root is IExtendedLibManItemAttributes2)
                        {
                            IExtendedLibManItemAttributes2 extendedAttributes = (root as IExtendedLibManItemAttributes2);
                            if (extendedAttributes.SystemLibrary)
                                xmlWriter.WriteAttributeString("system-library", "true");
                        }

                        // get parameters as key value pairs
                        Dictionary<string, IExpression> parameters;
                        if (root is ILibManItem4)
                        {
                            parameters = ((ILibManItem4)root).GetParameterValues(resolutionContext);
                        }
                        else if (root is ILibManItem3)
                        {
                            parameters = ((ILibManItem3)root).GetParameterValues();
                        }
                        else
                        {
                            parameters = null;
                        }

                        // write parameter list if there are parameters
                        if ((parameters != null) && (parameters.Count > 0))
                        {
                            xmlWriter.WriteStartElement("parameter-list");

                            foreach (string parameter in parameters.Keys)
                            {
                                xmlWriter.WriteStartElement("parameter");

                                xmlWriter.WriteAttributeString("name", parameter);
                                xmlWriter.WriteAttributeString("value", parameters[parameter].ToString());

                                xmlWriter.WriteEndElement();
                            }

                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();
                    }
                    else
                    {
                        // load from IRI without using optional service
                        if (root is ILibManItem4)
                        {
                            Exception error = ((ILibManItem4)root).TryLoad(resolutionContext);
                            if (error != null)
                            {
                                // swallow exception, to avoid failure of library writing even if IRI service
                                // doesn't return ILibraryResolution service
                                continue;
                            }
                        }
                        else if (root is ILibManItem2)
                        {
                            Exception error = ((ILibManItem2)root).TryLoad();
                            if (error != null)
                            {
                                // swallow exception, to avoid failure of library writing even if IRI service
                                // doesn't return ILibraryResolution service
                                continue;
                            }
                        }
                        else
                        {
                            root.Load();
                        }

                        // we are not guaranteed that there actually is a library linked;
                        // if not, we have to generate all the required information based
                        // on the item itself
                        string stName;
                        // In this method, bSystem holds the library's SystemApplicationLibrary
                        // value and is written as system-application. The item's SystemLibrary
                        // attribute is written separately as system-library.
                        string stDefaultNamespace = null;
                        bool bQualifiedOnly = false;
                        bool bSimulationLink = false;
                        bool bSystem = false;

                        if (root is IManagedLibManItem)
                        {
                            IManagedLibrary library = (root is IManagedLibManItem2) ? ((IManagedLibManItem2)root).GetManagedLibrary(resolutionContext)
                                                                                      : ((IManagedLibManItem)root).ManagedLibrary;

                            stName = library.DisplayName;
                            stDefaultNamespace = Common.GetDefaultNamespace(library);

                            if (library.ProjectInfo.ContainsValue("LinkInSimulation"))
                            {
                                object o = library.ProjectInfo.GetValue("LinkInSimulation");
                                if (o is bool && ((bool)o) == true)
                                {
                                    bSimulationLink = true;
                                }
                            }

                            if (library.ProjectInfo.ContainsValue("SystemApplicationLibrary"))
                            {
                                object o = library.ProjectInfo.GetValue("SystemApplicationLibrary"); 
                                if (o is bool && ((bool)o) == true)
                                {
                                    bSystem = true;
                                }
                            }

                            if (library.ProjectInfo.ContainsValue("LanguageModelAttribute"))
                            {
                                object o = library.ProjectInfo.GetValue("LanguageModelAttribute");
                                if (o is string)
                                {
                                    string value = o as string;

                                    if (value == CompileAttributes.ATTRIBUTE_QUALIFIED_ACCESS_ONLY)
                                        bQualifiedOnly = true;
                                }
                            }
                        }
                        else
                        {
                            stName = root.Name;
                        }

                        xmlWriter.WriteStartElement("library");

                        // set the library name as id
                        xmlWriter.WriteAttributeString("library-id", stName.ToLowerInvariant());
                        
                        xmlWriter.WriteAttributeString("namespace", root.Namespace);
                        // default-namespace is written only for managed items. Other item types
                        // leave it null.
                        if (stDefaultNamespace != null)
                            xmlWriter.WriteAttributeString("default-namespace", stDefaultNamespace);

                        // publish symbols in container
                        if (root is IExtendedLibManItemAttributes)
                            xmlWriter.WriteAttributeString("publish-symbols-in-container", ((IExtendedLibManItemAttributes)root).PublishSymbolsInContainer ? "true" : "false");

                        // link all content
                        if ((root is AbstractLibManItem))
                            xmlWriter.WriteAttributeString("link-all-content", ((AbstractLibManItem)root).LinkAllContent ? "true" : "false");

                        // These attributes are written only when true. A missing attribute means
                        // false.
                        if (bSimulationLink)
                            xmlWriter.WriteAttributeString("LinkInSimulation", "true");
                        if (bSystem)
                            xmlWriter.WriteAttributeString("system-application", "true");
                        if (bQualifiedOnly)
                            xmlWriter.WriteAttributeString("qualified-access-only", "true");

                        // system library
                        if (root is IExtendedLibManItemAttributes2)
                        {
                            IExtendedLibManItemAttributes2 extendedAttributes = (root as IExtendedLibManItemAttributes2);
                            if (extendedAttributes.SystemLibrary)
                                xmlWriter.WriteAttributeString("system-library", "true");
                        }

                        Dictionary<string, IExpression> parameters;
                        if (root is ILibManItem4)
                        {
                            parameters = ((ILibManItem4)root).GetParameterValues(resolutionContext);
                        }
                        else if (root is ILibManItem3)
                        {
                            parameters = ((ILibManItem3)root).GetParameterValues();
                        }
                        else
                        {
                            parameters = null;
                        }

                        // write parameter list if there are parameters
                        if ((parameters != null) && (parameters.Count > 0))
                        {
                            xmlWriter.WriteStartElement("parameter-list");

                            foreach (string parameter in parameters.Keys)
                            {
                                xmlWriter.WriteStartElement("parameter");

                                xmlWriter.WriteAttributeString("name", parameter);
                                xmlWriter.WriteAttributeString("value", parameters[parameter].ToString());

                                xmlWriter.WriteEndElement();
                            }

                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();
                    }
                }
                catch
                {
                    // invalid library references are skipped
                }
            }

            // The two end elements close library-list and then language-model.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            // Close flushes the XML writer into the StringWriter, so it has to run before
            // ToString.
            xmlWriter.Close();

            // update target device and or all framework profiles
            Common.LibraryLoader.UpdateLibrariesPerApplication(resolutionContext, this);

            return writer.ToString();
        }

        /// <summary>
        /// Indicates whether the object "NeedsContextForLanguageModelProvision".
        /// </summary>
        public bool NeedsContextForLanguageModelProvision
        { 
            // Tells callers that this provider needs a context to build its language model.
            get { return true; } 
        }

        #endregion
        #region "private Helper Methods 2"

        /// <summary>
        /// Collects all library manager items, including those indirectly referenced
        /// as dependencies by other library items.
        /// </summary>
        /// <param name="ctx">The resolution context to be used</param>
        /// <param name="dictToFill">The target dictionary to fill.</param>
        private void CollectAllItemsById(ILibraryResolutionContext ctx, IDictionary<long, ILibManItem> dictToFill)
        {
            CollectAllItemsById(ctx, _items, dictToFill);
        }

        /// <summary>
        /// Collects all library manager items, including those indirectly referenced
        /// as dependencies by other library items.
        /// </summary>
        /// <param name="ctx">The resolution context to be used.</param>
        /// <param name="items">The collection to enumerate.</param>
        /// <param name="dictToFill">The target dictionary to fill.</param>
        private void CollectAllItemsById(ILibraryResolutionContext ctx, ICollection items, IDictionary<long, ILibManItem> dictToFill)
        {
            System.Diagnostics.Debug.Assert(items != null);
            System.Diagnostics.Debug.Assert(dictToFill != null);

            foreach (ILibManItem item in items)
            {
                // Each item is registered before its dependencies are visited. A dependency cycle,
                // or a library reached by several paths, therefore stops at the first visit
                // instead of recursing forever.
                if (dictToFill.ContainsKey(item.Id))
                    continue;

                dictToFill[item.Id] = item;

                // A failure while loading or walking one item drops only that item's subtree. The
                // item itself stays in the dictionary, as do any dependencies collected before the
                // exception.
                try
                {
                    // Dependencies are walked only when TryLoad reports no error. An item that
                    // fails to load is still counted, but its dependencies are not.
                    if (item is ILibManItem5)
                    {
                        // load from IRI with resultion context
                        if (((ILibManItem4)(ILibManItem5)item).TryLoad(ctx) == null)
                        {
                            // if loading was successful, recurse into dependencies
                            CollectAllItemsById(ctx, ((ILibManItem5)item).GetDependencies(ctx), dictToFill);
                        }
                    }
                    else if (item is ILibManItem4)
                    {
                        // load from IRI without using optional service
                        if (((ILibManItem4)item).TryLoad(ctx) == null)
                        {
                            // if loading was successful, recurse into dependencies
                            CollectAllItemsById(ctx, item.GetDependencies(), dictToFill);
                        }
                    }
                    else if (item is ILibManItem2)
                    {
                        if (((ILibManItem2)item).TryLoad() == null)
                        {
                            // if loading was successful, recurse into dependencies
                            CollectAllItemsById(ctx, item.GetDependencies(), dictToFill);
                        }
                    }
                    else
                    {
                        item.Load();
                        CollectAllItemsById(ctx, item.GetDependencies(), dictToFill);
                    }
                }
                catch
                {
                    // to stop the dispose-loading-effect
                }

                // The walk stops after the current item once Dispose has finished. This ends a
                // long collection started while the object was being released.
                if (_bDisposed)
                    break;
            }
        }

        /// <summary>
        /// Collects all library manager items, including those indirectly referenced
        /// as dependencies by other library items.
        /// </summary>
        /// <param name="ctx">The resolution context to be used.</param>
        /// <param name="dictToFill">The target dictionary to fill.</param>
        private void CollectAllItems(ILibraryResolutionContext ctx, IDictionary<string, ILibManItem> dictToFill)
        {
            CollectAllItems(ctx, _items, dictToFill);
        }

        /// <summary>
        /// Collects all library manager items, including those indirectly referenced
        /// as dependencies by other library items.
        /// </summary>
        /// <param name="ctx">The resolution context to be used.</param>
        /// <param name="items">The collection to enumerate.</param>
        /// <param name="dictToFill">The target dictionary to fill.</param>
        private void CollectAllItems(ILibraryResolutionContext ctx, ICollection items, IDictionary<string, ILibManItem> dictToFill)
        {
            System.Diagnostics.Debug.Assert(items != null);
            System.Diagnostics.Debug.Assert(dictToFill != null);

            foreach (ILibManItem item in items)
            {
                // The result of TryLoad is ignored here. Items that fail to load are still keyed
                // and their dependencies are still requested, unlike in CollectAllItemsById.
                if (item is ILibManItem4)
                {
                    // load from IRI with resultion context
                    ((ILibManItem4)item).TryLoad(ctx);
                }
                else if (item is ILibManItem2)
                {
                    ((ILibManItem2)item).TryLoad();
                }
                else
                {
                    try
                    {
                        item.Load();
                    }
                    catch
                    {
                        // to stop the dispose-loading-effect
                    }
                }

                // Key priority: the managed library display name, then the display name of the
                // placeholder's effective resolution, then the unmanaged path, then the item name.
                // Two items that resolve to the same library therefore share one entry.
                string stKey;

                if (item is IManagedLibManItem2 &&
                    (((IManagedLibManItem2)item).GetManagedLibrary(ctx) != null))
                {
                    stKey = ((IManagedLibManItem2)item).GetManagedLibrary(ctx).DisplayName;
                }
                else if ((item is IManagedLibManItem) &&
                          (((IManagedLibManItem)item).ManagedLibrary != null))
                {
                    stKey = ((IManagedLibManItem)item).ManagedLibrary.DisplayName;
                }
                else if (item is IPlaceholderLibManItem &&
                         ((IPlaceholderLibManItem)item).EffectiveResolution != null)
                {
                    stKey = ((IPlaceholderLibManItem)item).EffectiveResolution.DisplayName;
                }
                else if (item is IUnmanagedLibManItem)
                {
                    stKey = ((IUnmanagedLibManItem)item).Path;
                }
                else
                {
                    stKey = null;
                }
                if (stKey == null)
                    stKey = item.Name;

                // The first item found under a key wins, and only its dependencies are walked. The
                // check comes after loading, so later duplicates have still been loaded.
                if (dictToFill.ContainsKey(stKey))
                    continue;

                dictToFill[stKey] = item;

                if (item is ILibManItem5)
                {
                    // load from IRI with resultion context
                    CollectAllItems(ctx, ((ILibManItem5)item).GetDependencies(ctx), dictToFill);
                }
                else
                {
                    // There is no try block around GetDependencies in this method, so exceptions
                    // from it reach the caller of GetAllLibraries.
                    CollectAllItems(ctx, item.GetDependencies(), dictToFill);
                }

                // Ends the walk after the current item once the object has been disposed.
                if (_bDisposed)
                    break;
            }
        }

        /// <summary>
        /// Called after an item has been added.
        /// </summary>
        /// <param name="item">Item that has been added.</param>
        /// <param name="bOwnerOnly">False to associate for all notifications</param>
        private void AttachItem(ILibManItem item, bool bOwnerOnly)
        {
            System.Diagnostics.Debug.Assert(item != null);

            // When bOwnerOnly is true, only the root project handle and guid are refreshed. The
            // MetaObject setter uses this for items that already have their Changed and
            // ContentChanged handlers, so those handlers are not added a second time.
            if (bOwnerOnly == false)
            {
                item.Changed += new EventHandler(OnItemChanged);
                item.ContentChanged += new EventHandler(OnItemContentChanged);
            }

            //
            // If the library manager is the primary one, we make sure that the library
            // items get provided the correct project handle and guid.
            //
            if (_metaObject != null &&
                SystemInstances.Engine.Projects.PrimaryProject != null &&
                _metaObject.ProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle &&
                item is AbstractLibManItem)
            {
                ((AbstractLibManItem)item).RootLibManProjectHandle = _metaObject.ProjectHandle;
                ((AbstractLibManItem)item).RootLibManObjectGuid = _metaObject.ObjectGuid;
            }
        }

        /// <summary>
        /// Called after an item has been removed.
        /// </summary>
        /// <param name="item">Item that has been removed.</param>
        private void DetachItem(ILibManItem item)
        {
            System.Diagnostics.Debug.Assert(item != null);

            // Removal works with new delegate instances because delegate equality compares target
            // and method.
            item.Changed -= new EventHandler(OnItemChanged);
            item.ContentChanged -= new EventHandler(OnItemContentChanged);

            // The reset uses the same primary-project condition as AttachItem, so it clears only
            // values that AttachItem could have set.
            if (_metaObject != null &&
                SystemInstances.Engine.Projects.PrimaryProject != null &&
                _metaObject.ProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle &&
                item is AbstractLibManItem)
            {
                ((AbstractLibManItem)item).RootLibManProjectHandle = -1;
                ((AbstractLibManItem)item).RootLibManObjectGuid = System.Guid.Empty;
            }
        }
        #endregion
		#region IEnumerable Members
        /// <summary>
        /// See <see cref="IEnumerable.GetEnumerator">IEnumerable.GetEnumerator</see>.
        /// </summary>
        /// <returns>An enumerator over the library items.</returns>
        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
        #endregion
		#region Item event handler

        private void OnItemChanged(object sender, EventArgs e)
        {
            // The sender is cast to ILibManItem, so a sender of any other type throws
            // InvalidCastException.
            OnItemChanged(new LibManItemEventArgs((ILibManItem)sender));
        }

        private void OnItemContentChanged(object sender, EventArgs e)
        {
            // Content changes clear the id table so the next Find rebuilds it with the current
            // dependencies. Plain Changed events leave the table as it is.
            _idToItem = null;

            OnItemContentChanged(new LibManItemEventArgs((ILibManItem)sender));
        }
        #endregion
		#region IHasLocalizedDisplayName

        /// <summary>
        /// The display name comes from the resource manager, so it follows the current UI language.
        /// </summary>
        public string LocalizedDisplayName { get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LibManObjectName"); } }
        #endregion
        #region IPlaceholderRedirection
        public string[] GetRedirectedPlaceholderNames()
        {
            // The returned array is a snapshot. Later changes to the table do not affect it.
            string[] results = new string[_placeholderRedirectionTable.Count];
            _placeholderRedirectionTable.Keys.CopyTo(results, 0);
            return results;
        }

        public string GetRedirectedPlaceholderResolution(string stPlaceholderName)
        {
            string stPlaceholderResolution;
            // Returns null when the placeholder has no redirection.
            _placeholderRedirectionTable.TryGetValue(stPlaceholderName, out stPlaceholderResolution);

            return stPlaceholderResolution;
        }

        public void SetRedirectedPlaceholderResolution(string stPlaceholderName, string stPlaceholderResolution)
        {
            // A null resolution removes the entry, so the table never holds null values. Reading
            // an absent name and reading a removed name both return null.
            if (stPlaceholderResolution != null)
            {
                _placeholderRedirectionTable[stPlaceholderName] = stPlaceholderResolution;
            }
            else
            {
                _placeholderRedirectionTable.Remove(stPlaceholderName);
            }
        }

        /// <summary>
        /// Redirection is served by this object itself.
        /// </summary>
        public IPlaceholderRedirection PlaceholderRedirection { get { return this; } }

        #endregion
        #region Library Hierarchy

        /// <summary>
        /// Provides access to a hierarchical representation of this library manager.
        /// </summary>
        /// <returns>Array of all root nodes in the hierarchy.</returns>
        public IEnumerable<ILibManNode> GetLibraryHierarchy()
        {
            // One root node per direct item, in list order.
            LibManNode[] nodes = new LibManNode[_items.Count];
            // Both caches are keyed by item name and live for a single call, so a library reached
            // through several paths is resolved and asked for its dependencies only once.
            Dictionary<string, IManagedLibrary> managedLibraryCache = new Dictionary<string, IManagedLibrary>();
            Dictionary<string, ILibManItem[]> dependencyCache = new Dictionary<string, ILibManItem[]>();

            ILibraryResolutionContext ctx = CreateResolutionContext();

            // build first level of nodes
            for (int i = 0; i < _items.Count; ++i)
            {
                nodes[i] = CreateLibManNode(ctx, null, _items[i], managedLibraryCache);

                // A node whose RecursionNode is set gets no children.
                if (nodes[i].RecursionNode == null)
                {
                    // build subtree hanging off this node
                    WalkDependencies(ctx, nodes[i], _items[i], managedLibraryCache, dependencyCache);
                }
            }

            return nodes;
        }

        /// <summary>
        /// Recursively walks the dependencies of the given library items and creates all
        /// child library nodes. 
        /// </summary>
        /// <param name="ctx">Resolution context to be used.</param>
        /// <param name="node">Node to walk dependencies for.</param>
        /// <param name="item">Library manager item to walk dependencies for.</param>
        /// <param name="managedLibraryCache">Dictionary that maps a library manager item name to the
        /// associated managed library instance.</param>
        /// <param name="dependencyCache">Dictionary that maps a library manager item name to
        /// an array of its dependencies.</param>
        private static void WalkDependencies(ILibraryResolutionContext ctx, LibManNode node, ILibManItem item,
            Dictionary<string, IManagedLibrary> managedLibraryCache,
            Dictionary<string, ILibManItem[]> dependencyCache)
        {
            ILibManItem[] dependencies;
            // Cached null dependency arrays are reused as well, and such an item becomes a leaf.
            if (!dependencyCache.TryGetValue(item.Name, out dependencies))
            {
                if (item is ILibManItem5)
                {
                    dependencies = ((ILibManItem5)item).GetDependencies(ctx);
                }
                else
                {
                    dependencies = item.GetDependencies();
                }

                dependencyCache[item.Name] = dependencies;
            }

            if (dependencies != null)
            {
                for (int i = 0; i < dependencies.Length; ++i)
                {
                    LibManNode child = CreateLibManNode(ctx, node, dependencies[i], managedLibraryCache);

                    if (child.RecursionNode == null)
                    {
                        WalkDependencies(ctx, child, dependencies[i], managedLibraryCache, dependencyCache);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a LibManNode instance for the given item.
        /// </summary>
        /// <param name="ctx">Resolution context to be used.</param>
        /// <param name="parentNode">Parent node.</param>
        /// <param name="item">Item to create node for.</param>
        /// <param name="managedLibraryCache">Dictionary that maps a library manager item name to the
        /// associated managed library instance.</param>
        /// <returns>The new node.</returns>
        private static LibManNode CreateLibManNode(ILibraryResolutionContext ctx, LibManNode parentNode, ILibManItem item, Dictionary<string, IManagedLibrary> managedLibraryCache)
        {
            IManagedLibrary managedLibrary;
            if (!managedLibraryCache.TryGetValue(item.Name, out managedLibrary))
            {
                // Only ManagedLibManItem and PlaceholderLibManItem resolve a library. Every other
                // item type gets a node without a managed library.
                if (item is ManagedLibManItem)
                {
                    // do not load dependendies for the library manager hierarchy
                    ((ManagedLibManItem)item).TryLoad(ctx);
                    managedLibrary = ((ManagedLibManItem)item).GetManagedLibrary(ctx);
                }
                else if (item is PlaceholderLibManItem)
                {
                    // do not load dependendies for the library manager hierarchy
                    ((PlaceholderLibManItem)item).TryLoad(ctx);
                    managedLibrary = ((PlaceholderLibManItem)item).EffectiveResolution;
                }
                else
                {
                    managedLibrary = null;
                }
                // Null results are cached too, so a failed lookup is not retried within the same
                // hierarchy build.
                managedLibraryCache[item.Name] = managedLibrary;
            }

            // The node stores only the item id and the library, not the item instance.
            return new LibManNode(parentNode, item.Id, managedLibrary);
        }
        #endregion

        #region ILibManObject5 Members

        /// <summary>
        /// Each call returns a new context, so Find, GetAllLibraries and the language model methods
        /// never share resolution state.
        /// </summary>
        public ILibraryResolutionContext CreateResolutionContext()
        {
            return new LibraryResolutionContext();
        }

        #endregion
    }
}
