/*
 * Holds one result row: minutes and a value for a job, a category and a zone, together with the
 * zone flags carried over from the time calculation. All state is held in public settable
 * properties, and Copy makes a shallow duplicate.
 */
using System;

namespace Calculator
{
    [Serializable]
    public class IdsStempParTempRad
    {
        public int Rekkefolge { get; set; }
        public long JobbNr { get; set; }
        public int KategoriNr { get; set; }
        public double Resultat { get; set; }
        public int ResultatMin { get; set; }
        public int BerTidsTypeNr { get; set; }
        public int TilleggsType { get; set; }
        public int FleksGrunnlag { get; set; }
        public double Faktor { get; set; }

        public int FravSone { get; set; }
        public Calmeria.Cargo.Grunndata.OvertidsKodeCargo OtKodeRad { get; set; }
        public int IkkeMultiplisert { get; set; }
        public int FleksSoneLor { get; set; }
        public int SoneNr { get; set; }
        public int NullstiltRes { get; set; }
        public int PlussFleks { get; set; }
        public int JukseNorm { get; set; }
        public int MertidSone { get; set; }
        public int NormOverTil { get; set; }
        public int PauseSone { get; set; }
        public int TilleggDagtype { get; set; }
        /// <summary>
        /// When otKode is omitted, OtKodeRad is null. Faktor, NullstiltRes, PlussFleks and
        /// JukseNorm are not parameters and start at 0. TilleggsType is set twice, with the same
        /// value both times.
        /// </summary>
        public IdsStempParTempRad(long jobbNr, int kategoriNr, double resultat, int resultatMin, int berTidsType, int tilleggsType,
                                    int fravSone, int fleksSone, int sone, int fleksGrunnlag, int mertidSone, int normOverTil, int pauseSone, int tilleggDagType,
                                    int rekkefolge, int ikkeMultiplisert, Calmeria.Cargo.Grunndata.OvertidsKodeCargo otKode = null)
        {
            JobbNr = jobbNr;
            KategoriNr = kategoriNr;
            Resultat = resultat;
            ResultatMin = resultatMin;
            BerTidsTypeNr = berTidsType;
            TilleggsType = tilleggsType;
            FravSone = fravSone;
            FleksSoneLor = fleksSone;
            SoneNr = sone;
            FleksGrunnlag = fleksGrunnlag;
            MertidSone = mertidSone;
            NormOverTil = normOverTil;
            PauseSone = pauseSone;
            TilleggsType = tilleggsType;
            Rekkefolge = rekkefolge;
            TilleggDagtype = tilleggDagType;
            IkkeMultiplisert = ikkeMultiplisert;
            OtKodeRad = otKode;
        }

        /// <summary>
        /// The copy shares the same OtKodeRad instance, so changes made through one row's overtime
        /// code show up in the other.
        /// </summary>
        public IdsStempParTempRad Copy()
        {
            return (IdsStempParTempRad)MemberwiseClone();
        }

    }
}
