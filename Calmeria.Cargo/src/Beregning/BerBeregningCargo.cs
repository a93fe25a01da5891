/*
 * Describes one time zone of a calculation day and derives minute amounts from it. The constructor
 * sets the zone's fixed layout, while StempKode, the O-flags, Pause and the other adjustments are
 * set afterwards. Every derived property is recomputed on each read from the current values, so
 * results change as soon as an input does. Clock times are measured in minutes from
 * BeregningsDato, so a time on the following day gives more than 1440.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Beregning
{
    [Serializable]
    public class BerBeregningCargo
    {
        #region public

        /// <summary>
        /// Constructor
        /// </summary>
        public BerBeregningCargo(
            DateTime berDato, 
            int skjemaNr, 
            DateTime fraKlokke, 
            DateTime tilKlokke, 
            int startDag, 
            int sluttDag, 
            int soneNr, 
            int berTidsTypeNr, 
            int kategoriNr, 
            int fravaerSone, 
            int forEtterFravsone, 
            int normOverTil, 
            int fleksSoneLor, 
            int ktid, 
            int pauseSone,
            int mertidSone)
        {
            // StempKode, the O-flags and Pause stay 0 here, so Tid and everything built on it read
            // 0 until StempKode is set above 0.
            SkjemaNr = skjemaNr;
            FraKlokke = fraKlokke;
            TilKlokke = tilKlokke;
            StartDag = startDag;
            SluttDag = sluttDag;
            SoneNr = soneNr;
            BerTidsTypeNr = berTidsTypeNr;
            KategoriNr = kategoriNr;
            FravaerSone = fravaerSone;
            ForEtterFravaerSone = forEtterFravsone;
            NormOverTil = normOverTil;
            FleksSoneLor = fleksSoneLor;
            Kjernetid = ktid;
            // OpprKjernetid keeps the constructor value while Kjernetid can be changed later.
            OpprKjernetid = ktid;
            BeregningsDato = berDato;
            PauseSone = pauseSone;
            MertidSone = mertidSone;            
        }

        public int SkjemaNr { get; set; }

        public DateTime FraKlokke { get; set; }

        public int StartDag { get; set; }

        public DateTime TilKlokke { get; set; }

        public DateTime BeregningsDato { get; set; }

        public int SluttDag { get; set; }

        public int SoneNr { get; set; }

        public int BerTidsTypeNr { get; set; }

        public int KategoriNr { get; set; }

        public int FravaerSone { get; set; }

        public int ForEtterFravaerSone { get; set; }

        public int StempKode { get; set; }

        public int OFleks { get; set; }

        public int ONorm { get; set; }

        public int OTill { get; set; }

        public int OOt { get; set; }

        public int OProd { get; set; }

        public int Pause { get; set; }

        public int FravKategoriNr { get; set; }

        public int FravTrekkKategoriNr { get; set; }

        public int PauseSone { get; set; }

        public int PauseStemplet { get; set; }

        public int OtJust { get; set; }

        public int ErstattTillegg { get; set; }

        public int Kjernetid { get; set; }

        public int OpprKjernetid { get; set; }

        public int FleksTrekk { get; set; }

        public int FravUtenPause { get; set; }

        public int OFleksUtenGrense { get; set; }

        public int FravBegrensning { get; set; }

        public int BegrensetFravaer { get; set; }

        /// <summary>
        /// Whole minutes from BeregningsDato to FraKlokke, truncated by the int cast. With
        /// BeregningsDato at midnight, 07:30 gives 450; an earlier time gives a negative value.
        /// </summary>
        public int FraMinutter { get { return (int)FraKlokke.Subtract(BeregningsDato).TotalMinutes; } }

        public int TilMinutter { get { return (int)TilKlokke.Subtract(BeregningsDato).TotalMinutes; } }

        /// <summary>
        /// For example, 07:30 to 15:30 gives 930 - 450 = 480 minutes.
        /// </summary>
        public int SoneLengde { get { return TilMinutter - FraMinutter; } }

        public int FleksSoneLor { get; set; }

        public int Skoft { get; set; }

        public int MertidSone { get; set; }

        public int NormOverTil { get; set; }

        /// <summary>
        /// 1 when the zone lies in normal working time (time types 1 and 20, as ReelNorm counts
        /// them); the calculator takes the last such zone as the end of normal time.
        /// </summary>
        public int NormaltidSone => BerTidsTypeNr == 1 || BerTidsTypeNr == 20 ? 1 : 0;

        /// <summary>
        /// 0 or 1, used as a factor so that zones with StempKode 0 or below yield no time.
        /// </summary>
        private int Regne
        {
            get
            {
                if (StempKode > 0)
                {
                    return 1;
                }
                return 0; ;
            }
        }

        /// <summary>
        /// Same as Tid except that, for StempKode above 1, it is also multiplied by ONorm. For
        /// example, 480 minutes, Pause 30, FravBegrensning 0, StempKode 2 and FravaerSone 1 give
        /// 450 with ONorm 1 and 0 with ONorm 0.
        /// </summary>
        public int SumTid
        {
            get
            {
                if (StempKode > 1)
                {
                    return (TilMinutter - FraMinutter - Pause - FravBegrensning) * FravaerSone * Regne * ONorm;
                }
                return (TilMinutter - FraMinutter - Pause) * Regne;
            }
        }

        /// <summary>
        /// For StempKode 1, FravaerSone and FravBegrensning have no effect: 480 minutes with Pause
        /// 30 give 450.
        /// </summary>
        public int Tid
        {
            get
            {
                if (StempKode > 1)
                {
                    return (TilMinutter - FraMinutter - Pause - FravBegrensning) * FravaerSone * Regne;
                }
                return (TilMinutter - FraMinutter - Pause) * Regne;
            }
        }

        /// <summary>
        /// Regne is 0 or 1 and already part of Tid, so this equals Tid when OTill is 1; any other
        /// OTill value gives 0.
        /// </summary>
        public int Till
        {
            get
            {
                if (OTill == 1)
                {
                    return Tid * Regne;
                }
                return 0;
            }
        }

        /// <summary>
        /// OFleksUtenGrense only scales Tid; OtJust, FleksTrekk and FravBegrensning apply in both
        /// branches. For example, Tid 450, FleksTrekk 30 and OFleks 1 give 420, and a zone with
        /// both flags 0 still gives -30.
        /// </summary>
        public int Fleks
        {
            get
            {
                if (OFleks == 1)
                {
                    return (OFleks * Tid + OtJust - FleksTrekk - FravBegrensning);
                }
                else
                    return OFleksUtenGrense * Tid + OtJust - FleksTrekk - FravBegrensning;
            }
        }

        public int Norm
        {
            get
            {
                // ONorm works as a multiplier: 1 passes Tid through and 0 gives 0.
                return ONorm * Tid;
            }
        }

        /// <summary>
        /// Returnerer FravaersTid (FravaerSone * Tid) dersom kategorien er skoftbasert, ellers 0
        /// </summary>
        public int SkoftFravaer
        {
            get
            {
                return Frav * Skoft;
            }
        }

        /// <summary>
        /// Returnerer normaltiden for den gitte sonen dersom berTidsTypeNr er typen Normaltid eller Virkedag. Ellers 0.
        /// </summary>
        public int ReelNorm
        {
            get
            {
                if (BerTidsTypeNr == 1 || BerTidsTypeNr == 20)
                {
                    return Norm;
                }
                return 0;
            }
        }

        public int Ot
        {
            get
            {
                // OOt works as a multiplier on Tid, like ONorm in Norm.
                return OOt * Tid;
            }
        }

        #region Frav

        public int Frav
        {
            get
            {
                // Absence time exists only for StempKode above 1; at 1 or below it is 0 whatever
                // FravaerSone holds.
                if (StempKode > 1)
                {
                    return FravaerSone * Tid;
                }
                return 0;
            }
        }

        public int FravProd
        {
            get
            {
                // OProd scales Frav, so a value of 0 removes the zone from production absence.
                return Frav * OProd;
            }
        }

        /// <summary>
        /// Returnerer sonen som Frav uten normaltid (Tid) hvis OTid er false. Ellers 0
        /// </summary>
        public int FravUtenNormaltid
        {
            get
            {
                // Together with FravMedNormaltid this splits a positive Frav on whether ONorm is
                // exactly 1, so exactly one of the two equals Frav and the other is 0.
                if (Frav > 0 && ONorm != 1)
                {
                    return Frav;
                }
                return 0;
            }
        }

        /// <summary>
        /// Returnerer sonen som Frav med normaltid (Tid) hvis OTid er true. Ellers 0
        /// </summary>
        public int FravMedNormaltid
        {
            get
            {
                if (Frav > 0 && ONorm == 1)
                {
                    return Frav;
                }
                return 0;
            }
        }

        #endregion

        public BerBeregningCargo Copy()
        {
            // Every member is an int or a DateTime, so the shallow copy shares nothing with the
            // original and derived values recompute from the copied inputs.
            return (BerBeregningCargo)this.MemberwiseClone();
        }

        #endregion
    }
}
