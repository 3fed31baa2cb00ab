/*
 * One cloneable component assignment, made of a left value, a right value, a type class and a
 * mandatory flag. It also gives searchable text blocks for a table position.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IStructureComponentAssignment : ICloneable
	{
		string LValue { get; set; }
		string RValue { get; set; }
		PELTELOR.ElreVia.Core.LanguageModel.TypeClass Type { get; set; }
		bool Mandatory { get; set; }
		SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition);
	}
}
