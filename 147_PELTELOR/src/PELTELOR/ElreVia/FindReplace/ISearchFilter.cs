using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.FindReplace
{
	/// <summary>
	/// The scope of a search: selects the objects that go into the search set
	/// (AbstractSearchFilter and its kinds). It is stored in the options.
	/// </summary>
	public interface ISearchFilter : IGenericObject
	{
		/// <summary>The name under which the filter is kept.</summary>
		string PersistentName { get; set; }

		/// <summary>The name shown in the scope list.</summary>
		string DisplayName { get; }

		/// <summary>Puts the object into the search set where the filter takes it.</summary>
		void Fill(IMetaObjectStub mos, SearchSet searchSet);

		/// <summary>Puts the (loaded) object into the search set where the filter takes it.</summary>
		void Fill(IMetaObject metaObject, SearchSet searchSet);

		/// <summary>Puts every object that the filter takes into the search set.</summary>
		void Fill(SearchSet searchSet);

		/// <summary>Takes the object out of the search set.</summary>
		void Unfill(int nProjectHandle, Guid objectGuid, SearchSet searchSet);
	}
}
