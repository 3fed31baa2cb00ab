/*
 * Wraps a message category as a list entry that displays the category's text and holds a selected
 * row index. Two entries are equal when their categories' runtime types carry the same
 * TypeGuidAttribute Guid, so separate category instances of one type compare equal and hash alike.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.MessageView
{
	/// <summary>
	/// Item of MessageCategoryBox
	/// </summary>
	internal class MessageCategoryItem
	{
		private IMessageCategory _category;
		/// <summary>
		/// Row index kept for the owner of the entry; nothing in this class reads or changes it.
		/// </summary>
		private int _nSelectedRow;

		public MessageCategoryItem(IMessageCategory category)
		{
			if (category == null)
			{
				throw new ArgumentNullException("category");
			}

			_category = category;
		}

		public IMessageCategory MessageCategory
		{
			get
			{
				return _category;
			}
		}

		public int SelectedRow
		{
			get
			{
				return _nSelectedRow;
			}
			set
			{
				_nSelectedRow = value;
			}
		}

		private Guid MessageCategoryGuid
		{
			get
			{
				// Takes the first TypeGuidAttribute declared directly on the category's runtime
				// type, not an inherited one; Equals and GetHashCode both rest on this value.
				return ((TypeGuidAttribute[])_category.GetType().GetCustomAttributes(typeof(TypeGuidAttribute), false))[0].Guid;
			}
		}

		#region Overrides

		public override string ToString()
		{
			return _category.Text;
		}

		public override bool Equals(object obj)
		{
			MessageCategoryItem item = obj as MessageCategoryItem;
			return item != null && this.MessageCategoryGuid == item.MessageCategoryGuid;
		}

		public override int GetHashCode()
		{
			return this.MessageCategoryGuid.GetHashCode();
		}

		#endregion
	}
}
