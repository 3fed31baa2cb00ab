/*
 * Stores a named profile for export and import through the storage framework, which saves the name
 * field and the ProfileData property rather than the profile itself. ProfileData turns the profile
 * into BinaryFormatter bytes when written and back into a Profile when read. Reading goes through
 * ProfileBinder, which refuses any type that is not in its set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// Represents an application profile used for Profile Export / Import.
	/// </summary>
	[TypeGuid("{365D0EF4-DB97-4d9b-86BD-4D9CA2C92EEF}")]
	[StorageVersion("3.4.0.0")]
	public class ProfileInformation : GenericObject2
	{
		public ProfileInformation()
		{
		}

		public ProfileInformation(string stName, Profile profile)
		{
			_stName = stName;
			_profile = profile;
		}

		public string Name
		{
			get{return _stName;}
		}

		public Profile Profile
		{
			get{return _profile;}
		}

		[StorageVersion("3.4.0.0")]
		[DefaultSerialization("Name")]
		private string _stName;

		private Profile _profile;

		[StorageVersion("3.4.0.0")]
		[DefaultSerialization("Profile")]
		private byte[] ProfileData
		{
			get
			{
				using (ChunkedMemoryStream stream = new ChunkedMemoryStream())
				{
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(stream, _profile);
					return stream.ToArray();
				}
			}
			set
			{
				using (ChunkedMemoryStream stream = new ChunkedMemoryStream(value))
				{
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Binder = new ProfileBinder();
					_profile = (Profile)formatter.Deserialize(stream);
				}
			}
		}
	}

	/// <summary>
	/// Lets a binary formatter read the types of a stored profile only: the profile and the types of its
	/// serialized fields, and theirs.
	/// </summary>
	internal sealed class ProfileBinder : SerializationBinder
	{
		/// <summary>
		/// Built once in the static constructor and only read afterwards.
		/// </summary>
		private static readonly HashSet<Type> s_types = new HashSet<Type>();

		static ProfileBinder()
		{
			Add(typeof(Profile));
		}

		private static void Add(Type type)
		{
			// Returning when the type is already present stops the walk on types that refer to
			// themselves, directly or through a cycle.
			if (!s_types.Add(type))
				return;
			if (type.HasElementType)
				Add(type.GetElementType());
			// Walks the type and each of its base types, taking the fields declared at every level
			// so that private fields of bases are included. Fields marked NonSerialized are
			// skipped, because the formatter does not write them.
			for (Type t = type; t != null; t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!field.IsNotSerialized)
						Add(field.FieldType);
		}

		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (type == null || !s_types.Contains(type))
				throw new SerializationException("Unexpected type in a stored profile: " + typeName);
			return type;
		}
	}
}
