/*
 * Edits the trace's refresh period, trace buffer sample count, every-Nth-cycle sampling step and
 * the RTS buffer size, which is either recommended or overridden. The constructor fills the
 * controls from the record and settings, attaches the change handlers, then runs
 * MeasurementCycleChanged and CheckContentValid. Every handler revalidates all fields, and
 * SetError and ClearError record failing controls in m_errorCtrls; OK stays disabled while any
 * control is recorded there. The public getters throw InvalidOperationException when their control
 * is in error, so they are meant to be read only while InError is false. The #define makes the
 * Debug.Assert calls in this file compile in every build configuration.
 */
#define DEBUG

using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TraceObject;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System.Diagnostics;

namespace PELTELOR.ElreVia.Trace
{

    [AssociatedOnlineHelpTopic("core.TraceEditor.Editor.chm::/trace_advanced_trace_settings.htm")]
    public class AdvancedSettingsDialog : Form
    {
        /// <summary>
        /// Holds the controls currently showing an error; only the keys matter, since every value
        /// stored is true.
        /// </summary>
        private Dictionary<Control, bool> m_errorCtrls = new Dictionary<Control,bool>();
        private readonly bool m_bTraceManager;
        /// <summary>
        /// Used both for the recommended size and for the override upper bound when this is not a
        /// trace manager.
        /// </summary>
        private readonly uint m_uiMaxVarSize;
        private readonly ITraceRecord m_tr;
        /// <summary>
        /// Null when the task cycle time is unknown; then the override is forced on, no
        /// recommendation is computed and the duration labels stay hidden.
        /// </summary>
        private readonly ulong? m_ulTaskCycleTimeMicros;

        private System.ComponentModel.IContainer components;
        private TextBox m_tbRefreshRate;
        private TextBox m_tbTraceBufferSamples;
        private Label m_lbRefreshRate;
        private Label m_lbTraceBufferSize;
        private Button m_btCancel;
        private Button m_btOK;
        private TextBox m_tbRTSBufferRecommended;
        private Label m_lbRTSBufferSizeRecommended;
        private CheckBox m_cbOverride;
        private TextBox m_tbRTSBufferOverride;
        private ToolTip m_tt;
        private ErrorProvider m_errorProvider;
        private Label m_lbEveryNth;
        private ComboBox m_cbEveryNth;
        private Label m_lbOverDur;
        private Label m_lbRecDur;
        private Label m_lbBufDur;
        private Label m_lbTimeBetweenSamples;

        public AdvancedSettingsDialog(ulong? ulTaskCycleTimeMicros, ITraceRecord tr, ITraceSettings ts
            , bool bTraceManager, IMetaObject moTrace, bool bIsDeviceTrace)
        {
            m_bTraceManager = bTraceManager;
            m_uiMaxVarSize = Helper.GetMaxVarSize(moTrace, tr);
            m_tr = tr;
            m_ulTaskCycleTimeMicros = ulTaskCycleTimeMicros;

            InitializeComponent();

            m_tbRefreshRate.Text = ts.nRefreshDuration.ToString(NumberFormatInfo.InvariantInfo);

            m_tbTraceBufferSamples.Text = ts.uiBufferPerVariable.ToString(NumberFormatInfo.InvariantInfo);

            foreach (var uiStep in s_CycleSteps)
                m_cbEveryNth.Items.Add(uiStep);

            // A step that is not in s_CycleSteps selects index 0, so the combo shows 1.
            m_cbEveryNth.SelectedIndex = (int)EveryNthToIndex(m_tr.uiEveryNCycles);

            var tsex = ts as ITraceSettings2;
            // Without a cycle time no recommendation can be computed, so the override is checked
            // whenever the cycle time is missing or the settings do not implement ITraceSettings2.
            m_cbOverride.Checked = tsex == null || tsex.bOverrideRTSBufferSize || !m_ulTaskCycleTimeMicros.HasValue;

            m_cbOverride.Enabled = m_ulTaskCycleTimeMicros.HasValue;
            m_tbRTSBufferRecommended.Enabled = m_ulTaskCycleTimeMicros.HasValue;

            // Must run after Checked is set, because it reads Checked to decide between the
            // record's uiBufferEntries and an empty, read-only box.
            FillOverrideRTSBufferSize();

            // The handlers are attached only after the initial texts are assigned, so filling the
            // fields raises no validation.
            m_tbRefreshRate.TextChanged += RefreshRateChanged;
            m_tbTraceBufferSamples.TextChanged += TraceBufferSamplesChanged;

            // For device traces the step and buffer fields are locked and their change handlers
            // are never attached.
            if (bIsDeviceTrace)
            {
                m_cbEveryNth.Enabled = false;
                m_tbRTSBufferRecommended.ReadOnly = true;
                m_cbOverride.Enabled = false;
                m_tbRTSBufferOverride.ReadOnly = true;
                MeasurementCycleChanged();
            }
            else
            {
                m_cbEveryNth.SelectedIndexChanged += EveryNthChanged;
                m_cbOverride.CheckedChanged += OverrideChanged;
                m_tbRTSBufferOverride.TextChanged += RTSBufferOverrideChanged;
                MeasurementCycleChanged();
            }

            // Sets the initial error icons and the OK button state for the loaded values.
            CheckContentValid();
        }

        public bool InError { get { return m_errorCtrls.Count > 0; } }

        public uint RefreshRateMillis
        {
            get
            {
                if (HasError(m_tbRefreshRate))
                    throw new InvalidOperationException("AdvancedSettingsDialog");

                return uint.Parse(m_tbRefreshRate.Text, NumberFormatInfo.InvariantInfo);
            }
        }

        public uint TraceBufferSize
        {
            get
            {
                if (HasError(m_tbTraceBufferSamples))
                    throw new InvalidOperationException("AdvancedSettingsDialog");

                return uint.Parse(m_tbTraceBufferSamples.Text, NumberFormatInfo.InvariantInfo);
            }
        }

        public uint EveryNCycles
        {
            get
            {
                // With no selection SelectedIndex is -1, which the cast turns into uint.MaxValue;
                // that case falls back to index 0, giving a step of 1.
                var i = (uint)m_cbEveryNth.SelectedIndex;
                Debug.Assert(i != uint.MaxValue);
                return IndexToEveryNth(i == uint.MaxValue ? 0 : i);
            }
        }

        public uint RTSBufferSize
        {
            get
            {
                if (HasError(m_tbRTSBufferRecommended) || HasError(m_tbRTSBufferOverride))
                    throw new InvalidOperationException("AdvancedSettingsDialog");

                // Both boxes must be free of errors even though only the one picked by the
                // checkbox is read.
                return OverrideRTSBufferSize ? OverRTSBufferSize : RecRTSBufferSize;
            }
        }

        private uint RecRTSBufferSize
        {
            get
            {
                Debug.Assert(!HasError(m_tbRTSBufferRecommended));
                return uint.Parse(m_tbRTSBufferRecommended.Text, NumberFormatInfo.InvariantInfo);
            }
        }

        private uint OverRTSBufferSize
        {
            get
            {
                Debug.Assert(!HasError(m_tbRTSBufferOverride));
                return uint.Parse(m_tbRTSBufferOverride.Text, NumberFormatInfo.InvariantInfo);
            }
        }

        public bool OverrideRTSBufferSize { get { return m_cbOverride.Checked; } }

        /// <summary>
        /// OK is disabled at once; it comes back only through ClearError once no control is in
        /// error.
        /// </summary>
        private void SetError(Control c, string stErrorMsg)
        {
            Debug.Assert(!string.IsNullOrEmpty(stErrorMsg));
            m_errorProvider.SetError(c, stErrorMsg);
            m_errorProvider.SetIconAlignment(c, ErrorIconAlignment.MiddleLeft);
            m_errorCtrls[c] = true;
            m_btOK.Enabled = false;
        }
        
        private void ClearError(Control c)
        {
            m_errorProvider.SetError(c, "");
            // Clearing a control that was never in error leaves OK unchanged.
            if (m_errorCtrls.Remove(c))
                m_btOK.Enabled = !InError;
        }

        private bool HasError(Control c)
        {
            return m_errorCtrls.ContainsKey(c);
        }

        /// <summary>
        /// Combo indices match this array's indices because the constructor adds the steps in this
        /// order.
        /// </summary>
        private static readonly uint[] s_CycleSteps = new uint[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 20, 100, 200, 500, 1000 };
        private static uint EveryNthToIndex(uint uiEveryNth)
        {
            // For example 20 gives index 15, while 16 gives -1 and is mapped to index 0.
            int i = Fun.FindFirstEqIdx(uiEveryNth, s_CycleSteps);
            return i == -1 ? 0u : (uint)i;
        }

        private static uint IndexToEveryNth(uint uiIndex)
        {
            // An index past the end gives a step of 1.
            return uiIndex < s_CycleSteps.Length ? s_CycleSteps[uiIndex] : 1u;
        }

        private void FillOverrideRTSBufferSize()
        {
            // The box is editable only when overriding; unchecking clears its text, and
            // CheckRTSBufferSize then skips it.
            m_tbRTSBufferOverride.ReadOnly = !m_cbOverride.Checked;
            m_tbRTSBufferOverride.Text = m_cbOverride.Checked ? m_tr.uiBufferEntries.ToString(NumberFormatInfo.InvariantInfo) : "";
        }

        private void MeasurementCycleChanged()
        {
            // The recommendation is recomputed only when the cycle time is known and the refresh
            // rate is not in error, since its getter throws on error.
            if (m_ulTaskCycleTimeMicros.HasValue && !HasError(m_tbRefreshRate))
            {
                // The refresh period is multiplied by 1000 to pass microseconds; this needs a
                // valid refresh rate because RefreshRateMillis throws on error.
                uint uiRecCount = ConfH.RecRTSBufferSize(m_ulTaskCycleTimeMicros.Value, EveryNCycles, RefreshRateMillis*1000, m_uiMaxVarSize, m_bTraceManager);
                m_tbRTSBufferRecommended.Text = uiRecCount.ToString(NumberFormatInfo.InvariantInfo);
            }

            UpdateBufferDurations();
        }

        private void UpdateBufferDurations()
        {
            // The labels are filled only with a known cycle time and no errors, because the
            // getters used below throw or assert otherwise.
            var buf = m_ulTaskCycleTimeMicros.HasValue && !InError;
            m_lbBufDur.Visible = buf;
            m_lbTimeBetweenSamples.Visible = buf;
            m_lbRecDur.Visible = buf;
            m_lbOverDur.Visible = buf && m_cbOverride.Checked;

            if (buf)
            {
                m_lbBufDur.Text = MillisToStr(GetDurationMillis(TraceBufferSize));
                // For example a 2000 µs cycle sampled every 5 cycles gives 10000 µs, shown as 10
                // ms.
                double dTimeBetweenSamplesInMillis = m_ulTaskCycleTimeMicros.Value * EveryNCycles / 1000.0d;
                m_lbTimeBetweenSamples.Text = MillisToStr(dTimeBetweenSamplesInMillis);
                m_lbRecDur.Text = MillisToStr(GetDurationMillis(RecRTSBufferSize));
                m_lbOverDur.Text = m_cbOverride.Checked ? MillisToStr(GetDurationMillis(OverRTSBufferSize)) : "";
            }
            else
            {
                m_lbBufDur.Text = "";
                m_lbTimeBetweenSamples.Text = "";
                m_lbRecDur.Text = "";
                m_lbOverDur.Text = "";
            }

            // The form widens to fit the widest label with an 18 px margin, and the buttons are
            // right-aligned with a 6 px gap. Labels at x=300 with a widest width of 120 give Width
            // 438; a 75 px Cancel then sits at 345 and a 75 px OK at 264.
            int iMaxWidth = Max(m_lbBufDur.Width, m_lbTimeBetweenSamples.Width, m_lbRecDur.Width, m_lbOverDur.Width);
            Width = m_lbBufDur.Location.X + iMaxWidth + 18;
            m_btCancel.Left = Width - 18 - m_btCancel.Width;
            m_btOK.Left = m_btCancel.Left - 6 - m_btOK.Width;
        }

        private static int Max(params int[] vs)
        {
            // Called with no arguments, this returns int.MinValue.
            int iResult = int.MinValue;
            foreach (int i in vs)
                iResult = Math.Max(i, iResult);

            return iResult;
        }

        public static string MillisToStr(double dTMillis)
        {
            // Milliseconds are multiplied by 1000 because CnfH.TimeToStr is passed microseconds.
            return CnfH.TimeToStr(dTMillis*1000, 1d);
        }

        private double GetDurationMillis(uint uiNumSamples)
        {
            Debug.Assert(!InError && m_ulTaskCycleTimeMicros.HasValue);
            // ConfH.BufferDurationMicros returns microseconds, which are divided by 1000 to give
            // milliseconds.
            return ConfH.BufferDurationMicros(uiNumSamples, EveryNCycles, m_ulTaskCycleTimeMicros.Value) / 1000.0d;
        }

        private void RefreshRateChanged(object sender, EventArgs e)
        {
            // The recommendation and durations are refreshed only when every field is valid.
            if (CheckContentValid())
                MeasurementCycleChanged();
        }

        private void TraceBufferSamplesChanged(object sender, EventArgs e)
        {
            if (CheckContentValid())
                UpdateBufferDurations();
        }

        private void EveryNthChanged(object sender, EventArgs e)
        {
            // The buffer size rules depend on the recommendation, so it is recomputed first and
            // all fields are revalidated against it.
            MeasurementCycleChanged();
            CheckContentValid();
            UpdateBufferDurations();
        }

        private void OverrideChanged(object sender, EventArgs e)
        {
            // Setting the override text raises RTSBufferOverrideChanged only when the text
            // changes, so all fields are revalidated here as well.
            FillOverrideRTSBufferSize();
            CheckContentValid();
            UpdateBufferDurations();
        }

        private void RTSBufferOverrideChanged(object sender, EventArgs e)
        {
            if (CheckContentValid())
                UpdateBufferDurations();
        }

        private bool CheckContentValid()
        {
            bool bContentFine = true;
            // Each check is placed before the && so it always runs and updates its own error icon
            // even after an earlier check has failed. The RTS check runs before the trace buffer
            // check because that check reads RTSBufferSize, which depends on the override box's
            // error state.
            bContentFine = CheckRefreshRate() && bContentFine;
            bContentFine = CheckRTSBufferSize() && bContentFine;
            bContentFine = CheckTraceBufferSize() && bContentFine;

            return bContentFine;
        }

        private bool CheckRefreshRate()
        {
            uint uiParsedNumber = 0;
            bool bSyntaxOk = ConfH.ParseUInt(m_tbRefreshRate.Text.Trim(), out uiParsedNumber);
            if (!bSyntaxOk)
            {
                SetError(m_tbRefreshRate, Strings.InvalidRefreshRateSyntax);
                return false;
            }
            else if (uiParsedNumber < 150u ||
                uiParsedNumber > 10000u)
            {
                string stMsgFormat = Strings.InvalidRefreshRateRange_2;
                string stMsg = string.Format(stMsgFormat, 150u, 10000u);
                SetError(m_tbRefreshRate, stMsg);
                return false;
            }
            else
            {
                ClearError(m_tbRefreshRate);
                return true;
            }
        }

        private bool CheckTraceBufferSize()
        {
            uint uiParsedNumber = 0;
            bool bSyntaxOk = ConfH.ParseUInt(m_tbTraceBufferSamples.Text.Trim(), out uiParsedNumber);
            if (!bSyntaxOk)
            {
                SetError(m_tbTraceBufferSamples, Strings.InvalidTraceBufferSizeSyntax);
                return false;
            }
            else if (uiParsedNumber < 10u ||
                uiParsedNumber > 10000000u)
            {
                string stMsgFormat = Strings.InvalidTraceBufferSizeRange_2;
                string stMsg = string.Format(stMsgFormat, 10u, 10000000u);
                SetError(m_tbTraceBufferSamples, stMsg);
                return false;
            }
            else if (!HasError(m_tbRTSBufferOverride) && uiParsedNumber < 2*RTSBufferSize)
            {
                SetError(m_tbTraceBufferSamples, Strings.TraceBufferSmallerThanTwiceRTSBuffer);
                return false;
            }
            else
            {
                ClearError(m_tbTraceBufferSamples);
                return true;
            }
        }

        private bool CheckRTSBufferSize()
        {
            // Only an overridden size is validated; when unchecked, any earlier override error is
            // cleared below.
            if (m_cbOverride.Checked)
            {
                const uint s_uiMinBufferSizeOverride = 10u;
                // Outside a trace manager the size is capped at 32767 divided by the largest
                // variable size; a size of 8 gives 4095.
                uint uiMaxBufferSize = m_bTraceManager ? uint.MaxValue : 32767/m_uiMaxVarSize;

                uint uiParsedNumber = 0;
                bool bSyntaxOk = ConfH.ParseUInt(m_tbRTSBufferOverride.Text.Trim(), out uiParsedNumber);
                if (!bSyntaxOk)
                {
                    SetError(m_tbRTSBufferOverride, Strings.InvalidBufferSizeSyntax);
                    return false;
                }
                else if (uiParsedNumber < s_uiMinBufferSizeOverride || uiParsedNumber > uiMaxBufferSize)
                {
                    string stMsgFormat = Strings.InvalidBufferSizeRange_2;
                    string stMsg = string.Format(stMsgFormat, s_uiMinBufferSizeOverride, uiMaxBufferSize);
                    SetError(m_tbRTSBufferOverride, stMsg);
                    return false;
                }
                else if (!HasError(m_tbRefreshRate) && m_ulTaskCycleTimeMicros.HasValue)
                {
                    uint uiMinBufferSizeFromRefreshRate = ConfH.MinBufferSize(m_ulTaskCycleTimeMicros.Value, EveryNCycles, RefreshRateMillis*1000);
                    if (uiParsedNumber < uiMinBufferSizeFromRefreshRate)
                    {
                        string stMsg = string.Format(Strings.TraceBufferTooSmall_1, uiMinBufferSizeFromRefreshRate);
                        SetError(m_tbRTSBufferOverride, stMsg);
                        return false;
                    }
                }
            }

            // Reached when every override rule passes or when the override is off.
            ClearError(m_tbRTSBufferOverride);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the tooltip and error provider created in InitializeComponent.
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedSettingsDialog));
            this.m_tbRefreshRate = new System.Windows.Forms.TextBox();
            this.m_tbTraceBufferSamples = new System.Windows.Forms.TextBox();
            this.m_lbRefreshRate = new System.Windows.Forms.Label();
            this.m_lbTraceBufferSize = new System.Windows.Forms.Label();
            this.m_btCancel = new System.Windows.Forms.Button();
            this.m_btOK = new System.Windows.Forms.Button();
            this.m_tbRTSBufferRecommended = new System.Windows.Forms.TextBox();
            this.m_lbRTSBufferSizeRecommended = new System.Windows.Forms.Label();
            this.m_cbOverride = new System.Windows.Forms.CheckBox();
            this.m_tbRTSBufferOverride = new System.Windows.Forms.TextBox();
            this.m_tt = new System.Windows.Forms.ToolTip(this.components);
            this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_lbEveryNth = new System.Windows.Forms.Label();
            this.m_cbEveryNth = new System.Windows.Forms.ComboBox();
            this.m_lbRecDur = new System.Windows.Forms.Label();
            this.m_lbOverDur = new System.Windows.Forms.Label();
            this.m_lbBufDur = new System.Windows.Forms.Label();
            this.m_lbTimeBetweenSamples = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // m_tbRefreshRate
            // 
            resources.ApplyResources(this.m_tbRefreshRate, "m_tbRefreshRate");
            this.m_tbRefreshRate.Name = "m_tbRefreshRate";
            this.m_tt.SetToolTip(this.m_tbRefreshRate, resources.GetString("m_tbRefreshRate.ToolTip"));
            // 
            // m_tbTraceBufferSamples
            // 
            resources.ApplyResources(this.m_tbTraceBufferSamples, "m_tbTraceBufferSamples");
            this.m_tbTraceBufferSamples.Name = "m_tbTraceBufferSamples";
            this.m_tt.SetToolTip(this.m_tbTraceBufferSamples, resources.GetString("m_tbTraceBufferSamples.ToolTip"));
            // 
            // m_lbRefreshRate
            // 
            resources.ApplyResources(this.m_lbRefreshRate, "m_lbRefreshRate");
            this.m_lbRefreshRate.Name = "m_lbRefreshRate";
            // 
            // m_lbTraceBufferSize
            // 
            resources.ApplyResources(this.m_lbTraceBufferSize, "m_lbTraceBufferSize");
            this.m_lbTraceBufferSize.Name = "m_lbTraceBufferSize";
            // 
            // m_btCancel
            // 
            this.m_btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.m_btCancel, "m_btCancel");
            this.m_btCancel.Name = "m_btCancel";
            // 
            // m_btOK
            // 
            this.m_btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.m_btOK, "m_btOK");
            this.m_btOK.Name = "m_btOK";
            // 
            // m_tbRTSBufferRecommended
            // 
            resources.ApplyResources(this.m_tbRTSBufferRecommended, "m_tbRTSBufferRecommended");
            this.m_tbRTSBufferRecommended.Name = "m_tbRTSBufferRecommended";
            this.m_tbRTSBufferRecommended.ReadOnly = true;
            this.m_tt.SetToolTip(this.m_tbRTSBufferRecommended, resources.GetString("m_tbRTSBufferRecommended.ToolTip"));
            // 
            // m_lbRTSBufferSizeRecommended
            // 
            resources.ApplyResources(this.m_lbRTSBufferSizeRecommended, "m_lbRTSBufferSizeRecommended");
            this.m_lbRTSBufferSizeRecommended.Name = "m_lbRTSBufferSizeRecommended";
            // 
            // m_cbOverride
            // 
            resources.ApplyResources(this.m_cbOverride, "m_cbOverride");
            this.m_cbOverride.Name = "m_cbOverride";
            this.m_tt.SetToolTip(this.m_cbOverride, resources.GetString("m_cbOverride.ToolTip"));
            this.m_cbOverride.UseVisualStyleBackColor = true;
            // 
            // m_tbRTSBufferOverride
            // 
            resources.ApplyResources(this.m_tbRTSBufferOverride, "m_tbRTSBufferOverride");
            this.m_tbRTSBufferOverride.Name = "m_tbRTSBufferOverride";
            this.m_tbRTSBufferOverride.ReadOnly = true;
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // m_lbEveryNth
            // 
            resources.ApplyResources(this.m_lbEveryNth, "m_lbEveryNth");
            this.m_lbEveryNth.Name = "m_lbEveryNth";
            // 
            // m_cbEveryNth
            // 
            this.m_cbEveryNth.DisplayMember = "1";
            this.m_cbEveryNth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.m_cbEveryNth, "m_cbEveryNth");
            this.m_cbEveryNth.Name = "m_cbEveryNth";
            this.m_cbEveryNth.ValueMember = "1";
            // 
            // m_lbRecDur
            // 
            resources.ApplyResources(this.m_lbRecDur, "m_lbRecDur");
            this.m_lbRecDur.Name = "m_lbRecDur";
            // 
            // m_lbOverDur
            // 
            resources.ApplyResources(this.m_lbOverDur, "m_lbOverDur");
            this.m_lbOverDur.Name = "m_lbOverDur";
            // 
            // m_lbBufDur
            // 
            resources.ApplyResources(this.m_lbBufDur, "m_lbBufDur");
            this.m_lbBufDur.Name = "m_lbBufDur";
            // 
            // m_lbTimeBetweenSamples
            // 
            resources.ApplyResources(this.m_lbTimeBetweenSamples, "m_lbTimeBetweenSamples");
            this.m_lbTimeBetweenSamples.Name = "m_lbTimeBetweenSamples";
            // 
            // AdvancedSettingsDialog
            // 
            this.AcceptButton = this.m_btOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btCancel;
            this.Controls.Add(this.m_lbTimeBetweenSamples);
            this.Controls.Add(this.m_lbBufDur);
            this.Controls.Add(this.m_lbOverDur);
            this.Controls.Add(this.m_lbRecDur);
            this.Controls.Add(this.m_lbEveryNth);
            this.Controls.Add(this.m_cbEveryNth);
            this.Controls.Add(this.m_tbRTSBufferOverride);
            this.Controls.Add(this.m_cbOverride);
            this.Controls.Add(this.m_tbRTSBufferRecommended);
            this.Controls.Add(this.m_lbRTSBufferSizeRecommended);
            this.Controls.Add(this.m_btCancel);
            this.Controls.Add(this.m_btOK);
            this.Controls.Add(this.m_tbRefreshRate);
            this.Controls.Add(this.m_tbTraceBufferSamples);
            this.Controls.Add(this.m_lbRefreshRate);
            this.Controls.Add(this.m_lbTraceBufferSize);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdvancedSettingsDialog";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
