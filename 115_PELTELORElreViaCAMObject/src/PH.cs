using System;
using System.Collections;						// For list types.
using System.Diagnostics;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.CAMObject
{
	internal static class PH
	{
		/// <summary>
		/// Default tolerances: 1e-20 on the function value and 1e-15 relative on the parameter.
		/// </summary>
		public static List<double> CalcRoots(Polynomial p, double t1, double t2)
		{
			return CalcRoots(p, t1, t2, 1e-20, 1e-15);
		}

		/// <summary>
		/// Extremes of p on [t1, t2] are taken from the derivative's roots in the interval plus
		/// both ends. The derivative is handed back so the caller need not compute it again.
		/// </summary>
		public static void ExtremeValues(Polynomial p, double t1, double t2, out double dMinVal, out double dMaxVal, out Polynomial pDeriv)
		{
			pDeriv 		= p.Derivative();
			List<double>	lstParams	= CalcRoots(pDeriv, t1, t2);
			lstParams.Add(t1);
			lstParams.Add(t2);
			dMinVal = double.PositiveInfinity;
			dMaxVal = double.NegativeInfinity;
			foreach (double t in lstParams)
			{
				double	y = p.Eval(t);
				dMinVal = Math.Min(dMinVal, y);
				dMaxVal = Math.Max(dMaxVal, y);
			}
		}

		/// <summary>
		/// Builds the derivatives down to the quadratic and solves that one directly. Each higher
		/// derivative is monotone between consecutive roots of the next one, so every subinterval
		/// holds at most one root. That root is found by regula falsi.
		/// </summary>
		public static List<double> CalcRoots(Polynomial p, double t1, double t2, double epsFun, double epsX)
		{
			Trace.Assert(epsFun > 0);
			Trace.Assert(epsX > 0);
			// Calculate roots using the algorithm introduced by Goldberg, Let,
			// and Lawler
			uint n = p.Degree();

			// Special case for degree 0
			List<double>	result = new List<double>();
			if (n == 0)
			{
				// A near-zero constant vanishes everywhere, so t1 stands for the whole interval.
				if (Math.Abs(p.Co(0)) < epsFun)
					result.Add(t1);
			}
			// Special case for degree 1
			else if (n == 1)
			{
				double v = -p.Co(0) / p.Co(1);
				if (v >= t1 && v <= t2)
					result.Add(v);
			}
			else
			{
				// Assume t1 != t2

				// Calculate polynomials with derivatives

				Trace.Assert(n >= 2);
				// ap[k] is the k-th derivative. With n-1 entries the last one has degree 2; for
				// n=4, ap[2] is quadratic.
				Polynomial[] ap = new Polynomial[n - 1];
				ap[0] = p;
				for(int i = 1 ; i != ap.Length ; i++)
				{
					ap[i] = ap[i - 1].Derivative();
				}
					
				Debug.Assert(ap[ap.Length - 1].Degree() == 2);

				result = CalcRootsDegree2(ap[ap.Length - 1], t1, t2, epsX);

				for(int i = 3 ; i <= n ; i++)
				{
					List<double>	newResult	= new List<double>();
						
					// Make sure result is a list of distinct values (for
					// details see paper)
					double a1 = t1;
					// In this pass ap[n-i] has degree i, and result holds the roots of its
					// derivative, sorted.
					double v1 = ap[n - i].Eval(a1);
					// Derivative roots at the interval ends are dropped, so each subinterval
					// satisfies a1 < b1.
					if (result.Count != 0 && CloseRel(result[0], t1, epsX))
						result.RemoveAt(0);
					if (result.Count != 0 && CloseRel(result[result.Count - 1], t2, epsX))
						result.RemoveAt(result.Count - 1);
					for(int j = 0 ; j <= result.Count ; j++)
					{
						double b1 = j < result.Count ? result[j] : t2;
						Trace.Assert(a1 < b1);
						double v2 = ap[n - i].Eval(b1);

						// Test strategy from Goldberg, et alt:
						if (Math.Abs(v1) < epsFun)
						{
							newResult.Add(a1);
						}
						else if (Math.Abs(v2) < epsFun)
						{
							// A root at b1 is kept only on the last subinterval. Otherwise it is
							// the next subinterval's a1 and would be added twice.
							if(j == result.Count)
								newResult.Add(b1);
						}
						else if (v1 * v2 < 0)
						{
							// Local search
							try
							{
								// If the iteration limit is hit, this root is left out.
								newResult.Add(RegulaFalsi(ap[n - i], a1, b1, epsFun, epsX, 50));
							}
							catch
							{
							}
						}

						a1 = b1;
						v1 = v2;
					}
					result = newResult;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the real roots of the quadratic inside [t1, t2] in ascending order. A double
		/// root is listed once.
		/// </summary>
		private static List<double> CalcRootsDegree2(Polynomial p, double t1, double t2, double epsX)
		{
			Trace.Assert(p.Degree() == 2);
			// Def r and s by:
			//   t^2 + r * t + s = p / a
			double a = p.Co(2);
			double r = p.Co(1) / a;
			double s = p.Co(0) / a;

			int NR = 0;
			double z1 = 0;
			double z2 = 0;

			if (r == 0)
			{
				// With r = 0 the roots are +-sqrt(-s), and they are real only for s <= 0.
				if (s <= 0)
				{
					double t = Math.Sqrt(-s);
					z1 = -t;
					z2 = t;
					NR = 2;
				}
			}
			else
			{
				// Solve t with PQ-formula
				if (r*r >= 4*s)
				{
						// Computes the root of larger magnitude first and gets the other from
						// z1*z2 = s, avoiding cancellation. Example: r=-3, s=2 gives z1=2 and
						// z2=1, then swapped to 1 and 2.
						z1 = -r/2.0 * (1 + Math.Sqrt(1 - 4*s/(r*r)));
						z2 = s/z1;
						if (z1 > z2)
						{
							double tmp = z2;
							z2 = z1;
							z1 = tmp;
						}
						NR = 2;
				}
			}

		
			// No need to check against epsFun test since we can assume a good 
			// density of mesh points
				
			List<double>	result	= new List<double>();
			if (NR != 0)
			{
				Trace.Assert(NR == 2);
					if (t1 <= z1 && z1 <= t2)
						result.Add(z1);
					if (t1 <= z2 && z2 <= t2 && !CloseRel(z1, z2, epsX))
						result.Add(z2);
			}
			return result;
		}

		/// <summary>
		/// Needs a sign change between a and b. It takes at most uiMaxIterations+1 steps and throws
		/// if it neither meets epsFun nor closes the bracket.
		/// </summary>
		private static double RegulaFalsi(Polynomial p, double a, double b, double epsFun, double epsX, uint uiMaxIterations)
		{
			// Calculate value of polynomial at boundaries
			double v1 = p.Eval(a);
			double v2 = p.Eval(b);
			Debug.Assert(v1*v2 < 0);
			// Other case catched by Goldberg, Let, Lawler

			double	r	= a;
			double	f	= epsFun + 1;
			for(uint it = 0 ; ; it++)
			{
				if (it > uiMaxIterations)
				{
					break;
				}
                // Not quite border in mathematics, but for the discrete calculations
				// (due to floating points), break whenever the border is reached.

				if (Math.Abs(f) <= epsFun || CloseRel(a, b, epsX))
				{
					break;
				}

				r	= a - v1 * ((b - a) / (v2 - v1));
				f	= p.Eval(r);
				// A sign change between r and b moves the bracket to [b, r]. Otherwise v1 is
				// scaled down, so the same end does not stay fixed for many steps.
				if (f * v2 < 0)
				{
					a  = b;
					v1 = v2;
					b  = r;
					v2 = f;
				}
				else
				{
					// Scale the retained end point value to avoid the bracket
					// moving toward only one end point for many iterations
					double	m = v2 / (v2 + f);
					v1 *= m;
					b  = r;
					v2 = f;
				}
			}

			// Check if while loop was left since one was within finite border of epsilon
			if (Math.Abs(f) <= epsFun || CloseRel(a, b, epsX))
			{
				return r;
			}

			// In this case the maximum iteration count has been reached
			throw new Exception("Maximum number of iterations exceeded");
		}

		/// <summary>
		/// Relative closeness. Two zeros count as close. Zero and a nonzero value are never close
		/// for eps &lt; 1.
		/// </summary>
		private static bool CloseRel(double a, double b, double eps)
		{
			Debug.Assert(eps >= 0);
			return Math.Abs(a - b) <= eps * Math.Max(Math.Abs(a), Math.Abs(b));
		}
	}
}
