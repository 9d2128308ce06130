/*
 * Simulates the heart and systemic circulation as lumped compartments and carries O2 and CO2
 * through them. The constructor allocates the concentration arrays. Initialization then sets fixed
 * parameters, then starting gas concentrations, then starting volumes and pressures, because each
 * stage reads values set by the one before. Each simulation step calls
 * CirculatoryHeartSystemicMechanics first: it saves the old volumes, turns volumes into pressures
 * and valve-gated flows, advances the volumes by an explicit Euler step and keeps per-beat
 * statistics. CirculatoryHeartSystemicGasTransportAndMethabolism then moves gas with those flows,
 * using the saved and new volumes so each mixing step balances gas amounts. Left atrial and
 * pulmonary artery state is shared through the VptExtCircCommonData object passed to every call,
 * and the P_ properties give callers direct read and write access to the internal fields.
 */
using System;

namespace VirtualPatient.Classes.Internal
{
    /// <summary>
    /// Core model implementation.
    /// </summary>
    internal class VirtualPatientModel
    {
        #region Private Fields

        ////parametry otoczenia itp.
        private double Patm;        //ciśnienie atmosferyczne kPa
        /// <summary>
        /// Set to 270 + 40 = 310 in initialization. It multiplies Rconst in the mmol and gas-volume
        /// conversions, so changing it rescales Xo2 and SaO2/SaCO2.
        /// </summary>
        private double Temp;        //temperatura ciała [K: Kelvin]
        /// <summary>
        /// With litres and kPa this makes Patm / (Rconst * Temp) a count of mmol per litre of gas,
        /// which is how Xo2 and mmolPerMililiterToLiterPerLiter use it.
        /// </summary>
        private double Rconst;      //stała gazowa l * kpa / mol * K
        private double pH2O;        //prężność pary wodnej [kPa]
        private double CRTPatm;     //CRT*Patm

        private double size;

        private double fO2;
        private double fCO2;
        private double fN2;

        ////zmienne krążenia
        private int MaxIndexVeinS;      //maksymalny indeks dla wstawek żylnych
        /// <summary>
        /// Artery and vein chains both keep their interior segments at indices 1 to MaxIndex - 1.
        /// Index 0 and MaxIndex are boundary cells copied from the neighbouring compartment before
        /// each transport sweep.
        /// </summary>
        private int MaxIndexAortaS;     //maksymalny indeks dla wstawek tętniczych
        /// <summary>
        /// 0.0616 * bloodHb is the fully saturated O2 content in mmol/l used by the O2 conversions;
        /// at 150 it is 9.24 mmol/l.
        /// </summary>
        private double bloodHb;         //stężenie Hb
        /// <summary>
        /// Enters the O2 curve only as (bloodPh - 6.85), which is 0.55 at 7.40. Values at or below
        /// 6.85 make the ToPO2 and ToO2mmolPerLiterConcentration formulas meaningless.
        /// </summary>
        private double bloodPh;         //odczyn krwi pH

        /// <summary>
        /// Per-beat accumulators. They are reset at every beat boundary: PasMax and VlvMAX to
        /// Double.MinValue and VlvMIN to Double.MaxValue, so the first sample of a beat replaces
        /// them. During a beat PasMean holds a running sum of Pas that is divided by the step count
        /// at the boundary.
        /// </summary>
        private double PasMax;          //wewnętrzne zmienne sterujące skurczem i rozkurczem, wartosci z powyzszego cyklu pracy serca, maksimum dla Pas
        private double PasMean;          //, wartosci średnie z powyzszego cyklu pracy serca, srednia dla Pas
        private double VlvMAX;          //, wartosci skrajne z powyzszego cyklu pracy serca, maksimum dla Vlv
        private double VlvMIN;          //, wartosci skrajne z powyzszego cyklu pracy serca, minimum dla Vlv

        ////zmienne krążenia mechanika
        private double Plv, Pas, Pvs, Pra, Prv;     // ciśnienia [mmHg]
        /// <summary>
        /// Set to 0 at initialization. It is the reference pressure for Pvs and the floor used as
        /// the downstream pressure for venous return when Pra does not exceed it.
        /// </summary>
        private double Patmcircmech;    // ciśnienie atmosferyczne wewnątrz torsu [mmHg]
        /// <summary>
        /// The valve flows Qli, Qlo, Qri and Qap are clamped at zero, so they never run backwards;
        /// Qas and Qvs may take either sign. Qlvadi, Qlvado, Qrvadi, Qrvado and Qcor are zeroed at
        /// initialization and change only through their P_ properties.
        /// </summary>
        private double Qlo, Qas, Qli, Qri, Qcor, Qlvadi, Qlvado, Qrvadi, Qvs, QvsT,
                Qap, Qrvado;        // przepływy krwi [ml/s]
        /// <summary>
        /// The mechanics step integrates Vlv, Vrv, Vas, Vra and commonData.Vla. Venous pressure is
        /// instead derived from Vtot, so Vvs keeps whatever value it was given at initialization or
        /// through P_Vvs.
        /// </summary>
        private double Vas, Vra, Vlv, Vrv, Vvs;     //objętości poszczególnych kompartmentów [ml]
        /// <summary>
        /// Snapshot taken at the start of each mechanics step. The gas step uses these as the
        /// volume a concentration belonged to before the flows of the step, paired with the new
        /// volume as the divisor.
        /// </summary>
        private double Vasprev, Vlaprev, Vraprev, Vlvprev, Vrvprev, Vvsprev;    //objętości poprzednie poszczególnych kompartmentów [ml]
        /// <summary>
        /// Emaxl/Emaxr scale the active elastance, V0l/V0r are the volumes at which it exerts no
        /// pressure, and the a, b, c, d sets form the passive exponential term of the ventricular
        /// pressure formulas.
        /// </summary>
        private double Emaxl, Emaxr, V0l, V0r, al, bl, cl, dl, ar, br, cr, dr;  // parametry do modelowania czynności serca
        private double Rli, Rlo, Rri, Rro, Rcs;  //oróności przepływów w poszczególnych zastawkach oraz od serca do tetnic
        private double Cas, Ras, Rvs, Cvs;   // Ras - opornosc krążenia systemowego Cas - podatność tętnic +aorty Rvs - oporność żyłsystemowych Cvs - podatnosc żył systemowychpodatnosci tetnic i zył duzych (bez aorty i zył central)
        private double k1, k2;   // parametry modelowania przesuwu objętości pomiędzy podatnościami aorty Cas oraz żył Cvs w krążeniu systemowym
        private double Rcor;    //oporność naczyń wieńcowych - opornosć małej pętli krązenia - krążenie z lewej komory do prawej przedsionka Rcor
        /// <summary>
        /// Compartment pressure is always Pt + (V - V0) / C, so the *0 volumes are the volumes at
        /// which a compartment sits at the surrounding pressure. Vtot is the blood volume that
        /// initialization distributes and that Pvs is derived from.
        /// </summary>
        private double Cla, Cra, Vas0, Vvs0, Vla0, Vra0, Vtot;

        /// <summary>
        /// HR is HeartRate rounded and refreshed only at a beat boundary, so a new HeartRate takes
        /// effect from the next beat. TS is the systolic duration in seconds. Eecc is the
        /// normalised elastance for the current step.
        /// </summary>
        public double Eecc, HR, TS, SD;

        /// <summary>
        /// Nheartcycle counts mechanics steps inside the current beat; reaching NheartcycleTot
        /// closes the beat.
        /// </summary>
        public int Nheartcycle, NheartcycleTot; //licznik cyklów pracy serca, Nheartcycle - aktualny krok w cyklu, NheartcycleTot - liczba kroków przypadająca na jeden cykl pracy serca

        public double heartcycletime; // czas pojedynczego cyklu pracy serca
        /// <summary>
        /// Refreshed once per beat from the accumulators, and zero until the first beat boundary
        /// after initialization.
        /// </summary>
        public double CO, BPsys, BPdias, BPmean; //, parametry wyliczane: CO- objętość wyrzutowa serca, BPsys - ciśnienie skurczowe, BPdias - cisnienie rozkurczowe, BPmean - ciśnienie średnie

        ////zmienne diagramy gazowe
        private double[] SatAtriumR;
        private double[] SatHeartL;
        /// <summary>
        /// Indexed [gas, segment]. Index 0 mirrors SatHeartL and index MaxIndexAortaS mirrors
        /// SatMikro during the artery sweep.
        /// </summary>
        private double[,] SatAortaS;
        /// <summary>
        /// Indexed [gas, segment]. Index 0 mirrors SatMikro and index MaxIndexVeinS mirrors
        /// SatAtriumR during the vein sweep.
        /// </summary>
        private double[,] SatVeinS;
        private double[] SatVeinT;
        /// <summary>
        /// Tissue compartment where O2 is consumed and CO2 produced. It feeds the vein chain and is
        /// fed by the last artery segment.
        /// </summary>
        private double[] SatMikro;
        /// <summary>
        /// Xo2 is the O2 taken up per second in mmol and RespQ the CO2 produced per O2 consumed.
        /// WspDoVein is the share of produced CO2 released straight into blood; the rest goes to
        /// the PCO2bufor store. ResBufVein sets how fast blood and store exchange CO2, and
        /// wspSatPBufor scales how fast the store itself changes.
        /// </summary>
        private double PCO2bufor, ResBufVein, RespQ, WspDoVein, wspSatPBufor, Xo2, xO2liters;   //parametry do modelu bufora CO2
        /// <summary>
        /// Only index 2, the tissue PCO2 in kPa, is used; it drives the exchange with PCO2bufor.
        /// </summary>
        private double[] PpMikro;
        /// <summary>
        /// ConRV is the right ventricle content. ConRVAD is the content of flow through the
        /// right-side device path, taken from the atrium or from the pulmonary artery by flow sign.
        /// </summary>
        private double[] ConRV, ConRVAD;

        private double simulationTimeValue, hbaO2Value, saO2Value, saCO2Value, paO2Value, pvO2Value, paCO2Value, pvCO2Value, heartRateValue;   //zmienne zewnętrzne na potrzeby aplikacji - czas symulacji, HbaO2, SaO2, SaCO2, PaO2, PvO2, PaCO2, PvCO2, częstotliwość pracy serca
        #endregion Private Fields

        #region Properties
        /// <summary>
        /// Model's time.
        /// </summary>
        public double simulationtime
        {
            get { return simulationTimeValue; }
            set { simulationTimeValue = value; }
        }

        /// <summary>
        /// HbaO2
        /// </summary>
        public double HbaO2
        {
            get { return hbaO2Value; }
            set { hbaO2Value = value; }
        }

        /// <summary>
        /// SaO2
        /// </summary>
        public double SaO2
        {
            get { return saO2Value; }
            set { saO2Value = value; }
        }

        /// <summary>
        /// SaCO2
        /// </summary>
        public double SaCO2
        {
            get { return saCO2Value; }
            set { saCO2Value = value; }
        }

        /// <summary>
        /// PaO2
        /// </summary>
        public double PaO2
        {
            get { return paO2Value; }
            set { paO2Value = value; }
        }

        /// <summary>
        /// PvO2
        /// </summary>
        public double PvO2
        {
            get { return pvO2Value; }
            set { pvO2Value = value; }
        }

        /// <summary>
        /// PaCO2
        /// </summary>
        public double PaCO2
        {
            get { return paCO2Value; }
            set { paCO2Value = value; }
        }

        /// <summary>
        /// PvCO2
        /// </summary>
        public double PvCO2
        {
            get { return pvCO2Value; }
            set { pvCO2Value = value; }
        }

        /// <summary>
        /// HeartRate
        /// </summary>
        public double HeartRate
        {
            get { return heartRateValue; }
            set { heartRateValue = value; }
        }
        #region Additional properties implementing Printed properties
        /// <summary>
        /// Each P_ property reads or writes its field directly with no checks. The array properties
        /// hand out and accept the array reference itself, so a caller sees and alters the live
        /// model state.
        /// </summary>
        public int P_MaxIndexVeinS
        {
            get
            {
                return MaxIndexVeinS;
            }
            set
            {
                MaxIndexVeinS = value;
            }
        }
        public int P_MaxIndexAortaS
        {
            get
            {
                return MaxIndexAortaS;
            }
            set
            {
                MaxIndexAortaS = value;
            }
        }
        public double P_bloodHb
        {
            get
            {
                return bloodHb;
            }
            set
            {
                bloodHb = value;
            }
        }
        public double P_bloodPh
        {
            get
            {
                return bloodPh;
            }
            set
            {
                bloodPh = value;
            }
        }
        public double P_Patm
        {
            get
            {
                return Patm;
            }
            set
            {
                Patm = value;
            }
        }
        public double P_Temp
        {
            get
            {
                return Temp;
            }
            set
            {
                Temp = value;
            }
        }
        public double P_Rconst
        {
            get
            {
                return Rconst;
            }
            set
            {
                Rconst = value;
            }
        }
        public double P_pH2O
        {
            get
            {
                return pH2O;
            }
            set
            {
                pH2O = value;
            }
        }
        public double P_CRTPatm
        {
            get
            {
                return CRTPatm;
            }
            set
            {
                CRTPatm = value;
            }
        }
        public double P_size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }
        public double P_fO2
        {
            get
            {
                return fO2;
            }
            set
            {
                fO2 = value;
            }
        }
        public double P_fCO2
        {
            get
            {
                return fCO2;
            }
            set
            {
                fCO2 = value;
            }
        }
        public double P_fN2
        {
            get
            {
                return fN2;
            }
            set
            {
                fN2 = value;
            }
        }

        public double P_PasMax
        {
            get
            {
                return PasMax;
            }
            set
            {
                PasMax = value;
            }
        }
        public double P_PasMean
        {
            get
            {
                return PasMean;
            }
            set
            {
                PasMean = value;
            }
        }
        public double P_VlvMAX
        {
            get
            {
                return VlvMAX;
            }
            set
            {
                VlvMAX = value;
            }
        }
        public double P_VlvMIN
        {
            get
            {
                return VlvMIN;
            }
            set
            {
                VlvMIN = value;
            }
        }

        public double P_Plv
        {
            get
            {
                return Plv;
            }
            set
            {
                Plv = value;
            }
        }
        public double P_Pas
        {
            get
            {
                return Pas;
            }
            set
            {
                Pas = value;
            }
        }
        public double P_Pvs
        {
            get
            {
                return Pvs;
            }
            set
            {
                Pvs = value;
            }
        }
        public double P_Pra
        {
            get
            {
                return Pra;
            }
            set
            {
                Pra = value;
            }
        }
        public double P_Prv
        {
            get
            {
                return Prv;
            }
            set
            {
                Prv = value;
            }
        }
        public double P_Patmcircmech
        {
            get
            {
                return Patmcircmech;
            }
            set
            {
                Patmcircmech = value;
            }
        }

        public double P_Qlo
        {
            get
            {
                return Qlo;
            }
            set
            {
                Qlo = value;
            }
        }
        public double P_Qas
        {
            get
            {
                return Qas;
            }
            set
            {
                Qas = value;
            }
        }
        public double P_Qli
        {
            get
            {
                return Qli;
            }
            set
            {
                Qli = value;
            }
        }
        public double P_Qri
        {
            get
            {
                return Qri;
            }
            set
            {
                Qri = value;
            }
        }
        public double P_Qcor
        {
            get
            {
                return Qcor;
            }
            set
            {
                Qcor = value;
            }
        }
        public double P_Qlvadi
        {
            get
            {
                return Qlvadi;
            }
            set
            {
                Qlvadi = value;
            }
        }
        public double P_Qlvado
        {
            get
            {
                return Qlvado;
            }
            set
            {
                Qlvado = value;
            }
        }
        public double P_Qrvadi
        {
            get
            {
                return Qrvadi;
            }
            set
            {
                Qrvadi = value;
            }
        }
        public double P_Qvs
        {
            get
            {
                return Qvs;
            }
            set
            {
                Qvs = value;
            }
        }
        public double P_QvsT
        {
            get
            {
                return QvsT;
            }
            set
            {
                QvsT = value;
            }
        }

        public double P_Vas
        {
            get
            {
                return Vas;
            }
            set
            {
                Vas = value;
            }
        }
        public double P_Vra
        {
            get
            {
                return Vra;
            }
            set
            {
                Vra = value;
            }
        }
        public double P_Vlv
        {
            get
            {
                return Vlv;
            }
            set
            {
                Vlv = value;
            }
        }
        public double P_Vrv
        {
            get
            {
                return Vrv;
            }
            set
            {
                Vrv = value;
            }
        }
        public double P_Vvs
        {
            get
            {
                return Vvs;
            }
            set
            {
                Vvs = value;
            }
        }
        public double P_Vasprev
        {
            get
            {
                return Vasprev;
            }
            set
            {
                Vasprev = value;
            }
        }
        public double P_Vlaprev
        {
            get
            {
                return Vlaprev;
            }
            set
            {
                Vlaprev = value;
            }
        }
        public double P_Vraprev
        {
            get
            {
                return Vraprev;
            }
            set
            {
                Vraprev = value;
            }
        }
        public double P_Vlvprev
        {
            get
            {
                return Vlvprev;
            }
            set
            {
                Vlvprev = value;
            }
        }
        public double P_Vrvprev
        {
            get
            {
                return Vrvprev;
            }
            set
            {
                Vrvprev = value;
            }
        }
        public double P_Vvsprev
        {
            get
            {
                return Vvsprev;
            }
            set
            {
                Vvsprev = value;
            }
        }

        public double P_Emaxl
        {
            get
            {
                return Emaxl;
            }
            set
            {
                Emaxl = value;
            }
        }
        public double P_Emaxr
        {
            get
            {
                return Emaxr;
            }
            set
            {
                Emaxr = value;
            }
        }
        public double P_V0l
        {
            get
            {
                return V0l;
            }
            set
            {
                V0l = value;
            }
        }
        public double P_V0r
        {
            get
            {
                return V0r;
            }
            set
            {
                V0r = value;
            }
        }
        public double P_al
        {
            get
            {
                return al;
            }
            set
            {
                al = value;
            }
        }
        public double P_bl
        {
            get
            {
                return bl;
            }
            set
            {
                bl = value;
            }
        }
        public double P_cl
        {
            get
            {
                return cl;
            }
            set
            {
                cl = value;
            }
        }
        public double P_dl
        {
            get
            {
                return dl;
            }
            set
            {
                dl = value;
            }
        }
        public double P_ar
        {
            get
            {
                return ar;
            }
            set
            {
                ar = value;
            }
        }
        public double P_br
        {
            get
            {
                return br;
            }
            set
            {
                br = value;
            }
        }
        public double P_cr
        {
            get
            {
                return cr;
            }
            set
            {
                cr = value;
            }
        }
        public double P_dr
        {
            get
            {
                return dr;
            }
            set
            {
                dr = value;
            }
        }

        public double P_Rli
        {
            get
            {
                return Rli;
            }
            set
            {
                Rli = value;
            }
        }
        public double P_Rlo
        {
            get
            {
                return Rlo;
            }
            set
            {
                Rlo = value;
            }
        }
        public double P_Rri
        {
            get
            {
                return Rri;
            }
            set
            {
                Rri = value;
            }
        }
        public double P_Rro
        {
            get
            {
                return Rro;
            }
            set
            {
                Rro = value;
            }
        }
        public double P_Rcs
        {
            get
            {
                return Rcs;
            }
            set
            {
                Rcs = value;
            }
        }
        public double P_Cas
        {
            get
            {
                return Cas;
            }
            set
            {
                Cas = value;
            }
        }
        public double P_Ras
        {
            get
            {
                return Ras;
            }
            set
            {
                Ras = value;
            }
        }
        public double P_Rvs
        {
            get
            {
                return Rvs;
            }
            set
            {
                Rvs = value;
            }
        }
        public double P_Cvs
        {
            get
            {
                return Cvs;
            }
            set
            {
                Cvs = value;
            }
        }
        public double P_k1
        {
            get
            {
                return k1;
            }
            set
            {
                k1 = value;
            }
        }
        public double P_k2
        {
            get
            {
                return k2;
            }
            set
            {
                k2 = value;
            }
        }
        public double P_Rcor
        {
            get
            {
                return Rcor;
            }
            set
            {
                Rcor = value;
            }
        }
        public double P_Cla
        {
            get
            {
                return Cla;
            }
            set
            {
                Cla = value;
            }
        }
        public double P_Cra
        {
            get
            {
                return Cra;
            }
            set
            {
                Cra = value;
            }
        }
        public double P_Vas0
        {
            get
            {
                return Vas0;
            }
            set
            {
                Vas0 = value;
            }
        }
        public double P_Vvs0
        {
            get
            {
                return Vvs0;
            }
            set
            {
                Vvs0 = value;
            }
        }
        public double P_Vla0
        {
            get
            {
                return Vla0;
            }
            set
            {
                Vla0 = value;
            }
        }
        public double P_Vra0
        {
            get
            {
                return Vra0;
            }
            set
            {
                Vra0 = value;
            }
        }
        public double P_Vtot
        {
            get
            {
                return Vtot;
            }
            set
            {
                Vtot = value;
            }
        }

        public double P_Eecc
        {
            get
            {
                return Eecc;
            }
            set
            {
                Eecc = value;
            }
        }
        public double P_HR
        {
            get
            {
                return HR;
            }
            set
            {
                HR = value;
            }
        }
        public double P_TS
        {
            get
            {
                return TS;
            }
            set
            {
                TS = value;
            }
        }
        public double P_SD
        {
            get
            {
                return SD;
            }
            set
            {
                SD = value;
            }
        }

        public int P_Nheartcycle
        {
            get
            {
                return Nheartcycle;
            }
            set
            {
                Nheartcycle = value;
            }
        }
        public int P_NheartcycleTot
        {
            get
            {
                return NheartcycleTot;
            }
            set
            {
                NheartcycleTot = value;
            }
        }
        public double P_Heartcycletime
        {
            get
            {
                return heartcycletime;
            }
            set
            {
                heartcycletime = value;
            }
        }
        public double[] P_SatAtriumR
        {
            get
            {
                return SatAtriumR;
            }
            set
            {
                SatAtriumR = value;
            }
        }
        public double[] P_SatHeartL
        {
            get
            {
                return SatHeartL;
            }
            set
            {
                SatHeartL = value;
            }
        }
        public double[,] P_SatAortaS
        {
            get
            {
                return SatAortaS;
            }
            set
            {
                SatAortaS = value;
            }
        }
        public double[,] P_SatVeinS
        {
            get
            {
                return SatVeinS;
            }
            set
            {
                SatVeinS = value;
            }
        }
        public double[] P_SatVeinT
        {
            get
            {
                return SatVeinT;
            }
            set
            {
                SatVeinT = value;
            }
        }
        public double[] P_SatMikro
        {
            get
            {
                return SatMikro;
            }
            set
            {
                SatMikro = value;
            }
        }
        public double P_PCO2bufor
        {
            get
            {
                return PCO2bufor;
            }
            set
            {
                PCO2bufor = value;
            }
        }
        public double[] P_PpMikro
        {
            get
            {
                return PpMikro;
            }
            set
            {
                PpMikro = value;
            }
        }
        public double P_ResBufVein
        {
            get
            {
                return ResBufVein;
            }
            set
            {
                ResBufVein = value;
            }
        }
        public double P_RespQ
        {
            get
            {
                return RespQ;
            }
            set
            {
                RespQ = value;
            }
        }
        public double P_WspDoVein
        {
            get
            {
                return WspDoVein;
            }
            set
            {
                WspDoVein = value;
            }
        }
        public double P_wspSatPBufor
        {
            get
            {
                return wspSatPBufor;
            }
            set
            {
                wspSatPBufor = value;
            }
        }
        public double P_Xo2
        {
            get
            {
                return Xo2;
            }
            set
            {
                Xo2 = value;
            }
        }
        public double P_xO2liters
        {
            get
            {
                return xO2liters;
            }
            set
            {
                xO2liters = value;
            }
        }
        public double P_Qap
        {
            get
            {
                return Qap;
            }
            set
            {
                Qap = value;
            }
        }
        public double P_Qrvado
        {
            get
            {
                return Qrvado;
            }
            set
            {
                Qrvado = value;
            }
        }
        public double[] P_ConRV
        {
            get
            {
                return ConRV;
            }
            set
            {
                ConRV = value;
            }
        }
        public double[] P_ConRVAD
        {
            get
            {
                return ConRVAD;
            }
            set
            {
                ConRVAD = value;
            }
        }
        public double P_CO
        {
            get
            {
                return CO;
            }
            set
            {
                CO = value;
            }
        }
        public double P_BPsys
        {
            get
            {
                return BPsys;
            }
            set
            {
                BPsys = value;
            }
        }
        public double P_BPdias
        {
            get
            {
                return BPdias;
            }
            set
            {
                BPdias = value;
            }
        }
        public double P_BPmean
        {
            get
            {
                return BPmean;
            }
            set
            {
                BPmean = value;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Creates core.
        /// </summary>
        /// <param name="commonData"></param>
        public VirtualPatientModel(VptExtCircCommonData commonData)
        {
            // Allocates the arrays first, because the gas initialization inside Initialization
            // writes into them.
            LowLevelInit();
            // Returns nothing to the caller; the return code of Initialization, always 0 here, is
            // dropped.
            Initialization(commonData);
        }

        #region Public methods
        /// <summary>
        /// Performs model's initialization.
        /// </summary>
        /// <param name="commonData"></param>
        /// <returns>operation's result (0 = O.K., other = ERROR)</returns>
        public int Initialization(VptExtCircCommonData commonData)
        {
            // Never changed, so every call reports 0.
            int rv = 0;
            simulationtime = VirtualPatientConstants.SimulationInitTime;

            // Gas parameters come first because the gas initialization reads bloodHb, bloodPh, Xo2
            // and the max segment indices.
            InitHeartSystemicCirculationGasTransportAndMethabolismParameters(commonData);
            HeartSystemicCirculationGasTransportAndMethabolismInitialization(commonData);

            // Must precede the mechanics initialization, which distributes Vtot using these
            // compliances and reference volumes.
            InitCirculatoryHeartSystemicParameters(commonData);

            HeartSystemicCirculationMechanicsInitialization(commonData);

            return rv;
        }

        /// <summary>
        /// Performs model's re-initialization.
        /// </summary>
        /// <param name="commonData"></param>
        /// <returns>operation's result (0 = O.K., other = ERROR)</returns>
        public int ReInitialization(VptExtCircCommonData commonData)
        {
            // Unlike Initialization, this keeps the circulatory parameters (Vtot, resistances,
            // compliances, elastance parameters, HeartRate) so values set through the P_
            // properties survive. Gas parameters, concentrations, volumes and pressures are reset.
            int rv = 0;
            simulationtime = VirtualPatientConstants.SimulationInitTime;

            InitHeartSystemicCirculationGasTransportAndMethabolismParameters(commonData);
            HeartSystemicCirculationGasTransportAndMethabolismInitialization(commonData);

            HeartSystemicCirculationMechanicsInitialization(commonData);

            return rv;
        }
        #endregion

        #region Private initialization methods
        /// <summary>
        /// Sets fixed cardiovascular constants only; no state is derived here.
        /// </summary>
        private void InitCirculatoryHeartSystemicParameters(VptExtCircCommonData commonData)
        {
            // parametry układu sercowo-krążeniowego

            Vtot = 5500;    //objętość krwi łączna we wszystkich kompartmentach układu

            // HR gets the same value now so that the first mechanics step can size the first beat
            // before any boundary refresh.
            HeartRate = 72;     // częstotliwość pracy serca [uderzenia/min]
            HR = Math.Round(HeartRate);

            // With Eecc near 1 at end of systole and Vlv = 120, the active term is about 3.33 *
            // 115 = 383, while the passive term 0.05 * e^(0.035*120) + 0.30 adds only about 3.6.
            Emaxl = 3.33; Emaxr = 1.01; V0l = 5; V0r = 5; al = 0.05; bl = 0.035; cl = -0.001; dl = 0.30; ar = 0.05; br = 0.035; cr = -0.001; dr = 0.30;   // parametry do modelowania w postaci zmiennoczasowej elastancji wyliczanej w funkcji TimeVaryingElastance

            Rli = 0.0215; Rlo = 0.0215; Rri = 0.0215; Rro = 0.0215; Rcs = 0.02200;        // opornosci przepływów krwi przez poszczegolne zastawki
            // Cvs = 178 against Cas = 1.8 means a given excess volume raises venous pressure about
            // a hundredth as much as arterial pressure.
            Cas = 1.8; Ras = 1.000; Rvs = 0.0070; Cvs = 178.00;      // opornosci przepływów krwi sa/vs przez naczynia dużego koła krążenia - systemowego (bez pętli wieńcowej) oraz podatności naczyń
            k1 = 1.0; k2 = 0.80;      // parametry do modelowania redystrybucji objętości krwi pomiedzy podatnościami tętnic (wraz z aortą) i żyłami w krążeniu systemowym
            Rcor = 50.00;                // opornosć przepływu krwi w krążeniu wieńcowym

            // The four compliances Cla, Cas, Cvs and Cra sum to 241.8, the divisor used when
            // initial volume is distributed.
            Cla = 30; Cra = 32;     //podatności przedsionków lewego i prawego
            Vas0 = 715; Vvs0 = 2785; Vla0 = 25; Vra0 = 25;      // objętości referencyjne w poszczególnych obszarach krwiobiegu

        }

        /// <summary>
        /// Also fixes the gas-chain sizes MaxIndexVeinS and MaxIndexAortaS used by every transport
        /// loop.
        /// </summary>
        private void InitHeartSystemicCirculationGasTransportAndMethabolismParameters(VptExtCircCommonData commonData)
        {
            Patm = 101;         //ciśnienie atmosferyczne kPa
            // Gives 310, so Rconst * Temp = 2.5761 in the conversions.
            Temp = 270 + 40;    //temperatura ciała [Kelvin]
            Rconst = 0.00831;    //stała gazowa l * kpa / mol * K
            pH2O = 6.27;        //prężność pary wodnej [kPa]

            MaxIndexVeinS = 7;      //maksymalny indeks dla wstawek żylnych
            MaxIndexAortaS = 5;     //maksymalny indeks dla wstawek tętniczych

            //parametry do modelowania stężeń gazów oddechowych
            ResBufVein = 500;
            // O2 uptake as gas volume, in litres per second.
            xO2liters = 1.0 / 120;

            WspDoVein = 0.90;
            // Scales only the PCO2bufor update, so a small value makes the store respond slowly to
            // tissue PCO2.
            wspSatPBufor = 0.04;
            RespQ = 0.83;
            // 0.008333 * 101 / 2.5761 is about 0.3267 mmol of O2 per second, the rate subtracted
            // from tissue O2 each second.
            Xo2 = xO2liters * Patm / (Rconst * Temp);  //przeliczenie objętości O2 na mmol

            // 0.0616 * 150 = 9.24 mmol/l full O2 content. Must be set before the gas
            // initialization converts partial pressures to contents.
            bloodHb = 150;     //stężenie Hb
            bloodPh = 7.40;    //odczyn krwi pH
        }

        /// <summary>
        /// Zeroes all flows and per-beat outputs and places the volumes so that every compartment
        /// starts at the same pressure.
        /// </summary>
        private void HeartSystemicCirculationMechanicsInitialization(VptExtCircCommonData commonData)
        {
            CO = 0; BPsys = 0; BPdias = 0; BPmean = 0;      //, parametry wyliczane: CO- objętość wyrzutowa serca, BPsys - ciśnienie skurczowe, BPdias - cisnienie rozkurczowe, BPmean - ciśnienie średnie


            // With both counters at zero, the first mechanics step sees Nheartcycle ==
            // NheartcycleTot and closes an empty beat; the Nheartcycle != 0 guard skips the mean
            // and NheartcycleTot is computed from dt.
            heartcycletime = 0;
            Nheartcycle = 0; NheartcycleTot = 0;

            Qap = 0;
            Qrvado = 0;
            Qlvado = 0;
            Qlvadi = 0;
            Qrvadi = 0;
            Qlo = 0;
            Qas = 0;
            Qli = 0;
            Qri = 0;
            Qcor = 0;
            Qvs = 0;
            QvsT = 0;

            // metoda eleminacji, odejmujemy objętosci innych kompartmentów i zostawiamy objętość zastępczą swobodną
            // zeby tej objętości nie zgubić, przepisujemy ją w sossób proporcjonalny do uprzednio określonych przez nas podatności kompartmentów

            // 1 komory serca
            Vlv = 120;
            // The ventricles start at fixed volumes. Only the remaining compartments share the
            // surplus.
            Vrv = 120;

            //2 portale żylne i arterialne
            double residualvol = Vtot - Vlv - Vrv - commonData.Vpulm - Vla0 - Vas0 - Vra0 - Vvs0;
            // The residual volume is Vtot minus the ventricles, pulmonary volume and reference
            // volumes, which with the defaults is 1710 - commonData.Vpulm ml. Each compartment
            // gets a share proportional to its compliance; the left atrium gets 30 / 241.8, about
            // 12.4%.
            commonData.Vla = Vla0 + residualvol * Cla / (Cla + Cas + Cvs + Cra);
            Vas = Vas0 + residualvol * Cas / (Cla + Cas + Cvs + Cra);
            Vra = Vra0 + residualvol * Cra / (Cla + Cas + Cvs + Cra);
            // Veins take the remainder rather than their own share, so the compartment volumes sum
            // exactly to Vtot despite rounding. The excess equals residualvol * Cvs / 241.8
            // anyway.
            Vvs = Vvs0 + residualvol - (commonData.Vla - Vla0) - (Vas - Vas0) - (Vra - Vra0);

            // 3 ciśnienia
            commonData.Pla = commonData.Pt + (commonData.Vla - Vla0) / Cla;
            // Because each excess is residualvol * C / 241.8, dividing by C leaves the same value:
            // Pla, Pas, Pvs and Pra all start at Pt + residualvol / 241.8. A residual of 241.8 ml
            // would put each at Pt + 1.
            Pas = commonData.Pt + (Vas - Vas0) / Cas;
            Pvs = commonData.Pt + (Vvs - Vvs0) / Cvs;
            Pra = commonData.Pt + (Vra - Vra0) / Cra;

            // Reset to zero on every initialization, so a value set through P_Patmcircmech does
            // not survive ReInitialization.
            Patmcircmech = 0;
        }

        /// <summary>
        /// Fills the venous side and right heart from venous partial pressures, and the left heart
        /// and arteries from arterial ones, converting mmol/l to mmol/ml. Gases 3 and 4 stay zero.
        /// </summary>
        private void HeartSystemicCirculationGasTransportAndMethabolismInitialization(VptExtCircCommonData commonData)
        {
            // Uses indices 1 to 4, so VirtualPatientConstants.GasesAmount has to be at least 5.
            double[] ConT = new double[VirtualPatientConstants.GasesAmount];

            //stężenia gazów we krwi żylnej
            ConT[1] = ToO2mmolPerLiterConcentration(5.3);
            // With Hb 150 and pH 7.40, PO2 5.3 kPa gives about 6.96 mmol/l of O2. The CO2 curve
            // content = 9.5 * P^0.45 gives 9.5 * 6^0.45, about 21.3 mmol/l, at 6 kPa.
            ConT[2] = 9.5 * Math.Exp(0.45 * Math.Log(6));
            ConT[3] = 0;
            ConT[4] = 0;

            // Every venous-side store gets the same content, so no gas moves between them on the
            // first transport step.
            for (int j = 1; j <= 4; j++)
            {
                SatMikro[j] = mmolPerLiter2mmolPerMililiter(ConT[j]);
                SatVeinT[j] = mmolPerLiter2mmolPerMililiter(ConT[j]);
                ConRV[j] = mmolPerLiter2mmolPerMililiter(ConT[j]);
                // Starts at zero and is overwritten from SatAtriumR or the pulmonary artery
                // content on the first gas step.
                ConRVAD[j] = 0;
                SatAtriumR[j] = mmolPerLiter2mmolPerMililiter(ConT[j]);
                // Covers indices 0 to MaxIndexVeinS inclusive, so the second dimension of SatVeinS
                // needs at least MaxIndexVeinS + 1 entries.
                for (int k = 0; k <= MaxIndexVeinS; k++) SatVeinS[j, k] = mmolPerLiter2mmolPerMililiter(ConT[j]); //od 1 do MaxIndexVeinS, skrajna lewa komórka 0 to mikrokrążenie
            }

            // Inverts the CO2 curve, (content / 9.5)^(1 / 0.45), which recovers the 6 kPa used
            // above.
            PpMikro[2] = Math.Exp(Math.Log(mmolPerMililiter2mmolPerLiter(SatMikro[2]) / 9.5) / 0.45);
            // Places the store just above tissue PCO2, so that ResBufVein * (PCO2bufor -
            // PpMikro[2]) equals RespQ * Xo2 * (1 - WspDoVein). The store update then starts at
            // zero; here the offset is 0.83 * 0.3267 * 0.1 / 500, about 0.000054 kPa.
            PCO2bufor = PpMikro[2] + RespQ * Xo2 * (1 - WspDoVein) / ResBufVein;

            //stężenia gazów we krwi tętniczej
            ConT[1] = ToO2mmolPerLiterConcentration(12.6);
            // Arterial values: PO2 12.6 kPa gives about 8.93 mmol/l (about 96.7% of 9.24), and
            // PCO2 5.5 kPa gives about 20.5 mmol/l.
            ConT[2] = 9.5 * Math.Exp(0.45 * Math.Log(5.5));
            ConT[3] = 0;
            ConT[4] = 0;

            for (int j = 1; j <= 4; j++)
            {
                SatHeartL[j] = mmolPerLiter2mmolPerMililiter(ConT[j]);
                // ConLA is indexed from 0 (0 = O2, 1 = CO2) while the local arrays start at 1,
                // hence j - 1.
                if (j == 1 || j == 2) commonData.ConLA[j - 1] = mmolPerLiter2mmolPerMililiter(ConT[j]);
                // Includes both boundary cells 0 and MaxIndexAortaS.
                for (int k = 0; k <= MaxIndexAortaS; k++) SatAortaS[j, k] = mmolPerLiter2mmolPerMililiter(ConT[j]);
            }
        }
        #endregion

        #region Public simulation methods
        /// <summary>
        /// Performs mechanical part of a circulatory's simulation's step.
        /// </summary>
        /// <param name="dt">Integration step, (s)</param>
        /// <param name="commonData">common parameters and results object</param>
        /// <returns>operation's result (0 = O.K., other = ERROR)</returns>
        public int CirculatoryHeartSystemicMechanics(VptExtCircCommonData commonData, double dt)
        {
            // Works in order: snapshot the volumes, close the beat if due, compute elastance and
            // pressures from current volumes, gate the flows by pressure difference, then advance
            // the volumes. Every flow is computed from pressures at the start of the step.
            int rv = 0;

            // aktualizacje objętości krwi w związku z przejściem do następnej iteracji obliczeń
            Vrvprev = Vrv;
            // The snapshot must happen before any volume changes; the gas step reads these as the
            // old volumes.
            Vraprev = Vra;
            Vvsprev = Vvs;
            Vasprev = Vas;
            Vlvprev = Vlv;
            Vlaprev = commonData.Vla;

            // Beat boundary: publish the statistics of the beat that just ended and size the next
            // one from the current HeartRate.
            if (Nheartcycle == NheartcycleTot)
            {
                // PasMean held the sum of Pas over the beat; dividing by the step count gives the
                // mean pressure.
                if (Nheartcycle != 0) PasMean /= Nheartcycle;
                Nheartcycle = 0;
                // Stroke volume times rate, in l/min; VlvMAX 120, VlvMIN 50 and HR 72 give 72 * 70
                // / 1000 = 5.04.
                CO = HR * (VlvMAX - VlvMIN) / 1000;

                // CO above still uses the HR of the finished beat; the new rate applies from here
                // on.
                HR = Math.Round(HeartRate);

                // With dt = 0.001 s and HR = 72, 1000 * 60 / 72 = 833.3, rounded to 833 steps per
                // beat.
                NheartcycleTot = HeartRateToNTot(dt, HR);   // ilość kroków mechaniki układu krążenia przypadająca na jedno uderzenie serca
                BPsys = PasMax;
                // Diastolic pressure is the Pas left from the last step of the finished beat, at
                // end-diastole, not a tracked minimum.
                BPdias = Pas;
                BPmean = PasMean;
                PasMean = 0;
                // MinValue and MaxValue guarantee that the first sample of the new beat replaces
                // each extreme.
                PasMax = Double.MinValue;
                VlvMAX = Double.MinValue;
                VlvMIN = Double.MaxValue;
            }

            // Systole/diastole ratio as a quadratic in HR; at HR 72: 0.5184 - 1.224 + 1.2969 =
            // 0.5913.
            SD = HR * HR * 0.0001 - HR * 0.017 + 1.2969;
            // Systole is the share SD / (1 + SD) of the beat period; at HR 72: 0.8333 * 0.5913 /
            // 1.5913, about 0.31 s.
            TS = 60 / HR * SD / (1 + SD);      // sztuczny podział okresu trwania cyklu pracy serca na fazę skurczu i fazę rozkurczu przy założonej sztywnej charakterystyce elastancyjnej komory serca

            // Time since the start of the beat; it restarts at zero after each boundary because
            // Nheartcycle does.
            heartcycletime = Nheartcycle * dt;
            // The argument is time in units of systolic duration. Eecc is about 0.0016 at the
            // start of the beat, about 1.0 at t = TS, and falls towards zero later in diastole.
            Eecc = TimeVaryingElastance(heartcycletime / TS);

            commonData.Pla = commonData.Pt + (commonData.Vla - Vla0) / Cla;
            // Active elastance times volume above V0l, plus the passive exponential, plus Pt. With
            // Vlv = 120: about 386 + Pt at Eecc near 1 and about 4.25 + Pt in diastole.
            Plv = Emaxl * Eecc * (Vlv - V0l) + al * Math.Pow(Math.E, bl * Vlv) + cl * Math.Pow(Math.E, -bl * Vlv) + dl + commonData.Pt;
            Pas = commonData.Pt + (Vas - Vas0) / Cas;

            // Summed every step and divided at the next boundary.
            PasMean += Pas;
            if (Pas > PasMax) PasMax = Pas;

            // Venous volume is obtained by elimination, Vtot minus all other compartments and the
            // reference venous volume, so Pvs reflects any volume change elsewhere within the same
            // step.
            Pvs = Patmcircmech + (Vtot - Vvs0 - commonData.Vla - Vlv - Vas - Vra - Vrv - commonData.Vpulm) / Cvs;
            Pra = commonData.Pt + (Vra - Vra0) / Cra;
            // Same form as Plv with the right-side parameters, so both ventricles share the timing
            // Eecc.
            Prv = Emaxr * Eecc * (Vrv - V0r) + ar * Math.Pow(Math.E, br * Vrv) + cr * Math.Pow(Math.E, -br * Vrv) + dr + commonData.Pt;

            // Each valve passes flow only forward, when the upstream pressure is higher; otherwise
            // the flow is zero, never negative.
            if (commonData.Pla > Plv)   //wpływ zastawki dwudzielnej
            {
                Qli = (commonData.Pla - Plv) / Rli;
            }
            else
            {
                Qli = 0;
            }

            if (Plv > Pas)  //wpływ zastawki aorty
            {
                // The aortic valve resistance and Rcs act in series on ejection.
                Qlo = (Plv - Pas) / (Rlo + Rcs);
            }
            else
            {
                Qlo = 0;
            }

            // No valve here, so this flow reverses whenever Pvs falls below Pas.
            Qas = (Pas - Pvs) / Ras;        //przepływ z tętnic do żył systemowych

            // When Pra does not exceed Patmcircmech, venous return is driven against Patmcircmech
            // instead of Pra, so it no longer rises as Pra falls further.
            if (Pra > Patmcircmech) //przepływ z żył do przedsionka prawego, nie występuje zastawka, wystepuje tylko opornosć
            {
                Qvs = (Pvs - Pra) / Rvs;
            }
            else
            {
                Qvs = (Pvs - Patmcircmech) / Rvs;
            }

            if (Pra > Prv)  // wpływ zastawki trójdzielnej na wypchnięcie krwi z przedsionka prawego do prawej komory serca
            {
                Qri = (Pra - Prv) / Rri;
            }
            else
            {
                Qri = 0;
            }

            // Pap comes from the shared pulmonary side and is not updated in this method.
            if (Prv > commonData.Pap)   // wpływ zastawki pnia płucnego na wypchnięcie krwi z prawej komory serca do tętnicy płucnej
            {
                Qap = (Prv - commonData.Pap) / Rro;
            }
            else
            {
                Qap = 0;
            }


            // Explicit Euler update. Here the left atrium only loses volume through Qli and
            // Qlvadi; any inflow into commonData.Vla has to be added by the pulmonary side.
            commonData.Vla += dt * (-Qli - Qlvadi);
            Vlv += dt * (Qli - Qlo);
            // Extremes are sampled after each update, so they follow the stroke volume that CO
            // uses at the next boundary.
            if (Vlv > VlvMAX) VlvMAX = Vlv;
            if (Vlv < VlvMIN) VlvMIN = Vlv;
            // Qlvado enters the arteries alongside the aortic valve flow.
            Vas += dt * (Qlo - Qas + Qlvado);
            // Coronary return Qcor enters the right atrium together with venous return.
            Vra += dt * (Qvs + Qcor - Qri - Qrvadi);
            Vrv += dt * (Qri - Qap);

            // Incremented last, so the step that closes a beat is step 0 of the next beat.
            Nheartcycle++;

            return rv;
        }

        /// <summary>
        /// Performs gas transport and methabolism part of a circulatory's simulation's step.
        /// </summary>
        /// <param name="dt">Integration step, (s)</param>
        /// <param name="commonData">common parameters and results object</param>
        /// <returns>operation's result (0 = O.K., other = ERROR)</returns>
        public int CirculatoryHeartSystemicGasTransportAndMethabolism(VptExtCircCommonData commonData, double dt)
        {
            // Each compartment update is new content = (old content * old volume + net inflow *
            // dt) / new volume. Inflow is always carried at the concentration of the upstream side
            // for the sign of the flow. It runs only when commonData.gasexecute is set; otherwise
            // it just accumulates ejected volume.
            int rv = 0;
            double flow, U, dSat, tV, t0V;

            double[] Q = new double[VirtualPatientConstants.GasesAmount];
            double[] ConRVp = new double[VirtualPatientConstants.GasesAmount];

            if (commonData.gasexecute)
            {
                // Volume ejected into the pulmonary artery this step by the right ventricle and
                // the right-side device path together.
                double Vapt = (Qap + Qrvado) * dt;
                for (int i = 1; i <= 2; i++)    // transport gazów do pętli płucnej
                {
                    // Keeps the pulmonary artery content from before this step; ConAP is
                    // overwritten below and the old value is needed for the mixing formula.
                    ConRVp[i] = commonData.ConAP[i - 1];
                    // Device outflow carries atrial content when flowing forward (including zero)
                    // and pulmonary artery content when reversed.
                    if (Qrvado >= 0) ConRVAD[i] = SatAtriumR[i];
                    else ConRVAD[i] = commonData.ConAP[i - 1];
                    // Upwind choice: forward flow carries ventricular content, backflow carries
                    // pulmonary artery content.
                    if (Qap > 0)    //przepływ gazów z prawej komory do tętnicy płucnej
                        Q[i] = ConRV[i] * Qap;
                    else
                        Q[i] = commonData.ConAP[i - 1] * Qap;
                    if (Qri > 0)    //przemieszczenie gazow miedzy przedsionkiem a prawa komora
                        U = -Q[i] + SatAtriumR[i] * Qri;
                    else
                        U = -Q[i] + ConRV[i] * Qri;
                    // Uses Vrvprev saved by the mechanics step and the new Vrv, so the content
                    // matches the volume change from Qri - Qap.
                    ConRV[i] = (ConRV[i] * Vrvprev + U * dt) / Vrv;
                    // Q now holds the total gas rate into the pulmonary artery from the ventricle
                    // and the device path.
                    if (Qrvado > 0)    //przemieszczenie gazow miedzy VAD a tętnicą płucną
                        Q[i] = Q[i] + ConRVAD[i] * Qrvado;
                    else
                        Q[i] = Q[i] + commonData.ConAP[i - 1] * Qrvado;
                    // Converted from a rate into an amount for this step.
                    Q[i] = Q[i] * dt;
                    // The pulmonary artery content so far fills Vap + dVap; adding Vapt of blood
                    // carrying Q gives the new mixed content.
                    commonData.ConAP[i - 1] = (ConRVp[i] * (commonData.Vap + commonData.dVap) + Q[i]) / (commonData.Vap + commonData.dVap + Vapt);
                    // Running total of gas delivered to the pulmonary side, kept alongside dVap
                    // for the pulmonary model.
                    commonData.dGasAP[i - 1] = commonData.dGasAP[i - 1] + Q[i];
                }
                // Added only after both gases are mixed, so O2 and CO2 see the same denominator
                // within the step.
                commonData.dVap = commonData.dVap + Vapt;

                // For each gas, in order: right atrium, veins, tissue, arteries, left ventricle
                // and left atrium. Later parts use contents already updated earlier in this loop.
                for (int i = 1; i <= 2; i++)   // transport gazów w pętli systemowej
                {
                    // mieszanie gazów znajdujących się w prawym przedsionku
                    if (Qvs > 0) U = SatVeinS[i, MaxIndexVeinS - 1] * Qvs;
                    else U = SatAtriumR[i] * Qvs;
                    // Outflow through the tricuspid valve leaves at atrial content; backflow would
                    // bring ventricular content.
                    if (Qri > 0) U = U - SatAtriumR[i] * Qri;
                    else U = U - ConRV[i] * Qri;
                    if (Qrvadi > 0) U = U - SatAtriumR[i] * Qrvadi;
                    else U = U - ConRVAD[i] * Qrvadi;
                    // Uses Vraprev and the new Vra from the mechanics step.
                    SatAtriumR[i] = (SatAtriumR[i] * Vraprev + U * dt) / Vra;

                    // Flow along the veins changes linearly from Qas at the tissue end to Qvs at
                    // the atrium end across the MaxIndexVeinS - 1 segments. dSat is the step
                    // between segments.
                    dSat = (Qas - Qvs) / (MaxIndexVeinS - 1);
                    // Segment volume and its previous value; with MaxIndexVeinS = 7 each is one
                    // seventh of the venous volume.
                    tV = Vvs / MaxIndexVeinS;
                    t0V = Vvsprev / MaxIndexVeinS;
                    // The boundary cells are refreshed before the sweep so the end segments read
                    // current neighbour contents.
                    SatVeinS[i, 0] = SatMikro[i];     //krew z mikrokrążenia
                    SatVeinS[i, MaxIndexVeinS] = SatAtriumR[i];
                    // Walks from the atrium end towards the tissue, so segment j + 1 already holds
                    // its new value when segment j reads it on backflow.
                    for (int j = (MaxIndexVeinS) - 1; j >= 1; j--)  //kolejne odcinki układu żylnego
                    {
                        // Flow leaving segment j towards j + 1. For j = MaxIndexVeinS - 1 this is
                        // Qas - (Qas - Qvs) = Qvs, matching the atrial inflow.
                        flow = Qas - j * dSat;
                        if (flow > 0)  //problem upwindingu
                            U = -SatVeinS[i, j] * (flow);
                        else
                            U = -SatVeinS[i, j + 1] * (flow);
                        // Now the flow entering segment j from j - 1; for j = 1 it is Qas from the
                        // tissue.
                        flow = flow + dSat;
                        if (flow > 0)  //problem upwindingu
                            U = U + SatVeinS[i, j - 1] * (flow);
                        else
                            U = U + SatVeinS[i, j] * (flow);
                        // Mixing uses the old and new segment volumes, as in the compartments.
                        SatVeinS[i, j] = (SatVeinS[i, j] * t0V + U * dt) / (tV);    //mieszanie gazów w układzie żylnym
                    }

                    // Tissue O2: arterial inflow at Qas replaces tissue blood, and Xo2 is removed
                    // every second.
                    if (i == 1) //mikrokrążenie - zużycie tlenu przez metabolizm
                    {
                        SatMikro[1] = SatMikro[1] + ((SatAortaS[1, MaxIndexAortaS - 1] - SatMikro[1]) * Qas - Xo2) * dt / tV;
                        // Keeps the content at a small positive value, 0.0001 mmol/l, so ToPO2
                        // never divides by zero or takes the log of a non-positive number.
                        if (SatMikro[1] < mmolPerLiter2mmolPerMililiter(0.0001)) SatMikro[1] = mmolPerLiter2mmolPerMililiter(0.0001);
                    }
                    if (i == 2) //mikrokrążenie - produkcja CO2 przez metabolizm oraz bufor CO2
                    {
                        // Tissue CO2: arterial exchange plus the WspDoVein share of production
                        // plus exchange with the store, driven by the PCO2 difference.
                        SatMikro[2] = SatMikro[2] + ((SatAortaS[2, MaxIndexAortaS - 1] - SatMikro[2]) * Qas + Xo2 * RespQ * WspDoVein + ResBufVein * (PCO2bufor - PpMikro[2])) * dt / tV;
                        // Updated right away, so the store update below sees the new tissue PCO2.
                        PpMikro[2] = ToPCO2(SatMikro[2]);
                        // The store receives the rest of the production and loses what it gives to
                        // the blood. At the initial balance this term is zero.
                        PCO2bufor = PCO2bufor + (RespQ * Xo2 * (1 - WspDoVein) - ResBufVein * (PCO2bufor - PpMikro[2])) * wspSatPBufor * dt;
                    }

                    // Arterial flow falls linearly from Qlo + Qlvado at the heart end to Qas at
                    // the tissue end over MaxIndexAortaS - 1 segments.
                    dSat = (Qlo + Qlvado - Qas) / (MaxIndexAortaS - 1);   //układ tętniczy
                    // With MaxIndexAortaS = 5 there are four interior segments, each a quarter of
                    // Vas.
                    tV = Vas / (MaxIndexAortaS - 1);
                    t0V = Vasprev / (MaxIndexAortaS - 1);
                    // Boundary cells: left ventricle content at index 0 and tissue content at the
                    // far end, the latter used only on backflow.
                    SatAortaS[i, MaxIndexAortaS] = SatMikro[i];
                    SatAortaS[i, 0] = SatHeartL[i];
                    // For j = MaxIndexAortaS - 1 the outflow is Qlo + Qlvado - 4 * dSat = Qas, the
                    // tissue inflow.
                    for (int j = (MaxIndexAortaS) - 1; j >= 1; j--)
                    {
                        flow = Qlo + Qlvado - j * dSat;
                        if (flow > 0) U = -SatAortaS[i, j] * (flow);
                        else U = -SatAortaS[i, (j) + 1] * (flow);
                        flow = flow + dSat;
                        // Interior segments take inflow from segment j - 1. The first segment
                        // instead receives the two heart-side streams separately.
                        if (j != 1)
                        {
                            if (flow > 0) U = U + SatAortaS[i, (j) - 1] * (flow);
                            else U = U + SatAortaS[i, j] * (flow);
                        }
                        else
                        {
                            //mieszanie stężeń gazowych po LVAD i na zastawce aortalnej
                            if (Qlvado > 0) U = U + (commonData.ConLA[i - 1] * Qlvado);
                            else U = U + SatAortaS[i, j] * Qlvado;
                            // Aortic valve flow brings left ventricle content from index 0, while
                            // device outflow above brings left atrial content.
                            if (Qlo > 0) U = U + SatAortaS[i, j - 1] * Qlo;
                            else U = U + SatAortaS[i, j] * Qlo;
                        }
                        // Same mixing form, with the arterial old and new volumes split into
                        // MaxIndexAortaS - 1 parts.
                        SatAortaS[i, j] = (SatAortaS[i, j] * t0V + U * dt) / (tV);  //przepływ gazów w tętnicach
                    }

                    //mieszanie stężeń gazowych w lewej komorze
                    if (Qlo > 0) U = -SatHeartL[i] * (Qlo);
                    else U = -SatAortaS[i, 1] * (Qlo);
                    if (Qli > 0) U = U + commonData.ConLA[i - 1] * Qli;
                    else U = U + SatHeartL[i] * Qli;
                    // Uses Vlvprev and the new Vlv from the mechanics step.
                    SatHeartL[i] = (SatHeartL[i] * Vlvprev + U * dt) / Vlv;
                    // The atrium loses content through Qli here; since Qli is never negative in
                    // the mechanics step, the else branch is not reached with those flows.
                    if (Qli > 0) U = -commonData.ConLA[i - 1] * (Qli);
                    else U = -SatHeartL[i] * (Qli);
                    // ConLA is updated last, so the ventricle and the first artery segment above
                    // used its value from before this step.
                    commonData.ConLA[i - 1] = (commonData.ConLA[i - 1] * Vlaprev + U * dt) / commonData.Vla;
                }

                // Outputs are sampled at segment 2 of the artery and vein chains, not at their
                // ends.
                PaO2 = ToPO2(SatAortaS[1, 2]);  //tlen w tętnicy
                PaCO2 = ToPCO2(SatAortaS[2, 2]);    //dwutlenek węgla w tętnicy
                SaO2 = mmolPerMililiterToLiterPerLiter(SatAortaS[1, 2]);    //tlen w tętnicy
                SaCO2 = mmolPerMililiterToLiterPerLiter(SatAortaS[2, 2]);   //dwutlenek węgla w tętnicy
                // Fraction of full O2 capacity; 8.93 mmol/l against 9.24 reads about 96.7%.
                HbaO2 = ToHbaO2(SatAortaS[1, 2]);   //okysgenowana frakcja hemoglobiny w %
                PvO2 = ToPO2(SatVeinS[1, 2]);   //tlen w żyle
                PvCO2 = ToPCO2(SatVeinS[2, 2]); //dwutlenek węgla w żyle
            }
            else
            {
                // Without gas transport the ejected volume is still added to dVap, so the next gas
                // step mixes into the full accumulated volume.
                commonData.dVap += (Qap + Qrvado) * dt;
            }
            return rv;
        }

        /// <summary>
        /// Performs mechanical modification on the systemic-pulmonary circulation connection.
        /// </summary>
        /// <param name="gasexecute"></param>
        /// <returns>operation's result (0 = O.K., other = ERROR)</returns>
        public int SystemicToPulmonaryCirculationConnection(bool gasexecute)
        {
            int rv = 0;

           return rv;
        }

        /// <summary>
        /// Performs mechanical modification on the pulmonary-systemic circulation connection.
        /// </summary>
        /// <param name="gasexecute"></param>
        /// <returns>operation's result (0 = O.K., other = ERROR)</returns>
        public int PulmonaryToSystemicCirculationConnection(bool gasexecute)
        {
            int rv = 0;

            return rv;
        }

        /// <summary>
        /// Inverse of ToO2mmolPerLiterConcentration: PO2 = 1.9 / (pH - 6.85) * (9.24 / content -
        /// 1)^(-1/2.6) with Hb 150. A content of 6.96 mmol/l gives back 5.3 kPa. It needs content
        /// below 0.0616 * bloodHb to stay defined.
        /// </summary>
        private double ToPO2(double O2mmolPerMililiterConcentration)
        {
            return 1.9 / (bloodPh - 6.85) * Math.Exp(-1 / 2.6 * Math.Log(0.0616 * bloodHb / mmolPerMililiter2mmolPerLiter(O2mmolPerMililiterConcentration) - 1));
        }

        /// <summary>
        /// Saturating curve: content = 0.0616 * Hb / (1 + (1.9 / ((pH - 6.85) * PO2))^2.6). At 5.3
        /// kPa the ratio is 0.652, its power is 0.329, and 9.24 / 1.329 is about 6.96 mmol/l.
        /// </summary>
        private double ToO2mmolPerLiterConcentration(double kPaPO2)
        {
            return 0.0616 * bloodHb / (1 + Math.Exp(2.6 * Math.Log(1.9 / ((bloodPh - 6.85) * kPaPO2))));
        }

        /// <summary>
        /// Inverse of content = 9.5 * PCO2^0.45; 21.3 mmol/l gives about 6 kPa.
        /// </summary>
        private double ToPCO2(double CO2mmolPerMililiterConcentration)
        {
            return Math.Exp(Math.Log(mmolPerMililiter2mmolPerLiter(CO2mmolPerMililiterConcentration) / 9.5) / 0.45);
        }

        /// <summary>
        /// Converts mmol per litre of blood into litres of gas per litre, using Rconst * Temp /
        /// Patm; 8.93 mmol/l gives about 0.228.
        /// </summary>
        private double mmolPerMililiterToLiterPerLiter(double mmolPerMililiter)
        {
            return mmolPerMililiter2mmolPerLiter(mmolPerMililiter) * (Rconst * Temp / Patm);
        }

        /// <summary>
        /// Content as a percentage of 0.0616 * bloodHb, with no clamp above 100.
        /// </summary>
        private double ToHbaO2(double O2mmolPerMililiterConcentration)
        {
            return mmolPerMililiter2mmolPerLiter(O2mmolPerMililiterConcentration) / (0.0616 * bloodHb) * 100;
        }

        /// <summary>
        /// Converts a double value from mmolPerLiterConcentration to mmolPerMililiterConcentration.
        /// </summary>
        /// <param name="mmolPerLiterConcentration">source value</param>
        /// <returns>mmolPerMililiterConcentration value</returns>
        private double mmolPerLiter2mmolPerMililiter(double mmolPerLiterConcentration)
        {
            return mmolPerLiterConcentration / 1000;
        }

        private double mmolPerMililiter2mmolPerLiter(double mmolPerMililiterConcentration)
        {
            return mmolPerMililiterConcentration * 1000;
        }

        /// <summary>
        /// Normalised elastance as a sum of two Gaussian-shaped exponentials of t / TS. At 0 it is
        /// about 0.0016; at 1 it is 0.672 + 0.336, about 1.01; by 2 both terms are practically
        /// zero.
        /// </summary>
        private double TimeVaryingElastance(double value)
        {
            return Math.Exp(-6.424 + 15.132 * value - 9.106 * value * value) + Math.Exp(-(64.742 - 121.22 * value + 57.57 * value * value));
        }

        /// <summary>
        /// Steps per beat: beat period 60 / HR divided by dt and rounded, so the true period can
        /// differ from 60 / HR by up to half a step.
        /// </summary>
        private int HeartRateToNTot(double dt, double HR)
        {
            return (int)Math.Round((1 / dt) * 60 / HR);
        }

        /// <summary>
        /// Allocates every gas array at fixed sizes from VirtualPatientConstants; the
        /// initialization and transport loops index them directly without bounds handling.
        /// </summary>
        private void LowLevelInit()
        {
            SatAtriumR = new double[VirtualPatientConstants.GasesAmount];
            SatHeartL = new double[VirtualPatientConstants.GasesAmount];
            // The second dimension must be MaxIndexAortaS + 1 (5 + 1 = 6), because the artery loops
            // write index MaxIndexAortaS. Change AortaSLegth with MaxIndexAortaS.
            SatAortaS = new double[VirtualPatientConstants.GasesAmount, VirtualPatientConstants.AortaSLegth];
            // The second dimension must be MaxIndexVeinS + 1 (7 + 1 = 8), because the vein loops
            // write index MaxIndexVeinS. Change VeinSLength with MaxIndexVeinS.
            SatVeinS = new double[VirtualPatientConstants.GasesAmount, VirtualPatientConstants.VeinSLength];
            SatVeinT = new double[VirtualPatientConstants.GasesAmount];
            SatMikro = new double[VirtualPatientConstants.GasesAmount];
            PpMikro = new double[VirtualPatientConstants.GasesAmount];
            ConRV = new double[VirtualPatientConstants.GasesAmount];
            ConRVAD = new double[VirtualPatientConstants.GasesAmount];
        }
        #endregion
    }
}
