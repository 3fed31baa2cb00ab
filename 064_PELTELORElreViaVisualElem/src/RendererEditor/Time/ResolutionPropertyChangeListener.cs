/*
 * Rescales every stored time entry when the resolution property changes. An Int32 value of 1
 * selects microseconds and multiplies each entry by 1000. Any other value, including null, divides
 * each entry by 1000 instead. The method always returns false, and Replace does nothing.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Time
{
	[TypeGuid("{F5216668-7FA1-4559-AA44-8E449E2CAD3B}")]
	internal sealed class ResolutionPropertyChangeListener : IComplexPropertyChangeListener
	{
		#region IComplexPropertyChangeListener Members

		public bool PropertyChanged(IVisualElemMemberProvider visualElemMemberProvider, Guid guidOwningObject, IPropertyViewNode propertyViewNode, ITypeNode typeNode, long lTypeNodeId, ITypeNodeTree typeNodeTree, ref object currentValue)
		{
			bool bMicroseconds = false;
			if (currentValue != null && 
				currentValue is Int32)
			{
				bMicroseconds = 1 == (Int32) currentValue;
			}

			int nIndex = 0;
			IVisualElemMember member = null;
			// Walks indices 0, 1, 2 and onward until the member provider returns null for an
			// index. Entries whose value is not a long are skipped, but they do not stop the walk.
			do
			{
				member = visualElemMemberProvider.GetVisualElemMember(String.Format("m_Times.m_Times.m_paTimes.[{0}].m_liTime", nIndex), false, null);
				if (member != null && member.Value != null && member.Value is long)
				{
					long lTime = (long) member.Value;
					// Integer division truncates, so 1,500 µs becomes 1 ms, and switching back
					// then gives 1,000 µs rather than 1,500.
					if (bMicroseconds)
					{
						// convert time value from milliseconds to microseconds
						lTime *= 1000;
					}
					else
					{
						// convert time value from microseconds to milliseconds
						lTime /= 1000;
					}

					member.Value = lTime;
				}

				nIndex++;
			} while (member != null);

			return false;
		}

		public void Replace(int nPositionOffset, int nLength, string stReplacement, IVisualElemMemberProvider visualElemMemberProvider, System.Guid guidOwningObject, ITypeNode typeNode, long lTypeNodeId, ITypeNodeTree typeNodeTree)
		{
		}

		#endregion
	}
}
