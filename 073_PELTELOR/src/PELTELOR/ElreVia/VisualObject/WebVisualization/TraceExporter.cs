/*
 * Exports one trace object's configuration for the web visualization and registers the runtime
 * variables that read its buffers. The constructor resolves the trace object and its name from the
 * project; the record is fetched lazily and cached. DetermineVarList gives an RPNGenerator the
 * manager's timestamp array, one cast buffer per typed variable, and the counter and
 * trigger-timestamp paths, which depend on CompilerVersions.GE_V341. Export writes an ITraceObject
 * element with the record, plot layout, graphs and variable list. The record part is left out when
 * either the record or the plot config is missing.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using PELTELOR.ElreVia._PlotLib;
using PELTELOR.ElreVia.TraceObject;
using ITraceMgrPacket = PELTELOR.ElreVia.Core.Online.ITraceMgrPacket;
using ITraceMgrVariable = PELTELOR.ElreVia.Core.Online.ITraceMgrVariable;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization
{
	internal sealed class TraceExporter
	{
		private INameGuidObject _nameGuidObject;
		/// <summary>
		/// Null when the object doesn't exist or isn't a trace. The record is then null as well,
		/// and Export writes only Guid and Name.
		/// </summary>
		private ITraceObject5 _trace;
		private ITraceRecord _tr;
		/// <summary>
		/// Trace name. Written as the Name element and used as the first part of the trace manager
		/// instance path.
		/// </summary>
		private string _stTrace;

		internal TraceExporter(INameGuidObject nameGuidObject, int iProjectHandle)
		{
			this._nameGuidObject = nameGuidObject;
			if (SystemInstances.ObjectMgr.ExistsObject(iProjectHandle, nameGuidObject.Guid))
			{
				IMetaObject metaObjectToRead = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, nameGuidObject.Guid);
				if (metaObjectToRead.Object is ITraceObject)
				{
					// The check is for ITraceObject but the cast is to ITraceObject5, so any trace
					// object reaching here must implement ITraceObject5.
					this._trace = (ITraceObject5)metaObjectToRead.Object;
					this._stTrace = this._trace.MetaObject.Name;
				}
			}
		}

		private ITraceRecord GetTraceRecord()
		{
			// Caches the record after the first successful fetch. While the trace isn't
			// ITraceObject6, or Record returns null, every call returns null and queries again.
			if (this._tr == null && this._trace is ITraceObject6)
			{
				this._tr = ((ITraceObject6)this._trace).Record;
			}
			return this._tr;
		}

		private Hashtable GetPlotLibConfig()
		{
			ITraceRecord traceRecord = this.GetTraceRecord();
			ITraceRecord4 traceRecord2 = traceRecord as ITraceRecord4;
			// The ITraceRecord4 legacy config takes precedence over the record's own htPlotLib.
			// Without a record the result is null, and Export then skips the record part.
			if (traceRecord2 != null)
			{
				return traceRecord2.GetLegacyPlotLibConfig();
			}
			if (traceRecord != null)
			{
				return traceRecord.htPlotLib;
			}
			return null;
		}

		private string GetVariableType(Guid gdOnlineApplication, string stVariable)
		{
			IVarRef varRef = null;
			// Any exception while resolving the reference is swallowed. It is treated like an
			// unresolved variable, which yields null, and DetermineVarList then skips the
			// variable.
			try
			{
				varRef = SystemInstances.LanguageModelMgr.GetVarReference(gdOnlineApplication, stVariable);
			}
			catch
			{
			}
			if (varRef == null || varRef.WatchExpression == null || varRef.WatchExpression.Type == null)
			{
				return null;
			}
			return varRef.WatchExpression.Type.ToString();
		}

		internal void DetermineVarList(RPNGenerator rpnGenerator, Guid gdOnlineApplication)
		{
			ITraceRecord traceRecord = this.GetTraceRecord();
			if (traceRecord != null)
			{
				// For a trace named Trace1 with record Rec, this gives
				// "Trace1_Rec_Visu.TraceManager", the prefix of every path collected below.
				string managerInstance = string.Format("{0}_{1}_Visu.TraceManager", this._stTrace, traceRecord.stRecordName);
				int count = traceRecord.VariableList.Count;
				// The record must also implement ITraceMgrPacket, or this cast throws. The
				// unsigned count is narrowed to int for formatting.
				int bufferEntries = (int)((ITraceMgrPacket)traceRecord).uiBufferEntries;
				// The timestamp array is collected first, before any variable buffer. Each path is
				// passed as both arguments of CollectVariable.
				string variable = string.Format("{0}.m_arrTraceBufferTimeStamps", managerInstance);
				rpnGenerator.CollectVariable(variable, variable);
				for (int i = 0; i < count; i++)
				{
					ITraceMgrVariable traceMgrVariable = traceRecord.VariableList[i];
					string stVariable = traceMgrVariable.stVariableName;
					string variableType = this.GetVariableType(gdOnlineApplication, stVariable);
					// Variables with no resolvable type are skipped, but i still advances, so
					// pointer names keep their list positions. If variable 1 fails to resolve,
					// only m_pArrTraceVar_0 and m_pArrTraceVar_2 are collected.
					if (variableType != null)
					{
						// The placeholders are used out of order: {3} is the buffer size and {2}
						// the type. With i = 2, type INT and 100 entries this gives
						// "__CAST(Trace1_Rec_Visu.TraceManager.m_pArrTraceVar_2, POINTER TO
						// ARRAY[0..100] OF INT)^".
						variable = string.Format("__CAST({0}.m_pArrTraceVar_{1}, POINTER TO ARRAY[0..{3}] OF {2})^", new object[]
						{
							managerInstance,
							i,
							variableType,
							bufferEntries
						});
						rpnGenerator.CollectVariable(variable, variable);
					}
				}
				// When CompilerVersions.GE_V341 is true, the counter and trigger timestamp are
				// read from members of the manager. Otherwise they come from the first trace
				// variable's instTrace. Both are collected after all buffers.
				if (CompilerVersions.GE_V341)
				{
					variable = string.Format("{0}.m_nCounter", managerInstance);
				}
				else
				{
					variable = string.Format("{0}.m_arrTraceVars[0].instTrace.COUNTER", managerInstance);
				}
				rpnGenerator.CollectVariable(variable, variable);
				if (CompilerVersions.GE_V341)
				{
					variable = string.Format("{0}.m_udiTriggerTimeStamp", managerInstance);
				}
				else
				{
					variable = string.Format("{0}.m_arrTraceVars[0].instTrace.TRIGGERTIMESTAMP", managerInstance);
				}
				rpnGenerator.CollectVariable(variable, variable);
			}
		}

		internal void Export(XmlTextWriter xmlwriter, Guid gdOnlineApplication)
		{
			// Guid and Name are written even when the trace could not be resolved, so the element
			// always exists for each exported object.
			xmlwriter.WriteStartElement("ITraceObject");
			xmlwriter.WriteElementString("Guid", this._nameGuidObject.Guid.ToString());
			xmlwriter.WriteElementString("Name", this._stTrace);
			ITraceRecord traceRecord = this.GetTraceRecord();
			Hashtable plotLibConfig = this.GetPlotLibConfig();
			// The record, plot layout and variable list are written only when both the record and
			// its plot config exist; otherwise ITraceObject closes with just Guid and Name.
			if (traceRecord != null && plotLibConfig != null)
			{
				xmlwriter.WriteStartElement("ITraceRecord");
				xmlwriter.WriteElementString("stRecordName", traceRecord.stRecordName);
				xmlwriter.WriteElementString("uiBufferEntries", XmlConvert.ToString(((ITraceMgrPacket)traceRecord).uiBufferEntries));
				PlotLib plotLib = new PlotLib(plotLibConfig, 0);
				xmlwriter.WriteStartElement("PlotLib");
				xmlwriter.WriteElementString("BindAllXAxis", XmlConvert.ToString(plotLib.BindAllXAxis));
				// Colours are written as signed ARGB integers; opaque white, for example, becomes
				// -1.
				xmlwriter.WriteElementString("BackColor", XmlConvert.ToString(plotLib.BackColor.ToArgb()));
				xmlwriter.WriteElementString("BackColorOnSelection", XmlConvert.ToString(plotLib.BackColorOnSelection.ToArgb()));
				xmlwriter.WriteElementString("VisibleEx", XmlConvert.ToString(plotLib.VisibleEx));
				xmlwriter.WriteElementString("AppearanceName", plotLib.AppearanceName);
				AxisSystemInterface[] axis = plotLib.GetAxis();
				xmlwriter.WriteStartElement("AxisSystemInterface");
				xmlwriter.WriteStartElement("AxisSystemConfigClass");
				int axisCount = axis.Length;
				int subXCount = 0;
				int subYCount = 0;
				AxisSystemConfigClass axisSystemConfigClass = null;
				// subYCount ends as the psubY count of the last axis. subXCount ends as the psubX count of
				// the last axis whose psubX is set, or 0 if no axis has one.
				for (int i = 0; i < axisCount; i++)
				{
					axisSystemConfigClass = axis[i].GetProperties();
					if (axisSystemConfigClass.psubX != null)
					{
						subXCount = axisSystemConfigClass.psubX.Length;
					}
					subYCount = axisSystemConfigClass.psubY.Length;
				}
				// Subdivisions and all the remaining axis settings come from axis 0 alone, fetched
				// again through GetAxis and GetProperties at each use. The counts from the loop
				// above set how many entries are written.
				SubDivisionConfigClass[] subDivisions = plotLib.GetAxis()[0].GetProperties().psubX;
				xmlwriter.WriteStartElement("psubX");
				for (int j = 0; j < subXCount; j++)
				{
					this.ExportSubDivisionConfig(xmlwriter, subDivisions[j], j);
				}
				xmlwriter.WriteEndElement();
				subDivisions = plotLib.GetAxis()[0].GetProperties().psubY;
				xmlwriter.WriteStartElement("psubY");
				for (int k = 0; k < subYCount; k++)
				{
					this.ExportSubDivisionConfig(xmlwriter, subDivisions[k], k);
				}
				xmlwriter.WriteEndElement();
				axisSystemConfigClass = plotLib.GetAxis()[0].GetProperties();
				xmlwriter.WriteStartElement("pPosition");
				xmlwriter.WriteAttributeString("X", XmlConvert.ToString(axisSystemConfigClass.pPosition.X));
				xmlwriter.WriteAttributeString("Y", XmlConvert.ToString(axisSystemConfigClass.pPosition.Y));
				xmlwriter.WriteEndElement();
				xmlwriter.WriteStartElement("pDirection");
				xmlwriter.WriteAttributeString("X", XmlConvert.ToString(axisSystemConfigClass.pDirection.X));
				xmlwriter.WriteAttributeString("Y", XmlConvert.ToString(axisSystemConfigClass.pDirection.Y));
				xmlwriter.WriteEndElement();
				if (!string.IsNullOrEmpty(axisSystemConfigClass.stDescriptionXText))
				{
					xmlwriter.WriteElementString("stDescriptionXText", axisSystemConfigClass.stDescriptionXText);
				}
				xmlwriter.WriteStartElement("XFrontiers");
				// XFrontiers is treated as a two-element object array. Each entry is unboxed
				// straight to float, so the boxed value must be exactly a float, or the unboxing
				// throws InvalidCastException.
				xmlwriter.WriteElementString("Value", XmlConvert.ToString((float)((object[])axisSystemConfigClass.XFrontiers)[0]));
				xmlwriter.WriteElementString("Value", XmlConvert.ToString((float)((object[])axisSystemConfigClass.XFrontiers)[1]));
				xmlwriter.WriteEndElement();
				xmlwriter.WriteStartElement("YFrontiers");
				xmlwriter.WriteElementString("Value", XmlConvert.ToString((float)((object[])axisSystemConfigClass.YFrontiers)[0]));
				xmlwriter.WriteElementString("Value", XmlConvert.ToString((float)((object[])axisSystemConfigClass.YFrontiers)[1]));
				xmlwriter.WriteEndElement();
				xmlwriter.WriteElementString("nPaintArrow", XmlConvert.ToString(axisSystemConfigClass.nPaintArrow));
				xmlwriter.WriteElementString("nArrowSize", XmlConvert.ToString(axisSystemConfigClass.nArrowSize));
				xmlwriter.WriteElementString("nDescriptionXStyle", XmlConvert.ToString(axisSystemConfigClass.nDescriptionXStyle));
				xmlwriter.WriteElementString("nDescriptionYStyle", XmlConvert.ToString(axisSystemConfigClass.nDescriptionYStyle));
				xmlwriter.WriteElementString("nForceFrontiers", XmlConvert.ToString(axisSystemConfigClass.nForceFrontiers));
				xmlwriter.WriteStartElement("pPen");
				xmlwriter.WriteAttributeString("Color", XmlConvert.ToString(axisSystemConfigClass.pPen.Color.ToArgb()));
				xmlwriter.WriteEndElement();
				xmlwriter.WriteEndElement();
				xmlwriter.WriteEndElement();
				// Graphs are matched to visible variables in order, since graphIndex advances only on a
				// visible one. With A visible, B hidden and C visible, A gets graph[0] and C gets
				// graph[1]. Visible variables beyond the graph count get no entry.
				xmlwriter.WriteStartElement("GraphInterfaces");
				GraphInterface[] graph = plotLib.GetGraph();
				int graphIndex = 0;
				for (int l = 0; l < traceRecord.VariableList.Count; l++)
				{
					// Entries that don't implement ITraceVariable2 count as hidden and use up no
					// graph.
					ITraceVariable2 traceVariable = traceRecord.VariableList[l] as ITraceVariable2;
					if (traceVariable != null && traceVariable.bVisible && graphIndex < graph.Length)
					{
						GraphTypeConfigClass properties = graph[graphIndex].GetProperties();
						xmlwriter.WriteStartElement("GraphInterface");
						xmlwriter.WriteStartElement("GraphTypeConfigClass");
						xmlwriter.WriteStartElement("pPen");
						xmlwriter.WriteAttributeString("Color", XmlConvert.ToString(properties.pPen.Color.ToArgb()));
						// The pen width is truncated to short, so a width of 1.5 is written as 1.
						xmlwriter.WriteAttributeString("Width", XmlConvert.ToString((short)properties.pPen.Width));
						xmlwriter.WriteEndElement();
						xmlwriter.WriteStartElement("pMaximumWarningPen");
						xmlwriter.WriteAttributeString("Color", XmlConvert.ToString(properties.pMaximumWarningPen.Color.ToArgb()));
						xmlwriter.WriteEndElement();
						xmlwriter.WriteElementString("oMaximumWarning", XmlConvert.ToString((float)properties.oMaximumWarning));
						xmlwriter.WriteElementString("oMinimumWarning", XmlConvert.ToString((float)properties.oMinimumWarning));
						xmlwriter.WriteElementString("nType", XmlConvert.ToString((short)properties.nType));
						xmlwriter.WriteElementString("nLabeled", XmlConvert.ToString((short)properties.nLabeled));
						xmlwriter.WriteElementString("stTypeName", properties.stTypeName);
						xmlwriter.WriteEndElement();
						xmlwriter.WriteEndElement();
						graphIndex++;
					}
				}
				xmlwriter.WriteEndElement();
				// Closes PlotLib, so ITraceVariableList becomes its sibling inside ITraceRecord.
				xmlwriter.WriteEndElement();
				xmlwriter.WriteStartElement("ITraceVariableList");
				// Unlike the graphs, the variable list covers every variable in the record,
				// visible or not.
				for (int m = 0; m < traceRecord.VariableList.Count; m++)
				{
					xmlwriter.WriteStartElement("ITraceVariable");
					xmlwriter.WriteElementString("stVariableName", traceRecord.VariableList[m].stVariableName);
					// When the type can't be resolved the value is null, which gives an empty Type
					// element instead of skipping the variable.
					xmlwriter.WriteElementString("Type", this.GetVariableType(gdOnlineApplication, traceRecord.VariableList[m].stVariableName));
					xmlwriter.WriteElementString("bActivateMaxWarning", XmlConvert.ToString(traceRecord.VariableList[m].bActivateMaxWarning));
					xmlwriter.WriteElementString("bActivateMinWarning", XmlConvert.ToString(traceRecord.VariableList[m].bActivateMinWarning));
					xmlwriter.WriteEndElement();
				}
				xmlwriter.WriteEndElement();
				xmlwriter.WriteEndElement();
			}
			xmlwriter.WriteEndElement();
		}

		/// <summary>
		/// Writes one subdivision's spacing, label, grid, pen and font settings. The iIndex
		/// argument takes no part in the output.
		/// </summary>
		private void ExportSubDivisionConfig(XmlTextWriter xmlwriter, SubDivisionConfigClass sdcc, int iIndex)
		{
			xmlwriter.WriteStartElement("SubDivisionConfigClass");
			xmlwriter.WriteElementString("fDistance", XmlConvert.ToString(sdcc.fDistance));
			xmlwriter.WriteElementString("fDivision", XmlConvert.ToString(sdcc.fDivision));
			xmlwriter.WriteElementString("nSize", XmlConvert.ToString(sdcc.nSize));
			xmlwriter.WriteElementString("nLabelAlignmentType", XmlConvert.ToString(sdcc.nLabelAlignmentType));
			xmlwriter.WriteElementString("nTypeOfLabel", XmlConvert.ToString(sdcc.nTypeOfLabel));
			xmlwriter.WriteElementString("bGrid", XmlConvert.ToString(sdcc.bGrid));
			xmlwriter.WriteStartElement("pDirection");
			xmlwriter.WriteAttributeString("X", XmlConvert.ToString(sdcc.pDirection.X));
			xmlwriter.WriteAttributeString("Y", XmlConvert.ToString(sdcc.pDirection.Y));
			xmlwriter.WriteEndElement();
			xmlwriter.WriteStartElement("pGridPen");
			xmlwriter.WriteAttributeString("Color", XmlConvert.ToString(sdcc.pGridPen.Color.ToArgb()));
			xmlwriter.WriteAttributeString("Width", XmlConvert.ToString((short)sdcc.pGridPen.Width));
			xmlwriter.WriteAttributeString("DashStyle", XmlConvert.ToString((short)sdcc.pGridPen.DashStyle));
			xmlwriter.WriteEndElement();
			xmlwriter.WriteStartElement("pPen");
			xmlwriter.WriteAttributeString("Color", XmlConvert.ToString(sdcc.pPen.Color.ToArgb()));
			xmlwriter.WriteAttributeString("Width", XmlConvert.ToString((short)sdcc.pPen.Width));
			xmlwriter.WriteAttributeString("DashStyle", XmlConvert.ToString((short)sdcc.pPen.DashStyle));
			xmlwriter.WriteEndElement();
			Font fLabelFont = sdcc.fLabelFont;
			xmlwriter.WriteStartElement("fLabelFont");
			xmlwriter.WriteAttributeString("Name", fLabelFont.FontFamily.Name);
			// The font size is truncated to short, so 8.25 is written as 8.
			xmlwriter.WriteAttributeString("Size", XmlConvert.ToString((short)fLabelFont.Size));
			// Style attributes appear only when set. A regular font gets none, so a reader must
			// treat missing ones as false.
			if (fLabelFont.Italic)
			{
				xmlwriter.WriteAttributeString("Italic", XmlConvert.ToString(true));
			}
			if (fLabelFont.Bold)
			{
				xmlwriter.WriteAttributeString("Bold", XmlConvert.ToString(true));
			}
			if (fLabelFont.Underline)
			{
				xmlwriter.WriteAttributeString("Underline", XmlConvert.ToString(true));
			}
			if (fLabelFont.Strikeout)
			{
				xmlwriter.WriteAttributeString("Strikeout", XmlConvert.ToString(true));
			}
			xmlwriter.WriteEndElement();
			xmlwriter.WriteElementString("bLabelColor", XmlConvert.ToString(sdcc.bLabelColor.Color.ToArgb()));
			xmlwriter.WriteEndElement();
		}
	}
}
