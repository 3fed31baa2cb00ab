using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// Childless row of the repository list: column 0 (RepositoryModel.COLIDX_LOCATION) shows the
	/// repository's root folder, column 1 (COLIDX_NAME) its name. The renderer reads the
	/// repository to show read-only ones in italics.
	/// </summary>
	internal class RepositoryNode : ITreeTableNode
	{
		public RepositoryNode(IManagedLibraryRepository repository)
		{
			if (repository == null)
				throw new ArgumentNullException("repository");
			_repository = repository;
		}

		public IManagedLibraryRepository Repository
		{
			get { return _repository; }
		}

		public bool HasChildren { get { return false; } }

		public int ChildCount { get { return 0; } }

		public ITreeTableNode Parent { get { return null; } }

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case RepositoryModel.COLIDX_LOCATION: return _repository.RootFolder != null ? _repository.RootFolder : string.Empty;
				case RepositoryModel.COLIDX_NAME: return _repository.Name;
				default: return string.Empty;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public bool IsEditable(int nColumnIndex) { return false; }

		public int GetIndex(ITreeTableNode node) { return -1; }

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		}

		private readonly IManagedLibraryRepository _repository;
	}
}
