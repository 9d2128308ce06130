/*
 * Wraps one VirtualPatientModel, built from the common data, and exposes its circulation readings.
 * Each iteration runs the mechanics step and then the gas transport and metabolism step for the
 * time step dt. The getters read whatever values the model holds after the last iteration.
 */
using System;
using VirtualPatient.Classes;
using VirtualPatient.Classes.Internal;

namespace VirtualPatient
{
    public sealed class VptExtCirc
    {

        /// <summary>
        /// Created once in the constructor and reused by every iteration.
        /// </summary>
        VirtualPatientModel Patient;


        public VptExtCirc(VptExtCircCommonData commonData)
        {
            Patient = new VirtualPatientModel(commonData);
        }

        public void CirculatoryHeartSystemicCirculationIteration(VptExtCircCommonData commonData,  double dt)
        {
            // Each call runs the two stages in this fixed order on the same model.
            Patient.CirculatoryHeartSystemicMechanics(commonData, dt);
            Patient.CirculatoryHeartSystemicGasTransportAndMethabolism(commonData, dt);
        }
         
        public double HR
        {
            // Rounds to a whole number of beats, so 72.6 becomes 73. Math.Round rounds halves to
            // the even number, so 72.5 becomes 72.
            set { Patient.HeartRate = Math.Round(value); }
            get { return Patient.HeartRate; }
        }
        public double CO
        {
            get { return Patient.CO; }
        }
        public double BPsys
        {
            get { return Patient.BPsys; }
        }
        public double BPdias
        {
            get { return Patient.BPdias; }
        }
        public double BPmean
        {
            get { return Patient.BPmean; }
        }

        public double PaO2
        {
            get { return Patient.PaO2; }
        }
        public double PvO2
        {
            get { return Patient.PvO2; }
        }
        public double PaCO2
        {
            get { return Patient.PaCO2; }
        }
        public double PvCO2
        {
            get { return Patient.PvCO2; }
        }

    }
}
