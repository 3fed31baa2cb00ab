/*
 * Reads a UTF-8 text recipe line by line, splits each non-empty line on the configured token
 * separator and maps the fields by position onto the configured columns. Each line becomes one
 * RecipeLoadedEntry. Because entries carry their variable name, OrderIsRelevant is false.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PELTELOR.ElreVia.RecipeManObject;

using System.IO;
using System.Diagnostics;

namespace PELTELOR.ElreVia.RecipeManObject
{

    public class TextualRecipeStreamReader : IRecipeStreamReader
    {
        public TextualRecipeStreamReader(IRecipeManagerStorageSettings storageSettings)
        {
            _storageHelper = new StorageSettingsHelper(storageSettings);
        }

        #region IRecipeStreamReader Members

        public void Initialize(Stream strSource)
        {
            _sr = new StreamReader(strSource, System.Text.UTF8Encoding.UTF8);
        }

        public bool OrderIsRelevant
        {
            get { return false; }
        }

        public ICollection<RecipeLoadedEntry> ReadEntries()
        {
            List<RecipeLoadedEntry> entries = new List<RecipeLoadedEntry>();

            while (true)
            {
                string stLine = _sr.ReadLine();
                if (stLine == null)
                    break;

                // Only truly empty lines are skipped; a line of spaces still becomes an entry.
                if (stLine != string.Empty)
                    entries.Add(ReadEntry(stLine));
            }

            return entries;
        }

        private RecipeLoadedEntry ReadEntry(string stLine)
        {
            Debug.Assert(!string.IsNullOrEmpty(stLine));

            RecipeLoadedEntry entry = new RecipeLoadedEntry();

            // StringSplitOptions.None keeps empty fields so positions stay aligned with the
            // columns. With ":=", "a:=:=c" gives "a", "" and "c".
            string[] stWords = stLine.Split(new string[] { _storageHelper.TokenSeparator }, StringSplitOptions.None);
            for (int i = 0; i < stWords.Length; i++)
            {
                // Fields beyond the configured columns are ignored, and columns with no field
                // leave their property unset. Type, Min and Max fields match no case below and are
                // dropped.
                StorageColumn column = (StorageColumn)(i < _storageHelper.Columns.Length ? _storageHelper.Columns[i] : StorageColumn.Invalid);
                if (column != StorageColumn.Invalid)
                {
                    string stWord = stWords[i];
                    switch (column)
                    {
                        case StorageColumn.VariableName:
                            entry.VariableName = stWord;
                            break;
                        case StorageColumn.Value:
                            // The value is unmasked to reverse the masking that
                            // TextualRecipeStreamWriter applies.
                            entry.Value = StringMaskHelper.UnmaskString(stWord);
                            break;

                        case StorageColumn.Name:
                            entry.Name = stWord;
                            break;

                        case StorageColumn.Comment:
                            entry.Comment = stWord;
                            break;
                    }
                }
            }

            return entry;
        }


        #endregion

        StreamReader _sr;

        private StorageSettingsHelper _storageHelper;
    }
}
