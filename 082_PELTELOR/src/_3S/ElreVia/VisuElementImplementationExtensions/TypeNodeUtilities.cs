using System;
using System.Diagnostics.CodeAnalysis;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions
{
	/// <summary>
	/// Utility functions for a IVisualElem visual element member (<see cref="IVisualElemMember"/>, <see cref="ITypeNode"/>), concerning table complex elements
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal static class TypeNodeUtilities
	{
		#region Column visual element member utilities

		/// <summary>
		/// Queries a <i>Columns</i> visual elem member.
		/// </summary>
		/// <param name="visualElem">Visual element</param>
		/// <param name="bSuccess">False, if properties does not match</param>
		/// <returns>Columns node</returns>
		internal static ITypeNode GetColumnsNode(IVisualElem visualElem, out bool bSuccess)
		{
			// Reads the "Columns" member; the result is accepted only as a type node with exactly
			// two children.
			IVisualElemMember visualElemMember = visualElem.GetVisualElemMember("Columns");
			Object elementValue = visualElemMember.Value;

			// The as-cast yields null for a value that is not an ITypeNode.
			ITypeNode columnsNode = elementValue as ITypeNode;
			// Reject any other shape, so callers can rely on child 0 holding the columns and child
			// 1 the column count.
			if ((null != columnsNode) && (2 != columnsNode.ChildCount))
			{
				columnsNode = null;
			}

			// bSuccess is false exactly when null is returned.
			bSuccess = null != columnsNode;
			return columnsNode;
		}

		/// <summary>
		/// Queries the CRC ID of the column count child node of a <i>Columns</i> visual elem member.
		/// </summary>
		/// <param name="columnsNode">Columns visual elem member</param>
		/// <param name="visualElem">Some instance of IVisualElem</param>
		/// <returns>CRC ID</returns>
		internal static Int64 GetCountColumnsNodeCRCIdNumber(ITypeNode columnsNode, IVisualElem visualElem)
		{
			// Index 1 relies on the two-child shape that GetColumnsNode enforces.
			ITypeNode colCountNode = columnsNode.GetChild(1);
			return colCountNode.CRCIdNumber;
		}

		/// <summary>
		/// Returns the child node of property "Columns" which carries the information of the columns
		/// </summary>
		/// <param name="columnsNode">Columns visual elem member</param>
		/// <returns>Columns root node</returns>
		internal static ITypeNode GetColumnRootNode(ITypeNode columnsNode)
		{
			return columnsNode.GetChild(0);
		}

		#endregion Column visual element member utilities

		#region Drawing rows utilities

		/// <summary>
		/// Gets the first row index and it`s CRC ID in complex element.
		/// </summary>
		/// <param name="tableComplexElementDelegate">Delegate containing implementation for handling table complex elements</param>
		/// <param name="visualElem">Visual element</param>
		/// <param name="iFirstRowIndex">First drawn row index</param>
		/// <param name="lCrcID">CRC ID of property <i>FirstRowIndex</i> of the complex element (zero if unknown)</param>
		internal static void GetFirstRowIndex(
			ITableComplexElementDelegate tableComplexElementDelegate,
			IVisualElem visualElem,
			out int iFirstRowIndex,
			out Int64 lCrcID)
		{
			iFirstRowIndex = tableComplexElementDelegate.GetVisualElemMemberIntValue("FirstRowIndex", 0);
			// The CRC ID is built from the member name "m_iFirstRowIndex", not from the property
			// name read above.
			lCrcID = tableComplexElementDelegate.CalculateCRCId("m_iFirstRowIndex");
		}

		#endregion Drawing rows utilities

		#region Template utilities

		/// <summary>
		/// Checks, if templates are configured for a cell.
		/// </summary>
		/// <param name="visualElem">Visual element</param>
		/// <param name="iColIndex">Column index</param>
		/// <returns>True, if templates are configured; false otherwise</returns>
		internal static bool IsTemplateSelected(IVisualElem visualElem, int iColIndex)
		{
			IVisualElemMember visualElemMember = visualElem.GetVisualElemMember(
				String.Format("Columns.Column.[{0}].UseTemplate", iColIndex));

			// A missing or non-boolean value becomes null, and null == true is false, so it counts
			// as not selected.
			return (visualElemMember.Value as Boolean? == true);
		}

		/// <summary>
		/// Gets the assignments of a selected template for a column.
		/// </summary>
		/// <param name="iColIndex">Column index</param>
		internal static void CollectAssignments(
			ITypeNode columnRootNode,
			IVisualElem visualElem,
			int iColIndex,
			out IAssignment[] initializeAssignments,
			out IUpdateAssignment[] updateAssignments,
			IComplexElementCallInitializeParameters initParams,
			ITableComplexElementDelegate tableComplexElementDelegate)
		{
			// iColIndex must be a valid child index of the column root node.
			ITypeNode columnRootChildNode = columnRootNode.GetChild(iColIndex);
			ITypeNode templateNode = tableComplexElementDelegate.GetTemplateNode(columnRootChildNode);
			initParams.TypeNodeCollector.CollectAssignments(templateNode, initParams.TopLevelPosition, out initializeAssignments, out updateAssignments);
		}

		/// <summary>
		/// Adjusts the calculated CRC IDs of variables by splitting of the first part
		/// (the part of the variable path up to the visual element).
		/// </summary>
		internal static void AdjustCRCId(
			IAssignment[] assignments,
			int iSelColIndex,
			ITableComplexElementDelegate tableComplexElementDelegate)
		{
			// For column 2 the prefix is "Columns.Column.[2].Template." (28 chars), so
			// "Columns.Column.[2].Template.Text" is reduced to "Text". The trailing "]." keeps
			// column 1 from matching column 10.
			string strPrefix = String.Format("Columns.Column.[{0}].Template.", iSelColIndex);
			int iPrefixLength = strPrefix.Length;
			string strSubPath = null;

			// A null array is left alone, and assignments outside the prefix keep their Id.
			if (assignments != null)
			{
				for (int i = 0; i < assignments.Length; i++)
				{
					if (assignments[i].CompletePath.StartsWith(strPrefix))
					{
						strSubPath = assignments[i].CompletePath.Substring(iPrefixLength);
						assignments[i].Id = tableComplexElementDelegate.CalculateCRCId(strSubPath);
					}
				}
			}
		}

		#endregion Template utilities

		#region Text variable utilities

		/// <summary>
		/// Determines, if an assignment represents a variable for text identifier reference.
		/// </summary>
		/// <param name="assignment">Candidate assignment</param>
		/// <returns>True, if assignment represents a variable text identifier; false otherwise</returns>
		internal static bool IsTextVariable(IAssignment assignment)
		{
			// A plain suffix match, so any path ending in "pVarText" counts.
			return assignment.CompletePath.EndsWith("pVarText");
		}

		#endregion Text variable utilities
	}
}
