/*
 * Reads the project's alarm classes and alarm groups once, at construction, and writes them as XML
 * for the web visualization. Both lists come from one serialized configuration string passed
 * through the alarm manager toolkit, and any error text goes to the shared XML generator. Export
 * writes the classes first and then the groups. Alarm expressions and latch variables are
 * converted into RPN snippets by a single RPNGenerator that is bound to the application.
 * GetTextLists gathers the text lists that the groups refer to, so the caller can export them as
 * well.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TextList;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization.Alarms
{
    internal sealed class AlarmConfigurationExporter : AlarmCommon
    {
        /// <summary>
        /// Filled only by the constructor and read by Export and GetTextLists; it stays empty,
        /// never null, when the toolkit returns no array.
        /// </summary>
        private List<IAlarmClassObject> _alarmClasses;

        private List<IAlarmGroupObject> _alarmGroups;

        /// <summary>
        /// One generator serves every AppendRpn call of this exporter, so anything it accumulates
        /// is shared across all alarms.
        /// </summary>
        private RPNGenerator _rpnGenerator;
        private Guid _gdApplication;

        /// <summary>
        /// Classes and groups are resolved from the same serialized string; an error from the first
        /// lookup does not stop the second, and a null out array simply leaves that list empty.
        /// </summary>
        internal AlarmConfigurationExporter(Guid gdApplication, int iProjectHandle, IWebVisualizationXmlGenerator2 xmlGenerator)
            : base(iProjectHandle, xmlGenerator)
        {
            _alarmClasses = new List<IAlarmClassObject>();
            _alarmGroups = new List<IAlarmGroupObject>();
            _gdApplication = gdApplication;
            _rpnGenerator = new RPNGenerator(gdApplication);

            IAlarmManagerToolkit alarmManagerToolkit = AlarmManagerToolkit;
            IAlarmTableComplexElementDelegate alarmTableComplexElementDelegate = GetAlarmTableComplexElementDelegate(null);
            IMetaObjectStub metaObjectStub = alarmTableComplexElementDelegate.GetApplication(gdApplication, iProjectHandle);

            IAlarmClassObject[] ialarmClassObjects = null;
            IAlarmGroupObject[] ialarmGroupObjects = null;
            bool bResolveAllDone = false;
            string serializedAlarmConfig = alarmTableComplexElementDelegate.GetAllValue();
            string strErr = alarmManagerToolkit.DetermineAlarmClasses(serializedAlarmConfig, metaObjectStub, out ialarmClassObjects, out bResolveAllDone);
            if (!String.IsNullOrEmpty(strErr))
            {
                _xmlGenerator.AddError(strErr);
            }

            strErr = alarmManagerToolkit.DetermineAlarmGroups(serializedAlarmConfig, metaObjectStub, out ialarmGroupObjects, out bResolveAllDone);
            if (!String.IsNullOrEmpty(strErr))
            {
                _xmlGenerator.AddError(strErr);
            }

            if (ialarmClassObjects != null)
            {
                _alarmClasses.AddRange(ialarmClassObjects);
            }

            if (ialarmGroupObjects != null)
            {
                _alarmGroups.AddRange(ialarmGroupObjects);
            }
        }

        /// <summary>
        /// True only when there is at least one group and at least one class; for example, three
        /// classes and no groups give false.
        /// </summary>
        internal bool ExistsConfiguration
        {
            get
            {
                return 0 < _alarmGroups.Count && 0 < _alarmClasses.Count;
            }
        }

        /// <summary>
        /// The writer must be positioned where a child element may start; the wrapping element is
        /// closed only after both sections are written.
        /// </summary>
        internal void Export(XmlTextWriter xmlwriter)
        {
            xmlwriter.WriteStartElement("IAlarmConfigurationObject");

            ExportAlarmClasses(xmlwriter);
            ExportAlarmGroups(xmlwriter);

            xmlwriter.WriteEndElement();
        }

        /// <summary>
        /// Each group is handled on its own, so a group whose text list is missing adds an error
        /// and the remaining groups are still collected; a text list shared by two groups appears
        /// twice.
        /// </summary>
        internal ICollection<ITextListObject> GetTextLists()
        {
            List<ITextListObject> textLists = new List<ITextListObject>();

            if (_alarmGroups != null)
            {
                for (int i = 0; i < _alarmGroups.Count; ++i)
                {
                    // The name is read before the try so the error message can name the group
                    // whose text list failed.
                    string stAlarmGroupName = ((IObject)_alarmGroups[i]).MetaObject.Name;
                    try
                    {
                        ITextListObject textList = _alarmGroups[i].TextList;
                        if (textList != null)
                        {
                            textLists.Add(textList);
                        }
                    }
                    catch (TextListNotFoundException)
                    {
                        _xmlGenerator.AddError(String.Format(Strings.TextlistNotFound_Error, stAlarmGroupName));
                    }
                }
            }

            return textLists;
        }

        /// <summary>
        /// An empty class list still produces an empty AlarmClasses element.
        /// </summary>
        private void ExportAlarmClasses(XmlTextWriter xmlwriter)
        {
            if (_alarmClasses != null)
            {
                xmlwriter.WriteStartElement("AlarmClasses");

                foreach (IAlarmClassObject alarmClass in _alarmClasses)
                {
                    xmlwriter.WriteStartElement("IAlarmClassObject");
                    xmlwriter.WriteElementString("Name", ((IObject)alarmClass).MetaObject.Name);
                    xmlwriter.WriteElementString("Priority", XmlConvert.ToString(alarmClass.Priority));
                    // InternalID is written only for classes that also implement
                    // IAlarmClassObject2; other classes omit the element.
                    if (alarmClass is IAlarmClassObject2)
                    {
                        xmlwriter.WriteElementString("InternalID", XmlConvert.ToString(((IAlarmClassObject2)alarmClass).InternalID));
                    }
                    xmlwriter.WriteElementString("AcknowledgeSeparately", XmlConvert.ToString(alarmClass.AcknowledgeSeparately));

                    // The loop covers alarm states 0 through 4, five in all. ExportDisplayOptions
                    // opens the DisplayOptions wrapper at the first non-null options and sets this
                    // flag. The wrapper is closed only when it was opened, so a class with no
                    // options in any state gets no DisplayOptions element.
                    bool bSurroundingTagAdded = false;
                    for (AlarmState alarmState = 0; (int)alarmState <= 4; alarmState += 1)
                    {
                        IDisplayOptions displayOptions = alarmClass.GetDisplayOptions(alarmState);
                        ExportDisplayOptions(xmlwriter, displayOptions, alarmState, ref bSurroundingTagAdded);
                    }
                    if (bSurroundingTagAdded)
                    {
                        xmlwriter.WriteEndElement();
                    }

                    xmlwriter.WriteEndElement();
                }

                xmlwriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes nothing for null options; otherwise writes one IDisplayOptions element tagged
        /// with the state's integer value. It may first open the shared DisplayOptions wrapper,
        /// which the caller closes.
        /// </summary>
        private void ExportDisplayOptions(XmlTextWriter xmlwriter, IDisplayOptions displayOptions, AlarmState state, ref bool bSurroundingTagAdded)
        {
            if (displayOptions != null)
            {
                if (!bSurroundingTagAdded)
                {
                    xmlwriter.WriteStartElement("DisplayOptions");
                    bSurroundingTagAdded = true;
                }

                xmlwriter.WriteStartElement("IDisplayOptions");
                xmlwriter.WriteAttributeString("State", XmlConvert.ToString((int)state));
                xmlwriter.WriteStartElement("Font");
                if (!String.IsNullOrEmpty(displayOptions.FontName))
                {
                    xmlwriter.WriteAttributeString("Name", displayOptions.FontName);
                }
                // Size is written only when positive, so a zero size leaves the attribute out.
                if (0 < displayOptions.FontSize)
                {
                    xmlwriter.WriteAttributeString("Size", XmlConvert.ToString((int)displayOptions.FontSize));
                }
                int iStyle = (int)displayOptions.Style;
                // A style value of 0 is treated as the default and omitted.
                if (iStyle != 0)
                {
                    xmlwriter.WriteAttributeString("Style", XmlConvert.ToString(iStyle));
                }
                // Color is always written. The signed ARGB value is reinterpreted as unsigned, so
                // -65536 is written as 4294901760.
                xmlwriter.WriteAttributeString("Color", XmlConvert.ToString((uint)displayOptions.FontColor.ToArgb()));
                xmlwriter.WriteEndElement();

                // BackgroundColor is written only when a background colour is set.
                INullableColor backgroundColor = displayOptions.BackgroundColor;
                if (backgroundColor != null)
                {
                    xmlwriter.WriteElementString("BackgroundColor", XmlConvert.ToString((uint)backgroundColor.Color.ToArgb()));
                }

                // Transparency data is written only inside Bitmap, so it is dropped when there is
                // no bitmap ID even if Transparent is set.
                if (!String.IsNullOrEmpty(displayOptions.BitmapID))
                {
                    xmlwriter.WriteStartElement("Bitmap");
                    xmlwriter.WriteAttributeString("ID", displayOptions.BitmapID);
                    if (displayOptions.Transparent)
                    {
                        xmlwriter.WriteAttributeString("Transparent", "true");
                        // The local variable is reused here for the transparent colour; the
                        // background colour has already been written.
                        backgroundColor = displayOptions.TransparentColor;
                        if (backgroundColor != null)
                        {
                            xmlwriter.WriteAttributeString("TransparentColor", XmlConvert.ToString((uint)backgroundColor.Color.ToArgb()));
                        }
                    }

                    xmlwriter.WriteEndElement();
                }
                xmlwriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Each group gets its name, internal ID, optional text list, generated array name and
        /// alarms. Per-alarm lookup failures are reported, and the rest of the export continues.
        /// </summary>
        private void ExportAlarmGroups(XmlTextWriter xmlwriter)
        {
            if (_alarmGroups != null)
            {
                IAlarmManagerToolkit alarmManagerToolkit = AlarmManagerToolkit;

                xmlwriter.WriteStartElement("AlarmGroups");

                foreach (IAlarmGroupObject alarmgroup in _alarmGroups)
                {
                    xmlwriter.WriteStartElement("IAlarmGroupObject");
                    xmlwriter.WriteElementString("Name", ((IObject)alarmgroup).MetaObject.Name);
                    xmlwriter.WriteElementString("InternalID", XmlConvert.ToString(((IAlarmGroupObject3)alarmgroup).InternalID));
                    try
                    {
                        ITextListObject textList = alarmgroup.TextList;
                        if (textList != null)
                        {
                            xmlwriter.WriteElementString("Textlist", ((IObject)textList).MetaObject.Name);
                        }
                    }
                    catch (TextListNotFoundException)
                    {
                        // GetTextLists reports the missing text list in the same download.
                    }

                    // The toolkit supplies the array name for the group, and it is written without
                    // checking.
                    string stArrayName = alarmManagerToolkit.GetGeneratedArrayName(alarmgroup);
                    xmlwriter.WriteElementString("GeneratedArray", stArrayName);

                    // A null array leaves out the Alarms element, while an empty array writes an
                    // empty one.
                    IAlarm[] alarms = alarmgroup.Alarms;
                    if (alarms != null)
                    {
                        xmlwriter.WriteStartElement("Alarms");

                        for (int i = 0; i < alarms.Length; i++)
                        {
                            xmlwriter.WriteStartElement("IAlarm");
                            xmlwriter.WriteElementString("ID", alarms[i].ID);
                            xmlwriter.WriteElementString("InternalID", XmlConvert.ToString(alarms[i].InternalID));
                            IAlarmClassObject alarmClass = null;
                            try
                            {
                                // If the class cannot be resolved, the error names the missing
                                // class, the AlarmClass element is omitted and the alarm's other
                                // data is still written.
                                alarmClass = alarms[i].GetAlarmClass(_iProjectHandle);
                                xmlwriter.WriteElementString("AlarmClass", ((IObject)alarmClass).MetaObject.Name);
                            }
                            catch (AlarmClassNotFoundException e)
                            {
                                string stError = String.Format(Strings.AlarmClassNotFound_Error, e.AlarmClassName);
                                _xmlGenerator.AddError(stError);
                            }

                            IObservationType iObservationType = alarms[i].ObservationType;

                            // Only expression observations produce ObservedExpression; other
                            // observation types write nothing here.
                            if (iObservationType is IExpressionObservation)
                            {
                                IExpressionObservation ieo = (IExpressionObservation)iObservationType;
                                AppendRpn(xmlwriter, ieo.Expression, "ObservedExpression");
                            }

                            // Latch variables are converted only when set, so an empty or null
                            // name adds no element.
                            if (!String.IsNullOrEmpty(alarms[i].LatchVariable1))
                            {
                                AppendRpn(xmlwriter, alarms[i].LatchVariable1, "LatchVar1");
                            }

                            if (!String.IsNullOrEmpty(alarms[i].LatchVariable2))
                            {
                                AppendRpn(xmlwriter, alarms[i].LatchVariable2, "LatchVar2");
                            }

                            xmlwriter.WriteEndElement();
                        }

                        xmlwriter.WriteEndElement();
                    }

                    xmlwriter.WriteEndElement();
                }

                xmlwriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Each call builds fresh, empty visualization parameters and passes 0 and Guid.Empty to
        /// the generator. Only the RPN snippets are written. The enclosing element appears only
        /// when at least one snippet is produced, so an expression that yields none leaves no
        /// trace.
        /// </summary>
        private void AppendRpn(XmlTextWriter xmlwriter, string stExpression, string stEnclosingTagName)
        {
            ICollection<IXmlSnippet> globalVariablesToAdd = null;
            ICollection<IXmlSnippet> rpnToAdd = null;
            VisualizationParameters visualizationParameters = VisualizationParameters.CreateInstance(String.Empty, new Dictionary<string, IVisualInterfaceVariable>());
            _rpnGenerator.DetermineRPN(stExpression, visualizationParameters, 0, Guid.Empty, _iProjectHandle, out globalVariablesToAdd, out rpnToAdd);
            
            if ((rpnToAdd != null) && (0 < rpnToAdd.Count))
            {
                xmlwriter.WriteStartElement(stEnclosingTagName);
                foreach (IXmlSnippet xmlSnippet in rpnToAdd)
                {
                    xmlSnippet.AppendXmlSnippet(xmlwriter);
                }
                xmlwriter.WriteEndElement();
            }
        }
    }
}
