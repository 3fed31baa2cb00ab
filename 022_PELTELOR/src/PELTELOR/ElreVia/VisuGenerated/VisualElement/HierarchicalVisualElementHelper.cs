/*
 * Turns a list of visual elements into a tree of HierarchicalVisualElement wrappers, pairing each
 * node with an IEC element object from the element factory, or with a placeholder built from the
 * element's rectangle when the factory returns null. Every IEC object created is registered in the
 * visualization data against the owning visualisation. Once the tree exists, SetNestedElements
 * pushes each node's children, their ids and their count into the parent's IEC object.
 * RetrieveFlatVisualElementArray flattens the tree into copies, with children placed before their
 * parent. Callers build the array first and then pass it to the other two methods.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using PELTELOR.ElreVia.VisualElemRepository;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement
{
	/// <summary>
	/// Helper class to create <see cref="HierarchicalVisualElement"/> instances from <i>IVisualElem</i> objects.
	/// </summary>
	internal sealed class HierarchicalVisualElementHelper
	{
		#region Constructor

		internal HierarchicalVisualElementHelper(VisualisationIec visualisationIec, VisualisationFactoryCreateArguments createArguments, VisualizationData visualizationData)
		{
			this._visualisationIec = visualisationIec;
			this._createArguments = createArguments;
			this._visualizationData = visualizationData;
			// The repository is fetched once here and is consulted only when the factory yields no
			// element for a type name.
			this._visualElementRepository = ComponentManagerAccess.VisualElementRepository;
		}

		#endregion

		#region Interface

		internal HierarchicalVisualElement[] CreateHierarchicalVisualElementArray(IVisualElemList visualElemList)
		{
			int iCount = visualElemList.Count;
			HierarchicalVisualElement[] hVisualElements = new HierarchicalVisualElement[iCount];
			IVisualElem visualElem = null;
			// The running position counter used for elements that carry no Id.
			int iTopLevelID = 0;
			for (int i = 0; i < iCount; ++i)
			{
				visualElem = visualElemList.GetVisualElem(i);
				if (visualElem is IVisualElem6)
				{
					// An element with an Id resets the counter, and elements without one continue
					// from it. For example, if element 0 has Id 5 and element 1 has no Id, element
					// 1 gets position 6.
					iTopLevelID = ((IVisualElem6)visualElem).Id;
				}
				hVisualElements[i] = CreateHierarchicalVisualElementInstance(visualElem, iTopLevelID);
				iTopLevelID++;
			}
			return hVisualElements;
		}

		/// <summary>
		/// Creates a <i>VisualElementIEC</i> instance for the specified <b>IVisualElem</b>.
		/// </summary>
		private HierarchicalVisualElement CreateHierarchicalVisualElementInstance(IVisualElem visualElem, int iTopLevelPositionOrID)
		{
			HierarchicalVisualElement hVisualElem = new HierarchicalVisualElement(visualElem);

			IVisualElem6 visualElem6 = null;
			IVisualElementIEC visualElementIec = null;
			// A null result means the type name is not supported by the factory, which triggers
			// the placeholder path below.
			visualElementIec = _createArguments.ElementObjectFactory.CreateElement(visualElem.TypeName, _createArguments.GlobalContext);

			if( null == visualElementIec )
			{
				IVisualElementIdentification elemIdent = _visualElementRepository.FindInstalledElement(visualElem.TypeName);

				// A warning is issued only when the installed element's identification carries the
				// omit-conversion attribute; otherwise the placeholder is used without any
				// message.
				if (elemIdent is IVisualElementIdentification5)
				{
					IVisualElementIdentification5 nameCreateInfo = (IVisualElementIdentification5)elemIdent;
					if (nameCreateInfo.HasAttribute("ieccodeconversion_omit_conversion"))
					{
						IVisualSourcePosition2 pos2 = ComponentManagerAccess.VisualSourcePosition2;
						// The shared source position is configured for this element so that the
						// Position read below ties the warning to it.
						pos2.SetElementNumber((short)iTopLevelPositionOrID);
						pos2.SetCompilePosition(true);
						pos2.SetConfiguredInput(false);
						IVisualSourcePosition pos = pos2;
						long lPosition = pos.Position;
						_createArguments.VisuMessageManager.AddWarning(
							 string.Format(StringsVisuGenerated.ElementNotSupported_Warning, visualElem.ElementName), lPosition);
					}
				}

				// We have a visualization element, which we don't support for offline simulation.
				// Use a DummyVisualElementIec here and the additional check in the e.g. 
				// GeneratorVisualElementVisitor to issue a warning instead of an ElementFactoryException.
				Rectangle rect = Rectangle.Empty;
				// GetRect fills rect through ref, giving the placeholder the original element's
				// bounds.
				visualElem.GetRect(ref rect, true, true);
				visualElementIec = new DummyVisualElementIec(rect, _createArguments.VisuAssemblyObjectFactory, _createArguments.GlobalContext);
			}

			hVisualElem.VisualElementIEC = visualElementIec;
			hVisualElem.TopLevelPosition = iTopLevelPositionOrID;

			// Placeholders are mapped too, so every node in the tree has an entry in the
			// visualization data.
			_visualizationData.AddMapping(visualElementIec, _visualisationIec);

			if (visualElem is IVisualElem6)
			{
				visualElem6 = (IVisualElem6)visualElem;
				IVisualElem5 visualElem5 = visualElem6;

				if (visualElem5.NestedElements != null && visualElem5.NestedElements.Length > 0)
				{
					int iCount = visualElem5.NestedElements.Length;
					HierarchicalVisualElement[] hChildElements = new HierarchicalVisualElement[iCount];
					// Unlike the top-level loop, this counter is never incremented. A child
					// without an Id inherits the parent's position or the last preceding sibling's
					// Id: with parent 10, child 0 at Id 12 and child 1 without an Id, child 1 gets
					// 12.
					int iTopLevelID = iTopLevelPositionOrID;
					for (int i = 0; i < iCount; ++i)
					{
						if (visualElem5.NestedElements[i] is IVisualElem6)
						{
							iTopLevelID = ((IVisualElem6)visualElem5.NestedElements[i]).Id;
						}
						// Recursion depth follows the nesting depth of the source elements.
						hChildElements[i] = CreateHierarchicalVisualElementInstance(visualElem5.NestedElements[i], iTopLevelID);
					}
					hVisualElem.NestedElements = hChildElements;
				}
			}
			return hVisualElem;
		}

		/// <summary>
		/// Sets the <see cref="IVisualElementGeneric.NestedElements"/> array for the specified <i>HierarchicalVisualElement</i>.
		/// </summary>
		private void SetNestedElements(HierarchicalVisualElement hierarchicalVisualElement)
		{
			// Nodes without nested elements leave their IEC object untouched.
			if (hierarchicalVisualElement.NestedElements != null && hierarchicalVisualElement.NestedElements.Length > 0)
			{
				int iCount = hierarchicalVisualElement.NestedElements.Length;
				IVisualElementIEC[] children = new IVisualElementIEC[iCount];
				// A child that is not an IVisualElem6 keeps the default id 0 in this array.
				short[] nestedElementIds = new short[iCount];
				IVisualElem6 visElem6 = null;
				for (int i = 0; i < iCount; ++i)
				{
					children[i] = hierarchicalVisualElement.NestedElements[i].VisualElementIEC;
					if (hierarchicalVisualElement.NestedElements[i].VisualElem is IVisualElem6)
					{
						visElem6 = (IVisualElem6)hierarchicalVisualElement.NestedElements[i].VisualElem;
						nestedElementIds[i] = (short)visElem6.Id;
					}
					// Deeper levels are assigned during this loop, so the whole subtree is
					// processed before the call returns.
					SetNestedElements(hierarchicalVisualElement.NestedElements[i]);
				}
				// If the parent's IEC object lacks generic access, nothing is set on it, but its
				// children have still been processed above.
				if(hierarchicalVisualElement.VisualElementIEC is IVisualElementIECGenericAccess)
				{
					IVisualElementIECGenericAccess visualElementIECGenericAccess =
						(IVisualElementIECGenericAccess)hierarchicalVisualElement.VisualElementIEC;

					Hashtable hash = new Hashtable();
					// The child objects, their ids and the count as a short go into one
					// SetValuesGeneric call, under fixed keys.
					hash.Add(9223372036854775794L, children);
					hash.Add(9223372036854775796L, nestedElementIds);
					hash.Add(9223372036854775795L, (short)iCount);

					visualElementIECGenericAccess.SetValuesGeneric(hash);
				}
			}
		}

		/// <summary>
		/// Sets the <see cref="IVisualElementGeneric.NestedElements"/> array for the specified <i>HierarchicalVisualElement</i>.
		/// </summary>
		internal void SetNestedElements(HierarchicalVisualElement[] hierarchicalVisualElements)
		{
			if (hierarchicalVisualElements != null && hierarchicalVisualElements.Length > 0)
			{
				for (int i = 0; i < hierarchicalVisualElements.Length; ++i)
				{
					SetNestedElements(hierarchicalVisualElements[i]);
				}
			}
		}

		/// <summary>
		/// Post-order traversal: for a parent P with children A and B, the list receives A, B, P.
		/// The list holds the result of CreateCopy, not the tree node itself.
		/// </summary>
		private void CollectVisualElementInstances(List<VisualElement> visualElements, HierarchicalVisualElement hierarchicalVisualElement)
		{
			int iCount;
			if (hierarchicalVisualElement.NestedElements != null && hierarchicalVisualElement.NestedElements.Length > 0)
			{
				iCount = hierarchicalVisualElement.NestedElements.Length;
				for (int i = 0; i < iCount; ++i)
				{
					CollectVisualElementInstances(visualElements, hierarchicalVisualElement.NestedElements[i]);
				}
			}

			VisualElement elem = hierarchicalVisualElement.CreateCopy();
			visualElements.Add(elem);
		}

		/// <summary>
		/// Null or empty input yields an empty array, never null.
		/// </summary>
		internal VisualElement[] RetrieveFlatVisualElementArray(HierarchicalVisualElement[] hierarchicalVisualElements)
		{
			VisualElement[] visualElementsRet = null;
			List<VisualElement> visualElements = new List<VisualElement>();
			if (hierarchicalVisualElements != null && hierarchicalVisualElements.Length > 0)
			{
				for (int i = 0; i < hierarchicalVisualElements.Length; ++i)
				{
					CollectVisualElementInstances(visualElements, hierarchicalVisualElements[i]);
				}

				visualElementsRet = visualElements.ToArray();
			}
			if (visualElementsRet == null)
			{
				visualElementsRet = new VisualElement[0];
			}
			return visualElementsRet;
		}
		#endregion

		private VisualisationIec _visualisationIec;
		private VisualisationFactoryCreateArguments _createArguments;
		private IVisualElementRepository _visualElementRepository;
		private VisualizationData _visualizationData;
	}
}
