/*
 * Generates the structured-text language model for one alarm class as XML. The output is a
 * function block extending the alarm manager's AlarmClass, plus its FB_Init and SetDisplayOptions
 * methods; SetAlarmNotifiables is added for non-datasource generation or compilers below 3.5.1.
 * GenerateLanguageModel drives everything: it builds the FB declaration first, which also hands
 * back the notifiable generators through an out parameter, and later reuses them for the
 * SetAlarmNotifiables body and their own code. Display-option instances are declared and later
 * assigned by walking the same AlarmState range, so declared names and array indices line up. All
 * element ids come from the object's LanguageModelData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DataSourceObject;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
    /// <summary>
    /// Handles code generation of alarm class datasource type.
    /// </summary>
    internal sealed class AlarmClassSTCodeGenerator : AbstractDataSourceLanguageModelProvider
    {
        /// <summary>
        /// Each method name is used both in the generated METHOD declaration and as the name
        /// attribute of its XML method element, so the two always match.
        /// </summary>
        private const string METHOD_SET_ALARM_NOTIFIABLES = "SetAlarmNotifiables";
        private const string METHOD_SET_DISPLAY_OPTIONS = "SetDisplayOptions";
        private const string METHOD_FB_INIT = "FB_Init";
        private const string ATTRIBUTE_DATASOURCE_IGNORE = "{attribute 'DataSourceIgnore'}";

        private AlarmClassObject _alarmClassObject;

        /// <summary>Constructor.</summary>
        /// <param name="alarmClassObject">The alarmclass object to generate code for.</param>
        /// <param name="stPrefix">The prefix to add to generation of the datasource type.</param>
        /// <param name="stAppPath">Applications qualified path.</param>
        /// <param name="dutMembers">DUT Members</param>
        internal AlarmClassSTCodeGenerator(AlarmClassObject alarmClassObject, string stPrefix, string stAppPath, ICollection<IDutEntryMember> dutMembers)
            : base(stPrefix, stAppPath, alarmClassObject, dutMembers)
        {
            _alarmClassObject = alarmClassObject;
        }

        /// <summary>
        /// Qualified FB name of this AlarmClass.
        /// </summary>
        internal string AlarmClassFbName
        {
            // Example: with PrefixForDataSource "P_" and an object named "Warn", the result is
            // "P___Alm_Warn_AlarmClass". The same name is used in the FB declaration and as the
            // pou element's name attribute.
            get { return string.Format("{0}{1}{2}_AlarmClass", PrefixForDataSource, "__Alm_", _alarmClassObject.MetaObject.Name); }
        }

        private void AppendDataSourceIgnoreAttribute(StringBuilder sb)
        {
            if (CompilerVersions.GE_V35_1)
            {
                sb.AppendLine(ATTRIBUTE_DATASOURCE_IGNORE);
            }            
        }

        /// <summary>
        /// Creates and retrieves the declaration code of the generated alarm class FB.
        /// </summary>
        private string GetAlarmClassFbDeclaration(LocalUniqueIdGenerator notificationActionIdGenerator
                                         , out IAlarmNotifableSTCodeGenerator[] alarmNotifableSTCodeGenerators)
        {
            // The out parameter stays null unless at least one notification action yields a
            // generator; the later SetAlarmNotifiables body and the notifiable code loop rely on
            // that null to emit nothing.
            alarmNotifableSTCodeGenerators = null;
            string stAlarmNotifiableDeclaration = string.Empty;
            StringBuilder sbAlarmNotifiableDeclaration = null;
            IAlarmNotificationAction[] notificationActions = _alarmClassObject.NotificationActions;

            if (notificationActions != null)
            {
                List<IAlarmNotifableSTCodeGenerator> listAlarmNotifableSTCodeGenerator = new List<IAlarmNotifableSTCodeGenerator>();
                for (int i = 0; i < notificationActions.Length; i++)
                {
                    // An ID is drawn for every action, including ones the factory turns down, so
                    // dropped actions still consume an ID.
                    String stUniqueID = notificationActionIdGenerator.GetNext(true).ToString();

                    // The factory returns null when the action's executable is not a variable,
                    // call or execute notifiable, and such actions are dropped. The row index
                    // passed here is the position in the unfiltered action array.
                    IAlarmNotifableSTCodeGenerator alarmNotifableSTCodeGenerator = AlarmNotifableSTCodeGeneratorFactory.Instance.GetAlarmNotifableSTCodeGenerator(notificationActions[i]
                                        , i
                                        , _alarmClassObject.MessageGuidPragma
                                        , stUniqueID
                                        , _alarmClassObject.MetaObject.Name);
                    if (alarmNotifableSTCodeGenerator != null)
                    {
                        listAlarmNotifableSTCodeGenerator.Add(alarmNotifableSTCodeGenerator);
                    }
                }

                // Instance names use the index in the filtered list, matching the
                // gen_Notifiables[i] assignments in GetMethodSetAlarmNotifiablesImplementation.
                // Example: three actions with an unsupported middle one give two instances,
                // indices 0 and 1, and an ARRAY[0..1].
                if (0 < listAlarmNotifableSTCodeGenerator.Count)
                {
                    alarmNotifableSTCodeGenerators = listAlarmNotifableSTCodeGenerator.ToArray();

                    sbAlarmNotifiableDeclaration = new StringBuilder();
                    for (int i = 0; i < alarmNotifableSTCodeGenerators.Length; i++)
                    {
                        sbAlarmNotifiableDeclaration.AppendFormat("\t{0} : {1};\r\n"
                                        , alarmNotifableSTCodeGenerators[i].GetInstanceName(i)
                                        , alarmNotifableSTCodeGenerators[i].FbName);
                    }

                    AppendDataSourceIgnoreAttribute(sbAlarmNotifiableDeclaration);

                    sbAlarmNotifiableDeclaration.AppendFormat("\tgen_Notifiables : ARRAY[0..{0}] OF {1}IAlarmNotifiable;\r\n"
                                    , alarmNotifableSTCodeGenerators.Length - 1
                                    , Utils.ALARM_MANAGER_NAMESPACE_PREFIX);
                    stAlarmNotifiableDeclaration = sbAlarmNotifiableDeclaration.ToString();

                }
            }

            // A new builder is started so the notifiable text, already saved in
            // stAlarmNotifiableDeclaration, stays separate from the display-option text.
            sbAlarmNotifiableDeclaration = new StringBuilder();
            // Walks the states from Unacknowledged to Locked by integer value. A state with no
            // display options gets no instance variable. The variable name uses the enum member
            // name, e.g. gen_DisplayOptionsUnacknowledged.
            for (int i = (int)AlarmState.Unacknowledged; i <= (int)AlarmState.Locked; i++)
            {
                AlarmState alarmState = (AlarmState)i;
                IDisplayOptions displayOptions = _alarmClassObject.GetDisplayOptions(alarmState);
                if (displayOptions != null)
                {
                    AppendDataSourceIgnoreAttribute(sbAlarmNotifiableDeclaration);
                    sbAlarmNotifiableDeclaration.AppendFormat("\tgen_DisplayOptions{0} : {1}DisplayOptions;\r\n", alarmState, Utils.ALARM_MANAGER_NAMESPACE_PREFIX);
                }
            }

            AppendDataSourceIgnoreAttribute(sbAlarmNotifiableDeclaration);
            // The pointer array is declared in every case and is indexed by the AlarmState integer
            // values. These are the same indices that SetDisplayOptions assigns, even when no
            // state has options.
            sbAlarmNotifiableDeclaration.AppendFormat("\tgen_DisplayOptions : ARRAY[{0}..{1}] OF POINTER TO {2}DisplayOptions;\r\n"
                                            , (int)AlarmState.Unacknowledged
                                            , (int)AlarmState.Locked
                                            , Utils.ALARM_MANAGER_NAMESPACE_PREFIX);

            string stDisplayOptionsDeclaration = sbAlarmNotifiableDeclaration.ToString();

            return string.Format("{{implicit on}}\r\n"
                                 + "{0}\r\n"//attribute
                                 + "{1}"
                                 + "FUNCTION_BLOCK {2} EXTENDS {3}AlarmClass\r\n"
                                 + "VAR\r\n"
                                 + "{4}\r\n{5}\r\nEND_VAR\r\n"
                                 + "{{implicit off}}\r\n"
                                 , AttributeDataSourceLanguageModelProvider
                                 , _alarmClassObject.MessageGuidPragma
                                 , AlarmClassFbName
                                 , Utils.ALARM_MANAGER_NAMESPACE_PREFIX
                                 , stAlarmNotifiableDeclaration
                                 , stDisplayOptionsDeclaration);
        }

        /// <summary>
        /// Gets the implementation code of the generated alarm class FB.
        /// </summary>
        private string AlarmClassFbImplementation
        {
            get
            {
                return string.Format("{0};\n"
                                     , _alarmClassObject.MessageGuidPragma);
            }

        }

        /// <summary>
        /// Creates and retrieves the declaration code of the alarm class FB method SetAlarmNotifiables.
        /// </summary>
        private string MethodSetAlarmNotifiablesDeclaration
        {
            get
            {
                return string.Format("{0}METHOD {1}\n"
                                     , _alarmClassObject.MessageGuidPragma, METHOD_SET_ALARM_NOTIFIABLES);
            }
        }

        /// <summary>
        /// Gets the implementation code of the alarm class FB method SetAlarmNotifiables.
        /// </summary>
        private string GetMethodSetAlarmNotifiablesImplementation(IAlarmNotifableSTCodeGenerator[] alarmNotifableSTCodeGenerators)
        {
            // Without generators the body is empty, so the method, when it is emitted, does
            // nothing.
            string stMethodSetAlarmNotifiablesImpl = string.Empty;

            if (alarmNotifableSTCodeGenerators != null)
            {
                int iNotifiableCount = alarmNotifableSTCodeGenerators.Length;
                StringBuilder sbMethodSetNotifiables = new StringBuilder();
                for (int i = 0; i < iNotifiableCount; i++)
                {
                    // Example for two generators: gen_Notifiables[0] and [1] are assigned their
                    // instance names, then m_paitfAlarmNotifiables := ADR(gen_Notifiables) and
                    // m_iCountNotifiables := 2 follow.
                    sbMethodSetNotifiables.AppendFormat("gen_Notifiables[{0}] := {1};\r\n"
                                    , i, alarmNotifableSTCodeGenerators[i].GetInstanceName(i));
                }
                string implNotificationActions = sbMethodSetNotifiables.ToString();
                stMethodSetAlarmNotifiablesImpl = string.Format("{0}\r\n"
                                                 + "m_paitfAlarmNotifiables := ADR(gen_Notifiables);\r\n"
                                                 + "m_iCountNotifiables := {1};\r\n"
                                                 , implNotificationActions
                                                 , iNotifiableCount);
            }

            return stMethodSetAlarmNotifiablesImpl;
        }

        /// <summary>
        /// Creates and retrieves the declaration code of the alarm class FB method SetDisplayOptions.
        /// </summary>
        private string MethodSetDisplayOptionsDeclaration
        {
            get
            {
                return string.Format("{0}METHOD {1}\n"
                                     , _alarmClassObject.MessageGuidPragma, METHOD_SET_DISPLAY_OPTIONS);
            }
        }

        /// <summary>
        /// Gets the implementation code of the alarm class FB method SetDisplayOptions.
        /// </summary>
        private string GetMethodSetDisplayOptionsImplementation()
        {
            	StringBuilder sbDisplayOptions = new StringBuilder();

	            // Same state range and same null test as the declaration, so every
	            // gen_DisplayOptions instance referenced here was declared in the FB.
	            for (int i = (int)AlarmState.Unacknowledged; i <= (int)AlarmState.Locked; i++)
	            {
	                AlarmState alarmState = (AlarmState)i;
	                IDisplayOptions displayOptions = _alarmClassObject.GetDisplayOptions(alarmState);
	                if (displayOptions != null)
	                {
	                	string instanceName = string.Format("gen_DisplayOptions{0}", alarmState);
	                	
	                	// point array elem to datasource object
	                    sbDisplayOptions.AppendFormat("\tgen_DisplayOptions[{0}] := ADR({1});\r\n"
	                                                  , i, instanceName);

	                    // init to default and set values if available
	                    if (!string.IsNullOrEmpty(displayOptions.FontName)) {
		                    // Font fields are written only when a font name is present. Size and
		                    // style go out as integers, and the colour goes out as its ARGB value
		                    // reinterpreted as unsigned; e.g. opaque red, ARGB -65536, becomes
		                    // 4294901760.
		                    sbDisplayOptions.AppendFormat("\t{0}.Font.sName := '{1}';\r\n"
		                                                  + "\t{0}.Font.iHeight := {2};\r\n"
		                                                  + "\t{0}.Font.dwFlags := {3};\r\n"
		                                                  + "\t{0}.Font.dwColor := {4};\r\n"
		                                                  , instanceName
		                                                  , displayOptions.FontName
		                                                  , (int)displayOptions.FontSize
		                                                  , (int)displayOptions.Style
		                                                  , (uint)displayOptions.FontColor.ToArgb());
	                    }
	                    
	                    // The background colour is written only when its wrapper object is
	                    // present, using the same unsigned ARGB conversion.
	                    if (null != displayOptions.BackgroundColor) {
		                    sbDisplayOptions.AppendFormat("\t{0}.dwBackgroundColor := {1};\r\n"
		                                                  , instanceName
		                                                  , (uint)displayOptions.BackgroundColor.Color.ToArgb());
	                    }
	                    
	                    if (!string.IsNullOrEmpty(displayOptions.BitmapID)) {
		                    // Bitmap settings are written only for a non-empty bitmap ID. The
		                    // Transparent flag is formatted by bool.ToString, giving True or False
		                    // in the generated text.
		                    sbDisplayOptions.AppendFormat("\t{0}.sBitmapID := '{1}';\r\n"
	                	                              + "\t{0}.xTransparent := {2};\r\n"
	                	                              , instanceName
	                	                              , displayOptions.BitmapID
	                	                              , displayOptions.Transparent
	                	                              );

		                    if (displayOptions.Transparent) {
			                    if (null == displayOptions.TransparentColor) {
			                        int columnDispOptTranspNotSet = Utils.DisplayOptionsColumnLookup.GetColumnIndex(DisplayOptionsProperty.TransparentColor);
			                        // A negative column index from the lookup is clamped to 0 so
			                        // the byte cast cannot wrap; without the clamp, -1 would
			                        // become 255.
			                        if (0 > columnDispOptTranspNotSet)
			                        {
			                            columnDispOptTranspNotSet = 0;
			                        }
			                        // The row is the state's integer value i, which ties the error
			                        // to that state's display-options row.
			                        EditorPosition errorPositionTransparentColor = Utils.EditorPositionCalculator.CalculateEditorPosition(Utils.DISPLAYOPTIONS_ARRAY_ELEMENT, i, (byte)columnDispOptTranspNotSet);
			                        
			                        sbDisplayOptions.Append(_alarmClassObject.MessageGuidPragma);
			                        sbDisplayOptions.AppendLine(Utils.GetErrorPositionPragma(errorPositionTransparentColor));
			                        sbDisplayOptions.AppendLine(Utils.GetPrecompileErrorPragma(Strings.NoTransparentColor_Error));
			                    } else {
				                    sbDisplayOptions.AppendFormat("\t{0}.dwTransparentColor := {1};\r\n"
				                    			, instanceName
				                    			, (uint)displayOptions.TransparentColor.Color.ToArgb());
			                    }
		                    }
	                    }

	                }
	            }
	            
	            // Emitted even when no state had options, so the base pointer always refers to the
	            // array declared in the FB.
	            sbDisplayOptions.AppendLine("\tm_papDisplayOptions := ADR(gen_DisplayOptions);");
            	
            return sbDisplayOptions.ToString();
        }

        /// <summary>
        /// Creates and retrieves the declaration code of the alarm class FB method FB_Init.
        /// </summary>
        private string MethodFbInitDeclaration
        {
            get
            {
                // FB_Init returns BOOL and takes the inputs bInitRetains and bInCopyCode; this
                // text is written raw into the method's interface element.
                return string.Format("{0}METHOD {1} : BOOL\r\n"
                                    + "VAR_INPUT\r\n"
                                    + "\tbInitRetains : BOOL;\r\n"
                                    + "\tbInCopyCode : BOOL;\r\n"
                                    + "END_VAR"
                                    , this._alarmClassObject.MessageGuidPragma
                                    , METHOD_FB_INIT);
            }
        }

        /// <summary>
        /// Gets the implementation code of the alarm class FB method FB_Init.
        /// </summary>
        private string MethodFbInitImplementation
        {
            get
            {
                // True for non-datasource generation or for a compiler below 3.5.1.
                // GenerateLanguageModel uses the same condition to decide whether
                // SetAlarmNotifiables and the notifiable code are emitted, so the call added here
                // has a matching method.
                bool bCompilerOlder35 = !CodegenerationForDataSource || CompilerVersions.LT_V35_1;

                string sSetArchiving = string.Empty;
                if (bCompilerOlder35)
                {
                    // The Archiving value is formatted as True or False.
                    sSetArchiving = string.Format("\t\tSetArchiving({0});", _alarmClassObject.Archiving);
                }

                string sSetAcknowledge = string.Empty;
                if (bCompilerOlder35)
                {
                    // The acknowledge method is written as the enum member name, qualified by the
                    // alarm manager prefix and AcknowledgeMethod.
                    sSetAcknowledge = string.Format("\tSetAcknowledgeMethod({0}AcknowledgeMethod.{1});\r\n"
                                               + "\tSetAcknowledgeSeparately({2});\r\n"
                                               , Utils.ALARM_MANAGER_NAMESPACE_PREFIX
                                               , _alarmClassObject.AcknowledgeMethod
                                               , _alarmClassObject.AcknowledgeSeparately);
                }

                string sSetNotifiables = string.Empty;
                if (bCompilerOlder35)
                {
                    sSetNotifiables = "\t\tSetAlarmNotifiables();";
                }

                // When bCompilerOlder35 is false, the three optional parts are empty but their
                // line breaks remain, leaving blank lines. Priority, name, SetDisplayOptions and
                // the internal ID are set in every case, and the name goes between single quotes.
                return string.Format("\t\tSetPriority({0});\t\r\n"
                                    + "{1}\r\n"
                                    + "{2}\r\n"
                                    + "\tSetName('{3}');\r\n"
                                    + "{4}\r\n" // old notify actions
                                    + "\tSetDisplayOptions();\r\n"
                                    + "\tSetInternalID({5});"
                                    , this._alarmClassObject.Priority
                                    , sSetArchiving
                                    , sSetAcknowledge
                                    , this._alarmClassObject.MetaObject.Name
                                    , sSetNotifiables // old notify action
                                    , this._alarmClassObject.InternalID);
            }
        }

        /// <summary>
        /// See <see cref="AbstractDataSourceLanguageModelProvider.GenerateLanguageModel"/>.
        /// </summary>
        protected override string GenerateLanguageModel(List<List<string>> codeTables)
        {
            // A new ID generator is created for each call, so notifiable IDs start over for each
            // generated model.
            LocalUniqueIdGenerator notificationActionIdGenerator = new LocalUniqueIdGenerator();
            System.IO.StringWriter sw = null;
            XmlTextWriter tw = null;

            try
            {
                IAlarmNotifableSTCodeGenerator[] alarmNotifableSTCodeGenerators = null;
                sw = new System.IO.StringWriter();
                tw = new XmlTextWriter(sw);              
                // Text written with WriteString is XML-escaped, while WriteRaw inserts generated
                // code as-is, so raw declarations and bodies must already fit inside their
                // elements.
                tw.WriteStartElement("pou");
                tw.WriteAttributeString("id", _alarmClassObject.LanguageModelData.FbInstanceGuid.ToString());
                tw.WriteAttributeString("name", AlarmClassFbName);
                tw.WriteStartElement("interface");
                tw.WriteString(DataSourceHiddenItemAttribute);
                tw.WriteString(AttributeDataSourceIgnoreParent);
                // This call must come before the SetAlarmNotifiables method and the notifiable
                // loop below, because it fills alarmNotifableSTCodeGenerators through its out
                // parameter.
                tw.WriteRaw(GetAlarmClassFbDeclaration(notificationActionIdGenerator, out alarmNotifableSTCodeGenerators));
                tw.WriteEndElement();

                tw.WriteStartElement("body");
                tw.WriteRaw(AlarmClassFbImplementation);
                tw.WriteEndElement();

                tw.WriteEndElement();

                // Method elements follow the closed pou element and link back to it through a
                // pou-id equal to the FB's id.
                tw.WriteStartElement("method");
                tw.WriteAttributeString("id", _alarmClassObject.LanguageModelData.MethodFB_InitGuid.ToString());
                tw.WriteAttributeString("pou-id", _alarmClassObject.LanguageModelData.FbInstanceGuid.ToString());
                tw.WriteAttributeString("name", METHOD_FB_INIT);
                tw.WriteStartElement("interface");
                tw.WriteRaw(MethodFbInitDeclaration);
                tw.WriteEndElement();
                Utils.AddMethodImplementation(MethodFbInitImplementation, tw, codeTables);
                tw.WriteEndElement();

                
                // Same condition as bCompilerOlder35 in MethodFbInitImplementation. For datasource
                // generation on 3.5.1 or newer, neither this method nor the FB_Init call to it is
                // produced.
                if (!CodegenerationForDataSource || CompilerVersions.LT_V35_1)
                {
                    tw.WriteStartElement("method");
                    tw.WriteAttributeString("id", _alarmClassObject.LanguageModelData.MethodSetAlarmNotifiablesGuid.ToString());
                    tw.WriteAttributeString("pou-id", _alarmClassObject.LanguageModelData.FbInstanceGuid.ToString());
                    tw.WriteAttributeString("name", METHOD_SET_ALARM_NOTIFIABLES);
                    tw.WriteStartElement("interface");
                    tw.WriteRaw(MethodSetAlarmNotifiablesDeclaration);
                    tw.WriteEndElement();
                    Utils.AddMethodImplementation(GetMethodSetAlarmNotifiablesImplementation(alarmNotifableSTCodeGenerators), tw, codeTables);
                    tw.WriteEndElement();
                }

                tw.WriteStartElement("method");
                tw.WriteAttributeString("id", _alarmClassObject.LanguageModelData.MethodSetDisplayOptionsGuid.ToString());
                tw.WriteAttributeString("pou-id", _alarmClassObject.LanguageModelData.FbInstanceGuid.ToString());
                tw.WriteAttributeString("name", METHOD_SET_DISPLAY_OPTIONS);
                tw.WriteStartElement("interface");
                tw.WriteRaw(MethodSetDisplayOptionsDeclaration);
                tw.WriteEndElement();
                Utils.AddMethodImplementation(GetMethodSetDisplayOptionsImplementation(), tw, codeTables);
                tw.WriteEndElement();

                // Each notifiable generator appends its own code as raw XML after the alarm class
                // methods, writing into the same code tables.
                if (!CodegenerationForDataSource || CompilerVersions.LT_V35_1)
                {
                    if (alarmNotifableSTCodeGenerators != null)
                    {
                        for (int i = 0; i < alarmNotifableSTCodeGenerators.Length; i++)
                        {
                            tw.WriteRaw(alarmNotifableSTCodeGenerators[i].GenerateCode(codeTables));
                        }
                    }
                }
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
