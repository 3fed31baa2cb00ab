using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem
{
	#region	class	TypeNodeTreeGenerator
	/// <summary>
	/// This class generates the root node of a type tree
	/// </summary>
	[TypeGuid("{6CD846E5-C780-4553-8A9C-760BA8A2787E}")]
	public class TypeNodeTreeGenerator : ITypeNodeTreeGenerator 
	{
		#region ITypeNodeTreeGenerator Members

		/// <summary>
		/// Builds a new tree from the signature on each call. A null signature throws
		/// ArgumentNullException.
		/// </summary>
		public ITypeNodeTree Generate(ISignature sign)
		{
			if (sign == null)
				throw new ArgumentNullException("sign");

			return new TypeNodeTree(sign);
		}

		#endregion
	}
	#endregion	class	TypeNodeTreeGenerator
}
