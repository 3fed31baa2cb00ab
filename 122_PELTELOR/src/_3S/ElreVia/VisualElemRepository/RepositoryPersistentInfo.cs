/*
 * Holds repository-wide stored state: the registered elements index, a string-to-string types map,
 * per-category localized maps, per-category default values and a drawing-mode flag. The maps are
 * kept as hashtables for storage, and the public properties convert them to and from generic
 * dictionaries on each access. The TypesMap and CategoriesMap getters build new dictionaries, so
 * editing a returned dictionary changes nothing stored until it is assigned back through the
 * setter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualElemRepository
{
   [StorageVersion("3.3.0.0")]
   [Core.Components.TypeGuid("{392BB0FA-6FAD-41C6-AC9E-6D6552CFCEC9}")]
   class RepositoryPersistentInfo : GenericObject2
   {
      [DefaultSerialization("ElementIndex"), StorageVersion("3.3.0.0")]
      RegisteredElementsIndex _regElemIndex = new RegisteredElementsIndex();
      [DefaultSerialization("TypesMap"), StorageVersion("3.3.0.0")]
      CaseInsensitiveHashtable _chtTypesMap = new CaseInsensitiveHashtable();
      [DefaultSerialization("CategoriesMap"), StorageVersion("3.4.3.0")]
      Hashtable _htCategoriesMap = new Hashtable();
      [DefaultSerialization("CategoriesDefaults"), StorageVersion("3.4.3.0")]
      Hashtable _htCategoriesDefaults = new Hashtable();

      [DefaultSerialization("ConvertedDrawing"), StorageVersion("3.4.0.0")]
      bool _convertedCodeDrawingMode = false;
      public bool ConvertedCodeDrawingMode
      {
         get { return _convertedCodeDrawingMode; }
         set { _convertedCodeDrawingMode = value; }
      }


      public RegisteredElementsIndex ElementsIndex
      {
         get { return _regElemIndex; }

         set
         {
            // Null is refused, so the field keeps the index it was created with or the last one
            // assigned here.
            if (value == null)
                throw new ArgumentNullException("ElementsIndex");

            _regElemIndex = value;
         }
      }

      // Make _chtTypesMap a regular dictionary in order to avoid hassle in C#
      // (two functions and type cast IDictionary)
      public Dictionary<string, string> TypesMap
      {
         get
         {
            // The OrdinalIgnoreCase comparer keeps lookups on the copy case-insensitive, so
            // "Button" and "BUTTON" find the same entry.
            Dictionary<string, string> _chtTypesMapConverted = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DictionaryEntry de in _chtTypesMap)
            {
               _chtTypesMapConverted.Add((string)de.Key, (string)de.Value);
            }
            return _chtTypesMapConverted;
         }
         set
         {
            if (value == null)
                throw new ArgumentNullException("TypesMap");

            // Replaces the table rather than merging into it, so keys absent from value are gone
            // after the assignment.
            _chtTypesMap = new CaseInsensitiveHashtable();
            foreach (KeyValuePair<string, string> kv in value)
            {
               _chtTypesMap.Add(kv.Key, kv.Value);
            }
         }
      }

      // Make _htCategoriesMap a dictionary of dictionaries in order to avoid hassle in C#
      // (see TypesMap)
      public Dictionary<string, Dictionary<string, string>> CategoriesMap
      {
         get
         {
            // The outer dictionary uses the default case-sensitive comparer; only the inner
            // per-category maps use the language comparer.
            Dictionary<string, Dictionary<string, string>> converted = new Dictionary<string, Dictionary<string, string>>();
            foreach (DictionaryEntry de in _htCategoriesMap)
            {
               // Every stored value must be a Hashtable, as the setter puts there; a value of
               // another type throws InvalidCastException here.
               converted[(string)de.Key] = DictionaryHashtableConverter<string, string>.Singleton[(Hashtable)de.Value, LocalizationLanguages.LanguageComparer];
            }
            return converted;
         }
         set
         {
            if (value == null)
               throw new ArgumentException("CategoriesMap");

            // The old table is discarded, so categories missing from value are dropped.
            _htCategoriesMap = new Hashtable();
            foreach (KeyValuePair<string, Dictionary<string, string>> kv in value)
            {
               _htCategoriesMap[kv.Key] = DictionaryHashtableConverter<string, string>.Singleton[kv.Value];
            }
         }
      }

      // Make _htCategoriesDefaults a dictionary in order to avoid hassle in C#
      // (see TypesMap)
      public Dictionary<string, string> CategoryDefaultValues
      {
         get
         {
            // Keys of the returned dictionary are compared with
            // LocalizationLanguages.LanguageComparer, as in the inner CategoriesMap maps.
            return DictionaryHashtableConverter<string, string>.Singleton[_htCategoriesDefaults, LocalizationLanguages.LanguageComparer];
         }
         set
         {
            _htCategoriesDefaults = DictionaryHashtableConverter<string, string>.Singleton[value];
         }
      }
   }
}
