namespace PELTELOR.ElreVia.VisualElemRepository {
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Text;

	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Utilities;

	/// <summary>
	///	Helper class for saving and loading archivable objects.
	/// </summary>
	public abstract class LoadSaveHelper {

		//---------------------------------------------------------//
		// Public Functions

		/// <summary>
		///	Save an archivable object.
		/// </summary>
		/// <param name="obj">
		///	Object to save.
		/// </param>
		/// <param name="stream">
		///	Stream to save the object to.
		/// </param>
		public static void SaveObject(IArchivable obj, Stream stream)
		{
			IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveWriter);
			// Strings are written as UTF-16.
			writer.Initialize(stream, Encoding.Unicode);
			writer.Save(obj);
		}

		/// <summary>
		///	Load an archivable object.
		/// </summary>
		/// <param name="stream">
		///	Stream to load the object from.
		/// </param>
		/// <returns> 
		///	Loaded object.
		/// </returns>
		public static IArchivable LoadObject(Stream stream)
		{
			// The stream must be seekable, because a failed first attempt rewinds it.
			Debug.Assert(stream.CanSeek);
			// The start position is saved, so the second reader begins at the same object rather
			// than at the stream start.
			long lRestorePosition = stream.Position;
			// try old binary reader - can also read encrypted files
			try
			{
				IArchiveReader oldReader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveReader);
				oldReader.Initialize(stream);
				return oldReader.Load();
			}
			catch
			{
				// Any exception from the old reader triggers the new one. An error from the new
				// reader propagates, and the old reader's error is lost.
				stream.Position = lRestorePosition;

				// try new binary reader
				IArchiveReader newReader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Guids.NewBinaryArchiveReader);
				newReader.Initialize(stream);
				return newReader.Load();
			}
		}
	}
}
