/*
 * Holds the stored description of one visual element: library display name, name, type name,
 * category, description, sub-types, input names, extra libraries, element type, available events,
 * two integers, a delegate name, visibility, a minimal paint buffer size, attributes, interfaces,
 * four localization tables and a type node tree. Each field carries its storage key and version.
 * Most properties are plain pass-throughs, so the arrays and hashtables they return are the stored
 * objects. The localization properties convert between stored hashtables and generic dictionaries
 * with DictionaryHashtableConverter. As in VisualElementInputPersistentInfo, the type node tree
 * reaches storage only as IArchivable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.VisualElemRepository
{
   /// <summary>
   /// Collect the data, that will  be persistent consistent (but not the inpts).
   /// 
   /// </summary>
   /// 
   [StorageVersion("3.3.0.0")]
   [Core.Components.TypeGuid("{6B86A9CF-4281-461C-97BF-F6DDBF058F3C}")]
   class VisualElementPersistentInfo : GenericObject2
   {

      #region Attributes
      [DefaultSerialization("LibName"), StorageVersion("3.3.0.0")]
      string _stLibDisplayName;
      /// <summary>
      /// Has no initializer, so SubTypes is null until set or loaded, unlike _stsAddLibs, which
      /// starts as an empty array.
      /// </summary>
      [DefaultSerialization("SubTypes"), StorageVersion("3.3.0.0")]
      string[] _stsSubTypes;
      [DefaultSerialization("Name"), StorageVersion("3.3.0.0")]
      string _stName;
      [DefaultSerialization("TypeName"), StorageVersion("3.3.0.0")]
      string _stTypeName;
      [DefaultSerialization("Category"), StorageVersion("3.3.0.0")]
      string _stCategory;
      [DefaultSerialization("Inputs"), StorageVersion("3.3.0.0")]
      string[] _stsInputs;
      [DefaultSerialization("AddLibs"), StorageVersion("3.3.0.0")]
      string[] _stsAddLibs = new string[0];
      [DefaultSerialization("Description"), StorageVersion("3.3.0.0")]
      string _stDescription;
      [DefaultSerialization("SubElemMember"), StorageVersion("3.3.0.0")]
      string _stSubElemMember;
      [DefaultSerialization("Type"), StorageVersion("3.3.0.0")]
      VisualElementType _elemType;
      /// <summary>
      /// The events array has no initializer and is null until set or loaded, like the sub-types
      /// and inputs.
      /// </summary>
      [DefaultSerialization("Events"), StorageVersion("3.3.0.0")]
      AvailableInputEvent[] _availableEvents;
      /// <summary>
      /// Exposed as NumberOfLmGuids. Neither it nor SortFlag checks its range, so any int, negative
      /// included, is stored.
      /// </summary>
      [DefaultSerialization("LmGuids"), StorageVersion("3.3.0.0")]
      int _nLmGuids;
      [DefaultSerialization("SortFlag"), StorageVersion("3.3.0.0")]
      int _iSortFlag;
      [DefaultSerialization("VisualElemDelegate"), StorageVersion("3.3.0.0")]
      string _stVisualElemDelegate;
      [DefaultSerialization("Attributes"), StorageVersion("3.3.2.0")]
      Hashtable _htAttributes = new Hashtable();
      /// <summary>
      /// Defaults to true, so an element counts as visible unless false is assigned or loaded.
      /// </summary>
      [DefaultSerialization("Visible"), StorageVersion("3.3.0.0")]
      bool _bVisible = true;    
      /// <summary>
      /// Starts from VisualElementIdentification.DEFAULT_OFFLINE_PAINT_BUFFER_SIZE; because it is a
      /// uint, the value can never be negative.
      /// </summary>
      [DefaultSerialization("MinPaintBufferSize"), StorageVersion("3.3.0.0")]
      uint _uiMinimalPaintBufferSize = VisualElementIdentification.DEFAULT_OFFLINE_PAINT_BUFFER_SIZE;
      /// <summary>
      /// The four localization tables have no initializer and stay null until they are set through
      /// their properties or loaded.
      /// </summary>
      [DefaultSerialization("LocalizedName"), StorageVersion("3.4.3.0")]
      Hashtable _htNameLocalization;
      [DefaultSerialization("LocalizedDesc"), StorageVersion("3.4.3.0")]
      Hashtable _htDescLocalization;
      [StorageVersion("3.4.3.0"), DefaultSerialization("LocalizedCategory")]
      Hashtable _htCategoryLocalization;
      [StorageVersion("3.4.3.0"), DefaultSerialization("LocalizedSubTypes")]
      Hashtable _htSubelementTypesLocalization;
      /// <summary>
      /// This is the newest stored field. It starts as an empty table, and Interfaces hands that
      /// table out directly.
      /// </summary>
      [DefaultSerialization("Interfaces"), StorageVersion("3.5.4.0"), StorageDefaultValueEmptyCollection]
      Hashtable _htInterfaces = new Hashtable();      
      #endregion

      /// <summary>
      /// Shared by SerializableTypeNodeTree and TypeNodeTree, so assigning either changes what the
      /// other returns.
      /// </summary>
      ITypeNodeTree _tnt;
      [DefaultSerialization("TypeNodeTree"), StorageVersion("3.3.0.0")]
      IArchivable SerializableTypeNodeTree
      {
         // The as cast turns a tree without IArchivable into null for storage, and the setter
         // turns a value that is not an ITypeNodeTree into null the same way.
         get { return _tnt as IArchivable; }
         set { _tnt = value as ITypeNodeTree; }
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
      public string[] SubTypes
      {
         get { return _stsSubTypes; }
         set { _stsSubTypes = value; }
      }
      public string[] Inputs
      {
         get { return _stsInputs; }
         set { _stsInputs = value; }
      }
      public string Description
      {
         get { return _stDescription; }
         set { _stDescription = value; }
      }
      public string SubElemMember
      {
         get { return _stSubElemMember; }
         set { _stSubElemMember = value; }
      }
      public VisualElementType Type
      {
         get { return _elemType; }
         set { _elemType = value; }
      }
      public string[] AdditionalLibraries
      {
         get { return _stsAddLibs; }
         set { _stsAddLibs = value; }
      }
      public AvailableInputEvent[] AvailableEvents
      {
         get { return _availableEvents; }
         set { _availableEvents = value; }
      }
      public int NumberOfLmGuids
      {
         get { return _nLmGuids; }
         set { _nLmGuids = value; }
      }
      public int SortFlag
      {
         get { return _iSortFlag; }
         set { _iSortFlag = value; }
      }
      public string VisualElemDelegate
      {
         get { return _stVisualElemDelegate; }
         set { _stVisualElemDelegate = value; }
      }
      /// <summary>
      /// Returns the stored table itself, so edits by a caller change what is stored; the setter
      /// accepts null.
      /// </summary>
      public Hashtable Attributes
      {
         get { return _htAttributes; }
         set { _htAttributes = value; }
      }
      public bool Visible
      {
         get { return _bVisible; }
         set { _bVisible = value; }
      }

      /// <summary>
      /// Any uint is accepted, zero included.
      /// </summary>
      public uint MinimalPaintBufferSize
      {
         get { return _uiMinimalPaintBufferSize; }
         set { _uiMinimalPaintBufferSize = value; }
      }

      // Make _htNameLocalization a regular dictionary in order to avoid hassle in C#
      // (two functions and type cast IDictionary)
      public Dictionary<string, string> NameLocalization
      {
         get 
         { 
            // Keys of the returned dictionary are compared with
            // LocalizationLanguages.LanguageComparer; the setter stores whatever table the
            // converter builds from value.
            return DictionaryHashtableConverter<string, string>.Singleton[_htNameLocalization, LocalizationLanguages.LanguageComparer];
         }
         set 
         { 
            _htNameLocalization = DictionaryHashtableConverter<string, string>.Singleton[value];
         }
      }

      // Make _htDescLocalization a regular dictionary in order to avoid hassle in C#
      // (see NameLocalization)
      public Dictionary<string, string> DescLocalization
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

      // Make _htSubelementTypesLocalization a regular dictionary in order to avoid hassle in C#
      // (see NameLocalization)
      public Dictionary<string, string[]> SubElementLocalization
      {
         get 
         {
            // Each value is a string array rather than a string, so the converter is used with
            // string[] as its value type; keys are compared with the same language comparer.
            return DictionaryHashtableConverter<string, string[]>.Singleton[_htSubelementTypesLocalization, LocalizationLanguages.LanguageComparer];
         }
         set 
         {
            _htSubelementTypesLocalization = DictionaryHashtableConverter<string, string[]>.Singleton[value];
         }
      }
      /// <summary>
      /// Passed through like Attributes, so callers get the stored table, not a copy.
      /// </summary>
      public Hashtable Interfaces
      {
         get { return _htInterfaces; }
         set { _htInterfaces = value; }
      }
   }
}
