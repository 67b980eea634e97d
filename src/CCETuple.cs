/*
 * Holds one row of constant-composition-expansion lab data as six public doubles, filled either
 * directly or from one row of a DataTable. The DataTable path reads only columns 0, 1, 3, 5, 7 and
 * 9. A blank (DBNull) cell becomes -1, and a cell whose text fails to parse leaves 0. PVTTuning
 * counts and keeps only values above zero, so it treats both -1 and 0 as unobserved.
 */
using System ;
using System.Data;
namespace PVTCalClass
{
    public class CCETuple
    {
        // Relative Volume
        public double RelVol;
        // Pressure
        public double Pressure;
        // LiquidDropOut
        public double LiquidDropOut;

        public double GasZFact;

        public double GasViscosity;

        public double OilViscosity;

        /// <summary>
        /// Leaves every field at 0; PVTTuning sets the fields one by one when it turns tuned rows
        /// back into tuples.
        /// </summary>
        public CCETuple()
        { }

        /// <summary>
        /// Create Class Object based on the users arguments
        /// </summary>
        /// <param name="relVol"></param>
        /// <param name="liDropOut"></param>
        /// <param name="gasZFact"></param>
        /// <param name="gasVi"></param>
        /// <param name="oilV"></param>
        public CCETuple(double relVol, double liDropOut, double gasZFact, double gasVi, double oilV)
        {
            // Pressure has no parameter here, so it stays 0 with this constructor.
            this.RelVol = relVol;
            this.LiquidDropOut = liDropOut;
            this.GasZFact = gasZFact;
            this.GasViscosity = gasVi;
            this.OilViscosity = oilV;
        }

        /// <summary>
        /// Create Class Object based on the Datatable (User input data)
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="i"></param>
        public CCETuple(DataTable dt, int i)
        {
            string temp = string.Empty;
            // Walks every column of row i. A table with fewer than ten columns leaves the
            // unreached fields at 0, and columns 2, 4, 6, 8 and any above 9 are never read.
            for (int j = 0; j < dt.Columns.Count; j++)
            {
                // A blank cell in a mapped column gets -1, and continue moves straight to the next
                // column, so the parsing switch below only sees mapped cells with content. A blank
                // cell in an unmapped column falls through to that switch and matches no case.
                if (dt.Rows[i].ItemArray[j] == DBNull.Value)
                {
                   switch (j)
                    {
                        case 0://Pressure
                            {
                                Pressure = -1;
                                continue;
                            }

                        case 1://Liquid Drop-out
                            {
                                LiquidDropOut = -1;                                
                                continue;
                            }
                        case 3:
                            {
                                RelVol = -1;
                                continue;
                            }
                        case 5:
                            {
                                GasZFact = -1;
                                continue;
                            }
                        case 7:
                            {
                                OilViscosity = -1;
                                continue;
                            }
                        case 9:
                            {
                                GasViscosity = -1;
                                continue;
                            }
                    }
                }

                switch (j)
                {
                    case 0://Pressure
                        {
                            temp = Convert.ToString(dt.Rows[i].ItemArray[j]);
                            // A failed parse is ignored and TryParse leaves 0 in the field, e.g.
                            // text "n/a" in column 0 gives Pressure = 0, unlike the -1 written for
                            // a blank cell; "1.05" in column 3 would give RelVol = 1.05.
                            Double.TryParse(temp, out Pressure);
                            continue;
                        }

                    case 1://Liquid Drop-out
                        {
                            temp = Convert.ToString(dt.Rows[i].ItemArray[j]);
                            Double.TryParse(temp, out LiquidDropOut);
                            continue;
                        }
                    case 3:
                        {
                            temp = Convert.ToString(dt.Rows[i].ItemArray[j]);
                            Double.TryParse(temp, out RelVol);
                            continue;
                        }
                    case 5:
                        {
                            temp = Convert.ToString(dt.Rows[i].ItemArray[j]);
                            Double.TryParse(temp, out GasZFact);
                            continue;
                        }
                    case 7:
                        {
                            temp = Convert.ToString(dt.Rows[i].ItemArray[j]);
                            Double.TryParse(temp, out OilViscosity);
                            continue;
                        }
                    case 9:
                        {
                            temp = Convert.ToString(dt.Rows[i].ItemArray[j]);
                            Double.TryParse(temp, out GasViscosity);
                            continue;
                        }
                }
            }

        }
    }
}
