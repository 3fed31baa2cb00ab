// Part of the stand-in for the platform: the image pool object, its factory {394FA7D9-...} and its items (the
// ImagePool assembly is not in the source; the visualization, part 073, creates the pool of the style images
// through the factory): a pool keeps its items (an id and the image file) and their language model guids.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ImagePool
{
    /// <summary>
    /// Keeps an image pool as two parallel string arrays, item ids and image file paths. AddNewItem
    /// appends to both and Remove drops the same index from both, so an index names one entry in
    /// each. Items are views that read and write those arrays by index rather than copies. A lookup
    /// by id matches case-insensitively and opens the matching file anew each time; a read failure
    /// gives an info whose Image is null and whose exception holds the cause. The factory makes a
    /// TransientImagePoolObject whenever it gets at least one batch argument, and a plain pool
    /// otherwise. Language model guids are kept only as strings.
    /// </summary>
    [TypeGuid("{394FA7D9-6F2F-4cd0-8FC5-6C3F0BBF1344}")]
    public class ImagePoolObjectFactory : IObjectFactory
    {
        public string Name { get { return "Image Pool"; } }
        public string Description { get { return "The images that the visualizations show"; } }
        public Icon SmallIcon { get { return null; } }
        public Icon LargeIcon { get { return null; } }
        public Guid Namespace { get { return ImagePoolObject.NamespaceGuid; } }
        public Type ObjectType { get { return typeof(ImagePoolObject); } }
        public Type[] EmbeddedObjectTypes { get { return new Type[0]; } }
        public string ObjectBaseName { get { return "ImagePool"; } }
        public Control WizardPage { get { return null; } }
        public Control ObjectNameControl { get { return null; } }

        /// <summary>A pool lies at the project's top or below an application.</summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            return parentObject == null || parentObject is PELTELOR.ElreVia.ApplicationObject.IApplicationObject;
        }

        public IObject Create()
        {
            return new ImagePoolObject();
        }

        /// <summary>A pool of a kind (the visualization's style pools, which 073 adds again at each start with
        /// fixed or new guids) is not saved with the project.</summary>
        public IObject Create(params string[] stBatchArguments)
        {
            return stBatchArguments != null && stBatchArguments.Length > 0 ? new TransientImagePoolObject() : Create();
        }

        public void ObjectCreated(int nProjectHandle, Guid objectGuid)
        {
        }
    }

    [TypeGuid("{7C0E5A1F-3B2D-4E8A-9F61-0D4C2B8A6E13}")]
    [StorageVersion("3.3.0.0")]
    public class ImagePoolObject : GenericObject2, IObject, IImagePoolObject3, IImagePoolObject4
    {
        internal static readonly Guid NamespaceGuid = new Guid("{5D2E8F40-6A1B-4C39-8E07-B9F3A1C4D625}");

        [DefaultSerialization("Ids")]
        [StorageVersion("3.3.0.0")]
        private string[] _ids = new string[0];

        [DefaultSerialization("FileIds")]
        [StorageVersion("3.3.0.0")]
        private string[] _fileIds = new string[0];

        [DefaultSerialization("LanguageModelGuids")]
        [StorageVersion("3.3.0.0")]
        private string[] _lmGuids = new string[0];

        public IMetaObject MetaObject { get; set; }

        public int CheckRelationships(IObject parentObject, IObject[] childObjects) { return 0; }
        public bool CanRename { get { return true; } }
        public bool CheckName(string stName) { return !string.IsNullOrEmpty(stName); }
        public bool AcceptsParentObject(IObject parentObject) { return new ImagePoolObjectFactory().AcceptsParentObject(parentObject); }
        public bool AcceptsChildObject(Type childObjectType) { return false; }
        public Guid Namespace { get { return NamespaceGuid; } }
        public void HandleRenamed() { }
        public string GetPositionText(long nPosition) { return string.Empty; }
        public string GetContentString(ref long nPosition, ref int nLength, bool bWord) { return string.Empty; }
        public IEmbeddedObject[] EmbeddedObjects { get { return new IEmbeddedObject[0]; } }
        public IUniqueIdGenerator UniqueIdGenerator { get { return null; } }

        public int Count { get { return _ids.Length; } }

        public IImagePoolItem this[int nIndex] { get { return GetImagePoolItem(nIndex); } }

        public IImagePoolItem GetImagePoolItem(int nIndex)
        {
            return new ImagePoolItem(this, nIndex);
        }

        public Image GetImageFromID(string stId)
        {
            IImageInfo info = GetImageInfoFromID(stId);
            return info != null ? info.Image : null;
        }

        public IImageInfo GetImageInfoFromID(string stId)
        {
            int nIndex = Array.FindIndex(_ids, id => string.Equals(id, stId, StringComparison.OrdinalIgnoreCase));
            return nIndex < 0 ? null : ImagePoolItem.Load(_fileIds[nIndex]);
        }

        public void Remove(IImagePoolItem item)
        {
            int nIndex = Array.FindIndex(_ids, id => id == item.ID);
            if (nIndex < 0)
                return;
            _ids = _ids.Where((id, i) => i != nIndex).ToArray();
            _fileIds = _fileIds.Where((id, i) => i != nIndex).ToArray();
        }

        public bool ContainsFileID(string stFileId, ref int nIndex)
        {
            nIndex = Array.IndexOf(_fileIds, stFileId);
            return nIndex >= 0;
        }

        public void SetLanguageModelGuids(Guid[] lmGuids)
        {
            _lmGuids = lmGuids.Select(g => g.ToString()).ToArray();
        }

        /// <summary>The item names the image file by its path (the stand-in keeps no copy of it).</summary>
        public void AddNewItem(string stId, string stFilePath, bool bLinkToFile, bool bEmbed, AutoUpdateMode autoUpdateMode)
        {
            _ids = _ids.Concat(new[] { stId }).ToArray();
            _fileIds = _fileIds.Concat(new[] { stFilePath }).ToArray();
        }

        internal void SetFileId(int nIndex, string stFileId)
        {
            _fileIds[nIndex] = stFileId;
        }

        internal string IdAt(int nIndex) { return _ids[nIndex]; }

        internal string FileIdAt(int nIndex) { return _fileIds[nIndex]; }
    }

    /// <summary>An item of a pool: a view of its entry at the index.</summary>
    public class ImagePoolItem : IImagePoolItem3
    {
        private readonly ImagePoolObject _pool;
        private readonly int _nIndex;

        internal ImagePoolItem(ImagePoolObject pool, int nIndex)
        {
            _pool = pool;
            _nIndex = nIndex;
        }

        public string ID { get { return _pool.IdAt(_nIndex); } }

        public string FileID
        {
            get { return _pool.FileIdAt(_nIndex); }
            set { _pool.SetFileId(_nIndex, value); }
        }

        public Image Image { get { return ImageInfo.Image; } }

        public IImageInfo ImageInfo { get { return Load(FileID); } }

        public IImageInfo CreateImageInfo()
        {
            return Load(FileID);
        }

        /// <summary>The image of the file; where it can't be read, the reason.</summary>
        internal static IImageInfo Load(string stPath)
        {
            try
            {
                using (Stream stream = File.OpenRead(stPath))
                    return new LoadedImage(new Bitmap(Image.FromStream(stream)), null);
            }
            catch (Exception ex)
            {
                return new LoadedImage(null, ex);
            }
        }

        private class LoadedImage : IImageInfo
        {
            internal LoadedImage(Image image, Exception ex)
            {
                Image = image;
                ImageAccessException = ex;
            }

            public Image Image { get; private set; }
            public Exception ImageAccessException { get; private set; }
        }
    }

    /// <summary>The settings of a pool kept by its meta object.</summary>
    [TypeGuid("{2B9D4C71-8E5A-4F03-B6D2-1A7E9C3F5084}")]
    [StorageVersion("3.3.0.0")]
    public class TransientImagePoolObject : ImagePoolObject, ITransientObject
    {
    }

    [TypeGuid("{A67E96C6-3FD3-4d25-A9FF-723C6B2F78CB}")]
    [StorageVersion("3.3.0.0")]
    public class ImagePoolObjectProperty : GenericObject2, IImagePoolObjectProperty, IObjectProperty
    {
        [DefaultSerialization("DownloadOnlyUsedImages")]
        [StorageVersion("3.3.0.0")]
        private bool _bDownloadOnlyUsedImages;

        public bool DownloadOnlyUsedImages
        {
            get { return _bDownloadOnlyUsedImages; }
            set { _bDownloadOnlyUsedImages = value; }
        }
    }
}
