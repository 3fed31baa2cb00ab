/*
 * Holds the stored description of one visual-element input: library display name, name, type name,
 * category, description, extra libraries, methods, attributes, interfaces, three localization
 * tables and a type node tree. AllInputsPersistentInfo stores an array of these, one per input,
 * taken from each input's ForPersistency. Most properties pass the field straight through, so the
 * arrays and hashtables they return are the stored ones. The localization properties convert
 * between stored hashtables and dictionaries with DictionaryHashtableConverter. The type node tree
 * reaches storage only as IArchivable.
 */
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.VisualElemRepository
{
   [Core.Components.TypeGuid("{CF8D77C5-9E80-42A8-A2AF-EC62B229EA22}")]
   [StorageVersion("3.3.0.0")]
   class VisualElementInputPersistentInfo : GenericObject2
   {
      [DefaultSerialization("LibName"), StorageVersion("3.3.0.0")]
      string _stLibDisplayName;
      [DefaultSerialization("Desc"), StorageVersion("3.3.0.0")]
      string _stDescription;
      [DefaultSerialization("Name"), StorageVersion("3.3.0.0")]
      string _stName;
      [DefaultSerialization("TypeName"), StorageVersion("3.3.0.0")]
      string _stTypeName;
      [DefaultSerialization("Category"), StorageVersion("3.3.0.0")]
      string _stCategory;
      /// <summary>
      /// Starts as an empty array, as the methods do, so a new object has no libraries or methods
      /// rather than null.
      /// </summary>
      [DefaultSerialization("AddLibs"), StorageVersion("3.3.0.0")]
      string[] _stsAddLibs = new string[0];
      [DefaultSerialization("Methods"), StorageVersion("3.3.0.0")]
      VisualElementInputMethod[] _methods = new VisualElementInputMethod[0];
      [DefaultSerialization("Attributes"), StorageVersion("3.3.2.0")]
      Hashtable _htAttributes = new Hashtable();
      /// <summary>
      /// The three localization tables have no initializer and stay null until they are set through
      /// their properties or loaded.
      /// </summary>
      [DefaultSerialization("LocalizedName"), StorageVersion("3.4.3.0")]
      Hashtable _htNameLocalization;
      [DefaultSerialization("LocalizedCategory"), StorageVersion("3.4.3.0")]
      Hashtable _htCategoryLocalization;
      [DefaultSerialization("LocalizedDesc"), StorageVersion("3.4.3.0")]
      Hashtable _htDescLocalization;
      [DefaultSerialization("Interfaces"), StorageVersion("3.5.4.0"), StorageDefaultValueEmptyCollection]
      Hashtable _htInterfaces = new Hashtable();

      /// <summary>
      /// This single field sits behind both SerializableTypeNodeTree, which storage uses, and the
      /// public TypeNodeTree, so assigning either changes both.
      /// </summary>
      ITypeNodeTree _tnt;
      [DefaultSerialization("TypeNodeTree"), StorageVersion("3.3.0.0")]
      IArchivable SerializableTypeNodeTree
      {
         get
         {
            // A tree that does not implement IArchivable comes back as null here, so it is not
            // stored. The setter likewise turns a value that is not an ITypeNodeTree into null.
            return _tnt as IArchivable;
         }
         set
         {
            _tnt = value as ITypeNodeTree;
         }
      }
      public ITypeNodeTree TypeNodeTree
      {
         get { return _tnt; }
         set { _tnt = value; }
      }

      public string LibDisplayName
      {
         get { return _stLibDisplayName; }
         set { _stLibDisplayName = value; }
      }
      public string Name
      {
         get { return _stName; }
         set { _stName = value; }
      }
      public string TypeName
      {
         get { return _stTypeName; }
         set { _stTypeName = value; }
      }
      public string Category
      {
         get { return _stCategory; }
         set { _stCategory = value; }
      }
      public string Description
      {
         get { return _stDescription; }
         set { _stDescription = value; }
      }
      public string[] AdditionalLibraries
      {
         get { return _stsAddLibs; }
         set { _stsAddLibs = value; }
      }
      public VisualElementInputMethod[] Methods
      {
         get { return _methods; }
         set { _methods = value; }
      }
      /// <summary>
      /// Returns the stored table itself, so changes a caller makes are what gets stored; the
      /// setter accepts any table, null included.
      /// </summary>
      public Hashtable Attributes
      {
         get { return _htAttributes; }
         set { _htAttributes = value; }
      }

      // Make _htNameLocalization a regular dictionary in order to avoid hassle in C#
      // (two functions and type cast IDictionary)
      public Dictionary<string, string> NameLocalization
      {
         get 
         {
            // Reads through the converter with LocalizationLanguages.LanguageComparer, the
            // comparer that every localization getter here passes.
            return DictionaryHashtableConverter<string, string>.Singleton[_htNameLocalization, LocalizationLanguages.LanguageComparer];
         }
         set 
         { 
            _htNameLocalization = DictionaryHashtableConverter<string, string>.Singleton[value];
         }
      }

      // Make _htCategoryLocalization a regular dictionary in order to avoid hassle in C#
      // (see NameLocalization)
      public Dictionary<string, string> CategoryLocalization
      {
         get 
         {
            return DictionaryHashtableConverter<string, string>.Singleton[_htCategoryLocalization, LocalizationLanguages.LanguageComparer];
         }
         set 
         { 
            _htCategoryLocalization = DictionaryHashtableConverter<string, string>.Singleton[value];
         }
      }

      // Make _htDescLocalization a regular dictionary in order to avoid hassle in C#
      // (see NameLocalization)
      public Dictionary<string, string> DescriptionLocalization
      {
         get 
         {
            return DictionaryHashtableConverter<string, string>.Singleton[_htDescLocalization, LocalizationLanguages.LanguageComparer];
         }
         set
         {
            _htDescLocalization = DictionaryHashtableConverter<string, string>.Singleton[value];
         }
      }
      /// <summary>
      /// Passed through like Attributes; the field starts as an empty table.
      /// </summary>
      public Hashtable Interfaces
      {
         get { return _htInterfaces; }
         set { _htInterfaces = value; }
      }
   }
}
