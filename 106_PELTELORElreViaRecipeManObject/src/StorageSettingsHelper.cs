/*
 * Turns the recipe manager's storage settings into the column order, token separator and file
 * extension used by the textual reader and writer. Each part that is missing from the settings
 * keeps its default: no columns, ":=" and "txtrecipe".
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.RecipeManObject;

namespace PELTELOR.ElreVia.RecipeManObject
{
    internal class StorageSettingsHelper
    {
        public StorageSettingsHelper(IRecipeManagerStorageSettings storageSettings)
        {
            if (storageSettings != null)
            {
                ParseColumns(storageSettings.ColumnList);
                // An empty separator keeps ":=", but a separator made only of spaces is taken as
                // it is.
                if (!string.IsNullOrEmpty(storageSettings.TokenSeparator))
                    _stSeparator = storageSettings.TokenSeparator;

                DeriveExtension(storageSettings.FileExtension);
            }
        }

        private void DeriveExtension(string stExtension)
        {
            if (stExtension != null)
            {
                // Surrounding spaces and any leading or trailing dots are removed, so " .csv "
                // becomes "csv". A setting that trims to an empty string replaces the default with
                // an empty extension.
                _stExtension = stExtension.Trim().Trim('.');
            }
        }

        /// <summary>
        /// The column list is "|"-separated integers. Parts that do not parse, or that are not
        /// defined StorageColumn values, or that equal Invalid are dropped. Order and duplicates
        /// are kept, and a non-null list with no valid parts yields an empty array.
        /// </summary>
        private void ParseColumns(string stColumns)
        {
            if (stColumns != null)
            {

                List<StorageColumn> columns = new List<StorageColumn>();

                foreach (string stColumn in stColumns.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int i;
                    if (int.TryParse(stColumn, out i) && Enum.IsDefined(typeof(StorageColumn), i))
                        if (i != (int)StorageColumn.Invalid)
                        {
                            columns.Add((StorageColumn)i);
                        }
                }

                _columns = columns.ToArray();
            }
        }

        public StorageColumn[] Columns
        {
            get
            {
                return _columns;
            }
        }


        public string TokenSeparator
        {
            get
            {
                return _stSeparator;
            }
        }

        public string FileExtension
        {
            get
            {
                return _stExtension;
            }
        }

        private StorageColumn[] _columns = new StorageColumn[0];
        private string _stSeparator = ":=";
        private string _stExtension = "txtrecipe";
    }
}
