namespace PELTELOR.ElreVia.VisualObject {
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Text;
	using System.Diagnostics;
	
	using PELTELOR.ElreVia.Compression.Zip;
	using PELTELOR.ElreVia.Core.External;
	using PELTELOR.ElreVia.ImagePool;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core;

	


	/// <summary>
	/// Cache for already converted images. Converted images are generated equivalent to the used file in the visualization manager resources
	/// from the corresponding system object (current pool/file/image) and the actually used image size and scaling mode (or image information).
	/// </summary>
	/// <remarks>A cache is bound to one application, so only one cached image per image path is necessary</remarks>
	internal class ConvertedImagesCache : IDisposable {
		private int _projectHandle;
		private Guid _applicationGuid;
		private ZipFile _cacheFile;
		private bool _modified;
		
		/// <summary>
		/// Keys are compared case-insensitively, so "A.png" and "a.png" share one entry.
		/// </summary>
		private Dictionary<string, CachedImage> _path2image = new Dictionary<string, CachedImage>(StringComparer.OrdinalIgnoreCase);
		
		/// <summary>
		/// Initializes a new instance of the ConvertedImagesCache class.
		/// </summary>
		internal ConvertedImagesCache(int projectHandle, Guid application) {
			_projectHandle = projectHandle;
			_applicationGuid = application;
			
			// A cache is read only if its file exists. Read errors delete the file instead of
			// throwing.
			if (File.Exists(ZipFileName)) {
				TryReadCache();
			}
		}
		
		/// <summary>
		/// Delete a cache for the given visu application.
		/// </summary>
		internal static void DeleteCache(int projectHandle, Guid appGuid) {
			string cacheFile = DeriveZipFilename(projectHandle, appGuid);	//we call this static since instances may not call any method of this instance!
			if (File.Exists(cacheFile)) {
				DeleteFile(cacheFile);
			}
		}
		
		/// <summary>
		/// Get a stream containing the converted image. The stream will be disposed during the disposing
		/// of this cache instance and it's important that this cache instance is disposed after the converted
		/// images are copied to their destination. This becomes necessary since all cached files are deleted if no image was used at all!
		/// </summary>
		/// <param name="fileRefSrcImage">The image stream reference of the resource which is about to export converted.</param>
		/// <param name="imagePoolItem">The image pool file which containers the image</param>
		/// <param name="format">The used export image format</param>
		/// <param name="size">The requested size</param>
		/// <returns>A stream containing the converted image contents</returns>
		internal Stream GetRasterImage(IFileReference fileRefSrcImage, IImagePoolItem3 imagePoolItem, 
										ImageSizeInfo? size, ImageFormat format) {
			Debug.Assert(fileRefSrcImage != null, "fileRefSrcImage != null");
			Debug.Assert(imagePoolItem != null, "imagePoolItem != null");

			long checksum = fileRefSrcImage.GetChecksum();

			CachedImage cachedImage;
			if (_path2image.TryGetValue(fileRefSrcImage.RelativePath, out cachedImage) 
					&& cachedImage.IsMatching(checksum, size)) {
				//can use this cached image
				return cachedImage.GetStream();
			}
			
			// Any miss marks the cache modified, even when no image can be produced below. Dispose
			// then rewrites the file.
			_modified = true;
			//cache entry is stale..remove it
			_path2image.Remove(fileRefSrcImage.RelativePath);
			
			// Only vector-based image info is handled. For any other kind the call returns null,
			// and the stale entry stays removed.
			using (IImageInfoVectorBased imageInfo = imagePoolItem.CreateImageInfo() as IImageInfoVectorBased) {
				if (imageInfo == null) {
					//for some reason we can't generate an image as expected...pretend there is no image
					return null;
				}
				// The stream is owned by the cache and outlives this call. The same instance is
				// returned on later hits, so its position is shared between users.
				CloseOurselfsStreamWrapper ms = new CloseOurselfsStreamWrapper();
				using (Image tempImage = size == null 
										? imageInfo.RenderIntriniscSize() 
										: RenderSizeImage(imageInfo, (ImageSizeInfo)size)) {
					if (format == ImageFormat.Bmp) {
						// special code to periform a 24 bit bitmap save with a fallback color for transparent pixels
						using (Bitmap bmp = ApplyBmpFallbackTransparency(tempImage)) {
							SaveAsBitmap24Bit(bmp, ms);
						}
					} else {
						tempImage.Save(ms, format);
					}
				} 
				//save generated image stream somthing we can use later
				_path2image.Add(fileRefSrcImage.RelativePath, new CachedImage(checksum, size, new MemoryStreamProvider(ms)));
				return ms;
			} 
		}

		/// <summary>
		/// Get the bitmap encoder
		/// </summary>
		/// <returns>The bitmap encoder, or null if there is none</returns>
		private static ImageCodecInfo GetBmpEncoder() {
			foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders()) {
				if (codec.MimeType == "image/bmp") {
					return codec;
				}
			}

			// bitmap format encoder not found
			return null;
		}
		
		/// <summary>
		/// Saves the file in a 24 Bit format. 
		/// </summary>
		/// <see cref="Bitmap.Save(Stream, ImageFormat)"/>
		/// <param name="bmp">The image to persist</param>
		/// <param name="destination">The stream where to store the image</param>
		private void SaveAsBitmap24Bit(Bitmap bmp, Stream destination) {
			Debug.Assert(bmp != null, "bmp != null");
			Debug.Assert(destination != null, "destination != null");

			// Without a BMP encoder the image is saved with default BMP settings instead of a
			// forced 24-bit depth.
			ImageCodecInfo bmpEncoder = GetBmpEncoder();
			if (bmpEncoder == null) {
				Debug.WriteLine("Creating 24 bit Images not possible because Encoder was not found");		
				bmp.Save(destination, ImageFormat.Bmp);								
			} 
			else {
				// Save colour depth 24 bit
				EncoderParameter encoder = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, (byte)24);
				EncoderParameters encoderParams = new EncoderParameters(1);
				encoderParams.Param[0] = encoder;
				bmp.Save(destination, bmpEncoder, encoderParams);
			}
		}
		
		/// <summary>
		/// Bmp files can only store plain old 24bit rgb. That means there is only exact true/false transparency.
		/// Render a fallback transparency by replacing mostly transparent pixels with a fixed color. This is not the best
		/// possible, but as good as we can achieve for now.
		/// </summary>
		/// <param name="tempImage">Original image</param>
		/// <returns>An Bmp image containing PixelFormat.Format24bppRgb and the bmp transparency replacment.</returns>
		private Bitmap ApplyBmpFallbackTransparency(Image tempImage) {
			// The image is copied into a Bitmap so pixels can be read and written without touching
			// the source image.
			using (Bitmap tempBmp = new Bitmap(tempImage, tempImage.Size)) {
				//This part looks for transparent pixel an sets them to magneta
				for (int x = 0; x < tempImage.Width; x++) {
					for (int y = 0; y < tempImage.Height; y++) {
						// Pixels with alpha below 128 become a fixed opaque fallback color. The
						// rest keep their color when drawn onto the 24-bit bitmap, which has no
						// alpha channel.
						if (tempBmp.GetPixel(x, y).A < (byte)128) {
							tempBmp.SetPixel(x, y, Color.FromArgb(128, 0, 255));			
						}
					}
				}
				
				//this is the magic in here. as a workaround convert all RGBA images (after magneta conversion above) to RGB flavor
				Bitmap exportBitmap = new Bitmap(tempImage.Width, tempBmp.Height, PixelFormat.Format24bppRgb);
				using (Graphics exportDrawingSurface = Graphics.FromImage(exportBitmap)) {
					exportDrawingSurface.DrawImageUnscaled(tempBmp, 0, 0);
				}
				return exportBitmap;
			}
		}
		
		public void Dispose() {
			// Nothing changed, so the existing file is kept as it is and only the zip handle is
			// released.
			if (!_modified) {
				//nothing changed...close streams and don't overwrite the cache file
				if (_cacheFile != null) {
					_cacheFile.Close();	//close underlying zip stream
				}
				return;
			}
			
			//read all files from cache to be able to save the cache
			foreach (KeyValuePair<string, CachedImage> entry in _path2image) {
				entry.Value.GetStream();	//this does the actual loading	
			}
			
			
			//close cache if opened
			if (_cacheFile != null) {
				_cacheFile.Close();
			}
			
			//save the cache
			using (FileStream cacheStream = File.Open(ZipFileName, FileMode.Create, FileAccess.Write))	{
				//zip it up
				using (ZipOutputStream zipOs = new ZipOutputStream(cacheStream))	{
					zipOs.SetLevel(0);	//no compression..all data is already compressed (or small line index)
					
					//write images
					foreach (KeyValuePair<string, CachedImage> entry in _path2image) {
						zipOs.PutNextEntry(new ZipEntry(GetZipEntryName(entry.Key)));
						CloseOurselfsStreamWrapper sourceStream = entry.Value.GetStream();
						sourceStream.Position = 0;	//if we have used this instance before (e.g. as export cache), then the position is somehow undefined...therefore always seek to 0
						Utilities.CopyStream(sourceStream, zipOs);
						// This frees the memory of each cached stream, including those handed out
						// by GetRasterImage, so callers must finish copying before this cache is
						// disposed.
						sourceStream.DoDispose();
					}
					
					//write cache index
					zipOs.PutNextEntry(new ZipEntry(INDEX_FILE));
					SaveCacheIndex(zipOs);
				}
			}
		}
		

		private static Image RenderSizeImage(IImageInfoVectorBased vectorImage, ImageSizeInfo sizeInfo) {
			Debug.Assert(vectorImage != null, "vectorImage != null");
			// If the size is isotropic the aspect ratio is kept; otherwise the canvas is filled
			// exactly.
			return vectorImage.RenderImage(sizeInfo.Size, sizeInfo.Isotropic ? ImageScalingMode.AspectPreserveScaling : ImageScalingMode.ExactCanvasFill);
		}
		
		private static string DeriveZipFilename(int projectHandle, Guid appGuid) {
			
			// Project path without its extension, plus "_", the guid in "N" format (32 hex digits)
			// and ".imgcache". For example "Machine.project" gives "Machine_<guid>.imgcache".
			string path = System.IO.Path.ChangeExtension(SystemInstances.Engine.Projects.GetProjectByHandle(projectHandle).Path, null); //remove project file extension
			path += "_" + appGuid.ToString("N");	//append application id
			return System.IO.Path.ChangeExtension(path, "imgcache");	//use image cache as extension
		}
		
		private static void DeleteFile(string path) {
			try {
				// A failed delete is ignored. The cache is rebuilt on the next write.
				File.Delete(path);
			} catch {
				
			}
		}
		
		/// <summary>
		/// Read the apllication specific cache file if exists. In the case of iny error delete the file silently, recreating the cache
		/// is better than issuing errors.
		/// </summary>
		private void TryReadCache() {
			try {
				_cacheFile = new ZipFile(ZipFileName);
				
				// A missing index entry, a short line or a parse failure throws and lands in the
				// catch below, which deletes the file.
				ReadCacheIndex();
			} catch {
				_path2image.Clear();
				if (_cacheFile != null) {
					_cacheFile.Close();
				}
				DeleteFile(ZipFileName);
			}
		}

		private static readonly Encoding INDEX_ENCODING = Encoding.UTF8;
		private const string INDEX_FILE = "CACHE.idx";
		
		private void ReadCacheIndex() {
			ZipEntry indexEntry = _cacheFile.GetEntry(INDEX_FILE);
			using (StreamReader reader = new StreamReader(_cacheFile.GetInputStream(indexEntry), INDEX_ENCODING)) {
				string line;
				while ((line = reader.ReadLine()) != null) {
					string[] columns = line.Split(new []{'\t'});
					
					string path = columns[0];
					String csText = columns[1];
					
					long checksum = long.Parse(csText);
					

					string wText = columns[2];
					string hText = columns[3];
					string isotropicText = columns[4];
					ImageSizeInfo? sizeInfo = null;
					if (wText != "null" && hText != "null" && isotropicText != "null") {
						sizeInfo = new ImageSizeInfo( 
			                                      new Size(int.Parse(wText), int.Parse(hText)), 
			                                      bool.Parse(isotropicText));						
					}
					
					// The entry name is derived the same way as when writing in Dispose. Both
					// sides must stay in step or the entries cannot be found.
					_path2image.Add(path, new CachedImage(checksum, sizeInfo, new ZipbasedStreamProvider(_cacheFile, GetZipEntryName(path))));
				}
			}
		}
		
		private void SaveCacheIndex(Stream stream) {
			Debug.Assert(stream != null, "stream != null");
			using (StreamWriter writer = new StreamWriter(stream, INDEX_ENCODING)) {
				foreach (KeyValuePair<string, CachedImage> entry in _path2image) {
					string w = "null", h = "null", iso = "null";
					Nullable<ImageSizeInfo> sizeInfo = entry.Value.SizeInfo;
					if (sizeInfo != null) {
						 w = sizeInfo.Value.Size.Width.ToString();
						 h = sizeInfo.Value.Size.Height.ToString();
						 iso = sizeInfo.Value.Isotropic.ToString();
					}
					
					writer.WriteLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}", entry.Key, entry.Value.Checksum, w, h, iso));
				}
			}
		}
		
		private string GetZipEntryName(string path) {
			if (path == null) {
				throw new ArgumentNullException("path");
			}
			
			StringBuilder buffer = new StringBuilder(path.Length);
			
			foreach (char ch in path) {
				// A char that is invalid in a path becomes its code in uppercase hex without
				// padding. For example '<' becomes "3C".
				if (INVALID_PATH_CHARS.Contains(ch)) {
					buffer.AppendFormat("{0:X}", (int)ch);
				} else {
					buffer.Append(ch);
				}
			}

			return buffer.ToString();
		}

		private string ZipFileName {
			get {
				return DeriveZipFilename(_projectHandle, _applicationGuid);
			}
		}
		
		private static readonly Set<char> INVALID_PATH_CHARS = new Set<char>(System.IO.Path.GetInvalidPathChars());
		
		private class CachedImage {
			private readonly long _checksum;
			private readonly ImageSizeInfo? _sizeInfo;
			private IStreamProvider _streamProvider;
			
			internal CachedImage(long checksum, ImageSizeInfo? sizeInfo, IStreamProvider streamProvider) {
				Debug.Assert(streamProvider != null, "streamProvider != null");
				_checksum = checksum;
				_sizeInfo = sizeInfo;
				_streamProvider = streamProvider;
			}
			
			internal long Checksum {
				get {
					return _checksum;
				}
			}
			
			internal ImageSizeInfo? SizeInfo {
				get {
					return _sizeInfo;
				}
			}
			
			/// <summary>
			/// A match needs the same checksum and either no size on both sides, or equal size and
			/// equal isotropic flag.
			/// </summary>
			internal bool IsMatching(long checksum, ImageSizeInfo? size) {
				if (_checksum != checksum 
					|| _sizeInfo.HasValue != size.HasValue) {
					return false;
				}
				
				if (_sizeInfo == null) {
					//no size specified on both sides
					return true;
				}
				
				return _sizeInfo.Value.Isotropic == size.Value.Isotropic 
						&& _sizeInfo.Value.Size.Equals(size.Value.Size);
			}
			
			internal CloseOurselfsStreamWrapper GetStream() {
				return _streamProvider.GetStream();
			}
		}
		
		private class MemoryStreamProvider : IStreamProvider {
			private CloseOurselfsStreamWrapper _stream;
			
			internal MemoryStreamProvider(CloseOurselfsStreamWrapper stream) {
				Debug.Assert(stream != null, "stream != null");
				_stream = stream;
			}
			
			public CloseOurselfsStreamWrapper GetStream() {
				return _stream;
			}
		}
		
		private class ZipbasedStreamProvider : IStreamProvider {
			private CloseOurselfsStreamWrapper _stream;
			private ZipFile _zip;
			private string _entryName;
			
			internal ZipbasedStreamProvider(ZipFile zip, string entryName) {
				Debug.Assert(zip != null, "zip != null");
				Debug.Assert(entryName != null, "entryName != null");
				_zip = zip;
				_entryName = entryName;
			}
			
			/// <summary>
			/// The entry is copied into memory once and the copy is returned on every later call.
			/// Reading needs the zip to be open, so it must happen before Dispose closes it.
			/// </summary>
			public CloseOurselfsStreamWrapper GetStream() {
				if (_stream == null) {
					using (Stream sourceStream = _zip.GetInputStream(_zip.GetEntry(_entryName))) {
						_stream = new CloseOurselfsStreamWrapper((int)sourceStream.Length);
						Utilities.CopyStream(sourceStream, _stream);
					}
				}
				
				return _stream;
			}
		}

		/// <summary>
		/// Workaround for easier usage, which let's us dispose the memory by ourselfs (.NET wants
		/// to close them if they are read)
		/// </summary>
		private class CloseOurselfsStreamWrapper : ChunkedMemoryStream {
			internal CloseOurselfsStreamWrapper() {}
			
			internal CloseOurselfsStreamWrapper(int capacity) : base(capacity) {}
			
			/// <summary>
			/// Dispose and Close do nothing, so a consumer's using block or Close leaves the cached
			/// bytes intact. Only DoDispose releases them.
			/// </summary>
			protected override void Dispose(bool disposing)	{}

			public override void Close() {}

			public void DoDispose() {
				//use real dispose here
				base.Close();
			}
		}
		
		private interface IStreamProvider {
			CloseOurselfsStreamWrapper GetStream();				
		}
	}
	
	internal struct ImageSizeInfo {
		private Size _size;
		private bool _isotropic;
		
		public ImageSizeInfo(Size size, bool isotropic) {
			_size = size;
			_isotropic = isotropic;
		}
			
		internal Size Size {
			get {
				return _size;
			}
		}
		internal bool Isotropic {
			get {
				return _isotropic;
			}
		}
	}
}
