/*
 * Builds a four-row lab table for a gas condensate at 220 degrees with a 4200 psia saturation
 * pressure and has PVTTuning read it. It then tunes with an oil gravity taken from the first
 * argument (50 API by default), a gas gravity of 0.7 and a CGR of 60, and prints what comes back
 * through the ref arguments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PVTCalClass;

namespace TuningExample
{
    /// <summary>
    /// Tunes the four-component description of a gas condensate to a small CCE table.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            double temperature = 220, satPressure = 4200;
            // Columns.Add with no arguments gives string-typed columns. Cells are picked by
            // position, so the indices below decide which quantity each value is.
            DataTable table = new DataTable();
            for (int i = 0; i < 10; i++)
            {
                table.Columns.Add();
            }
            // Pressure (psia), liquid drop-out (%), relative volume, Z, gas viscosity (cp); the
            // liquid drop-out at 3000 psia is left empty.
            double[,] rows =
            {
                { 5000, 0, 0.9253, 0.9996, 0.0290 },
                { 4200, 0, 1.0, 0.9280, 0.0265 },
                { 3000, -1, 1.3150, 0.8810, 0.0215 },
                { 2000, 8.5, 1.9090, 0.8870, 0.0175 },
            };
            for (int r = 0; r < rows.GetLength(0); r++)
            {
                DataRow row = table.NewRow();
                row[0] = rows[r, 0];
                // The -1 marker turns into DBNull so the cell stays empty. Column 7, which holds
                // oil viscosity, is never set and stays empty too.
                row[1] = rows[r, 1] < 0 ? (object)DBNull.Value : rows[r, 1];
                row[3] = rows[r, 2];
                row[5] = rows[r, 3];
                row[9] = rows[r, 4];
                table.Rows.Add(row);
            }

            // Null is accepted here because the constructor fills labData with one tuple per row.
            List<CCETuple> labData = null;
            PVTTuning tuning = new PVTTuning(temperature, satPressure, table, ref labData);
            double preOil = 0, preGas = 0, preCGR = 0, tunedSatPressure = 0;
            string fluidType = string.Empty;
            List<CCETuple> tuned = new List<CCETuple>();
            double[] coefficients = new double[12];
            // A non-numeric first argument makes double.Parse throw before any tuning starts.
            int result = tuning.DoPVTTuning(args.Length > 0 ? double.Parse(args[0]) : 50, 0.7, 60,
                ref preOil, ref preGas, ref preCGR, ref tunedSatPressure, ref fluidType, ref tuned, ref coefficients);

            // 0 means the tuning succeeded. 2 comes back when the lab saturation pressure is zero,
            // and the ref outputs are then left as they were.
            Console.WriteLine("Return code: {0}", result);
            Console.WriteLine("Mapped gas gravity {0:F4}, oil gravity {1:F2} API, CGR {2:F1} STB/MMscf", preGas, preOil, preCGR);
            Console.WriteLine("Tuning coefficients: {0}", string.Join(" ", Array.ConvertAll(coefficients, c => c.ToString("F4"))));
            Console.WriteLine("Tuned saturation pressure: {0:F1} psia ({1})", tunedSatPressure, fluidType);
            Console.WriteLine("P psia    RelVol  LDO %   Z       MuGas cp  MuOil cp");
            foreach (CCETuple t in tuned)
            {
                Console.WriteLine("{0,-9:F1} {1,-7:F4} {2,-7:F3} {3,-7:F4} {4,-9:F5} {5:F5}", t.Pressure, t.RelVol, t.LiquidDropOut, t.GasZFact, t.GasViscosity, t.OilViscosity);
            }
        }
    }
}
