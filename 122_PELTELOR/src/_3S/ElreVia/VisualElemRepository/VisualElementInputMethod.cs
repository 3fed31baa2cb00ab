/*
 * Describes one method of a visual-element input: its name, its variables and a table of string
 * attributes, each stored under its own key. The constructor checks its arguments and copies the
 * attributes. It turns an EventSink2 attribute into ToCallInEvent and the event-method flag. The
 * properties and methods only read the fields.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;


namespace PELTELOR.ElreVia.VisualElemRepository
{
   [StorageVersion("3.3.0.0")]
   [Core.Components.TypeGuid("{E462ADB8-4797-4700-9FF2-7FF86F65E8B7}")]
   class VisualElementInputMethod : GenericObject2, IVisualElementInputMethod
   {
      #region Attributes
      [DefaultSerialization("MethodName"), StorageVersion("3.3.0.0")]
      string _stMethodName;
      [DefaultSerialization("ToCallIn"), StorageVersion("3.3.0.0")]
      string _stToCallInEvent;
      [DefaultSerialization("Variables"), StorageVersion("3.3.0.0")]
      VisualElementInputVariable[] _variables;
      [DefaultSerialization("EventMth"), StorageVersion("3.3.0.0")]
      bool _EventMethod = false;
      [DefaultSerialization("Attributes"), StorageVersion("3.3.0.0")]
      CaseInsensitiveHashtable _htAttributes = new CaseInsensitiveHashtable();
      #endregion

      #region ctor
      public VisualElementInputMethod()
      {}
      /// <summary>
      /// Refuses a null or empty name, null variables or attributes, and any null attribute value;
      /// the variables array itself is kept, not copied.
      /// </summary>
      public VisualElementInputMethod(string stName, 
         VisualElementInputVariable[] vars,
         Hashtable htAttrs)
      {
         if(stName == null)
            throw new ArgumentNullException("stName");
         if(stName.Length == 0)
            throw new ArgumentException("stName");
         if(vars == null)
            throw new ArgumentNullException("vars");
         if(htAttrs == null)
            throw new ArgumentNullException("htAttrs");
         _stMethodName = stName;
         _variables = vars;
         // Extract specific attributes!
         foreach(DictionaryEntry de in htAttrs)
         {
            // Every attribute is kept in _htAttributes; the EventSink2 key also marks an event method.
            if(de.Value == null)
               throw new ArgumentException("htAttrs");
            _htAttributes[de.Key] = de.Value;
            // The key is cast to string, so a non-string key throws InvalidCastException. Example:
            // an entry "eventsink2" = "OnPress" matches, which sets ToCallInEvent to "OnPress" and
            // EventMethod to true.
            if(string.Compare((string) de.Key, 
               "EventSink2", StringComparison.OrdinalIgnoreCase) == 0)
            {
               _stToCallInEvent = (string) de.Value;
               _EventMethod = true;
            }
         } 
      }
      #endregion

      #region Properties
      public string MethodName
      {
         get { return _stMethodName; }
      }
      public string ToCallInEvent
      {
         get { return _stToCallInEvent; }
      }
      /// <summary>
      /// Returns the internal array typed as the interface array through array covariance; storing
      /// an element of another implementing type into it throws ArrayTypeMismatchException.
      /// </summary>
      public IVisualElementInputVariable[] Variables
      {
         get { return _variables; }
      }
      public bool EventMethod
      {
         get { return _EventMethod; }
      }
      #endregion
      public bool HasAttribute(string stAttrKey)
      {
         return _htAttributes.ContainsKey(stAttrKey);
      }

      /// <summary>
      /// Values are cast to string. The constructor rejects null values, so use HasAttribute to
      /// test whether a key is present.
      /// </summary>
      public string GetAttributeValue(string stAttrKey)
      {
         return (string) _htAttributes[stAttrKey];
      }
   }
}
