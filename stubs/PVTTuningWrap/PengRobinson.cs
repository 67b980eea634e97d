// Stands in for the native tuning library PVTTuningWrap.dll, which can't be had: the
// Peng-Robinson equation of state, stability test, flash, saturation pressure and
// Lohrenz-Bray-Clark viscosity shared by WF4ComponentMappingClass and PVTManagedCode.
using System;
using System.Linq;
using MathNet.Numerics.RootFinding;

namespace ManagedCodeLayer
{
    /// <summary>
    /// A fluid of a few components under the Peng-Robinson EOS (1976, with the 1978 m(omega) for
    /// omega above 0.49), no binary interaction coefficients and Peneloux volume shifts.
    /// Field units: psia, degrees R, ft3/lbmol.
    /// </summary>
    internal class PengRobinson
    {
        public const double R = 10.7316;
        public const double StockTankP = 14.696;
        public const double StockTankT = 519.67;

        public double[] Feed, Mw, Tc, Pc, Vc, Omega, Shift;

        private double[] b;

        public PengRobinson(double[] feed, double[] mw, double[] tc, double[] pc, double[] vc, double[] omega, double[] shift)
        {
            Feed = feed;
            Mw = mw;
            Tc = tc;
            Pc = pc;
            Vc = vc;
            Omega = omega;
            Shift = shift;
            b = new double[tc.Length];
            for (int i = 0; i < b.Length; i++)
            {
                b[i] = 0.07780 * R * tc[i] / pc[i];
            }
        }

        /// <summary>
        /// Logarithms of the fugacity coefficients of composition x at p and t, on the Z root of
        /// lowest Gibbs energy, which is handed back unshifted through zEos.
        /// </summary>
        public double[] LnPhi(double[] x, double p, double t, out double zEos)
        {
            int n = x.Length;
            double[] a = new double[n];
            for (int i = 0; i < n; i++)
            {
                double w = Omega[i];
                double m = w <= 0.49 ? 0.37464 + 1.54226 * w - 0.26992 * w * w
                    : 0.379642 + 1.48503 * w - 0.164423 * w * w + 0.016666 * w * w * w;
                double alpha = 1 + m * (1 - Math.Sqrt(t / Tc[i]));
                a[i] = 0.45724 * R * R * Tc[i] * Tc[i] / Pc[i] * alpha * alpha;
            }
            double am = 0, bm = 0;
            double[] sa = new double[n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    sa[i] += x[j] * Math.Sqrt(a[i] * a[j]);
                }
                am += x[i] * sa[i];
                bm += x[i] * b[i];
            }
            double A = am * p / (R * t * R * t);
            double B = bm * p / (R * t);
            var roots = Cubic.RealRoots(-(A * B - B * B - B * B * B), A - 3 * B * B - 2 * B, -(1 - B));
            double[] lnPhi = null;
            double gibbs = double.MaxValue;
            zEos = 0;
            foreach (double z in new[] { roots.Item1, roots.Item2, roots.Item3 })
            {
                if (double.IsNaN(z) || z <= B)
                {
                    continue;
                }
                double log = Math.Log((z + (1 + Math.Sqrt(2)) * B) / (z + (1 - Math.Sqrt(2)) * B));
                double[] l = new double[n];
                double g = 0;
                for (int i = 0; i < n; i++)
                {
                    l[i] = b[i] / bm * (z - 1) - Math.Log(z - B)
                        - A / (2 * Math.Sqrt(2) * B) * (2 * sa[i] / am - b[i] / bm) * log;
                    g += x[i] * l[i];
                }
                if (g < gibbs)
                {
                    gibbs = g;
                    lnPhi = l;
                    zEos = z;
                }
            }
            return lnPhi;
        }

        /// <summary>
        /// Shifted molar volume (ft3/lbmol) of composition x at p and t.
        /// </summary>
        public double Volume(double[] x, double p, double t)
        {
            double z;
            LnPhi(x, p, t, out z);
            double v = z * R * t / p;
            for (int i = 0; i < x.Length; i++)
            {
                v -= x[i] * Shift[i] * b[i];
            }
            return v;
        }

        public double MolecularWeight(double[] x)
        {
            return x.Select((xi, i) => xi * Mw[i]).Sum();
        }

        /// <summary>
        /// Michelsen's tangent-plane test of composition z at p and t. True when z splits; trial is
        /// then the composition of the phase that forms.
        /// </summary>
        public bool Unstable(double[] z, double p, double t, out double[] trial)
        {
            int n = z.Length;
            double zz;
            double[] d = LnPhi(z, p, t, out zz);
            double best = 1 + 1e-8;
            trial = null;
            for (int i = 0; i < n; i++)
            {
                d[i] += Math.Log(z[i]);
            }
            foreach (int side in new[] { 1, -1 })
            {
                double[] lnY = new double[n];
                for (int i = 0; i < n; i++)
                {
                    lnY[i] = Math.Log(z[i]) + side * Wilson(i, p, t);
                }
                double sum = 0, distance = 0;
                double[] y = new double[n];
                for (int iter = 0; iter < 300; iter++)
                {
                    sum = lnY.Sum(Math.Exp);
                    for (int i = 0; i < n; i++)
                    {
                        y[i] = Math.Exp(lnY[i]) / sum;
                    }
                    double[] l = LnPhi(y, p, t, out zz);
                    double change = 0;
                    distance = 0;
                    for (int i = 0; i < n; i++)
                    {
                        double next = d[i] - l[i];
                        change += (next - lnY[i]) * (next - lnY[i]);
                        distance += Math.Pow(Math.Log(y[i] / z[i]), 2);
                        lnY[i] = next;
                    }
                    if (change < 1e-12 || distance < 1e-6)
                    {
                        break;
                    }
                }
                if (distance >= 1e-6 && sum > best)
                {
                    best = sum;
                    trial = (double[])y.Clone();
                }
            }
            return trial != null;
        }

        /// <summary>
        /// Flashes z at p and t by successive substitution of fugacity-based K values, started from
        /// the stability test. Returns the vapour mole fraction, or -1 when z stays one phase.
        /// </summary>
        public double Flash(double[] z, double p, double t, out double[] x, out double[] y)
        {
            int n = z.Length;
            double[] w;
            x = new double[n];
            y = new double[n];
            if (!Unstable(z, p, t, out w))
            {
                return -1;
            }
            bool liquidTrial = MolecularWeight(w) > MolecularWeight(z);
            double[] k = z.Select((zi, i) => liquidTrial ? zi / w[i] : w[i] / zi).ToArray();
            double beta = 0.5;
            for (int iter = 0; iter < 1000; iter++)
            {
                beta = RachfordRice(z, k);
                for (int i = 0; i < n; i++)
                {
                    x[i] = z[i] / (1 + beta * (k[i] - 1));
                    y[i] = k[i] * x[i];
                }
                double sx = x.Sum(), sy = y.Sum();
                for (int i = 0; i < n; i++)
                {
                    x[i] /= sx;
                    y[i] /= sy;
                }
                double zx, zy;
                double[] lx = LnPhi(x, p, t, out zx);
                double[] ly = LnPhi(y, p, t, out zy);
                double change = 0;
                for (int i = 0; i < n; i++)
                {
                    double next = Math.Exp(lx[i] - ly[i]);
                    change += Math.Pow(Math.Log(next / k[i]), 2);
                    k[i] = next;
                }
                if (change < 1e-14)
                {
                    break;
                }
            }
            return beta > 0 && beta < 1 ? beta : -1;
        }

        /// <summary>
        /// The highest pressure at t below which the feed splits, found by stepping down from
        /// 20000 psia and bisecting; 0 when there is none. dew tells whether the phase that forms
        /// there is the heavier one.
        /// </summary>
        public double Saturation(double t, out bool dew)
        {
            double[] w;
            double stable = 20000, p = stable;
            dew = false;
            while (!Unstable(Feed, p, t, out w))
            {
                stable = p;
                p *= 0.9;
                if (p < StockTankP)
                {
                    return 0;
                }
            }
            if (p == stable)
            {
                return 0;
            }
            for (int iter = 0; iter < 30; iter++)
            {
                double mid = 0.5 * (p + stable);
                double[] trial;
                if (Unstable(Feed, mid, t, out trial))
                {
                    p = mid;
                    w = trial;
                }
                else
                {
                    stable = mid;
                }
            }
            dew = MolecularWeight(w) > MolecularWeight(Feed);
            return p;
        }

        /// <summary>
        /// Lohrenz-Bray-Clark viscosity (cp) of composition x at t with shifted molar volume v, from
        /// Stiel-Thodos dilute-gas viscosities mixed by Herning-Zipperer.
        /// </summary>
        public double Viscosity(double[] x, double t, double v)
        {
            double top = 0, bottom = 0, tpc = 0, ppc = 0, mw = 0, vpc = 0;
            for (int i = 0; i < x.Length; i++)
            {
                double tr = t / Tc[i];
                double xi = Math.Pow(Tc[i] / 1.8, 1.0 / 6) / (Math.Sqrt(Mw[i]) * Math.Pow(Pc[i] / 14.696, 2.0 / 3));
                double dilute = tr <= 1.5 ? 34e-5 * Math.Pow(tr, 0.94) / xi : 17.78e-5 * Math.Pow(4.58 * tr - 1.67, 0.625) / xi;
                top += x[i] * dilute * Math.Sqrt(Mw[i]);
                bottom += x[i] * Math.Sqrt(Mw[i]);
                tpc += x[i] * Tc[i] / 1.8;
                ppc += x[i] * Pc[i] / 14.696;
                mw += x[i] * Mw[i];
                vpc += x[i] * Vc[i];
            }
            double xiMix = Math.Pow(tpc, 1.0 / 6) / (Math.Sqrt(mw) * Math.Pow(ppc, 2.0 / 3));
            double rr = vpc / v;
            double poly = 0.1023 + rr * (0.023364 + rr * (0.058533 + rr * (-0.040758 + rr * 0.0093324)));
            return top / bottom + (Math.Pow(poly, 4) - 1e-4) / xiMix;
        }

        /// <summary>
        /// ln K of component i by Wilson's correlation.
        /// </summary>
        private double Wilson(int i, double p, double t)
        {
            return Math.Log(Pc[i] / p) + 5.373 * (1 + Omega[i]) * (1 - Tc[i] / t);
        }

        /// <summary>
        /// Vapour fraction from the Rachford-Rice equation, solved between its poles.
        /// </summary>
        private static double RachfordRice(double[] z, double[] k)
        {
            double lower = 1 / (1 - k.Max()), upper = 1 / (1 - k.Min());
            double margin = 1e-12 * (upper - lower);
            return Brent.FindRoot(beta => z.Select((zi, i) => zi * (k[i] - 1) / (1 + beta * (k[i] - 1))).Sum(),
                lower + margin, upper - margin, 1e-14, 200);
        }
    }
}
