/*
 * Plain data holder for five scalar doubles and three arrays, all with public setters.
 */
namespace VirtualPatient.Classes.Internal
{
    internal class PulmonaryToSystemicData
    {
        public PulmonaryToSystemicData()
        {
            // Each array starts with GasesAmount (5) zero-filled slots, and a public setter can
            // replace it with an array of another length.
            ConLAw = new double[VirtualPatientConstants.GasesAmount];
            ConAP = new double[VirtualPatientConstants.GasesAmount];
            dGasLA = new double[VirtualPatientConstants.GasesAmount];
        }

        public double dVla { get; set; }

        public double Pap { get; set; }

        public double Vap { get; set; }

        public double Vpulm { get; set; }

        public double Pt { get; set; }

        public double[] ConLAw { get; set; }

        public double[] ConAP { get; set; }

        public double[] dGasLA { get; set; }

    }

}
