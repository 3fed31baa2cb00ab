/*
 * Represents one number-and-unit piece of edited time text, such as "40m", and converts it to a
 * count in the editor's resolution. A static table maps each unit suffix to milliseconds. The
 * constructor picks the factor from that table, and Time multiplies the factor by the number.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Time
{
	internal sealed class TimePart
	{
		#region Fields
		/// <summary>
		/// The table is built once in the static constructor. Its keys are case-sensitive, so "m"
		/// is minutes and "M" is months, and microsecond units are not in the table.
		/// </summary>
		private static Dictionary<string, long> s_htMillisecondsPerUnit = new Dictionary<string,long>();
		private int		_iValue;
		private string	_stUnit;
		private long	_lFactor;
		#endregion

		#region Constructors
		static TimePart()
		{
			s_htMillisecondsPerUnit.Add(TimeConstants.UNIT_MILLISECOND,  1);
			s_htMillisecondsPerUnit.Add(TimeConstants.UNIT_SECOND,  TimeConstants.MILLISECONDS_PER_SECOND);
			s_htMillisecondsPerUnit.Add(TimeConstants.UNIT_MINUTE,  TimeConstants.MILLISECONDS_PER_MINUTE);
			s_htMillisecondsPerUnit.Add(TimeConstants.UNIT_HOUR,    TimeConstants.MILLISECONDS_PER_HOUR);
			s_htMillisecondsPerUnit.Add(TimeConstants.UNIT_DAY,     TimeConstants.MILLISECONDS_PER_DAY);
			s_htMillisecondsPerUnit.Add(TimeConstants.UNIT_WEEK,    TimeConstants.MILLISECONDS_PER_WEEK);
			s_htMillisecondsPerUnit.Add(TimeConstants.UNIT_MONTH,   TimeConstants.MILLISECONDS_PER_MONTH);
			s_htMillisecondsPerUnit.Add(TimeConstants.UNIT_YEAR,    TimeConstants.MILLISECONDS_PER_YEAR);
		}
        
        public TimePart(int iValue, string stUnit, bool bMicroseconds)
		{
			
			_iValue = iValue;
			_stUnit = stUnit;
			// An unknown unit, including the empty unit of a bare number, leaves the factor at 0,
			// so that part adds nothing to the total.
			s_htMillisecondsPerUnit.TryGetValue(stUnit, out _lFactor);

            bool bIsUnitMicrosecond = TimeConstants.UNIT_MICROSECOND.Equals(stUnit) || 
                                      TimeConstants.UNIT_US.Equals(stUnit);

            // Microsecond parts count one-to-one in microsecond mode and are dropped in
            // millisecond mode.
            if (bIsUnitMicrosecond)
            {
                if (bMicroseconds)
                {
                    _lFactor = 1;
                }
                else
                {
                    _lFactor = 0;
                }
            }
            else
            {
                if (bMicroseconds)
                {
                    // Every other unit is scaled up to microseconds; for example, "2h" becomes
                    // 3,600,000 × 1000 × 2 = 7,200,000,000.
                    _lFactor *= TimeConstants.MICROSECONDS_PER_MILLISECOND;
                }            
            }
        }
		#endregion

		#region Properties
		internal long Time
		{
			get { return this._lFactor * this._iValue; }
		}
		#endregion

       
		#region Methods
		public override string ToString()
		{
			return string.Format("{0}{1}", _iValue, _stUnit);
		}
		#endregion
	}
}
