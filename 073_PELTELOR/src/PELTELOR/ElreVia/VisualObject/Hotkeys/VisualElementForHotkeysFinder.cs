/*
 * Looks up a visual element by id in the meta object's visual object by scanning its flattened
 * element list.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.Hotkeys
{
	internal class VisualElementForHotkeysFinder
	{
		private IVisualObject _vo;

		public VisualElementForHotkeysFinder(IMetaObject mo)
		{ 
			if (mo == null) throw new ArgumentNullException("mo");
			_vo = mo.Object as IVisualObject;

		}

		public IVisualElem GetOptionalVisualElement(int iElementId)
		{
			// Negative ids, a non-visual object and unmatched ids all yield null; only
			// IVisualElem6 elements can match.
			if (iElementId < 0)
			{
				return null;
			}
			if (_vo == null)
			{
				return null;
			}
			var flatElems = new FlatVisualElementList(_vo.VisualElemList);

			foreach (IVisualElem elem in flatElems.FlatElements)
			{
				if (elem is IVisualElem6 && ((IVisualElem6)elem).Id == iElementId)
				{
					return (IVisualElem6)elem;
				}
			}
			return null;

		}

	}
}
