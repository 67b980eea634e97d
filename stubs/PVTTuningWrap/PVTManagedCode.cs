// Stands in for the native tuning library PVTTuningWrap.dll, which can't be had: fits multipliers
// of the pseudo-components' critical properties to saturation-pressure and CCE data.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace ManagedCodeLayer
{
    public class PVTManagedCode
    {
        // Experiment types and data columns as the caller lays them out.
        private const int SatExpt = 2, CceExpt = 3, Columns = 21;
        private const int P = 0, T = 1, Sat = 2, RV = 3, RVL = 6, ZG = 9, MUG = 11, MUO = 16;

        /// <summary>
        /// Tunes Tc (2), Pc (3) and Vc (4) of the components named by the first tuneLength entries
        /// of comptTune and propTune, one multiplier per numCompTune group, and overwrites exptData
        /// with the tuned model. Returns 0 when tuned, 2 when the saturation experiment has no
        /// positive temperature or pressure, 3 when the model has no saturation point.
        /// </summary>
        public int TuneCompCorrelations(int fmid, int numExpts, int numData, double[] moleFractions, double[] molecularWeights, double[] criticalTemperatures, double[] criticalPressures, double[] criticalVolumes, double[] acentricFactors, double[] prVolumeShifts, int[] exptInfo, int tuneLength, int[] comptTune, int[] propTune, int[] numCompTune, double[] exptData, double[] weights, double[] bounds, double[] tunedCoefficients, int[] outgroup)
        {
            List<int> observed = new List<int>();
            List<double> observedWeights = new List<double>();
            int row = 0;
            for (int e = 0; e < numExpts; e++)
            {
                int first = row * Columns;
                if (exptInfo[e * 4 + 2] == SatExpt && (exptData[first + T] <= 0 || exptData[first + Sat] <= 0))
                {
                    return 2;
                }
                for (int cell = first; cell < first + exptInfo[e * 4 + 3] * Columns; cell++)
                {
                    double weight = weights[e * Columns + cell % Columns];
                    if (exptData[cell] > 0 && weight > 0)
                    {
                        observed.Add(cell);
                        observedWeights.Add(weight / (exptData[cell] * exptData[cell]));
                    }
                }
                row += exptInfo[e * 4 + 3];
            }

            int groups = numCompTune.Take(tuneLength).Max();
            double[] lower = new double[groups], upper = new double[groups];
            for (int g = 0; g < groups; g++)
            {
                lower[g] = 0;
                upper[g] = double.MaxValue;
            }
            for (int k = 0; k < tuneLength; k++)
            {
                double bound = bounds[(comptTune[k] - 1) * 3 + propTune[k] - 2] / 100;
                lower[numCompTune[k] - 1] = Math.Max(lower[numCompTune[k] - 1], 1 - bound);
                upper[numCompTune[k] - 1] = Math.Min(upper[numCompTune[k] - 1], 1 + bound);
            }

            Func<Vector<double>, PengRobinson> tuned = multipliers =>
            {
                double[][] props = { (double[])criticalTemperatures.Clone(), (double[])criticalPressures.Clone(), (double[])criticalVolumes.Clone() };
                for (int k = 0; k < tuneLength; k++)
                {
                    props[propTune[k] - 2][comptTune[k] - 1] *= multipliers[numCompTune[k] - 1];
                }
                return new PengRobinson(moleFractions, molecularWeights, props[0], props[1], props[2], acentricFactors, prVolumeShifts);
            };
            Func<Vector<double>, Vector<double>, Vector<double>> model = (multipliers, points) =>
            {
                double[] data = (double[])exptData.Clone();
                bool found = Simulate(tuned(multipliers), numExpts, exptInfo, data, new int[numExpts]);
                return Vector<double>.Build.Dense(observed.Count, i => found ? data[observed[i]] : 0);
            };

            IObjectiveModel objective = ObjectiveFunction.NonlinearModel(model,
                Vector<double>.Build.Dense(observed.Count, i => i),
                Vector<double>.Build.Dense(observed.Count, i => exptData[observed[i]]),
                Vector<double>.Build.DenseOfEnumerable(observedWeights), 1);
            Vector<double> best = new LevenbergMarquardtMinimizer(1e-3, 1e-8, 1e-6, 1e-10, 50).FindMinimum(objective,
                Vector<double>.Build.Dense(groups, 1.0), Vector<double>.Build.DenseOfArray(lower),
                Vector<double>.Build.DenseOfArray(upper)).MinimizingPoint;

            for (int k = 0; k < tuneLength; k++)
            {
                tunedCoefficients[k] = best[numCompTune[k] - 1];
            }
            return Simulate(tuned(best), numExpts, exptInfo, exptData, outgroup) ? 0 : 3;
        }

        /// <summary>
        /// Writes the model's saturation pressure and CCE values into data, and whether each
        /// experiment's fluid has a dew point into outgroup. False when the model has no
        /// saturation point at an experiment's temperature.
        /// </summary>
        private static bool Simulate(PengRobinson eos, int numExpts, int[] exptInfo, double[] data, int[] outgroup)
        {
            int row = 0;
            for (int e = 0; e < numExpts; e++)
            {
                double t = -1, satP = 0, vSat = 0;
                bool dew = false;
                for (int r = row; r < row + exptInfo[e * 4 + 3]; r++)
                {
                    int at = r * Columns;
                    if (data[at + T] + 459.67 != t)
                    {
                        t = data[at + T] + 459.67;
                        satP = eos.Saturation(t, out dew);
                        if (satP <= 0)
                        {
                            return false;
                        }
                        vSat = eos.Volume(eos.Feed, satP, t);
                        outgroup[e] = dew ? 1 : 0;
                    }
                    if (exptInfo[e * 4 + 2] == SatExpt)
                    {
                        data[at + Sat] = satP;
                    }
                    else if (exptInfo[e * 4 + 2] == CceExpt)
                    {
                        double[] x, y;
                        double beta = eos.Flash(eos.Feed, data[at + P], t, out x, out y);
                        double vLiquid = 0, vGas = 0;
                        data[at + MUO] = data[at + MUG] = data[at + ZG] = 0;
                        // Flash gives -1 for one phase: gas above a dew point, liquid above a bubble point.
                        if (beta < 0 && dew || beta > 0)
                        {
                            y = beta < 0 ? eos.Feed : y;
                            vGas = eos.Volume(y, data[at + P], t);
                            data[at + ZG] = data[at + P] * vGas / (PengRobinson.R * t);
                            data[at + MUG] = eos.Viscosity(y, t, vGas);
                            vGas *= beta < 0 ? 1 : beta;
                        }
                        if (beta < 0 && !dew || beta > 0)
                        {
                            x = beta < 0 ? eos.Feed : x;
                            vLiquid = eos.Volume(x, data[at + P], t);
                            data[at + MUO] = eos.Viscosity(x, t, vLiquid);
                            vLiquid *= beta < 0 ? 1 : 1 - beta;
                        }
                        data[at + RV] = (vGas + vLiquid) / vSat;
                        data[at + RVL] = 100 * vLiquid / vSat;
                    }
                }
                row += exptInfo[e * 4 + 3];
            }
            return true;
        }
    }
}
