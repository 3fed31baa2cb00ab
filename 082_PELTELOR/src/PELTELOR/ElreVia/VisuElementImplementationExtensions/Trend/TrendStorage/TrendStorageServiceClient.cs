/*
 * Exchanges trend storage requests with the target through tagged online services. Each request
 * names the application and packet, is executed on the device, and its reply tags are parsed in
 * the order received before the reader is closed. The range request returns the first and last
 * stored timestamps and the packet start time, which the caller keeps in the call parameters. The
 * read request sends that range and a sample limit. It gets back packet flags, per-variable
 * display settings, variable types and sizes, timestamps, null-indicator bytes and packed values,
 * which are appended to the plot data sources by variable index. Initialize must be called before
 * either request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisuInterfaceExtensions.FPlot;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trend.TrendStorage
{
	/// <summary>
	/// Keeps the device, application and context given to Initialize; the context is reused for
	/// every plot data call during a read.
	/// </summary>
	internal sealed class TrendStorageServiceClient
	{
		/// <summary>
		/// Both requests use this service group; the two command numbers select the range query and
		/// the sample read.
		/// </summary>
		private const long SERVICE_GROUP_TRACE = 29;
		private const ushort CMD_DETERMINE_MINMAX_TIMESTAMPS = 131;
		private const ushort CMD_READ = 132;

		private IOnlineDevice _onlineDevice;
		private IMetaObjectStub _mosApplication;
		private IGlobalContext _globalContext;

		#region Construction
		/// <summary>
		/// Must precede any request, because CreateService dereferences the stored device and
		/// application.
		/// </summary>
		internal void Initialize(IOnlineDevice onlineDevice, IMetaObjectStub mosApplication, IGlobalContext globalContext)
		{
			_onlineDevice = onlineDevice;
			_mosApplication = mosApplication;
			_globalContext = globalContext;
		}
		#endregion Construction
		#region Service helper
		/// <summary>
		/// Create a service for data access to a Tracebuffer on target
		/// </summary>
		/// <returns>Created service object</returns>
		private ITaggedServiceWriter CreateService(PELTELOR.ElreVia.VisualElem.ITraceMgrPacket traceMgrPacket, ushort usCommand)
		{
			// Each request starts with tag 1 holding the application name and tag 2 holding the
			// packet name. Both are ASCII and padded with zero bytes to the tag alignment, and the
			// callers then append their own tags.
			ITaggedServiceWriter taggedServiceWriter = _onlineDevice.CreateService(SERVICE_GROUP_TRACE, usCommand);

			IDataNodeWriter dataNodeWriter = taggedServiceWriter.AddDataTag(1, ContentAlignment.Align40);
			dataNodeWriter.Write(_mosApplication.Name, Encoding.ASCII);
			dataNodeWriter.AlignWithFillByte(0);

			IDataNodeWriter dataNodeWriter2 = taggedServiceWriter.AddDataTag(2, ContentAlignment.Align40);
			dataNodeWriter2.Write(traceMgrPacket.PacketName, Encoding.ASCII);
			dataNodeWriter2.AlignWithFillByte(0);

			return taggedServiceWriter;
		}
		#endregion Service helper
		/// <summary>
		/// Reads one value of the given type class, consuming that type's byte width, and widens it
		/// to float, so 64-bit integers and LReal can lose precision. Type classes not listed
		/// consume nothing and return 0.
		/// </summary>
		private float ReadVariableValue(IServiceTagReader tag, int iVarType)
		{
			float value = 0;
			switch ((TypeClass)iVarType)
			{
				case TypeClass.Byte:
				case TypeClass.USInt:
				{
					byte val = tag.ReadByte();
					value = val;
					break;
				}
				case TypeClass.Word:
				case TypeClass.UInt:
				{
					ushort val = tag.ReadUShort();
					value = val;
					break;
				}
				case TypeClass.DWord:
				case TypeClass.UDInt:
				{
					UInt32 val = tag.ReadUInt();
					value = val;
					break;
				}
				case TypeClass.LWord:
				case TypeClass.ULInt:
				{
					UInt64 val = tag.ReadULong();
					value = val;
					break;
				}
				case TypeClass.SInt:
				{
					// The byte is reinterpreted as signed, so 255 gives -1.
					sbyte val = (sbyte)tag.ReadByte();
					value = val;
					break;
				}
				case TypeClass.Int:
				{
					Int16 val = tag.ReadShort();
					value = val;
					break;
				}
				case TypeClass.DInt:
				{
					Int32 val = tag.ReadInt();
					value = val;
					break;
				}
				case TypeClass.LInt:
				{
					Int64 val = tag.ReadLong();
					value = val;
					break;
				}
				case TypeClass.Real:
				{
					// Real and LReal are decoded from raw bytes with BitConverter, which follows
					// the machine's byte order.
					byte[] bytes = tag.ReadBytes(4);
					value = BitConverter.ToSingle(bytes, 0);
					break;
				}
				case TypeClass.LReal:
				{
					byte[] bytes = tag.ReadBytes(8);
					value = (float) BitConverter.ToDouble(bytes, 0);
					break;
				}
				default:
					break;
			}
			return value;
		}
		/// <summary>
		/// A validity block whose leading byte is 255 marks every variable of that sample as null.
		/// Missing validity data or an index past the end means not all are null.
		/// </summary>
		private bool AreAllVariablesNULL(byte[] validityInfo, int iCountBytesValidityInfo, int iValidityIndex)
		{
			bool bAreAllVariablesNULL = false;
			if (validityInfo != null && iValidityIndex < iCountBytesValidityInfo)
			{
				bAreAllVariablesNULL = 255 == validityInfo[iValidityIndex];
			}
			return bAreAllVariablesNULL;
		}
		
		/// <summary>
		/// The block at iValidityIndex holds a count n followed by n bytes with one bit per
		/// variable, lowest bit first; a cleared bit means null. Example: with n = 2, variable 10
		/// reads bit 2 of the second byte after the count. A zero count, a block running past the
		/// data, or a variable beyond the block counts as not null.
		/// </summary>
		private bool IsVariableNull(byte[] validityInfo, int iCountBytesValidityInfo, int iValidityIndex, int iVariableIndex)
		{
			bool bIsVariableNull = false;
			if (validityInfo != null && iValidityIndex < iCountBytesValidityInfo)
			{
				byte validityMask = validityInfo[iValidityIndex];
				// validityMask gibt die Mindestanzahl Bytes von aktiven Variablen im vorhandenen Block an 
				// Die Mindestanzahl von Bytes der Variablen folgt anschließend.
				int iValidityIndexOffset = iVariableIndex / 8;	// belegte Byes 
				if (0 < validityMask && iValidityIndex + validityMask < iCountBytesValidityInfo && iValidityIndexOffset < validityMask)
				{
					iValidityIndex = iValidityIndex + iValidityIndexOffset + 1;
					byte validity = validityInfo[iValidityIndex];
					int iBitOffset = iVariableIndex % 8;
					byte validityBitMask = (byte)(0x01 << iBitOffset);
					bIsVariableNull = (0 == (validity & validityBitMask));
				}
			}
			return bIsVariableNull;
		}
		
		/// <summary>
		/// Determine the min and max timestamps 
		/// </summary>
		/// <param name="traceMgrPacket">packet settings of packet to examine</param>
		/// <param name="visuStructElementCallParamTrace5">Information about the visualization element call, which can be modified to request additional informations or indicate error states</param>
		internal int DetermineMinMaxTimestamps(PELTELOR.ElreVia.VisualElem.ITraceMgrPacket traceMgrPacket, IVisuStructElementCallParamTrace5 visuStructElementCallParamTrace5)
		{
			// Sends only the names. In the reply, tag 1 carries an error code and tag 2 three
			// 64-bit values in order: first timestamp, last timestamp and packet start time.
			ITaggedServiceWriter service = CreateService(traceMgrPacket, CMD_DETERMINE_MINMAX_TIMESTAMPS);

			IServiceReader reader = _onlineDevice.ExecuteService(service);

			IServiceTagEnumerator serviceTagEnumeratorFirstLevel = reader.GetEnumerator();
			Int64 litimestampFrom = 0;
			Int64 litimestampTo = 0;
			Int64 liabstimestampPacketStart = 0; // the time when packet was started meaning when the first sample has been acquired

			int iErrorCode = 0;
			try
			{
				while (serviceTagEnumeratorFirstLevel.MoveNext())
				{
					IServiceTagReader currentTag = serviceTagEnumeratorFirstLevel.Current;
					switch (currentTag.TagId)
					{
						case 1:
						{
							iErrorCode = currentTag.ReadUShort();
							break;
						}
						case 2:
						{
							litimestampFrom = currentTag.ReadLong();
							litimestampTo = currentTag.ReadLong();
							liabstimestampPacketStart = currentTag.ReadLong();
							break;
						}
						default:
							break;
					}
				}
			}
			finally
			{
				// The reader is closed even when parsing throws.
				if (reader != null)
				{
					reader.Close();
				}
			}
			// The call parameters change only when the error code is 0, so a failed query keeps
			// the previous range; the code is returned either way.
			if (0 == iErrorCode && visuStructElementCallParamTrace5 != null)
			{
				visuStructElementCallParamTrace5.Set_litimestampfrom(litimestampFrom);
				visuStructElementCallParamTrace5.Set_litimestampto(litimestampTo);
				visuStructElementCallParamTrace5.Set_liabspacketstarttime(liabstimestampPacketStart);
			}
			return iErrorCode;
		}
		

		/// <summary>
		/// reads samples from data storage within the requested time range.
		/// </summary>
		/// <param name="traceMgrPacket">packet settings of packet to which the data samples belong</param>
		/// <param name="packetDisplay">packet settings of packet to read. This packet has the same variables as the selected one in _visuStructElementCallParamTrace</param>
		/// <param name="variablesDisplay">variables settings of variables belonging to packetDisplay</param>
		/// <param name="bRelevantVariables">array of flags which indicates whether a variable of array has to be shown</param>
		/// <param name="visuStructElementCallParamTrace5">Information about the visualization element call, which can be modified to request additional informations or indicate error states</param>
		/// <param name="iCountSamplesToRead">maximum number of samples, that is to be read.</param>
		/// <param name="bMicroseconds">flag whether the requested timestamps are micro or millisecond units</param>
		/// <param name="plotDataSource">data arrays which receive the retrieved samples</param>
		/// <param name="fNullValue">the value used as null value</param>
		internal int ReadTrendData(PELTELOR.ElreVia.VisualElem.ITraceMgrPacket traceMgrPacket, PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.ITraceMgrPacket packetDisplay, PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.ITraceMgrVariable[] variablesDisplay, bool[] bRelevantVariables, IVisuStructElementCallParamTrace5 visuStructElementCallParamTrace5, int iCountSamplesToRead, bool bMicroseconds, IVisuTracePlotData[] plotDataSource, float fNullValue)
		{
			ITaggedServiceWriter service = CreateService(traceMgrPacket, CMD_READ);

			Int64 litimestampFrom = visuStructElementCallParamTrace5.Get_litimestampfrom();
			Int64 litimestampTo = visuStructElementCallParamTrace5.Get_litimestampto();
			Int64 liabsPacketStart = visuStructElementCallParamTrace5.Get_liabspacketstarttime();
			// Tag 3 carries the range and packet start exactly as stored, before any millisecond
			// scaling, plus the sample limit.
			IDataNodeWriter writerPacketTime = service.AddDataTag(3, ContentAlignment.Align40);
			writerPacketTime.Write(litimestampFrom);
			writerPacketTime.Write(litimestampTo);
			writerPacketTime.Write(liabsPacketStart);
			writerPacketTime.Write(iCountSamplesToRead);	// Server gibt maximale anzahl Samples im reply zurück

			// enthält die Variablennamen die vom Client angezeigt werden
			// Aus diesen werden die Samples vom Server berücksichtigt
			Dictionary<string, object> dictClientVar = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

			int iCountVariables = 0;
			PELTELOR.ElreVia.VisualElem.ITraceMgrVariable[] variables = traceMgrPacket.Variables;
			if (variables != null) 
			{
				iCountVariables = variables.Length;
				// Tag 4 carries just the variable count as one byte. The names go into
				// dictClientVar, which later matches the variables in the reply, and are not sent.
				IDataNodeWriter variableInfo = service.AddDataTag(4, ContentAlignment.Align40);
				variableInfo.Write((byte)iCountVariables);

				for (int i=0; i<variables.Length; i++) {
					object val=null;
					// Duplicate names, compared case-insensitively, are stored once.
					if (! dictClientVar.TryGetValue(variables[i].VariableName, out val)) 
					{
						dictClientVar.Add(variables[i].VariableName, null);
					}
				}
				variableInfo.AlignWithFillByte(0);
			}

			IServiceReader reader = _onlineDevice.ExecuteService(service);

			// Den Plots die Length mitteilen, damit später die min. und max. Werte korrekt ermittelt werden
			if (plotDataSource != null)
			{
				for(int i=0; i<plotDataSource.Length; i++)
				{
					plotDataSource[i].SetLastUsedIndex(-1, _globalContext);
				}
			}
			long[] plitimeStamps = null;
			
			TrendStructTraceConfigurationEntry[] paTraceConfigEntries = null;

			int iCountSamples = 0;
			short sTracecontrolsCountVariablesUsed = 0;

			// Raw timestamps are divided by this value: 1000 in millisecond mode, e.g. 7,250,000
			// becomes 7,250, and 1 in microsecond mode.
			long lDivider = 1000;
			if (bMicroseconds)
			{
				lDivider = 1;
			}

			int iErrorCode = 0;
			int iCountBytes = 0;
			byte[] pucValidityInfo = null;

			int iValidityIndex = 0;
			try
			{
				IServiceTagEnumerator serviceTagEnumeratorFirstLevel = null;
				IServiceTagReader serviceTagReaderFirstLevel = null;
				int iVariableIndex = 0;
				// Tags are handled as they arrive. The sample tag 7 uses the count, entries,
				// timestamps and validity bytes parsed earlier from tags 3, 133, 6 and 9.
				foreach (IServiceTagReader currentTag in reader)
				{
					switch (currentTag.TagId)
					{
						case 1:
						{
							iErrorCode = currentTag.ReadUShort();
							break;
						}
						case 10:
						{
							int iVal = currentTag.ReadInt();
							packetDisplay.SetPacketFlags(iVal, null);
							break;
						}
						case 134:
						{
							#region readVariables
							// Tag 134 nests a variable count (tag 3) and one tag 8 per variable
							// with its display settings and name. Each name is looked up in
							// dictClientVar to decide whether the variable is shown.
							serviceTagEnumeratorFirstLevel = currentTag.GetEnumerator();
							iVariableIndex = 0;
							while (serviceTagEnumeratorFirstLevel.MoveNext()) 
							{
								serviceTagReaderFirstLevel = serviceTagEnumeratorFirstLevel.Current;
								switch (serviceTagReaderFirstLevel.TagId) 
								{
									case 3:
									{
										sTracecontrolsCountVariablesUsed = serviceTagReaderFirstLevel.ReadShort();
										break;
									}
									case 8:
									{
										// Tag 8 entries beyond the count or the arrays are skipped
										// but still advance the index.
										if (iVariableIndex < sTracecontrolsCountVariablesUsed && iVariableIndex < variablesDisplay.Length && iVariableIndex < bRelevantVariables.Length)
										{
											string stVariable = string.Empty;
											TraceMgrVariable traceMgrVariable = variablesDisplay[iVariableIndex] as TraceMgrVariable;
											if (traceMgrVariable != null)
											{
												traceMgrVariable.GraphColor = serviceTagReaderFirstLevel.ReadInt();
												traceMgrVariable.GraphType = (EGraphType)serviceTagReaderFirstLevel.ReadShort();
												traceMgrVariable.ActivateMinWarning = (serviceTagReaderFirstLevel.ReadByte() == 0 ? false : true);
												traceMgrVariable.ActivateMaxWarning = (serviceTagReaderFirstLevel.ReadByte() == 0 ? false : true);
												traceMgrVariable.MinWarningArea = serviceTagReaderFirstLevel.ReadInt();
												traceMgrVariable.MaxWarningArea = serviceTagReaderFirstLevel.ReadInt();
												traceMgrVariable.MinColor = serviceTagReaderFirstLevel.ReadInt();
												traceMgrVariable.MaxColor = serviceTagReaderFirstLevel.ReadInt();
												serviceTagReaderFirstLevel.ReadByte();  // Alignment
												serviceTagReaderFirstLevel.ReadShort(); // Alignment
												stVariable = serviceTagReaderFirstLevel.ReadString(Encoding.ASCII);
												traceMgrVariable.VariableName = stVariable;
											}
											// Prüfen, ob ein Variable angezeigt werden soll
											bRelevantVariables[iVariableIndex] = dictClientVar.ContainsKey(stVariable);

										}
										iVariableIndex++;
										break;
									}
									default:
										break;
								}
								
							}
							// Flags past the last reported variable are cleared, so a shorter
							// reply leaves no earlier true values behind.
							while(iVariableIndex<bRelevantVariables.Length)
							{
								bRelevantVariables[iVariableIndex] = false;
								iVariableIndex++;
							}
							visuStructElementCallParamTrace5.Set_paxrelevantvariables(bRelevantVariables);

							#endregion readVariables
							break;
						}
						case 3:
						{
							// Resets the used count and allocates one configuration entry per used
							// variable for tag 133 to fill.
							sTracecontrolsCountVariablesUsed = currentTag.ReadShort();
							paTraceConfigEntries = new TrendStructTraceConfigurationEntry[sTracecontrolsCountVariablesUsed];
							break;
						}
						case 133:
						{
							#region struktur TracemgrConfigEntry lesen
							// Each nested tag 5 gives one variable's flag, type class and bit size
							// in order. An entry is created for every nested tag but filled only
							// by tag 5, and parsing stops once all entries are used.
							serviceTagEnumeratorFirstLevel = currentTag.GetEnumerator();
							iVariableIndex = 0;
							while (serviceTagEnumeratorFirstLevel.MoveNext()) 
							{
								if (paTraceConfigEntries == null || iVariableIndex >= paTraceConfigEntries.Length)
								{
									break;
								}
								paTraceConfigEntries[iVariableIndex] = new TrendStructTraceConfigurationEntry();
								serviceTagReaderFirstLevel = serviceTagEnumeratorFirstLevel.Current;
								switch (serviceTagReaderFirstLevel.TagId) 
								{
									case 5:
									{
										byte bOrderedBitsValues = serviceTagReaderFirstLevel.ReadByte();
										short sVarType = serviceTagReaderFirstLevel.ReadShort();
										byte bBitSize = serviceTagReaderFirstLevel.ReadByte();
										paTraceConfigEntries[iVariableIndex].bRelevantVariable = (0 == bOrderedBitsValues)?false:true;
										paTraceConfigEntries[iVariableIndex].iVarType = sVarType;
										paTraceConfigEntries[iVariableIndex].iVarSize = bBitSize;
										break;
									}
									default:
									{
										break;
									}
								}
								iVariableIndex++;
							}
							#endregion struktur TracemgrConfigEntry lesen
							break;
						}
						case 6:
						{
							iCountSamples = currentTag.ReadInt();
							// Timestamps are 8 bytes each, so the claimed count is clamped to 0
							// and to what the tag still holds. For example, a claim of 100 with
							// 480 bytes left reads 60.
							long lCountSamplesAvailable = currentTag.UnreadContentSize / 8;
							if (iCountSamples < 0)
							{
								iCountSamples = 0;
							}
							else if (iCountSamples > lCountSamplesAvailable)
							{
								iCountSamples = (int)lCountSamplesAvailable;
							}
							plitimeStamps = new long[iCountSamples];
							for (int i=0; i < iCountSamples; i++)
							{
								plitimeStamps[i] = currentTag.ReadLong() / lDivider;
							}
							break;
						}
						case 9:
						{
							// The byte count is clamped in the same way, and the validity walk
							// restarts at the first block.
							iCountBytes = currentTag.ReadInt();
							long lCountBytesAvailable = currentTag.UnreadContentSize;
							if (iCountBytes < 0)
							{
								iCountBytes = 0;
							}
							else if (iCountBytes > lCountBytesAvailable)
							{
								iCountBytes = (int)lCountBytesAvailable;
							}
							// countBytes Anzahl an Bytes für Nullindikatoren	
							pucValidityInfo = currentTag.ReadBytes(iCountBytes);
							iValidityIndex = 0;
							break;
						}
						case 7:
						{
							#region reading bit values
							int iCountBitsValues = currentTag.ReadInt();	// total number of bits 
							int iSample = 0;
							int iAnzahlBitsValues = 0;
							int iCountPlots = (plotDataSource != null) ? plotDataSource.Length : 0;
							// Limits the per-sample walk to the smallest of the used count, the
							// entry array, the flag array and the plot count.
							int iCountEntries = Math.Max((int)sTracecontrolsCountVariablesUsed, 0);
							iCountEntries = Math.Min(iCountEntries, (paTraceConfigEntries != null) ? paTraceConfigEntries.Length : 0);
							iCountEntries = Math.Min(iCountEntries, Math.Min(bRelevantVariables.Length, iCountPlots));
							int iCountAllVariables = Math.Min(iCountVariables, iCountPlots);
							// Stops after the last timestamp or once the summed bit sizes reach
							// the bit total announced by the tag.
							while ((iSample < iCountSamples) &&
									(iSample < plitimeStamps.Length) &&
									(iAnzahlBitsValues < iCountBitsValues))
							{
								bool bAreAllVariablesNULL = AreAllVariablesNULL(pucValidityInfo, iCountBytes, iValidityIndex);
								for (iVariableIndex = 0; iVariableIndex < iCountEntries; iVariableIndex++)
								{
									float fVal = fNullValue;
									bool bIsVariableNull=false;
									// Entries not flagged in tag 133 read nothing from the packed
									// data and are added with the null value.
									if (paTraceConfigEntries[iVariableIndex].bRelevantVariable)
									{
										// Nur von der SPS zurückgelieferten samples verwenden
										if ((paTraceConfigEntries[iVariableIndex].iVarSize + 7) / 8 <= currentTag.UnreadContentSize)
										{
											// The size test rounds bits up to bytes, e.g. 1 bit
											// needs 1 byte and 16 bits need 2. With too few bytes
											// left the null value is kept.
											fVal = ReadVariableValue(currentTag, paTraceConfigEntries[iVariableIndex].iVarType);
										}

										// Values of variables the client does not show are still
										// read, which keeps the read position in step with the
										// packed data, but they are replaced by the null value.
										if (bRelevantVariables[iVariableIndex])	
										{
											// Wenn alle Variablen NULL sind, dann ist die einzelne Variable auch NULL
											if (bAreAllVariablesNULL)	
											{
												fVal = fNullValue;
											}
											else
											{
												// A variable marked null in the validity block gets
												// no sample at this timestamp, whereas a hidden
												// variable gets the null value.
												bIsVariableNull = IsVariableNull(pucValidityInfo , iCountBytes, iValidityIndex, iVariableIndex);
											}
										} 
										else
										{
											fVal = fNullValue;
										}
										// The bit total grows only for entries that are present in
										// the packed data.
										iAnzahlBitsValues += paTraceConfigEntries[iVariableIndex].iVarSize;
									}
									// Die anzuzeigenden Samples werden hinzugefügt
									if(!bIsVariableNull)
									{
										((IVisuTracePlotData2)plotDataSource[iVariableIndex]).AddSample(plitimeStamps[iSample], fVal, _globalContext);
									}
								}
								// Alle nicht angezeigten Samples auch hinzufügen, da der bisherige Client auch aus
								// diesen Daten die anzuzeigenden Daten 
								for (iVariableIndex = Math.Max((int)sTracecontrolsCountVariablesUsed, 0); iVariableIndex < iCountAllVariables; iVariableIndex++)
								{
									((IVisuTracePlotData2)plotDataSource[iVariableIndex]).AddSample(plitimeStamps[iSample], fNullValue, _globalContext);
								}
								iSample++;
								// Moves to the next sample's block: the count byte plus that many
								// bytes, so a count of 2 at index 0 moves to 3. When the count
								// plus one is not below the total byte count, the validity data is
								// dropped and later samples are treated as valid.
								if (pucValidityInfo != null && iValidityIndex < iCountBytes)
								{
									byte iValidityMask = pucValidityInfo[iValidityIndex];
									if ((iValidityMask + 1)  < iCountBytes)
									{
										iValidityIndex = iValidityIndex + iValidityMask + 1;
									}
									else
									{
										pucValidityInfo = null;
									}
								}
							}
							#endregion reading bit values
							break;
						}
						default:
							break;
					}
				}
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
			// Returns the reply's error code, or 0 if tag 1 was absent; the plot data is filled
			// whatever the code is.
			return iErrorCode;
		}

		#region Versions struct members
		/// <summary>
		/// Per-variable layout from tag 133: whether its values are in the packed data, its type
		/// class and its size in bits.
		/// </summary>
		internal struct TrendStructTraceConfigurationEntry
		{
			internal bool bRelevantVariable;
			internal short iVarType;
			internal short iVarSize;
		}
		#endregion Versions struct members
	}
}
