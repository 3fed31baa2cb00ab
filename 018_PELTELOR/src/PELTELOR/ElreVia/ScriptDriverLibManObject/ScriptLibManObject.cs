/*
 * Script facade over one stored library manager object, addressed by project handle and object
 * GUID. Reads go through GetReadable, which fetches the object for reading on every call. Each
 * change opens the object for modification inside a Modifyable and mutates it. It then calls
 * Commit, which passes the object back with true, while the using block's Dispose passes it back
 * with false. Adding plain libraries needs ILibManObject2, placeholders need ILibManObject3, and
 * removal works on the base interface.
 */
namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
    #region Using Directives
    using System;
    using System.Collections.Generic;

    using PELTELOR.ElreVia.Core.Objects;
    using static PELTELOR.ElreVia.Core.SystemInstances;
    using PELTELOR.ElreVia.LibManObject;
    using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
    #endregion

    class ScriptLibManObject : IScriptLibManObject, IScriptLibManObjectMarker
    {
        readonly IScriptObject _baseObject;

        public ScriptLibManObject(IScriptObject baseObject)
        {
            this._baseObject = baseObject;
        }

        ILibManObject GetReadable()
        {
            // Fetched anew on each call, so reads see the current stored state rather than a copy
            // held by this facade.
            IMetaObject metaObject = ObjectMgr.GetObjectToRead(this._baseObject.handle, this._baseObject.guid);
            return (ILibManObject)metaObject.Object;
        }

        Modifyable GetModifyable()
        {
            IMetaObject metaObject = ObjectMgr.GetObjectToModify(this._baseObject.handle, this._baseObject.guid);
            return new Modifyable(metaObject);
        }

        #region IScriptLibManObject Members

        public IList<string> get_libraries(bool bRecursive)
        {
            // Returns names only, in the order GetAllLibraries yields them; bRecursive is passed
            // straight through.
            ILibManItem[] libraries = this.GetReadable().GetAllLibraries(bRecursive);
            string[] result = new string[libraries.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = libraries[i].Name;
            }
            return result;
        }

        public void add_library(string stName)
        {
            using (Modifyable mod = this.GetModifyable())
            {
                ILibManObject2 libManObject = mod.LibManObject as ILibManObject2;
                if (null == libManObject)
                {
                    throw new InvalidOperationException(Resources.LibManObjectDoesNotImplementILibManObject2);
                }
                // The item is loaded before it is added; if Load throws, Commit is never reached
                // and Dispose hands the object back with false.
                ILibManItem item = libManObject.CreateManagedLibManItem(stName, -1);
                item.Load();
                libManObject.Add(item);
                mod.Commit();
            }
        }

        public void add_placeholder(string stName, string stDefaultResolution)
        {
            using (Modifyable mod = this.GetModifyable())
            {
                ILibManObject3 libManObject = mod.LibManObject as ILibManObject3;
                if (null == libManObject)
                {
                    throw new InvalidOperationException(Resources.LibManObjectDoesNotImplementILibManObject3);
                }
                ILibManItem item = libManObject.CreatePlaceholderLibManItem(stName, stDefaultResolution, -1);
                item.Load();
                libManObject.Add(item);
                // A placeholder that neither the device nor the library profile resolves is redirected to its
                // default resolution, as Add Library does, so that it resolves when the project is opened again.
                if (libManObject is ILibManObject5 && string.IsNullOrEmpty(((IPlaceholderLibManItem4)item).EffectiveResolutionIgnoreRedirection))
                    ((ILibManObject5)libManObject).PlaceholderRedirection.SetRedirectedPlaceholderResolution(stName, stDefaultResolution);
                mod.Commit();
            }
        }

        public void remove_library(string stName)
        {
            using (Modifyable mod = this.GetModifyable())
            {
                foreach (ILibManItem lmi in mod.LibManObject.GetAllLibraries(false))
                {
                    // Names are compared ignoring case; only the first match is removed and
                    // committed, and the method then returns before the throw below.
                    if (stName.Equals(lmi.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        mod.LibManObject.Remove(lmi);
                        mod.Commit();

                        return;
                    }
                }
                // Reached only when no entry from the non-recursive listing matched, so libraries
                // that appear only in the recursive listing are not searched.
                throw new KeyNotFoundException(string.Format(Resources.LibraryX0WasNotFound, stName));
            }
        }

        public bool is_libman
        {
            get { return true; }
        }

        #endregion

        /// <summary>
        /// Holds an object opened for modification together with the library manager it contains,
        /// and passes that object back to SetObject through Commit or Dispose.
        /// </summary>
        struct Modifyable : IDisposable
        {
            IMetaObject _metaObject;

            internal readonly ILibManObject LibManObject;

            internal Modifyable(IMetaObject meta)
            {
                this._metaObject = meta;
                this.LibManObject = (ILibManObject)meta.Object;
            }

            #region IDisposable Members

            public void Dispose()
            {
                if (null != this._metaObject)
                {
                    // Passes false where Commit passes true; clearing the field makes a repeated
                    // Dispose on this same instance do nothing.
                    ObjectMgr.SetObject(this._metaObject, false, null);
                    this._metaObject = null;
                }
            }

            #endregion

            internal void Commit()
            {
                if (null != this._metaObject)
                {
                    // Clearing the field afterwards makes a repeated Commit on this same instance
                    // do nothing.
                    ObjectMgr.SetObject(this._metaObject, true, null);
                    this._metaObject = null;
                }
            }
        }
    }
}
