using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.CodeMeter;

namespace PELTELOR
{
    namespace ElreVia
    {
        namespace ObjectManager
        {
            #region class GuidToObjectPropertyDictionary

            /// <summary>
            /// A dictionary that assigns <see cref="IObjectProperty" />s to <see cref="Guid">GUIDs</see>.
            /// </summary>
            [StorageVersion("3.3.0.0")]
            [TypeGuid("{2C41FA04-1834-41c1-816E-303C7AA2C05B}")]
            public class GuidToObjectPropertyDictionary : DictionaryBase, ICloneable
            {
                /// <summary>
                /// Indexer of the dictionary. It return the <see cref="IObjectProperty" />
                /// that is mapped to the specified key.
                /// </summary>
                public IObjectProperty this[Guid key]
                {
                    // The dictionary is backed by a Hashtable, so a missing key yields null here
                    // instead of throwing; use Contains to tell a missing key from a stored null.
                    get { return (IObjectProperty)Dictionary[key]; }
                    // Assigning replaces an existing entry or adds a new one, so unlike Add it
                    // never throws on a duplicate key.
                    set { Dictionary[key] = value; }
                }

                /// <summary>
                /// Adds an element with the specified key and value into the dictionary.
                /// </summary>
                /// <param name="key">
                /// The key of the element to add.
                /// </param>
                /// <param name="value">
                /// The value of the element to add.
                /// </param>
                /// <exception cref="System.ArgumentException">
                /// <para>An element with the same key already exists in the dictionary.</para>
                /// </exception>
                public void Add(Guid key, IObjectProperty value)
                {
                    // Throws ArgumentException if the key is already present; use the indexer to
                    // overwrite.
                    Dictionary.Add(key, value);
                }

                /// <summary>
                /// Determines whether the dictionary contains a specific key.
                /// </summary>
                /// <param name="key">
                /// The key to locate in the dictionary.
                /// </param>
                /// <returns>
                /// <see langword="true" /> if there is an element with the specified key;
                /// otherwise, <see langword="false" />.
                /// </returns>
                public bool Contains(Guid key)
                {
                    return Dictionary.Contains(key);
                }

                /// <summary>
                /// Removes the element with the specified key from the dictionary.
                /// </summary>
                /// <param name="key">
                /// The key of the element to remove.
                /// </param>
                public void Remove(Guid key)
                {
                    // Removing a key that is not present does nothing.
                    Dictionary.Remove(key);
                }

                #region ICloneable Members

                /// <summary>
                /// Returns a newly allocated clone of this dictionary.
                /// </summary>
                /// <returns>
                /// The allocated clone. The clone will have a new collection of dictionary
                /// entries, and each object property of this dictionary is cloned into it.
                /// </returns>
                public object Clone()
                {
                    // Deep copy: keys are Guid values and each property is cloned, so editing a
                    // property in the clone leaves this dictionary untouched.
                    GuidToObjectPropertyDictionary newInit = new GuidToObjectPropertyDictionary();
                    foreach (DictionaryEntry item in this)
                    {
                        Guid key = (Guid)item.Key;
                        IObjectProperty objectProperty = (IObjectProperty)item.Value;
                        // Every stored value must implement ICloneable, or this cast throws
                        // InvalidCastException; a null value throws NullReferenceException.
                        newInit[key] = (IObjectProperty)((ICloneable)objectProperty).Clone();
                    }
                    return newInit;
                }

                #endregion
            }

            #endregion

            #region GuidToGuidDictionary

            /// <summary>
            /// A dictionary that assigns <see cref="Guid">GUIDs</see> to <see cref="Guid">GUIDs</see>.
            /// </summary>
            [StorageVersion("3.3.0.0")]
            [TypeGuid("{fa2ee218-a39b-4b6d-b249-49dbddbd168a}")]
            public class GuidToGuidDictionary : DictionaryBase
            {
                /// <summary>
                /// Indexer of the dictionary. It return the <see cref="Guid" />
                /// that is mapped to the specified key.
                /// </summary>
                public Guid this[Guid key]
                {
                    // A missing key makes the hashtable return null, and unboxing null to Guid
                    // throws NullReferenceException, so check Contains first.
                    get { return (Guid)Dictionary[key]; }
                    // Assigning replaces an existing mapping instead of throwing as Add does.
                    set { Dictionary[key] = value; }
                }

                /// <summary>
                /// Adds an element with the specified key and value into the dictionary.
                /// </summary>
                /// <param name="key">
                /// The key of the element to add.
                /// </param>
                /// <param name="value">
                /// The value of the element to add.
                /// </param>
                /// <exception cref="System.ArgumentException">
                /// <para>An element with the same key already exists in the dictionary.</para>
                /// </exception>
                public void Add(Guid key, Guid value)
                {
                    Dictionary.Add(key, value);
                }

                /// <summary>
                /// Determines whether the dictionary contains a specific key.
                /// </summary>
                /// <param name="key">
                /// The key to locate in the dictionary.
                /// </param>
                /// <returns>
                /// <see langword="true" /> if there is an element with the specified key;
                /// otherwise, <see langword="false" />.
                /// </returns>
                public bool Contains(Guid key)
                {
                    return Dictionary.Contains(key);
                }

                /// <summary>
                /// Removes the element with the specified key from the dictionary.
                /// </summary>
                /// <param name="key">
                /// The key of the element to remove.
                /// </param>
                public void Remove(Guid key)
                {
                    // Removing a key that is not present does nothing.
                    Dictionary.Remove(key);
                }
            }

            #endregion
        }
    }
}
