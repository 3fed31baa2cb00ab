using System;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Collections;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.XmlArchive
{
	/// <summary>
	/// Internally used to write objects to an XML structure
	/// </summary>
	internal class ObjectWriter
	{
		static readonly Type STRING_TYPE = typeof (string);
		static readonly Type ILIST_TYPE = typeof (IList);
		static readonly Type IDICTIONARY_TYPE = typeof (IDictionary);

		static readonly string ARRAY = "Array";
		static readonly string DICTIONARY = "Dictionary";
		static readonly string DICTIONARY2 = "Dictionary2";
		static readonly string ENTRY = "Entry";
		static readonly string IARCHIVABLE = "IArchivable";
		static readonly string KEY = "Key";
		static readonly string LIST = "List";
		static readonly string LIST2 = "List2";
		static readonly string METHOD = "Method";
		static readonly string NAME = "Name";
		static readonly string NULL = "Null";
		static readonly string SINGLE = "Single";
		static readonly string TYPE = "Type";
		static readonly string VALUE = "Value";

		/// <summary>
		/// The type info cache is static, so it is shared by all writers. Entries are added per
		/// type and never removed.
		/// </summary>
		readonly static LDictionary<Type, SerializeTypeInfo> s_typeInfoTable = new LDictionary<Type, SerializeTypeInfo> ();

		bool _bCompact;
		private bool _forceNonGenericCollectionSerialization;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="bCompact">True for compact representation, false for normal representation
		/// </param>
		public ObjectWriter (bool bCompact)
		{
			this._bCompact = bCompact;
		}

        /// <summary>
        /// Specifies if List&lt;T&gt; and Dictionary&lt;TKey, TValue&gt; classes shall be serialized in "generics mode"
        /// (as IArchivable) or in "non-generics mode" (as ArrayList or Hashtable).
        /// </summary>
        /// <remarks>The default value is false.</remarks>
        internal bool ForceNonGenericCollectionSerialization
        {
            get
            {
                return this._forceNonGenericCollectionSerialization;
            }
            set
            {
                this._forceNonGenericCollectionSerialization = value;
            }
        }

		/// <summary>
		/// Writes a single object or an object hierarchy to the XML structure. The supplied object will serialized recursively.
		/// </summary>
		/// <param name="writer">The TextWriter to write the file to</param>
		/// <param name="stName">Name of the object which is used as "Name" xml attribute</param>
		/// <param name="obj">An instance of IConvertable, IArchivable or an array thereof, or null</param>
		/// <param name="owningArchivable"></param>
		/// <param name="bTopLevel">True specifies that this is the object's serialization for which the serialization was
		/// initiated with "Save" Methods in the classes "AbstractXmlArchiveWriter" or "CompactXmlArchiveWriter"
		/// </param>
		public void Write (XmlWriter writer, string stName, object obj, IArchivable owningArchivable, bool convertToNonGenericCollection, bool bTopLevel, IArchiveVersionInfo versionInfo, IArchiveReporter reporter)
		{
			if (writer == null)
			{
				throw new ArgumentNullException ("writer");
			}
			// The null check comes first, so null values inside arrays, lists and dictionaries are
			// written as Null elements.
			if (obj == null)
			{
				this.WriteNullObject (writer, stName, bTopLevel);
			}
			else if (obj.GetType ().IsArray)
			{
				// Arrays implement IList, so this test must stay ahead of the IList branch, or
				// arrays would be written as List elements.
				this.WriteArrayObject (writer, stName, (Array)obj, bTopLevel, versionInfo, reporter);
			}
            else if (obj is IList)
			{
				// For non-array list types find out if IList shall be preserved or if an ArrayList
				// will be stored instead.
                if (!convertToNonGenericCollection && obj.GetType().IsGenericType && owningArchivable is IArchivable5)
				{
					// Find out which type of serialized collection shall be generated (must only be called for ICollection<T> descendents)
                    Nullable<GenericCollectionSerializationMode> mode = ((IArchivable5)owningArchivable).GetGenericCollectionSerializationMode (stName, versionInfo, this._forceNonGenericCollectionSerialization, reporter);
					// A null mode means the owning object offers no form for this member, so it
					// cannot be written.
					if (!mode.HasValue)
						throw new ObjectNotSerializableException (obj.GetType ());

                    switch (mode.Value)
                    {
                        case GenericCollectionSerializationMode.IArchivable:
                            this.WriteListObject2(writer, stName, (IList)obj, bTopLevel, versionInfo, reporter);
                            break;
                        case GenericCollectionSerializationMode.NonGenericComplex:
                            this.WriteListObject(writer, stName, (IList)obj, true, bTopLevel, versionInfo, reporter);
                            break;
                        case GenericCollectionSerializationMode.NonGenericSimple:
                            this.WriteListObject(writer, stName, (IList)obj, false, bTopLevel, versionInfo, reporter); // Ignore 'convertToNonGenericCollection' argument just chosen by caller
                            break;
                        case GenericCollectionSerializationMode.NonGenericSimpleArray:
                            // Only lists have this array mode. For a dictionary the same mode
                            // reaches the default case and throws.
                            this.WriteArrayObject(writer, stName, (IList)obj, bTopLevel, versionInfo, reporter);
                            break;
                       default:
                            throw new ObjectNotSerializableException (obj.GetType ());
                    }
				}
				else
				{
					// Here the owner is null or the collection is not generic, as for collection
					// elements, array items and root objects. These are always written as List,
					// and the caller's convert flag is passed on.
					this.WriteListObject (writer, stName,(IList) obj, convertToNonGenericCollection, bTopLevel, versionInfo, reporter);
				}
			}
			else if (obj is IDictionary)
			{
				// For non-array dictionary types find out if IDictionary shall be preserved or if a
				// Hashtable will be stored instead.
				if (!convertToNonGenericCollection && obj.GetType().IsGenericType && owningArchivable is IArchivable5)
				{
					// Find out which type of serialized dictionary shall be generated (must only be called for IDictionary<TKey, TValue> descendents)
					Nullable<GenericCollectionSerializationMode> mode = ((IArchivable5)owningArchivable).GetGenericCollectionSerializationMode (stName, versionInfo, this._forceNonGenericCollectionSerialization, reporter);
					if (!mode.HasValue)
						throw new ObjectNotSerializableException (obj.GetType ());
					switch (mode.Value)
					{
						case GenericCollectionSerializationMode.IArchivable:
							this.WriteDictionaryObject2(writer, stName, (IDictionary)obj, bTopLevel, versionInfo, reporter);
							break;
						case GenericCollectionSerializationMode.NonGenericComplex:
							this.WriteDictionaryObject(writer, stName, (IDictionary)obj, true, bTopLevel, versionInfo, reporter);
							break;
						case GenericCollectionSerializationMode.NonGenericSimple:
							this.WriteDictionaryObject(writer, stName, (IDictionary)obj, false, bTopLevel, versionInfo, reporter); // Ignore 'convertToNonGenericCollection' argument just chosen by caller
							break;
						default:
							throw new ObjectNotSerializableException (obj.GetType ());
					}
				}
				else
				{
					this.WriteDictionaryObject (writer, stName, (IDictionary)obj, convertToNonGenericCollection, bTopLevel, versionInfo, reporter);
				}
			}
			else
			{
				this.WriteSingleObject (writer, stName, obj, bTopLevel, versionInfo, reporter);
			}
		}															  

		private void WriteNullObject (XmlWriter writer, string stName, bool bTopLevel)
		{
			Debug.Assert (writer != null);

			writer.WriteStartElement (NULL);

			if (bTopLevel)
			{
				// xml:space is set on the top-level element only. Per XML, nested elements inherit
				// it.
				writer.WriteAttributeString ("xml", "space", null, "preserve");
			}
			if (stName != null)
			{
				writer.WriteAttributeString (NAME, stName);
			}

			writer.WriteEndElement ();
		}

		private void WriteSingleObject (XmlWriter writer, string stName, object obj,
			bool bTopLevel, IArchiveVersionInfo versionInfo, IArchiveReporter reporter)
		{
			Debug.Assert (writer != null);
			Debug.Assert (obj != null);

			writer.WriteStartElement (SINGLE);

			// if the object is written to top level, set "space" attribute to "preserve"
			// to express that white space is required
			if (bTopLevel)
			{
				writer.WriteAttributeString ("xml", "space", null, "preserve");
			}

			if (stName != null)
			{
				writer.WriteAttributeString (NAME, stName);
			}

			SerializeTypeInfo info = GetTypeInfo (obj.GetType ());
			writer.WriteAttributeString (TYPE, info.Name);

			// A converter wins over IArchivable. A type with both is written as a text value, and
			// its serializable values are not written.
			if (info.Converter != null)
			{
				this.WriteTypeConverterValue (writer, obj, info.Converter);
			}
			else if (obj is IArchivable)
			{
				// The Method attribute is written only for IArchivable content. Converter values
				// carry just Type and the text.
				writer.WriteAttributeString (METHOD, IARCHIVABLE);				
				this.WriteIArchivableValue (writer, (IArchivable) obj, versionInfo, reporter);
			}
			else
			{
				throw new ObjectNotSerializableException (obj.GetType ());
			}

			writer.WriteEndElement ();
		}

		private void WriteArrayObject (XmlWriter writer, string name, IList list, bool topLevel, IArchiveVersionInfo versionInfo, IArchiveReporter reporter)
		{
			Array realArray = list as Array;
			if (realArray != null)
				this.WriteRealArrayObject (writer, name, realArray, topLevel, versionInfo, reporter);
			else
				this.WriteGenericListAsArrayObject (writer, name, list, topLevel, versionInfo, reporter);
		}
														  
		private void WriteRealArrayObject (XmlWriter writer, string stName, Array aItems,
			bool bTopLevel, IArchiveVersionInfo versionInfo, IArchiveReporter reporter)
		{
			Debug.Assert (writer != null);
			Debug.Assert (aItems != null);

			// The rank is checked before anything is written for this node. Example: an int[2,3]
			// throws with no Array element started.
			if (aItems.GetType ().GetArrayRank() > 1)
			{
				throw new MultiDimensionalArraysNotSupportedException ();
			}

			writer.WriteStartElement (ARRAY);

			// if the object is written to top level, set "space" attribute to "preserve"
			// to express that white space is required
			if (bTopLevel)
			{
				writer.WriteAttributeString ("xml", "space", null, "preserve");
			}

			if (stName != null)
			{
				writer.WriteAttributeString (NAME, stName);
			}

			Type type = aItems.GetType ().GetElementType ();
			SerializeTypeInfo info = GetTypeInfo (type);
			writer.WriteAttributeString (TYPE, info.Name);
            // This runs after the Array element and its attributes are written. A rank-1 array can
            // have a non-zero bound when made with Array.CreateInstance.
            if (aItems.GetLowerBound(0) != 0)
            {
                throw new NonZeroLowerBoundNotSupportedException();
            }

			// Buffer.BlockCopy only accepts arrays of primitive types, hence the IsPrimitive test.
			// Example: an int[3] gives 3 * 4 = 12 bytes, written as 16 Base64 characters, in the
			// machine's byte order.
			if (this._bCompact && type.IsPrimitive)
			{
				byte[] aData = new byte[Buffer.ByteLength (aItems)];
				Buffer.BlockCopy (aItems, 0, aData, 0, aData.Length);
				writer.WriteBase64 (aData, 0, aData.Length);
			}
			else
			{
				for (int i = 0; i < aItems.Length; ++i)
				{
					object o = aItems.GetValue (i);
					// Items are written with no name and no owner, so generic collections nested
					// in an array always take the plain List or Dictionary path.
					this.Write (writer, null, o, null, false, false, versionInfo, reporter);
				}
			}

			writer.WriteEndElement ();
		}

		private void WriteGenericListAsArrayObject(XmlWriter writer, string name, IList list, bool topLevel, IArchiveVersionInfo versionInfo, IArchiveReporter reporter)
		{
			// A real generic list shall be serialized as ARRAY node without an element count attribute.
			Debug.Assert(writer != null);
			Debug.Assert(list != null);

			writer.WriteStartElement(ARRAY);

			// if the object is written to top level, set "space" attribute to "preserve"
			// to express that white space is required
			if (topLevel)
			{
				writer.WriteAttributeString ("xml", "space", null, "preserve");
			}

			if (name != null)
			{
				writer.WriteAttributeString (NAME, name);
			}

			// The "object.GetType ()" of a class which implements IList<T> interfaces returns the class (e.g. BaseNameCollection),
			// but not one of the interface type itself, so "GetGenericArguments()[0]" in fact returns a "T".
			Type type = list.GetType().GetGenericArguments()[0];
			SerializeTypeInfo info = GetTypeInfo(type);
			writer.WriteAttributeString (TYPE, info.Name);

			if (this._bCompact && type.IsPrimitive)
			{
				int size = Buffer.ByteLength(Array.CreateInstance(type, 1));
				byte[] aData = new byte[list.Count * size];
				// BlockCopy needs an Array, not a boxed value, so each item is copied into a
				// one-element array first. Example: a List<short> of 3 items gives 6 bytes, and
				// item 2 lands at offset 2 * 2 = 4.
				Array aValue = Array.CreateInstance(type, 1);
				for (int i = 0; i < list.Count; ++i)
				{
					aValue.SetValue(list[i], 0);
					Buffer.BlockCopy(aValue, 0, aData, i * size, size);
				}
				writer.WriteBase64 (aData, 0, aData.Length);
			}
			else
			{
				// Note that a collection will be converted to a serialization of its children without an element count such as:
				// <Array Type="INT">
				//   1 2 3
				// </Array>
				// Deserialization must handle this
				for (int i = 0; i < list.Count; ++i)
				{
					object o = list[i];
					// Items are written with the convert flag set, so collections nested in this
					// list become ArrayList or Hashtable.
					this.Write(writer, null, o, null, true, false, versionInfo, reporter);
				}
			}

			writer.WriteEndElement();
		}

		private void WriteListObject (XmlWriter writer, string stName, IList list,
			bool convertToNonGenericCollection, bool bTopLevel, IArchiveVersionInfo versionInfo, IArchiveReporter reporter)
		{
			Debug.Assert (writer != null);
			Debug.Assert (list != null);

			writer.WriteStartElement (LIST);

			// if the object is written to top level, set "space" attribute to "preserve"
			// to express that white space is required
			if (bTopLevel)
			{
				writer.WriteAttributeString ("xml", "space", null, "preserve");
			}

			if (stName != null)
			{
				writer.WriteAttributeString (NAME, stName);
			}

			// Write info about the type of the IList object
			SerializeTypeInfo info = GetTypeInfo (convertToNonGenericCollection ? typeof (ArrayList) : list.GetType ());
			writer.WriteAttributeString (TYPE, info.Name);

			foreach (object o in list)
			{
				this.Write (writer, null, o, null, convertToNonGenericCollection, false, versionInfo, reporter);
			}

			writer.WriteEndElement ();
		}

		private void WriteListObject2(XmlWriter writer, string name, IList list, bool topLevel, IArchiveVersionInfo versionInfo, IArchiveReporter reporter)
		{
			Debug.Assert(writer != null);
			Debug.Assert(list != null);
			// List2 carries no Type attribute. Only the items are written.
			writer.WriteStartElement (LIST2);
			if (topLevel)
			{
				writer.WriteAttributeString ("xml", "space", null, "preserve");
			}
			if (name != null)
			{
				writer.WriteAttributeString (NAME, name);
			}
			foreach (object o in list)
			{
				this.Write (writer, null, o, null, false, false, versionInfo, reporter);
			}
			writer.WriteEndElement ();
		}

		private void WriteDictionaryObject (XmlWriter writer, string stName, IDictionary dictionary,
			bool convertToNonGenericCollection, bool bTopLevel, IArchiveVersionInfo versionInfo, IArchiveReporter reporter)
		{
			Debug.Assert (writer != null);
			Debug.Assert (dictionary != null);

			writer.WriteStartElement (DICTIONARY);

			// if the object is written to top level, set "space" attribute to "preserve"
			// to express that white space is required
			if (bTopLevel)
			{
				writer.WriteAttributeString ("xml", "space", null, "preserve");
			}

			// Write info about the type of the IDictionary object
			SerializeTypeInfo info = GetTypeInfo (convertToNonGenericCollection ? typeof (Hashtable) : dictionary.GetType ());
			writer.WriteAttributeString (TYPE, info.Name);

			if (stName != null)
			{
				writer.WriteAttributeString (NAME, stName);
			}
			// Each pair becomes Entry holding Key and Value, with the key and value each written
			// as a full object.
			foreach (DictionaryEntry entry in dictionary)
			{
				writer.WriteStartElement (ENTRY);

				writer.WriteStartElement (KEY);
				this.Write (writer, null, entry.Key, null, convertToNonGenericCollection, false, versionInfo, reporter);
				writer.WriteEndElement ();

				writer.WriteStartElement (VALUE);
				this.Write (writer, null, entry.Value, null, convertToNonGenericCollection, false, versionInfo, reporter);
				writer.WriteEndElement ();

				writer.WriteEndElement ();
			}

			writer.WriteEndElement ();
		}

		private void WriteDictionaryObject2 (XmlWriter writer, string name, IDictionary dictionary, bool topLevel, IArchiveVersionInfo versionInfo, IArchiveReporter reporter)
		{
			Debug.Assert(writer != null);
			Debug.Assert(dictionary != null);
			writer.WriteStartElement (DICTIONARY2);
			if (topLevel)
			{
				writer.WriteAttributeString ("xml", "space", null, "preserve");
			}
			if (name != null)
			{
				writer.WriteAttributeString (NAME, name);
			}
			// The keys are enumerated and each value is looked up by its key. An indexer that
			// differs from the stored pairs would change what is written.
			foreach (object objKey in dictionary.Keys)
			{
				writer.WriteStartElement (ENTRY);
				writer.WriteStartElement (KEY);
				this.Write (writer, null, objKey, null, false, false, versionInfo, reporter);
				writer.WriteEndElement ();
				writer.WriteStartElement (VALUE);
				this.Write (writer, null, dictionary[objKey], null, false, false, versionInfo, reporter);
				writer.WriteEndElement ();
				writer.WriteEndElement ();
			}
			writer.WriteEndElement ();
		}

		private void WriteTypeConverterValue (XmlWriter writer, object obj, TypeConverter converter)
		{
			Debug.Assert (writer != null);
			Debug.Assert (obj != null);
			Debug.Assert (converter != null && converter.CanConvertFrom (STRING_TYPE) && converter.CanConvertTo (STRING_TYPE));

			// The invariant culture keeps the text independent of the current culture. Example:
			// 1.5 is written as "1.5", never "1,5".
			string str = converter.ConvertToInvariantString (obj);
			writer.WriteString (str);
		}

		private void WriteIArchivableValue (XmlWriter writer, IArchivable archivable, IArchiveVersionInfo versionInfo, IArchiveReporter reporter)
		{
			Debug.Assert (writer != null);
			Debug.Assert (archivable != null);

			// Notify serializable object
			IArchivable4 archivable4 = archivable as IArchivable4;
			// IArchivable4 is told the version info. Either notification happens before the value
			// names are read, so the object can prepare the values it reports.
			if (archivable4 != null)
				archivable4.BeforeSerialize (versionInfo);
			else
				archivable.BeforeSerialize ();

			// Write serializable values recursively

			if (versionInfo == null)
			{
				// Pre-version code
				string[] aValueNames = archivable.SerializableValueNames;

				foreach (string stValueName in aValueNames)
				{
					object objValue = archivable.GetSerializableValue (stValueName);
					// The object is passed as owner, so its direct generic collections can ask it
					// for their serialization mode.
					this.Write (writer, stValueName, objValue, archivable, false, false, versionInfo, reporter);
				}
			}
			else
			{
				IArchivable2 archivable2 = archivable as IArchivable2;
				if (archivable2 == null)
					throw new ObjectNotSerializableException (archivable.GetType ());

				SerializeTypeInfo info = GetTypeInfo (archivable.GetType ());
				if (info == null)
					throw new ObjectNotSerializableException (archivable.GetType ());

				// On the versioned path, the type must carry a StorageVersionAttribute. Its
				// version ranges must also contain the target version that versionInfo gives for
				// this object.
				StorageVersionAttribute attribute = info.StorageVersionAttribute;
				if (attribute == null)
					throw new ObjectNotSerializableException (archivable.GetType ());

				Version targetVersion = versionInfo.GetTargetVersion (archivable);
				if (targetVersion == null)
					throw new ObjectNotSerializableException (archivable.GetType ());

				if (!attribute.IsVersionInVersionRangeList (targetVersion))
					throw new ObjectNotSerializableException (archivable.GetType ());

				// Which names and values are written depends on the target version. Anything the
				// object leaves out of this list is not saved.
				string[] aValueNames = archivable2.GetSerializableValueNames (versionInfo, reporter);
				foreach (string stValueName in aValueNames)
				{
					object objValue = archivable2.GetSerializableValue (stValueName, versionInfo, reporter);
					this.Write (writer, stValueName, objValue, archivable, false, false, versionInfo, reporter);
				}
			}
		}

		private static SerializeTypeInfo GetTypeInfo (Type type)
		{
			Debug.Assert (type != null);

			SerializeTypeInfo info;
			// TryGetValue leaves info null when the type is not cached yet, which triggers the
			// build below.
			s_typeInfoTable.TryGetValue (type, out info);
			if (info == null)
			{
				info = new SerializeTypeInfo (type);
				s_typeInfoTable[type] = info;
			}
			return info;
		}
	}
}
