/*
 * Vpt produces one ventilator-pressure sample and one spontaneous-breathing pressure sample per
 * call. The breathing sample follows a smooth inspire, hold and relax waveform built from depth,
 * frequency and inspiratory ratio. Every breathing sample moves the waveform clock forward by dt.
 * Vpt also owns a wrapper that runs VirtualPatient.VptExtCirc over a CommonData object. Before
 * each iteration, PrepareToSimulate must fold the caller's left atrial volume and gas increments
 * into that object.
 */
using System;
using VirtualPatient;

namespace VptServer.Classes
{
    /// <summary>
    /// The underlying values 0 and 1 are used as indices into the per-gas arrays of CommonData.
    /// </summary>
    public enum Gas
    {
        oxygen,
        carbondioxide
    }

     class Vpt
    {        
        private ushort _Version = 1;

        private double _Pvent;
        private double _Psb;
        private double _Pinsp;
        private double _freq;
        private double _ratio;

        // generator parameters:
        private double ainsp;
        private double time = -1.0; // set it negative in order to indicate that the system was not started
        private double tinsp;
        private double texp;
        private double tcycle;
        /// <summary>
        /// coff1 is the share of inspiration spent ramping down to the full depth. coff2 is the
        /// share of expiration spent ramping back to zero.
        /// </summary>
        private const double coff1 = 0.8;
        private const double coff2 = 0.5;

        public readonly double dt = 0.001; // 1 ms expressed in seconds

        public VirtualPatientHeartSystemicCirculationExternalModel VptExtCirculation;

        public Vpt()
        {
            VptExtCirculation = new VirtualPatientHeartSystemicCirculationExternalModel();
            _Pvent = 0.0;
            _Psb = 0.0;
            _Pinsp = 0.0;
            _freq = 1.0;
            _ratio = 50.0;
        }

        public double GeneratePventSample()
        {
            return _Pvent;
        }
        /// <summary>
        /// Timing parameters are recomputed only when a cycle ends or on the first call, so new
        /// Pinsp, Freq or Ratio values take effect at the next cycle start. Example with freq 0.2
        /// and ratio 30: tcycle is 5 s, tinsp is 1.5 s and texp is 3.5 s. The sample ramps to
        /// -Pinsp over 1.2 s and holds until 1.5 s. It then returns to zero by 3.25 s and stays at
        /// zero until 5 s.
        /// </summary>
        public double GeneratePsbSample()
        {
            if (time >= tcycle || time < 0.0) // re-calculate parameters
            {               
                time = 0.0;
                // With a frequency of zero, all durations become 0. Every branch test then fails
                // except the last, so the output stays at 0.
                if (_freq != 0.0) tcycle = 1.0 / _freq; else tcycle = 0;
                tinsp = tcycle * (_ratio / 100.0);
                texp = tcycle - tinsp;
                // The depth is negated so inspiration drives the pressure below zero.
                ainsp = -1.0 * _Pinsp;
            }

            if (time < coff1 * tinsp)
            {
                // With T = coff1*tinsp, this gives 0 at t=0 and ainsp at t=T. Its slope
                // ainsp*(1-cos(2πt/T))/T is zero at both ends, so the ramp joins the neighbouring
                // segments smoothly.
                _Psb = ainsp * (time - Math.Sin(time * 2 * Math.PI / (coff1 * tinsp)) / (2 * Math.PI / (coff1 * tinsp))) / (coff1 * tinsp);
            }
            else if (time < tinsp)
            {
                _Psb = ainsp;
            }
            else if (time < tinsp + coff2 * texp)
            {
                // This is the mirror of the inspiratory ramp. It starts at ainsp when time equals
                // tinsp and reaches 0 at tinsp + coff2*texp.
                _Psb = ainsp - ainsp * (time - tinsp - Math.Sin((time - tinsp) * 2 * Math.PI / (coff2 * texp)) / (2 * Math.PI / (coff2 * texp))) / (coff2 * texp);
            }
            else
            {
                _Psb = 0;
            }

            // Time advances after the value is computed, so the n-th sample of a cycle belongs to
            // time n*dt.
            time += dt;
            return _Psb;
        }

        public ushort Version
        {
            get
            {
                return _Version;
            }
        }

        public double Pvent
        {
            set
            {
                _Pvent = value;
            }
            get
            {
                return _Pvent;
            }
        }
        public double Psb
        {
            get
            {
                return _Psb;
            }
        }
        public double Pinsp
        {
            set
            {
                _Pinsp = value;
            }
        }
        public double Freq
        {
            set
            {
                _freq = value;
            }
        }
        public double Ratio
        {
            set
            {
                _ratio = value;
            }
        }
    }
     class VirtualPatientHeartSystemicCirculationExternalModel
    {
         VirtualPatient.VptExtCirc externalCirc;

        public VirtualPatientHeartSystemicCirculationExternalModel()
        {
            commonData = new CommonData();            
            externalCirc = new VirtualPatient.VptExtCirc(commonData);
        }

        /// <summary>
        /// dVap and dGasAP are zeroed before the iteration runs. The left atrial concentration is a
        /// volume-weighted mix: (old concentration × Vla + added gas) / (Vla + dVla). Example: 0.2
        /// × 100 + 1, divided by 102, gives about 0.206.
        /// </summary>
        public void PrepareToSimulate()
        {
            // doing initialization stuff
            commonData.dVap = 0;
            commonData.dGasAP[(int)Gas.oxygen] = 0;
            commonData.dGasAP[(int)Gas.carbondioxide] = 0;


            if (commonData.gasexecute) commonData.ConLA[(int)Gas.oxygen] = (commonData.ConLA[(int)Gas.oxygen] * commonData.Vla + commonData.dGasLA[(int)Gas.oxygen]) / (commonData.Vla + commonData.dVla);
            if (commonData.gasexecute) commonData.ConLA[(int)Gas.carbondioxide] = (commonData.ConLA[(int)Gas.carbondioxide] * commonData.Vla + commonData.dGasLA[(int)Gas.carbondioxide]) / (commonData.Vla + commonData.dVla);

            // Vla must be updated only after the two concentration lines, because they weight by
            // the old volume.
            commonData.Vla += commonData.dVla;
        }

        public void SimulateOneIterationExternalCirculation(double dtcirc)
        {
            externalCirc.CirculatoryHeartSystemicCirculationIteration(commonData, dtcirc);
        }

        /// <summary>
        /// The constructor passes this same instance to externalCirc, and each iteration passes it
        /// again explicitly.
        /// </summary>
        public CommonData commonData { get; set; }

        public double HR
        {
            set
            {
                externalCirc.HR = value;
            }
            get
            {
                return externalCirc.HR;
            }
        }
        public double CO
        {
            get
            {
                return externalCirc.CO;
            }
        }
        public double BPsys
        {
            get
            {
                return externalCirc.BPsys;
            }
        }
        public double BPdias
        {
            get
            {
                return externalCirc.BPdias;
            }
        }
        public double BPmean
        {
            get
            {
                return externalCirc.BPmean;
            }
        }
        public double PaO2
        {
            get
            {
                return externalCirc.PaO2;
            }
        }
        public double PaCO2
        {
            get
            {
                return externalCirc.PaCO2;
            }
        }
        public double PvO2
        {
            get
            {
                return externalCirc.PvO2;
            }
        }
        public double PvCO2
        {
            get
            {
                return externalCirc.PvCO2;
            }
        }
    }
    class CommonData : VirtualPatient.Classes.VptExtCircCommonData
    {
        public CommonData()
        {
        }
    }
}
