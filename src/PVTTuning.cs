/*
 * Runs a constant-composition-expansion tuning. The constructor turns each lab DataTable row into
 * a CCETuple. DoPVTTuning packs those tuples and the saturation point into DataTables for
 * experiment info, data and weights, flattens them row by row, and passes them with four-component
 * properties from Wf4compMap to PVTManagedCode.TuneCompCorrelations. GetTuningSelection uses
 * counts of positive observations to choose which critical property of which component is tuned.
 * Afterwards the coefficients are remapped into a fixed 12-slot layout, the saturation pressure
 * and a fluid type name are read back, and the tuned rows are appended to the caller's list.
 */
#region USINGS
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using WF4ComponentMapClass;
using ManagedCodeLayer;
#endregion

namespace PVTCalClass
{
    /// <summary>
    /// This class is for exposing the functions in PVTTuningWrap.dll file.
    /// It contains the required "structures" used for Tuning purpose.
    /// </summary>
    public class PVTTuning
    {
        /// <summary>
        /// Temperature and Saturation Pressure 
        /// </summary>
        private double Temperature;
        /// <summary>
        /// Saturation pressure, written into SATP_DATA of the first experiment-data row;
        /// Temperature goes into T_DATA of that row and of every CCE row.
        /// </summary>
        private double SatPr;

        /// <summary>
        /// List to store the Lab Data read from the input table
        /// </summary>
        private List<CCETuple> LabData;

        /// <summary>
        /// Stores User's Input Data
        /// </summary>
        private List<CCETuple> dtPan;

        /// <summary>
        /// Weights used for the experiment and its data columns
        /// </summary>
        private double ExptWt = 1.0;
        /// <summary>
        /// Each weight written to the weight table is ExptWt times one of these column weights.
        /// With every weight at 1.0, each weighted column gets 1.0 and every other column gets 0.
        /// </summary>
        private double SatPrWt = 1.0;
        private double GasZFactColWt = 1.0;
        private double GasViscColWt = 1.0;
        private double RelVolColWt = 1.0;
        private double OilViscColWt = 1.0;
        private double LiqDropOutColWt = 1.0;

        #region CONSTANTS
        /// <summary>
        /// Constants to Create Datatable "Expt Name", "Fluid Model Name", "Data Type"
        /// </summary>
        private const string _exName = "Expt Name";
        private const string _fmName = "Fluid Model Name";
        private const string _dataType = "Data Type";

        /// <summary>
        /// DoPVTTuning sets this to Condensate before the read-back, and
        /// PanSys40DerivedFluidTypeName reads it to choose the name.
        /// </summary>
        private PVTTuning.FluidType PanfluidType;

        /// <summary>
        /// Enumerator for Fluid Type.
        /// This assumes Oil to be of 4 different types as in Visual Basic code OLD.
        /// Fluid Type is acccessed in the function DoPVTTuning (IN PAN SYSTEM)
        /// Note that "Gas" is only defined in Fort_Constants but not in VB.NET code 
        /// InPutPvtMainView and its states
        /// </summary>
        public enum FluidType
        {
            None = -1,
            BlackOil = 0,
            DryGas = 1,
            Condensate = 2,
            VolatileOil = 3,
            Water = 4,
            Gas = 5
        };
        #endregion
        #region MAIN
        /// <summary>
        /// Reads every row of ObjDataTable into LabData through CCETuple's DataTable constructor,
        /// so the input columns must follow that constructor's positions. The same list object is
        /// handed back through dtPanInputData, so a change made through either reference shows in
        /// both.
        /// </summary>
        public PVTTuning( double Temp, double SatPr, DataTable ObjDataTable, ref List<CCETuple> dtPanInputData)
        {
            //Read PVT Data Table from Visual Basic
            //We are creating a Data Table in this project.
            LabData = new List<CCETuple>(ObjDataTable.Rows.Count);
            this.Temperature = Temp;
            this.SatPr = SatPr;
            for (int i = 0; i < ObjDataTable.Rows.Count; i++)
            {
                CCETuple _objCCETuple= new CCETuple(ObjDataTable, i);
                LabData.Add(_objCCETuple);
            }
            dtPanInputData = LabData;
        }
         #endregion

        #region Tuning PAN SYSTEM
        /// <summary>
        /// Creates Pan System Fluid Table.
        /// Used to create the Internal Oil Data Table.
        /// </summary>
        /// <returns></returns>
        private DataTable PanSys40CreateFluidDataTable()
        {
            // Builds only the column schema; no rows are added here.
            DataTable FluidTable = new DataTable();

            FluidTable.Columns.Add(FortranConstants._gor_1);
            FluidTable.Columns.Add(FortranConstants._wct_2);
            FluidTable.Columns.Add(FortranConstants._gg_3);
            FluidTable.Columns.Add(FortranConstants._og_4);
            FluidTable.Columns.Add(FortranConstants._n2mf_5);
            FluidTable.Columns.Add(FortranConstants._h2smf_6);
            FluidTable.Columns.Add(FortranConstants._co2mf_7);
            FluidTable.Columns.Add(FortranConstants._sal_8);

            return FluidTable;
        }

        /// <summary>
        /// Creates Pan System Expt Info Table.
        /// Used to create Experimentation Data Tables
        /// </summary>
        /// <returns></returns>
        private DataTable PanSys40CreateExptInfoTable()
        {
            // Four columns per experiment: fluid model id, fluid category, experiment type and
            // data-point count. PanSys40getIntManagedArray flattens each row in this order, so the
            // column order is part of the layout passed to the tuning call.
            DataTable dt = new DataTable();
            dt.Columns.Add(FortranConstants._fmId_1);
            dt.Columns.Add(FortranConstants._ftypeId_2);
            dt.Columns.Add(FortranConstants._exptID_3);
            dt.Columns.Add(FortranConstants._dpId_4);

            return dt;
        }

        /// <summary>
        /// Populates Satturation Pressure Experimentation Data into the Experimentation Data Table created before.
        /// Note the "-10000" given to all the data columns.
        /// </summary>
        /// <param name="exdt"></param>
        private void PanSys40PopulateSatPrExptDataForTuning(ref DataTable exdt)
        {
            // Every column starts at -10000, so no cell is left DBNull, which Double.Parse in the
            // array builders could not read. Only T_DATA and SATP_DATA then get real values.
            DataRow r1 = exdt.NewRow();
            for (Int32 i = 0; i < exdt.Columns.Count; i++)
            {
                r1[i] = -10000;
            }
            r1[FortranConstants._TData_2] = Temperature;
            r1[FortranConstants._satPData_3] = SatPr;

            exdt.Rows.Add(r1);
        }

        /// <summary>
        /// Populates Satturation Pressure Experimentation Weight Data into the Experimentation
        /// Data Table created before.
        /// Note the "0" given to all the data columns.
        /// </summary>
        /// <param name="wtdt"></param>
        private void PanSys40PopulateSatPrExptWtDataForTuning(ref DataTable wtdt)
        {

            DataRow r1 = wtdt.NewRow();

            for (Int32 i = 0; i < wtdt.Columns.Count; i++)
            {
                r1[i] = 0;
            }
            // Only SATP_DATA carries weight for the saturation experiment; with the default
            // weights it is 1.0 and every other column stays 0.
            r1[FortranConstants._satPData_3] = ExptWt * SatPrWt;

            wtdt.Rows.Add(r1);
        }

        /// <summary>
        /// Returns twelve bounds, each 20, the same length as the TCO_new array passed beside it to
        /// TuneCompCorrelations.
        /// </summary>
        private double[] PanSys40SetCompPVTBounds()
        {
            double[] COBounds = new double[12];

            for (int l = 0; l < 12; l++)
            {
                COBounds[l] = 20;
            }

            return COBounds;
        }

        /// <summary>
        /// Enumerators used to access CCE Data Columns from the PVT Table created for tuning
        /// </summary>
        #region ENUMERATORS
        public enum CCEAttrs                    // Order and purpose of PVT Columns
        {            
            /// <summary>
            /// Used only as indexes into the six-slot count array that PanSys40getObsSums fills and
            /// GetTuningSelection reads.
            /// </summary>
            Pressure = 0,                       // P
            LiqDrop,                            // DataArray Position = 1/GORFCT
            RelVol,                             // DataArray Position = 2/PSIA
            ZFactor,                            // DataArray Position = 3/LiqDROPOUT
            OilViscosity,                       // DataArray Position = 4/RVOL
            GasViscosity                        // DataArray Position = 5/MU      
        }
        /// <summary>
        /// Property codes as they appear in propTune: Tc, Pc and Vc.
        /// </summary>
        enum CCEPropertyIndex
        {
            /// <summary>
            /// Codes 2, 3 and 4 are what GetTuningSelection writes into propTune, and what
            /// DoPVTTuning matches when it places tuned values into the coefficient array.
            /// </summary>
            Tc = 2,
            Pc,
            Vc
        }
        #endregion

        /// <summary>
        /// Enumerator for categories used by Pan System
        /// </summary>
        public enum FluidCategoryFortran
        {
            Black_Oil = 0,
            Dry_Gas = 1,
            Gas_Condensate = 2,
            Vol_Oil = 3
        }

        /// <summary>
        /// This is the function which was implemented in Pan System based PVT Tuning code(PVTProperties.dll),
        /// original file name: PVTProperties_Dest_Mod.txt is a document implemented in Delphi and converted to C# here.
        /// </summary>
        /// <param name="dOilGravity"></param>
        /// <param name="dGasGravity"></param>
        /// <param name="dCGR"></param>
        /// <param name="dPreOilGravity"></param>
        /// <param name="dPreGasGravity"></param>
        /// <param name="dPreCGR"></param>
        /// <param name="dTunedSatPress"></param>
        /// <param name="strTunedFluidType"></param>
        /// <param name="dtPanSys"></param>
        /// <param name="TuningCoefficients"></param>
        /// <returns></returns>
        #region MAIN FUCTION OF PVT TUNING

        public unsafe int DoPVTTuning(double dOilGravity, double dGasGravity, double dCGR,
             ref double dPreOilGravity, ref double dPreGasGravity, ref double dPreCGR,
            ref double dTunedSatPress, ref string strTunedFluidType, ref List<CCETuple> dtPanSys,
            ref double[] TuningCoefficients)
        {

            //Initialise PVT tuning Return
            int PVTTunedRes = 0;

            //fill user input PVT table from VB class object
            // Tuned rows from PanSys40SaveTunedData are appended to the caller's list and returned
            // through dtPanSys.
            dtPan = dtPanSys;

            //Pan System PVT Tuning code converted to C#.
            //Pan System PVT Tuning Code uses mostly Datatables to pass data among its submodules. 

            DataTable fluiddt, exptinfodt, exdt, wtdt;
            int fmid;
            // One count per CCEAttrs slot, filled by PanSys40getObsSums.
            int[] sums = new int[6];
            double[] COBounds = PanSys40SetCompPVTBounds();
            // Receives the twelve tuned values from TuneCompCorrelations; TuningCoefficients later
            // points at this same array.
            double[] TCO_new = new double[12];
            int i, j;
            // Twelve zero-filled slots. Only the first ptunelength get codes, and the zero after
            // them ends the remapping loop below.
            int[] comptTune = new int[12];
            int[] propTune = new int[12];
            //Create Fluid DataTable
            fluiddt = PanSys40CreateFluidDataTable();
            //Create Experimentation Info DataTable
            exptinfodt = PanSys40CreateExptInfoTable();
            //Create Experimentation Data DataTable
            exdt = PanSys40CreateExptDataTable(PVTTuning.FluidType.Condensate);
            //Create Experimentation Weight DataTable
            wtdt = PanSys40CreateExptDataTable(PVTTuning.FluidType.Condensate);

            // PanfluidType is dependent upon Red/White/Black oil values
            PanfluidType = PVTTuning.FluidType.Condensate;
            //Create Names DataTable
            PanSys40CreateNamesTable();

            // A single fluid model id, written to both experiment rows. Because it is positive,
            // the fmid > 0 test below always passes.
            fmid = 1;

            // First experiment: the saturation-pressure point with one data point, matching the
            // single row that PanSys40PopulateSatPrExptDataForTuning adds to exdt next.
            DataRow dr = exptinfodt.NewRow();
            dr[FortranConstants._fmId_1] = fmid;
            dr[FortranConstants._ftypeId_2] = (int)FortranConstants.FluidCategoryFortran.Gas_Condensate;
            dr[FortranConstants._exptID_3] = (int)FortranConstants.ExptTypeFortran.SATP_EXPT;
            dr[FortranConstants._dpId_4] = 1;
            exptinfodt.Rows.Add(dr);

            // The saturation row must be row 0 of exdt and wtdt, because the read-back loop takes
            // SATP_DATA from row 0 and tuned CCE rows from row 1 on.
            PanSys40PopulateSatPrExptDataForTuning(ref exdt);
            PanSys40PopulateSatPrExptWtDataForTuning(ref wtdt);
           
            // The counts come from LabData, so calling this before the CCE rows go into exdt does
            // not change them. The Pressure slot gets 1, for the saturation point.
            sums = PanSys40getObsSums(sums);

            // Second experiment: the CCE data. Its DataPoints_ID is set after the rows are added,
            // because only then is their count known.
            DataRow dr1 = exptinfodt.NewRow();
            dr1[FortranConstants._fmId_1] = fmid;
            dr1[FortranConstants._ftypeId_2] = (int)FortranConstants.FluidCategoryFortran.Gas_Condensate;
            dr1[FortranConstants._exptID_3] = (int)FortranConstants.ExptTypeFortran.CCE_EXPT;
            exptinfodt.Rows.Add(dr1);

            PanSys40PopulateExptDataForTuning(ref exdt);
            // PanSys40PopulateExptDataForTuning skips lab rows with no positive observed value, so
            // the data-point count is the number of rows it added after the saturation row.
            dr1[FortranConstants._dpId_4] = exdt.Rows.Count - 1;
            // One weight row covers the whole CCE experiment, so wtdt ends with two rows, while
            // exdt has the saturation row plus one row per kept lab point.
            PanSys40PopulateExptWtDataForTuning(ref wtdt);


                       
            if (fmid > 0)
            {
                 // Each table is flattened row by row. With 21 data columns, row r and column c
                 // land at index r*21+c, e.g. SATP_DATA of row 0 at 2 and RV_DATA of row 1 at 24.
                 int[] exptinfoArr1 = PanSys40getIntManagedArray(exptinfodt);
                double[] exdtArr1 = PanSys40getDoubleManagedArray_ConvertRVL_Pct2Frc(exdt);
                double[] wtdtArr1 = PanSys40getDoubleManagedArray(wtdt);

                // numData counts every exdt row including the saturation row, e.g. 5 kept lab rows
                // give 6.
                int numExpts = exptinfodt.Rows.Count;
                int numData = exdt.Rows.Count;

                double[] tunedValues = new double[12];

                PVTManagedCode objPVTManagedCode = new PVTManagedCode();

                // One entry per experiment, passed to the tuning call; entry 0 later selects the
                // fluid type name.
                int[] outgroup = new int[numExpts];
                for (int h1 = 0; h1 < numExpts; h1++)
                {
                    outgroup[h1] = 0;
                }

                WF4ComponentMapClass.WF_4C_MAP WF4Componentmapclass = new WF4ComponentMapClass.WF_4C_MAP();
                {
                    // Four slots per property, one per component, matching component codes 1 to 4
                    // in the tuning selection.
                    WF4Componentmapclass.MoleFractions = new Double[4];
                    WF4Componentmapclass.MolecularWeights = new Double[4];
                    WF4Componentmapclass.CriticalTemperatures = new Double[4];
                    WF4Componentmapclass.CriticalPressures = new Double[4];
                    WF4Componentmapclass.CriticalVolumes = new Double[4];
                    WF4Componentmapclass.AcentricFactors = new Double[4];
                    WF4Componentmapclass.PRVolumeShifts = new Double[4];
                }

                WF4ComponentMapClass.WF4ComponentMappingClass eos = new WF4ComponentMapClass.WF4ComponentMappingClass();
                // Locals are fixed variables in an unsafe method, so & can take their address
                // directly, whereas a ref parameter would need a fixed statement. The results are
                // copied back into the ref parameters after the call.
                double preG = dPreGasGravity;
                double preO = dPreOilGravity;
                double preCGR = dPreCGR;

                // Takes dGasGravity, dOilGravity and dCGR by value and the three pre- values
                // through pointers. The four-slot arrays of WF4Componentmapclass are what
                // TuneCompCorrelations receives next.
                eos.Wf4compMap(dGasGravity, dOilGravity, dCGR, &preG, &preO, &preCGR, WF4Componentmapclass);

                dPreOilGravity = preO;
                dPreGasGravity = preG;
                dPreCGR = preCGR;

                int ptunelength;
                //Primary PVT tuning selection
                int[] comptTune_NEW;
                int[] propTune_NEW;
                int[] numCompTune_NEW;

                // Uses the observation counts to choose which property of which component is tuned
                // and how the entries are grouped. The three arrays come back with ptunelength
                // entries each.
                GetTuningSelection(sums, out comptTune_NEW, out propTune_NEW, out numCompTune_NEW, out ptunelength);

                // Passes the flattened tables, the selection arrays, the bounds and TCO_new. The
                // code below reads the results from TCO_new and outgroup, and from exdtArr1 when
                // it rebuilds the tuned rows.
                PVTTunedRes = objPVTManagedCode.TuneCompCorrelations(fmid, numExpts, numData, WF4Componentmapclass.MoleFractions, WF4Componentmapclass.MolecularWeights, WF4Componentmapclass.CriticalTemperatures, WF4Componentmapclass.CriticalPressures, WF4Componentmapclass.CriticalVolumes, WF4Componentmapclass.AcentricFactors, WF4Componentmapclass.PRVolumeShifts, exptinfoArr1, ptunelength, comptTune_NEW, propTune_NEW, numCompTune_NEW, exdtArr1, wtdtArr1, COBounds, TCO_new, outgroup);

                // TuningCoefficients now refers to the same array as TCO_new, so the loop below
                // saves each value in tunedValues and then resets that shared array in place.
                TuningCoefficients = TCO_new; 
                // Keep the tuned values and reset the coefficients to 1
                for (i = 0; i < 12; i++)
                {
                    tunedValues[i] = TuningCoefficients[i];
                    TuningCoefficients[i] = 1.0;
                }
                // transfer tune selection
                for (j = 0; j < ptunelength; j++)
                {
                    // GetTuningSelection adds at most nine entries: two per viscosity, then either
                    // four or up to three plus two. The copy therefore fits in the twelve slots.
                    comptTune[j] = comptTune_NEW[j];
                    propTune[j] = propTune_NEW[j];
                }

                // tunedValues[i] belongs to selection entry i and goes to slot 3*(component-1)+k,
                // where k is 0 for Tc, 1 for Pc and 2 for Vc; e.g. Vc of component 2 goes to slot
                // 5. A value not above zero leaves its slot at 1.0. The loop stops at the first
                // zero code, after ptunelength entries.
                for (i = 0; i < propTune.Length && propTune[i] > 0; i++)
                {
                    if (propTune[i] == (int)CCEPropertyIndex.Tc && tunedValues[i] > 0) // Tc
                    {
                        if (comptTune[i] == 1)
                        {
                            TuningCoefficients[0] = tunedValues[i];
                        }
                        else if (comptTune[i] == 2)
                        {
                            TuningCoefficients[3] = tunedValues[i];
                        }
                        else if (comptTune[i] == 3)
                        {
                            TuningCoefficients[6] = tunedValues[i];
                        }
                        else if (comptTune[i] == 4)
                        {
                            TuningCoefficients[9] = tunedValues[i];
                        }
                    }
                    else if (propTune[i] == (int)CCEPropertyIndex.Pc && tunedValues[i] > 0) // Pc
                    {
                        if (comptTune[i] == 1)
                        {
                            TuningCoefficients[1] = tunedValues[i];
                        }
                        else if (comptTune[i] == 2)
                        {
                            TuningCoefficients[4] = tunedValues[i];
                        }
                        else if (comptTune[i] == 3)
                        {
                            TuningCoefficients[7] = tunedValues[i];
                        }
                        else if (comptTune[i] == 4)
                        {
                            TuningCoefficients[10] = tunedValues[i];
                        }
                    }
                    else if (propTune[i] == (int)CCEPropertyIndex.Vc && tunedValues[i] > 0) // Vc
                    {
                        if (comptTune[i] == 1)
                        {
                            TuningCoefficients[2] = tunedValues[i];
                        }
                        else if (comptTune[i] == 2)
                        {
                            TuningCoefficients[5] = tunedValues[i];
                        }
                        else if (comptTune[i] == 3)
                        {
                            TuningCoefficients[8] = tunedValues[i];
                        }
                        else if (comptTune[i] == 4)
                        {
                            TuningCoefficients[11] = tunedValues[i];
                        }
                    }

                }

                // Any result above 1 returns at once. dTunedSatPress, strTunedFluidType and
                // dtPanSys stay unchanged, but TuningCoefficients has already been remapped.
                if (PVTTunedRes > 1)
                {
                    return PVTTunedRes;
                }
                else
                {
                    // Cuts exdtArr1 back into rows with exdt's columns, in the same order as when
                    // it was flattened.
                    DataTable tempdt = PanSys40CreatDataTableFromDoubManArr_ConvertRVL_Frc2Pct(exdtArr1, exdt);
                    int startrow = 0;
                    // The first experiment row is read as scalar (saturation) and every later one
                    // as tabular, following the order in which the two exptinfodt rows were added.
                    string dataType = "SCALAR";
                    for (int exptcount = 0; exptcount < exptinfodt.Rows.Count; exptcount++)
                    {
                        if (dataType == "TABULAR")
                        {
                            DataRow dr2 = exptinfodt.Rows[exptcount];
                            // DataPoints_ID of the CCE row gives the number of rows to copy; e.g.
                            // with 5 kept lab rows, rows 1 to 5 of tempdt are appended to dtPan.
                            int nrows = Int32.Parse(dr2[FortranConstants._dpId_4].ToString());

                            PanSys40SaveTunedData(tempdt, startrow, nrows, false);

                            // startrow moves past the copied rows, so a further tabular experiment
                            // would start after them.
                            startrow = startrow + nrows;
                        }
                        else if (dataType == "SCALAR")
                        {
                            // Reads SATP_DATA from row 0, then moves startrow to 1, where the CCE
                            // rows begin.
                            dTunedSatPress = PanSys40SaveSatPr(tempdt, startrow);
                            startrow++;
                            {
                                if (PanfluidType == FluidType.VolatileOil || PanfluidType == FluidType.Condensate)
                                {
                                    // With PanfluidType set to Condensate, a positive outgroup[0]
                                    // gives "Gas Condensate", and 0 or less gives "Volatile Oil".
                                    strTunedFluidType = PanSys40DerivedFluidTypeName(outgroup[exptcount]);
                                }
                            }
                            dataType = "TABULAR";
                        }
                    }
                }
            }

            // dtPan still points at the caller's list, so this hands back that same list with the
            // tuned rows appended.
            dtPanSys = dtPan;

            return PVTTunedRes;

        }
        #endregion

        /// <summary>
        /// This function decides the propTune matrix.
        /// </summary>
        /// <param name="obsSums"></param>
        /// <param name="comptTune"></param>
        /// <param name="propTune"></param>
        /// <param name="numCompTune"></param>
        /// <param name="tuneLength"></param>
       
        #region Comments. This function didn't required any changes. This was directly converted from BSD file.
        private void GetTuningSelection(int[] obsSums, out int[] comptTune, out int[] propTune,
                    out int[] numCompTune, out int tuneLength)
        {
            // Four components. When the four primary observation counts together reach this
            // number, both Tc and Pc of components 3 and 4 are tuned.
            int numComponents = 4;
            // Group numbers start at 1. Entries with the same number form one group, and tunecount
            // moves on for each new group.
            int tunecount = 1;
            ArrayList comptTune_MA = new ArrayList();
            ArrayList propTune_MA = new ArrayList();
            ArrayList numCompTune_MA = new ArrayList();

            // Gas viscosity data adds Vc for components 1 and 2. With a single observation,
            // both share one group.
            if (obsSums[(int)CCEAttrs.GasViscosity] > 0)
            {
                // e.g. 3 gas-viscosity points put components 1 and 2 in groups 1 and 2 and leave
                // tunecount at 3.
                propTune_MA.Add((int)CCEPropertyIndex.Vc);
                comptTune_MA.Add(1);
                propTune_MA.Add((int)CCEPropertyIndex.Vc);
                comptTune_MA.Add(2);
                if (obsSums[(int)CCEAttrs.GasViscosity] == 1)
                {
                    numCompTune_MA.Add(tunecount);
                    numCompTune_MA.Add(tunecount);
                    tunecount++;
                }
                else
                {
                    numCompTune_MA.Add(tunecount);
                    tunecount++;
                    numCompTune_MA.Add(tunecount);
                    tunecount++;
                }
            }
            // Oil viscosity mirrors the gas case for Vc of components 3 and 4, continuing the
            // group numbering.
            if (obsSums[(int)CCEAttrs.OilViscosity] > 0)
            {
                propTune_MA.Add((int)CCEPropertyIndex.Vc);
                comptTune_MA.Add(3);
                propTune_MA.Add((int)CCEPropertyIndex.Vc);
                comptTune_MA.Add(4);
                if (obsSums[(int)CCEAttrs.OilViscosity] == 1)
                {
                    numCompTune_MA.Add(tunecount);
                    numCompTune_MA.Add(tunecount);
                    tunecount++;
                }
                else
                {
                    numCompTune_MA.Add(tunecount);
                    tunecount++;
                    numCompTune_MA.Add(tunecount);
                    tunecount++;
                }
            }

            // As called from DoPVTTuning, the Pressure slot is always 1, so sumOilAttr is one more
            // than the count of liquid-dropout points.
            int sumOilAttr = obsSums[(int)CCEAttrs.Pressure] + obsSums[(int)CCEAttrs.LiqDrop];
            int sumGasAttr = obsSums[(int)CCEAttrs.RelVol] + obsSums[(int)CCEAttrs.ZFactor];

            int totalAttr = sumGasAttr + sumOilAttr;

            // Example: counts Pressure 1, LiqDrop 0, RelVol 5, ZFactor 0, OilViscosity 0,
            // GasViscosity 3 first give Vc for components 1 and 2 in groups 1 and 2. The total of
            // 6 here then adds Tc and Pc of components 3 and 4 in groups 3 to 6, so tuneLength is
            // 6.
            if (totalAttr >= numComponents)
            {
                propTune_MA.Add((int)CCEPropertyIndex.Tc);
                comptTune_MA.Add(3);
                numCompTune_MA.Add(tunecount);
                tunecount += 1;
                propTune_MA.Add((int)CCEPropertyIndex.Tc);
                comptTune_MA.Add(4);
                numCompTune_MA.Add(tunecount);
                tunecount += 1;
                propTune_MA.Add((int)CCEPropertyIndex.Pc);
                comptTune_MA.Add(3);
                numCompTune_MA.Add(tunecount);
                tunecount += 1;
                propTune_MA.Add((int)CCEPropertyIndex.Pc);
                comptTune_MA.Add(4);
                numCompTune_MA.Add(tunecount);
                tunecount += 1;
            }
            
            else
            {
                // Example below four: Pressure 1 and RelVol 1 alone give Tc of component 4 in
                // group 1 here, then Pc of components 3 and 4 sharing group 2, so tuneLength is 3.
                if (sumOilAttr == 1)
                {
                    propTune_MA.Add((int)CCEPropertyIndex.Tc);
                    comptTune_MA.Add(4);
                    numCompTune_MA.Add(tunecount);
                    tunecount += 1;
                }
                else if (sumOilAttr >= 2 && obsSums[(int)CCEAttrs.LiqDrop] == 0)
                {
                    // Two or more oil-side counts without liquid dropout tune Tc of components 3
                    // and 4. With dropout, the next branch adds Pc of component 4 as a third
                    // group.
                    propTune_MA.Add((int)CCEPropertyIndex.Tc);
                    comptTune_MA.Add(3);
                    numCompTune_MA.Add(tunecount);
                    tunecount += 1;
                    propTune_MA.Add((int)CCEPropertyIndex.Tc);
                    comptTune_MA.Add(4);
                    numCompTune_MA.Add(tunecount);
                    tunecount += 1;
                }
                else if (sumOilAttr >= 2 && obsSums[(int)CCEAttrs.LiqDrop] > 0)
                {
                    propTune_MA.Add((int)CCEPropertyIndex.Tc);
                    comptTune_MA.Add(3);
                    numCompTune_MA.Add(tunecount);
                    tunecount += 1;
                    propTune_MA.Add((int)CCEPropertyIndex.Tc);
                    comptTune_MA.Add(4);
                    numCompTune_MA.Add(tunecount);
                    tunecount += 1;
                    propTune_MA.Add((int)CCEPropertyIndex.Pc);
                    comptTune_MA.Add(4);
                    numCompTune_MA.Add(tunecount);
                    tunecount += 1;
                }
                // Gas-side counts add Pc of components 3 and 4, sharing one group when there is a
                // single point, as in the viscosity cases.
                if (sumGasAttr > 0)
                {
                    propTune_MA.Add((int)CCEPropertyIndex.Pc);
                    comptTune_MA.Add(3);
                    propTune_MA.Add((int)CCEPropertyIndex.Pc);
                    comptTune_MA.Add(4);
                    if (sumGasAttr == 1)
                    {
                        numCompTune_MA.Add(tunecount);
                        numCompTune_MA.Add(tunecount);
                        tunecount++;
                    }
                    else
                    {
                        numCompTune_MA.Add(tunecount);
                        tunecount++;
                        numCompTune_MA.Add(tunecount);
                        tunecount++;
                    }
                }
            }

            // Every step adds one entry to each of the three lists, so their counts are equal and
            // tuneLength can be taken from any of them.
            tuneLength = comptTune_MA.Count;

            comptTune = new Int32[tuneLength];
            propTune = new Int32[tuneLength];
            numCompTune = new Int32[tuneLength];

            for (int u = 0; u < (tuneLength); u++)
            {
                // The ArrayList entries are boxed ints, so these casts unbox them.
                comptTune[u] = (int)comptTune_MA[u];
                propTune[u] = (int)propTune_MA[u];
                numCompTune[u] = (int)numCompTune_MA[u];
            }
        }
        #endregion

        /// <summary>
        /// Populates Experimentation Data into the dat table which was created before.
        /// </summary>
        /// <param name="exdt"></param>
        #region Function Changed:
        /* This function was changed.
         * Modified LabData to access the LIST data structure.
         */
        private void PanSys40PopulateExptDataForTuning(ref DataTable exdt)
        {
            // Rows go into exdt in LabData order after the saturation row, so the tuned rows read
            // back later keep that order.
            foreach(CCETuple lList_CCETuple in LabData)
            {
                DataRow r1 = exdt.NewRow();

                // Prefill every column so that no unset cell is DBNull when the array builders
                // parse it.
                for(Int32 j=0; j<exdt.Columns.Count; j++)
                    r1[j] = -10000;

                // Values are copied as stored in the tuple, so a blank input cell arrives as -1
                // and an unparsable one as 0, replacing the fill value.
                r1[FortranConstants._pData_1]= lList_CCETuple.Pressure;
                r1[FortranConstants._TData_2]= Temperature;
                r1[FortranConstants._rvData_4] = lList_CCETuple.RelVol;
                r1[FortranConstants._rvlData_7] = lList_CCETuple.LiquidDropOut;                
                r1[FortranConstants._zgData_10] = lList_CCETuple.GasZFact;
                r1[FortranConstants._mugData_12] = lList_CCETuple.GasViscosity;
                r1[FortranConstants._muoData_17] = lList_CCETuple.OilViscosity;

                // Only add row if one of the first five columns is populated
                if (lList_CCETuple.RelVol > 0 || lList_CCETuple.LiquidDropOut > 0 || lList_CCETuple.GasZFact > 0
                    || lList_CCETuple.GasViscosity > 0 || lList_CCETuple.OilViscosity > 0)
                    exdt.Rows.Add(r1);
            }
        }
        #endregion

        /// <summary>
        /// Populates Experimentation Weight Data into the weight data table created before.
        /// </summary>
        /// <param name="wtdt"></param>
        private void PanSys40PopulateExptWtDataForTuning(ref DataTable wtdt)
        {
            DataRow r1 = wtdt.NewRow();

            for (Int32 i = 0; i < wtdt.Columns.Count; i++)
            {
                r1[i] = 0;
            }
            // Only the five observed CCE columns get weight; P_DATA and T_DATA stay 0.
            r1[FortranConstants._rvData_4] = ExptWt * RelVolColWt;
            r1[FortranConstants._rvlData_7] = ExptWt * LiqDropOutColWt;
            r1[FortranConstants._zgData_10] = ExptWt * GasZFactColWt;
            r1[FortranConstants._mugData_12] = ExptWt * GasViscColWt; 
            r1[FortranConstants._muoData_17] = ExptWt * OilViscColWt;
            

            wtdt.Rows.Add(r1);
        }

        /// <summary>
        /// Converts the Datatable to Array based on LiquidDropOut DataColumn (RVL_DATA or Liquid Drop-out) in Percentage to
        /// Fraction
        /// </summary>
        /// <param name="dt">Data Table</param>
        /// <returns></returns>
        #region Function Changed:
        private double[] PanSys40getDoubleManagedArray_ConvertRVL_Pct2Frc(DataTable dt)
        {
            double[] d;
            string Column_Name = string.Empty;
            bool IsValueInPercentageValue = false;


            // An empty table yields an empty array rather than null.
            int numRows = dt.Rows.Count;

            if (numRows > 0)
            {
                if (dt.Columns.Contains(FortranConstants._rvlData_7))
                {
                    Column_Name = FortranConstants._rvlData_7;
                    IsValueInPercentageValue = false;
                }

                else if (dt.Columns.Contains("Liquid Drop-out"))
                {
                    Column_Name = "Liquid Drop-out";
                    IsValueInPercentageValue = false;
                }


                if (IsValueInPercentageValue == true)
                {
                    foreach (DataRow r1 in dt.Rows)
                    {
                        double v1 = Double.Parse(r1[Column_Name].ToString());
                        if (v1 > 0)
                            r1[Column_Name] = v1 * 0.01;
                    }
                }

                int r = 0;
                // size is columns times rows, e.g. 21 columns and 6 rows give 126 values.
                int size = dt.Columns.Count * dt.Rows.Count;

                d = new double[size];

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        // Cells hold text because the columns were added by name only, so each is
                        // parsed back with Double.Parse in the current culture.
                        d[r] = Double.Parse(row[j].ToString());
                        r++;
                    }
                }
                return d;
            }
            else
            {
                d = new double[0];
                return d;
            }
        }
        #endregion

        /// <summary>
        /// Flattens the table row by row into ints, parsing each cell's text with Int32.Parse. It
        /// is used for the experiment info table, whose cells hold whole numbers.
        /// </summary>
        private int[] PanSys40getIntManagedArray(DataTable dt)
        {
            int[] Int_ManagedArray;
            int numRows = dt.Rows.Count;
            if (numRows > 0)
            {
                int r = 0;
                int size = dt.Columns.Count * dt.Rows.Count;

                Int_ManagedArray = new int[size];

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        Int_ManagedArray[r] = Int32.Parse(row[j].ToString());
                        r++;
                    }
                }
                return Int_ManagedArray;
            }
            else
            {
                Int_ManagedArray = new int[0];
                return Int_ManagedArray;
            }
        }

        /// <summary>
        /// Same row-major flattening as the int version but with doubles; it is used for the weight
        /// table.
        /// </summary>
        private double[] PanSys40getDoubleManagedArray(DataTable dt)
        {
            
            double[] Double_ManagedArray;
            int numRows = dt.Rows.Count;
            if (numRows > 0)
            {
                int r = 0;
                int size = dt.Columns.Count * dt.Rows.Count;

                Double_ManagedArray = new double[size];

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        Double_ManagedArray[r] = Double.Parse(row[j].ToString());
                        r++;
                    }
                }
                return Double_ManagedArray;
            }
            else
            {
                Double_ManagedArray = new double[0];
                return Double_ManagedArray;
            }
        }

        /// <summary>
        /// Column order here fixes each cell's position in the flattened arrays and in the table
        /// rebuilt from them, so inserting or reordering a column shifts every later index. Columns
        /// added by name only are string-typed, so values are stored as text and parsed back.
        /// </summary>
        private DataTable PanSys40CreateExptDataTable(PVTTuning.FluidType fluidType)
        {
            DataTable tDataTable = new DataTable();

            // Fortran Constants are being used, the original Visual Basic Code used non-constant variables.
            tDataTable.Columns.Add(FortranConstants._pData_1);
            tDataTable.Columns.Add(FortranConstants._TData_2);
            tDataTable.Columns.Add(FortranConstants._satPData_3);
            tDataTable.Columns.Add(FortranConstants._rvData_4);
            tDataTable.Columns.Add(FortranConstants._yfData_5);
            tDataTable.Columns.Add(FortranConstants._rholData_6);
            tDataTable.Columns.Add(FortranConstants._rvlData_7);
            tDataTable.Columns.Add(FortranConstants._boData_8);
            tDataTable.Columns.Add(FortranConstants._rsData_9);
            tDataTable.Columns.Add(FortranConstants._zgData_10);
            tDataTable.Columns.Add(FortranConstants._bgData_11);
            tDataTable.Columns.Add(FortranConstants._mugData_12);
            tDataTable.Columns.Add(FortranConstants._ggData_13);
            tDataTable.Columns.Add(FortranConstants._rlvData_14);
            tDataTable.Columns.Add(FortranConstants._wspData_15);
            tDataTable.Columns.Add(FortranConstants._ztpData_16);
            tDataTable.Columns.Add(FortranConstants._muoData_17);
            tDataTable.Columns.Add(FortranConstants._sigmaData_18);
            tDataTable.Columns.Add(FortranConstants._rhogData_19);
            tDataTable.Columns.Add(FortranConstants._rssepData_20);
            tDataTable.Columns.Add(FortranConstants._ogData_21);

            return tDataTable;
        }

        /// <summary>
        /// Updates the variable "obsSums" which is used to categorise the Tuning code.
        /// </summary>
        /// <param name="obsSums"></param>
        /// <returns></returns>
        #region Function Changed:
        /* This function was changed.
         * Modified LabData to access the LIST data structure.
         */
        private int[] PanSys40getObsSums(int[] obsSums)
        {
            // Adds 1 to the Pressure slot for the saturation point only. It then adds one to each
            // other slot for every lab row whose value is above zero, so -1 and 0 are not counted.
            obsSums[(int)CCEAttrs.Pressure] = obsSums[(int)CCEAttrs.Pressure] + 1;
            foreach (CCETuple list_CCETuple in LabData)
            {
                if (list_CCETuple.RelVol > 0)
                    obsSums[(int)CCEAttrs.RelVol] = obsSums[(int)CCEAttrs.RelVol] + 1;
                if (list_CCETuple.LiquidDropOut > 0)
                    obsSums[(int)CCEAttrs.LiqDrop] = obsSums[(int)CCEAttrs.LiqDrop] + 1;
                if (list_CCETuple.GasZFact > 0)
                    obsSums[(int)CCEAttrs.ZFactor] = obsSums[(int)CCEAttrs.ZFactor] + 1;
                if (list_CCETuple.GasViscosity > 0)
                    obsSums[(int)CCEAttrs.GasViscosity] = obsSums[(int)CCEAttrs.GasViscosity] + 1;
                if (list_CCETuple.OilViscosity > 0)
                    obsSums[(int)CCEAttrs.OilViscosity] = obsSums[(int)CCEAttrs.OilViscosity] + 1;
            }

            return obsSums;
        }
        #endregion

        /// <summary>
        /// Creates a data table with the columns of the experimentation data table from the managed array.
        /// The RVL Data (Liquid Drop-out) is converted from Fraction to Percentage when required.
        /// </summary>
        /// <param name="DataArray"></param>
        /// <param name="exptdata"></param>
        #region FUNCTION CHANGED
        DataTable PanSys40CreatDataTableFromDoubManArr_ConvertRVL_Frc2Pct(double[] DataArray, 
            DataTable exptdata)
        {
            // Clone copies the columns but not the rows.
            DataTable dt = exptdata.Clone();

            int position = 0;
            if (DataArray.Length > 0)
            {
                // Takes Columns.Count values per row, e.g. 126 values and 21 columns give 6 rows
                // in their original order.
                while (position < DataArray.Length)
                {
                    DataRow dr = dt.NewRow();
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        dr[i] = DataArray[position];
                        position++;
                    }
                    dt.Rows.Add(dr);
                }
            }

            if (dt.Rows.Count > 0)
            {
                bool IsValueInPercentageValue = false;
                string Column_Name = string.Empty;
                if (dt.Columns.Contains(FortranConstants._rvlData_7))
                {
                    Column_Name = FortranConstants._rvlData_7;
                    IsValueInPercentageValue = false;
                }

                else if (dt.Columns.Contains("Liquid Drop-out"))
                {
                    Column_Name = "Liquid Drop-out";
                    IsValueInPercentageValue = false;
                }


                if (IsValueInPercentageValue == true)
                {
                    foreach (DataRow r1 in dt.Rows)
                    {
                        if (r1[Column_Name] != DBNull.Value)
                        {
                            double v1 = Double.Parse(r1[Column_Name].ToString());
                            if (v1 > 0)
                                r1[Column_Name] = v1 * 100;
                        }
                    }
                }
            }

            return dt;
        }
        #endregion

        /// <summary>
        /// Builds an empty three-column table from the name constants above.
        /// </summary>
        private DataTable PanSys40CreateNamesTable()
        {
            DataTable NamesTable = new DataTable();

            NamesTable.Columns.Add(_exName);
            NamesTable.Columns.Add(_fmName);
            NamesTable.Columns.Add(_dataType);

            return NamesTable;
        }

        /// <summary>
        /// Parses SATP_DATA at startrow; in DoPVTTuning that is row 0, the saturation row.
        /// </summary>
        private double PanSys40SaveSatPr(DataTable dt, int startrow)
        {
            return Double.Parse(dt.Rows[startrow][FortranConstants._satPData_3].ToString());
        }

        private string PanSys40DerivedFluidTypeName(int compFluidType)
        {
            string FluidName;
                        
            // PanfluidType VolatileOil with compFluidType 0, or Condensate with a positive value,
            // gives "Gas Condensate". Every other combination, including any other PanfluidType,
            // gives "Volatile Oil".
            if ((compFluidType == 0 && PanfluidType == FluidType.VolatileOil) || (compFluidType > 0 && PanfluidType == FluidType.Condensate))
            {
                FluidName = "Gas Condensate"; 
            }
            else
            {
                FluidName = "Volatile Oil";
            }

            return (FluidName);
        }

        #region FUNCTION CHANGED
        /* This function was changed.
         * Modified LabData to access the LIST data structure.
         * Access list rather than Converting Data Tables to List repeatedly.
         */
        private void PanSys40SaveTunedData(DataTable dt, int startrow, int nrows, bool bDoUnitConvert)
        {
            // Row 0 holds the saturation point, so a startrow of 0 saves nothing; DoPVTTuning
            // passes 1. Each row becomes a new tuple parsed from the string cells and is added to
            // dtPan, the caller's list.
            if (startrow > 0)
            {
                for (int count = startrow; count < startrow + nrows; count++)
                {
                    DataRow r1 = dt.Rows[count];
                    CCETuple objCCE = new CCETuple();
                    objCCE.RelVol = Double.Parse(r1[FortranConstants._rvData_4].ToString());
                    objCCE.LiquidDropOut= Double.Parse(r1[FortranConstants._rvlData_7].ToString());
                    objCCE.GasZFact = Double.Parse(r1[FortranConstants._zgData_10].ToString());
                    objCCE.GasViscosity = Double.Parse(r1[FortranConstants._mugData_12].ToString());
                    objCCE.OilViscosity = Double.Parse(r1[FortranConstants._muoData_17].ToString());
                    objCCE.Pressure = Double.Parse(r1[FortranConstants._pData_1].ToString());
                    dtPan.Add(objCCE);
                }
            }

        }
        #endregion
        #endregion
    }
    /// <summary>
    /// Holds the column names for the fluid, experiment-info and experiment-data tables, plus the
    /// category and experiment codes written into experiment-info rows. Each data-column suffix is
    /// that column's one-based position in PanSys40CreateExptDataTable, which adds columns 1 to 21
    /// only. DoPVTTuning writes experiment code 2 for saturation, 3 for CCE, and category 2 for
    /// both rows.
    /// </summary>
    public class FortranConstants
    {
        // Fluid Constants
        public const string _gor_1 = "GOR_WGR";
        public const string _wct_2 = "WCT_WGR";
        public const string _gg_3 = "Gas_Gravity";
        public const string _og_4 = "Oil_Gravity";
        public const string _n2mf_5 = "MoleFrac_N2";
        public const string _h2smf_6 = "MoleFrac_H2S";
        public const string _co2mf_7 = "MoleFrac_CO2";
        public const string _sal_8 = "Salinity";

        // Expt Info Constants
        public const string _fmId_1 = "FluidModel_ID";
        public const string _ftypeId_2 = "FluidType_ID";
        public const string _exptID_3 = "Expt_ID";
        public const string _dpId_4 = "DataPoints_ID";

        // Expt Data Constants
        public const string _pData_1 = "P_DATA";
        public const string _TData_2 = "T_DATA";
        public const string _satPData_3 = "SATP_DATA";
        public const string _rvData_4 = "RV_DATA";
        public const string _yfData_5 = "YF_DATA";
        public const string _rholData_6 = "RHOL_DATA";
        public const string _rvlData_7 = "RVL_DATA";
        public const string _boData_8 = "BO_DATA";
        public const string _rsData_9 = "RS_DATA";
        public const string _zgData_10 = "ZG_DATA";
        public const string _bgData_11 = "BG_DATA";
        public const string _mugData_12 = "MUG_DATA";
        public const string _ggData_13 = "GAMMAG_DATA";
        public const string _rlvData_14 = "RLV_DATA";
        public const string _wspData_15 = "WSP_DATA";
        public const string _ztpData_16 = "ZTP_DATA";
        public const string _muoData_17 = "MUO_DATA";
        public const string _sigmaData_18 = "SIGMA_DATA";
        public const string _rhogData_19 = "RHOG_DATA";
        public const string _rssepData_20 = "RS_SEP_DATA";
        public const string _ogData_21 = "GAMMAO_DATA";
        public const string _vapcgrData_22 = "VAPCGR_DATA";
        public const string _waterCutThresholdData_23 = "WATERCUT_THRESHOLD_DATA";
        public const string _waterCutData_24 = "WATERCUT_DATA";
        public const string _emulViscData_25 = "EMULVISC_DATA";

        // Fluid Type (Gas is new in .Net Version)
        public enum FluidCategoryFortran
        {

            Black_Oil = 0,
            Dry_Gas = 1,
            Gas_Condensate = 2,
            Vol_Oil = 3
        }

        public enum ExptTypeFortran
        {
            DV_EXPT = 1,
            SATP_EXPT = 2,
            CCE_EXPT = 3,
            SEP_EXPT = 4,
            CVD_EXPT = 5,
            BODATA_EXPT = 6,
            DGDATA_EXPT = 7,
            MBODATA_EXPT = 8,
            EMUL_EXPT = 9
        }

    }
}
