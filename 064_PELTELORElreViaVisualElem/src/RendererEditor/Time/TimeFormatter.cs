/*
 * Turns a time count into a compact unit string such as "1w1d2h". GetTimeString first strips off
 * any microseconds, then picks the largest unit the value reaches and descends through GE_Year,
 * LT_Year, LT_Month, LT_Week and LT_Day. Each level divides off its own count, writes it only when
 * it is nonzero and passes the remainder down. Only LT_Day splits times below one day, and it does
 * so through an external conversion component that is created on first use and fills a private
 * SysTimeDate. GetTimeString appends the microsecond remainder last.
 */
using System;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Time
{
    /// <summary>
    /// This class formats an Int64 type (high-resolution time) to a string
    /// </summary>
    internal sealed class TimeFormatter
    {
        #region Constants
        /// <summary>
        /// Component type id handed to the ComponentManager to create the external conversion
        /// methods.
        /// </summary>
        private static readonly Guid GUID_REQUIRED_EXTERNAL_METHODS = new Guid("{6E8A09AC-AD1D-4366-BAAB-704271BA8DE7}");

        //Index for date time string array
        private const short HOUR        = 0;
        /// <summary>
        /// These constants index nDateTimeElements in GetTimeString_LT_Day, from the largest unit
        /// at 0 down to microseconds at 4.
        /// </summary>
        private const short MINUTE      = 1;
        private const short SECOND      = 2;
        private const short MILLISECOND = 3;
        private const short MICROSECOND = 4;
        #endregion

        #region Fields
        private VisuGenerated.IRequiredExternalMethods5 _requiredExternalMethods5 = null;

        /// <summary>
        /// True when incoming values count microseconds; GetTimeString then divides by 1000 before
        /// running the millisecond cascade.
        /// </summary>
        private bool _bMicroseconds;
        #endregion

        #region Constructors
        internal TimeFormatter(bool bMicroseconds)
        {
            _bMicroseconds = bMicroseconds;
        }
        #endregion

        #region Properties
        private VisuGenerated.IRequiredExternalMethods5 RequiredExternalMethods5
        {
            get
            {
                // The component is created on first access and cached for the lifetime of this
                // formatter.
                if (_requiredExternalMethods5 == null)
                {
					_requiredExternalMethods5 = (VisuGenerated.IRequiredExternalMethods5)Core.Components.ComponentManager.Singleton.CreateInstance(GUID_REQUIRED_EXTERNAL_METHODS);
                }
                return _requiredExternalMethods5;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// returns a string of a high-resolution time less than 1 day, e.g. "10h30m40s500ms"
        /// </summary>
        /// <returns></returns>
        private string GetTimeString_LT_Day(Int64 liTime)
        {
            // Each flag says whether a unit may appear at all: hours only if the value reaches one
            // hour, minutes only if it reaches one minute, and so on, which suppresses leading
            // zero units. For 90,000 ms the hour flag is false, so "0h" is never written and the
            // result is "1m30s".
            bool[] bOutputFormat = new bool[5]
                                   {
                                       liTime >= TimeConstants.MILLISECONDS_PER_HOUR,
                                       liTime >= TimeConstants.MILLISECONDS_PER_MINUTE,
                                       liTime >= TimeConstants.MILLISECONDS_PER_SECOND,
                                       liTime > 0,
                                       _bMicroseconds
                                   };
            //highest index which is displayed
            int nLastWritenIndex;
            int[] nDateTimeElements = new int[8];

            // This stays zero here; a microsecond remainder is split off and appended by
            // GetTimeString, not by this method.
            long lMicroseconds = 0;
            
            SysTimeDate td = new SysTimeDate();
            // Every caller passes a value below one day, so only the hour, minute, second and
            // millisecond fields that SysTimeDate keeps are needed.
            RequiredExternalMethods5.VisuFctConvertHighResToDate(liTime, td);

            nDateTimeElements[0] = td.Hour;
            nDateTimeElements[1] = td.Minute;
            nDateTimeElements[2] = td.Second;
            nDateTimeElements[3] = (int)td.Millisecond;
            nDateTimeElements[4] = (int)lMicroseconds;

            // Trailing zero units are trimmed by walking down from the smallest unit that can be
            // shown; in microsecond mode index 4 is always zero, so the walk always moves past it.
            // With hour 1, minute 0, second 5 and millisecond 0 the index stops at SECOND, giving
            // "1h0m5s": inner zeros stay and trailing zeros go.
            nLastWritenIndex = _bMicroseconds ? MICROSECOND : MILLISECOND;
            //find highest index with a element != 0
            while (nLastWritenIndex > 0 &&  nDateTimeElements[nLastWritenIndex] == 0) nLastWritenIndex--; // trailing '0' will not be displayed

            // if longest unit element is not zero
            string stTimeText = string.Empty;
            // A unit is written only when it lies at or above the last nonzero index and its
            // magnitude flag is set. A value of 0 sets no flag below index 4 and leaves the index
            // at 0, so the result is an empty string.
            if (nLastWritenIndex >= HOUR && bOutputFormat[0])
                stTimeText += string.Format("{0}{1}", nDateTimeElements[0], TimeConstants.UNIT_HOUR);
            if (nLastWritenIndex >= MINUTE && bOutputFormat[1])
                stTimeText += string.Format("{0}{1}", nDateTimeElements[1], TimeConstants.UNIT_MINUTE);
            if (nLastWritenIndex >= SECOND && bOutputFormat[2])
                stTimeText += string.Format("{0}{1}", nDateTimeElements[2], TimeConstants.UNIT_SECOND);
            if (nLastWritenIndex >= MILLISECOND && bOutputFormat[3])
                stTimeText += string.Format("{0}{1}", nDateTimeElements[3], TimeConstants.UNIT_MILLISECOND);
            if (_bMicroseconds && nLastWritenIndex >= MICROSECOND && bOutputFormat[4])
                stTimeText += string.Format("{0}{1}", nDateTimeElements[4], TimeConstants.UNIT_MICROSECOND);

            return stTimeText;
        }

        /// <summary>
        /// Gets TimeString if liTime is lower than one month
        /// </summary>
        private string GetTimeString_LT_Month(Int64 liTime)
        {
            // Whole weeks are counted, and only the remainder below one week goes on to the day
            // level. For example, 698,400,000 ms gives 1 week with 93,600,000 ms left, which is
            // formatted as "1w1d2h".
            Int64 nNumberOfWeeks = liTime / TimeConstants.MILLISECONDS_PER_WEEK;
            string writeableString = String.Empty;

            liTime = liTime % TimeConstants.MILLISECONDS_PER_WEEK;

            if (0 != nNumberOfWeeks)
            {   // if unit element of important ranking <> zero
                writeableString = string.Format("{0}{1}", nNumberOfWeeks, TimeConstants.UNIT_WEEK);
            }

            return writeableString + this.GetTimeString_LT_Week(liTime);
        }
        
        /// <summary>
        /// returns a string of a high-resolution time, e.g. "1M10h30m40s500ms" or "2y3d12h20m10s550ms" etc.
        /// </summary>
        /// <returns></returns>
        internal string GetTimeString(long liTime)
        {
            string stTextResult = null;
   
            long lMicroseconds = 0;
            // In microsecond mode, 1,500 µs splits into 500 µs kept aside and 1 ms for the unit
            // cascade, giving "1ms500µs".
            if (_bMicroseconds)
            {
                lMicroseconds = liTime % TimeConstants.MICROSECONDS_PER_MILLISECOND; 
                liTime /= TimeConstants.MICROSECONDS_PER_MILLISECOND;
            }

            // These branches pick only the entry level; each deeper method still handles the
            // smaller units itself. So one year plus 5 ms yields "1y5ms", with the zero months,
            // weeks, days and sub-day units left out.
            if (liTime < TimeConstants.MILLISECONDS_PER_DAY)
            {
                stTextResult = this.GetTimeString_LT_Day(liTime);
            }
            else if (liTime < TimeConstants.MILLISECONDS_PER_WEEK)
            {
                stTextResult = this.GetTimeString_LT_Week(liTime);
            }
            else if (liTime < TimeConstants.MILLISECONDS_PER_MONTH)
            {
                stTextResult = this.GetTimeString_LT_Month(liTime);
            }
            else if (liTime < TimeConstants.MILLISECONDS_PER_YEAR)
            {
                stTextResult = this.GetTimeString_LT_Year(liTime); 
            }
            else
            {
                stTextResult = this.GetTimeString_GE_Year(liTime);
            }

            // A zero microsecond part adds nothing, so a whole-millisecond value reads the same in
            // both modes: 1000 µs and 1 ms both give "1ms".
            if (lMicroseconds != 0)
            {
                stTextResult = string.Format("{0}{1}{2}", stTextResult, lMicroseconds, TimeConstants.UNIT_MICROSECOND);
            }

            return stTextResult;
        }


        /// <summary>
        /// Gets TimeString if liTime is lower than a one year
        /// </summary>
        /// <param name="liTime"></param>
        /// <returns></returns>
        private string GetTimeString_LT_Year(Int64 liTime)
        {
            // Months are fixed 30-day blocks, so 40 days gives "1M" with a 10-day remainder that
            // continues as "1w3d".
            Int64 nNumberOfMonths = liTime / TimeConstants.MILLISECONDS_PER_MONTH;
            string writeableString = string.Empty;

            liTime = liTime % TimeConstants.MILLISECONDS_PER_MONTH;

            if (0 != nNumberOfMonths)
            {	// if unit element of important ranking <> zero
                writeableString = string.Format("{0}{1}", nNumberOfMonths, TimeConstants.UNIT_MONTH);
            }

            return writeableString + this.GetTimeString_LT_Month(liTime);
        }

        /// <summary>
        /// Gets TimeString if liTime is at least one year
        /// </summary>
        private string GetTimeString_GE_Year(Int64 liTime)
        {
            // Years are 365-day blocks; the remainder below one year is passed on to the month
            // level.
            Int64 nNumberOfYears = liTime / TimeConstants.MILLISECONDS_PER_YEAR;
            string writeableString = string.Empty;

            liTime = liTime % TimeConstants.MILLISECONDS_PER_YEAR;

            if (0 != nNumberOfYears)
            {	// if unit element of important ranking <> zero
                writeableString = string.Format("{0}{1}", nNumberOfYears, TimeConstants.UNIT_YEAR);
            }
            return writeableString + this.GetTimeString_LT_Year(liTime);
        }

        /// <summary>
        /// Gets TimeString if liTime is lower than a one week
        /// </summary>
        private string GetTimeString_LT_Week(Int64 liTime)
        {
            // Counts whole days and passes the remainder below one day to GetTimeString_LT_Day.
            Int64 nNumberOfDays = liTime / TimeConstants.MILLISECONDS_PER_DAY;
            string writeableString = string.Empty;

            liTime = liTime % TimeConstants.MILLISECONDS_PER_DAY;

            if (0 != nNumberOfDays)
            {	// if unit element of important ranking <> zero
                writeableString = string.Format("{0}{1}", nNumberOfDays, TimeConstants.UNIT_DAY);
            }

            return writeableString + this.GetTimeString_LT_Day(liTime);
        }
        #endregion

        #region Types
        /// <summary>
        /// Receives the broken-down time from the external conversion and keeps only the
        /// hour-to-millisecond parts. The year, month and day setters discard their values because
        /// this formatter converts only spans under one day.
        /// </summary>
        private class SysTimeDate : VisuGenerated.ISysTimeDate
        {
            #region Fields
            private int _iHour;
            private int _iMinute;
            private int _iSecond;
            private int _iMillisecond;
            #endregion

            #region Properties
            internal int Hour
            {
                get { return this._iHour; }
            }

            internal int Minute
            {
                get { return this._iMinute; }
            }

            internal int Second
            {
                get { return this._iSecond; }
            }

            internal int Millisecond
            {
                get { return this._iMillisecond; }
            }
            #endregion

            #region ISysTimeDate Members
            public void Set_wyear(int wyear)
            {
                //do nothing
            }

            public void Set_wmonth(int wmonth)
            {
                //do nothing
            }

            public void Set_wday(int wday)
            {
                //do nothing
            }

            public void Set_whour(int whour)
            {
                this._iHour = whour;
            }

            public void Set_wminute(int wminute)
            {
                this._iMinute = wminute;
            }

            public void Set_wsecond(int wsecond)
            {
                this._iSecond = wsecond;
            }

            public void Set_wmilliseconds(int wmilliseconds)
            {
                this._iMillisecond = wmilliseconds;
            }
            #endregion
        }
        #endregion
    }
}
