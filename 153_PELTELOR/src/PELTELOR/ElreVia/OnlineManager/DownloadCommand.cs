/*
 * Builds the tagged download services that transfer a compiled application to a device, or writes
 * the same data as a boot project into a stream. Execute and StreamDownloadCommand pick the
 * command and header and then call one of the BuildService loops. Each loop calls the Add methods
 * in section order, and every Add method returns false when the current service is full. The loop
 * then sends the service through ExecuteService, or writes it out, builds a continuation header
 * and calls the same Add method again, which resumes from the state it left in DownloadState.
 * Every ExecuteService call ends in EvaluateReply, which gathers the device results in the
 * instance fields that Execute and the Get methods read afterwards.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
    #region Using directives
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using System.IO;
    using System.Windows.Forms;

    using PELTELOR.ElreVia.DeviceObject;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.Device;
    using PELTELOR.ElreVia.Core.Online;
    using PELTELOR.ElreVia.Core.TargetSettings;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.ProjectInfoObject;
    using PELTELOR.ElreVia.ApplicationObject;
    using PELTELOR.ElreVia.Utilities;
    using PELTELOR.ElreVia.CodeMeter;
    #endregion

    /// <summary>DownloadCommand der der Reihe nach aus einer DownloadInfo den 
    /// Nutzdatentelegramm-Dienst zusammensetzt.</summary>
    /// <remarks>Prozedere: Zuerst wird PrepareDownload aufgerufen, dann jede der Utility-Methoden.
    /// Diese füllen den OnlineService und geben false zurück, falls der Service
    /// schon zu voll ist ohne alle Teile aufgenommen zu haben. In diesem Fall muss der Service mit
    /// ExecuteService verschickt und ein neuer Service mit PrepareDownload vorbereitet werden. Danach
    /// muss wieder die gleiche Utility wieder aufgerufen werden, die nun den Service fortsetzt. Wird
    /// true zurückgegeben, so kann wieder die nächste Utility-Methode aufgerufen werden.</remarks>
    internal partial class DownloadCommand
    {
        /// <summary>
        /// Compared with ProjectOptionsHelper.SourceDownloadTiming at the end of Execute, where
        /// they choose which download-context update follows a successful program download. The
        /// values are only tested as a set, so a new timing value has no effect there until it is
        /// added to those comparisons.
        /// </summary>
        internal const int DOWNLOAD_SOURCE_AFTER_PROGRAM_DOWNLOAD = 1;
        internal const int DOWNLOAD_SOURCE_AFTER_BOOT_PROJECT = 3;
        internal const int DOWNLOAD_SOURCE_AFTER_BOOT_PROJECT_AND_PROGRAM_DOWNLOAD = 5;

        /// <summary>Flags im Telegrammkopf der Download-Telegramme</summary>
        public enum DownloadFlags
        {
            /// <summary>Flag, das angibt, dass ein Programm bereits auf die SPS geladen wurde, dieser 
            /// Teil des Codes also entfällt.</summary>
            DLF_CONTINUEDOWNLOAD = 0x0001,
            /// <summary>Flag, das angibt, dass das im Projekt gefundene Bootapplikations-Programm verwendet 
            /// werden soll. (Die Bootapplikation wird also nicht explizit als ein Programm 
            /// mitgegeben, sondern muss im PLC-Logic-Objekt konfiguriert sein, das anderenfalls 
            /// ein leeres Programm zurückliefern würde.)</summary>
            DLF_USEBOOTAPPFROMDOWNLOAD = 0x0002,
            /// <summary>Flag, das angibt, dass als Reaktion auf diesen Download-Dienst der Inhalt der 
            /// Bootapplikation in einem Target-spezifischen Dateisystem geschrieben werden soll und
            /// die Bootapplikation damit erzeugt werden soll. Falls das Flag gesetzt ist muss
            /// DLF_USEBOOTAPPFROMDOWNLOAD gesetzt werden.</summary>
            DLF_WRITEBOOTAPPLICATION = 0x0004
        }

        /// <summary>Bit-Flags im Header für ein Application Info Objekt</summary>
        public enum ApplicationFlags
        {
            /// <summary>Hint: Application is a System Application</summary>
            AF_SYSTEM_APPLICATION = 0x00010000,
            /// <summary>Hint for target: The IO configuration uses byte addressing</summary>
            AF_IOCONFIG_BYTE_ADDRESSING = 0x00020000,
            /// <summary>Hint for target: The IO configuration uses bit/word addressing</summary>
            AF_IOCONFIG_BIT_WORD_ADDRESSING = 0x00040000,
            /// <summary>Flag is a child application and should stay at 
            /// Parent online change.</summary>
            AF_KEEP_AT_PARENT_ONLINE_CHANGE = 0x00080000,
        }

        /// <summary>
        /// Steps of the compact BuildService overload. The loop advances with ++, so declaration
        /// order is the send order, and Done must stay last because it stops the loop.
        /// </summary>
        private enum DownloadCompactStreamTasks
        {
            CodeStream,
            Finish,
            Done
        }
        /// <summary>
        /// Sections of the full BuildService overload in the order they go into the service. The
        /// loop steps with ++eCurrentSendTask, and the custom-tag recording compares positions with
        /// &lt; and ==, so reordering members changes both the wire order and which bytes are
        /// recorded. No case handles Tasks or ReferencedIOs, so the loop steps over them with bOk
        /// still true.
        /// </summary>
        private enum DownloadTasks
        {
            Toc,
            Pous,
            Tasks,
            ReferencedIOs,
            ExternalFuncs,
            IecFuncs,
            ApplicationInfo,
            CustomDownloadTags,
            Finish,
            Done
        }

        #region fields
        /// <summary>
        /// Application being downloaded. It supplies the online device, session id, names, GUIDs
        /// and the download notifications used by every service built here.
        /// </summary>
        private OnlineApplication _app;
        /// <summary>
        /// Names that EvaluateReply collects from unresolved-function replies. The list grows over
        /// all ExecuteService calls of one instance, and GetUnresolvedReferences hands it out as a
        /// copy.
        /// </summary>
        private LList<string> _unresolvedReferences = new LList<string>();
        /// <summary>
        /// Names of system applications reported by a DependentSystemApplicationError reply,
        /// collected by EvaluateReply over all chunks of a download.
        /// </summary>
        private LList<string> _unresolvedApplications = new LList<string>();
        /// <summary>
        /// CRC mismatches reported for external references, each with the name and the source and
        /// target values read from the reply.
        /// </summary>
        private LList<SignatureMismatch> _signatureMismatches = new LList<SignatureMismatch>();
        /// <summary>
        /// Library version mismatches reported for external references, filled like the signature
        /// list but for the version error code.
        /// </summary>
        private LList<VersionMismatch> _versionMismatches = new LList<VersionMismatch>();
        /// <summary>
        /// Set by the constructor. It selects OLC_APPLY as the command in Execute, is passed to the
        /// custom tag providers, and keeps Execute from setting up encryption or the
        /// boot-application context update.
        /// </summary>
        private bool _bOnlineChange;
        /// <summary>
        /// Set by the constructor. When true, PrepareDownload writes a BootProject node instead of
        /// the Prepare frame, the TOC step is skipped, POUs without code are sent as location and
        /// length, and Execute skips the download-context update.
        /// </summary>
        private bool _bBootProject;
        /// <summary>
        /// Set by EvaluateReply when the device answers with an UnsupportedCommand tag. Nothing in
        /// this class clears it.
        /// </summary>
        private bool _bServiceNotImplemented;
        /// <summary>
        /// Aggregated device result, written only by EvaluateReply and read through Reply. Execute
        /// returns true only when it is ERROR.Ok after the last service has been evaluated.
        /// </summary>
        private ERROR _reply;
        /// <summary>
        /// Download flags that PrepareDownload writes into every Prepare frame. Execute resets them
        /// to 0 and sets the boot-application bits, and PrepareDownload ORs in DLF_CONTINUEDOWNLOAD
        /// for follow-up services. The field is not cleared between chunks, so the continue bit
        /// stays set for all later chunks of the same download.
        /// </summary>
        private ushort _usFlags;
        /// <summary>
        /// When set, the header services carry an EncryptionInfo tag and AddPous encrypts code in
        /// 16-byte blocks with its key and init vector.
        /// </summary>
        private EncryptionInfo _EncryptionInfo;

        // internal states when writing incomplete transfer 
        private class ApplicationInfoState
        {
            /// <summary>
            /// Stage of AddApplicationInfo to write next, from 0 (name) to 5 (build time). It is
            /// kept across services, so a split resumes at the stage that did not fit.
            /// </summary>
            internal int nNextInfoTask;
        }
        private class RegisterIecState
        {
            internal int nNextSignature;
        }
        private class AddPouState
        {
            /// <summary>
            /// Index into the code pieces of the POU being written. It survives across services, so
            /// AddPous resumes at this POU.
            /// </summary>
            internal int nPouIndex;
            /// <summary>
            /// Bytes of the current POU's code already sent. It is added to the destination offset
            /// by AddPouInfo and serves as the source offset into the code, and it returns to 0
            /// when a POU is complete.
            /// </summary>
            internal int nCodeSent;
        }
        private class ExtRefsState
        {
            /// <summary>
            /// One running position over ExternalReferences followed by
            /// SystemApplicationReferences. Values at or above ExternalReferences.Length address
            /// the system application list.
            /// </summary>
            internal int nIndex;
        }

        private class CompactDownloadStreamState
        {
            /// <summary>
            /// Bytes of the prepared stream already copied into DownloadCHC tags. AddDownloadStream
            /// seeks back to this position when it resumes in a new service.
            /// </summary>
            internal int nSent;
        }
        #endregion

        #region constructors

        /// <summary>
        /// Only stores the application and the mode flags. Nothing is built or sent until Execute,
        /// CreateBootProject or StreamDownloadCommand runs.
        /// </summary>
        internal DownloadCommand(OnlineApplication app, bool bOnlineChange, bool bBootProject)
        {
            _app = app;
            _bOnlineChange = bOnlineChange;
            _bBootProject = bBootProject;
        }

        /// <summary>
        /// Same as the three-argument constructor with the boot project mode off.
        /// </summary>
        internal DownloadCommand(OnlineApplication app, bool bOnlineChange)
        {
            _app = app;
            _bOnlineChange = bOnlineChange;
            _bBootProject = false;
        }
        #endregion

        #region properties
        /// <summary>
        /// Becomes true when a reply contains an UnsupportedCommand tag. Callers read it after
        /// Execute to tell a missing device service apart from other failures.
        /// </summary>
        public bool ServiceNotImplemented
        {
            get { return _bServiceNotImplemented; }
            set { _bServiceNotImplemented = value; }
        }

        /// <summary>
        /// Execute fills this for a plain program download, and StreamDownloadCommand fills it for
        /// a boot project stream, when the application object asks for an encrypted download.
        /// PrepareDownload, PrepareBootproject and AddPous read it.
        /// </summary>
        public EncryptionInfo EncryptionInfo
        {
            get { return _EncryptionInfo;}
            set { _EncryptionInfo = value;}
        }
        #endregion

        /// <summary>
        /// Obtain an estimated size of the buffer needed to transfer this data info (excluding realted data)
        /// </summary>
        /// <param name="dli">Download information to send to the target</param>
        /// <returns>Buffer size estimate, 1 if the download info could not be evaluated</returns>
        private int GetEstimatedDownloadSize(IDownloadInfo dli)
        {
            // The estimate is used only as the total for progress reporting. A failure while
            // reading the download info therefore yields a result of 1 instead of an exception.
            try
            {
                //areas
                // each area takes up 8 bytes, plus 48 bytes for the Download Info itself
                int nAreasSize = dli.Areas.Length * 8 + 48;

                //code
                //for now I will take the sum of code length + 8 per code-node (5 for overhead, 3 for alignment)
                int nCodeSpace = 0;

                // Example: code pieces of 100 and 0 bytes plus one with null code give 108 + 8 + 8
                // = 124 bytes.
                foreach (ICodePiece code in dli.CodePieces)
                {
                    if (code.Code != null)
                        nCodeSpace += (code.Code.Length + 8);
                    else
                        nCodeSpace += 8; //empty code piece
                }

                //external references
                int nExtRefs = 0;
                foreach (IExternalReference r in dli.ExternalReferences)
                {
                    nExtRefs += 12; //complex+simple tag headers
                    nExtRefs += 26; //place for general data with padding

                    // The name length is rounded up to a multiple of 4 and then doubled. A
                    // 5-character name has 5 % 4 = 1, so it becomes 8 and adds 16 bytes on top of
                    // the 38 header bytes for each reference.
                    int length = r.Name.Length;
                    int fillBytes = length % 4;
                    if (fillBytes != 0)
                    {
                        length += (4 - fillBytes);
                    }
                    nExtRefs += 2*length;//name
                }

                // system application necessary dependencies
                if (dli is IDownloadInfo3)
                {
                    // System application references count only the 26-byte general part plus the
                    // rounded name length, without the 12 tag-header bytes and without the
                    // doubling above. A 6-character name adds 26 + 8 = 34 bytes.
                    foreach (IExternalReference r in ((IDownloadInfo3)dli).SystemApplicationReferences)
                    {
                        nExtRefs += 26; //place for general data with padding

                        int length = r.Name.Length;
                        int fillBytes = length % 4;
                        if (fillBytes != 0)
                        {
                            length += (4 - fillBytes);
                        }
                        nExtRefs += length;//name
                    }
                }


                //fill pointer activation
                //for now just estimate 52 bytes max
                int nFillPointers = 52;

                //there might be two more entries, each 4 bytes
                if (dli.DownloadPOUPointerLocation != null)
                {
                    // Each optional location counted here matches an optional entry that
                    // AddFinishNode writes into the finish node. The fill-pointer estimate grows
                    // by 8 for each one that is present.
                    nFillPointers += 8;
                }

                if (dli is IDownloadInfo2)
                {
                    IDataLocation dlTarInfoLoc = (dli as IDownloadInfo2).TargetInformationLocation;
                    if (dlTarInfoLoc != null)
                    {
                        nFillPointers += 8;
                    }
                }

                if (dli is IDownloadInfo3)
                {
                    IDataLocation dlFuncStubLoc = (dli as IDownloadInfo3).FunctionReferenceResolutionLocation;
                    if (dlFuncStubLoc != null)
                    {
                        nFillPointers += 8;
                    }
                }

                if (dli is IDownloadInfo4)
                {
                    IDataLocation dlSegmentInfoLoc = (dli as IDownloadInfo4).SegmentInfoLocation;
                    if (dlSegmentInfoLoc != null)
                    {
                        nFillPointers += 8;
                    }
                }

                if (dli is IDownloadInfo6)
                {
                    IDataLocation dlAppInfoLoc = (dli as IDownloadInfo6).ApplicationInfoLocation;
                    if (dlAppInfoLoc != null)
                    {
                        nFillPointers += 8;
                    }
                }
                //overall
                int estimatedSize = nAreasSize + nCodeSpace + nExtRefs + nFillPointers;
                // Example total: 72 area bytes + 124 code bytes + 54 for one external reference
                // with a 5-character name + 52 fill-pointer bytes = 302 bytes.
                return estimatedSize;
            }
            catch (Exception ex)
            {
                string stDetails = ex.Message + "\r\n\r\n";
                // The detail text names only the first null member found, in the order listed, and
                // only for IDownloadInfo6 instances. It is formatted into the failure text and
                // written to debug output only.
                if (dli == null)
                {
                    stDetails += "DLI is null!";
                }
                else if (dli is IDownloadInfo6)
                {
                    IDownloadInfo6 dli6 = dli as IDownloadInfo6;
                    if (dli6.ApplicationInfoLocation == null)
                        stDetails += "AppInfoLocation is null!";
                    else if (dli.Areas == null)
                        stDetails += "Areas is null!";
                    else if (dli.CodeInitLocation == null)
                        stDetails += "CodeInitLoc is null!";
                    else if (dli.CodePieces == null)
                        stDetails += "CodePieces is null!";
                    else if (dli.DownloadPOUPointerLocation == null)
                        stDetails += "DownloadPouPointerLoc is null!";
                    else if (dli.ExternalReferences == null)
                        stDetails += "ExtRef is null!";
                    else if ((dli as IDownloadInfo3).FunctionReferenceResolutionLocation == null)
                        stDetails += "FuncRefResoLoc is null!";
                    else if (dli.GlobalExitPointerLocation == null)
                        stDetails += "GlobalPointLoc is null!";
                    else if (dli.GlobalInitPointerLocation == null)
                        stDetails += "Global Init Loc is null!";
                    else if ((dli as IDownloadInfo5).OnlineChange1Concurrent == null)
                        stDetails += "OnlienChange1 Concurrent is null!";
                    else if ((dli as IDownloadInfo5).OnlineChange2Repeatable == null)
                        stDetails += "OnlineChange2 Repeat is null!";
                    else if (dli.RelocCodeLocation == null)
                        stDetails += "RelocCode Loc is null!";
                    else if ((dli as IDownloadInfo4).SegmentInfoLocation == null)
                        stDetails += "Segment Info Loc is null!";
                    else if ((dli as IDownloadInfo3).SystemApplicationReferences == null)
                        stDetails += "Sys App Ref is null!";
                    else if ((dli as IDownloadInfo2).TargetInformationLocation == null)
                        stDetails += "Target Info Loc is null!";
                }
                else
                {
                    stDetails += "DLI is not Version 6!";
                }
                stDetails = String.Format(Strings.DownloadFailedWithDetails, stDetails);
                Debug.WriteLine(stDetails);
                // Returning 1 keeps the total positive, so the percentage division in
                // ExecuteService still has a non-zero divisor.
                return 1;
            }
        }

        /// <summary>Führt den Dienst aus und berichtet über dessen Fortschritt. Bendet erst,
        /// wenn der Dienst ausgeführt wurde.</summary>
        /// <param name="service">Der auszuführende Dienst</param>
        /// <param name="dli">Die Quelle der Tags zur Bestimmung von deren Bedeutung</param>
        /// <param name="progressCallback">Callback für den Fortschritt</param>
        /// <param name="nItemsSendSoFar">Bereits gesendete Items</param>
        /// <param name="nTotalDownloadSize">Gesamtzahl an Items, die zu senden sind</param>
        protected void ExecuteService(ITaggedServiceWriter service, IDownloadInfo dli, IProgressCallback progressCallback, int nItemsSendSoFar, int nTotalDownloadSize)
        {
            // Passes no custom download tag state, so custom tag replies in this service's answer
            // are not forwarded to any provider.
            ExecuteService(service, dli, progressCallback, nItemsSendSoFar, nTotalDownloadSize, null);
        }

        /// <summary>Führt den Dienst aus und berichtet über dessen Fortschritt. Bendet erst,
        /// wenn der Dienst ausgeführt wurde.</summary>
        /// <param name="service">Der auszuführende Dienst</param>
        /// <param name="dli">Die Quelle der Tags zur Bestimmung von deren Bedeutung</param>
        /// <param name="progressCallback">Callback für den Fortschritt</param>
        /// <param name="nItemsSendSoFar">Bereits gesendete Items</param>
        /// <param name="nTotalDownloadSize">Gesamtzahl an Items, die zu senden sind</param>
        /// <param name="cdtState">Internal Service state handling for provider data.</param>
        private void ExecuteService(ITaggedServiceWriter service, IDownloadInfo dli, IProgressCallback progressCallback, int nItemsSendSoFar, int nTotalDownloadSize, CustomDownloadTagState cdtState)
        {
            // Polling period in milliseconds. Each time the wait times out, progress is read and
            // reported and the UI message queue is pumped.
            const int refreshIntervall = 100;
            int nBytesSent = 0;
            int nBytesToBeSent = 0;
            // Without IOnlineDevice2 these stay at their start values. nExecState then stays 0,
            // and progress for the running service adds no bytes.
            int nExecState = 0;
            int nOffset = -1;
            byte bPercentage = 0;
            bool bPercentageReported = false;
            int nPercentage = 0;

            Debug.Assert(_app.OnlineDevice != null);

            IOnlineDevice dev = _app.OnlineDevice;
            IOnlineDevice2 port2 = dev as IOnlineDevice2;

            // The service starts asynchronously so this thread can keep reporting progress. The
            // reply is collected only in the finally block.
            IAsyncResult result = dev.BeginExecuteService(service, null, null);
            IServiceReader reply;
            try
            {
                while (!result.AsyncWaitHandle.WaitOne(refreshIntervall, false))
                {
                    // get-service status available from IOnlineDevice2+ only
                    if (port2 != null)
                    {
                        port2.GetServiceStatus(result, out nExecState, out bPercentage, out nBytesSent, out nOffset);
                    }

                    // Only states 32 and 16 update the byte count, and both halve it. Any other
                    // state keeps the last value. Example: state 16 with offset 2000 and 600 bytes
                    // sent gives (2000 + 600) / 2 = 1300.
                    switch (nExecState)
                    {
                        case 32: // INGESTION
                            nBytesToBeSent = nBytesSent / 2;
                            break;
                        case 16: // EMISSION
                            nBytesToBeSent = (nOffset + nBytesSent) / 2;
                            break;
                    }

                    if (progressCallback is IProgressCallback2)
                    {
                        // Example: 4000 bytes from earlier services, 1000 from this one and a
                        // total of 10000 give (4000 + 1000) * 100 / 10000 = 50 percent. The status
                        // text shows kilobytes by dividing by 1000.
                        nPercentage = (nItemsSendSoFar + nBytesToBeSent) * 100 / nTotalDownloadSize;
                        // Once 100 percent is reached the flag latches. Later polls then keep
                        // showing the full total, even if an updated byte count would give a lower
                        // value.
                        if (nPercentage >= 100 || bPercentageReported)
                        {
                            string stStatus = String.Format(Strings.ProgressDownloading, 0, nTotalDownloadSize / 1000, nTotalDownloadSize / 1000, 100);
                            ((IProgressCallback2)progressCallback).TaskProgressAbsolute(stStatus, nTotalDownloadSize);
                            bPercentageReported = true;
                        }
                        else
                        {
                           string stStatus = String.Format(Strings.ProgressDownloading, 0, (nItemsSendSoFar + nBytesToBeSent) / 1000, nTotalDownloadSize / 1000, nPercentage);
                            ((IProgressCallback2)progressCallback).TaskProgressAbsolute(stStatus, nItemsSendSoFar + nBytesToBeSent);
                        }
                    }

                    // Pumps the Windows message queue so the UI keeps responding during the wait.
                    // Event handlers can therefore run while the service is still in progress.
                    Application.DoEvents();
                }
                Debug.Assert(result.IsCompleted);
            }
            finally
            {
                // Runs even if progress reporting throws, so the asynchronous call is always ended
                // and its reply evaluated. EvaluateReply updates Reply, the mismatch and
                // unresolved lists and the provider results from this single service.
                reply = dev.EndExecuteService(result);
                EvaluateReply(reply, dli, cdtState);
            }
        }

        /// <summary>
        /// Methode, um die richtige Laenge eines Code-Stuecks zu bekommen, unabhaengig vom 
        /// implementierten Interface. Ist sowohl fuer CodePiece(Array), als auch fuer die Hexdatei zustaendig.
        /// </summary>
        /// <param name="code">Das Code-Objekt, dessen Laenge bestimmt werden soll</param>
        /// <returns>Größe des Code-Stuecks</returns>
        protected int GetCodeLength(ICodePiece code)
        {
            // ICodePiece2 supplies its length directly, which lets code pieces without a byte
            // array in memory report a size. Other pieces use the length of Code, so Code must not
            // be null for them.
            if (code is ICodePiece2)
            {
                return ((ICodePiece2)code).Length;
            }
            else
            {
                return code.Code.Length;
            }
        }

        /// <summary>Sends the content of a prepared download stream to the device</summary>
        /// <param name="progressCallback">Callback for progress information</param>
        /// <param name="service">Tagged service write instance which is used to fillin the tagged information</param>
        /// <param name="usCmd">Command Tag</param>      
        /// <param name="dli">Download declaration info</param>
        /// <param name="binwriter">Writer holding the stream that is sent</param>
        /// <param name="nFullSize">Expected size of the data that will be written</param>
        protected void BuildService(
            IProgressCallback progressCallback,
            ref ITaggedServiceWriter service,
            ushort usCmd, IDownloadInfo dli,
            BinaryWriter binwriter,
            int nFullSize)
        {
            // Bytes already sent in earlier services. This is the progress base handed to
            // ExecuteService, and it grows by each full service's size.
            int nBytesSentTotal = 0;
            int nCurrentCodeSize = 0;
            DownloadCompactStreamTasks eCurrentSendTask = DownloadCompactStreamTasks.CodeStream;
            // Shared resume state. The Add method keeps its position in state.State and sets
            // Parent and NodeToDelete to mark a node it started but could not finish.
            DownloadState state = new DownloadState();

            progressCallback.NextTask(Strings.SendingDownloadInfo, nFullSize, "bytes");
            while (eCurrentSendTask != DownloadCompactStreamTasks.Done)
            {
                bool bOk = true;
                try
                {
                    switch (eCurrentSendTask)
                    {
                        case DownloadCompactStreamTasks.CodeStream:
                            // For a boot project the stream step writes nothing, and only the
                            // finish node follows.
                            if (!_bBootProject)
                            {
                                nCurrentCodeSize = service.Size;
                                // Copies the prepared data held in binwriter's stream in
                                // DownloadCHC chunks. False means the service filled up before the
                                // end of the stream.
                                bOk = AddDownloadStream(service, state, binwriter);
                                Debug.WriteLine("DownloadCommand# Size of Toc=" + (service.Size - nCurrentCodeSize));
                            }
                            break;
                        case DownloadCompactStreamTasks.Finish:
                            nCurrentCodeSize = service.Size;
                            // No download info is given, so the finish node carries only the
                            // programming system version and the target version.
                            bOk = AddFinishNode(service, state, null);
                            Debug.WriteLine("DownloadCommand# Size of Finish=" + (service.Size - nCurrentCodeSize));
                            break;
                    }
                    // On success the step's state is cleared before moving on, so the next Add
                    // method starts with a null state.State and creates its own.
                    if (bOk)
                    {
                        state.Reset();
                        eCurrentSendTask++;
                    }
                    else
                    {
                        Debug.WriteLine("DownloadCommand# Partitioned transfer of " + eCurrentSendTask.ToString() + ": " + (service.Size - nCurrentCodeSize) + " bytes");
                        // A node that the Add method started but did not complete is removed
                        // before sending, so the device never gets a truncated entry. The same
                        // step then runs again on the new service.
                        if (state.Parent != null && state.NodeToDelete >= 0)
                        {
                            state.Parent.RemoveAt(state.NodeToDelete);
                        }
                        // The full service goes out now. Afterwards a continuation header is built
                        // with bContinue true while the step and its state stay as they are, so
                        // the same Add method resumes where it stopped.
                        ExecuteService(service, dli, progressCallback, nBytesSentTotal, nFullSize);

                        if (!(progressCallback is IProgressCallback2))
                        {
                            // Older callbacks receive the service size as a progress step.
                            // IProgressCallback2 callbacks were already updated inside
                            // ExecuteService.
                            progressCallback.TaskProgress(Strings.ProgressDownloadingOld, service.Size);
                        }
                        nBytesSentTotal += service.Size;
                        service = PrepareDownload(usCmd, true, dli);
                    }
                }
                catch (EndOfBufferException)
                {
                    // The Add methods catch buffer overflows themselves and return false, so this
                    // catch only asserts. The loop then runs the same step again.
                    Debug.Assert(false, "BuildService: No more End of Buffer Exceptions expected.");
                }
            }
        }

        /// <summary>Prepares the codegeneration to send each task individualy</summary>
        /// <param name="progressCallback">Callback for progress information</param>
        /// <param name="service">Tagged service write instance which is used to fillin the tagged information</param>
        /// <param name="usCmd">Command Tag</param>      
        /// <param name="dli">Download declaration info</param>
        /// <param name="binwriter">Output file, where the values will be written to</param>
        /// <param name="nFullSize">Expected size of the data that will be written</param>
        /// <param name="bForHexFile">True, if downloadinfo is for out-file</param>
        /// <param name="cdtState">Holds information about previous, unset custom download tags.</param>
        protected void BuildService(
            IProgressCallback progressCallback,
            ref ITaggedServiceWriter service,
            ushort usCmd, IDownloadInfo dli,
            BinaryWriter binwriter,
            int nFullSize,
            bool bForHexFile,
            CustomDownloadTagState cdtState)
        {
            int nCodeBytesSentForPout = 0;
            int nBytesSentTotal = 0;
            int nCurrentCodeSize = 0;
            DownloadTasks eCurrentSendTask = DownloadTasks.Toc;
            // One state object serves all sections. Each Add method recognises its own state type
            // in state.State, and state.Reset clears it between sections.
            DownloadState state = new DownloadState();

            // state holder for Pous and Ext Refs

            progressCallback.NextTask(Strings.SendingDownloadInfo, nFullSize, "bytes");
            while (eCurrentSendTask != DownloadTasks.Done)
            {
                bool bOk = true;
                try
                {
                    switch (eCurrentSendTask)
                    {
                        case DownloadTasks.Toc:
                            if (!_bBootProject)
                            {
                                nCurrentCodeSize = service.Size;
                                // The TOC has to fit into one service, because AddToc throws when
                                // the same step is entered a second time.
                                bOk = AddToc(service, state, dli, bForHexFile);
                                Debug.WriteLine("DownloadCommand# Size of Toc=" + (service.Size - nCurrentCodeSize));
                            }
                            break;
                        case DownloadTasks.Pous:
                            nCurrentCodeSize = service.Size;
                            //for HexFile, the CodePOUs are downloaded in Status Node
                            if (!bForHexFile)
                            {
                                // In the hex-file case AddToc also writes a code count of 0, so
                                // the TOC and the missing POU section agree.
                                bOk = AddPous(service, state, dli.CodePieces, out nCodeBytesSentForPout);
                                Debug.WriteLine("DownloadCommand# Size of POUs=" + (service.Size - nCurrentCodeSize));
                            }
                            break;
                        case DownloadTasks.ExternalFuncs:
                            nCurrentCodeSize = service.Size;
                            // Resumes at the reference position kept in ExtRefsState when a
                            // previous service ran full.
                            bOk = AddExternalFuncs(service, state, dli);
                            Debug.WriteLine("DownloadCommand# Size of ExternalFuncs=" + (service.Size - nCurrentCodeSize));

                            break;
                        case DownloadTasks.IecFuncs:
                            nCurrentCodeSize = service.Size;
                            // Named by the debug text as IEC function registration.
                            bOk = AddRegisterIecFunctions(service, state, dli);
                            Debug.WriteLine("DownloadCommand# Size of RegisterIecFunctions=" + (service.Size - nCurrentCodeSize));
                            break;
                        case DownloadTasks.ApplicationInfo:
                            nCurrentCodeSize = service.Size;
                            // usCmd decides whether the build time comes from the code state
                            // provider or from the current clock.
                            bOk = AddApplicationInfo(service, state, dli, usCmd);
                            Debug.WriteLine("DownloadCommand# Size of ApplicationInfo=" + (service.Size - nCurrentCodeSize));
                            break;
                        case DownloadTasks.CustomDownloadTags:
                            nCurrentCodeSize = service.Size;
                            // Without a tag state the custom tag step is skipped.
                            // AddCustomDownloadTags expects state.State to hold the
                            // CustomDownloadTagState assigned just below.
                            if (cdtState != null)
                            {
                                // Assigned again on every retry of this step, because state.Reset
                                // after the previous section left state.State empty.
                                state.State = cdtState;
                                bOk = AddCustomDownloadTags(service, state, dli);
                                Debug.WriteLine("DownloadCommand# Size of Custom Download Tags=" + (service.Size - nCurrentCodeSize));
                            }
                            break;
                        case DownloadTasks.Finish:
                            nCurrentCodeSize = service.Size;
                            // Here the download info is passed, so the finish node also carries
                            // all pointer locations and the communication flags.
                            bOk = AddFinishNode(service, state, dli);
                            Debug.WriteLine("DownloadCommand# Size of Finish=" + (service.Size - nCurrentCodeSize));
                            break;
                    }
                    if (bOk)
                    {
                        state.Reset();
                        ++eCurrentSendTask;
                        // When existing download tags were requested, the bytes written so far are
                        // mirrored into the tag state's stream after each finished section before
                        // CustomDownloadTags. When CustomDownloadTags is next, they are mirrored
                        // once more and flushed, and the state is closed when Finish is next.
                        if (cdtState != null)
                        {
                            if (cdtState.ExistingDownloadTagsRequested)
                            {
                                if (eCurrentSendTask < DownloadTasks.CustomDownloadTags)
                                {
                                    AddTagDataToStream(ref service, cdtState, false);
                                }
                                else if (eCurrentSendTask == DownloadTasks.CustomDownloadTags)
                                {
                                    AddTagDataToStream(ref service, cdtState, false);
                                    cdtState.Flush();
                                }
                                else if (eCurrentSendTask == DownloadTasks.Finish)
                                {
                                    cdtState.Close();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Both branches only write debug output. For POUs the text reports the
                        // running total next to this service's data size.
                        if (eCurrentSendTask == DownloadTasks.Pous)
                        {
                            Debug.WriteLine("DownloadCommand# Transfered " + nBytesSentTotal + " bytes of code in " + (service.Size - nCurrentCodeSize) + " bytes of data");
                        }
                        else
                        {
                            Debug.WriteLine("DownloadCommand# Partitioned transfer of " + eCurrentSendTask.ToString() + ": " + (service.Size - nCurrentCodeSize) + " bytes");
                        }
                        // Same rollback as in the compact loop. The marked node is dropped before
                        // the service leaves this method.
                        if (state.Parent != null && state.NodeToDelete >= 0)
                        {
                            state.Parent.RemoveAt(state.NodeToDelete);
                        }
                        // With a binwriter (boot project to a stream), each full chunk is written
                        // to the stream instead of being sent. The next chunk starts with a
                        // PrepareBootproject header flagged as a continuation.
                        if (binwriter != null)
                        {
                            service.WriteTo(binwriter);
                            service = PrepareBootproject(true);
                        }
                        else
                        {
                            // Before an early section is sent, its remaining new bytes are copied
                            // into the tag stream and the recording offset is reset, because a
                            // fresh service replaces this one afterwards.
                            if (cdtState != null && cdtState.ExistingDownloadTagsRequested && eCurrentSendTask < DownloadTasks.CustomDownloadTags)
                            {
                                AddTagDataToStream(ref service, cdtState, true);
                            }
                            // nBytesSentTotal is the sum of all earlier services, which keeps the
                            // progress bar moving across chunks.
                            ExecuteService(service, dli, progressCallback, nBytesSentTotal, nFullSize);

                            //old Progress API
                            if (!(progressCallback is IProgressCallback2))
                            {
                                progressCallback.TaskProgress(Strings.ProgressDownloadingOld, service.Size);
                            }
                            nBytesSentTotal += service.Size;

                            // The continuation header sets DLF_CONTINUEDOWNLOAD and leaves out the
                            // code id, data id and encryption tag.
                            service = PrepareDownload(usCmd, true, dli);
                        }
                    }
                }
                catch (EndOfBufferException)
                {
                    Debug.Assert(false, "BuildService: No more End of Buffer Exceptions expected.");
                }
            }
        }


        /// <summary>
        /// Appends the part of the service that has not yet been recorded to
        /// cdtState.DownloadedTags. ServiceOffset holds how many bytes of the current service were
        /// already copied. At 0 the whole service is written and the offset becomes its size;
        /// otherwise the service is serialized to a temporary stream and only the bytes past the
        /// offset are appended. The ref parameter is not reassigned here.
        /// </summary>
        private void AddTagDataToStream(ref ITaggedServiceWriter service, CustomDownloadTagState cdtState, bool bPartial)
        {
            //we have a clean and valid service here
            ChunkedMemoryStream stream = new ChunkedMemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            
            if (cdtState != null && cdtState.ExistingDownloadTagsRequested && cdtState.DownloadedTags != null)
            {
                if (cdtState.ServiceOffset == 0)
                {
                    service.WriteTo(cdtState.DownloadedTags);
                    cdtState.ServiceOffset = service.Size;
                }
                else
                {
                    //write service to temp stream
                    service.WriteTo(writer);
                    writer.Flush();
                    // Example: an offset of 120 and a serialized service of 200 bytes append 80
                    // bytes and move the offset to 200. A service no longer than the offset
                    // appends nothing.
                    int len = (int)writer.BaseStream.Length - cdtState.ServiceOffset;
                    if (len > 0)
                    {
                        byte[] buffer = new byte[len];
                        //read new data from tempstream
                        writer.BaseStream.Seek(cdtState.ServiceOffset, SeekOrigin.Begin);
                        writer.BaseStream.Read(buffer, 0, len);
                        //write data to stream
                        cdtState.DownloadedTags.Write(buffer, 0, buffer.Length);
                        cdtState.ServiceOffset = (int)writer.BaseStream.Length;
                    }
                    writer.Close();                   
                }
                // bPartial is passed just before the service is sent and replaced, so the next
                // service is recorded from its first byte again.
                if (bPartial)
                {
                    cdtState.ServiceOffset = 0;
                }
            }
        }


        /// <summary>Writes the boot information, the application creation and the code download to the writer</summary>
        /// <param name="writer">Binary writer to write the boot project information to</param>
        /// <param name="bHexFile">True, if downloadinfo is for a hex file (creation of boot project)</param>
        internal void CreateBootProject(BinaryWriter writer, bool bHexFile)
        {
            // Tag ids of the boot information node and its children, used only in this method.
            const ushort BOOTINFO = 129;
            const ushort APPNAME = 112;
            const ushort APPIDENT = 113;
            const ushort PARENTAPP = 114;
            const ushort PARENTAPPIDENT = 115;
            const ushort APPSESSIONID = 116;
            const ushort RUNTIMEID = 117;

            ICompileContext ctx = SystemInstances.LanguageModelMgr.GetCompileContext(_app.ApplicationGuid);
            TargetByteOrder tByteOrder = TargetByteOrder.LittleEndian;
            // Byte order follows the code generator setting. PrepareBootproject makes the same
            // choice, so all parts of the stream agree.
            if (ctx.Codegenerator.MotorolaByteOrder)
            {
                tByteOrder = TargetByteOrder.BigEndian;
            }
            // create service header for code download
            ITaggedServiceWriter service = new TaggedServiceWriter(int.MaxValue, 0xcd55, tByteOrder, 2, (int)ExecutionFlags.Normal | (int)ExecutionFlags.BootupDownload, 0);   // info: nBufferSize==LARGE_BUFFER bei der Hexdatei!!!

            // The writer is created with int.MaxValue as its buffer size, so this boot information
            // is built as one service and written to the stream in one piece.
            IComplexNodeWriter complex = service.AddComplexTag(BOOTINFO);

            // fill application name
            IDataNodeWriter nameWriter = complex.AddDataTag(APPNAME, ContentAlignment.Align40);
            // The name is written as ASCII and padded with zero bytes up to the tag alignment. The
            // parent name below is written the same way.
            nameWriter.Write(_app.ApplicationName, Encoding.ASCII);
            nameWriter.AlignWithFillByte((byte)0);

            // fill application Id
            IDataNodeWriter identWriter = complex.AddDataTag(APPIDENT, ContentAlignment.Align40);
            // new IDs (3.2.2.40, CR8802 has higher Version
            if (OnlineApplication.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 2, 2, 40))
            {
                Guid clientId = Guid.Empty;
                Guid activeId = Guid.Empty;

                SystemInstances.LanguageModelMgr.GetDownloadIds(_app.ApplicationGuid, ref clientId, ref activeId);

                identWriter.Write(clientId.ToByteArray());
                identWriter.Write(activeId.ToByteArray());
            }
            else
            {
                // old IDs
                identWriter.Write(_app.CodeId.ToByteArray());
                identWriter.Write(_app.DataId.ToByteArray());
            }

            // parent application stuff
            if (_app.OnlApplObject.ParentApplicationGuid != Guid.Empty)
            {
                // The parent identifier tag is only added when the parent application can be
                // resolved. An unknown parent GUID adds nothing, while the parent name tag further
                // down depends only on the name.
                IOnlineApplication parentApp = SystemInstances.OnlineMgr.GetApplication(_app.OnlApplObject.ParentApplicationGuid);
                if (parentApp != null)
                {
                    IDataNodeWriter parentidentWriter = complex.AddDataTag(PARENTAPPIDENT, ContentAlignment.Align40);
                    // new IDs (3.2.2.40, CR9062 has higher Version
                    if (OnlineApplication.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 2, 2, 40))
                    {
                        Guid clientId = Guid.Empty;
                        Guid activeId = Guid.Empty;

                        SystemInstances.LanguageModelMgr.GetDownloadIds(parentApp.ApplicationGuid, ref clientId, ref activeId);

                        parentidentWriter.Write(clientId.ToByteArray());
                        parentidentWriter.Write(activeId.ToByteArray());
                    }
                    else
                    {
                        // old IDs
                        parentidentWriter.Write(parentApp.CodeId.ToByteArray());
                        parentidentWriter.Write(parentApp.DataId.ToByteArray());
                    }
                }
            }

            // fill session id
            IDataNodeWriter sessionIdWriter = complex.AddDataTag(APPSESSIONID, ContentAlignment.Align40);
            sessionIdWriter.Write(_app.ApplicationSessionId);

            // fill runtime id
            IDataNodeWriter runtimeWriter = complex.AddDataTag(RUNTIMEID, ContentAlignment.Align40);
            IDeviceObject dev = OnlineDevice.GetDeviceObjectFromGuid(_app.DeviceGuid);
            IDeviceIdentification ident = dev.DeviceIdentification;
            uint uiIdent = 0;
            try
            {
                // The device id is read as two hexadecimal words separated by a space, with the
                // vendor in the high 16 bits and the product in the low 16. Example: "0010 0002"
                // gives 0x00100002. Any parse error leaves the value at 0, which is still written.
                string[] stTypeAndId = ident.Id.Split(' ');
                ushort vendor = ushort.Parse(stTypeAndId[0], System.Globalization.NumberStyles.HexNumber);
                ushort product = ushort.Parse(stTypeAndId[1], System.Globalization.NumberStyles.HexNumber);
                uiIdent = ((uint)vendor << 16) | ((uint)product);
            }
            catch
            {
            }
            runtimeWriter.Write((int)uiIdent);

            // onlinechange stuff
            // Parent-Child-Relationship
            if (_app.ParentApplicationName != String.Empty)
            {
                // The parent name tag is only added when the application has a parent name.
                IDataNodeWriter parentnameWriter = complex.AddDataTag(PARENTAPP, ContentAlignment.Align40);
                parentnameWriter.Write(_app.ParentApplicationName, Encoding.ASCII);
                parentnameWriter.AlignWithFillByte((byte)0);
            }

            // write bootinfo
            service.WriteTo(writer);

            // now create app object
            ITaggedServiceWriter servicecreateapp = new TaggedServiceWriter(int.MaxValue, 0xcd55, tByteOrder, 2, (int)ExecutionFlags.Normal, 0);
            // The second service creates the application object on the device. It goes into the
            // stream right after the boot information, and the code download chunks follow.
            string stParentName = _app.ParentApplicationName;
            _app.CreateAppOnDeviceService(servicecreateapp, stParentName);

            // write app object creation
            servicecreateapp.WriteTo(writer);

            // download code generation
            StreamDownloadCommand(writer, bHexFile);
        }

        /// <summary>
        /// Magic Method to Download the Boot Project Information in Small Chunks and 
        /// to write the information to a stream instead to Service.
        /// </summary>
        /// <param name="writer">Binary writer to write the boot project information to</param>
        /// <param name="bHexFile">True, if downloadinfo is for a hex file (creation of boot project)</param>
        internal void StreamDownloadCommand(BinaryWriter writer, bool bHexFile)
        {
            // The offline boot project info is used. A missing one throws before any download
            // chunk is written, although CreateBootProject may already have written its first two
            // services.
            IDownloadInfo dli = (SystemInstances.LanguageModelMgr as ILanguageModelManager4).GetOfflineBootProjectInfo(_app.ApplicationGuid);

            if (dli == null)
            {
                throw new OnlineManagerException(String.Format(Strings.ErrNoDownloadInfo, _app.ApplicationName));
            }
            IOnlineApplicationObject6 AppObj6 = OnlineApplication.GetOnlApplObjectFromGuid(_app.ApplicationGuid) as IOnlineApplicationObject6;
            // Encryption is set up before the first header is built, so PrepareBootproject already
            // includes the EncryptionInfo tag in it.
            if (AppObj6 != null && AppObj6.EncryptedDownload)
            {
                _EncryptionInfo = OnlineApplication.EncryptDownloadCode(dli, AppObj6.FirmCode, AppObj6.ProductCode);
            }

            // The estimate serves only as the progress total for the lengthy operation.
            int nEstSize = GetEstimatedDownloadSize(dli);

            // The first chunk header carries flag value 0. Later chunks created inside
            // BuildService use 1.
            ITaggedServiceWriter service = PrepareBootproject(false);
            IProgressCallback prog = SystemInstances.Engine.StartLengthyOperation();
            try
            {
                // we need a custom download tag state to initialize the stream writing.
                CustomDownloadTagState cdtState = new CustomDownloadTagState();
                // Passing the writer makes BuildService write each full chunk to the stream
                // instead of sending it. A tag state is always given, so the custom tag step runs
                // and its bytes are recorded.
                BuildService(prog, ref service, OnlineConst.DLC_DOWNLOAD_PROGRAM, dli, writer, nEstSize, bHexFile, cdtState);
            }
            finally
            {
                prog.Finish();
            }

            // BuildService leaves the last, partly filled chunk in service, so it is written here
            // once the progress display has finished.
            service.WriteTo(writer);
        }

        /// <summary>
        /// Communicates the chosen download to the target.
        /// </summary>
        ///<remarks>Downloading by this method is 2-phased:
        ///
        /// 1. The downloaded object is put into so-called event -  or status-section (only If no service has been executed so far!)
        /// 2. An boot application has been generated on the target.  
        ///</remarks>
        /// <param name="guidDataId">GUID für den ausgewählten Datencode</param>
        /// <param name="guidCodeId">GUID für den ausgewählten Progammcode</param>
        /// <param name="dli">Download declaration info</param>
        /// <param name="binwriter">Output file, where the values will be written to</param>
        /// <param name="lDownloadStreamLen">Download stream length, 0 to use an estimate</param>
        /// <returns>Returns true for success on downloading</returns>
        internal bool Execute(ref Guid guidDataId, ref Guid guidCodeId, IDownloadInfo dli, BinaryWriter binwriter, long lDownloadStreamLen)
        {
            ushort usCmd;
            // Encryption is only set up for a plain program download, not for stream output, a
            // boot project or an online change.
            if (binwriter == null && !this._bBootProject && !this._bOnlineChange)
            {
                // first check if we need encryption.
                IOnlineApplicationObject6 AppObj6 = OnlineApplication.GetOnlApplObjectFromGuid(_app.ApplicationGuid) as IOnlineApplicationObject6;
                if (AppObj6 != null && AppObj6.EncryptedDownload)
                {
                    this._EncryptionInfo = OnlineApplication.EncryptDownloadCode(dli, AppObj6.FirmCode, AppObj6.ProductCode);
                }
            }
            // Command choice has a fixed priority: boot project, then online change, then an
            // encrypted download, then stream output, then a plain program download.
            if (_bBootProject)
            {
                usCmd = OnlineConst.DLC_DOWNLOAD_BOOT_INFO;
            }
            else if (_bOnlineChange)
            {
                usCmd = OnlineConst.OLC_APPLY;
            }
            else if (this.EncryptionInfo != null)
            {
                usCmd = OnlineConst.DLC_ENCRYPED_PROGRAM_DOWNLOAD;
            }
            else if (binwriter != null)
            {
                usCmd = OnlineConst.DLC_WRITE_BOOT_SOURCE_KEEP_CONNECTION;
            }
            else
            {
                usCmd = OnlineConst.DLC_DOWNLOAD_PROGRAM;
            }

            // Notifies the application before anything is built, using the chosen command.
            _app.OnBeforeDownload(usCmd);

            // get the rough download size to be send for fraction calculation only
            int nEstSize;

            // A known stream length replaces the estimate and gives exact progress for
            // stream-based downloads.
            if (lDownloadStreamLen == 0)
            {
                nEstSize = GetEstimatedDownloadSize(dli);
            }
            else
            {
                nEstSize = (int)lDownloadStreamLen;
            }

            // create progress indicator on statusbar
            IProgressCallback prog = SystemInstances.Engine.StartLengthyOperation();
            // The operation cannot be cancelled once services are being sent.
            prog.Abortable = false;

            IOnlineApplicationObject5 Appl5;

            try
            {
                Appl5 = OnlineApplication.GetOnlApplObjectFromGuid(_app.ApplicationGuid) as IOnlineApplicationObject5;

                // Flags start at 0 on each Execute. The boot-application bits are only set for
                // plain and stream program downloads on targets that support them, and
                // DLF_WRITEBOOTAPPLICATION is only set together with DLF_USEBOOTAPPFROMDOWNLOAD.
                _usFlags = 0;
                if (Appl5 != null)
                {
                    if (Appl5.TargetSupportsBootApplicationOnDownload)
                    {
                        if ((usCmd == OnlineConst.DLC_DOWNLOAD_PROGRAM) || (usCmd == OnlineConst.DLC_WRITE_BOOT_SOURCE_KEEP_CONNECTION))
                        {
                            _usFlags |= (int)DownloadFlags.DLF_USEBOOTAPPFROMDOWNLOAD;
                            if (Appl5.BootApplicationSettings.CreateBootApplicationOnDownload)
                            {
                                _usFlags |= (int)DownloadFlags.DLF_WRITEBOOTAPPLICATION;
                            }
                        }
                    }
                }

                // BuildService (at least partially)
                ITaggedServiceWriter service = PrepareDownload(usCmd, false, dli);
                // A fresh tag state for each Execute. Only the online path uses it while building,
                // but the final ExecuteService also receives it, so custom tag results in the last
                // reply reach the providers.
                CustomDownloadTagState cdtState = new CustomDownloadTagState();
                // With a binwriter, the compact overload sends the data already prepared in that
                // writer's stream. Otherwise every section is generated from the download info.
                if (binwriter != null)
                {
                    // download info for disk file
                    BuildService(prog, ref service, usCmd, dli, binwriter, nEstSize);
                }
                else
                {
                    // download info to online service
                    BuildService(prog, ref service, usCmd, dli, null, nEstSize, false, cdtState);
                }

                // Make the fraction calculator a bit more secure
                if (nEstSize < service.Size)
                    nEstSize = service.Size;

                // ExecuteService (includes sending the remainder, i.e. service might not
                // be empty on entry and after return!)
                ExecuteService(service, dli, prog, nEstSize - service.Size, nEstSize, cdtState);

                // For IProgressCallback2 the final report always shows the full total, however far
                // off the estimate was.
                if (!(prog is IProgressCallback2))
                {
                    prog.TaskProgress(Strings.ProgressDownloadingOld, service.Size);
                }
                else
                {
                    string stStatus = String.Format(Strings.ProgressDownloading, 0, nEstSize / 1000, nEstSize / 1000, 100);
                    ((IProgressCallback2)prog).TaskProgressAbsolute(stStatus, nEstSize); // Last progress has always 100%
                }

                // Context updates only run after a successful download that is not a boot project.
                // Example: with a boot application created on download, no online change, a timing
                // of DOWNLOAD_SOURCE_AFTER_BOOT_PROJECT and ILanguageModelManager18 available, the
                // synchronous-write update runs. Without ILanguageModelManager18,
                // UpdateDownloadContext with true runs instead.
                if (!this._bBootProject && this.Reply == ERROR.Ok)
                {
                    if ((Appl5 != null) && Appl5.BootApplicationSettings.CreateBootApplicationOnDownload && !_bOnlineChange && (SystemInstances.LanguageModelMgr is ILanguageModelManager11))
                    {
                        // only synchronous source download should write synchronous values to the source conection
                        if ((ProjectOptionsHelper.SourceDownloadTiming == DOWNLOAD_SOURCE_AFTER_BOOT_PROJECT
                         || ProjectOptionsHelper.SourceDownloadTiming == DOWNLOAD_SOURCE_AFTER_PROGRAM_DOWNLOAD
                         || ProjectOptionsHelper.SourceDownloadTiming == DOWNLOAD_SOURCE_AFTER_BOOT_PROJECT_AND_PROGRAM_DOWNLOAD)
                          && (SystemInstances.LanguageModelMgr is ILanguageModelManager18))
                        {
                            (SystemInstances.LanguageModelMgr as ILanguageModelManager18).UpdateDownloadContextSynchWriteContext(_app.ApplicationGuid, true);
                        }
                        else
                            (SystemInstances.LanguageModelMgr as ILanguageModelManager11).UpdateDownloadContext(_app.ApplicationGuid, true);
                    }
                    else if ((ProjectOptionsHelper.SourceDownloadTiming == DOWNLOAD_SOURCE_AFTER_PROGRAM_DOWNLOAD
                           || ProjectOptionsHelper.SourceDownloadTiming == DOWNLOAD_SOURCE_AFTER_BOOT_PROJECT_AND_PROGRAM_DOWNLOAD)
                           && (SystemInstances.LanguageModelMgr is ILanguageModelManager7))
                    {
                        // only synchronous source download should write synchronous values to the source conection
                        (SystemInstances.LanguageModelMgr as ILanguageModelManager7).UpdateDownloadContextSynchWriteContext(_app.ApplicationGuid);
                    }
                    else
                    {
                        // Fallback when neither branch above applies, including a manager that
                        // lacks ILanguageModelManager7.
                        SystemInstances.LanguageModelMgr.UpdateDownloadContext(_app.ApplicationGuid);
                    }
                }
            }
            finally
            {
                prog.Finish();
            }

            // notify device/application
            AppInvalidException exc = null;
            // Reply was set by EvaluateReply during the service calls. Only on ERROR.Ok are the
            // new code and data ids handed back through the ref parameters. On ERROR.Exception the
            // notifications receive an AppInvalidException, and other errors pass null.
            if (this.Reply == ERROR.Ok)
            {
                guidCodeId = dli.CodeId;
                guidDataId = dli.DataId;
            }
            else if (this.Reply == ERROR.Exception)
            {
                exc = new AppInvalidException(Strings.AppInvalidException, _app.ApplicationName);
            }
            // Both notifications run on success and on failure, but not when an exception left the
            // try block above.
            _app.OnDuringDownload(usCmd, exc);
            _app.OnAfterDownload(usCmd, exc);

            // Success means that the aggregated result of all replies is ERROR.Ok.
            return (this.Reply == ERROR.Ok);
        }

        internal string[] GetUnresolvedApplications()
        {
            // A new array is filled from the list on each call, so callers get the names collected
            // up to now and cannot change the list.
            string[] names = new string[_unresolvedApplications.Count];
            _unresolvedApplications.CopyTo(names);
            return names;
        }

        internal string[] GetUnresolvedReferences()
        {
            // A copy of the unresolved external reference names, in the order the replies reported
            // them.
            string[] names = new string[_unresolvedReferences.Count];
            _unresolvedReferences.CopyTo(names);
            return names;
        }

        internal SignatureMismatch[] GetSignatureMismatches()
        {
            // A copy of the CRC mismatches gathered from all replies of this instance.
            SignatureMismatch[] sigM = new SignatureMismatch[_signatureMismatches.Count];
            _signatureMismatches.CopyTo(sigM);
            return sigM;
        }

        internal VersionMismatch[] GetVersionMismatches()
        {
            // A copy of the library version mismatches gathered from all replies of this instance.
            VersionMismatch[] verM = new VersionMismatch[_versionMismatches.Count];
            _versionMismatches.CopyTo(verM);
            return verM;
        }

        internal ERROR Reply
        {
            // Read-only view of the result that EvaluateReply aggregates.
            get { return _reply; }
        }

        protected ITaggedServiceWriter PrepareBootproject(bool bContinue)
        {
            // compute service to prepare download
            ushort usFlags;
            // Flag value 1 marks every chunk after the first one of the boot project stream.
            if (bContinue)
            {
                usFlags = 1;
            }
            else
            {
                usFlags = 0;
            }

            // read payload size from service from targetsettings
            ICompileContext ctx = SystemInstances.LanguageModelMgr.GetCompileContext(_app.ApplicationGuid);
            TargetByteOrder tByteOrder = TargetByteOrder.LittleEndian;
            if (ctx.Codegenerator.MotorolaByteOrder)
            {
                tByteOrder = TargetByteOrder.BigEndian;
            }
            IDeviceObject devobj = OnlineDevice.GetDeviceObjectFromGuid(_app.DeviceGuid);
            ITargetSettings tset = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devobj.DeviceIdentification);

            string stRuntimeVersion = tset.GetStringValue("runtime_identification\\version", String.Empty);
            Version RuntimeVersion = new Version(0, 0, 0, 0);
            if (stRuntimeVersion != String.Empty)
            {
                try
                {
                    RuntimeVersion = new Version(stRuntimeVersion);
                }
                catch
                {
                    //no catch: mismatch in version string- use the default version.
                }
            }
            bool bNew_TargetSetting = false;
            // From runtime version 3.5 on, the online section must define
            // communication-buffer-size. If the section or the setting is missing, the method
            // throws instead of using the default.
            if (RuntimeVersion >= new Version(3, 5, 0, 0))
            {
                //New behaviour, use the runtime's setting.
                ITargetSection onlineSection = tset.Sections[OnlineSettingsFormat.SECTION];
                if (onlineSection == null)
                    bNew_TargetSetting = true;
                else
                {
                    ITargetSetting setting = onlineSection.Settings["communication-buffer-size"];
                    if (setting == null)
                        bNew_TargetSetting = true;
                }
            }
            if (bNew_TargetSetting)
            {
                throw new OnlineManagerException(String.Format(Strings.ErrNoBufferSizeException, _app.ApplicationName));
            }
            // Runtimes below version 3.5, and ones whose version is missing or unreadable, may
            // lack the setting and then get 65536 bytes. The value is passed to the writer as its
            // buffer size.
            int nBufferSize = tset.GetIntValue(OnlineSettingsFormat.ONLINE_COM_BUFFER_SIZE_PATH, 65536);

            ITaggedServiceWriter service = new TaggedServiceWriter(
                nBufferSize,
                (ushort)OnlineServiceId.ObjectManager,
                tByteOrder,
                (int)DeviceCommand.WriteDeviceDependent,
                (int)ExecutionFlags.Normal | (int)ExecutionFlags.BootupDownload,
                0);
            IDataNodeWriter prepareFrame = service.AddDataTag(
                (ushort)OnlineObjectTag.DownloadBoot, ContentAlignment.Align40);
            // Header layout: 32-bit session id, 16-bit flags, then a 16-bit zero word.
            prepareFrame.Write((uint)_app.ApplicationSessionId);
            prepareFrame.Write(usFlags);
            prepareFrame.Write((ushort)0);
            // Unlike PrepareDownload, this adds the encryption tag to every chunk header, whether
            // or not it is a continuation.
            if (EncryptionInfo != null)
            {
                IDataNodeWriter cryptInfo = service.AddDataTag((ushort)OnlineObjectTag.EncryptionInfo, ContentAlignment.Align40);
                cryptInfo.Write(EncryptionInfo._FirmCode);
                cryptInfo.Write(EncryptionInfo._ProductCode);
                cryptInfo.Write(EncryptionInfo._EncryptionCode);
                cryptInfo.Write(EncryptionInfo._CRC);
                cryptInfo.Write(EncryptionInfo._EncryptedKey);
            }

            return service;
        }

        protected ITaggedServiceWriter PrepareDownload(ushort usCmd, bool bContinue, IDownloadInfo dli)
        {
            // beginning of an incremental or incomplete download

            if (_app.OnlineDevice == null)
            {
                // Without a connected device no service can be created, so building stops here
                // before any content is added.
                throw new DeviceNotConnectedException(Strings.DeviceNotConnected);
            }
            // create service header for code download
            ITaggedServiceWriter service = _app.OnlineDevice.CreateService(
                (int)DeviceCommand.WriteDeviceDependent, usCmd);

            // For a boot project the service only identifies the application by session id inside
            // a BootProject node. No Prepare frame and no flags are written.
            if (_bBootProject)
            {
                // object manager usCmd...
                IComplexNodeWriter tbootinfo = service.AddComplexTag((int)OnlineObjectTag.BootProject);
                IDataNodeWriter dnWriter = tbootinfo.AddDataTag((int)OnlineObjectTag.AppSessionId, ContentAlignment.Align40);
                dnWriter.Write(_app.ApplicationSessionId);
            }
            else
            {
                // add flags to flag overview
                if (bContinue)
                {
                    // The continue bit is ORed into the shared _usFlags field, so it stays set for
                    // every later chunk built by this instance.
                    _usFlags |= (ushort)DownloadFlags.DLF_CONTINUEDOWNLOAD;
                }

                // compute service to download code
                IDataNodeWriter prepareFrame = service.AddDataTag(
                    (ushort)OnlineServiceTag.Prepare, ContentAlignment.Align40);
                // Prepare frame layout: 32-bit session id, 16-bit flags and a 16-bit zero word.
                // Only a first chunk then adds the 16-byte code id and the 16-byte data id.
                prepareFrame.Write((uint)_app.ApplicationSessionId);
                prepareFrame.Write(_usFlags);
                prepareFrame.Write((ushort)0);

                if (!bContinue)
                {
                    // only done only when prepare everything from scratch (bContinue = false)
                    prepareFrame.Write(dli.CodeId.ToByteArray());

                    prepareFrame.Write(dli.DataId.ToByteArray());

                    // encrypted download
                    if (EncryptionInfo != null)
                    {
                        IDataNodeWriter cryptInfo = service.AddDataTag((ushort)OnlineObjectTag.EncryptionInfo, ContentAlignment.Align40);
                        cryptInfo.Write(EncryptionInfo._FirmCode);
                        cryptInfo.Write(EncryptionInfo._ProductCode);
                        cryptInfo.Write(EncryptionInfo._EncryptionCode);
                        cryptInfo.Write(EncryptionInfo._CRC);
                        cryptInfo.Write(EncryptionInfo._EncryptedKey);
                    }
                }
            }

            return service;
        }

        protected bool AddDownloadStream(ITaggedServiceWriter service, DownloadState state, BinaryWriter binwriter)
        {
            // Returns false at once when the service is full, which makes BuildService send it and
            // call again with a fresh service.
            if (service.AvailableBytes == 0)
                return false; // service full

            CompactDownloadStreamState infoState = state.State as CompactDownloadStreamState;
            if (infoState == null)
            {
                infoState = new CompactDownloadStreamState();
                state.State = infoState;
            }
            int nDownloadSize = infoState.nSent;
            // Loops until the whole stream is copied. Each tag holds its length, its offset in the
            // stream and the bytes, so the receiver can place every chunk.
            while (nDownloadSize < binwriter.BaseStream.Length)
            {
                try
                {
                    IDataNodeWriter dtToc = service.AddDataTag(
                    (ushort)OnlineObjectTag.DownloadCHC, ContentAlignment.Align40);
                    // 8 bytes of the tag go to the two int headers. Example: 1000 free bytes and
                    // 5000 remaining give a 992-byte chunk, and the next one starts at offset 992.
                    int nPaket = Math.Min((int)dtToc.AvailableBytes - 8, (int)binwriter.BaseStream.Length - nDownloadSize);
                    byte[] buffer = new byte[nPaket];
                    binwriter.BaseStream.Position = nDownloadSize;
                    binwriter.BaseStream.Read(buffer, 0, nPaket);
                    dtToc.Write(nPaket);
                    dtToc.Write(nDownloadSize);
                    dtToc.Write(buffer, 0, nPaket);
                    nDownloadSize += nPaket;              
                    // Stored after every tag, so a later overflow resumes in the next service at
                    // the first byte not yet copied.
                    infoState.nSent = nDownloadSize;
                }
                catch (EndOfBufferException)
                {
                    return false; // false = service is full, but not all TOC entries fit into
                }
            }           
            return true;
        }

        protected bool AddToc(ITaggedServiceWriter service, DownloadState state, IDownloadInfo dli, bool bForHexFile)
        {
            // The TOC cannot be split. A non-null state means an earlier call for this step ran
            // out of space, and a second attempt throws a CHCMessagesize result exception instead
            // of resuming.
            if (state.State != null)
            {
                OnlineUtility.ThrowResultException(ERROR.CHCMessagesize);
            }
            // nothing saved state is dummy
            state.State = new Object();

            try
            {
                IDataNodeWriter dtToc = service.AddDataTag(
                    (ushort)OnlineObjectTag.AreaToc, ContentAlignment.Align40);
                // TOC layout: area count, the constant 1, the code piece count (0 for hex files),
                // the external reference count, code id and data id, then size, index and flags
                // for each area, then one checksum per area.
                dtToc.Write((short)dli.Areas.Length);
                dtToc.Write((short)1); //should always be 1 (= 32 bit)
                int nCodeOffset = dli.CodePieces.Length;
                //in case of a hex file, no code ids are wanted
                if (bForHexFile)
                {
                    nCodeOffset = 0;
                }
                dtToc.Write(nCodeOffset);
                dtToc.Write(dli.ExternalReferences.Length);
                dtToc.Write(dli.CodeId.ToByteArray());
                dtToc.Write(dli.DataId.ToByteArray());
                foreach (IArea area in dli.Areas)
                {
                    dtToc.Write(area.Size);
                    dtToc.Write((ushort)area.Index);
                    dtToc.Write((ushort)area.Flags);
                }
                // Checksums come from IArea2, else from IPersistentArea, else a zero value. They
                // follow the same area order as the entries above.
                foreach (IArea area in dli.Areas)
                {
                    if (area is IArea2)
                    {
                        dtToc.Write((area as IArea2).Checksum);
                    }
                    else
                    {
                        if (area is IPersistentArea)
                        {
                            dtToc.Write((area as IPersistentArea).Checksum);
                        }
                        else
                        {
                            // nothing at all
                            dtToc.Write((uint)0x00000000);
                        }
                    }

                }
            }
            catch (EndOfBufferException)
            {
                // just stop here...
                return false;
            }

            return true;
        }

        protected bool AddPous(ITaggedServiceWriter service, DownloadState state, ICodePiece[] codepieces, out int nCodeBytesSent)
        {
            int nDownloadSize;

            /* Note: The following problem has been fixed with AddPouInfo
             * and the changes to DownloadState) ...
             * 
             * ... Encoding of POU sections differ from other sections:
             * each POU has it's own header! Thus we have to remember 
             * in which POU we were and have to return the service, if
             * it does not become empty and continue afterwards.
             */
            AddPouState infoState = state.State as AddPouState;
            // On the first call the state starts at POU 0 with no code sent. Later calls for the
            // same step continue with the stored position.
            if (infoState == null)
            {
                infoState = new AddPouState();
                state.State = infoState;
            }
            // Set before the early return, so a service that is already full reports 0 code bytes.
            nCodeBytesSent = 0;
            // service isn't accessed, if it is empty on entry (zero padding isn't done in AddXXX, but in the device do
            // (SID1996, 'big magic'), thus nCodeBytesSent isn't meaningful
            if (service.AvailableBytes == 0)
                return false;   // service nchon voll, aber noch nicht fertig!!!
            // Each call opens a new Pou container. After a split, the next service gets its own
            // container holding the remaining POUs.
            IComplexNodeWriter nodePous = service.AddComplexTag(
                (int)OnlineObjectTag.Pou);
            // Returns true only once the index has passed the last code piece, which means every
            // POU has been written completely.
            while (infoState.nPouIndex < codepieces.Length)
            {
                ICodePiece pou = codepieces[infoState.nPouIndex];

                if (nodePous.AvailableBytes == 0)   // jetzt ist der Nodewriter voll, aber der service noch nicht ***************************************************
                    return false;
                try
                {

                    IComplexNodeWriter nodePou = nodePous.AddComplexTag(
                        (int)OnlineObjectTag.Pou2);

                    // Marks the new Pou2 node for removal. If this iteration returns false before
                    // the code tag is written, BuildService deletes the node, so no POU header is
                    // sent without its code.
                    state.Parent = nodePous;
                    state.NodeToDelete = nodePous.Count - 1;

                    // write Pou
                    if (nodePou.AvailableBytes < 12)
                    {
                        // nodePou füllt Dienst noch nicht vorher wird nicht in nodePous geschrieben, da nodePous verdeckt ist
                        return false;
                    }

                    // The location includes infoState.nCodeSent, so a continued POU points at the
                    // byte where its first part ended.
                    AddPouInfo(nodePou, pou, infoState.nCodeSent);
                    // Fix for online Change echo with
                    // code < PouInfo might have generated a nodewriter with zero space available (zero padding)!!!!

                    if (nodePou.AvailableBytes == 0)
                    {   // hier geht es crash-frei weiter. (kein BSOD, REMOVE -> Zero padding state der nodePous liegt woanders) ...
                        // nodePou füllt Dienst noch nicht vorher wird nicht in nodePous geschrieben, da nodePous verdeckt ist
                        return false;
                    }

                    if (SendCode(pou))
                    {
                        // geht nodePou so voll wie es geht
                        IDataNodeWriter dtCode = nodePou.AddDataTag(
                            (ushort)OnlineServiceTag.Code, ContentAlignment.Align40);

                        if (dtCode.AvailableBytes == 0)
                        {
                            return false;
                        }
                        // 4 bytes are kept for the length written first. Example: 3000 bytes of
                        // code, 1000 already sent and 1504 free bytes give min(1500, 2000) = 1500
                        // bytes in this tag.
                        nDownloadSize = Math.Min((int)dtCode.AvailableBytes - 4,
                            GetCodeLength(pou) - infoState.nCodeSent);

                        dtCode.Write(nDownloadSize);

                        #region CodeEncryption
                        if (this.EncryptionInfo != null)
                        {
                            //Encrypt download. Only blocks of 16 are encrypted. Remaining bytes are unencrypted.
                            //Divide in two buffers, one to encrypt in place, one for the remainder.
                            int nYield = nDownloadSize;
                            // Only whole 16-byte blocks are encrypted. Example: 1500 bytes give
                            // nRest 12, so the first 1488 bytes are encrypted and the last 12 are
                            // copied as they are. A chunk shorter than 16 bytes is written without
                            // encryption.
                            int nRest = nYield % 16; //nRest are to be unencrypted.
                            nYield -= nRest;
                            if (nYield >= 16)
                            {
                                byte[] buffer = new byte[nDownloadSize];
                                byte[] encbuf = new byte[nYield];

                                Array.Copy(pou.Code, infoState.nCodeSent, buffer, 0, nDownloadSize);
                                Array.Copy(buffer, encbuf, nYield); //Need this transit buffer 'cause callee wants to transform its arg.
                                CodeMeterDongle.EncryptAES(encbuf, this.EncryptionInfo._Key, this.EncryptionInfo._InitVector);
                                Array.Copy(encbuf, buffer, nYield);
                                dtCode.Write(buffer, 0, nDownloadSize);
                            }
                            else
                                dtCode.Write(pou.Code, infoState.nCodeSent, nDownloadSize);
                        }
                        else
                            dtCode.Write(pou.Code, infoState.nCodeSent, nDownloadSize);
                        #endregion
                        dtCode.AlignWithFillByte(0);
                        // Clearing Parent keeps the node once code is in it. A POU split after
                        // this point stays in this service and continues in the next one.
                        state.Parent = null;
                        infoState.nCodeSent += nDownloadSize;
                        nCodeBytesSent += nDownloadSize;
                        // Returning false with the POU unfinished makes BuildService send this
                        // service. The index stays on the same POU and the offset on the first
                        // byte not yet sent.
                        if (infoState.nCodeSent < GetCodeLength(pou))
                        {
                            // this is first positioned before the next pou, so the container with pous will not be filled up in this step
                            return false;
                        }
                        else
                        {
                            // Reset only when the POU is complete, just before the index moves on.
                            infoState.nCodeSent = 0;
                        }
                    }
                }
                catch (EndOfBufferException)
                {
                    return false;
                }
                // Also reached for POUs without code, which carry only location and length from
                // AddPouInfo.
                infoState.nPouIndex++;
            }
            return true;
        }

        /// <summary>
        /// True unless a boot project is being built and the piece has no code bytes. Such pieces
        /// are described by location and length only.
        /// </summary>
        protected bool SendCode(ICodePiece code)
        {
            // nothing more for online change

            return ((!_bBootProject) || (code.Code != null));
        }

        internal static string GetLibraryVersion(int nProjectHandle)
        {
            // Returns the project's Version value as text, or null when the info object, the value
            // or an IVersion is missing.
            IProjectInfoObject proInfo = GetProjectInfoObject(nProjectHandle);
            IVersion version = (proInfo != null) ? (proInfo.GetValue("Version") as IVersion) : null;
            return (version != null) ? version.ToString() : null;
        }

        /// <summary>
        /// Fixed object type ids used to find the project info object and the application info
        /// property. They are only compared, never interpreted, in this code.
        /// </summary>
        static readonly Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");
        static readonly Guid GUID_APPLICATIONINFOOBJECTPROPERTY = new Guid("{86B3EDF4-9DCC-4f07-85B0-CCB2D559C8B0}");

        private static IProjectInfoObject GetProjectInfoObject(int nProjectHandle)
        {
            // Returns null when the project has no info object or reading it throws. Callers treat
            // null as missing metadata.
            IMetaObject progInfoObj = null;
            try
            {
                if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, GUID_PROJECTINFOOBJECT))
                {
                    progInfoObj = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, GUID_PROJECTINFOOBJECT);
                    Debug.Assert(progInfoObj != null);
                    if (progInfoObj != null)
                        return (progInfoObj.Object as IProjectInfoObject);
                }
            }
            catch
            {
                //not here
            }
            return null;
        }

        public static bool ParseDisplayName(string stDisplayName, out string stTitle, out string version, out string stCompany)
        {
            Debug.Assert(stDisplayName != null);            // Testen, lieber Abfangen?
            int n = 0;

            LStringBuilder stbName = new LStringBuilder();
            for (; n < stDisplayName.Length; n++)
            {
                if (stDisplayName[n] == ',')
                {
                    n++;
                    break;    // komma gefunden
                }
                stbName.Append(stDisplayName[n]);
            }

            LStringBuilder stbVersion = new LStringBuilder();
            for (; n < stDisplayName.Length; n++)
            {
                if (stDisplayName[n] == '(')
                {
                    n++;
                    break;    // ( gefunden
                }
                stbVersion.Append(stDisplayName[n]);
            }
            LStringBuilder stbCompany = new LStringBuilder();
            for (; n < stDisplayName.Length; n++)
            {
                if (stDisplayName[n] == ')')
                {
                    n++;
                    break;    // ) gefunden
                }
                stbCompany.Append(stDisplayName[n]);
            }

            try
            {
                stTitle = stbName.ToString();
                version = stbVersion.ToString();
                stCompany = stbCompany.ToString();

                // True only when the title has characters other than whitespace. The other two
                // parts may be empty.
                return (stTitle.Trim().Length > 0);
            }
            catch
            {
                stTitle = null;
                version = null;
                stCompany = null;
                return false;      // cast misslungen -> fatal!
            }
        }

        protected bool AddExternalFuncs(ITaggedServiceWriter service, DownloadState state, IDownloadInfo dli)
        {
            // list of external references & local pous pretending to be external references
            if (service.AvailableBytes == 0)
                return false;   // service full

            IComplexNodeWriter nodeFuncs;
            int nCount;
            ExtRefsState infoState = state.State as ExtRefsState;
            if (infoState == null)
            {
                infoState = new ExtRefsState();
                state.State = infoState;
                state.Parent = null;
                state.NodeToDelete = -1;
            }
            try
            {
                nodeFuncs = service.AddComplexTag(
                    (ushort)OnlineObjectTag.ExternalFunction);
                IExternalReference[] ExternalReferences = dli.ExternalReferences;
                IExternalReference[] SystemApplicationReferences = new IExternalReference[0];
                if (dli is IDownloadInfo3)
                {
                    SystemApplicationReferences = (dli as IDownloadInfo3).SystemApplicationReferences;
                }
                // Example: 3 external and 2 system application references give positions 0 to 4.
                // Positions 3 and 4 select system application references 0 and 1 and set bMode.
                while (infoState.nIndex < (ExternalReferences.Length + SystemApplicationReferences.Length))
                {
                    IExternalReference funcRef = null;
                    bool bMode = false;

                    if (infoState.nIndex < ExternalReferences.Length)
                    {
                        funcRef = ExternalReferences[infoState.nIndex];

                    }
                    else
                    {
                        bMode = true;
                        funcRef = SystemApplicationReferences[infoState.nIndex - ExternalReferences.Length];
                    }
                    // Node count before this reference. It is used to roll back every node this
                    // reference added if writing fails.
                    nCount = nodeFuncs.Count;
                    try
                    {
                        // Only normal references get the name tag with area, offset, a zero
                        // late-binding slot and the ASCII name. System application references
                        // start directly with the explicit reference node.
                        if (!bMode)
                        {
                            // bis Signatur
                            IDataNodeWriter nodeFuncName = nodeFuncs.AddDataTag(
                            (ushort)OnlineServiceTag.ExternalFunctionName,
                                ContentAlignment.Align42);
                            nodeFuncName.Write((short)funcRef.PointerLocation.Area);
                            nodeFuncName.Write(funcRef.PointerLocation.Offset);
                            // write 32 bit be reserved for late binding offset
                            nodeFuncName.Write((int)0);
                            nodeFuncName.Write(funcRef.Name, Encoding.ASCII);
                            nodeFuncName.AlignWithFillByte(0);
                        }
                        IComplexNodeWriter nodeExplicit = nodeFuncs.AddComplexTag(
                            (ushort)OnlineObjectTag.ExplicitReference);

                        IDataNodeWriter nodeLocation = nodeExplicit.AddDataTag(
                            (ushort)OnlineObjectTag.ExplicitReferenceLocation,
                            ContentAlignment.Align42);
                        nodeLocation.Write((short)funcRef.PointerLocation.Area);
                        nodeLocation.Write(funcRef.PointerLocation.Offset);

                        // With IExternalReference2 the location carries the CRC, the list index
                        // and the packed library version. Otherwise it gets a zero and the running
                        // position.
                        IExternalReference2 extRef2 = funcRef as IExternalReference2;
                        if (extRef2 != null)
                        {
                            uint uiExtCrc = extRef2.CRC;
                            nodeLocation.Write(uiExtCrc);
                            // fill in index for recursive dependency 
                            // this is to be written into the referenced application's
                            // external reference array and will be resolved by the monitor
                            // NOTE: dependencies for recursive dependent apps will be handled 
                            // by the monitor, +not+ as late bindings!
                            // the monitor will raise an Application Notification 
                            // after recursive dependency replacement is finished
                            if (bMode)
                            {
                                // The index is relative to the system application list, which
                                // matches how EvaluateReply maps DependentSystemApplicationError
                                // indices back to names.
                                nodeLocation.Write(infoState.nIndex - ExternalReferences.Length);
                            }
                            else
                            {
                                nodeLocation.Write(infoState.nIndex);
                            }
                            //Library version/Named Library Version number within the byte array in the function signature
                            uint uiVersion = 0;
                            string stLibraryName;
                            string stVersion;
                            string stCompany;
                            // The library version comes from the display name stored in the
                            // signature's library path.
                            ParseDisplayName(extRef2.Signature.LibraryPath, out stLibraryName, out stVersion, out stCompany);
                            if (stVersion != null && stVersion != "")
                            {
                                try
                                {
                                    Version aVersion = new Version(stVersion);
                                    byte major, minor, build, revision;
                                    major = (byte)aVersion.Major;
                                    minor = (byte)aVersion.Minor;
                                    build = (byte)aVersion.Build;
                                    revision = (byte)aVersion.Revision;
                                    uiVersion = ((uint)major << 24 | (uint)minor << 16 | (uint)build << 8 | (uint)revision);
                                }
                                catch //umbedingt abfangen, es kann exceptions mit verschiedensten Bezeichnungen geben.
                                {
                                    uiVersion = 0;
                                }
                            }
                            nodeLocation.Write(uiVersion);
                        }
                        else
                        {
                            nodeLocation.Write((int)0);
                            nodeLocation.Write((int)infoState.nIndex);
                        }

                        //write <other application file name/other application identification>
                        IDataNodeWriter dn;
                        // The closing name tag is DependentSystemApplication for system
                        // application references and PligFilename for normal ones. EvaluateReply
                        // reads errors for the two kinds against their separate lists.
                        if (bMode)
                        {
                            dn = nodeExplicit.AddDataTag((int)OnlineServiceTag.DependentSystemApplication, ContentAlignment.Align42);
                        }
                        else
                        {
                            dn = nodeExplicit.AddDataTag((int)OnlineServiceTag.PligFilename, ContentAlignment.Align42);
                        }
                        dn.Write(funcRef.Name, System.Text.Encoding.ASCII);
                        dn.AlignWithFillByte(0);
                    }
                    catch (Exception exc)
                    {
                        // Removes the nodes this reference added, so no half entry is sent. A full
                        // buffer returns false so the next service resumes at the same position;
                        // any other exception is rethrown after the rollback.
                        Debug.WriteLine(exc);
                        // container has been prefilled before exception; remove what has been prefilled.
                        while (nodeFuncs.Count > nCount)
                        {
                            nodeFuncs.RemoveAt(nCount);
                        }
                        if (exc.GetType() == typeof(EndOfBufferException))
                        {
                            return false; // service voll
                        }
                        throw;
                    }
                    // Advances only after a reference has been written completely.
                    infoState.nIndex++;
                }
            }
            catch (EndOfBufferException)
            {
                return false; // service voll
            }
            return true;
        }

        protected bool AddApplicationInfo(ITaggedServiceWriter service, DownloadState state, IDownloadInfo dli)
        {
            // Passes command 0, so the build time is always taken from the current clock.
            return AddApplicationInfo(service, state, dli, 0);
        }

        protected bool AddApplicationInfo(ITaggedServiceWriter service, DownloadState state, IDownloadInfo dli, ushort usCmd)
        {
            // Application-specific data
            if (service.AvailableBytes == 0)
                return false;   // service full

            IComplexNodeWriter nodeApplInfo;
            IDataNodeWriter dnWriter;
            ApplicationInfoState infoState = state.State as ApplicationInfoState;
            if (infoState == null)
            {
                infoState = new ApplicationInfoState();
                state.State = infoState;
                state.Parent = null;
                state.NodeToDelete = -1;
            }
            string stApplicationName = null;
            string stVersion = null;
            string stAuthor = null;
            string stDescription = null;
            // Without a primary project, the name, version, author and description stay null.
            if (SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                // A customization value Online/ProjectNameIDE replaces the project file name as
                // the application name.
                if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("Online", "ProjectNameIDE"))
                {
                    stApplicationName = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetStringValue("Online", "ProjectNameIDE");
                }
                else
                {
                    stApplicationName = System.IO.Path.GetFileNameWithoutExtension(SystemInstances.Engine.Projects.PrimaryProject.Path);
                }

                // MD und SD Info in ApplicationInfoState speichern
                if (infoState.nNextInfoTask == 0)
                {
                    // only do so, when starting with it (wasn't able to store string in previous chunk)
                    if (service.AvailableBytes < GetAlignedTagAndStringLength(stApplicationName) + 4) { return false; }
                }

                // Values from the application's info property come first. The project info object
                // fills only the ones still null, and anything still missing becomes an empty
                // string.
                IApplicationInfoObjectProperty aip = null;
                if (SystemInstances.ObjectMgr.ExistsObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, _app.ApplicationGuid))
                {
                    aip = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, _app.ApplicationGuid).GetProperty(GUID_APPLICATIONINFOOBJECTPROPERTY) as IApplicationInfoObjectProperty;
                }
                IProjectInfoObject pif = GetProjectInfoObject(SystemInstances.Engine.Projects.PrimaryProject.Handle);
                if (aip != null)
                {
                    if (aip.ContainsValue("Version"))
                    {
                        stVersion = aip.GetValue("Version") as string;
                    }
                    if (aip.ContainsValue("Author"))
                    {
                        stAuthor = aip.GetValue("Author") as string;
                    }
                    if (aip.ContainsValue("Description"))
                    {
                        stDescription = aip.GetValue("Description") as string;
                    }
                }
                if (stVersion == null && pif != null && pif.ContainsValue("Version"))
                {
                    IVersion version = pif.GetValue("Version") as IVersion;
                    if (version != null)
                    {
                        stVersion = version.ToString();
                    }
                }
                if (stAuthor == null && pif != null && pif.ContainsValue("Author"))
                {
                    stAuthor = pif.GetValue("Author") as string;
                }
                if (stDescription == null && pif != null && pif.ContainsValue("Description"))
                {
                    stDescription = pif.GetValue("Description") as string;
                }
                if (stVersion == null)
                {
                    stVersion = String.Empty;
                }
                if (stAuthor == null)
                {
                    stAuthor = String.Empty;
                }
                if (stDescription == null)
                {
                    stDescription = String.Empty;
                }
            }
            // Read on each call, before the stages, so it is already there for the space check
            // after the description stage.
            string stTargetProfileFile = ComponentManager.Singleton.ActiveProfileName;   // ensure this thing is always called at the same place

            // CodeContext/Änderungsdatum rauslesen
            DateTime dtStart = new DateTime(1970, 1, 1);
            // Default build time: seconds between dtStart and the current UTC time, truncated to
            // uint.
            uint nModTime = (uint)(DateTime.UtcNow - dtStart).TotalSeconds;

            // only request new buildtime, when downloading
            if ((usCmd == OnlineConst.DLC_DOWNLOAD_PROGRAM) || (usCmd == OnlineConst.DLC_DOWNLOAD_BOOT_INFO))
            {
                // For program and boot info downloads, the last modification time from the code
                // state provider replaces the clock value when it is later than dtStart. A missing
                // provider or any exception keeps the clock value.
                try
                {
                    IOnlineCodeStateProvider2 cs = ComponentManager.Singleton.CreateInstance(new Guid("{19CF7C55-FD84-4AC2-B26D-38716156A138}")) as IOnlineCodeStateProvider2;
                    if (cs != null)
                    {
                        DateTime dt = cs.GetLastModificationTime();
                        if (dt > dtStart)
                        {
                            // since start of 1970 and not 2000!
                            nModTime = (uint)((dt - dtStart).TotalSeconds);
                        }
                    }
                }
                catch
                {
                }
            }

            try
            {
                // Each call adds a new ApplicationInfo node, so a split produces one node per
                // service that holds the remaining stages.
                nodeApplInfo = service.AddComplexTag(
                                                        (int)OnlineObjectTag.ApplicationInfo);
                // store name, version, author and description
                if (infoState.nNextInfoTask == 0)
                {
                    // Application Name
                    dnWriter = nodeApplInfo.AddDataTag(
                                                        (int)OnlineObjectTag.ApplicationName,
                                                        ContentAlignment.Align42
                                                      );
                    dnWriter.Write(stApplicationName, Encoding.ASCII);
                    dnWriter.AlignWithFillByte(0);
                    infoState.nNextInfoTask = 1;
                    // Each space check uses GetAlignedTagAndStringLength of the next value. The
                    // stage counter has already moved on, so the next call skips what this one
                    // wrote.
                    if (service.AvailableBytes < GetAlignedTagAndStringLength(stVersion)) { return false; }
                }
                if (infoState.nNextInfoTask == 1)
                {
                    // Application Version
                    dnWriter = nodeApplInfo.AddDataTag(
                                                        (int)OnlineObjectTag.ApplicationVersion,
                                                        ContentAlignment.Align42
                                                      );
                    dnWriter.Write(stVersion, Encoding.ASCII);
                    dnWriter.AlignWithFillByte(0);
                    infoState.nNextInfoTask = 2;
                    if (service.AvailableBytes < GetAlignedTagAndStringLength(stAuthor)) { return false; }
                }
                if (infoState.nNextInfoTask == 2)
                {
                    // Application Author
                    dnWriter = nodeApplInfo.AddDataTag(
                                                        (int)OnlineObjectTag.ApplicationAuthor,
                                                        ContentAlignment.Align42
                                                      );
                    dnWriter.Write(stAuthor, System.Text.Encoding.ASCII);
                    dnWriter.AlignWithFillByte(0);
                    infoState.nNextInfoTask = 3;
                    if (service.AvailableBytes < GetAlignedTagAndStringLength(stDescription)) { return false; }
                }
                if (infoState.nNextInfoTask == 3)
                {
                    // The description is the only value cut to fit. It is shortened to
                    // AvailableBytes - 10 characters and " (...)" is appended; for example, 50
                    // free bytes keep its first 40 characters.
                    if (GetAlignedTagAndStringLength(stDescription) > service.AvailableBytes)
                    {
                        stDescription = stDescription.Substring(0, service.AvailableBytes - 10
                                                                   /* TAG + Padding + " (...)" */) + " (...)";
                    }
                    // Application Description
                    dnWriter = nodeApplInfo.AddDataTag(
                                                        (int)OnlineObjectTag.ApplicationDescription,
                                                        ContentAlignment.Align42
                                                      );
                    dnWriter.Write(stDescription, Encoding.ASCII);
                    dnWriter.AlignWithFillByte(0);
                    infoState.nNextInfoTask = 4;
                    if (service.AvailableBytes < GetAlignedTagAndStringLength(stTargetProfileFile)) { return false; }
                }
                if (infoState.nNextInfoTask == 4)
                {
                    // add targetprofile
                    dnWriter = nodeApplInfo.AddDataTag(
                                                        (int)OnlineObjectTag.TargetProfileFile,
                                                        ContentAlignment.Align42
                                                      );
                    dnWriter.Write(stTargetProfileFile, Encoding.ASCII);
                    dnWriter.AlignWithFillByte(0);
                    infoState.nNextInfoTask = 5;
                    // The last stage starts only when at least 8 bytes are free, otherwise the
                    // build time goes into the next service.
                    if (service.AvailableBytes < 8) { return false; }
                }
                if (infoState.nNextInfoTask == 5)
                {
                    // add last modification prev
                    dnWriter = nodeApplInfo.AddDataTag(
                                                        (int)OnlineObjectTag.ApplicationBuildTime,
                                                        ContentAlignment.Align40
                                                      );
                    dnWriter.Write(nModTime);
                }
            }
            catch (EndOfBufferException)
            {
                // The checks before each stage are meant to prevent an overflow here. If one
                // happens anyway, the stage counter shows how far the node got, and the next
                // service resumes there.
                Debug.Assert(false, "Unexpected EndOfBufferException in stage " + infoState.nNextInfoTask.ToString());
                return false;
            }
            return true;
        }

        // calculates length of letters for a 4-byte aligned TAG
        private int GetAlignedTagAndStringLength(string stInput)
        {
            // String length plus 3, rounded up to a multiple of 4. Example: 5 characters give 8
            // and 6 give 12; null gives 0.
            if (stInput != null)
            {
                int nAlignedTagLenght = stInput.Length + 3;
                int nTagAlignment = 4 - (nAlignedTagLenght % 4);
                if (nTagAlignment == 4)
                {
                    return nAlignedTagLenght;
                }
                else
                {
                    return nAlignedTagLenght + nTagAlignment;
                }
            }
            return 0;
        }

        protected bool AddCustomDownloadTags(ITaggedServiceWriter service, DownloadState state, IDownloadInfo dli)
        {
            IComplexNodeWriter complex = null;
            int nBytesInitially = 0;

            // At least 4 free bytes are needed to begin. Otherwise the step is retried in the next
            // service.
            if (service.AvailableBytes < 4)
            {
                return false;   // service full
            }

            // Each provider writes its tags, one per call, into a complex tag whose id combines
            // CustomDownloadTags with the provider's vendor id in the upper 16 bits. Progress
            // lives in this state object: current provider, last successful tag index, and whether
            // the previous service overflowed.
            CustomDownloadTagState cdtState = state.State as CustomDownloadTagState;

            // With no providers there is nothing to write, and the step succeeds at once.
            if (cdtState.ProviderList.Count == 0)
            {
                return true;
            }

            try
            {
                // Runs until the state has moved past the last provider, which it marks with a
                // provider index of -1.
                while (cdtState.CurrentProviderIndex != -1)
                {
                    bool bFinished = false;

                    // A new complex node opens at a provider's first tag and after an overflow,
                    // because the node from the previous service was sent with that service.
                    if (cdtState.LastSuccessfulTagIndex == -1 || cdtState.EndOfBufferExceptionOccurred)
                    {
                        cdtState.EndOfBufferExceptionOccurred = false;
                        //vendor specific TAG_IDs have to begin with 0x9
                        int complexTAG = (int)OnlineObjectTag.CustomDownloadTags + (int)((long)cdtState.CurrentProvider.VendorSpecificTagID << 16);
                        // Example: vendor id 0x0009 gives CustomDownloadTags + 0x00090000.
                        // EvaluateReply reverses this by comparing the upper 16 bits of the reply
                        // tag id.
                        complex = service.AddComplexTag(complexTAG);
                    }

                    // Child node count before the provider call, used to remove what that call
                    // added if the buffer overflows.
                    nBytesInitially = complex.Count;

                    if (cdtState.ExistingDownloadTagsRequested && cdtState.LastSuccessfulTagIndex == -1)
                    {
                        cdtState.SetExistingDownloadTagsToCurrentProvider();
                    }
                    // The provider writes the tag after LastSuccessfulTagIndex and sets bFinished
                    // when none are left. TagFinished then records the tag as written.
                    cdtState.CurrentProvider.GetCustomDownloadTag(complex, cdtState.LastSuccessfulTagIndex, _app.ApplicationGuid, this._bOnlineChange, ref bFinished);
                    cdtState.TagFinished();

                    if (bFinished)
                    {
                        cdtState.ProviderFinished();
                    }
                }
            }
            catch (EndOfBufferException)
            {
                //service is full, but not all target settings could be downloaded. Remove previously added data
                while (complex.Count > nBytesInitially)
                {
                    complex.RemoveAt(nBytesInitially);
                }
                // The flag makes the next call open a fresh complex node and retry the same tag in
                // the next service.
                cdtState.EndOfBufferExceptionOccurred = true;

                return false;
            }
            catch (Exception e)
            {
                // Any other provider error goes to the message service and the step counts as
                // finished, so the remaining providers are not asked during this download.
                SystemInstances.Engine.MessageService.Error(Strings.ErrLoadingProviderTags + " " + e.Message);
                return true;
            }
            return true;
        }

        protected bool AddFinishNode(ITaggedServiceWriter service, DownloadState state, IDownloadInfo dli)
        {
            // Writes the CustomPostProcessing node that closes a download. With download info it
            // holds the code pointer locations and the communication flags; without it, only the
            // programming system version and the target version.
            if (service.AvailableBytes < 4) return false; // service full

            IDataNodeWriter dtWriter;

            try
            {

                // give instructions to behave in a finishing style
                IComplexNodeWriter pFinish = service.AddComplexTag(
                    (int)OnlineObjectTag.CustomPostProcessing);
                // Registers the node for removal. If it does not fit, BuildService drops the whole
                // node and writes it again in the next service.
                state.Parent = service;
                state.NodeToDelete = (service as IComplexNodeWriter).Count - 1;
                if (dli != null)
                {
                    /* new: OLC_Pragma: write marker offsets
                     * these are needed for correct online change for string constants, 
                     * see cr4053 */
                    if (dli is IDownloadInfo5)
                    {
                        // The online change marker locations are written only when the info
                        // provides them.
                        if ((dli as IDownloadInfo5).OnlineChange1Concurrent != null)
                        {
                            dtWriter = pFinish.AddDataTag(
                                (int)OnlineObjectTag.MarkerOlChange1Location, ContentAlignment.Align42);
                            dtWriter.Write((short)(dli as IDownloadInfo5).OnlineChange1Concurrent.Area);
                            dtWriter.Write((dli as IDownloadInfo5).OnlineChange1Concurrent.Offset);
                        }
                        if ((dli as IDownloadInfo5).OnlineChange2Repeatable != null)
                        {
                            dtWriter = pFinish.AddDataTag(
                                (int)OnlineObjectTag.MarkerOlChange2Location, ContentAlignment.Align42);
                            dtWriter.Write((short)(dli as IDownloadInfo5).OnlineChange2Repeatable.Area); //area
                            dtWriter.Write((dli as IDownloadInfo5).OnlineChange2Repeatable.Offset); //offset
                        }
                    }
                    // new, for removal of references table
                    dtWriter = pFinish.AddDataTag(
                        (int)OnlineObjectTag.CodeInitCodeLocation, ContentAlignment.Align42);
                    // Code init, global init, global exit and relocation locations are written
                    // without a null check, so the download info must provide them.
                    dtWriter.Write((short)dli.CodeInitLocation.Area);
                    dtWriter.Write(dli.CodeInitLocation.Offset);
                    dtWriter = pFinish.AddDataTag(
                        (int)OnlineObjectTag.GlobalInitPointerLocation, ContentAlignment.Align42);
                    dtWriter.Write((short)dli.GlobalInitPointerLocation.Area);
                    dtWriter.Write(dli.GlobalInitPointerLocation.Offset);
                    dtWriter = pFinish.AddDataTag(
                        (int)OnlineObjectTag.GlobalExitPointerLocation, ContentAlignment.Align42);
                    dtWriter.Write((short)dli.GlobalExitPointerLocation.Area);
                    dtWriter.Write(dli.GlobalExitPointerLocation.Offset);
                    if (dli.DownloadPOUPointerLocation != null)
                    {
                        dtWriter = pFinish.AddDataTag(
                            (int)OnlineObjectTag.DownloadPOUPointerLocation, ContentAlignment.Align42);
                        dtWriter.Write((short)dli.DownloadPOUPointerLocation.Area);
                        dtWriter.Write(dli.DownloadPOUPointerLocation.Offset);
                    }
                    dtWriter = pFinish.AddDataTag(
                        (int)OnlineObjectTag.RelocCodeLocation, ContentAlignment.Align42);
                    dtWriter.Write((short)dli.RelocCodeLocation.Area);
                    dtWriter.Write(dli.RelocCodeLocation.Offset);
                    if (dli is IDownloadInfo2)
                    {
                        IDataLocation tarInfoLoc = (dli as IDownloadInfo2).TargetInformationLocation;
                        if (tarInfoLoc != null)
                        {
                            dtWriter = pFinish.AddDataTag(
                                (int)OnlineObjectTag.TargetInformationLocation, ContentAlignment.Align42);
                            dtWriter.Write((short)(tarInfoLoc.Area));
                            dtWriter.Write((tarInfoLoc.Offset));
                        }
                    }
                    if (dli is IDownloadInfo3)
                    {
                        IDataLocation funcStubLoc = (dli as IDownloadInfo3).FunctionReferenceResolutionLocation;
                        if (funcStubLoc != null)
                        {
                            dtWriter = pFinish.AddDataTag(
                                (int)OnlineObjectTag.FunctionReferenceResolutionLocation, ContentAlignment.Align42);
                            dtWriter.Write((short)(funcStubLoc.Area));
                            dtWriter.Write((funcStubLoc.Offset));
                        }
                    }
                    if (dli is IDownloadInfo4)
                    {
                        IDataLocation segmentInfoLoc = (dli as IDownloadInfo4).SegmentInfoLocation;
                        if (segmentInfoLoc != null)
                        {
                            dtWriter = pFinish.AddDataTag(
                                (int)OnlineObjectTag.SegmentInfoLocation, ContentAlignment.Align42);
                            dtWriter.Write((short)(segmentInfoLoc.Area));
                            dtWriter.Write((segmentInfoLoc.Offset));
                        }
                    }
                    if (dli is IDownloadInfo6)
                    {
                        IDataLocation appInfoLoc = (dli as IDownloadInfo6).ApplicationInfoLocation;
                        if (appInfoLoc != null)
                        {
                            dtWriter = pFinish.AddDataTag(
                                (int)OnlineObjectTag.AppInfoLocation, ContentAlignment.Align42);
                            dtWriter.Write((short)appInfoLoc.Area);
                            dtWriter.Write(appInfoLoc.Offset);
                        }
                    }
                    // Byte addressing and bit/word addressing come from the target settings of the
                    // device identification without simulation. AF_KEEP_AT_PARENT_ONLINE_CHANGE
                    // comes from a child application object.
                    uint uiCommFlags = 0;
                    dtWriter = pFinish.AddDataTag((int)OnlineObjectTag.CommFlags, ContentAlignment.Align40);
                    IDeviceObject Dev = OnlineDevice.GetDeviceObjectFromGuid(_app.DeviceGuid);
                    IDeviceIdentification devIdent = (Dev as IDeviceObject5).DeviceIdentificationNoSimulation;
                    ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devIdent);
                    bool bByteAddressable = ts.GetBoolValue("memory-layout\\byte-addressing", false);
                    if (bByteAddressable)
                    {
                        uiCommFlags |= (int)ApplicationFlags.AF_IOCONFIG_BYTE_ADDRESSING;
                    }
                    bool bBitWordAddressable = ts.GetBoolValue("memory-layout\\bit-word-addressing", false);
                    if (bBitWordAddressable)
                    {
                        uiCommFlags |= (int)ApplicationFlags.AF_IOCONFIG_BIT_WORD_ADDRESSING;
                    }
                    IChildOnlineApplicationObject appchild = (OnlineApplication.GetOnlApplObjectFromGuid(_app.ApplicationGuid) as IChildOnlineApplicationObject);
                    if (appchild != null)
                    {
                        if (appchild.KeepApplicationOnParentOnlineChange)
                        {
                            uiCommFlags |= (int)ApplicationFlags.AF_KEEP_AT_PARENT_ONLINE_CHANGE;
                        }
                    }
                    dtWriter.Write(uiCommFlags);
                }
                // Library Version
                dtWriter = pFinish.AddDataTag(
                    (int)OnlineObjectTag.ProgSysVer, ContentAlignment.Align40);
                // Written with or without download info, so even the compact stream path sends the
                // programming system version.
                dtWriter.Write(OnlineUtility.GetProgrammingSystemVersion());
                // Target Version
                IDeviceObject devobj = OnlineDevice.GetDeviceObjectFromGuid(_app.DeviceGuid);
                if (devobj != null)
                {
                    IDeviceIdentification ident = devobj.DeviceIdentification;
                    uint uiIdent = 0;
                    try
                    {
                        string[] stVersion = ident.Version.Split('.');
                        byte major = byte.Parse((string)stVersion.GetValue(0));
                        byte minor = byte.Parse((string)stVersion.GetValue(1));
                        byte build = byte.Parse((string)stVersion.GetValue(2));
                        byte revision = byte.Parse((string)stVersion.GetValue(3));
                        uiIdent = ((uint)major << 24 | (uint)minor << 16 | (uint)build << 8 | (uint)revision);
                    }
                    catch
                    {
                        uiIdent = 0;
                    }
                    dtWriter = pFinish.AddDataTag(
                                                    (int)OnlineObjectTag.TargetVersion,
                                                    ContentAlignment.Align40
                                                 );
                    dtWriter.Write(uiIdent);
                }
            }
            catch (EndOfBufferException)
            {
                return false;
            }

            return true;
        }

        // versionsnummer vom "1.2.3.4" zu uint gemacht
        public static uint ConvertVersionToUInt32(string stVersion)
        {
            uint result;
            try
            {
                string[] stVersionParts = stVersion.Split('.');
                byte major = byte.Parse((string)stVersionParts.GetValue(0));
                byte minor = byte.Parse((string)stVersionParts.GetValue(1));
                byte build = byte.Parse((string)stVersionParts.GetValue(2));
                byte revision = byte.Parse((string)stVersionParts.GetValue(3));
                result = ((uint)major << 24 | (uint)minor << 16 | (uint)build << 8 | (uint)revision);
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        protected void AddPouInfo(IComplexNodeWriter nodePou, ICodePiece pou, int nOffset)
        {
            // With code, the tag holds the area and the destination offset plus nOffset, the bytes
            // already sent, and for a boot project an extra zero. Without code it holds the area,
            // the plain offset and the code length, so the device learns the size without
            // receiving the bytes.
            if (SendCode(pou))
            {
                IDataNodeWriter dtPou = nodePou.AddDataTag(
                    (ushort)OnlineServiceTag.PouLocation, ContentAlignment.Align42);
                dtPou.Write((short)(pou.Destination.Area));
                dtPou.Write(pou.Destination.Offset + nOffset);

                if (_bBootProject)
                {
                    dtPou.Write((int)0);
                }
            }
            else
            {
                IDataNodeWriter dtPou = nodePou.AddDataTag(
                    (ushort)OnlineServiceTag.PouLocation, ContentAlignment.Align42);
                dtPou.Write((short)(pou.Destination.Area));
                dtPou.Write(pou.Destination.Offset);

                dtPou.Write(GetCodeLength(pou));      // ohne spezielle Schnittstelle entweder oder
            }
        }

        protected void EvaluateReply(IServiceReader reader, IDownloadInfo dli, CustomDownloadTagState cdtState)
        {
            // Called once per ExecuteService, so the results of all chunks of a download add up in
            // the instance fields. Both arguments are required.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            if (dli == null)
            {
                throw new ArgumentNullException("dli");
            }
            IExternalReference[] ExternalReferences = dli.ExternalReferences;
            IExternalReference[] appReferences = new IExternalReference[0];
            if (dli is IDownloadInfo3)
            {
                appReferences = (dli as IDownloadInfo3).SystemApplicationReferences;
            }
            foreach (IServiceTagReader reply in reader)
            {
                if (reply.TagId == (ushort)OnlineObjectTag.UnsupportedCommand)
                {
                    // The value is read and discarded. Only the flag matters.
                    reply.ReadUShort(); // make real
                    ServiceNotImplemented = true;
                }
                else if (reply.TagId == (ushort)OnlineServiceTag.ResultError)
                {
                    // crc mismatch rapportierung
                    ushort TagsCount = reply.ReadUShort();

                    ERROR contextError = ERROR.Ok;
                    // The first non-Ok code in the list is taken. A list that is all Ok, or empty,
                    // leaves Ok.
                    for (ushort tag = 0; tag < TagsCount; tag++)
                    {
                        contextError = (ERROR)(reply.ReadUShort());
                        if (contextError != ERROR.Ok)
                            break;
                    }

                    // A ResultError replaces the stored result only while it is Ok or Failed, so a
                    // more specific earlier error is kept.
                    if (_reply == ERROR.Ok || _reply == ERROR.Failed)
                    {
                        _reply = contextError;
                    }
                }
                else if (reply.TagId == (ushort)OnlineObjectTag.Reply)      // replies are always complex
                {
                    ushort sAdditionalInfo = reply.ReadUShort();
                    // A Reply tag replaces the stored result while that result is Ok. An Ok value
                    // in the tag replaces any earlier result.
                    if (_reply == ERROR.Ok || sAdditionalInfo == (ushort)ERROR.Ok)
                    {
                        _reply = (ERROR)sAdditionalInfo;
                    }
                }
                else if (reply.TagId == (ushort)OnlineObjectTag.DnlfmNodeUnresolvedFunctionErrors)
                {
                    // unresolved references collector node
                    foreach (IServiceTagReader itemprop in reply)
                    {
                        if (itemprop.TagId == (ushort)OnlineServiceTag.DnlfmExternalFunctionErrors)
                        {
                            int nIndex = itemprop.ReadInt();
                            int nError = itemprop.ReadInt();

                            string stName = nIndex.ToString();
                            // Indices outside the external reference list are reported by their
                            // number as text.
                            if (ExternalReferences != null && nIndex >= 0 && nIndex < ExternalReferences.Length)
                            {
                                stName = ExternalReferences[nIndex].Name;
                            }

                            // CRC and library version mismatches carry source and target values
                            // and go into their own lists. Any other error code counts as an
                            // unresolved reference.
                            if (nError == (int)ResultCodes.CRC_MISMATCH)
                            {
                                uint source = (uint)(itemprop.ReadInt());
                                uint target = (uint)(itemprop.ReadInt());
                                SignatureMismatch sigMM = new SignatureMismatch(stName, source, target);
                                _signatureMismatches.Add(sigMM);
                            }
                            else if (nError == (int)ResultCodes.LIB_VERSION_MISMATCH)
                            {
                                uint source = (uint)(itemprop.ReadInt());
                                uint target = (uint)(itemprop.ReadInt());
                                VersionMismatch verMM = new VersionMismatch(stName, source, target);
                                _versionMismatches.Add(verMM);
                            }
                            else
                            {
                                _unresolvedReferences.Add(stName);
                            }
                        }
                        if (itemprop.TagId == (ushort)OnlineServiceTag.DependentSystemApplicationError)
                        {
                            // The index is looked up in the system application reference list,
                            // matching the index written by AddExternalFuncs. The second value is
                            // read and discarded.
                            int nIndex = itemprop.ReadInt();
                            itemprop.ReadInt();
                            string stName = nIndex.ToString();
                            if (appReferences != null && nIndex >= 0 && nIndex < appReferences.Length)
                            {
                                stName = appReferences[nIndex].Name;
                            }


                            // Activation of system application failed, last status should be error further down


                            _unresolvedApplications.Add(stName);
                        }
                        else
                        {
                            // Child tags of other kinds have their content read and discarded.
                            itemprop.ReadBytes();   // safeability
                        }
                    }
                }
                else if ((reply.TagId & 0xff) == (int)OnlineObjectTag.CustomDownloadTags)
                {
                    // Matched by the low byte of the tag id. Only a DownloadTagError as the first
                    // child sets the error code; otherwise 0 is passed on.
                    ushort usDownloadError = 0;
                    foreach (IServiceTagReader itemprop in reply)
                    {
                        if ((itemprop.TagId != (ushort)OnlineObjectTag.DownloadTagError))
                        {
                            break;
                        }
                        usDownloadError = itemprop.ReadUShort();
                        break;
                    }
                    if (cdtState != null)
                    {
                        foreach (ICustomDownloadTagProvider provider in cdtState.ProviderList)
                        {
                            // The provider is found by its vendor id in the upper 16 bits of the
                            // tag id, the reverse of the id built in AddCustomDownloadTags.
                            if ((long)provider.VendorSpecificTagID == ((reply.TagId & 0xffff0000) >> 16))
                            {
                                provider.SetDownloadResult(usDownloadError);
                            }
                        }
                    }
                }
                else if (reply.TagId == (int)(ResultCodes.PROPERTY_MISMATCH))
                {
                    // A property mismatch reply sets AppNotCreated whatever the earlier result
                    // was.
                    _reply = ERROR.AppNotCreated;
                }
            }
        }
    }
}
