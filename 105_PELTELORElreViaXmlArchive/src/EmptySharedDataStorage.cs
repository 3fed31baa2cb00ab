/*
 * Stands in as a shared data storage that stores and restores nothing: Save and Load ignore both
 * streams, and one shared instance is exposed through Singleton.
 */
using System.IO;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.XmlArchive
{
	internal class EmptySharedDataStorage : ISharedDataStorage
	{
		internal static readonly ISharedDataStorage Singleton = new EmptySharedDataStorage();

		#region ISharedDataStorage Members

		public void Save(Stream stringTableStream, Stream schemaTableStream)
		{
			// nothing to do
		}

		public void Load(Stream stringTableStream, Stream schemaTableStream)
		{
			// nothing to do
		}
		#endregion
	}
}
