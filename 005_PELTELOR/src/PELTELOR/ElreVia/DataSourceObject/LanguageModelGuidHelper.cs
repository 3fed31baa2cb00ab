using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// Maps the names of entities from the language model to Guids.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{2B5F43C6-49CA-488d-9959-1C2671BED219}")]
    public class LanguageModelGuidHelper : GenericObject2
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public LanguageModelGuidHelper()
        {
        }

        /// <summary>
        /// Initializes the guid helper on the basis of a ILanguageModelGuidEntryProvider.
        /// </summary>
        /// <param name="prov">Providor to specify the names.</param>
        public LanguageModelGuidHelper(ILanguageModelGuidEntryProvider prov)
        {
            // Every provider name gets a fresh guid, so two helpers built from the same provider
            // never share guids. Names are upper-cased, so names differing only in case collapse
            // into one entry.
            if (prov == null)
                throw new ArgumentNullException("prov");
            string[] names = prov.EntryNames;
            if (names == null)
                throw new ArgumentException("prov");

            foreach (string stName in names)
                _htGuids[stName.ToUpperInvariant()] = Guid.NewGuid();
        }

        /// <summary>
        /// Gets the guid for an entity in the language model by specifing the name of this entity.
        /// </summary>
        public Guid this[string stName]
        {
            get
            {
                // Lookup ignores case through upper-casing. An unknown name is added with a new
                // guid, so this getter changes state, and later reads return that same guid.
                string st = stName.ToUpperInvariant();
                if (!_htGuids.Contains(st))
                    _htGuids[st] = Guid.NewGuid();
                return (Guid)_htGuids[st];
            }
        }

        /// <summary>
        /// Checks if the provider contains a gid for the specifed name of entity.
        /// </summary>
        /// <param name="stName">Name of entity.</param>
        /// <returns>True if provider knows guid for specified entity.</returns>
        public bool Contains(string stName)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");
            // Unlike the indexer, this does not add the name.
            return _htGuids.Contains(stName.ToUpperInvariant());
        }

        /// <summary>
        /// Removes an entity from the provider.
        /// </summary>
        /// <param name="stName">Name of entity to be removed.</param>
        public void Remove(string stName)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");
            // Removing an absent name does nothing. After removal, the next indexer read creates a
            // different guid.
            _htGuids.Remove(stName.ToUpperInvariant());
        }

        /// <summary>
        /// Guarantees that a gid will be generated for the entity with the specifed name.
        /// </summary>
        /// <param name="stName">Name of entity.</param>
        public void AssureCreated(string stName)
        {
            // Same effect as reading the indexer, without returning the guid.
            string st = stName.ToUpperInvariant();
            if (!_htGuids.Contains(st))
                _htGuids[st] = Guid.NewGuid();
        }

        #region private stuff

        /// <summary>
        /// Containes entity names and corresponding guids.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("NamesAndGuids")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private Hashtable _htGuids = new Hashtable();

        #endregion

    }
}
