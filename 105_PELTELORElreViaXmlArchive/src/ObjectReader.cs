/*
 * Rebuilds objects from XML elements named Null, Single, Array, List, List2, Dictionary and
 * Dictionary2. Read moves to the next element and dispatches on its name; the collection and
 * IArchivable readers open a subtree over the element and call Read again for each child, so
 * nesting recurses until that subtree runs out. Type names resolve through DeserializeTypeInfo
 * entries cached in a static table shared by all readers. List2 and Dictionary2 carry no Type
 * attribute; their containers come from the owning IArchivable5, which receives a byte path that
 * grows by one byte per nesting level.
 */
using System;
using System.ComponentModel;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.XmlArchive
{
	internal class ObjectReader
	{
		#region private fields
	    const string ARRAY = "Array";
	    const string CONVERTER = "Converter";
		const string DICTIONARY = "Dictionary";
		const string DICTIONARY2 = "Dictionary2";
		const string ENTRY = "Entry";
		const string IOBJECT = "IObject";
		const string IARCHIVABLE = "IArchivable";
		const string KEY = "Key";
		const string LIST = "List";
		const string LIST2 = "List2";
		const string METHOD = "Method";
		const string NAME = "Name";
		const string NULL = "Null";
		const string SINGLE = "Single";
		const string TYPE = "Type";
		const string VALUE = "Value";
	    static readonly Type STRING_TYPE = typeof(string);
        static readonly Type OBJECT_TYPE = typeof(object);
        static readonly Type IOBJECT_TYPE = typeof(IObject);
        static readonly Type IARCHIVABLE_TYPE = typeof(IArchivable);

        /// <summary>
        /// When set, arrays of primitive element types are read from one base64 string of their raw
        /// bytes instead of from one child element per item.
        /// </summary>
        bool _bCompact;
        #endregion

       

		static LDictionary<string, DeserializeTypeInfo> s_typeInfoTable = new LDictionary<string,DeserializeTypeInfo>();

		public ObjectReader(bool bCompact)
		{
            _bCompact = bCompact;
		}

		/// <summary>
		/// Skips any text, whitespace and end tags up to the next element start, then reads one
		/// value from it. Running out of input returns null with bEnd true and stName null, which
		/// is how every caller's loop over a subtree detects its last child. The owner and nesting
		/// path are passed on only to the List2 and Dictionary2 forms.
		/// </summary>
		public object Read(XmlReader xmlReader, IArchivable targetInstance, byte[] targetInstanceNesting, bool bThrowIfTypeIsMissing, out string stName, out bool bEnd)
		{
			if (xmlReader == null)
				throw new ArgumentNullException("xmlReader");

			do
			{
				if (!xmlReader.Read())
				{
					stName = null;
					bEnd = true;
					return null;
				}
			} while (xmlReader.NodeType != XmlNodeType.Element);

			object obj;
			// Recorded so the check after the switch can tell whether the reader still sits on
			// this same element start.
			int nDepth = xmlReader.Depth;

			switch (xmlReader.Name)
			{
				case NULL:	obj = ReadNullObject(xmlReader, out stName); 
							break;

				case SINGLE:obj = ReadSingleObject(xmlReader, bThrowIfTypeIsMissing, out stName); 
							break;

				case ARRAY:	obj = ReadArrayObject(xmlReader, bThrowIfTypeIsMissing, out stName); 
							break;

				case LIST:	obj = ReadListObject(	xmlReader, bThrowIfTypeIsMissing, out stName); 
							break;

				case LIST2: obj = ReadListObject2(	xmlReader, targetInstance, targetInstanceNesting, bThrowIfTypeIsMissing, out stName); 
							break;

				case DICTIONARY:	obj = ReadDictionaryObject(xmlReader, bThrowIfTypeIsMissing, out stName); 
                                    break;

				case DICTIONARY2:  obj = ReadDictionaryObject2(xmlReader, targetInstance, targetInstanceNesting, bThrowIfTypeIsMissing, out stName); 
									break;

				default:			throw new XmlSchemaException();
			}

			// A value left unread (its type is missing while throwing is off) is skipped as a
			// whole, so that the next Read starts after it and the reader stays in step.
			if (xmlReader.NodeType == XmlNodeType.Element && !xmlReader.IsEmptyElement && xmlReader.Depth == nDepth)
				xmlReader.ReadSubtree().Close();

			bEnd = false;
			return obj;
		}

		private object ReadNullObject(XmlReader xmlReader, out string stName)
		{
			System.Diagnostics.Debug.Assert(xmlReader != null);

			stName = xmlReader.GetAttribute(NAME);
			return null;
		}

		/// <summary>
		/// A missing Type attribute, or a type left unresolved while throwing is off, gives null
		/// and leaves the content for Read to skip. With no Method attribute or Converter, the text
		/// is parsed by the type's converter; IObject and IArchivable both build an instance from
		/// child elements; any other method throws XmlSchemaException.
		/// </summary>
		private object ReadSingleObject(XmlReader xmlReader, bool bThrowIfTypeIsMissing, out string stName)
		{
			System.Diagnostics.Debug.Assert(xmlReader != null);

			stName = xmlReader.GetAttribute(NAME);
			string stType = xmlReader.GetAttribute(TYPE);
			string stMethod = xmlReader.GetAttribute(METHOD);

			if (stType == null)
                return null;

			DeserializeTypeInfo typeInfo = GetTypeInfo(stType, bThrowIfTypeIsMissing);
			if (typeInfo == null || typeInfo.Type == null)
                return null;

			switch (stMethod)
			{
				case null:
				case CONVERTER:	return ReadTypeConverterValue(xmlReader, typeInfo);
				case IOBJECT:	return ReadIArchivableValue(xmlReader, typeInfo, bThrowIfTypeIsMissing);
				case IARCHIVABLE:	return ReadIArchivableValue(xmlReader, typeInfo, bThrowIfTypeIsMissing);
				default:		throw new XmlSchemaException();
			}
		}

		/// <summary>
		/// The Type attribute names the element type, not the array type, and Array.CreateInstance
		/// builds an array of that element type.
		/// </summary>
		private object ReadArrayObject(XmlReader xmlReader, bool bThrowIfTypeIsMissing, out string stName)
		{
			System.Diagnostics.Debug.Assert(xmlReader != null);

			stName = xmlReader.GetAttribute(NAME);
			string stType = xmlReader.GetAttribute(TYPE);

			if (stType == null)
                return null;

            DeserializeTypeInfo typeInfo = GetTypeInfo(stType, bThrowIfTypeIsMissing);
            if (typeInfo == null || typeInfo.Type == null)
                return null;

            Array aItems;

            // The item count is the decoded byte total divided by the size of one element: for
            // int, 12 decoded bytes over the 4 bytes of a one-element int array give 3 items, and
            // BlockCopy then copies all 12 bytes in.
            if (_bCompact && typeInfo.Type.IsPrimitive)
            {
                byte[] arrTemp = Convert.FromBase64String(xmlReader.ReadString());
                aItems = Array.CreateInstance(typeInfo.Type, arrTemp.Length / Buffer.ByteLength(Array.CreateInstance(typeInfo.Type, 1)));
                Buffer.BlockCopy(arrTemp, 0, aItems, 0, arrTemp.Length);
            }
            else
            {
                System.Collections.IList list = new LList<object>();
                using (XmlReader xmlListReader = xmlReader.ReadSubtree())
                {
                    // Leaves the subtree reader on the Array element itself, so the skip loop in
                    // Read moves on to its first child.
                    xmlListReader.Read();

                    while (true)
                    {
                        // Nothing is allocated or created by the 1st invokation of Read in the subtree.
                        // Reading from the subtree always starts with the first child element.
                        // That's why we read explicitly.

                        string stObjName;
                        bool bEnd;
                        // No owner is passed, so a List2 or Dictionary2 item inside an array gets
                        // no container and comes back as null.
                        object objValue = Read(xmlListReader, null, null, bThrowIfTypeIsMissing, out stObjName, out bEnd);
                        if (bEnd)
                            break;

                        list.Add(objValue);
                    }
                }

                aItems = Array.CreateInstance(typeInfo.Type, list.Count);
                list.CopyTo(aItems, 0);
            }

			return aItems;
		}

        /// <summary>
        /// Here the Type attribute names the list type itself, which is created with its
        /// parameterless constructor and must implement IList; children are appended in document
        /// order, null values included.
        /// </summary>
        private object ReadListObject(XmlReader xmlReader, bool bThrowIfTypeIsMissing, out string stName)
		{
			System.Diagnostics.Debug.Assert(xmlReader != null);

			stName = xmlReader.GetAttribute(NAME);
			string stType = xmlReader.GetAttribute(TYPE);

			if (stType == null)
                return null;

            DeserializeTypeInfo typeInfo = GetTypeInfo(stType, bThrowIfTypeIsMissing);
            if (typeInfo == null || typeInfo.Type == null)
                return null;

            System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(typeInfo.Type);
			using (XmlReader xmlListReader = xmlReader.ReadSubtree())
			{
				xmlListReader.Read();

				while (true)
				{
					// Nothing is allocated or created by the 1st invokation of Read in the subtree.
					// Reading from the subtree always starts with the first child element.
					// That's why we read explicitly in ReadListObject.

					string stObjName;
					bool bEnd;
					object objValue = Read(xmlListReader, null, null, bThrowIfTypeIsMissing, out stObjName, out bEnd);
					if (bEnd)
						break;

					list.Add(objValue);
				}
			}

            return list;
		}

        /// <summary>
        /// The container comes from the owning IArchivable5, asked with this element's name and
        /// nesting path. When the owner is not IArchivable5 or returns no IList, the children are
        /// still read, keeping the reader in step, but discarded, and null is returned.
        /// </summary>
        private object ReadListObject2(XmlReader xmlReader, IArchivable targetInstance, byte[] targetInstanceNesting, bool throwIfTypeIsMissing, out string name)
		{
			System.Diagnostics.Debug.Assert(xmlReader != null);

			name = xmlReader.GetAttribute(NAME);

			System.Collections.IList list = null;

            if (targetInstance is IArchivable5)
                list = ((IArchivable5)targetInstance).CreateSerializableValue(name, targetInstanceNesting, null) as System.Collections.IList;

			using (XmlReader xmlListReader = xmlReader.ReadSubtree())
			{
				xmlListReader.Read();

				while (true)
				{
					// Nothing is allocated or created by the 1st invokation of Read in the subtree.
					// Reading from the subtree always starts with the first child element.
					// That's why we read explicitly.

					string stObjName;
					bool bEnd;
                    // Items get the parent path plus a 0 byte: a List2 directly under its owner
                    // (null path) passes {0} to its items, and a List2 among those items asks the
                    // owner for its container with {0} and passes {0,0} further down.
                    object objValue = Read(xmlListReader, targetInstance, Add(targetInstanceNesting, 0), throwIfTypeIsMissing, out stObjName, out bEnd);
					if (bEnd)
						break;

					if (list != null)
						list.Add(objValue);
				}
			}

			return list;
		}

        /// <summary>
        /// Each child must be an Entry holding a Key element and then a Value element. Read is
        /// called while positioned on Key or Value and moves on to the next element, which is
        /// expected to be the typed value inside that wrapper.
        /// </summary>
        private object ReadDictionaryObject(XmlReader xmlReader, bool bThrowIfTypeIsMissing, out string stName)
		{
			System.Diagnostics.Debug.Assert(xmlReader != null);

			stName = xmlReader.GetAttribute(NAME);
			string stType = xmlReader.GetAttribute(TYPE);

			if (stType == null)
                return null;

            DeserializeTypeInfo typeInfo = GetTypeInfo(stType, bThrowIfTypeIsMissing);
            if (typeInfo == null || typeInfo.Type == null)
                return null;

            System.Collections.IDictionary dictionary = (System.Collections.IDictionary)Activator.CreateInstance(typeInfo.Type);
			using (XmlReader xmlDictionaryReader = xmlReader.ReadSubtree())
			{
				xmlDictionaryReader.Read();

				while (true)
				{
					// Nothing is allocated or created by the 1st invokation of Read in the subtree.
					// Reading from the subtree always starts with the first child element.
					// That's why we read explicitly.


					// Read ENTRY

					string stObjName;
					bool bEnd = false;

					// Running out of nodes before an Entry simply ends the dictionary, whereas
					// running out inside an entry is a schema error.
					do
					{
						if (!xmlDictionaryReader.Read())
						{
							bEnd = true;
							break;
						}
					} while (xmlDictionaryReader.NodeType != XmlNodeType.Element);

					if (bEnd)
						break;

					if (xmlDictionaryReader.Name != ENTRY)
						throw new XmlSchemaException();

					// Read KEY

					do
					{
						if (!xmlDictionaryReader.Read())
							throw new XmlSchemaException();
					} while (xmlDictionaryReader.NodeType != XmlNodeType.Element);

					if (xmlDictionaryReader.Name != KEY)
						throw new XmlSchemaException();

					object objKey = Read(xmlDictionaryReader, null, null, bThrowIfTypeIsMissing, out stObjName, out bEnd);
					if (bEnd)
						throw new XmlSchemaException();


					// Read VALUE

					do
					{
						if (!xmlDictionaryReader.Read())
							throw new XmlSchemaException();
					} while (xmlDictionaryReader.NodeType != XmlNodeType.Element);

					if (xmlDictionaryReader.Name != VALUE)
						throw new XmlSchemaException();

					object objValue = Read(xmlDictionaryReader, null, null, bThrowIfTypeIsMissing, out stObjName, out bEnd);
					if (bEnd)
						throw new XmlSchemaException();


					// Assigning through the indexer lets a later entry with an equal key replace
					// an earlier one.
					dictionary[objKey] = objValue;
				}
			}

            return dictionary;
		}

		/// <summary>
		/// Same Entry, Key and Value layout as the Dictionary form, but the container comes from
		/// the owning IArchivable5 as in List2, and entries are read and dropped when it supplies
		/// none.
		/// </summary>
		private object ReadDictionaryObject2(XmlReader xmlReader, IArchivable targetInstance, byte[] targetInstanceNesting, bool throwIfTypeIsMissing, out string name)
		{
			System.Diagnostics.Debug.Assert(xmlReader != null);

			name = xmlReader.GetAttribute(NAME);

			System.Collections.IDictionary dict = null;

            if (targetInstance is IArchivable5)
                dict = ((IArchivable5)targetInstance).CreateSerializableValue(name, targetInstanceNesting, null) as System.Collections.IDictionary;

			using (XmlReader xmlDictionaryReader = xmlReader.ReadSubtree())
			{
				xmlDictionaryReader.Read();

				while (true)
				{
					// Nothing is allocated or created by the 1st invokation of Read in the subtree.
					// Reading from the subtree always starts with the first child element.
					// That's why we read explicitly.


					// Read ENTRY

					string stObjName;
					bool bEnd = false;

					do
					{
						if (!xmlDictionaryReader.Read())
						{
							bEnd = true;
							break;
						}
					} while (xmlDictionaryReader.NodeType != XmlNodeType.Element);

					if (bEnd)
						break;

					if (xmlDictionaryReader.Name != ENTRY)
						throw new XmlSchemaException();


					// Read KEY

					do
					{
						if (!xmlDictionaryReader.Read())
							throw new XmlSchemaException();
					} while (xmlDictionaryReader.NodeType != XmlNodeType.Element);

					if (xmlDictionaryReader.Name != KEY)
						throw new XmlSchemaException();

                    // Keys extend the path with 0 and values with 1: under a null path keys get
                    // {0} and values {1}, and a List2 inside a value asks the owner for its
                    // container with {1}.
                    object objKey = Read(xmlDictionaryReader, targetInstance, Add(targetInstanceNesting, 0), throwIfTypeIsMissing, out stObjName, out bEnd);
					if (bEnd)
						throw new XmlSchemaException();


					// Read VALUE

					do
					{
						if (!xmlDictionaryReader.Read())
							throw new XmlSchemaException();
					} while (xmlDictionaryReader.NodeType != XmlNodeType.Element);

					if (xmlDictionaryReader.Name != VALUE)
						throw new XmlSchemaException();

                    object objValue = Read(xmlDictionaryReader, targetInstance, Add(targetInstanceNesting, 1), throwIfTypeIsMissing, out stObjName, out bEnd);
					if (bEnd)
						throw new XmlSchemaException();


					if (dict != null)
						dict[objKey] = objValue;
				}
			}

			return dict;
		}

		/// <summary>
		/// Both directions of string conversion are required; the element's text is parsed with the
		/// invariant culture, and a type without such a converter throws XmlSchemaException.
		/// </summary>
		private object ReadTypeConverterValue(XmlReader xmlReader, DeserializeTypeInfo typeInfo)
		{
			System.Diagnostics.Debug.Assert(xmlReader != null);
			System.Diagnostics.Debug.Assert(typeInfo != null);

			TypeConverter converter = typeInfo.Converter;
			if (converter != null && converter.CanConvertFrom(STRING_TYPE) && converter.CanConvertTo(STRING_TYPE))
				return converter.ConvertFromInvariantString(xmlReader.ReadString());

			throw new XmlSchemaException();
		}

		/// <summary>
		/// Creates the instance from the type GUID through the component manager. A creation
		/// failure while throwing is off, or a result that is not IArchivable, gives null without
		/// reading the children. Otherwise each child is stored on the instance under its Name
		/// attribute.
		/// </summary>
		private object ReadIArchivableValue(XmlReader xmlReader, DeserializeTypeInfo typeInfo, bool bThrowIfTypeIsMissing)
		{
			System.Diagnostics.Debug.Assert(xmlReader != null);
			System.Diagnostics.Debug.Assert(typeInfo != null);

			IArchivable arch = null;
            try
            {
                arch = ComponentManager.Singleton.CreateInstance(typeInfo.TypeGuid) as IArchivable;
            }
            catch
            {
                if (bThrowIfTypeIsMissing)
                    throw;
            }
			if (arch != null)
			{
				using (XmlReader xmlValueReader = xmlReader.ReadSubtree())
				{
					xmlValueReader.Read();

					string stNestedName;
					while (true)
					{
						// Nothing is allocated or created by the 1st invokation of Read in the subtree.
						// Reading from the subtree always starts with the first child element.
						// That's why we read explicitly.

						bool bEnd;
						// The instance is passed as owner with a fresh null path, so its List2 and
						// Dictionary2 children ask it for their containers.
						object objValue = Read(xmlValueReader, arch, null, bThrowIfTypeIsMissing, out stNestedName, out bEnd);
						if (bEnd)
							break;

						arch.SetSerializableValue(stNestedName, objValue);
					}
				}

                // Runs only after every child value has been set.
                arch.AfterDeserialize();
			}

			return arch;
		}

		/// <summary>
		/// Looks the name up in the static table shared by every reader and stores a new entry on a
		/// miss, whatever the flag, including an entry whose Type is null.
		/// </summary>
		private static DeserializeTypeInfo GetTypeInfo(string/*!*/ stType, bool bThrowIfTypeIsMissing)
		{
			System.Diagnostics.Debug.Assert(stType != null);

			DeserializeTypeInfo typeInfo;
			s_typeInfoTable.TryGetValue(stType, out typeInfo);
			if (typeInfo == null)
			{
                typeInfo = new DeserializeTypeInfo(stType, bThrowIfTypeIsMissing);
				s_typeInfoTable[stType] = typeInfo;
			}

			return typeInfo;
		}

        /// <summary>
        /// Always returns a new array and leaves the input untouched, so sibling calls do not share
        /// a path: Add(null, 0) gives {0}, and Add({0}, 1) gives {0,1}.
        /// </summary>
        private static byte[] Add(byte[] arr, byte val)
        {
            if (arr == null)
                return new byte[1] { val };

            byte[] arr2 = new byte[arr.Length + 1];
            Array.Copy(arr, arr2, arr.Length);
            arr2[arr.Length] = val;
            return arr2;
        }
	}
}
