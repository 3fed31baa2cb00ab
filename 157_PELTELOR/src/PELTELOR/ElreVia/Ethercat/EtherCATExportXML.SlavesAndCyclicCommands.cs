/*
 * Builds the slave, process image and cyclic frame sections of an EtherCAT XML configuration from
 * the per-slave data held in _arrSlaveData. ExportAllSlaves first scans every slave's inputs and
 * outputs to count variables and estimate a process image byte size, and ConfigCC in sizing mode
 * adds cross-mapping lengths to that estimate. It then sets up Cyclic entries per task, merges
 * each slave's cyclic data into per-task frames, and turns those frames into commands placed from
 * CYC_FRM_OFFSET onward. Additional, cross-mapping and system commands are appended to the bus
 * task's frames. Last, one Slave element per slave receives identity, process data, mailbox, init
 * commands, DC settings and its previous port.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Ethercat;
using System.Xml.Serialization;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.DeviceScan;
using System.Linq;

namespace PELTELOR.ElreVia.Ethercat
{
    public partial class EtherCATExportXML
    {
        /// <summary>
        /// Fills config.Slave, config.Cyclic and config.ProcessImage in one pass. Each entry of
        /// _arrSlaveData must be an EthercatSlaveData, because the results of the 'as' casts below
        /// are dereferenced without a null check. The cyclic section also shifts the slaves' input
        /// and output bit offsets, and the slave section later reads those shifted offsets, so the
        /// order of the two regions matters.
        /// </summary>
        private void ExportAllSlaves(IDeviceObject master, EtherCATConfigClass.EtherCATConfigConfig config)
        {
            // Sized to the slave count up front; each element is created in the slave commands
            // region at the end, by index i.
            config.Slave = new EtherCATConfigClass.EtherCATConfigConfigSlave[_iNumerOfSlaves];

            int iSendBitSize = 0;
            int iReceiveBitSize = 0;

            int iNumberInputs = 0;
            int iMaxBitOfSlaveReceive = 0;

            int iNumberOutputs = 0;
            int iMaxBitOfSlaveSend = 0;

            // First pass: totals the variable counts used to size the Variable arrays, and tracks
            // the highest end bit over all inputs and over all outputs. For example, an input at
            // bit offset 16 with 8 bits ends at bit 24, so iMaxBitOfSlaveReceive becomes at least
            // 24.
            for (int i = 0; i < _iNumerOfSlaves; ++i)
            {
                EthercatSlaveData slaveData = _arrSlaveData[i] as EthercatSlaveData;

                iNumberInputs += slaveData.Inputs.Count;
                foreach (EthercatInOutput inout in slaveData.Inputs)
                {
                    int iInOutEndBit = inout.iBitOffs + inout.iBitSize;
                    if (iInOutEndBit > iMaxBitOfSlaveReceive)
                        iMaxBitOfSlaveReceive = iInOutEndBit;
                }
                foreach (EthercatInOutput inout in slaveData.Outputs)
                {
                    int iInOutEndBit = inout.iBitOffs + inout.iBitSize;
                    if (iInOutEndBit > iMaxBitOfSlaveSend)
                        iMaxBitOfSlaveSend = iInOutEndBit;
                }

                iNumberOutputs += slaveData.Outputs.Count;
            }

            // Estimate the total configured size of send and receive buffer
            int iCmdOverHead = EtherCATExportXML.CYC_FRM_OFFSET + 20;
            if (_bDCEnable)
                iCmdOverHead += 8;

            // Calculate maximum of the required buffer for the combined
            // command within one frame
            int iMaxBitSize = iMaxBitOfSlaveReceive + iReceiveBitSize;
            // Rounds the bit count up to whole bytes before adding the overhead: 83 bits gives (83
            // + 7) / 8 = 11 bytes.
            int iSlaveByteSize = (iMaxBitSize + 7) / 8 + iCmdOverHead;

            int iMaxByteSize = iSlaveByteSize;

            iMaxBitSize = iMaxBitOfSlaveSend + iSendBitSize;
            iSlaveByteSize = (iMaxBitSize + 7) / 8 + iCmdOverHead;

            // The larger of the receive and send estimates is kept, so both process image
            // directions share one ByteSize.
            if (iSlaveByteSize > iMaxByteSize)
                iMaxByteSize = iSlaveByteSize;

            int iCrossMappingByteSize = 0;
            // Sizing mode: ConfigCC adds the length of each matching cross-mapping FMMU pair to
            // iMaxByteSize and does not touch iCrossMappingByteSize or any frames, so passing null
            // frames is accepted here.
            ConfigCC(false, null, ref iCrossMappingByteSize, ref iMaxByteSize);

            #region Cyclic Cmds processing

            // With no slaves the whole cyclic section is skipped, so config.Cyclic and
            // config.ProcessImage are left unset.
            if (_iNumerOfSlaves > 0)
            {
                // Running byte offset inside the cyclic frame. Every command below is placed at
                // the current offset, and the offset is then advanced past that command's data.
                int offset = CYC_FRM_OFFSET;

                // Both dictionaries are keyed by task guid and filled in the same order as
                // config.Cyclic, so the n-th key matches config.Cyclic[n] when the frames are
                // copied out at the end.
                Dictionary<Guid, List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrame>> dictConfigFrames = new Dictionary<Guid, List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrame>>();
                Dictionary<Guid, List<EthercatCyclicFrame>> dictCyclicFrames = new Dictionary<Guid, List<EthercatCyclicFrame>>();

                // Three ways to build the task list: cycle times taken from the parameter tasks,
                // cycle times looked up for each task used by the slaves, or a single Cyclic entry
                // with no cycle time.
                if (_bUseCycleTimes)
                {
                    if (_bCycleTimesInParams && _bUseCycleTimes)
                    {
                        //Gets the guid of the master task inserted in the params --> there are no tasks at all...
                        if (_guidBusTask == Guid.Empty)
                        {
                            throw new Exception("no bus task specified");
                        }

                        // When the bus task is missing from _dictTasks, it is added with the
                        // master cycle time, so the bus task always has frames for the system
                        // commands below.
                        if (!_dictTasks.ContainsKey(_guidBusTask))
                        {
                            _dictTasks.Add(_guidBusTask, (int)(_lMasterCycleTime));
                        }

                        config.Cyclic = new PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigCyclic[_dictTasks.Count];
                        int j = 0;
                        foreach (KeyValuePair<Guid, int> pair in _dictTasks)
                        {
                            config.Cyclic[j] = new PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigCyclic();
                            config.Cyclic[j].CycleTimeSpecified = true;
                            config.Cyclic[j].CycleTime = pair.Value;
                            dictCyclicFrames.Add(pair.Key, new List<EthercatCyclicFrame>());
                            dictConfigFrames.Add(pair.Key, new List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrame>());
                            ++j;
                        }
                    }
                    else
                    {
                        // Collects each task guid referenced by any slave's cyclic FMMU map,
                        // without duplicates and in order of first appearance, then adds the bus
                        // task when it is set and not yet listed.
                        List<Guid> lisGuids = new List<Guid>();
                        for (int slaveIndex = 0; slaveIndex < _iNumerOfSlaves; ++slaveIndex)
                        {
                            EthercatSlaveData slaveData = _arrSlaveData[slaveIndex] as EthercatSlaveData;
                            foreach (Guid guidCycleTask in slaveData.dictCyclicFmmu.Keys)
                            {
                                if (!lisGuids.Contains(guidCycleTask))
                                {
                                    lisGuids.Add(guidCycleTask);
                                }
                            }
                        }

                        if (_guidBusTask != Guid.Empty && !lisGuids.Contains(_guidBusTask))
                        {
                            lisGuids.Add(_guidBusTask);
                        }

                        config.Cyclic = new PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigCyclic[lisGuids.Count];
                        int j = 0;
                        foreach (Guid guidCycleTask in lisGuids)
                        {
                            config.Cyclic[j] = new PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigCyclic();

                            TaskConfig.KindOfTask kindOfTask;
                            uint dwPriority;
                            Int64 lCycleTime;
                            // When GetTaskCycleTime returns false, the Cyclic entry stays without
                            // priority and cycle time, but frame lists are still created for the
                            // task.
                            if (GetTaskCycleTime(guidCycleTask, out kindOfTask, out lCycleTime, out dwPriority))
                            {
                                config.Cyclic[j].PrioritySpecified = true;
                                // The task priority is written one higher than the value returned,
                                // e.g. priority 3 is exported as 4.
                                config.Cyclic[j].Priority = (int)dwPriority + 1; //Priority for elrevia +1
                                config.Cyclic[j].CycleTimeSpecified = true;
                                config.Cyclic[j].CycleTime = (int)lCycleTime;
                            }

                            dictCyclicFrames.Add(guidCycleTask, new List<EthercatCyclicFrame>());
                            dictConfigFrames.Add(guidCycleTask, new List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrame>());
                            ++j;
                        }
                    }
                }
                else
                {
                    // Single Cyclic entry keyed by _guidBusTask, even when that guid is empty, so
                    // dictConfigFrames[_guidBusTask] below finds it.
                    config.Cyclic = new PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigCyclic[1];
                    config.Cyclic[0] = new PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigCyclic();
                    dictCyclicFrames.Add(_guidBusTask, new List<EthercatCyclicFrame>());
                    dictConfigFrames.Add(_guidBusTask, new List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrame>());
                }

                // Data commands run in OP and SAFEOP only; the system commands further down also
                // add PREOP.
                List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState> cycCmdStates = new List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState>();
                cycCmdStates.Add(EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState.OP);
                cycCmdStates.Add(EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState.SAFEOP);

                // The process image and the data commands are built only when at least one slave
                // has an input or an output variable.
                if (iNumberInputs > 0 || iNumberOutputs > 0)
                {
                    config.ProcessImage = new PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigProcessImage();

                    if (iNumberInputs > 0)
                    {
                        config.ProcessImage.Inputs = new PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigProcessImageInputs();
                        config.ProcessImage.Inputs.Variable = new EtherCATConfigClass.VariableType[iNumberInputs];
                        // Both directions get the shared estimate from iMaxByteSize, including the
                        // cross-mapping bytes added by ConfigCC.
                        config.ProcessImage.Inputs.ByteSize = iMaxByteSize;
                    }
                    else
                    {
                        // Without input variables the Inputs element is still created, with
                        // ByteSize 0 and no Variable array.
                        config.ProcessImage.Inputs = new PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigProcessImageInputs();
                        config.ProcessImage.Inputs.ByteSize = 0;
                    }

                    if (iNumberOutputs > 0)
                    {
                        config.ProcessImage.Outputs = new PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigProcessImageOutputs();
                        config.ProcessImage.Outputs.Variable = new EtherCATConfigClass.VariableType[iNumberOutputs];
                        config.ProcessImage.Outputs.ByteSize = iMaxByteSize;
                    }
                    else
                    {
                        config.ProcessImage.Outputs = new PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigProcessImageOutputs();
                        config.ProcessImage.Outputs.ByteSize = 0;
                    }

                    for (int slaveIndex = 0; slaveIndex < _iNumerOfSlaves; ++slaveIndex)
                    {
                        EthercatSlaveData slaveData = _arrSlaveData[slaveIndex] as EthercatSlaveData;

                        // Selects which task frame lists this slave's data goes into. The values
                        // are the same list objects held in dictCyclicFrames, so frames added
                        // through dictTmpCyclicFrames end up in dictCyclicFrames too.
                        Dictionary<Guid, List<EthercatCyclicFrame>> dictTmpCyclicFrames = new Dictionary<Guid, List<EthercatCyclicFrame>>();

                        List<EthercatCyclicFrame> liCyclicFrame;
                        foreach (Guid guidCycleTask in slaveData.dictCyclicFmmu.Keys)
                        {
                            if (dictCyclicFrames.TryGetValue(guidCycleTask, out liCyclicFrame))
                            {
                                dictTmpCyclicFrames.Add(guidCycleTask, liCyclicFrame);
                            }
                        }

                        // A slave with no cyclic FMMU tasks, or whose tasks have no frame list,
                        // falls back to the bus task, if that task has one.
                        if (slaveData.dictCyclicFmmu.Count == 0 || dictTmpCyclicFrames.Count == 0)
                        {
                            if (dictCyclicFrames.TryGetValue(_guidBusTask, out liCyclicFrame))
                            {
                                dictTmpCyclicFrames.Add(_guidBusTask, liCyclicFrame);
                            }
                        }

                        // Unless a custom ENI export is made, each input and output bit offset and
                        // each process data BitStart is moved up by 80 bits. This changes the
                        // slave data itself, so the later process image variables see the shifted
                        // values.
                        if (!_bCustomENIExport)
                        {
                            if (slaveData.iInputBitSize > 0)
                            {
                                foreach (EthercatInOutput eslvin in slaveData.Inputs)
                                {
                                    eslvin.iBitOffs += 80;
                                }

                                // Recv entries are shifted only when the slave also has input
                                // variables, and Send entries only when it has output variables.
                                if (slaveData.processdata.Recv.Length > 0)
                                {
                                    if (slaveData.Inputs.Count > 0)
                                    {
                                        foreach (EtherCATConfigClass.EtherCATConfigConfigSlaveProcessDataRecv esldatin in slaveData.processdata.Recv)
                                        {
                                            esldatin.BitStart += 80;
                                        }
                                    }
                                }
                            }

                            if (slaveData.iOutputBitSize > 0)
                            {
                                foreach (EthercatInOutput eslvout in slaveData.Outputs)
                                {
                                    eslvout.iBitOffs += 80;
                                }

                                if (slaveData.processdata.Send.Length > 0)
                                {
                                    if (slaveData.Outputs.Count > 0)
                                    {
                                        foreach (EtherCATConfigClass.EtherCATConfigConfigSlaveProcessDataSend esldatout in slaveData.processdata.Send)
                                        {
                                            esldatout.BitStart += 80;
                                        }
                                    }
                                }
                            }
                        }

                        // Merge the cyclic data of the slave into the frames of its tasks
                        foreach (KeyValuePair<Guid, List<EthercatCyclicFrame>> taskFrames in dictTmpCyclicFrames)
                        {
                            // Only the cyclic data that belongs to the task of the current frame
                            // list is merged.
                            foreach (KeyValuePair<Guid, List<EthercatCyclicData>> taskCmds in slaveData.dictCyclicCmds)
                            {
                                if (taskCmds.Key != taskFrames.Key)
                                    continue;

                                foreach (EthercatCyclicData cycData in taskCmds.Value)
                                {
                                    EthercatCyclicFrame cycFrame = null;
                                    // Picks the last frame in the list with the same command type
                                    // whose end address reaches the data's start address. When
                                    // none matches, a new empty frame is appended.
                                    foreach (EthercatCyclicFrame frame in dictTmpCyclicFrames[taskCmds.Key])
                                    {
                                        if (frame.cmdType == cycData.cmdType && frame.uiStartAddress + frame.uiByteSize >= cycData.uiStartAddress)
                                        {
                                            cycFrame = frame;
                                        }
                                    }

                                    if (cycFrame == null)
                                    {
                                        cycFrame = new EthercatCyclicFrame();
                                        cycFrame.cmdType = cycData.cmdType;
                                        dictTmpCyclicFrames[taskCmds.Key].Add(cycFrame);
                                    }

                                    // A start address of 0 counts as unset, so a fresh frame takes
                                    // its start address and offset from the first data merged into
                                    // it.
                                    if (cycFrame.uiStartAddress == 0)
                                    {
                                        cycFrame.uiStartAddress = cycData.uiStartAddress;
                                        cycFrame.uiOffset = cycData.uiStartOffset;
                                    }

                                    // uiFrameSize is the span from the frame's offset to the
                                    // data's offset, compared against the packet limit.
                                    uint uiFrameEnd = cycFrame.uiStartAddress + cycFrame.uiByteSize;
                                    uint uiFrameSize = cycData.uiOffset - cycFrame.uiOffset;

                                    // Starts a new frame when the span would exceed
                                    // ECAT_MAX_PACKET_SIZE, or when the gap between the frame's
                                    // end and the data start is more than one address. Example: a
                                    // frame at 0x1000 of 8 bytes ends at 0x1008, so data at 0x1009
                                    // stays in it and data at 0x100A opens a new frame.
                                    if (uiFrameSize > ECAT_MAX_PACKET_SIZE || uiFrameEnd + 1 < cycData.uiStartAddress)
                                    {
                                        // Start a new frame
                                        cycFrame = new EthercatCyclicFrame();
                                        cycFrame.cmdType = cycData.cmdType;
                                        dictTmpCyclicFrames[taskCmds.Key].Add(cycFrame);
                                        cycFrame.uiStartAddress = cycData.uiStartAddress;
                                        cycFrame.uiOffset = cycData.uiStartOffset;
                                        cycFrame.uiByteSize = cycData.uiOffset - cycFrame.uiOffset;
                                    }
                                    else if (uiFrameSize > cycFrame.uiByteSize)
                                    {
                                        cycFrame.uiByteSize = uiFrameSize;
                                    }

                                    // Expected working counter: for an LRW frame, data with
                                    // outputs adds 2 and data with inputs adds 1, so a slave with
                                    // both adds 3. Any other command type adds 1 for each cyclic
                                    // data entry.
                                    if (cycFrame.cmdType == CyclicDataCmdType.CmdTypeLRW)
                                    {
                                        if (cycData.bHasOutputs)
                                            cycFrame.uiExpectedWorkingCounter += 2;
                                        if (cycData.bHasInputs)
                                            cycFrame.uiExpectedWorkingCounter++;
                                    }
                                    else
                                    {
                                        cycFrame.uiExpectedWorkingCounter++;
                                    }

                                    if (cycData.liCopyInfos.Count > 0)
                                    {
                                        // Copy infos that continue an existing frame copy info in
                                        // both destination and source are merged by adding their
                                        // bits. Example: an existing entry with dst 10, src 20 and
                                        // 16 bits ends at 12 and 22, so a new entry at dst 12, src
                                        // 22 with 16 bits merges into 32 bits. Ends use integer
                                        // division, so a partial byte is dropped.
                                        foreach (EthercatCopyInfo copyInfo in cycData.liCopyInfos)
                                        {
                                            bool bMerged = false;
                                            foreach (EthercatCopyInfo frameCopyInfo in cycFrame.liCopyInfos)
                                            {
                                                uint uiDstEnd = frameCopyInfo.uiDstOffset + frameCopyInfo.uiBitSize / 8;
                                                uint uiSrcEnd = frameCopyInfo.uiSrcOffset + frameCopyInfo.uiBitSize / 8;
                                                if (copyInfo.uiDstOffset == uiDstEnd && copyInfo.uiSrcOffset == uiSrcEnd)
                                                {
                                                    frameCopyInfo.uiBitSize += copyInfo.uiBitSize;
                                                    bMerged = true;
                                                }
                                            }

                                            if (!bMerged)
                                            {
                                                // Non-contiguous entries are added as new
                                                // EthercatCopyInfo objects, so the frame never holds
                                                // the slave's own instances.
                                                EthercatCopyInfo newCopyInfo = new EthercatCopyInfo();
                                                newCopyInfo.uiBitSize = copyInfo.uiBitSize;
                                                newCopyInfo.uiDstOffset = copyInfo.uiDstOffset;
                                                newCopyInfo.uiSrcOffset = copyInfo.uiSrcOffset;
                                                cycFrame.liCopyInfos.Add(newCopyInfo);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //Processing all collected cyclic data into cyclic frames
                    int iSendFrameSize = 0;
                    // Turns each merged frame into a command in its task's config frames. Frame
                    // types other than LRD, LRW and LWR keep CMD_NOP.
                    foreach (KeyValuePair<Guid, List<EthercatCyclicFrame>> data in dictCyclicFrames)
                    {
                        foreach (EthercatCyclicFrame cycData in data.Value)
                        {
                            EtherCATExportXML.ECatCommands cmdType = EtherCATExportXML.ECatCommands.CMD_NOP;
                            switch (cycData.cmdType)
                            {
                                case CyclicDataCmdType.CmdTypeLRD:
                                    cmdType = EtherCATExportXML.ECatCommands.CMD_LRD;
                                    break;
                                case CyclicDataCmdType.CmdTypeLRW:
                                    cmdType = EtherCATExportXML.ECatCommands.CMD_LRW;
                                    break;
                                case CyclicDataCmdType.CmdTypeLWR:
                                    cmdType = EtherCATExportXML.ECatCommands.CMD_LWR;
                                    break;
                            }

                            // Frame offsets are relative, so the running base offset is added. For
                            // example, a base of CYC_FRM_OFFSET and a frame offset of 12 put the
                            // command at CYC_FRM_OFFSET + 12.
                            int cmdOffset = offset + (int)cycData.uiOffset;
                            EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd cfgCycFrmCmd = FillCycleFrameCmd(
                                cycCmdStates,
                                cmdType,
                                cycData.uiStartAddress, (int)cycData.uiByteSize,
                                "cyclic cmd",
                                (int)(cycData.uiExpectedWorkingCounter),
                                cmdOffset,
                                cmdOffset,
                                cycData.liCopyInfos);

                            AddCyclicCmd(cfgCycFrmCmd, dictConfigFrames[data.Key]);

                            // iSendFrameSize records the furthest end of any data command, so the
                            // system commands below start after all of them.
                            if (cmdOffset + cycData.uiByteSize > iSendFrameSize)
                            {
                                iSendFrameSize = cmdOffset + (int)cycData.uiByteSize;
                            }
                        }
                    }

                    offset = Math.Max(offset, iSendFrameSize);
                } // if inputs or outputs > 0

                // Commands prepared in each slave's liAdditionalCyclicCmds always go into the bus
                // task frames; the indexer needs _guidBusTask as a key, or it throws
                // KeyNotFoundException.
                foreach (EthercatSlaveData slaveData in _arrSlaveData)
                {
                    if (slaveData.liAdditionalCyclicCmds.Count > 0)
                    {
                        foreach (EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd cmd in slaveData.liAdditionalCyclicCmds)
                        {
                            AddCyclicCmd(cmd, dictConfigFrames[_guidBusTask]);
                        }
                    }
                }

                // Fill mode: cross-mapping LRW commands are added at the current offset, which
                // ConfigCC advances by each mapped length.
                ConfigCC(true, dictConfigFrames[_guidBusTask], ref offset, ref iCrossMappingByteSize);

                // Next are the system commands

                List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState> liCyclicCmdStates = new List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState>();
                liCyclicCmdStates.Add(EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState.OP);
                liCyclicCmdStates.Add(EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState.SAFEOP);
                liCyclicCmdStates.Add(EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState.PREOP);

                // Broadcast read of 2 bytes at 0x130. The slave count is passed where the data
                // commands pass their expected working counter.
                EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd cycCmd = FillCycleFrameCmd(liCyclicCmdStates, EtherCATExportXML.ECatCommands.CMD_BRD, 0, 0x130, 2, "cyclic cmd",
                            _iNumerOfSlaves, offset, offset);
                AddCyclicCmd(cycCmd, dictConfigFrames[_guidBusTask]);
                offset += 2;

                if (_bDCEnable)
                {
                    // With DC enabled, a NOP of 4 bytes at 0x900 and an ARMW of 8 bytes at 0x910
                    // follow.
                    cycCmd = FillCycleFrameCmd(liCyclicCmdStates, EtherCATExportXML.ECatCommands.CMD_NOP, 0, 0x900, 4, "cyclic cmd", offset, offset);
                    AddCyclicCmd(cycCmd, dictConfigFrames[_guidBusTask]);
                    offset += 4;

                    long slaveNr = 0;

                    // The ARMW goes to the first slave with DC enabled. A negative auto-increment
                    // address is turned into its 16-bit unsigned form, e.g. -1 becomes 65535; with
                    // no DC slave it stays 0.
                    for (int iSlave = 0; iSlave < _iNumerOfSlaves; ++iSlave)
                    {
                        EthercatSlaveData slvData = _arrSlaveData[iSlave] as EthercatSlaveData;
                        if (slvData.bDCEnable)
                        {
                            slaveNr = slvData.iAutoIncAddr;
                            if (slaveNr < 0)
                            {
                                slaveNr += 1 << 16;
                            }
                            break;
                        }
                    }

                    cycCmd = FillCycleFrameCmd(liCyclicCmdStates, EtherCATExportXML.ECatCommands.CMD_ARMW, (int)slaveNr, 0x910, 8, "cyclic cmd", offset, offset);
                    AddCyclicCmd(cycCmd, dictConfigFrames[_guidBusTask]);
                    offset += 8;
                }

                // Mailbox read over the mailbox image: the bit count is rounded up to bytes, so 20
                // bits give 3 bytes, and the expected count is the number of slaves with mailbox
                // FMMUs.
                if (_iMailboxOffset > 0)
                {
                    // Insert the CyclicCommand for mailbox data processing
                    cycCmd = FillCycleFrameCmd(liCyclicCmdStates, EtherCATExportXML.ECatCommands.CMD_LRD,
                        _uiImageMailboxStartAddress, (_iMailboxOffset + 7) / 8, "cyclic cmd",
                        _iNumberMailboxFMMUSlaves, offset, offset, null);

                    AddCyclicCmd(cycCmd, dictConfigFrames[_guidBusTask]);
                    offset += (_iMailboxOffset + 7) / 8;
                }

                // This broadcast read uses cycCmdStates, so unlike the other system commands it
                // runs only in OP and SAFEOP.
                if (_uiSyncWindowMonitoring > 0)
                {
                    cycCmd = FillCycleFrameCmd(cycCmdStates, EtherCATExportXML.ECatCommands.CMD_BRD, 0, 0x92C, 4, "cyclic cmd",
                    offset, offset);

                    AddCyclicCmd(cycCmd, dictConfigFrames[_guidBusTask]);
                    offset += 4;
                }

                // Copies each task's frame list into the Cyclic entry at the same position,
                // following the order in which the keys were added.
                int iFrame = 0;
                foreach (List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrame> data in dictConfigFrames.Values)
                {
                    config.Cyclic[iFrame].Frame = new EtherCATConfigClass.EtherCATConfigConfigCyclicFrame[data.Count];
                    for (int i = 0; i < data.Count; ++i)
                    {
                        config.Cyclic[iFrame].Frame[i] = data[i];
                    }
                    ++iFrame;
                }

                #endregion // Cyclic comands processing
            }

            #region Slave commands processing
            // slaveInput and slaveOutput are running indexes into the Variable arrays across all
            // slaves, so their final values equal iNumberInputs and iNumberOutputs.
            int slaveInput = 0;
            int slaveOutput = 0;
            int offsetTotal = 0;

            for (int i = 0; i < _iNumerOfSlaves; ++i)
            {
                EthercatSlaveData slaveData = _arrSlaveData[i] as EthercatSlaveData;

                config.Slave[i] = new PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigSlave();
                EtherCATConfigClass.EtherCATConfigConfigSlave slave = config.Slave[i];
                slave.Info = new EtherCATConfigClass.EtherCATConfigConfigSlaveInfo();
                slave.Info.Name = slaveData.stName;
                slave.Info.VendorId = (int)(slaveData.uiVendorID);
                slave.Info.ProductCode = (int)(slaveData.uiProductCode);
                slave.Info.RevisionNo = (int)(slaveData.uiRevisionNo);
                slave.Info.SerialNo = (int)(slaveData.uiSerialNo);
                slave.Info.PhysAddr = slaveData.iPhysAddr;

                // Auto-increment addresses are written as unsigned 16-bit values: -3 becomes 65536
                // - 3 = 65533.
                Int32 iAutoInc = slaveData.iAutoIncAddr;
                if (iAutoInc < 0)
                    iAutoInc += 1 << 16;

                slave.Info.AutoIncAddr = iAutoInc;
                slave.Info.Physics = slaveData.stPhysics;

                if (slaveData.processdata != null)
                {
                    slave.ProcessData = slaveData.processdata;

                    if (slaveData.processdata.Send != null)
                    {
                        // Send BitStart values are moved by offsetTotal after any 80-bit shift
                        // made in the cyclic section.
                        foreach (EtherCATConfigClass.EtherCATConfigConfigSlaveProcessDataSend espd in slaveData.processdata.Send)
                        {
                            espd.BitStart += offsetTotal;
                        }
                    }
                }

                if (slaveData.mailbox != null)
                {
                    slave.Mailbox = slaveData.mailbox;
                }

                if (slaveData.Inputs.Count > 0)
                {
                    for (int j = 0; j < slaveData.Inputs.Count; ++j)
                    {
                        // Variables are written only when the slave has inputs. Since the array is
                        // sized by the total count, config.ProcessImage and its Variable array
                        // exist whenever this runs.
                        config.ProcessImage.Inputs.Variable[slaveInput] = new EtherCATConfigClass.VariableType();
                        config.ProcessImage.Inputs.Variable[slaveInput].Name = slaveData.Inputs[j].stName;
                        config.ProcessImage.Inputs.Variable[slaveInput].DataType = slaveData.Inputs[j].stDataType;
                        // The offset here already includes the 80-bit shift applied above (when
                        // that shift ran), plus PROCESS_IMAGE_FIRST_BIT_OFFSET.
                        config.ProcessImage.Inputs.Variable[slaveInput].BitOffs = slaveData.Inputs[j].iBitOffs + PROCESS_IMAGE_FIRST_BIT_OFFSET;
                        config.ProcessImage.Inputs.Variable[slaveInput].BitSize = slaveData.Inputs[j].iBitSize;
                        ++slaveInput;
                    }
                }

                if (slaveData.Outputs.Count > 0)
                {
                    for (int j = 0; j < slaveData.Outputs.Count; ++j)
                    {
                        config.ProcessImage.Outputs.Variable[slaveOutput] = new EtherCATConfigClass.VariableType();
                        config.ProcessImage.Outputs.Variable[slaveOutput].Name = slaveData.Outputs[j].stName;
                        config.ProcessImage.Outputs.Variable[slaveOutput].DataType = slaveData.Outputs[j].stDataType;
                        // Outputs also add offsetTotal, matching the shift applied to the Send
                        // process data.
                        config.ProcessImage.Outputs.Variable[slaveOutput].BitOffs = slaveData.Outputs[j].iBitOffs + offsetTotal + PROCESS_IMAGE_FIRST_BIT_OFFSET;
                        config.ProcessImage.Outputs.Variable[slaveOutput].BitSize = slaveData.Outputs[j].iBitSize;
                        ++slaveOutput;
                    }
                }

                if (slaveData.initcommands.Count > 0)
                {
                    slave.InitCmds = new PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.ECatCmdType[slaveData.initcommands.Count];
                    for (int j = 0; j < slaveData.initcommands.Count; ++j)
                    {
                        slave.InitCmds[j] = slaveData.initcommands[j];
                    }
                }

                // Sync0 cycle and shift times are multiplied by 1000 (e.g. 1000 becomes 1000000),
                // while the Sync1 cycle time is taken as calculated.
                if (slaveData.bDCEnable)
                {
                    slave.DC = new EtherCATConfigClass.EtherCATConfigConfigSlaveDC();
                    slave.DC.CycleTime0 = slaveData.iSync0CycleTime * 1000;
                    slave.DC.CycleTime1 = slaveData.iCalculatedSync1CycleTime;
                    slave.DC.ShiftTime = slaveData.iSync0ShiftTime * 1000;
                    // _bReferenceClockSet is a field and is not reset here, so only the first DC
                    // slave of the whole export run is marked as reference clock.
                    if (!_bReferenceClockSet)
                    {
                        _bReferenceClockSet = true;
                        slave.DC.ReferenceClock = true;
                    }
                }

                // The first slave gets no previous port. stPhysics must be non-empty, or
                // Substring(0, 1) throws ArgumentOutOfRangeException.
                if (i > 0)
                {
                    Int32 iPreAddr = -1;
                    EtherCATConfigClass.EtherCATConfigConfigSlavePreviousPortPort selPort = EtherCATConfigClass.EtherCATConfigConfigSlavePreviousPortPort.B;
                    String strPhys = slaveData.stPhysics.Substring(0, 1);
                    // iPreAddr is set as soon as the previous slave index is in range, so a
                    // previous port is written even when no port matches, with port B as default.
                    if (slaveData.iLastSlave >= 0 && slaveData.iLastSlave < _arrSlaveData.Count)
                    {
                        EthercatSlaveData prevSlaveData = _arrSlaveData[slaveData.iLastSlave] as EthercatSlaveData;
                        iPreAddr = prevSlaveData.iPhysAddr;

                        if (slaveData.iLastSlavePort >= 0)
                        {
                            // An explicit port number maps 2 to B, 3 to C and 4 to D; any other
                            // value gives B.
                            switch (slaveData.iLastSlavePort)
                            {
                                case 2:
                                    selPort = EtherCATConfigClass.EtherCATConfigConfigSlavePreviousPortPort.B;
                                    break;
                                case 3:
                                    selPort = EtherCATConfigClass.EtherCATConfigConfigSlavePreviousPortPort.C;
                                    break;
                                case 4:
                                    selPort = EtherCATConfigClass.EtherCATConfigConfigSlavePreviousPortPort.D;
                                    break;
                                default:
                                    selPort = EtherCATConfigClass.EtherCATConfigConfigSlavePreviousPortPort.B;
                                    break;
                            }
                        }
                        else
                        {
                            string prevPhys = prevSlaveData.stPhysics;
                            // Without an explicit port, the first character of this slave's
                            // physics is compared with the previous slave's physics from index 1
                            // on. The first match picks the port: index 1 is B, 2 is C, 3 is D.
                            // Example: physics "YY" behind "YYY" matches at index 1, so B.
                            for (int iPort = 1; iPort < prevPhys.Length; ++iPort)
                            {
                                if (prevPhys.Substring(iPort, 1) == strPhys)
                                {
                                    iPreAddr = prevSlaveData.iPhysAddr;
                                    switch (iPort)
                                    {
                                        default:
                                            break;
                                        case 1:
                                            selPort = EtherCATConfigClass.EtherCATConfigConfigSlavePreviousPortPort.B;
                                            break;
                                        case 2:
                                            selPort = EtherCATConfigClass.EtherCATConfigConfigSlavePreviousPortPort.C;
                                            break;
                                        case 3:
                                            selPort = EtherCATConfigClass.EtherCATConfigConfigSlavePreviousPortPort.D;
                                            break;
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    if (iPreAddr != -1)
                    {
                        // A single previous port entry is written, marked as selected and carrying
                        // the previous slave's physical address.
                        slave.PreviousPort = new EtherCATConfigClass.EtherCATConfigConfigSlavePreviousPort[1];
                        slave.PreviousPort[0] = new EtherCATConfigClass.EtherCATConfigConfigSlavePreviousPort();
                        slave.PreviousPort[0].Port = selPort;
                        slave.PreviousPort[0].Selected = "1";
                        slave.PreviousPort[0].PhysAddr = iPreAddr;
                        slave.PreviousPort[0].PhysAddrSpecified = true;
                    }
                }
            }
            #endregion
        }


        #region Config of CycleCommand

        /// <summary>
        /// Configuration of cross mapping commands between slaves:
        /// for each pair of FMMUs mapped to the same global address, either an LRW
        /// command is added to the frames or the required buffer size is accumulated.
        /// </summary>
        /// <param name="bFillCyclicCmd">true to add the commands, false to only accumulate the byte size</param>
        /// <param name="frames">Frames that receive the commands</param>
        /// <param name="iOffset">Current offset in the frame</param>
        /// <param name="iByteSize">Accumulated buffer size</param>
        private void ConfigCC(bool bFillCyclicCmd,
            List<PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigCyclicFrame> frames, ref int iOffset, ref int iByteSize)
        {
            // Only runs when _bAutoConfig is false; otherwise neither the offset nor the byte size
            // changes.
            if (!_bAutoConfig)
            {
                // Find slave which produce phys memory that could be mapped to same virtual memory area of another slave

                // Loop over all slaves
                UInt32 uiInitValue = 0;

                // Each unordered slave pair is checked once, with the earlier slave as sender and
                // the later slave as receiver.
                for (int iSlaveSend = 0; iSlaveSend < _iNumerOfSlaves; ++iSlaveSend)
                {
                    EthercatSlaveData slvSend = _arrSlaveData[iSlaveSend] as EthercatSlaveData;

                    for (int iSlaveReceive = iSlaveSend + 1; iSlaveReceive < _iNumerOfSlaves; ++iSlaveReceive)
                    {
                        EthercatSlaveData slvRecv = _arrSlaveData[iSlaveReceive] as EthercatSlaveData;

                        // Loop over all FMMUs of sending slave
                        foreach (ETCStructMMUChannel structSend in slvSend.liFMMUS)
                        {
                            // Loop over all FMMUs of receiving slave
                            foreach (ETCStructMMUChannel structRecv in slvRecv.liFMMUS)
                            {
                                // A pair matches when both FMMUs cover the same global start
                                // address and length, the sender's access is 1 and the receiver's
                                // is 2, and the address differs from uiInitValue. In sizing mode
                                // uiInitValue stays 0, so only zero addresses are excluded there.
                                if (structSend.dwGlobStartAdr == structRecv.dwGlobStartAdr &&
                                   structSend.uiLength == structRecv.uiLength &&
                                   structSend.dwGlobStartAdr != uiInitValue && // Do not send not initialized
                                   structSend.byAccess == 1 &&
                                   structRecv.byAccess == 2)
                                {
                                    if (bFillCyclicCmd)
                                    {
                                        List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState> cmdStates = new List<EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState>();
                                        cmdStates.Add(EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState.OP);
                                        cmdStates.Add(EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmdState.SAFEOP);
                                        EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd cycCmd = FillCycleFrameCmd(cmdStates, EtherCATExportXML.ECatCommands.CMD_LRW,
                                            structSend.dwGlobStartAdr, (int)structSend.uiLength, "cyclic cmd", iOffset, iOffset);

                                        // check if config of cyclic config already exist, do not use it twice
                                        // e.g. inside LRW, almost all LRW look the same!!!
                                        Boolean bfound = false;
                                        // Skips adding the command when an existing command in any
                                        // frame already has the same command code, the same first
                                        // item and an equal Item.
                                        foreach (PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigCyclicFrame frame in frames)
                                        {
                                            foreach (PELTELOR.ElreVia.Ethercat.EtherCATConfigClass.EtherCATConfigConfigCyclicFrameCmd cmd in frame.Cmd)
                                            {
                                                if (cmd.Cmd == cycCmd.Cmd && cmd.Items.Length == cycCmd.Items.Length &&
                                                        cmd.Items.Length > 0 && cmd.Items[0] == cycCmd.Items[0] &&
                                                cmd.Item.Equals(cycCmd.Item))
                                                {
                                                    bfound = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!bfound)
                                        {
                                            AddCyclicCmd(cycCmd, frames);
                                        }
                                        // Update offset of read and write command
                                        iOffset += (int)structSend.uiLength;

                                        // Remember the start address of LRW command
                                        uiInitValue = structSend.dwGlobStartAdr;
                                    }
                                    else
                                    {
                                        // Update total buffer size
                                        iByteSize += (int)structSend.uiLength;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
