using System;
using System.Collections;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskEditor
{
	/// <summary>
	/// A unit (task, program, function block, function) in the profiler's call tree, with its
	/// instances, the units it calls and its profiling settings and results.
	/// </summary>
	public class ProfilingInfoNode : IProfilingInfoNode
	{
		private string _stName;
		private Guid _objectGuid;
		private string[] _instances;
		private ArrayList _children = new ArrayList();

		public event EventHandler CoverageChanged;

		public ProfilingInfoNode(string stName, Guid objectGuid, string[] instances)
		{
			_stName = stName;
			_objectGuid = objectGuid;
			_instances = instances;
		}

		public string Name
		{
			get { return _stName; }
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		public string[] Instances
		{
			get { return _instances; }
		}

		public IList Children
		{
			get { return _children; }
		}

		public bool Mark { get; set; }

		public bool Active { get; set; }

		public bool Coverage { get; set; }

		/// <summary>The number of statements of the unit.</summary>
		public int Lines { get; set; }

		/// <summary>Set while the unit is in the call tree of the last compile.</summary>
		public bool Used { get; set; }

		/// <summary>The statement positions of the coverage words (WordDescriptor).</summary>
		public ArrayList StatementPositions { get; set; }

		public int StatementsNotReached { get; set; }

		public void AddChild(ProfilingInfoNode child)
		{
			_children.Add(child);
		}

		public void RaiseCoverageChanged()
		{
			if (CoverageChanged != null)
			{
				CoverageChanged(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// The root units of the profiler's call tree.
	/// </summary>
	public class ProfilingInfoNodeList : CollectionBase
	{
		public void Add(ProfilingInfoNode node)
		{
			List.Add(node);
		}

		public ProfilingInfoNode this[int nIndex]
		{
			get { return (ProfilingInfoNode)List[nIndex]; }
		}
	}
}
