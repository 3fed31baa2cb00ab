using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    /// <summary>
    /// Generic object that stores the library ids.
    /// </summary>
    [TypeGuid("{475E2D23-D370-486a-BF04-61CD7F272D63}")]
    [StorageVersion("3.3.0.0")]
    public class SymbolLibraryIdTable : GenericObject2
    {
        #region Constants

        /// <summary>
        /// Marks a signature that has no library id. FillFromSignatures sets it when LibraryId is
        /// null, and AssignLibraryIds skips such signatures.
        /// </summary>
        public const int NoLibraryIdIndex = -1;

        #endregion
        #region Public Methods

        /// <summary>
        /// Creates a new <see cref="SymbolLibraryIdTable"/> and initialize it with the <see cref="LibraryIdIndex"/> of the signatures.
        /// </summary>
        /// <param name="signs">Required. The signatures for which to create the table.</param>
        /// <returns>The newly created instance.</returns>
        public static SymbolLibraryIdTable CreateAndAssignSymbolSignatures(IEnumerable<SymbolSignature> signs)
        {
            if (signs == null)
                throw new ArgumentNullException("signs");

            // The table starts empty, so numbering starts at 0 and cannot collide with ids already
            // stored.
            SymbolLibraryIdTable idtable = new SymbolLibraryIdTable();
            idtable.FillFromSignatures(signs);
            return idtable;
        }

        /// <summary>
        /// Sets the <see cref="SymbolSignature.LibraryId"/> from the table.
        /// </summary>
        /// <param name="signs">Required. The signatures for which to set the LibraryId.</param>
        public void AssignLibraryIds(IEnumerable<SymbolSignature> signs)
        {
            // reverse the table
            LDictionary<int, string> dictId2Lib = new LDictionary<int, string>();
            // Ids are distinct because each new library gets the next counter value, so Add never
            // meets a duplicate key here.
            foreach (KeyValuePair<string, int> kvp in _dictLib2Id)
            {
                dictId2Lib.Add(kvp.Value, kvp.Key);
            }

            // Set Signature.LibraryId.
            foreach (SymbolSignature sign in signs)
            {
                // Signatures must have been numbered against this same table; any other index is
                // missing from the reversed map.
                if (sign.LibraryIdIndex != NoLibraryIdIndex) // Is index valid? This implies that table is available (signs are created with index) so we don't check signs.LibraryIdIndex agains -1.
                    sign.LibraryId = dictId2Lib[sign.LibraryIdIndex];
            }
        }


        #endregion
        #region Private Methods

        private void FillFromSignatures(IEnumerable<SymbolSignature> signs)
        {
            Debug.Assert(signs != null);

            // Ids follow first-seen order of distinct non-null library ids. For example, libraries
            // A, B, A, null get 0, 1, 0, -1.
            int nNextId = 0;
            foreach (SymbolSignature sign in signs)
            {
                if (sign.LibraryId == null)
                {
                    sign.LibraryIdIndex = NoLibraryIdIndex;
                    continue;
                }
                
                // A repeated library reuses the id from its first occurrence, and the counter does
                // not advance.
                if (_dictLib2Id.TryGetValue(sign.LibraryId, out int libId) == true)
                {
                    sign.LibraryIdIndex = libId;
                }
                else
                {
                    _dictLib2Id[sign.LibraryId] = nNextId;
                    sign.LibraryIdIndex = nNextId;
                    nNextId++; 
                }
            }
        }


        #endregion
        #region Private Fields

        [DefaultSerialization("Table")]
        [StorageVersion("3.3.0.0")]
        [StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")] // as LDictionary <LDictionary>
        [DefaultDuplication(DuplicationMethod.CompleteCopy)]
        private LDictionary<string, int> _dictLib2Id = new LDictionary<string, int>();

        #endregion

    }
}
