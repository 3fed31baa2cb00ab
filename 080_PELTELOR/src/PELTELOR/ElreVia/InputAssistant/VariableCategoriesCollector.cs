using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>
	/// Collects the items of a variables category: the walk of a signature collector over the
	/// precompile contexts, which offers what the selector accepts.
	/// </summary>
	internal abstract class VariableCategoriesCollectorBase
	{
		private readonly SignatureCollector _collector;

		protected VariableCategoriesCollectorBase(SignatureCollector collector)
		{
			_collector = collector;
		}

		public void Walk()
		{
			_collector.Walk();
		}

		public IInputAssistantItem[] GetResult()
		{
			return _collector.GetResult();
		}
	}

	/// <summary>The variables below their POUs and lists (structured view).</summary>
	internal class StructuredVariableCategoriesCollector : VariableCategoriesCollectorBase
	{
		public StructuredVariableCategoriesCollector(ISelector selector, InputAssistantScope iaScope)
			: base(new StructuredSignatureCollector(selector, iaScope, true))
		{
		}
	}

	/// <summary>The variables in one list, sorted by name.</summary>
	internal class FlatVariableCategoriesCollector : VariableCategoriesCollectorBase
	{
		public FlatVariableCategoriesCollector(ISelector selector, InputAssistantScope iaScope)
			: base(new FlatSignatureCollector(selector, iaScope, true))
		{
		}
	}

	/// <summary>
	/// Formats the arguments of a function block's FB_INIT method for its declaration: each input
	/// after the two implicit ones (bInitRetains, bInCopyCode), as "(a := , b := )".
	/// </summary>
	internal static class FBInitArgumentsFormatter
	{
		public static string FormatString(Core.LanguageModel.ISignature signInit)
		{
			Core.LanguageModel.IVariable[] inputs = signInit.Inputs;
			System.Text.StringBuilder sb = new System.Text.StringBuilder("(");
			for (int i = 2; i < inputs.Length; i++)
			{
				if (i > 2)
					sb.Append(", ");
				sb.Append(inputs[i].OrgName).Append(" := ");
			}
			return sb.Append(")").ToString();
		}
	}

	/// <summary>
	/// A node of the structured view that the assistant makes itself for a signature shown at the top
	/// level ('show-toplevel'): it only gives a name and a place below its parent.
	/// </summary>
	internal class SVNode : Core.Objects.ISVNode
	{
		private readonly string _stName;
		private readonly System.Guid _objectGuid;
		private readonly SVNode _parent;

		public SVNode(string stName, System.Guid objectGuid, SVNode parent)
		{
			_stName = stName;
			_objectGuid = objectGuid;
			_parent = parent;
		}

		public int ProjectHandle { get { return -1; } }
		public Core.Objects.IStructuredView StructuredView { get { return null; } }
		public System.Guid ObjectGuid { get { return _objectGuid; } }
		public Core.Objects.ISVNode Parent { get { return _parent; } }
		public string Name { get { return _stName; } }
		public System.Type ObjectType { get { return null; } }
		public bool IsFolder { get { return false; } }
		public int Index { get { return 0; } }
		public bool OrderedSubObjects { get { return false; } }
		public Core.Objects.ISVNode[] Children { get { return new Core.Objects.ISVNode[0]; } }
		public Core.Objects.IMetaObjectStub GetMetaObjectStub() { return null; }
		public Core.Objects.IMetaObject GetObjectToRead() { return null; }
		public Core.Objects.IMetaObject GetObjectToModify() { return null; }
		public string GetFullName() { return _parent != null ? _parent.GetFullName() + "." + _stName : _stName; }
		public bool CanPasteFromStream(System.IO.Stream stream) { return false; }

		public void AddObject(System.Guid objectGuid, Core.Objects.IObject obj, string stName, int nIndex) { throw new System.NotSupportedException(); }
		public void ExportObject(out byte[] metaObjectData, out byte[] objectData) { throw new System.NotSupportedException(); }
		public void Remove() { throw new System.NotSupportedException(); }
		public void Rename(string stNewName) { throw new System.NotSupportedException(); }
		public void MoveObject(Core.Objects.ISVNode newParentNode, int nNewIndex) { throw new System.NotSupportedException(); }
		public void CopyToStream(System.IO.Stream stream) { throw new System.NotSupportedException(); }
		public void PasteFromStream(System.IO.Stream stream) { throw new System.NotSupportedException(); }
	}
}
