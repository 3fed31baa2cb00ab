/*
 * A NumericUpDown that, once given a non-empty array of allowed values, steps only between its
 * entries and snaps any other value back to the current entry. The index field tracks that entry:
 * the arrow buttons move it one place without wrapping, and the ValueChanged handler either
 * restores range[index] or re-finds the index for a valid typed value. With a null or empty array
 * it behaves as a plain NumericUpDown.
 */
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave.EditorPages
{	
	class ExtNumericUpDown : NumericUpDown
	{
		private ushort[] range;

		private int index;
		
		public ExtNumericUpDown()
		{			
			ValueChanged += (e,v) =>
				{
					if ( !CheckValid( Value ) )
						Value = (decimal)range[index];
					else if ( RangeCheck )
						index = FindIndex( (ushort)Value );
				};
		}

		/// <summary>
		/// Bounds are only widened to cover the array, never narrowed, and are set before Value so
		/// the assignment falls inside them.
		/// </summary>
		public void RestrictValues( ushort[] range, ushort currentValue )
		{
			this.range = range;
			index = 0;

			if ( RangeCheck )
			{
				index = FindIndex( currentValue );
				ushort nMax = (ushort)Maximum;
				foreach ( ushort val in range )
				{
					if ( val > nMax )
						nMax = val;
				}

				ushort nMin = (ushort)Minimum;
				foreach ( ushort val in range )
				{
					if ( val < nMin )
						nMin = val;
				}

				Maximum = (decimal)nMax;
				Minimum = (decimal)nMin;
				Value = range[index];
			}
		}

		/// <summary>
		/// Exact match first; otherwise the first entry in array order that is smaller, since the
		/// ushort operands promote to int and the difference can go negative; otherwise the last
		/// index. With {2, 4, 8}, 8 gives 2 and 5 gives 0.
		/// </summary>
		private int FindIndex( ushort currentValue )
		{
			int nCount = 0;
			
			//try to find exactly this value
			foreach ( ushort val in range )
			{
				if ( val == currentValue )
					return nCount;
				
				nCount++;
			}

			//then try to find a lower value out of the array
			nCount = 0;
			foreach ( ushort val in range )
			{
				if ( ( currentValue - val ) > 0 )
					return nCount;

				nCount++;
			}

			return ( range.Length - 1 );
		}

		private bool RangeCheck
		{
			get { return ( ( range != null ) && ( range.Length > 0 ) ); }
		}

		private bool CheckValid( decimal value )
		{
			if ( RangeCheck )
			{
				// Values outside the ushort range are rejected before the cast.
				if ( ( 0 <= value ) && ( 65535 >= value ) )
				{
					ushort val = (ushort)value;
					foreach( ushort ch in range)
					{
						if ( ch == val )
							return true;
					}
				}

				return false;
			}

			return true;
		}

		public override void UpButton()
		{
			if ( RangeCheck )
			{
				if ( index < ( range.Length - 1 ) )
				{
					index++;
					Value = (decimal)range[index];
				}
			}
			else
				base.UpButton();
		}

		public override void DownButton()
		{
			if ( RangeCheck )
			{
				if (index > 0)
				{
					index--;
					Value = (decimal)range[index];
				}
			}
			else
				base.DownButton();
		}
	}
}
