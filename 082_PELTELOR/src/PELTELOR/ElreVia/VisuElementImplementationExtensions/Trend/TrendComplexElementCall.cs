/*
 * Shows trend data read from storage on the target, using TrendStorageServiceClient for every
 * exchange with the device. Initialization creates the client and builds display copies of the
 * configured packet and variables. The element then answers call types 13, 12 and 11: it fetches
 * the stored time range into the call parameters, hands out the display packet and variables, or
 * looks up each variable's value at a given timestamp. Each update reads samples for the requested
 * range into _plotDataSource, reports completion, rescales the X axis and rebuilds the plots for
 * the variables the read flagged as relevant. _variablesDisplay, _bRelevantVariables and
 * _plotDataSource are all indexed by the same variable position.
 */
using System;
using System.Windows.Forms;


using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisuInterfaceExtensions.FPlot;
using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;
using PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace;
using PELTELOR.ElreVia.VisuElementImplementationExtensions.Trend.TrendStorage;




namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trend
{
	/// <summary>
	/// TrendComplexElementCall
	/// </summary>
	[TypeGuid("{46A2E896-4719-4EEF-B9FC-6CEBE87B6573}")]
	public sealed class TrendComplexElementCall : TraceComplexElementCall2, IComplexElementCall, IComplexElementCallInitialized
	{	
		/// <summary>
		/// Created and bound to the online device in ElementCallInitialize. ElementCallUpdate and
		/// call type 13 dereference it, so initialization must run first.
		/// </summary>
		private TrendStorageServiceClient _trendStorageServiceClient;

		/// <summary>
		/// Taken from the element's width member and passed to ReadTrendData as the sample limit
		/// for each read; it stays 0 when that member is missing.
		/// </summary>
		private int _iCountSamples;
		
		/// <summary>
		/// Display-side packet built from the configured one; ReadTrendData writes the packet flags
		/// received from the target into it.
		/// </summary>
		private PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.ITraceMgrPacket _packetDisplay;
		/// <summary>
		/// Filled by ReadTrendData with the colors, warning settings and names reported by the
		/// target, then handed out by call type 12 and used to configure the plots.
		/// </summary>
		private TraceMgrVariable[] _variablesDisplay;
		
		/// <summary>
		/// One flag per configured variable. ReadTrendData sets a flag when the variable name
		/// reported by the target is among the configured names, and only flagged entries get a
		/// plot on update.
		/// </summary>
		private bool[] _bRelevantVariables;

		/// <summary>
		/// True when the configured packet flags include Usecs. Timestamps then stay in
		/// microseconds; otherwise they are divided by 1000 to give milliseconds.
		/// </summary>
		private bool IsResolutionMicrosecond {
			get	{
				return 0 != (byte)(_traceMgrPacketConf.PacketFlags & EPacketFlags.Usecs);
			}
		}

		/// <summary>
		/// Resolves a member of the TrendEnumComplexElementCallState enumeration through the init
		/// parameters; an unknown name yields 0.
		/// </summary>
		private short GetTrendEnumComplexElementCallStateValue(string stEnumValue)
		{
			object objValue = _initParams.EnumValueLookup.GetEnumValue("TrendEnumComplexElementCallState", stEnumValue);
			short iVal = 0; 
			if (objValue != null)
			{
				iVal = Convert.ToInt16(objValue);
			}
			return iVal;
		}

		#region Overrides
		/// <summary>
		/// Must run before updates. It binds the storage client, reads the sample limit, and sizes
		/// _variablesDisplay and _bRelevantVariables to the configured variable count. With no
		/// configured variables both arrays stay null and only _packetDisplay is created.
		/// </summary>
		protected override void ElementCallInitialize(IVisuStructElementCallParamTrace3 visuStructElementCallParamTrace, IGlobalContext globalContext)
		{
			_trendStorageServiceClient = new TrendStorageServiceClient();
			_trendStorageServiceClient.Initialize(_onlineDevice, _mosApplication, globalContext);
	
			IVisualElemMember visualElemMemberCountSamples = _visualElem.GetVisualElemMember("m_StaticPosition.iWidth");
			if (visualElemMemberCountSamples != null &&
				visualElemMemberCountSamples.Value != null)
			{
				_iCountSamples = Convert.ToInt16(visualElemMemberCountSamples.Value);
			}
			
			int iCountVariables = 0;
			
			PELTELOR.ElreVia.VisualElem.ITraceMgrVariable[] variables = _traceMgrPacketConf.Variables;

			if (variables != null) {
				iCountVariables = variables.Length;
				_variablesDisplay = new TraceMgrVariable[iCountVariables];

				_bRelevantVariables = new bool[iCountVariables];

				for (int i = 0; i < iCountVariables; i++) {
					// Builds one display variable per configured variable at the same index, which
					// keeps the three per-variable arrays aligned.
					_variablesDisplay[i] = new TraceMgrVariable(variables[i]);
				}
			}

			_packetDisplay = new TraceMgrPacket(_traceMgrPacketConf);
		}
		/// <summary>
		/// Requires the version-5 call parameters and the version-2 online helper. If either cast
		/// fails, an interface error is recorded and nothing is read.
		/// </summary>
		protected override void ElementCallUpdate(IVisuStructElementCallParamTrace3 visuStructElementCallParamTrace, IGlobalContext globalContext)
		{
			try
			{
				IVisuStructElementCallParamTrace5 visuStructElementCallParamTrace5 = visuStructElementCallParamTrace as IVisuStructElementCallParamTrace5;
				IVisuFbOnlineHelper2 visuFbOnlineHelper2 = _visuFbOnlineHelper as IVisuFbOnlineHelper2;
				if (null == visuStructElementCallParamTrace5)
				{
					AddInterfaceError("visuStructElementCallParamTrace", "IVisuStructElementCallParamTrace5");
				} 
				else if (null == visuFbOnlineHelper2)
				{
					AddInterfaceError("_visuFbOnlineHelper", "IVisuFbOnlineHelper2");
				}
				else
				{
					// Fills _plotDataSource with at most _iCountSamples samples for the range
					// stored in the call parameters and refreshes _bRelevantVariables. Missing
					// values take the helper's null value.
					_trendStorageServiceClient.ReadTrendData(_traceMgrPacketConf, _packetDisplay, _variablesDisplay, _bRelevantVariables, visuStructElementCallParamTrace5, _iCountSamples, IsResolutionMicrosecond, _plotDataSource, visuFbOnlineHelper2.GetNullValue(globalContext));
					
					short iVal = GetTrendEnumComplexElementCallStateValue("ReadTrendDataCompleted");
					// Completion is reported through the call parameters before the axes are
					// rescaled.
					visuStructElementCallParamTrace5.Set_ecomplexelementcallstate(iVal);

					long litimestampfrom = visuStructElementCallParamTrace5.Get_litimestampfrom();
					long litimestampto = visuStructElementCallParamTrace5.Get_litimestampto();

					// The stored range is unscaled, like the raw sample timestamps, which
					// ReadTrendData divides by 1000 outside microsecond mode. The same division
					// keeps the axis in the plots' units, e.g. 5,000,000 becomes 5,000.
					if (!IsResolutionMicrosecond)
					{
						litimestampfrom /= 1000;
						litimestampto /= 1000;
					}

					visuFbOnlineHelper2.UpdateTrendPlotScales(litimestampfrom,litimestampto,_axisSettingsXRun,_fplot,globalContext);

					IDisplayDriver displayDriver = _fplot.GetDisplayDriver(globalContext);

					// Every plot is removed and re-added on each update, so variables that are no
					// longer flagged drop off the chart.
					_fplot.RemoveAllPlots(globalContext);

					for (int i = 0; i < _variablesDisplay.Length; i++) 
					{
						if (_bRelevantVariables[i])
						{
							// Builds the plot configuration from the refreshed display variable
							// and attaches the sample buffer at the same index.
							IVisuStructPlotConfig visuStructPlotConfig = _visuConfigurationHelper.FillVisuStructPlotConfig(_variablesDisplay[i], globalContext);
							visuStructPlotConfig.Set_m_plotdata(_plotDataSource[i] as IPlotData);
							_plots[i].Initialize(visuStructPlotConfig, displayDriver, globalContext);
							_fplot.AddPlot(_plotAxesY1[i], _plotDiagrams[i], _plots[i], visuStructPlotConfig, globalContext);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		
		}

		/// <summary>
		/// Dispatches on the call type number. Each handled type needs the version-5 call
		/// parameters and does nothing without them; any other type is ignored.
		/// </summary>
		protected override void ElementCall(IVisuStructElementCallParamTrace3 visuStructElementCallParamTrace, short sCallType, IGlobalContext globalContext)
		{
			IVisuStructElementCallParamTrace5 visuStructElementCallParamTrace5 = visuStructElementCallParamTrace as IVisuStructElementCallParamTrace5;
			short iVal;
			switch (sCallType)
			{
				// Runs only while the visualization is online. It fetches the first and last
				// stored timestamps and the packet start time into the call parameters, then flags
				// completion.
				case 13:
					if (_bVisualizationOnline && _traceMgrPacketConf != null && visuStructElementCallParamTrace5 != null)
					{
						_trendStorageServiceClient.DetermineMinMaxTimestamps(_traceMgrPacketConf, visuStructElementCallParamTrace5);
						iVal = GetTrendEnumComplexElementCallStateValue("GetMinMaxTimestampsCompleted");
						visuStructElementCallParamTrace5.Set_ecomplexelementcallstate(iVal);
					}
					break;
				case 12:
					if (null == visuStructElementCallParamTrace5)
					{
						break;
					}
					// Gives the caller the display packet and variables as updated by the last
					// read; the count is 0 when no variables are configured.
					visuStructElementCallParamTrace5.Set_itftracemgrpacket(_packetDisplay);
					visuStructElementCallParamTrace5.Set_paitftracemgrvariables(_variablesDisplay);
					visuStructElementCallParamTrace5.Set_icountvariables((short)(_variablesDisplay != null ? _variablesDisplay.Length : 0));

					break;
				// For each configured variable, returns the Y value of the sample whose X equals
				// the requested timestamp, or of a neighboring sample when none matches. Variables
				// without plot data keep 0.
				case 11:
					int iVarsCount = 0;
					if(_traceMgrPacketConf.Variables != null && visuStructElementCallParamTrace5 != null && _plotDataSource != null)
					{
						long litimestamp = visuStructElementCallParamTrace5.Get_litimestamp();
						iVarsCount = _traceMgrPacketConf.Variables.Length;

						if (iVarsCount > 0)
						{
							float[] fValues = new float[iVarsCount];
							
							for (int i=0; i<iVarsCount; i++)
							{
								IPlotData pd = _plotDataSource[i] as IPlotData;
								IVisuTracePlotData2 _plotData = _plotDataSource[i] as IVisuTracePlotData2;
								if (pd != null && _plotData != null)
								{
									int _iCount = pd.GetCount(globalContext);
								
									int iIndex = 0; 
									long isample = 0;
									// Index suchen
									int iLo = 0; 
									// Binary search over the sample X values, which assumes they
									// ascend; it stops early on an exact match.
									int iHi = _iCount - 1;
									int iFoundIndex = -1;
									while (iLo <= iHi  && iFoundIndex < 0)
									{
										// The midpoint is computed as iLo + (iHi - iLo) / 2 so
										// that iLo + iHi cannot overflow an int.
										iIndex = iLo + ((iHi - iLo) / 2);
										isample = _plotData.GetDataPointX(iIndex, globalContext);
										if (isample < litimestamp)
										{
											iLo = iIndex + 1;
										}
										else
										{
											if (isample > litimestamp)
											{
												iHi = iIndex - 1;
											}
											else
											{	// isample == litimestamp
												iFoundIndex = iIndex;
											}
										}
									}
									// Without an exact match, iIndex is left on the last probed
									// sample. It then steps up past smaller timestamps and back
									// down past larger ones, settling on the last sample not after
									// the timestamp, or on 0. Example: X = 10, 20, 30 and
									// timestamp 25 ends on 20.
									if (iFoundIndex < 0)
									{
										while(isample < litimestamp && iIndex < _iCount - 1)
										{
											iIndex++;
											isample = _plotData.GetDataPointX(iIndex, globalContext);
										}
										while(litimestamp < isample && 0 < iIndex)
										{
											iIndex--;
											isample = _plotData.GetDataPointX(iIndex, globalContext);
										}
										iFoundIndex = iIndex;
									}
									// With no samples the search yields index 0, so the read is
									// skipped and the value stays 0.
									if (_iCount > 0)
									{
										fValues[i] = _plotData.GetDataPointY(iFoundIndex, globalContext);
									}
								}
							}
							visuStructElementCallParamTrace5.Set_parvalues(fValues);
						}
					}
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Only sizes the array. The per-index overload below fills each slot with a version-2 plot
		/// data object, which the casts in update and call type 11 rely on.
		/// </summary>
		protected override void CreatePlotDataSource(Int32 iCountVariables)
		{
			_plotDataSource = new IVisuTracePlotData2[iCountVariables];
		}
		/// <summary>
		/// Fills slot i through the version-4 factory. Without that interface the slot stays null
		/// and an interface error is recorded.
		/// </summary>
		protected override void CreatePlotDataSource(Int32 i, IGeneratedTraceAssemblyObjectFactory3 assemblyObjectFactory, IGlobalContext globalContext)
		{
			IGeneratedTraceAssemblyObjectFactory4 assemblyObjectFactory4 = assemblyObjectFactory as IGeneratedTraceAssemblyObjectFactory4;

			if (null == assemblyObjectFactory4)
			{
				AddInterfaceError("assemblyObjectFactory", "IGeneratedTraceAssemblyObjectFactory4");
			}
			else
			{
				_plotDataSource[i] = assemblyObjectFactory4.CreateIVisuTracePlotData2(globalContext);
			}
		}
    
		/// <summary>
		/// Builds the axis scaler from the runtime X and Y axis settings through the version-4
		/// factory.
		/// </summary>
		protected override void CreateAxisScaler(IGeneratedTraceAssemblyObjectFactory3 assemblyObjectFactory, IGlobalContext globalContext)
		{
			IGeneratedTraceAssemblyObjectFactory4 assemblyObjectFactory4 = assemblyObjectFactory as IGeneratedTraceAssemblyObjectFactory4;
			if (null == assemblyObjectFactory4)
			{
				AddInterfaceError("assemblyObjectFactory", "IGeneratedTraceAssemblyObjectFactory4");
			}
			else
			{
				_axisScaler = assemblyObjectFactory4.CreateIAxisScaler2(_axisSettingsXRun,_axisSettingsYRun, globalContext);
			}
		}
    
		/// <summary>
		/// Runs only online. It builds the X axis with a time formatter set to absolute or relative
		/// timestamps and to micro- or milliseconds, then gives the plot a common X axis
		/// configuration.
		/// </summary>
		protected override void CreateXAxis(IGeneratedTraceAssemblyObjectFactory3 assemblyObjectFactory, IGlobalContext globalContext)
		{
			if (_bVisualizationOnline)
			{
				IVisualElemMember visualElemMember = null;

				IGeneratedTraceAssemblyObjectFactory4 assemblyObjectFactory4 = assemblyObjectFactory as IGeneratedTraceAssemblyObjectFactory4;
				IVisuFbFPlot2 visuFbFPlot2 = _fplot as IVisuFbFPlot2;

				if (null == assemblyObjectFactory4)
				{
					AddInterfaceError("assemblyObjectFactory", "IGeneratedTraceAssemblyObjectFactory4");
				} 
				else if (null == visuFbFPlot2)
				{
					AddInterfaceError("_fplot", "IVisuFbFPlot2");
				}
				else
				{
					IPlotAxis3 plotAxisX = assemblyObjectFactory4.CreateIPlotAxis3(globalContext);

					// Uses one tick label line unless the two-line label member holds true.
					short iNumberOfLineTicks = 1;
					visualElemMember = _visualElem.GetVisualElemMember("m_TickMarkLabels.m_xTwoLines");
					if (visualElemMember != null &&
						visualElemMember.Value != null &&
						visualElemMember.Value is bool &&
						(bool)visualElemMember.Value)
					{
						iNumberOfLineTicks = 2;
					}

					visuFbFPlot2.SetAxisX(plotAxisX, iNumberOfLineTicks, globalContext);

					IAxisValueFormatter2 axisValueFormatter = assemblyObjectFactory4.CreateIAxisValueFormatter2(globalContext);
					ITrendTimeAxisValueFormatter trendTimeAxisValueFormatter = axisValueFormatter as ITrendTimeAxisValueFormatter;
					if (trendTimeAxisValueFormatter != null)
					{
						// Timestamps default to absolute. They become relative when the member
						// exists and its text is anything other than exactly ABSOLUTE, compared
						// case-sensitively.
						bool bAbsoluteTimestamps = true;
						visualElemMember = _visualElem.GetVisualElemMember("m_eTimestampType");
						if (visualElemMember != null &&
							visualElemMember.Value !=null)
						{
							string stTimestampType = Convert.ToString(visualElemMember.Value);
							bAbsoluteTimestamps = stTimestampType.Equals("ABSOLUTE");
						} 

						trendTimeAxisValueFormatter.SetAbsoluteTimestamps(bAbsoluteTimestamps, globalContext);
						trendTimeAxisValueFormatter.SetMicroseconds(IsResolutionMicrosecond, globalContext);
					}
					plotAxisX.SetAxisValueFormatter(axisValueFormatter,globalContext);

					IVisuFbConfigurationHelper2 visuFbConfigurationHelper2 = _visuConfigurationHelper as IVisuFbConfigurationHelper2; 

					if (visuFbConfigurationHelper2 != null)
					{
						short sAxisType = GetEPlotAxisTypeHorizValue();
						
						// The axis type and microsecond flag let the helper convert the configured
						// X axis settings into the plot's axis configuration.
						IVisuStructPlotAxisConfig visuStructPlotAxisConfigX = visuFbConfigurationHelper2.ConvertAxisSettings2(_axisSettingsXConf, sAxisType, IsResolutionMicrosecond, (IAxisValueFormatter)trendTimeAxisValueFormatter, globalContext);
						_fplot.SetCommonXAxisConfig(visuStructPlotAxisConfigX, globalContext);
					}
				}
			}
		}

		/// <summary>
		/// Prefers the version-2 online helper that ElementCallUpdate requires. Without the
		/// version-4 factory it records an error and falls back to the base helper, so later
		/// updates report the missing interface.
		/// </summary>
		protected override IVisuFbOnlineHelper CreateIVisuFbOnlineHelper(IGeneratedTraceAssemblyObjectFactory3 assemblyObjectFactory, IGlobalContext globalContext) 
		{
			IGeneratedTraceAssemblyObjectFactory4 assemblyObjectFactory4 = assemblyObjectFactory as IGeneratedTraceAssemblyObjectFactory4;

			if (null == assemblyObjectFactory4)
			{
				AddInterfaceError("assemblyObjectFactory", "IGeneratedTraceAssemblyObjectFactory4");
				return base.CreateIVisuFbOnlineHelper(assemblyObjectFactory, globalContext); 
			}
			else
			{
				return assemblyObjectFactory4.CreateIVisuFbOnlineHelper2(globalContext);
			}
		}
		#endregion Overrides
		
	}
}
