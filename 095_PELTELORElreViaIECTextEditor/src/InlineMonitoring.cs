/*
 * Keeps one watch box for each monitored variable reference in an IEC text document, keyed by the
 * document offset at which the reference ends, and mirrors it in lookup tables by online
 * reference, by variable reference and by line. Refill releases all existing watches. When an
 * online application and instance path are set and inline monitoring is enabled, it then creates
 * new watches from the language model's variable references, each starting suspended.
 * SetMonitoringLines then resumes the watches on lines newly shown and suspends those on lines no
 * longer shown, so only visible lines are monitored. Value changes, prepared-value changes, writes
 * and forces become Changed events carrying a line number; these are muted while a refill or
 * release pass runs. Dispose releases the watches and unhooks the online manager events.
 */
namespace PELTELOR.ElreVia.IECTextEditor
{
    using System;
    using System.Diagnostics;
    using System.Collections;
    using PELTELOR.ElreVia.TextDocument;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Online;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.OnlineUI;


    /// <summary>
    /// Manages the inline monitoring watches of a text document.
    /// </summary>
    public class InlineMonitoring : IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InlineMonitoring()
        {
            // The handler delegate is created once and kept, so the same instance can be removed
            // from each online reference's Changed event in Refill and Dispose.
            _handler = new OnlineVarRefEventHandler(this.OnOnlineVarRefChanged);
            // Prepared-value, write and force notifications exist only on IOnlineManager5; with
            // any other manager they are not subscribed, and only per-watch value changes raise
            // Changed.
            if (SystemInstances.OnlineMgr is IOnlineManager5)
            {
                ((IOnlineManager5)SystemInstances.OnlineMgr).OnChangingPreparedValues += new OnChangingPreparedValuesEventHandler(this.OnChangingPreparedValues);
                ((IOnlineManager5)SystemInstances.OnlineMgr).OnWritingVariables += new OnWritingVariablesEventHandler(this.OnWritingVariables);
                ((IOnlineManager5)SystemInstances.OnlineMgr).OnForcingVariables += new OnForcingVariablesEventHandler(this.OnForcingVariables);
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~InlineMonitoring()
        {
            // With false, Dispose does no work, so watches are released only by an explicit
            // Dispose call.
            Dispose(false);
        }


        /// <summary>
        /// Refills the inline monitoring watches
        /// </summary>
        /// <param name="onlineState">the new online state</param>
        /// <param name="textDocument">the text document</param>
        /// <param name="bRefillAlways">Refill the watches even if it has not changed</param>
        public void Refill(OnlineState onlineState, ITextDocument textDocument, bool bRefillAlways)
        {
            // Only the application id and the instance path are compared; when both match the
            // stored state and bRefillAlways is false, the existing watches are kept unchanged.
            if (onlineState.OnlineApplication == _onlineState.OnlineApplication && onlineState.InstancePath == _onlineState.InstancePath && !bRefillAlways)
                return;

            IProgressCallback progressCallback = null;
            IProgressCallback progressCallbackLengthy = null;
            try
            {
                // While this is set, OnOnlineVarRefChanged and OnChangingPreparedValues raise no
                // Changed events, so releasing and recreating watches fires no per-watch events.
                _bDuringRefill = true;

                // The state is stored before anything can fail, so a later call with the same
                // state is skipped even if this refill threw and was swallowed below.
                _onlineState = onlineState;

                string strTask; int cnt; WatchBox watchBox; int nLine;

                cnt = 0;
                // Releasing more than 30000 watches shows a progress operation that cannot be
                // aborted; _bDuringVacuuming also makes GetWatchBox return null and mutes value
                // events until the pass ends.
                if (_offsetToWatchBox.Count > 30000)
                {
                    _bDuringVacuuming = true;
                    progressCallbackLengthy = SystemInstances.Engine.StartLengthyOperation();
                    progressCallbackLengthy.Abortable = false;
                    progressCallbackLengthy.NextTask(Strings.LengthyOpReleasingVarRefs, _offsetToWatchBox.Count, Strings.LengthyOpUnit);
                }

                foreach (DictionaryEntry entry in _offsetToWatchBox)
                {
                    watchBox = (WatchBox)entry.Value;
                    // Each old watch is unhooked before release, so a late change notification
                    // cannot reach OnOnlineVarRefChanged for a watch being dropped.
                    watchBox.OnlineVarRef.Changed -= _handler;
                    // An online reference that was already disposed throws ObjectDisposedException
                    // on Release; this is only logged, so the remaining watches are still
                    // released.
                    try
                    {
                        watchBox.OnlineVarRef.Release();
                    }
                    catch (ObjectDisposedException ex)
                    {
                        Debug.WriteLine("!!! Refilling monitoring in IEC Text Editor:" + ex.Message);
                    }
                    watchBox.Release();
                    if (progressCallbackLengthy != null)
                    {
                        // cnt++ puts the old count into the text while TaskProgressAbsolute gets
                        // the incremented one; for the first watch the text shows 0 and the
                        // absolute progress is 1.
                        strTask = String.Format(Strings.LengthyOpVarRef, cnt++, _offsetToWatchBox.Count);
                        if (progressCallbackLengthy is IProgressCallback2)
                            ((IProgressCallback2)progressCallbackLengthy).TaskProgressAbsolute(strTask, cnt);
                        else
                            progressCallbackLengthy.TaskProgress(strTask);
                    }
                }
                _bDuringVacuuming = false;
                if (progressCallbackLengthy != null)
                {
                    progressCallbackLengthy.Finish();
                    progressCallbackLengthy = null;
                }

                // All five tables are emptied together so no lookup keeps a released box. Because
                // _visibleLines is emptied here, new watches stay suspended until the caller
                // reports visible lines through SetMonitoringLines.
                _offsetToWatchBox.Clear();
                _onlineVarRefToWatchBox.Clear();
                _varRefToWatchBox.Clear();
                _lineToWatchBoxList.Clear();
                _visibleLines.Clear();

                // Watches are rebuilt only with a non-empty application id, a non-null instance
                // path and inline monitoring enabled in the options; otherwise Refill leaves no
                // watches at all.
                if (_onlineState.OnlineApplication != Guid.Empty && _onlineState.InstancePath != null &&
                    OptionsHelper.EnableInlineMonitoring)
                {
                    if (textDocument == null)
                        throw new ArgumentNullException("textDocument");

                    DisplayMode displayMode;
                    // Option value 0 maps to Default, 1 to Hex, 2 to Decimal, and any other value
                    // to Hex.
                    switch (OnlineOptionsHelper.DisplayMode)
                    {
                        case 0:
                            displayMode = DisplayMode.Default;
                            break;
                        case 1:
                            displayMode = DisplayMode.Hex;
                            break;
                        case 2:
                            displayMode = DisplayMode.Decimal;
                            break;
                        default:
                            displayMode = DisplayMode.Hex;
                            break;
                    }

                    //Collect watches
                    IOnlineApplication12 app12 = SystemInstances.OnlineMgr.GetApplication(_onlineState.OnlineApplication) as IOnlineApplication12;
                    // Flow watches are used only when the application implements
                    // IOnlineApplication12 with flow control on and the language model manager
                    // implements ILanguageModelManager12; the same flag is passed to every
                    // WatchBox.
                    bool bFlowEnabled = app12 != null && app12.FlowControlEnabled && SystemInstances.LanguageModelMgr is ILanguageModelManager12;
                    IVarRef[] varRefs = null;
                    if (bFlowEnabled) 
                        varRefs = ((ILanguageModelManager12)SystemInstances.LanguageModelMgr).GetAllFlowVarReferences(_onlineState.InstancePath, null);
                    else
                        varRefs = SystemInstances.LanguageModelMgr.GetAllVarReferences(_onlineState.InstancePath, null);
                    if (varRefs != null)
                    {
                        // The same 30000 threshold applies as for releasing; here
                        // StartLengthyOperation may return null, which is checked before use.
                        if (varRefs.Length > 30000)
                        {
                            progressCallback = SystemInstances.Engine.StartLengthyOperation();
                            if (progressCallback != null)
                            {
                                progressCallback.NextTask(Strings.LengthyOpCreatingVarRefs, varRefs.Length, Strings.LengthyOpUnit);
                                progressCallback.Abortable = false;
                            }
                        }
                        cnt = 0;
                        foreach (IVarRef varRef in varRefs)
                        {
                            if (progressCallback != null)
                            {
                                strTask = String.Format(Strings.LengthyOpVarRef, cnt++, varRefs.Length);
                                if (progressCallback is IProgressCallback2)
                                    ((IProgressCallback2)progressCallback).TaskProgressAbsolute(strTask, cnt);
                                else
                                    progressCallback.TaskProgress(strTask);
                            }
                            // Without a resolved type the class stays None, so the reference-type
                            // test below is false for such an expression.
                            TypeClass typeClass = TypeClass.None;
                            if (varRef.WatchExpression.Type != null)
                                typeClass = varRef.WatchExpression.Type.Class;
                            // A reference is watched if it is not flagged as a simple watch
                            // expression, is of reference type, or addresses a function; any other
                            // reference is skipped.
                            if (!varRef.GetFlag(VarRefFlag.SimpleWatchExpression) || typeClass == TypeClass.Reference || varRef.AddressInfo is IFunctionAddressInfo)
                            {
                                try
                                {
                                    // The position holds a line id that the document maps to its
                                    // current line number; a negative result means the line is
                                    // gone, and the reference is skipped.
                                    nLine = textDocument.FindLineById(varRef.Position.Position);
                                    if (nLine < 0) continue;
                                    // For example, a line starting at document offset 120 with
                                    // PositionOffset 8 gives offset 128.
                                    int nOffset = textDocument.GetLineStartOffset(nLine) + varRef.Position.PositionOffset;

                                    // Write accesses never get a watch box.
                                    if (varRef.GetFlag(VarRefFlag.IsWrittenAccess))
                                        continue;

                                    // A property read is kept only if its address info is extended
                                    // property info or its expression type is not a property; a
                                    // property access that is not a read is kept only if it is an
                                    // assignment.
                                    if (varRef.GetFlag(VarRefFlag.IsPropertyAccess))
                                    {
                                        if (varRef.GetFlag(VarRefFlag.IsReadAccess))
                                        {
                                            if (!(varRef.AddressInfo is IPropertyAddressInfoExtended || (varRef.WatchExpression.Type != null && varRef.WatchExpression.Type.Class != TypeClass.Property)))
                                                continue;
                                        }
                                        else
                                        {
                                            if (!varRef.GetFlag(VarRefFlag.IsAssignmentAccess))
                                                continue;
                                        }
                                    }

                                    // The key is the end offset: offset 128 with length 5 stores
                                    // the box under 133. A later reference ending at the same
                                    // offset is skipped, so the first one wins. GetWatchBox looks
                                    // up the same sum.
                                    if (_offsetToWatchBox.ContainsKey(nOffset + varRef.Position.Length))
                                        continue;

                                    // The new watch is entered in three tables and suspended at
                                    // once; it resumes only when SetMonitoringLines reports its
                                    // line as visible.
                                    IOnlineVarRef onlineVarRef = SystemInstances.OnlineMgr.CreateWatch(varRef);
                                    watchBox = new WatchBox(nLine, varRef, onlineVarRef, displayMode, bFlowEnabled);
                                    _offsetToWatchBox[nOffset + varRef.Position.Length] = watchBox;
                                    _onlineVarRefToWatchBox[onlineVarRef] = watchBox;
                                    _varRefToWatchBox[varRef] = watchBox;
                                    onlineVarRef.SuspendMonitoring();
                                    onlineVarRef.Changed += _handler;

                                    // Each line maps to an ArrayList of its boxes, created when
                                    // the first box for that line is added.
                                    ArrayList watchBoxList = (ArrayList)_lineToWatchBoxList[nLine];
                                    if (watchBoxList == null)
                                    {
                                        watchBoxList = new ArrayList();
                                        _lineToWatchBoxList[nLine] = watchBoxList;
                                    }
                                    watchBoxList.Add(watchBox);
                                }
                                catch
                                {
                                    // varRef.Position might be changed after CollectWatchedVariables returns
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // online / language model managers might be disposed already
            }
            finally
            {
                // Runs after success and after a swallowed exception alike: both progress
                // operations are finished and both flags are reset, so events and lookups work
                // again.
                ResetVisibleMonitoringLines();
                if (progressCallback != null) progressCallback.Finish();
                if (progressCallbackLengthy != null) progressCallbackLengthy.Finish();
                _bDuringVacuuming = false;
                _bDuringRefill = false;
            }
        }

        /// <summary>
        /// Suspends the watches of the lines that are not visible anymore.
        /// </summary>
        void ResetVisibleMonitoringLines()
        {
            // Suspends every watch on the lines last reported visible, then forgets those lines.
            foreach (int nLine in _visibleLines.Keys)
            {
                ArrayList watchBoxList = (ArrayList)_lineToWatchBoxList[nLine];
                if (watchBoxList != null)
                    foreach (WatchBox watchBox in watchBoxList)
                        watchBox.OnlineVarRef.SuspendMonitoring();
            }
            _visibleLines.Clear();
        }

        /// <summary>
        /// Sets visible (readable) lines for monitoring.
        /// </summary>
        /// <param name="lines"> the visible lines </param>
        public void SetMonitoringLines(ICollection lines)
        {
            // A null collection throws; a call arriving while another one runs returns at once and
            // changes nothing.
            if (lines == null) throw new ArgumentNullException("lines");
            if (_bDuringSetMonitoringLines) return;

            try
            {
                _bDuringSetMonitoringLines = true;
                // The scratch table is reused as a set, with null values, instead of being
                // allocated on each call.
                _newVisibleLines.Clear();
                foreach (int nLine in lines)
                    _newVisibleLines[nLine] = null;

                foreach (int nLine in _visibleLines.Keys)
                {
                    if (!_newVisibleLines.ContainsKey(nLine))
                    {
                        ArrayList watchBoxList = (ArrayList)_lineToWatchBoxList[nLine];
                        if (watchBoxList != null)
                            foreach (WatchBox watchBox in watchBoxList)
                                watchBox.OnlineVarRef.SuspendMonitoring();
                    }
                }
                foreach (int nLine in _newVisibleLines.Keys)
                {
                    if (!_visibleLines.ContainsKey(nLine))
                    {
                        ArrayList watchBoxList = (ArrayList)_lineToWatchBoxList[nLine];
                        if (watchBoxList != null)
                            foreach (WatchBox watchBox in watchBoxList)
                                watchBox.OnlineVarRef.ResumeMonitoring();
                    }
                }

                // The new set becomes the stored one, which the next call compares against.
                _visibleLines.Clear();
                foreach (int nLine in _newVisibleLines.Keys)
                    _visibleLines[nLine] = null;
            }
            finally
            {
                _bDuringSetMonitoringLines = false;
            }
        }

        /// <summary>
        /// Gets the watchbox at the given position.
        /// Returns null if there is none.
        /// </summary>
        /// <param name="textDocument">the text document</param>
        /// <param name="nLine"> the line position </param>
        /// <param name="nLineOffset">  the offset within the line </param>
        /// <param name="nLength"> the length considered </param>
        public WatchBox GetWatchBox(ITextDocument textDocument, int nLine, int nLineOffset, int nLength)
        {
            if (textDocument == null)
                throw new ArgumentNullException("textDocument");

            // During a release pass the tables are being emptied, so no box is returned.
            if (_bDuringVacuuming) return null;
            try
            {
                int nOffset = textDocument.GetLineStartOffset(nLine) + nLineOffset;
                // The key is the line start plus the in-line offset plus the length, the same
                // end-offset sum Refill uses; a missing key gives null from the Hashtable.
                WatchBox watchBox = (WatchBox)_offsetToWatchBox[nOffset + nLength];
                // A box that has already been released is not returned.
                if (watchBox != null && !watchBox.IsReleased())
                    return watchBox;
            }
            catch
            {
            }
            // Reached when no box matches, when the box is released, or when computing the offset
            // threw, for example for an invalid line.
            return null;
        }


        #region Events
        /// <summary> Called when InlineMonitoring has changed. </summary>
        public event InlineMonitoringEventHandler Changed;
        protected virtual void OnChanged(InlineMonitoringEventArgs e)
        {
            if (Changed != null)
                Changed(this, e);
        }
        /// <summary>
        /// Ignored during a refill or release pass and for references without a box; otherwise
        /// reports the box's line with false.
        /// </summary>
        private void OnOnlineVarRefChanged(IOnlineVarRef varRef)
        {
            if (!_bDuringRefill && !_bDuringVacuuming)
            {
                WatchBox watchBox = (WatchBox)_onlineVarRefToWatchBox[varRef];
                if (watchBox != null)
                    OnChanged(new InlineMonitoringEventArgs(watchBox.Line, false));
            }
        }
        /// <summary>
        /// Reports the line with true; unlike value changes, this is muted only during a refill and
        /// not during a release pass.
        /// </summary>
        private void OnChangingPreparedValues(object sender, IVarRef varRef)
        {
            if (!_bDuringRefill)
            {
                WatchBox watchBox = (WatchBox)_varRefToWatchBox[varRef];
                if (watchBox != null)
                    OnChanged(new InlineMonitoringEventArgs(watchBox.Line, true));
            }
        }
        /// <summary>
        /// Forcing can affect any watched variable, so every line that has a box is reported.
        /// </summary>
        private void OnForcingVariables(object sender, OnlineEventArgs e)
        {
            UpdateAllWatchBoxes();
        }
        private void OnWritingVariables(object sender, OnlineEventArgs e)
        {
            UpdateAllWatchBoxes();
        }
        private void UpdateAllWatchBoxes()
        {
            // The Hashtable serves as a set, so a line with several boxes is reported only once.
            Hashtable htLines = new Hashtable();
            foreach (WatchBox watchBox in _varRefToWatchBox.Values)
                htLines[watchBox.Line] = null;
            foreach (int nLine in htLines.Keys)
                OnChanged(new InlineMonitoringEventArgs(nLine, true));
        }
        #endregion Events


        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Does work only when called from Dispose() and only once, since _bDisposed is set at the
        /// end.
        /// </summary>
        private void Dispose(bool bDisposing)
        {
            if (bDisposing && !_bDisposed)
            {
                IProgressCallback progressCallback = null;
                int cnt = 0;
                string strTask = String.Empty;


                // Unlike in Refill, this progress operation can be aborted by the user.
                if (_offsetToWatchBox.Count > 30000)
                {
                    _bDuringVacuuming = true;
                    progressCallback = SystemInstances.Engine.StartLengthyOperation();
                    progressCallback.Abortable = true;
                    progressCallback.NextTask(Strings.LengthyOpReleasingVarRefs, _offsetToWatchBox.Count, Strings.LengthyOpUnit);
                }

                foreach (DictionaryEntry entry in _offsetToWatchBox)
                {
                    WatchBox watchBox = (WatchBox)entry.Value;
                    watchBox.OnlineVarRef.Changed -= _handler;
                    try
                    {
                        watchBox.OnlineVarRef.Release();
                    }
                    catch (ObjectDisposedException ex)
                    {
                        Debug.WriteLine("!!! Disposing monitoring in IEC Text Editor:" + ex.Message);
                    }
                    watchBox.Release();
                    if (progressCallback != null)
                    {
                        strTask = String.Format(Strings.LengthyOpVarRef, cnt++, _offsetToWatchBox.Count);
                        if (progressCallback is IProgressCallback2)
                            ((IProgressCallback2)progressCallback).TaskProgressAbsolute(strTask, cnt);
                        else
                            progressCallback.TaskProgress(strTask);
                        // On abort the method returns with the rest of the boxes unreleased, the
                        // manager events still subscribed and _bDisposed still false, so a later
                        // Dispose call goes over the table again.
                        if (progressCallback.Aborting)
                        {
                            progressCallback.Finish();
                            _bDuringVacuuming = false;
                            return;
                        }
                    }
                }
                _bDuringVacuuming = false;
                if (progressCallback != null)
                {
                    progressCallback.Finish();
                    progressCallback = null;
                }

                // Removing a newly created delegate works because delegate removal matches by
                // target and method, not by instance.
                if (SystemInstances.OnlineMgr is IOnlineManager5)
                {
                    ((IOnlineManager5)SystemInstances.OnlineMgr).OnChangingPreparedValues -= new OnChangingPreparedValuesEventHandler(this.OnChangingPreparedValues);
                    ((IOnlineManager5)SystemInstances.OnlineMgr).OnWritingVariables -= new OnWritingVariablesEventHandler(this.OnWritingVariables);
                    ((IOnlineManager5)SystemInstances.OnlineMgr).OnForcingVariables -= new OnForcingVariablesEventHandler(this.OnForcingVariables);
                }

                _bDisposed = true;
            }
        }

        #endregion

        OnlineVarRefEventHandler _handler;

        /// <summary>
        /// Maps the end offset of each reference (line start plus in-line offset plus length) to
        /// its WatchBox; both release passes walk this table.
        /// </summary>
        Hashtable _offsetToWatchBox = new Hashtable();

        /// <summary>
        /// Maps each online reference to its box, for value change events.
        /// </summary>
        Hashtable _onlineVarRefToWatchBox = new Hashtable();

        /// <summary>
        /// Maps each variable reference to its box, for prepared-value events and
        /// UpdateAllWatchBoxes.
        /// </summary>
        Hashtable _varRefToWatchBox = new Hashtable();

        /// <summary>
        /// Maps a line number to an ArrayList of the boxes on that line.
        /// </summary>
        Hashtable _lineToWatchBoxList = new Hashtable();

        /// <summary>
        /// Set of the lines last reported visible, stored as keys with null values.
        /// </summary>
        Hashtable _visibleLines = new Hashtable();

        /// <summary>
        /// Scratch set used only inside SetMonitoringLines.
        /// </summary>
        Hashtable _newVisibleLines = new Hashtable();

        /// <summary>
        /// The state from the last Refill, compared to decide whether a refill can be skipped.
        /// </summary>
        OnlineState _onlineState;

        /// <summary>
        /// Set during release passes over more than 30000 boxes; mutes value events and
        /// GetWatchBox.
        /// </summary>
        bool _bDuringVacuuming;

        /// <summary>
        /// Set for the whole of Refill; mutes value and prepared-value events.
        /// </summary>
        bool _bDuringRefill;

        /// <summary>
        /// Guards SetMonitoringLines against re-entrant calls.
        /// </summary>
        bool _bDuringSetMonitoringLines;

        /// <summary>
        /// Set only after a release pass that was not aborted and after the events are unhooked.
        /// </summary>
        bool _bDisposed;
    }
}
