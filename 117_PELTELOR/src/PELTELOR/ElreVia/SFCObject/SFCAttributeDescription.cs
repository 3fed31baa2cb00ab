using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Implements the description obeject of an transition attributes. 
	/// 
	/// From the collection of all available SFC transition attributes, only a subset can be chosen and is then available 
	/// in the setup in the graphical SFC Editor. These block types are instances of <c>SFCAttributeDescription</c>. 
	/// They are based on core plugin instances, which can be derivate of <c>SFCAttributeDescription</c>. 
	/// The only property an attribute has is a custom value.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{D851789D-AF2C-4990-9D48-A7BDC9181773}")]
	public class SFCAttributeDescription : AbstractAttribute, ISFCAttributeDescription3
	{
		/// <summary>
		/// These flags are serialized and copied on duplication. They can be set only until a
		/// factory is assigned and can be read only after one is. Editor visibility defaults to
		/// true and the others to false.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("EditorVisibility")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected bool _bEditorVisibility = true;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("ReadOnly")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected bool _bReadOnly = false;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Hidden")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected bool _bHidden = false;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("MultiLineEdit")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected bool _bMultiLineEdit = false;

		/// <summary>
		/// Prefix that starts the localization keys of attribute descriptions.
		/// </summary>
		public override string StringIdPrefix
		{
			get { return SFCAttributeFactory.TOKEN_ATTRIBUTE; }
		}

		/// <summary>
		/// Reading before a factory is set throws. Setting after a factory is set, or after cloning
		/// or deserializing, throws too.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				CheckFactory();
				return _bReadOnly;
			}
			set
			{
				CheckReadOnly();
				_bReadOnly = value;
			}
		}

		public bool Hidden
		{
			get
			{
				CheckFactory();
				return _bHidden;
			}
			set
			{
				CheckReadOnly();
				_bHidden = value;
			}
		}

		public bool EditorVisibilityHint
        {
            // [brief] Returns visibility in the attribute part
            // [return value] True means attribute is visible, false means hidden
            // [end]
			get
			{
				CheckFactory();
				return _bEditorVisibility;
			}

            // [brief] Sets visibility in the attribute part
            // [param name="value"] True means attribute is visible, false means hidden
            // [end]
			set
			{
				CheckReadOnly();
				_bEditorVisibility = value;
			}
		}

		public bool MultiLineEdit
		{
			get
			{
				CheckFactory();
				return _bMultiLineEdit;
			}
			set
			{
				CheckReadOnly();
				_bMultiLineEdit = value;
			}
		}
	}
}
