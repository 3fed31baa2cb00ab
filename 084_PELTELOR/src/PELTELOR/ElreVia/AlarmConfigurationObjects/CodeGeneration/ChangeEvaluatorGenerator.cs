/*
 * Generates a change evaluator function block for an alarm group, implementing the alarm manager's
 * IChangeEvaluator with one HasChanged method. Only alarms whose observation type is Change take
 * part. Each gets a 1-based counter over those alarms, naming its bInitialized and prevVal
 * variables, so the declaration, the FB body and HasChanged must walk the alarms in the same order
 * with the same filter. HasChanged switches on the alarm ID, using names from the shared
 * AlarmEnumGenerator. Its body is built once and cached, and both ContainsCode and GenerateCode
 * read that cache to decide whether anything is emitted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
    /// <summary>
    /// Handles code generation of change evaluator datasource type.
    /// </summary>
    internal sealed class ChangeEvaluatorGenerator : OriginalDataSourceTypeGenerator
    {
        /// <summary>
        /// Used both in the METHOD declaration and as the XML method name.
        /// </summary>
        private const string METHOD_HAS_CHANGED = "HasChanged";

        private AlarmGroupObject _alarmGroupObject;
        /// <summary>
        /// Supplies the enum type name and member names for the CASE labels, so the labels match
        /// the ID enum that this generator produces separately.
        /// </summary>
        private AlarmEnumGenerator _alarmEnumGenerator;
        /// <summary>
        /// Cache for the HasChanged body, where null means not built yet. It is filled on first
        /// read, so later changes to the alarm group are not picked up by this instance.
        /// </summary>
        private string _stMethodHasChangedImplementation;

        /// <summary>Constructor.</summary>
        /// <param name="alarmGroupObject">The alarmgroup object to generate code for.</param>
        /// <param name="alarmEnumGenerator">The enum generator to use to prevent duplicate code generation.</param>
        internal ChangeEvaluatorGenerator(AlarmGroupObject alarmGroupObject, AlarmEnumGenerator alarmEnumGenerator)
        {
            _alarmGroupObject = alarmGroupObject;
            _alarmEnumGenerator = alarmEnumGenerator;
        }

        /// <summary>
        /// Whether there is any code to generate or not.
        /// </summary>
        internal bool ContainsCode
        {
            // False only when the cached body is empty, which happens when Alarms is null. A
            // non-null array with no change alarms still yields a CASE ... END_CASE block and
            // counts as code.
            get { return !string.IsNullOrEmpty(MethodHasChangedImplementation); }
        }

        internal string ChangeEvaluatorFbName
        {
            // Example: a group named "Grp" gives "__Alm_Grp_ChangeEvaluator"; unlike the alarm
            // class FB name, no datasource prefix is added.
            get { return string.Format("{0}{1}_ChangeEvaluator", "__Alm_", _alarmGroupObject.MetaObject.Name); }
        }

        /// <summary>
        /// Creates and retrieves the declaration code of the change evaluator FB.
        /// </summary>
        private string ChangeEvaluatorFbDeclaration
        {
            get
            {
                string stVars = string.Empty;
                string hView = string.Empty;
                StringBuilder sb = new StringBuilder();
                StringBuilder sbView = new StringBuilder();
                IAlarm[] alarms = _alarmGroupObject.Alarms;
                // Counts only change-observed alarms, starting at 1. Example: observation types
                // [Change, other, Change] declare bInitialized1, bInitialized2, prevVal1 and
                // prevVal2.
                int iAlertAlamrIndex = 0;

                if (alarms != null)
                {
                    for (int i = 0; i < alarms.Length; i++)
                    {
                        IObservationType eventConfiguration = alarms[i].ObservationType;
                        if (eventConfiguration != null && ObservationType.Change == eventConfiguration.Type)
                        {
                            iAlertAlamrIndex++;


                            sb.AppendFormat("\tbInitialized{0} : BOOL;\n", iAlertAlamrIndex);
                            // The prevVal lines are typed __LAZY and collected in their own
                            // builder, so all flags are declared before all previous values.
                            sbView.AppendFormat("\tprevVal{0} : __LAZY;\n", iAlertAlamrIndex);
                        }
                    }
                }
                stVars = sb.ToString();
                hView = sbView.ToString();

                // Both blocks go into VAR_STAT. Only the first line of each block gets the leading
                // tab from the template; the other lines keep their own tab.
                return String.Format("{{implicit on}}\r\n"
                                     + "{0}\r\n" //attribute
                                     + "{1}" //pragma containing guid
                                     + "FUNCTION_BLOCK {2} "
                                                            + "IMPLEMENTS {3}IChangeEvaluator\r\n"
                                     + "{{implicit off}}\r\n"
                                     + "VAR_STAT\r\n"
                                     + "\t{4}\r\n"
                                     + "\t{5}\r\n"
                                     + "END_VAR\r\n"
                                     , OriginalDataSourceTypeAttribute
                                     , _alarmGroupObject.MessageGuidPragma
                                     , ChangeEvaluatorFbName
                                     , Utils.ALARM_MANAGER_NAMESPACE_PREFIX
                                     , stVars
                                     , hView);
            }
        }

        /// <summary>
        /// Gets the implementation code of the change evaluator FB.
        /// </summary>
        private string ChangeEvaluatorFbImplementation
        {
            get
            {
                string impl = string.Empty;
                StringBuilder sb = new StringBuilder();
                IAlarm[] alarms = _alarmGroupObject.Alarms;
                // Uses the same counting as the declaration, so prevValN here is the variable
                // declared for the Nth change alarm.
                int iAlertAlamrIndex = 0;

                if (alarms != null)
                {
                    for (int i = 0; i < alarms.Length; i++)
                    {
                        IObservationType eventConfiguration = alarms[i].ObservationType;

                        if (eventConfiguration != null && ObservationType.Change == eventConfiguration.Type)
                        {
                            iAlertAlamrIndex++;

                            string errorPositionPragma = GetErrorPositionPragma(alarms[i]);

                            try
                            {
                                sb.AppendFormat("{0}\r\nprevVal{1} := {2};\r\n"
                                               , errorPositionPragma
                                               , iAlertAlamrIndex
                                               , eventConfiguration.Details);
                            }
                            catch (IncompleteConfigurationException)
                            {
                                sb.Append(Utils.GetPrecompileErrorPragma(Strings.IncompleteAlarmConfiguration_Error));
                            }
                        }
                    }
                }



                impl = sb.ToString();

                return String.Format("{0}{1}\n"
                                     , _alarmGroupObject.MessageGuidPragma
                                     , impl);
            }
        }

        /// <summary>
        /// Creates and retrieves the declaration code of the FB method HasChanged.
        /// </summary>
        private string MethodHasChangedDeclaration
        {
            get
            {
                // The single input uiID uses the alarm manager's ALARM_ID type, and the return
                // type is BOOL.
                return string.Format("{0}METHOD {1} : BOOL\r\n"
                                    + "VAR_INPUT\r\n"
                                    + "\tuiID\t: {2}{3};\r\n"
                                    + "END_VAR\r\n"
                                    , _alarmGroupObject.MessageGuidPragma
                                    , METHOD_HAS_CHANGED
                                    , Utils.ALARM_MANAGER_NAMESPACE_PREFIX
                                    , "ALARM_ID");
            }
        }

        /// <summary>
        /// Gets the implementation code of the change evaluator FB method HasChanged.
        /// </summary>
        private string MethodHasChangedImplementation
        {
            get
            {
                // Built only on first access; later reads by ContainsCode and GenerateCode return
                // the stored string.
                if (_stMethodHasChangedImplementation == null)
                {
                    StringBuilder sb = new StringBuilder();
                    IAlarm[] alarms = _alarmGroupObject.Alarms;

                    if (alarms != null)
                    {
                        string stEnumName = _alarmEnumGenerator.EnumName;

                        sb.AppendLine("CASE uiID OF");
                        int iAlertAlamrIndex = 0;

                        for (int i = 0; i < alarms.Length; i++)
                        {
                            IObservationType eventConfiguration = alarms[i].ObservationType;

                            if (eventConfiguration != null && ObservationType.Change == eventConfiguration.Type)
                            {
                                sb.AppendLine(Utils.GetErrorPositionPragma(alarms[i], AlarmProperty.ID));
                                sb.AppendLine(string.Format("{0}.{1} : ",
                                    stEnumName,
                                    _alarmEnumGenerator.GetEnumMemberName(alarms[i].ID)));


                                string errorPositionPragma = GetErrorPositionPragma(alarms[i]);

                                try
                                {
                                    // The counter advances before Details is read, so a failing
                                    // alarm still uses its number and the rest stay aligned with
                                    // the declaration and the FB body.
                                    iAlertAlamrIndex++;
                                    // On the first call for an alarm, only bInitializedN is set
                                    // and HasChanged is not assigned. Later calls compare the
                                    // previous value with the current expression, and prevValN is
                                    // updated in both cases.
                                    sb.AppendFormat("IF bInitialized{0} THEN\r\n"
                                                    + "\t\t{1}\r\n"
                                                     + "\t\tHasChanged := prevVal{0} <> {2};\r\n"
                                                     + "\tELSE\r\n"
                                                     + "\t\tbInitialized{0} := TRUE;\r\n"
                                                     + "\tEND_IF\r\n"
                                                     + "\t{1}\r\n"
                                                     + "\tprevVal{0} := {2};\r\n"
                                                     , iAlertAlamrIndex
                                                     , errorPositionPragma
                                                     , eventConfiguration.Details);
                                }
                                catch (IncompleteConfigurationException ex)
                                {
                                    sb.Append(_alarmGroupObject.MessageGuidPragma);
                                    if (EditorPosition.Empty != ex.EditorPosition)
                                    {
                                        long wholeEditorPosition = (long)ex.EditorPosition;
                                        sb.Append(Utils.GetErrorPositionPragma((EditorPosition)wholeEditorPosition));
                                    }
                                    sb.Append(Utils.GetPrecompileErrorPragma(Strings.IncompleteAlarmConfiguration_Error));
                                }
                            }
                        }
                        sb.AppendLine("END_CASE;");
                    }
                    _stMethodHasChangedImplementation = sb.ToString();
                }

                return _stMethodHasChangedImplementation;
            }
        }

        /// <summary>
        /// Retrieves the error position pragma for the error message that an alarm has shown its condition fulfilled.
        /// </summary>
        /// <param name="alarm">The alarm to create the pragma for.</param>
        /// <returns>Error position pragma string.</returns>
        private string GetErrorPositionPragma(IAlarm alarm)
        {
            IEditorPositionCalculator editorPositionCalculator = new EditorPositionCalculator();
            int iColumnIndex = Utils.AlarmColumnLookup.GetColumnIndex(AlarmProperty.Condition);
            EditorPosition epAlarm = editorPositionCalculator.CalculateEditorPosition(Utils.ALARM_ARRAY_ELEMENT, alarm.ID.GetHashCode(), (byte)iColumnIndex);
            long wholePosition = 125 | (long)epAlarm;
            string stErrorPositionPragma = Utils.GetErrorPositionPragma((EditorPosition)wholePosition);
            string stMessagePositionPragma = string.Format("{0}{1}", _alarmGroupObject.MessageGuidPragma, stErrorPositionPragma);

            return stMessagePositionPragma;
        }

        /// <summary>
        /// See <see cref="IDataSourceLanguageModelProvider.GenerateLanguageModel(List{List{string}})"/>
        /// </summary>
        internal string GenerateCode(List<List<string>> codeTables)
        {
            // An empty cached body yields an empty string, so neither the FB nor its method is
            // written.
            if (string.IsNullOrEmpty(MethodHasChangedImplementation))
            {
                return string.Empty;
            }

            System.IO.StringWriter sw = null;
            XmlTextWriter tw = null;

            try
            {
                sw = new System.IO.StringWriter();
                tw = new XmlTextWriter(sw);
                // The FB's id is reused as the method's pou-id, linking HasChanged to this FB.
                tw.WriteStartElement("pou");
                tw.WriteAttributeString("id", _alarmGroupObject.LanguageModelData.ChangeEvaluatorGuid.ToString());
                tw.WriteAttributeString("name", ChangeEvaluatorFbName);
                tw.WriteStartElement("interface");
                tw.WriteString(DataSourceHiddenItemAttribute);
                tw.WriteRaw(ChangeEvaluatorFbDeclaration);
                tw.WriteEndElement();

                tw.WriteStartElement("body");
                tw.WriteRaw(ChangeEvaluatorFbImplementation);
                tw.WriteEndElement();

                tw.WriteEndElement();

                tw.WriteStartElement("method");
                tw.WriteAttributeString("id", _alarmGroupObject.LanguageModelData.MethodHasChangedGuid.ToString());
                tw.WriteAttributeString("pou-id", _alarmGroupObject.LanguageModelData.ChangeEvaluatorGuid.ToString());
                tw.WriteAttributeString("name", METHOD_HAS_CHANGED);
                tw.WriteStartElement("interface");
                tw.WriteRaw(MethodHasChangedDeclaration);
                tw.WriteEndElement();
                Utils.AddMethodImplementation(MethodHasChangedImplementation, tw, codeTables);
                tw.WriteEndElement();
            }
            finally
            {
                // The writers are closed in finally even when generation throws, and the
                // accumulated text is returned afterwards.
                if (tw != null)
                    tw.Close();

                if (sw != null)
                    sw.Close();
            }

            return sw.ToString();
        }
    }
}
