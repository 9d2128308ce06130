/*
 * Plain data holder for nine scalar doubles and five arrays, all with public setters; the
 * constructor allocates every array, so none starts out null unless a caller assigns null.
 */
namespace VirtualPatient.Classes.Internal
{
    internal class SystemicToPulmonaryData
    {
        public SystemicToPulmonaryData()
        {
            // Each array gets GasesAmount (5) zeroed entries, the same length as the arrays in
            // PulmonaryToSystemicData, so one gas index is valid in both classes.
            ConAPw = new double[VirtualPatientConstants.GasesAmount];
            ConLA = new double[VirtualPatientConstants.GasesAmount];
            ConRV = new double[VirtualPatientConstants.GasesAmount];
            ConRVAD = new double[VirtualPatientConstants.GasesAmount];
            dGasAP = new double[VirtualPatientConstants.GasesAmount];
        }

        /// <summary>
        /// Pla, Vla and the other scalars hold 0.0 until a caller sets them, since the constructor
        /// assigns only the arrays.
        /// </summary>
        public double Pla { get; set; }

        public double Vla { get; set; }

        /// <summary>
        /// The flow from pulmonary arteries to lungs, l/s
        /// </summary>
        public double Qap { get; set; }

        /// <summary>
        /// The flow from right ventricle through pulmonary assist device, l/s
        /// </summary>
        public double Qrvado { get; set; }

        public double dVap { get; set; }

        public double CO { get; set; }

        public double BPsys { get; set; }

        public double BPdias { get; set; }

        public double BPmean { get; set; }

        public double[] ConAPw { get; set; }

        public double[] ConLA { get; set; }

        public double[] ConRV { get; set; }

        public double[] ConRVAD { get; set; }

        public double[] dGasAP { get; set; }

    }

}
