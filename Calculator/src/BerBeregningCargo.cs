/*
 * Holds one time zone of a calculation day and turns it into minutes per pay category. The zone's
 * start and end clock times become minute offsets from BeregningsDato, and the zone length minus
 * Pause is multiplied by integer factors such as ONorm, OFleks, OOt, OTill, OProd and FravaerSone
 * to give norm, flex, overtime, supplement and absence minutes. StempKode gates the result: at 0
 * or below Tid and SumTid are zero, at 1 the zone counts as worked time, and above 1 it counts as
 * absence with FravBegrensning taken off. BerBeregningCargoList first sets the zone flags while
 * splitting and marking rows, then the stamp fields, and finally sums the derived properties.
 */
using System;

namespace Calculator
{
    [Serializable]
    public class BerBeregningCargo
    {

        /// <summary>
        /// Skoft starts at 0, and Kjernetid and OpprKjernetid both take ktid. The stamp fields
        /// (StempKode, ONorm, OFleks and the rest) stay 0, so Tid, Norm and Frav are all 0 until
        /// the stamp details are set.
        /// </summary>
        public BerBeregningCargo(DateTime berDato, int skjemaNr, DateTime fraKlokke, DateTime tilKlokke, int startDag, int sluttDag, int soneNr, int berTidsTypeNr, int kategoriNr, int fravaerSone, int forEtterFravsone, int normOverTil, int fleksSoneLor, int ktid, int pauseSone, int mertidSone)
        {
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
            Skoft = 0;
            NormOverTil = normOverTil;
            FleksSoneLor = fleksSoneLor;
            Kjernetid = ktid;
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
        /// Offset in whole minutes from BeregningsDato, truncated toward zero; it can go below 0 or
        /// past 1440 for zones on a neighbouring day. Example: BeregningsDato at midnight and
        /// FraKlokke at 07:30 gives 450.
        /// </summary>
        public int FraMinutter { get { return (int)FraKlokke.Subtract(BeregningsDato).TotalMinutes; } }
        public int TilMinutter { get { return (int)TilKlokke.Subtract(BeregningsDato).TotalMinutes; } }
        public int SoneLengde { get { return TilMinutter - FraMinutter; } }
        public int FleksSoneLor { get; set; }
        public int Skoft { get; set; }
        public int MertidSone { get; set; }
        public int NormOverTil { get; set; }
        /// <summary>
        /// Used as a multiplier, so a zone with no stamp (StempKode 0) adds nothing to Tid or
        /// SumTid.
        /// </summary>
        private int Regne { get { return StempKode > 0 ? 1 : 0; } }
        
        /// <summary>
        /// Example: a zone from 08:00 to 12:00 is 240 minutes; with Pause 30 and StempKode 1 this
        /// gives 210. For an absence stamp (StempKode above 1) FravBegrensning is also taken off,
        /// and the result is multiplied by FravaerSone and ONorm, so it is 0 unless both are
        /// nonzero.
        /// </summary>
        public int SumTid {
            get
            {
				// Om noe er brukt som fravær, så skal fraværet ikke med i sumTid
				// Men kun i det tilfelle hvor fraværet er satt til begrenset
				if(StempKode > 1)
				{
					return (TilMinutter - FraMinutter - Pause - FravBegrensning) * FravaerSone * Regne * ONorm;
				}
				else
				{
					return (TilMinutter - FraMinutter - Pause) * Regne;
				}
            } 
        }
        /// <summary>
        /// Base time for Norm, Ot, Till, Fleks and Frav. It is the same as SumTid except that ONorm
        /// is not applied.
        /// </summary>
        public int Tid {
            get
            {
				// Om noe er brukt som fravær, så skal fraværet ikke med i sumTid
				// Men kun i det tilfelle hvor fraværet er satt til begrenset
				if(StempKode > 1)
				{
					return (TilMinutter - FraMinutter - Pause - FravBegrensning) * FravaerSone * Regne;
				}
				else
				{
					return (TilMinutter - FraMinutter - Pause) * Regne;
				}
            } 
        }
        /// <summary>
        /// Counts Tid only when OTill is exactly 1. Any other value, including 2, gives 0.
        /// </summary>
        public int Till {
            get 
            {
                if (OTill == 1)
                    return Tid*Regne;
                else
                    return 0;
            } 
        }
        /// <summary>
        /// When OFleks is not 1, OFleksUtenGrense becomes the multiplier. In both branches
        /// FleksTrekk and FravBegrensning are subtracted and OtJust is added, so Fleks can be
        /// nonzero or negative even with a zero multiplier. Example: Tid 120, OFleks 1, FleksTrekk
        /// 15 and OtJust 0 give 105.
        /// </summary>
        public int Fleks { 
            get 
            {
                if (OFleks == 1)
                    return (OFleks*Tid - FleksTrekk - FravBegrensning) + OtJust;
                else
                    return (OFleksUtenGrense * Tid - FleksTrekk - FravBegrensning) + OtJust;
            } 
        }
        public int Norm {
            get
            {
                return ONorm *Tid;
            }
        }
        /// <summary>
        /// Skoft is 0 from the constructor, so this stays 0 until Skoft is set on the row.
        /// </summary>
        public int SkoftFravaer {
            get
            {
                return Frav*Skoft;
            }
        }
        /// <summary>
        /// Only BerTidsTypeNr 1 and 20 count as real norm time. GetSumNormMinutter sums this value
        /// and not Norm.
        /// </summary>
        public int ReelNorm {
            get
            {
                if (BerTidsTypeNr == 1 || BerTidsTypeNr == 20)
                    return Norm;
                else
                    return 0;
            }
        }
        public int Ot {
            get
            {
                return OOt * Tid;
            }
        }
        /// <summary>
        /// In this branch Tid has already been multiplied by FravaerSone. Example: a 60-minute
        /// absence zone with FravaerSone 1, no pause and no FravBegrensning gives 60.
        /// </summary>
        public int Frav {
			get
			{
				// Om noe er brukt som fravær, så skal fraværet ikke med i sumTid
				if(StempKode > 1)
				{
					return FravaerSone*Tid;
				}
				else
				{
					return 0;
				}
                
            } 
        }
        public int FravProd {
            get
            {
                return Frav * OProd;
            }
        }
        /// <summary>
        /// Together with FravMedNormaltid, this splits positive Frav by whether ONorm is 1. For any
        /// row exactly one of the two carries Frav, and the other is 0.
        /// </summary>
        public int FravUtenNormaltid
        {
            get
            {
                if (Frav>0 && ONorm != 1)
                {
                    return Frav;
                }
                return 0;
            }
        }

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



        /// <summary>
        /// Every property is an int or a DateTime, so the shallow copy shares no state with the
        /// original.
        /// </summary>
        public BerBeregningCargo Copy()
        {
            return (BerBeregningCargo)MemberwiseClone();
        }
    }
}
