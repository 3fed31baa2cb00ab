// The type information of the IEC code converter's contracts (074) with the name, attributes and library of the
// type, as the element converter (TypeNodeTypeInformation) gives it; no part defines it.
namespace PELTELOR.ElreVia.IECCodeConverter
{
	public interface ITypeInformation2 : ITypeInformation
	{
		string Name { get; }

		bool HasAttribute(string stAttribute);

		string LibraryPath { get; }
	}
}
