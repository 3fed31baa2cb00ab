namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Simple container class encapsulating the information for the copy operation
	/// used for the composed button that renderes and edit dynamic array nodes.
	/// </summary>
	internal sealed class TypeNodeAction
	{
		private ITypeNode _source;
		private ITypeNode _target;
		private GenericVisualElem _owner;

		/// <summary>
		/// Plain holder; the source, target and owner are stored as passed and never checked for
		/// null.
		/// </summary>
		internal TypeNodeAction(ITypeNode source, ITypeNode target, GenericVisualElem owner)
		{
			_source = source;
			_target = target;
			_owner = owner;
		}

		internal ITypeNode Source
		{
			get
			{
				return _source;
			}
		}

		internal ITypeNode Target
		{
			get
			{
				return _target;
			}
		}

		internal GenericVisualElem Owner
		{
			get
			{
				return _owner;
			}
		}
	}
}
