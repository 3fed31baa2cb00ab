using System;
using PELTELOR.ElreVia.Core.Objects;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// Reference to one named item inside another object. Two instances are equal only when the
	/// base ObjectInfo is equal and the item names match exactly, with case sensitivity.
	/// </summary>
	[TypeGuid("{45D53230-338F-48c6-9C49-FB518764A6DC}")]
	[StorageVersion("3.4.4.0")]
	public class ItemObjectInfo : ObjectInfo, IItemObjectInfo
	{
		/// <summary>
		/// Stored under the archive key "ItemName". Renaming the key would stop existing archives
		/// from filling this field.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("ItemName")]
		[StorageVersion("3.4.4.0")]
		private string _stItem;

		public ItemObjectInfo()
		{
		}

		public ItemObjectInfo(IMetaObject mo, string stItem)
			: base(mo)
		{
			_stItem = stItem;
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (!(obj is ItemObjectInfo))
			{
				return false;
			}

			ItemObjectInfo io = (ItemObjectInfo)obj;
			return base.Equals(obj) && io._stItem == this._stItem;
		}

		public override int GetHashCode()
		{
			// Combines the base hash with the item name, so instances that are equal under Equals
			// also hash equally.
			return base.GetHashCode() ^ (_stItem == null ? 0 : _stItem.GetHashCode());
		}
	}
	
	#region --- ObjectInfoWithImageSize --------------------------------------------------------------------

	/// <summary>
	/// ObjectInfo that keeps information about an image in the image pool and its size.
	/// </summary>
	[TypeGuid("{991ECB77-C0E4-4F6E-A91B-5C6BE785D69B}")]
	[StorageVersion("3.5.3.0")]
	public class ObjectInfoWithImageSize : ObjectInfo, IObjectInfoWithImageSize
	{
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("Width")]
		[StorageVersion("3.5.3.0")]
		private int _width;

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("Height")]
		[StorageVersion("3.5.3.0")]
		private int _height;

		/// <summary>
		/// ScaleType is persisted through this int property, so the archive holds the numeric enum
		/// value. Renumbering ScaleType members changes the meaning of stored values.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("ScaleType")]
		[StorageVersion("3.5.3.0")]
		private int _ScaleTypeSerialization
		{
			get { return (int)_scaleType; }
			set { _scaleType = (ScaleType)value; }
		}

		private ScaleType _scaleType;

		/// <summary>
		/// Initializes a new instance of the ObjectInfoWithImageSize class. 
		/// </summary>
		public ObjectInfoWithImageSize()
		{
		}

		/// <summary>
		/// Initializes a new instance of the ObjectInfoWithImageSize class. 
		/// </summary>
		/// <param name="mo">The referencing object.</param>
		/// <param name="size">Size of the referenced image.</param>
		/// <param name="scaleType">The resizing mode of the referenced image.</param>
		public ObjectInfoWithImageSize(IMetaObject mo, Size size, ScaleType scaleType)
			: base(mo)
		{
			// Width and height are kept as separate ints. For example, a 120x40 element stores 120
			// and 40, and Size rebuilds the same Size from them.
			_width = size.Width;
			_height = size.Height;
			_scaleType = scaleType;
		}

		/// <summary>
		/// Gets the size store in this oject info.
		/// </summary>
		/// <value>The width and the height of this object as System.Drawing.Size. </value>
		public Size Size
		{
			get
			{
				return new Size(_width, _height);
			}
		}

		/// <summary>
		/// Gets the value of the resizing mode of the image.
		/// </summary>
		public ScaleType ScaleType
		{
			get
			{
				return this._scaleType;
			}
		}
	}

	#endregion --- ObjectInfoWithImageSize --------------------------------------------------------------------
}
