using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Gives the items of the walked chart their ids from the owner's id generator: InitIdGenerator
	/// marks the ids they have as used; AddIds gives an id to each item without one; AddNewIds also
	/// gives a new id to an item whose id another item of the implementation holds (a pasted copy);
	/// InitIds gives every item a new id.
	/// </summary>
	internal class SFCIdProcessor : SFCTreeProcessor
	{
		private readonly SFCImplementationObject _impl;
		private readonly IUniqueIdGenerator _idGenerator;
		private readonly SFCIdProcessorMode _mode;

		public SFCIdProcessor(SFCImplementationObject impl, IUniqueIdGenerator idGenerator, SFCIdProcessorMode mode)
		{
			_impl = impl;
			_idGenerator = idGenerator;
			_mode = mode;
		}

		private void Process(SFCItem item)
		{
			switch (_mode)
			{
				case SFCIdProcessorMode.InitIdGenerator:
					if (item.Id != item.IDVOID)
						_idGenerator.Use(item.Id);
					break;
				case SFCIdProcessorMode.AddIds:
					if (item.Id == item.IDVOID)
						item.Id = _idGenerator.GetNext(true);
					break;
				case SFCIdProcessorMode.AddNewIds:
					if (item.Id == item.IDVOID)
						item.Id = _idGenerator.GetNext(true);
					else
					{
						ISFCItem holder = _impl.FindItem(item.Id);
						if (holder != null && holder != item)
							item.Id = _idGenerator.GetNext(true);
						else
							_idGenerator.Use(item.Id);
					}
					break;
				case SFCIdProcessorMode.InitIds:
					item.Id = _idGenerator.GetNext(true);
					break;
			}
		}

		protected override void ProcessElement(SFCElement element) { Process(element); }

		protected override void ProcessAttribute(SFCAttribute attribute) { Process(attribute); }
	}
}
