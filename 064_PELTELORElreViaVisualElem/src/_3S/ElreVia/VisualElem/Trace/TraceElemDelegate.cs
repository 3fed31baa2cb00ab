/*
 * Delegate for the trace visual element. On creation it writes the static position members to give
 * a default size of 500 wide by 300 high. Every other hook leaves its inputs unchanged or reports
 * nothing: no after-serialize pass, no additional data, no internal input events and no active
 * subelements.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElem.Trace.TableModel;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisuGenerated;

namespace PELTELOR.ElreVia.VisualElem.Trace
{
	#region TraceVisualElemDelegate definition

	[TypeGuid("{CDDEB3E8-A32F-4999-8EED-29B0187EA19D}")]
	public sealed class TraceElemDelegate : IVisualElemDelegate
	{
		public void AfterCreate(IVisualElemMemberProvider visualElemMemberProvider)
		{
			// Height and width are written separately because each path names one nested field of
			// m_StaticPosition.
			SetDefaultValue(visualElemMemberProvider, "m_StaticPosition.iHeight", 300);
			SetDefaultValue(visualElemMemberProvider, "m_StaticPosition.iWidth", 500);
		}

		public void AfterDeserialize(ITypeNodeTree typeNodeTree, IVisualElemMemberProvider visualElemMemberProvider)
		{
		}

		/// <summary>
		/// Returns the subelement table unchanged.
		/// </summary>
		public Hashtable AfterCreatePropertyTree(Hashtable subelements, Guid guidOwningObject, Hashtable htObject2PropertyViewNode, IVisualElem caller)
		{
			return subelements;
		}
		
		public void BeforeGetSubElements(System.Collections.Hashtable subelements, IVisualElem callingElem)
		{
		}

		public bool NeedsAfterSerialize()
		{
			return false;
		}

		public void AfterSerialize(ITypeNodeTree typeNodeTree, IVisualElemMemberProvider visualElemMemberProvider)
		{
		}
		
		public object GetAdditionalData(object whichData, IVisualElemMemberProvider visualElemMemberProvider)
		{	
			return null;
		}
		
		public IInputEvent[] GetInternalInputEvents(System.Collections.Hashtable subelements, IVisualElem callingElem)
		{	
			return null;
		}
				
		public bool IsSubelementActive(IVisualElem element, IVisualElem subElement)
		{
			return false;
		}
		#region helper functions

		/// <summary>
		/// Looks up the member by its dotted path, passing initValue along, and then assigns
		/// initValue explicitly when a member comes back. A null member is skipped without error.
		/// </summary>
		private void SetDefaultValue(IVisualElemMemberProvider visualElemMemberProvider, string stPath, object initValue)
		{
			IVisualElemMember member = visualElemMemberProvider.GetVisualElemMember(stPath, true, initValue);
			if(member != null)
				member.Value = initValue;
		}
		#endregion
	}
	#endregion TraceVisualElemDelegate definition
}
