// Approximation standing in for the full World Magnetic Model: the WMM2020 main-field
// coefficients and their yearly change (NOAA/BGS, epoch 2020.0), truncated to degree 6, on a
// spherical Earth at sea level. Declination is within about 1 degree of the full model at
// most populated places (worse near the magnetic poles and the further from 2020 the year is).
using System;

namespace Torrimex.Navsuite.Common.UnitConversion
{
    /// <summary>Calculated magnetic variation (declination).</summary>
    public static class MagneticVarianceCalculation
    {
        private const double Epoch = 2020.0;
        private const int MaxDegree = 6;

        /// <summary>n, m, g, h (nT), yearly change of g, h (nT/year).</summary>
        private static readonly double[,] _Coefficients =
        {
            { 1, 0, -29404.5, 0.0, 6.7, 0.0 }, { 1, 1, -1450.7, 4652.9, 7.7, -25.1 },
            { 2, 0, -2500.0, 0.0, -11.5, 0.0 }, { 2, 1, 2982.0, -2991.6, -7.1, -30.2 }, { 2, 2, 1676.8, -734.8, -2.2, -23.9 },
            { 3, 0, 1363.9, 0.0, 2.8, 0.0 }, { 3, 1, -2381.0, -82.2, -6.2, 5.7 }, { 3, 2, 1236.2, 241.8, 3.4, -1.0 },
            { 3, 3, 525.7, -542.9, -12.2, 1.1 },
            { 4, 0, 903.1, 0.0, -1.1, 0.0 }, { 4, 1, 809.4, 282.0, -1.6, -0.2 }, { 4, 2, 86.2, -158.4, -6.0, 6.9 },
            { 4, 3, -309.4, 199.8, 5.4, 3.7 }, { 4, 4, 47.9, -350.1, -5.5, -5.6 },
            { 5, 0, -234.4, 0.0, -0.3, 0.0 }, { 5, 1, 363.1, 47.7, 0.6, 0.1 }, { 5, 2, 187.8, 208.4, -0.7, 2.5 },
            { 5, 3, -140.7, -121.3, 0.1, -0.9 }, { 5, 4, -151.2, 32.2, 1.2, 3.0 }, { 5, 5, 13.7, 99.1, 1.0, 0.5 },
            { 6, 0, 65.9, 0.0, -0.6, 0.0 }, { 6, 1, 65.6, -19.1, -0.4, 0.1 }, { 6, 2, 73.0, 25.0, 0.5, -1.8 },
            { 6, 3, -121.5, 52.7, 1.4, -1.4 }, { 6, 4, -36.2, -64.4, -1.4, 0.9 }, { 6, 5, 13.5, 9.0, 0.0, 0.1 },
            { 6, 6, -64.7, 68.1, 0.8, 1.0 }
        };

        /// <summary>Declination in degrees, east positive, at a position for a decimal year (e.g. 2020.5).</summary>
        public static double Calculate(double latDeg, double lonDeg, double decimalYear)
        {
            // Colatitude, kept off the poles where east is undefined.
            double theta = (90.0 - Math.Max(-89.999, Math.Min(89.999, latDeg))) * Math.PI / 180.0;
            double lon = lonDeg * Math.PI / 180.0;
            double c = Math.Cos(theta), s = Math.Sin(theta);
            double t = decimalYear - Epoch;

            // Schmidt semi-normalised associated Legendre functions and their theta derivatives.
            double[,] p = new double[MaxDegree + 1, MaxDegree + 1];
            double[,] dp = new double[MaxDegree + 1, MaxDegree + 1];
            p[0, 0] = 1.0;
            for (int n = 1; n <= MaxDegree; ++n)
            {
                for (int m = 0; m <= n; ++m)
                {
                    if (n == m)
                    {
                        double k = n == 1 ? 1.0 : Math.Sqrt(1.0 - 1.0 / (2.0 * n));
                        p[n, m] = k * s * p[n - 1, m - 1];
                        dp[n, m] = k * (c * p[n - 1, m - 1] + s * dp[n - 1, m - 1]);
                    }
                    else
                    {
                        double a = (2.0 * n - 1) / Math.Sqrt(n * n - m * m);
                        double b = n - 1 > m ? Math.Sqrt(((n - 1.0) * (n - 1) - m * m) / (n * n - m * m)) : 0.0;
                        double p2 = n - 2 >= m ? p[n - 2, m] : 0.0, dp2 = n - 2 >= m ? dp[n - 2, m] : 0.0;
                        p[n, m] = a * c * p[n - 1, m] - b * p2;
                        dp[n, m] = a * (c * dp[n - 1, m] - s * p[n - 1, m]) - b * dp2;
                    }
                }
            }

            // North (X) and east (Y) components at the surface.
            double x = 0.0, y = 0.0;
            for (int i = 0; i < _Coefficients.GetLength(0); ++i)
            {
                int n = (int)_Coefficients[i, 0], m = (int)_Coefficients[i, 1];
                double g = _Coefficients[i, 2] + t * _Coefficients[i, 4];
                double h = _Coefficients[i, 3] + t * _Coefficients[i, 5];
                double cm = Math.Cos(m * lon), sm = Math.Sin(m * lon);
                x += (g * cm + h * sm) * dp[n, m];
                y += m * (g * sm - h * cm) * p[n, m] / s;
            }
            return Math.Atan2(y, x) * 180.0 / Math.PI;
        }
    }
}
