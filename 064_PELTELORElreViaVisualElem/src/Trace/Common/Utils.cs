using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.VisualElem.Trace.Common
{
	#region Class Utils

	/// <summary>
	/// Utility class providing methods needed for tracing
	/// </summary>
	internal static class Utils
	{
		/// <summary>
		/// Instantiates certain objects or services that can be found via their guid.
		/// </summary>
		/// <param name="gdType">Defines which object or service is to be instantiated.</param>
		/// <returns>Returns an instance of the desired object or service type.</returns>
		internal static T CreateInst<T>(Guid gdType)
		{
			// The cast throws InvalidCastException when the created instance does not implement T,
			// unlike the lazy properties below, which use "as".
			return (T)ComponentManager.Singleton.CreateInstance(gdType);
		}

		/// <summary>
		/// Creates an IECEditor and adds it to a container, which is often a panel. Also sets some properties of the editor.
		/// </summary>
		/// <param name="panel">Contains the newly created editor.</param>
		/// <param name="textChanged">This event is raised when the user changes the text.</param>
		/// <param name="bEnableIntelliSense">If true, then intelli sense is added to the editor.</param>
		/// <param name="callback">The delegate for IEC intelli sense</param>
		/// <returns>Returns the created editor.</returns>
		internal static ISingleLineIECTextEditor6 CreateIECEditor(Panel panel, EventHandler textChanged, bool bEnableIntelliSense, IInputAssistantCategory[] inputAssistantCategories, IntelliSenseItemsCallback callback)
		{
			// Font and colors are copied from the panel before the panel's own back color is
			// changed, so the editor keeps the panel's original colors.
			ISingleLineIECTextEditor6 editor = Utils.CreateInst<ISingleLineIECTextEditor6>(GUID_SINGLELINEIECTEXTEDITOR);
			editor.AcceptsEnter = false;
			editor.AcceptsTab = false;
			editor.AcceptsEscape = false;
			editor.InputAssistantCategories = inputAssistantCategories;
			editor.Font = panel.Font;
			editor.BackColor = panel.BackColor;
			editor.ForeColor = panel.ForeColor;
			editor.Text = string.Empty;//fill the control lately with #-variables only, because of temporary variables by IntelliSense
			if (bEnableIntelliSense)
			{
				editor.SetIntelliSenseItemsCallback(callback);
			}
			editor.Control.Dock = DockStyle.Fill;
			editor.TextChanged += textChanged;
			// The panel turns white only after its colors were copied; the one-pixel top padding
			// then shows as a white strip above the docked editor.
			panel.BackColor = Color.White;
			panel.DockPadding.Top = 1;
			panel.Controls.Add(editor.Control);
			
			return editor;
		}

		internal static bool ParseUInt(string stValue, out uint ui)
		{
			// NumberStyles.None allows digits only, so "+5", " 5", "1,000", an empty string and
			// values above uint.MaxValue all return false.
			return uint.TryParse(stValue, NumberStyles.None, NumberFormatInfo.InvariantInfo, out ui);
		}

		internal static ITraceConfigurationUtilities TraceConfigurationUtilities
		{
			get
			{
				// Created on first access and cached; if the instance does not implement the
				// interface, "as" yields null, nothing is cached and creation is tried again next
				// time.
				if(null == s_TraceConfigurationUtilities)
				{
					s_TraceConfigurationUtilities = ComponentManager.Singleton.CreateInstance(GUID_TRACE_CONFIGURATION_UTILITIES) as ITraceConfigurationUtilities;
				}

				return s_TraceConfigurationUtilities;
			}
		}

		internal static IObjectManagerUtilities3 ObjectManagerUtilities3
		{
			get
			{
				if(null == s_ObjectManagerUtilities3)
				{
					s_ObjectManagerUtilities3 = ComponentManager.Singleton.CreateInstance(GUID_OBJECT_MANAGER_UTILITIES) as IObjectManagerUtilities3;
				}

				return s_ObjectManagerUtilities3;
			}
		}

		/// <summary>
		/// Milliseconds wins when both flags are set, and no flag at all also counts as
		/// milliseconds; true only when MicroSeconds is set without MilliSeconds.
		/// </summary>
		internal static bool IsResolutionMicroseconds(ITraceMgrPacket traceMgrPacket)
		{
			PacketFlags flags = traceMgrPacket.PacketFlags;
			Resolution resolution = Resolution.MilliSeconds;
			if ((flags & (PacketFlags.MilliSeconds)) != 0)
			{
				resolution = Resolution.MilliSeconds;
			}
			else if ((flags & (PacketFlags.MicroSeconds)) != 0)
			{
				resolution = Resolution.MicroSeconds;
			}

			return Resolution.MicroSeconds == resolution;
		}

		/// <summary>
		/// Calculates the buffer size of a trace depending on the duration of the time axis, the cycle time
		/// of the selected task and the "every nth cycle" value entered by the user.
		/// </summary>
		/// <param name="ulTimeAxisDurationMicros">The range of the time axis that is measured in microseconds.</param>
		/// <param name="ulTaskCycleTimeMicros">The cycle time of the task measured in microseconds.</param>
		/// <param name="ulMeasureEveryNthCycle">Value of "every nth cycle" that is entered by the user.</param>
		/// <param name="traceMgrPacketWorkingCopy">A working copy of the trace packet.</param>
		/// <returns>Returns the calculated buffer size.</returns>
		internal static ulong? CalculateBufferSize(ulong ulTimeAxisDurationMicros, ulong? ulTaskCycleTimeMicros, ulong ulMeasureEveryNthCycle, ITraceMgrPacket traceMgrPacketWorkingCopy)
		{
			// Without a cycle time the packet is left unchanged and null is returned.
			if(ulTaskCycleTimeMicros.HasValue)
			{
				double ulFactor = ulMeasureEveryNthCycle;//default
				double ulCycleTimeInMicros = ulTaskCycleTimeMicros.Value;
				// Example: a 10,000,000 µs axis, a 10,000 µs cycle and every 2nd cycle give
				// ceil(10,000,000 / 20,000) + 1 = 501 entries.
				double ulBufferSize = Math.Ceiling((double)ulTimeAxisDurationMicros / (ulFactor * ulCycleTimeInMicros)) + 1;
				if (ulBufferSize > uint.MaxValue)
				{
					ulBufferSize = uint.MaxValue;
				}
				uint uiBufferSize = (uint)ulBufferSize;
				// The same count is written to both the per-variable buffer and the buffer
				// entries.
				traceMgrPacketWorkingCopy.BufferPerVariable = uiBufferSize;
				traceMgrPacketWorkingCopy.BufferEntries = uiBufferSize;
				return uiBufferSize;
			}
			return null;
		}

		/// <summary>
		/// Returns the time axis span in microseconds; the fractional part is truncated by the
		/// final cast.
		/// </summary>
		internal static ulong GetTimeAxisRange(IAxisSettings axisSettingsX, bool bMicroseconds)
		{
			double dblTotalTimeSpanMicros = 0;
			switch (axisSettingsX.Mode)
			{
				case EAxisScaleMode.e_AxisScaleAutomatic:
				{
					// Automatic and MinMax both take MaxVal - MinVal; any mode not listed leaves
					// the span at 0.
					dblTotalTimeSpanMicros = axisSettingsX.MaxVal - axisSettingsX.MinVal;
					break;
				}
				case EAxisScaleMode.e_AxisScaleMinMax:
				{
					dblTotalTimeSpanMicros = axisSettingsX.MaxVal - axisSettingsX.MinVal;
					break;
				}
				case EAxisScaleMode.e_AxisScaleValues:
				{
					dblTotalTimeSpanMicros = axisSettingsX.Range;
					break;
				}
			}
			if (false == bMicroseconds)
			{
				// Millisecond axes are scaled, e.g. a span of 10,000 ms becomes 10,000,000 µs.
				dblTotalTimeSpanMicros = dblTotalTimeSpanMicros * 1000.0;
			}
			return (ulong)dblTotalTimeSpanMicros;
		}

		internal static ITaskObject[] DetermineAllTasksOfApplication(int iProjectHandle, Guid gdApplication)
		{
			ITaskObject[] allTasks = null;

			IObjectManagerUtilities objectManagerUtilities = ObjectManagerUtilities3;

			IList<IObject> allTaskConfigObjects = objectManagerUtilities.GetAllObjects(iProjectHandle, typeof(ITaskConfigObject), gdApplication);
			Guid gdParentTaskConfigGuid = Guid.Empty;
			// A parent task configuration is only taken when exactly one exists; with none or
			// several the search runs with Guid.Empty as parent.
			if (1 == allTaskConfigObjects.Count)
			{
				gdParentTaskConfigGuid = allTaskConfigObjects[0].MetaObject.ObjectGuid;
			}

			IList<IObject> allTasksAsIObjectList = objectManagerUtilities.GetAllObjects(iProjectHandle, typeof(ITaskObject), gdParentTaskConfigGuid);
			// Never returns null: no tasks gives an empty array.
			if( (null != allTasksAsIObjectList) && (0 < allTasksAsIObjectList.Count) )
			{
				allTasks = new ITaskObject[allTasksAsIObjectList.Count];
				for( int iIndex = 0; iIndex < allTasksAsIObjectList.Count; iIndex++ )
				{
					// The cast throws InvalidCastException if a found object does not implement
					// ITaskObject.
					allTasks[iIndex] = (ITaskObject)allTasksAsIObjectList[iIndex];
				}
			}
			else
			{
				allTasks = new ITaskObject[0];
			}
			
			return allTasks;
		}

		/// <summary>
		/// Returns the first task whose name equals stTaskName by case-sensitive ordinal
		/// comparison, or null; allTasks must not be null.
		/// </summary>
		internal static ITaskObject FindTaskByName(string stTaskName, ITaskObject[] allTasks)
		{
			ITaskObject foundTask = null;
			bool bTaskFound = false;

			int iIndex = 0;
			while (false == bTaskFound && iIndex < allTasks.Length)
			{
				if (allTasks[iIndex].MetaObject.Name.Equals(stTaskName))
				{
					bTaskFound = true;
					foundTask = allTasks[iIndex];
				}
				else
				{
					iIndex++;
				}
			}
			
			return foundTask;
		}

		/// <summary>
		/// Returns the device object of the PLC device (first found in the current project ONLY) which is hosting the application
		/// with the given guid.
		/// </summary>
		/// <param name="iProjectHandle">Project handle to work with.</param>
		/// <param name="gdApplication">Guid of the application which is target of the trace configuration.</param>
		/// <returns>The device object of the PLC device (first found in the current project ONLY) which is hosting the application
		/// with the given guid. <code>null</code> if not found.</returns>
		internal static IDeviceObject GetDeviceObject(int iProjectHandle, Guid gdApplication)
		{
			IObjectManagerUtilities objectManagerUtilities = ObjectManagerUtilities3;

			// Null when no owning device object is found for the application.
			IMetaObjectStub foundObject = objectManagerUtilities.FindOwningObject(iProjectHandle, gdApplication, typeof(IDeviceObject));
			if (null != foundObject)
			{
				IMetaObject rawDeviceObject = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, foundObject.ObjectGuid);
				return rawDeviceObject.Object as IDeviceObject;
			}

			return null;
		}

		/// <summary>
		/// Returns the task cycle time in microseconds for all task types (cyclic, interrupt, external)
		/// </summary>
		/// <param name="stTaskName">The task name</param>
		/// <param name="allTasks">All tasks</param>
		/// <param name="iProjectHandle">Project handle to work with</param>
		/// <param name="gdApplication">Guid of the application which is target of the trace configuration</param>
		/// <returns>Cycle time in microseconds</returns>
		internal static ulong? GetTaskCycleTimeMicros(string stTaskName, ITaskObject[] allTasks, int iProjectHandle, Guid gdApplication)
		{
			// A cyclic task uses the trace utilities; a task that exists but is not cyclic returns
			// null without asking the providers.
			ITaskObject taskObject = FindTaskByName(stTaskName, allTasks);
			if (null != taskObject && (KindOfTask.Cyclic == taskObject.KindOf))
			{
				return TraceConfigurationUtilities.TaskCycleTimeMicros(taskObject);
			}
			else if (null == taskObject)
			{
				//Check if backward compatibilty is necessary, i.e. a plugin has been registered which 
				//provides an ISystemTaskCycleTimeProvider lookup (Version 1)
				IDeviceObject deviceObject = GetDeviceObject(iProjectHandle, gdApplication);
				if (null != deviceObject)
				{
					Guid gdDevice = deviceObject.MetaObject.ObjectGuid;
					ComponentManager plugInManager = ComponentManager.Singleton;
					PlugInCache plugInCache = plugInManager.PlugInCache;
					IList<Guid> monitorTypesV1 = plugInCache.GetTypesFast(typeof(ISystemTaskCycleTimeProvider).FullName, null);
					// The first provider that returns a value wins; the order is the one delivered
					// by the plug-in cache.
					foreach (Guid gdMonitorV1 in monitorTypesV1)
					{
						ISystemTaskCycleTimeProvider systemTaskCycleTimeProvider = (ISystemTaskCycleTimeProvider)plugInManager.CreateInstance(gdMonitorV1);
						ulong? ulSystemTaskCycleTimeMicros = systemTaskCycleTimeProvider.GetCycleTimeMicros(iProjectHandle, gdDevice, stTaskName);
						if (ulSystemTaskCycleTimeMicros.HasValue)
						{
							return new ulong?(ulSystemTaskCycleTimeMicros.Value);
						}
					}
				}
			}

			return null;
		}
		
		/// <summary>
		/// Flag bits: italic 1, bold 2, underline 4, strikeout 8; e.g. Bold | Underline gives 6.
		/// Both overloads must yield the same bits for the same style.
		/// </summary>
		internal static ushort GetFontFlags(FontStyle style)
		{
			ushort uiFontFlags = 0;
			if ((style & FontStyle.Italic) != 0)
			{
				uiFontFlags |= VISU_FONT_ITALIC;
			}
			if ((style & FontStyle.Bold) != 0)
			{
				uiFontFlags |= VISU_FONT_BOLD;
			}
			if ((style & FontStyle.Underline) != 0)
			{
				uiFontFlags |= VISU_FONT_UNDERLINE;
			}
			if ((style & FontStyle.Strikeout) != 0)
			{
				uiFontFlags |= VISU_FONT_STRIKEOUT;
			}
			return uiFontFlags;
		}

		internal static ushort GetFontFlags(Font font)
		{
			ushort uiFontFlags = 0;
			if (font.Italic)
			{
				uiFontFlags |= VISU_FONT_ITALIC;
			}
			if (font.Bold)
			{
				uiFontFlags |= VISU_FONT_BOLD;
			}
			if (font.Underline)
			{
				uiFontFlags |= VISU_FONT_UNDERLINE;
			}
			if (font.Strikeout)
			{
				uiFontFlags |= VISU_FONT_STRIKEOUT;
			}
			return uiFontFlags;
		}

		/// <summary>
		/// Inverse of GetFontFlags; bits above 8 are ignored.
		/// </summary>
		internal static FontStyle GetFontStyle(uint uiFontFlags)
		{
			FontStyle style = FontStyle.Regular;
			if ((uiFontFlags & VISU_FONT_ITALIC) != 0)
			{
				style |= FontStyle.Italic;
			}
			if ((uiFontFlags & VISU_FONT_BOLD) != 0)
			{
				style |= FontStyle.Bold;
			}
			if ((uiFontFlags & VISU_FONT_UNDERLINE) != 0)
			{
				style |= FontStyle.Underline;
			}
			if ((uiFontFlags & VISU_FONT_STRIKEOUT) != 0)
			{
				style |= FontStyle.Strikeout;
			}
			return style;
		}

		private static IStyleUtilities StyleUtilities
		{
			get
			{
				if (null == s_StyleUtilities)
				{
					s_StyleUtilities = CreateInst<IStyleUtilities>(GUID_STYLE_UTILITIES);
				}

				return s_StyleUtilities;
			}
		}

		internal static IVisualizationStyle GetVisualizationStyle(int iProjectHandle, Guid gdVisualization, out string stStyleNotInstalled)
		{
			return StyleUtilities.DeriveStyle(iProjectHandle, gdVisualization, out stStyleNotInstalled);
		}

		/// <summary>
		/// Keeps only entries whose value is a Color and that lack the "Hide" attribute; null when
		/// no style could be derived.
		/// </summary>
		internal static ICollection<IVisualizationStyleEntry> GetStyleColors(int iProjectHandle, Guid gdVisualization, out string stStyleNotInstalled)
		{
			IVisualizationStyle visualizationStyle = StyleUtilities.DeriveStyle(iProjectHandle, gdVisualization, out stStyleNotInstalled);

			if (null != visualizationStyle)
			{
				ICollection<IVisualizationStyleEntry> styleColors = StyleUtilities.FilterStyleEntries(visualizationStyle, VisualizationStyleEntryType.Color);

				List<IVisualizationStyleEntry> filteredColors = new List<IVisualizationStyleEntry>();
				foreach (IVisualizationStyleEntry entry in styleColors)
				{
					if (entry.Value is System.Drawing.Color && false == entry.HasAttribute("Hide"))
					{
						filteredColors.Add(entry);
					}
				}

				return filteredColors;
			}

			return null;
		}

		/// <summary>
		/// Keeps only entries whose value is an IVisualizationStyleFont and that lack the "Hide"
		/// attribute; null when no style could be derived.
		/// </summary>
		internal static ICollection<IVisualizationStyleEntry> GetStyleFonts(int iProjectHandle, Guid gdVisualization, out string stStyleNotInstalled)
		{
			IVisualizationStyle visualizationStyle = StyleUtilities.DeriveStyle(iProjectHandle, gdVisualization, out stStyleNotInstalled);

			if (null != visualizationStyle)
			{
				ICollection<IVisualizationStyleEntry> styleFonts = StyleUtilities.FilterStyleEntries(visualizationStyle, VisualizationStyleEntryType.Font);

				List<IVisualizationStyleEntry> filteredFonts = new List<IVisualizationStyleEntry>();
				foreach (IVisualizationStyleEntry entry in styleFonts)
				{
					if (entry.Value is IVisualizationStyleFont && false == entry.HasAttribute("Hide"))
					{
						filteredFonts.Add(entry);
					}
				}

				return filteredFonts;
			}

			return null;
		}

		/// <summary>
		/// styleColors must hold Color values only, as GetStyleColors returns; any other value
		/// makes the casts below throw InvalidCastException.
		/// </summary>
		internal static INamedStyleColor DeriveNamedStyleColor(ICollection<IVisualizationStyleEntry> styleColors, INamedStyleColor color, int iColor)
		{
			string stCustomColorDisplayName = null;
			if(null == color)
			{
				if(null != styleColors)
				{
					foreach(IVisualizationStyleEntry styleEntry in styleColors)
					{
						Color styleColor = (Color)styleEntry.Value;
						// Comparison includes alpha; the first entry with an equal ARGB value
						// supplies the name.
						if(styleColor.ToArgb() == iColor)
						{
							return new NamedStyleColor(styleColor, styleEntry.Key);
						}
					}
				}
				Color c = Color.FromArgb(iColor);
				stCustomColorDisplayName = DetermineDisplayNameForUserDefinedColor(c, styleColors);
				return new NamedStyleColor(c, stCustomColorDisplayName);
			}
			else
			{
				//check, if it is equal to a visualization style entry (the entry can contain the known color with another name -> returns the entry)
				bool bColorFoundInStyle = false;
				if(null != styleColors)
				{
					bool bIsKnownColor = KnownColorFinder.Instance.IsKnownColor(color.CanonicalName);
					foreach(IVisualizationStyleEntry styleEntry in styleColors)
					{
						Color styleColor = (Color)styleEntry.Value;
						// Checked before the value comparison, so a user-defined color named like
						// an entry is kept even if its value differs from the entry.
						if(color.CanonicalName.Equals(styleEntry.Key) && false == bIsKnownColor)
						{//special case: user defined color named like a style entry
							return color;
						}
						// Value and name must both match for the given color to be kept as is.
						if((styleColor.ToArgb() == color.OriginalColor.ToArgb()) && (styleEntry.Key.Equals(color.CanonicalName)))
						{
							bColorFoundInStyle = true;
							break;
						}
					}
				}

				if(bColorFoundInStyle)
				{//color which equals a visualization style entry with the same name
					return color;
				}
					//known color which is not used in the visualization style (e.g. Visualizations targeted to Elrevia 2.3)
				else
				{
					stCustomColorDisplayName = DetermineDisplayNameForUserDefinedColor(color.OriginalColor, styleColors);
					return new NamedStyleColor(color.OriginalColor, stCustomColorDisplayName);
				}
			}
		}

		/// <summary>
		/// Uses the known color name unless another style entry with a different value already
		/// carries that name; otherwise falls back to "(R; G; B)".
		/// </summary>
		private static string DetermineDisplayNameForUserDefinedColor(Color color, ICollection<IVisualizationStyleEntry> styleColors)
		{
			int iColor = color.ToArgb();
			Color knownColor = KnownColorFinder.Instance.FindKnownColor(iColor);
			string stCustomColorDisplayName = GetUserDefinedColorName(color);
			if (Color.Empty != knownColor)
			{//derive the display name from the known color: same color but maybe different display name
				stCustomColorDisplayName = knownColor.ToKnownColor().ToString();
				bool bOtherStyleColorUsesDeterminedKnownDisplayName = false;
				if (null != styleColors)
				{
					foreach (IVisualizationStyleEntry styleEntry in styleColors)
					{
						Color styleColor = (Color)styleEntry.Value;
						if ((styleColor.ToArgb() != iColor) && styleEntry.Key.Equals(stCustomColorDisplayName))
						{//already used for a color with different rgb value
							bOtherStyleColorUsesDeterminedKnownDisplayName = true;
							break;
						}
					}
				}
				if (bOtherStyleColorUsesDeterminedKnownDisplayName)
				{
					stCustomColorDisplayName = GetUserDefinedColorName(color);
				}
			}
			return stCustomColorDisplayName;
		}

		/// <summary>
		/// Tries to find the matching color for the given ARGB value with the highest priority.
		/// </summary>
		/// <param name="visualizationStyle">The visualization's style or <code>null</code> if none is given.</param>
		/// <param name="styleColors">The style colors in the order of the editor (<code>null</code> if not available).</param>
		/// <param name="color">The named color which contains the original color, by which we started to find its effective style color
		/// or <code>null</code> if none is given.</param>
		/// <param name="iColor">The ARGB value of the start color.</param>
		/// <returns>The effective color.</returns>
		internal static Color DeriveEffectiveStyleColor(IVisualizationStyle visualizationStyle, ICollection<IVisualizationStyleEntry> styleColors, INamedStyleColor color, int iColor)
		{
			// Starts from the raw ARGB value, which stays the result when neither a fallback nor a
			// matching style entry applies.
			Color effectiveColor = Color.FromArgb(iColor);
			
			//it is a matching style color or a user defined color with a matching visualization style entry name, so just "touch" the user defined color
			//it is a known color which is not used in the visualization or no matching style color found, so create an user defined color
			INamedStyleColor touchedOrCreatedColor = DeriveNamedStyleColor(styleColors, color, iColor);
			if(null != touchedOrCreatedColor)
			{
				if (null == visualizationStyle)
				{
					if(null != touchedOrCreatedColor.FallbackValue && touchedOrCreatedColor.FallbackValue is uint)
					{
						// The unchecked int cast keeps the bit pattern, so opaque colors above
						// int.MaxValue become the negative ARGB values Color.FromArgb expects.
						effectiveColor = Color.FromArgb((int)Convert.ToUInt32(touchedOrCreatedColor.FallbackValue));
					}
				}
				else
				{
					IVisualizationStyleEntry matchingEntry = null;
					if (visualizationStyle.TryGetEntry(touchedOrCreatedColor.CanonicalName, out matchingEntry))
					{
						// An entry whose value is not a Color leaves the raw value in place.
						if(matchingEntry.Value is Color)
						{
							effectiveColor = (Color)matchingEntry.Value;
						}
					}
				}
			}
			return effectiveColor;
		}
		
		/// <summary>
		/// Derives the CPA color array for the property view color edit from the current named style color from the trace record
		/// </summary>
		/// <param name="color">The current named style color from the trace record</param>
		/// <returns>Color array for the property view color edit</returns>
		internal static object[] DeriveNamedColorArrayFromNamedStyleColor(INamedStyleColor color)
		{
			//set CurrentColorName and ListTextWhenNoEntrySelected to the canonical name:
			//  if the color is a known color, then the known color name is used, which 
			//  is always in english and unique
			//  handling of user defined colors without style color entry, which is not possible in SCF: the canonical
			//  name is used for the ListTextWhenNoEntrySelected property and the CurrentColorName, because the user
			//  can enter the color via the cpa text edit field
			//  handling of standard colors whose style entry is renamed: If the user adds the trace via CPA context menu,
			//  then GDP uses ListTextWhenNoEntrySelected and CurrentColorName to read the original color -> canonical name is mandatory

			return new object[] {color.OriginalColor, color.CanonicalName, color.CanonicalName};
		}

		/// <summary>
		/// Derives the current named style color from the names of the colored entry and the original color value
		/// </summary>
		/// <param name="namedColor">Named color values which are set in SetColoredEntryValues.</param>
		/// <returns>current named style color</returns>
		internal static INamedStyleColor DeriveNamedStyleColorFromNamedColorArray(object[] namedColor)
		{
			// Expects the layout built by DeriveNamedColorArrayFromNamedStyleColor: [0] Color, [1]
			// string; index 2 is not read. Other types throw InvalidCastException.
			return new NamedStyleColor((Color)namedColor[0], (string)namedColor[1]);
		}

		internal static string GetUserDefinedColorName(Color color)
		{
			// Alpha is not part of the name, e.g. (255; 128; 0).
			return string.Format("({0}; {1}; {2})", color.R, color.G, color.B);
		}

		/// <summary>
		/// Checks whether a visualization element is a trend					
		/// </summary>
		/// <param name="visualElem">The visualization element to check</param>
		/// <returns>true, if the visualization element is a trend</returns>
		internal static bool IsTrendElement(IVisualElem visualElem)
		{
			// Null gives false; the type name comparison ignores case.
			return null != visualElem && StringComparer.InvariantCultureIgnoreCase.Equals(visualElem.TypeName, VISU_FB_TREND_TYPE_NAME);
		}

		#region fields

		private static ITraceConfigurationUtilities s_TraceConfigurationUtilities;

		private static IObjectManagerUtilities3 s_ObjectManagerUtilities3;

		private static IStyleUtilities s_StyleUtilities;

		/// <summary>Guid of the single line IEC editor for trace variables.</summary>
		private static readonly Guid GUID_SINGLELINEIECTEXTEDITOR = new Guid("{CAA263F7-7301-49c4-8777-36D1300AFBB5}");

		/// <summary>Guid of the trace configuration utilities</summary>
		private static readonly Guid GUID_TRACE_CONFIGURATION_UTILITIES = new Guid("{0FAC7459-BBB2-4E42-9D8A-13D126A09D40}");

		/// <summary>Guid of the object manager utilities</summary>
		internal static readonly Guid GUID_OBJECT_MANAGER_UTILITIES = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");

		/// <summary>Guid of the style utilities</summary>
		internal static readonly Guid GUID_STYLE_UTILITIES = new Guid("{7E7C31CB-C794-49bf-9B2C-A600D0E832E8}");

		/// <summary>
		/// Each flag must stay a distinct single bit so that combinations round-trip through
		/// GetFontFlags and GetFontStyle.
		/// </summary>
		private const ushort VISU_FONT_ITALIC = 1;
		private const ushort VISU_FONT_BOLD = 2;
		private const ushort VISU_FONT_UNDERLINE = 4;
		private const ushort VISU_FONT_STRIKEOUT = 8;

		private const string VISU_FB_TREND_TYPE_NAME = "VisuFbElemTrend";

		#endregion
	}
	#endregion //class Utils
}
