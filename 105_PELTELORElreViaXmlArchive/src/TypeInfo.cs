/*
 * Maps runtime types to the type names written in archives and back. SerializeTypeInfo names
 * built-in types by keyword, other core-library types by full name, and any other type by its
 * TypeGuidAttribute in braced form, refusing types without one. DeserializeTypeInfo turns those
 * names back into a type and, for braced names, a plug-in type GUID. Both sides keep static caches
 * keyed by type or name, and keep a TypeConverter only when it converts both to and from string.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.XmlArchive
{
	internal class SerializeTypeInfo
	{
		static LDictionary<Type, string> s_typeToName = new LDictionary<Type,string>();
		static LDictionary<Type, TypeConverter> s_typeToConverter = new LDictionary<Type,TypeConverter>();
		/// <summary>
		/// Holds entries only for types that have the attribute; a missing key means none.
		/// </summary>
		static LDictionary<Type, StorageVersionAttribute> s_typeToStorageVersion = new LDictionary<Type,StorageVersionAttribute>();

		private string _stName;
		private TypeConverter _converter;
		private StorageVersionAttribute _storageVersionAttribute;

		public SerializeTypeInfo(Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");
            
			Fill(type, out _stName, out _converter, out _storageVersionAttribute);
		}

		public string Name
		{
			get { return _stName; }
		}

		public TypeConverter Converter
		{
			get { return _converter; }
		}

        public StorageVersionAttribute StorageVersionAttribute
        {
            get { return _storageVersionAttribute; }
        }

		/// <summary>
		/// These keywords must match the names in DeserializeTypeInfo's table for archives to read
		/// back.
		/// </summary>
		static readonly LDictionary<Type, string> BUILTIN_TYPES = new LDictionary<Type,string>();
		static readonly Assembly CORLIB_ASSEMBLY = typeof(string).Assembly;
		static readonly Type IARCHIVABLE_TYPE = typeof(IArchivable);
		static readonly Type TYPEGUIDATTRIBUTE_TYPE = typeof(TypeGuidAttribute);
		static readonly Type STORAGEVERSIONATTRIBUTE_TYPE = typeof(StorageVersionAttribute);
        static readonly Type STRING_TYPE = typeof(string);

		static SerializeTypeInfo()
		{
			BUILTIN_TYPES[typeof(bool)]		= "bool";
			BUILTIN_TYPES[typeof(byte)]		= "byte";
			BUILTIN_TYPES[typeof(sbyte)]	= "sbyte";
			BUILTIN_TYPES[typeof(char)]		= "char";
			BUILTIN_TYPES[typeof(decimal)]	= "decimal";
			BUILTIN_TYPES[typeof(double)]	= "double";
			BUILTIN_TYPES[typeof(float)]	= "float";
			BUILTIN_TYPES[typeof(int)]		= "int";
			BUILTIN_TYPES[typeof(uint)]		= "uint";
			BUILTIN_TYPES[typeof(long)]		= "long";
			BUILTIN_TYPES[typeof(ulong)]	= "ulong";
			BUILTIN_TYPES[typeof(short)]	= "short";
			BUILTIN_TYPES[typeof(ushort)]	= "ushort";
			BUILTIN_TYPES[typeof(string)]	= "string";
			BUILTIN_TYPES[typeof(object)]	= "object";
		}

		private static void Fill(Type type, out string stName, out TypeConverter converter,
            out StorageVersionAttribute storageVersionAttribute)
		{
			System.Diagnostics.Debug.Assert(type != null);
            
			storageVersionAttribute = null;

			// On a cache hit the name is reused, and the storage version comes from its own cache.
			if (!s_typeToName.TryGetValue(type, out stName))
			{
				if (BUILTIN_TYPES.ContainsKey(type))
				{
					stName = BUILTIN_TYPES[type];
				}
				else if (type.Assembly == CORLIB_ASSEMBLY)
				{
					stName = type.FullName;
				}
				else 
				{
					object[] attributes;

					attributes = type.GetCustomAttributes(TYPEGUIDATTRIBUTE_TYPE, true);
					if (attributes != null && attributes.Length > 0 && attributes[0] is TypeGuidAttribute)
					{
						System.Guid guid = ((TypeGuidAttribute)attributes[0]).Guid;
						// The "B" format wraps the GUID in braces, which is what
						// DeserializeTypeInfo checks for.
						stName = guid.ToString("B");
					}
					else
                    {
                        // Thrown before anything is cached, so the type is examined again on every
                        // later attempt.
                        throw new ObjectNotSerializableException(type);
                    }

					// Only GUID-named types are checked, so built-in and core-library types never
					// get a storage version.
					attributes = type.GetCustomAttributes(STORAGEVERSIONATTRIBUTE_TYPE, true);
					if (attributes != null && attributes.Length > 0 && attributes[0] is StorageVersionAttribute)
					{
						storageVersionAttribute = (StorageVersionAttribute)attributes[0];
						s_typeToStorageVersion[type] = storageVersionAttribute;
					}
				}

				s_typeToName[type] = stName;
			}
			else if (!s_typeToStorageVersion.TryGetValue(type, out storageVersionAttribute))
			{
				storageVersionAttribute = null;
			}

			// Only usable converters are cached, so TypeDescriptor is consulted again each time
			// for a type without one.
			if (!s_typeToConverter.TryGetValue(type, out converter))
			{
				converter = TypeDescriptor.GetConverter(type);
				if (converter != null && converter.CanConvertFrom(STRING_TYPE) && converter.CanConvertTo(STRING_TYPE))
					s_typeToConverter[type] = converter;
				else
                    converter = null;
			}
		}
	}

	internal class DeserializeTypeInfo
	{
		/// <summary>
		/// Only names resolved through Type.GetType are stored here; keyword and GUID names take
		/// their branches each time.
		/// </summary>
		static LDictionary<string, Type> s_nameToType = new LDictionary<string,Type>();
		static LDictionary<Type, TypeConverter> s_typeToConverter = new LDictionary<Type,TypeConverter>();

		private Type _type;
        private Guid _typeGuid;
		private TypeConverter _converter;

		public DeserializeTypeInfo(string/*!*/ stName, bool bThrowIfTypeIsMissing)
		{
			if (stName == null)
				throw new ArgumentNullException("stName");

			Fill(stName, bThrowIfTypeIsMissing, out _type, out _typeGuid, out _converter);
		}

		public Type Type
		{
			get { return _type; }
		}

        public Guid TypeGuid
        {
            get { return _typeGuid; }
        }

		public TypeConverter Converter
		{
			get { return _converter; }
		}

		static readonly LDictionary<string, Type> BUILTIN_TYPES = new LDictionary<string,Type>();
		static readonly Assembly CORLIB_ASSEMBLY = typeof(string).Assembly;
        static readonly Type STRING_TYPE = typeof(string);

		static DeserializeTypeInfo()
		{
			BUILTIN_TYPES["bool"]	= typeof(bool);
			BUILTIN_TYPES["byte"]	= typeof(byte);
			BUILTIN_TYPES["sbyte"]	= typeof(sbyte);
			BUILTIN_TYPES["char"]	= typeof(char);
			BUILTIN_TYPES["decimal"]= typeof(decimal);
			BUILTIN_TYPES["double"]	= typeof(double);
			BUILTIN_TYPES["float"]	= typeof(float);
			BUILTIN_TYPES["int"]	= typeof(int);
			BUILTIN_TYPES["uint"]	= typeof(uint);
			BUILTIN_TYPES["long"]	= typeof(long);
			BUILTIN_TYPES["ulong"]	= typeof(ulong);
			BUILTIN_TYPES["short"]	= typeof(short);
			BUILTIN_TYPES["ushort"]	= typeof(ushort);
			BUILTIN_TYPES["string"]	= typeof(string);
			BUILTIN_TYPES["object"]	= typeof(object);
		}

		private static void Fill(string/*!*/ stName, bool bThrowIfTypeIsMissing, out Type type, out Guid typeGuid, out TypeConverter converter)
		{
			System.Diagnostics.Debug.Assert(stName != null);

			if (s_nameToType.ContainsKey(stName))
			{
				type = s_nameToType[stName];
				typeGuid = Guid.Empty;
			}
			else if (BUILTIN_TYPES.ContainsKey(stName))
			{
				type = BUILTIN_TYPES[stName];
				typeGuid = Guid.Empty;
			}
			else if (stName.StartsWith("{") && stName.EndsWith("}"))
			{
				// new Guid throws FormatException on malformed braced text, whatever the flag.
				typeGuid = new Guid(stName);
                try
                {
				    type = ComponentManager.Singleton.GetPlugInType(typeGuid, true);
                }
                catch
                {
                    // With throwing off, a missing plug-in type leaves Type null but keeps the
                    // parsed TypeGuid, and no converter is looked up.
                    if (bThrowIfTypeIsMissing)
                        throw;
                    type = null;
                }
			}
			else
			{
				// Type.GetType throws when the name does not resolve; a type resolved from any
				// assembly but the core library is refused with TypeLoadException and not cached.
				type = Type.GetType(stName, true);
				if (type.Assembly != CORLIB_ASSEMBLY)
					throw new TypeLoadException(string.Format("Type '{0}' cannot be read from an archive.", stName));
                typeGuid = Guid.Empty;
				s_nameToType[stName] = type;
			}

			// A null type always ends with a null converter.
			if (type != null)
			{
				if (!s_typeToConverter.TryGetValue(type, out converter))
				{
					converter = TypeDescriptor.GetConverter(type);
					if (converter != null && converter.CanConvertFrom(STRING_TYPE) && converter.CanConvertTo(STRING_TYPE))
						s_typeToConverter[type] = converter;
					else
						converter = null;
				}
			}
			else
				converter = null;
		}
	}
}
