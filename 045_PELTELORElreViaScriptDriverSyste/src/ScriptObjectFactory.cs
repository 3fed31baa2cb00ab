/*
 * Presents one object factory to scripts by reading its properties live: the factory's own guid
 * comes from its type attribute, and the produced type's guid from the attribute on ObjectType.
 * Name, description and namespace pass straight through.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverSystem
{
	internal class ScriptObjectFactory : IScriptObjectFactory
	{
		private readonly IObjectFactory _factory;

		public ScriptObjectFactory(IObjectFactory factory)
		{
			_factory = factory;
		}

		public Guid guid
		{
			get { return TypeGuidAttribute.FromObject(_factory).Guid; }
		}

		public Guid object_type
		{
			get { return TypeGuidAttribute.FromType(_factory.ObjectType).Guid; }
		}

		public Guid object_namespace
		{
			get { return _factory.Namespace; }
		}

		public string name
		{
			get { return _factory.Name; }
		}

		public string description
		{
			get { return _factory.Description; }
		}
	}
}
