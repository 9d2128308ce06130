/*
 * Generates the breathing pressure samples and holds the circulation model that ProcessData steps
 * once per request. Vpt turns depth, rate and inspiration share into a cyclic Psb waveform. It
 * advances its clock by dt per sample and reads new settings only at a cycle start. The wrapper's
 * CommonData is written by request decoding, updated by PrepareToSimulate and then passed to each
 * VptExtCirc iteration.
 */
using System;


namespace VptServer.Classes
{
    #region VPT PART
    internal class Vpt
    {
        #region PRIVATE FIELD
        /// <summary>
        /// Share of inspiration spent ramping Psb from zero to its plateau.
        /// </summary>
        const double coff1 = 0.8;
        /// <summary>
        /// Share of expiration spent ramping Psb back to zero.
        /// </summary>
        const double coff2 = 0.5;

        ushort _Version;

        double _Pvent;
        double _Psb;
        double _Pinsp;

        double _freq;
        double _ratio;

        double ainsp;
        double time;

        double tinsp;
        double texp;
        double tcycle;

        public VirtualPatientHeartSystemicCirculationExternalModel VptExtCirculation;

        #endregion

        /// <summary>
        /// Seconds added per Psb sample; ProcessData also passes it as the circulation step, so
        /// each request advances both by 1 ms.
        /// </summary>
        public readonly double dt = 0.001;

        #region CONSTRUCTOR
        public Vpt()
        {
            _Version = 1;
            // A negative time forces the cycle values to be computed on the first sample.
            time = -1;
            _Pvent = 0;
            _Psb = 0;
            _Pinsp = 0;

            _freq = 1;
            _ratio = 50;

            VptExtCirculation = new VirtualPatientHeartSystemicCirculationExternalModel();
        }


        #endregion

        #region MEMBER FUNCTION
        public double GeneratePventSample()
        {
            return _Pvent;
        }

        public double GeneratePsbSample()
        {
            // Cycle lengths and plateau are recomputed only here, so Pinsp, Freq and Ratio changes
            // take effect at the next cycle. With Freq 0 every length is 0, this reset repeats on
            // every call and each branch below yields Psb 0.
            if (time >= tcycle || time < 0)
            {
                time = 0;

                if (_freq != 0) tcycle = 1.0 / _freq;
                else tcycle = 0;

                // Ratio is a percentage: 0.2 Hz and 30 give tcycle 5 s, tinsp 1.5 s and texp 3.5
                // s.
                tinsp = tcycle * (_ratio / 100.0);
                texp = tcycle - tinsp;

                ainsp = -1 * _Pinsp;
            }

            // Rise over T = coff1*tinsp (1.2 s in the example): 0 at t = 0 and exactly ainsp at t
            // = T since sin(2π) is 0, with zero slope at both ends.
            if (time < coff1 * tinsp)
            {
                _Psb = ainsp * (time - Math.Sin(time * 2 * Math.PI / (coff1 * tinsp)) / (2 * Math.PI / (coff1 * tinsp))) / (coff1 * tinsp);
            }
            else
            {
                if (time < tinsp)
                {
                    _Psb = ainsp;
                }
                else
                {
                    // Fall mirrors the rise over coff2*texp, going from ainsp back to 0; in the
                    // example it spans 1.5 s to 3.25 s, then Psb stays 0 until the 5 s cycle ends.
                    if (time < tinsp + coff2 * texp)
                    {
                        _Psb = ainsp - ainsp * (time - tinsp - Math.Sin((time - tinsp) * 2 * Math.PI / (coff2 * texp)) / (2 * Math.PI / (coff2 * texp))) / (coff2 * texp);
                    }
                    else
                    {
                        _Psb = 0;
                    }
                }
            }

            time += dt;

            return _Psb;
        }

        #endregion
        #region PROPERTIES
        public ushort Version
        {
            get { return _Version; }
        }

        public double Pvent
        {
            get { return _Pvent; }
            set { _Pvent = value; }
        }

        public double Psb
        {
            get { return _Psb; }
        }

        public double Pinsp
        {
            set { _Pinsp = value; }
        }

        public double Freq
        {
            set { _freq = value; }
        }

        public double Ratio
        {
            set { _ratio = value; }
        }
        #endregion
        #region EVENT HANDLERS
        #endregion
    }
    #endregion

    internal class VirtualPatientHeartSystemicCirculationExternalModel
    {
        #region PRIVATE FIELD
        VirtualPatient.VptExtCirc externalCirc;
        CommonData _CommonData;
        #endregion
        #region CONSTRUCTOR
        /// <summary>
        /// The same CommonData object is handed to VptExtCirc here and again on every iteration.
        /// </summary>
        public VirtualPatientHeartSystemicCirculationExternalModel()
        {
            //----------- Create Internal data ---------------//
            commonData = new CommonData();
            // ******** Creating heart systemic circulation objects ********
            externalCirc = new VirtualPatient.VptExtCirc(commonData);
        }

        #endregion
        #region MEMBER FUNCTION
        public void PrepareToSimulate()
        {
            ///実験用
            commonData.dVap = 0;
            // Cleared each step, so these reply values stay 0 unless the iteration writes them.
            commonData.dGasAP[(int)Gas.oxygen] = 0;
            commonData.dGasAP[(int)Gas.carbondioxide] = 0;
            //------// Prepare to simulate //-------//
            //** Add la venous blood **//
            if (commonData.gasexecute) commonData.ConLA[(int)Gas.oxygen] = (commonData.ConLA[(int)Gas.oxygen] * commonData.Vla + commonData.dGasLA[(int)Gas.oxygen]) / (commonData.Vla + commonData.dVla);
            // Mixes the incoming gas amount into the enlarged volume using the old Vla, which is
            // why Vla is updated only afterwards: ConLA 0.2, Vla 50, dGasLA 2 and dVla 10 give (10
            // + 2)/60 = 0.2. With gasexecute false only Vla changes.
            if (commonData.gasexecute) commonData.ConLA[(int)Gas.carbondioxide] = (commonData.ConLA[(int)Gas.carbondioxide] * commonData.Vla + commonData.dGasLA[(int)Gas.carbondioxide]) / (commonData.Vla + commonData.dVla);
            //************************//
            commonData.Vla = commonData.Vla + commonData.dVla;
        }

        public void SimulateOneIterationExternalCirculation(double dtcirc)
        {
            // Simulating one iteration
            externalCirc.CirculatoryHeartSystemicCirculationIteration(commonData, dtcirc);
        }

        #endregion
        #region PROPERTIES
        public CommonData commonData
        {
            get { return _CommonData; }
            set { _CommonData = value; }
        }
        public double HR
        {
            get { return externalCirc.HR; }

            set { externalCirc.HR = value; }
        }

        public double CO
        {
            get { return externalCirc.CO; }
        }

        public double BPsys
        {
            get { return externalCirc.BPsys; }
        }

        public double BPdias
        {
            get { return externalCirc.BPdias; }
        }

        public double BPmean
        {
            get { return externalCirc.BPmean; }
        }

        public double PaO2
        {
            get { return externalCirc.PaO2; }
        }

        public double PaCO2
        {
            get { return externalCirc.PaCO2; }
        }

        public double PvO2
        {
            get { return externalCirc.PvO2; }
        }

        public double PvCO2
        {
            get { return externalCirc.PvCO2; }
        }

        #endregion
        #region EVENT HANDLERS
        #endregion
    }

    #region VptExtCircCommonData
    internal class CommonData : VirtualPatient.Classes.VptExtCircCommonData
    {
        public CommonData()
        {

        }
    }
    #endregion
}
