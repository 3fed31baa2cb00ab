/*
 * Base for change records that fix at construction the node a change concerns; the node may not be
 * null, and each subclass supplies the kind of action.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal abstract class AbstractPSChange : IPSChange
	{
		private IPSNode _affectedNode;

		internal AbstractPSChange(IPSNode affectedNode)
		{
			if (affectedNode == null)
				throw new ArgumentNullException("affectedNode");

			_affectedNode = affectedNode;
		}
		public IPSNode AffectedNode
		{
			get { return _affectedNode; }
		}

		public abstract PSChangeAction Action { get; }
	}
}
