/*
 * Stores the locally selected frame element and the index chosen in it, serialized under the keys
 * "SelectedFrame" and "Selection" and copied directly when the object is duplicated.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.VisualElem
{
	[StorageVersionAttribute("3.3.0.0")]
	[TypeGuid("{5AAFF85C-800D-4B11-A6BA-9C95533622A4}")]
	public class SelectedFrameInfo : GenericObject2, ILocalFrameSelectionChange
    {
		#region ILocalFrameSelectionChange Members

		[DefaultDuplication(DuplicationMethod.Direct)]
		[DefaultSerialization("SelectedFrame")]
		[StorageVersionAttribute("3.3.0.0")]
        public Guid guidFrameElement = Guid.Empty;

		[DefaultDuplication(DuplicationMethod.Direct)]
		[DefaultSerialization("Selection")]
		[StorageVersionAttribute("3.3.0.0")]
        public int selectedindex = -1;

        public bool Valid
        {
            get
            {
				// Both parts must be set: the frame Guid must not be empty and the index must not
				// be -1; any other index, including other negative values, counts as valid.
				return guidFrameElement != Guid.Empty && selectedindex != -1;
            }
        }

        /// <summary>
        /// Restores the same sentinel values the fields start with, so Valid becomes false.
        /// </summary>
        public void Invalidate()
        {
            guidFrameElement = Guid.Empty;
            selectedindex    = -1;
        }

		public Guid FrameElement
		{
			get { return guidFrameElement; }
			set { guidFrameElement = value; }
		}
		public int SelectedIndex
		{
			get { return selectedindex; }
			// Any value is stored unchecked; only -1 marks the selection as invalid.
			set 
			{
				selectedindex = value;
			}
		}
		#endregion
	}
}
