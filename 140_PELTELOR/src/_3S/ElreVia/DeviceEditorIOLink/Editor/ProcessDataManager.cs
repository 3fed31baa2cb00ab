/*
 * Keeps the process-data variables and the connector's input/output parameters in line with the
 * IODD process-data entry that currently applies. UpdateProcessData takes the first entry that has
 * no condition, or whose condition value equals the decoded value of the condition variable. Only
 * when that choice changes, or on the first call, does it rebuild the variable instances and then
 * the host parameter set. Each I/O parameter is added together with a description parameter at the
 * next id. The counter nextParameterId is shared by adding and removing: removal resets it and
 * deletes both ids of each pair.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.DeviceEditorIOLink.Editor;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    /// <summary>
    /// Manages the IO-Parameter and IO-variables of the device parameters copy 
    /// in the PLC configuration.
    /// The process data is the connection between these two components.
    /// depending on the acutal process data (dervice life after an update), the
    /// IO Parameters and IO-variables are adjusted.
    /// </summary>
    public class ProcessDataManager
    {
        /// <summary>
        /// Forces a rebuild on the first UpdateProcessData call even when actualProcessData already
        /// refers to the chosen entry.
        /// </summary>
        bool ioVariablesInitialized = false;
        IODDTools ioddTools;
        VariableInstanceList variableInstances;
        IConnectorEditorFrame connectorEditorFrame;
        int connectorId;
        IOLinkEditorEnvironment environment;

        /// <summary>
        /// Next parameter id to hand out. Each I/O parameter advances it by two, and
        /// removeAllIOParameter resets it to the minimum.
        /// </summary>
        long nextParameterId = Constants.PROCESSDATA_MIN_ID;


        /// <summary>
        /// The entry last applied, compared by reference in UpdateProcessData.
        /// </summary>
        public IODD_generic.ProcessDataT actualProcessData = null;
        
        
        
        #region Constructor
        /// <summary>
        /// Caches the environment members read at construction; later changes to those environment
        /// properties are not seen here.
        /// </summary>
        public ProcessDataManager(IOLinkEditorEnvironment environment)
        {
            this.environment = environment;
            this.ioddTools = this.environment.IODDTools;
            this.variableInstances = this.environment.VariableInstances;
            this.connectorEditorFrame = this.environment.ConnectorEditorFrame;
            this.connectorId = this.environment.ConnectorId;
        }
        #endregion Constructor

        /// <summary>
        /// Selects the process data that applies: the first one without a condition or whose
        /// condition (value of the condition variable) holds. When it differs from the current one
        /// (or on the first call), the process data variables and the connector's I/O parameters
        /// are rebuilt from it.
        /// </summary>
        public void UpdateProcessData()
        {
            IODD_generic.ProcessDataT processData = null;
            // Candidates are checked in document order and the first match wins, so an
            // unconditional entry listed before conditional ones always takes precedence.
            foreach (IODD_generic.ProcessDataT candidate in ioddTools.IODD.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData)
            {
                if (candidate.Condition == null || conditionHolds(candidate.Condition))
                {
                    processData = candidate;
                    break;
                }
            }
            // When no entry applies, the current variables and parameters are left as they are.
            if (processData == null)
                return;
            if (ioVariablesInitialized && processData == actualProcessData)
                return;
            actualProcessData = processData;
            // The variables are rebuilt before the parameters.
            changeIOVariables(processData);
            changeIOParameter(processData);
            ioVariablesInitialized = true;
        }

        private bool conditionHolds(IODD_generic.ConditionT condition)
        {
            // A subindex is used only when the condition specifies one; otherwise subindex 0 is
            // looked up.
            VariableInstance variable = variableInstances.GetInstance(condition.VariableId, condition.SubindexSpecified ? condition.Subindex : 0);
            if (variable == null)
                return false;
            object value = ValueEncoder.decodeObject(variable);
            try
            {
                // For example, a decoded byte 2 converts to 2L and matches a condition value of 2;
                // a missing variable or a value Convert cannot turn into Int64 counts as not
                // holding.
                return System.Convert.ToInt64(value) == condition.Value;
            }
            catch (System.Exception)
            {
                return false;
            }
        }


        private void changeIOParameter(IODD_generic.ProcessDataT processData)
        {
            //Remove all old process data IO-parmeter in parameter copy
            IConnector connector = this.connectorEditorFrame.GetConnector(connectorId, true);
            IParameterSet hostParameterSet = connector.HostParameterSet;
            // All old I/O pairs are removed first, which also resets the id counter, so ids
            // restart at the minimum. For example, with two inputs and one output the ids are M
            // and M+1, M+2 and M+3, then M+4 and M+5 for the output.
            this.removeAllIOParameter(hostParameterSet);

            {
                //add new IO-params
                ProcessDataConverter smtpIn = new ProcessDataConverter(ioddTools, processData.ProcessDataIn);
                this.addIOParameterList(connector, smtpIn, ChannelType.Input);
                ProcessDataConverter smtpOut = new ProcessDataConverter(ioddTools, processData.ProcessDataOut);
                this.addIOParameterList(connector, smtpOut, ChannelType.Output);
            }
        }//changeIOParameter()


        private void changeIOVariables(IODD_generic.ProcessDataT processData)
        {
            // Instances at subindex 0 for the process-data input and output ids are removed before
            // the new ones are added.
            variableInstances.Remove(variableInstances.GetInstance(ioddTools.ID_V_ProcessDataInput, 0));
            variableInstances.Remove(variableInstances.GetInstance(ioddTools.ID_V_ProcessDataOutput, 0));

            //...than add new process data IO-variables
            IODD_generic.VariableT varPDIn  = ioddTools.DereferenceVariable(ioddTools.ID_V_ProcessDataInput);
            IODD_generic.VariableT varPDOut = ioddTools.DereferenceVariable(ioddTools.ID_V_ProcessDataOutput);

            {
                if (varPDIn != null && processData.ProcessDataIn != null)
                {
                    // The dereferenced definition gets the selected entry's Item before it is
                    // added; a direction missing from either the IODD or the entry gets no
                    // instance.
                    varPDIn.Item = processData.ProcessDataIn.Item;
                    variableInstances.Add(varPDIn);
                }

                if (varPDOut != null && processData.ProcessDataOut != null)
                {
                    varPDOut.Item = processData.ProcessDataOut.Item;
                    variableInstances.Add(varPDOut);
                }
            }
        }//changeIOVariables()


        private void addIOParameterList(IConnector connector, ProcessDataConverter processDataConverter, ChannelType channel)
        {
            // The cast to IParameterSet2 is needed for the string table and for
            // AddParameterSection.
            IParameterSet2 hostParameterSet = (IParameterSet2)connector.HostParameterSet;
            IStringTable stringTable = hostParameterSet.StringTable;
                        
            IParameterSection paramSection = null;
            // Without a section name from the converter, paramSection stays null and the
            // parameters are added without a section.
            if (processDataConverter.ParameterSection != null)
            {
                IStringRef emptyStringRef = stringTable.CreateStringRef("", "", "");
                IStringRef rssName = stringTable.CreateStringRef("localStrings", processDataConverter.ParameterSection,
                                                                                  this.ioddTools.GetTextPrimaryLang(
                                                                                      processDataConverter.
                                                                                          ParameterSection));
                paramSection = hostParameterSet.AddParameterSection(rssName, emptyStringRef, 0);
            }

            foreach (RichSimpleDatatype rsdt in processDataConverter.ParameterList)
            {
                addIOParameter(hostParameterSet, rsdt, channel, paramSection);
            }
        }//addIOparameterList()


        public void addIOParameter(IParameterSet2 hostParameterSet, RichSimpleDatatype rsdt, ChannelType channel, IParameterSection paramSection)
        {
            IStringTable stringTable = hostParameterSet.StringTable;
            IStringRef paramName;
            // A non-empty nameID gives a primary-language text from the IODD; otherwise the
            // literal name is stored under the key "NONE".
            if (rsdt.nameID != "")
            {
                paramName = stringTable.CreateStringRef("localStrings", rsdt.nameID, ioddTools.GetTextPrimaryLang(rsdt.nameID));
            }
            else
            {
                paramName = stringTable.CreateStringRef("localStrings", "NONE", rsdt.name);
            }
            IStringRef paramDesc = stringTable.CreateStringRef("localStrings", "NONE", rsdt.description);


            // The post-increment uses the current id and advances the counter, so the description
            // parameter below gets exactly this id + 1.
            IParameter procData = hostParameterSet.AddParameter(nextParameterId++, paramName,
                paramDesc, AccessRight.ReadWrite, AccessRight.ReadWrite, channel, rsdt.type, paramSection);
                

            // removeAllIOParameter relies on this pairing: it deletes Id + 1 for every I/O
            // parameter it finds.
            IParameter procDataDesc = hostParameterSet.AddParameter(nextParameterId++, "ProcessDataDescription",
                AccessRight.None, AccessRight.None, ChannelType.None, "localTypes:ProcessDataDescription");
            procDataDesc.SubElements["bitOffset"].Value = rsdt.bitOffset.ToString();
            procDataDesc.SubElements["bitLength"].Value = rsdt.bitLength.ToString();
            procDataDesc.SubElements["userType"].Value = rsdt.userType.ToString();
            // The channelType sub-element is written only when the description type has one: "1"
            // for input, "2" for any other channel.
            if (procDataDesc.SubElements.Contains("channelType"))
                procDataDesc.SubElements["channelType"].Value = (channel == ChannelType.Input) ? "1" : "2";
        }//addIOparameter()


        public void removeAllIOParameter(IParameterSet hostParameterSet)
        {
            nextParameterId = Constants.PROCESSDATA_MIN_ID;
            
            //First collect them in list...
            List<IParameter> listParams = new List<IParameter>();
            // Candidates are collected first so the set is not changed while it is being
            // enumerated.
            foreach (IParameter param in hostParameterSet)
            {
                // Description parameters have ChannelType.None, so they are not collected here and
                // are removed through Id + 1 instead.
                if ((param.ChannelType == ChannelType.Input) || (param.ChannelType == ChannelType.Output))
                    listParams.Add(param);
            }

            //...than delete them
            foreach (IParameter param in listParams)
            {
                hostParameterSet.RemoveParameter(param.Id);
                hostParameterSet.RemoveParameter(param.Id + 1);
            }
        }//removeAllIOParameter()
    } //ProcessDataManager
}
