/*
 * Keeps the ordered list of repository sources and exposes it as a non-generic collection. Adding,
 * removing and moving a source through the public methods write the whole list back to
 * OptionsHelper.Repositories, which keeps the configuration persistent; the internal Add only
 * appends in memory. Removal can also delete the source's folder on disk.
 */
using System;
using System.Collections;
using System.IO;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceRepository
{
    public class RepositorySourceList : IRepositorySourceCollection
    {
        #region Private Fields

        private LList<IRepositorySource> _alSources        = new LList<IRepositorySource>();
        
        #endregion

        #region Internal Methods

        internal void Add(RepositorySource source)
        {
            this._alSources.Add(source);
        }

        #endregion

        #region IRepositorySourceCollection Members
        /// <summary>
        /// New sources are never internal and start with an empty location URL.
        /// </summary>
        public IRepositorySource AddRepositorySource(string stName)
        {
            RepositorySource source = new RepositorySource(stName, "", false);
            this.Add(source);
            OptionsHelper.Repositories = this._alSources; // to maintain persistency
            return source;
        }

        public void RemoveRepositorySource(IRepositorySource src)
        {
            this._alSources.Remove(src);
            OptionsHelper.Repositories = this._alSources;
        }

        public IRepositorySource this[int nIndex]
        {
            get
            {
                return (IRepositorySource)this._alSources[nIndex];
            }
        }

        #endregion

        #region ICollection Members

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public int Count
        {
            get
            {
                return this._alSources.Count;
            }
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)this._alSources).CopyTo(array, index);
        }

        public object SyncRoot
        {
            get
            {
                return ((ICollection)this._alSources).SyncRoot;
            }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return this._alSources.GetEnumerator();
        }
        #endregion

        #region IRepositorySourceCollection Members
        /// <summary>
        /// Insert uses the index after the removal. Example: for A, B, C, moving A to 2 first
        /// leaves B, C and then inserts at 2, giving B, C, A. A source that is not in the list
        /// throws InvalidOperationException.
        /// </summary>
        public void MoveRepository(IRepositorySource src, int nIndex)
        {
            int nOldIndex = this._alSources.IndexOf(src);
            if (nOldIndex < 0)
                throw new InvalidOperationException("The specified repository is not part of the manager.");

            this._alSources.RemoveAt(nOldIndex);
            this._alSources.Insert(nIndex, src);
            OptionsHelper.Repositories = this._alSources; // to maintain persistency
        }

        public void SaveOptions()
        {
            OptionsHelper.Repositories = this._alSources; // to maintain persistency
        }

        /// <summary>
        /// Nothing happens for a source that is not in the list. Otherwise it is removed and the
        /// list is saved first; then, if bDestroy is set, its LocationUrl folder is deleted
        /// recursively. A failed delete is reported through the message service and not rethrown,
        /// so the source stays removed.
        /// </summary>
        public void RemoveRepositorySource(IRepositorySource src, bool bDestroy)
        {
            if (this._alSources.Contains(src))
            {
                this.RemoveRepositorySource(src);

                if (bDestroy)
                {
                    try
                    {
                        Directory.Delete(src.LocationUrl, true);
                    }
                    catch (Exception exc)
                    {
                        SystemInstances.Engine.MessageService.Error(exc.Message);
                    }
                }
            }
        }
        #endregion

    }


}
