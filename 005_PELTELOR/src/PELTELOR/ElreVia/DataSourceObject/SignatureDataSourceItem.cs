using System;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourceObject
{
	/// <summary>	Defines an item within a data source for a signature (a program, function block or variable list) of the flat view. </summary>
	[TypeGuid("{0D1B6F52-7A3E-4C8B-9E21-5F4A6C3B2D10}")]
	[StorageVersion("3.3.0.0")]
	public class SignatureDataSourceItem : DataSourceItemBase
	{
		[DefaultSerialization("Type")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		private string _stType;

		public SignatureDataSourceItem()
		{
		}

		public SignatureDataSourceItem(string stName, string stQualifiedName, Guid objectGuid, string stType)
			: base(stName, stQualifiedName, objectGuid)
		{
			_stType = stType;
		}

		public override IDataSourceItem Duplicate()
		{
			SignatureDataSourceItem dup = new SignatureDataSourceItem();
			DuplicateBase(dup);
			dup._stType = _stType;
			return dup;
		}

		public override string HtmlDocumentation
		{
			get { return string.Empty; }
		}

		public override string Type
		{
			get { return _stType; }
		}
	}
}
