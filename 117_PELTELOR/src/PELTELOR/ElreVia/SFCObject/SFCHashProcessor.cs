namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Enters every item of the walked chart in the implementation's id map, or removes them from it.
	/// </summary>
	internal class SFCHashProcessor : SFCTreeProcessor
	{
		private readonly SFCImplementationObject _impl;
		private readonly bool _bRemove;

		public SFCHashProcessor(SFCImplementationObject impl, bool bRemove)
		{
			_impl = impl;
			_bRemove = bRemove;
		}

		private void Process(SFCItem item)
		{
			if (_bRemove)
				_impl.RemoveItem(item.Id);
			else
				_impl.AddItem(item);
		}

		protected override void ProcessElement(SFCElement element) { Process(element); }

		protected override void ProcessAttribute(SFCAttribute attribute) { Process(attribute); }
	}
}
