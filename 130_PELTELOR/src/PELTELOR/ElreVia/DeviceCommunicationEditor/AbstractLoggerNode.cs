/*
 * Loads the severity icons that logger tree-table rows share, once per process through a static
 * constructor, and defines the column positions the rows use. The six bitmaps are read through the
 * engine's resource manager and are then keyed for transparency, so every row subclass draws them
 * without a solid background. The casts to Bitmap require GetBitmap to return Bitmap instances;
 * any other Image type would make the static constructor throw.
 */
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{

	/// <summary>
	/// Provides a base class of nodes in a logger treetable view.
	/// </summary>
	internal abstract class AbstractLoggerNode
	{
		/// <summary>
		/// Fixed column positions shared by every row type: severity icon, timestamp, description
		/// and component id, in that order.
		/// </summary>
		public const int COLUMNINDEX_SEVERITY = 0;
		public const int COLUMNINDEX_TIMESTAMP = 1;
		public const int COLUMNINDEX_DESCRIPTION = 2;
		public const int COLUMNINDEX_CMPID = 3;

		/// <summary>
		/// Shared by all instances and subclasses; they are set only in the static constructor.
		/// </summary>
		static protected readonly Image IMAGE_ERROR;
		static protected readonly Image IMAGE_WARNING;
		static protected readonly Image IMAGE_INFO;
		static protected readonly Image IMAGE_EXCEPTION;
		static protected readonly Image IMAGE_DEBUG;
		static protected readonly Image IMAGE_EMPTY;

		/// <summary>
		/// Runs once, before the first use of the class. After loading, each bitmap's top-left
		/// pixel colour becomes transparent everywhere in that bitmap, so that pixel acts as the
		/// background key.
		/// </summary>
		static AbstractLoggerNode()
		{
			// typeof(LoggerOnlineDataNode) is the type the resource manager gets for every lookup,
			// including those of this base class.
			IMAGE_ERROR = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetBitmap(typeof(LoggerOnlineDataNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.Error.bmp");
			IMAGE_WARNING = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetBitmap(typeof(LoggerOnlineDataNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.Warning.bmp");
			IMAGE_INFO = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetBitmap(typeof(LoggerOnlineDataNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.Info.bmp");
			IMAGE_EXCEPTION = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetBitmap(typeof(LoggerOnlineDataNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.Exception.bmp");
			IMAGE_EMPTY = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetBitmap(typeof(LoggerOnlineDataNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.Empty.bmp");
			IMAGE_DEBUG = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetBitmap(typeof(LoggerOnlineDataNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.Debug.bmp");

			((Bitmap)IMAGE_ERROR).MakeTransparent(((Bitmap)IMAGE_ERROR).GetPixel(0, 0));
			((Bitmap)IMAGE_WARNING).MakeTransparent(((Bitmap)IMAGE_WARNING).GetPixel(0, 0));
			((Bitmap)IMAGE_INFO).MakeTransparent(((Bitmap)IMAGE_INFO).GetPixel(0, 0));
			((Bitmap)IMAGE_EXCEPTION).MakeTransparent(((Bitmap)IMAGE_EXCEPTION).GetPixel(0, 0));
			((Bitmap)IMAGE_DEBUG).MakeTransparent(((Bitmap)IMAGE_DEBUG).GetPixel(0, 0));
			((Bitmap)IMAGE_EMPTY).MakeTransparent(((Bitmap)IMAGE_EMPTY).GetPixel(0, 0));
		}
	}
}
