/*
 * Base class for the two trace element converters. ReplaceElements walks a visualization's
 * elements, descending into nested elements. For each element named "Trace" whose type name
 * matches the subclass's TypeNameToReplace, it asks ReplaceElement for a substitute. Each
 * substitute takes over the old element's identification, Id and owning object, and all old/new
 * pairs go into one undoable replacement action. GetPosition and IsShowCursor read the settings
 * that both subclasses carry over.
 */
using PELTELOR.ElreVia.VisualElem.Trace.Common;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using System.Collections.Generic;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.TraceObject;
using System.Drawing;
using System;
namespace PELTELOR.ElreVia.VisualElem.Trace.Converter
{
	public abstract class TraceElementConverter
	{
		/// <summary>
		/// Member name under which the old trace reference is kept on runtime trace elements; one
		/// subclass writes it and the other reads it.
		/// </summary>
		protected static readonly string TRACE_OBJECT_MEMBER = "Trace_up_to_3.5SP1";
        private static IObjectManagerUtilities3 s_ObjectManagerUtilities3;
		
		protected abstract string TypeNameToReplace { get; }
		
		protected abstract IVisualElem ReplaceElement(IMetaObject moVisu, IVisualElem visualElem);
		
		/// <summary>
		/// Created on first use and cached in a static field shared by every subclass.
		/// </summary>
		protected static IObjectManagerUtilities3 ObjectManagerUtilities
		{
			get
			{
				if (null == s_ObjectManagerUtilities3)
				{
					s_ObjectManagerUtilities3 = Utils.CreateInst<IObjectManagerUtilities3>(Utils.GUID_OBJECT_MANAGER_UTILITIES);
				}
				return s_ObjectManagerUtilities3;
			}
		}
		
		public IUndoableAction ReplaceElements(IMetaObject moVisu, IVisualElemList visualElemList)
		{
			IElementReplacementAction action = null;
			
			List<IVisualElem> lstOld = new List<IVisualElem>();
			List<IVisualElem> lstNew = new List<IVisualElem>();
			
			// search for trace objects to replace and create replacing objects
			foreach (IVisualElem visualElem in visualElemList)
			{
				CollectElements(moVisu, visualElem, lstOld, lstNew);
			}
			
			// create and initialize the undoable action if there are replaced trace objects
			if (0 < lstNew.Count)
			{
				action = Utils.CreateInst<IElementReplacementAction>(new Guid("{84889670-B24E-47E5-ABF6-76AF2AFEDA47}"));
				
				action.Initialize(moVisu, lstOld, lstNew);
			}
			
			return action;
		}

		protected Rectangle GetPosition(IVisualElem visualElem)
		{
			short sX = this.GetVisualElemMemberIntValue(visualElem, "m_StaticPosition.iX", 0);
			short sY = this.GetVisualElemMemberIntValue(visualElem, "m_StaticPosition.iY", 0);
			short sWidth = this.GetVisualElemMemberIntValue(visualElem, "m_StaticPosition.iWidth", 0);
			short sHeight = this.GetVisualElemMemberIntValue(visualElem, "m_StaticPosition.iHeight", 0);

			Rectangle rect = Rectangle.Empty;
			// All four values zero or missing gives Rectangle.Empty; otherwise the values are used
			// as they are, so X 10 and Y 20 with width and height 0 give a rectangle at 10,20 of
			// size 0.
			if ((0 != sX) || (0 != sY) || (0 != sWidth) || (0 != sHeight))
			{
				rect = new Rectangle(sX, sY, sWidth, sHeight);
			}
			return rect;
		}

		protected bool IsShowCursor(IVisualElem visualElem)
		{
			bool bShowCursor = false;
			IVisualElemMember member = visualElem.GetVisualElemMember("ShowCursor");
			if ((null != member) && (null != member.Value))
			{
				bShowCursor = Convert.ToBoolean(member.Value);
			}
			return bShowCursor;
		}
		
		private void CollectElements(IMetaObject moVisu, IVisualElem visualElem,
			List<IVisualElem> lstElemToDelete, List<IVisualElem> lstElemToInsert)
		{
			IVisualElem[] arAllElements;
			// A matched trace element is not searched for nested elements; a non-matching element
			// that has nested elements is searched recursively.
			if (IsTraceElement(visualElem))
			{
				// check element
				IVisualElem traceElemReplace = ReplaceElement(moVisu, visualElem);
				// A null substitute leaves the element in place and out of both lists.
				if (null != traceElemReplace)
				{
					// copy identification
					traceElemReplace.Identification = visualElem.Identification;
					if (traceElemReplace is IVisualElem6 && visualElem is IVisualElem6)
					{
						((IVisualElem6)traceElemReplace).Id = ((IVisualElem6)visualElem).Id;
					}
					traceElemReplace.OwningObjectGuid = moVisu.ObjectGuid;
					
					lstElemToDelete.Add(visualElem);
					lstElemToInsert.Add(traceElemReplace);
				}
			}
			else if (HasNestedElement(visualElem, out arAllElements))
			{
				for (int i = 0; i < arAllElements.Length; i++)
				{
					CollectElements(moVisu, arAllElements[i], lstElemToDelete, lstElemToInsert);
				}
			}
		}

		protected bool IsTraceElement(IVisualElem visualElem)
		{
			return "Trace".Equals(visualElem.ElementName) && TypeNameToReplace.Equals(visualElem.TypeName);
		}

		private bool HasNestedElement(IVisualElem visualElem, out IVisualElem[] nestedElements)
		{
			nestedElements = null;
			if (visualElem is IVisualElem5)
			{
				nestedElements = ((IVisualElem5)visualElem).NestedElements;
			}
			// True for an IVisualElem5 with a non-null array, even an empty one.
			return !(null == nestedElements);
		}

		private short GetVisualElemMemberIntValue(IVisualElem visualElem, string stMember, short sDefaultValue)
		{
			short sValue = sDefaultValue;

			IVisualElemMember member = visualElem.GetVisualElemMember(stMember);
			if ((null != member) && (null != member.Value))
			{
				// Convert.ToInt16 throws when the value lies outside the short range or cannot be
				// converted.
				sValue = Convert.ToInt16(member.Value);
			}
			return sValue;
		}
    }
}
