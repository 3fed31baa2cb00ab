/*
 * Holds one immutable command entry: its localized name and description together with the
 * identifier used to build them.
 */
namespace PELTELOR.ElreVia.VisualElem
{
	internal class ExecuteCommandMappingItem
	{
		private string _stName;
		private string _stDescription;
		private string _stIdentifier;

		internal ExecuteCommandMappingItem(string stName, string stDesc, string stIdent)
		{
			_stName        = stName;
			_stDescription = stDesc;
			_stIdentifier  = stIdent;
		}

		public string CommandName
		{
			get { return _stName; }
		}

		public string CommandDescription
		{
			get { return _stDescription; }
		}
		/// <summary>
		/// This is the resource identifier ExecuteCommandMapping passes in; unlike CommandName it
		/// is not localized.
		/// </summary>
		public string Identifier
		{
			get { return _stIdentifier; }
		}
	}
}
