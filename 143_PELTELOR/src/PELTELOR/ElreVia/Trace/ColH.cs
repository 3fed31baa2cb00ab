/*
 * Changes the brightness of a colour while keeping its hue. The colour is converted from sRGB to
 * linear light, then to YUV, where Y alone is scaled. The result is converted back along the same
 * path and clamped to displayable 0..255 channels. The two structs carry the intermediate values
 * between these steps.
 */
using System;
using System.Diagnostics;
using System.Drawing;

namespace PELTELOR.ElreVia.Trace
{
    static class ColH
    {
        /// <summary>
        /// A factor of 1 gives back roughly the same colour. A factor of 2 doubles linear Y, so a Y
        /// of 0.6 becomes 1.2 and is capped to 1. U and V are passed through unchanged.
        /// </summary>
        public static Color ChangeLuminance(Color col, double dFactor)
        {
            // Zero is allowed and drives Y to 0. Only negative factors are rejected.
            if ( dFactor < 0 )
                throw new ArgumentException("Negative factor");

            ColYUV colYUV = FromRGBToYUV(FromSRGBToLin(col));
            // Only an upper cap is needed here, because the factor is at least 0 and Y is
            // non-negative for inputs in 0..1.
            double dNewLum = Math.Min(1, colYUV.y * dFactor);

            return FromLinToSRGB(FromYUVToRGB(new ColYUV(dNewLum, colYUV.u, colYUV.v)));
        }

        /// <summary>
        /// Y uses the BT.601 luma weights. U and V are the blue and red differences from Y, scaled
        /// by 0.493 and 0.877.
        /// </summary>
        public static ColYUV FromRGBToYUV(ColRGBLin col)
        {
            double y = 0.299 * col.r + 0.587 * col.g + 0.114 * col.b;
            return new ColYUV(y, (col.b - y) * 0.493, (col.r - y) * 0.877); 
        }

        public static ColRGBLin FromYUVToRGB(ColYUV col)
        {
            double b = col.y + col.u / 0.493;
            double r = col.y + col.v / 0.877;
            // Green is solved from the Y equation: g = (Y - 0.299r - 0.114b) / 0.587. That gives
            // 1/0.587 ≈ 1.7, 0.299/0.587 ≈ 0.509 and 0.114/0.587 ≈ 0.194.
            double g = (1.7 * col.y - 0.509 * r - 0.194 * b);

            return new ColRGBLin(r, g, b);
        }

        private static ColRGBLin FromSRGBToLin(Color col)
        {
            return new ColRGBLin(
                FromSRGBToLinComp(col.R / 255.0),
                FromSRGBToLinComp(col.G / 255.0),
                FromSRGBToLinComp(col.B / 255.0));
        }
        /// <summary>
        /// Scaling Y with U and V kept can push a channel outside 0..1, so each channel is clamped
        /// before it is scaled to 0..255. Color.FromArgb with three arguments yields a fully opaque
        /// colour.
        /// </summary>
        private static Color FromLinToSRGB(ColRGBLin col)
        {
            return Color.FromArgb(
                (int)Math.Round(255.0*Clamp(FromLinearToSRGB(col.r))),
                (int)Math.Round(255.0*Clamp(FromLinearToSRGB(col.g))),
                (int)Math.Round(255.0*Clamp(FromLinearToSRGB(col.b))));
        }
        private static double Clamp(double d)
        {
            return Math.Max(0, Math.Min(1, d));
        }
        #region sRGB transforms

        private const double dThresholdLinear = 0.0031308;
        /// <summary>
        /// The two thresholds match across the curve: 0.04045 / 12.92 ≈ 0.0031308, so the linear
        /// and power segments meet at the same point in both directions.
        /// </summary>
        private const double dThresholdSRGB = 0.04045;

        private const double dA = 0.055;
        private const double dF = 12.92;
        private const double dExp = 2.4;
        private static double FromSRGBToLinComp(double dCSRGB)
        {
            if ( dCSRGB <= dThresholdSRGB )
                return dCSRGB/dF;
            return Math.Pow((dCSRGB+dA)/(1+dA), dExp);
        }
        private static double FromLinearToSRGB(double dCLinear)
        {

            if ( dCLinear <= dThresholdLinear )
                return dF*dCLinear;
            return (1+dA)*Math.Pow(dCLinear, 1.0/dExp)-dA;
        }
        #endregion
    }

    [DebuggerDisplay("({r}, {g}, {b}")]
    struct ColRGBLin
    {
        public double r;
        public double g;
        public double b;

        public ColRGBLin(double r_, double g_, double b_)
        {
            r = r_;
            g = g_;
            b = b_;
        }
    }
    [DebuggerDisplay("({y}, {u}, {v}")]
    struct ColYUV
    {
        public double y;
        public double u;
        public double v;

        public ColYUV(double y_, double u_, double v_)
        {
            y = y_;
            u = u_;
            v = v_;
        }
    }
}
