using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// The generic object service for the objects of one type, as created by
	/// GenericObjectServiceFactory.
	/// </summary>
	internal sealed class GenericObjectService : IGenericObjectService
	{
		private readonly Type _type;

		internal GenericObjectService(Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			_type = type;
		}

		public Type ObjectType
		{
			get { return _type; }
		}
	}
}
