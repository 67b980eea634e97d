// Stands in for the native tuning library PVTTuningWrap.dll, which can't be had: the mapping of
// gas gravity, oil gravity and CGR onto four Peng-Robinson pseudo-components.
using System;
using ManagedCodeLayer;

namespace WF4ComponentMapClass
{
    /// <summary>
    /// Properties of the four pseudo-components, one entry each: 1 methane, 2 a C2-C6 lump, 3 and
    /// 4 a lighter and a heavier C7+ fraction. Tc in degrees R, Pc in psia, Vc in ft3/lbmol.
    /// </summary>
    public class WF_4C_MAP
    {
        public double[] MoleFractions;
        public double[] MolecularWeights;
        public double[] CriticalTemperatures;
        public double[] CriticalPressures;
        public double[] CriticalVolumes;
        public double[] AcentricFactors;
        public double[] PRVolumeShifts;
    }

    public class WF4ComponentMappingClass
    {
        /// <summary>
        /// Fills map by recombining a separator gas of gravity gg (air = 1) with a condensate of
        /// og degrees API at cgr STB/MMscf, and writes back through preG, preO and preCGR the gas
        /// gravity, API gravity and CGR that the mapped fluid gives when flashed to 14.696 psia
        /// and 60 F.
        /// </summary>
        public unsafe void Wf4compMap(double gg, double og, double cgr, double* preG, double* preO, double* preCGR, WF_4C_MAP map)
        {
            // Components 1 and 2: pure-component constants of methane and of propane, which stands
            // for the C2-C6 lump; Peneloux shifts for Peng-Robinson from Jhaveri and Youngren.
            double[] mw = { 16.043, 44.097, 0, 0 };
            double[] tc = { 343.0, 665.7, 0, 0 };
            double[] pc = { 667.8, 616.3, 0, 0 };
            double[] omega = { 0.0115, 0.1522, 0, 0 };
            double[] shift = { -0.1540, -0.0850, 0, 0 };

            // The condensate: specific gravity from API, molecular weight by Cragoe, split into two
            // fractions of equal moles at 0.75 and 1.25 times that weight.
            double sgOil = 141.5 / (og + 131.5);
            double mwOil = 6084 / (og - 5.9);
            double cf = (sgOil - 0.2855) / Math.Pow(mwOil - 66, 0.13);
            for (int i = 2; i < 4; i++)
            {
                double m = mwOil * (i == 2 ? 0.75 : 1.25);
                // Specific gravity and boiling point (degrees R) by Soreide.
                double sg = 0.2855 + cf * Math.Pow(m - 66, 0.13);
                double tb = 1928.3 - 1.695e5 * Math.Pow(m, -0.03522) * Math.Pow(sg, 3.266)
                    * Math.Exp(-4.922e-3 * m - 4.7685 * sg + 3.462e-3 * m * sg);
                // Tc, Pc and the acentric factor by Kesler and Lee.
                tc[i] = 341.7 + 811 * sg + (0.4244 + 0.1174 * sg) * tb + (0.4669 - 3.2623 * sg) * 1e5 / tb;
                pc[i] = Math.Exp(8.3634 - 0.0566 / sg - (0.24244 + 2.2898 / sg + 0.11857 / (sg * sg)) * 1e-3 * tb
                    + (1.4685 + 3.648 / sg + 0.47227 / (sg * sg)) * 1e-7 * tb * tb
                    - (0.42019 + 1.6977 / (sg * sg)) * 1e-10 * tb * tb * tb);
                double tbr = tb / tc[i];
                double kw = Math.Pow(tb, 1.0 / 3) / sg;
                omega[i] = tbr < 0.8
                    ? (-Math.Log(pc[i] / 14.7) - 5.92714 + 6.09648 / tbr + 1.28862 * Math.Log(tbr) - 0.169347 * Math.Pow(tbr, 6))
                        / (15.2518 - 15.6875 / tbr - 13.4721 * Math.Log(tbr) + 0.43577 * Math.Pow(tbr, 6))
                    : -7.904 + 0.1352 * kw - 0.007465 * kw * kw + 8.359 * tbr + (1.408 - 0.01063 * kw) / tbr;
                mw[i] = m;
                // Peneloux shift for paraffins by Jhaveri and Youngren.
                shift[i] = 1 - 2.258 / Math.Pow(m, 0.1823);
            }

            // Critical volumes from Zc = 0.2918 - 0.0928 omega (Pitzer and Curl).
            double[] vc = new double[4];
            for (int i = 0; i < 4; i++)
            {
                vc[i] = (0.2918 - 0.0928 * omega[i]) * PengRobinson.R * tc[i] / pc[i];
            }

            // Recombination per MMscf of separator gas: 379.49 scf/lbmol for the gas, 350.2 lb/bbl
            // of water for the condensate.
            double gasMoles = 1e6 / 379.49;
            double oilMoles = cgr * 350.2 * sgOil / mwOil;
            double heavyGas = (28.97 * gg - mw[0]) / (mw[1] - mw[0]);
            double[] feed = { (1 - heavyGas) * gasMoles, heavyGas * gasMoles, 0.5 * oilMoles, 0.5 * oilMoles };
            for (int i = 0; i < 4; i++)
            {
                feed[i] /= gasMoles + oilMoles;
            }

            feed.CopyTo(map.MoleFractions, 0);
            mw.CopyTo(map.MolecularWeights, 0);
            tc.CopyTo(map.CriticalTemperatures, 0);
            pc.CopyTo(map.CriticalPressures, 0);
            vc.CopyTo(map.CriticalVolumes, 0);
            omega.CopyTo(map.AcentricFactors, 0);
            shift.CopyTo(map.PRVolumeShifts, 0);

            // Check of the mapping: the stock-tank gas and oil of the mapped fluid.
            PengRobinson eos = new PengRobinson(feed, mw, tc, pc, vc, omega, shift);
            double[] x, y;
            double beta = eos.Flash(feed, PengRobinson.StockTankP, PengRobinson.StockTankT, out x, out y);
            if (beta < 0)
            {
                beta = 1;
                y = feed;
            }
            *preG = eos.MolecularWeight(y) / 28.97;
            *preO = 0;
            *preCGR = 0;
            if (beta < 1)
            {
                double vOil = eos.Volume(x, PengRobinson.StockTankP, PengRobinson.StockTankT);
                *preO = 141.5 * 62.37 * vOil / eos.MolecularWeight(x) - 131.5;
                *preCGR = (1 - beta) * vOil / 5.615 / (beta * 379.49 / 1e6);
            }
        }
    }
}
