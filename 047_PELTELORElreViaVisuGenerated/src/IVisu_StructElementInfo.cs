/*
 * Element info where the requested info code is read-only. Write access, the recursive flag and
 * two long parameters each have a setter and a getter. Get_irequestedinfo returns a short, the
 * same type as the element-info values on the global context.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;

	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)3300)]
	public interface IVisu_StructElementInfo
	{
		short Get_irequestedinfo();

		void Set_bwriteaccess(bool bwriteaccess);
		bool Get_bwriteaccess();

		void Set_brecursive(bool brecursive);
		bool Get_brecursive();

		void Set_dwparam1(long dwparam1);
		long Get_dwparam1();

		void Set_dwparam2(long dwparam2);
		long Get_dwparam2();
	}
	
}
