/*
 * Exercises PVTTuning end to end. LabTable builds the positional DataTable that the constructor
 * reads, Tune runs the constructor and DoPVTTuning with fresh outputs, and AssertChosenSlots
 * checks which of the twelve coefficients moved. The facts cover empty and bad cells, a condensate
 * tuned to its lab saturation pressure, the smaller coefficient set used when data are few, the
 * return code for a zero saturation pressure, a bubble-point fluid, and the dropping of a row that
 * holds only a pressure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PVTCalClass;
using Xunit;

namespace PVTCalClass.Tests
{
    public class PVTTuningTests
    {
        /// <summary>
        /// A lab table laid out as CCETuple reads it. Each row holds pressure, liquid drop-out,
        /// relative volume, Z and gas viscosity; null leaves the cell empty.
        /// </summary>
        private static DataTable LabTable(params object[][] rows)
        {
            // With no arguments, each column is typed as string, so values such as 5000 or "n/a"
            // are stored as text and parsed by the constructor.
            DataTable table = new DataTable();
            for (int i = 0; i < 10; i++)
            {
                table.Columns.Add();
            }
            foreach (object[] values in rows)
            {
                DataRow row = table.NewRow();
                row[0] = values[0];
                // Columns 2, 4, 6, 7 and 8 stay DBNull. The constructor test sets column 7
                // afterwards to supply an oil viscosity.
                row[1] = values[1] ?? DBNull.Value;
                row[3] = values[2] ?? DBNull.Value;
                row[5] = values[3] ?? DBNull.Value;
                row[9] = values[4] ?? DBNull.Value;
                table.Rows.Add(row);
            }
            return table;
        }

        private static int Tune(double temperature, double satPressure, DataTable table, double oilGravity, double gasGravity, double cgr,
            ref double tunedSatPressure, out string fluidType, out List<CCETuple> tuned, out double[] coefficients)
        {
            // The constructor replaces this null with a filled list.
            List<CCETuple> labData = null;
            PVTTuning tuning = new PVTTuning(temperature, satPressure, table, ref labData);
            double preOil = 0, preGas = 0, preCGR = 0;
            // ref arguments must be definitely assigned, so the out parameters get starting values
            // before the call. The length of 12 matches the slots that AssertChosenSlots walks.
            fluidType = string.Empty;
            tuned = new List<CCETuple>();
            coefficients = new double[12];
            return tuning.DoPVTTuning(oilGravity, gasGravity, cgr, ref preOil, ref preGas, ref preCGR,
                ref tunedSatPressure, ref fluidType, ref tuned, ref coefficients);
        }

        /// <summary>
        /// The slots that the selection chose lie inside the 20 % bounds; every other slot is 1.0.
        /// </summary>
        private static void AssertChosenSlots(double[] coefficients, params int[] chosen)
        {
            // Tune starts the array at 0, so an exact 1.0 shows that DoPVTTuning wrote the
            // unchosen slots as a neutral multiplier.
            for (int slot = 0; slot < 12; slot++)
            {
                if (chosen.Contains(slot))
                {
                    Assert.InRange(coefficients[slot], 0.8, 1.2);
                }
                else
                {
                    Assert.Equal(1.0, coefficients[slot]);
                }
            }
        }

        [Fact]
        public void ConstructorReadsOneTuplePerRowWithEmptyCellsAsMinusOneAndBadCellsAsZero()
        {
            DataTable table = LabTable(new object[] { 5000, 0.5, 0.93, 1.0, 0.029 }, new object[] { "n/a", null, 1.2, "x", null });
            // Column 7 is oil viscosity. The second row leaves it empty, so that row's
            // OilViscosity is -1.
            table.Rows[0][7] = 0.3;
            List<CCETuple> list = null;

            new PVTTuning(220, 4200, table, ref list);

            Assert.Equal(2, list.Count);
            Assert.Equal(new[] { 5000, 0.5, 0.93, 1.0, 0.029, 0.3 },
                new[] { list[0].Pressure, list[0].LiquidDropOut, list[0].RelVol, list[0].GasZFact, list[0].GasViscosity, list[0].OilViscosity });
            // The "n/a" pressure and the "x" Z parse to 0, while the DBNull drop-out, gas
            // viscosity and oil viscosity cells give -1.
            Assert.Equal(new[] { 0, -1, 1.2, 0, -1, -1 },
                new[] { list[1].Pressure, list[1].LiquidDropOut, list[1].RelVol, list[1].GasZFact, list[1].GasViscosity, list[1].OilViscosity });
        }

        [Fact]
        public void TuningACondensateMeetsTheLabSaturationPressure()
        {
            // Only the 2000 psia row has a liquid drop-out, but every row has relative volume, Z
            // and gas viscosity, so there are well over four observations.
            DataTable table = LabTable(new object[] { 5000, null, 0.9253, 0.9996, 0.029 }, new object[] { 4200, null, 1.0, 0.928, 0.0265 },
                new object[] { 3000, null, 1.315, 0.881, 0.0215 }, new object[] { 2000, 8.5, 1.909, 0.887, 0.0175 });
            double tunedSatPressure = 0;

            int result = Tune(220, 4200, table, 50, 0.7, 60, ref tunedSatPressure, out string fluidType, out List<CCETuple> tuned, out double[] coefficients);

            Assert.Equal(0, result);
            Assert.Equal("Gas Condensate", fluidType);
            Assert.InRange(tunedSatPressure, 4200 * 0.98, 4200 * 1.02);
            Assert.Equal(new double[] { 5000, 4200, 3000, 2000 }, tuned.Select(t => t.Pressure));
            // Gas viscosity data chooses Vc of components 1 and 2; four or more observations
            // choose Tc and Pc of components 3 and 4.
            AssertChosenSlots(coefficients, 2, 5, 6, 7, 9, 10);
        }

        [Fact]
        public void FewerThanFourObservationsTuneTc4AndOneSharedPcMultiplier()
        {
            double tunedSatPressure = 0;

            // A single row with only a relative volume gives fewer than four observations.
            int result = Tune(220, 4200, LabTable(new object[] { 4200, null, 1.0, null, null }), 50, 0.7, 60,
                ref tunedSatPressure, out string fluidType, out List<CCETuple> tuned, out double[] coefficients);

            Assert.Equal(0, result);
            AssertChosenSlots(coefficients, 7, 9, 10);
            // Equal values in slots 7 and 10 are the one shared Pc multiplier named in the test.
            Assert.Equal(coefficients[7], coefficients[10]);
        }

        [Fact]
        public void ZeroLabSaturationPressureReturnsTwoAndLeavesResultsUntouched()
        {
            // -5 is a sentinel that any write by DoPVTTuning would overwrite.
            double tunedSatPressure = -5;

            int result = Tune(220, 0, LabTable(new object[] { 4200, null, 1.0, null, null }), 50, 0.7, 60,
                ref tunedSatPressure, out string fluidType, out List<CCETuple> tuned, out double[] coefficients);

            Assert.Equal(2, result);
            Assert.Empty(tuned);
            Assert.Equal(-5, tunedSatPressure);
        }

        [Fact]
        public void FluidWithABubblePointIsVolatileOil()
        {
            double tunedSatPressure = 0;

            // A 35 API oil at 1500 STB/MMscf gives a fluid with a bubble point, which DoPVTTuning
            // reports as Volatile Oil.
            int result = Tune(200, 3000, LabTable(new object[] { 3000, null, 1.0, null, null }), 35, 0.8, 1500,
                ref tunedSatPressure, out string fluidType, out List<CCETuple> tuned, out double[] coefficients);

            Assert.Equal(0, result);
            Assert.Equal("Volatile Oil", fluidType);
        }

        [Fact]
        public void RowWithoutObservationIsLeftOutOfTheCCEExperiment()
        {
            double tunedSatPressure = 0;
            // The 3500 psia row holds only a pressure, so it has nothing to tune against and does
            // not appear in tuned.
            DataTable table = LabTable(new object[] { 4200, null, 1.0, null, null }, new object[] { 3500, null, null, null, null },
                new object[] { 3000, null, 1.3, null, null });

            int result = Tune(220, 4200, table, 50, 0.7, 60, ref tunedSatPressure, out string fluidType, out List<CCETuple> tuned, out double[] coefficients);

            Assert.Equal(0, result);
            Assert.Equal(new double[] { 4200, 3000 }, tuned.Select(t => t.Pressure));
        }
    }
}
