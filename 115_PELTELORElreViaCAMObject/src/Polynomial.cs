/*
 * Represents a polynomial by its coefficients, lowest degree first, with the leading coefficient
 * non-zero except for a constant. Construction, Derivative and every operator produce new
 * instances through the array constructor, which trims high-order zeros, so Degree gives the true
 * degree. Instances are not changed after construction. Eval uses Horner's rule, and ToString
 * prints the terms from the highest degree down.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Globalization;

namespace PELTELOR.ElreVia.CAMObject
{
	public class Polynomial
	{
		#region Construction
		public Polynomial(double[] coeff)
		{
			// An empty array would give degree -1, so it is rejected.
			if (coeff.Length == 0)
			{
				throw new ArgumentException("Polynomial with negative degree");
			}

			// Higher index means higher degree

			// Strip off high order zero coefficients
			int nDeg = coeff.Length - 1;
			// For example, {1, 2, 0, 0} becomes degree 1, meaning 1 + 2x. An all-zero array keeps
			// one zero coefficient, the zero constant.
			while (nDeg > 0 && coeff[nDeg] == 0)
			{
				nDeg--;
			}
			// Copy coefficients into array of correct size
			m_coeff = new double[nDeg + 1];
			// The coefficients are copied, so later changes to the caller's array do not reach
			// this instance.
			for(int i = 0 ; i != nDeg + 1 ; i++)
			{
				m_coeff[i] = coeff[i];
			}

			// Make sure that the leading coefficient (except for the constant
			// function, in which case there is only one coefficient
			// which may be zero) is non-zero
			Trace.Assert(nDeg == 0 || m_coeff[nDeg] != 0);
		}

		public Polynomial(double c)
		{
			m_coeff = new double[] {c};
		}
		#endregion

		#region Access

		// Coefficient
		public double Co(uint i)
		{
			Trace.Assert(i < m_coeff.Length);
			return m_coeff[i];
		}

		public uint Degree()
		{
			return (uint)(m_coeff.Length - 1);
		}

		public double Eval(double x)
		{
			double y = 0;
			// Horner's rule: for 1 + 2x + 3x^2 at x = 2, y goes 3, then 3*2 + 2 = 8, then 8*2 + 1
			// = 17.
			for(int i = m_coeff.Length - 1 ; i >= 0 ; i--)
			{
				y = y * x + m_coeff[i];
			}
			return y;
		}

		public Polynomial Derivative()
		{
			// The derivative of any constant is the zero constant, which has degree 0.
			if (m_coeff.Length == 1)
			{
				return new Polynomial(new double[] {0});
			}

			double[] dcoeff = new double[m_coeff.Length - 1];
			for(int i = 0 ; i != dcoeff.Length ; i++)
			{
				// The coefficient of x^(i+1), times i+1, becomes the coefficient of x^i. For
				// example, {1, 2, 3} gives {2, 6}.
				dcoeff[i] = m_coeff[i + 1] * (i + 1);
			}
			return new Polynomial(dcoeff);
		}
		#endregion

		#region Arithmetics

		public static Polynomial operator * (Polynomial lhs, Polynomial rhs)
		{
			// Degrees add. If the product vanishes, for example times the zero constant, the
			// constructor trims it back to degree 0.
			uint nDeg = lhs.Degree() + rhs.Degree();
			double[] prod = new double[nDeg + 1];
			for(int i = 0 ; i != prod.Length ; i++)
			{
				prod[i] = 0;
			}
			uint i1;
			uint i2;
			for(i1 = 0 ; i1 <= lhs.Degree() ; i1++)
			{
				for(i2 = 0 ; i2 <= rhs.Degree() ; i2++)
				{
					// Every pair of terms adds its product into the power i1 + i2.
					prod[i1 + i2] += lhs.Co(i1) * rhs.Co(i2);
				}
			}
			return new Polynomial(prod);
		}		

		// Multipling by a real number
		public static Polynomial operator * (double r, Polynomial rhs)
		{
			double[] prod = new double[rhs.Degree() + 1];
			for(uint i = 0 ; i <= rhs.Degree() ; i++)
			{
				prod[i] = rhs.Co(i) * r;
			}
			return new Polynomial(prod);
		}

		// Multipling by a real number
		public static Polynomial operator * (Polynomial lhs, double r)
		{
			return r * lhs;
		}

		public static Polynomial operator / (Polynomial lhs, double r)
		{
			Trace.Assert(r != 0);
			return 1.0 / r * lhs;
		}

		// Adding two polynomials
		public static Polynomial operator + (Polynomial lhs, Polynomial rhs)
		{
			uint nMinDeg = Math.Min(lhs.Degree(), rhs.Degree());
			uint nMaxDeg = Math.Max(lhs.Degree(), rhs.Degree());
			double[] sum = new double[nMaxDeg + 1];
			uint i;
			// The shared powers are summed, and the remaining ones are copied from whichever
			// operand has the higher degree. Leading terms that cancel, as in (x^2 + 1) + (-x^2),
			// are trimmed by the constructor to give 1.
			for(i = 0 ; i <= nMinDeg ; i++)
			{
				sum[i] = lhs.Co(i) + rhs.Co(i);
			}
			for(i = nMinDeg + 1 ; i <= lhs.Degree() ; i++)
			{
				sum[i] = lhs.Co(i);
			}
			for(i = nMinDeg + 1 ; i <= rhs.Degree() ; i++)
			{
				sum[i] = rhs.Co(i);
			}
			return new Polynomial(sum);
		}

		public static Polynomial operator + (Polynomial lhs, double r)
		{
			// The array is cloned first, so lhs keeps its own coefficients.
			double[] coeff = lhs.m_coeff.Clone() as double[];
			coeff[0] += r;
			return new Polynomial(coeff);
		}

		public static Polynomial operator + (double r, Polynomial rhs)
		{
			return rhs + r;
		}

		public static Polynomial operator - (double r, Polynomial rhs)
		{
			// Computed as -1 times rhs, plus r.
			return -1.0 * rhs + r;
		}

		public static Polynomial operator - (Polynomial lhs, double r)
		{
            return lhs + -r;
		}

		public static Polynomial Id()
		{
			// The identity polynomial x, with coefficients {0, 1}.
			return new Polynomial(new double[] {0, 1});
		}
		#endregion

		#region Internal part
		/// <summary>
		/// The entry at index i holds the coefficient of x^i. It is written only by the
		/// constructors.
		/// </summary>
		double[] m_coeff;
		#endregion Internal part

		public override string ToString()
		{
			int len = m_coeff.Length;
			StringBuilder str = new StringBuilder(10 * len);
			for(int i = len - 1 ; i >= 0 ; i--)
			{
				double coeff = m_coeff[i];
				// Zero terms are skipped, so the zero polynomial prints as an empty string.
				if (coeff == 0)
					continue;
				if (i != len - 1)
				{
					// After the first term, the sign is written as " + " or " - ". A coefficient
					// of magnitude 1 is dropped except on the constant. For example, {1, -1, 2}
					// prints "2 x^2 - x + 1 ".
					bool writeCo = Math.Abs(coeff) != 1 || i == 0;
					if(coeff > 0)
						str.Append(" + ");
					else
						str.Append(" - ");
					coeff = Math.Abs(coeff);
					if (writeCo)
					{
						str.Append(coeff.ToString(NumberFormatInfo.InvariantInfo));
						str.Append(" ");
					}
				}
				else
				{
					// For the leading term, -1 prints as a bare minus sign and 1 prints nothing.
					if (coeff == -1)
						str.Append("-");
					else if (coeff != 1)
					{
						str.Append(coeff);
						str.Append(" ");
					}
				}
				if (i != 0)
				{
					str.Append("x");
					if(i != 1)
					{
						str.Append("^");
						str.Append(i.ToString());
					}
				}
			}
			return str.ToString();
		}

	}
}
