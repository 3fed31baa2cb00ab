/*
 * Converts between the integer graph-type codes and the plot library's pairs of line type and
 * point type, in both directions. Also runs an action once on a later tick of the Windows Forms
 * message loop.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.FPlot;
using static PELTELOR.ElreVia.FPlot.PlotConfig;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Summary description for TH.
	/// </summary>
	static class TH
	{
		#region GraphType

		/// <summary>
		/// Codes 1, 8 and 10 are connected, 0, 2 and 5 draw no line, and 4, 9 and 11 are inverse.
		/// Any other code, such as 3 or 7, falls through to connected.
		/// </summary>
		public static ELineType CvtToLineType ( int nGraphType )
		{
			switch ( nGraphType )
			{
				case 1:
				case 8:
				case 10:
					return ELineType.linConnected;
				case 2:
				case 5:
					return ELineType.linNone;
				case 4:
				case 9:
				case 11:
					return ELineType.linInverse;
				case 0:
					return ELineType.linNone;
			}
			return ELineType.linConnected;
		}
		/// <summary>
		/// Codes 8 and 9 reach the default and draw no points, like 0 and every unlisted code.
		/// </summary>
		public static EPointType CvtToPointType ( int nGraphType )
		{
			switch ( nGraphType )
			{
				case 1:
				case 4:
				case 5:
					return EPointType.ptCross;
				case 2:
				case 10:
				case 11:
					return EPointType.ptCross3D;
				default:
				case 0:
					return EPointType.ptNone;
			}
		}
		/// <summary>
		/// Each of the nine combinations maps to a code that the two functions above turn back into
		/// the same pair. For example, linInverse with ptCross gives 4, and code 4 maps back to
		/// linInverse and ptCross.
		/// </summary>
		public static int CvtToGraphType ( ELineType lt, EPointType pt )
		{
			switch ( lt )
			{
				case ELineType.linNone:
					switch ( pt )
					{
						case EPointType.ptNone:
							return 0;
						case EPointType.ptCross:
							return 5;
						case EPointType.ptCross3D:
							return 2;
					}
					break;
				case ELineType.linConnected:
					switch ( pt )
					{
						case EPointType.ptNone:
							return 8;
						case EPointType.ptCross:
							return 1;
						case EPointType.ptCross3D:
							return 10;
					}
					break;
				case ELineType.linInverse:
					switch ( pt )
					{
						case EPointType.ptNone:
							return 9;
						case EPointType.ptCross:
							return 4;
						case EPointType.ptCross3D:
							return 11;
					}
					break;
			}
			// Reached only for enum values outside the three handled line or point types. In a
			// release build the result is 0.
			Debug.Fail("Internal error");
			return 0;
		}

		#endregion

		/// <summary>
		/// The Forms timer fires on the thread's message loop, so the action runs after the current
		/// message has been handled. Stopping the timer inside the first tick makes the action run
		/// once.
		/// </summary>
		public static void ExecuteDelayed ( Action a )
		{
			Timer t = new Timer();
			t.Interval = 1;
			t.Tick += delegate ( object o, EventArgs args )
			{
				t.Stop();
				a();
			};
			t.Start();
		}
	}
}
