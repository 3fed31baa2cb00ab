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
					_profile = (Profile)formatter.Deserialize(stream);
				}
			}
		}
	}
}
