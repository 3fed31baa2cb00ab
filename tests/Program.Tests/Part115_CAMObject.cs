using System;
using System.Linq;
using PELTELOR.ElreVia.CAMObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 115 CAMObject: the segments' extreme values and the polynomial arithmetic they rest on.
    /// </summary>
    public class Part115_CAMObject
    {
        /// <summary>The least and greatest of f sampled densely over [x0, x1].</summary>
        static double[] Sampled(Func<double, double> f, double x0, double x1)
        {
            double[] values = Enumerable.Range(0, 20001).Select(i => f(x0 + (x1 - x0) * i / 20000)).ToArray();
            return new[] { values.Min(), values.Max() };
        }

        [Fact]
        public void Poly5VelocityAndAccelerationExtremesMatchThePolynomials()
        {
            CAMSegPoly5 segment = new CAMSegPoly5(new CAMPoint(10, 0, 2, -1, 0), new CAMPoint(30, 50, -1, 0.5, 0));

            double[] v = Sampled(segment.GetV, 10, 30), a = Sampled(segment.GetA, 10, 30);
            Assert.Equal(v[0], segment.MinV, 4);
            Assert.Equal(v[1], segment.MaxV, 4);
            Assert.Equal(a[0], segment.MinA, 4);
            Assert.Equal(a[1], segment.MaxA, 4);
            // The velocity has its maximum inside the segment, not at an end point.
            Assert.True(segment.MaxV > 2 + 1e-3);
        }

        [Fact]
        public void Poly3OverTwoUnitsOfXAcceptsPointsOfItsJerkAndReportsIt()
        {
            // y = 0.75 x^2 - 0.25 x^3 on [0, 2]: from 0 to 1, no velocity at either end, jerk -1.5.
            CAMPoint p0 = new CAMPoint(0, 0, 0, 1.5, -1.5), p1 = new CAMPoint(2, 1, 0, -1.5, -1.5);
            CAMSegPoly3 segment = new CAMSegPoly3();

            Assert.True(segment.SetPoints(p0, p1));

            Assert.Equal(-1.5, segment.GetJ(1), 12);
            Assert.Equal(-1.5, segment.MinJ, 12);
            Assert.Equal(-1.5, segment.MaxJ, 12);
        }

        [Fact]
        public void ANumberMinusAPolynomialIsTheNumberLessEachValue()
        {
            Polynomial p = new Polynomial(new double[] { 1, -2, 3 });

            Polynomial d = 5.0 - p;

            foreach (double t in new[] { -1.0, 0, 0.5, 2 })
                Assert.Equal(5 - p.Eval(t), d.Eval(t), 12);
        }
    }
}
