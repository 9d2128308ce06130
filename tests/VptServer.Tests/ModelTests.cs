/*
 * Tests for the Vpt model, in two groups. The breathing tests collect successive GeneratePsbSample
 * values, where index n reads as n ms, and check the shape of the breath cycle. The circulation
 * tests drive the shared CommonData of the external circulation through a closed pulmonary loop.
 * They then check blood pressure, output and gas readouts, and that oxygen is conserved. They also
 * check how PrepareToSimulate mixes inflow and clears outflow, how gas transport can be switched
 * off, and when the first beat is reported.
 */
using VptServer.Classes;
using Xunit;

namespace VptServer.Tests
{
    public class BreathingTests
    {
        /// <summary>
        /// Each call advances the model by one sample, so the array holds consecutive samples from
        /// the model's current point in the cycle.
        /// </summary>
        static double[] Samples(Vpt vpt, int count)
        {
            double[] psb = new double[count];
            for (int n = 0; n < count; n++) psb[n] = vpt.GeneratePsbSample();
            return psb;
        }

        [Fact]
        public void PatternRampsHoldsReleasesAndRepeats()
        {
            // Freq 0.2 gives a 5 s cycle. The test expects a ramp to -0.5 by about 1.2 s, a hold
            // to about 1.5 s, a release back to zero by about 3.26 s, and a repeat at 5 s, where
            // psb[5600] matches psb[600].
            Vpt vpt = new Vpt { Pinsp = 0.5, Freq = 0.2, Ratio = 30 };
            double[] psb = Samples(vpt, 6000);

            Assert.Equal(0.0, psb[0], 9);
            Assert.Equal(-0.25, psb[600], 2);
            Assert.True(psb[300] < 0 && psb[300] > -0.25 && psb[900] < -0.25 && psb[900] > -0.5);
            for (int n = 1210; n <= 1490; n++) Assert.Equal(-0.5, psb[n], 9);
            Assert.Equal(-0.25, psb[2375], 2);
            for (int n = 3260; n < 4990; n++) Assert.Equal(0.0, psb[n]);
            Assert.Equal(-0.25, psb[5600], 2);
        }

        [Fact]
        public void ChangesShapeTheNextBreathOnly()
        {
            Vpt vpt = new Vpt { Pinsp = 0.5, Freq = 0.2, Ratio = 30 };
            // These first 100 samples start the 5 s breath before the settings change, so later
            // indices are offset by 100.
            Samples(vpt, 100);
            vpt.Pinsp = 1.0;
            vpt.Freq = 0.5;
            vpt.Ratio = 50;
            double[] psb = Samples(vpt, 7900);

            // The running 5 s breath keeps its -0.5 plateau at 1.3 s.
            Assert.Equal(-0.5, psb[1300 - 100], 9);
            // Next breaths last 2 s with a -1.0 plateau from 0.8 s to 1.0 s.
            Assert.Equal(-1.0, psb[5900 - 100], 9);
            // The breath starting at 7 s repeats the new shape, with its 0.9 s point again on the
            // plateau.
            Assert.Equal(-1.0, psb[7900 - 100], 9);
        }

        [Fact]
        public void ZeroFrequencyGivesZero()
        {
            // A zero frequency gives a flat zero output with no breath at all.
            Vpt vpt = new Vpt { Pinsp = 0.5, Freq = 0, Ratio = 30 };
            foreach (double p in Samples(vpt, 100)) Assert.Equal(0.0, p);
        }
    }

    public class CirculationTests
    {
        /// <summary>
        /// Drives the model as MainWindow.ProcessData does for each frame, with a pulmonary side
        /// that returns to the left atrium what left through the pulmonary artery. Returns the O2
        /// sent to the pulmonary artery; extraO2 is added to the first frame's left atrial O2.
        /// </summary>
        static double RunFrames(Vpt vpt, int frames, bool gasexecute, double extraO2 = 0)
        {
            CommonData data = vpt.VptExtCirculation.commonData;
            double sentO2 = 0;
            for (int n = 0; n < frames; n++)
            {
                // What left through the pulmonary artery in the previous frame enters the left
                // atrium now, which closes the loop.
                double dVla = data.dVap;
                data.dVla = dVla;
                data.Pap = 15;
                data.Vap = 150;
                data.Vpulm = 500;
                data.Pt = 0;
                data.ConAP[(int)Gas.oxygen] = 0.0070;
                data.ConAP[(int)Gas.carbondioxide] = 0.0215;
                // The inflow carries gas at fixed contents per unit volume. The extra O2 goes into
                // frame 0 only.
                data.dGasLA[(int)Gas.oxygen] = dVla * 0.00893 + (n == 0 ? extraO2 : 0);
                data.dGasLA[(int)Gas.carbondioxide] = dVla * 0.02046;
                data.gasexecute = gasexecute;

                vpt.GeneratePventSample();
                vpt.GeneratePsbSample();
                vpt.VptExtCirculation.PrepareToSimulate();
                vpt.VptExtCirculation.SimulateOneIterationExternalCirculation(vpt.dt);
                sentO2 += data.dGasAP[(int)Gas.oxygen];
            }
            return sentO2;
        }

        [Fact]
        public void ClosedLoopGivesPhysiologicalReadouts()
        {
            Vpt vpt = new Vpt();
            // 10000 frames give the loop time to settle before the readouts are checked.
            RunFrames(vpt, 10000, true);
            VirtualPatientHeartSystemicCirculationExternalModel part = vpt.VptExtCirculation;

            Assert.True(part.BPsys > part.BPmean && part.BPmean > part.BPdias);
            Assert.InRange(part.BPdias, 60, 100);
            Assert.InRange(part.BPsys, part.BPmean, 140);
            Assert.InRange(part.CO, 3, 8);
            Assert.InRange(part.PaO2, 10, 14);
            Assert.InRange(part.PvO2, 3, 6);
            Assert.True(part.PvCO2 > part.PaCO2);
        }

        [Fact]
        public void OxygenAddedToTheLeftAtriumAllReachesThePulmonaryArtery()
        {
            // Tissue uptake is the same in both runs, so the extra 1 mmol must come out in full
            // once it has passed the veins.
            double extra = RunFrames(new Vpt(), 200000, true, 1.0) - RunFrames(new Vpt(), 200000, true);
            Assert.Equal(1.0, extra, 4);
        }

        [Fact]
        public void PrepareToSimulateMixesLeftAtriumOnlyWithGasTransport()
        {
            VirtualPatientHeartSystemicCirculationExternalModel part = new VirtualPatientHeartSystemicCirculationExternalModel();
            CommonData data = part.commonData;
            data.Vla = 200;
            data.ConLA[0] = 0.008;
            data.ConLA[1] = 0.020;
            data.dVla = 10;
            data.dGasLA[0] = 0.1;
            data.dGasLA[1] = 0.3;
            data.dVap = 5;
            data.dGasAP[0] = 1;
            data.dGasAP[1] = 1;
            data.gasexecute = true;

            part.PrepareToSimulate();

            // Worked example: (0.008·200 + 0.1)/210 = 1.7/210 ≈ 0.008095.
            Assert.Equal((0.008 * 200 + 0.1) / 210, data.ConLA[0], 12);
            Assert.Equal((0.020 * 200 + 0.3) / 210, data.ConLA[1], 12);
            Assert.Equal(210, data.Vla, 12);
            Assert.Equal(new double[] { 0, 0 }, data.dGasAP);
            Assert.Equal(0, data.dVap);

            double[] mixed = (double[])data.ConLA.Clone();
            data.gasexecute = false;
            // With gas transport off, ConLA is left alone but Vla still grows by dVla. dVla is not
            // cleared, so the volume goes from 210 to 220.
            part.PrepareToSimulate();

            Assert.Equal(mixed, data.ConLA);
            Assert.Equal(220, data.Vla, 12);
        }

        [Fact]
        public void GasTransportOffFreezesGasesButGathersInflow()
        {
            Vpt vpt = new Vpt();
            RunFrames(vpt, 1000, true);
            VirtualPatientHeartSystemicCirculationExternalModel part = vpt.VptExtCirculation;
            double pao2 = part.PaO2, pvo2 = part.PvO2, paco2 = part.PaCO2, pvco2 = part.PvCO2;
            double conla = part.commonData.ConLA[0];

            double inflow = 0;
            for (int n = 0; n < 1000; n++)
            {
                // dVap is read after each frame and before the next PrepareToSimulate, so the sum
                // counts every frame's outflow.
                RunFrames(vpt, 1, false);
                inflow += part.commonData.dVap;
                Assert.Equal(0, part.commonData.dGasAP[0]);
            }

            Assert.Equal(new[] { pao2, pvo2, paco2, pvco2 }, new[] { part.PaO2, part.PvO2, part.PaCO2, part.PvCO2 });
            Assert.Equal(conla, part.commonData.ConLA[0]);
            Assert.True(inflow > 0);
        }

        [Fact]
        public void HeartRateIsRoundedAndSetsTheBeatLength()
        {
            Vpt vpt = new Vpt();
            // HR is stored rounded to a whole number, so 60.4 reads back as 60.
            vpt.VptExtCirculation.HR = 60.4;
            Assert.Equal(60, vpt.VptExtCirculation.HR);

            RunFrames(vpt, 1000, true);
            // At 60 per minute the test expects no pressure readout through the first 1000 frames.
            // The readout appears on frame 1001, once the first beat has finished.
            Assert.Equal(0, vpt.VptExtCirculation.BPsys);
            RunFrames(vpt, 1, true);
            Assert.True(vpt.VptExtCirculation.BPsys > 0);
        }
    }
}
