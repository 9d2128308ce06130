/*
 * Public fields whose names match members of PulmonaryToSystemicData and SystemicToPulmonaryData,
 * plus a gasexecute flag.
 */
namespace VirtualPatient.Classes
{
    public class VptExtCircCommonData
    {
        public VptExtCircCommonData()
        {
            // Each array gets 2 slots rather than the GasesAmount (5) of its namesakes in the
            // internal classes, so only indices 0 and 1 are valid.
            ConAP = new double[2];
            dGasLA = new double[2];
            ConLA = new double[2];
            dGasAP = new double[2];
        }

        public double dVla;
        public double Pap;
        public double Vap;
        public double Vpulm;
        public double Pt;
        public double[] ConAP;
        public double[] dGasLA;
        public double[] ConLA;
        public bool gasexecute;
        public double Pla;
        public double Vla;
        public double dVap;
        public double[] dGasAP;

    }
}
