/*
 * Describes one variable of an input method: its name, a type string, an Operator value and a
 * table of string attributes, each stored under its own key. The constructor checks and copies
 * everything; afterwards the members only read.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;


namespace PELTELOR.ElreVia.VisualElemRepository
{
   [Core.Components.TypeGuid("{CF227E78-A4E0-450c-BB9D-F794335E30F3}")]
   [StorageVersion("3.3.0.0")]
   class VisualElementInputVariable : GenericObject2, IVisualElementInputVariable
   {
      #region Attributes
      [DefaultSerialization("Name"), StorageVersion("3.3.0.0")]
      string _stName;
      [DefaultSerialization("Type"), StorageVersion("3.3.0.0")]
      string _stType;
      [DefaultSerialization("Operator"), StorageVersion("3.3.0.0")]
      PELTELOR.ElreVia.Core.LanguageModel.Operator _op;
      [DefaultSerialization("Attributes"), StorageVersion("3.3.0.0")]
      CaseInsensitiveHashtable _htAttributes = new CaseInsensitiveHashtable();
      #endregion
      
      #region ctor
      public VisualElementInputVariable()
      {}
      /// <summary>
      /// Refuses a null or empty name or type, a null attribute table and any null attribute value;
      /// op is taken unchecked.
      /// </summary>
      public VisualElementInputVariable(string stName, string stType,
         PELTELOR.ElreVia.Core.LanguageModel.Operator op, Hashtable htAttrs)
      {
         if(stName == null)
            throw new ArgumentNullException("stName");
         if(stName.Length == 0)
            throw new ArgumentException("stName");
         if(stType == null)
            throw new ArgumentNullException("stType");
         if(stType.Length == 0)
            throw new ArgumentException("stType");
         if(htAttrs == null)
            throw new ArgumentNullException("htAttrs");
         _stName = stName;
         _stType = stType;
         _op = op;
         foreach(DictionaryEntry de in htAttrs)
         {
            if(de.Value == null)
               throw new ArgumentException("htAttrs");
            // Each value is kept as given. GetAttributeValue later casts it to string, so a
            // non-string value fails there with InvalidCastException.
            _htAttributes.Add(de.Key, de.Value);
         }
      }
      #endregion

      #region Properties
      public string Name
      {
         get{ return _stName; }
      }
      public string Type
      {
         get{ return _stType; }
      }
      /// <summary>
      /// Returns the Operator given to the constructor; the type string is available through Type.
      /// </summary>
      public PELTELOR.ElreVia.Core.LanguageModel.Operator VariableType
      {
         get { return _op; }
      }
      #endregion
      
      /// <summary>
      /// Null values cannot be stored, so this is how to tell whether a key exists before calling
      /// GetAttributeValue.
      /// </summary>
      public bool HasAttribute(string stAttrKey)
      {
         return _htAttributes.ContainsKey(stAttrKey);
      }

      public string GetAttributeValue(string stAttrKey)
      {
         return (string) _htAttributes[stAttrKey];
      }
   }
}
