// Part of the stand-in for the platform: the plot library PELTELOR.ElreVia.FPlot that the trace editor (part 143)
// draws with; this file stands in for the buffer of the newest samples of a signal.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
    /// <summary>The newest samples of a signal, at most Capacity of them, oldest first.</summary>
    public class TraceBuffer
    {
        private readonly List<TraceSample> _samples = new List<TraceSample>();

        public TraceBuffer(uint uiCapacity, bool bMicroSeconds)
        {
            Capacity = (int)uiCapacity;
            MicroSeconds = bMicroSeconds;
        }

        public int Capacity { get; private set; }

        public bool MicroSeconds { get; private set; }

        public int SampleCount
        {
            get { return _samples.Count; }
        }

        public bool Empty
        {
            get { return _samples.Count == 0; }
        }

        public IList<TraceSample> Samples
        {
            get { return _samples.AsReadOnly(); }
        }

        public ulong NewestTimeStamp
        {
            get { return _samples.Count == 0 ? 0 : _samples[_samples.Count - 1].TimeStamp; }
        }

        public void Clear()
        {
            _samples.Clear();
        }

        public void AddSample(TraceSample sample)
        {
            _samples.Add(sample);
            if (_samples.Count > Capacity)
                _samples.RemoveRange(0, _samples.Count - Capacity);
        }

        public void AddRange(IEnumerable<TraceSample> samples)
        {
            foreach (TraceSample sample in samples)
                AddSample(sample);
        }

        public void AddDataPackage(IList<ulong> timeStamps, IList<object> values)
        {
            for (int i = 0; i < timeStamps.Count && i < values.Count; i++)
                AddSample(new TraceSample(timeStamps[i], values[i]));
        }

        /// <summary>Keeps the newest samples that fit the new capacity.</summary>
        public void Resize(uint uiCapacity)
        {
            Capacity = (int)uiCapacity;
            if (_samples.Count > Capacity)
                _samples.RemoveRange(0, _samples.Count - Capacity);
        }

        public void SetTimeResolution(bool bMicroSeconds)
        {
            MicroSeconds = bMicroSeconds;
        }

        /// <summary>The last sample at or before the time stamp; null where there is none.</summary>
        public TraceSample? FindItem(ulong ulTimeStamp)
        {
            TraceSample? found = null;
            foreach (TraceSample sample in _samples)
            {
                if (sample.TimeStamp > ulTimeStamp)
                    break;
                found = sample;
            }
            return found;
        }

        /// <summary>The value of the sample at the time stamp (or the last before it) as a number.</summary>
        public bool GetValue(ulong ulTimeStamp, out double dValue)
        {
            TraceSample? sample = FindItem(ulTimeStamp);
            dValue = sample.HasValue ? sample.Value.Value : 0.0;
            return sample.HasValue;
        }

        /// <summary>The times of the newest nSamples samples (all for a negative count), in µs; the identity when empty.</summary>
        public Interval GetTimeRange(int nSamples)
        {
            int nFirst = nSamples < 0 ? 0 : Math.Max(0, _samples.Count - nSamples);
            if (_samples.Count == 0 || nFirst >= _samples.Count)
                return Interval.Identity();
            double dFactor = MicroSeconds ? 1.0 : 1000.0;
            return new Interval(_samples[nFirst].TimeStamp * dFactor, _samples[_samples.Count - 1].TimeStamp * dFactor);
        }
    }
}
